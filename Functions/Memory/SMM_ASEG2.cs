using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public class SMM_ASEG2 : SMMBase2
    {
        public SMM_ASEG2(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        public SMM_ASEG2(MemMapRegisters registers, UInt64 startAddr)
            : base(MEMORYMAP_TYPE.Aseg, registers, startAddr)
        {
            // ACL is the close bit passed to the bus decision.
            SetMemoryBus(m_registers.SMMMask.GetFieldValue("ACL") != 0);
            // AMI and LANLETRA are the field ids for the non-SMM and SMM memory types of ASeg.
            SetMemoryType("AMI", "LANLETRA");
        }
    }
}
