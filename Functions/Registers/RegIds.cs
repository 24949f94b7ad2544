/*
 * Maps each register name to a fixed RegID string, so other code can name a register by a constant
 * instead of spelling out its code. Every value is a compile-time constant. Nothing here reads,
 * parses or checks the strings, so the class keeps no state and needs no call order. Within each
 * class-digit group, codes mostly step by a fixed stride, so a new entry's code can be worked out
 * from its neighbours. Many names share one code, so the strings work as keys from name to code
 * but not from a code back to a single name.
 */
using System;

namespace LANLETRA.HDT.Functions.Registers
{
  /// <summary>
  /// Every RegID is a hex string whose first digit matches the class number in the section
  /// headings: "3" for MSRs, "1" for integer/FPU/XMM, "2" for internal state, "A" for array access,
  /// "B" for northbridge config and "C" for the VM fields. Entries under "MSR Values" are display
  /// labels, not codes. These are const fields, so their values are copied into callers when those
  /// callers compile. Any assembly that uses a changed value must be rebuilt, or it keeps the old
  /// string.
  /// </summary>
  public class RegIds
  {
    //  RegID Definitions
    //  MSR addresses (class #3)  
    public const string rFLAGS = "10000000008";
    /// <summary>
    /// MSR codes are "3" plus ten hex digits. The low digits match the MSR number, so DebugCtlMSR
    /// ends in 1D9, and the 300C... entries carry the C000_xxxx numbers.
    /// </summary>
    public const string DebugCtlMSR = "300000001D9";
    /// <summary>
    /// DebugStatusMSR is declared near the top, but its code fills slot 006 of the C0011 block
    /// listed much further down. It sits between CpuIdExtFeatures at 005 and BHTraceBase at 007.
    /// </summary>
    public const string DebugStatusMSR = "300C0011006";
    /// <summary>
    /// The 30000000 entries carry their number in the last three hex digits and mostly rise from
    /// here to MC4_MISC at 413. DebugCtlMSR at 1D9 comes before them and the SYSENTER entries at
    /// 174..176 come after the banks, so this list is not sorted by code.
    /// </summary>
    public const string MachineCheckAddr = "30000000000";
    public const string MachineCheckType = "30000000001";
    public const string TSC_MSR = "30000000010";
    public const string APICBASE = "3000000001B";
    public const string EBL_CR_POWERON = "3000000002A";
    public const string PatchLevel = "3000000008B";
    public const string MTRRcap = "300000000FE";
    /// <summary>
    /// MCG_CAP, MCG_STAT and MCG_CTL take three consecutive codes, 179..17B, just above the
    /// SYSENTER entries listed later at 174..176.
    /// </summary>
    public const string MCG_CAP = "30000000179";
    public const string MCG_STAT = "3000000017A";
    public const string MCG_CTL = "3000000017B";
    /// <summary>
    /// The four last-branch and last-interrupt entries run 1DB..1DE, right after DebugCtlMSR at
    /// 1D9, and leave 1DA without a name.
    /// </summary>
    public const string LastBranchFromIP = "300000001DB";
    public const string LastBranchToIP = "300000001DC";
    public const string LastIntFromIP = "300000001DD";
    public const string LastIntToIP = "300000001DE";
    /// <summary>
    /// Variable-range entries alternate base then mask, so pair n uses 0x200 + 2n for the base and
    /// 0x201 + 2n for the mask. Pair 5 gives 0x20A and 0x20B, and pair 7 ends the run at 0x20F.
    /// </summary>
    public const string MTRRphysBase0 = "30000000200";
    public const string MTRRphysMask0 = "30000000201";
    public const string MTRRphysBase1 = "30000000202";
    public const string MTRRphysMask1 = "30000000203";
    public const string MTRRphysBase2 = "30000000204";
    public const string MTRRphysMask2 = "30000000205";
    public const string MTRRphysBase3 = "30000000206";
    public const string MTRRphysMask3 = "30000000207";
    public const string MTRRphysBase4 = "30000000208";
    public const string MTRRphysMask4 = "30000000209";
    public const string MTRRphysBase5 = "3000000020A";
    public const string MTRRphysMask5 = "3000000020B";
    public const string MTRRphysBase6 = "3000000020C";
    public const string MTRRphysMask6 = "3000000020D";
    public const string MTRRphysBase7 = "3000000020E";
    public const string MTRRphysMask7 = "3000000020F";
    /// <summary>
    /// The fixed-range codes are not one run: 250, then 258 and 259, then 268 through 26F. In the
    /// 4K group each name's suffix is a start address 0x8000 above the previous one, C0000 to
    /// F8000, with one code each. Two of those names use upper-case FIX, and C# names are
    /// case-sensitive, so callers must match that spelling exactly.
    /// </summary>
    public const string MTRRfix64k_0000 = "30000000250";
    public const string MTRRfix16k_80000 = "30000000258";
    public const string MTRRfix16k_A0000 = "30000000259";
    public const string MTRRFIX4k_C0000 = "30000000268";
    public const string MTRRFIX4k_C8000 = "30000000269";
    public const string MTRRfix4k_D0000 = "3000000026A";
    public const string MTRRfix4k_D8000 = "3000000026B";
    public const string MTRRfix4k_E0000 = "3000000026C";
    public const string MTRRfix4k_E8000 = "3000000026D";
    public const string MTRRfix4k_F0000 = "3000000026E";
    public const string MTRRfix4k_F8000 = "3000000026F";
    public const string PAT = "30000000277";
    public const string MTRRdefType = "300000002FF";
    /// <summary>
    /// Each machine-check bank takes four consecutive codes in the order CTL, STATUS, ADDR, MISC,
    /// so bank n starts at 0x400 + 4n. Bank 3 gives 40C..40F and bank 4, the last here, gives
    /// 410..413.
    /// </summary>
    public const string MC0_CTL = "30000000400";
    public const string MC0_STATUS = "30000000401";
    public const string MC0_ADDR = "30000000402";
    public const string MC0_MISC = "30000000403";
    public const string MC1_CTL = "30000000404";
    public const string MC1_STATUS = "30000000405";
    public const string MC1_ADDR = "30000000406";
    public const string MC1_MISC = "30000000407";
    public const string MC2_CTL = "30000000408";
    public const string MC2_STATUS = "30000000409";
    public const string MC2_ADDR = "3000000040A";
    public const string MC2_MISC = "3000000040B";
    public const string MC3_CTL = "3000000040C";
    public const string MC3_STATUS = "3000000040D";
    public const string MC3_ADDR = "3000000040E";
    public const string MC3_MISC = "3000000040F";
    public const string MC4_CTL = "30000000410";
    public const string MC4_STATUS = "30000000411";
    public const string MC4_ADDR = "30000000412";
    public const string MC4_MISC = "30000000413";
    /// <summary>
    /// SYSENTER_CS, ESP and EIP are consecutive at 174..176, three codes below MCG_CAP at 179,
    /// although they are listed after all the machine-check banks.
    /// </summary>
    public const string SYSENTER_CS = "30000000174";
    public const string SYSENTER_ESP = "30000000175";
    public const string SYSENTER_EIP = "30000000176";
    /// <summary>
    /// The C000 entries form small runs: EFER to SYSCALL_FLAG_MASK at 080..084, then FS_BASE,
    /// GS_BASE and KernelGSbase at 100..102. The C001 entries start after them with PERF_CTL0.
    /// </summary>
    public const string EFER = "300C0000080";
    public const string STAR = "300C0000081";
    public const string LSTAR = "300C0000082";
    public const string CSTAR = "300C0000083";
    public const string SYSCALL_FLAG_MASK = "300C0000084";
    public const string FS_BASE = "300C0000100";
    public const string GS_BASE = "300C0000101";
    public const string KernelGSbase = "300C0000102";
    /// <summary>
    /// Controls come first at 000..003 and counters follow at 004..007, so counter n is control n
    /// plus 4. PERF_CTL2 at 002 goes with PERF_CTR2 at 006.
    /// </summary>
    public const string PERF_CTL0 = "300C0010000";
    public const string PERF_CTL1 = "300C0010001";
    public const string PERF_CTL2 = "300C0010002";
    public const string PERF_CTL3 = "300C0010003";
    public const string PERF_CTR0 = "300C0010004";
    public const string PERF_CTR1 = "300C0010005";
    public const string PERF_CTR2 = "300C0010006";
    public const string PERF_CTR3 = "300C0010007";
    public const string SYS_CFG = "300C0010010";
    public const string HWCR = "300C0010015";
    /// <summary>
    /// The IORR entries alternate base and mask, with pair n at 016 + 2n and 017 + 2n. Pair 1
    /// therefore takes 018 and 019, and TOP_MEM follows at 01A.
    /// </summary>
    public const string IORR_BASE0 = "300C0010016";
    public const string IORR_MASK0 = "300C0010017";
    public const string IORR_BASE1 = "300C0010018";
    public const string IORR_MASK1 = "300C0010019";
    /// <summary>
    /// TOP_MEM at 01A and TOP_MEM2 at 01D are not adjacent, because Clk_CTL and L2_CFG_MSR take the
    /// two codes between them.
    /// </summary>
    public const string TOP_MEM = "300C001001A";
    /// <summary>
    /// Clk_CTL here and CLK_CTL in the class 2 block differ only in letter case and hold different
    /// codes. C# treats them as two separate names, so a caller that changes the case gets the
    /// other register's code.
    /// </summary>
    public const string Clk_CTL = "300C001001B";
    public const string L2_CFG_MSR = "300C001001C";
    public const string TOP_MEM2 = "300C001001D";
    public const string MANID_MSR = "300C001001E";
    public const string PATCH_LOADER = "300C0010020";
    public const string MBOX_IN_MSR = "300C0010021";
    public const string MBOX_OUT_MSR = "300C0010022";
    /// <summary>
    /// The six name-string entries are consecutive from 030 to 035, so entry n is 0x30 + n. The
    /// next code, PowerCtl at 040, leaves 036..03F without a name.
    /// </summary>
    public const string CPUIDNameString0 = "300C0010030";
    public const string CPUIDNameString1 = "300C0010031";
    public const string CPUIDNameString2 = "300C0010032";
    public const string CPUIDNameString3 = "300C0010033";
    public const string CPUIDNameString4 = "300C0010034";
    public const string CPUIDNameString5 = "300C0010035";
    public const string PowerCtl = "300C0010040";
    public const string FidVidCtl = "300C0010041";
    public const string FidVidStatus = "300C0010042";
    public const string ThermTripStatus = "300C0010043";
    /// <summary>
    /// The four trap addresses take 050..053 and their control comes right after at 054, so
    /// IOTRAP_ADDRn is 0x50 + n.
    /// </summary>
    public const string IOTRAP_ADDR0 = "300C0010050";
    public const string IOTRAP_ADDR1 = "300C0010051";
    public const string IOTRAP_ADDR2 = "300C0010052";
    public const string IOTRAP_ADDR3 = "300C0010053";
    public const string IOTRAP_CTL = "300C0010054";
    public const string APIC_C2_C3 = "300C0010055";
    public const string SysBus_IOBase = "300C0010100";
    public const string SysBus_CondfigBase = "300C0010101";
    public const string SysBus_IAckBase = "300C0010102";
    public const string Sysbus_SpecCycBase = "300C0010103";
    public const string SysBus_UpperAddr = "300C0010104";
    public const string SMM_ENTER_SCYC = "300C0010105";
    public const string SMM_EXIT_SCYC = "300C0010106";
    /// <summary>
    /// Codes jump from SMM_EXIT_SCYC at 106 to 111 here. From SMM_BASE on, the run has no gaps up
    /// to MMU_DEV_BASE at 11C.
    /// </summary>
    public const string SMM_BASE = "300C0010111";
    public const string SMMADDRHL = "300C0010112";
    public const string SMMMASKHL = "300C0010113";
    public const string SEMCR = "300C0010114";
    public const string SK_ENTRYPT = "300C0010115";
    public const string SK_EPSEGS = "300C0010116";
    public const string SKEDABASE = "300C0010117";
    public const string RPVBASE = "300C0010118";
    public const string TX_CR3 = "300C0010119";
    public const string SM_IOPM_BASE = "300C001011A";
    public const string SM_MSR_PBM_BASE = "300C001011B";
    public const string MMU_DEV_BASE = "300C001011C";
    /// <summary>
    /// The C0011 block runs from 000 here to DR0_ADDR_MASK at 027. Codes 012, 013 and 019..01C
    /// carry no name, and slot 006 is held by DebugStatusMSR near the top of the class.
    /// </summary>
    public const string McodeCtl = "300C0011000";
    public const string APIC_ClusterID = "300C0011001";
    public const string ConfigAddrPort = "300C0011002";
    public const string ConfigDataPort = "300C0011003";
    public const string CpuIdFeatures = "300C0011004";
    public const string CpuIdExtFeatures = "300C0011005";
    /// <summary>
    /// The BHTrace entries are split: Base, Ptr and limit sit at 007..009, while CTL and UsrD sit
    /// at 010 and 011, past the entries at 00A..00F.
    /// </summary>
    public const string BHTraceBase = "300C0011007";
    public const string BHTracePtr = "300C0011008";
    public const string BHTracelimit = "300C0011009";
    public const string HDT_CFG = "300C001100A";
    public const string FastFlushCount = "300C001100B";
    public const string IntMstate = "300C001100C";
    public const string CpuIdHyperExtFeatures = "300C001100D";
    /// <summary>
    /// Several entries here come as a value at an even code and its mask at the next code:
    /// WRMSRBreakpoint at 00E and 00F, ExcpBP_RIP at 014 and 015, and CondHDT_Value at 016 and 017.
    /// </summary>
    public const string WRMSRBreakpoint = "300C001100E";
    public const string WRMSRBreakpointMask = "300C001100F";
    public const string BHTraceCTL = "300C0011010";
    public const string BHTraceUsrD = "300C0011011";
    /// <summary>
    /// MobilDebug and ExcpBP_RIP share one code. A reverse lookup from code to name can return only
    /// one of them.
    /// </summary>
    public const string MobilDebug = "300C0011014";
    public const string ExcpBP_RIP = "300C0011014";
    public const string ExcpBP_RIP_MASK = "300C0011015";
    public const string CondHDT_Value = "300C0011016";
    public const string CondHDT_Value_MASK = "300C0011017";
    public const string ExcpBP_Ctl = "300C0011018";
    /// <summary>
    /// NBBist at 01D follows ExcpBP_Ctl at 018, so 019..01C carry no name. From 01D the codes run
    /// without gaps to 027.
    /// </summary>
    public const string NBBist = "300C001101D";
    public const string ThermTrip2 = "300C001101E";
    public const string NB_CFG = "300C001101F";
    public const string LS_CFG = "300C0011020";
    public const string IC_CFG_MSR = "300C0011021";
    public const string DC_CFG_MSR = "300C0011022";
    public const string BU_CFG = "300C0011023";
    /// <summary>
    /// The DR0 match and mask codes here belong to the MSR block. The class 2 names DR0DataMatch,
    /// DR0DataMask and DR0AddressMask are spelled without these underscores and hold different
    /// strings, so the two spellings are not interchangeable.
    /// </summary>
    public const string DBGCTLMSR2 = "300C0011024";
    public const string DR0_Data_Match = "300C0011025";
    public const string DR0_Data_Mask = "300C0011026";
    public const string DR0_ADDR_MASK = "300C0011027";
    /// <summary>
    /// Each SRB name repeats the last three digits of its code after 300C0012, so SRB000 is
    /// 300C0012000 and SRB1A3 is 300C00121A3. Every SRB entry in this block follows that rule.
    /// </summary>
    public const string SRB000 = "300C0012000";
    public const string SRB001 = "300C0012001";
    public const string SRB100 = "300C0012100";
    public const string SRB101 = "300C0012101";
    public const string SRB102 = "300C0012102";
    public const string SRB10B = "300C001210B";
    public const string SRB112 = "300C0012112";
    /// <summary>
    /// L2_DA and L2_CFG0..3 use the same 300C0012 prefix without SRB names. The four configuration
    /// entries run 130..133, one per index.
    /// </summary>
    public const string L2_DA = "300C001211E";
    public const string L2_CFG0 = "300C0012130";
    public const string L2_CFG1 = "300C0012131";
    public const string L2_CFG2 = "300C0012132";
    public const string L2_CFG3 = "300C0012133";
    /// <summary>
    /// The data-cache array codes in class A end in the same eight digits as SRB1A0 and SRB1A2.
    /// Every DCache Addr entry ends in C00121A0 and every DCache Data entry ends in C00121A2.
    /// </summary>
    public const string SRB1A0 = "300C00121A0";
    public const string SRB1A2 = "300C00121A2";
    public const string SRB1A3 = "300C00121A3";
    /// <summary>
    /// SRB1D4 is listed before SRB1BF and SRB1D0, so this block is not in code order. Every ICache
    /// Addr entry in class A ends in C00121D4, the same tail as this code.
    /// </summary>
    public const string SRB1D4 = "300C00121D4";
    public const string SRB1BF = "300C00121BF";
    /// <summary>
    /// SRB1D0 and IC_DR0_ADDR_MASK_MSR share a code, as do SRB1D6/IC_CTL_MSR and
    /// SRB1DC/IC_FATAL_MSR below. Keep each pair in step if one is edited.
    /// </summary>
    public const string SRB1D0 = "300C00121D0";
    public const string IC_DR0_ADDR_MASK_MSR = "300C00121D0";
    /// <summary>
    /// SRB1D1..SRB1D3 and SRB1D5 fill the gaps around SRB1D4. Together with the shared codes, every
    /// code from 1D0 to 1D6 has a name in this block.
    /// </summary>
    public const string SRB1D1 = "300C00121D1";
    public const string SRB1D2 = "300C00121D2";
    public const string SRB1D3 = "300C00121D3";
    public const string SRB1D5 = "300C00121D5";
    public const string SRB1D6 = "300C00121D6";
    public const string IC_CTL_MSR = "300C00121D6";
    public const string SRB1DC = "300C00121DC";
    public const string IC_FATAL_MSR = "300C00121DC";
    /// <summary>
    /// These four are listed as 168, 16B, 16A, 169, which is not code order. The L2 cache array
    /// codes in class A end in 168, 169 or 16A after C0012, the same tails as SRB168, SRB169 and
    /// SRB16A.
    /// </summary>
    public const string SRB168 = "300C0012168";
    public const string SRB16B = "300C001216B";
    public const string SRB16A = "300C001216A";
    public const string SRB169 = "300C0012169";
    public const string SRB1CB = "300C00121CB";
    public const string PWR_CTRL = "300C00121F2";

