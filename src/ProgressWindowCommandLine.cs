using System;

namespace VisualEther
{
    /// <summary>
    /// Progress of a command-line run, written to the console.
    /// </summary>
    public class ProgressWindowCommandLine : IProgressCallback
    {
        public void Begin(int minimum, int maximum)
        {
            Console.WriteLine("Progress: " + minimum + " of " + maximum);
        }

        public void StepTo(int value)
        {
            Console.WriteLine("Progress: " + value);
        }

        public void DisplayMessage(string message, ProgressWindow.MessageType type)
        {
            Console.WriteLine(type + ": " + message);
        }

        public void End()
        {
        }
    }
}
