using System;

namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
	/// <summary>
	/// Summary description for ProgressController.
	/// </summary>
	public class SmartProgressController
	{
		protected FrmSmartProgressBar m_progressForm = null;
		protected WorkDelegate m_workMethod = null;
		protected CancelDelegate m_cancelMethod = null;
		protected ProgressEventArgs m_eventArgs;
		protected bool m_working = false;
		protected int m_totalWork = 0;
		protected int m_workIncrement = 0;
		protected int m_iSegmentCount = -1;
		protected int m_iSegmentSize = 0;
		protected DateTime m_tLastTime;
		protected TimeSpan m_tPrevTimeSpan;
		object m_tag;
		bool m_forceToMax = false;

		public SmartProgressController( int totalOverallWork, int workIncrement, LANLETRA.HDT.HDTLib.SmartProgressBar.WorkDelegate workMethod,
			LANLETRA.HDT.HDTLib.SmartProgressBar.CancelDelegate cancelMethod )
		{
			m_workMethod = workMethod;
			m_cancelMethod = cancelMethod;

			m_totalWork = totalOverallWork;
			m_workIncrement = workIncrement;
			m_eventArgs = new ProgressEventArgs( m_totalWork );
			m_progressForm = new FrmSmartProgressBar( this );
		}

		public int SegmentCount
		{
			set
			{
				m_iSegmentCount = value;
			}
		}

		public bool CancelButtonEnabled
		{
			set
			{
				m_progressForm.EnableCancelButton( value );
			}
		}

		public string ProgressTitle
		{
			set
			{
				m_progressForm.Text = value;
			}
		}

		public object Tag
		{
			set
			{
				m_tag = value;
			}
		}

		public bool WorkCancelled
		{
			get
			{
				return m_eventArgs.WorkIsCancelled;
			}
		}

		public bool ForceToMax
		{
			set
			{
				m_forceToMax = value;
			}
		}

		public void StartProgress()
		{
			// do not allow the work to be performed unless
			//	-	we are not already working
			//	-	the progress is properly initialized
			//			(total work and our work method were set properly)
			if ( !m_working && InitProgress() )
			{
				m_progressForm.ShowDialog();
			}
		}

		/// <summary>
		/// Performes the initialization processing to prepair the
		///	progress bar for its call to update the work
		/// </summary>
		protected bool InitProgress()
		{
			bool success = false;

			if ( m_totalWork > 0 )
			{
				// Without a SegmentCount the work is split into 10 segments; SegmentCount must be
				// nonzero, or the division that follows throws.
				if ( m_iSegmentCount == -1 )
				{
					m_iSegmentCount = 10;
				}
				// Example: 1000 units of total work in 10 segments gives a segment size of 100.
				m_iSegmentSize = m_totalWork / m_iSegmentCount;

				// An increment larger than half a segment would fill the segment bar in one or two
				// steps, so the segment is widened to four increments, capped at the total work.
				// Example: total 10, increment 3 gives 30, which is capped to 10.
				if ( m_workIncrement > m_iSegmentSize * 0.5 )
				{
					m_iSegmentSize = m_workIncrement * 4;
					if ( m_iSegmentSize > m_totalWork )
					{
						m_iSegmentSize = m_totalWork;
					}
				}
				// The form's segment bar always runs 0..100; UpdateSegment scales into that range
				// itself.
				m_progressForm.SetSegmentSize( 100 );

				// StartUpdate loops only while this flag is set, and EndProgress clears it.
				m_working = true;
				m_eventArgs.WorkIncrement = m_workIncrement;
				m_eventArgs.m_tag = m_tag;
				m_tLastTime = DateTime.Now;
				success = true;
			}
			return success;
		}

		public void StartUpdate()
		{
			while ( m_working )
			{
				// Runs on the UI thread; each pass pumps messages, so the dialog stays responsive
				// and Cancel can be clicked.
				DoProgressUpdate( m_eventArgs );
			}
		}
		/// <summary>
		/// Asks the SPB form to make the progress and manages the
		///		instatiation of our Work Method (Delegate)
		/// </summary>
		/// <param name="e"></param>
		protected virtual void DoProgressUpdate( ProgressEventArgs e )
		{
			try
			{
				System.Windows.Forms.Application.DoEvents();
				m_workMethod.Invoke( e );
				// Completed work advances by WorkIncrement after each call. The work method may
				// change WorkIncrement on the args, and the new value applies to this step.
				e.OverallCompletedWork += e.WorkIncrement;
				if (e.OverallCompletedWork >= e.TotalWork)
				{
					m_progressForm.OverallVal = m_progressForm.OverallMax;
					System.Windows.Forms.Application.DoEvents();
					e.WorkIsDone = true;
				}

				if( e.WorkIsDone || e.WorkIsCancelled )
				{
					EndProgress();
				}
				else
				{
					// Float math keeps the percentage from truncating to zero. Example: 3 of 40
					// gives 7.
					int ot = (int)(((float)e.OverallCompletedWork/(float)m_totalWork)*100);
					m_progressForm.OverallVal = ot;
					UpdateSegment( e );
					m_progressForm.RemainingTime = UpdateRemainingTime( ref m_tLastTime, System.DateTime.Now );
				}
			}
			catch( Exception ex )
			{
				// Any failure in the work method ends the run as done and closes the dialog, so
				// the modal loop cannot hang.
				m_eventArgs.WorkIsDone = true;
				LANLETRA.HDT.Functions.Logger.log.Error("Exception in SPB",ex);
				EndProgress();
			}
		}

		protected bool UpdateSegment( ProgressEventArgs e )
		{
			if ( e != null && m_progressForm.SegmentMax != 0 && m_iSegmentSize != 0 )
			{
				// The position inside the current segment. An exact multiple above zero shows a
				// full segment bar, not an empty one.
				uint modResult = ( (uint)e.OverallCompletedWork ) % ( (uint)m_iSegmentSize );
				if ( modResult == 0 && e.OverallCompletedWork > 0)
				{
					m_progressForm.SegmentVal = m_progressForm.SegmentMax;
				}
				else
				{
					// Example: position 25 in a segment of 100 gives 25 on the 0..100 bar.
					m_progressForm.SegmentVal = (int)((float)modResult*100 / m_iSegmentSize);
				}
				return true;
			}
			return false;
		}

		protected string UpdateRemainingTime( ref DateTime last, DateTime current )
		{
			string strTime = "";

			// Every time there is a MS change in time, reestimate our remaining time.  
			//
			// Since we do not know how long the next operation will take, we just have to
			//	assume it will take the same amount of time as the operation that we have just
			//	been through.... well, sort of.
			if ( ( current.Ticks /10000 ) > ( last.Ticks / 10000 ) )
			{
				TimeSpan tCurrentTime = current.Subtract( last );
				// calculate remaining time by taking how long it took to get this far:
				// ---> then finding how much time
				//		is needed for the remaining percentage
				long tRemaining = (long)( tCurrentTime.Ticks * ( m_progressForm.GetRemainingOverall() / ( m_workIncrement  )* m_totalWork ) );
				tCurrentTime = new TimeSpan( tRemaining );
				// The shown estimate only goes down; a larger new estimate is ignored, so the
				// displayed time does not jump upward.
				if ( m_tPrevTimeSpan.Ticks == 0 || tCurrentTime.Ticks / 10000 < m_tPrevTimeSpan.Ticks / 10000 )
				{
					m_tPrevTimeSpan = tCurrentTime;
				}

				strTime = m_tPrevTimeSpan.Days.ToString() + " days " + m_tPrevTimeSpan.Hours.ToString() + " hours " +
					m_tPrevTimeSpan.Minutes.ToString() + " minutes " + m_tPrevTimeSpan.Seconds.ToString()  + " seconds";
			}

			// Each call measures from the previous update, not from the start.
			last = current;
			return strTime;
		}


		protected void EndProgress()
		{
			m_working = false;
			// When forcing to full fails to complete immediately, a one-second pause lets the user
			// see the full bar before the close.
			if ( m_forceToMax && !m_progressForm.SetOverallProgressToMax() )
			{
				System.Threading.Thread.Sleep( 1000 );
			}
			m_progressForm.Close();
		}

        public void CancelProgress(int overallPercent)
        {
            m_eventArgs.WorkIsCancelled = true;

            // The percent is only used when it lies in 0..OverallMax; otherwise completed work is
            // left as it was.
            if (overallPercent >= 0 && overallPercent <= m_progressForm.OverallMax)
            {
                // Example: 50 percent of 200 units gives 100 completed.
                m_eventArgs.OverallCompletedWork = (int)((((float)overallPercent) / 100) * m_totalWork);
            }

            if (m_cancelMethod != null)
            {
                m_cancelMethod.Invoke(m_eventArgs);
            }
        }
	}
}
