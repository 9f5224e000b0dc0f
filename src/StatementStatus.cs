namespace VisualEther
{
    /// <summary>
    /// What a message rule did with the current packet.
    /// </summary>
    public enum StatementStatus
    {
        DidNotMatch,
        AddedStatement,
        RejectedStatement,
        TooManyEntities
    }
}
