/*
 * Collects string constants that name the fields of registers, grouped by comments and regions per
 * register: cache arrays, breakpoints, flags, configuration and control registers, memory-type and
 * APIC registers, performance event select, and NB_CFG trace settings. The class holds no state
 * and no methods. Any comparison against these ids uses the exact text, so spacing, case and
 * punctuation are part of each id. Because they are const, the compiler copies each value into
 * every assembly that references it, so a changed value reaches other assemblies only after they
 * are rebuilt.
 */
using System;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// All members are const, so they are read through the type name and an instance carries
	/// nothing.
	/// </summary>
	public class RegFieldIds
	{
		#region Cache Register Field IDs --------------------------------------
		/// <summary>
		/// Cache-array ids mix abbreviations such as "W" with words such as "WAY" and "ArrayID",
		/// and case is part of each value.
		/// </summary>
		public const string WRITE 									= "W";
		public const string Way										= "WAY";
		public const string ArrayID									= "ArrayID";

		/// <summary>
		/// SetParity ("SP") is a separate id from the state-parity ids "SP0" and "SP1" below, which
		/// differ from it only by a trailing digit.
		/// </summary>
		public const string SetParity 								= "SP";
		
		// Data Cache register field ids
		public const string DataCacheIndex 							= "Index";
		public const string Tag 									= "Tag";
		/// <summary>
		/// The constant named Parity holds "P"; the text "Parity" belongs to ExtraParityBit further
		/// down, so a constant's name and its value can point different ways.
		/// </summary>
		public const string Parity 									= "P";
		public const string StateParityForState32 					= "SP1";
		public const string StateParityForState10					= "SP0";
		/// <summary>
		/// DataCacheState has the same value, "State", as State below, so the two constants compare
		/// equal.
		/// </summary>
		public const string DataCacheState							= "State";
		
		/// <summary>
		/// CacheBankSelect and RedundantRowSelect both hold "Bank", so either constant yields the
		/// same id.
		/// </summary>
		public const string CacheBankSelect 						= "Bank";
		public const string ECCForData 								= "ECC";
		public const string ExtraParityBit							= "Parity";
		public const string Data									= "Data";
		public const string Repair 									= "R";
		public const string RedundantRowSelect 						= "Bank";
		public const string RedundantRowEnable 						= "En";
		public const string RedundantRow 							= "Row";
		public const string RedundantRowEmem 						= "Em";
				
		public const string TagParity 								= "TP";
		public const string ValidParity 							= "VP";
		public const string StateParity 							= "StP";
		/// <summary>
		/// Valid holds "V", while MTRRPhysMask_Valid further down spells out "Valid".
		/// </summary>
		public const string Valid 									= "V";
		public const string State 									= "State";
		public const string Writeable 								= "Writeable";
		public const string Wr 										= "Wr";
		public const string WB 										= "WB";
		public const string SMC 									= "SMC";
		public const string Writeback 								= "Writeback";
		public const string LRU 									= "LRU";
		public const string IxD 									= "IxD";
		/// <summary>
		/// WB_L2 contains a space, "WB L2", and is a different id from WB.
		/// </summary>
		public const string WB_L2 									= "WB L2";
		#endregion

		// Breakpoint register field ids
		public const string LocalExactEnabledBP0					= "L0";
		/// <summary>
		/// Numbered breakpoint ids follow a prefix-plus-index pattern for indexes 0 to 3: L and G
		/// for the enables, RW and LEN for transaction type and length, and B for detection. The
		/// spelled-out LocalExactEnabled and GlobalExactEnabled are separate ids, not aliases of
		/// these.
		/// </summary>
		public const string GlobalExactEnabledBP0					= "G0";
		public const string LocalExactEnabledBP1					= "L1";
		public const string GlobalExactEnabledBP1					= "G1";
		public const string LocalExactEnabledBP2					= "L2";
		public const string GlobalExactEnabledBP2					= "G2";
		public const string LocalExactEnabledBP3					= "L3";
		public const string GlobalExactEnabledBP3					= "G3";
		public const string LocalExactEnabled						= "Local Exact Enabled";
		public const string GlobalExactEnabled						= "Global Exact Enabled";
		public const string GeneralDetectEnabled					= "General Detect Enabled";
		public const string TransTypeBP0							= "RW0";
		public const string LengthBP0								= "LEN0";
		public const string TransTypeBP1							= "RW1";
		public const string LengthBP1								= "LEN1";
		public const string TransTypeBP2							= "RW2";
		public const string LengthBP2								= "LEN2";
		public const string TransTypeBP3							= "RW3";
		public const string LengthBP3								= "LEN3";
		public const string BP0Detect								= "B0";
		public const string BP1Detect								= "B1";
		public const string BP2Detect								= "B2";
		public const string BP3Detect								= "B3";
		/// <summary>
		/// BD, BS and BT are single ids with no index, unlike the B0 to B3 detect ids above them.
		/// </summary>
		public const string BPDbgRegAccDetect						= "BD";
		public const string BPSingleStep							= "BS";
		public const string BPTaskSwitch							= "BT";
		/// <summary>
		/// Flag ids are bare mnemonics without a register prefix; IOPrivlegeFlag is the only
		/// four-letter value among them.
		/// </summary>
		public const string CarryFlag                               = "CF";
		public const string ParityFlag                              = "PF";
		public const string AuxiliaryFlag                           = "AF";
		public const string ZeroFlag                                = "ZF";
		public const string SignFlag                                = "SF";
		public const string TrapFlag                                = "TF";
		public const string InterruptFlag                           = "IF";
		public const string DirectionFlag                           = "DF";
		public const string OverflowFlag                            = "OF";
		public const string IOPrivlegeFlag                          = "IOPL";
		public const string NestedTask                              = "NT";
		public const string ResumeFlag                              = "RF";
		public const string Virtual8086Mode                         = "VM";
		public const string AlignmentCheck                          = "AC";
		public const string VirtualInterruptFlag					= "VIF";
		public const string VirtualInterruptPending					= "VIP";
		public const string FLAGSIdFlag                             = "ID";

		public const string LastBranchRecord                        = "LBR";
		public const string BranchSingleStep                        = "BTF";

		/// <summary>
		/// PB0 to PB3 repeat the numbered pattern; from EnableStoreDataMatchBP on, ids are readable
		/// phrases whose punctuation, such as "!" and "#", is part of the value.
		/// </summary>
		public const string PerfPinControl0                         = "PB0";
		public const string PerfPinControl1                         = "PB1";
		public const string PerfPinControl2                         = "PB2";
		public const string PerfPinControl3                         = "PB3";
		public const string EnableStoreDataMatchBP					= "Data Match BPs";
		public const string Inst3DNow								= "3DNow! causes #DNA";
		public const string MMXInstCausesDNA						= "MMX causes #DNA";
		public const string x86InstCausesDNA						= "x86 causes #DNA";
		public const string SSEInstCausesDNA						= "SSE causes #DNA";
		public const string SignatureOnBPPins						= "Signature on BP";

		// SRCR12 fields
		public const string EnterHDTMode							= "Enter HDT Mode";
		public const string EnableExceptionBreakpointing			= "Enable Except BP";
		public const string ExceptionOrInterruptVector				= "Excpt/Int Vector";

		// HDT_CFG fields
		public const string EnterDebugEndWRMSR						= "Enter Debug end WRMSR";
		public const string EnterDebugEndCPUId						= "Enter Debug end CPUID";
		/// <summary>
		/// RedirectToHDT is the only HDT_CFG id whose value, "HDT_DBG", is a short token rather
		/// than a phrase, so searching for the constant's words will not find its text.
		/// </summary>
		public const string RedirectToHDT							= "HDT_DBG";
		public const string DisableSnoopsHDTMode					= "Disable Snoops in HDT";
		public const string EnableCondHDT							= "Enable Conditional HDT";
		public const string HDTTrueBranch							= "True Branch";
		public const string HDTFalseBranch							= "False Branch";
		public const string CondHDTCompRegAddr						= "Conditional HDT Compare Reg Address";

		// SRCR5 regs
		public const string MttrTom2En								= "MtrrTom2En";
		/// <summary>
		/// Constant names here spell Mttr while their values spell Mtrr; search for the value text
		/// when tracing where a field is used.
		/// </summary>
		public const string MttrVarDramEn							= "MtrrVarDramEn";
		public const string MttrFixDramModEn						= "MtrrFixDramModEn";
		public const string MttrFixDramEn							= "MtrrFixDramEn";
		public const string SysUcLockEn								= "SysUcLockEn";
		public const string ChxToDirtyDis							= "ChxToDirtyDis";
		public const string ClVicBlkEn								= "ClVicBlkEn";
		public const string SetDirtyEnO								= "SetDirtyEnO";
		public const string SetDirtyEnS								= "SetDirtyEnS";
		// SRCR4
		public const string SMMAValid								= "AVA";
		/// <summary>
		/// SRCR4 constant names pair A and T variants of each setting, followed by SMMMASKHL.
		/// </summary>
		public const string SMMTValid								= "TVA";
		public const string SMMAClose								= "ACL";
		public const string SMMTClose								= "TCL";
		public const string SMMAMTypeIoWC							= "AMI";
		public const string SMMTMTypeIoWC							= "TMI";
		public const string SMMAMTypeDRAM							= "LANLETRA";
		public const string SMMTMTypeDRAM							= "TMD";
		public const string SMMMASKHL								= "SMK";
			
		// MCode Control MSR
		public const string ExceptionBreakpointMatch				= "Excpt BP Match";
		public const string SystemManageModeActive					= "Sys Manage Mode Active";
		public const string BranchHistTraceBufOverflow				= "Brnch Hist Buf Ovrflw";

		/// <summary>
		/// CR0_PG and CR0_PE, like PAT_SUPPORT, keep the register prefix inside the value itself,
		/// unlike the prefixed constants that follow.
		/// </summary>
		public const string CR0_PG                                  = "CR0_PG";
		public const string CR0_PE                                  = "CR0_PE";

		public const string PAT_SUPPORT                             = "PAT_SUPPORT";

		/// <summary>
		/// From here on the prefix lives only in the constant name: MTRRDefType_En is just "E" and
		/// APICBase_Addr is "ApicBase", so the value alone does not say which register it belongs
		/// to.
		/// </summary>
		public const string MTRRDefType_En                          = "E";
		public const string MTRRDefType_FixEn                       = "FE";
		public const string MTRRDefType_DefMemType                  = "Type";

		public const string IORRMask_Mask                           = "Mask";
		/// <summary>
		/// IORRMask_Valid shares "V" with the cache id Valid, so which register it belongs to has
		/// to come from the context where the id is used.
		/// </summary>
		public const string IORRMask_Valid                          = "V";

		public const string MTRRPhysMask_PhysMask                   = "PhysMask";
		public const string MTRRPhysMask_Valid                      = "Valid";

		public const string APICBase_Addr                           = "ApicBase";
		public const string APICBase_ApicEn                         = "ApicEn";
		public const string APICBase_BSP                            = "BSP";

		public const string PAT_PA0                                 = "PA0";

		public const string CSAttr_L                                = "L";
		public const string CSAttr_D                                = "D";

		public const string EFER_LMA                                = "LMA";

		/// <summary>
		/// MessageGoesDRAM and MemoryTypeDescriptor have no group comment; like the trace ids that
		/// follow, their values are full phrases.
		/// </summary>
		public const string MessageGoesDRAM							= "Message Goes to DRAM";
		public const string MemoryTypeDescriptor					= "Memory Type Descriptor";

		/// <summary>
		/// Trace-control ids are long phrases, and any comparison against them must match every
		/// space and the exact wording, e.g. "Enable Debug Interrupt On Trace Buffer Overflow".
		/// </summary>
		public const string TraceEnable								= "Trace Enable";
		public const string EnableFullTraceAllBranches				= "Enable Full Trace Record";
		public const string UncondBranchIntoBitmap					= "Unconditional Branches Entered Into Bitmap";
		public const string EnableTimeStamp							= "Enable Time Stamp";
		public const string EnableDbgIntOnBufOvrflw					= "Enable Debug Interrupt On Trace Buffer Overflow";
		public const string EnablePrivlegeTrace						= "Enable Privilege Level Specific Trace";
		public const string TRNGFieldPrivledge						= "TRNG Field Privilege";
		public const string TraceSMICode							= "Trace SMI Code";
		public const string TraceOperationCtrl						= "Trace Operation Control";
		/// <summary>
		/// These long-form ids for individual control bits contain hyphens and slashes, such as
		/// "Virtual-8086 Mode Exts" and "Oper System FXSAVE/FXRSTOR Support".
		/// </summary>
		public const string VirtualModeExt                          = "Virtual-8086 Mode Exts";
		public const string ProtectedVirtualInt                     = "Protected-Mode Virtual Ints";
		public const string TimeStampDisable                        = "Time Stamp Disable";
		public const string DebugExt                                = "Debugging Exts";
		public const string PageSizeExts                            = "Page Size Exts";
		public const string PhysAddrExts                            = "Physical Addr Exts";
		public const string MachineCheckEn                          = "Machine Check Enable";
		public const string PageGlobalEn                            = "Page Global Enable";
		public const string PerfMonCntrEn                           = "Performance-Monitering Counter Enable";
		public const string OSSupport                               = "Oper System FXSAVE/FXRSTOR Support";
		public const string OSUnmaskedExc                           = "Oper System Unmasked Excpt";
		public const string DisMctToSriBypass						= "Disable MCT-SRI Bypass";
		public const string DisSriToMctBypass						= "Disable SRI-MCT Bypass";

		/// <summary>
		/// PerfEvtSel ids name whole fields and also each of the eight unit-mask bits, 0 to 7, so a
		/// bit can be referred to alone or through the whole "Event Qualification" field.
		/// </summary>
		public const string PerfEvtSel_EventMaskEnc                 = "Event Mask Unit Encoding";
		public const string PerfEvtSel_EventMask                    = "Unit and Event Selection";
		public const string PerfEvtSel_UnitMask                     = "Event Qualification";
		public const string PerfEvtSel_UnitMask0                    = "Unit Mask Bit 0";
		public const string PerfEvtSel_UnitMask1                    = "Unit Mask Bit 1";
		public const string PerfEvtSel_UnitMask2                    = "Unit Mask Bit 2";
		public const string PerfEvtSel_UnitMask3                    = "Unit Mask Bit 3";
		public const string PerfEvtSel_UnitMask4                    = "Unit Mask Bit 4";
		public const string PerfEvtSel_UnitMask5                    = "Unit Mask Bit 5";
		public const string PerfEvtSel_UnitMask6                    = "Unit Mask Bit 6";
		public const string PerfEvtSel_UnitMask7                    = "Unit Mask Bit 7";
		public const string PerfEvtSel_UserMode                     = "User Mode";
		public const string PerfEvtSel_OSMode                       = "Operating-Sys Mode";
		public const string PerfEvtSel_EdgeDetect                   = "Edge Detect";
		public const string PerfEvtSel_PinControl                   = "Pin Control";
		public const string PerfEvtSel_InterruptEnable              = "Enable APIC Interrupt";
		public const string PerfEvtSel_CounterEnable                = "Enable Counter";
		public const string PerfEvtSel_InvertMask                   = "Invert Counter Mask";
		public const string PerfEvtSel_CounterMask                  = "Counter Mask";

		// NB_CFG (NBCFG) fields
		public const string DramBase								= "TrcBufDramBase[39:24]";
		/// <summary>
		/// DramBase and DramLimit carry a bit range, "[39:24]", inside the value, and the brackets
		/// are part of the id.
		/// </summary>
		public const string DramLimit								= "TrcBufDramLimit[39:24]";
		public const string TCBMode									= "TcbModeEn";
		public const string TraceMode								= "TraceModeEn";
		public const string MpEnable								= "MpEnable";
		/// <summary>
		/// NcLDTEn0 and NcLDTEn1 are capitalized in the constant name but start with lower-case
		/// "nc" in the value.
		/// </summary>
		public const string NcLDTEn0								= "ncLDTEn0";
		public const string NcLDTEn1								= "ncLDTEn1";
		public const string cLDTEn0									= "cLDTEn0";
		public const string cLDTEn1									= "cLDTEn1";
		/// <summary>
		/// Strt, Stop and Trc ids repeat the same stems for suffixes 0 and 1, e.g. StrtCmd0,
		/// StopCmd0 and TrcCmd0, and the Trc sets add a Dat id.
		/// </summary>
		public const string StrtCmd0								= "StrtCmd0";
		public const string StrtRsp0								= "StrtRsp0";
		public const string StrtPrb0								= "StrtPrb0";
		public const string StrtSrcDn0								= "StrtSrcDn0";
		public const string StrtTgtDn0								= "StrtTgtDn0";
		public const string StrtCmd1								= "StrtCmd1";
		public const string StrtRsp1								= "StrtRsp1";
		public const string StrtPrb1								= "StrtPrb1";
		public const string StrtSrcDn1								= "StrtSrcDn1";
		public const string StrtTgtDn1								= "StrtTgtDn1";
		public const string StopCmd0								= "StopCmd0";
		public const string StopRsp0								= "StopRsp0";
		public const string StopPrb0								= "StopPrb0";
		public const string StopSrcDn0								= "StopSrcDn0";
		public const string StopTgtDn0								= "StopTgtDn0";
		public const string StopCmd1								= "StopCmd1";
		public const string StopRsp1								= "StopRsp1";
		public const string StopPrb1								= "StopPrb1";
		public const string StopSrcDn1								= "StopSrcDn1";
		public const string StopTgtDn1								= "StopTgtDn1";
		/// <summary>
		/// The pointer ids embed a "[4:0]" range in the value, as the DRAM base and limit ids do.
		/// </summary>
		public const string CaptureDestPtr							= "TrcCmdDstPtr[4:0]";
		public const string CaptureSrcPtr							= "TrcCmdSrcPtr[4:0]";
		public const string TrcCmd0									= "TrcCmd0";
		public const string TrcRsp0									= "TrcRsp0";
		public const string TrcPrb0									= "TrcPrb0";
		public const string TrcDat0									= "TrcDat0";
		public const string TrcCmd1									= "TrcCmd1";
		public const string TrcRsp1									= "TrcRsp1";
		public const string TrcPrb1									= "TrcPrb1";
		public const string TrcDat1									= "TrcDat1";
	}
}
