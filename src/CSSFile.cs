/*
 * Writes a fixed stylesheet to packet.css in the details folder taken from
 * OptionsForm.Config.GenerationDetailsPath. Its rules style a #packet element's heading, button,
 * list and bold text, and give collapsible list items bullet images referenced by relative URL.
 */
using System.IO;

namespace VisualEther
{
    class CSSFile
    {
        static string cssFileContents = "#packet h1 {\r\n    font-family: \"Segoe UI Light\", \"Segoe UI\", Arial;\r\n    font-size: 42px;\r\n    font-weight: normal;\r\n    margin-left: 37px;\r\n\tdisplay: inline;\r\n}\r\n\r\n#packet button {\r\n\tdisplay: inline;\r\n\tmargin-left: 20px;\r\n}\r\n\r\n#packet ul {\r\n    font-family: \"Segoe UI Semilight\", \"Segoe UI\", Arial;\r\n    font-size: 17.666px;\r\n    list-style-type: none;\r\n}\r\n\r\n#packet strong {\r\n    font-family: \"Segoe UI Semibold\", \"Segoe UI Bold\", Arial;\r\n    font-weight: normal;\r\n}\r\n\r\n.collapsibleList li{\r\n  list-style-image:url('button.png');\r\n  cursor:auto;\r\n}\r\n\r\nli.collapsibleListOpen{\r\n  list-style-image:url('button-open.png');\r\n  cursor:pointer;\r\n}\r\n\r\nli.collapsibleListClosed{\r\n  list-style-image:url('button-closed.png');\r\n  cursor:pointer;\r\n}\r\n";
        public static void Write()
        {
            // Plain concatenation works only because GenerationDetailsPath ends in a backslash.
            // WriteAllText replaces any existing packet.css and throws if the folder does not
            // exist.
            File.WriteAllText(OptionsForm.Config.GenerationDetailsPath + "packet.css", cssFileContents);
        }
    }
}
