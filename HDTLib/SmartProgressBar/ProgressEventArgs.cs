/*
 * Carries progress state between a controller and its work method. The controller fills in the
 * total, the increment and the tag, while the work method reads them and sets WorkIsDone or
 * WorkIsCancelled. Setting OverallCompletedWork also recomputes RemainingWork.
 */
using System;


namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
	/// <summary>
	/// Summary description for ProgressEventArgs.
	/// </summary>
	public class ProgressEventArgs : EventArgs
	{
		// total work 
		
		private int     m_totalWork;
		bool    m_done = false;
		// amount work completed
		private int     m_workCompleted = 0;
		private int m_remainingWork = 0;

		private bool    m_workCancelled = false;

		private int		m_workIncrement = 0;

		/// <summary>
		/// Internal so the controller can assign it; outside code only reads it through Tag.
		/// </summary>
		internal object m_tag;
		

		public ProgressEventArgs( int total )
		{
			
			m_done = false;
			m_workCompleted = 0;
			m_totalWork = total;
			// Starts equal to the total; the controller's initialization overwrites it with its
			// own increment.
			m_workIncrement = total;
			m_remainingWork = total;
			m_workCancelled = false;
			
		}

		#region Properties

		public int RemainingWork
		{
			get
			{
				return m_remainingWork;
			}  
		}

		public int TotalWork
		{
			get
			{
				return m_totalWork;
			}
		}

		public int OverallCompletedWork
		{
			get
			{
				return m_workCompleted;
			}
			set
			{
				m_workCompleted = value;
				// No clamping: with a total of 10, setting 12 leaves RemainingWork at -2.
				m_remainingWork = m_totalWork - value;
			}
		}

		/// <summary>
		/// true if the work is done.
		/// </summary>
		public bool WorkIsDone
		{
			get
			{
				return m_done;
			}
			set
			{
				m_done = value;
			}
		}
		public bool WorkIsCancelled
		{
			get
			{
				return m_workCancelled;
			}
			set
			{
				m_workCancelled = value;
			}
		}

		public object Tag
		{
			get
			{
				return m_tag;
			}
		}

		public int WorkIncrement
		{
			get
			{
				return m_workIncrement;
			}
			set
			{
				m_workIncrement = value;
			}
		}

		#endregion
	}
}
