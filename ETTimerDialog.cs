/*
 * Shows a small dialog with no control box that displays either a free-text message or an
 * elapsed-seconds counter. DisplayMessage and DisplayTimer switch between these two layouts by
 * resizing label1 and showing or hiding the counter and unit labels. UpdateTime writes the
 * counter, and the single button only hides the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANLETRA.HDT
{
	/// <summary>
	/// Summary description for ETTimerDialog.
	/// </summary>
	public class ETTimerDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button buttonStop;
		private System.Windows.Forms.Label labelTime;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ETTimerDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// This function display label message to the dialog
		/// </summary>
		public string DisplayMessage
		{
			set
			{
				label1.Text = value;
				// Stretches label1 across the space of the hidden counter and unit labels. With
				// the designer layout this is 216 - 24 = 192 pixels.
				label1.Width = label3.Right - label1.Left;
				label3.Visible = false;
				labelTime.Visible = false;
			}
		}

		public void DisplayTimer()
		{
			label3.Visible = true;
			labelTime.Visible = true;
			label1.Text = "Elapsed time:";
			// Shrinks label1 back so that it ends where the counter begins: 128 - 24 = 104 pixels.
			label1.Width = labelTime.Left - label1.Left;
		}

		public void UpdateTime(ulong time)
		{
			// Writes plain decimal digits only; the unit text lives in label3.
			labelTime.Text = Convert.ToString((long)time, 10);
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
			this.buttonStop = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Elapsed time : ";
			// 
			// labelTime
			// 
			this.labelTime.Location = new System.Drawing.Point(128, 24);
			this.labelTime.Name = "labelTime";
			this.labelTime.Size = new System.Drawing.Size(40, 16);
			this.labelTime.TabIndex = 1;
			this.labelTime.Text = "0 ";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(168, 24);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "seconds ";
			// 
			// buttonStop
			// 
			this.buttonStop.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonStop.Location = new System.Drawing.Point(88, 56);
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.TabIndex = 3;
			this.buttonStop.Text = "Disable";
			this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
			// 
			// ETTimerDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonStop;
			this.ClientSize = new System.Drawing.Size(256, 85);
			this.ControlBox = false;
			this.Controls.Add(this.buttonStop);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.labelTime);
			this.Controls.Add(this.label1);
			this.Name = "ETTimerDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Event Analyzer Timer";
			this.Load += new System.EventHandler(this.ETTimerDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void ETTimerDialog_Load(object sender, System.EventArgs e)
		{
			// Replaces the designer placeholder text, so every load starts the counter at 0.
			UpdateTime(0);
		}

		private void buttonStop_Click(object sender, System.EventArgs e)
		{
			// Hides the form instead of closing it, so the same instance can be shown again.
			this.Visible = false;
		}
	}
}
