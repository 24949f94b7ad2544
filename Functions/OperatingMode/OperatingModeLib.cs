/*
 * Mode objects built by OpMode, each holding a page translation, a name, a mode type and a code
 * size, and turning segment:offset into a linear address. The classes form a chain from real to
 * paged real to protected to long, and each constructor runs its base first and then overwrites
 * the fields its flags decide. Real mode shifts the segment, SMM adds the offset to the SMM base
 * register, protected and compatibility modes read an 8-byte descriptor from target memory, and
 * 64-bit mode uses the offset as is.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Memory;



namespace LANLETRA.HDT.Functions.OperatingMode
{
    public abstract class OperatingModeType
    {
        /// <summary>
        /// Bit 2 of a selector; since LDT equals it, a selector with the bit set is looked up in
        /// the LDT, otherwise in the GDT.
        /// </summary>
        protected const ulong TABLE_INDICATOR = 4UL; // bit 2
        protected const ulong LDT = TABLE_INDICATOR;

        /// <summary>
        /// Replaced by subclass constructors; IsPagedMode is derived from its runtime type, and
        /// constructors further down the chain use that to decide whether to install a paged
        /// translation.
        /// </summary>
        protected PageTranslation m_pageTranslation;
        protected string m_name;
        protected OP_MODE_TYPE m_type;
        protected CODE_SIZE m_codeSize;

        public abstract ulong GetLinearAddress(PCB.Core core, ulong segment, ulong offset);

        public OperatingModeType(PageTranslation pageTrans, string name,
                                 OP_MODE_TYPE type, CODE_SIZE codeSize)
        {
            m_pageTranslation = pageTrans;
            m_name = name;
            m_type = type;
            m_codeSize = codeSize;
        }

        /// <summary>
        /// Exceptions from the translation propagate to OpMode, which catches PageTableException.
        /// </summary>
        public virtual ulong GetPhysicalAddress(PCB.Core core, UInt64 linearAddress)
        {
            return m_pageTranslation.GetPhysicalAddress(core, linearAddress);
        }

        public string Name
        {
            get { return m_name; }
        }


        public string TranslationName
        {
            get { return m_pageTranslation.Name; }
        }

        public OP_MODE_TYPE OpModeType
        {
            get { return m_type; }
        }

        public CODE_SIZE CodeSize
        {
            get { return m_codeSize; }
        }

        public PhysicalPage PhysPage
        {
            get { return m_pageTranslation.PhysPage; }
        }

        public ArrayList PageTables
        {
            get { return m_pageTranslation.PageTables; }
        }
        public PageTranslation PageTrans
        {
            get { return m_pageTranslation; }
        }

        public bool IsPagedMode
        {
            get { return !(m_pageTranslation is NonPagedMode); }
        }
    }

    public class OpModeReal : OperatingModeType
    {
        /// <summary>
        /// Snapshot of the SMM active field taken at construction; OpMode builds a new mode object
        /// after each refresh, and that object picks up any change.
        /// </summary>
        protected bool SMM_Mode = false;

        public OpModeReal(OpMode opMode)
            : base(new NonPagedMode(), OpModeName.REAL, OP_MODE_TYPE.REAL_16, CODE_SIZE.CODESIZE_16)
        {
            SMM_Mode = opMode.DSMsr_SMM;
        }

        /// <summary>
        /// Reads the SMM base register from the target on each call; if that read fails the result
        /// is 0, not the offset.
        /// </summary>
        protected ulong GetSMMLinearAddress(PCB.Core core, UInt64 offset)
        {
            ulong linear = 0;

            Register smm_base = core.RegisterArray.RegByID("200000000A1");
            if (smm_base.ReadTarget())
            {
                linear = smm_base.Value + offset;
            }

            return linear;
        }
        /// <summary>
        /// Outside SMM the address is segment * 16 + offset; for example segment 0x1234 and offset
        /// 0x10 give 0x12350.
        /// </summary>
        public override ulong GetLinearAddress(PCB.Core core, ulong segment, ulong offset)
        {
            ulong linear = 0;

            if( SMM_Mode )
			{
                linear = GetSMMLinearAddress(core, offset);
            }
            else
            {
                linear = (segment << 4) + offset;
            }

            return linear;
        }
    }

    public class OpModePagedReal : OpModeReal
    {
        /// <summary>
        /// Separate from the protected field of the same name in OpModeProtected; each class sets
        /// its own copy.
        /// </summary>
        private bool CR4_PAE = false;

        /// <summary>
        /// Also runs as the base of OpModeProtected; with paging off, Init is skipped and the
        /// NonPagedMode translation from OpModeReal stays, which is what IsPagedMode later reports.
        /// </summary>
        public OpModePagedReal(OpMode opMode) : base(opMode)
        {
            if (opMode.CR0_PG)
            {
                Init(opMode);
            }
        }
        /// <summary>
        /// Without EFER LMA, chooses legacy PAE or non-PAE paging and takes a 32- or 16-bit type
        /// from CS D. With LMA, chooses long-mode paging and takes the type from CS L, then CS D.
        /// Subclasses overwrite the paged real name set here.
        /// </summary>
        protected void Init(OpMode opMode)
        {
            m_name = OpModeName.PAGEDREAL;

            if (!opMode.EFER_LMA)
            {
                // Legacy paged mode
                CR4_PAE = opMode.CR4_PAE;
                if (CR4_PAE)
                {
                    m_pageTranslation = new LegacyModePAE();
                }
                else
                {
                    m_pageTranslation = new LegacyModeNonPAE();
                }
                if (opMode.CSAttr_D)
                {
                    m_codeSize = CODE_SIZE.CODESIZE_32;
                    m_type = OP_MODE_TYPE.PROTECTED_32;
                }
                else
                {
                    m_codeSize = CODE_SIZE.CODESIZE_16;
                    m_type = OP_MODE_TYPE.PROTECTED_16;
                }
            }
            else
            {
                // Long mode
                m_pageTranslation = new LongMode();

                if (opMode.CSAttr_L)
                {
                    m_type = OP_MODE_TYPE.LONG_64;
                    m_codeSize = CODE_SIZE.CODESIZE_64;
                }
                else if (opMode.CSAttr_D)
                {
                    m_type = OP_MODE_TYPE.COMPATIBLE_32;
                    m_codeSize = CODE_SIZE.CODESIZE_32;
                }
                else
                {
                    m_type = OP_MODE_TYPE.COMPATIBLE_16;
                    m_codeSize = CODE_SIZE.CODESIZE_16;
                }
            }
        }
    }

    public class OpModeProtected : OpModePagedReal
    {
        protected bool CR4_PAE = false;

        /// <summary>
        /// The base constructors have already run, so paging was set up only if CR0 PG was set; the
        /// translation is rebuilt as legacy PAE or non-PAE only when paging is on.
        /// </summary>
        public OpModeProtected(OpMode opMode) : base(opMode)
        {

            if (opMode.CSAttr_D)
            {
                m_codeSize = CODE_SIZE.CODESIZE_32;
                m_name = OpModeName.PROTECTED_32;
                m_type = OP_MODE_TYPE.PROTECTED_32;
            }
            else
            {
                m_codeSize = CODE_SIZE.CODESIZE_16;
                m_name = OpModeName.PROTECTED_16;
                m_type = OP_MODE_TYPE.PROTECTED_16;
            }

            CR4_PAE = opMode.CR4_PAE;

            if (IsPagedMode)
            {
                if (CR4_PAE)
                {
                    m_pageTranslation = new LegacyModePAE();
                }
                else
                {
                    m_pageTranslation = new LegacyModeNonPAE();
                }
            }
        }

        /// <summary>
        /// Outside SMM, adds the descriptor's base to the offset. For selector 0x2B, bit 2 is
        /// clear, so the GDTR base is used and the descriptor sits 0x28 bytes into the table.
        /// </summary>
        public virtual ulong GetLinearAddress(PCB.Core core, ulong segment, ulong offset, OpMode opMode)
        {
            ulong linear = 0;
            if (SMM_Mode)
            {
                linear = GetSMMLinearAddress(core, offset);
                return linear;
            }
            ulong desc = 0;

            // See if the entry is in the LDT or GDT
            if ((segment & TABLE_INDICATOR) == LDT)
            {
                desc = opMode.LDTRBase.Value;
            }
            else
            {
                desc = opMode.GDTRBase.Value;
            }

            // Read the segment descriptor
            ulong descTableIndex = segment & 0xFFF8; // Index * 8 bytes per entry
            ulong physical = 0;
            string errorMsg = "";

            // The descriptor table base is linear, so with paging on it is translated through paging
            // before the physical read; with paging off it is used as the physical address.
            if (!opMode.CR0_PG)
            {
                physical = descTableIndex + desc;
            }
            else if (!opMode.GetPhysicalAddress(descTableIndex + desc, out physical, out errorMsg))
            {
                // A failed translation becomes a PageTableException carrying the translation's
                // message.
                throw new PageTableException(errorMsg);
            }

            // Get the segment base. It is from bits 39:16 and 63:56
            ulong segDescr = 0;
            try
            {
                byte[] buffer = new byte[8];
                // The target is prepared for memory access before the 8-byte read; any exception
                // from the read becomes a PageTableException naming the physical address.
                MemoryLocation.PrepareForMemoryAccess(core);
                JTagLib.Current.HDT_ReadBlock(core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, physical, 8u, buffer);
                segDescr = HDTUtilities.ConvertByteArrayToUlong(buffer);
            }
            catch (Exception)
            {
                Console.WriteLine("Fail to access JTagLib.");
                throw new PageTableException("Unable to read segment descriptor at 0x" + physical.ToString("X"));
            }

            // Base bits 23:0 come from descriptor bits 39:16 and base bits 31:24 from bits 63:56;
            // for example descriptor 0x12CF9A345678FFFF gives 0x345678 | 0x12000000 = 0x12345678.
            ulong seg1 = (segDescr & 0x000000FFFFFF0000);
            ulong seg2 = (segDescr & 0xFF00000000000000);
            seg1 = (seg1 >> 16);
            seg2 = (seg2 >> 32);
            segDescr = seg1 | seg2;

            linear = segDescr + offset;
            return linear;
        }
    }

    public class OpModeLong : OpModeProtected
    {
        /// <summary>
        /// After the protected constructor, the type is taken from CS L, then CS D, and the
        /// translation becomes LongMode only if paging was set up further up the chain.
        /// </summary>
        public OpModeLong(OpMode opMode) : base(opMode)
        {
            if (opMode.CSAttr_L)
            {
                // 64 bit mode
                m_name = OpModeName.LONG_64;
                m_type = OP_MODE_TYPE.LONG_64;
                m_codeSize = CODE_SIZE.CODESIZE_64;
            }
            else if (opMode.CSAttr_D)
            {
                // 32 bit  mode
                m_name = OpModeName.COMP_32;
                m_type = OP_MODE_TYPE.COMPATIBLE_32;
                m_codeSize = CODE_SIZE.CODESIZE_32;
            }
            else
            {
                // 16 bit mode
                m_name = OpModeName.COMP_16;
                m_type = OP_MODE_TYPE.COMPATIBLE_16;
                m_codeSize = CODE_SIZE.CODESIZE_16;
            }

            if (IsPagedMode)
            {
                // Long Mode
                m_pageTranslation = new LongMode();
            }
        }

        /// <summary>
        /// Returns the offset directly in 64-bit mode, which also bypasses the SMM path;
        /// compatibility modes use the descriptor lookup.
        /// </summary>
        public override ulong GetLinearAddress(PCB.Core core, ulong segment, ulong offset, OpMode opMode)
        {
            if (OpModeType == OP_MODE_TYPE.LONG_64)
            {
                // 64-bit mode: Segment Base is set to zero
                return offset;
            }
            else
            {
                return base.GetLinearAddress(core, segment, offset, opMode);
            }
        }
    }

    /// <summary>
    /// Built when a register refresh fails; both translations return UInt64.MaxValue instead of
    /// throwing.
    /// </summary>
    public class OpModeInvalid : OperatingModeType
    {
        public OpModeInvalid()
            : base(new InvalidPageTranslation(), OpModeName.INVALID, OP_MODE_TYPE.INVALID, CODE_SIZE.INVALID)
        {
        }

        public override ulong GetLinearAddress(PCB.Core core, ulong segment, ulong offset)
        {
            return UInt64.MaxValue;
        }

        public override ulong GetPhysicalAddress(PCB.Core core, ulong linearAddress)
        {
            return UInt64.MaxValue;
        }
    }
}
