using System;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.CacheDiagnosticLoader
{
	/// <summary>
	/// The Event Analyzer's timer dialog showing the seconds a diagnostic has been running; its
	/// button becomes Break, which stops the diagnostic by entering HDT mode.
	/// </summary>
	public class TimerDialog : ETTimerDialog
	{
		private CacheDiagnosticLoaderForm m_form;
		private DateTime m_start;

		/// <summary>
		/// The form is the loader window whose diagnostic is running; the time counts from here.
		/// </summary>
		public TimerDialog(Form form)
		{
			m_form = form as CacheDiagnosticLoaderForm;
			m_start = DateTime.Now;
			this.Text = "Diagnostic Running";
			Control buttonBreak = this.Controls["buttonStop"];
			buttonBreak.Text = "Break";
			buttonBreak.Click += new EventHandler(this.buttonBreak_Click);
		}

		/// <summary>
		/// Shows the whole seconds since the dialog was created.
		/// </summary>
		public void UpdateTime()
		{
			UpdateTime((ulong)(DateTime.Now - m_start).TotalSeconds);
		}

		/// <summary>
		/// Halts the target; the loader's timer then sees DBRdy, closes this dialog and offers
		/// Continue.
		/// </summary>
		private void buttonBreak_Click(object sender, System.EventArgs e)
		{
			if(m_form != null)
			{
				m_form.BreakIntoHDT();
				m_form.buRun.Text = "Continue Diagnostic";
			}
		}
	}
}
