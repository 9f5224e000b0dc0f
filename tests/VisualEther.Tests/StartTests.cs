using VisualEther;
using System.IO;
using Xunit;

namespace VisualEther.Tests
{
    [Collection("Settings")]
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsSavedPathsAndCommunityEditionThroughTheEventStudioStandIn()
        {
            var config = OptionsForm.Config;
            config.EventStudioPath = Path.Combine(VEther.OutputFolder, "EventStudio", "evstudio.exe");
            config.WiresharkLogFile = "/captures/call.pcap";
            config.ParsingTemplate = "/templates/call.fxt.xml";

            using (var mainForm = new MainForm())
            {
                Assert.Equal("VisualEther Protocol Analyzer 7 Community Edition", mainForm.Text);
                Assert.Equal("/captures/call.pcap", mainForm.Controls["WiresharkLogFilePath"].Text);
                Assert.Equal("/templates/call.fxt.xml", mainForm.Controls["TemplateFilePath"].Text);
                Assert.Equal(License.Status.Invalid, License.Condition);
            }
        }
    }
}
