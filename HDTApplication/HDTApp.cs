/*
 * Entry point: logs startup, creates the main form and runs its message loop only when the form
 * allows starting, otherwise closes it, then logs and displays any exception that reaches here.
 */
using System;
using System.Windows.Forms;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTMain;

namespace LANLETRA.HDT.HDTApplication
{
	public class HDTApp
	{
		public HDTApp()
		{}

		/// <summary>
		/// Windows Forms needs the UI thread to run in a single-threaded apartment.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			try
			{
				Logger.log.Info("HDT Application starting.");
				FrmMain fm = new FrmMain();
				if (fm.StartApplication)
				{
					Application.Run(fm);
				}
				else
				{
					fm.Close();
				}
				// Not logged when an exception escapes.
				Logger.log.Info("HDT Application ending.");
			}
			catch (JTagLibExceptionOutOfSync joosEx)
			{
				// JTAG out-of-sync errors get hardware-reset advice instead of the generic report.
				Logger.log.Error(joosEx.ToString());
				Logger.log.Error(joosEx.StackTrace);
				MessageBox.Show("HDT has detected an Out Of Sync error between the software and the wiggler hardware. Please reset your hardware before restarting HDT.", "Out of Sync Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				Logger.log.Error(ex.ToString());
				Logger.log.Error(ex.StackTrace);
				MessageBox.Show(ex.ToString(), "Report the fatal error to HDT administrator with details");
			}
		}
	}
}
