/*
 * Derives the memory type and bus of an address below 1 MB from the fixed-range MTRRs: the address
 * picks one register and one byte of it, and that byte is then split into a type and a bus.
 */
using System;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public class FixedMTRR2 : MTRR_IORR2
    {
        public FixedMTRR2(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        public FixedMTRR2(MemMapRegisters registers, MTRRRegisters mtrrRegisters, UInt64 startAddr)
            :   base(MEMORYMAP_TYPE.Fixed_MTRR, registers, mtrrRegisters, startAddr) 
        {
            SetMemoryTypeBusNEW(startAddr);
        }
        private void SetMemoryTypeBusNEW(UInt64 startAddr)
        {
            Register fixedMTRR = null;
            UInt64 bit = 0;
            UInt64 regVal = 0;
            if (FIXEDMTRR64K_UP > startAddr)
            {
                fixedMTRR = m_mtrrRegisters.MTRRFix64K00;
                bit = startAddr / FIXEDMTRR64K_INV;
            }
            else if (FIXEDMTRR16K_UP > startAddr)
            {
                bit = (startAddr - FIXEDMTRR64K_UP) / FIXEDMTRR16K_RANGE;
                fixedMTRR = m_mtrrRegisters.MTRRFix16K[bit];
                // The register index uses the offset past 512 KB, but the byte index uses
                // startAddr itself; both agree because 512 KB is a multiple of 128 KB. E.g.
                // 0x9C000 gives MTRRFix16K[0], byte 7.
                bit = (startAddr % FIXEDMTRR16K_RANGE) / FIXEDMTRR16K_INV;
            }
            else
            {
                bit = (startAddr - FIXEDMTRR16K_UP) / FIXEDMTRR04K_RANGE;
                fixedMTRR = m_mtrrRegisters.MTRRFix04K[bit];
                // E.g. 0xC9000 gives MTRRFix04K[1], byte 1; an address of 1 MB or more would index
                // past the eight registers.
                bit = (startAddr % FIXEDMTRR04K_RANGE) / FIXEDMTRR04K_INV;
            }
            regVal = fixedMTRR.Value;
            // The + 3 is applied before the shift, so this takes bits 3 and 4 of the selected
            // byte.
            m_memBus = (byte)((regVal >> (byte)((bit * 8)) + 3) & 3); //retmembus
            m_memType = (MemoryMap.MEMORY_TYPE)((byte)(regVal >> (byte)(bit * 8)) & (byte)7); //rettype
        }
    }
}
