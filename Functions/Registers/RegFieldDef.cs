/*
 * Holds process-wide field-definition lists for registers as public static ArrayList fields, with
 * no methods of its own. Some lists are created empty when the class is first used. The others
 * stay null until code elsewhere assigns them, so readers must check them before enumerating.
 * Entries are stored as object, so they are cast when read.
 */
namespace LANLETRA.HDT.Functions.Registers
{
	public class RegFieldDef
	{
		#region SRR Register Field Definitions --------------------------------------

		/// <summary>
		/// SRDR7, SRDR6 and rFlags start null; enumerating one before it is assigned throws
		/// NullReferenceException.
		/// </summary>
		public static System.Collections.ArrayList SRDR7;
		public static System.Collections.ArrayList SRDR6;
		public static System.Collections.ArrayList rFlags;
		#endregion SRR Registers ----------------------------------------------------

		#region MSR Register Field Definitions --------------------------------------
		public static System.Collections.ArrayList DebugCtlMSR;
		public static System.Collections.ArrayList DebugCtlMSR2;
		/// <summary>
		/// These three lists exist from type initialization, so they can be enumerated at once,
		/// even while still empty.
		/// </summary>
		public static System.Collections.ArrayList SYS_CFG = new System.Collections.ArrayList();
		public static System.Collections.ArrayList SMM_Mask = new System.Collections.ArrayList();
		public static System.Collections.ArrayList DebugStatusMSR = new System.Collections.ArrayList();
		/// <summary>
		/// MCodeCTL through BHTraceCTL start null, like the lists above; the trailing comments give
		/// another name for two of them.
		/// </summary>
		public static System.Collections.ArrayList MCodeCTL;
		public static System.Collections.ArrayList HDT_CFG;
		public static System.Collections.ArrayList EXCP_BP_CTL; // FS1_COR_DBG_CTL_0
		public static System.Collections.ArrayList BHTraceCTL; // FS1_COR_DBG_CTL_2
		#endregion MSR Registers ----------------------------------------------------

		#region SRDR Register Field Definitions --------------------------------------
		public static System.Collections.ArrayList SRCR4;
		public static System.Collections.ArrayList NB_CFG;
		#endregion SRDR Registers ---------------------------------------------------

		public static System.Collections.ArrayList CR0	= new System.Collections.ArrayList();
		public static System.Collections.ArrayList CpuIdExtFeatures	= new System.Collections.ArrayList();
		public static System.Collections.ArrayList MTRRDefType 	= new System.Collections.ArrayList();
		public static System.Collections.ArrayList IORRMask	= new System.Collections.ArrayList();
		public static System.Collections.ArrayList MTRRPhysMask	= new System.Collections.ArrayList();
		public static System.Collections.ArrayList ApicBase	= new System.Collections.ArrayList();
		public static System.Collections.ArrayList PAT	= new System.Collections.ArrayList();
		public static System.Collections.ArrayList CSAttr	= new System.Collections.ArrayList();
		public static System.Collections.ArrayList EFER	= new System.Collections.ArrayList();

		/// <summary>
		/// PerfEvtSel, unlike the lists just above it, starts null.
		/// </summary>
		public static System.Collections.ArrayList PerfEvtSel;

	}
}
