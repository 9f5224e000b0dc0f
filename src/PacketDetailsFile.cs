/*
 * Writes one packet's details as a standalone HTML page. The calls go in order: WriteHeader opens
 * the document, body and div, CopyPacket emits the frame heading and nested list, and WriteTrailer
 * closes whatever is still open.
 */
using System.IO;
using System.Web;

namespace VisualEther
{
    public class PacketDetailsFile
    {
        public static void WriteHeader(StreamWriter fwriter)
        {
            fwriter.WriteLine("<!DOCTYPE html>");
            fwriter.WriteLine("<!-- saved from url=(0014)about:internet -->");
            fwriter.WriteLine("<html>");
            fwriter.WriteLine("<head>");
            fwriter.WriteLine("<title>Frame Number: " + HttpUtility.HtmlEncode(PacketList.FrameNumber) + "</title>");
            fwriter.WriteLine("<link rel=\"stylesheet\" type=\"text/css\" href=\"packet.css\" media=\"screen\">");
            // Adds scripts that queue callbacks until the page has loaded, load
            // CollapsibleLists.js and then apply it to the collapsible list.
            fwriter.WriteLine (collapsibleListContents);
            fwriter.WriteLine("</head>");
            fwriter.WriteLine("<body>");
            fwriter.WriteLine("<div id=\"packet\">");
        }

        public static void WriteTrailer(StreamWriter fwriter)
        {
            fwriter.WriteLine("</li>");
            // Reads the depth PacketList left behind after copying, so this must follow
            // CopyPacket; with depth 2 it closes two inner lists, padded to 18 and then 14
            // characters.
            for(var i = PacketList.NestingLevel; i > 0; i--)
                fwriter.WriteLine("</ul></li>".PadLeft((i + 2) * PacketList.indentBy + 2));
            fwriter.WriteLine("</ul>".PadLeft(5));
            fwriter.WriteLine("</div>");
            fwriter.WriteLine("</body>");
            fwriter.WriteLine("</html>");
        }

        public static string FileName = "";

        private static string collapsibleListContents = "\r\n<script>var runOnLoad=function(m,o,r,l,e,y){function x(){for(y=1;m.length;)m.shift()()}r[l]?(r[l]('DOMContentLoaded',x,0),o[l]('load',x,0)):o[e]('onload',x);return function(t){y?o.setTimeout(t,0):m.push(t)}}([],window,document,'addEventListener','attachEvent');</script>\r\n    <script type=\"text/javascript\" src=\"CollapsibleLists.js\"></script>\r\n\r\n    <script type=\"text/javascript\">\r\n\r\n      runOnLoad(function(){ CollapsibleLists.apply(); });\r\n\r\n    </script>";
        public static void CopyPacket(StreamWriter fwriter) { PacketList.CopyToHtmlFile(fwriter); }
    }
}