    //  Integer Registers (class #1)
    public const string EAX = "10000000000";
    /// <summary>
    /// The integer codes follow the order AX, CX, DX, BX, SP, BP, SI, DI rather than the letters of
    /// the names, so EBX is 03 while ECX is 01 and EDX is 02.
    /// </summary>
    public const string EBX = "10000000003";
    public const string ECX = "10000000001";
    public const string EDX = "10000000002";
    public const string ESP = "10000000004";
    public const string EBP = "10000000005";
    public const string ESI = "10000000006";
    public const string EDI = "10000000007";
    /// <summary>
    /// EFLAG at 08 has the same string as rFLAG below and as rFLAGS at the top of the class, which
    /// sits in the MSR section but uses this class 1 code.
    /// </summary>
    public const string EFLAG = "10000000008";
    public const string EIP = "10000000009";
    /// <summary>
    /// Each r-prefixed name repeats the code of the E-prefixed name with the same letters, so rSI
    /// and ESI both give 06. Every code from 00 to 09 has at least two names in this block.
    /// </summary>
    public const string rAX = "10000000000";
    public const string rBX = "10000000003";
    public const string rCX = "10000000001";
    public const string rDX = "10000000002";
    public const string rSP = "10000000004";
    public const string rBP = "10000000005";
    public const string rSI = "10000000006";
    public const string rDI = "10000000007";
    public const string rFLAG = "10000000008";
    public const string rIP = "10000000009";
    /// <summary>
    /// R8 follows RegDataHi, so R8..R15 run from 0B to 12 rather than from 08.
    /// </summary>
    public const string RegDataHi = "1000000000A";
    public const string R8 = "1000000000B";
    public const string R9 = "1000000000C";
    public const string R10 = "1000000000D";
    public const string R11 = "1000000000E";
    /// <summary>
    /// Rn maps to 0x0B + (n - 8), so R12 gives 0x0F and R15 gives 0x12. The integer block ends at
    /// 12, and the FPU codes start at 20.
    /// </summary>
    public const string R12 = "1000000000F";
    public const string R13 = "10000000010";
    public const string R14 = "10000000011";
    public const string R15 = "10000000012";

