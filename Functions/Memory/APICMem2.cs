/*
 * Represents an address found in the APIC range, keeping the base MemoryMap defaults of UC type,
 * IO bus and a set valid flag.
 */
using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public class APICMem2 : MemoryMap
    {
        public APICMem2(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
		public APICMem2(MemMapRegisters registers, UInt64 startAddr)
			: base(MEMORYMAP_TYPE.Apic, registers, startAddr)
		{
		}
	}
}
