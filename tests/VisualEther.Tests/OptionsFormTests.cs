using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VisualEther.Tests
{
    [Collection("Settings")]
    public class OptionsFormTests
    {
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        private static bool TypeInto(TextBox box, char key)
        {
            var press = new KeyPressEventArgs(key);
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { press });
            return !press.Handled;
        }

        [Fact]
        public void OptionsLoadTheSettingsLockTheCommunityFeaturesAndOkWritesThemBack()
        {
            var config = OptionsForm.Config;
            config.TsharkPath = VEther.TsharkStandIn;
            config.SumatraPdfPath = "/viewers/SumatraPDF.exe";
            config.StyleAndThemeFilePath = "/styles/theme.fdl";
            config.HOSTSFilePath = "/hosts/HOSTS.txt";
            config.LevelOfDetail = "TCP, UDP and SCTP Port Level";
            config.IncludeHyperlinksToMessageDetails = true;
            config.LimitDiagramToNodesInHOSTSFile = true;
            config.ParameterLimit = 7;
            config.FragmentSize = 500;

            using (var options = new OptionsForm())
            {
                options.Show();

                Assert.Equal(VEther.TsharkStandIn, Find<TextBox>(options, "tsharkPathEditBox").Text);
                Assert.Equal("/viewers/SumatraPDF.exe", Find<TextBox>(options, "sumatraPdfEditBox").Text);
                Assert.Equal("/styles/theme.fdl", Find<TextBox>(options, "StyleAndThemeTextBox").Text);
                Assert.Equal("/hosts/HOSTS.txt", Find<TextBox>(options, "HOSTSFileTextBox").Text);
                Assert.Equal("7", Find<TextBox>(options, "ParameterLimit").Text);
                Assert.Equal("500", Find<TextBox>(options, "FragmentSize").Text);

                // The Community Edition locks the HOSTS file, the hyperlinks and the level of detail.
                Assert.False(Find<GroupBox>(options, "HOSTSFileGroupBox").Enabled);
                Assert.False(Find<CheckBox>(options, "LimitDiagramToHOSTSNodes").Enabled);
                Assert.False(Find<CheckBox>(options, "IncludeHyperlinksToMessageDetails").Enabled);
                Assert.False(Find<GroupBox>(options, "LevelOfDetail").Enabled);
                Assert.True(Find<RadioButton>(options, "IPLevelInstanceAxis").Checked);

                var parameterLimit = Find<TextBox>(options, "ParameterLimit");
                Assert.True(TypeInto(parameterLimit, '5'));
                Assert.True(TypeInto(parameterLimit, '\b'));
                Assert.False(TypeInto(parameterLimit, 'x'));
                Assert.False(TypeInto(Find<TextBox>(options, "FragmentSize"), '-'));

                Find<TextBox>(options, "sumatraPdfEditBox").Text = "/other/SumatraPDF.exe";
                parameterLimit.Text = "250";
                Find<TextBox>(options, "FragmentSize").Text = "";
                Find<Button>(options, "OKButton").PerformClick();
            }

            Assert.Equal("/other/SumatraPDF.exe", config.SumatraPdfPath);
            Assert.Equal("/hosts/HOSTS.txt", config.HOSTSFilePath);
            Assert.Equal("IP Address Level", config.LevelOfDetail);
            Assert.False(config.IncludeHyperlinksToMessageDetails);
            Assert.False(config.LimitDiagramToNodesInHOSTSFile);
            Assert.Equal(100, config.ParameterLimit);
            Assert.Equal(Configuration.DefaultFragmentSize, config.FragmentSize);
        }
    }
}
