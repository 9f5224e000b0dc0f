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
                    "<ip-message filter=\"true\"><opcode display=\"brief\" not-match=\"IGNORED\">t.op</opcode>" +
                    "<param>t.plain</param><param>t.detail</param><param display=\"brief\">t.brief</param>" +
                    "<param skip=\"1\">t.rep</param><param>t.extra</param></ip-message>"),
                Packet(1, "10.0.0.1", "10.0.0.2", Op("REGISTER")),
                Packet(2, "10.0.0.2", "10.0.0.1", Op("CODE 200")),
                Packet(3, "10.0.0.1", "10.0.0.2", Op("PING"), "<field name=\"t.plain\" show=\"nv\"/>", Field("t.detail", "abc"),
                    Field("t.brief", "b"), Field("t.rep", "r1"), Field("t.rep", "r2"), Field("t.extra", "e")),
                Packet(4, "10.0.0.1", "10.0.0.2", Op("PING")),
                Packet(5, "10.0.0.1", "10.0.0.2", Op("IGNORED")));

            Assert.Contains("    heading \"REGISTER\"\r\n    [s1] \"REGISTER\"  : \"10.0.0.1\" -> \"10.0.0.2\"  <HYPERLINK/1.htm>", fdl.Replace("\n", "\r\n").Replace("\r\r", "\r"));
            Assert.Contains("    \"Status 200\"  : \"10.0.0.2\" -> \"10.0.0.1\"  <HYPERLINK/2.htm>", fdl);
            Assert.Contains("    \"PING\" (\"nv\"" + Next + "\"Detail: abc\"" + Next + "\"t.brief\" = \"b\"" + Next + "\"Rep: r2\") : \"10.0.0.1\" -> \"10.0.0.2\"  <HYPERLINK/3.htm>", fdl);
            Assert.Single(Regex.Matches(fdl, "\"PING\""));
            Assert.DoesNotContain("IGNORED", fdl);
            Assert.Equal(3, Regex.Matches(fdl, "HYPERLINK/").Count);
        }

        private static readonly string Template1 = Template("<ip-message><opcode display=\"brief\">t.op</opcode></ip-message>");

        private static string Hosts(VEther vether, string hosts)
        {
            vether.Write("HOSTS.txt", hosts);
            return vether.Run(
                vether.Write("trace.pdml.xml", Pdml(Packet(1, "10.0.0.1", "10.0.0.2", Op("A")), Packet(2, "10.0.0.2", "10.0.0.3", Op("B")))),
                vether.Write("template.fxt.xml", Template1));
        }

        private static string HostsDiagram(string hosts, bool limitToHostsFile = false)
        {
            var vether = new VEther(limitToHostsFile: limitToHostsFile);
            string output = Hosts(vether, hosts);
            Assert.True(output.Contains("Generated All Documents"), output);
            return vether.Read("trace.pdml/sequence.fdl");
        }

        [Fact]
        public void HostsFileNamesBecomeObjectComponentAndModule()
        {
            string one = HostsDiagram("10.0.0.1 alice\n10.0.0.2 bob\n10.0.0.3 carol\n");
            Assert.Contains("eternal: \"alice\"\n", one);
            Assert.Contains("\"A\"  : \"alice\" -> \"bob\"", one);
            Assert.DoesNotContain("component:", one);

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
