using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
	/// <summary>
	/// This is a progress bar dialog that uses the Smart Progress Bar Controller.
	/// </summary>
	public class FrmSmartProgressBar : System.Windows.Forms.Form
	{
		protected string STATUS_CANCELLING = "Status:  Cancelling...";
		protected string EST_TIME = "Estimated Remaining Time: ";
		protected string STATUS_PROCESSING = "Status:  Processing...";
	
		protected Button m_bCancelProgress;
		protected GroupBox m_gbSegmentProgress;
		protected GroupBox m_gbOverallProgress;
		protected Label m_lOverallPercent;
		protected ProgressBar m_pbOverallProgress;
		protected Label m_lSegmentPercent;
		protected ProgressBar m_pbSegmentProgress;
		protected Label m_lProgressStatus;
		protected Label m_lRemainingTime;
		protected Label m_lblElapsedTime;

		protected SmartProgressController m_controller = null;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="controller">Controller that drives the progress</param>
		public FrmSmartProgressBar(SmartProgressController controller)
		{
			InitializeComponent();
			m_controller = controller;
			m_lProgressStatus.Text = STATUS_PROCESSING;
			// The overall bar always runs from 0 to 100, so its value is read directly as a
			// percent.
			SetOverallRange();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_bCancelProgress = new System.Windows.Forms.Button();
			this.m_gbSegmentProgress = new System.Windows.Forms.GroupBox();
			this.m_lSegmentPercent = new System.Windows.Forms.Label();
			this.m_pbSegmentProgress = new System.Windows.Forms.ProgressBar();
			this.m_gbOverallProgress = new System.Windows.Forms.GroupBox();
			this.m_lProgressStatus = new System.Windows.Forms.Label();
			this.m_lRemainingTime = new System.Windows.Forms.Label();
			this.m_lOverallPercent = new System.Windows.Forms.Label();
			this.m_pbOverallProgress = new System.Windows.Forms.ProgressBar();
			this.m_gbSegmentProgress.SuspendLayout();
			this.m_gbOverallProgress.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_bCancelProgress
			// 
			this.m_bCancelProgress.Location = new System.Drawing.Point(384, 208);
			this.m_bCancelProgress.Name = "m_bCancelProgress";
			this.m_bCancelProgress.TabIndex = 2;
			this.m_bCancelProgress.Text = "Cancel";
			this.m_bCancelProgress.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// m_gbSegmentProgress
			// 
			this.m_gbSegmentProgress.Controls.Add(this.m_lSegmentPercent);
			this.m_gbSegmentProgress.Controls.Add(this.m_pbSegmentProgress);
			this.m_gbSegmentProgress.Location = new System.Drawing.Point(8, 16);
			this.m_gbSegmentProgress.Name = "m_gbSegmentProgress";
			this.m_gbSegmentProgress.Size = new System.Drawing.Size(472, 64);
			this.m_gbSegmentProgress.TabIndex = 8;
			this.m_gbSegmentProgress.TabStop = false;
			this.m_gbSegmentProgress.Text = "Current Progress";
			// 
			// m_lSegmentPercent
			// 
			this.m_lSegmentPercent.Location = new System.Drawing.Point(224, 16);
			this.m_lSegmentPercent.Name = "m_lSegmentPercent";
			this.m_lSegmentPercent.Size = new System.Drawing.Size(40, 16);
			this.m_lSegmentPercent.TabIndex = 9;
			this.m_lSegmentPercent.Text = "0%";
			// 
			// m_pbSegmentProgress
			// 
			this.m_pbSegmentProgress.Location = new System.Drawing.Point(16, 32);
			this.m_pbSegmentProgress.Name = "m_pbSegmentProgress";
			this.m_pbSegmentProgress.Size = new System.Drawing.Size(440, 16);
			this.m_pbSegmentProgress.TabIndex = 8;
			// 
			// m_gbOverallProgress
			// 
			this.m_gbOverallProgress.Controls.Add(this.m_lProgressStatus);
			this.m_gbOverallProgress.Controls.Add(this.m_lRemainingTime);
			this.m_gbOverallProgress.Controls.Add(this.m_lOverallPercent);
			this.m_gbOverallProgress.Controls.Add(this.m_pbOverallProgress);
			this.m_gbOverallProgress.Location = new System.Drawing.Point(8, 88);
			this.m_gbOverallProgress.Name = "m_gbOverallProgress";
			this.m_gbOverallProgress.Size = new System.Drawing.Size(472, 112);
			this.m_gbOverallProgress.TabIndex = 9;
			this.m_gbOverallProgress.TabStop = false;
			this.m_gbOverallProgress.Text = "Overall Progress";
			// 
			// m_lProgressStatus
			// 
			this.m_lProgressStatus.Location = new System.Drawing.Point(16, 64);
			this.m_lProgressStatus.Name = "m_lProgressStatus";
			this.m_lProgressStatus.Size = new System.Drawing.Size(200, 16);
			this.m_lProgressStatus.TabIndex = 9;
			this.m_lProgressStatus.Text = "Status:";
			// 
			// m_lRemainingTime
			// 
			this.m_lRemainingTime.Location = new System.Drawing.Point(16, 80);
			this.m_lRemainingTime.Name = "m_lRemainingTime";
			this.m_lRemainingTime.Size = new System.Drawing.Size(448, 16);
			this.m_lRemainingTime.TabIndex = 8;
			this.m_lRemainingTime.Text = "Estimated Remaining Time:";
			// 
			// m_lOverallPercent
			// 
			this.m_lOverallPercent.Location = new System.Drawing.Point(228, 16);
			this.m_lOverallPercent.Name = "m_lOverallPercent";
			this.m_lOverallPercent.Size = new System.Drawing.Size(40, 16);
			this.m_lOverallPercent.TabIndex = 7;
			this.m_lOverallPercent.Text = "0%";
			// 
			// m_pbOverallProgress
			// 
			this.m_pbOverallProgress.Location = new System.Drawing.Point(16, 32);
			this.m_pbOverallProgress.Name = "m_pbOverallProgress";
			this.m_pbOverallProgress.Size = new System.Drawing.Size(440, 15);
			this.m_pbOverallProgress.TabIndex = 6;
			// 
			// FrmSmartProgressBar
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(488, 238);
			this.ControlBox = false;
			this.Controls.Add(this.m_bCancelProgress);
			this.Controls.Add(this.m_gbSegmentProgress);
			this.Controls.Add(this.m_gbOverallProgress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "FrmSmartProgressBar";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Progress";
			this.Load += new System.EventHandler(this.FrmSmartProgressBar_Load);
			this.m_gbSegmentProgress.ResumeLayout(false);
			this.m_gbOverallProgress.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Properties
		/// <summary>
		/// Sets the Overall Progresses estimated remaining time
		/// </summary>
		public string RemainingTime
		{
			set
			{
				if(value == null)
				{
					this.m_lRemainingTime.Text = EST_TIME;
				}
				else
				{
					// Skips the assignment when the label already ends with this text, which
					// avoids redrawing on every identical update. A null value resets the label to
					// the bare prefix.
					if( !this.m_lRemainingTime.Text.EndsWith(value) )
					{
						this.m_lRemainingTime.Text = EST_TIME + value;
					}
				}
			}
		}
		#endregion

		#region Public Methods.
		/// <summary>
		/// Enables / Disables the Cancel button.
		/// </summary>
		/// <param name="enabled">True to enable the button</param>
		public void EnableCancelButton(bool enabled)
		{
			m_bCancelProgress.Enabled = enabled;
		}


		/// <summary>
		/// Sets the Overall Progress bar to the Maximum.
		/// </summary>
		/// <returns>
		/// If the progress bar has reached the maximum then TRUE is returned
		/// otherwise that the maximum has been set and FALSE is returned.
		/// </returns>
		public bool SetOverallProgressToMax()
		{
			// Reports whether the bar was already full before filling it. At 100 this returns true
			// and changes nothing; at 40 it sets the bar to 100 and returns false.
			bool overallAtMax = this.m_pbOverallProgress.Value == this.m_pbOverallProgress.Maximum;

			if( !overallAtMax )
			{
				this.m_pbOverallProgress.Value = this.m_pbOverallProgress.Maximum;
			}

			return overallAtMax;
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Sets the range on the Overall Progress bar (0-100).
		/// </summary>
		protected void SetOverallRange()
		{
			this.m_pbOverallProgress.Minimum = 0;
			this.m_pbOverallProgress.Maximum = 100;
			this.m_pbOverallProgress.Step = 1; 
			this.m_pbOverallProgress.Value = this.m_pbOverallProgress.Minimum;
		}


		/// <summary>
		/// Sets the Segment Progress bar's maximum.
		/// </summary>
		/// <param name="maximum">New maximum, negative values become 0</param>
		public void SetSegmentSize(int maximum)
		{
			if(maximum < 0) 
			{
				maximum = 0;
			}

			this.m_pbSegmentProgress.Minimum = 0;
			this.m_pbSegmentProgress.Maximum = maximum;

			// Each new segment starts from zero.
			this.m_pbSegmentProgress.Value = this.m_pbSegmentProgress.Minimum;
		}

		#region Processing Bars and Stats
		/// <summary>
		/// Gets the progress of the progress bar as a percent string.
		/// </summary>
		/// <param name="progressBar">Progress bar to read</param>
		/// <returns>The percent text, or an empty string when there is no progress bar.</returns>
		protected string GetProgressPercent(ProgressBar progressBar)
		{
			string strPercent = "";

			if(progressBar!= null)
			{
				// Float division keeps fractions that integer division would lose. The cast then
				// truncates, so 2 of 3 gives "66%".
				float percent = (float)progressBar.Value / (float)progressBar.Maximum * 100f;
				strPercent = ((int)percent).ToString() + "%";
			}
			return strPercent;
		}

		/// <summary>
		/// Gets the remaining overall progress.
		/// </summary>
		public float GetRemainingOverall()
		{
			// Returns the remaining share as a fraction in 0..1, which depends on the fixed
			// maximum of 100. A value of 30 gives 0.7.
			return (this.m_pbOverallProgress.Maximum - this.m_pbOverallProgress.Value) / 100f;
		}
		#endregion
		#endregion

		#region Properties
		/// <summary>
		/// Gets the Overall Progresse maximum value.
		/// </summary>
		public int OverallMax
		{
			get
			{
				return this.m_pbOverallProgress.Maximum;
			}
		}

		/// <summary>
		/// Gets the Segment Progress' maximum value.
		/// </summary>
		public int SegmentMax
		{
			get
			{
				return this.m_pbSegmentProgress.Maximum;
			}
		}

		/// <summary>
		/// Sets the Overall Progress (0 - 100)
		/// </summary>
		public int OverallVal
		{
			set
			{
				// ProgressBar throws when the value falls outside Minimum..Maximum, so callers
				// must pass 0 to 100.
				this.m_pbOverallProgress.Value = value;
				this.m_lOverallPercent.Text = GetProgressPercent(this.m_pbOverallProgress);
			}
		}
		
		/// <summary>
		/// gets and Sets the Segment Progress.
		/// </summary>
		public int SegmentVal
		{
			get
			{
				return m_pbSegmentProgress.Value;
			}

			set
			{
				// Set the value to the progress bar
				m_pbSegmentProgress.Value = value;

				// ProgessBarController shows the word "Processing" instead of a percent.
				if (m_controller is ProgessBarController)
				{
					m_lSegmentPercent.Text = "Processing";
				}
				else
				{
					m_lSegmentPercent.Text = GetProgressPercent(this.m_pbSegmentProgress);
				}			
			}
		}
		#endregion

		#region Form Events
		/// <summary>
		/// Cancel the Smart Progress Bar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void cancelButton_Click(object sender, System.EventArgs e)
		{
			m_bCancelProgress.Enabled = false;
			m_lProgressStatus.Text = STATUS_CANCELLING;

			// Removes the trailing "%" from the overall label, so "42%" becomes 42 for the
			// controller. This depends on the label keeping that format.
			string percent = m_lOverallPercent.Text.Remove(m_lOverallPercent.Text.Length-1,1);

			int result = System.Convert.ToInt32(percent, 10);
			m_controller.CancelProgress(result);
		}

		/// <summary>
		/// Start Updating the Progress Bar after it has been painted.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void FrmSmartProgressBar_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Unsubscribing makes StartUpdate run only on the first paint. Because it is hooked in
			// Load, updates begin only once the form is on screen.
			this.Paint -= new PaintEventHandler(FrmSmartProgressBar_Paint);
			m_controller.StartUpdate();
		}
		#endregion

		private void FrmSmartProgressBar_Load(object sender, System.EventArgs e)
		{
			this.Paint += new PaintEventHandler(FrmSmartProgressBar_Paint);
		}

		public void RedefineProgressBar()
		{ 
			// Hide the overall progress bar and add the elapsed time label.
			if (this.m_lblElapsedTime != null)
				m_lblElapsedTime = null;

			m_lblElapsedTime = new Label();

			// Places the label below the segment group. A group height of 64 puts it at Y = 84.
			m_lblElapsedTime.Location = new Point(this.m_gbSegmentProgress.Location.X, this.m_gbSegmentProgress.Size.Height + 20);
			m_lblElapsedTime.Size = new Size(200, 20);
			this.Controls.Add(this.m_lblElapsedTime);
			this.m_gbOverallProgress.Visible = false;
			// Shrinks the form because the overall group is hidden.
			this.ClientSize = new Size(500, 144);
			this.m_lSegmentPercent.Size = new Size(100, 15);
			this.m_bCancelProgress.Location = new Point(382, this.m_gbSegmentProgress.Size.Height + 20);
		}

		public string ElapsedTime
		{
			set
			{
				// Values are ignored until RedefineProgressBar has created the label.
				if (this.m_lblElapsedTime != null)
					this.m_lblElapsedTime.Text = value;
			}
		}
	}
}
