/*
 * Main window and entry point of a WinForms tool that turns a Wireshark capture (PCAP or PDML)
 * plus a Field Extraction Template (FXT) into sequence-diagram documents. Main installs files,
 * checks external tools, and then either shows this form or, given two arguments, runs one
 * generation headless. Every step shares the static OptionsForm.Config: text boxes are copied into
 * it before a run, and Startup.VisualEtherMainThread reads the template path from it before
 * GenerateDocuments starts the configured EventStudio executable. In GUI mode generation runs on a
 * thread-pool thread behind a modal ProgressWindow, and in command-line mode it runs synchronously
 * with a console callback. License menu items send commands through License.RunEventStudio and
 * then refresh the title bar edition.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace VisualEther
{
    /// <summary>
    /// Main form class
    /// </summary>
    internal class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the FXT path. GenerateDiagramsButton_Click copies it into Config.ParsingTemplate,
        /// while EditFxtFile reads it from the box itself.
        /// </summary>
        private System.Windows.Forms.TextBox TemplateFilePath;
        private System.Windows.Forms.Button BrowseForTemplateXMLFileButton;
        private System.Windows.Forms.Label ParsingTemplateLabel;
        private System.Windows.Forms.Label EtherealXMLLogFileLabel;
        private System.Windows.Forms.Button BrowseForEtherealXMLLogFileButton;
        /// <summary>
        /// Holds the capture path. The browse handlers fill it only after IsFileNameValid passes,
        /// but text typed into the box is not checked.
        /// </summary>
        private System.Windows.Forms.TextBox WiresharkLogFilePath;
        private System.Windows.Forms.Button GenerateDiagramsButton;
        private System.Windows.Forms.Button editTemplateButton;
        private System.Windows.Forms.Button viewPDMLButton;
        private System.Windows.Forms.Button options;
        private System.Windows.Forms.Label appHeaderLabel1;
        private System.Windows.Forms.Label appHeaderLabel2;
        private System.Windows.Forms.PictureBox visualEtherIcon;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label appHeader;
        private System.Windows.Forms.Button getStartedbutton;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button exploreExamplesButton;
        private System.Windows.Forms.Button exploreExampleFxtFileButton;
        private System.Windows.Forms.Button newTemplateXMLFileButton;

        /// <summary>
        /// Static flag read and cleared by btnActDeact_Click.
        /// </summary>
        public static bool isGenuine;

        private const uint DaysBetweenChecks = 90;

        private const uint GracePeriodLength = 14;

        /// <summary>
        /// Opened from the header strip, both header labels, the Getting Started button and the
        /// matching Help menu item.
        /// </summary>
        private const string gettingStartedUrl = "http://www.sequencetools.example/VisualEther/getting-started.htm";
        /// <summary>
        /// Used both by the Tools menu download item and as the download link when the EventStudio
        /// installation check fails.
        /// </summary>
        private const string vscodeAndEventStudioDownloadUrl = "http://www.sequencetools.example/EventStudio/download.htm";
        private Label lblTrialMessage;
        public static bool trialInProgress;
        /// <summary>
        /// Filter pairs are "label|pattern". FilterIndex 1 selects the first pair, so *.fxt.xml
        /// files show by default.
        /// </summary>
        private readonly string fxtFilter = "Field Extraction Template files (*.fxt.xml)|*.fxt.xml|XML files (*.xml)|*.xml|All files (*.*)|*.*";

        /// <summary>
        /// The first entry joins six patterns with semicolons, so with FilterIndex 1 plain, pcapng
        /// and gzip-compressed captures all appear together.
        /// </summary>
        private readonly string pcapFilter = "PCAP Files (*.pcap, *.cap, *.pcapng, *.pcap.gz, *.cap.gz, *.pcapng.gz)|*.pcap;*.cap;*.pcapng;*.pcap.gz;*.cap.gz;*.pcapng.gz|PDML files (*.pdml.xml)|*.pdml.xml|XML files (*.xml)|*.xml|All files (*.*)|*.*";
        private MenuStrip menuStrip1;
        private ToolStripMenuItem licenseToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem1;
        private ToolStripMenuItem gettingStartedToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem1;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem openProjectFolderToolStripMenuItem;
        private ToolStripMenuItem downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem;
        private ToolStripMenuItem requestProfessionalEditionTrialToolStripMenuItem;
        private ToolStripMenuItem buyProfessionalEditionToolStripMenuItem;
        private ToolStripMenuItem activateLicenseToolStripMenuItem;
        private ToolStripMenuItem showLicenseToolStripMenuItem;
        private ToolStripMenuItem deactToolStripMenuItem;
        private System.Windows.Forms.Button helpButton;

        /// <summary>
        /// Lets p_Exited marshal CheckIfActivated onto the UI thread through Invoke.
        /// </summary>
        private delegate void IsActivatedDelegate();

        /// <summary>
        /// Chooses which activation executable ManageLicense starts: the one in the EventStudio
        /// subfolder, or the one beside this program.
        /// </summary>
        private enum LicenseApplication
        {
            EventStudio = 0,
            VisualEther = 1
        }

        /// <summary>
        /// Main form
        /// </summary>
        public MainForm()
        {
            // Must run first, because every later step reads or writes controls.
            InitializeComponent();

            // After the license steps, Reset disables Edit and View, and the lines below re-enable
            // each one only if config supplies a non-empty saved path. For example,
            // ParsingTemplate "" leaves Edit disabled.
            CheckLicense();

            UpdateEdition();

            Reset();

            licenseToolStripMenuItem_Click(null, null);

            // Restores the last template and capture paths from the shared config.
            TemplateFilePath.Text = OptionsForm.Config.ParsingTemplate;
            if (TemplateFilePath.Text.Length != 0)
                editTemplateButton.Enabled = true;

            WiresharkLogFilePath.Text = OptionsForm.Config.WiresharkLogFile;
            if (WiresharkLogFilePath.Text.Length != 0)
                viewPDMLButton.Enabled = true;

            // A fixed border and no maximize box keep the absolutely positioned controls matched
            // to the 831x536 client area.
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;


            // These two menu items are wired here, not in InitializeComponent.
            requestProfessionalEditionTrialToolStripMenuItem.Click += RequestProfessionalEditionTrialToolStripMenuItem_Click;
            buyProfessionalEditionToolStripMenuItem.Click += buyProfessionalEditionToolStripMenuItem_Click;
        }

        private void CheckLicense()
        {
        }

        private void ShowTrial(bool show)
        {

        }

        private void DisableAppFeatures()
        {

            trialInProgress = false;

        }

        private void ManageEventStudioLicense(object sender, EventArgs e)
        {
            ManageLicense(LicenseApplication.EventStudio);
        }

        private void ManageVisualEtherLicense(object sender, EventArgs e)
        {
            ManageLicense(LicenseApplication.VisualEther);
        }

        /// <summary>
        /// Builds the executable path from this program's folder and starts it without waiting.
        /// EnableRaisingEvents is needed so that Exited fires and p_Exited can re-check activation
        /// once the tool closes.
        /// </summary>
        private void ManageLicense(LicenseApplication app)
        {

            string path = "";

            switch (app)
            {
                case LicenseApplication.EventStudio:
                    path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "EventStudio",
                        "TurboActivate.exe");
                    break;
                case LicenseApplication.VisualEther:
                    path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                        "TurboActivate.exe");
                    break;
            }


            var p = new Process
            {
                StartInfo = { FileName = path },
                EnableRaisingEvents = true
            };

            p.Exited += p_Exited;

            p.Start();

        }

        /// <summary>
        /// For EventStudio version "6.X" this returns without starting anything. Otherwise it runs
        /// the configured EventStudio path, with environment variables such as %ProgramFiles%
        /// expanded, passing "license deactivate" in a hidden window, and blocks until that process
        /// exits. Any start failure propagates to the caller.
        /// </summary>
        private void DeactivateEventStudioLicense(object sender, EventArgs e)
        {
            try
            {
                if (OptionsForm.Config.EventStudioVersion == "6.X")
                    return;
                Process p = new Process
                {
                    EnableRaisingEvents = false,
                    StartInfo =
                    {
                        FileName = Environment.ExpandEnvironmentVariables(OptionsForm.Config.EventStudioPath),
                        Arguments = "license deactivate",
                        WindowStyle = ProcessWindowStyle.Hidden
                    }
                };
                p.Start();
                p.WaitForExit();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void DeactivateVisualEtherLicense(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// If isGenuine is set, it clears the flag and shows the trial state without starting any
        /// process. Otherwise it starts the activation executable beside this program, and the
        /// result is handled when that process exits.
        /// </summary>
        private void btnActDeact_Click(object sender, EventArgs e)
        {
            if (isGenuine)
            {
                isGenuine = false;
                ShowTrial(true);
                return;
            }
            var p = new Process
            {
                StartInfo =
                {
                    FileName =
                        Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                            "TurboActivate.exe")
                },
                EnableRaisingEvents = true
            };
            p.Exited += p_Exited;
            p.Start();
        }

        private void p_Exited(object sender, EventArgs e)
        {
            //use invoke because we are coming back from a different thread
            ((Process)sender).Exited -= p_Exited;
            // Invoke blocks the process's callback thread until CheckIfActivated has finished on
            // the UI thread.
            Invoke(new IsActivatedDelegate(CheckIfActivated));
        }

        private void CheckIfActivated()
        {
        }

        private void ReEnableAppFeatures()
        {
        }

        private void btnExtendTrial_Click(object sender, EventArgs e)
        {
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Disables the Edit and View buttons. They are enabled again only when a template or
        /// capture path is chosen, or restored from config in the constructor.
        /// </summary>
        public void Reset()
        {
            editTemplateButton.Enabled = false;
            viewPDMLButton.Enabled = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the ToolTip, which was created with this container. Child controls
            // are disposed by base.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.TemplateFilePath = new System.Windows.Forms.TextBox();
            this.BrowseForTemplateXMLFileButton = new System.Windows.Forms.Button();
            this.ParsingTemplateLabel = new System.Windows.Forms.Label();
            this.EtherealXMLLogFileLabel = new System.Windows.Forms.Label();
            this.BrowseForEtherealXMLLogFileButton = new System.Windows.Forms.Button();
            this.WiresharkLogFilePath = new System.Windows.Forms.TextBox();
            this.GenerateDiagramsButton = new System.Windows.Forms.Button();
            this.editTemplateButton = new System.Windows.Forms.Button();
            this.viewPDMLButton = new System.Windows.Forms.Button();
            this.options = new System.Windows.Forms.Button();
            this.appHeaderLabel1 = new System.Windows.Forms.Label();
            this.appHeaderLabel2 = new System.Windows.Forms.Label();
            this.visualEtherIcon = new System.Windows.Forms.PictureBox();
            this.appHeader = new System.Windows.Forms.Label();
            this.getStartedbutton = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.exploreExamplesButton = new System.Windows.Forms.Button();
            this.exploreExampleFxtFileButton = new System.Windows.Forms.Button();
            this.newTemplateXMLFileButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.lblTrialMessage = new System.Windows.Forms.Label();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.licenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.activateLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deactToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.requestProfessionalEditionTrialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buyProfessionalEditionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.openProjectFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gettingStartedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.visualEtherIcon)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // TemplateFilePath
            // 
            this.TemplateFilePath.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TemplateFilePath.Location = new System.Drawing.Point(18, 241);
            this.TemplateFilePath.Name = "TemplateFilePath";
            this.TemplateFilePath.Size = new System.Drawing.Size(794, 22);
            this.TemplateFilePath.TabIndex = 5;
            this.toolTip.SetToolTip(this.TemplateFilePath, resources.GetString("TemplateFilePath.ToolTip"));
            // 
            // BrowseForTemplateXMLFileButton
            // 
            this.BrowseForTemplateXMLFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.BrowseForTemplateXMLFileButton.Location = new System.Drawing.Point(656, 273);
            this.BrowseForTemplateXMLFileButton.Name = "BrowseForTemplateXMLFileButton";
            this.BrowseForTemplateXMLFileButton.Size = new System.Drawing.Size(65, 31);
            this.BrowseForTemplateXMLFileButton.TabIndex = 8;
            this.BrowseForTemplateXMLFileButton.Text = "Browse";
            this.toolTip.SetToolTip(this.BrowseForTemplateXMLFileButton, "Browse to locate the FXT file that defines the messages\nand fields to be include" +
        "d in the sequence diagrams.");
            this.BrowseForTemplateXMLFileButton.Click += new System.EventHandler(this.BrowseForTemplateXMLFileButton_Click);
            // 
            // ParsingTemplateLabel
            // 
            this.ParsingTemplateLabel.Font = new System.Drawing.Font("Segoe UI Semilight", 14F);
            this.ParsingTemplateLabel.Location = new System.Drawing.Point(18, 210);
            this.ParsingTemplateLabel.Name = "ParsingTemplateLabel";
            this.ParsingTemplateLabel.Size = new System.Drawing.Size(749, 28);
            this.ParsingTemplateLabel.TabIndex = 5;
            this.ParsingTemplateLabel.Text = "Specify the Field Extraction Template (FXT) file";
            this.toolTip.SetToolTip(this.ParsingTemplateLabel, resources.GetString("ParsingTemplateLabel.ToolTip"));
            // 
            // EtherealXMLLogFileLabel
            // 
            this.EtherealXMLLogFileLabel.Font = new System.Drawing.Font("Segoe UI Semilight", 14F);
            this.EtherealXMLLogFileLabel.Location = new System.Drawing.Point(18, 54);
            this.EtherealXMLLogFileLabel.Name = "EtherealXMLLogFileLabel";
            this.EtherealXMLLogFileLabel.Size = new System.Drawing.Size(347, 27);
            this.EtherealXMLLogFileLabel.TabIndex = 1;
            this.EtherealXMLLogFileLabel.Text = "Specify a Wireshark PCAP or PDML file";
            this.toolTip.SetToolTip(this.EtherealXMLLogFileLabel, resources.GetString("EtherealXMLLogFileLabel.ToolTip"));
            // 
            // BrowseForEtherealXMLLogFileButton
            // 
            this.BrowseForEtherealXMLLogFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.BrowseForEtherealXMLLogFileButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BrowseForEtherealXMLLogFileButton.Location = new System.Drawing.Point(652, 117);
            this.BrowseForEtherealXMLLogFileButton.Name = "BrowseForEtherealXMLLogFileButton";
            this.BrowseForEtherealXMLLogFileButton.Size = new System.Drawing.Size(71, 31);
            this.BrowseForEtherealXMLLogFileButton.TabIndex = 3;
            this.BrowseForEtherealXMLLogFileButton.Text = "Browse";
            this.toolTip.SetToolTip(this.BrowseForEtherealXMLLogFileButton, "Browse for a PCAP file for sequence diagram generation.");
            this.BrowseForEtherealXMLLogFileButton.Click += new System.EventHandler(this.BrowseForWiresharkLogFileButton_Click);
            // 
            // WiresharkLogFilePath
            // 
            this.WiresharkLogFilePath.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WiresharkLogFilePath.Location = new System.Drawing.Point(18, 84);
            this.WiresharkLogFilePath.Name = "WiresharkLogFilePath";
            this.WiresharkLogFilePath.Size = new System.Drawing.Size(794, 22);
            this.WiresharkLogFilePath.TabIndex = 1;
            this.toolTip.SetToolTip(this.WiresharkLogFilePath, resources.GetString("WiresharkLogFilePath.ToolTip"));
            // 
            // GenerateDiagramsButton
            // 
            this.GenerateDiagramsButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(113)))), ((int)(((byte)(68)))));
            this.GenerateDiagramsButton.Font = new System.Drawing.Font("Segoe UI Light", 20F);
            this.GenerateDiagramsButton.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.GenerateDiagramsButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.GenerateDiagramsButton.Location = new System.Drawing.Point(491, 360);
            this.GenerateDiagramsButton.Name = "GenerateDiagramsButton";
            this.GenerateDiagramsButton.Size = new System.Drawing.Size(321, 50);
            this.GenerateDiagramsButton.TabIndex = 12;
            this.GenerateDiagramsButton.Text = "Generate Diagrams";
            this.toolTip.SetToolTip(this.GenerateDiagramsButton, "Click this button to generate the sequence diagram.");
            this.GenerateDiagramsButton.UseVisualStyleBackColor = false;
            this.GenerateDiagramsButton.Click += new System.EventHandler(this.GenerateDiagramsButton_Click);
            // 
            // editTemplateButton
            // 
            this.editTemplateButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.editTemplateButton.Location = new System.Drawing.Point(747, 273);
            this.editTemplateButton.Name = "editTemplateButton";
            this.editTemplateButton.Size = new System.Drawing.Size(65, 31);
            this.editTemplateButton.TabIndex = 9;
            this.editTemplateButton.Text = "Edit";
            this.toolTip.SetToolTip(this.editTemplateButton, "Edit the FXT file to modify the messages\r\nand fields included in the sequence dia" +
        "gram.\r\n\r\nWireshark is also opened for quick reference.");
            this.editTemplateButton.Click += new System.EventHandler(this.editTemplateButton_Click);
            // 
            // viewPDMLButton
            // 
            this.viewPDMLButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.viewPDMLButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.viewPDMLButton.Location = new System.Drawing.Point(741, 117);
            this.viewPDMLButton.Name = "viewPDMLButton";
            this.viewPDMLButton.Size = new System.Drawing.Size(71, 31);
            this.viewPDMLButton.TabIndex = 4;
            this.viewPDMLButton.Text = "View";
            this.toolTip.SetToolTip(this.viewPDMLButton, "Open the PCAP file in Wireshark.");
            this.viewPDMLButton.Click += new System.EventHandler(this.viewPDMLButton_Click);
            // 
            // options
            // 
            this.options.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.options.Location = new System.Drawing.Point(30, 360);
            this.options.Name = "options";
            this.options.Size = new System.Drawing.Size(92, 32);
            this.options.TabIndex = 10;
            this.options.Text = "Options";
            this.toolTip.SetToolTip(this.options, "Change VisualEther options.");
            this.options.Click += new System.EventHandler(this.options_Click);
            // 
            // appHeaderLabel1
            // 
            this.appHeaderLabel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(113)))), ((int)(((byte)(68)))));
            this.appHeaderLabel1.Font = new System.Drawing.Font("Segoe UI Semibold", 25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.appHeaderLabel1.ForeColor = System.Drawing.Color.White;
            this.appHeaderLabel1.Location = new System.Drawing.Point(66, 473);
            this.appHeaderLabel1.Name = "appHeaderLabel1";
            this.appHeaderLabel1.Size = new System.Drawing.Size(197, 48);
            this.appHeaderLabel1.TabIndex = 13;
            this.appHeaderLabel1.Text = "VisualEther";
            this.appHeaderLabel1.Click += new System.EventHandler(this.appHeaderLabel1_Click);
            // 
            // appHeaderLabel2
            // 
            this.appHeaderLabel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(113)))), ((int)(((byte)(68)))));
            this.appHeaderLabel2.Font = new System.Drawing.Font("Segoe UI Light", 25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.appHeaderLabel2.ForeColor = System.Drawing.Color.White;
            this.appHeaderLabel2.Location = new System.Drawing.Point(252, 473);
            this.appHeaderLabel2.Name = "appHeaderLabel2";
            this.appHeaderLabel2.Size = new System.Drawing.Size(339, 48);
            this.appHeaderLabel2.TabIndex = 13;
            this.appHeaderLabel2.Text = "Protocol Analyzer 7";
            this.appHeaderLabel2.Click += new System.EventHandler(this.AppHeaderLabel2_Click);
            // 
            // visualEtherIcon
            // 
            this.visualEtherIcon.Image = ((System.Drawing.Image)(resources.GetObject("visualEtherIcon.Image")));
            this.visualEtherIcon.Location = new System.Drawing.Point(12, 473);
            this.visualEtherIcon.Name = "visualEtherIcon";
            this.visualEtherIcon.Size = new System.Drawing.Size(48, 48);
            this.visualEtherIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.visualEtherIcon.TabIndex = 13;
            this.visualEtherIcon.TabStop = false;
            // 
            // appHeader
            // 
            this.appHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(113)))), ((int)(((byte)(68)))));
            this.appHeader.Font = new System.Drawing.Font("Segoe UI Semibold", 25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.appHeader.ForeColor = System.Drawing.Color.White;
            this.appHeader.Location = new System.Drawing.Point(-5, 462);
            this.appHeader.Name = "appHeader";
            this.appHeader.Size = new System.Drawing.Size(836, 75);
            this.appHeader.TabIndex = 17;
            this.appHeader.Click += new System.EventHandler(this.appHeader_Click);
            // 
            // getStartedbutton
            // 
            this.getStartedbutton.BackColor = System.Drawing.Color.Goldenrod;
            this.getStartedbutton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.getStartedbutton.Font = new System.Drawing.Font("Segoe UI Light", 20F);
            this.getStartedbutton.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.getStartedbutton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.getStartedbutton.Location = new System.Drawing.Point(607, 474);
            this.getStartedbutton.Name = "getStartedbutton";
            this.getStartedbutton.Size = new System.Drawing.Size(203, 50);
            this.getStartedbutton.TabIndex = 13;
            this.getStartedbutton.Text = "Getting Started";
            this.toolTip.SetToolTip(this.getStartedbutton, "Learn how to navigate the examples\nand generate sequence diagrams\nfor your custo" +
        "m protocols.");
            this.getStartedbutton.UseMnemonic = false;
            this.getStartedbutton.UseVisualStyleBackColor = false;
            this.getStartedbutton.Click += new System.EventHandler(this.GetStartedbutton_Click);
            // 
            // exploreExamplesButton
            // 
            this.exploreExamplesButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.exploreExamplesButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.exploreExamplesButton.Location = new System.Drawing.Point(18, 117);
            this.exploreExamplesButton.Name = "exploreExamplesButton";
            this.exploreExamplesButton.Size = new System.Drawing.Size(142, 31);
            this.exploreExamplesButton.TabIndex = 2;
            this.exploreExamplesButton.Text = "Explore Examples";
            this.toolTip.SetToolTip(this.exploreExamplesButton, "Browse the included sample PCAP files.");
            this.exploreExamplesButton.Click += new System.EventHandler(this.exploreExamplesButton_Click);
            // 
            // exploreExampleFxtFileButton
            // 
            this.exploreExampleFxtFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.exploreExampleFxtFileButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.exploreExampleFxtFileButton.Location = new System.Drawing.Point(18, 273);
            this.exploreExampleFxtFileButton.Name = "exploreExampleFxtFileButton";
            this.exploreExampleFxtFileButton.Size = new System.Drawing.Size(142, 31);
            this.exploreExampleFxtFileButton.TabIndex = 6;
            this.exploreExampleFxtFileButton.Text = "Explore Examples";
            this.toolTip.SetToolTip(this.exploreExampleFxtFileButton, "Browse the examples to find FXT files that are the close match to\nthe messages a" +
        "nd fields needed in the generated sequence diagram");
            this.exploreExampleFxtFileButton.Click += new System.EventHandler(this.exploreExampleFxtFileButton_Click);
            // 
            // newTemplateXMLFileButton
            // 
            this.newTemplateXMLFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.newTemplateXMLFileButton.Location = new System.Drawing.Point(566, 273);
            this.newTemplateXMLFileButton.Name = "newTemplateXMLFileButton";
            this.newTemplateXMLFileButton.Size = new System.Drawing.Size(65, 31);
            this.newTemplateXMLFileButton.TabIndex = 7;
            this.newTemplateXMLFileButton.Text = "New";
            this.toolTip.SetToolTip(this.newTemplateXMLFileButton, "Create a new FXT file to specify the messages\r\nand fields included in the sequen" +
        "ce diagram.\r\n\r\nWireshark is also opened for quick reference.");
            this.newTemplateXMLFileButton.Click += new System.EventHandler(this.newTemplateButton_Click);
            // 
            // helpButton
            // 
            this.helpButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.helpButton.Location = new System.Drawing.Point(141, 360);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(92, 32);
            this.helpButton.TabIndex = 11;
            this.helpButton.Text = "Help";
            this.toolTip.SetToolTip(this.helpButton, "Open the VisualEther user\'s manual to learn more.");
            this.helpButton.Click += new System.EventHandler(this.help_Click);
            // 
            // lblTrialMessage
            // 
            this.lblTrialMessage.AutoSize = true;
            this.lblTrialMessage.Location = new System.Drawing.Point(677, 441);
            this.lblTrialMessage.Name = "lblTrialMessage";
            this.lblTrialMessage.Size = new System.Drawing.Size(0, 13);
            this.lblTrialMessage.TabIndex = 22;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.licenseToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(831, 24);
            this.menuStrip1.TabIndex = 25;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // licenseToolStripMenuItem
            // 
            this.licenseToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.activateLicenseToolStripMenuItem,
            this.showLicenseToolStripMenuItem,
            this.deactToolStripMenuItem,
            this.requestProfessionalEditionTrialToolStripMenuItem,
            this.buyProfessionalEditionToolStripMenuItem});
            this.licenseToolStripMenuItem.Name = "licenseToolStripMenuItem";
            this.licenseToolStripMenuItem.Size = new System.Drawing.Size(58, 20);
            this.licenseToolStripMenuItem.Text = "License";
            this.licenseToolStripMenuItem.Click += new System.EventHandler(this.licenseToolStripMenuItem_Click);
            // 
            // activateLicenseToolStripMenuItem
            // 
            this.activateLicenseToolStripMenuItem.Name = "activateLicenseToolStripMenuItem";
            this.activateLicenseToolStripMenuItem.Size = new System.Drawing.Size(246, 22);
            this.activateLicenseToolStripMenuItem.Text = "Activate";
            this.activateLicenseToolStripMenuItem.Click += new System.EventHandler(this.ActivateLicenseToolStripMenuItem_Click);
            // 
            // showLicenseToolStripMenuItem
            // 
            this.showLicenseToolStripMenuItem.Name = "showLicenseToolStripMenuItem";
            this.showLicenseToolStripMenuItem.Size = new System.Drawing.Size(246, 22);
            this.showLicenseToolStripMenuItem.Text = "Show";
            this.showLicenseToolStripMenuItem.Click += new System.EventHandler(this.ShowLicenseToolStripMenuItem_Click);
            // 
            // deactToolStripMenuItem
            // 
            this.deactToolStripMenuItem.Name = "deactToolStripMenuItem";
            this.deactToolStripMenuItem.Size = new System.Drawing.Size(246, 22);
            this.deactToolStripMenuItem.Text = "Deactivate";
            this.deactToolStripMenuItem.Click += new System.EventHandler(this.deactToolStripMenuItem_Click);
            // 
            // requestProfessionalEditionTrialToolStripMenuItem
            // 
            this.requestProfessionalEditionTrialToolStripMenuItem.Name = "requestProfessionalEditionTrialToolStripMenuItem";
            this.requestProfessionalEditionTrialToolStripMenuItem.Size = new System.Drawing.Size(246, 22);
            this.requestProfessionalEditionTrialToolStripMenuItem.Text = "Request Professional Edition trial";
            // 
            // buyProfessionalEditionToolStripMenuItem
            // 
            this.buyProfessionalEditionToolStripMenuItem.Name = "buyProfessionalEditionToolStripMenuItem";
            this.buyProfessionalEditionToolStripMenuItem.Size = new System.Drawing.Size(246, 22);
            this.buyProfessionalEditionToolStripMenuItem.Text = "Buy Professional Edition";
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.optionsToolStripMenuItem1,
            this.openProjectFolderToolStripMenuItem,
            this.downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.optionsToolStripMenuItem.Text = "Tools";
            // 
            // optionsToolStripMenuItem1
            // 
            this.optionsToolStripMenuItem1.Name = "optionsToolStripMenuItem1";
            this.optionsToolStripMenuItem1.Size = new System.Drawing.Size(258, 22);
            this.optionsToolStripMenuItem1.Text = "Options";
            this.optionsToolStripMenuItem1.ToolTipText = "Change VisualEther options.";
            this.optionsToolStripMenuItem1.Click += new System.EventHandler(this.options_Click);
            // 
            // openProjectFolderToolStripMenuItem
            // 
            this.openProjectFolderToolStripMenuItem.Name = "openProjectFolderToolStripMenuItem";
            this.openProjectFolderToolStripMenuItem.Size = new System.Drawing.Size(258, 22);
            this.openProjectFolderToolStripMenuItem.Text = "Open Generated Document  Folder";
            this.openProjectFolderToolStripMenuItem.ToolTipText = "Open the generated documents folder in Windows Explorer.";
            this.openProjectFolderToolStripMenuItem.Click += new System.EventHandler(this.openProjectFolder_Click);
            // 
            // downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem
            // 
            this.downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem.Name = "downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem";
            this.downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem.Size = new System.Drawing.Size(258, 22);
            this.downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem.Text = "Download Vscode and EventStudio";
            this.downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem.ToolTipText = "Download Visual Studio Code and rhe EventStudio extension.  Once installed you ca" +
    "n edit the generated VisualEther projects.";
            this.downloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem.Click += new System.EventHandler(this.DownloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.gettingStartedToolStripMenuItem,
            this.helpToolStripMenuItem1,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // gettingStartedToolStripMenuItem
            // 
            this.gettingStartedToolStripMenuItem.Name = "gettingStartedToolStripMenuItem";
            this.gettingStartedToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
            this.gettingStartedToolStripMenuItem.Text = "Getting Started";
            this.gettingStartedToolStripMenuItem.ToolTipText = "Get started with video tutorials.";
            this.gettingStartedToolStripMenuItem.Click += new System.EventHandler(this.GetStartedbutton_Click);
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(153, 22);
            this.helpToolStripMenuItem1.Text = "Help";
            this.helpToolStripMenuItem1.ToolTipText = "Open the VisualEther user\'s manual to learn more.";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.help_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.ToolTipText = "Check the VisualEther release.";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.about_Click);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(831, 536);
            this.Controls.Add(this.lblTrialMessage);
            this.Controls.Add(this.exploreExampleFxtFileButton);
            this.Controls.Add(this.exploreExamplesButton);
            this.Controls.Add(this.getStartedbutton);
            this.Controls.Add(this.visualEtherIcon);
            this.Controls.Add(this.appHeaderLabel2);
            this.Controls.Add(this.appHeaderLabel1);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.options);
            this.Controls.Add(this.viewPDMLButton);
            this.Controls.Add(this.newTemplateXMLFileButton);
            this.Controls.Add(this.editTemplateButton);
            this.Controls.Add(this.GenerateDiagramsButton);
            this.Controls.Add(this.EtherealXMLLogFileLabel);
            this.Controls.Add(this.BrowseForEtherealXMLLogFileButton);
            this.Controls.Add(this.WiresharkLogFilePath);
            this.Controls.Add(this.TemplateFilePath);
            this.Controls.Add(this.ParsingTemplateLabel);
            this.Controls.Add(this.BrowseForTemplateXMLFileButton);
            this.Controls.Add(this.appHeader);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "VisualEther Protocol Analyzer 7";
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.visualEtherIcon)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Validate runs before Edition is read, so the title shows the current state. Called at
        /// startup and after each license menu action; the title becomes "VisualEther Protocol
        /// Analyzer 7 " followed by the edition text.
        /// </summary>
        public void UpdateEdition()
        {
            License.Validate();
            Text = "VisualEther Protocol Analyzer 7 " + License.Edition;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] parameters)
        {
            // Runs before dependency checks and before any form exists.
            FileInstaller.CheckAndInstall();

            // May rewrite the EventStudio and SumatraPDF paths in config, so it must run before
            // the form constructor and generation read them.
            CheckApplicationDependency();

            // Zero arguments opens the GUI and exactly two runs headless. Any other count, such as
            // one or three, only shows the usage text.
            switch (parameters.Length)
            {
                case 0: //windows mode
                    Application.EnableVisualStyles();
                    OptionsForm.Config.CommandLine = false;
                    Application.Run(new MainForm());
                    break;
                case 2://command line
                    // The form is built, which runs the license and config-restore steps, but it
                    // is never shown and Application.Run is not called, so generation runs on this
                    // thread.
                    var mainForm = new MainForm();
                    // Set after the constructor but before ParseWiresharkLogAndGenerateFdl, which
                    // branches on it.
                    OptionsForm.Config.CommandLine = true;
                    // Relative arguments resolve against the current directory; for example,
                    // "cap.pcap" run from C:\work becomes C:\work\cap.pcap.
                    var filename = Path.GetFullPath(parameters[0]);//convert all relative paths to full
                    // Only the capture path is checked for & and '; the template path is not.
                    if (IsFileNameValid(filename))
                    {
                        OptionsForm.Config.WiresharkLogFile = filename;
                        OptionsForm.Config.ParsingTemplate = Path.GetFullPath(parameters[1]);
                        // The text box shows the same path that GenerateFdlFile reads from the config.
                        mainForm.TemplateFilePath.Text = OptionsForm.Config.ParsingTemplate;
                        mainForm.ParseWiresharkLogAndGenerateFdl();
                    }
                    else
                    {
                        MessageBox.Show("Characters & and ' are not permitted in a file name. Please rename file.", "Invalid file name", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;
                default:
                    MessageBox.Show("Usage: VEther <pcap file name> <fxt file name>");
                    break;
            }
        }

        /// <summary>
        /// For "7.X-vether", bundled paths replace the configured ones first. Tshark is checked
        /// next, then the EventStudio path is re-resolved if needed before it is checked, and
        /// SumatraPDF is checked last. Each check only warns, and startup continues either way.
        /// </summary>
        private static void CheckApplicationDependency()
        {
            if (OptionsForm.Config.EventStudioVersion == "7.X-vether")
            {
                var executableFolder = Path.GetDirectoryName(Application.ExecutablePath);
                // The bundled layout has EventStudio and SumatraPDF subfolders beside this
                // program.
                OptionsForm.Config.EventStudioPath = Path.Combine(executableFolder, "EventStudio", "evstudio.exe");
                OptionsForm.Config.SumatraPdfPath = Path.Combine(executableFolder, "SumatraPDF", "SumatraPDF.exe");
            }

            CheckApplicationInstallation("tshark (Wireshark commandline)", "Wireshark", OptionsForm.Config.TsharkPath,
                "http://www.wireshark.org/download.html");

            // Must come before the EventStudio check, so the check tests the re-resolved path.
            LookForEventStudioExtensionVersionChange();

            CheckApplicationInstallation("EventStudio", "EventStudio",

                OptionsForm.Config.EventStudioPath,
                vscodeAndEventStudioDownloadUrl);

            CheckApplicationInstallation("SumatraPDF", "SumatraPDF", OptionsForm.Config.SumatraPdfPath,
                "https://www.sumatrapdfreader.org/download-free-pdf-viewer.html");
        }

        /// <summary>
        /// Vscode does updates more often then now - so it is better to check for the presence of a newer
        /// .vscode/extensions folder if the config's eventstudio path cannot be resolved.
        /// </summary>
        private static void LookForEventStudioExtensionVersionChange()
        {
            // Acts only when the expanded configured path is missing and the version is exactly
            // "7.X". For other versions the config is left unchanged.
            if (!File.Exists(Environment.ExpandEnvironmentVariables(OptionsForm.Config.EventStudioPath)))
            {
                if (OptionsForm.Config.EventStudioVersion != "7.X")
                    return;

                OptionsForm.Config.EventStudioPath = Utilities.FindEventStudioVscodePath();
            }
        }

        /// <summary>
        /// Expands environment variables and tests whether the file exists. On a miss it shows a
        /// Yes/No error dialog, and Yes opens downloadUrl through the shell. Nothing is returned,
        /// and the caller goes on regardless.
        /// </summary>
        private static void CheckApplicationInstallation(string application, string downloadApplication,
            string expectedPath,
            string downloadUrl)
        {
            string filePath = Environment.ExpandEnvironmentVariables(expectedPath);

            bool checkApplicationPath = File.Exists(filePath);

            // Only changes the dialog text; for example, "Wireshark" becomes "Wireshark 64 bit" in
            // the title and body.
            downloadApplication += OptionsForm.Config.Is64BitOperatingSystem ? " 64 bit" : " 32 bit";
            if (!checkApplicationPath)
            {
                string invalidPath = "Installation error: " + downloadApplication + " not found";


                if (MessageBox.Show(
                    "Did not find " + application + " at the path:\n\n" + filePath + "\n\n" +
                    "Please download and install " + downloadApplication + ".\n\n" +
                    "Open " + downloadApplication + " download link?\n" + downloadUrl,
                    invalidPath,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    Utilities.OpenWithShell(downloadUrl);
                }
            }
        }

        /// <summary>
        /// Sets the path and enables Edit only on OK. Cancel leaves both unchanged.
        /// </summary>
        private void BrowseForTemplateXMLFileButton_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = fxtFilter;

            openFileDialog.FilterIndex = 1;
            // RestoreDirectory puts the process's current directory back after the dialog. This
            // matters because ActionAfterGenerateDiagrams builds paths from
            // Directory.GetCurrentDirectory.
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                TemplateFilePath.Text = openFileDialog.FileName;

                editTemplateButton.Enabled = true;
            }
        }

        /// <summary>
        /// Same as Browse, except the dialog starts in the examples folder from config.
        /// </summary>
        private void exploreExampleFxtFileButton_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = fxtFilter;

            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            openFileDialog.InitialDirectory = OptionsForm.Config.ExamplesParentDirectory;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                TemplateFilePath.Text = openFileDialog.FileName;

                editTemplateButton.Enabled = true;
            }
        }

        /// <summary>
        /// A name containing &amp; or ' is rejected with a message, and the previous path and View
        /// state are kept.
        /// </summary>
        private void BrowseForWiresharkLogFileButton_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = pcapFilter;

            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (IsFileNameValid(openFileDialog.FileName))
                {
                    WiresharkLogFilePath.Text = openFileDialog.FileName;

                    viewPDMLButton.Enabled = true;
                }
                else
                {
                    MessageBox.Show("Characters & and ' are not permitted in a file name. Please rename file.", "Invalid file name", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Returns false if the name contains &amp; or '; for example, "a&amp;b.pcap" gives false
        /// and "ab.pcap" gives true.
        /// </summary>
        private static bool IsFileNameValid(string filename)
        {
            return !filename.Contains("&") && !filename.Contains("'");
        }

        /// <summary>
        /// Same as the capture browse, except the dialog starts in the examples folder from config.
        /// </summary>
        private void exploreExamplesButton_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = pcapFilter;

            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            openFileDialog.InitialDirectory = OptionsForm.Config.ExamplesParentDirectory;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (IsFileNameValid(openFileDialog.FileName))
                {
                    WiresharkLogFilePath.Text = openFileDialog.FileName;

                    viewPDMLButton.Enabled = true;
                }
                else
                {
                    MessageBox.Show("Characters & and ' are not permitted in a file name. Please rename file.", "Invalid file name", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The controls are copied into config first, because the generation path reads only
        /// config.
        /// </summary>
        private void GenerateDiagramsButton_Click(object sender, EventArgs e)
        {
            OptionsForm.Config.ParsingTemplate = TemplateFilePath.Text;
            OptionsForm.Config.WiresharkLogFile = WiresharkLogFilePath.Text;

            ParseWiresharkLogAndGenerateFdl();
        }

        /// <summary>
        /// In GUI mode the progress window is passed as the work item's state, and ShowDialog
        /// blocks this handler while keeping the message loop alive until the worker calls End. In
        /// command-line mode the work runs on the calling thread.
        /// </summary>
        private void ParseWiresharkLogAndGenerateFdl()
        {
            if (!OptionsForm.Config.CommandLine)
            {
                ProgressWindow pw = new ProgressWindow();
                pw.Text = "Work";
                ThreadPool.QueueUserWorkItem(GenerateFdlFile, pw);
                pw.ShowDialog();
            }
            else
            {
                IProgressCallback callback = new ProgressWindowCommandLine();
                GenerateFdlFile(callback);
            }
        }

        /// <summary>
        /// Starts the configured EventStudio executable with no working directory set, so it
        /// inherits the current directory. Version "6.X" gets "SequenceProject.scn /GenerateAll",
        /// and any other version gets "build". Standard error text becomes the reported message.
        /// </summary>
        private void GenerateDocuments(IProgressCallback callback)
        {
            try
            {
                // Called at the start of every run.
                Initialize();

                Process process = new Process();

                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                process.EnableRaisingEvents = false;
                // Shell execution must be off for the standard streams to be redirected.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                process.StartInfo.CreateNoWindow = true;

                // sdm path
                process.StartInfo.FileName = Environment.ExpandEnvironmentVariables(OptionsForm.Config.EventStudioPath);
                if (OptionsForm.Config.EventStudioVersion == "6.X")
                {
                    process.StartInfo.Arguments =
                        "SequenceProject.scn /GenerateAll";
                }
                else
                {
                    // vscode path
                    process.StartInfo.Arguments =
                        "build";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                process.Start();

                // Standard output is read to the end and discarded. Only standard error decides
                // the outcome; it is read at the same time, so a full pipe cannot stall the tool.
                var errorReader = process.StandardError.ReadToEndAsync();

                process.StandardOutput.ReadToEnd();

                // Result blocks until the tool closes its standard error stream.
                string err = errorReader.Result;

                process.WaitForExit();
                process.Close();

                // For example, empty error text gives an INFORMATION message with no text, and any
                // other text gives an ERROR.
                ProgressWindow.MessageType messageType =
                    err == "" ? ProgressWindow.MessageType.INFORMATION : ProgressWindow.MessageType.ERROR;

                callback.DisplayMessage(err, messageType);
            }
            catch (Exception)
            {
                callback.DisplayMessage(
                    "Error invoking EventStudio System Designer (Click on the Options button and check EventStudio path.)",
                    ProgressWindow.MessageType.ERROR);
                // The rethrown exception reaches GenerateFdlFile, whose general catch also
                // displays its message.
                throw;
            }
        }

        /// <summary>
        /// Compares the configured action with two exact strings, and any other value does nothing.
        /// Paths are relative to the current directory: for 6.X the PDF is at its root, and
        /// otherwise it is in the "document" subfolder.
        /// </summary>
        private void ActionAfterGenerateDiagrams()
        {
            bool eventStudioVersion6 = OptionsForm.Config.EventStudioVersion == "6.X";

            if (OptionsForm.Config.ActionAfterGenerateDiagrams == "Open Sequence Diagram")
            {
                string sequenceDiagram = eventStudioVersion6 ? "SequenceDiagram.pdf" : @"document\SequenceDiagram.pdf";

                OpenPdf(sequenceDiagram);
            }
            else if (OptionsForm.Config.ActionAfterGenerateDiagrams == "Open Folder Containing Generated Diagrams")
            {
                Utilities.OpenWithShell(eventStudioVersion6 ? Directory.GetCurrentDirectory() : Path.Combine(
                    Directory.GetCurrentDirectory(),
                    "document"));
            }
        }

        /// <summary>
        /// Uses SumatraPDF when the configured path, used as stored, exists. Otherwise the shell
        /// opens the file with its associated viewer. The quotes keep paths with spaces intact.
        /// Failures are shown in a message box and not rethrown.
        /// </summary>
        private void OpenPdf(string pdfDoc)
        {
            try
            {
                Process process = new Process();

                if (File.Exists(OptionsForm.Config.SumatraPdfPath))
                {
                    process.StartInfo.FileName = OptionsForm.Config.SumatraPdfPath;
                    process.StartInfo.Arguments = "\"" + pdfDoc + "\"";
                    process.Start();
                }
                else
                {
                    Utilities.OpenWithShell(pdfDoc);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open: '" + pdfDoc + "' (" + ex.Message + ")",
                    "Could not open PDF document.", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The status object is cast to IProgressCallback. If VisualEtherMainThread returns true,
        /// documents are built, progress reaches 100 and, in GUI mode only, the after-generation
        /// action runs. If it returns false, an error is shown. Thread abort or interrupt returns
        /// silently, and other exceptions are displayed.
        /// </summary>
        private void GenerateFdlFile(object status)
        {
            IProgressCallback pw = status as IProgressCallback;

            try
            {
                if (Startup.VisualEtherMainThread(OptionsForm.Config.ParsingTemplate, pw))
                {
                    GenerateDocuments(pw);

                    pw.StepTo(100);

                    pw.DisplayMessage("Generated All Documents", ProgressWindow.MessageType.INFORMATION);

                    if (!OptionsForm.Config.CommandLine)
                    {
                        // Runs on the worker thread in GUI mode. It only starts processes or shows
                        // a message box.
                        ActionAfterGenerateDiagrams();
                    }
                }
                else
                {
                    pw.DisplayMessage("No Documents Generated", ProgressWindow.MessageType.ERROR);
                    pw.StepTo(100);
                }
            }
            catch (ThreadAbortException)
            {
                //stop processing as the window is gone
                return;
            }
            catch (ThreadInterruptedException)
            {
                return;
            }
            catch (InvalidOperationException ioex)
            {
                pw.DisplayMessage(ioex.Message, ProgressWindow.MessageType.ERROR);
                return;
            }
            catch (Exception ex)
            {
                pw.DisplayMessage(ex.Message, ProgressWindow.MessageType.ERROR);
                return;
            }
            finally
            {
                // if no error in command line mode display message and close without requiring user to click ok
                if (!ProgressWindow.ErrorEncountered || OptionsForm.Config.CommandLine)
                {
                    if (pw != null)
                    {
                        pw.End();
                    }
                }
            }
        }

        private void newTemplateButton_Click(object sender, EventArgs e)
        {
            EditFxtFile(true);
        }

        private void editTemplateButton_Click(object sender, EventArgs e)
        {
            EditFxtFile(false);
        }

        /// <summary>
        /// With newFile, the template path comes from the capture path; for example,
        /// C:\caps\call.pcap becomes C:\caps\call.fxt.xml, and call.pcap.gz becomes
        /// call.pcap.fxt.xml. An editor launch failure is reported, and the method goes on. For a
        /// pcap capture it also opens Wireshark and docks the editor right and Wireshark left.
        /// </summary>
        private void EditFxtFile(bool newFile)
        {
            Process process = null;
            try
            {
                process = new Process();

                process.EnableRaisingEvents = false;

                process.StartInfo.FileName = OptionsForm.Config.XMLEditorPath;

                if (newFile)
                {
                    // Overwrites any path already in the box, and does not change the Edit
                    // button's state.
                    TemplateFilePath.Text = Path.ChangeExtension(WiresharkLogFilePath.Text, ".fxt.xml");
                }

                process.StartInfo.Arguments = "\"" + TemplateFilePath.Text + "\"";

                process.Start();
            }
            catch (Exception)
            {
                MessageBox.Show("Error invoking the XML Editor for the FXT file", "Check XML Editor settings",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (Startup.IsWiresharkPcapFile(WiresharkLogFilePath.Text))
            {
                Process wiresharkProcess = InvokeWireshark(WiresharkLogFilePath.Text);

                // process may not have started if the editor launch failed above.
                Utilities.DockApplication(process, Utilities.Position.Right);
                Utilities.DockApplication(wiresharkProcess, Utilities.Position.Left);
            }
        }

        /// <summary>
        /// Pcap files open in Wireshark, and any other file, such as PDML, opens through its shell
        /// association. The error text names the XML editor in both cases.
        /// </summary>
        private void viewPDMLButton_Click(object sender, EventArgs e)
        {
            try
            {
                string wiresharkPcapFile = WiresharkLogFilePath.Text;

                if (Startup.IsWiresharkPcapFile(wiresharkPcapFile))
                {
                    InvokeWireshark(wiresharkPcapFile);
                }
                else
                {
                    Utilities.OpenWithShell(wiresharkPcapFile);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error invoking the XML Editor for the PDML file", "Check XML Editor settings",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Start Wireshark with the given capture file
        /// </summary>
        private Process InvokeWireshark(string wiresharkPcapFile)
        {
            // wireshark.exe is expected in the same folder as the configured tshark, with its
            // environment variables expanded as in the startup check.
            string wireshark = Path.Combine(Path.GetDirectoryName(Environment.ExpandEnvironmentVariables(OptionsForm.Config.TsharkPath)), "wireshark.exe");

            Process process = null;
            try
            {
                process = new Process();

                process.EnableRaisingEvents = false;

                process.StartInfo.FileName = wireshark;

                // -r loads the quoted capture file into Wireshark at startup.
                process.StartInfo.Arguments = $"-r \"{wiresharkPcapFile}\"";

                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

                process.Start();
            }
            catch (Exception)
            {
                MessageBox.Show("Error invoking Wireshark. Check tshark path in Options.",
                    "Error invoking Wireshark.", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Returns the Process object even when Start failed, after the message box, and
            // EditFxtFile passes it to DockApplication.
            return process;
        }

        private void options_Click(object sender, EventArgs e)
        {
            OptionsForm optionsForm = new OptionsForm();
            optionsForm.ShowDialog();
        }

        private void help_Click(object sender, EventArgs e)
        {
            // The manual is expected beside the executable and opens through OpenPdf, so
            // SumatraPDF is used when present.
            string documentFile =
                Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "VisualEtherProtocolAnalyzer.pdf");
            OpenPdf(documentFile);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
        }

        private void about_Click(object sender, EventArgs e)
        {
            AboutForm aboutForm = new AboutForm();
            aboutForm.ShowDialog();
        }

        /// <summary>
        /// SetupSequenceProject runs first so SequenceProjectFile is set. For 6.X the project file
        /// opens through its association; otherwise "code -n ." runs in the project folder to open
        /// a new editor window.
        /// </summary>
        private void openScenarioProject_Click(object sender, EventArgs e)
        {
            Process process = new Process();
            try
            {
                FdlGenerator.SetupSequenceProject();

                if (OptionsForm.Config.EventStudioVersion == "6.X")
                {
                    process.StartInfo.FileName = FdlGenerator.SequenceProjectFile;
                    process.StartInfo.Verb = "Open";
                }
                else
                {
                    process.StartInfo.FileName = "code";
                    process.StartInfo.WorkingDirectory = Path.GetDirectoryName(FdlGenerator.SequenceProjectFile);
                    process.StartInfo.Arguments = "-n .";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                process.Start();
            }
            catch (Exception)
            {
                MessageBox.Show("Error opening Sequence Project File", "Generate Documents and try again",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets up the sequence project the same way, then opens its folder in the shell. Any
        /// failure produces one generic message.
        /// </summary>
        private void openProjectFolder_Click(object sender, EventArgs e)
        {
            try
            {
                FdlGenerator.SetupSequenceProject();

                Utilities.OpenWithShell(Path.GetDirectoryName(FdlGenerator.SequenceProjectFile));
            }
            catch (Exception)
            {
                MessageBox.Show("Error opening Project Folder", "Generate Documents and try again",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The header strip, both header labels and the Getting Started controls all open the same
        /// page.
        /// </summary>
        private void appHeader_Click(object sender, EventArgs e)
        {
            Utilities.OpenWithShell(gettingStartedUrl);
        }
        private void appHeaderLabel1_Click(object sender, EventArgs e)
        {
            Utilities.OpenWithShell(gettingStartedUrl);
        }

        private void AppHeaderLabel2_Click(object sender, EventArgs e)
        {
            Utilities.OpenWithShell(gettingStartedUrl);
        }

        private void GetStartedbutton_Click(object sender, EventArgs e)
        {
            Utilities.OpenWithShell(gettingStartedUrl);
        }

        private void DownloadVisualStudioCodeAndEventStudioExtensionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Utilities.OpenWithShell(vscodeAndEventStudioDownloadUrl);
        }

        private void RequestProfessionalEditionTrialToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the trial request page in the default browser.
            Utilities.OpenWithShell("https://www.sequencetools.example/VisualEther/trial.htm");
        }

        /// <summary>
        /// Passes the chosen file as a quoted argument; for example, C:\lic\key.xml becomes:
        /// license activate "C:\lic\key.xml". The title is refreshed before the tool's output is
        /// shown.
        /// </summary>
        private void ActivateLicenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog
            {
                DefaultExt = "xml"
            };

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string result = License.RunEventStudio("license activate " + '"' + openFileDialog1.FileName + '"');

                UpdateEdition();
                MessageBox.Show(result);
            }
        }

        private void ShowLicenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The output text is shown as returned, after the title edition is refreshed.
            string result = License.RunEventStudio("license show");

            UpdateEdition();
            MessageBox.Show(result, "License details");
        }

        private void deactToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Refreshes the edition right after deactivation, so the title reflects it before the
            // result is shown.
            string result = License.RunEventStudio("license deactivate");

            UpdateEdition();
            MessageBox.Show(result);
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void licenseToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void buyProfessionalEditionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the order page in the default browser.
            Utilities.OpenWithShell("https://www.sequencetools.example/VisualEther/Order.htm");
        }
    }
}
