namespace VisualEther
{
    /// <summary>
    /// Receives the progress and the messages of one diagram generation run.
    /// </summary>
    public interface IProgressCallback
    {
        void Begin(int minimum, int maximum);

        void StepTo(int value);

        void DisplayMessage(string message, ProgressWindow.MessageType type);

        void End();
    }
}
