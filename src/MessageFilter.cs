/*
 * Turns one decoded packet into lines of a message-sequence text, driven by an XML filter
 * description. Initialize reads that description: it first fills in default field names from the
 * message tag, then lets "opcode", "param", "source", "destination" and "remark" elements set up
 * FilterElement matchers and the two Node endpoints. For each packet, ResetFilterElements clears
 * the per-packet state, ReadPacketElement is called for each packet element, and ProcessField
 * passes every usable field to the matchers. AddFdlStatement then writes a statement only when the
 * opcode, source and destination have all matched. The matchers keep their found flag and shown
 * text between calls until they are reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Text.RegularExpressions;

namespace VisualEther

{
  /// <summary>
  /// Holds one message definition: the opcode matcher, the list of parameter matchers, the two
  /// endpoints, the remark matcher and the style, filter and bookmark attributes of the message
  /// element.
  /// </summary>
  public class MessageFilter
  {
    #region filter element class

    /// <summary>
    /// Matches packet fields by field name and keeps the text shown for the first accepted field,
    /// in a brief form (show) and a detailed form (showName).
    /// </summary>
    public class FilterElement
    {
      /// <summary>
      /// String and OpcodeString text is passed through the Utilities conversions when a field is
      /// accepted, while Identifier text is kept exactly as given.
      /// </summary>
      public enum Format
      {
        String,
        OpcodeString,
        Identifier
      };

      enum Display
      {
        Brief,
        Detailed
      }

		  enum Matching
      {
        Disabled,
        Equal,
        NotEqual,
        RegularExpression
      };

      /// <summary>
      /// AwaitingXmlCData is entered after an "xml.tag" field has matched, so that the next
      /// "xml.cdata" field supplies the value for that tag.
      /// </summary>
      enum State
      {
        ProcessingTags,
        AwaitingXmlCData
      }
      
      State state = State.ProcessingTags;
      string xmlTagString = "";
      
		  string name = "";
		  string show = "";
		  string showName = "";
      bool found;
      
      Matching matchingMode = Matching.Disabled;
      string matchingValue = "";
      bool regexMatchEnabled = false;
      bool regexReplaceEnabled = false;
      string regexMatchString;
      string regexReplaceString;
      /// <summary>
      /// skip is the configured number of matching fields to pass over, and skipsRemaining counts
      /// down from it; only Reset and ForceInitialize copy skip into skipsRemaining.
      /// </summary>
      int skip;
      int skipsRemaining;

      Display displayMode = Display.Detailed;
      Regex regex;

      /// <summary>
      /// Offers one packet field to this element, and sets found and the shown text when the field
      /// name matches and any value test passes. Callers stop calling once Found is true, so the
      /// first accepted field wins until ClearFilter or Reset.
      /// </summary>
      public void Update ( string strName, string strShow, string strShowName, Format format )
      {
        // Value tests compare against the detailed text in Detailed mode and against the brief
        // text otherwise.
        string strMatchString = Detailed ? strShowName : strShow;
        // While waiting for tag content, "xml.attribute" fields are passed over, an "xml.cdata"
        // field completes the match, and any other field cancels the wait and is then matched
        // normally.
        if ( state == State.AwaitingXmlCData && strName != "xml.attribute")
          if ( strName == "xml.cdata" )
          {
            // For example, a tag "user" followed by CDATA "bob" is shown as "user: bob".
            strMatchString = xmlTagString + ": " + strMatchString;
            // The text goes into a quoted statement, so it is converted as the String format is.
            if ( format == Format.String )
              strMatchString = Utilities.ConvertToFdlString( strMatchString );
            if ( Detailed )
            {
              showName = strMatchString;
            }
            else
              show = strMatchString;
            found = true;
            state = State.ProcessingTags;
            return;
          }
          else
          state = State.ProcessingTags;  

        // With skip set to 2, the first two fields carrying this name are passed over and only the
        // third is tested. The count goes down only for fields with a matching name.
        if ( name == strName )
        {
          if ( skipsRemaining == 0 )
          {
          switch ( matchingMode )
          {
          case Matching.Disabled:       // matching against a value is not required
  					                        found = true;
            break;
          case Matching.Equal:
                                        if ( strMatchString == matchingValue )
                                          found = true;
                                        break;
          case Matching.NotEqual:      
                                        if ( strMatchString != matchingValue )
                                          found = true;
                                        break;
          // The regex result, after any replacement, is written back into the brief or detailed
          // text, so the formatting below shows the replaced text.
          case Matching.RegularExpression:
                                        found = CheckForRegularExpression ( ref strMatchString );
                                        if ( Detailed )
                                        {
                                          strShowName = strMatchString;
                                        }
                                        else
                                        strShow = strMatchString;
                                        break;
          }
          }
          else
            skipsRemaining--;

          // The escape replacements in the Utilities conversions act on the two-character
          // sequences such as a backslash followed by n, and the double quote becomes a single
          // quote.
          if ( found == true )
          {
            // strip out newlines, carriage returns and tabulations - replace with space
            // also remove double quote - can't appear in Filter - replace with single quote
            switch ( format )
            {
              case Format.String:
 					      show = Utilities.ConvertToFdlString( strShow );
                showName = Utilities.ConvertToFdlString( strShowName );
                  break;
              case Format.OpcodeString:
 					      show = Utilities.ConvertToFdlOpcodeString( strShow );
                showName = Utilities.ConvertToFdlOpcodeString( strShowName );
                  break;
              case Format.Identifier:
         	        show = strShow;
                showName = strShowName;
                  break;
            }

            // An "xml.tag" match is not final: found is cleared and the tag text is kept until the
            // following CDATA field arrives.
            if ( ( name == "xml.tag" )  && ( format != Format.OpcodeString))
            {
              state = State.AwaitingXmlCData;
              xmlTagString = strMatchString;
              found = false;
            }
          }
        }
      }

      /// <summary>
      /// Returns false whenever no "regex-match" attribute was given, so "regex-replace" alone
      /// never accepts a field. A replacement is applied only to text that matched.
      /// </summary>
      bool CheckForRegularExpression ( ref string strShow )
      {
        bool matchFound = (regexMatchEnabled)&& regex.IsMatch( strShow );
        if ( matchFound && regexReplaceEnabled )
        {
          strShow = regex.Replace( strShow, this.regexReplaceString );
        }
      
        return matchFound;
      }

      /// <summary>
      /// Expects the reader on the filter element itself. It applies the attributes, then reads one
      /// node and, if that node is text, uses the trimmed text as the field name. It returns false
      /// when the element has no text.
      /// </summary>
      public bool Setup ( XmlReader reader )
      {
        InitializeAttributes ( reader );

        reader.Read();
        bool bMatchFound;
        if ( bMatchFound = ( reader.NodeType == XmlNodeType.Text ))
        {
          name = reader.Value;
          name = name.Trim();
          name = name.Trim(new Char[] { '\n', '\r' });
        }

        return bMatchFound;
      }

      public void DefaultDisplayToBrief()
      {
        displayMode = Display.Brief;
      }

      /// <summary>
      /// Sets the field name before the filter file is read; a later Setup call on the same element
      /// replaces it.
      /// </summary>
      public void PredefineEntry ( string predefineValue )
      {
        name = predefineValue;
      }

		  /// <summary>
		  /// Returns the reader to the element after visiting the attributes, so that Setup's
		  /// following Read moves to the element's content.
		  /// </summary>
		  void InitializeAttributes ( XmlReader reader )
		  {
 			  if ( reader.HasAttributes )
			  {
				  for ( int i = 0; i < reader.AttributeCount; i++ )
				  {
					  reader.MoveToAttribute(i);
					  InitializeAttribute ( reader.Name, reader.Value );
				  }
				  reader.MoveToElement();
			  }
		  }

		  /// <summary>
		  /// Attributes are applied in document order, so a later "match", "not-match" or
		  /// "regex-match" replaces the matching mode set by an earlier one. Unknown names, and
		  /// display values other than "brief" and "detailed", are ignored.
		  /// </summary>
		  void InitializeAttribute ( string strName, string strValue )
		  {
			  switch ( strName )
			  {
			  case "match":		              matchingMode = Matching.Equal;
                                matchingValue = strValue;
                                break;
			  case "not-match":             matchingMode = Matching.NotEqual;
                                matchingValue = strValue;
                                break;
			  case "display":               switch ( strValue )
                                        {
                                        case "brief":       displayMode = Display.Brief;
                                                            break;
                                        case "detailed":    displayMode = Display.Detailed;
                                                            break;
                                        }
                                        break;
			  case "regex-match":           matchingMode = Matching.RegularExpression;
                                regexMatchEnabled = true;
                                regexMatchString = strValue;
                                regex = new Regex(strValue);
                                break;
			  case "regex-replace":         matchingMode = Matching.RegularExpression;
                                regexReplaceEnabled = true;
                                regexReplaceString = strValue;
                                break;
              // A skip value that does not parse leaves skip at 0, because TryParse sets its out
              // argument to zero on failure.
              case "skip":                  int.TryParse(strValue, out skip);
                                            break;
        }
		  }

      /// <summary>
      /// Marks the element as already found, with fixed brief text, without reading any packet
      /// field.
      /// </summary>
      public void ForceInitialize ( String show )
      {
        this.show = show;
        found = true;
        displayMode = Display.Brief;
        skipsRemaining = skip;
      }

      //- PROPERTIES
      public string Name { get { return name; } }
		  /// <summary>
		  /// In Brief mode the brief text is returned, and otherwise the detailed text.
		  /// </summary>
		  public string Show { get { return displayMode == Display.Brief ? show : showName; } }
      public bool Found { get { return found; } }

      //- METHODS
      public void Reset()
      {
        ClearFilter();
        skipsRemaining = skip;
      }

      /// <summary>
      /// Clears the match but keeps the skip count, so that one element can be tested against
      /// successive fields of the same packet.
      /// </summary>
      public void ClearFilter()
      {
        found = false;
        show = string.Empty;
        showName = string.Empty;
      }

 			public bool Detailed
			{
				get { return displayMode == Display.Detailed; }
			}
   }

    #endregion filter element class

    /// <summary>
    /// Caps how many formatted parameters a single statement can collect; the value is read from
    /// the configuration once, when the filter is created.
    /// </summary>
    readonly int MaximumParameters = OptionsForm.Config.ParameterLimit;

		FilterElement m_opcode = new FilterElement();
		List<FilterElement> m_params = new List<FilterElement>();
		/// <summary>
		/// Formatted parameter texts for the current packet, in the order in which fields were
		/// accepted.
		/// </summary>
		List<String> m_paramCollector = new List<String>();

		Node m_source = new Node("source");
    private string m_style;
    private string m_filter;
    private string m_bookmark;

    /// <summary>
    /// Applies the protocol filter only when the message element has a "filter" attribute other
    /// than "false". It passes the opcode element's configured field name and the shown address and
    /// port of each endpoint.
    /// </summary>
    public bool ShouldStatementBeFilteredOut()
    {
      if ( m_filter == null || m_filter == "false" )
        return false;

      return ProtocolFilter.ApplyFilter ( 
        m_opcode.Name, // message name 
        m_source.ipAddress.Show, // source IP address
        m_source.PortNumber.Show, // source port number
        m_destination.ipAddress.Show, //destination IP address
        m_destination.PortNumber.Show //destination port number
      ) == StatementStatus.RejectedStatement;
    }

		Node m_destination = new Node("destination");

  	/// <summary>
  	/// Expects the reader on the message element. Defaults are set from the element name before the
  	/// children are read, so explicit child elements override them. Reading stops at the end tag
  	/// whose name equals the message element's own name.
  	/// </summary>
  	public void Initialize ( XmlReader reader )
		{
			string m_myNodeName = reader.Name;
			bool bDone = true;

      PredefineEntries( m_myNodeName );

      ReadAttribute( reader );

			// The end condition is checked before Read, so the reader stops on the closing tag.
			while ( ( bDone ) && ( reader.Read() ) )
			{
				reader.MoveToContent();
				switch ( reader.NodeType )
				{
				case XmlNodeType.Element:

					ReadFilterElement ( reader );

					break;
				case XmlNodeType.EndElement:
					if ( reader.Name == m_myNodeName )
					{
						bDone = false;
					}
					break;
				default:
					break;
				}
			}
		}

    void ReadAttribute( XmlReader reader )
    {
      m_style = reader.GetAttribute("style");
      m_filter = reader.GetAttribute("filter");
      m_bookmark = reader.GetAttribute("bookmark");
    }
  
    /// <summary>
    /// Each "param" element adds a new matcher, and their order sets which one gets a field first.
    /// A repeated "opcode" element reconfigures the same matcher.
    /// </summary>
    void ReadFilterElement( XmlReader reader )
    {
      string strName = reader.Name;

      switch ( strName )
      {
      case "opcode":	m_opcode.Setup(reader);
                      break;
      case "param":   FilterElement param = new FilterElement();
                      param.Setup(reader);
                      m_params.Add( param );
                      break;
		  case "source":  m_source.SetupNode(reader);
                      break;
		  case "destination": m_destination.SetupNode(reader);
                          break;
      case "remark":      m_remark.Setup(reader);
                          break;
      default:
                    break;
    }
    }

		/// <summary>
		/// The remark shows brief text by default. A nonempty RemarkOption in the configuration
		/// names the remark field unless the filter file names another.
		/// </summary>
		void PredefineEntries ( string messageTag )
		{
			m_source.PredefineEntries(messageTag);
			m_destination.PredefineEntries(messageTag);
      m_remark.DefaultDisplayToBrief();

      if ( OptionsForm.Config.RemarkOption != "" ) 
  			m_remark.PredefineEntry( OptionsForm.Config.RemarkOption );
    }
  
    //- METHODS
    public void ResetFilterElements()
    {
      m_opcode.Reset();
      foreach ( FilterElement fe in m_params )
        fe.Reset();
      m_paramCollector.Clear();
      m_source.Reset();
      m_destination.Reset();
      m_remark.Reset();
    }

    public void ReadPacketElement( XmlReader reader )
    {
      string strName = reader.Name;
      if ( strName == "field" || strName == "proto" )
      {
        ProcessField( reader );
      }
    }

    /// <summary>
    /// Name of the most recent "proto" element, used to qualify fields of that protocol that have
    /// no name of their own.
    /// </summary>
    string protoName = "";
    /// <summary>
    /// Derives a field name, a brief text and a detailed text from a "field" or "proto" element,
    /// then offers them to the matchers.
    /// </summary>
    void ProcessField( XmlReader reader )
    {
      string shortname = reader.GetAttribute("name");
      string showname = reader.GetAttribute("showname");
      string show;
      if ( reader.Name == "proto" )
      {
        show = showname;
        if ( shortname != null )
        { 
          protoName = shortname;
        }
        else
          protoName = "";
      } 
      else
      {
        show = reader.GetAttribute("show");
        // For example, inside proto "http", a field with an empty name and show "Host: x" becomes
        // "http.Host", with the whole show text as its detailed text.
        if ( shortname == string.Empty && show != null )
        {
          int colon = show.IndexOf(":");
          if ( colon != -1 )
          {
            shortname = show.Substring(0,colon);
            shortname = protoName + "." + shortname;
            showname = show;
          }
        }
     }

			// Either text stands in for the other when only one of them is present.
			if (( string.IsNullOrEmpty(show))&&(!string.IsNullOrEmpty(showname)))
			{
				show = showname;
			}
			if (!string.IsNullOrEmpty(show)&&(string.IsNullOrEmpty(showname)))
			{
				showname = show;
			}
			// A field whose name is still empty is called "unnamed" and takes its detailed text
			// from the "value" attribute.
			if ( shortname == "" )
			{
				shortname = "unnamed";
				showname = reader.GetAttribute("value");
			}

			// Fields missing a name or either text are ignored by every matcher.
			if ( string.IsNullOrEmpty(shortname)||string.IsNullOrEmpty(show)||string.IsNullOrEmpty(showname))
			{
				return;
			}


      // The opcode, source, destination and remark take only their first accepted field, while
      // parameters are offered every field.
      if ( !m_opcode.Found )
        m_opcode.Update( shortname, show, showname, FilterElement.Format.OpcodeString );

      UpdateParameters( shortname, show, showname );

      if ( !m_source.Found )
        m_source.Update( shortname, show );
      if ( !m_destination.Found )
        m_destination.Update( shortname, show );

      if ( !m_remark.Found )
        m_remark.Update( shortname, show, showname, FilterElement.Format.String );
    }

    /// <summary>
    /// Offers one field to the parameter matchers in order. The first one that accepts it adds at
    /// most one entry, and nothing is added once MaximumParameters entries exist. For example, a
    /// brief param named "ip.ttl" accepting "64" adds "ip.ttl" = "64" with each part in double
    /// quotes, while a detailed param adds only the quoted text.
    /// </summary>
    void UpdateParameters ( string name, string show, string showName )
    {
      foreach ( FilterElement fe in m_params )
      {
        fe.ClearFilter();
        fe.Update( name, show, showName, FilterElement.Format.String );
        if ( fe.Found )
        {
          String formattedParam;
          if ( fe.Detailed )
            formattedParam = '"' + fe.Show + '"';
          else
            formattedParam = '"' + fe.Name + '"' + " = " + '"' + fe.Show + '"';

          if ( m_paramCollector.Count >= MaximumParameters )
            break;
          m_paramCollector.Add( formattedParam );
          break;
        }
      }
    }
    /// <summary>
    /// Treats an endpoint as unknown when host-name lookup returns its address unchanged; it is
    /// true if either endpoint is unknown.
    /// </summary>
    public bool DidNotFindInHostsFile ( Node source, Node destination )
    {
      return  FdlGenerator.GetHostName( source.ipAddress.Show ) == source.ipAddress.Show || FdlGenerator.GetHostName( destination.ipAddress.Show ) == destination.ipAddress.Show;
    }

    /// <summary>
    /// Writes the current packet's statement into contentsFDL and returns its status. The checks
    /// run in order: the message-axis limit gives TooManyEntities, the hosts-file restriction gives
    /// DidNotMatch, and the protocol filter gives RejectedStatement. The out endpoints are set on
    /// every path.
    /// </summary>
    public StatementStatus AddFdlStatement ( ref ArrayList contentsFDL, out MessageEndpoint sourceEndpoint, out MessageEndpoint destinationEndpoint, FdlGenerator fdlGenerator )
    {
      string statement = "    ";
      string sourceName = "";
      string destinationName = "";
      StatementStatus status = StatementStatus.DidNotMatch;

      // Clearing these cached names makes the Node getters rebuild them from this packet's matched
      // address and port.
      m_source.Module = "";
      m_source.Processor = "";
      m_source.Object = "";
      m_destination.Module = "";
      m_destination.Processor = "";
      m_destination.Object = "";

      if ( m_opcode.Found && m_source.Found && m_destination.Found )
      {
        sourceEndpoint = FdlGenerator.GetHostEndpoint( m_source );
        destinationEndpoint = FdlGenerator.GetHostEndpoint( m_destination );

        if ( fdlGenerator.HasMessageAxisLimitBeenExceeded( sourceEndpoint, destinationEndpoint ) )
          return StatementStatus.TooManyEntities;

        if ( OptionsForm.Config.LimitDiagramToNodesInHOSTSFile && DidNotFindInHostsFile( m_source, m_destination ) )
          return StatementStatus.DidNotMatch;

        if ( ShouldStatementBeFilteredOut() )
          return StatementStatus.RejectedStatement;

        status = StatementStatus.AddedStatement;

        // A bookmark adds a separate heading line, with the opcode text, before the statement.
        if ( m_bookmark != null && m_bookmark == "true" )
        {
          statement += "heading \"" + m_opcode.Show + "\"";
          contentsFDL.Add( statement );
          statement = "    ";
        }

        if ( m_style != null )
          statement += "[" + m_style + "] ";

        // The line has the form: style in brackets, quoted opcode, parameters, " : ", source, " ->
        // ", destination, then an optional hyperlink to the frame's page.
        statement += "\"" + m_opcode.Show + "\" ";
        statement += FormatMessageParameters();
        statement += " : ";

        sourceName = "\"" + FdlGenerator.GetHostEndpoint( m_source ).FullObjectName + "\"";
        // In the port-as-tag mode the port is appended to the endpoint as a quoted tag after a
        // hyphen.
        if ( Node.DisplayPortNumberAsTag && !string.IsNullOrEmpty( m_source.PortNumber.Show ) )
          sourceName += "-\"" + m_source.PortNumber.Show + "\"";
        statement += sourceName;
        statement += " -> ";

        destinationName = "\"" + FdlGenerator.GetHostEndpoint( m_destination ).FullObjectName + "\"";
        if ( Node.DisplayPortNumberAsTag && !string.IsNullOrEmpty( m_destination.PortNumber.Show ) )
          destinationName += "-\"" + m_destination.PortNumber.Show + "\"";
        statement += destinationName;
        statement += "  ";

        if ( OptionsForm.Config.IncludeHyperlinksToMessageDetails )
          statement += "<HYPERLINK/" + PacketList.FrameNumber + ".htm>";

        contentsFDL.Add( statement );

        // The remark goes on its own line between |* and *|, and an empty line ends each
        // statement.
        if ( m_remark.Found )
        {
          statement = "    |*";
          statement += m_remark.Show;
          statement += "*|";
          contentsFDL.Add( statement );
        }

        contentsFDL.Add( "" );
      }

      sourceEndpoint = FdlGenerator.GetHostEndpoint( m_source );
      destinationEndpoint = FdlGenerator.GetHostEndpoint( m_destination );
      return status;
    }

    /// <summary>
    /// Joins the collected parameters inside parentheses and puts a comma, a line break and four
    /// tabs between them. For example, "a" and "b" become "(a,\r\n\t\t\t\tb)". It returns an empty
    /// string when there are none.
    /// </summary>
    string FormatMessageParameters()
    {
      string formattedParams = "";
      if ( m_paramCollector.Count != 0 )
      {
        formattedParams = m_paramCollector.Aggregate(
          new { FirstParam = true, FDL = "(" },
          ( acc, str ) => new { FirstParam = false, FDL = acc.FDL + ( acc.FirstParam ? "" : ",\r\n\t\t\t\t" ) + str } ).FDL + ")";
      }
      return formattedParams;
    }

    #region filter element classes

    /// <summary>
    /// Text helpers that keep shown values within length limits and in a form that can be quoted in
    /// a statement.
    /// </summary>
    public static class Utilities
    {
      const int MaximumStringLength = 150;
      const int MaximumIdentifierLength = 150;

      /// <summary>
      /// Truncates to the first maxLength characters; shorter strings are returned as they are.
      /// </summary>
      public static string ClipString ( string str, int maxLength )
      {
        if ( str.Length > maxLength )
        {
          str = str.Remove( maxLength, ( str.Length - maxLength ) );
        }
        return str;
      }

      /// <summary>
      /// Clips the text to 150 characters before replacing, then trims and collapses runs of spaces
      /// into one.
      /// </summary>
      public static string ConvertToFdlString ( string str )
      {
        str = ClipString( str, MaximumStringLength );
        str = str.Replace("\\n"," ");
        str = str.Replace("\\r"," ");
        str = str.Replace("\\t"," ");
        str = str.Replace("\"", "'") ;
        str = str.Trim();
        str = RemoveConsecutiveCharacters ( str, ' ' );
        return str;
       }

      /// <summary>
      /// Applies the same steps as ConvertToFdlString.
      /// </summary>
      public static string ConvertToFdlOpcodeString ( string str )
      {
        str = ClipString( str, MaximumStringLength );
        str = str.Replace("\\n"," ");
        str = str.Replace("\\r"," ");
        str = str.Replace("\\t"," ");
        str = str.Replace("\"", "'") ;
        str = str.Trim();
        str = RemoveConsecutiveCharacters ( str, ' ' );
        return str;
       }

      /// <summary>
      /// Collapses each run of charToRemove into a single character; for example, "a  b" with a
      /// space becomes "a b". After a removal, i steps back so that the character now at that
      /// position is checked again.
      /// </summary>
      public static string RemoveConsecutiveCharacters ( string str, char charToRemove )
      {
        char lastChar = 'a';
        for ( int i = 0; i < str.Length; i++ )
          if ( str[i] == charToRemove && lastChar == charToRemove )
          {
            str = str.Remove(i,1);
            i--;
            lastChar = str[i];
          }
          else
            lastChar = str[i];

        return str;
      }

      public static string ConvertToFDLIdentifier(string name)
      {
        name = Utilities.ClipString( name, MaximumIdentifierLength );

        char c = name[0];

        //Ensure that first character is a valid letter or underscore
        if(!Char.IsLetter(c) && c != '_')
          name = "_" + name;

        //Ensure that name only contains FDL valid characters.
        char replacement = ' ';
        for(int i = 1; i < name.Length; i++)
        {
          replacement = name[i];
          if(!Char.IsLetterOrDigit(replacement) && replacement != '_')
          {
            name = name.Replace(replacement, '_');
          }
        }

        name = RemoveConsecutiveCharacters ( name, '_' );
        return name;
      }
    }
    #endregion filter element classes

    /// <summary>
    /// One message endpoint, matched from packet fields as an address and, for port-level messages,
    /// a port. It also builds the names used for that endpoint in the output.
    /// </summary>
    public class Node
    {
      #region class statics

      /// <summary>
      /// These flags are shared by all nodes. Any node given a port element or a port-carrying
      /// message tag sets portRequired for every node, until Initialize or ApplyOptionSettings sets
      /// it again.
      /// </summary>
      private static bool portRequired;
      private static bool displayPortNumberAsTag;

      public static bool IsPortRequired { get { return portRequired; } }
      public static bool DisplayPortNumberAsTag { get { return displayPortNumberAsTag; } }

      public static void Initialize()
      {
        portRequired = false;
        displayPortNumberAsTag = false;
      }
      public static void ApplyOptionSettings()
      {
        portRequired = OptionsForm.Config.LevelOfDetail == "TCP, UDP and SCTP Port Level";
        displayPortNumberAsTag = OptionsForm.Config.LevelOfDetail == "IP Address and Display Port Number";
      }

      #endregion class statics

      enum NodeType
      {
        AddressOnly,
        AddressAndPort
      }

      /// <summary>
      /// Starts as AddressOnly, the enum's default value, until a port is configured.
      /// </summary>
      NodeType nodeType;

			FilterElement m_address = new FilterElement();
			FilterElement m_port = new FilterElement();

			string m_object;
			string m_processor;
			string m_module;

      string m_nodeRole;    // either "source" or "destination"

      public Node( string nodeRole )
      {
        m_nodeRole = nodeRole;
        m_object = "";
        m_processor = "";
        m_module = "";
      }

      /// <summary>
      /// Builds an endpoint that is already found, with the given address text and, when port is
      /// not null, the given port text.
      /// </summary>
      public Node( IPAddress ipAdd, string ipAddress, string port)
      {
         m_address.ForceInitialize ( ipAddress );
         if ( port != null )
           m_port.ForceInitialize( port );
      }
      public string[] PrepareNode ( string hostFileAddress, string port )
      {
        char[] delimiter = { '.' };
        return hostFileAddress.Split(delimiter);

      }

      /// <summary>
      /// Reads child elements until the end tag named after this node's role, so the reader must be
      /// on the "source" or "destination" element.
      /// </summary>
      public void SetupNode ( XmlReader reader )
      {
				bool bDone = true;
				while ( ( bDone ) && ( reader.Read() ) )
				{
					reader.MoveToContent();
					switch ( reader.NodeType )
					{
					case XmlNodeType.Element:

						ProcessNode ( reader );

						break;
					case XmlNodeType.EndElement:
						if ( reader.Name == m_nodeRole )
							bDone = false;
						break;
					default:
						break;
					}
				}
			}

			/// <summary>
			/// A "port" child makes this node need both an address and a port to count as found.
			/// </summary>
			void ProcessNode ( XmlReader reader )
			{
        string nodeName = reader.Name;
        switch ( nodeName )
        {
			  case "address":     m_address.Setup ( reader );
				                    break;
			  case "port":        m_port.Setup ( reader );
				                    portRequired = true;
                            nodeType = NodeType.AddressAndPort;
				                    break;
			  case "ipv6":        m_address.Setup ( reader );
				                    break;
        }
      }

			/// <summary>
			/// Chooses default field names from the message tag; for example, the source of a
			/// "tcp-message" uses "ip.src" and "tcp.srcport", and Wi-Fi uses "sa" or "da". Any
			/// other tag leaves the field names unset.
			/// </summary>
			public void PredefineEntries ( string messageTag )
			{
        m_address.DefaultDisplayToBrief();
        m_port.DefaultDisplayToBrief();
				string direction = "dst";
				if ( m_nodeRole == "source" )
					direction = "src";

        switch ( messageTag )
				{
				case "ip-message":      nodeType = NodeType.AddressOnly;
					                      m_address.PredefineEntry("ip." + direction);  
					                      break;
				case "wifi-message":    nodeType = NodeType.AddressOnly;
                                if ( direction == "src" )
                                  direction = "sa";
                                else
                                  direction = "da";
					                      m_address.PredefineEntry("wlan." + direction);
					                      break;
				case "mac-message":     nodeType = NodeType.AddressOnly;
					                      m_address.PredefineEntry("eth." + direction);
					                      break;
				case "udp-message":     m_address.PredefineEntry("ip." + direction);
					                      m_port.PredefineEntry("udp." + direction + "port");
					                      portRequired = true;
                                nodeType = NodeType.AddressAndPort;
					                      break;
				case "tcp-message":     m_address.PredefineEntry("ip." + direction);
					                      m_port.PredefineEntry("tcp." + direction + "port");
					                      portRequired = true;
                                nodeType = NodeType.AddressAndPort;
                                break;
				case "sctp-message":    m_address.PredefineEntry("ip." + direction);
					                      m_port.PredefineEntry("sctp." + direction + "port");
					                      portRequired = true;
                                nodeType = NodeType.AddressAndPort;
                                break;
				case "ipv6-message":    nodeType = NodeType.AddressOnly;
					                      m_address.PredefineEntry("ipv6." + direction);
					                      break;
				case "udpv6-message":   m_address.PredefineEntry("ipv6." + direction);
					                      m_port.PredefineEntry("udp." + direction + "port");
					                      portRequired = true;
                                nodeType = NodeType.AddressAndPort;
                                break;
				case "tcpv6-message":   m_address.PredefineEntry("ipv6." + direction);
					                      m_port.PredefineEntry("tcp." + direction + "port");
					                      portRequired = true;
                                nodeType = NodeType.AddressAndPort;
                                break;
				case "sctpv6-message":  m_address.PredefineEntry("ipv6." + direction);
					                      m_port.PredefineEntry("sctp." + direction + "port");
					                      portRequired = true;
                                nodeType = NodeType.AddressAndPort;
				                        break;
				}
			}

      //- METHODS
      public void Update ( string strName, string strShow )
      {
        m_address.Update( strName, strShow, strShow, FilterElement.Format.Identifier );
        m_port.Update( strName, strShow, strShow, FilterElement.Format.Identifier );
      }

      public void Reset()
      {
        m_address.Reset();
        m_port.Reset();
      }

      //- PROPERTIES
      public bool Found
      {
        get
        {
          bool bFound = false;
          switch ( nodeType )
          {
          case NodeType.AddressOnly:
            bFound = m_address.Found;
            break;
          case NodeType.AddressAndPort:
            bFound = m_address.Found && m_port.Found;
            break;
          }
          return bFound;
        } 
      }

      /// <summary>
      /// Caches the built name. Only the empty value and the "Object" placeholder are rebuilt, so
      /// AddFdlStatement clears it for each packet. With a port required the name is the address,
      /// the delimiter and the port, or the address and delimiter when no port was found.
      /// </summary>
      public string Object
      {
			  get 
			  {
				  if ( (!String.IsNullOrEmpty(m_object))&&( m_object != "Object" ) )
					  return m_object;

				  string strObject = "Object";
				  if ( m_address.Found)
				  {
					  if ( ( m_port.Found ) && portRequired )
					  {
              string port = m_port.Show;
						  port = Utilities.ConvertToFdlString( port );
						  strObject = m_address.Show + VisualEther.Utilities.PortDelimiter + port;
            }
					  else if ( portRequired )
						  strObject = m_address.Show + VisualEther.Utilities.PortDelimiter;
					  else
						  strObject = m_address.Show;
				  }
				  m_object = strObject;
				  return m_object;
			  }
			  set	
			  { 
				 m_object = value;
			  }
		  }
		  public string FullObjectName { get { return Object; } }

		  /// <summary>
		  /// Becomes "component" once the address is found, and otherwise stays "Processor", which
		  /// is rebuilt on the next read.
		  /// </summary>
		  public string Processor
		  {
			  get
			  {
				  if ( (!String.IsNullOrEmpty(m_processor))&& (m_processor != "Processor" ))
					  return m_processor;

				  string strProcessor = "Processor";
				  if ( m_address.Found )
					  strProcessor = "component";	
				  m_processor = strProcessor;
				  return m_processor;
			  }
			  set	
			  { 
				  m_processor = value;
			  }
		  }
		  public string FullComponentName { get { return Processor; } }

		  /// <summary>
		  /// Becomes "module" once the address is found, and otherwise stays "Module", which is
		  /// rebuilt on the next read.
		  /// </summary>
		  public string Module
		  {
			  get 
			  {
				  if ( (!String.IsNullOrEmpty(m_module))&& ( m_module != "Module" ) )
					  return m_module;

				  string strModule = "Module";
				  if ( m_address.Found )
					   strModule = "module";
				  m_module = strModule;
				  return m_module;
			  }
			  set	
			  { 
				 m_module = value;
			  }
		  }
    
      public FilterElement ipAddress { get { return m_address; } }
      public FilterElement PortNumber { get { return m_port; } }
    }

    /// <summary>
    /// Remark matcher: brief by default, named by configuration or by a "remark" element, and
    /// written on its own line after the statement.
    /// </summary>
    FilterElement m_remark = new FilterElement();
  }
}
