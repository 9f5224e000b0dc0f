using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static VisualEther.Tests.VEther;

namespace VisualEther.Tests
{
    [Collection("Settings")]
    public class RuleTests
    {
        private const string Next = ",\r\n\t\t\t\t";

        [Fact]
        public void MessageRulesMatchDisplayBookmarkStyleFilterAndLimitParameters()
        {
            string fdl = new VEther(parameterLimit: 4).Diagram(
                Template(
                    "<ip-message bookmark=\"true\" style=\"s1\"><opcode display=\"brief\" match=\"REGISTER\">t.op</opcode></ip-message>",
                    "<ip-message><opcode display=\"brief\" regex-match=\"^CODE (\\d+)$\" regex-replace=\"Status $1\">t.op</opcode></ip-message>",
                    "<ip-message><opcode display=\"brief\" match=\"NOTE\">t.op</opcode><param>xml.tag</param></ip-message>",
                    "<ip-message filter=\"true\"><opcode display=\"brief\" not-match=\"IGNORED\">t.op</opcode>" +
                    "<param>t.plain</param><param>t.detail</param><param display=\"brief\">t.brief</param>" +
                    "<param skip=\"1\">t.rep</param><param>t.extra</param></ip-message>"),
                Packet(1, "10.0.0.1", "10.0.0.2", Op("REGISTER")),
                Packet(2, "10.0.0.2", "10.0.0.1", Op("CODE 200")),
                Packet(3, "10.0.0.1", "10.0.0.2", Op("PING"), "<field name=\"t.plain\" show=\"nv\"/>", Field("t.detail", "abc"),
                    Field("t.brief", "b"), Field("t.rep", "r1"), Field("t.rep", "r2"), Field("t.extra", "e")),
                Packet(4, "10.0.0.1", "10.0.0.2", Op("PING")),
                Packet(5, "10.0.0.1", "10.0.0.2", Op("IGNORED")),
                Packet(6, "10.0.0.1", "10.0.0.2", Op("NOTE"), "<field name=\"xml.tag\" showname=\"&lt;n&gt;\" show=\"&lt;n&gt;\"/>",
                    "<field name=\"xml.cdata\" showname=\"say &quot;hi&quot;\" show=\"say &quot;hi&quot;\"/>"));

            Assert.Contains("    heading \"REGISTER\"\r\n    [s1] \"REGISTER\"  : \"10.0.0.1\" -> \"10.0.0.2\"  <HYPERLINK/1.htm>", fdl.Replace("\n", "\r\n").Replace("\r\r", "\r"));
            Assert.Contains("    \"Status 200\"  : \"10.0.0.2\" -> \"10.0.0.1\"  <HYPERLINK/2.htm>", fdl);
            Assert.Contains("    \"PING\" (\"nv\"" + Next + "\"Detail: abc\"" + Next + "\"t.brief\" = \"b\"" + Next + "\"Rep: r2\") : \"10.0.0.1\" -> \"10.0.0.2\"  <HYPERLINK/3.htm>", fdl);
            Assert.Single(Regex.Matches(fdl, "\"PING\""));
            Assert.DoesNotContain("IGNORED", fdl);
            // The text of an XML element is quoted as any other field's.
            Assert.Contains("    \"NOTE\" (\"<n>: say 'hi'\") : ", fdl);
            Assert.Equal(4, Regex.Matches(fdl, "HYPERLINK/").Count);
        }

        private static readonly string Template1 = Template("<ip-message><opcode display=\"brief\">t.op</opcode></ip-message>");

        private static string Hosts(VEther vether, string hosts, string folder = "")
        {
            Directory.CreateDirectory(Path.Combine(vether.Folder, folder));
            vether.Write(Path.Combine(folder, "HOSTS.txt"), hosts);
            return vether.Run(
                vether.Write(Path.Combine(folder, "trace.pdml.xml"), Pdml(Packet(1, "10.0.0.1", "10.0.0.2", Op("A")), Packet(2, "10.0.0.2", "10.0.0.3", Op("B")))),
                vether.Write("template.fxt.xml", Template1));
        }

