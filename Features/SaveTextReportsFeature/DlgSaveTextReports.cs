using System;
using System.ComponentModel;


namespace LANLETRA.HDT.Features.SaveTextReportsFeature
{
	/// <summary>
	/// The Save Text Reports feature allows the user to save a variety of different HDT reports in a text file
	/// that can be saved to disk, printed or opened in an external application.
	/// <p/><br>The knobs on this form
	/// allow the user to select their output report and the parameters appropriate to that report.</br>
	/// Functions:
	/// <list type="">
	///		<item>Register Contents Report</item>
	///		<item>Memory Dump Report</item>
	///		<item>Disassembly Report</item>
	///    <item>Cache Report</item>
	///		<item>PCI Register Report</item>
	///		</list>
	/// </summary>
	public class DlgSaveTextReports : FrmSaveTextReports
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Reuses the report form as a modal dialog: only OK and Cancel are shown, and the file
		/// name box starts from the controller's current file name.
		/// </summary>
		public DlgSaveTextReports(string featureName, SaveTextReportsController controller) :
			base(featureName, controller)
		{
			//
			// Required for Win Form Designer support
			//
			InitializeComponent();

			this.buCancel.Visible = true;
			this.buOK.Visible = true;
			// The export button and embedded feature controller belong to the standalone form, so
			// they are hidden here.
			this.buExportReport.Visible = false;
			this.hdtFeatureController1.Visible = false;
			this.tbFileName.Text = controller.FileName;
			this.Text = featureName;

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

			}

			// Runs whether or not disposing is true, so the base form always releases its own
			// resources.
			base.Dispose(disposing);
		}


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}
}
