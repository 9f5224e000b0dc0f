using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static VisualEther.Tests.VEther;

namespace VisualEther.Tests
{
    [Collection("Settings")]
    public class GenerationTests
    {
        [Fact]
        public void CommandLineGeneratesDocumentsFromAPdmlFile()
        {
            var vether = new VEther();
            string fdl = vether.Diagram(
                Template("<udp-message><opcode display=\"brief\">t.op</opcode><param>t.id</param></udp-message>"),
                Packet(1, "10.0.0.1", "10.0.0.2", Op("REQUEST"), Field("t.id", "7")),
                Packet(2, "10.0.0.2", "10.0.0.1", Field("t.other", "x")),
                Packet(3, "10.0.0.2", "10.0.0.1", Op("ANSWER")));

            Assert.StartsWith("#include \"VisualEther.fdl\"", fdl);
            Assert.Contains("eternal: \"10.0.0.1\"", fdl);
            Assert.Contains("eternal: \"10.0.0.2\"", fdl);
            Assert.Contains("{VisualEther} feature \"trace.pdml\" {", fdl);
            Assert.Contains("\"REQUEST\" (\"Id: 7\") : \"10.0.0.1\" -> \"10.0.0.2\"  <HYPERLINK/1.htm>", fdl);
            Assert.Contains("\"ANSWER\"  : \"10.0.0.2\" -> \"10.0.0.1\"  <HYPERLINK/3.htm>", fdl);
            Assert.Equal(2, Regex.Matches(fdl, "HYPERLINK/").Count);

            string details = Path.Combine("trace.pdml", "document", "details");
            Assert.Contains("<title>Frame Number: 3</title>", vether.Read(Path.Combine(details, "3.htm")));
            Assert.False(File.Exists(Path.Combine(vether.Folder, details, "2.htm")));
            Assert.True(File.Exists(Path.Combine(vether.Folder, details, "packet.css")));
            Assert.True(File.Exists(Path.Combine(vether.Folder, details, "CollapsibleLists.js")));
            Assert.True(File.Exists(Path.Combine(vether.Folder, "trace.pdml", "project.scn.json")));
            Assert.StartsWith("%PDF", vether.Read(Path.Combine("trace.pdml", "document", "SequenceDiagram.pdf")));
        }

        [Fact]
        public void DetailPageLeavesFieldsWithoutANameOutOfNestingAndNaming()
        {
            var vether = new VEther();
            vether.Diagram(
                Template("<ip-message><opcode>t.op</opcode></ip-message>"),
                Packet(1, "10.0.0.1", "10.0.0.2", Op("A"),
                    "<field name=\"t.a\" showname=\"A: 1\" show=\"1\">" + Field("t.a1", "2") + "</field>", "<field show=\"nameless\"/>", Field("t.b", "3")),
                Packet(2, "10.0.0.1", "10.0.0.2", Op("A"), "<field name=\"\" show=\"label\"/>", "<field show=\"nameless\"/>", Field("t.c", "4")));

            string details = Path.Combine("trace.pdml", "document", "details");
            string first = vether.Read(Path.Combine(details, "1.htm"));
            Assert.Matches("A1: 2</li>\\s*</ul></li>\\s*<li><strong>t.b</strong> B: 3", first);
            Assert.DoesNotContain("nameless", first);
            Assert.Contains("<li><strong>t</strong> label", vether.Read(Path.Combine(details, "2.htm")));
        }

        [Fact]
        public void CommandLineConvertsACaptureOnceAndReusesItsPdml()
        {
            var vether = new VEther();
            string capture = Path.Combine(vether.Folder, "call.pcap");
            File.Copy(Path.Combine(OutputFolder, "Examples", "SIP-RTP", "SIP-RTP.pcap"), capture);
            string template = Path.Combine(OutputFolder, "Examples", "SIP-RTP", "SIP-RTP.fxt.xml");

            string first = vether.Run(capture, template);

            Assert.Contains("Generating PDML file from PCAP", first);
            Assert.Contains("Generated All Documents", first);
            Assert.Contains("<packet>", vether.Read(Path.Combine("cache", "call.pdml.xml")));
            string fdl = vether.Read(Path.Combine("call", "sequence.fdl"));
            Assert.Contains("\"INVITE\" (\"Call-ID: 1234@192.0.2.10\",", fdl);
            Assert.Contains("\"200 OK\" (\"CSeq: 2 BYE\") : \"198.51.100.20\" -> \"192.0.2.10\"", fdl);
            // The RTP rule's filter keeps one message for each direction of the stream.
            Assert.Equal(2, Regex.Matches(fdl, "\"Real-Time Transport Protocol\"").Count);
            Assert.True(File.Exists(Path.Combine(vether.Folder, "call", "document", "details", "13.htm")));

            string second = vether.Run(capture, template);

            Assert.Contains("Reusing previously generated PDML file", second);
            Assert.DoesNotContain("Generating PDML file from PCAP", second);
            Assert.Contains("Generated All Documents", second);

            // A capture replaced by one that starts later is split again beside the old fragments.
            byte[] later = File.ReadAllBytes(capture);
            later[25]++;
            File.WriteAllBytes(capture, later);
            File.SetLastWriteTime(capture, System.DateTime.Now.AddMinutes(1));

            string third = vether.Run(capture, template);

            Assert.Contains("Generating PDML file from PCAP", third);
            Assert.Contains("Generated All Documents", third);
        }

        [Fact]
        public void LongDiagnosticsOfTheBuildToolAreReadToTheEnd()
        {
            string evstudio = Path.Combine(OutputFolder, "EventStudio", "evstudio.exe");
            string standIn = File.ReadAllText(evstudio);
            try
            {
                // The stand-in's build also writes 200000 bytes of diagnostics, more than a pipe holds.
                File.WriteAllText(evstudio, standIn.Replace("build)\n", "build)\n    head -c 200000 /dev/zero | tr '\\0' w >&2\n"));
                var vether = new VEther();
                string output = vether.Run(
                    vether.Write("trace.pdml.xml", Pdml(Packet(1, "10.0.0.1", "10.0.0.2", Op("REQUEST")))),
                    vether.Write("template.fxt.xml", Template("<ip-message><opcode display=\"brief\">t.op</opcode></ip-message>")));

                Assert.Contains("ERROR: " + new string('w', 200000), output);
                Assert.Contains("Generated All Documents", output);
            }
            finally
            {
                File.WriteAllText(evstudio, standIn);
            }
        }

        [Fact]
        public void TemplateThatBreaksTheSchemaGeneratesNothing()
        {
            var vether = new VEther();
            string output = vether.Run(
                vether.Write("trace.pdml.xml", Pdml(Packet(1, "10.0.0.1", "10.0.0.2", Op("REQUEST")))),
                vether.Write("template.fxt.xml", Template("<udp-message><operation>t.op</operation></udp-message>")));

            Assert.Contains("operation", output);
            Assert.Contains("No Documents Generated", output);
            Assert.False(File.Exists(Path.Combine(vether.Folder, "trace.pdml", "sequence.fdl")));
        }
    }
}
