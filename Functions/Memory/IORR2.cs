/*
 * Finds the memory type and bus of an address that falls in an IORR range. The variable MTRRs
 * supply the type and bus first, and a matching valid IORR then replaces only the bus.
 * m_validBusType records whether any variable MTRR matched.
 */
using System;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public class IORR2 : MTRR_IORR2
    {
        public IORR2(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        public IORR2(MemMapRegisters registers, MTRRRegisters mtrrRegisters, UInt64 startAddr)
            : base(MEMORYMAP_TYPE.IORR, registers, mtrrRegisters, startAddr)
        {
            // Is the memory type covered by the VARIABLE_MTRRS per section 2.15.2 for 15H-00h to 0FH?
            m_validBusType = SetMemoryTypeBus(startAddr);
        }

        private bool SetMemoryTypeBus(UInt64 startAddr)
        {
            // When no variable MTRR covers the address, this returns false and the IORRs are never
            // consulted.
            if (VariableMTRR2.SetMemoryTypeBus(this, startAddr, m_mtrrRegisters.MTRRPhysMask,
                                m_mtrrRegisters.MTRRPhysBase, m_registers.SysConfig))
            {
                UInt64 baseAddrVal = 0;
                UInt64 baseAddrMaskVal = 0;
                for (int i = 0; i < 2; i++) 
                {
                    if (m_registers.IORRMask[i].GetFieldValue("V") >= 1)
                    {
                        baseAddrMaskVal = m_registers.IORRMask[i].Value;
                        baseAddrVal = m_registers.IORRBase[i].Value;
                        if ((baseAddrVal & MASK51_12 & baseAddrMaskVal) == (startAddr & MASK51_12 & baseAddrMaskVal))
                        {
                            // The bus comes from bits 3 and 4 of the IORR base: 0x18 gives 3,
                            // which GetBusType reports as DRAM, while 0x08 gives 1, which it
                            // reports as IO.
                            m_memBus = (byte)((baseAddrVal & 0x00000018) >> 3);
                            return true;
                        }
                    }
                }
                // No IORR matched: the type and bus stay set from the MTRR step.
                return true;
            }
            return false;
        }
    }
}