    //  FPU and 128-bit XMM register RegIDs (class #1, subclass #2)
    public const string FPU_REG0 = "10100000020";
    /// <summary>
    /// Each FPU register n owns a four-slot block starting at 0x20 + 4n. LOW, MID and HIGH take the
    /// first three slots and a control or status value takes the fourth, so FPU_REG0's block is
    /// 20..23 with FPUCW at 23.
    /// </summary>
    public const string FPU_REG0_LOW = "10000000020";
    public const string FPU_REG0_MID = "10000000021";
    public const string FPU_REG0_HIGH = "10000000022";
    public const string FPUCW = "10000000023";
    /// <summary>
    /// The whole-register names put 1 in the third digit and reuse the low digits of the _LOW part,
    /// so FPU_REG1 is 10100000024 while FPU_REG1_LOW is 10000000024. Because the strings differ, a
    /// caller must pick the name it means.
    /// </summary>
    public const string FPU_REG1 = "10100000024";
    public const string FPU_REG1_LOW = "10000000024";
    public const string FPU_REG1_MID = "10000000025";
    public const string FPU_REG1_HIGH = "10000000026";
    public const string FPUSW = "10000000027";
    public const string FPU_REG2 = "10100000028";
    public const string FPU_REG2_LOW = "10000000028";
    public const string FPU_REG2_MID = "10000000029";
    public const string FPU_REG2_HIGH = "1000000002A";
    /// <summary>
    /// The fourth slots hold, in register order, CW, SW, TW, opcode, code selector, code offset,
    /// data selector and data offset. FPUTW at 2B closes FPU_REG2's block, which spans 28..2B.
    /// </summary>
    public const string FPUTW = "1000000002B";
    public const string FPU_REG3 = "1010000002C";
    public const string FPU_REG3_LOW = "1000000002C";
    public const string FPU_REG3_MID = "1000000002D";
    public const string FPU_REG3_HIGH = "1000000002E";
    public const string FPUOpcode = "1000000002F";
    public const string FPU_REG4 = "10100000030";
    public const string FPU_REG4_LOW = "10000000030";
    public const string FPU_REG4_MID = "10000000031";
    public const string FPU_REG4_HIGH = "10000000032";
    public const string FPUCodeSelector = "10000000033";
    public const string FPU_REG5 = "10100000034";
    public const string FPU_REG5_LOW = "10000000034";
    public const string FPU_REG5_MID = "10000000035";
    public const string FPU_REG5_HIGH = "10000000036";
    public const string FPUCodeOffset = "10000000037";
    public const string FPU_REG6 = "10100000038";
    public const string FPU_REG6_LOW = "10000000038";
    public const string FPU_REG6_MID = "10000000039";
    public const string FPU_REG6_HIGH = "1000000003A";
    public const string FPUDataSelector = "1000000003B";
    /// <summary>
    /// FPU_REG7 is the last block, at 0x20 + 4 * 7 = 0x3C. Its parts run 3C..3E, and FPUDataOffset
    /// at 3F is the last code before XMM0's block at 40.
    /// </summary>
    public const string FPU_REG7 = "1010000003C";
    public const string FPU_REG7_LOW = "1000000003C";
    public const string FPU_REG7_MID = "1000000003D";
    public const string FPU_REG7_HIGH = "1000000003E";
    public const string FPUDataOffset = "1000000003F";
    /// <summary>
    /// MXCSR at ...43 falls in the fourth slot of the XMM0 block, which starts at 40. Each XMM
    /// register takes four slots but uses only LO and HI.
    /// </summary>
    public const string MXCSR = "10000000043";
    /// <summary>
    /// XMMn codes step by 4, so XMMn = 101 + (0x40 + 4n). For example, XMM10 gives 0x40 + 40 =
    /// 0x68.
    /// </summary>
    public const string XMM0 = "10100000040";
    /// <summary>
    /// XMM0_LO shares XMM0's low digits and differs from it only in the third digit, 0 against 1.
    /// XMM0_HI is the next slot up, at 41.
    /// </summary>
    public const string XMM0_LO = "10000000040";
    public const string XMM0_HI = "10000000041";
    public const string XMM1 = "10100000044";
    public const string XMM1_LO = "10000000044";
    public const string XMM1_HI = "10000000045";
    public const string XMM2 = "10100000048";
    public const string XMM2_LO = "10000000048";
    public const string XMM2_HI = "10000000049";
    public const string XMM3 = "1010000004C";
    public const string XMM3_LO = "1000000004C";
    public const string XMM3_HI = "1000000004D";
    public const string XMM4 = "10100000050";
    public const string XMM4_LO = "10000000050";
    public const string XMM4_HI = "10000000051";
    public const string XMM5 = "10100000054";
    public const string XMM5_LO = "10000000054";
    public const string XMM5_HI = "10000000055";
    public const string XMM6 = "10100000058";
    public const string XMM6_LO = "10000000058";
    public const string XMM6_HI = "10000000059";
    public const string XMM7 = "1010000005C";
    public const string XMM7_LO = "1000000005C";
    public const string XMM7_HI = "1000000005D";
    public const string XMM8 = "10100000060";
    public const string XMM8_LO = "10000000060";
    public const string XMM8_HI = "10000000061";
    public const string XMM9 = "10100000064";
    public const string XMM9_LO = "10000000064";
    public const string XMM9_HI = "10000000065";
    public const string XMM10 = "10100000068";
    public const string XMM10_LO = "10000000068";
    public const string XMM10_HI = "10000000069";
    public const string XMM11 = "1010000006C";
    public const string XMM11_LO = "1000000006C";
    public const string XMM11_HI = "1000000006D";
    public const string XMM12 = "10100000070";
    public const string XMM12_LO = "10000000070";
    public const string XMM12_HI = "10000000071";
    public const string XMM13 = "10100000074";
    public const string XMM13_LO = "10000000074";
    public const string XMM13_HI = "10000000075";
    public const string XMM14 = "10100000078";
    public const string XMM14_LO = "10000000078";
    public const string XMM14_HI = "10000000079";
    /// <summary>
    /// XMM15 is the last block, at 0x40 + 4 * 15 = 0x7C, with HI at 7D. Slots 7E and 7F carry no
    /// name.
    /// </summary>
    public const string XMM15 = "1010000007C";
    public const string XMM15_LO = "1000000007C";
    public const string XMM15_HI = "1000000007D";

    //  Segment Limit Registers (class #2, subclass #0)
    public const string ESLimit = "20000000080";
    /// <summary>
    /// Each segment register has one offset: ES, CS, SS, DS, FS, GS, HS at 0..6 and GDTR, LDTR,
    /// IDTR, TR at A..D, with 7..9 unnamed. A Limit code adds that offset to 80, so CSLimit is 81
    /// and TRLimit is 8D.
    /// </summary>
    public const string CSLimit = "20000000081";
    public const string SSLimit = "20000000082";
    public const string DSLimit = "20000000083";
    public const string FSLimit = "20000000084";
    public const string GSLimit = "20000000085";
    public const string HSLimit = "20000000086";
    public const string GDTRLimit = "2000000008A";
    public const string LDTRLimit = "2000000008B";
    public const string IDTRLimit = "2000000008C";
    public const string TRLimit = "2000000008D";

    //  Base Address Registers (class #2, subclass #0)
    public const string ESBase = "200000000A0";
    /// <summary>
    /// Base codes are the Limit codes plus 0x20. CSLimit at 81 becomes CSBase at A1, and TRLimit at
    /// 8D becomes TRBase at AD.
    /// </summary>
    public const string CSBase = "200000000A1";
    public const string SSBase = "200000000A2";
    public const string DSBase = "200000000A3";
    public const string FSBase = "200000000A4";
    public const string GSBase = "200000000A5";
    public const string HSBase = "200000000A6";
    public const string GDTRBase = "200000000AA";
    public const string LDTRBase = "200000000AB";
    public const string IDTRBase = "200000000AC";
    public const string TRBase = "200000000AD";
    /// <summary>
    /// This entry sits under the Emem codes starting at 200...200, not with the A0 base block.
    /// </summary>
    public const string EmemSMMBase = "20000000240";

    //  Segment Attribute Registers (class #2, subclass #0)
    public const string ESAttr = "200000000C0";
    /// <summary>
    /// Attribute codes are the Limit codes plus 0x40: CSAttr at C1 matches CSLimit at 81. The same
    /// 7..9 gap appears between HSAttr at C6 and GDTRAttr at CA.
    /// </summary>
    public const string CSAttr = "200000000C1";
    public const string SSAttr = "200000000C2";
    public const string DSAttr = "200000000C3";
    public const string FSAttr = "200000000C4";
    public const string GSAttr = "200000000C5";
    public const string HSAttr = "200000000C6";
    public const string GDTRAttr = "200000000CA";
    public const string LDTRAttr = "200000000CB";
    public const string IDTRAttr = "200000000CC";
    public const string TRAttr = "200000000CD";

    //  Segment Selectors (class #2, subclass #0)
    public const string ESSel = "200000000E0";
    /// <summary>
    /// Selectors use the same offsets from E0 but stop at GS, at E5. HS, GDTR, LDTR, IDTR and TR
    /// get no selector in this block, and the LDTR and TR selectors appear only among the Emem
    /// codes and the VM fields.
    /// </summary>
    public const string CSSel = "200000000E1";
    public const string SSSel = "200000000E2";
    public const string DSSel = "200000000E3";
    public const string FSSel = "200000000E4";
    public const string GSSel = "200000000E5";
    /// <summary>
    /// The Emem selector codes are 4 apart, in the order ES, CS, SS, DS, FS, GS, LDTR, TR, from 200
    /// to 21C.
    /// </summary>
    public const string EmemLDTRSel = "20000000218";
    public const string EmemTRSel = "2000000021C";
    public const string EmemESSel = "20000000200";
    public const string EmemCSSel = "20000000204";
    public const string EmemSSSel = "20000000208";
    public const string EmemDSSel = "2000000020C";
    public const string EmemFSSel = "20000000210";
    public const string EmemGSSel = "20000000214";

