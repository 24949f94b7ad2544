/*
 * Shows a modal dialog that waits until JTagOperation reports DBReady asserted on all targets,
 * checking once per second. StartPolling resets the result to OK and returns at once if DBReady is
 * already asserted; otherwise it resets the counters and starts the timer, then ShowDialog blocks.
 * Each tick stops the timer and either closes the form on success, or updates the elapsed-time
 * label and re-arms the timer. HDT On and Cancel set m_exitFlag so later ticks do nothing, and
 * only Cancel changes the result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.HDTLib.PollingWindow
{
	/// <summary>
	/// Summary description for PollingWindow.
	/// </summary>
	public class FrmPollingDBRdy : System.Windows.Forms.Form
	{
		#region Class Members
		private const int TIME_INTERVAL = 1000;
		/// <summary>
		/// Counts ticks rather than measuring clock time, so it advances by one each TIME_INTERVAL
		/// while polling continues.
		/// </summary>
		protected int m_elapsedTime = 0;
		/// <summary>
		/// Set by the HDT On and Cancel handlers so that a tick arriving after the user acts
		/// neither closes the form nor updates the label.
		/// </summary>
		protected bool m_exitFlag = false;
		protected DialogResult m_modalResult = System.Windows.Forms.DialogResult.OK;

		private System.Windows.Forms.GroupBox m_gbPollingGroup;
		private System.Windows.Forms.Label m_laPollingLabel;
		protected System.Windows.Forms.Label m_laPollingTime;
		private System.Windows.Forms.Button m_buHdtOn;
		private System.Windows.Forms.Button m_buAssertDBReq;
		private System.Windows.Forms.Button m_buCancel;
		protected System.Windows.Forms.Timer m_tiPollTimer;
		private System.ComponentModel.IContainer components;
		#endregion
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
			this.components = new System.ComponentModel.Container();
			this.m_gbPollingGroup = new System.Windows.Forms.GroupBox();
			this.m_buCancel = new System.Windows.Forms.Button();
			this.m_buAssertDBReq = new System.Windows.Forms.Button();
			this.m_buHdtOn = new System.Windows.Forms.Button();
			this.m_laPollingTime = new System.Windows.Forms.Label();
			this.m_laPollingLabel = new System.Windows.Forms.Label();
			this.m_tiPollTimer = new System.Windows.Forms.Timer(this.components);
			this.m_gbPollingGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_gbPollingGroup
			// 
			this.m_gbPollingGroup.Anchor = (AnchorStyles) (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.m_gbPollingGroup.Controls.Add(this.m_buCancel);
			this.m_gbPollingGroup.Controls.Add(this.m_buAssertDBReq);
			this.m_gbPollingGroup.Controls.Add(this.m_buHdtOn);
			this.m_gbPollingGroup.Controls.Add(this.m_laPollingTime);
			this.m_gbPollingGroup.Controls.Add(this.m_laPollingLabel);
			this.m_gbPollingGroup.Location = new System.Drawing.Point(8, 8);
			this.m_gbPollingGroup.Name = "m_gbPollingGroup";
			this.m_gbPollingGroup.Size = new System.Drawing.Size(232, 104);
			this.m_gbPollingGroup.TabIndex = 0;
			this.m_gbPollingGroup.TabStop = false;
			// 
			// m_buCancel
			// 
			this.m_buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_buCancel.Location = new System.Drawing.Point(88, 64);
			this.m_buCancel.Name = "m_buCancel";
			this.m_buCancel.TabIndex = 4;
			this.m_buCancel.Text = "Cancel";
			this.m_buCancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// m_buAssertDBReq
			// 
			this.m_buAssertDBReq.Location = new System.Drawing.Point(168, 64);
			this.m_buAssertDBReq.Name = "m_buAssertDBReq";
			this.m_buAssertDBReq.Size = new System.Drawing.Size(88, 23);
			this.m_buAssertDBReq.TabIndex = 3;
			this.m_buAssertDBReq.Text = "Assert DBReq";
			this.m_buAssertDBReq.Visible = false;
			this.m_buAssertDBReq.Click += new System.EventHandler(this.AssertDBReq_Click);
			// 
			// m_buHdtOn
			// 
			this.m_buHdtOn.Location = new System.Drawing.Point(8, 64);
			this.m_buHdtOn.Name = "m_buHdtOn";
			this.m_buHdtOn.TabIndex = 2;
			this.m_buHdtOn.Text = "HDT On";
			this.m_buHdtOn.Click += new System.EventHandler(this.HdtOn_Click);
			// 
			// m_laPollingTime
			// 
			this.m_laPollingTime.Location = new System.Drawing.Point(88, 24);
			this.m_laPollingTime.Name = "m_laPollingTime";
			this.m_laPollingTime.Size = new System.Drawing.Size(128, 23);
			this.m_laPollingTime.TabIndex = 1;
			this.m_laPollingTime.Text = "0 seconds";
			// 
			// m_laPollingLabel
			// 
			this.m_laPollingLabel.Location = new System.Drawing.Point(16, 24);
			this.m_laPollingLabel.Name = "m_laPollingLabel";
			this.m_laPollingLabel.Size = new System.Drawing.Size(72, 16);
			this.m_laPollingLabel.TabIndex = 0;
			this.m_laPollingLabel.Text = "Polling Time:";
			// 
			// m_tiPollTimer
			// 
			this.m_tiPollTimer.Interval = TIME_INTERVAL;
			this.m_tiPollTimer.Tick += new System.EventHandler(this.Timer_Tick);
			// 
			// FrmPollingDBRdy
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(248, 126);
			this.ControlBox = false;
			this.Controls.Add(this.m_gbPollingGroup);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmPollingDBRdy";
			this.ShowInTaskbar = false;
			this.Text = "Polling DBRdy";
			this.m_gbPollingGroup.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		public FrmPollingDBRdy()
		{
			InitializeComponent();

			m_buAssertDBReq.Visible = false;
			m_tiPollTimer.Interval = TIME_INTERVAL;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Overriding the Show function 
		/// </summary>
		public new void Show()
		{
			// Hides Form.Show, so a caller holding this type gets a blocking poll instead of a
			// modeless window; the outcome is read from PollingDialogResult.
			StartPolling();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the modal result of the last polling.
		/// </summary>
		public DialogResult PollingDialogResult
		{
			get
			{
				return m_modalResult;
			}
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Start Polling. Resets the Modal Result to OK
		/// </summary>
		/// <returns>The modal result. OK or Cancel.</returns>
		public DialogResult StartPolling()
		{
			// Reset the modal result.
			m_modalResult = System.Windows.Forms.DialogResult.OK;

			if( JTagOperation.IsDBReadyAssertedAll() == false )
			{

				Init();
				m_tiPollTimer.Start();

				// Blocks until the form closes; the timer is stopped afterwards so that it does
				// not keep running once the dialog is gone.
				ShowDialog();
				m_tiPollTimer.Stop();
			}
			return m_modalResult;
		}
		#endregion

		#region Private Methods
		protected void Init()
		{
			this.m_elapsedTime = 0;
			this.m_exitFlag = false;
			this.m_laPollingTime.Text = "0 seconds";
			this.m_buHdtOn.Enabled = true;

			m_tiPollTimer.Stop();
			m_tiPollTimer.Enabled = false;
		}

		protected void Timer_Tick(object sender, System.EventArgs e)
		{
			int seconds = 0;
			int minutes = 0;
			string strTime;

			// Stopping first keeps a slow JTAG check from overlapping the next tick; the timer is
			// re-enabled only on the still-waiting path.
			m_tiPollTimer.Stop();

			if(m_exitFlag == false)
			{
				if(JTagOperation.IsDBReadyAssertedAll())
				{
					this.Close();
				}
				else
				{
					m_elapsedTime++;

					if(m_elapsedTime >= 60 )
					{
						// For example, 125 ticks gives "2 minutes 5 seconds".
						seconds = m_elapsedTime % 60;
						minutes = m_elapsedTime / 60;

						strTime = minutes.ToString() + " minutes " + seconds.ToString() + " seconds";
					}
					else
					{
						strTime = m_elapsedTime.ToString() + " seconds";
					}
					m_laPollingTime.Text = strTime;

					m_tiPollTimer.Enabled = true;
				}
			}
		}

		#region HDT On button related
		protected void HdtOn_Click(object sender, System.EventArgs e)
		{
			this.m_buHdtOn.Enabled = false;
			JTagOperation.EnterHDTDebugModeAll();
			m_exitFlag = true;
			// m_modalResult stays OK here, so callers treat entering HDT mode as a successful
			// poll.
			this.Close();
		}
		#endregion

		#region Cancel button related.
		protected void Cancel_Click(object sender, System.EventArgs e)
		{
			m_exitFlag = true;
			// The button's DialogResult of Cancel closes the modal form on this click; this
			// handler only records the result for StartPolling.
			m_modalResult = System.Windows.Forms.DialogResult.Cancel;
		}
		#endregion

		#region Assert DB Required button related
		protected void AssertDBReq_Click(object sender, System.EventArgs e)
		{
			this.m_buAssertDBReq.Enabled = false;

			JTagOperation.AssertDBReqAll(true);
		}
		#endregion
		#endregion

		#region Public Properties
		public bool ShowCancel
		{
			set
			{
				this.m_buCancel.Visible = value;
			}
		}
		#endregion
	}
}
