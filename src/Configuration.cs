/*
 * Keeps the analyzer's user settings as named values under one registry key in the current user's
 * hive, opened or created in the constructor. Every registry-backed getter passes a default to
 * GetValue, so an unset value reads as that default without ever being written, and every setter
 * writes straight back. Booleans and integers are stored as strings and converted on read. Some
 * paths are derived rather than stored: the generation folder comes from the Wireshark log file
 * path, and the details folder adds a subfolder chosen by comparing the EventStudio version
 * string.
 */
using System;
using System.IO;
using System.Windows.Forms;


namespace VisualEther
{
    public class Configuration
    {
        /// <summary>
        /// The true argument opens the key writable, which the setters need. When the key is
        /// absent, CreateSubKey creates it and also returns it writable.
        /// </summary>
        public Configuration()
        {
            m_key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\QuaroVik.com\VisualEther Protocol Analyzer 7", true);
            if (m_key == null)
            {
                m_key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\QuaroVik.com\VisualEther Protocol Analyzer 7");
            }
        }


        public string EventStudioPath
        {
            get
            {
                // The default argument is computed before GetValue runs, so the path search
                // happens on every read, even when a stored value exists. The same applies to
                // SumatraPdfPath and WiresharkLogFile.
                return (string)m_key.GetValue("EventStudio Path", Utilities.FindEventStudioVscodePath());
            }
            set
            {
                m_key.SetValue("EventStudio Path", value);
            }
        }

        public bool Is64BitOperatingSystem
        {
            get
            {
                return Environment.Is64BitOperatingSystem;
            }
        }

        public string TsharkPath
        {
            get
            {
                // Wireshark installs under Program Files on 64-bit and on 32-bit Windows, which has
                // no Program Files (x86); the stored registry value, when present, always wins over
                // this default.
                string defaultTsharkPath = @"C:\Program Files\Wireshark\tshark.exe";
                return (string)m_key.GetValue("Tshark Path", defaultTsharkPath);
            }
            set
            {
                m_key.SetValue("Tshark Path", value);
            }
        }

        public string SumatraPdfPath
        {
            get
            {
                return (string)m_key.GetValue("SumatraPDF Path", Utilities.FindSumatraPdfPath());
            }
            set
            {
                m_key.SetValue("SumatraPDF Path", value);
            }
        }

        /// <summary>
        /// This setting lives only in memory for the lifetime of the object and is never written to
        /// the registry.
        /// </summary>
        public bool CommandLine { get; set; }
        public string ActionAfterGenerateDiagrams
        {
            get
            {
                return (string)m_key.GetValue("Action After Generate Diagrams", "Open Sequence Diagram");
            }
            set
            {
                m_key.SetValue("Action After Generate Diagrams", value);
            }
        }

        public string EventStudioVersion
        {
            get
            {
                return "7.X-vether";
            }
        }

        public string LevelOfDetail
        {
            get
            {
                return (string)m_key.GetValue("Level Of Detail", "IP Address Level");
            }
            set
            {
                m_key.SetValue("Level Of Detail", value);
            }
        }

        public string RemarkOption
        {
            get
            {
                return (string)m_key.GetValue("Remark Option", "timestamp");
            }
            set
            {
                m_key.SetValue("Remark Option", value);
            }
        }

        public string WiresharkLogFile
        {
            get
            {
                return (string)m_key.GetValue("Wireshark Log File", GetDefaultWiresharkLogFile());
            }
            set
            {
                m_key.SetValue("Wireshark Log File", value);
            }
        }

        private string GetDefaultWiresharkLogFile()
        {
            // With the Documents folder at C:\Docs, this yields C:\Docs\VisualEther
            // Documents\Examples\SIP-RTP\SIP-RTP.pcap.
            return Path.Combine(Path.Combine(ExamplesParentDirectory, "SIP-RTP"), "SIP-RTP.pcap");
        }

