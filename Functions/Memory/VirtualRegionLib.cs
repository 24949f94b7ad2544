using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Memory
{
	#region Fixed MTRR
    //***************************
    /// <summary>
    /// Fixed Memory Type Range Register (MTRR)
    /// </summary>
    [Serializable]
    public class FixedMTRR : MTRR_IORR
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FixedMTRR() : base() {}

        /// <summary>
        /// Constructor from Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public FixedMTRR(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Get memory type map type
        /// </summary>
        /// <returns></returns>
        public override byte GetMemoryMapType()
        {
            return 6;
        }

        /// <summary>
        /// Set state given memory address -> calculate memory type and memory bus
        /// </summary>
        /// <param name="MemAddr"></param>
        /// <returns></returns>
        protected override bool SetMemoryTypeBus(UInt64 MemAddr)
        {
            // Determine which register to use
            Registers.Register tempMTRR = null;
            UInt64 iDx = 0, final = 0;
            // Below FIXEDMTRR64K_UP one register covers the range, one byte per sub-range of
            // FIXEDMTRR64K_INV; iDx selects that byte.
            if (MemAddr < FIXEDMTRR64K_UP)
            {
                tempMTRR = m_RegMTRRfix64K00;
                iDx = MemAddr / FIXEDMTRR64K_INV;
            }
            else if (MemAddr < FIXEDMTRR16K_UP)
            {
                // First pick which 16K register covers the address by its offset above the 64K
                // region, then reuse iDx as the byte index inside that register.
                iDx = (MemAddr - FIXEDMTRR64K_UP) / FIXEDMTRR16K_RANGE;
                tempMTRR = m_RegsMTRRfix16K[iDx];
                // The byte index uses MemAddr modulo the range size rather than the offset from
                // FIXEDMTRR64K_UP, so it only matches when that bound is a multiple of
                // FIXEDMTRR16K_RANGE.
                iDx = ((MemAddr % FIXEDMTRR16K_RANGE) / FIXEDMTRR16K_INV);
            }
            else
            {
                // Addresses at or above FIXEDMTRR16K_UP go to the 4K registers; an index past the
                // end of m_RegsMTRRfix04K throws rather than returning false.
                iDx = (MemAddr - FIXEDMTRR16K_UP) / FIXEDMTRR04K_RANGE;
                tempMTRR = m_RegsMTRRfix04K[iDx];
                iDx = ((MemAddr % FIXEDMTRR04K_RANGE) / FIXEDMTRR04K_INV);
            }

			// A register that could not be resolved leaves the type and bus unchanged and reports
			// failure.
			if( tempMTRR == null )
			{
				return false;
			}
            final = tempMTRR.Value;
			// Each register byte holds one sub-range: bits 2:0 are the memory type and bits 4:3
			// the bus. For iDx 2 the type comes from bits 18:16 and the bus from bits 20:19.
			m_memBus = (byte)((final >> ((int)iDx * 8 + 3)) & 0x3);
			m_memTypeEncoding = (byte)((final >> ((int)iDx * 8)) & 0x07);
			return true;
        }
    }
    #endregion Fixed MTRR
    
    #region Variable MTRR
    //***************************
    /// <summary>
    /// Variable Memory Type Range Register (MTRR)
    /// </summary>
    [Serializable]
    public class VariableMTRR : FixedMTRR
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VariableMTRR() : base() {}

        /// <summary>
        /// Constructor from Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public VariableMTRR(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Memory Type Map
        /// </summary>
        /// <returns></returns>
        public override byte GetMemoryMapType()
        {
            return 7;
        }

        /// <summary>
        /// Implementation of the MTRR protocol
        /// </summary>
        /// <param name="MemAddr"></param>
        /// <returns></returns>
        protected override bool SetMemoryTypeBus(UInt64 MemAddr)
        {
            // Variable ranges are checked in order 0 to 7 and the first valid match wins;
            // overlapping ranges are not combined.
            int iDx = 0;
            UInt64 add = 0, mask = 0;

            for (iDx = 0; iDx < 8; iDx++)
            {
                // A range takes part only when its mask register exists and has Valid set, and its
                // base register exists.
                if ((m_RegsMTRRphysMask[iDx] != null) && (0x01 <= m_RegsMTRRphysMask[iDx].GetFieldValue("Valid")) && (m_RegsMTRRphysBase[iDx] != null))
                {
                    mask = m_RegsMTRRphysMask[iDx].Value & MASK51_12;
                    add = m_RegsMTRRphysBase[iDx].Value;
                    // An address matches when it agrees with the base on every bit 51:12 that the
                    // mask keeps. For example, mask bits 51:20 all set gives a 1 MB range aligned
                    // on the base.
                    if ((add & MASK51_12 & mask) == (MemAddr & MASK51_12 & mask))
                    {
                        // The memory type is in bits 2:0 of the base register, and the bus comes
                        // from the parameterless base-class step.
                        m_memTypeEncoding = (byte)((add & 0x07));
                        return base.SetMemoryTypeBus();
                    }
                }
            }
            // No valid range matched, so the caller gets false and the memory type is left as it
            // was.
            return false;
        }
    }
    #endregion Variable MTRR
    
    #region IORR
    //***************************
    /// <summary>
    /// IO Memory Type Range Registers (IORR)
    /// </summary>
    [Serializable]
    public class IORR : VariableMTRR
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IORR() : base() {}

        /// <summary>
        /// Constructor from Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public IORR(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Get memory type map type
        /// </summary>
        /// <returns></returns>
        public override byte GetMemoryMapType()
        {
            return 8;
        }

		/// <summary>
		/// Check status of MTRR
		/// </summary>
		/// <param name="bCodeFetch"></param>
		/// <returns></returns>
		protected override bool SetMemoryType(bool bCodeFetch)
		{
			// Check if MTRR are enable or not
			if( 0x01 > m_RegMTRRDefType.GetFieldValue("E") )
			{
				m_memTypeEncoding = 0;
				return true;
			}
			return base.SetMemoryTypeBus(m_memAddr);
		}

        /// <summary>
        /// Implementation of the MTRR protocol
        /// </summary>
        /// <param name="MemAddr"></param>
        /// <returns></returns>
        protected override bool SetMemoryTypeBus(UInt64 MemAddr)
        {
            int iDx = 0;
            UInt64 add = 0, mask = 0;

            // The memory type comes from the fixed and variable MTRR lookup first; the IORRs only
            // choose the bus.
            if (false == base.SetMemoryTypeBus(MemAddr))
                return false;

            // There are two IORR pairs; a missing mask register just skips that pair.
            for (iDx = 0; iDx < 2; iDx++)
            {
                if (m_RegsIORRMask[iDx] == null)
                    continue;
                mask = m_RegsIORRMask[iDx].Value;
                if ((0x01 <= m_RegsIORRMask[iDx].GetFieldValue("V")) && (m_RegsIORRBase[iDx] != null))
                {
                    mask = m_RegsIORRMask[iDx].Value & MASK51_12;
                    add = m_RegsIORRBase[iDx].Value;

                    if ((add & MASK51_12 & mask) == (MemAddr & MASK51_12 & mask))
                    {
                        // The bus is bits 4:3 of the matching IORR base register.
                        m_memBus = (byte)((add & 0x18) >> 3);
                        return true;
                    }
                }
            }

            // If the MTRR lookup succeeded but no IORR matched, the type and bus stay set from the
            // MTRR step.
            return true;
        }
    }
    #endregion IORR
	
	#region PAT
    //***************************
    /// <summary>
    /// Variable Memory Type Range Register (MTRR) with support for Page Attribute Tables
    /// </summary>
    [Serializable]
    public class PAT4MemType : VariableMTRR
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PAT4MemType() : base() {}

        /// <summary>
        /// Constructor from Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public PAT4MemType(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Memory type map
        /// </summary>
        /// <returns></returns>
        public override byte GetMemoryMapType()
        {
            return 9;
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="core"></param>
        /// <param name="memAddr"></param>
        /// <param name="offsetNextMemType"></param>
        /// <returns></returns>
        public override bool Initialize(PCB.Core core, UInt64 memAddr, uint offsetNextMemType)
        {
            // PAT is announced before base initialisation so the lower layers see it while
            // initialising, then it is withdrawn if the PAT register turned out to be unavailable.
            bool status = true;

            // Tells mem type stack the existence of PAT  
            SetPATStatus(true);

            // Call Base class method
            if (status)
                status = base.Initialize(core, memAddr, offsetNextMemType);

            // If register is not accessible we will disable PAT    
            if (m_RegPAT_MSR == null)
                SetPATStatus(false);

            return status;
        }

        /// <summary>
        /// Implementation of the MTRR + PAT protocol
        /// </summary>
        /// <param name="memAddr"></param>
        /// <returns></returns>
        protected override bool SetMemoryTypeBus(UInt64 memAddr)
        {
            UInt64 patValue = 0;
            byte patIndex = 0;
            MemoryMapping.MEMORY_TYPE eMemType = MemoryMapping.MEMORY_TYPE.INVALID_MEMTYPE;

            // Determine memory type using variable MTRR
            if ((false == base.SetMemoryTypeBus(memAddr)) || (m_RegPAT_MSR == null))
            {
                return false;
            }

            // Without an operating mode the MTRR memory type is kept
            OperatingMode.OpMode opMode = m_core.OpMode;
            if (opMode == null)
            {
                return true;
            }

            patValue = m_RegPAT_MSR.Value;
            // patIndex is always 0 here, so only the first PAT entry, bits 2:0 of the PAT
            // register, is used.
            eMemType = (MemoryMapping.MEMORY_TYPE)((patValue >> (8 * patIndex)) & 0x07);
            // Families 0 to 7 and later families combine PAT and MTRR types differently; WB in
            // either table keeps the MTRR type.
            switch (m_core.Node.Family)
            {
                case 0x00:
                case 0x01:
                case 0x02:
                case 0x03:
                case 0x04:
                case 0x05:
                case 0x06:
                case 0x07:
                    switch (eMemType)
                    {
                        case MemoryMapping.MEMORY_TYPE.WC:
                            m_memTypeEncoding = 1;
                            break;
                        case MemoryMapping.MEMORY_TYPE.WP:
                            // PAT WP keeps encoding 5 only when the MTRR type is 5 or 6; MTRR type
                            // 0 stays 0, and anything else becomes 3.
                            if ((GetMemoryType() == 5) ||
                                (GetMemoryType() == 6))
                            {
                                m_memTypeEncoding = 5;
                            }
                            else if (GetMemoryType() == 0)
                            {
                                m_memTypeEncoding = 0;
                            }
                            else
                            {
                                m_memTypeEncoding = 3;
                            }
                            break;
                        case MemoryMapping.MEMORY_TYPE.WT:
                            // PAT WT keeps encoding 4 only when the MTRR type is 4 or 6; MTRR type
                            // 0 stays 0, and anything else becomes 3.
                            if ((GetMemoryType() == 4) ||
                                (GetMemoryType() == 6))
                            {
                                m_memTypeEncoding = 4;
                            }
                            else if (GetMemoryType() == 0)
                            {
                                m_memTypeEncoding = 0;
                            }
                            else
                            {
                                m_memTypeEncoding = 3;
                            }
                            break;
                        case MemoryMapping.MEMORY_TYPE.UC_MINUS:
                            m_memTypeEncoding = 0;
                            break;
                        case MemoryMapping.MEMORY_TYPE.WB:
                            break;
                        default:
                            m_memTypeEncoding = 3;
                            break;
                    }
                    break;
                default:
                    switch (eMemType)
                    {
                        case MemoryMapping.MEMORY_TYPE.UC:
                        case MemoryMapping.MEMORY_TYPE.WC:
                            // UC and WC pass their PAT value straight through as the encoding,
                            // which depends on MEMORY_TYPE numbering matching the register
                            // encoding.
                            m_memTypeEncoding = (byte)eMemType;
                            break;
                        case MemoryMapping.MEMORY_TYPE.WP:
                            if ((GetMemoryType() == 5) || 
                                (GetMemoryType() == 6))
                            {
                                m_memTypeEncoding = 5;
                            }
							else
							{
                                m_memTypeEncoding = 0;
							}
                            break;
                        case MemoryMapping.MEMORY_TYPE.WT:
                            if ((GetMemoryType() == 4) ||
                                (GetMemoryType() == 6))
                            {
                                m_memTypeEncoding = 4;
                            }
							else
							{
                                m_memTypeEncoding = 0;
							}
                            break;
                        case MemoryMapping.MEMORY_TYPE.UC_MINUS:
                            // UC_MINUS yields encoding 1 only when the MTRR type is already 1,
                            // otherwise 0.
                            if (GetMemoryType() == 1)
                            {
                                m_memTypeEncoding = 1;
                            }
                            else
                            {
                                m_memTypeEncoding = 0;
                            }
                            break;
                        case MemoryMapping.MEMORY_TYPE.WB:
                            break;
                        default:
                            m_memTypeEncoding = 3;
                            break;
                    }

                    break;
            }
            return true;
        }

        /// <summary>
        /// Performs the basic operations to set the initial states 
        /// </summary>
        /// <returns></returns>
        protected override bool SetMemoryTypeBus()
        {
            // Also fails when the PAT register is missing, matching the address-based overload.
            if ((false == base.SetMemoryTypeBus()) || (m_RegPAT_MSR == null))
            {
                return false;
            }
            return true;
        }
    }
	#endregion PAT
    
	#region APIC
    //***************************
    /// <summary>
    /// APIC MMIO type
    /// </summary>
    [Serializable]
    public class APICMem : MemoryMapping
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public APICMem() : base() {}

        /// <summary>
        /// Constructor from Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public APICMem(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Get memory type map type
        /// </summary>
        /// <returns></returns>
        public override byte GetMemoryMapType()
        {
            return 1;
        }
    }
	#endregion
}