    //  Control Registers (class #2, subclass #0)
    public const string EmemTRLimit = "20000000238";
    /// <summary>
    /// EmemDRn sits at 0x350 + 4n for n from 0 to 3, while EmemDR6 sits at 248 among the low Emem
    /// codes. The debug-register codes therefore do not form one run.
    /// </summary>
    public const string EmemDR0 = "20000000350";
    public const string EmemDR1 = "20000000354";
    public const string EmemDR2 = "20000000358";
    public const string EmemDR3 = "2000000035C";
    public const string EmemDR6 = "20000000248";
    /// <summary>
    /// EmemCRn sits at 0x220 + 4n, so CR3 gives 22C and CR4 gives 230. No CR1 name exists, and code
    /// 224, where n = 1 would fall, is named Emem0024h.
    /// </summary>
    public const string EmemCR0 = "20000000220";
    public const string EmemCR2 = "20000000228";
    public const string EmemCR3 = "2000000022C";
    public const string EmemCR4 = "20000000230";
    /// <summary>
    /// The SR* codes use the low 2000000000x range. That range overlaps nothing above, but SRDR6
    /// breaks the pattern: see the next note.
    /// </summary>
    public const string SRCR0 = "20000000000";
    public const string SRCR4 = "20000000001";
    public const string SRDR0 = "20000000002";
    public const string SRDR1 = "20000000003";
    public const string SRDR2 = "20000000004";
    public const string SRDR3 = "20000000005";
    /// <summary>
    /// Same code as EmemDR6, not the next SR slot. Both names resolve to one register.
    /// </summary>
    public const string SRDR6 = "20000000248";
    /// <summary>
    /// SRDR7 takes 06, right after SRDR3 at 05, so the SR run is CR0, CR4, DR0..DR3, DR7 at 00..06.
    /// Code 07 carries no name before VIRTCR at 08.
    /// </summary>
    public const string SRDR7 = "20000000006";

    //  MSR Addresses (class #2, subclass #0)
    public const string VIRTCR = "20000000008";
    /// <summary>
    /// TSC_LO and TSC_HI sit at 0B and 0C, after VIRTCR at 08. Codes 09, 0A and 0D carry no name,
    /// and FP_SEL resumes the run at 0E.
    /// </summary>
    public const string TSC_LO = "2000000000B";
    public const string TSC_HI = "2000000000C";
    /// <summary>
    /// TSC is an alias of TSC_LO, so reading TSC returns only the low-half code.
    /// </summary>
    public const string TSC = "2000000000B";

    //  State Registers (class #2, subclass #1)
    public const string FP_SEL = "2000000000E";
    public const string LS_CTL = "2000000000F";
    /// <summary>
    /// SEG_CPL at 10 is followed by no name until 14. The entries at 14..17 are listed in the order
    /// 16, 14, 15, 17, not by code.
    /// </summary>
    public const string SEG_CPL = "20000000010";

    /// <summary>
    /// RegID for general exception cause
    /// </summary>
    public const string EXCEPTION = "20000000016";

    /// <summary>
    /// RegID for return instruction opcode or invalidstate vector
    /// </summary>
    public const string RET_INV_VEC = "20000000014";

    /// <summary>
    /// CPL for entering and exiting SMM mode
    /// </summary>
    public const string CPL = "20000000015";

    /// <summary>
    /// ID for SMM_Enter SMM_Exit register
    /// </summary>
    public const string IDREG = "20000000017";

    /// <summary>
    /// Temporary Descriptor registers
    /// </summary>
    public const string TMPDESC_LO = "20000000018";
    /// <summary>
    /// TMPDESC_HI is one above TMPDESC_LO. After it come 1A and 1B for FP_DP_SEL and FP_IP_SEL,
    /// then 1C for Upper4bitsPhysAddr.
    /// </summary>
    public const string TMPDESC_HI = "20000000019";

    /// <summary>
    /// RegID for Floating Point Instruction Pointer
    /// </summary>
    public const string FP_DP_SEL = "2000000001A";

    /// <summary>
    /// RegID for Floating Point Data Pointer
    /// </summary>
    public const string FP_IP_SEL = "2000000001B";

    /// <summary>
    /// RegID for Upper 4 bits physical address
    /// </summary>
    public const string Upper4bitsPhysAddr = "2000000001C";

    /// <summary>
    /// RegID for Machine Check Global Capability
    /// </summary>
    public const string MCGCapability = "2000000001D";

    /// <summary>
    /// RegID for Machine Check Global Status
    /// </summary>
    public const string MCGStatus = "2000000001F";

    /// <summary>
    /// RegID for Machine Check Global Control
    /// </summary>
    public const string MCGControl = "20000000021";

    /// <summary>
    /// RegID for Load/Store Machine Check Control
    /// </summary>
    public const string LS_MCA_CTL = "20000000023";

    /// <summary>
    /// RegID for Load/Store Machine Check Status
    /// </summary>
    public const string LS_MCA_STAT = "20000000025";
    /// <summary>
    /// The names without a suffix equal their _LO twins here and in the BU_/DC_/IC_ MCA groups. The
    /// full register is addressed by its low-half code.
    /// </summary>
    public const string LS_MCA_STAT_LO = "20000000025";
    /// <summary>
    /// LS_MCA_STAT_HI is the slot right above the shared STAT/STAT_LO code, so that pair spans 25
    /// and 26.
    /// </summary>
    public const string LS_MCA_STAT_HI = "20000000026";

    /// <summary>
    /// RegID for  Load/Store Machine Check Address
    /// </summary>
    public const string LS_MCA_ADDR = "20000000027";
    /// <summary>
    /// The machine-check codes from MCGCapability to LS_MCA_ADDR step by 2: 1D, 1F, 21, 23, 25, 27.
    /// For STAT and ADDR the slot between is the _HI half. For MCGCapability, MCGStatus, MCGControl
    /// and LS_MCA_CTL, the slot after carries no name.
    /// </summary>
    public const string LS_MCA_ADDR_LO = "20000000027";
    public const string LS_MCA_ADDR_HI = "20000000028";
    /// <summary>
    /// DR0DataMatch and DR0DataMask take 2B and 2C. Codes 29 and 2A, after LS_MCA_ADDR_HI at 28,
    /// carry no name, and neither do 2D..2F.
    /// </summary>
    public const string DR0DataMatch = "2000000002B";
    public const string DR0DataMask = "2000000002C";
    public const string PERFMON0_MCTL = "20000000030";
    public const string PERFMON1_MCTL = "20000000031";
    public const string PERFMON2_MCTL = "20000000032";
    public const string PERFMON3_MCTL = "20000000033";
    /// <summary>
    /// Counter n takes LO at 0x34 + 2n and HI one above, so PERFMON3 spans 3A and 3B. The four MCTL
    /// entries before them sit at 0x30 + n.
    /// </summary>
    public const string PERFMON0_LO = "20000000034";
    public const string PERFMON0_HI = "20000000035";
    public const string PERFMON1_LO = "20000000036";
    public const string PERFMON1_HI = "20000000037";
    public const string PERFMON2_LO = "20000000038";
    public const string PERFMON2_HI = "20000000039";
    public const string PERFMON3_LO = "2000000003A";
    public const string PERFMON3_HI = "2000000003B";
    /// <summary>
    /// These names do not match the _LO/_HI pairs. PERFMON1 equals PERFMON0_HI, PERFMON2 equals
    /// PERFMON1_LO and PERFMON3 equals PERFMON1_HI. Only PERFMON0 lines up with PERFMON0_LO.
    /// </summary>
    public const string PERFMON0 = "20000000034";
    public const string PERFMON1 = "20000000035";
    public const string PERFMON2 = "20000000036";
    public const string PERFMON3 = "20000000037";
    /// <summary>
    /// DR0AddressMask at 3C follows PERFMON3_HI at 3B, and the two SYS_LOAD entries take 3D and 3E.
    /// The next class 2 code after them is ESLimit at 80.
    /// </summary>
    public const string DR0AddressMask = "2000000003C";

    /// <summary>
    /// Load from for Back to LongMode
    /// </summary>
    public const string SYS_LOAD_CS = "2000000003D";
    public const string SYS_LOAD_SS = "2000000003E";

