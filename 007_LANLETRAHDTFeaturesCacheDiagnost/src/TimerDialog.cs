using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.CacheDiagnosticLoader
{
	/// <summary>
	/// Shows the seconds a diagnostic has been running; Break stops it by entering HDT mode.
	/// </summary>
	public class TimerDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button buttonBreak;
		private System.Windows.Forms.Label labelTime;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private CacheDiagnosticLoaderForm m_form;
		private DateTime m_start;

		/// <summary>
		/// The form is the loader window whose diagnostic is running; the time counts from here.
		/// </summary>
		public TimerDialog(Form form)
		{
			InitializeComponent();
			m_form = form as CacheDiagnosticLoaderForm;
			m_start = DateTime.Now;
		}

		/// <summary>
		/// Shows the whole seconds since the dialog was created.
		/// </summary>
		public void UpdateTime()
		{
			labelTime.Text = Convert.ToString((long)(DateTime.Now - m_start).TotalSeconds, 10);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.label1 = new System.Windows.Forms.Label();
			this.labelTime = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.buttonBreak = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Elapsed time:";
			// 
			// labelTime
			// 
			this.labelTime.Location = new System.Drawing.Point(128, 24);
			this.labelTime.Name = "labelTime";
			this.labelTime.Size = new System.Drawing.Size(40, 16);
			this.labelTime.TabIndex = 1;
			this.labelTime.Text = "0";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(168, 24);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "seconds";
			// 
			// buttonBreak
			// 
			this.buttonBreak.Location = new System.Drawing.Point(88, 56);
			this.buttonBreak.Name = "buttonBreak";
			this.buttonBreak.TabIndex = 3;
			this.buttonBreak.Text = "Break";
			this.buttonBreak.Click += new System.EventHandler(this.buttonBreak_Click);
			// 
			// TimerDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(256, 85);
			this.ControlBox = false;
			this.Controls.Add(this.buttonBreak);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.labelTime);
			this.Controls.Add(this.label1);
			this.Name = "TimerDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Diagnostic Running";
			this.ResumeLayout(false);

		}
		#endregion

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
