/*
 * Buffers the fields of one decoded packet, each with a nesting level, and renders them as nested
 * HTML list items. Update appends elements in arrival order. CopyToHtmlFile drops incomplete
 * elements, fills some empty names, writes the heading and list, and then empties the buffer. All
 * state is static and shared. The nestingLevel counter tracks how many inner lists are open in the
 * output, and PacketDetailsFile reads it afterwards to close them.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace VisualEther
{
    public class PacketList
    {
        public struct PacketElement
        {
            public string Name;
            public string Show;
            public string ShowName;
            public int NestingLevel;

            public PacketElement(string name, string show, string showName, int nestingLevel)
            {
                Name = name;
                Show = show;
                ShowName = showName;
                NestingLevel = nestingLevel;
            }
        }

        private static List<PacketElement> m_packets = new List<PacketElement>();
        private static string m_currentFrameNumber = "";

        private static int nestingLevel;
        public const int indentBy = 4;

        public static int NestingLevel => nestingLevel;

        public static string FrameNumber
        {
            get => m_currentFrameNumber;
            set => m_currentFrameNumber = value;
        }

        public static void CopyToHtmlFile(StreamWriter fwriter)
        {
            nestingLevel = 0;
            InsertFrameHeader(fwriter);

            // Elements with a null name or null display name are dropped first, so they take no
            // part in output, nesting or naming.
            m_packets.RemoveAll(packet => (packet.Name == null) || (packet.ShowName == null));

            for (var i = 0; i < m_packets.Count; i++)
            {
                FixMissingNamesInPdml(i);
                InsertFrameElement(fwriter, i);
            }
            // Emptied after writing so the next copy starts fresh, while FrameNumber is kept.
            Clear();
        }

        private static void FixMissingNamesInPdml(int i)
        {
            // An empty name borrows the next element's name up to its last dot, so a next name of
            // "ip.src" gives "ip"; a next name with no dot, or with its last dot at position 0,
            // leaves it empty.
            if ((i < m_packets.Count - 1) && (m_packets[i].Name.Length == 0) && (m_packets[i + 1].Name.Length != 0))
            {
                var last_dot = m_packets[i + 1].Name.LastIndexOf('.');
                if (last_dot > 0)
                {
                    var tmp = m_packets[i];
                    tmp.Name = m_packets[i + 1].Name.Remove(last_dot);
                    m_packets[i] = tmp;
                }
            }
        }

        private static void CheckAndNest(StreamWriter fwriter, PacketElement previous, PacketElement current)
        {
            var nestingDelta = current.NestingLevel - previous.NestingLevel;

            // A deeper element opens one list per extra level inside the previous item, which
            // stays open, so no closing tag is written here.
            if (nestingDelta > 0)
            {
                // push the extra nesting onto the stack
                for (var i = 0; i < nestingDelta; i++)
                {
                    nestingLevel++;
                    fwriter.WriteLine("");
                    fwriter.WriteLine("<ul>".PadLeft((nestingLevel + 1) *
                                                     indentBy));
                }
                return;
            }

            if (nestingDelta < 0)
            {
                fwriter.WriteLine("</li>");
                // Keeps the counter from going below zero: if elements at level 2 were written
                // while the counter was still 0, a following level 0 element turns the delta of -2
                // into 0 and closes nothing.
                if ((nestingLevel + nestingDelta) < 0)
                {
                    nestingDelta = -nestingLevel;
                }

                for (var i = 0; i < -nestingDelta; i++)
                {
                    fwriter.WriteLine("</ul></li>".PadLeft((nestingLevel + 2) * indentBy + 2));
                    nestingLevel--;
                }

                return;
            }

            fwriter.WriteLine("</li>");
        }

        private static void InsertFrameElement(StreamWriter fwriter, int i)
        {
            if (i != 0) //if anything before
            {
                // compare with previous
                CheckAndNest(fwriter, m_packets[i - 1], m_packets[i]);
            }

            // Items are indented 4 spaces per open level plus 4, so at counter 0 "<li>" is padded
            // to 8 characters; the item stays open until the next element or the trailer closes
            // it.
            fwriter.Write("<li>".PadLeft((nestingLevel + 2) * indentBy));

            if (m_packets[i].Name != "")
            {
                fwriter.Write("<strong>" + HttpUtility.HtmlEncode(m_packets[i].Name) + "</strong> ");
            }
            // ShowName is written as stored because Update already HTML-encoded it, while Name is
            // encoded here.
            fwriter.Write(m_packets[i].ShowName);
        }

        private static void InsertFrameHeader(StreamWriter fwriter)
        {
            fwriter.WriteLine("<h1>Frame Number: " + HttpUtility.HtmlEncode(m_currentFrameNumber) + "</h1>");
            fwriter.WriteLine(
                "<button type=\"button\" onclick=\"CollapsibleLists.expandAll()\">expand all</button>\r\n<button type=\"button\" onclick=\"CollapsibleLists.collapseAll()\">collapse all</button>");
            fwriter.WriteLine("<ul class=\"collapsibleList\">".PadLeft((nestingLevel + 1) * indentBy));
        }

        public static void Update(string name, string show, string showName, int nestingLevel)
        {
            // Missing values fall back in a chain: Show defaults to the name, and ShowName
            // defaults to Show.
            show = show ?? name;

            PacketElement packetElement = new PacketElement();
            packetElement.Name = name;
            packetElement.Show = HttpUtility.HtmlEncode(show);
            packetElement.ShowName = HttpUtility.HtmlEncode(showName ?? show);
            packetElement.NestingLevel = nestingLevel;
            m_packets.Add(packetElement);
        }

        internal static void Clear()
        {
            m_packets.Clear();
        }
    }
}
