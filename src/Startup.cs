/*
 * Turns a Wireshark capture or PDML log into an FDL file by matching its packets against the
 * message filters of an XML template. VisualEtherMainThread drives one run. It checks the license
 * and resets the progress window and protocol filter. It then obtains a clean PDML file: for
 * captures, editcap takes the first fragment and a generated tshark script converts it; other
 * files are cleaned in place. Next it reads the schema-validated template into the shared static
 * FdlGenerator, feeds every packet element to it, and stores the FDL. The generator and m_callback
 * are static and shared, so the steps must run in this order through the main method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml;
using System.IO;

namespace VisualEther
{
    class Startup
    {
        /// <summary>
        /// One generator serves every run; ReadFilters re-initializes it and ProcessPdmlFile resets
        /// its FDL contents, so each run starts from fresh generator state.
        /// </summary>
        private static FdlGenerator m_fdlGenerator = new FdlGenerator();
        /// <summary>
        /// Set at the start of each VisualEtherMainThread call; the helper methods that use
        /// m_callback depend on that assignment having happened first.
        /// </summary>
        private static IProgressCallback m_callback;

        public static IProgressCallback Callback { get => m_callback; }

        /// <summary>
        /// Returns true only when every step completes and the generator holds FDL content. Any
        /// exception is shown through the callback and turned into false rather than rethrown. A
        /// failed license check returns false before the progress window or filters are touched.
        /// </summary>
        public static bool VisualEtherMainThread(string templateFile, IProgressCallback callback)
        {
            bool result = true;
            m_callback = callback;
            // Progress runs from 0 to 100; ReadFilters, ProcessPdmlFile and StoreFdlFile later
            // step it to 20, 40 and 60.
            m_callback.Begin(0, 100);
       
            if (!License.Validate())
            {
                m_callback.DisplayMessage("Trial has expired.  Please contact us at support@diagramtools.example if you wish to extend the trial.", ProgressWindow.MessageType.ERROR);
                return false;
            }

            try
            {
                ProgressWindow.Initialize();
                ProtocolFilter.Clear();

                // Check if we need to use TShark to generate the PDML. 
                string sourcePdmlFile = ObtainPdmlFile(callback);

                // Prepare the filters and set them up
                ReadFilters(templateFile);

                // Filters must be added before packets are processed, since ProcessPacket works
                // against what ReadFilters gave the generator.
                ProcessPdmlFile(sourcePdmlFile);
                StoreFdlFile(sourcePdmlFile);

                // A run that threw nothing but produced no FDL content is still reported as a
                // failure.
                if (m_fdlGenerator.IsFDLContentsEmpty())
                {
                    m_callback.DisplayMessage("No contents generated in the FDL file", ProgressWindow.MessageType.ERROR);
                    result = false;
                }
            }
            catch (Exception ge)
            {
                m_callback.DisplayMessage(ge.Message, ProgressWindow.MessageType.ERROR);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// For a capture file this returns the cached PDML path. Any other file is taken to be PDML
        /// already: it is renamed with a raw_ prefix, and a cleaned copy is written back under the
        /// original name. The returned path is therefore the configured path itself.
        /// </summary>
        private static string ObtainPdmlFile(IProgressCallback callback)
        {
            if (IsWiresharkPcapFile(OptionsForm.Config.WiresharkLogFile))
            {
                return GeneratePdmlFromPcap(OptionsForm.Config.WiresharkLogFile, callback);
            } 

            string wiresharkPdmlFilePath = OptionsForm.Config.WiresharkLogFile;
            string rawFilePath = GetRawFilePath(wiresharkPdmlFilePath);
            File.Move(wiresharkPdmlFilePath, rawFilePath);
            CleanupPdmlFile(rawFilePath, wiresharkPdmlFilePath);

            return OptionsForm.Config.WiresharkLogFile;
        }

        /// <summary>
        /// Treats a trailing .gz as part of a double extension. For "trace.pcap.gz", GetExtension
        /// gives ".gz", GetFileNameWithoutExtension gives "trace.pcap", and the result is
        /// ".pcap.gz". For "trace.gz" the inner name has no extension, so the result is just ".gz".
        /// </summary>
        private static string GetFileExtension(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            if (extension.Equals(".gz", StringComparison.CurrentCultureIgnoreCase))
            {
                extension = Path.GetExtension(Path.GetFileNameWithoutExtension(filePath)) + ".gz";
            }

            return extension;
        }

        /// <summary>
        /// Comparison ignores case, so "LOG.PCAPNG" counts as a capture; any other extension,
        /// including a bare .gz, sends the file down the PDML path.
        /// </summary>
        public static bool IsWiresharkPcapFile(string filePath)
        {
            string extension = GetFileExtension(filePath);

            List<string> wiresharkExtensions = new List<string>()
            {
                ".pcap",
                ".cap",
                ".pcapng",
                ".pcap.gz",
                ".cap.gz",
                ".pcapng.gz"
            };

            // Stays false when no extension matches; the loop stops at the first match.
            bool result = false;
            foreach (string wiresharkExtension in wiresharkExtensions)
            {
                result = extension.Equals(wiresharkExtension, StringComparison.CurrentCultureIgnoreCase);
                if (result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The cached PDML goes in a "cache" subfolder beside the capture. For example,
        /// C:\logs\trace.pcap gives C:\logs\cache\trace.pdml.xml, and trace.pcap.gz gives
        /// cache\trace.pcap.pdml.xml. A cached file is reused only if it is newer than the capture.
        /// </summary>
        private static string GeneratePdmlFromPcap(string wiresharkLogFilePath, IProgressCallback callback)
        {
            string wiresharkLogFileDirectory = Path.GetDirectoryName(wiresharkLogFilePath);

            string wiresharkPdmlFile = Path.GetFileNameWithoutExtension(wiresharkLogFilePath) + ".pdml.xml";
            string wiresharkPdmlFilePath = Path.Combine(wiresharkLogFileDirectory, "cache", wiresharkPdmlFile);

            if (!IsFileAlreadyPresent(wiresharkLogFilePath, wiresharkPdmlFilePath))
            {
                try
                {
                    string fragmentPath = SplitWiresharkLogFile(wiresharkLogFilePath, callback);
                    ConvertToPdml(fragmentPath, callback, wiresharkPdmlFilePath);
                }
                catch (OutOfMemoryException)
                {
                    // Both handlers show a message and rethrow, so the catch in
                    // VisualEtherMainThread also reports the exception and returns false.
                    callback.DisplayMessage("The Wireshark log file is too large. Consider splitting or running a filter to generate a smaller file.", ProgressWindow.MessageType.ERROR);
                    throw;
                }
                catch (Exception e)
                {
                    callback.DisplayMessage(e.Message, ProgressWindow.MessageType.ERROR);
                    throw;
                }
            } 
            else
            {
                callback.DisplayMessage("Reusing previously generated PDML file: " + wiresharkPdmlFilePath, ProgressWindow.MessageType.INFORMATION);
            }

            return wiresharkPdmlFilePath;
        }

        /// <summary>
        /// Runs editcap with "-c fragmentSize" to split the capture into files of at most that many
        /// packets, and returns the path of the first one. editcap is looked for in the same
        /// directory as the configured tshark path, after environment variables are expanded.
        /// </summary>
        private static string SplitWiresharkLogFile(string wiresharkLogFilePath, IProgressCallback callback)
        {
            string editCapPath = Path.Combine(Path.GetDirectoryName(Environment.ExpandEnvironmentVariables(OptionsForm.Config.TsharkPath)), "editcap.exe");
            int fragmentSize = OptionsForm.Config.FragmentSize;
            string directory = Path.GetDirectoryName(wiresharkLogFilePath);
            string fileExtension = Path.GetExtension(wiresharkLogFilePath);

            // A file whose name already starts with fragment_ is used as is, and editcap is not
            // run for it.
            if (Path.GetFileName(wiresharkLogFilePath).StartsWith("fragment_"))
            {
                // Raw file is already a fragment.
                return wiresharkLogFilePath;
            }

            Process process = new Process() { EnableRaisingEvents = false };

            string fileNameWithFragmentPrefix;
            // For a .gz capture only the .gz is dropped from the name. For example, trace.pcap.gz
            // becomes fragment_trace.pcap in the cache folder.
            if (fileExtension.Equals(".gz", StringComparison.CurrentCultureIgnoreCase))
            {
                fileNameWithFragmentPrefix = "fragment_" + Path.GetFileNameWithoutExtension(wiresharkLogFilePath);
            }
            else
            {
                fileNameWithFragmentPrefix = "fragment_" + Path.GetFileName(wiresharkLogFilePath);
            }

            var cacheDir = Path.Combine(directory, "cache");
            if (!Directory.Exists(cacheDir))
            {
                Directory.CreateDirectory(cacheDir);
            }


            string firstFragmentFilePath = Path.Combine(cacheDir, fileNameWithFragmentPrefix);
            if (!File.Exists(editCapPath))
            {
                throw new InvalidOperationException("Could not find editcap at the path: " + editCapPath + " (Check tshark path in Options Dialog)");
            }

            process.StartInfo.FileName = editCapPath;
            process.StartInfo.Arguments = string.Format("-c {0} \"{1}\" \"{2}\" ",
                fragmentSize,
                wiresharkLogFilePath,
                firstFragmentFilePath);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            string firstFragmentFileName = Path.GetFileNameWithoutExtension(firstFragmentFilePath);
            string firstFragmentFileExtension = Path.GetExtension(firstFragmentFilePath);

            // For fragment_trace.pcap the pattern is fragment_trace_*_*.pcap. This relies on the
            // split files having two underscore-separated parts inserted before the extension.
            string fragmentSearchPattern = firstFragmentFileName + "_*_*" + firstFragmentFileExtension;

            // Fragments of an earlier split of this capture are removed, so that only this run's
            // fragments match the patterns below.
            foreach (string oldFragmentFile in Directory.GetFiles(cacheDir, fragmentSearchPattern))
            {
                File.Delete(oldFragmentFile);
            }

            // Blocks until editcap exits. The exit code is not read, so a failed split only shows
            // up as a missing first fragment below.
            process.Start();
            process.WaitForExit();
            process.Close();

            string[] fragmentFiles = Directory.GetFiles(cacheDir, fragmentSearchPattern);

            if (fragmentFiles.Length > 1)
            {
                string message = string.Format("The PCAP file has been fragmented into {0} files. Generating diagrams from the first fragment.", fragmentFiles.Length);
                callback.DisplayMessage(message, ProgressWindow.MessageType.INFORMATION);
            }

           
            // Exactly one file whose first inserted part is 00000 must exist. None throws "Did not
            // find file", and more than one throws the duplicate error.
            string firstFragmentSearchPattern = firstFragmentFileName + "_00000_*" + firstFragmentFileExtension;
            string[] firstFragmentFiles = Directory.GetFiles(cacheDir, firstFragmentSearchPattern);
            if (firstFragmentFiles.Length == 1)
            {
                wiresharkLogFilePath = firstFragmentFiles[0];
            }
            else if (firstFragmentFiles.Length > 1)
            {
                throw new InvalidOperationException("Duplicate split files detected");
            }
            else
            {
                throw new InvalidOperationException("Did not find file: " + wiresharkLogFilePath);
            }
          
            return wiresharkLogFilePath;
        }

        /// <summary>
        /// Writes the tshark script into the fragment's directory and runs it so that it writes a
        /// raw_ file beside the target PDML. That raw file is then cleaned into the target path.
        /// For example, cache\trace.pdml.xml is first produced as cache\raw_trace.pdml.xml.
        /// </summary>
        private static void ConvertToPdml(string wiresharkLogFilePath, IProgressCallback callback, string wiresharkPdmlFilePath)
        {
            string pcap2pdmlScript = GenerateScriptForPdmlGeneration(Path.GetDirectoryName(wiresharkLogFilePath));
            string rawFilePath = GetRawFilePath(wiresharkPdmlFilePath);


            Process process = new Process() { EnableRaisingEvents = false, StartInfo = { FileName = pcap2pdmlScript } };
           
            callback.DisplayMessage("Generating PDML file from PCAP: " + wiresharkLogFilePath, ProgressWindow.MessageType.INFORMATION);

            process.StartInfo.Arguments = String.Format("\"{0}\" \"{1}\"", wiresharkLogFilePath, rawFilePath); 
            // Outside Windows the script is a POSIX sh script, run through /bin/sh.
            if (!IsWindows)
            {
                process.StartInfo.Arguments = "\"" + pcap2pdmlScript + "\" " + process.StartInfo.Arguments;
                process.StartInfo.FileName = "/bin/sh";
            }
            // With shell execution the script's output redirection runs in the script's own shell,
            // not in this process.
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            process.Start();
            process.WaitForExit();
            process.Close();

            CleanupPdmlFile(rawFilePath, wiresharkPdmlFilePath);
            callback.DisplayMessage("Sucessfully generated PDML file from PCAP: " + wiresharkPdmlFilePath, ProgressWindow.MessageType.INFORMATION);
        }

        /// <summary>
        /// Adds a raw_ prefix in the same directory, for example C:\logs\cache\trace.pdml.xml
        /// becomes C:\logs\cache\raw_trace.pdml.xml.
        /// </summary>
        private static string GetRawFilePath(string wiresharkPdmlFilePath)
        {
            string directory = Path.GetDirectoryName(wiresharkPdmlFilePath);
            string originalFileName = Path.GetFileName(wiresharkPdmlFilePath);
            string rawFilePath = Path.Combine(directory, "raw_" + originalFileName);
            return rawFilePath;
        }

        public static string RemoveInvalidXmlChars(string text)
        {

            // From xml spec valid chars:
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF. A surrogate
            // pair stands for one character of [#x10000-#x10FFFF], so both of its halves are kept.
            return new string(text.Where((ch, i) => System.Xml.XmlConvert.IsXmlChar(ch) || char.IsSurrogatePair(text, i) || (i > 0 && char.IsSurrogatePair(text, i - 1))).ToArray());
        }


        /// <summary>
        /// Works line by line, so the whole PDML is never held in memory; each line is written back
        /// with WriteLine's newline. The raw file is deleted only after both streams are closed. If
        /// an exception is thrown first, the raw file is left on disk.
        /// </summary>
        private static void CleanupPdmlFile(string rawFileName, string cleanedUpFileName)
        {
            // 
            // Read the raw file line by line. 
            // Check for invalid characters in XML. 
            // Generate the file line by line. 
            // 
            using (System.IO.StreamReader sr = new System.IO.StreamReader(rawFileName))
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(cleanedUpFileName))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = RemoveInvalidXmlChars(line);
                        sw.WriteLine(line);
                    }
                }
            }

            // 
            // Delete the raw file. 
            // 
            System.IO.File.Delete(rawFileName);
        }


        /// <summary>
        /// Generates a batch command file which calls tshark with the command line for generating piped output  
        /// </summary>
        private static string GenerateScriptForPdmlGeneration(string wiresharkLogFileDirectory)
        {
            // Environment variables in the configured path, such as %ProgramFiles%, are expanded
            // before the existence check; the error message shows the unexpanded setting.
            string tsharkPath = Environment.ExpandEnvironmentVariables(OptionsForm.Config.TsharkPath);

            if (!File.Exists(tsharkPath))
            {
                throw new InvalidOperationException("Could not find tshark at the path: " + OptionsForm.Config.TsharkPath + " (Check tshark path in Options Dialog)");
            }

            //
            // Use a single batch file 
            //
            string scriptPath = Path.Combine(wiresharkLogFileDirectory, IsWindows ? "pcap2pdml.bat" : "pcap2pdml.sh");
            // The script is written on each run, so a changed tshark path in the options reaches it.

            // %1 ("$1" in sh) is the capture and %2 ("$2") is the raw PDML output path, which are
            // passed quoted in that order by ConvertToPdml.
            string scriptContents = String.Format(IsWindows ? "\"{0}\" -r %1 -T pdml > %2\n" : "\"{0}\" -r \"$1\" -T pdml > \"$2\"\n", 
                tsharkPath
                );

            File.WriteAllText(scriptPath, scriptContents);

            return scriptPath;
        }

        /// <summary>
        /// True only on the Win32NT platform; everything else gets the sh script run through
        /// /bin/sh.
        /// </summary>
        internal static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool IsFileAlreadyPresent(string sourceFilePath, string targetFilePath)
        {
            // The target must be strictly newer than the source, so equal timestamps cause the
            // PDML to be regenerated.
            return File.Exists(targetFilePath) && File.GetLastWriteTime(targetFilePath) > File.GetLastWriteTime(sourceFilePath);
        }


        /// <summary>
        /// Reads the filters from the template file and prepares the FDL generator
        /// </summary>
        private static void ReadFilters(string templateFile)
        {
            MessageFilter.Node.Initialize();
            m_fdlGenerator.Initialize();
            ValidateTemplateFile(templateFile);

            XmlReader reader = new XmlTextReader(templateFile);

            try
            {
                while (reader.Read())
                {
                    // MoveToContent skips whitespace, comments and processing instructions, so the
                    // element checks see only content nodes.
                    reader.MoveToContent();

                    if (reader.NodeType == XmlNodeType.Element
                        && IsMessageTag(reader.Name))
                    {
                        m_fdlGenerator.AddFilter(reader);
                    }
                }
                // 
                // Done reading filter file
                // 
                m_callback.StepTo(20);
                m_callback.DisplayMessage("Loaded Template File: " + templateFile, ProgressWindow.MessageType.INFORMATION);

                // The details folder and stylesheet are written only when hyperlinks to message
                // details are enabled.
                if (OptionsForm.Config.IncludeHyperlinksToMessageDetails)
                {
                    Directory.CreateDirectory(OptionsForm.Config.GenerationDetailsPath);
                    CSSFile.Write();
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// An exact, case-sensitive match against eleven tag names; any other element in the
        /// template is skipped by ReadFilters.
        /// </summary>
        private static bool IsMessageTag(string tagName)
        {
            return tagName == "message"
                || tagName == "wifi-message"
                || tagName == "mac-message"
                || tagName == "ip-message"
                || tagName == "udp-message"
                || tagName == "tcp-message"
                || tagName == "sctp-message"
                || tagName == "ipv6-message"
                || tagName == "udpv6-message"
                || tagName == "tcpv6-message"
                || tagName == "sctpv6-message";
        }

        /// <summary>
        /// Expects FXT.xsd next to the executable. ReportValidationWarnings sends warnings as well
        /// as errors to ValidationCallBack, so either one aborts the run.
        /// </summary>
        private static void ValidateTemplateFile(string templateFile)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;

            string schemaPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "FXT.xsd");
            settings.Schemas.Add(null, schemaPath);
            settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

            // Create the XmlReader object.
            using (XmlReader reader = XmlReader.Create(templateFile, settings))
            {
                // Parse the file. 
                while (reader.Read()) ;
            }
        }

        // Display any validation errors.
        private static void ValidationCallBack(object sender, System.Xml.Schema.ValidationEventArgs exception)
        {
            // Throwing here stops the parse loop in ValidateTemplateFile. The exception passes out
            // of ReadFilters to the catch in VisualEtherMainThread, which shows its message.
            throw new ArgumentException(exception.Message);
        }

        /// <summary>
        /// Applies option settings to the filter nodes, clears earlier FDL contents, loads the
        /// hosts dictionary from the PDML's directory and creates the output folder. It then passes
        /// every packet start element to the generator.
        /// </summary>
        private static void ProcessPdmlFile(string pdmlFile)
        {
            MessageFilter.Node.ApplyOptionSettings();

            XmlTextReader reader = new XmlTextReader(pdmlFile);
            try
            {
                m_fdlGenerator.ResetFDLContents();

                // 
                // Load the Host file if any
                //
                string pdmlFileDirectory = Path.GetDirectoryName(pdmlFile);

                m_fdlGenerator.GenerateHostsDictionary(pdmlFileDirectory);

                m_fdlGenerator.FolderForFDL = OptionsForm.Config.GenerationPath;
                Directory.CreateDirectory(m_fdlGenerator.FolderForFDL);

                // 
                // Iterate through the PDML file. 
                // 
                while (reader.Read())
                {
                    reader.MoveToContent();

                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "packet")
                    {
                        m_fdlGenerator.ProcessPacket(reader);
                    }
                }
                m_callback.StepTo(40);
                // The generator sets this flag while processing packets; the run continues with a
                // warning instead of failing.
                if (m_fdlGenerator.IgnoredMessagesDueToTooManyEntities == true)
                {
                    m_callback.DisplayMessage("The PCAP file contained interactions between too many entities: Some messages were ignored", ProgressWindow.MessageType.WARNING);
                }

                m_callback.DisplayMessage("Loaded PDML File and Read All Filters", ProgressWindow.MessageType.INFORMATION);
            }
            finally
            {
                // Closed on every path, so a failed run leaves the PDML file free for the next.
                reader.Close();
            }
        }

        /// <summary>
        /// The PDML path is passed straight to the generator, which does the writing; this method
        /// only advances progress and reports.
        /// </summary>
        private static void StoreFdlFile(string xmlLogFile)
        {
            m_fdlGenerator.StoreFdlFile(xmlLogFile);
            m_callback.StepTo(60);
            m_callback.DisplayMessage("Stored FDL File", ProgressWindow.MessageType.INFORMATION);
        }
    }
}