        private static string HostsDiagram(string hosts, bool limitToHostsFile = false, string folder = "")
        {
            var vether = new VEther(limitToHostsFile: limitToHostsFile);
            string output = Hosts(vether, hosts, folder);
            Assert.True(output.Contains("Generated All Documents"), output);
            return vether.Read(Path.Combine(folder, "trace.pdml", "sequence.fdl"));
        }

        [Fact]
        public void HostsFileNamesBecomeObjectComponentAndModule()
        {
            string one = HostsDiagram("10.0.0.1 alice\n10.0.0.2 bob\n10.0.0.3 carol\n");
            Assert.Contains("eternal: \"alice\"\n", one);
            Assert.Contains("\"A\"  : \"alice\" -> \"bob\"", one);
            Assert.DoesNotContain("component:", one);

            // Blank and indented comment lines and an address without a name are passed over.
            string loose = HostsDiagram("10.0.0.3\n \t \n  # address name\n10.0.0.1 alice\n10.0.0.2 bob\n");
            Assert.Contains("\"A\"  : \"alice\" -> \"bob\"", loose);
            Assert.Contains("\"B\"  : \"bob\" -> \"10.0.0.3\"", loose);

            string two = HostsDiagram("# address name\n10.0.0.1 alice.pc1\n10.0.0.2 bob.pc2\n10.0.0.3 carol.pc2\n");
            Assert.Contains("component: \"pc2\"\n", two);
            Assert.Contains("eternal: \"carol\" in \"pc2\"", two);
            Assert.DoesNotContain("module:", two);

            string three = HostsDiagram("10.0.0.1 alice.pc1.site\n10.0.0.2 bob.pc2.site\n10.0.0.3 carol.pc2.site\n");
            Assert.Contains("module: \"site\"", three);
            Assert.Contains("component: \"pc1\" in \"site\"", three);
            Assert.Contains("eternal: \"alice\" in \"pc1\"", three);
            Assert.Contains("\"B\"  : \"bob\" -> \"carol\"", three);

            // The first endpoint is not in the HOSTS file; the deepest name still sets the form.
            string mixed = HostsDiagram("10.0.0.2 bob.srv.dc\n");
            Assert.Contains("module: \"dc\"", mixed);
            Assert.Contains("component: \"srv\" in \"dc\"", mixed);
            Assert.Contains("eternal: \"bob\" in \"srv\"", mixed);
            Assert.Contains("eternal: \"10.0.0.1\" in \"component\"", mixed);

            // The path is used as it is, also where a folder's name holds two spaces in a row.
            string spaced = HostsDiagram("10.0.0.1 alice\n10.0.0.2 bob\n", folder: "a  b");
            Assert.Contains("\"A\"  : \"alice\" -> \"bob\"", spaced);
        }

        [Fact]
        public void HostsFileWithUnevenOrRepeatedNamesIsRefused()
        {
            string uneven = Hosts(new VEther(), "10.0.0.1 alice\n10.0.0.2 bob.srv\n");
            Assert.Contains("All host names should contain the same number of dots", uneven);
            Assert.Contains("No Documents Generated", uneven);

            string repeated = Hosts(new VEther(), "10.0.0.1 alice.srv.dc\n10.0.0.2 bob.alice.dc\n");
            Assert.Contains("Host names should not contain duplicate components", repeated);
            Assert.Contains("No Documents Generated", repeated);
        }

        [Fact]
        public void DiagramIsLimitedToNodesInTheHostsFile()
        {
            string fdl = HostsDiagram("10.0.0.1 alice\n10.0.0.2 bob\n", limitToHostsFile: true);

            Assert.Contains("\"A\"  : \"alice\" -> \"bob\"", fdl);
            Assert.DoesNotContain("\"B\"", fdl);
            Assert.DoesNotContain("10.0.0.3", fdl);
        }

