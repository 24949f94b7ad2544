/*
 * Models how one address is cached and routed. Create reads a shared static list of register
 * snapshots, tests APIC, SMM ASEG, TSEG, PAT, fixed MTRR, IORR and variable MTRR conditions in
 * that priority, and initializes the chosen subclass. SetupRegsList must run first to fill and
 * read that list; Initialize then copies entries into per-object fields. GetValuePHYS_TYPE has the
 * virtual SetMemoryType and SetMemoryBus hooks fill the type and bus codes, then packs them into
 * one value. Registers are serialized by ID and rebound to the core found by its saved mask.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public class MemoryMapping : ISerializable
    {
        #region enums
        /// <summary>
        /// The base GetBusType returns only IO_BUS or DRAM_BUS; the last two members are never
        /// produced by it.
        /// </summary>
        public enum MEMORY_BUS
        {
            IO_BUS = 0,
            DRAM_BUS,
            NUM_MEMORYBUS,
            INVALID_MEMORYBUS
        }
        /// <summary>
        /// Values 0–7 are the encodings kept in m_memTypeEncoding and packed by GetPhysTypeValue;
        /// NUM_MEMORYTYPE and INVALID_MEMTYPE lie above that range.
        /// </summary>
        protected enum MEMORY_TYPE
        {
            UC = 0,
            WC,
            UNKNOWN_MEMTYPE,
            CD,
            WT,
            WP,
            WB,
            UC_MINUS,
            NUM_MEMORYTYPE,
            INVALID_MEMTYPE
        }
        /// <summary>
        /// Tags returned by GetMemoryMapType so callers can tell which subclass Create picked;
        /// GetMemoryMapTypeStr turns them into labels.
        /// </summary>
        protected enum MEMORYMAP_TYPE
        {
            BASIC_MEM_MAP = 0,
            APIC_MEM,
            BASIC_SMM,
            BASIC_MTRR_IORR,
            ASEG,
            TSEG,
            FIXEDMTRR,
            VARIABLEMTRR,
            IORR,
            PAT,
            NUM_MEMORYMAP_TYPE
        }
        /// <summary>
        /// Index of each register in m_regsList: the first 12 follow m_MemMapRegIds and PAT_MSR
        /// onward follows m_MTRRRegIds, so reordering either array requires reordering this enum to
        /// match.
        /// </summary>
        protected enum MEM_MAP_REGS
        {
            SMM_ADDR_MSR = 0,
            SMM_MASK_MSR,
            MTRR_DEF_TYPE,
            SYSCFG_MSR,
            DEBUG_STATUS_MSR,
            CR0_MSR,
            APIC_BASE_MSR,
            IORR_BASE_0,
            IORR_BASE_1,
            IORR_MASK_0,
            IORR_MASK_1,
            CPUID_EXT_FEATURES,
            PAT_MSR,
            MTRR_FIX_64K00,
            MTRR_FIX_04K_0,
            MTRR_FIX_04K_1,
            MTRR_FIX_04K_2,
            MTRR_FIX_04K_3,
            MTRR_FIX_04K_4,
            MTRR_FIX_04K_5,
            MTRR_FIX_04K_6,
            MTRR_FIX_04K_7,
            MTRR_PHYS_BASE_0,
            MTRR_PHYS_BASE_1,
            MTRR_PHYS_BASE_2,
            MTRR_PHYS_BASE_3,
            MTRR_PHYS_BASE_4,
            MTRR_PHYS_BASE_5,
            MTRR_PHYS_BASE_6,
            MTRR_PHYS_BASE_7,
            MTRR_PHYS_MASK_0,
            MTRR_PHYS_MASK_1,
            MTRR_PHYS_MASK_2,
            MTRR_PHYS_MASK_3,
            MTRR_PHYS_MASK_4,
            MTRR_PHYS_MASK_5,
            MTRR_PHYS_MASK_6,
            MTRR_PHYS_MASK_7,
            MTRR_FIX_16K_0,
            MTRR_FIX_16K_1,
            NUM_REGS
        } ;
		#endregion enums	  

	    #region definitions
	    protected const UInt64 MASK51_12 = (UInt64)0x3FFFFFFFFF000;
        /// <summary>
        /// Bus codes for m_memBus: bit 1 selects DRAM for reads and bit 0 for writes (see
        /// GetBusType), so 3 routes both directions to DRAM and 0 routes both to IO.
        /// </summary>
        protected const byte DRAMBUS_ENCODE = 3;
        protected const byte IOBUS_ENCODE = 0;
        protected const byte RDDRAM_BIT = 4;
        protected const byte WRDRAM_BIT = 3;
        protected const byte MEMTYPE_MASK = 7;
        protected const UInt64 MSR_ADDR_MTRRPHYSMASK0 = (UInt64)0x00000201;
        protected const UInt64 APIC_BASE_ADDR_MASK = (UInt64)0xFFFFFFF000;     // bit 12 to bit 39
        protected const UInt64 MSR_ADDR_MTRRFIX64K00 = (UInt64)0x00000250;
        protected const UInt64 MSR_ADDR_MTRRFIX16K80 = (UInt64)0x00000258;
        protected const UInt64 MSR_ADDR_MTRRFIX04KC0 = (UInt64)0x00000268;
        protected const UInt64 MSR_ADDR_MTRRPHYSBASE0 = (UInt64)0x00000200;
        /// <summary>
        /// Byte counts used in address arithmetic; FIXEDMTRR04K_INV (4 KB) also sets the step
        /// between NextMemTypeAddr values.
        /// </summary>
        protected const UInt64 FIXEDMTRR64K_INV = (UInt64)0x10000;	    // inverse of 64KB
        protected const UInt64 FIXEDMTRR64K_UP = (UInt64)0x80000;		// 64*8*1K
        protected const UInt64 FIXEDMTRR16K_INV = (UInt64)0x4000;		// inverse of 16KB
        protected const UInt64 FIXEDMTRR16K_RANGE = (UInt64)0x20000;
        protected const UInt64 FIXEDMTRR16K_UP = (UInt64)0xC0000;	    // 128K + (16*8*1K)
        protected const UInt64 FIXEDMTRR04K_INV = (UInt64)0x1000;		// inverse of 4KB
        protected const UInt64 FIXEDMTRR04K_RANGE = (UInt64)0x8000;
        protected const UInt64 FIXEDMTRR04K_UP = (UInt64)0x100000;
        #endregion definitions

        #region Static_data
        /// <summary>
        /// IDs of the 12 entries loaded by SetupRegsList, in MEM_MAP_REGS order from SMM_ADDR_MSR
        /// to CPUID_EXT_FEATURES.
        /// </summary>
        protected static string[] m_MemMapRegIds = 
        {
            "300C0010112", 
            "300C0010113", 
            "300000002FF", 
            "300C0010010",
            "300C0011006", 
            "20000000000", 
            "3000000001B", 
            "300C0010016", 
            "300C0010018",
            "300C0010017",
            "300C0010019", 
            "300C0011005"
        };
        /// <summary>
        /// The 28 IDs appended by MTRR_IORR.Initialize, in MEM_MAP_REGS order from PAT_MSR to
        /// MTRR_FIX_16K_1, with the eight bases and eight masks as two separate groups.
        /// </summary>
        protected static string[] m_MTRRRegIds =
        {
            "30000000277",
            "30000000250",
            "30000000268",
            "30000000269",
            "3000000026A",
            "3000000026B",
            "3000000026C",
            "3000000026D",
            "3000000026E",
            "3000000026F",
            "30000000200",
            "30000000202",
            "30000000204",
            "30000000206",
            "30000000208",
            "3000000020A",
            "3000000020C",
            "3000000020E",
            "30000000201",
            "30000000203",
            "30000000205",
            "30000000207",
            "30000000209",
            "3000000020B",
            "3000000020D",
            "3000000020F",
            "30000000258",
            "30000000259",
        };
        #endregion Static_data

        #region member_variables
        protected Register[] m_RegsIORRBase = new Register[2];
        protected Register[] m_RegsIORRMask = new Register[2];

        protected Register[] m_RegsMTRRfix04K = new Register[8];
        protected Register[] m_RegsMTRRfix16K = new Register[2];
        protected Register[] m_RegsMTRRphysBase = new Register[8];
        protected Register[] m_RegsMTRRphysMask = new Register[8];

        protected Register m_RegSMM_ADDR_MSR;
        protected Register m_RegSMM_MASK_MSR;
        protected Register m_RegMTRRDefType;
        protected Register m_RegSYSCFG_MSR;
        protected Register m_RegDebug_Status_MSR;
        protected Register m_RegCR0_MSR;
        protected Register m_RegAPIC_BASE_MSR;
        protected Register m_RegMTRRfix64K00;
        protected Register m_RegPAT_MSR;
        protected Register m_RegCpuIdExtFeatures;


        /// <summary>
        /// Not written by GetObjectData; the serialization constructor rebinds it by matching the
        /// saved core mask.
        /// </summary>
        [NonSerialized]
        protected Core m_core = null;

        protected ulong m_memAddr = 0;
        /// <summary>
        /// Byte distance from m_memAddr to the next address whose type should be looked up;
        /// NextMemTypeAddr adds the two.
        /// </summary>
        protected uint m_nextMemTypeOffset = 0;
        /// <summary>
        /// Type code 0–7 as in MEMORY_TYPE, set by the SetMemoryType overrides.
        /// </summary>
        protected byte m_memTypeEncoding;
        /// <summary>
        /// Bus code decoded per direction by GetBusType; see DRAMBUS_ENCODE.
        /// </summary>
        protected byte m_memBus;
        protected byte m_SMM;
        protected byte m_PAT;

        /// <summary>
        /// Static, so every mapping object on every core shares one list: Initialize copies
        /// whatever SetupRegsList last loaded, and all mappings reference the same Register
        /// instances.
        /// </summary>
        protected static ArrayList m_regsList = new ArrayList();
        #endregion member_variables

        #region constructor
	    public MemoryMapping()
	    {
	    }
        #endregion constructor

        #region set/get

        public UInt64 MemPhysAddr
        {
            get { return m_memAddr; }
        }
        public UInt64 NextMemTypeAddr
        {
            get { return (UInt64)((UInt64)m_memAddr + m_nextMemTypeOffset); }
        }
        public UInt32 NextMemTypeOffset
        {
            get { return m_nextMemTypeOffset; }
            set { m_nextMemTypeOffset = value; }
        }

        protected bool GetSMMStatus()
        {
            if (m_SMM > 0)
                return true;
            return false;
        }

        protected void SetSMMStatus(bool bSMM)
        {
            if (bSMM)
                m_SMM = 1;
            else
                m_SMM = 0;
        }

        protected void SetPATStatus(bool bPat)
        {
            if (bPat)
                m_PAT = 1;
            else
                m_PAT = 0;
        }
        protected bool GetPATStatus()
        {
            if (m_PAT > 0)
                return true;
            return false;
        }
        #endregion set/get

        #region string
        /// <summary>
        /// Reads test bit 1 of m_memBus and writes test bit 0: code 2 gives DRAM for reads but IO
        /// for writes, code 1 the reverse, and 3 gives DRAM both ways.
        /// </summary>
        public virtual MEMORY_BUS GetBusType(bool bReading)
        {            
            if (bReading)
            {
                if (m_memBus <= 1)
                    return MEMORY_BUS.IO_BUS ;
                return MEMORY_BUS.DRAM_BUS;
            }
            if (m_memBus == 1 || m_memBus == 3)
                return MEMORY_BUS.DRAM_BUS;

            return MEMORY_BUS.IO_BUS;
        }
        public String GetBusTypeStr(bool bReading)
        {
            switch (GetBusType(bReading))
            {
                case MEMORY_BUS.DRAM_BUS:
                    return "DRAM";
                case MEMORY_BUS.IO_BUS:
                    return "IO";
            }
            return "INVALID MEMORY BUS";
        }

        public virtual byte GetMemoryType()
        {
            return m_memTypeEncoding;
        }
        public String GetMemoryTypeStr()
        {
            switch (GetMemoryType())
            {
                case (byte)MEMORY_TYPE.CD:
                    return "CD";
                case (byte)MEMORY_TYPE.INVALID_MEMTYPE:
                    return "INVALID_MEMTYPE";
                case (byte)MEMORY_TYPE.UC:
                    return "UC";
                case (byte)MEMORY_TYPE.UC_MINUS:
                    return "UC-";
                case (byte)MEMORY_TYPE.UNKNOWN_MEMTYPE:
                    return "UNKNOWN_MEMTYPE";
                case (byte)MEMORY_TYPE.WB:
                    return "WB";
                case (byte)MEMORY_TYPE.WC:
                    return "WC";
                case (byte)MEMORY_TYPE.WP:
                    return "WP";
                case (byte)MEMORY_TYPE.WT:
                    return "WT";
            }
            return "INVALID_MEMTYPE";
        }

        public virtual byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.BASIC_MEM_MAP;
        }

        public String GetMemoryMapTypeStr()
        {
            switch (GetMemoryMapType())
            {
                case (byte)MEMORYMAP_TYPE.APIC_MEM:
                    return "Apic";
                case (byte)MEMORYMAP_TYPE.ASEG:
                    return "ASeg";
                case (byte)MEMORYMAP_TYPE.BASIC_MEM_MAP:
                    return "Basic";
                case (byte)MEMORYMAP_TYPE.BASIC_MTRR_IORR:
                    return "MTRR-IORR";
                case (byte)MEMORYMAP_TYPE.BASIC_SMM:
                    return "SMM";
                case (byte)MEMORYMAP_TYPE.FIXEDMTRR:
                    return "Fixed_MTRR";
                case (byte)MEMORYMAP_TYPE.IORR:
                    return "IORR";
                case (byte)MEMORYMAP_TYPE.PAT:
                    return "PAT";
                case (byte)MEMORYMAP_TYPE.TSEG:
                    return "TSeg";
                case (byte)MEMORYMAP_TYPE.VARIABLEMTRR:
                    return "Variable_MTRR";
            }
            return "Invalid_MemMap";
        }
        #endregion string

        #region public Helpers
        /// <summary>
        /// The type hook runs first, and its failure skips the bus hook; ulong.MaxValue signals
        /// that either hook failed. bUpdate is ignored here, so every call recomputes.
        /// </summary>
        public virtual ulong GetValuePHYS_TYPE(bool bReading, bool bCodeFetch, bool bUpdate)
        {
            if (SetMemoryType(bCodeFetch) && SetMemoryBus(bReading, bCodeFetch))
                return GetPhysTypeValue(bReading);

            return ulong.MaxValue;
        }
        public virtual UInt64 GetPhysTypeValue(bool bReading)
        {
            return GetPhysTypeValue(m_memTypeEncoding, GetBusType(bReading));
        }
        /// <summary>
        /// DRAM sets 0x40, the type is shifted left by 7, and bit 8 is then cleared, so only type
        /// bits 0 and 2 remain, at bits 7 and 9. Example: WB (6) on DRAM gives 0x40 | 0x300 =
        /// 0x340, and clearing 0x100 leaves 0x240; UC on IO gives 0.
        /// </summary>
        public static UInt64 GetPhysTypeValue(byte memTypeEncoding, MEMORY_BUS bus)
        {
            int retEncoding = 0;
            int iBit = 0;

            // DRAM bus
            if (MEMORY_BUS.DRAM_BUS == bus)
                retEncoding = 0x40;

            iBit = memTypeEncoding;
            iBit <<= 7;
            retEncoding |= iBit;
            retEncoding &= ~0x100;

            return (UInt64)retEncoding;
        }

        /// <summary>
        /// The default hooks give UC (0) on the IO bus; subclasses override them to read their own
        /// registers.
        /// </summary>
        protected virtual bool SetMemoryType(bool bCodeFetch)
        {
            m_memTypeEncoding = 0;

            return true;
        }

        protected virtual bool SetMemoryBus(bool bReading, bool bCodeFetch)
        {
            m_memBus = IOBUS_ENCODE;
            return true;
        }
        /// <summary>
        /// Precondition: SetupRegsList has filled at least the 12 base entries. An empty list
        /// returns false before any field changes. The offset is stored as given; MTRR_IORR
        /// replaces it afterwards.
        /// </summary>
        public virtual bool Initialize(Core core, UInt64 memAddr, UInt32 offsetNextMemType)
        {
            if (m_regsList.Count < 1)
                return false;

            m_core = core;
            m_memAddr = memAddr;
            m_nextMemTypeOffset = offsetNextMemType;

            // read regs
            m_RegSMM_ADDR_MSR = (Register)m_regsList[(int)MEM_MAP_REGS.SMM_ADDR_MSR];
            m_RegSMM_MASK_MSR = (Register)m_regsList[(int)MEM_MAP_REGS.SMM_MASK_MSR];
            m_RegMTRRDefType = (Register)m_regsList[(int)MEM_MAP_REGS.MTRR_DEF_TYPE];
            m_RegSYSCFG_MSR = (Register)m_regsList[(int)MEM_MAP_REGS.SYSCFG_MSR];
            m_RegDebug_Status_MSR = (Register)m_regsList[(int)MEM_MAP_REGS.DEBUG_STATUS_MSR];
            m_RegCR0_MSR = (Register)m_regsList[(int)MEM_MAP_REGS.CR0_MSR];
            m_RegAPIC_BASE_MSR = (Register)m_regsList[(int)MEM_MAP_REGS.APIC_BASE_MSR];
            m_RegsIORRBase[0] = (Register)m_regsList[(int)MEM_MAP_REGS.IORR_BASE_0];
            m_RegsIORRBase[1] = (Register)m_regsList[(int)MEM_MAP_REGS.IORR_BASE_1];
            m_RegsIORRMask[0] = (Register)m_regsList[(int)MEM_MAP_REGS.IORR_MASK_0];
            m_RegsIORRMask[1] = (Register)m_regsList[(int)MEM_MAP_REGS.IORR_MASK_1];
            m_RegCpuIdExtFeatures = (Register)m_regsList[(int)MEM_MAP_REGS.CPUID_EXT_FEATURES];
            return true;
        }
        /// <summary>
        /// Reads every register from startRegIdx to the end of the list and stops at the first
        /// failed read. For the MTRR block (start at PAT_MSR or later), it first sets
        /// MtrrFixDramModEn to 1 in the register with the same ID as the SYSCFG_MSR entry and
        /// writes it, then restores the saved field value afterwards; a failed restore write also
        /// makes the result false.
        /// </summary>
        protected static bool RefreshRegs(Core core, ArrayList RegsList, int startRegIdx)
        {
            bool funcStatus = true;
            UInt64 saveModEnRegIdx = 0;
            Register fixedREgHardOverrideReg = null;
            // set mod enable
            if (startRegIdx >= (int)MEM_MAP_REGS.PAT_MSR)
            {
                fixedREgHardOverrideReg = core.RegisterArray.RegByID("300C0010010");
                if (fixedREgHardOverrideReg == null)
                    return false;
                saveModEnRegIdx = fixedREgHardOverrideReg.GetFieldValue("MtrrFixDramModEn");
                fixedREgHardOverrideReg.SetFieldValue("MtrrFixDramModEn", 1UL);
                // If this write fails, the loop below reads nothing, but the restore still runs.
                funcStatus = fixedREgHardOverrideReg.WriteDirty();
            }
            for (int i = startRegIdx; i < RegsList.Count; ++i)
            {
                if (!funcStatus)
                    break;
                funcStatus = (RegsList[i] as Register).ReadTarget();
            }
            if (fixedREgHardOverrideReg != null)
            {
                fixedREgHardOverrideReg.SetFieldValue("MtrrFixDramModEn", saveModEnRegIdx);
                funcStatus &= fixedREgHardOverrideReg.WriteDirty();
            }
            return funcStatus;
        }
        /// <summary>
        /// Clearing also drops any MTRR block appended earlier, so the next MTRR_IORR.Initialize
        /// appends and rereads it. Starting at index 0 skips the mod-enable toggle in RefreshRegs.
        /// </summary>
        public static bool SetupRegsList(Core core)
        {
            m_regsList.Clear();
            m_regsList.AddRange((ICollection)core.GetRegisterList(m_MemMapRegIds));
            return RefreshRegs(core, m_regsList, 0);
        }
        public static MemoryMapping Create(Core core, UInt64 memAddr, ADDRESS_TYPE originalAddrType)
        {
            if (ulong.MaxValue == memAddr)
                return null;

            MemoryMapping MemMap = null;
            UInt64 SMMBase;
            UInt64 SMMSize;
            // Gap to the next 4 KB boundary: 0x12345 % 0x1000 = 0x345 gives 0xCBB, and an aligned
            // address gives 0x1000.
            UInt32 ulOffsetNextMemType = (UInt32)(FIXEDMTRR04K_INV - ((UInt64)memAddr % (UInt64)FIXEDMTRR04K_INV));

            Register RegSMM_ADDR_MSR = null;
            Register RegSMM_MASK_MSR = null;
            Register RegMTRRDefType = null;
            Register RegSYSCFG_MSR = null;
            Register RegDebug_Status_MSR = null;
            Register RegCR0_MSR = null;
            Register RegAPIC_BASE_MSR = null;
            Register RegCpuIdExtFeatures = null;
            Register[] RegIORRBase = new Register[2];
            Register[] RegIORRMask = new Register[2];

            // read SMMAddrMsr
            if (m_regsList.Count > 0)
                RegSMM_ADDR_MSR = (Register)m_regsList[0];
            // read SMMMaskMsr
            if (m_regsList.Count > 1)
                RegSMM_MASK_MSR = (Register)m_regsList[1];
            // Read DefTypeMsr
            if (m_regsList.Count > 2)
                RegMTRRDefType = (Register)m_regsList[2];
            // read SYSCFG_MSR
            if (m_regsList.Count > 3)
                RegSYSCFG_MSR = (Register)m_regsList[3];
            // read Debug_Status_MSR
            if (m_regsList.Count > 4)
                RegDebug_Status_MSR = (Register)m_regsList[4];
            // read CR0_MSR
            if (m_regsList.Count > 5)
                RegCR0_MSR = (Register)m_regsList[5];
            // read APIC_BASE_MSR
            if (m_regsList.Count > 6)
                RegAPIC_BASE_MSR = (Register)m_regsList[6];
            // read cpuid ext features
            if (m_regsList.Count > 11)
                RegCpuIdExtFeatures = (Register)m_regsList[11];
            // Read IORR base and mask
            if (m_regsList.Count > 7)
                RegIORRBase[0] = (Register)m_regsList[7];
            if (m_regsList.Count > 8)
                RegIORRBase[1] = (Register)m_regsList[8];
            if (m_regsList.Count > 9)
                RegIORRMask[0] = (Register)m_regsList[9];
            if (m_regsList.Count > 10)
                RegIORRMask[1] = (Register)m_regsList[10];

            if (RegSMM_ADDR_MSR == null || RegSMM_MASK_MSR == null ||
                RegCR0_MSR == null || RegAPIC_BASE_MSR == null ||
                RegDebug_Status_MSR == null ||
                RegMTRRDefType == null || RegSYSCFG_MSR == null ||
                RegIORRBase[0] == null || RegIORRBase[1] == null ||
                RegIORRMask[0] == null || RegIORRMask[1] == null)
                return null;

            // APIC
            if (((ulong)(APIC_BASE_ADDR_MASK & memAddr) >> 12) == RegAPIC_BASE_MSR.GetFieldValue("ApicBase") &&
                RegAPIC_BASE_MSR.GetFieldValue("ApicEn") > 0)
            {
                MemMap = new APICMem();
            }
            // SMM
            else if (RegSMM_MASK_MSR.GetFieldValue("AVA") > 0 && (ulong)0xa0000 <= memAddr && (ulong)0xc0000 > memAddr)
            {
                MemMap = new SMM_ASEG();
            }
            // TSEG
            else if ((RegSMM_MASK_MSR.GetFieldValue("TVA") > 0) &&
                ((RegSMM_ADDR_MSR.Value & RegSMM_MASK_MSR.Value) ==
                (memAddr & RegSMM_MASK_MSR.Value)))
            {
                MemMap = new SMM_TSEG();
            }
            else if ((RegCpuIdExtFeatures.Value & FIXEDMTRR64K_INV) > 0 &&
                originalAddrType != ADDRESS_TYPE.PHYSICAL && RegCR0_MSR.GetFieldValue("CR0_PG") > 0)
            {
                MemMap = new PAT4MemType();
            }
            // fixed MTRRS
            else if (RegMTRRDefType.GetFieldValue("FE") > 0 && FIXEDMTRR04K_UP > memAddr &&
                RegMTRRDefType.GetFieldValue("E") > 0)
            {

                MemMap = new FixedMTRR();
            }
            // IORR Var MTRRs
            else if (RegMTRRDefType.GetFieldValue("E") > 0)
            {
                for (ulong i = 0; i < (ulong)2; ++i)
                {
                    SMMBase = RegIORRBase[i].Value;
                    SMMSize = RegIORRMask[i].Value;
                    if (RegIORRMask[i].GetFieldValue("V") > 0 && (SMMSize & SMMBase) == (SMMSize & memAddr))
                    {
                        MemMap = new IORR();
                        break;
                    }
                }
                // Var MTRRS
                if (MemMap == null)
                    MemMap = new VariableMTRR();
            }
            // MemMap is still null here only when E is clear and no earlier check matched; the
            // base class then gives UC on the IO bus.
            if (MemMap == null)
            {
                MemMap = new MemoryMapping();
            }
            // A failed Initialize discards the chosen object and returns null.
            if (MemMap != null && MemMap.Initialize(core, memAddr, ulOffsetNextMemType))
                return MemMap;

            return null;
        }
        #endregion public Helpers

        #region serialization
        /// <summary>
        /// Scans every core of PCB.Platform.Current for the saved mask. If several cores match, the
        /// last one wins; if none matches, the register fields stay null. The saved Count values
        /// are read, but the loops use the fixed array length of 2.
        /// </summary>
        public MemoryMapping(SerializationInfo info, StreamingContext context)
        {
            ulong CoreMask = (ulong)info.GetValue("Core Mask", typeof(ulong));
            for (int i = 0; i < PCB.Platform.Current.Count; i++)
            {
                for (int j = 0; j < PCB.Platform.Current[i].Count; j++)
                {
                    if (PCB.Platform.Current[i, j].CoreMask == CoreMask)
                        m_core = PCB.Platform.Current[i, j];
                }
            }

            m_memAddr = (ulong)info.GetValue("m_memAddr", typeof(ulong));
            m_memBus = (byte)info.GetValue("m_memBus", typeof(byte));
            m_memTypeEncoding = (byte)info.GetValue("m_memTypeEncoding", typeof(byte));
            m_nextMemTypeOffset = (uint)info.GetValue("m_nextMemTypeOffset", typeof(uint));
            m_PAT = (byte)info.GetValue("m_PAT", typeof(byte));
            m_SMM = (byte)info.GetValue("m_SMM", typeof(byte));

            if (m_core == null)
                return;

            m_RegAPIC_BASE_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegAPIC_BASE_MSR.ID", typeof(string)));
            m_RegCR0_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegCR0_MSR.ID", typeof(string)));
            m_RegDebug_Status_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegDebug_Status_MSR.ID", typeof(string)));
            m_RegMTRRDefType = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegMTRRDefType.ID", typeof(string)));
            int IORRBaseCnt = (int)info.GetValue("m_RegsIORRBase Count", typeof(int));
            for (int i = 0; i < m_RegsIORRBase.Length; i++)
            {
                string regId = "m_RegsIORRBase" + i.ToString() + ".ID";
                m_RegsIORRBase[i] = m_core.RegisterArray.RegByID((string)info.GetValue(regId, typeof(string)));
            }
            int IORRMaskCnt = (int)info.GetValue("m_RegsIORRMask Count", typeof(int));
            for (int i = 0; i < m_RegsIORRMask.Length; i++)
            {
                string regId = "m_RegsIORRMask" + i.ToString() + ".ID";
                m_RegsIORRMask[i] = m_core.RegisterArray.RegByID((string)info.GetValue(regId, typeof(string)));
            }
            m_RegSMM_ADDR_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegSMM_ADDR_MSR.ID", typeof(string)));
            m_RegSMM_MASK_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegSMM_MASK_MSR.ID", typeof(string)));
            m_RegSYSCFG_MSR = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegSYSCFG_MSR.ID", typeof(string)));
            m_RegCpuIdExtFeatures = m_core.RegisterArray.RegByID((string)info.GetValue("m_RegCpuIdExtFeatures.ID", typeof(string)));
        }

        /// <summary>
        /// Requires Initialize to have run, since m_core and each listed register are dereferenced.
        /// Registers are stored only by ID, and the MTRR and PAT fields are not written, so a
        /// deserialized object has them null.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Core Mask", m_core.CoreMask);
            info.AddValue("m_memAddr", m_memAddr);
            info.AddValue("m_memBus", m_memBus);
            info.AddValue("m_memTypeEncoding", m_memTypeEncoding);
            info.AddValue("m_nextMemTypeOffset", m_nextMemTypeOffset);
            info.AddValue("m_PAT", m_PAT);
            info.AddValue("m_SMM", m_SMM);
            info.AddValue("m_RegAPIC_BASE_MSR.ID", m_RegAPIC_BASE_MSR.ID);
            info.AddValue("m_RegCR0_MSR.ID", m_RegCR0_MSR.ID);
            info.AddValue("m_RegDebug_Status_MSR.ID", m_RegDebug_Status_MSR.ID);
            info.AddValue("m_RegMTRRDefType.ID", m_RegMTRRDefType.ID);
            info.AddValue("m_RegsIORRBase Count", m_RegsIORRBase.Length);
            for (int i = 0; i < m_RegsIORRBase.Length; i++)
            {
                string regId = "m_RegsIORRBase" + i.ToString() + ".ID";
                info.AddValue(regId, m_RegsIORRBase[i].ID);
            }
            info.AddValue("m_RegsIORRMask Count", m_RegsIORRMask.Length);
            for (int i = 0; i < m_RegsIORRMask.Length; i++)
            {
                string regId = "m_RegsIORRMask" + i.ToString() + ".ID";
                info.AddValue(regId, m_RegsIORRMask[i].ID);
            }

            info.AddValue("m_RegSMM_ADDR_MSR.ID", m_RegSMM_ADDR_MSR.ID);
            info.AddValue("m_RegSMM_MASK_MSR.ID", m_RegSMM_MASK_MSR.ID);
            info.AddValue("m_RegSYSCFG_MSR.ID", m_RegSYSCFG_MSR.ID);
            info.AddValue("m_RegCpuIdExtFeatures.ID", m_RegCpuIdExtFeatures.ID);
        }
        #endregion serialization
    }
}
