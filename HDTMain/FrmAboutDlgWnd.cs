/*
 * Builds a fixed-size about dialog and fills its labels in the constructor. The values come from
 * the running executable's version resource and write time, the loaded JTAG library's version and
 * adapter type, and three control-library assemblies. InitializeComponent must run first, since it
 * creates every label the later lines write to. Two link labels each carry one whole-text link
 * whose data goes to Process.Start on click, and a failed launch is shown in a message box rather
 * than thrown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

using LANLETRA;
using LANLETRA.HDT;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.HDTMain
{
	public class FrmAboutDlgWnd : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label LabelAboutTitle;
		private System.Windows.Forms.Label labelHelp_About_Version;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label labelCopyright;
		private System.Windows.Forms.LinkLabel linkTeamtrackHDT6;
		private System.Windows.Forms.Label labelHelp_About_JtagVersion;
		private System.Windows.Forms.Label toolsLabel;
		private System.Windows.Forms.Label gridLabel;
		private System.Windows.Forms.Label sharedLable;
		private System.Windows.Forms.Label labelDate;
		private System.Windows.Forms.Label usbLabel;
		private System.Windows.Forms.LinkLabel linkLegalAgreement;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmAboutDlgWnd()
		{
			//
			// Required for Windows Form Designer support
			//
            InitializeComponent();

			FileVersionInfo myFileVersionInfo;
			myFileVersionInfo = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);

            this.LabelAboutTitle.Text = string.Format("{0}", myFileVersionInfo.FileDescription);            							  
			
			this.labelHelp_About_Version.Text = string.Format("LANLETRA HDT-7Gen Version: {0}"
                                                             , myFileVersionInfo.FileVersion);
							
			// The x16 format writes an integral version as 16 lowercase hex digits, zero-padded on
			// the left.
			this.labelHelp_About_JtagVersion.Text = string.Format("JTAG Framework Version: {0:x16}"
                                                                , JTagLib.Current.Version);

			labelCopyright.Text = string.Format("Copyright: {0}.\n                     All rights reserved.",myFileVersionInfo.LegalCopyright);

			DateTime lastDate = File.GetLastWriteTime(Application.ExecutablePath);
			// Keeps only what follows the first space, so a weekday-first pattern such as
			// "Weekday, Month Day, Year" becomes "Month Day, Year". With no space, IndexOf gives
			// -1, the start becomes 0 and the whole string stays.
			labelDate.Text = lastDate.ToLongDateString().Substring(lastDate.ToLongDateString().IndexOf(" ",0)+1);

			// A single link spanning the full text, so a click anywhere on it raises LinkClicked
			// with this address as LinkData.
			linkTeamtrackHDT6.Links.Add(0,linkTeamtrackHDT6.Text.Length,"mailto:support@devtools.example");

			toolsLabel.Text = "Suite Tools Version: " + Syncfusion.ToolsAssembly.Assembly.ToString().Substring(Syncfusion.ToolsAssembly.Assembly.ToString().IndexOf("Version=")+"Version=".Length,7);
			gridLabel.Text = "Grid Control Version: " + Syncfusion.GridAssembly.Assembly.ToString().Substring(Syncfusion.GridAssembly.Assembly.ToString().IndexOf("Version=")+"Version=".Length,7);
			sharedLable.Text = "Shared Control Version: " + Syncfusion.SharedAssembly.Assembly.ToString().Substring(Syncfusion.SharedAssembly.Assembly.ToString().IndexOf("Version=")+"Version=".Length,7);
            
            // Each branch queries the adapter type again; any value not listed, including an
            // unrecognised one, shows "Invalid Device", while UNKNOWN shows "Unknown Device".
            if (JTagLib.Current.GetDeviceType() == DEVTYPE.POSSUM_USB_1)  
            {
                usbLabel.Text = "Possum USB 1.1";
            }
            else if (JTagLib.Current.GetDeviceType() == DEVTYPE.POSSUM_USB_2)  
            {
                usbLabel.Text = "Possum USB 2.0";
            }
            else if (JTagLib.Current.GetDeviceType() == DEVTYPE.SHERLOCK_USB_1)  
            {
                usbLabel.Text = "Sherlock USB 1.1";
            }
            else if (JTagLib.Current.GetDeviceType() == DEVTYPE.SHERLOCK_USB_2)
            {
                usbLabel.Text = "Sherlock USB 2.0";
            }
            else if (JTagLib.Current.GetDeviceType() == DEVTYPE.RAVEN)
            {
                usbLabel.Text = "Raven";
            }
            else if (JTagLib.Current.GetDeviceType() == DEVTYPE.RAVEN_SPROCKET)
            {
                usbLabel.Text = "Raven / Sprocket";
            }
            else if (JTagLib.Current.GetDeviceType() == DEVTYPE.UNKNOWN)
            {
                usbLabel.Text = "Unknown Device";
            }
            else
            {
                usbLabel.Text = "Invalid Device";
            }

			// Only the file name is stored; the click handler prefixes the startup directory.
			linkLegalAgreement.Links.Add(0,linkLegalAgreement.Text.Length,"HDT_NDA_GR_SLA.rtf");
			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose; the finalizer path goes
			// straight to the base class.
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmAboutDlgWnd));
			this.LabelAboutTitle = new System.Windows.Forms.Label();
			this.labelHelp_About_Version = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.linkLegalAgreement = new System.Windows.Forms.LinkLabel();
			this.usbLabel = new System.Windows.Forms.Label();
			this.labelDate = new System.Windows.Forms.Label();
			this.sharedLable = new System.Windows.Forms.Label();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.toolsLabel = new System.Windows.Forms.Label();
			this.gridLabel = new System.Windows.Forms.Label();
			this.labelHelp_About_JtagVersion = new System.Windows.Forms.Label();
			this.linkTeamtrackHDT6 = new System.Windows.Forms.LinkLabel();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// LabelAboutTitle
			// 
			this.LabelAboutTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelAboutTitle.Location = new System.Drawing.Point(8, 16);
			this.LabelAboutTitle.Name = "LabelAboutTitle";
			this.LabelAboutTitle.Size = new System.Drawing.Size(296, 24);
			this.LabelAboutTitle.TabIndex = 0;
			this.LabelAboutTitle.Text = "Hardware Debug Tool for LANLETRA64 Systems";
			this.LabelAboutTitle.Click += new System.EventHandler(this.LabelAboutTitle_Click);
			// 
			// labelHelp_About_Version
			// 
			this.labelHelp_About_Version.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelHelp_About_Version.Location = new System.Drawing.Point(8, 48);
			this.labelHelp_About_Version.Name = "labelHelp_About_Version";
			this.labelHelp_About_Version.Size = new System.Drawing.Size(296, 24);
			this.labelHelp_About_Version.TabIndex = 1;
			this.labelHelp_About_Version.Text = "label1";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(104, 40);
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.linkLegalAgreement);
			this.groupBox1.Controls.Add(this.usbLabel);
			this.groupBox1.Controls.Add(this.labelDate);
			this.groupBox1.Controls.Add(this.sharedLable);
			this.groupBox1.Controls.Add(this.labelCopyright);
			this.groupBox1.Controls.Add(this.toolsLabel);
			this.groupBox1.Controls.Add(this.gridLabel);
			this.groupBox1.Controls.Add(this.labelHelp_About_JtagVersion);
			this.groupBox1.Controls.Add(this.LabelAboutTitle);
			this.groupBox1.Controls.Add(this.labelHelp_About_Version);
			this.groupBox1.Location = new System.Drawing.Point(8, 56);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(312, 240);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			// 
			// linkLegalAgreement
			// 
			this.linkLegalAgreement.Location = new System.Drawing.Point(8, 184);
			this.linkLegalAgreement.Name = "linkLegalAgreement";
			this.linkLegalAgreement.Size = new System.Drawing.Size(120, 16);
			this.linkLegalAgreement.TabIndex = 10;
			this.linkLegalAgreement.TabStop = true;
			this.linkLegalAgreement.Text = "Legal Agreement";
			this.linkLegalAgreement.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLegalAgreement_LinkClicked);
			// 
			// usbLabel
			// 
			this.usbLabel.Location = new System.Drawing.Point(8, 160);
			this.usbLabel.Name = "usbLabel";
			this.usbLabel.Size = new System.Drawing.Size(296, 23);
			this.usbLabel.TabIndex = 9;
			// 
			// labelDate
			// 
			this.labelDate.Location = new System.Drawing.Point(8, 64);
			this.labelDate.Name = "labelDate";
			this.labelDate.Size = new System.Drawing.Size(296, 23);
			this.labelDate.TabIndex = 8;
			this.labelDate.Text = "label1";
			// 
			// sharedLable
			// 
			this.sharedLable.Location = new System.Drawing.Point(8, 136);
			this.sharedLable.Name = "sharedLable";
			this.sharedLable.Size = new System.Drawing.Size(296, 23);
			this.sharedLable.TabIndex = 7;
			this.sharedLable.Text = "label1";
			// 
			// labelCopyright
			// 
			this.labelCopyright.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelCopyright.Location = new System.Drawing.Point(8, 200);
			this.labelCopyright.Name = "labelCopyright";
			this.labelCopyright.Size = new System.Drawing.Size(296, 32);
			this.labelCopyright.TabIndex = 2;
			this.labelCopyright.Text = "Copyright ";
			this.labelCopyright.Click += new System.EventHandler(this.labelCopyright_Click);
			// 
			// toolsLabel
			// 
			this.toolsLabel.Location = new System.Drawing.Point(8, 120);
			this.toolsLabel.Name = "toolsLabel";
			this.toolsLabel.Size = new System.Drawing.Size(296, 23);
			this.toolsLabel.TabIndex = 6;
			this.toolsLabel.Text = "label1";
			// 
			// gridLabel
			// 
			this.gridLabel.Location = new System.Drawing.Point(8, 104);
			this.gridLabel.Name = "gridLabel";
			this.gridLabel.Size = new System.Drawing.Size(296, 23);
			this.gridLabel.TabIndex = 4;
			this.gridLabel.Text = "label1";
			// 
			// labelHelp_About_JtagVersion
			// 
			this.labelHelp_About_JtagVersion.Location = new System.Drawing.Point(8, 88);
			this.labelHelp_About_JtagVersion.Name = "labelHelp_About_JtagVersion";
			this.labelHelp_About_JtagVersion.Size = new System.Drawing.Size(296, 16);
			this.labelHelp_About_JtagVersion.TabIndex = 3;
			this.labelHelp_About_JtagVersion.Text = "label1";
			// 
			// linkTeamtrackHDT6
			// 
			this.linkTeamtrackHDT6.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.linkTeamtrackHDT6.Location = new System.Drawing.Point(8, 304);
			this.linkTeamtrackHDT6.Name = "linkTeamtrackHDT6";
			this.linkTeamtrackHDT6.Size = new System.Drawing.Size(312, 24);
			this.linkTeamtrackHDT6.TabIndex = 4;
			this.linkTeamtrackHDT6.TabStop = true;
			this.linkTeamtrackHDT6.Text = "Click here to report bug or enhancement";
			this.linkTeamtrackHDT6.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkTeamtrackHDT6_LinkClicked);
			// 
			// FrmAboutDlgWnd
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(330, 335);
			this.Controls.Add(this.linkTeamtrackHDT6);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(336, 356);
			this.MinimumSize = new System.Drawing.Size(336, 356);
			this.Name = "FrmAboutDlgWnd";
			this.Text = "About...";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void richTextBox1_TextChanged(object sender, System.EventArgs e)
		{
		
		}

		private void LabelAboutTitle_Click(object sender, System.EventArgs e)
		{
		
		}

		private void labelCopyright_Click(object sender, System.EventArgs e)
		{
		
		}

		private void linkTeamtrackHDT6_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			//Change the color of the link text by setting LinkVisited
			//to true.
			linkTeamtrackHDT6.Links[linkTeamtrackHDT6.Links.IndexOf(e.Link)].Visited = true;

			// LinkData holds the address added in the constructor; the as cast yields null if it
			// is not a string.
			string linktext = e.Link.LinkData as string;
			try
			{
				// Process.Start hands the address to the shell's registered handler, and any
				// exception it raises lands in the catch below.
				System.Diagnostics.Process.Start(linktext);
			}
			catch (System.Exception)
			{
				MessageBox.Show("HDT was unable to launch hyperlink." + 
					Environment.NewLine + 
					"To submit a bug or enhancement, please manually access: " + 
					Environment.NewLine +
					"mailto:support@devtools.example"
					,"Hyperlink Error",MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
		}

		private void linkLegalAgreement_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			//Change the color of the link text by setting LinkVisited
			//to true.
			linkLegalAgreement.Links[linkLegalAgreement.Links.IndexOf(e.Link)].Visited = true;

			// A full path from the startup directory lets the document be found whatever the
			// current working directory is.
			string linktext = Application.StartupPath +"\\"+ e.Link.LinkData;
			try
			{
				System.Diagnostics.Process.Start(linktext);
				return;
			}
			catch (System.Exception)
			{
				// The message shows the exact path that was tried, so the user can open it by
				// hand.
				MessageBox.Show("HDT was unable to open the document." + 
					Environment.NewLine + 
					"To manually open the document please navigate to: " + 
					Environment.NewLine +
					linktext
					,"Error",MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}			 
		}
	}
}
