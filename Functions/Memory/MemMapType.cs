using System;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Memory
{
    /// <summary>
    /// @description: MemMapType discovers which memory type a physical address belongs to,
    /// checking the following list in order.
    /// MemMapType uses the information in the memory map registers to determine the type.
    /// @listA:
    ///     APIC_BAR:               determine if the address is in the APIC range
    ///     ASEG          - Applicable only if enabled
    ///     TSEG          - Applicable only if enabled
    ///     PAT                         is the Core in PAT mode
    ///     FIXED_MTRR
    ///     IORR
    ///     VARIABLE_MTRRS
    /// </summary>
    public class MemMapType
    {
        private MemMapRegisters m_memRegs;
        private MTRRRegisters m_mtrrRegs;
        private byte m_family;

        #region Constants
        /// <summary>
        /// Keeps address bits 39:12. Shifting right by 12 turns these into a page number that is
        /// compared with the ApicBase field.
        /// </summary>
        private const UInt64 APIC_BASE_ADDR_MASK = 0xFFFFFFF000;
        /// <summary>
        /// Addresses below 1MB (0x100000) are the only ones the fixed-range registers can describe.
        /// </summary>
        private const UInt64 FIXEDMTRR04K_UP = (1024 * 1024); //1MB 
        #endregion
        public MemMapType(Core core)
        {
			m_memRegs = new MemMapRegisters(core);
            m_mtrrRegs = new MTRRRegisters(core);
            m_family = core.Node.Family;
        }
        /// <summary>
        /// Returns null if the memory-map registers cannot be refreshed. Otherwise it always
        /// returns a map, falling back to Basic.
        /// </summary>
        public MemoryMap GetMemMap(UInt64 physAddr, ADDRESS_TYPE addrType)
        {
            MemoryMap memMap = null;

            if (m_memRegs.Refresh())
            {
                // The SMM base and mask are read here for the TSeg test. They are overwritten
                // later by the IORR loop.
                UInt64 baseAddr = m_memRegs.SMMAddr.Value;
                UInt64 addrMask = m_memRegs.SMMMask.Value;

                //@p1:765
                // Is the physical address in the APIC address range?
                if(((APIC_BASE_ADDR_MASK & physAddr) >> 12) == m_memRegs.ApicBase.GetFieldValue("ApicBase") 
                    && m_memRegs.ApicBase.GetFieldValue("ApicEn") > 0)
                {
                    // The first match wins: APIC, then ASeg, TSeg, PAT, fixed MTRR, and finally
                    // IORR or variable MTRR.
                    memMap = new APICMem2(m_memRegs, physAddr);
                }
                // Is the physical address in the VGA range
                else if (m_memRegs.SMMMask.GetFieldValue("AVA") > 0 && 0xA0000 <= physAddr && 0xBFFFF >= physAddr)
                {
                    //@p: 768
                    memMap = new SMM_ASEG2(m_memRegs, physAddr);
                }
                // Is the physical address in the TSeg range ?
                else if (m_memRegs.SMMMask.GetFieldValue("TVA") > 0 && (baseAddr & addrMask) == (physAddr & addrMask))
                {
                    // TSeg matches when the address and the base agree on every bit that is set in
                    // the SMM mask.
                    memMap = new SMM_TSEG2(m_memRegs, physAddr);
                }
                else if (((m_memRegs.CpuIdExtFeatures.Value & 0x00010000) != 0)
                    && addrType != ADDRESS_TYPE.PHYSICAL && m_memRegs.CR0.GetFieldValue("CR0_PG") > 0)
                {
                    // Bit 16 of the extended CPUID features must be set, paging must be on in CR0,
                    // and the access must not be a physical address.
                    memMap = new PAT4MemType2(m_memRegs, m_mtrrRegs, physAddr, m_family);
                }
                else if (m_memRegs.MTRRDefType.GetFieldValue("FE") > 0 && FIXEDMTRR04K_UP > physAddr
                    && m_memRegs.MTRRDefType.GetFieldValue("E") > 0)
                {
                    // The fixed-range path needs FE and E both set and the address below 1MB.
                    memMap = new FixedMTRR2(m_memRegs, m_mtrrRegs, physAddr);
                }
                else if (m_memRegs.MTRRDefType.GetFieldValue("E") > 0)
                {
                    // Only two IORR pairs are checked. The first valid pair whose masked base
                    // matches is chosen.
                    for (int i = 0; i < 2; i++)
                    {
                        baseAddr = m_memRegs.IORRBase[i].Value;
                        addrMask = m_memRegs.IORRMask[i].Value;

                        if (m_memRegs.IORRMask[i].GetFieldValue("V") > 0 
                            && (addrMask & baseAddr) == (addrMask & physAddr))
                        {
                            memMap = new IORR2(m_memRegs, m_mtrrRegs, physAddr);
                            break;
                        }
                    }

                    if(memMap == null)
                    {
                        // If no IORR matches, the address falls to the variable-range lookup, even
                        // when no variable range covers it.
                        memMap = new VariableMTRR2(m_memRegs, m_mtrrRegs, physAddr);
                    }
                }

                if (memMap == null)
                {
                    // Also reached when MTRR E is clear. In that case the map keeps the base
                    // defaults of UC on the I/O bus.
                    memMap = new MemoryMap(MEMORYMAP_TYPE.Basic, m_memRegs, physAddr);
                }
            }
            
            return memMap;
        }
    }
}
