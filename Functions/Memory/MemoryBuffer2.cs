#region Resharper settings
// ReSharper disable InconsistentNaming
#endregion
using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.Memory
{
	#region MemoryBuffer2
	/// <summary>
	/// MemoryBuffer2 is a class representation of an FB Dll block of physical memory.
	/// It contains the starting address, size, bus type and memory type information
	/// retrieved from an FB DLL memory map.
	/// MemoryBuffer2 is used by the memory windows to generate memory tabs and associated
	/// dynamic memory tables.
	/// </summary>
	[Serializable()]
	internal class MemoryBuffer2 : ISerializable
	{
		#region Private Members

		private ulong m_offset;
		private ulong m_startAddress;
		private uint m_size;
		private ulong m_physTypeValue;
		private uint m_pageSize;
		private ulong m_physAddrLength;
		private string m_description;
		private MemoryMap.MEMORY_BUS m_memBus;

		#endregion

		#region Constructors

		/// <summary>
		/// MemoryBuffer2 default constructor.
		/// </summary>
		/// <param name="offset">byte offset into data</param>
		/// <param name="startAddress">physical address of the data</param>
		/// <param name="byteSize">size of the block in bytes</param>
		/// <param name="physTypeValue">memory type value</param>
		/// <param name="pageSize">page size</param>
		/// <param name="addrLen">physical address length</param>
		public MemoryBuffer2(
			ulong offset,
			ulong startAddress,
			uint byteSize,
			ulong physTypeValue,
			uint pageSize,
			ulong addrLen
			)
		{
			Initialize(offset, startAddress, null, pageSize, addrLen);
	
			// Set after Initialize, which only fills these from a memory map and here gets none.
			m_size = byteSize;
			m_physTypeValue = physTypeValue;
			m_memBus = MemoryMap.MEMORY_BUS.INVALID_MEMORY_BUS;
			m_description = "";
		}

		/// <summary>
		/// Create a MemoryBuffer2 from an FB Dll Memory Map
		/// </summary>
		/// <param name="offset">byte offset</param>
		/// <param name="startAddress">physical address of data</param>
		/// <param name="memMap">FB Dll memory map</param>
		/// <param name="pageSize">page size</param>
		/// <param name="addrLen">physical address length</param>
		public MemoryBuffer2(
			ulong offset,
			ulong startAddress,
			MemoryMap memMap,
			uint pageSize,
			ulong addrLen
			)
		{
			Initialize(offset, startAddress, memMap, pageSize, addrLen);
		}

		/// <summary>
		/// Create a MemoryBuffer from another buffer and start offset
		/// </summary>
		/// <param name="copyBuffer"></param>
		/// <param name="newOffset"></param>
		/// <param name="startOffset"></param>
		public MemoryBuffer2(MemoryBuffer2 copyBuffer, ulong newOffset, uint startOffset)
		{
			m_offset = newOffset;
			m_startAddress = copyBuffer.m_startAddress + startOffset;
			// The copy describes the tail of the source block; startOffset past the block size
			// would wrap the uint size.
			m_size = copyBuffer.m_size - startOffset;
			m_physTypeValue = copyBuffer.m_physTypeValue;
			m_pageSize = copyBuffer.m_pageSize;
			m_physAddrLength = copyBuffer.m_physAddrLength;
			m_description = copyBuffer.m_description;
			m_memBus = copyBuffer.m_memBus;
		}

		/// <summary>
		/// Initialize MemoryBuffer2 class
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="startAddress"></param>
		/// <param name="memMap"></param>
		/// <param name="pageSize"></param>
		/// <param name="addrLen"></param>
		private void Initialize(ulong offset, ulong startAddress, MemoryMap memMap, uint pageSize, ulong addrLen)
		{
			m_offset = offset;
			m_startAddress = startAddress;
			m_pageSize = pageSize;
			m_physAddrLength = addrLen;
			if (memMap != null)
			{
				m_physTypeValue = memMap.PhysTypeValue();
				m_size = memMap.Size;
				m_description = memMap.Description;
				m_memBus = memMap.GetBusType();
			}

		}

		#endregion

		#region Property Accessors

		/// <summary>
		/// Property Accessor
		/// Returns the MemoryBuffer2's data offset.
		/// </summary>
		public ulong Offset
		{
			get { return m_offset; }
			set { m_offset = value; }
		}

		/// <summary>
		/// Property Accessor
		/// Returns the MemoryBuffer2's starting address.
		/// </summary>
		public ulong StartAddress
		{
			get { return m_startAddress; }
		}

		/// <summary>
		/// Property Accessor
		/// Returns the MemoryBuffer2's block size.
		/// </summary>
		public uint Size
		{
			get { return m_size; }
		}

		public uint PageSize
		{
			get { return m_pageSize; }
		}

		public ulong PhysAddrLen
		{
			get { return m_physAddrLength; }
		}

		/// <summary>
		/// Property Accessor
		/// Returns the memory bus type description.
		/// </summary>
		public string MemType
		{
			get { return m_description; }
		}

		/// <summary>
		/// Property Accessor
		/// Returns the memory bus type.
		/// </summary>
		public MemoryMap.MEMORY_BUS BusType
		{
			get { return m_memBus; }
		}

		/// <summary>
		/// Property Accessor
		/// Returns the memory type as a 64 bit number.
		/// </summary>
		public ulong PhysTypeValue
		{
			get { return m_physTypeValue; }
		}

		#endregion

		#region Serialization
		/// <summary>
		/// serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public MemoryBuffer2(SerializationInfo info, StreamingContext context)
		{
			m_offset = (ulong)info.GetValue("MemoryBuffer_offset", typeof(ulong));
			m_startAddress = (ulong)info.GetValue("MemoryBuffer_startAddress", typeof(ulong));
			m_size = (uint)info.GetValue("MemoryBuffer_size", typeof(uint));
			m_physTypeValue = (ulong)info.GetValue("MemoryBuffer_physTypeValue", typeof(ulong));
			m_pageSize = (uint)info.GetValue("MemoryBuffer_pageSize", typeof(uint));
			m_physAddrLength = (ulong)info.GetValue("MemoryBuffer_physAddrLength", typeof(ulong));
			m_description = (string)info.GetValue("MemoryBuffer_description", typeof(string));
			// The bus enum is written as the enum and read back as int.
			m_memBus = (MemoryMap.MEMORY_BUS)info.GetValue("MemoryBuffer_memBus", typeof(int));
		}

		/// <summary>
		/// serialize MemoryBuffer2
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("MemoryBuffer_offset", m_offset);
			info.AddValue("MemoryBuffer_startAddress", m_startAddress);
			info.AddValue("MemoryBuffer_size", m_size);
			info.AddValue("MemoryBuffer_physTypeValue", m_physTypeValue);
			info.AddValue("MemoryBuffer_pageSize", m_pageSize);
			info.AddValue("MemoryBuffer_physAddrLength", m_physAddrLength);
			info.AddValue("MemoryBuffer_description", m_description);
			info.AddValue("MemoryBuffer_memBus", m_memBus);
		}
		#endregion
	}
	#endregion
}
