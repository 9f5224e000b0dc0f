using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace VisualEther
{
    /// <summary>
    /// The "Work" dialog of a generation run: a progress bar, the messages with their type and a
    /// button to close it. The calls come from the worker thread, the first ones before the dialog
    /// is shown, so each waits for the window and then runs on it.
    /// </summary>
    public class ProgressWindow : Form, IProgressCallback
    {
        public enum MessageType
        {
            INFORMATION,
            WARNING,
            ERROR
        }

        public static bool ErrorEncountered { get; private set; }

        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly ListView messageList = new ListView();
        private readonly Button closeButton = new Button();
        private readonly ManualResetEvent shown = new ManualResetEvent(false);

        public ProgressWindow()
        {
            ClientSize = new Size(640, 320);
            StartPosition = FormStartPosition.CenterParent;

            progressBar.SetBounds(12, 12, 616, 23);

            messageList.SetBounds(12, 45, 616, 224);
            messageList.View = View.Details;
            messageList.FullRowSelect = true;
            messageList.Columns.Add("Type", 100);
            messageList.Columns.Add("Message", 500);

            closeButton.SetBounds(553, 281, 75, 27);
            closeButton.Text = "Close";
            closeButton.Click += (sender, e) => Close();

            Controls.AddRange(new Control[] { progressBar, messageList, closeButton });
            Shown += (sender, e) => shown.Set();
        }

        public static void Initialize()
        {
            ErrorEncountered = false;
        }

        public void Begin(int minimum, int maximum)
        {
            RunOnWindow(() =>
            {
                progressBar.Minimum = minimum;
                progressBar.Maximum = maximum;
                progressBar.Value = minimum;
            });
        }

        public void StepTo(int value)
        {
            RunOnWindow(() => progressBar.Value = value);
        }

        public void DisplayMessage(string message, MessageType type)
        {
            if (type == MessageType.ERROR)
            {
                ErrorEncountered = true;
            }

            RunOnWindow(() => messageList.Items.Add(new ListViewItem(new[] { type.ToString(), message })).EnsureVisible());
        }

        public void End()
        {
            RunOnWindow(Close);
        }

        private void RunOnWindow(Action action)
        {
            shown.WaitOne();
            if (!IsDisposed)
            {
                Invoke(action);
            }
        }
    }
}
