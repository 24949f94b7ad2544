using System;
using System.Collections;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
	/// <summary>
	/// Views a range of target memory as a list of MemoryBuffer objects split by page and memory
	/// type; each buffer covers a contiguous run of offsets from the start of this object, and the
	/// list is kept in ascending offset order so lookups can binary search it.
	/// </summary>
	[Serializable]
	public class MemDisasmObj : DisasmDataObj, ISerializable, IDeserializationCallback
	{

		#region Constructors
		private string m_errorMsg;


		#endregion

		public Register m_phystype_reg = null;

		protected ulong m_segment = ulong.MaxValue;
		protected ADDRESS_TYPE m_addr_type = ADDRESS_TYPE.PHYSICAL;

		/// <summary>
		/// Default PhysType value written to the PhysType register before access when memory type
		/// is not detected automatically; the deserializing constructor resets to the same value,
		/// so both must change together.
		/// </summary>
		protected ulong m_phys_type = 576;

		protected ulong m_start_addr_offset = 0;
		/// <summary>
		/// ulong.MaxValue marks that no linear start address has been computed yet.
		/// </summary>
		protected ulong m_start_linear_addr = ulong.MaxValue;

		protected bool m_auto_phystype = false;

		protected Register m_segment_reg = null;
		protected Register m_seg_offset_reg = null;

		// use serialized memory buffer list
		protected ArrayList m_bufferList = new ArrayList();
		protected int m_memBufIdx = 0;

		// make sure setup memory type registers only once for each refresh
		protected bool m_setupMemTypeRegs = true;

		protected MEM_WARNING_CODE m_warningCode = MEM_WARNING_CODE.ACCESS_OK;

		#region Constructors

		public MemDisasmObj()
		{
		}
		#endregion

		/// <summary>
		/// The warning code is a error code from hdt mem access
		/// If new address to process, this value will set to OK before process it
		/// </summary>
		/// <value></value>
		public MEM_WARNING_CODE WarningCode
		{
			get { return m_warningCode; }
		}

		/// <summary>
		/// Used for memory mapping, set true will update memory type register list
		/// </summary>
		public bool SetupMemTypeRegs
		{
			set { m_setupMemTypeRegs = value; }
		}

		public ulong Segment
		{
			get { return m_segment; }
		}

		public ulong Offset
		{
			get { return m_start_addr_offset; }
		}

		public ADDRESS_TYPE AddressType
		{
			get { return m_addr_type; }
		}

		public ulong Phys_Type
		{
			get { return m_phys_type; }
		}

		public Register SegmentReg
		{
			set { m_segment_reg = value; }
			get { return m_segment_reg; }
		}

		public Register SegOffsetReg
		{
			set { m_seg_offset_reg = value; }
			get { return m_seg_offset_reg; }
		}

		public ulong StartLinearAddress
		{
			get { return m_start_linear_addr; }
		}

		public int MemoryBufferCount
		{
			get { return m_bufferList.Count; }
		}

		public bool AutoPhysType { get { return m_auto_phystype; } }

		/// <summary>
		/// This is a Node property not DisAsmObj.
		/// Returns true if this Node has a Slave
		/// </summary>
		public bool HasSlave
		{
			get { return m_core.Node.HasSlave; }
		}

		#region createMemory
		/// <summary>
		/// This is more of an initialize, do not create buffers
		/// If with buffers, then need to recreate more than once
		/// Use the Create version if want to create mem buffers
		/// </summary>
		/// <param name="core"></param>
		/// <param name="segment"></param>
		/// <param name="startAddr"></param>
		/// <param name="addrType"></param>
		/// <param name="numBytes"></param>
		/// <param name="autoPhysType"></param>
		/// <param name="physTypeVal"></param>
		/// <param name="startAddrOffset"></param>
		public void UpdateInputAttributes(Core core, ulong segment, ulong startAddr, ADDRESS_TYPE addrType,
			uint numBytes, bool autoPhysType, ulong physTypeVal, ulong startAddrOffset)
		{
			m_core = core;
			m_segment = segment;
			m_start_address = startAddr;
			m_addr_type = addrType;
			m_num_bytes = numBytes;
			m_auto_phystype = autoPhysType;
			m_phys_type = physTypeVal;
			// Only the PhysType register is looked up here; no buffers are built, so readers see
			// an empty buffer list until Create or CreateMemBuffers runs.
			m_phystype_reg = core.RegisterArray.RegByID("2000000001C");
			m_start_addr_offset = startAddrOffset;
		}

		public bool Create(Core core, ulong segment, ulong startAddr, ADDRESS_TYPE addrType,
			uint numBytes, bool autoPhysType, ulong physTypeVal, ulong startAddrOffset)
		{
			m_core = core;
			m_segment = segment;
			m_start_address = startAddr;
			m_addr_type = addrType;
			m_num_bytes = numBytes;
			m_auto_phystype = autoPhysType;
			m_phys_type = physTypeVal;
			m_phystype_reg = core.RegisterArray.RegByID("2000000001C");
			m_start_addr_offset = startAddrOffset;

			return CreateMemBuffers();
		}

		/// <summary>
		/// Index mode: the start address is taken later from the segment and offset registers, so
		/// no buffers can be built until those registers are read.
		/// </summary>
		public void Create(Core core, Register segmentReg, Register segOffsetReg, uint numBytes,
			bool autoPhysType, ulong physTypeVal, ulong startAddrOffset)
		{
			m_core = core;
			m_segment_reg = segmentReg;
			m_seg_offset_reg = segOffsetReg;
			m_addr_type = ADDRESS_TYPE.INDEX;
			m_num_bytes = numBytes;
			m_auto_phystype = autoPhysType;
			m_phys_type = physTypeVal;
			m_phystype_reg = core.RegisterArray.RegByID("2000000001C");
			m_start_addr_offset = startAddrOffset;
			// do not create buffer in this version
		}

		/// <summary>
		/// Reads the segment and offset registers, if set, and always rebuilds the buffers.
		/// </summary>
		public bool Create()
		{
			return UpdateIndexAddressAndCreate(true);
		}

		/// <summary>
		/// Builds the buffer list for the current range. Three paths: with auto PhysType and a
		/// linear or physical view, the range is split only at memory type boundaries; a physical
		/// range without auto PhysType becomes one buffer; otherwise the range is walked page by
		/// page, each page split further by memory type when auto PhysType is on. On a failure part
		/// way, m_num_bytes shrinks to the bytes already covered so callers never index past the
		/// last buffer.
		/// </summary>
		protected bool CreateMemBuffers()
		{
			// A zero length range gives no buffers and is reported rather than treated as success.
			if (1 > m_num_bytes)
			{
				m_warningCode = MEM_WARNING_CODE.NUM_BYTES_EQUAL_0;
				return false;
			}

			// Address translation and memory mapping both read target registers, which is only
			// possible while the target is in debug mode.
			if (! m_core.DBReadyState)
			{
				m_warningCode = MEM_WARNING_CODE.DBRDY_LOW;
				return false;
			}

			ulong qwLinAddr = m_start_address;
			ulong updated_linAddr = qwLinAddr;

			ulong pageLinAddr = 0, pageEndLinAddr = 0, pagePhysAddr = 0, curPhysAddr = 0, pageEndPhysAddr = 0;
			uint startOffset = 0, endOffset = 0, nBytes = 0, totalPageBytes = 0;
			MemoryMapping mm;
			MemoryBuffer mBuf;
			uint refreshBytes = 0;
			bool refreshRegs = true;

			// in case of create buffer again, delete them first
			if (m_bufferList != null && 0 < m_bufferList.Count)
			{
				m_bufferList = new ArrayList();
				m_lastMemBufSearched = null;
				System.GC.Collect();
			}

			string errorMessage = "";
			// Must run before any split, since every path below works from m_start_linear_addr.
			if (GetStartLinearAddr(true, ref m_start_linear_addr, ref refreshRegs, ref errorMessage))
			{
				updated_linAddr = pageLinAddr = m_start_linear_addr;
			}
			else
			{
				m_errorMsg = errorMessage;
				m_warningCode = MEM_WARNING_CODE.ADDR_CONVERSION_ERROR;
				return false;
			}

			// split the linear range by memory type
			while (m_start_linear_addr + m_num_bytes > updated_linAddr &&
				m_auto_phystype && (OperatingMode.OP_MODE_TYPE.REAL_16 == m_core.OpMode.Type ||
				ADDRESS_TYPE.PHYSICAL == m_addr_type))
			{
				// Memory type registers are set up once per refresh; SetupMemTypeRegs turns this
				// back on.
				if (m_setupMemTypeRegs)
				{
					MemoryMapping.SetupRegsList(core);
					m_setupMemTypeRegs = false;
				}
				mm = MemoryMapping.Create(m_core, updated_linAddr, m_addr_type);
				if (null == mm)
				{
					m_warningCode = MEM_WARNING_CODE.MEMORY_MAPPING_ERROR;

					// if already has buffers, update num of bytes as total
					if (0 < refreshBytes)
						m_num_bytes = refreshBytes;

					return false;
				}

				// end address in this memory type range
				if (mm.NextMemTypeAddr - mm.MemPhysAddr > m_num_bytes - startOffset)
					refreshBytes = m_num_bytes - startOffset;
				else // next memory type address
					refreshBytes = (uint)(mm.NextMemTypeAddr - mm.MemPhysAddr);

				// A length this large cannot be held in a buffer, so the split stops and the
				// buffers made so far are kept.
				if (uint.MaxValue <= refreshBytes)
					return true;
				else
				{
					mBuf = new MemoryBuffer(startOffset, updated_linAddr, refreshBytes, this);
					mBuf.MemMapping = mm;
					m_bufferList.Add(mBuf);
				}

				// end of memtype address range, start new buffer
				startOffset += mBuf.NumOfBytes;
				updated_linAddr = mm.NextMemTypeAddr;
			}

			if (ADDRESS_TYPE.PHYSICAL == m_addr_type && ! m_auto_phystype)
			{
				if (uint.MaxValue <= refreshBytes)
					return true;
				else
				{
					mBuf = new MemoryBuffer(0, qwLinAddr, m_num_bytes, this);
					m_bufferList.Add(mBuf);
				}
			}

			// Either path above has already covered the whole range, so the page walk is skipped.
			if (0 < m_bufferList.Count)
				return true;

			// walk the pages that compose the linear range
			do
			{
				if (!m_core.OpMode.GetPhysicalAddress(pageLinAddr, out pagePhysAddr, out errorMessage))
				{
					m_errorMsg = errorMessage;
					m_warningCode = MEM_WARNING_CODE.ADDR_CONVERSION_ERROR;

					// if already has buffers, update num of bytes as total
					if (0 < startOffset)
						m_num_bytes = startOffset;

					return false;
				}
				// Last linear address of the page holding pageLinAddr. Example: with a 0x1000 byte
				// table size, 0x12345 gives 0x12FFF.
				pageEndLinAddr = pageLinAddr | (m_core.OpMode.PhysPage.TableSize - 1);

				refreshRegs = false;

				// bytes of this page within the range
				if (totalPageBytes + (uint)(pageEndLinAddr - pageLinAddr + 1) <= m_num_bytes)
					refreshBytes = (uint)(pageEndLinAddr - pageLinAddr + 1);
				else
					refreshBytes = m_num_bytes - totalPageBytes;

				totalPageBytes += refreshBytes;

				// Offset, relative to the range start, just past the end of this page, held at the
				// range length on the last page.
				endOffset = (uint)((pageEndLinAddr - m_start_linear_addr) + 1);
				endOffset = endOffset < m_num_bytes ? endOffset : m_num_bytes;

				curPhysAddr = pagePhysAddr;
				// Physical end of this page's part of the range, used to stop the memory type loop
				// at the page edge.
				pageEndPhysAddr = endOffset - startOffset + pagePhysAddr;

				pageLinAddr = pageEndLinAddr + 1;

				if (!m_auto_phystype)
				{
					if (uint.MaxValue <= refreshBytes)
						return true;
					else
					{
						mBuf = new MemoryBuffer(startOffset, curPhysAddr, refreshBytes, this);
						m_bufferList.Add(mBuf);
					}
				}
				else
				{
					// start memtype loop
					while (ADDRESS_TYPE.PHYSICAL != m_addr_type &&
							OperatingMode.OP_MODE_TYPE.REAL_16 < m_core.OpMode.Type && pageEndPhysAddr > curPhysAddr)
					{
						if (m_setupMemTypeRegs)
						{
							MemoryMapping.SetupRegsList(core);
							m_setupMemTypeRegs = false;
						}
						mm = MemoryMapping.Create(m_core, curPhysAddr, m_addr_type);
						if (null == mm)
						{
							m_warningCode = MEM_WARNING_CODE.MEMORY_MAPPING_ERROR;

							// if already has buffers, update num of bytes as total
							if (0 < startOffset) 
								m_num_bytes = startOffset;
							
							return false;
						}

						// end address in this page
						if (mm.NextMemTypeAddr >= pageEndPhysAddr)
							mm.NextMemTypeOffset = (uint)(pageEndPhysAddr - mm.MemPhysAddr);

						// next nontype addr
						nBytes = (uint)(mm.NextMemTypeAddr - mm.MemPhysAddr);
						if (uint.MaxValue <= nBytes)
							return true;
						else
						{
							mBuf = new MemoryBuffer(startOffset, curPhysAddr, nBytes, this);
							mBuf.MemMapping = mm;
							m_bufferList.Add(mBuf);
						}

						// end of memtype address range, start new buffer
						startOffset += nBytes;
						curPhysAddr = mm.NextMemTypeAddr;
					}
				}

				// The next page always starts at the page boundary offset, whatever the inner loop
				// added.
				startOffset = endOffset;
			} while (startOffset < m_num_bytes && ulong.MaxValue > pageEndLinAddr);

			if (1 > m_bufferList.Count)
			{
				m_warningCode = MEM_WARNING_CODE.ADDR_CONVERSION_ERROR;
				m_errorMsg = "Invalid address";
				return false;
			}

			m_warningCode = MEM_WARNING_CODE.ACCESS_OK;

			return true;
		}

		/// <summary>
		/// Improves performance (cuts disk access time) when fewer buffers
		/// are created on the disk.
		/// </summary>
		protected void CombineMemoryBuffer()
		{
			int i;

			i = 0;

			while( i < m_bufferList.Count - 1)
			{
				// trying to combine buffers with the same mem type & bus, so not
				// overwritten when already read in
				if ( ( (MemoryBuffer)m_bufferList[i] ).MemMapping.GetMemoryType() ==
					( (MemoryBuffer)m_bufferList[i+1] ).MemMapping.GetMemoryType() &&
					( (MemoryBuffer)m_bufferList[i] ).MemMapping.GetBusType(true) ==
					( (MemoryBuffer)m_bufferList[i+1] ).MemMapping.GetBusType(true) &&
					( ( (MemoryBuffer)m_bufferList[i] ).StartAddress +
					( (MemoryBuffer)m_bufferList[i] ).NumOfBytes )
					== ((MemoryBuffer)m_bufferList[i+1] ).StartAddress )
				{
					( (MemoryBuffer)m_bufferList[i] ).Create (
						( (MemoryBuffer)m_bufferList[i] ).Offset,
						( (MemoryBuffer)m_bufferList[i] ).StartAddress,
						( (MemoryBuffer)m_bufferList[i] ).NumOfBytes +
						( (MemoryBuffer)m_bufferList[i+1] ).NumOfBytes,
						this);

					m_bufferList.RemoveAt( i + 1 );
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// Replaces all buffers with one buffer at the start address and no memory mapping, for
		/// data loaded from a file.
		/// </summary>
		public void CreateDummyBuffer(uint numBytes)
		{
			m_bufferList.Clear();
			m_num_bytes = numBytes;
			m_bufferList.Add(new MemoryBuffer(0, m_start_address, m_num_bytes, this));
		}
		#endregion createMemory

		/// <summary>
		/// Returns ulong.MaxValue when no buffer holds the offset.
		/// </summary>
		public override ulong PhysicalAddress(uint offset)
		{
			// loop buffers to check for valid hdtmem buf

			foreach (MemoryBuffer mem in m_bufferList)
			{
				if (mem.IsValidOffset(offset))
					return mem.PhysicalAddress(offset);
			}

			return ulong.MaxValue;
		}

		/// <summary>
		/// Converts current segment/offset to linear address
		/// If segment register changed or offset changed, refresh
		/// </summary>
		/// <param name="qwLinAddr"></param>
		protected bool GetStartLinearAddr(bool updateLinStAddr, ref ulong qwLinAddr, ref bool refreshRegs, ref string errorMsg)
		{
			refreshRegs = false;

			if (ADDRESS_TYPE.LOGICAL != m_addr_type &&
				ADDRESS_TYPE.INDEX != m_addr_type)
			{
				qwLinAddr = m_start_address;
			}
			else if (0 == m_num_bytes || ! updateLinStAddr)
			{
				qwLinAddr = m_start_linear_addr;
			}
			else
			{
				refreshRegs = true;
				return m_core.OpMode.GetLinearAddress(m_segment, m_start_address, out qwLinAddr, out errorMsg);
			}
			return true;
		}

		/// <summary>
		/// Provides the physical page size in KB and Address Length. Values are returned as 0 if Not Applicable. 
		/// As page size read from register, should refresh register before call this, if necessary
		/// </summary>
		/// <param name="pageSizeKB">Physical page size in KB. 0 if Not Applicable.</param>
		/// <param name="physAddrLen">Address Length in bits Eg. pass value as 40 if address is 40 bit. 0 if Not Applicable.</param>
		public void GetPageInfo(out ushort pageSizeKB, out ushort physAddrLen)
		{
			// Physical addresses skip paging, so there is no page size or address length to
			// report.
			if (ADDRESS_TYPE.PHYSICAL == AddressType)
			{
				pageSizeKB = 0;
				physAddrLen = 0;
			}
			else
			{
				pageSizeKB = ((ushort)m_core.OpMode.PhysPage.PageSizeInKB);
				physAddrLen = ((ushort)(m_core.OpMode.PhysPage.AddressSize));
			}
		}

		/// <summary>
		/// memory type of this buffer obj, used in grid view column
		/// </summary>
		/// <param name="offset"></param>
		/// <returns></returns>
		public string GetMemType(uint offset)
		{
			// loop buffers to check for valid hdtmem buf

			foreach (MemoryBuffer mem in m_bufferList)
			{
				if (mem.IsValidOffset(offset))
					return mem.GetMemType();
			}

			return "Invalid";
		}

		/// <summary>
		/// memory bus of this buffer obj, used in grid view column
		/// </summary>
		/// <param name="offset"></param>
		/// <returns></returns>
		public MemoryMapping.MEMORY_BUS GetMemBus(uint offset)
		{
			// loop buffers to check for valid hdtmem buf

			foreach (MemoryBuffer mem in m_bufferList)
			{
				if (mem.IsValidOffset(offset))
					return mem.GetMemBus();
			}

			return MemoryMapping.MEMORY_BUS.INVALID_MEMORYBUS;
		}

		// read write target
		#region getbytes
		/// <summary>
		/// Inputs the number of bytes requested and returns an arraylist of memory bytes.
		/// </summary>
		/// <param name="offset">The offsetfrom the start of this object.</param>
		/// <param name="numBytes">The number of bytes requested.</param>
		/// <returns>Byte array of size numBytes.</returns>
		public override byte[] GetMemBytes(uint offset, uint numBytes)
		{
			if (offset >= m_num_bytes || 1 > m_bufferList.Count)
				return null;

			// The result is cut at the end of the range. Example: with 0x100 bytes, offset 0xF0
			// and 0x40 asked, 0x10 bytes come back.
			byte[] mem_read_bytes = new byte[numBytes <= ((m_num_bytes) - (offset)) ? numBytes : NumOfBytes - offset];

			uint startPos = offset, numToDo = numBytes, numDone;

			foreach (MemoryBuffer mem in m_bufferList)
			{
				if (0 >= numToDo)
					break;

				// Each buffer copies only the part of the request it holds and returns how many
				// bytes that was; buffers that do not hold startPos return 0, so the loop moves
				// through buffers in order.
				numDone = mem.GetMemBytes(startPos, mem_read_bytes, (startPos - offset), numToDo);

				startPos += numDone;
				numToDo -= numDone;
			}

			return mem_read_bytes;
		}

		/// <summary>
		/// Inputs the number of bytes requested,xor memory bytes with shadow memory bytes, and returns an arraylist of memory bytes.
		/// </summary>
		/// <param name="offset">The offsetfrom the start of this object.</param>
		/// <param name="numBytes">The number of bytes requested.</param>
		/// <returns>Byte array of size numBytes.</returns>
		public byte[] GetXORBytes(uint offset, uint numBytes)
		{
			if (offset >= m_num_bytes || 1 > m_bufferList.Count)
				return null;

			byte[] mem_read_bytes = new byte[numBytes <= ((m_num_bytes) - (offset)) ? numBytes : NumOfBytes - offset];

			uint startPos = offset, numToDo = numBytes, numDone;

			foreach (MemoryBuffer mem in m_bufferList)
			{
				if (0 >= numToDo)
					break;

				numDone = mem.GetXORBytes(startPos, mem_read_bytes, (startPos - offset), numToDo);

				startPos += numDone;
				numToDo -= numDone;
			}

			return mem_read_bytes;
		}

		MemoryBuffer m_lastMemBufSearched = null;
		/// <summary>
		/// Returns null when no buffer holds the offset. The cache hit covers sequential scans; the
		/// binary search depends on the list being in ascending offset order with no overlaps.
		/// </summary>
		public MemoryBuffer GetMemoryBuffer(uint offset)
		{
			// loop buffers to check for valid hdtmem buf
			MemoryBuffer retbuf = null;
			if (m_lastMemBufSearched != null && m_lastMemBufSearched.IsValidOffset(offset))
			{
				retbuf = m_lastMemBufSearched;
			}
			else // do a binary search for the buffer
			{
				int first = 0,
					last = m_bufferList.Count - 1;

				while (first <= last)
				{
					int i = (int)((first + last) / 2);
					MemoryBuffer buf =  (MemoryBuffer) m_bufferList [i];
					if (buf.IsValidOffset(offset))
					{
						retbuf = buf;
						m_lastMemBufSearched = buf;
						break;
					}
					else if (offset < buf.Offset)
						last = i - 1;
					else
						first = i + 1;
				} //endof-while
			}
			return retbuf;
		}

		/// <summary>
		/// Inputs the offset from the start of this object, returns one memory byte.
		/// </summary>
		/// <param name="offset">The offsetfrom the start of this object.</param>
		/// <returns>Returns the memory byte at the specified offset.</returns>
		public override byte GetMemByte(uint offset)
		{
			// 0xff is returned when the offset is out of range or no buffer holds it.
			byte mem_read_byte = 0xff;

			if (offset >= m_num_bytes || 1 > m_bufferList.Count)
				return mem_read_byte;

			// loop buffers to find the byte. The inner function returns the
			// number of bytes read.
			foreach (MemoryBuffer mem in m_bufferList)
			{
				if ( mem.GetMemByte(offset, ref mem_read_byte) > 0 )
					break;
			}

			return mem_read_byte;
		}

		/// <summary>
		/// Returns all the memory bytes for this object.
		/// </summary>
		/// <returns>ArrayList of bytes in this object.</returns>
		public ArrayList GetMemBytes()
		{
			ArrayList mem_bytes = new ArrayList();

			foreach( MemoryBuffer mem in m_bufferList )
			{
				mem_bytes.AddRange(mem.GetMemBytes());
			}

			return mem_bytes;
		}

		/// <summary>
		/// Inputs the offset from the start of this object, xor memory byte with shadow memory 
		/// byte, returns one memory byte.
		/// </summary>
		/// <param name="offset">The offsetfrom the start of this object.</param>
		/// <returns>Returns the memory byte at the specified offset.</returns>
		public byte GetXORByte(uint offset)
		{
			byte mem_read_byte = 0xff;

			if (offset >= m_num_bytes || 1 > m_bufferList.Count)
				return mem_read_byte;

			// loop buffers to find the byte. The inner function returns the
			// number of bytes read.
			foreach (MemoryBuffer mem in m_bufferList)
			{
				if ( mem.GetXORByte(offset, ref mem_read_byte) > 0 )
					break;
			}

			return mem_read_byte;
		}

		#endregion getbytes

		#region setbytes
		/// <summary>
		/// Inputs the bytes to set in memory. This function determines the call to the underlying driver.
		/// </summary>
		/// <param name="offset">The offset from the start of this object.</param>
		/// <param name="memBytes">The bytes to write into memory.</param>
		/// <returns>The total number of bytes written to memory.</returns>
		public override uint SetMemBytes(uint offset, byte[] memBytes, bool setDirty)
		{
			// Returns the number of bytes taken by buffers; bytes past the last buffer are dropped
			// and show as a shortfall against memBytes.Length.
			uint startPos = offset, numToDo = (uint)memBytes.Length, numDone;

			foreach (MemoryBuffer mem in m_bufferList)
			{
				if (0 >= numToDo)
					break;

				numDone = mem.SetMemBytes(startPos, memBytes, (startPos - offset), numToDo, setDirty);

				startPos += numDone;
				numToDo -= numDone;
			}

			return (((uint)memBytes.Length) - numToDo);
		}

		/// <summary>
		/// Inputs the byte to set.
		/// </summary>
		/// <param name="offset">The offset from the start of this object.</param>
		/// <param name="memByte">The bytes to write into memory.</param>
		/// <returns>The total number of bytes written to memory.</returns>
		public override uint SetMemByte(uint offset, byte memByte)
		{
			uint numBytesWritten = 0;

			// loop buffers to find the byte. The inner function returns the
			// number of bytes written.
			foreach (MemoryBuffer mem in m_bufferList)
			{
				if ( (numBytesWritten = mem.SetMemByte(offset, memByte)) > 0 )
					break;
			}

			return numBytesWritten;
		}

		#endregion setbytes

		/// <summary>
		/// update register warning code to this object,
		/// will evaluate warning code by priority: DBRDY LOW > REG_ERROR
		/// </summary>
		/// <param name="reg"></param>
		protected void UpdateWarningCode(Register reg)
		{
			// DBRDY_LOW takes priority over all other register errors; an ACCESS_OK register
			// leaves the current code as it is.
			if (reg.WarningCode == REG_WARNING_CODE.DBRDY_LOW)
				m_warningCode = MEM_WARNING_CODE.DBRDY_LOW;
			else if(REG_WARNING_CODE.ACCESS_OK != reg.WarningCode)
				m_warningCode = MEM_WARNING_CODE.REG_ERROR;
		}

		/// <summary>
		/// Expecting that the segment and address offset registers already have the desired values.
		/// Updates When calling Read & Write. updates m_segment and m_startaddress variable after reading from 
		/// the segment and offset registers.
		/// forceCreate - if true will create buffers regardless of whether the segment and offset have been refreshed.
		/// forceCreate - if false will not create buffers.
		/// </summary>
		public bool UpdateIndexAddressAndCreate(bool forceCreate)
		{
			// Reads segment then offset; if either read fails the warning code is set and nothing
			// further happens, including no buffer rebuild.
			bool ret = true;

			if (m_segment_reg != null && m_seg_offset_reg != null)
			{
				ret = m_segment_reg.ReadTarget();
				if (!ret)
				{
					UpdateWarningCode(m_segment_reg);
					return ret;
				}

				ret = m_seg_offset_reg.ReadTarget();
				if (!ret)
				{
					UpdateWarningCode(m_seg_offset_reg);
					return ret;
				}

				if (m_segment != m_segment_reg.Value || m_start_address != m_seg_offset_reg.Value)
				{
					m_segment = m_segment_reg.Value;
					// m_start_addr_offset is added to the offset register value, so the view can
					// begin past the address held in the register.
					m_start_address = m_seg_offset_reg.Value + m_start_addr_offset;
				}
			}
			if (forceCreate)
				CreateMemBuffers(); // Re-creates memory buffers. This is needed in case the index or addr type changes.

			return ret;
		}

		/// <summary>
		/// Reads target memory range into buffers. NO WARNING! may down DBG mode and timeout.
		/// </summary>
		/// <returns></returns>
		public override bool ReadTarget()
		{
			bool ret = false;
			// Buffers are not rebuilt here, so a new segment or offset only takes effect once
			// Create or UpdateIndexAddressAndCreate(true) has run.
			ret = UpdateIndexAddressAndCreate(false); // update but don't create memory buffers.

			if (ret && 0 < m_bufferList.Count && ! m_auto_phystype)
			{
				MemoryBuffer buf = (MemoryBuffer) m_bufferList [0];
				// Without auto PhysType the fixed PhysType value must be in the register before
				// any buffer read, or the read may use the wrong memory type.
				ret = m_phystype_reg.ReadTarget();
				if (!ret)
				{
					UpdateWarningCode(m_phystype_reg);
					return false;
				}

				m_warningCode = buf.WritePhysType(m_phystype_reg, m_phys_type);
				if (MEM_WARNING_CODE.ACCESS_OK != m_warningCode)
				{
					UpdateWarningCode(m_phystype_reg);
					return false;
				}
			}

			uint numBytes = 0, totalBytes = 0;
			foreach (MemoryBuffer mem in m_bufferList)
			{
				if (! ret)
					break;

				m_warningCode = mem.ReadTarget(ref numBytes);
				totalBytes += numBytes;

				if (MEM_WARNING_CODE.ACCESS_OK != m_warningCode)
				{
					UpdateWarningCode(m_phystype_reg);

					// On a partial read the range shrinks to the bytes already read, so later
					// reads do not go past them.
					if (totalBytes > 0) 
						m_num_bytes = totalBytes;
					
					return false;
				}
			}

			if (totalBytes > 0) 
				m_num_bytes = totalBytes;

			return ret;
		}

		/// <summary>
		/// Reads target memory range into buffers, used for updating current memory buffers.
		/// </summary>
		/// <param name="offset">Start from this offset</param>
		/// <param name="numBytes">Number of bytes to refresh. if Buffer size larger than
		/// numbytes, only portion of buffer updated, return with actual size.</param>
		/// <returns></returns>
		protected bool ReadTarget(uint offset, ref uint numBytes)
		{
			// Resumes at m_memBufIdx, so callers reading in steps go on from the buffer where the
			// last call stopped; GetDataState resets it to 0.
			if (0 >= m_bufferList.Count || m_bufferList.Count <= m_memBufIdx)
				return false;

			MemoryBuffer buf;
			uint curPos = offset, refreshBytes = numBytes;

			numBytes = 0;

			int i = m_memBufIdx;
			for (; i < m_bufferList.Count; i++)
			{
				buf = (MemoryBuffer)m_bufferList[i];

				uint refreshed = refreshBytes;
				m_warningCode = buf.ReadTarget(curPos, ref refreshed);
				if (MEM_WARNING_CODE.ACCESS_OK != m_warningCode)
				{
					UpdateWarningCode(m_phystype_reg);
					numBytes += refreshed;
					return false;
				}

				if (0 < refreshed)
				{
					refreshBytes -= refreshed;
					numBytes += refreshed;
				}

				if (0 == refreshBytes)
					break;

				curPos += refreshed;
			}

			// The buffer where this call stopped is kept for the next call.
			m_memBufIdx = i;

			return true;
		}

		/// <summary>
		/// Writes target memory range from the buffers
		/// </summary>
		/// <returns></returns>
		public override bool WriteTarget()
		{
			int ndirty = GetDirtyBytesNum();

			// The PhysType register is read first so its current state is known before the fixed
			// PhysType value is written over it.
			if (! m_phystype_reg.ReadTarget())
			{
				UpdateWarningCode(m_phystype_reg);
				return false;
			}

			MemoryBuffer buf;
			if (! m_auto_phystype)
			{
				if (1 > m_bufferList.Count)
					return false;

				buf = (MemoryBuffer) m_bufferList [0];
				m_warningCode = buf.WritePhysType(m_phystype_reg, m_phys_type);
				if (MEM_WARNING_CODE.ACCESS_OK != m_warningCode)
				{
					UpdateWarningCode(m_phystype_reg);
					return false;
				}
			}

			uint written = 0;
			foreach (MemoryBuffer mem in m_bufferList)
			{
				if (MEM_WARNING_CODE.ACCESS_OK != mem.WriteTarget(ref written))
				{
					UpdateWarningCode(m_phystype_reg);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Calculate the number of dirty bytes from the buffers
		/// </summary>
		/// <returns></returns>
		protected int GetDirtyBytesNum()
		{
			int ret = 0;
			foreach (MemoryBuffer mem in m_bufferList)
			{
				ret += mem.GetDirtyBytesNum();
			}

			return ret;
		}

		/// <summary>
		/// Writes target memory range from the buffers
		/// </summary>
		/// <param name="offset">Start from this offset</param>
		/// <param name="numDirtyBytes">Number of dirty bytes to write. if Buffer size larger than
		/// numbytes, only portion of buffer updated, return with actual size.</param>
		/// <returns></returns>
		protected bool WriteTarget(uint offset, uint numDirtyBytes)
		{
			bool ret = true;
			uint dirtyWritten = 0;
			MEM_WARNING_CODE wc = MEM_WARNING_CODE.ACCESS_OK;

			// Resumes at m_memBufIdx and skips clean buffers; offset moves forward by what each
			// dirty buffer wrote.
			int i = m_memBufIdx;
			for (; i < m_bufferList.Count; i++)
			{
				MemoryBuffer mem = (MemoryBuffer)m_bufferList[i];

				if (mem.DataState == VALUE_STATUS.DIRTY)
				{
					uint numWritten = numDirtyBytes - dirtyWritten;
					wc = mem.WriteTarget(ref offset, ret, ref numWritten);

					if (MEM_WARNING_CODE.ACCESS_OK != wc && 0 < numWritten)
					{
						ret = false;
					}

					// else success, keep writing next buffer

					dirtyWritten += numWritten;
					offset += numWritten;

					// all dirty bytes from offset already written, done!
					if (dirtyWritten >= numDirtyBytes)
						break;
				}
			}

			m_memBufIdx = i;

			return ret;
		}

		/// <summary>
		/// major function, it gets the state of the underlying buffers for this object.
		/// </summary>
		/// <returns></returns>
		public override VALUE_STATUS GetDataState(uint offset, uint numBytes)
		{
			// Also resets the buffer index that the stepped ReadTarget and WriteTarget resume
			// from.
			m_memBufIdx = 0;
			VALUE_STATUS cachedState = VALUE_STATUS.REFRESHED;
			MemoryBuffer buf;

			// Stops at the first dirty byte, since dirty outranks every other state; a gap with no
			// buffer ends the scan with the state found so far.
			for (uint i = offset; i < offset + numBytes && cachedState != VALUE_STATUS.DIRTY; i++)
			{
				buf = GetMemoryBuffer(i);
				if (null == buf)
					break;

				VALUE_STATUS bufState = buf.GetDataState(i);

				if (VALUE_STATUS.REFRESHED != bufState)
				{
					cachedState = bufState;
				}
			}

			return cachedState;
		}

		/// <summary>
		/// disassembles the current instruction at this start address
		/// </summary>
		/// <param name="size">0 - 16, 1 - 32, 2 - 64</param>
		public ArrayList GetDisasmMnemonics(CODE_SIZE size)
		{
			ArrayList disasmMnemonics = new ArrayList();

			DISASM pDisasm = new DISASM();

			ulong linAddr = StartAddress;
			uint offset = 0;
			string byteString = "", mnemo = "";

			// Capacity is only a starting guess; the string holds one char per byte.
			StringBuilder membufString = new StringBuilder("", (int)(NumOfBytes * 2 + 256));

			byte[] membytes;
			membytes = GetMemBytes(0, NumOfBytes);

			int ii;
			for (ii = 0; ii < NumOfBytes; ii++)
				membufString.Append(Convert.ToChar(membytes[ii]));
			string buf1 = membufString.ToString();

			if (size == CODE_SIZE.CODESIZE_16)
			{
				pDisasm.SetDbit(false);
				pDisasm.SetLongMode(false);
			}
			else if (size == CODE_SIZE.CODESIZE_32)
			{
				pDisasm.SetDbit(true);
				pDisasm.SetLongMode(false);
			}
			else if (size == CODE_SIZE.CODESIZE_64)
			{
				pDisasm.SetDbit(false);
				pDisasm.SetLongMode(true);
			}

			string disasmString;
			StringBuilder strBuilder = new StringBuilder("", 4096);
			while (offset < NumOfBytes)
			{
				byteString = "";
				string instrLinAddrString = "";
				strBuilder.Remove(0, strBuilder.Length);

				// this is a simple version, doesn't include selectors, page
				// tables, etc.

				disasmString = pDisasm.Disassemble(GetMemBytes(offset, NumOfBytes - offset), linAddr + offset);

				// Also stopped at membytes.Length so the last instruction cannot read past the
				// bytes fetched.
				for (int i = (int)offset; i < pDisasm.GetLength() + offset && i < membytes.Length; i++)
					strBuilder.AppendFormat("{0:x2} ", membytes[i]);

				byteString = strBuilder.ToString();
				byteString = byteString.PadRight(35, ' ').ToUpper();

				if (disasmString.ToString().Length > 0)
				{
					mnemo = disasmString.ToString();
				}
				else
				{
					mnemo = "???";
				}

				if (AddressType == ADDRESS_TYPE.LOGICAL || AddressType == ADDRESS_TYPE.INDEX)
					instrLinAddrString = String.Format("{0:x4}", Segment) + ":";
				else
					instrLinAddrString = "";

				strBuilder.Remove(0, strBuilder.Length);
				strBuilder.Append(instrLinAddrString.ToUpper());
				strBuilder.AppendFormat("{0:X8}", linAddr + offset);
				strBuilder.Append("\t");
				strBuilder.Append(byteString);
				strBuilder.Append(mnemo);

				disasmMnemonics.Add(strBuilder.ToString());

				// Assumes GetLength is above zero for each instruction; a zero length would not
				// move offset forward.
				offset += (uint)pDisasm.GetLength();
			}

			return disasmMnemonics;
		}

		/// <summary>
		/// Get perl code to refresh current memory buffer from target
		/// </summary>
		/// <returns></returns>
		public string GetPerlCodeRefresh()
		{
			string retCode = "";

			uint dwordLen = 0;
			for (uint i = 0; i < m_num_bytes; i += dwordLen)
			{
				string sphyAddr = String.Format("0x{0:X8}", PhysicalAddress(i));

				// Reads in 4 byte steps, then 2 or 1 for the tail. Example: 7 bytes give reads at
				// 0, 4 and 6 of sizes 4, 2 and 1.
				if (i + 4 <= m_num_bytes)
					dwordLen = 4;
				else if (i + 2 <= m_num_bytes)
					dwordLen = 2;
				else if (i + 1 <= m_num_bytes)
					dwordLen = 1;

				retCode += "# Begin reading at physical address " +
					sphyAddr +
					Environment.NewLine;

				retCode += "$retStatus=0;" + Environment.NewLine;
				retCode += "$Val_offset" + String.Format("{0:d}", i) +
					"=hdtPerl::newqw '" + String.Format("{0:X8}", 0) + "';" + Environment.NewLine;
				retCode += "$address=hdtPerl::newqw '" + sphyAddr + "';" + Environment.NewLine;
				retCode += String.Format("$retStatus = hdtPerl::read_memory64 $address, {0:d}, $Val_offset" +
					String.Format("{0:d}", i) + ";" + Environment.NewLine, dwordLen * 8, i);

				retCode += "# End reading at physical address " +
					sphyAddr + Environment.NewLine +
					Environment.NewLine;

			}

			return retCode;
		}

		/// <summary>
		/// Get perl code to write current memory buffer to target
		/// </summary>
		/// <returns></returns>
		public string GetPerlCodeWriteChanges()
		{
			string retCode = "";

			uint start = 0;
			uint numBytesToWrite = (uint)GetDirtyBytesNum();
			MemoryBuffer buf;

			// passes through all blocks of requested memory
			for (int i = 0; i < m_bufferList.Count; i++)
			{
				// Each buffer starts with the total dirty count still left, which GetDirtyBytes
				// presumably caps at what this buffer holds.
				uint dirtyBufBytes = numBytesToWrite;

				buf = (MemoryBuffer)m_bufferList[i];
				if (null == buf || VALUE_STATUS.DIRTY != buf.DataState)
					continue;

				//Start of dirty data set to space for reading
				start = buf.Offset;

				while (start < buf.Offset + buf.NumOfBytes)
				{
					// Moves start to the next dirty run and sets dirtyBufBytes to its length; 0
					// means no more runs in this buffer.
					buf.GetDirtyBytes(ref start, ref dirtyBufBytes);
					if (0 == dirtyBufBytes)
						break;

					uint end = start + dirtyBufBytes - 1;
					uint writeSize = 0;
					uint offset = start;

					// write the dirty bytes out up to 4 bytes at a time
					while (offset <= end)
					{
						// Writes in 4, 2 or 1 byte steps inside one run. Example: a 7 byte run
						// gives writes of 4, 2 and 1.
						if (offset + 4 <= end + 1)
							writeSize = 4;
						else if (offset + 2 <= end + 1)
							writeSize = 2;
						else if (offset + 1 <= end + 1)
							writeSize = 1;

						byte[] dataBytes = GetMemBytes(offset, writeSize);
						ulong data = HDTUtilities.ConvertByteArrayToUlong(dataBytes);
						string sphyAddr = String.Format("0x{0:X8}", PhysicalAddress(offset));

						retCode += "# Begin writing at physical address " +
							sphyAddr +
							Environment.NewLine;

						retCode += "$retStatus=0;" + Environment.NewLine;
						retCode += "$address=hdtPerl::newqw '" + sphyAddr + "';" + Environment.NewLine;
						retCode += "$value=hdtPerl::newqw '" + String.Format("0x{0:X8}", data) + "';" + Environment.NewLine;
						retCode += String.Format("$retStatus = hdtPerl::write_memory64 $address, {0:d}, $value;" + Environment.NewLine, writeSize * 8);
						retCode += "# End writing at physical address " +
							sphyAddr + Environment.NewLine +
							Environment.NewLine;

						offset += writeSize;
					}

					start += dirtyBufBytes;

					numBytesToWrite -= dirtyBufBytes;
				}
			} // for each buffer in list
			return retCode;

		}

		// for enable/skip feature
		#region EnableSkipBytes
		// given current phy instr call parent container get eip updated and find next instr to process
		private InstructionNode GetCurrentInstruction(Core core, ref Register rIPReg)
		{
			Register rSegReg = core.RegisterArray.RegByID("200000000E1");
			rIPReg = core.RegisterArray.RegByID("10000000009");

			Create(core, rSegReg, rIPReg, InstructionNode.MAX_OPCODE_SIZE * 2, true, 0, 0 /*start offset*/);
			UpdateIndexAddressAndCreate(true);

			if (!ReadTarget())
				return null;

			ArrayList nodeArray = GenerateDisasmInstructions(0, core.OpMode.CodeSize);
			if (null != nodeArray && 0 < nodeArray.Count && nodeArray[0] is InstructionNode)
				return nodeArray[0] as InstructionNode;

			return null;
		}

		public bool SkipCurrentInstruction(Core core)
		{
			Register ipReg = null;
			InstructionNode node = GetCurrentInstruction(core, ref ipReg);

			if (null != node && null != ipReg)
			{
				// Moving the instruction pointer past the instruction skips it without changing
				// memory.
				ipReg.Value += (ulong)node.OpCodesSize;
				return ipReg.WriteTarget();
			}
			return false;
		}

		public bool ReplaceCurrentInstrWithNOPs(Core core)
		{
			Register ipReg = null;
			InstructionNode node = GetCurrentInstruction(core, ref ipReg);

			if (null != node && null != ipReg)
			{
				byte[] nops = new byte[node.OpCodesSize];
				// 0x90 is the one byte x86 NOP, so one NOP per opcode byte keeps the following
				// instructions where they were.
				const byte NOP = 0x90;
				for (int i = 0; i < nops.Length; i++) nops.SetValue(NOP, i);
				node.DisasmDataObj.SetMemBytes(node.Offset, nops, true);
				return node.DisasmDataObj.WriteTarget();
			}
			return false;
		}
		#endregion EnableSkipBytes

		public string ErrorMessage
		{
			get
			{
				switch (m_warningCode)
				{
				case MEM_WARNING_CODE.ACCESS_OK:
					return "No error.";
				case MEM_WARNING_CODE.ACCESS_ERROR:
					return "HDT failed to access target Memory!";
				case MEM_WARNING_CODE.ADDR_CONVERSION_ERROR:
					return "Warning: " + m_errorMsg + "\nUse DRAM Address Translator to verify";
				case MEM_WARNING_CODE.DBRDY_LOW:
					return "The target is not in HDT mode!";
				case MEM_WARNING_CODE.MEMORY_MAPPING_ERROR:
					return "HDT failed to calculate memory type\nbased on current target setting!";
				case MEM_WARNING_CODE.NULL_PHYSTYPE_REG:
					return "PhysType register object is null so PhysType value wasn't set for memory access.";
				case MEM_WARNING_CODE.NUM_BYTES_EQUAL_0:
					return "Number of bytes is 0. Set number of bytes and try again.";
				case MEM_WARNING_CODE.REG_ERROR:
					// Registers are checked in a fixed order: segment, then offset, then PhysType;
					// the first one with a known error gives the message.
					if (m_segment_reg != null)
					{
						if (m_segment_reg.WarningCode == REG_WARNING_CODE.INVALID_ACCESS_RO)
							return "Invalid register access. Register " + m_segment_reg.Name + " is read only";
						else if (m_segment_reg.WarningCode == REG_WARNING_CODE.INVALID_ACCESS_WO)
							return "Invalid register access. Register " + m_segment_reg.Name + " is write only";
						else if (m_segment_reg.WarningCode == REG_WARNING_CODE.ACCESS_ERROR)
							return "Failed to read or write register " + m_segment_reg.Name;
					}
					if (m_seg_offset_reg != null)
					{
						if (m_seg_offset_reg.WarningCode == REG_WARNING_CODE.INVALID_ACCESS_RO)
							return "Invalid register access. Register " + m_seg_offset_reg.Name + " is read only";
						else if (m_seg_offset_reg.WarningCode == REG_WARNING_CODE.INVALID_ACCESS_WO)
							return "Invalid register access. Register " + m_seg_offset_reg.Name + " is write only";
						else if (m_seg_offset_reg.WarningCode == REG_WARNING_CODE.ACCESS_ERROR)
							return "Failed to read or write register " + m_seg_offset_reg.Name;
					}
					if (m_phystype_reg != null)
					{
						if (m_phystype_reg.WarningCode == REG_WARNING_CODE.INVALID_ACCESS_RO)
							return "Invalid register access. Register " + m_phystype_reg.Name + " is read only";
						else if (m_phystype_reg.WarningCode == REG_WARNING_CODE.INVALID_ACCESS_WO)
							return "Invalid register access. Register " + m_phystype_reg.Name + " is write only";
						else if (m_phystype_reg.WarningCode == REG_WARNING_CODE.ACCESS_ERROR)
							return "HDT failed to access PhysType register\ndue to target/host communication error.\n" +
								"Please refresh status window.\n" +
								"If an Invalid Mode is found, reboot target and retry.";
					}

					return "Register error!";
				default:
					return "Unknown error!";
				}
			}
		}

		/// <summary>
		/// Saves buffer to specified file
		/// </summary>
		/// <param name="fs"></param>
		/// <returns></returns>
		public bool SaveBuffer(System.IO.FileStream fs)
		{
			uint numBytesWritten = 0;
			uint remainingBytes = m_num_bytes;
			uint initialBufferSize = 65536;//64K

			try
			{
				// Check if the buffer is big in size.
				// If so write 64K aligned buffers.
				while (numBytesWritten < m_num_bytes)
				{
					byte [] outByteBuffer;
					if (remainingBytes > initialBufferSize)
						outByteBuffer = GetMemBytes(numBytesWritten, initialBufferSize);
					else
						outByteBuffer = GetMemBytes(numBytesWritten, remainingBytes);

					fs.Write(outByteBuffer, 0, outByteBuffer.Length);
					fs.Flush();
					
					numBytesWritten += (uint)outByteBuffer.Length;
					remainingBytes = m_num_bytes - numBytesWritten;
				}
			}
			catch (Exception e)
			{
				m_errorMsg = "Save error: " + e.Message; 
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Loads buffer from specified file
		/// </summary>
		/// <param name="fs"></param>
		/// <param name="bDirty">If true, the buffer will be marked dirty, causing a write back to memory, otherwise the buffer will be marked clean</param>
		/// <returns></returns>
		public bool LoadBuffer(System.IO.FileStream fs, bool bDirty)
		{
			uint initialBufferSize = 65536;//64K
			uint numBytesRead = 0;
			uint remainingBytes = (uint)fs.Length;
			uint curBufSize = 0;

			try
			{
				// In case we are re-loading the buffer, we need to resize our buffer to match
				// the size of the file we want to load. This check resizes the buffer IF the length of
				// the file is different.
				if( !((GetMemBytes(0, 1) != null) && (m_num_bytes == (uint)fs.Length)) )
				{
					m_num_bytes = (uint)fs.Length;
					CreateDummyBuffer(m_num_bytes);
				}

				// Check if the buffer is big in size.
				// If so read 64K aligned buffers.
				while (numBytesRead < m_num_bytes)
				{
					if (remainingBytes > initialBufferSize)
						curBufSize = initialBufferSize;
					else
						curBufSize = remainingBytes;

					byte [] inByteBuffer = new byte[curBufSize];
					// Assumes Read fills the whole block; the return value is not checked.
					fs.Read(inByteBuffer, 0, (int)curBufSize);
					fs.Flush();

					// bDirty decides whether the loaded bytes are marked dirty and written to the
					// target on the next WriteTarget.
					SetMemBytes(numBytesRead, inByteBuffer, bDirty);

					numBytesRead += curBufSize;
					remainingBytes = m_num_bytes - numBytesRead;
				}
			}
			catch (Exception e)
			{
				m_errorMsg = "Load error: " + e.Message;
				return false;
			}

			return true;
		}

		#region Serialization Routines
		//////////////////////////////////////////////////////////////////////////////
		/// Serialization ////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////
		public MemDisasmObj(SerializationInfo info, StreamingContext context)
		{
			// Fields are reset by hand because field initializers alone are not relied on for this
			// constructor path; the values match the field defaults above.
			m_phystype_reg = null;
			m_segment = ulong.MaxValue;
			m_addr_type = ADDRESS_TYPE.PHYSICAL;
			m_phys_type = 576;
			m_start_addr_offset = 0;
			m_start_linear_addr = ulong.MaxValue;
			m_auto_phystype = false;
			m_segment_reg = null;
			m_seg_offset_reg = null;
			m_bufferList = new ArrayList();
			m_memBufIdx = 0;
			m_setupMemTypeRegs = true;
			m_warningCode = MEM_WARNING_CODE.ACCESS_OK;
			m_lastMemBufSearched = null;

			int nodeIndex = (int)info.GetValue("node index", typeof(int));
			int coreIndex = (int)info.GetValue("core index", typeof(int));
			// The core is stored as its node and core index in the current platform, so a restore
			// on a different platform layout may give another core or null.
			m_core = Platform.Current[nodeIndex, coreIndex] as Core;
			
			m_start_address = (ulong)info.GetValue("m_start_address", typeof(ulong));
			m_segment = (ulong)info.GetValue("m_segment", typeof(ulong));
			m_addr_type = (ADDRESS_TYPE)info.GetValue("m_addr_type", typeof(ADDRESS_TYPE));
			m_num_bytes = (uint)info.GetValue("m_num_bytes", typeof(uint));
			m_phys_type = (ulong)info.GetValue("m_phys_type", typeof(ulong));
			m_start_addr_offset = (ulong)info.GetValue("m_start_addr_offset", typeof(ulong));
			m_start_linear_addr = (ulong)info.GetValue("m_start_linear_addr", typeof(ulong));
			m_auto_phystype = (bool)info.GetValue("m_auto_phystype", typeof(bool));

			// Registers are matched by ID against the core's live register array, so the restored
			// object uses registers bound to the target rather than the serialized copies.
			object tmp = info.GetValue("m_phystype_reg", typeof(Register));
			if (null != tmp)
			{
				string regid = (tmp as Register).ID;
				if (null != m_core) m_phystype_reg = m_core.RegisterArray.RegByID(regid);
			}

			tmp = info.GetValue("m_segment_reg", typeof(Register));
			object tmp2 = info.GetValue("m_seg_offset_reg", typeof(Register));
			if (null != tmp && null != tmp2)
			{
				string seg_reg_ID = (tmp as Register).ID;
				string seg_offset_reg_ID = (tmp2 as Register).ID;
				if (null != m_core)
				{
					m_segment_reg = m_core.RegisterArray.RegByID(seg_reg_ID);
					m_seg_offset_reg = m_core.RegisterArray.RegByID(seg_offset_reg_ID);
				}
			}

			// the restore logic will override the settings above if the objects
			// were serialized. However, in v2.9 ControlValues were serialized and
			// this would resotre m_core to null. We can thus recover some of the
			// settings above in such cases in the caller.

			m_bufferList = info.GetValue("m_bufferList", typeof(ArrayList)) as ArrayList;
			m_disasmInstrList = info.GetValue("m_disasmInstrList", typeof(ArrayList)) as ArrayList;
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// When m_core is null no indexes are written, and reading them back in the constructor
			// throws.
			if (m_core != null)
			{
				for (int i = 0; i < Platform.Current.Count; i++)
				{
					for (int j = 0; j < Platform.Current[i].Count; j++)
					{
						if (Platform.Current[i,j] == m_core)
						{
							info.AddValue("node index", i);
							info.AddValue("core index", j);
						}
					}
				}
			}
			
			info.AddValue("m_start_address", m_start_address);
			info.AddValue("m_segment", m_segment);
			info.AddValue("m_addr_type", m_addr_type);
			info.AddValue("m_num_bytes", m_num_bytes);
			info.AddValue("m_phys_type", m_phys_type);
			info.AddValue("m_start_addr_offset", m_start_addr_offset);
			info.AddValue("m_start_linear_addr", m_start_linear_addr);
			info.AddValue("m_auto_phystype", m_auto_phystype);
			info.AddValue("m_phystype_reg", m_phystype_reg);
			info.AddValue("m_segment_reg", m_segment_reg);
			info.AddValue("m_seg_offset_reg", m_seg_offset_reg);
			info.AddValue("m_bufferList", m_bufferList);
			info.AddValue("m_disasmInstrList", m_disasmInstrList);
		}
			
		// This method is called after all child objects have been restored. We can
		// now resotre the connections that we had lost.
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			if (null != m_disasmInstrList)
			{
				for (int i = 0; i < m_disasmInstrList.Count; i++)
				{
					(m_disasmInstrList[i] as InstructionNode).DisasmDataObj = this;
				}
			}
		}

		#endregion Serialization Routines
	}
} // namespace
