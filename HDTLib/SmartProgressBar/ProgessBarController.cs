/*
 * Drives a progress display for work of unknown length. Each pass calls the work method, and until
 * that method sets WorkIsDone or WorkIsCancelled, the segment bar steps 1, 2, … up to SegmentMax,
 * wraps back to 1 and refreshes the elapsed-time text.
 */
using System;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
    public class ProgessBarController : SmartProgressController
	{
		public ProgessBarController( SmartProgressBar.WorkDelegate featureMethod, SmartProgressBar.CancelDelegate cancelMethod) : base(10,1,featureMethod, cancelMethod)
		{
			m_progressForm = new FrmSmartProgressBar( this );
			m_progressForm.RedefineProgressBar();

			m_tLastTime = System.DateTime.Now;
		}

		public void ElapsedTime(System.DateTime m_lasttime)
		{
			DateTime Current = System.DateTime.Now;
			TimeSpan tCurrentTime = Current.Subtract(m_lasttime);
			long tRemaining = tCurrentTime.Ticks;
			tCurrentTime = new TimeSpan(tRemaining);
			((FrmSmartProgressBar)m_progressForm).ElapsedTime = "Elapsed Time :" + tCurrentTime.Minutes + " minutes " + tCurrentTime.Seconds + " seconds";
		}

		/// <summary>
		/// Unlike the base update, this never advances OverallCompletedWork, so only the work
		/// method's two flags end the loop.
		/// </summary>
		protected override void DoProgressUpdate(ProgressEventArgs e)
		{
			System.Windows.Forms.Application.DoEvents();
			m_workMethod.Invoke(e);

    		if(e.WorkIsDone || e.WorkIsCancelled)
	   		{
				EndProgress();
	   		}
	   		else
			{				
				int pc = m_progressForm.SegmentVal;

				if (pc == m_progressForm.SegmentMax)
				{
					pc = 1;
				}
				else
				{
					pc = pc + 1;
				}

				m_progressForm.SegmentVal = pc;
				// m_tLastTime is not reset here, so the shown time counts from when progress
				// started.
				ElapsedTime(m_tLastTime);
			}
		}
	}		
}