        public string ExamplesParentDirectory
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"VisualEther Documents"), @"Examples");
            }
        }

        public string DetailsSubFolder
        {
            get
            {
                // The version is read through OptionsForm.Config rather than through this
                // instance. Exactly "6.X" selects a flat details folder; any other string selects
                // the nested document\details.
                if (OptionsForm.Config.EventStudioVersion == "6.X")
                {
                    return @"details";
                }
                else
                {
                    return @"document\details";
                }
            }
        }
        public string GenerationPath
        {
            get
            {
                // The log file path is read from the registry twice. For C:\caps\trace.pcap the
                // result is C:\caps\trace\, a folder named after the capture, ending in a
                // backslash.
                return Path.GetDirectoryName(WiresharkLogFile) + @"\" + Path.GetFileNameWithoutExtension(WiresharkLogFile) + @"\";
            }
        }

        public string GenerationDetailsPath
        {
            get
            {
                // Continuing the example with a version other than "6.X", this gives
                // C:\caps\trace\document\details\. The trailing backslash lets callers append file
                // names directly, as CSSFile does.
                return GenerationPath + DetailsSubFolder + @"\";
            }
        }

        public string ParsingTemplate
        {
            get
            {
                return (string)m_key.GetValue("Parsing Template", GetDefaultFxtFile());
            }
            set
            {
                m_key.SetValue("Parsing Template", value);
            }
        }

        private string GetDefaultFxtFile()
        {
            // This points to the template beside the default capture,
            // …\Examples\SIP-RTP\SIP-RTP.fxt.xml. It builds the Examples folder itself instead of
            // using ExamplesParentDirectory.
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"VisualEther Documents"), @"Examples", @"SIP-RTP"), @"SIP-RTP.fxt.xml");
        }

        public string XMLEditorPath
        {
            get
            {
                // This value is not stored; it is always fxteditor.exe in the running executable's
                // folder.
                return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "fxteditor.exe");
            }
        }

        public string HOSTSFilePath
        {
            get
            {
                return (string) m_key.GetValue("HOSTS File Path", "");
            }
            set
            {
                m_key.SetValue("HOSTS File Path", value);
            }
        }

        public string StyleAndThemeFilePath
        {
            get
            {
                // Trim applies to both the stored value and the default, so surrounding spaces are
                // dropped on read. The setter stores the text untrimmed.
                return ((string)m_key.GetValue("Style and Theme File Path", Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"VisualEther Documents"), @"Include", @"VisualEther.fdl"))).Trim();
            }
            set
            {
                m_key.SetValue("Style and Theme File Path", value);
            }
        }

        public bool IncludeHyperlinksToMessageDetails
        {
            get
            {
                string includeHyperlinks = (string)m_key.GetValue("Include Hyperlinks", "Include");
                // Only the exact string "Include" reads as true. Any other stored text, including
                // a different letter case, reads as false, and an absent value defaults to true.
                if (includeHyperlinks == "Include")
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    m_key.SetValue("Include Hyperlinks", "Include");
                }
                else
                {
                    m_key.SetValue("Include Hyperlinks", "Exclude");
                }
            }
        }
        public bool LimitDiagramToNodesInHOSTSFile
        {
            get
            {
                string limitNodes = (string)m_key.GetValue("Limit Diagram To Nodes in HOSTS File", "No");
                // Only the exact string "Yes" reads as true. An absent value defaults to "No",
                // which reads as false.
                if (limitNodes == "Yes")
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    m_key.SetValue("Limit Diagram To Nodes in HOSTS File", "Yes");
                }
                else
                {
                    m_key.SetValue("Limit Diagram To Nodes in HOSTS File", "No");
                }
            }
        }
        /// <summary>
        /// This value serves both as the registry default and as the fallback when parsing fails.
        /// </summary>
        public static readonly int DefaultFragmentSize = 1000000;
        public int FragmentSize
        {
            get
            {
                int fragmentSize = DefaultFragmentSize;
                try
                {
                    // Convert.ToInt32 parses a string value. A non-numeric or out-of-range value
                    // throws FormatException or OverflowException, which the empty catch swallows,
                    // so the property returns 1000000.
                    fragmentSize = Convert.ToInt32(m_key.GetValue("Max Packets in a PCAP File", DefaultFragmentSize.ToString()));
                }
                catch (Exception)
                {
                }
                return fragmentSize;
            }
            set
            {
                m_key.SetValue("Max Packets in a PCAP File", value.ToString());
            }
        }

        public int ParameterLimit
        {
            get
            {
                int parameterLimit = 100;
                try
                {
                    // This uses the same parse-with-fallback pattern as FragmentSize: unparsable
                    // stored text yields 100.
                    parameterLimit = Convert.ToInt32(m_key.GetValue("Max Parameters Displayed per Packet", "100"));
                }
                catch (Exception)
                {
                }
                return parameterLimit;
            }
            set
            {
                m_key.SetValue("Max Parameters Displayed per Packet", value.ToString());
            }
        }


        /// <summary>
        /// This is the writable handle opened by the constructor, shared by every registry-backed
        /// property.
        /// </summary>
        private Microsoft.Win32.RegistryKey m_key;
    }

}
