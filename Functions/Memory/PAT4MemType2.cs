/*
 * Resolves the effective memory type of a paged, non-physical access by combining the
 * variable-MTRR result with a PAT type. The variable-MTRR lookup sets the type and bus first. The
 * lowest three bits of the PAT register then select a rule that keeps, lowers or replaces that
 * type, with separate rule sets for family above 7 and for family 7 or below. m_validBusType is
 * false only when no variable MTRR matched.
 */
using System;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public class PAT4MemType2 : MTRR_IORR2
    {
        public PAT4MemType2(MemMapRegisters registers, MTRRRegisters mtrrRegisters, UInt64 startAddr, byte family)
            : base(MEMORYMAP_TYPE.PAT, registers, mtrrRegisters, startAddr)
        {
            m_validBusType = SetMemoryTypeBus(startAddr, family);
        }
        public PAT4MemType2(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        private bool SetMemoryTypeBus(UInt64 memAddr, byte family)
        {
            // Is the memory type covered by the VARIABLE_MTRRS per section 2.15.2?
            if (VariableMTRR2.SetMemoryTypeBus(this, memAddr, m_mtrrRegisters.MTRRPhysMask,
                                m_mtrrRegisters.MTRRPhysBase, m_registers.SysConfig))
            {
                UInt64 patMSR = m_mtrrRegisters.PATMSR.Value;
                // Only the lowest three bits are read, so the value is always one of the eight
                // MEMORY_TYPE entries from UC through UC_MINUS.
                MemoryMap.MEMORY_TYPE entry = (MEMORY_TYPE)(patMSR & 0x07);
            
                if(family > (byte)7)
                {
                    switch(entry)
                    {
                        case MEMORY_TYPE.UC:
                        case MEMORY_TYPE.WC:
                            m_memType = entry;
                            return true;
                        case MEMORY_TYPE.WP:
                            // WP survives only over an MTRR type of WP or WB; e.g. WP over WT
                            // gives UC.
                            if (MEMORY_TYPE.WP == m_memType || MEMORY_TYPE.WB == m_memType)
                                m_memType = MEMORY_TYPE.WP;
                            else
                                m_memType = MEMORY_TYPE.UC;
                            return true;
                        case MEMORY_TYPE.WT:
                             if (MEMORY_TYPE.WT == m_memType || MEMORY_TYPE.WB == m_memType)
                                 m_memType = MEMORY_TYPE.WT;
                            else
                                m_memType = MEMORY_TYPE.UC;
                            return true;
                        // UC_MINUS keeps WC only when the MTRR type is WC; any other type gives
                        // UC.
                        case MEMORY_TYPE.UC_MINUS:
                            if (MEMORY_TYPE.WC == m_memType)
                                m_memType = MEMORY_TYPE.WC;
                            else
                                m_memType = MEMORY_TYPE.UC;
                            return true;
                        // WB leaves the MTRR type unchanged.
                        case MEMORY_TYPE.WB:
                            return true;
                        // Reached by UNKNOWN_MEMTYPE and CD, and both give CD.
                        default:
                            m_memType = MEMORY_TYPE.CD;
                            return true;
                    }
                }
                else
                {
                    switch (entry)
                    {
                        case MEMORY_TYPE.WC:
                            m_memType = MEMORY_TYPE.WC;
                            return true;
                        case MEMORY_TYPE.WP:
                            // Unlike the other family branch, an MTRR type other than WP, WB or UC
                            // gives CD here; e.g. WP over WC gives CD.
                            if (MEMORY_TYPE.WP == m_memType || MEMORY_TYPE.WB == m_memType)
                                m_memType = MEMORY_TYPE.WP;
                            else if(MEMORY_TYPE.UC == m_memType)
                                m_memType = MEMORY_TYPE.UC;
                            else
                                m_memType = MEMORY_TYPE.CD;
                            return true;
                        case MEMORY_TYPE.WT:
                            if (MEMORY_TYPE.WT == m_memType || MEMORY_TYPE.WB == m_memType)
                                m_memType = MEMORY_TYPE.WT;
                            else if (MEMORY_TYPE.UC == m_memType)
                                m_memType = MEMORY_TYPE.UC;
                            else
                                m_memType = MEMORY_TYPE.CD;
                            return true;
						case MEMORY_TYPE.UC_MINUS:
                            // In this branch UC_MINUS gives UC even over WC.
                            m_memType = MEMORY_TYPE.UC;
                            return true;
						case MEMORY_TYPE.WB:
							return true;
						// Reached by UC, UNKNOWN_MEMTYPE and CD, so a UC PAT type also gives CD in
						// this branch.
						default:
							m_memType = MEMORY_TYPE.CD;
                            return true;
                    }
                }
            }

            // The type and bus keep the UC and IO defaults set by MemoryMap.
            return false;
        }
    }
}
