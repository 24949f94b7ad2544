using System;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.JTAG
{
	/// <summary>
	/// Event arguments that carry the core a JTAG operation applies to, or null when it covers all
	/// cores of a multi-core platform.
	/// </summary>
	public	class JTagArgs : System.EventArgs
	{
		LANLETRA.HDT.Functions.PCB.Core m_core = null;
		/// <summary>
		/// Use this constructor when the core is not known
		/// </summary>
		/// <param name="mask"></param>
		public JTagArgs(UInt64 mask)
		{
			// The core is looked up only for a single-node, single-core platform or for a mask
			// other than AllCPUs; otherwise Core stays null because no single core matches.
			if ((LANLETRA.HDT.Functions.PCB.Platform.Current.Count < 2) && (LANLETRA.HDT.Functions.PCB.Platform.Current[0].Count < 2) || (mask != JTagLib.Current.AllCPUs))
			{
				m_core = LANLETRA.HDT.Functions.PCB.Platform.Current.GetCore(mask);
			}
		}
		/// <summary>
		/// Use this constructor when the core is known
		/// </summary>
		/// <param name="core"></param>
		public JTagArgs(LANLETRA.HDT.Functions.PCB.Core core)
		{
			m_core = core;
		}

		public LANLETRA.HDT.Functions.PCB.Core Core
		{
			get { return m_core;}
		}
	}

	/// <summary>
	/// a class with all static methods that use the JTagLibrary functions
	/// </summary>
	public class JTagOperation
	{
		//=====	Member Variables and Properties
		
		static bool	m_debugCtlMSR_LBR1 = false;
		static bool m_resetBPStatus = false;
		static bool	m_disableBISTFlag = false;
		static bool m_rFlagsTF = false;

		/// <summary>
		/// Handlers registered through AddDBReadyChangedDelegateToEnd, kept so they can be moved
		/// behind other subscribers before each notification.
		/// </summary>
		static ArrayList m_DBReadyChangedDelegates = new ArrayList();
		/// <summary>
		/// Set when DBREQ is asserted for all CPUs and cleared after any MiscFunction call that
		/// completes without a JTAG exception.
		/// </summary>
		static bool m_dbReqAsserted = false;

		//=====	Delegates
		public delegate void JTagOperationDelegate(DBReadyState state);
		private static JTagOperationDelegate DBReadyAsserted;
		public static event JTagOperationDelegate OnDBReadyAssertedAll
		{
			add{DBReadyAsserted += value;}
			remove{DBReadyAsserted -= value;}
		}

		public	delegate void	DebugCtlMSR_LBR1Delegate(bool DebugCtlMSR_LBR1State);
		private	static DebugCtlMSR_LBR1Delegate			DebugCtlMSR_LBR1Event;
		public	static event DebugCtlMSR_LBR1Delegate	OnDebugCtlMSR_LBR1Changed
		{
			add { DebugCtlMSR_LBR1Event += value; }
			remove{ DebugCtlMSR_LBR1Event -= value; } 
		}

		//=====	Member Functions

		public static bool MiscFunction(UInt64 cpuMask, MISC_FUNCTION subFunction)
		{
			bool returnValue = false;
			try
			{
				// Only test for Resume function.
				// Don't forget to add Resume types if they are added to MISC_FUNCTION enum type.
				if (
					subFunction == MISC_FUNCTION.RESUME	||
					subFunction == MISC_FUNCTION.RESUME_IP	||
					subFunction == MISC_FUNCTION.RESUME_RESET ||
					subFunction == MISC_FUNCTION.RESUME_INIT ||
					subFunction == MISC_FUNCTION.RESUME_SMI ||
					subFunction == MISC_FUNCTION.RESUME_RSM)
				{
					// Resume settings are applied only when every core reports DBReady; with any
					// core not ready the resume request is not sent at all.
					if (IsDBReadyAssertedAll())
					{
						// Settings are cleared before the per-core loop so that only the flags
						// chosen for this resume are applied.
						JTagLib.Current.ClearJTagSettings();
						foreach (LANLETRA.HDT.Functions.PCB.Node node in Platform.Current.NodeList)
							foreach (LANLETRA.HDT.Functions.PCB.Core core in node.Cores)
							{
								if (m_debugCtlMSR_LBR1)
								{
									Registers.Register.SetBits(core.DebugCtlMSR, 1);
								}
								if (m_resetBPStatus)
								{
									core.Breakpoints.ResetBPStatus();
								}
								if (m_rFlagsTF)
								{
									core.SetRFlagsTF();
								}
								// Software breakpoints are placed on every core before the resume
								// command is issued.
								Breakpoints.BreakpointList.SetSWBreakpoints(core);
							}
						// Single-step is issued before the resume command, so the trap flag set on
						// each core above takes effect on that resume.
						if (m_rFlagsTF)
						{
							JTagLib.Current.HDT_Misc(cpuMask, MISC_FUNCTION.SINGLE_STEP);
						}
						JTagLib.Current.HDT_Misc(cpuMask, subFunction);
					}
				}
				else
				{
					JTagLib.Current.HDT_Misc(cpuMask, subFunction);
				}

				// Reached for non-resume functions and for a skipped resume alike, so the all-core
				// DBREQ flag is dropped even when nothing was resumed.
				m_dbReqAsserted = false;
				returnValue = true;
			}
			catch(JTagLibException exception)
			{				
				Console.WriteLine(exception.ToString());
			}
			return returnValue;
		}

		/// <summary>
		/// On a JTAG failure the core keeps its previously cached DBReady state, which is then
		/// returned.
		/// </summary>
		private static bool IsDBReadyAsserted(LANLETRA.HDT.Functions.PCB.Core core)
		{
			try 
			{
				core.SetDBReadyState(JTagLib.Current.GetDBReadyState(core.CoreMask));
			}
			catch(JTagLibException exception)
			{				
				Console.WriteLine(exception.ToString());
			}
			return core.DBReadyState;
		}

		public static bool IsDBReadyAssertedAll()
		{
			return IsDBReadyAssertedAll(false);
		}

		/// <summary>
		/// Polls every core, reports MIXED, ALL_LOW or ALL_HIGH to subscribers only when some
		/// core's state changed or the caller says it did, and returns whether the cores are
		/// treated as ready.
		/// </summary>
		public static bool IsDBReadyAssertedAll(bool dbReadyHasChanged)
		{
			bool startFlag = true;
			bool mixedFlag = false;
			bool isDBReadyAsserted = false;
			bool dbrRedayStatusChanged = dbReadyHasChanged;
			bool prevDBReadyState;

			foreach (LANLETRA.HDT.Functions.PCB.Node node in Platform.Current.NodeList)
				foreach (LANLETRA.HDT.Functions.PCB.Core core in node.Cores)
				{
					prevDBReadyState = core.DBReadyState;

					// The first core sets the reference state; any later core that differs marks
					// the set as mixed.
					if (startFlag)
					{
						isDBReadyAsserted = IsDBReadyAsserted(core);
						startFlag = false; 
					}
					else if(isDBReadyAsserted != IsDBReadyAsserted(core))
					{
						mixedFlag = true;
					}
					if (prevDBReadyState != core.DBReadyState)
					{
						dbrRedayStatusChanged = true;
					}

				}

			DBReadyState dbrVal = DBReadyState.MIXED;
			if (mixedFlag)
			{
				// A mixed set counts as asserted, so callers go on as if the cores were in debug
				// mode and the TF reset below still runs.
				isDBReadyAsserted = true;
				Logger.log.Error("DBReady Status not equal for all Cores");
				dbrVal = DBReadyState.MIXED;
			}
			else
			{
				if (isDBReadyAsserted == false)
				{
					dbrVal = DBReadyState.ALL_LOW;
				}
				else
				{
					dbrVal = DBReadyState.ALL_HIGH;
				}
			}
			if (dbrRedayStatusChanged)
			{
				// BIST is disabled again each time the cores are seen leaving debug mode, if that
				// option is on.
				if (!isDBReadyAsserted)
				{
					if (m_disableBISTFlag == true) 
					{
						DisableBIST(); 
					}
				}
				if (isDBReadyAsserted)
				{
					// The trap flag set for single-step is cleared once the cores are back in
					// debug mode.
					if (m_rFlagsTF == true)
					{
						foreach (LANLETRA.HDT.Functions.PCB.Node node in Platform.Current.NodeList)
						{
							foreach (LANLETRA.HDT.Functions.PCB.Core core in node.Cores)
							{
								core.ResetRFlagsTF();
							}
						}
					}
				}
				if (DBReadyAsserted != null)
				{
					// Check if the delegate has been added multiple time.
					//		 So I move each delegate to the end that shouldn't important in most case.
					//		 If it has the side effect or too inefficient. We have to find and fix
					//		 the bug that cause this problem.
					foreach (JTagOperationDelegate nextDel in m_DBReadyChangedDelegates)
					{
						DBReadyAsserted -= nextDel;
						DBReadyAsserted += nextDel;	// Move the delegate to the end !
					}
					DBReadyAsserted(dbrVal);
				}
			}
			return isDBReadyAsserted;

		}


		/// <summary>
		/// Adds a handler that is kept behind all other DBReady subscribers on every notification.
		/// </summary>
		public static void AddDBReadyChangedDelegateToEnd(JTagOperationDelegate d)
		{
			m_DBReadyChangedDelegates.Add(d);
			DBReadyAsserted += d;	
		}

		public static void RemoveDBReadyChangedDelegate(JTagOperationDelegate d)
		{
			m_DBReadyChangedDelegates.Remove(d);
			DBReadyAsserted -= d;
		}


		public static bool EnterHDTDebugMode(UInt64 cpuMask)
		{
			bool returnValue = false;
			try 
			{ 
				JTagLib.Current.EnterHDTMode(cpuMask);	// Asserted DBREQ for specific cores.
				// The mask has to match a single core for GetCore to find one.
				returnValue = IsDBReadyAsserted(Platform.Current.GetCore(cpuMask));	// Return whether specific core is in Debug Mode.
			}
			catch(JTagLibException exception)
			{				
				Console.WriteLine(exception.ToString());
				returnValue = false;
			}
			return returnValue;
		}

		public static bool EnterHDTDebugModeAll()
		{
			try	
			{ 
				JTagLib.Current.EnterHDTMode(JTagLib.Current.AllCPUs);
				m_dbReqAsserted = true;
			}
			catch(JTagLibException exception)
			{				
				Console.WriteLine(exception.ToString());
			}
			// Readiness is polled even when entering debug mode threw, so the result reflects the
			// cores' actual state.
			return IsDBReadyAssertedAll();	
 	
		}

		public static bool AssertDBReq(UInt64 cpuMask, bool assert)
		{
			bool returnValue = false;
			try 
			{ 
				// This cpuMask will be SingleCore or NeighborCore.
				//		 So you shouldn't use GetDBReqAsserted() to test
				//		 IsDBReadyAssertedAll()
				JTagLib.Current.AssertDBReq(cpuMask, assert);
				// Deasserting returns true without polling; only an assert checks that the core
				// went into debug mode.
				returnValue = (assert) ? IsDBReadyAsserted(Platform.Current.GetCore(cpuMask)) : true;

			}
			catch(JTagLibException exception)
			{				
				Console.WriteLine(exception.ToString());
			}
			return returnValue;
		}

		public static bool AssertDBReqAll(bool assert)
		{
			bool returnValue = false;
			try
			{ 
				JTagLib.Current.AssertDBReq(JTagLib.Current.AllCPUs, assert);
			}
			catch(JTagLibException exception)
			{				
				Console.WriteLine(exception.ToString());
			}
			if(assert)
			{
				returnValue = IsDBReadyAssertedAll();
				m_dbReqAsserted = true;
			}
			// Deasserting always reports success, even when the JTAG call failed.
			if(!assert)
				{ 
					return true;
				}
			return returnValue;
		}
		/// <summary>
		/// GetDBReqAsserted(UInt64) returns the Asserted status
		///			for one or more cores
		/// </summary>
		/// <param name="cpuMask">is the core mask</param>
		/// <returns>true/false</returns>
		public static bool GetDBReqAsserted(UInt64 cpuMask)
		{
			bool returnValue = false;
			try
			{ 
				returnValue = JTagLib.Current.GetDBReqAsserted(cpuMask);
			}
			catch(JTagLibException exception)
			{				
				Console.WriteLine(exception.ToString());
			}
			return returnValue;
		}

		internal static bool DBReqAsserted
		{
			get { return m_dbReqAsserted; }
		}

		public static	bool	ResetTAP()
		{
			bool	retVal = false;
			try
			{
				JTagLib.Current.JTAG_ResetTAP();
				if (m_disableBISTFlag == true) { DisableBIST(); }
				retVal = true;
			}
			catch(JTagLibException exception)
			{				
				Console.WriteLine(exception.ToString());
			}
			return retVal;
		}

		public static	int GetFirstDBRdyNode()
		{
			// int.MaxValue is returned when the query fails.
			int	retVal	=	int.MaxValue;
			try
			{
				retVal = JTagLib.Current.HDT_FirstDBRdyNode();
			}
			catch(JTagLibException exception)
			{				
				Console.WriteLine(exception.ToString());
			}
			return retVal;
		}
		// ==========================================
		// To enable/disable DebugCtlMSR LBR1 bit set.

		/// <summary>
		/// Contain whether the HDT sets the LBR1 bit in the DbgCtlMSR or not
		/// </summary>
		public static	bool	DebugCtlMSR_LBR1
		{
			get
			{
				return m_debugCtlMSR_LBR1;
			}
			// Subscribers are notified on every set, even when the value is unchanged.
			set
			{
				m_debugCtlMSR_LBR1 = value;
				if(DebugCtlMSR_LBR1Event != null)
				{
					DebugCtlMSR_LBR1Event(m_debugCtlMSR_LBR1);
				}
			}
			
		}
	
		public static bool ResetBPStatus
		{
			set
			{
				m_resetBPStatus = value;
			}
		}

		public static	bool	DisableBISTFlag
		{
			set
			{
				m_disableBISTFlag = value;
			}
		}

		public static bool RFlagsTF
		{
			set
			{
				m_rFlagsTF = value;
			}
		}

		/// <summary>
		/// Sets bit 0 of a TAP register on every core of every node; on multi-core nodes each core
		/// is first chosen through the core-select register by its index.
		/// </summary>
		private static void DisableBIST()
		{
			uint	dcCntlMaskBITS = 0x00000001;
			byte	regAddrLO = 0x10;
			byte	regAddrHI = 0x1C;
			byte[]	regValueBITS = new byte[4];
			
			foreach (LANLETRA.HDT.Functions.PCB.Node node in Platform.Current.NodeList)
			{
				// set the register address according to the Rev of the processor
				if (node.RevKey >= 80400)
				{
					regAddrHI = 0x1D; 
				}
				
				byte coreNum = 0;
				foreach (LANLETRA.HDT.Functions.PCB.Core core in node.Cores)
				{
				// select core (for dual core parts)
					if (node.Cores.Count > 1)
					{
						byte coreRegAddr = 0x11;
						byte coreRegLen  = 0x15;	// -- ! EnableWholeReg
						byte[] DRBits = new byte[2];
						JTagLib.Current.TAPCommand(core.CoreMask, coreRegAddr, DRBits, coreRegLen, false);
						UInt16 u16DRData = 0;
						u16DRData = BitConverter.ToUInt16(DRBits, 0);
						// The core index is ORed in at bit 6; bits already set there are kept.
						u16DRData |=(UInt16)(coreNum <</*Set bit 6:  (N) AccessNCore is set to 0 to indicate the access is destined for that core:*/ 6);
						DRBits	  = BitConverter.GetBytes((UInt16)u16DRData);
						JTagLib.Current.TAPCommand(core.CoreMask, coreRegAddr, DRBits, coreRegLen, false);
					}	// end select core (for dual core parts)

				// read register 10h or 1Ch
					JTagLib.Current.TAPCommand(core.CoreMask, regAddrLO, regValueBITS, regAddrHI, false);

				// BITS: LDTSTOP       Set bit 0:  (LDTSTOP) Stop Clocks to Buffers:
					uint	u32DRData= 0;
					u32DRData = BitConverter.ToUInt32(regValueBITS, 0);
					u32DRData |= dcCntlMaskBITS;

				// write back the modified register
					regValueBITS	= BitConverter.GetBytes((UInt32)u32DRData);
					JTagLib.Current.TAPCommand(core.CoreMask, regAddrLO, regValueBITS, regAddrHI , false);
					coreNum++;
				}
			}	// end for nodes
		}	// end DisableBIST



	}
}
