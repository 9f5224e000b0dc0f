/*
 * Edits one configuration object that every instance of this dialog shares. On Load, the controls
 * are filled from that object. On OK, the control values are written back and the dialog closes.
 * Browse buttons only put a chosen file path into a text box, and Edit buttons open the named
 * HOSTS or style file in an external program. Key filters on the two numeric boxes, plus the
 * parsing in OKButton_Click, keep the stored counts as whole numbers within range.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace VisualEther
{
	public class OptionsForm : Form
	{
		/// <summary>
		/// Exposes the static instance, so values saved by OK stay visible to the rest of the
		/// program and to any later OptionsForm in the same process.
		/// </summary>
		public static Configuration Config
		{
			get { return m_configuration; }
		}

		private System.Windows.Forms.Label EventStudioPathLabel;
		private System.Windows.Forms.TextBox EventStudioPathEditBox;
		private System.Windows.Forms.Button EventStudioPathBrowseButton;
		private System.Windows.Forms.Button OKButton;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox LevelOfDetail;
		private System.Windows.Forms.RadioButton PortLevelInstanceAxis;
		private System.Windows.Forms.RadioButton IPLevelInstanceAxisAndDisplayPortNumbers;
		private System.Windows.Forms.RadioButton IPLevelInstanceAxis;
        private System.Windows.Forms.TextBox HOSTSFileTextBox;
        private System.Windows.Forms.Button EditHOSTSFileButton;
        private System.Windows.Forms.Button BrowseForHOSTSFileButton;
        private System.Windows.Forms.GroupBox HOSTSFileGroupBox;
        private System.Windows.Forms.GroupBox StyleAndThemeGroupBox;
        private System.Windows.Forms.TextBox StyleAndThemeTextBox;
        private System.Windows.Forms.Button BrowseForStyleAndThemeFileButton;
        private System.Windows.Forms.Button EditStyleAndThemeFileButton;
        private System.Windows.Forms.CheckBox IncludeHyperlinksToMessageDetails;
        private System.Windows.Forms.CheckBox LimitDiagramToHOSTSNodes;
        private System.Windows.Forms.Label tsharkLabel;
        private System.Windows.Forms.TextBox tsharkPathEditBox;
        private System.Windows.Forms.Button tsharkPathBrowseButton;
        private System.Windows.Forms.Label FragmentSizeLabel;
        private System.Windows.Forms.TextBox FragmentSize;
        private System.Windows.Forms.Label ParameterLimitLabel;
        private System.Windows.Forms.TextBox ParameterLimit;
        private System.Windows.Forms.Button sumatraPdfPathBrowseButton;
        private System.Windows.Forms.TextBox sumatraPdfEditBox;
        private System.Windows.Forms.Label sumatraPDFLabel;
        /// <summary>
        /// Created once per process when the class initialises; no instance method here replaces
        /// it, only its properties change.
        /// </summary>
        private static Configuration m_configuration = new Configuration();

		public OptionsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// These check states are overwritten in OptionsForm_Load from Config before the form
			// is shown, so they only matter if Reset is called later.
			Reset();

			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox     = false;
			this.MinimizeBox     = false;
		}

		public void Reset()
		{
			IncludeHyperlinksToMessageDetails.Checked = true;
			LimitDiagramToHOSTSNodes.Checked = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager Resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
            this.EventStudioPathLabel = new System.Windows.Forms.Label();
            this.EventStudioPathEditBox = new System.Windows.Forms.TextBox();
            this.EventStudioPathBrowseButton = new System.Windows.Forms.Button();
            this.OKButton = new System.Windows.Forms.Button();
            this.LevelOfDetail = new System.Windows.Forms.GroupBox();
            this.IPLevelInstanceAxis = new System.Windows.Forms.RadioButton();
            this.IPLevelInstanceAxisAndDisplayPortNumbers = new System.Windows.Forms.RadioButton();
            this.PortLevelInstanceAxis = new System.Windows.Forms.RadioButton();
            this.tsharkPathBrowseButton = new System.Windows.Forms.Button();
            this.HOSTSFileTextBox = new System.Windows.Forms.TextBox();
            this.EditHOSTSFileButton = new System.Windows.Forms.Button();
            this.BrowseForHOSTSFileButton = new System.Windows.Forms.Button();
            this.HOSTSFileGroupBox = new System.Windows.Forms.GroupBox();
            this.StyleAndThemeGroupBox = new System.Windows.Forms.GroupBox();
            this.EditStyleAndThemeFileButton = new System.Windows.Forms.Button();
            this.BrowseForStyleAndThemeFileButton = new System.Windows.Forms.Button();
            this.StyleAndThemeTextBox = new System.Windows.Forms.TextBox();
            this.IncludeHyperlinksToMessageDetails = new System.Windows.Forms.CheckBox();
            this.LimitDiagramToHOSTSNodes = new System.Windows.Forms.CheckBox();
            this.tsharkLabel = new System.Windows.Forms.Label();
            this.tsharkPathEditBox = new System.Windows.Forms.TextBox();
            this.FragmentSizeLabel = new System.Windows.Forms.Label();
            this.FragmentSize = new System.Windows.Forms.TextBox();
            this.ParameterLimitLabel = new System.Windows.Forms.Label();
            this.ParameterLimit = new System.Windows.Forms.TextBox();
            this.sumatraPdfPathBrowseButton = new System.Windows.Forms.Button();
            this.sumatraPdfEditBox = new System.Windows.Forms.TextBox();
            this.sumatraPDFLabel = new System.Windows.Forms.Label();
            this.LevelOfDetail.SuspendLayout();
            this.HOSTSFileGroupBox.SuspendLayout();
            this.StyleAndThemeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // EventStudioPathLabel
            // 
            this.EventStudioPathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.EventStudioPathLabel.Location = new System.Drawing.Point(35, 160);
            this.EventStudioPathLabel.Name = "EventStudioPathLabel";
            this.EventStudioPathLabel.Size = new System.Drawing.Size(119, 23);
            this.EventStudioPathLabel.TabIndex = 3;
            this.EventStudioPathLabel.Text = "EventStudio path";
            // 
            // EventStudioPathEditBox
            // 
            this.EventStudioPathEditBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.EventStudioPathEditBox.Location = new System.Drawing.Point(40, 183);
            this.EventStudioPathEditBox.Name = "EventStudioPathEditBox";
            this.EventStudioPathEditBox.Size = new System.Drawing.Size(655, 22);
            this.EventStudioPathEditBox.TabIndex = 4;
            // 
            // EventStudioPathBrowseButton
            // 
            this.EventStudioPathBrowseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.EventStudioPathBrowseButton.Location = new System.Drawing.Point(707, 183);
            this.EventStudioPathBrowseButton.Name = "EventStudioPathBrowseButton";
            this.EventStudioPathBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.EventStudioPathBrowseButton.TabIndex = 5;
            this.EventStudioPathBrowseButton.Text = "Browse";
            this.EventStudioPathBrowseButton.Click += new System.EventHandler(this.EventStudioPathBrowseButton_Click);
            // 
            // OKButton
            // 
            this.OKButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(113)))), ((int)(((byte)(68)))));
            this.OKButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OKButton.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.OKButton.Location = new System.Drawing.Point(649, 482);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(141, 39);
            this.OKButton.TabIndex = 6;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = false;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // LevelOfDetail
            // 
            this.LevelOfDetail.Controls.Add(this.IPLevelInstanceAxis);
            this.LevelOfDetail.Controls.Add(this.IPLevelInstanceAxisAndDisplayPortNumbers);
            this.LevelOfDetail.Controls.Add(this.PortLevelInstanceAxis);
            this.LevelOfDetail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LevelOfDetail.Location = new System.Drawing.Point(34, 21);
            this.LevelOfDetail.Name = "LevelOfDetail";
            this.LevelOfDetail.Size = new System.Drawing.Size(306, 119);
            this.LevelOfDetail.TabIndex = 13;
            this.LevelOfDetail.TabStop = false;
            this.LevelOfDetail.Text = "Draw sequence diagram instance axis at:";
            // 
            // IPLevelInstanceAxis
            // 
            this.IPLevelInstanceAxis.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IPLevelInstanceAxis.Location = new System.Drawing.Point(17, 78);
            this.IPLevelInstanceAxis.Name = "IPLevelInstanceAxis";
            this.IPLevelInstanceAxis.Size = new System.Drawing.Size(128, 24);
            this.IPLevelInstanceAxis.TabIndex = 2;
            this.IPLevelInstanceAxis.Text = "IP Address level";
            // 
            // IPLevelInstanceAxisAndDisplayPortNumbers
            // 
            this.IPLevelInstanceAxisAndDisplayPortNumbers.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IPLevelInstanceAxisAndDisplayPortNumbers.Location = new System.Drawing.Point(17, 53);
            this.IPLevelInstanceAxisAndDisplayPortNumbers.Name = "IPLevelInstanceAxisAndDisplayPortNumbers";
            this.IPLevelInstanceAxisAndDisplayPortNumbers.Size = new System.Drawing.Size(280, 24);
            this.IPLevelInstanceAxisAndDisplayPortNumbers.TabIndex = 1;
            this.IPLevelInstanceAxisAndDisplayPortNumbers.Text = "IP Address level and display port numbers";
            // 
            // PortLevelInstanceAxis
            // 
            this.PortLevelInstanceAxis.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PortLevelInstanceAxis.Location = new System.Drawing.Point(17, 30);
            this.PortLevelInstanceAxis.Name = "PortLevelInstanceAxis";
            this.PortLevelInstanceAxis.Size = new System.Drawing.Size(215, 24);
            this.PortLevelInstanceAxis.TabIndex = 0;
            this.PortLevelInstanceAxis.Text = "TCP, UDP and SCTP port level";
            // 
            // tsharkPathBrowseButton
            // 
            this.tsharkPathBrowseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tsharkPathBrowseButton.Location = new System.Drawing.Point(707, 241);
            this.tsharkPathBrowseButton.Name = "tsharkPathBrowseButton";
            this.tsharkPathBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.tsharkPathBrowseButton.TabIndex = 19;
            this.tsharkPathBrowseButton.Text = "Browse";
            this.tsharkPathBrowseButton.Click += new System.EventHandler(this.tsharkPathBrowseButton_Click);
            // 
            // HOSTSFileTextBox
            // 
            this.HOSTSFileTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HOSTSFileTextBox.Location = new System.Drawing.Point(8, 22);
            this.HOSTSFileTextBox.Name = "HOSTSFileTextBox";
            this.HOSTSFileTextBox.Size = new System.Drawing.Size(563, 22);
            this.HOSTSFileTextBox.TabIndex = 0;
            // 
            // EditHOSTSFileButton
            // 
            this.EditHOSTSFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.EditHOSTSFileButton.Location = new System.Drawing.Point(671, 22);
            this.EditHOSTSFileButton.Name = "EditHOSTSFileButton";
            this.EditHOSTSFileButton.Size = new System.Drawing.Size(75, 23);
            this.EditHOSTSFileButton.TabIndex = 8;
            this.EditHOSTSFileButton.Text = "Edit";
            this.EditHOSTSFileButton.Click += new System.EventHandler(this.EditHOSTSFileButton_Click);
            // 
            // BrowseForHOSTSFileButton
            // 
            this.BrowseForHOSTSFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.BrowseForHOSTSFileButton.Location = new System.Drawing.Point(581, 22);
            this.BrowseForHOSTSFileButton.Name = "BrowseForHOSTSFileButton";
            this.BrowseForHOSTSFileButton.Size = new System.Drawing.Size(80, 23);
            this.BrowseForHOSTSFileButton.TabIndex = 9;
            this.BrowseForHOSTSFileButton.Text = "Browse";
            this.BrowseForHOSTSFileButton.Click += new System.EventHandler(this.BrowseForHOSTSFileButton_Click);
            // 
            // HOSTSFileGroupBox
            // 
            this.HOSTSFileGroupBox.Controls.Add(this.BrowseForHOSTSFileButton);
            this.HOSTSFileGroupBox.Controls.Add(this.EditHOSTSFileButton);
            this.HOSTSFileGroupBox.Controls.Add(this.HOSTSFileTextBox);
            this.HOSTSFileGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.HOSTSFileGroupBox.Location = new System.Drawing.Point(38, 408);
            this.HOSTSFileGroupBox.Name = "HOSTSFileGroupBox";
            this.HOSTSFileGroupBox.Size = new System.Drawing.Size(752, 57);
            this.HOSTSFileGroupBox.TabIndex = 9;
            this.HOSTSFileGroupBox.TabStop = false;
            this.HOSTSFileGroupBox.Text = "Default HOSTS file";
            // 
            // StyleAndThemeGroupBox
            // 
            this.StyleAndThemeGroupBox.Controls.Add(this.EditStyleAndThemeFileButton);
            this.StyleAndThemeGroupBox.Controls.Add(this.BrowseForStyleAndThemeFileButton);
            this.StyleAndThemeGroupBox.Controls.Add(this.StyleAndThemeTextBox);
            this.StyleAndThemeGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.StyleAndThemeGroupBox.Location = new System.Drawing.Point(38, 336);
            this.StyleAndThemeGroupBox.Name = "StyleAndThemeGroupBox";
            this.StyleAndThemeGroupBox.Size = new System.Drawing.Size(752, 57);
            this.StyleAndThemeGroupBox.TabIndex = 15;
            this.StyleAndThemeGroupBox.TabStop = false;
            this.StyleAndThemeGroupBox.Text = "Style and Theme File";
            // 
            // EditStyleAndThemeFileButton
            // 
            this.EditStyleAndThemeFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.EditStyleAndThemeFileButton.Location = new System.Drawing.Point(671, 19);
            this.EditStyleAndThemeFileButton.Name = "EditStyleAndThemeFileButton";
            this.EditStyleAndThemeFileButton.Size = new System.Drawing.Size(75, 23);
            this.EditStyleAndThemeFileButton.TabIndex = 11;
            this.EditStyleAndThemeFileButton.Text = "Edit";
            this.EditStyleAndThemeFileButton.Click += new System.EventHandler(this.EditStyleAndThemeFileButton_Click);
            // 
            // BrowseForStyleAndThemeFileButton
            // 
            this.BrowseForStyleAndThemeFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.BrowseForStyleAndThemeFileButton.Location = new System.Drawing.Point(581, 19);
            this.BrowseForStyleAndThemeFileButton.Name = "BrowseForStyleAndThemeFileButton";
            this.BrowseForStyleAndThemeFileButton.Size = new System.Drawing.Size(80, 23);
            this.BrowseForStyleAndThemeFileButton.TabIndex = 10;
            this.BrowseForStyleAndThemeFileButton.Text = "Browse";
            this.BrowseForStyleAndThemeFileButton.Click += new System.EventHandler(this.BrowseForStyleAndThemeFileButton_Click);
            // 
            // StyleAndThemeTextBox
            // 
            this.StyleAndThemeTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StyleAndThemeTextBox.Location = new System.Drawing.Point(8, 19);
            this.StyleAndThemeTextBox.Name = "StyleAndThemeTextBox";
            this.StyleAndThemeTextBox.Size = new System.Drawing.Size(561, 22);
            this.StyleAndThemeTextBox.TabIndex = 0;
            // 
            // IncludeHyperlinksToMessageDetails
            // 
            this.IncludeHyperlinksToMessageDetails.AutoSize = true;
            this.IncludeHyperlinksToMessageDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IncludeHyperlinksToMessageDetails.Location = new System.Drawing.Point(392, 104);
            this.IncludeHyperlinksToMessageDetails.Name = "IncludeHyperlinksToMessageDetails";
            this.IncludeHyperlinksToMessageDetails.Size = new System.Drawing.Size(362, 36);
            this.IncludeHyperlinksToMessageDetails.TabIndex = 16;
            this.IncludeHyperlinksToMessageDetails.Text = "Clicking on a message title in the PDF seqence diagram \r\nshows complete message co" +
    "ntents at field level.";
            this.IncludeHyperlinksToMessageDetails.UseVisualStyleBackColor = true;
            // 
            // LimitDiagramToHOSTSNodes
            // 
            this.LimitDiagramToHOSTSNodes.AutoSize = true;
            this.LimitDiagramToHOSTSNodes.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.LimitDiagramToHOSTSNodes.Location = new System.Drawing.Point(42, 473);
            this.LimitDiagramToHOSTSNodes.Name = "LimitDiagramToHOSTSNodes";
            this.LimitDiagramToHOSTSNodes.Size = new System.Drawing.Size(248, 19);
            this.LimitDiagramToHOSTSNodes.TabIndex = 16;
            this.LimitDiagramToHOSTSNodes.Text = "Limit diagram to nodes in the HOSTS file";
            this.LimitDiagramToHOSTSNodes.UseVisualStyleBackColor = true;
            // 
            // tsharkLabel
            // 
            this.tsharkLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.tsharkLabel.Location = new System.Drawing.Point(37, 217);
            this.tsharkLabel.Name = "tsharkLabel";
            this.tsharkLabel.Size = new System.Drawing.Size(255, 23);
            this.tsharkLabel.TabIndex = 17;
            this.tsharkLabel.Text = "tshark (Wireshark command-line) path";
            // 
            // tsharkPathEditBox
            // 
            this.tsharkPathEditBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsharkPathEditBox.Location = new System.Drawing.Point(40, 241);
            this.tsharkPathEditBox.Name = "tsharkPathEditBox";
            this.tsharkPathEditBox.Size = new System.Drawing.Size(655, 22);
            this.tsharkPathEditBox.TabIndex = 18;
            // 
            // FragmentSizeLabel
            // 
            this.FragmentSizeLabel.AutoSize = true;
            this.FragmentSizeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FragmentSizeLabel.Location = new System.Drawing.Point(389, 71);
            this.FragmentSizeLabel.Name = "FragmentSizeLabel";
            this.FragmentSizeLabel.Size = new System.Drawing.Size(139, 16);
            this.FragmentSizeLabel.TabIndex = 22;
            this.FragmentSizeLabel.Text = "Packets per PCAP file";
            // 
            // FragmentSize
            // 
            this.FragmentSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FragmentSize.Location = new System.Drawing.Point(613, 71);
            this.FragmentSize.Name = "FragmentSize";
            this.FragmentSize.Size = new System.Drawing.Size(90, 22);
            this.FragmentSize.TabIndex = 23;
            this.FragmentSize.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FragmentSize_KeyPressed);
            // 
            // ParameterLimitLabel
            // 
            this.ParameterLimitLabel.AutoSize = true;
            this.ParameterLimitLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ParameterLimitLabel.Location = new System.Drawing.Point(389, 31);
            this.ParameterLimitLabel.Name = "ParameterLimitLabel";
            this.ParameterLimitLabel.Size = new System.Drawing.Size(188, 16);
            this.ParameterLimitLabel.TabIndex = 20;
            this.ParameterLimitLabel.Text = "Max parameters per message";
            // 
            // ParameterLimit
            // 
            this.ParameterLimit.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ParameterLimit.Location = new System.Drawing.Point(614, 31);
            this.ParameterLimit.Name = "ParameterLimit";
            this.ParameterLimit.Size = new System.Drawing.Size(90, 22);
            this.ParameterLimit.TabIndex = 21;
            this.ParameterLimit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ParameterLimit_KeyPressed);
            // 
            // sumatraPdfPathBrowseButton
            // 
            this.sumatraPdfPathBrowseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.sumatraPdfPathBrowseButton.Location = new System.Drawing.Point(707, 299);
            this.sumatraPdfPathBrowseButton.Name = "sumatraPdfPathBrowseButton";
            this.sumatraPdfPathBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.sumatraPdfPathBrowseButton.TabIndex = 26;
            this.sumatraPdfPathBrowseButton.Text = "Browse";
            this.sumatraPdfPathBrowseButton.Click += new System.EventHandler(this.sumatraPdfPathBrowseButton_Click);
            // 
            // sumatraPdfEditBox
            // 
            this.sumatraPdfEditBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sumatraPdfEditBox.Location = new System.Drawing.Point(40, 299);
            this.sumatraPdfEditBox.Name = "sumatraPdfEditBox";
            this.sumatraPdfEditBox.Size = new System.Drawing.Size(655, 22);
            this.sumatraPdfEditBox.TabIndex = 25;
            // 
            // sumatraPDFLabel
            // 
            this.sumatraPDFLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.sumatraPDFLabel.Location = new System.Drawing.Point(41, 274);
            this.sumatraPDFLabel.Name = "sumatraPDFLabel";
            this.sumatraPDFLabel.Size = new System.Drawing.Size(255, 23);
            this.sumatraPDFLabel.TabIndex = 24;
            this.sumatraPDFLabel.Text = "SumatraPDF path";
            // 
            // OptionsForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(831, 536);
            this.Controls.Add(this.sumatraPdfPathBrowseButton);
            this.Controls.Add(this.sumatraPdfEditBox);
            this.Controls.Add(this.sumatraPDFLabel);
            this.Controls.Add(this.ParameterLimit);
            this.Controls.Add(this.ParameterLimitLabel);
            this.Controls.Add(this.FragmentSize);
            this.Controls.Add(this.FragmentSizeLabel);
            this.Controls.Add(this.tsharkPathBrowseButton);
            this.Controls.Add(this.tsharkPathEditBox);
            this.Controls.Add(this.tsharkLabel);
            this.Controls.Add(this.LimitDiagramToHOSTSNodes);
            this.Controls.Add(this.IncludeHyperlinksToMessageDetails);
            this.Controls.Add(this.StyleAndThemeGroupBox);
            this.Controls.Add(this.LevelOfDetail);
            this.Controls.Add(this.HOSTSFileGroupBox);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.EventStudioPathBrowseButton);
            this.Controls.Add(this.EventStudioPathEditBox);
            this.Controls.Add(this.EventStudioPathLabel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(Resources.GetObject("$this.Icon")));
            this.Name = "OptionsForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "VisualEther Options";
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.LevelOfDetail.ResumeLayout(false);
            this.HOSTSFileGroupBox.ResumeLayout(false);
            this.HOSTSFileGroupBox.PerformLayout();
            this.StyleAndThemeGroupBox.ResumeLayout(false);
            this.StyleAndThemeGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Config's level-of-detail strings map to radio buttons using exactly the strings
		/// OKButton_Click writes. Changing one spelling breaks the round trip.
		/// </summary>
		private void OptionsForm_Load(object sender, System.EventArgs e)
		{
			EventStudioPathEditBox.Text = Config.EventStudioPath;
			tsharkPathEditBox.Text      = Config.TsharkPath;
            sumatraPdfEditBox.Text      = Config.SumatraPdfPath;

			switch (Config.LevelOfDetail)
			{
				case "TCP, UDP and SCTP Port Level" :
					PortLevelInstanceAxis.Checked = true;
					break;
				case "IP Address and Display Port Number" :
					IPLevelInstanceAxisAndDisplayPortNumbers.Checked = true;
					break;
				case "IP Address Level" :
					IPLevelInstanceAxis.Checked = true;
					break;
				// Any unrecognised or missing stored value falls back to the IP address plus port
				// numbers option, which is also OK's fallback.
				default :
					IPLevelInstanceAxisAndDisplayPortNumbers.Checked = true;
					break;
			}

            HOSTSFileTextBox.Text                     = Config.HOSTSFilePath;
            LimitDiagramToHOSTSNodes.Checked          = Config.LimitDiagramToNodesInHOSTSFile;
            StyleAndThemeTextBox.Text                 = Config.StyleAndThemeFilePath;
            IncludeHyperlinksToMessageDetails.Checked = Config.IncludeHyperlinksToMessageDetails;
            ParameterLimit.Text                       = Config.ParameterLimit.ToString();
            FragmentSize.Text                         = Config.FragmentSize.ToString();

            // When License.IsCommunity is true, the HOSTS, hyperlink and level-of-detail choices
            // are forced and locked. OK reads the controls, so these forced values are also saved
            // back into Config.
            if (License.IsCommunity)
            {
                HOSTSFileGroupBox.Text                    = "";
                HOSTSFileGroupBox.Enabled                 = false;
                LimitDiagramToHOSTSNodes.Checked          = false;
                LimitDiagramToHOSTSNodes.Enabled          = false;
                IncludeHyperlinksToMessageDetails.Checked = false;
                IncludeHyperlinksToMessageDetails.Enabled = false;
                LevelOfDetail.Enabled                     = false;
                // This overrides whatever the switch above chose. As a result, OK stores "IP
                // Address Level" for this license.
                IPLevelInstanceAxis.Checked               = true;
            }
        }

		private void EventStudioPathBrowseButton_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog Browser = new OpenFileDialog();

			// RestoreDirectory makes the dialog restore the process's current directory after it
			// closes. Otherwise, browsing could change relative path resolution elsewhere.
			Browser.InitialDirectory = "C:\\Program Files (x86)";
			Browser.RestoreDirectory = true;

			if (Browser.ShowDialog() == DialogResult.OK)
			{
				EventStudioPathEditBox.Text = Browser.FileName;
			}
		}

		/// <summary>
		/// Values are only copied into Config here; closing the form any other way leaves Config
		/// untouched.
		/// </summary>
		private void OKButton_Click(object sender, System.EventArgs e)
		{
			Config.EventStudioPath = EventStudioPathEditBox.Text;
			Config.TsharkPath      = tsharkPathEditBox.Text;
            Config.SumatraPdfPath  = sumatraPdfEditBox.Text;

			// The radio buttons share one group box, so at most one is checked. If none is, the
			// else branch stores the IP plus port option.
			if (PortLevelInstanceAxis.Checked)
			{
				Config.LevelOfDetail = "TCP, UDP and SCTP Port Level";
			}
			else
			if (IPLevelInstanceAxis.Checked)
			{
				Config.LevelOfDetail = "IP Address Level";
			}
			else
			{
				Config.LevelOfDetail = "IP Address and Display Port Number";
			}

            // This is written on every OK no matter what the user chose, because no control on
            // this form sets it.
            Config.RemarkOption                       = "timestamp";
            Config.HOSTSFilePath                      = HOSTSFileTextBox.Text;
            Config.LimitDiagramToNodesInHOSTSFile     = LimitDiagramToHOSTSNodes.Checked;
            Config.StyleAndThemeFilePath              = StyleAndThemeTextBox.Text;
            Config.IncludeHyperlinksToMessageDetails  = IncludeHyperlinksToMessageDetails.Checked;

            // Convert.ToInt32 throws on an empty or overflowing string. For example, a cleared box
            // or "99999999999" stores Configuration.DefaultFragmentSize instead.
            try
            {
                Config.FragmentSize = Convert.ToInt32(FragmentSize.Text);
            }
            catch (Exception)
            {
                Config.FragmentSize = Configuration.DefaultFragmentSize;
            }

            try
            {
                int value = Convert.ToInt32(ParameterLimit.Text);

                // This caps the value without a lower bound. For example, "250" becomes 100, "0"
                // is kept, and an empty box throws and falls to 20 below.
                if (value > 100)
                {
                    value = 100;
                }

                Config.ParameterLimit = value;
            }
            catch (Exception)
            {
                Config.ParameterLimit                 = 20;
            }

            // Close is reached on every path, because both parse failures are caught above.
            Close();
        }

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}

        private void BrowseForStyleAndThemeFileButton_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog Browser = new OpenFileDialog();

            Browser.InitialDirectory = "c:\\Program Files";
            Browser.RestoreDirectory = true;
            // This restricts the picker to .fdl files; the other browse dialogs have no filter.
            Browser.Filter           = "FDL Files (*.fdl)|*.fdl";

            if (Browser.ShowDialog() == DialogResult.OK)
            {
                StyleAndThemeTextBox.Text = Browser.FileName;
            }
        }

        private void EditHOSTSFileButton_Click(object sender, System.EventArgs e)
        {
            Process process                    = new Process();
            process.EnableRaisingEvents        = false;
            process.StartInfo.FileName         = "notepad";
            // The path is wrapped in quotes so that a path with spaces reaches notepad as one
            // argument.
            process.StartInfo.Arguments        = "\"" + HOSTSFileTextBox.Text + "\"";

            process.Start();
        }

        private void BrowseForHOSTSFileButton_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog Browser = new OpenFileDialog();

            Browser.InitialDirectory = "c:\\";
            Browser.RestoreDirectory = true;

            if (Browser.ShowDialog() == DialogResult.OK)
            {
                HOSTSFileTextBox.Text = Browser.FileName;
            }
        }

        /// <summary>
        /// Chooses how to open the style file from Config.EventStudioVersion.
        /// </summary>
        private void EditStyleAndThemeFileButton_Click(object sender, System.EventArgs e)
        {
            Process process = new Process();

            if (Config.EventStudioVersion == "6.X")
            {
                // For "6.X", the file itself is started with the Open verb, so the shell's file
                // association picks the program.
                process.StartInfo.FileName = StyleAndThemeTextBox.Text;
                process.StartInfo.Verb     = "Open";
            }
            else
            if (Config.EventStudioVersion == "7.X")
            {
                // For "7.X", only the file name is passed, with a new-window flag. The working
                // directory set below makes that name resolve to the file.
                process.StartInfo.FileName = "code";
                process.StartInfo.Arguments = "-n \"" + System.IO.Path.GetFileName(StyleAndThemeTextBox.Text) + "\"";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // GetDirectoryName gives the folder part of the text box path. For example,
                // C:\x\a.fdl runs in C:\x and opens a.fdl.
                process.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(StyleAndThemeTextBox.Text);
            }
            else
            if (Config.EventStudioVersion == "7.X-vether")
            {
                // For "7.X-vether", the full quoted path goes to notepad, as for the HOSTS file.
                process.StartInfo.FileName  = "notepad";
                process.EnableRaisingEvents = false;
                process.StartInfo.Arguments = "\"" + StyleAndThemeTextBox.Text + "\"";
            }

            process.Start();
        }

        private void tsharkPathBrowseButton_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog Browser = new OpenFileDialog();

            Browser.InitialDirectory = "c:\\Program Files";
            Browser.RestoreDirectory = true;

            if (Browser.ShowDialog() == DialogResult.OK)
            {
                tsharkPathEditBox.Text = Browser.FileName;
            }
        }


        private void sumatraPdfPathBrowseButton_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog Browser = new OpenFileDialog();

            Browser.InitialDirectory = "c:\\Program Files";
            Browser.RestoreDirectory = true;

            if (Browser.ShowDialog() == DialogResult.OK)
            {
                sumatraPdfEditBox.Text = Browser.FileName;
            }
        }

        /// <summary>
        /// Blocks every typed character except digits and backspace, so the text box cannot hold
        /// letters when OK parses it.
        /// </summary>
        private void FragmentSize_KeyPressed(object sender, KeyPressEventArgs e)
        {
            // Backspace is not a digit, so it must return before the check below or deleting would
            // be blocked.
            if (e.KeyChar == (char)Keys.Back)
            {
                return;
            }

            if (! Char.IsDigit(e.KeyChar))
            {
                // Setting Handled stops the TextBox from inserting the character.
                e.Handled = true;
            }
        }


        /// <summary>
        /// Uses the same digit-only filter as FragmentSize_KeyPressed. OK caps the result at 100
        /// and substitutes 20 when parsing fails.
        /// </summary>
        private void ParameterLimit_KeyPressed(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Back)
            {
                return;
            }

            if (! Char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

    }
}