        [Fact]
        public void EntityLimitCountsTheHostsNamesOfDeclaredEntities()
        {
            var vether = new VEther();
            var hosts = new StringBuilder("10.0.3.1 n1\n10.0.3.2 n2\n");
            var packets = new List<string>();
            for (int i = 1; i <= 40; i++)
            {
                hosts.Append($"10.0.1.{i} s{i}\n10.0.2.{i} d{i}\n");
                packets.Add(Packet(i, $"10.0.1.{i}", $"10.0.2.{i}", Op("A")));
            }
            // The 81st entity reaches the limit; then only messages between known entities are kept.
            packets.Add(Packet(41, "10.0.3.1", "10.0.1.1", Op("A")));
            packets.Add(Packet(42, "10.0.1.2", "10.0.2.3", Op("KEEP")));
            packets.Add(Packet(43, "10.0.3.2", "10.0.1.1", Op("DROP")));
            vether.Write("HOSTS.txt", hosts.ToString());

            string output = vether.Run(vether.Write("trace.pdml.xml", Pdml(packets.ToArray())), vether.Write("template.fxt.xml", Template1));

            Assert.Contains("too many entities", output);
            string fdl = vether.Read(Path.Combine("trace.pdml", "sequence.fdl"));
            Assert.Contains("\"KEEP\"  : \"s2\" -> \"d3\"", fdl);
            Assert.DoesNotContain("DROP", fdl);
            Assert.DoesNotContain("n2", fdl);
        }

        [Fact]
        public void ElementsRightAfterAnEndTagAreRead()
        {
            const string address = "<source><address>ip.src</address></source><destination><address>ip.dst</address></destination>";
            string oneLine = "<FXT><ip-message><opcode display=\"brief\" match=\"A\">t.op</opcode></ip-message>" +
                "<message><opcode display=\"brief\" match=\"B\">t.op</opcode>" + address + "</message>" +
                "<ip-message><opcode display=\"brief\" match=\"C\">t.op</opcode></ip-message></FXT>";

            string fdl = new VEther().Diagram(oneLine,
                Packet(1, "10.0.0.1", "10.0.0.2", Op("A")).TrimEnd(),
                Packet(2, "10.0.0.2", "10.0.0.1", Op("B")).TrimEnd(),
                Packet(3, "10.0.0.1", "10.0.0.2", Op("C")).TrimEnd(),
                Packet(4, "10.0.0.2", "10.0.0.1", Op("A")).TrimEnd());

            Assert.Contains("\"A\"  : \"10.0.0.1\" -> \"10.0.0.2\"  <HYPERLINK/1.htm>", fdl);
            Assert.Contains("\"B\"  : \"10.0.0.2\" -> \"10.0.0.1\"  <HYPERLINK/2.htm>", fdl);
            Assert.Contains("\"C\"  : \"10.0.0.1\" -> \"10.0.0.2\"  <HYPERLINK/3.htm>", fdl);
            Assert.Contains("\"A\"  : \"10.0.0.2\" -> \"10.0.0.1\"  <HYPERLINK/4.htm>", fdl);
        }

        private static string LevelDiagram(string levelOfDetail) =>
            new VEther(levelOfDetail).Diagram(
                Template("<udp-message><opcode display=\"brief\">t.op</opcode></udp-message>"),
                Packet(1, "10.0.0.1", "10.0.0.2", Op("A")));

        [Fact]
        public void LevelOfDetailSetsTheAxesAndTags()
        {
            string ip = LevelDiagram("IP Address Level");
            Assert.Contains("eternal: \"10.0.0.1\"\n", ip);
            Assert.Contains("\"A\"  : \"10.0.0.1\" -> \"10.0.0.2\"  <", ip);

            string tags = LevelDiagram("IP Address and Display Port Number");
            Assert.Contains("eternal: \"10.0.0.1\"\n", tags);
            Assert.Contains("\"A\"  : \"10.0.0.1\"-\"5060\" -> \"10.0.0.2\"-\"5070\"  <", tags);

            string ports = LevelDiagram("TCP, UDP and SCTP Port Level");
            Assert.Contains("component: \"10.0.0.1\"", ports);
            Assert.Contains("eternal: \"10.0.0.1_5060\" in \"10.0.0.1\"", ports);
            Assert.Contains("\"A\"  : \"10.0.0.1_5060\" -> \"10.0.0.2_5070\"  <", ports);
        }
    }
}
