/*
 * Turns a stream of XML packet records into an FDL sequence file. Filters read from XML are
 * registered with AddFilter. ProcessPacket feeds each element of one packet to every filter, and
 * the first filter that yields a statement appends it to m_FDLContents and has its source and
 * destination nodes recorded as objects. StoreFDLFile then writes the object declarations, a
 * feature block holding every accumulated statement, and a closing line. Statements persist across
 * packets and files until ResetFDLContents, and the object list persists until Initialize.
 */
namespace VisualEther
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Collections;

	public class FDLGenerator
	{
		public void Initialize() {
			m_filterManager.Initialize();
			m_objectManager.Initialize();
		}

		string sequenceprojectfile = "";
		FilterManager m_filterManager = new FilterManager();
		ObjectManager m_objectManager = new ObjectManager();
		ArrayList m_FDLContents = new ArrayList();

		public FDLGenerator() {
		}

		public void AddFilter(XmlTextReader reader) {
			m_filterManager.AddFilter(reader);
		}

		public void ProcessPacket(XmlTextReader reader) {
			bool more = true;
			// Clears each filter's per-packet state so values from the previous packet cannot
			// match this one.
			m_filterManager.ResetFilterElements();
			while (reader.Read() && more!= false) { 
				// Skips whitespace, comments and similar nodes so only content nodes reach the
				// switch.
				reader.MoveToContent();
				switch (reader.NodeType) { 
					case XmlNodeType.Element: m_filterManager.ReadPacketElements(reader); break;
					case XmlNodeType.EndElement: if (reader.Name == "packet") { more = false;} break;
				}
			}
			// Objects are recorded only when some filter produced a statement for this packet.
			if(m_filterManager.AddFDLStatement(ref m_FDLContents)) {
				m_objectManager.AddObject(m_filterManager.SelectedSourceNode);
				m_objectManager.AddObject(m_filterManager.SelectedDestinationNode);
			}
		}

		public void StoreFDLFile(string xmlLogFile) {
			string projFile = "";
			string appPath  = System.Windows.Forms.Application.ExecutablePath;
			string newFile;
			// The project template is expected beside the running executable.
			string projTemplate = System.IO.Path.GetDirectoryName(appPath) +"\\SequenceProject.scn";
			// The folder is the log path minus the extension of its file name, e.g.
			// "C:\\logs\\run1.xml" gives "C:\\logs\\run1"; a dot in a folder name is kept.
			projFile = Path.ChangeExtension(xmlLogFile, null);
			System.IO.Directory.CreateDirectory(projFile);
			// Changes the process-wide current directory, so any later relative path resolves
			// inside the project folder.
			System.IO.Directory.SetCurrentDirectory(projFile);
			SetSequenceProjectFile(projFile + "\\SequenceProject.scn");
			// An existing project file is kept; the template is copied only on the first run for
			// this folder.
			if (!System.IO.File.Exists(GetSequenceProjectFile())) {
				System.IO.File.Copy(projTemplate, GetSequenceProjectFile());
			}

			newFile = SetupFDLPath(projFile);
			// File.CreateText overwrites any earlier sequence.fdl in the folder.
			using (StreamWriter fwriter = File.CreateText(newFile)) {

				string title;
				title = Path.GetFileNameWithoutExtension(xmlLogFile);
				title = MessageFilter.Utilities.ConvertToFDLString(title);

				// Declarations come from every object collected since Initialize, not only those
				// in this file's statements.
				AddFDLHeader(fwriter, title);
				for (int i = 0; i < m_FDLContents.Count; i++) {
					fwriter.WriteLine(m_FDLContents[i]);
				}
				AddFDLTrailer(fwriter);
			}
		}

		public string GetSequenceProjectFile() {return sequenceprojectfile;}
		void SetSequenceProjectFile(string file) {
			sequenceprojectfile = file;
		}
		private string SetupFDLPath(string path) {
			return path + "\\sequence.fdl";	
		}

		private void AddFDLHeader(StreamWriter fwriter, string title) {
			m_objectManager.WriteFDLDeclarations(fwriter);
			fwriter.WriteLine("feature \"" + title + "\"");
		}

		private void AddFDLTrailer(StreamWriter fwriter) {
			fwriter.WriteLine("endfeature");
		}

		public void ResetFDLContents() {
			m_FDLContents.Clear();
		}

		#region FilterManager
		/// <summary>
		/// Holds up to MAX_MESSAGE_FILTERS filters in insertion order and remembers the nodes from
		/// the last filter asked for a statement.
		/// </summary>
		private class  FilterManager {
			public void Initialize() {
				m_filterCount = 0;
			}

			public void AddFilter(XmlTextReader reader) {
				// Filters past the limit are ignored without notice.
				if (m_filterCount < MAX_MESSAGE_FILTERS) {
					m_messageFilter[m_filterCount] = new MessageFilter();
					m_messageFilter[m_filterCount++].Initialize(reader);
				}
			}

			public bool AddFDLStatement(ref ArrayList contentsFDL) {
				bool result = false;
				for (int i = 0; i < m_filterCount; i++) {
					// Each filter tried overwrites both selected nodes through its out parameters,
					// so after a true result they hold that filter's nodes. Filters after the
					// first match are not asked.
					if((result = m_messageFilter[i].AddFDLStatement(ref contentsFDL, out m_selectedSourceNode, out m_selectedDestinationNode)) == true) { break; }
				}
				return result;
			}

			public void ResetFilterElements() {
				for (int i = 0; i < m_filterCount; i++) {
					m_messageFilter[i].ResetFilterElements();
				}
			}

			public void ReadPacketElements(XmlTextReader reader) { 
				for (int i = 0; i < m_filterCount; i++) {
					m_messageFilter[i].ReadPacketElement(reader);
				}
			}

			public MessageFilter.Node SelectedSourceNode { get {return m_selectedSourceNode;} }
			public MessageFilter.Node SelectedDestinationNode { get {return m_selectedDestinationNode;} }
			private const int MAX_MESSAGE_FILTERS = 500;
			private int m_filterCount = 0;
			private MessageFilter[] m_messageFilter = new MessageFilter[MAX_MESSAGE_FILTERS];
			/// <summary>
			/// These placeholders are what the properties return before any AddFDLStatement call.
			/// </summary>
			private MessageFilter.Node m_selectedSourceNode = new MessageFilter.Node("source");
			private MessageFilter.Node m_selectedDestinationNode = new MessageFilter.Node("destination");
		}

		#endregion 

		#region ObjectManager
		private class ObjectManager {

			Hashtable m_objectTable = new Hashtable();
			Hashtable m_processorTable = new Hashtable();
			Hashtable m_moduleTable = new Hashtable();

			/// <summary>
			/// Adds a node only if no stored entry has the same object, processor and module
			/// strings, and only while fewer than MAX_OBJECTS are stored.
			/// </summary>
			public void AddObject(MessageFilter.Node node) {
				bool found = false;
				for(int i = 0; i < m_objectCount; i++) {
					if (m_objectInfo[i].Matches(node)) {
						found = true;
						break;
					}
				}
				if (!found && m_objectCount < MAX_OBJECTS) {
					m_objectInfo[m_objectCount] = new ObjectInfo();
					m_objectInfo[m_objectCount++].Update(node);
				}
			}

			/// <summary>
			/// The tables are not cleared here, so a second call without Initialize still holds the
			/// earlier keys. Example: module "M", processor "P", object "O" yields "module: M",
			/// "processor: MP in M" and "eternal: MPO in MP".
			/// </summary>
			public void WriteFDLDeclarations(StreamWriter fwriter) {
				string str;

				for(int i=0; (i<m_objectCount); i++) {
					str = m_objectInfo[i].FullObjectName + " in " + m_objectInfo[i].FullProcessorName;
					if(!m_objectTable.ContainsKey(str))
						m_objectTable.Add(str, null);
					str = m_objectInfo[i].FullProcessorName + " in " + m_objectInfo[i].Module;
					if(!m_processorTable.ContainsKey(str))
						m_processorTable.Add(str, null);
					str = m_objectInfo[i].Module;
					if(!m_moduleTable.ContainsKey(str))
						m_moduleTable.Add(str, null);
				}

				// Modules are written first, then processors, then objects. Within each group the
				// order follows Hashtable enumeration, not insertion.
				WriteEntities(m_moduleTable, fwriter, "module");
				WriteEntities(m_processorTable, fwriter, "processor");
				WriteEntities(m_objectTable, fwriter, "eternal");
			}

			private void WriteEntities(Hashtable myList, StreamWriter fwriter, string strType) {
				IDictionaryEnumerator Enumerator = myList.GetEnumerator();
				while (Enumerator.MoveNext()) {
					fwriter.WriteLine(strType + ": " + Enumerator.Key);
				}
				// Writes a blank line to the console, not to the FDL file.
				Console.WriteLine();
			}

			/// <summary>
			/// Array slots are not cleared; later AddObject calls replace them with new entries.
			/// </summary>
			public void Initialize() {
				m_objectCount = 0;
				m_moduleTable.Clear();
				m_processorTable.Clear();
				m_objectTable.Clear();
			}

			const int MAX_OBJECTS = 100;
			int m_objectCount = 0;
			ObjectInfo[] m_objectInfo = new ObjectInfo[MAX_OBJECTS];

			private class ObjectInfo {
				
				public bool Matches(MessageFilter.Node node) {
					return (node.Object == m_strObject && node.Processor == m_strProcessor && node.Module == m_strModule);
				}
			
				public void Update(MessageFilter.Node node) {
					m_strObject = node.Object;
					m_strProcessor = node.Processor;
					m_strModule = node.Module;
				}

				public string Object { get {return m_strObject;}}
				/// <summary>
				/// The parts are joined with no separator, e.g. "M", "P", "O" gives "MPO".
				/// </summary>
				public string FullObjectName { get { return m_strModule + m_strProcessor + m_strObject;}}
				public string Processor { get {return m_strProcessor;}}
				public string FullProcessorName { get { return m_strModule + m_strProcessor;}}
				public string Module { get {return m_strModule;}}

				string m_strObject = "";
				string m_strProcessor = "";
				string m_strModule = "";
			}
			
		}
		#endregion
	}
}
