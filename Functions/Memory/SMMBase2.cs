/*
 * Holds the logic shared by the SMM segment memory maps. The constructor samples the debug status
 * once to see whether System Management Mode is active. That single flag then decides both the bus
 * and the source of the memory type, which subclasses set through SetMemoryBus and SetMemoryType.
 */
using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public abstract class SMMBase2 : MemoryMap
    {
        bool m_smmStatus;
        public SMMBase2(MEMORYMAP_TYPE memMapType, MemMapRegisters memRegisters, UInt64 startAddr)
            : base(memMapType, memRegisters, startAddr)
        {
            m_smmStatus = (m_registers.DebugStatus.GetFieldValue("Sys Manage Mode Active") != 0);
        }
        public SMMBase2(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
        }
        protected void SetMemoryBus(bool bATCloseBit)
        {
            // The bus ends as DRAM while SMM is active and as IO otherwise.
            m_memBus = DRAMBUS_ENCODE;
            if (true == m_smmStatus)
            {
                if (true == bATCloseBit)
                {
                    m_memBus = DRAMBUS_ENCODE;
                }
            }
            else
            {
                m_memBus = IOBUS_ENCODE;
            }
        }
        /// <summary>
        /// This check is needed because ASeg and TSeg are not guaranteed
        /// to be enabled.  
        /// </summary>
        protected void SetMemoryType(string AMTypeFieldId, string MemTypeFieldId)
        {
            if (true == m_smmStatus)
            {
                // In SMM the named field's value is cast straight to MEMORY_TYPE, so its raw
                // encoding must match that enum.
                m_memType = (MEMORY_TYPE)m_registers.SMMMask.GetFieldValue(MemTypeFieldId);
            }
            else
            {
                // Outside SMM the other field acts only as a switch: any nonzero value gives WC,
                // and zero gives UC.
                if (m_registers.SMMMask.GetFieldValue(AMTypeFieldId) > 0)
                {
                    m_memType = MEMORY_TYPE.WC;
                }
                else
                {
                    m_memType = MEMORY_TYPE.UC;
                }
            }

        }
    }
}
