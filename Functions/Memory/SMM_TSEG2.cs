/*
 * Describes an address in the TSeg range, taking its bus and memory type from SMMBase2 and the
 * TSeg fields of SMMMask.
 */
using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public class SMM_TSEG2 : SMMBase2
    {
        public SMM_TSEG2(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public SMM_TSEG2(MemMapRegisters registers, UInt64 startAddr)
            : base(MEMORYMAP_TYPE.TSeg, registers, startAddr)
        {
            SetMemoryBus(m_registers.SMMMask.GetFieldValue("TCL") != 0);
            // TMI chooses between WC and UC outside SMM, and TMD supplies the type while in SMM.
            SetMemoryType("TMI", "TMD");
        }
    }
}
