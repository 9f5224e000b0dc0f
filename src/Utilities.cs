using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VisualEther
{
    public static class Utilities
    {
        public enum Position
        {
            Left,
            Right
        }

        /// <summary>
        /// Stands between address and port in a port-level object name. It occurs in no IPv4,
        /// IPv6 or MAC address and has no meaning in a regular expression.
        /// </summary>
        public const string PortDelimiter = "_";

        /// <summary>
        /// The newest evstudio.exe in the user's EventStudio extension folders under
        /// .vscode/extensions, or an empty string when there is none.
        /// </summary>
        public static string FindEventStudioVscodePath()
        {
            try
            {
                string extensions = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vscode", "extensions");

                return Directory.GetDirectories(extensions)
                    .Where(folder => Path.GetFileName(folder).IndexOf("eventstudio", StringComparison.OrdinalIgnoreCase) >= 0)
                    .SelectMany(folder => Directory.GetFiles(folder, "evstudio.exe", SearchOption.AllDirectories))
                    .OrderByDescending(File.GetLastWriteTime)
                    .FirstOrDefault() ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// SumatraPDF.exe under Program Files or the user's local application data where one
        /// exists, else the Program Files path.
        /// </summary>
        public static string FindSumatraPdfPath()
        {
            string programFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "SumatraPDF", "SumatraPDF.exe");
            string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SumatraPDF", "SumatraPDF.exe");

            return !File.Exists(programFilesPath) && File.Exists(localPath) ? localPath : programFilesPath;
        }

        /// <summary>
        /// Moves the process's main window to the left or right half of the primary screen's
        /// working area. A process that is null, never started or without a main window is left
        /// alone.
        /// </summary>
        public static void DockApplication(Process process, Position position)
        {
            IntPtr mainWindow;
            try
            {
                mainWindow = process?.MainWindowHandle ?? IntPtr.Zero;
            }
            catch (InvalidOperationException)
            {
                return;
            }

            if (mainWindow == IntPtr.Zero)
            {
                return;
            }

            var area = Screen.PrimaryScreen.WorkingArea;
            int halfWidth = area.Width / 2;
            int left = position == Position.Left ? area.Left : area.Left + halfWidth;

            MoveWindow(mainWindow, left, area.Top, halfWidth, area.Height, true);
        }

        /// <summary>
        /// Opens a link, folder or document in the desktop's own program: through the shell on
        /// Windows, elsewhere through xdg-open with the target as one argument.
        /// </summary>
        public static void OpenWithShell(string target)
        {
            if (Startup.IsWindows)
            {
                Process.Start(new ProcessStartInfo(target) { Verb = "Open" });
            }
            else
            {
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
            }
        }

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);
    }
}