    //  Northbridge PCI Bus Registers (class #2, sucblass #2)
    public const string BU_PDP0L = "20000000100";
    /// <summary>
    /// Each BU_PDPn pair takes L at 0x100 + 2n and H one above, so BU_PDP3 spans 106 and 107.
    /// </summary>
    public const string BU_PDP0H = "20000000101";
    public const string BU_PDP1L = "20000000102";
    public const string BU_PDP1H = "20000000103";
    public const string BU_PDP2L = "20000000104";
    public const string BU_PDP2H = "20000000105";
    public const string BU_PDP3L = "20000000106";
    public const string BU_PDP3H = "20000000107";
    /// <summary>
    /// FFPDC_* reuse the BU_PDP0L..1L codes, and BU_PDP0..3 reuse BU_PDP2L..3H. The same slot has
    /// more than one name, so a value-to-name map cannot give a unique result in this block.
    /// </summary>
    public const string FFPDC_ADDR_SR = "20000000100";
    public const string FFPDC_DATA1 = "20000000101";
    public const string FFPDC_DATA2 = "20000000102";
    /// <summary>
    /// The short BU_PDPn names step by one code, 104 to 107, not by two like the L/H pairs. BU_PDP1
    /// therefore lands on BU_PDP2H, not on BU_PDP1L or BU_PDP1H.
    /// </summary>
    public const string BU_PDP0 = "20000000104";
    public const string BU_PDP1 = "20000000105";
    public const string BU_PDP2 = "20000000106";
    public const string BU_PDP3 = "20000000107";
    /// <summary>
    /// BU_PFLA, BU_PFCODE and BU_CR3 take 108..10A. Codes 10B..111 carry no name before SYS_INITL
    /// at 112.
    /// </summary>
    public const string BU_PFLA = "20000000108";
    public const string BU_PFCODE = "20000000109";
    public const string BU_CR3 = "2000000010A";
    public const string SYS_INITL = "20000000112";
    public const string SYS_INITH = "20000000113";
    /// <summary>
    /// The APIC address entries run as two L/H pairs, 114/115 and 116/117. The SMM pairs continue
    /// at 118..11B in the same low-then-high order.
    /// </summary>
    public const string BU_APICLADDRL = "20000000114";
    public const string BU_APICLADDRH = "20000000115";
    public const string BU_APICDADDRL = "20000000116";
    public const string BU_APICDADDRH = "20000000117";
    /// <summary>
    /// BU_PATL/BU_PATH repeat the BU_APICDADDRL/H codes.
    /// </summary>
    public const string BU_PATL = "20000000116";
    public const string BU_PATH = "20000000117";
    public const string BU_SMMLADDRL = "20000000118";
    public const string BU_SMMLADDRH = "20000000119";
    public const string BU_SMMDMASKL = "2000000011A";
    public const string BU_SMMDMASKH = "2000000011B";
    /// <summary>
    /// BU_L2DATAL/H at 11C and 11D and BU_L2ADDR at 11E close this run. Code 11F carries no name
    /// before the I/O pairs at 120.
    /// </summary>
    public const string BU_L2DATAL = "2000000011C";
    public const string BU_L2DATAH = "2000000011D";
    public const string BU_L2ADDR = "2000000011E";
    /// <summary>
    /// I/O range n takes base L/H at 0x120 + 4n and mask L/H at 0x122 + 4n, so range 1 spans
    /// 124..127.
    /// </summary>
    public const string BU_IOBASE0L = "20000000120";
    public const string BU_IOBASE0H = "20000000121";
    public const string BU_IOMASK0L = "20000000122";
    public const string BU_IOMASK0H = "20000000123";
    public const string BU_IOBASE1L = "20000000124";
    public const string BU_IOBASE1H = "20000000125";
    public const string BU_IOMASK1L = "20000000126";
    public const string BU_IOMASK1H = "20000000127";
    /// <summary>
    /// BU_TOMADDR at 128/129 and BU_TOMADDR2 at 12E/12F are not adjacent, because the MTRR
    /// capability and default pairs take 12A..12D between them.
    /// </summary>
    public const string BU_TOMADDRL = "20000000128";
    public const string BU_TOMADDRH = "20000000129";
    public const string BU_MTRRCAPL = "2000000012A";
    public const string BU_MTRRCAPH = "2000000012B";
    public const string BU_MTRRDEFL = "2000000012C";
    public const string BU_MTRRDEFH = "2000000012D";
    public const string BU_TOMADDR2L = "2000000012E";
    public const string BU_TOMADDR2H = "2000000012F";
    /// <summary>
    /// The array address and data entries take 134 and 135, with 130..133 unnamed. Codes 136 and
    /// 137 also carry no name before the MCA entries.
    /// </summary>
    public const string BU_ARRAYADDR = "20000000134";
    public const string BU_ARRAYDATA = "20000000135";
    /// <summary>
    /// Unlike LS_MCA_CTL, the BU control entry has LO and HI halves at 138 and 139. All three BU
    /// MCA entries are therefore L/H pairs, with the bare name on the low half.
    /// </summary>
    public const string BU_MCA_CTL = "20000000138";
    public const string BU_MCA_CTL_LO = "20000000138";
    public const string BU_MCA_CTL_HI = "20000000139";
    public const string BU_MCA_STAT = "2000000013A";
    public const string BU_MCA_STAT_LO = "2000000013A";
    public const string BU_MCA_STAT_HI = "2000000013B";
    public const string BU_MCA_ADDR = "2000000013C";
    public const string BU_MCA_ADDR_LO = "2000000013C";
    public const string BU_MCA_ADDR_HI = "2000000013D";
    /// <summary>
    /// Variable range n takes base L/H at 0x140 + 4n and mask L/H at 0x142 + 4n. Range 7 gives
    /// 15C/15D for the base and 15E/15F for the mask, just below BU_MTRR64KL at 160.
    /// </summary>
    public const string BU_MTRRBASE0L = "20000000140";
    public const string BU_MTRRBASE0H = "20000000141";
    public const string BU_MTRRMASK0L = "20000000142";
    public const string BU_MTRRMASK0H = "20000000143";
    public const string BU_MTRRBASE1L = "20000000144";
    public const string BU_MTRRBASE1H = "20000000145";
    public const string BU_MTRRMASK1L = "20000000146";
    public const string BU_MTRRMASK1H = "20000000147";
    public const string BU_MTRRBASE2L = "20000000148";
    public const string BU_MTRRBASE2H = "20000000149";
    public const string BU_MTRRMASK2L = "2000000014A";
    public const string BU_MTRRMASK2H = "2000000014B";
    public const string BU_MTRRBASE3L = "2000000014C";
    public const string BU_MTRRBASE3H = "2000000014D";
    public const string BU_MTRRMASK3L = "2000000014E";
    public const string BU_MTRRMASK3H = "2000000014F";
    public const string BU_MTRRBASE4L = "20000000150";
    public const string BU_MTRRBASE4H = "20000000151";
    public const string BU_MTRRMASK4L = "20000000152";
    public const string BU_MTRRMASK4H = "20000000153";
    public const string BU_MTRRBASE5L = "20000000154";
    public const string BU_MTRRBASE5H = "20000000155";
    public const string BU_MTRRMASK5L = "20000000156";
    public const string BU_MTRRMASK5H = "20000000157";
    public const string BU_MTRRBASE6L = "20000000158";
    public const string BU_MTRRBASE6H = "20000000159";
    public const string BU_MTRRMASK6L = "2000000015A";
    public const string BU_MTRRMASK6H = "2000000015B";
    public const string BU_MTRRBASE7L = "2000000015C";
    public const string BU_MTRRBASE7H = "2000000015D";
    public const string BU_MTRRMASK7L = "2000000015E";
    public const string BU_MTRRMASK7H = "2000000015F";
    /// <summary>
    /// Slots 162 and 163 are skipped after the 64K pair. The 16K pairs resume at 164.
    /// </summary>
    public const string BU_MTRR64KL = "20000000160";
    public const string BU_MTRR64KH = "20000000161";
    /// <summary>
    /// The 16K pairs run at 0x164 + 2n, so BU_MTRR16K1 spans 166 and 167, and the L2 entries start
    /// right after at 168.
    /// </summary>
    public const string BU_MTRR16K0L = "20000000164";
    public const string BU_MTRR16K0H = "20000000165";
    public const string BU_MTRR16K1L = "20000000166";
    public const string BU_MTRR16K1H = "20000000167";
    /// <summary>
    /// These L2 codes sit between the 16K and 4K MTRR pairs, in slots 168..16D.
    /// </summary>
    public const string L2_ADDR_SR = "20000000168";
    /// <summary>
    /// L2_DATA_LO at 16A is followed by L2_CFG at 16C, so 16B carries no name. L2_FATAL at 16D ends
    /// the run, and 16E and 16F are also unnamed.
    /// </summary>
    public const string L2_DATA_ECC = "20000000169";
    public const string L2_DATA_LO = "2000000016A";
    public const string L2_CFG = "2000000016C";
    public const string L2_FATAL = "2000000016D";
    /// <summary>
    /// The 4K pairs run at 0x170 + 2n, so pair 7 spans 17E and 17F, directly before SR_EIP at 180.
    /// </summary>
    public const string BU_MTRR4K0L = "20000000170";
    public const string BU_MTRR4K0H = "20000000171";
    public const string BU_MTRR4K1L = "20000000172";
    public const string BU_MTRR4K1H = "20000000173";
    public const string BU_MTRR4K2L = "20000000174";
    public const string BU_MTRR4K2H = "20000000175";
    public const string BU_MTRR4K3L = "20000000176";
    public const string BU_MTRR4K3H = "20000000177";
    public const string BU_MTRR4K4L = "20000000178";
    public const string BU_MTRR4K4H = "20000000179";
    public const string BU_MTRR4K5L = "2000000017A";
    public const string BU_MTRR4K5H = "2000000017B";
    public const string BU_MTRR4K6L = "2000000017C";
    public const string BU_MTRR4K6H = "2000000017D";
    public const string BU_MTRR4K7L = "2000000017E";
    public const string BU_MTRR4K7H = "2000000017F";

    //  Core Processor Registers (class #2, subclass #2)
    public const string SR_EIP = "20000000180";
    /// <summary>
    /// SR_EIP and SR_RIP are one register.
    /// </summary>
    public const string SR_RIP = "20000000180";
    /// <summary>
    /// The core registers run without a gap from SR_EIP at 180 to FPSR at 19B, and every code in
    /// that range has at least one name.
    /// </summary>
    public const string FP_IP_OFF = "20000000181";
    public const string FP_DP_OFF = "20000000182";
    public const string FP_OP = "20000000183";
    public const string RCV_ESP = "20000000184";
    public const string BR_FROM = "20000000185";
    public const string BR_TO = "20000000186";
    public const string BITMAP = "20000000187";
    public const string DBG_CTL_MSR = "20000000188";
    public const string DBG_CTL_MSR2 = "20000000189";
    public const string DR6_MSTR = "2000000018A";
    public const string DISP_FLT = "2000000018B";
    public const string FIROB_CTL = "2000000018C";
    public const string INT_EDGE = "2000000018D";
    public const string INT_LEVEL = "2000000018E";
    public const string INT_MASK = "2000000018F";
    public const string INT_PENDING = "20000000190";
    public const string FR_DBG_CTL = "20000000191";
    public const string FPEX = "20000000192";
    public const string FPMAP = "20000000193";
    public const string PER_FPU = "20000000194";
    public const string FP_ARRAY = "20000000195";
    /// <summary>
    /// The four patch entries are consecutive, so FP_PATCHn is 0x196 + n. FCTRL and FPSR then take
    /// 19A and 19B, and 19C..19F carry no name before DC_ADDR at 1A0.
    /// </summary>
    public const string FP_PATCH0 = "20000000196";
    public const string FP_PATCH1 = "20000000197";
    public const string FP_PATCH2 = "20000000198";
    public const string FP_PATCH3 = "20000000199";
    /// <summary>
    /// The SSE_* codes repeat FPEX, FPMAP and PER_FPU: 192 to 194.
    /// </summary>
    public const string SSE_DP_OFF = "20000000192";
    public const string SSE_IP_OFF = "20000000193";
    public const string SSE_OP = "20000000194";
    public const string FCTRL = "2000000019A";
    public const string FPSR = "2000000019B";

