/*
 * Builds a sequence-diagram description in FDL from packets that arrive as XML, then writes it to
 * a sequence.fdl file. ProcessPacket reads one packet's elements into the shared PacketList and
 * into each filter. It asks the filters in turn to append a statement to m_FDLContents and records
 * the accepted source and destination in ObjectManager. StoreFdlFile then writes a header holding
 * the entity declarations drawn from those recorded endpoints, followed by the collected lines and
 * a closing brace, so it must run after the packets have been processed. GenerateHostsDictionary
 * fills a static address-to-host map that GetHostName and GetHostEndpoint read; until it runs,
 * every lookup misses and the address is used as given.
 */
using static VisualEther.MessageFilter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace VisualEther
{
    public class FdlGenerator
    {
        private string m_styleAndThemeFile = string.Empty;
        private string m_folderForFDL;
        private string m_hostsTextFile = string.Empty;
        private FilterManager m_filterManager = new FilterManager();
        private ObjectManager m_objectManager = new ObjectManager();
        /// <summary>
        /// Statement lines appended by the filters through a ref parameter and written in order by
        /// StoreFdlFile; Initialize leaves it alone, and only ResetFDLContents empties it.
        /// </summary>
        private ArrayList m_FDLContents = new ArrayList();
        /// <summary>
        /// Set when a filter reports TooManyEntities for a packet; Initialize and ResetFDLContents
        /// clear it again.
        /// </summary>
        private bool ignoredMessagesDueToTooManyEntities;
        /// <summary>
        /// Static, so the scene path set by the last SetupSequenceProject call is shared by every
        /// instance.
        /// </summary>
        private static string m_sequenceProjectFile = string.Empty;
        /// <summary>
        /// Static and shared across instances. Keys are a Node's FullObjectName with " ." and " :"
        /// collapsed, and the first line seen for an address wins; lookups rebuild the same form
        /// from the address part before the port delimiter.
        /// </summary>
        private static Dictionary<string, IPAddressComplete> ipAddressToHostNameTranslator = new Dictionary<string, IPAddressComplete>();

        public void Initialize()
        {
            // Sets the filter count back to zero, so filters must be added again, and empties the
            // declaration tables; collected FDL lines are kept.
            m_filterManager.Initialize();
            m_objectManager.Initialize();
            ignoredMessagesDueToTooManyEntities = false;
        }

        public void AddFilter(XmlReader reader)
        {
            m_filterManager.AddFilter(reader);
        }

        /// <summary>
        /// Expects the reader to be inside a packet and consumes nodes up to and including the
        /// closing packet tag, leaving the reader ready for the next packet.
        /// </summary>
        public void ProcessPacket(XmlReader reader)
        {
            bool readOneMorePacketElement = true;
            // Filter elements and PacketList hold per-packet values, so they are cleared before
            // this packet's elements are read.
            m_filterManager.ResetFilterElements();
            PacketList.Clear();
            // Depth reported with each element: a non-empty element raises it for its children and
            // its end tag lowers it again, so siblings share a level; an empty element such as
            // <field/> leaves it unchanged.
            int nestingLevel = 0;

            // The flag is tested before Read(), so the reader stops on the closing packet tag.
            while (readOneMorePacketElement && reader.Read())
            {
                // Skips comments and whitespace so that the switch below only sees content nodes.
                reader.MoveToContent();

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        m_filterManager.ReadPacketElements(reader, nestingLevel);

                        if (!reader.IsEmptyElement)
                            nestingLevel++;

                        break;

                    case XmlNodeType.EndElement:

                        nestingLevel--;

                        // End tags of nested elements only lower the depth; only the packet's own
                        // end tag ends the loop.
                        if (reader.Name == "packet")
                            readOneMorePacketElement = false;

                        break;
                }
            }

            // The first filter that reports anything other than DidNotMatch decides the status,
            // and that filter's endpoints become the selected nodes.
            var status = m_filterManager.AddFDLStatement(ref m_FDLContents, this);

            if (status == StatementStatus.AddedStatement)
            {
                // A details page is written only for packets that produced a statement, under that
                // packet's frame number.
                if (OptionsForm.Config.IncludeHyperlinksToMessageDetails)
                    WritePacketDetails();

                // Registering both endpoints lets later axis-limit checks and the header
                // declarations see them; an endpoint whose FullObjectName is already known is not
                // added again.
                m_objectManager.AddObject(m_filterManager.SelectedSourceNode);
                m_objectManager.AddObject(m_filterManager.SelectedDestinationNode);
            
            }
            else if (status == StatementStatus.TooManyEntities)
            {
                // The packet is dropped without registering its endpoints, and the flag stays set
                // until a reset.
                ignoredMessagesDueToTooManyEntities = true;
            }
        }

        private void WritePacketDetails()
        {
            // Plain concatenation, so GenerationDetailsPath has to end with a separator; frame
            // number 42 gives GenerationDetailsPath + "42.htm". PacketList.FrameNumber is the
            // value ReadPacketElements took from the frame.number element of this packet.
            PacketDetailsFile.FileName = OptionsForm.Config.GenerationDetailsPath + PacketList.FrameNumber + ".htm";

            // StreamWriter(string) creates or overwrites the file, and disposing it closes the
            // file even if copying the packet throws.
            using (var PacketDetailsFileWriter = new StreamWriter(PacketDetailsFile.FileName))
            {
                PacketDetailsFile.WriteHeader(PacketDetailsFileWriter);
                PacketDetailsFile.CopyPacket(PacketDetailsFileWriter);
                PacketDetailsFile.WriteTrailer(PacketDetailsFileWriter);
            }
        }

        /// <summary>
        /// Folder that receives sequence.fdl and the copied style file; it must be set before
        /// StoreFdlFile runs.
        /// </summary>
        public string FolderForFDL
        {
            set { m_folderForFDL = value; }
            get { return m_folderForFDL; }
        }

        /// <summary>
        /// Prepares the folder named after the log file without its extension, for example
        /// C:\logs\call.xml gives C:\logs\call. It copies the scene file there and, when hyperlinks
        /// are enabled, the HTML support files.
        /// </summary>
        public static void SetupSequenceProject()
        {
            string sourceFile = Path.GetDirectoryName(Application.ExecutablePath);
            
            // The log file name must contain a dot: LastIndexOf returns -1 otherwise and Substring
            // throws ArgumentOutOfRangeException.
            int dotPosition = OptionsForm.Config.WiresharkLogFile.LastIndexOf('.');
            string destinationLocation = OptionsForm.Config.WiresharkLogFile.Substring(0, dotPosition);

            // Changes the process-wide current directory, which affects every relative path
            // resolved afterwards; it throws if the folder does not exist.
            Directory.SetCurrentDirectory(destinationLocation);

            // The leading backslash is needed because the name is joined by concatenation rather
            // than Path.Combine; only the exact string "6.X" selects the first name.
            string SequenceSceneFileName = (OptionsForm.Config.EventStudioVersion == "6.X") ? "\\SequenceProject.scn" : "\\project.scn.json";
            string sourceSceneFile = sourceFile + SequenceSceneFileName;
            SequenceProjectFile = destinationLocation + SequenceSceneFileName;

            // The copy is skipped when Startup.IsFileAlreadyPresent returns true for the pair;
            // otherwise any existing file is overwritten.
            if (!Startup.IsFileAlreadyPresent(sourceSceneFile, SequenceProjectFile))
            {
                File.Copy(sourceSceneFile, SequenceProjectFile, true);
            }

            if (OptionsForm.Config.IncludeHyperlinksToMessageDetails)
            {
                CopyHtmlSupportFilesForPacketDetails(sourceFile, destinationLocation);
            }
        }

        private static void CopyHtmlSupportFilesForPacketDetails(string sourcePath, string destinationPath)
        {
            string htmlSourcePath = Path.Combine(sourcePath, "html");
            // The HTML files go into the configured details subfolder under the destination,
            // beside the scene file.
            string htmlDestinationPath = Path.Combine(destinationPath, OptionsForm.Config.DetailsSubFolder);

            if (!Startup.IsFileAlreadyPresent(htmlSourcePath, htmlDestinationPath))
            {
                // copySubDirs is false, so only the top-level files of the html folder are copied.
                FileInstaller.DirectoryCopy(htmlSourcePath, htmlDestinationPath, false);
            }
        }

        /// <summary>
        /// Writes sequence.fdl into FolderForFDL in a fixed order: header, collected lines,
        /// trailer. The header's declarations come from endpoints recorded during ProcessPacket, so
        /// packets must be processed first.
        /// </summary>
        public void StoreFdlFile(string xmlLogFile)
        {
            SetupSequenceProject();

            // File.CreateText overwrites any earlier sequence.fdl; a null FolderForFDL makes
            // Path.Combine throw before anything is written.
            using (var fdlFile = File.CreateText(SetupFdlPath(FolderForFDL)))
            {
                // The log file's base name, passed through ConvertToFdlOpcodeString, becomes the
                // feature title.
                string featureName = Path.GetFileNameWithoutExtension(xmlLogFile);

                featureName = MessageFilter.Utilities.ConvertToFdlOpcodeString(featureName);

                AddFdlHeader(fdlFile, featureName);
           
                for (int indexOfFdlLine = 0; indexOfFdlLine < m_FDLContents.Count; indexOfFdlLine++)
                {
                    fdlFile.WriteLine(m_FDLContents[indexOfFdlLine]);
                }
            
                AddFdlTrailer(fdlFile);            
            }
        }

        /// <summary>
        /// Reloaded from the configuration each time a header is written; an empty string means no
        /// style file is included.
        /// </summary>
        public string StyleAndThemeFile
        {
            get => m_styleAndThemeFile;
            private set => m_styleAndThemeFile = value;
        }

        /// <summary>
        /// The path as stored.
        /// </summary>
        public string HostsTextFile
        {
            get
            {
                return m_hostsTextFile;
            }

            private set => m_hostsTextFile = value;
        }

        /// <summary>
        /// Set by SetupSequenceProject to the scene file path inside the log file's folder.
        /// </summary>
        public static string SequenceProjectFile
        {
            get { return m_sequenceProjectFile; }
            private set { m_sequenceProjectFile = value; }
        }

        private string SetupFdlPath(string path)
        {
            return Path.Combine(path, "sequence.fdl");
        }

        /// <summary>
        /// Writes, in order: an optional #include of the style file, the HYPERLINK define, the
        /// entity declarations and the opening line of the feature block, whose brace AddFdlTrailer
        /// closes.
        /// </summary>
        private void AddFdlHeader(StreamWriter fwriter, string title)
        {
            StyleAndThemeFile = OptionsForm.Config.StyleAndThemeFilePath;
            
            if (StyleAndThemeFile != string.Empty)
            {
                string styleAndThemeFileNameOnly = Path.GetFileName(StyleAndThemeFile);

                string targetLocationForStyleAndThemeFilename = Path.Combine(FolderForFDL, styleAndThemeFileNameOnly);
                
                // The style file is copied next to sequence.fdl, unless IsFileAlreadyPresent
                // returns true, so that the bare file name in the #include resolves from there.
                if (!Startup.IsFileAlreadyPresent(StyleAndThemeFile, targetLocationForStyleAndThemeFilename))
                {
                    File.Copy(StyleAndThemeFile, targetLocationForStyleAndThemeFilename, true);
                }

                fwriter.WriteLine(string.Format("#include \"{0}\"", styleAndThemeFileNameOnly));
            }

            fwriter.WriteLine(@"#define HYPERLINK ./details");

            // The declarations must come before the feature block, because the statements inside
            // it refer to these entities.
            this.m_objectManager.WriteFdlDeclarations(fwriter);

            // Doubled braces are format escapes, so the title "call" produces {VisualEther}
            // feature "call" {.
            fwriter.WriteLine(string.Format("{{VisualEther}} feature \"{0}\" {{", title));
            if (OptionsForm.Config.IncludeHyperlinksToMessageDetails)
            {
                fwriter.WriteLine(string.Format("|= Click on message name to see field level details. =|"));
            }
        }

        private void AddFdlTrailer(StreamWriter fwriter)
        {
            fwriter.WriteLine("}");
        }

        // find the host name for a given ip address. If not found in 
        // the HOSTS.txt file, the ip address is returned
        public static string GetHostName(string ipAddress)
        {
            // Strips the space before each '.' and ':' and keeps only the text before the first
            // PortDelimiter match; PortDelimiter is used as a regex pattern.
            string modIpAddress = ipAddress.Replace(" .", ".").Replace(" :",":");

            modIpAddress = Regex.Split(modIpAddress, Utilities.PortDelimiter)[0];
            // The delimiter is appended again so that the key has the same form as the keys stored
            // when ports are in use.
            if (Node.IsPortRequired)
                modIpAddress += Utilities.PortDelimiter;
            if (ipAddressToHostNameTranslator.ContainsKey(modIpAddress))
            {
                // Only the host's object part is returned, because HostsFileString holds
                // node.Object; on a miss the caller's original, unnormalized string comes back.
                return ipAddressToHostNameTranslator[modIpAddress].HostsFileString;
            }
            else
            {
                return ipAddress;
            }
        }

        /// <summary>
        /// Maps a node to the host from the HOSTS file by the same key scheme as GetHostName. When
        /// no host matches, it builds an endpoint from the node itself.
        /// </summary>
        public static MessageEndpoint GetHostEndpoint(Node node)
        {
            string nodeObject = node.FullObjectName;
            
            string strippedObjectName = nodeObject.Replace(" .", ".").Replace(" :", ":");
            string[] ipAddressSplit = Regex.Split(strippedObjectName, Utilities.PortDelimiter);
            
            string modIpAddress = ipAddressSplit[0];

            if (Node.IsPortRequired)
                modIpAddress += Utilities.PortDelimiter;

            if (ipAddressToHostNameTranslator.ContainsKey(modIpAddress))
            {
                var endpoint = ipAddressToHostNameTranslator[modIpAddress].Endpoint;

                if (Node.IsPortRequired)
                {
                    // Keeps the port suffix by replacing only the address part of the name, with
                    // its spaces removed as in the key, with the host object name.
                    var port = strippedObjectName.Replace(ipAddressSplit[0], endpoint.FullObjectName);
                    return new MessageEndpoint(endpoint.FullComponentName, endpoint.FullObjectName, port);
                }

                return endpoint;
            }
            else
            {
                // On a miss with ports in use, the address part serves as the object name and the
                // full name, with its port, is passed as the third argument.
                if (Node.IsPortRequired)
                    return new MessageEndpoint(node.FullComponentName, ipAddressSplit[0], node.FullObjectName);
                else
                    return new MessageEndpoint(node);
            }
        }

        /// <summary>
        /// Loads HOSTS.txt from the given folder, or failing that from the configured path, into
        /// the static translator. A file that cannot be parsed is ignored with a message box.
        /// </summary>
        public void GenerateHostsDictionary(string path)
        {
            HostNameChecker checker = new HostNameChecker();
            // we otherwise get HOSTS.txt relative to where
            // the generated and compiled seq.exe resides
            // and not relative to the XML log file path
            HostsTextFile = path + @"\HOSTS.txt";

            if (!File.Exists(HostsTextFile))
            {
                // check for the file at the known path
                HostsTextFile = OptionsForm.Config.HOSTSFilePath;

                // An empty configured path skips parsing entirely and leaves the translator empty.
                HostsTextFile = HostsTextFile.Trim();
            }

            // Cleared before parsing, and again when the file is ignored, so a refused or empty
            // file leaves no entries.
            ipAddressToHostNameTranslator.Clear();

            // Part count of the first accepted host name; every later host name must split into
            // the same number of parts.
            int? dotCount = null;

            if (HostsTextFile != string.Empty)
            {
                // Opened outside the try block, so a missing or unreadable file throws from here
                // and none of the handlers below catch it.
                StreamReader textReader = new StreamReader(HostsTextFile);

                try
                {
                    string aLine = textReader.ReadLine();

                    while (aLine != null)
                    {
                        // Runs of spaces and of tabs are collapsed, so the split below gives one
                        // address field and one host name field with no empty entries from
                        // repeats.
                        aLine = MessageFilter.Utilities.RemoveConsecutiveCharacters(aLine, ' ');
                        aLine = MessageFilter.Utilities.RemoveConsecutiveCharacters(aLine, '\t');

                        string[] lineEntries = aLine.Trim().Split(new Char[] { ' ', '\t' });

                        // Skips blank or whitespace-only lines, lines with an address and no host
                        // name, and comment lines whose address field contains "#", also indented.
                        if (lineEntries.Length > 1 && !lineEntries[0].Contains("#"))
                        {
                            // Refreshes Node's option settings before the nodes for this line are
                            // built.
                            Node.ApplyOptionSettings();

                            Node node = new Node("source");

                            // The host name is split into at most three parts; they are read as
                            // object, processor and module in that order.
                            string[] hostNameSplit = node.PrepareNode(lineEntries[1], null);

                            // IPAddress.Parse throws FormatException for a malformed address; that
                            // exception is caught below, empties the translator and ignores the
                            // whole file.
                            IPAddress sourceIpForSubnet = System.Net.
                                IPAddress.Parse(lineEntries[0]);

                            IPAddress destinationIpForSubnet = System.Net.
                                IPAddress.Parse(lineEntries[0]);

                            Node defaultSourceNode = new Node(sourceIpForSubnet, lineEntries[0], null);
                            Node defaultDestinationNode = new Node(destinationIpForSubnet, lineEntries[0], null);

                            if (dotCount.HasValue)
                            {
                                // An InvalidOperationException is not among the handlers below. It
                                // reaches the caller after finally closes the reader, and entries
                                // added for earlier lines stay in the translator.
                                if (hostNameSplit.Length !=
                                    dotCount.Value)
                                    throw new InvalidOperationException(
                                          "All host names should contain the" +
                                          " same number of dots");
                            }
                            else
                            {
                                dotCount = hostNameSplit.Length;
                            }

                            // Parts missing from the host name are filled from a node built from
                            // the address itself, for example ["web","rack1"] gives object web,
                            // processor rack1 and the address node's module. Both default nodes
                            // come from the same address, so either one can supply the defaults.
                            switch (hostNameSplit.Length)
                            {
                                case (3):
                                    node.Module = hostNameSplit[2];
                                    node.Processor = hostNameSplit[1];
                                    node.Object = hostNameSplit[0];
                                    break;

                                case (2):
                                    node.Module = defaultSourceNode.Module;
                                    node.Processor = hostNameSplit[1];
                                    node.Object = hostNameSplit[0];
                                    break;

                                case (1):
                                    node.Module = defaultSourceNode.Module;
                                    node.Processor = defaultDestinationNode.Processor;
                                    node.Object = hostNameSplit[0];
                                    break;

                                default:
                                    throw new InvalidOperationException(
                                          "Host names must contain 0, 1 or 2 dots");
                            }

                            // The raw host name is also checked against the names accepted earlier
                            // in this file; a conflict is reported the same way as a part-count
                            // mismatch.
                            if (!checker.CheckHostName(lineEntries[1]))
                                throw new InvalidOperationException(
                                    "Host names should not contain duplicate components");

                            IPAddress IpForType = System.Net.
                                IPAddress.Parse(lineEntries[0]);

                            IPAddressComplete complete;
                            complete.Type = IpForType.AddressFamily;
                            complete.Endpoint = new MessageEndpoint(node.Module, node.Processor, node.Object);
                            // Only the object part is kept as the display string that GetHostName
                            // returns.
                            complete.HostsFileString = node.Object;

                            Node temporaryNode = new Node(IpForType, lineEntries[0], null);
                            // The key is built from a Node's FullObjectName, the same form
                            // GetHostEndpoint reads from node.FullObjectName.
                            string modIpAddress = temporaryNode.FullObjectName;

                            modIpAddress = modIpAddress.Replace(" .", ".");
                            modIpAddress = modIpAddress.Replace(" :", ":");

                            // A repeated address keeps its first host mapping, and later lines for
                            // it are dropped.
                            if (!ipAddressToHostNameTranslator.ContainsKey(modIpAddress))
                                ipAddressToHostNameTranslator.Add(modIpAddress, complete);
                        }

                        aLine = textReader.ReadLine();
                    }
                }
                catch (ThreadAbortException)
                {
                    // no action required if thread is aborted
                }
                catch (ArgumentNullException e)
                {
                    // Entries added before the failing line are removed, so a rejected file leaves
                    // no partial mapping.
                    ipAddressToHostNameTranslator.Clear();
                    MessageBox.Show(e.Message + @" Ignoring HOSTS.txt file.");
                    return;
                }
                catch (ArgumentException e)
                {
                    ipAddressToHostNameTranslator.Clear();
                    MessageBox.Show(e.Message + @" Ignoring HOSTS.txt file.");
                    return;
                }
                catch (FormatException e)
                {
                    ipAddressToHostNameTranslator.Clear();
                    MessageBox.Show(e.Message + @" Ignoring HOSTS.txt file.");
                    return;
                }
                finally
                {
                    // Runs on every path out of the try, including the early returns and uncaught
                    // exceptions.
                    textReader.Close();
                }
            }
        }

        public bool IgnoredMessagesDueToTooManyEntities
        {
            get { return this.ignoredMessagesDueToTooManyEntities; }
            private set { this.ignoredMessagesDueToTooManyEntities = value; }
        }

        /// <summary>
        /// True only when no packet has produced a statement since the last reset.
        /// </summary>
        public bool IsFDLContentsEmpty()
        {
            bool empty = false;

            if (m_FDLContents.Count == 0)
                empty = true;

            return empty;
        }

        /// <summary>
        /// Clears the lines and the flag but not the declaration tables or the filters, which only
        /// Initialize resets.
        /// </summary>
        public void ResetFDLContents()
        {
            m_FDLContents.Clear();
            this.ignoredMessagesDueToTooManyEntities = false;
        }

        /// <summary>
        /// Validates each host name against the names it accepted before, splitting on '.' into
        /// object, component and module. Accepted names are remembered; a rejected name is not. For
        /// example, after web.rack1.dc1, db.rack1.dc1 passes but db.rack1.dc2 fails, because rack1
        /// would then sit in two modules.
        /// </summary>
        public class HostNameChecker
        {
            private const int Object = 0, Component = 1, Module = 2;
            private List<string[]> previousHosts = new List<string[]>();

            public bool CheckHostName(string hostname)
            {
                string[] currentHostSplit = hostname.Split('.');

                // Rejects a name that repeats a part of its own, such as a.a.
                if (currentHostSplit.Length != currentHostSplit.Distinct().Count())
                    return false;

                if (currentHostSplit.Length > 2)
                {
                    // For three parts: the object must not appear anywhere in an earlier name, the
                    // component must not be an earlier object or module, and the module must not
                    // be an earlier object or component.
                    if (IsHostNameTokenRepeated(currentHostSplit[Object])
                        || IsHostNameTokenRepeated(currentHostSplit[Component],
                            previousHostSplit => new[] { previousHostSplit[Object], previousHostSplit[Module] })
                        || IsHostNameTokenRepeated(currentHostSplit[Module],
                            previousHostSplit => previousHostSplit.Take(2))
                        )
                        return false;
                }
                else if (currentHostSplit.Length == 2)
                {
                    // For two parts: the object must not appear in any earlier name, and the
                    // component must not be an earlier object.
                    if (IsHostNameTokenRepeated(currentHostSplit[Object])
                    || IsHostNameTokenRepeated(currentHostSplit[Component],
                       previousHostSplit => previousHostSplit.Take(1))
                    )
                        return false;
                }
                else if (currentHostSplit.Length < 2)
                {
                    if (IsHostNameTokenRepeated(currentHostSplit[Object]))
                        return false;
                }

                if (currentHostSplit.Length > 1)
                {
                    foreach (string[] previousHost in previousHosts)
                    {
                        // Cross-checks against each earlier name: a component may not reuse an
                        // earlier object, may not move to a different module, and may not swap
                        // roles with an earlier module.
                        if (currentHostSplit[Component] == previousHost[Object])
                            return false;
                        if (currentHostSplit[Component] == previousHost[Component] &&
                            currentHostSplit.Length > 2 && currentHostSplit[Module] != previousHost[Module])
                            return false;
                        if (currentHostSplit.Length > 2 && currentHostSplit[Component] == previousHost[Module])
                            return false;
                        if (currentHostSplit.Length > 2 && currentHostSplit[Module] == previousHost[Component])
                            return false;
                    }
                }

                // Recorded only after every check has passed, so later names are compared only
                // with accepted ones.
                previousHosts.Add(currentHostSplit);

                return true;
            }

            private bool IsHostNameTokenRepeated(string token, Func<string[], IEnumerable<string>> tokenSelector)
            {
                // Flattens the selected parts of every earlier name into one sequence and searches
                // it for the token.
                return previousHosts.SelectMany(tokenSelector).Contains(token);
            }

            private bool IsHostNameTokenRepeated(string token)
            {
                // The identity selector searches every part of every earlier name.
                return IsHostNameTokenRepeated(token, x => x);
            }
        }

        internal bool HasMessageAxisLimitBeenExceeded(MessageEndpoint sourceEndpoint, MessageEndpoint destinationEndpoint)
        {
            return m_objectManager.HasMessageAxisLimitBeenExceeded(sourceEndpoint, destinationEndpoint);
        }

        /// <summary>
        /// Holds the message filters in the order they were added and forwards each packet element
        /// to all of them. Once 500 filters are held, further AddFilter calls are silently ignored.
        /// </summary>
        private class FilterManager
        {
            private const int MAX_MESSAGE_FILTERS = 500;

            private int m_filterCount;
            private MessageFilter[] m_messageFilter = new MessageFilter[MAX_MESSAGE_FILTERS];
            private MessageEndpoint m_selectedSourceNode;
            private MessageEndpoint m_selectedDestinationNode;

            public MessageEndpoint SelectedSourceNode
            {
                get { return m_selectedSourceNode; }
            }

            public MessageEndpoint SelectedDestinationNode
            {
                get { return m_selectedDestinationNode; }
            }

            public void Initialize()
            {
                m_filterCount = 0;
            }

            public void AddFilter(XmlReader reader)
            {
                if (m_filterCount < MAX_MESSAGE_FILTERS)
                {
                    m_messageFilter[m_filterCount] = new MessageFilter();
                    m_messageFilter[m_filterCount++].Initialize(reader);
                }
            }

            /// <summary>
            /// Tries the filters in order and stops at the first that reports anything other than
            /// DidNotMatch. With no filters it returns DidNotMatch.
            /// </summary>
            public StatementStatus AddFDLStatement(ref ArrayList contentsFDL, FdlGenerator fdlGenerator)
            {
                StatementStatus status = StatementStatus.DidNotMatch;

                for (int indexOfCurrentFilter = 0; indexOfCurrentFilter < m_filterCount; indexOfCurrentFilter++)
                {
                    // Every call overwrites the selected nodes through the out parameters, so
                    // afterwards they hold what the last filter tried returned.
                    status = m_messageFilter[indexOfCurrentFilter].AddFdlStatement(ref contentsFDL, out m_selectedSourceNode, out m_selectedDestinationNode, fdlGenerator);

                    if (status != StatementStatus.DidNotMatch)
                        break;
                }
                
                return status;
            }

            public void ResetFilterElements()
            {
                for (int indexOfFilter = 0; indexOfFilter < m_filterCount; indexOfFilter++)
                {
                    m_messageFilter[indexOfFilter].ResetFilterElements();
                }
            }

            public void ReadPacketElements(XmlReader reader, int nestingLevel)
            {
                // GetAttribute returns null for an attribute the element lacks, and these nulls
                // are passed on as they are.
                string keyName = reader.GetAttribute("name");
                string keyShowName = reader.GetAttribute("showname");
                string keyValue = reader.GetAttribute("show");

                PacketList.Update(keyName, keyValue, keyShowName, nestingLevel);

                // The show value of frame.number names the details page that WritePacketDetails
                // writes.
                if (keyName == "frame.number")
                {
                    PacketList.FrameNumber = keyValue;
                }

                // Every filter sees every element, including elements that belong to other
                // protocols.
                for (int indexOfFilter = 0; indexOfFilter < m_filterCount; indexOfFilter++)
                {
                    m_messageFilter[indexOfFilter].ReadPacketElement(reader);
                }
            }
        }

        /// <summary>
        /// A value type, so the dictionary stores its own copy of each entry.
        /// </summary>
        public struct IPAddressComplete
        {
            public AddressFamily Type;
            public MessageEndpoint Endpoint;
            public string HostsFileString;
        }

        /// <summary>
        /// Tracks the distinct endpoints that appear in accepted statements, keyed by
        /// FullObjectName, and turns them into module, component and eternal declarations. The
        /// three Hashtables serve as sets of declaration lines, each storing the same string as key
        /// and value.
        /// </summary>
        private class ObjectManager
        {
            /// <summary>
            /// The number of distinct endpoints above which a message to an unseen endpoint is
            /// refused.
            /// </summary>
            private readonly int MAX_AXIS_IN_SEQUENCE_DIAGRAM = 81;
            private Dictionary<string, MessageEndpoint> objectInfo = new Dictionary<string, MessageEndpoint>();
            private Hashtable m_objectTable = new Hashtable();
            private Hashtable m_processorTable = new Hashtable();
            private Hashtable m_moduleTable = new Hashtable();

            public void AddObject(MessageEndpoint node)
            {
                if (!objectInfo.ContainsKey(node.FullObjectName))
                {
                    objectInfo[node.FullObjectName] = node;
                }
            }

            public bool HasMessageAxisLimitBeenExceeded(MessageEndpoint sourceEndpoint, MessageEndpoint destinationEndpoint)
            {
                // Returns true only when 81 or more endpoints are already known and at least one
                // of the two is new; a message between two known endpoints is always allowed.
                if (objectInfo.Count >= MAX_AXIS_IN_SEQUENCE_DIAGRAM)
                    if (!objectInfo.ContainsKey(sourceEndpoint.FullObjectName) || !objectInfo.ContainsKey(destinationEndpoint.FullObjectName))
                        return true;

                return false;
            }

            /// <summary>
            /// The deepest endpoint decides the declaration form for all of them. Depth 3 writes
            /// "M", "C" in "M" and "O" in "C"; depth 2 writes "C" and "O" in "C"; depth 1 writes
            /// "O"; depth 0 writes nothing.
            /// </summary>
            public void WriteFdlDeclarations(StreamWriter fwriter)
            {
                int maxDepth = 0;

                // The deepest entry sets the nesting level used for every declaration.
                foreach (var nodeKeyValuePair in objectInfo)
                {
                    if (nodeKeyValuePair.Value.Depth > maxDepth)
                    {
                        maxDepth = nodeKeyValuePair.Value.Depth;
                    }
                }

                string str;

                foreach (var nodeKeyValuePair in objectInfo)
                {
                    var node = nodeKeyValuePair.Value;

                    if (maxDepth == 3)
                    {
                        str = @"""" + node.Module + @"""";

                        if (!m_moduleTable.ContainsKey(str))
                        {
                            m_moduleTable.Add(str, str);
                        }

                        str = @"""" + node.FullComponentName + @""" in """ + node.Module + @"""";

                        if (!m_processorTable.ContainsKey(str))
                        {
                            m_processorTable.Add(str, str);
                        }
                    }
                    if (maxDepth == 2)
                    {
                        str = @"""" + node.FullComponentName + @"""";

                        if (!m_processorTable.ContainsKey(str))
                        {
                            m_processorTable.Add(str, str);
                        }
                    }

                    // Both depth 3 and depth 2 take this branch, so their objects are always
                    // declared inside a component.
                    if (maxDepth > 1)
                    {
                        str = @"""" + node.FullObjectName + @""" in """ + node.FullComponentName + @"""";

                        if (!m_objectTable.ContainsKey(str))
                        {
                            m_objectTable.Add(str, str);
                        }
                    }
                    if (maxDepth == 1)
                    {
                        str = @"""" + node.FullObjectName + @"""";

                        if (!m_objectTable.ContainsKey(str))
                        {
                            m_objectTable.Add(str, str);
                        }
                    }
                }

                // Hashtable order is hash order, so declarations within one kind do not follow the
                // order in which endpoints were seen; modules are written before components, and
                // components before eternals.
                WriteEntities(m_moduleTable, fwriter, @"module");
                WriteEntities(m_processorTable, fwriter, @"component");
                WriteEntities(m_objectTable, fwriter, @"eternal");
            }

            private void WriteEntities(Hashtable myList, StreamWriter fwriter, string strType)
            {
                IDictionaryEnumerator en = myList.GetEnumerator();

                while (en.MoveNext())
                {
                    fwriter.WriteLine(strType + ": " + en.Key);
                }

                Console.WriteLine();
            }

            /// <summary>
            /// Empties the declaration sets as well; otherwise lines from an earlier run would be
            /// written again.
            /// </summary>
            public void Initialize()
            {
                m_moduleTable.Clear();
                m_processorTable.Clear();
                m_objectTable.Clear();
                objectInfo.Clear();
            }

            /// <summary>
            /// Stores a Node together with copies of its object, processor and module strings. The
            /// property getters read the live Node, while Matches compares against the copies taken
            /// when the node was stored.
            /// </summary>
            private class ObjectInfo
            {
                private Node m_node = new Node("source");
                private string m_strObject = "";
                private string m_strProcessor = "";
                private string m_strModule = "";

                public ObjectInfo(Node node = null)
                {
                    if (node == null)
                    {
                        return;
                    }

                    Update(node);
                }

                public bool Matches(Node node)
                {
                    // Matches the same Node instance, or any node whose three name parts equal the
                    // stored copies.
                    return ReferenceEquals(node, m_node) || (node.Object == m_strObject && node.Processor == m_strProcessor && node.Module == m_strModule);
                }

                private void Update(Node node)
                {
                    m_strObject = node.Object;
                    m_strProcessor = node.Processor;
                    m_strModule = node.Module;
                    m_node = node;
                }

                public string Object
                {
                    get { return m_node.Object; }
                }

                public string FullObjectName
                {
                    get { return m_node.FullObjectName; }
                }

                public override string ToString()
                {
                    return FullObjectName;
                }

                public string Processor
                {
                    get { return m_node.Processor; }
                }

                public string FullProcessorName
                {
                    get { return m_node.FullComponentName; }
                }

                public string Module
                {
                    get { return m_node.Module; }
                }
            }
        }
    }
}
