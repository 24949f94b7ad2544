using System;
using System.Runtime.Serialization;
using log4net;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{

	/// <summary>
	/// MemoryMap base class contains basic memory management data.
	/// </summary>
	[Serializable]
	public class MemoryMap : ISerializable
	{
		/// <summary>
		/// Selects physical address bits 51:12 of a base or mask register, dropping the type and
		/// valid bits below bit 12.
		/// </summary>
		protected const UInt64 MASK51_12 = 0x0003FFFFFFFFF000;
		protected const byte DRAMBUS_ENCODE = 0x03;
		protected const byte IOBUS_ENCODE = 0x00;
		protected const byte RDDRAM_BIT = 0x04;
		protected const byte WRDRAM_BIT = 0x03;
		protected const byte MEMTYPE_MASK = 0x07;

		protected const UInt64 MSR_ADDR_MTRRPHYSMASK0 = 0x0201;
		protected const UInt64 APIC_BASE_ADDR_MASK = 0xFFFFFFF000;

		protected const UInt64 MSR_ADDR_MTRRFIX64K00 = 0x250;
		protected const UInt64 MSR_ADDR_MTRRFIX16K80 = 0x258;
		protected const UInt64 MSR_ADDR_MTRRFIX04KC0 = 0x268;
		protected const UInt64 MSR_ADDR_MTRRPHYSBASE0 = 0x200;
		
		/// <summary>
		/// The fixed ranges are laid out as follows: 8×64KB for 0–0x7FFFF, then 16×16KB for
		/// 0x80000–0xBFFFF, then 64×4KB for 0xC0000–0xFFFFF.
		/// </summary>
		protected const UInt64 FIXEDMTRR64K_INV = (64 * 1024); 
		protected const UInt64 FIXEDMTRR64K_UP = (8 * (64 * 1024)); 
		protected const UInt64 FIXEDMTRR16K_INV = (16 * 1024); 
		protected const UInt64 FIXEDMTRR16K_RANGE = (8 * (16 * 1024));
		protected const UInt64 FIXEDMTRR16K_UP = (8 * (64 * 1024)) + 2 * (8 * (16 * 1024)); 
		protected const UInt64 FIXEDMTRR04K_INV = (4 * 1024); 
		protected const UInt64 FIXEDMTRR04K_RANGE = (8 * (4 * 1024));
		protected const UInt64 FIXEDMTRR04K_UP = (1024 * 1024); //1MB

        public enum MEMORY_BUS
        {
            IO = 0,
            DRAM,
            INVALID_MEMORY_BUS,
        }

        public enum MEMORY_TYPE
        {
            /// <summary>
            /// The values follow the 3-bit hardware encoding, so register fields can be cast
            /// straight to this enum. UNKNOWN_MEMTYPE fills encoding 2.
            /// </summary>
            UC = 0,
            WC,
            UNKNOWN_MEMTYPE,
            CD,
            WT,
            WP,
            WB,
            UC_MINUS,
            INVALID_MEMTYPE,
        }


        protected UInt64 m_memAddr;
        protected UInt32 m_size;
        protected MemoryMap.MEMORY_TYPE m_memType;
        protected Byte m_memBus;
        MEMORYMAP_TYPE m_memMapType;
        protected MemMapRegisters m_registers;
        protected bool m_validBusType;

        public MemoryMap(MEMORYMAP_TYPE memMapType, MemMapRegisters memRegisters, UInt64 startAddr)
        {
            m_registers = memRegisters;
            m_registers.Refresh();
            m_memMapType = memMapType;
            m_memAddr = startAddr;
            //default to basic for size of entry
            m_size = (UInt32)(FIXEDMTRR04K_INV - (m_memAddr % FIXEDMTRR04K_INV));

            m_memType = MEMORY_TYPE.UC;
            m_memBus = (byte)IOBUS_ENCODE;
            m_validBusType = true;
        }
        public UInt64 StartAddr
        {
            get
            {
                return m_memAddr;
            }
        }
        internal UInt64 NextMemTypeAddr
        {
            get
            {
                return m_memAddr + m_size;
            }
        }
        internal UInt32 Size
        {
            get
            {
                return m_size;
            }
        }
        /// <summary>
        /// Provides the physical bus access for the memory map.
        /// </summary>
        internal MEMORY_BUS GetBusType()
        {
            MEMORY_BUS retVal = MEMORY_BUS.INVALID_MEMORY_BUS;
            // Any encoding above 1 counts as DRAM. DRAMBUS_ENCODE (3) and the value 2 both map to
            // DRAM.
            if (m_memBus > 1)
            {
                retVal = MEMORY_BUS.DRAM;
            }
            else
            {
                retVal = MEMORY_BUS.IO;
            }
            return retVal;
        }
        /// <summary>
        /// Determines if the Bus and Memory Type are both valid settings.
        /// </summary>
        public bool ValidBusAndType
        {
            get
            {
                return m_validBusType;
            }
        }
        /// <summary>
        /// @description: A memory map type description.
        /// </summary>
        public string Description
        {
            get
            {
                return m_memType.ToString() + "/" + GetBusType().ToString() + "@" + m_memMapType.ToString();
            }
        }
        /// <summary>
        /// A function that converts a memory map type to the format required by an DataBreakPoint
        /// or DataBreakPoint2
        /// </summary>
        /// <returns>A value formatted to set in the DataBreakPoint or DataBreakPoint2 status registers.</returns>
        public UInt64 PhysTypeValue()
        {
            // UInt64.MaxValue is returned when the memory type is invalid.
            UInt64 physTypeVal = UInt64.MaxValue;
            if (m_memType != MEMORY_TYPE.INVALID_MEMTYPE)
            {
                physTypeVal = GetPhysTypeValue(m_memType, this.GetBusType());
            }
            else
            {
                Logger.log.Error("Unable to get PHYSType for MemoryMap");
            }
            return physTypeVal;
        }
        /// <summary>
        /// A function that converts a memory map type to the format required by an DataBreakPoint
        /// or DataBreakPoint2
        /// </summary>
        /// <param name="memType">The memory type.</param>
        /// <param name="bus">The bus type.</param>
        /// <returns>A value formatted to set in the DataBreakPoint or DataBreakPoint2 status registers.</returns>
        public static UInt64 GetPhysTypeValue(MEMORY_TYPE memType, MEMORY_BUS bus)
        {
            Int32 retVal = 0;
            Int32 tempBit = 0;
            if (MEMORY_BUS.DRAM == bus)
            {
                // Bit 6 marks DRAM, and the type sits in bits 7 and up. For example, WB (6) on
                // DRAM gives 0x40 | 0x300 = 0x340, which becomes 0x240 after bit 8 is cleared.
                retVal = 1 << 6;
            }
            tempBit = (Int32)memType;
            tempBit <<= 7;
            retVal |= tempBit;
            // Bit 8 is always cleared, so only the low two bits of the type survive in the result.
            retVal &= ~0x100;

            return (UInt64)retVal;
        }

        /// <summary>
        /// m_registers and m_validBusType are not serialized. A deserialized map cannot re-read
        /// registers, and ValidBusAndType reads false.
        /// </summary>
        public MemoryMap(SerializationInfo info, StreamingContext context)
        {
            m_memAddr = (UInt64)info.GetValue("memAddr", typeof(UInt64));
            m_size = (UInt32)info.GetValue("size", typeof(UInt32));
            m_memType = (MEMORY_TYPE)info.GetValue("memType", typeof(MEMORY_TYPE));
            m_memBus = (Byte)info.GetValue("memBus", typeof(Byte));
            m_memMapType = (MEMORYMAP_TYPE)info.GetValue("memMapType", typeof(MEMORYMAP_TYPE));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("memAddr", m_memAddr);
            info.AddValue("size", m_size);
            info.AddValue("memType", m_memType);
            info.AddValue("memBus", m_memBus);
            info.AddValue("memMapType", m_memMapType);
        }
    }
}