    //  Data Cache and Instruction Cache Registers (class #2, subclass #2)
    public const string DC_ADDR = "200000001A0";
    public const string DC_INVLPG = "200000001A1";
    public const string DC_DATA_LO = "200000001A2";
    public const string DC_DATA_HI = "200000001A3";
    /// <summary>
    /// DC_MCA_CTL at 1A4 has no LO/HI halves, while STAT and ADDR have them at 1A6/1A7 and 1A8/1A9.
    /// Codes 1A5, 1AA and 1AB carry no name.
    /// </summary>
    public const string DC_MCA_CTL = "200000001A4";
    public const string DC_MCA_STAT = "200000001A6";
    public const string DC_MCA_STAT_LO = "200000001A6";
    public const string DC_MCA_STAT_HI = "200000001A7";
    public const string DC_MCA_ADDR = "200000001A8";
    public const string DC_MCA_ADDR_LO = "200000001A8";
    public const string DC_MCA_ADDR_HI = "200000001A9";
    public const string DC_CFG = "200000001AC";
    public const string DC_BIST = "200000001AD";
    /// <summary>
    /// PER_EX and DC_SCRUB_CORR share code 1AF, and this entry appears out of order before
    /// DC_SCRUB_ADDR at 1AE.
    /// </summary>
    public const string PER_EX = "200000001AF";
    public const string DC_SCRUB_ADDR = "200000001AE";
    public const string DC_SCRUB_CORR = "200000001AF";
    /// <summary>
    /// IC_DR0..IC_DR3 take 1B0..1B3, and the code-segment base, limit and attribute follow at
    /// 1B4..1B6 in that order.
    /// </summary>
    public const string IC_DR0 = "200000001B0";
    public const string IC_DR1 = "200000001B1";
    public const string IC_DR2 = "200000001B2";
    public const string IC_DR3 = "200000001B3";
    public const string IC_CS_BASE = "200000001B4";
    public const string IC_CS_LIMIT = "200000001B5";
    public const string IC_CS_ATTR = "200000001B6";
    /// <summary>
    /// IC_MCA_CTL at 1B7 has no halves, and the STAT pair starts at 1B9, leaving 1B8 unnamed. After
    /// ADDR_HI at 1BC, codes 1BD and 1BE carry no name before PC_DATA_LO.
    /// </summary>
    public const string IC_MCA_CTL = "200000001B7";
    public const string IC_MCA_STAT = "200000001B9";
    public const string IC_MCA_STAT_LO = "200000001B9";
    public const string IC_MCA_STAT_HI = "200000001BA";
    public const string IC_MCA_ADDR = "200000001BB";
    public const string IC_MCA_ADDR_LO = "200000001BB";
    public const string IC_MCA_ADDR_HI = "200000001BC";
    /// <summary>
    /// PC_DATA_LO sits at 1BF, but PC_DATA_HI is at 1D1, not 1C0. The ME_* block below takes
    /// 1C0..1CF.
    /// </summary>
    public const string PC_DATA_LO = "200000001BF";
    /// <summary>
    /// IC_DR0_ADDR_MASK, IC_CTL and IC_FATAL end in the same three digits as their _MSR twins: 1D0,
    /// 1D6 and 1DC. The prefixes differ, 2000000 here against 300C0012 there, so the strings are
    /// not equal and cannot stand in for each other.
    /// </summary>
    public const string IC_DR0_ADDR_MASK = "200000001D0";
    public const string PC_DATA_HI = "200000001D1";
    public const string IC_DATA_LO = "200000001D2";
    /// <summary>
    /// IC_DATA_LO at 1D2 shares its low digits with the ICache Data and Predecode array tails,
    /// C00121D2. IC_ADDR at 1D4 shares its low digits with the ICache Addr tail.
    /// </summary>
    public const string IC_DATA_HI = "200000001D3";
    public const string IC_ADDR = "200000001D4";
    public const string IC_PERF = "200000001D5";
    public const string IC_CTL = "200000001D6";
    public const string IC_CFG = "200000001D7";
    /// <summary>
    /// MBOX_IN and MBOX_OUT here are class 2 codes at 1D8 and 1D9. They are separate strings from
    /// MBOX_IN_MSR and MBOX_OUT_MSR in the MSR block.
    /// </summary>
    public const string MBOX_IN = "200000001D8";
    public const string MBOX_OUT = "200000001D9";
    /// <summary>
    /// CLK_CTL repeats MBOX_OUT's code.
    /// </summary>
    public const string CLK_CTL = "200000001D9";
    public const string HDTCMD = "200000001DA";
    public const string HDTDATA = "200000001DB";
    public const string IC_FATAL = "200000001DC";
    /// <summary>
    /// With UTIL at 1DF, every code from 1D0 to 1DF has at least one name.
    /// </summary>
    public const string CPUID = "200000001DD";
    public const string MANID = "200000001DE";
    public const string UTIL = "200000001DF";

    //  Memexpctl registers (class #2, subclass #2)
    public const string ME_PWORD_0L = "200000001C0";
    /// <summary>
    /// Each ME_PWORD pair takes L at 0x1C0 + 2n and H one above, so pair 2 spans 1C4 and 1C5.
    /// ME_PSEQCTL and ME_PADDR follow at 1C6 and 1C7.
    /// </summary>
    public const string ME_PWORD_0H = "200000001C1";
    public const string ME_PWORD_1L = "200000001C2";
    public const string ME_PWORD_1H = "200000001C3";
    public const string ME_PWORD_2L = "200000001C4";
    public const string ME_PWORD_2H = "200000001C5";
    public const string ME_PSEQCTL = "200000001C6";
    public const string ME_PADDR = "200000001C7";
    /// <summary>
    /// Breakpoint register n sits at 0x1C8 + n, so REG7 takes 1CF, and the ME block fills 1C0..1CF
    /// with no gap.
    /// </summary>
    public const string ME_BKPT_REG0 = "200000001C8";
    public const string ME_BKPT_REG1 = "200000001C9";
    public const string ME_BKPT_REG2 = "200000001CA";
    public const string ME_BKPT_REG3 = "200000001CB";
    public const string ME_BKPT_REG4 = "200000001CC";
    public const string ME_BKPT_REG5 = "200000001CD";
    public const string ME_BKPT_REG6 = "200000001CE";
    public const string ME_BKPT_REG7 = "200000001CF";
    /// <summary>
    /// This name is spelled PERMONO with the letter O, unlike PERMON1..3. Callers must use it
    /// exactly as written.
    /// </summary>
    public const string PERMONO_CTL = "200000001E0";
    /// <summary>
    /// PERMON1..3_CTL continue from 1E0 as 0x1E0 + n. ME_SLINE then jumps to 1F0, leaving 1E4..1EF
    /// unnamed.
    /// </summary>
    public const string PERMON1_CTL = "200000001E1";
    public const string PERMON2_CTL = "200000001E2";
    public const string PERMON3_CTL = "200000001E3";
    public const string ME_SLINE = "200000001F0";
    /// <summary>
    /// HDT_DATA_HI sits at 24C among the Emem codes rather than beside HDTCMD and HDTDATA at 1DA
    /// and 1DB. It takes the slot that Emem offset 004Ch would map to, and no Emem004Ch name
    /// exists.
    /// </summary>
    public const string HDT_DATA_HI = "2000000024C";

    /// <summary>
    /// These long-form names are aliases of the LS_/DC_/IC_ MCA codes above. They add no new
    /// registers.
    /// </summary>
    public const string LoadStore_MCA_CTL = "20000000023";
    public const string LoadStore_MCA_STAT = "20000000025";
    public const string LoadStore_MCA_ADDR = "20000000027";
    /// <summary>
    /// DCache_MCA_CTL, like DC_MCA_CTL, is a single code with no LO/HI halves, while the STAT and
    /// ADDR aliases sit on the low half of a pair.
    /// </summary>
    public const string DCache_MCA_CTL = "200000001A4";
    public const string DCache_MCA_STAT = "200000001A6";
    public const string DCache_MCA_ADDR = "200000001A8";
    public const string ICache_MCA_CTL = "200000001B7";
    public const string ICache_MCA_STAT = "200000001B9";
    public const string ICache_MCA_ADDR = "200000001BB";
    /// <summary>
    /// The Emem names give an offset, and the code is 0x200 plus that offset. For example,
    /// Emem0024h becomes 200 + 24 = 224, and Emem01FCh becomes 3FC. Offsets 0150h..015Ch are absent
    /// from this run because EmemDR0..DR3 hold codes 350..35C.
    /// </summary>
    public const string Emem0024h = "20000000224";
    /// <summary>
    /// Together with the named registers, the Emem offsets give every multiple of 4 from 200 to 3FC
    /// at least one name. Codes 200..21C are the selectors and 220..230 the CRs, with Emem0024h at
    /// 224. EmemTRLimit is at 238, EmemSMMBase at 240, EmemDR6 at 248 and HDT_DATA_HI at 24C, and
    /// Emem names fill the rest.
    /// </summary>
    public const string Emem0034h = "20000000234";
    public const string Emem003Ch = "2000000023C";
    public const string Emem0044h = "20000000244";
    public const string Emem0050h = "20000000250";
    public const string Emem0054h = "20000000254";
    public const string Emem0058h = "20000000258";
    public const string Emem005Ch = "2000000025C";
    public const string Emem0060h = "20000000260";
    public const string Emem0064h = "20000000264";
    public const string Emem0068h = "20000000268";
    public const string Emem006Ch = "2000000026C";
    public const string Emem0070h = "20000000270";
    public const string Emem0074h = "20000000274";
    public const string Emem0078h = "20000000278";
    public const string Emem007Ch = "2000000027C";
    public const string Emem0080h = "20000000280";
    public const string Emem0084h = "20000000284";
    public const string Emem0088h = "20000000288";
    public const string Emem008Ch = "2000000028C";
    public const string Emem0090h = "20000000290";
    public const string Emem0094h = "20000000294";
    public const string Emem0098h = "20000000298";
    public const string Emem009Ch = "2000000029C";
    public const string Emem00A0h = "200000002A0";
    public const string Emem00A4h = "200000002A4";
    public const string Emem00A8h = "200000002A8";
    public const string Emem00ACh = "200000002AC";
    public const string Emem00B0h = "200000002B0";
    public const string Emem00B4h = "200000002B4";
    public const string Emem00B8h = "200000002B8";
    public const string Emem00BCh = "200000002BC";
    public const string Emem00C0h = "200000002C0";
    public const string Emem00C4h = "200000002C4";
    public const string Emem00C8h = "200000002C8";
    public const string Emem00CCh = "200000002CC";
    public const string Emem00D0h = "200000002D0";
    public const string Emem00D4h = "200000002D4";
    public const string Emem00D8h = "200000002D8";
    public const string Emem00DCh = "200000002DC";
    public const string Emem00E0h = "200000002E0";
    public const string Emem00E4h = "200000002E4";
    public const string Emem00E8h = "200000002E8";
    public const string Emem00ECh = "200000002EC";
    public const string Emem00F0h = "200000002F0";
    public const string Emem00F4h = "200000002F4";
    public const string Emem00F8h = "200000002F8";
    public const string Emem00FCh = "200000002FC";
    /// <summary>
    /// The offset is added in hex, so offset 0100h gives 0x200 + 0x100 = 0x300, and the code reads
    /// 20000000300.
    /// </summary>
    public const string Emem0100h = "20000000300";
    public const string Emem0104h = "20000000304";
    public const string Emem0108h = "20000000308";
    public const string Emem010Ch = "2000000030C";
    public const string Emem0110h = "20000000310";
    public const string Emem0114h = "20000000314";
    public const string Emem0118h = "20000000318";
    public const string Emem011Ch = "2000000031C";
    public const string Emem0120h = "20000000320";
    public const string Emem0124h = "20000000324";
    public const string Emem0128h = "20000000328";
    public const string Emem012Ch = "2000000032C";
    public const string Emem0130h = "20000000330";
    public const string Emem0134h = "20000000334";
    public const string Emem0138h = "20000000338";
    public const string Emem013Ch = "2000000033C";
    public const string Emem0140h = "20000000340";
    public const string Emem0144h = "20000000344";
    public const string Emem0148h = "20000000348";
    public const string Emem014Ch = "2000000034C";
    public const string Emem0160h = "20000000360";
    public const string Emem0164h = "20000000364";
    public const string Emem0168h = "20000000368";
    public const string Emem016Ch = "2000000036C";
    public const string Emem0170h = "20000000370";
    public const string Emem0174h = "20000000374";
    public const string Emem0178h = "20000000378";
    public const string Emem017Ch = "2000000037C";
    public const string Emem0180h = "20000000380";
    public const string Emem0184h = "20000000384";
    public const string Emem0188h = "20000000388";
    public const string Emem018Ch = "2000000038C";
    public const string Emem0190h = "20000000390";
    public const string Emem0194h = "20000000394";
    public const string Emem0198h = "20000000398";
    public const string Emem019Ch = "2000000039C";
    public const string Emem01A0h = "200000003A0";
    public const string Emem01A4h = "200000003A4";
    public const string Emem01A8h = "200000003A8";
    public const string Emem01ACh = "200000003AC";
    public const string Emem01B0h = "200000003B0";
    public const string Emem01B4h = "200000003B4";
    public const string Emem01B8h = "200000003B8";
    public const string Emem01BCh = "200000003BC";
    public const string Emem01C0h = "200000003C0";
    public const string Emem01C4h = "200000003C4";
    public const string Emem01C8h = "200000003C8";
    public const string Emem01CCh = "200000003CC";
    public const string Emem01D0h = "200000003D0";
    public const string Emem01D4h = "200000003D4";
    public const string Emem01D8h = "200000003D8";
    public const string Emem01DCh = "200000003DC";
    public const string Emem01E0h = "200000003E0";
    public const string Emem01E4h = "200000003E4";
    public const string Emem01E8h = "200000003E8";
    public const string Emem01ECh = "200000003EC";
    public const string Emem01F0h = "200000003F0";
    public const string Emem01F4h = "200000003F4";
    public const string Emem01F8h = "200000003F8";
    public const string Emem01FCh = "200000003FC";
    /// <summary>
    /// The third digit is 1 here, while EmemCR2 is 200...228. The two codes differ, even though the
    /// low digits match.
    /// </summary>
    public const string CR2 = "20100000228";
    /// <summary>
    /// CR8 shares its low digits, 2A8, with Emem00A8h, just as CR2 shares 228 with EmemCR2. Only
    /// the third digit, 1 here and 0 there, tells the strings apart.
    /// </summary>
    public const string CR8 = "201000002A8";

