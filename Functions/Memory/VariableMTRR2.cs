/*
 * Finds which variable-range MTRR covers an address and copies its type and bus into a memory map.
 * The static helper is shared with IORR2 and PAT4MemType2, so all three start from the same
 * result. Here its return value becomes m_validBusType.
 */
using System;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    #region MTRR Classes
    [Serializable]
    public class VariableMTRR2 : MTRR_IORR2
    {
        public VariableMTRR2(MemMapRegisters registers, MTRRRegisters mtrrRegisters, UInt64 startAddr)
            : base(MEMORYMAP_TYPE.Variable_MTRR, registers, mtrrRegisters, startAddr)
        {
            m_validBusType = SetMemoryTypeBus(this, startAddr, m_mtrrRegisters.MTRRPhysMask,
                                m_mtrrRegisters.MTRRPhysBase, m_registers.SysConfig);
        }
        public VariableMTRR2(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }

        internal static bool SetMemoryTypeBus(MTRR_IORR2 memMap, UInt64 startAddr, 
                Register[] mtrrPhysMask, Register[] mtrrPhysBase, Register sysConfig)
        {
            UInt64 baseAddrVal = 0;
            UInt64 baseAddrMaskVal = 0;
            // Pairs are tried from index 0 upward and the first valid match wins, so lower indices
            // take priority when ranges overlap.
            for (int i = 0; i < 8; i++)
            {
                if (mtrrPhysMask[i].GetFieldValue("Valid") >= 1)
                {
                    baseAddrMaskVal = mtrrPhysMask[i].Value;
                    baseAddrVal = mtrrPhysBase[i].Value;
                    // Example: base 0x80000006 with mask 0xFC0000800 keeps bits 30 to 35, giving
                    // 0x80000000; address 0x90001234 gives the same, so it matches with type 6,
                    // WB.
                    if ((baseAddrVal & MemoryMap.MASK51_12 & baseAddrMaskVal)
                        == (startAddr & MemoryMap.MASK51_12 & baseAddrMaskVal))
                    {
                        memMap.SetMemType((MemoryMap.MEMORY_TYPE)(baseAddrVal & 7));

                        memMap.SetMemBus(IOBUS_ENCODE);
                        if (0 < sysConfig.GetFieldValue("MtrrVarDramEn"))
                        {
                            memMap.SetMemBus(DRAMBUS_ENCODE);
                        }
                        return true;
                    }
                }
            }
            // With no match, the map's type and bus are left untouched.
            return false;
        }

    }
    #endregion
}
