/*
 * Runs the configured EventStudio executable with "license show" and maps the phrases in its
 * output to a Status. It exposes flags and an edition label derived from that Status. Condition
 * reads Invalid until Validate runs, which the community flag and the edition label both reflect.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace VisualEther
{
    class License
    {
        internal enum Status
        {
            Valid,
            Trial,
            NotFound,
            Invalid,
            Expired
        }

        private static bool visualEtherLicenseFound = false;

        public static Status Condition { get; private set; } = Status.Invalid;

        internal static bool IsTrial => Condition == Status.Trial;

        /// <summary>
        /// Any status other than Valid or Trial counts as community, including a license that could
        /// not be found.
        /// </summary>
        internal static bool IsCommunity => Condition == Status.NotFound || Condition == Status.Expired || Condition == Status.Invalid;

        internal static bool IsFull => Condition == Status.Valid && visualEtherLicenseFound;

        internal static bool Validate()
        {
            // Starts a process on each call, so the result reflects the license at the moment of
            // the call.
            Condition = ExtractLicenseStatus(GetLicenseInformationOutput());

            return IsCommunity || Condition == Status.Valid || Condition == Status.Trial;
        }

        /// <summary>
        /// Phrases are tested in a fixed order and the first one found wins; output containing none
        /// of them yields NotFound.
        /// </summary>
        private static License.Status ExtractLicenseStatus(string rawLicenseInfo)
        {
            if (rawLicenseInfo.Contains("EventStudio Professional Edition license is valid."))
                return Status.Valid;

            if (rawLicenseInfo.Contains("The EventStudio Professional Edition trial has expired. Defaulting to the Community Edition."))
                return Status.Expired;

            if (rawLicenseInfo.Contains("The license is invalid. Defaulting to the Community Edition."))
                return Status.Invalid;

            if (rawLicenseInfo.Contains("EventStudio Professional Edition trial is in progress. The trial expires in"))
                return Status.Trial;

            return Status.NotFound;
        }

        private static bool HasValidVisualEtherProfessionalLicense(string rawLicenseInfo)
        {
            // Reads the part after the colon on the single LicensedVersion line; with no such line
            // the text is empty and the result is false, while more than one such line makes
            // SingleOrDefault throw.
            return ((from pair in
                        from text in rawLicenseInfo.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None)
                        select new { text, term = text.Split(':') }
                    where pair.term[0] == "LicensedVersion"
                    select pair.term[1]).SingleOrDefault() ?? string.Empty).Contains("VisualEther");
        }

        private static string GetLicenseInformationOutput()
        {
            return RunEventStudio("license show");
        }

        /// <summary>
        /// Starts the executable at EventStudioPath without a window, reads all of its standard
        /// output, waits for it to exit and returns the output without blank lines.
        /// </summary>
        internal static string RunEventStudio(string withArguments)
        {
            var process = new Process();

            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.EnableRaisingEvents = false;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;

            process.StartInfo.FileName = OptionsForm.Config.EventStudioPath;
            process.StartInfo.Arguments = withArguments;

            process.Start();

            string rawOutput = process.StandardOutput.ReadToEnd();

            process.WaitForExit();

            return RemoveEmptyLines(rawOutput);

        }

        private static string RemoveEmptyLines(string lines)
        {
            // Removes blank lines and every carriage return, then trims trailing whitespace;
            // "a\r\n\r\nb\r\n" becomes "a\nb".
            return Regex.Replace(lines, @"^\s*$\n|\r", string.Empty, RegexOptions.Multiline).TrimEnd(System.Array.Empty<char>());
        }

        public static string Edition
        {
            get
            {
                if (IsTrial)
                    return "Professional Edition trial";

                // A trial is checked first; any other non-community status, that is Valid, reports
                // the full edition.
                return IsCommunity ? "Community Edition" : "Professional Edition";
            }
        }
    }
}