    //  Array Access Register definitions (class #A)
    //  L1 Data Cache Array Access Registers (subclass #0)
    public const string DCacheTagAddr = "A00C00121A0";
    /// <summary>
    /// An array code is A, then a two-digit array index, then eight trailing digits that match an
    /// SRB code's tail. Index 00 with tail C00121A2 gives DCacheTagData.
    /// </summary>
    public const string DCacheTagData = "A00C00121A2";
    /// <summary>
    /// TagCData uses array index 06, after LRU at 05, but it is listed here beside TagData.
    /// </summary>
    public const string DCacheTagCData = "A06C00121A2";
    /// <summary>
    /// Data-cache indices 00..05 each take one Addr/Data pair, in the order Tag, Data, EMA, L1TLB,
    /// L2TLB, LRU. Only the index digits change from pair to pair.
    /// </summary>
    public const string DCacheDataAddr = "A01C00121A0";
    public const string DCacheDataData = "A01C00121A2";
    public const string DCacheEMAAddr = "A02C00121A0";
    public const string DCacheEMAData = "A02C00121A2";
    public const string DCacheL1TLBAddr = "A03C00121A0";
    public const string DCacheL1TLBData = "A03C00121A2";
    public const string DCacheL2TLBAddr = "A04C00121A0";
    public const string DCacheL2TLBData = "A04C00121A2";
    public const string DCacheLRUAddr = "A05C00121A0";
    public const string DCacheLRUData = "A05C00121A2";

    //  L1 Instruction Cache Array Access Registers (subclass #1)
    public const string ICacheTagAddr = "A07C00121D4";
    /// <summary>
    /// Every ICache Addr entry ends in C00121D4, but the Data tails vary. Most end in C00121BF,
    /// while the Data and Predecode arrays end in C00121D2.
    /// </summary>
    public const string ICacheTagData = "A07C00121BF";
    public const string ICacheDataAddr = "A08C00121D4";
    public const string ICacheDataData = "A08C00121D2";
    /// <summary>
    /// Index 09 has only a data code, as BranchTargetData at index 0F does. Indices 07..0E are
    /// otherwise Addr/Data pairs.
    /// </summary>
    public const string ICachePredecodeData = "A09C00121D2";
    public const string ICacheL1TLBAddr = "A0AC00121D4";
    public const string ICacheL1TLBData = "A0AC00121BF";
    public const string ICacheL2TLBAddr = "A0BC00121D4";
    public const string ICacheL2TLBData = "A0BC00121BF";
    public const string ICacheLRUAddr = "A0CC00121D4";
    public const string ICacheLRUData = "A0CC00121BF";
    public const string ICacheBranchSelectorAddr = "A0DC00121D4";
    public const string ICacheBranchSelectorData = "A0DC00121BF";
    public const string ICacheBimodalCounterAddr = "A0EC00121D4";
    public const string ICacheBimodalCounterData = "A0EC00121BF";
    /// <summary>
    /// This entry has a data code but no matching Addr code.
    /// </summary>
    public const string ICacheBranchTargetData = "A0FC00121BF";

    //  L2 Cache Array Access Registers (subclass #2)
    public const string L2CacheTagAddr = "A10C0012168";
    /// <summary>
    /// L2 array indices 10..12 each use tail C0012168 for Addr. The Data tail is C0012169 for Tag
    /// and Data, but C001216A for ECCScrub.
    /// </summary>
    public const string L2CacheTagData = "A10C0012169";
    public const string L2CacheDataAddr = "A11C0012168";
    public const string L2CacheDataData = "A11C0012169";
    public const string L2CacheECCScrubAddr = "A12C0012168";
    public const string L2CacheECCScrubData = "A12C001216A";

    //  L2 Prefetch Data Cache Array Access Registers (subclass #3)
    public const string PDCAddress = "A18C0012100";
    /// <summary>
    /// The prefetch array uses index 18, with Addr tail C0012100 and Data tail C0012101. Index 19
    /// has only PDCLRUData, and FlushFilterData at index 1A also ends in C0012101. Indices 13..17
    /// carry no name.
    /// </summary>
    public const string PDCArrayData = "A18C0012101";
    public const string PDCLRUData = "A19C0012101";

    //  Flush Filter Array Access register (subclass #4)
    public const string FlushFilterData = "A1AC0012101";

    //  Northbridge Configuration Registers (class #b)
    public const string OutputDriverCompensationControlA = "B0000000000";
    /// <summary>
    /// Each register has an A code and a B code 0x20 above it. OutputDriverCompensationControlA at
    /// 00 pairs with B at 20, and WriteDataTimingLowA at 01 pairs with B at 21.
    /// </summary>
    public const string OutputDriverCompensationControlB = "B0000000020";
    public const string WriteDataTimingLowA = "B0000000001";
    public const string WriteDataTimingLowB = "B0000000021";
    public const string WriteDataTimingHighA = "B0000000002";
    public const string WriteDataTimingHighB = "B0000000022";
    public const string WriteECCTimingA = "B0000000003";
    public const string WriteECCTimingB = "B0000000023";
    public const string AddressCommandTimingControlA = "B0000000004";
    public const string AddressCommandTimingControlB = "B0000000024";
    public const string ReadDQSTimingControlLowA = "B0000000005";
    public const string ReadDQSTimingControlLowB = "B0000000025";
    public const string ReadDQSTimingControlHighA = "B0000000006";
    public const string ReadDQSTimingControlHighB = "B0000000026";
    public const string ReadDQSECCTimingControlA = "B0000000007";
    public const string ReadDQSECCTimingControlB = "B0000000027";
    /// <summary>
    /// DLLStatusDataA at 0A has no B partner at 2A. Codes 08, 09 and 0B..0F carry no name before
    /// the chip-select entries at 10.
    /// </summary>
    public const string DLLStatusDataA = "B000000000A";
    /// <summary>
    /// The chip-select groups step by 3: 10, 13, 16 and 19, with B at +0x20.
    /// </summary>
    public const string DQSReceiverEnableTimingCtrlChipSelects01A = "B0000000010";
    public const string DQSReceiverEnableTimingCtrlChipSelects01B = "B0000000030";
    public const string DQSReceiverEnableTimingCtrlChipSelects23A = "B0000000013";
    public const string DQSReceiverEnableTimingCtrlChipSelects23B = "B0000000033";
    public const string DQSReceiverEnableTimingCtrlChipSelects45A = "B0000000016";
    public const string DQSReceiverEnableTimingCtrlChipSelects45B = "B0000000036";
    public const string DQSReceiverEnableTimingCtrlChipSelects67A = "B0000000019";
    public const string DQSReceiverEnableTimingCtrlChipSelects67B = "B0000000039";

    //  MSR Values
    public const string TscHigh = "Time Stamp Counter High";
    /// <summary>
    /// Several of these labels have twelve-digit counterparts at the end of the class, such as
    /// TS_CTR_LOW for TscLow and TRIGGER_EVENT_0_CMD_LOW for Trigger0CmdLow. The class holds no map
    /// between a label and its code.
    /// </summary>
    public const string TscLow = "Time Stamp Counter Low";
    public const string TraceStart = "Trace Start";
    public const string TraceCapture = "Trace Capture";
    public const string TraceStop = "Trace Stop";
    /// <summary>
    /// BaseLimit here holds label text, while BASE_LIMIT below, which differs only in case and
    /// underscore, holds the code 1200000000B8. TraceStart and TRACE_START differ the same way, so
    /// the spelling decides whether a caller gets a label or a code.
    /// </summary>
    public const string BaseLimit = "Trace Buffer Base/Limit Address";
    public const string AddressPointer = "Trace Buffer Address Pointer";
    public const string TraceControl = "Trace Control";
    public const string Trigger0CmdHigh = "Trigger Event 0 Command High";
    public const string Trigger0MaskHigh = "Trigger Event 0 Mask High";
    public const string Trigger0CmdLow = "Trigger Event 0 Command Low";
    public const string Trigger0MaskLow = "Trigger Event 0 Mask Low";
    public const string Trigger1CmdHigh = "Trigger Event 1 Command High";
    public const string Trigger1MaskHigh = "Trigger Event 1 Mask High";
    public const string Trigger1CmdLow = "Trigger Event 1 Command Low";
    public const string Trigger1MaskLow = "Trigger Event 1 Mask Low";

