/*
 * Adds a shared MTRR register set to MemoryMap, and lets the static variable-MTRR lookup write the
 * type and bus of any subclass instance.
 */
using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.Memory
{

    [Serializable]
    public abstract class MTRR_IORR2 : MemoryMap
    {
        protected MTRRRegisters m_mtrrRegisters;
        public MTRR_IORR2(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            m_memBus = 2;
            m_memType = MEMORY_TYPE.INVALID_MEMTYPE;
        }
        public MTRR_IORR2(MEMORYMAP_TYPE memMapType, MemMapRegisters registers, MTRRRegisters mtrrRegisters, UInt64 startAddr)
            : base(memMapType, registers, startAddr)
        {
            m_mtrrRegisters = mtrrRegisters;
            
            // This runs before any subclass constructor body, so their lookups read the refreshed
            // values; the return value is not checked.
            m_mtrrRegisters.Refresh();
        }
        internal void SetMemType(MEMORY_TYPE memType)
        {
            m_memType = memType;
        }
        internal void SetMemBus(Byte memBus)
        {
            m_memBus = memBus;
        }
    }
}