    /// <summary>
    /// The VM_*PhyAddress codes are class 2 and step by 8 from 4A0. The C-class VM fields below use
    /// the low digits as offsets of varying width, e.g. 2 apart for CR/DR intercepts and 8 apart
    /// for 64-bit fields.
    /// </summary>
    public const string VM_IOPermissionBasePhyAddress = "200000004A0";
    public const string VM_MSRPermissionBasePhyAddress = "200000004A8";
    public const string VM_HostSavePhyAddress = "200000004B0";
    public const string VM_CBPhysicalAddress = "200000004B8";
    public const string VM_TSCOffset = "200000004C0";
    /// <summary>
    /// VM_Emem02C8 follows the Emem rule: 0x200 + 0x2C8 = 0x4C8. It is the last of the six class 2
    /// VM entries that step by 8 from 4A0.
    /// </summary>
    public const string VM_Emem02C8 = "200000004C8";
    /// <summary>
    /// The CR and DR intercept entries take 000..006, and the exception and vector intercepts take
    /// 008 and 00C. Code 00A and codes 00E..03F carry no name before VM_IOPermissionPABase at 040.
    /// </summary>
    public const string VM_InterceptCRRead = "C0000000000";
    public const string VM_InterceptCRWrite = "C0000000002";
    public const string VM_InterceptDRRead = "C0000000004";
    public const string VM_InterceptDRWrite = "C0000000006";
    public const string VM_InterceptExcept = "C0000000008";
    public const string VM_InterceptVector = "C000000000C";
    /// <summary>
    /// VM_IOPermissionPABase and VM_IOPermissionBasePhyAddress have near-identical names but
    /// different classes and codes, C...040 against 2...4A0. The two MSR permission entries differ
    /// the same way.
    /// </summary>
    public const string VM_IOPermissionPABase = "C0000000040";
    public const string VM_MSRPermissionPABase = "C0000000048";
    public const string VM_TSCOffsetToAdd = "C0000000050";
    /// <summary>
    /// VM_GuestASID at 058 and VM_TLBControl at 05A sit 2 apart within one 8-step slot.
    /// VM_GuestVirtualScheduling resumes the 8-step at 060.
    /// </summary>
    public const string VM_GuestASID = "C0000000058";
    public const string VM_TLBControl = "C000000005A";
    public const string VM_GuestVirtualScheduling = "C0000000060";
    public const string VM_InterruptShadow = "C0000000068";
    public const string VM_ExitCode = "C0000000070";
    public const string VM_ExitInfo1 = "C0000000078";
    public const string VM_ExitInfo2 = "C0000000080";
    public const string VM_ExitIntInfo = "C0000000088";
    public const string VM_NestedPageTableCtrl = "C0000000090";
    /// <summary>
    /// VM_EventInjection at 0A8 follows VM_NestedPageTableCtrl at 090, leaving 098 and 0A0 unnamed.
    /// VM_HostCR3 at 0B0 is the last code below the segment blocks at 400.
    /// </summary>
    public const string VM_EventInjection = "C00000000A8";
    public const string VM_HostCR3 = "C00000000B0";
    /// <summary>
    /// Each guest segment takes 0x10: Sel +0, Attr +2, Limit +4, Base +8. The blocks run ES, CS,
    /// SS, DS, FS, GS, GDTR, LDTR, IDTR, TR, from 400 to 490.
    /// </summary>
    public const string VM_ESSel = "C0000000400";
    public const string VM_ESAttr = "C0000000402";
    public const string VM_ESLimit = "C0000000404";
    public const string VM_ESBase = "C0000000408";
    public const string VM_CSSel = "C0000000410";
    public const string VM_CSAttr = "C0000000412";
    public const string VM_CSLimit = "C0000000414";
    public const string VM_CSBase = "C0000000418";
    public const string VM_SSSel = "C0000000420";
    public const string VM_SSAttr = "C0000000422";
    public const string VM_SSLimit = "C0000000424";
    public const string VM_SSBase = "C0000000428";
    public const string VM_DSSel = "C0000000430";
    public const string VM_DSAttr = "C0000000432";
    public const string VM_DSLimit = "C0000000434";
    public const string VM_DSBase = "C0000000438";
    public const string VM_FSSel = "C0000000440";
    public const string VM_FSAttr = "C0000000442";
    public const string VM_FSLimit = "C0000000444";
    public const string VM_FSBase = "C0000000448";
    public const string VM_GSSel = "C0000000450";
    public const string VM_GSAttr = "C0000000452";
    public const string VM_GSLimit = "C0000000454";
    public const string VM_GSBase = "C0000000458";
    public const string VM_GDTRSel = "C0000000460";
    public const string VM_GDTRAttr = "C0000000462";
    public const string VM_GDTRLimit = "C0000000464";
    public const string VM_GDTRBase = "C0000000468";
    public const string VM_LDTRSel = "C0000000470";
    public const string VM_LDTRAttr = "C0000000472";
    public const string VM_LDTRLimit = "C0000000474";
    public const string VM_LDTRBase = "C0000000478";
    public const string VM_IDTRSel = "C0000000480";
    public const string VM_IDTRAttr = "C0000000482";
    public const string VM_IDTRLimit = "C0000000484";
    /// <summary>
    /// For example, IDTR is block 8 counting from ES, so its fields start at 0x400 + 8 * 0x10 =
    /// 0x480, and its Base lands at 0x488.
    /// </summary>
    public const string VM_IDTRBase = "C0000000488";
    public const string VM_TRSel = "C0000000490";
    public const string VM_TRAttr = "C0000000492";
    public const string VM_TRLimit = "C0000000494";
    public const string VM_TRBase = "C0000000498";
    /// <summary>
    /// VM_CPL at 4CB is the only VM code with an odd last digit. VM_EFER follows at 4D0.
    /// </summary>
    public const string VM_CPL = "C00000004CB";
    public const string VM_EFER = "C00000004D0";
    /// <summary>
    /// These registers are listed as CR4, CR3, CR0, DR7, DR6, and their codes rise by 8 in that
    /// order from 548 to 568. A higher register number therefore does not mean a higher code.
    /// </summary>
    public const string VM_CR4 = "C0000000548";
    public const string VM_CR3 = "C0000000550";
    public const string VM_CR0 = "C0000000558";
    public const string VM_DR7 = "C0000000560";
    public const string VM_DR6 = "C0000000568";
    public const string VM_RFLAGS = "C0000000570";
    public const string VM_RIP = "C0000000578";
    /// <summary>
    /// After VM_RIP at 578 the codes jump to VM_RSP at 5D8 and VM_RAX at 5F8. They then rise by 8
    /// from VM_STAR at 600 to VM_SysEnterEIP at 638.
    /// </summary>
    public const string VM_RSP = "C00000005D8";
    public const string VM_RAX = "C00000005F8";
    public const string VM_STAR = "C0000000600";
    public const string VM_LSTAR = "C0000000608";
    public const string VM_CSTAR = "C0000000610";
    public const string VM_SFMask = "C0000000618";
    public const string VM_KernelGsBase = "C0000000620";
    public const string VM_SysEnterCS = "C0000000628";
    public const string VM_SysEnterESP = "C0000000630";
    public const string VM_SysEnterEIP = "C0000000638";
    /// <summary>
    /// VM_CR2 at 640 sits after the SYSENTER entries, apart from the other VM CR codes at 548..558.
    /// VM_GuestPAT at 668 is the highest VM code.
    /// </summary>
    public const string VM_CR2 = "C0000000640";
    public const string VM_GuestPAT = "C0000000668";

    /// <summary>
    /// These codes are twelve characters long, one more than every other RegID. Code that assumes a
    /// fixed width would misread them. They step by 4 from B0 to EC.
    /// </summary>
    public const string TS_CTR_LOW = "1200000000B0";
    /// <summary>
    /// Each entry is 4 above the one before, so counting from TS_CTR_LOW at B0,
    /// TRIGGER_EVENT_1_MASK_HIGH, the fifteenth after it, gets 0xB0 + 15 * 4 = 0xEC.
    /// </summary>
    public const string TS_CTR_HIGH = "1200000000B4";
    public const string BASE_LIMIT = "1200000000B8";
    public const string ADDR_POINTER = "1200000000BC";
    public const string TRACE_CONTROL = "1200000000C0";
    /// <summary>
    /// In code order the trace entries run CONTROL, START, STOP, CAPTURE, from C0 to CC, while the
    /// labels above list Start, Capture and Stop before Control. The order of one list does not
    /// give the order of the other.
    /// </summary>
    public const string TRACE_START = "1200000000C4";
    public const string TRACE_STOP = "1200000000C8";
    public const string TRACE_CAPTURE = "1200000000CC";
    /// <summary>
    /// Within each trigger the order is CMD_LOW, CMD_HIGH, MASK_LOW, MASK_HIGH, so trigger 1's
    /// block is trigger 0's plus 0x10: CMD_LOW moves from D0 to E0.
    /// </summary>
    public const string TRIGGER_EVENT_0_CMD_LOW = "1200000000D0";
    public const string TRIGGER_EVENT_0_CMD_HIGH = "1200000000D4";
    public const string TRIGGER_EVENT_0_MASK_LOW = "1200000000D8";
    public const string TRIGGER_EVENT_0_MASK_HIGH = "1200000000DC";
    public const string TRIGGER_EVENT_1_CMD_LOW = "1200000000E0";
    public const string TRIGGER_EVENT_1_CMD_HIGH = "1200000000E4";
    public const string TRIGGER_EVENT_1_MASK_LOW = "1200000000E8";
    public const string TRIGGER_EVENT_1_MASK_HIGH = "1200000000EC";

    /// <summary>
    /// The class holds only constants. An instance carries no state, and every field can be used
    /// through the type name.
    /// </summary>
    public RegIds()
    {
    }
  }
}
