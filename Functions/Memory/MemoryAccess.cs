/*
 * Reads and writes a block of target memory through the JTAG library. The bytes live in a
 * MemoryData store, and a list of MemoryBuffer2 entries, sorted by offset, maps byte offsets from
 * the block start onto physical address ranges, each with its own PhysType value. ReadTarget and
 * WriteTarget walk the block one buffer at a time. GetMemoryBuffer2 finds the buffer covering the
 * current offset by binary search or builds one with CreateMemBuffer, WritePhysType programs the
 * core's PhysType register, and then a single block call moves the bytes that fit in that buffer.
 * m_warningCode is shared state: once it leaves ACCESS_OK, the read and write loops do no further
 * work. The same offset walk also produces Perl script text, and the serialization members store
 * the core by node and core index.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Memory
{
    /// <summary>
    /// Serialized through ISerializable, so GetObjectData and the serialization constructor alone
    /// decide the stored form, and each key added in one must be read back in the other.
    /// </summary>
    [Serializable()]
	/// <summary>
	/// The base class for handling memory accesses.
	/// </summary>
	public class MemoryAccess : ISerializable
    {
        /// <summary>
        /// Core whose register array, operating mode, memory map, core mask and debug-ready state
        /// every access uses.
        /// </summary>
        private PCB.Core m_core;
        /// <summary>
        /// Register looked up by its ID string on m_core; WritePhysType loads the buffer's PhysType
        /// into it before every block transfer.
        /// </summary>
        private Register m_physTypeReg;
        /// <summary>
        /// Byte store whose index 0 corresponds to StartAddress; its Count is where the next read
        /// appends, and it tracks which bytes are dirty or written.
        /// </summary>
        private MemoryData m_data;
        /// <summary>
        /// UInt64.MaxValue here is a sentinel meaning a segment-style address that the StartAddress
        /// getter has not yet converted.
        /// </summary>
        private UInt64 m_startAddress;
        protected String m_errorMsg;
        private UInt64 m_segment;
        protected UInt64 m_segmentOffset;
        /// <summary>
        /// True means each buffer takes its bus and PhysType from the core's memory map; false
        /// means m_physTypeValue is forced onto every buffer created.
        /// </summary>
        private bool m_autoPhysType;
        private UInt64 m_physTypeValue;
        protected ADDRESS_TYPE m_addressType;
        /// <summary>
        /// MemoryBuffer2 entries must stay ordered by Offset with non-overlapping [Offset,
        /// Offset+Size) ranges, because GetMemoryBuffer does a binary search over them.
        /// </summary>
        private ArrayList m_memoryBuffers;
        /// <summary>
        /// Sticky status: ReadTarget and WriteTarget pass this field by ref and stop looping as
        /// soon as it is not ACCESS_OK.
        /// </summary>
        protected MEM_WARNING_CODE m_warningCode;
        /// <summary>
        /// Receives, for each block read while m_hasSlave is set, the XOR of the Gold and Test
        /// reads.
        /// </summary>
        private MemoryData m_xorData;
        /// <summary>
        /// Taken once from the core's node at initialization; selects the two-read path in
        /// ReadTarget.
        /// </summary>
        private bool m_hasSlave;
 
        /// <summary>
        /// Create a Memory Access instance for core (0,0).
        /// </summary>
		public MemoryAccess()
        {
            //default to core(0,0)
            Initialize(PCB.Platform.Current[0, 0]);
        }
        /// <summary>
        /// Create a Memory Access instance with given inputs.
        /// </summary>
        /// <param name="inputs">struct MemoryInputs</param>
        public MemoryAccess(MemoryInputs inputs)
        {
            // Initialize(MemoryInputs) decides between a ready start address and a segment:offset
            // pair to convert later.
            Initialize(inputs);
        }

        public MemoryAccess(PCB.Core core, UInt64 linearAddress)
        {
            // Initialize leaves the address type as LINEAR, so linearAddress is used directly
            // without segment conversion.
            Initialize(core);
            m_startAddress = linearAddress;
        }

        public MemoryAccess(PCB.Core core, UInt64 physicalAddress, UInt64 physTypeValue)
        {
            // Initialize must run first because it resets m_addressType to LINEAR and
            // m_autoPhysType to true; the lines that follow override both.
            Initialize(core);

            m_startAddress = physicalAddress;
            // Going through the setter clears m_autoPhysType, so every buffer uses this forced
            // value rather than a map lookup.
            PhysTypeValue = physTypeValue;
            m_addressType = ADDRESS_TYPE.PHYSICAL;
        }

        public MemoryAccess(MemoryInputs inputs, byte[] data)
        {
            Initialize(inputs);
            // Appends whole copies of data until at least NumBytes bytes are held, so the count
            // can overshoot; for example, NumBytes 10 with a 4-byte pattern runs i = 0, 4, 8 and
            // stores 12 bytes.
            for (UInt32 i = 0; i < inputs.NumBytes; i += (UInt32)data.Length)
            {
                m_data.Add(data);
            }
            // Marks the filled bytes dirty so that a later WriteTarget sends them to the target.
            m_data.SetState = VALUE_STATUS.DIRTY;
        }

        /// <summary>
        /// Performs the class specific portion of the constructor,
        /// setting up starting values for all class specific member
        /// variables.
        /// </summary>
        private void Initialize(MemoryInputs inputs)
        {
            // The core-level defaults are set first; the address fields below then replace the
            // LINEAR default.
            Initialize(inputs.Core);
            m_addressType = inputs.AddressType;
            if (m_addressType == ADDRESS_TYPE.INDEX || m_addressType == ADDRESS_TYPE.LOGICAL)
            {
                m_segment = inputs.Segment;
                m_segmentOffset = inputs.SegmentOffset;
                // The sentinel postpones translation until StartAddress is first read, when the
                // core's operating mode is consulted.
                m_startAddress = UInt64.MaxValue; //denote to convert when being requested
            }
            else
            {
                // For LINEAR and PHYSICAL inputs, SegmentOffset carries the address itself and
                // m_segment stays 0.
                m_startAddress = inputs.SegmentOffset;
            }

            // When AutoPhysType is set, the automatic default from Initialize(core) is kept and
            // inputs.PhysTypeValue is ignored.
            if (!inputs.AutoPhysType)
            {
                PhysTypeValue = inputs.PhysTypeValue;
            }
        }

        /// <summary>
        /// Performs the class specific portion of the constructor,
        /// setting up starting values for all class specific member
        /// variables.
        /// </summary>
        private void Initialize(PCB.Core core)
        {
            m_core = core;

            // The ID string is passed to the register array as written; the register is read and
            // written on each transfer, not cached by value.
            m_physTypeReg = m_core.RegisterArray.RegByID("2000000001C");

            m_data = new MemoryData();

            m_addressType = ADDRESS_TYPE.LINEAR;

           
            // Starts empty; buffers are added only on demand as reads and writes reach uncovered
            // offsets.
            m_memoryBuffers = new ArrayList();

            //set default
            m_physTypeValue = UInt64.MaxValue;
            m_autoPhysType = true;
            
            m_warningCode = MEM_WARNING_CODE.ACCESS_OK;
            // Captured at construction, so a later change to the node's slave setting does not
            // affect this instance.
            m_hasSlave = m_core.Node.HasSlave;
            m_xorData = new MemoryData();
        }

        /// <summary>
        /// Write-only; any assignment, even UInt64.MaxValue, switches to forced mode for buffers
        /// created afterwards, while existing buffers keep their values.
        /// </summary>
        public UInt64 PhysTypeValue
        {
            set
            {
                m_autoPhysType = false;
                m_physTypeValue = value;
            }
        }

        public UInt64 StartAddress
        {
            // On the first call after a segment-style setup, converts m_segment:m_segmentOffset
            // through the operating mode and writes the result straight into m_startAddress, so
            // later calls skip the conversion; on failure the message lands in m_errorMsg.
            get
            {
                //get linear address if segment style address
                if (m_startAddress == UInt64.MaxValue
                     && ! m_core.OpMode.GetLinearAddress(m_segment, m_segmentOffset, out m_startAddress, out m_errorMsg))
                {
                    // Only flags the warning; the getter still returns whatever the conversion
                    // left in m_startAddress.
                    m_warningCode = MEM_WARNING_CODE.ADDR_CONVERSION_ERROR;
                }
                return m_startAddress;
            }
        }

        /// <summary>
        /// Get the MemoryInputs for the target
        /// </summary>
		public MemoryInputs GetInputs()
        {
            // Rebuilds construction inputs from the current state, so a second access can be set
            // up on the same core and address style.
            MemoryInputs inputs = new MemoryInputs();
            inputs.Core = m_core;
            inputs.AddressType = m_addressType;
            if (!m_autoPhysType)
            {
                // A forced PhysType is carried over; in automatic mode the field keeps its
                // MemoryInputs default.
                inputs.PhysTypeValue = m_physTypeValue;
            }

            inputs.Segment = m_segment;
            inputs.SegmentOffset = m_segmentOffset;

            return inputs;
        }

        /// <summary>
        /// Create a memory buffer instance
        /// </summary>
        /// <param name="offset">Byte offset from the beginning of the cursor</param>
        private MEM_WARNING_CODE CreateMemBuffer(UInt32 offset)
        {
            // Fails before touching the buffer list when the core reports it is not in debug-ready
            // state.
            if (!m_core.DBReadyState)
            {
                return MEM_WARNING_CODE.DBRDY_LOW;
            }
            UInt64 metaAddress = 0;
            String addressError = "";
            // Reading StartAddress here can itself trigger segment conversion and set
            // m_warningCode.
            UInt64 address = StartAddress + offset;
            if (m_addressType == ADDRESS_TYPE.PHYSICAL)
            {
                // Physical addresses need no translation, so the address used for the map lookup
                // is the address itself.
                metaAddress = address;
                if (!m_autoPhysType) //forced phys type
                {
                    // A forced physical type gets one buffer at offset 0, starting at
                    // StartAddress, with size UInt32.MaxValue, so this single buffer covers every
                    // later offset.
                    m_memoryBuffers.Add(new MemoryBuffer2(0, StartAddress, UInt32.MaxValue, m_physTypeValue, 0, 0));
                }
                else
                {
                    // In automatic mode the memory map decides bus and type for this address, and
                    // the buffer's extent comes from the map entry.
                    MemoryMap map = m_core.MemMap.GetMemMap(metaAddress, m_addressType);
                    //if we have read the map succesfuly, then add the memory buffer
                    if (map != null && map.ValidBusAndType)
                    {
                        m_memoryBuffers.Add(new MemoryBuffer2((UInt64)offset, metaAddress, map, 0, 0));
                    }
                    else
                    {
                        // Nothing is added, so GetMemoryBuffer2 returns null and the caller stops.
                        return MEM_WARNING_CODE.MEMORY_MAPPING_ERROR;
                    }
                }
            }
            else
            {
                // Linear addresses are translated to physical through the operating mode's page
                // tables; the translation message is kept for ErrorMessage.
                if (!m_core.OpMode.GetPhysicalAddress(address, out metaAddress, out addressError))
                {
                    m_errorMsg = addressError;
                    return MEM_WARNING_CODE.ADDR_CONVERSION_ERROR;
                }

                MemoryBuffer2 memBuffer = null;
                // Page size and address width from the current mode are recorded in the buffer and
                // later shown by GetAddressDescription.
                PhysicalPage pPage = m_core.OpMode.PhysPage;
                if (m_autoPhysType)
                {
                    MemoryMap map = m_core.MemMap.GetMemMap(metaAddress, m_addressType);

                    //if we have read the map succesfuly, then add the memory buffer
                    if (map != null && map.ValidBusAndType)
                    {
                        memBuffer = new MemoryBuffer2((UInt64)offset
                                                    , metaAddress
                                                    , map
                                                    , pPage.PageSizeInKB
                                                    , pPage.AddressSize);
                    }
                    else
                    {
                        return MEM_WARNING_CODE.MEMORY_MAPPING_ERROR;
                    }
                }
                else
                {
                    // Size runs to the end of the aligned region containing the address, for a
                    // power-of-two TableSize: with TableSize 0x1000 and address 0x12345, (0x12345
                    // | 0xFFF) is 0x12FFF, giving 0xCBB bytes, so no buffer crosses a point where
                    // translation may change.
                    UInt64 memoryBufferSize = (((address | (pPage.TableSize - 1)) - address) + 1);

                    memBuffer = new MemoryBuffer2((UInt64)offset
                                                    , metaAddress
                                                    , (UInt32)memoryBufferSize //initial size
                                                    , m_physTypeValue
                                                    , pPage.PageSizeInKB
                                                    , pPage.AddressSize);
                }
                // Appended at the end; GetMemoryBuffer2 relies on the new buffer being the last
                // element.
                m_memoryBuffers.Add(memBuffer);
                if (m_memoryBuffers.Count == 0) //failed to add buffers
                {
                    m_errorMsg = "Invalid address";
                    return MEM_WARNING_CODE.ADDR_CONVERSION_ERROR;
                }
            }
            return MEM_WARNING_CODE.ACCESS_OK;
        }

        /// <summary>
        /// Read in the memory from the current target that is bound
        /// to this object
        /// </summary>
        /// <param name="numBytes">the number of bytes to read</param>
        /// <returns>The warning/error code</returns>
        public MEM_WARNING_CODE ReadTarget(UInt32 numBytes)
        {
            // Each pass moves at most up to the end of one buffer, so a read that spans pages or
            // map regions takes several passes and may create several buffers.
            while (numBytes > 0 && m_warningCode == MEM_WARNING_CODE.ACCESS_OK)
            {
                // m_data.Count is the next offset to fill, so repeated calls continue after the
                // bytes already held rather than re-reading from the start.
                MemoryBuffer2 memBuffer = GetMemoryBuffer2((int)m_data.Count, ref m_warningCode);
                if (m_warningCode != MEM_WARNING_CODE.ACCESS_OK)
                {
                    break;
                }

                // For example, with a buffer at Offset 0x100 and Size 0x200 and 0x180 bytes
                // already held, the in-buffer offset is 0x80, and at most 0x180 bytes are read
                // this pass.
                UInt32 offset = m_data.Count - (UInt32)memBuffer.Offset;
                UInt32 bytesToRead = numBytes;
                if (offset + bytesToRead > memBuffer.Size) // don't exceed the memory buffer.
                {
                    bytesToRead = (UInt32)(memBuffer.Size - offset);
                }
                // Programmed on each pass because consecutive buffers may need different PhysType
                // values.
                m_warningCode = WritePhysType(m_physTypeReg, memBuffer.PhysTypeValue);
                if (m_warningCode != MEM_WARNING_CODE.ACCESS_OK)
                {
                    break;
                }
                Byte[] block = new Byte[bytesToRead];
                UInt32 value = 0;
                if (!m_hasSlave)
                {
                    value = JTagLib.Current.HDT_ReadBlock(m_core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, memBuffer.StartAddress + offset, (UInt32)bytesToRead, block);
                }
                else if (m_hasSlave)
                {
                    // The current Sherlock configuration is saved so it can be set again after the
                    // two reads switch between Gold and Test.
                    JL_CONFIG sherlockValue = JTagLib.Current.GetSherlockValue();

                    //first try to do a read directly on the gold
                    JTagLib.Current.SetSherlockGold();
                    // The Gold read fills block, and block is what m_data receives.
                    value = JTagLib.Current.HDT_ReadBlock(m_core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, memBuffer.StartAddress + offset, (UInt32)bytesToRead, block);
                    JTagLib.Current.SetSherlockTest();

                    Byte[] xorBlock = new Byte[bytesToRead];
                    Byte[] resultBlock = new Byte[bytesToRead];
                    // The Test read overwrites value, so only this second read's byte count
                    // decides success below.
                    value = JTagLib.Current.HDT_ReadBlock(m_core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, memBuffer.StartAddress + offset, (UInt32)bytesToRead, xorBlock);
                    for (int i = 0; i < block.Length; i++)
                    {
                        // Bytes that match between the two reads XOR to 0; any nonzero byte marks
                        // a difference at that offset.
                        resultBlock[i] = (Byte)(block[i] ^ xorBlock[i]);
                    }
                    m_xorData.Add(resultBlock);
                    // The saved configuration is set back with OpType forced to 1, whatever it
                    // held when saved.
                    sherlockValue.OpType = 1;
                    JTagLib.Current.SetSherlockValue(sherlockValue);
                }
                // A short transfer leaves this block out of m_data but keeps bytes from earlier
                // passes, and it ends the loop with ACCESS_ERROR.
                if (value == bytesToRead)
                {
                    m_data.Add(block);
                    numBytes -= value;
                }
                else
                {
                    m_warningCode = MEM_WARNING_CODE.ACCESS_ERROR;
                    break;
                }
            }
            return m_warningCode;
        }

        public MEM_WARNING_CODE WriteTarget()
        {
            // The large count is capped to DirtyCount inside, so this overload sends every dirty
            // byte.
            return WriteTarget(0x0FFFFFFF);
        }

        public MEM_WARNING_CODE WriteTarget(Byte[] data)
        {
            // The new bytes are appended as dirty, and the count passed on is their length; the
            // loop takes its bytes from m_data's dirty offset.
            m_data.AddDirty(data);
            return WriteTarget(data.Length);
        }

        public MEM_WARNING_CODE WriteTarget(int numBytes)
        {
            //make sure we don't try to write more memory than we have
            if (numBytes > m_data.DirtyCount)
            {
                // Capping here stops the loop from asking for more dirty bytes than exist.
                numBytes = (int)m_data.DirtyCount;
            }

            while (numBytes > 0 && m_warningCode == MEM_WARNING_CODE.ACCESS_OK)
            {
                // The first dirty position decides which buffer, and so which physical range and
                // PhysType, applies to this pass.
                UInt32 curDirtyOffset = m_data.GetDirtyOffset;

                MemoryBuffer2 memBuffer = GetMemoryBuffer2((int)curDirtyOffset, ref m_warningCode);
                if (m_warningCode != MEM_WARNING_CODE.ACCESS_OK)
                {
                    break;
                }
                UInt32 memBufferOffset = curDirtyOffset - (UInt32)memBuffer.Offset;

                // Cast to int, a huge buffer size wraps negative: the forced physical buffer of
                // size UInt32.MaxValue gives -1 at offset 0, so the negative check falls back to
                // numBytes.
                int maxForwardDataCount = (int)(memBuffer.Size - memBufferOffset);
                if (maxForwardDataCount > numBytes || maxForwardDataCount < 0)
                {
                    maxForwardDataCount = numBytes;
                }

                Byte[] data = m_data.GetDirtyData(maxForwardDataCount);
                // GetDirtyData may return fewer bytes than asked, so the actual length is what
                // gets written and checked.
                UInt32 bytesRead = (UInt32)data.Length;
                // setup and write PhysType extended register
                m_warningCode = WritePhysType(m_physTypeReg, memBuffer.PhysTypeValue);
                if (m_warningCode != MEM_WARNING_CODE.ACCESS_OK)
                {
                    break;
                }
                UInt32 bytesWritten = JTagLib.Current.HDT_WriteBlock(
                     m_core.CoreMask
                    , 4
                    , memBuffer.StartAddress + memBufferOffset
                    , bytesRead
                    , data);
                // Only the bytes the library reports as written are marked written, and this
                // happens before the error check, so a partial write is still recorded.
                m_data.SetWrittenData((int)bytesWritten);
                numBytes -= (int)bytesWritten;
                // A short write stops the loop with ACCESS_ERROR; the remaining bytes stay dirty
                // for a retry.
                if (bytesWritten != bytesRead)
                {
                    m_warningCode = MEM_WARNING_CODE.ACCESS_ERROR;
                    break;
                }
            }
            return m_warningCode;
        }

        /// <summary>
        /// Reads the register first and writes only when its value differs, so repeated passes with
        /// the same PhysType cost one read each; a failed read skips the write.
        /// </summary>
        public static MEM_WARNING_CODE WritePhysType(Register physTypeReg, UInt64 physTypeVal)
        {
            bool status = physTypeReg.ReadTarget();
            MEM_WARNING_CODE warningCode = MEM_WARNING_CODE.ACCESS_OK;
            if (status && physTypeReg.Value != physTypeVal)
            {
                physTypeReg.Value = physTypeVal;
                status = physTypeReg.WriteTarget();
            }
            // A failure maps DBRDY_LOW through and any other non-OK register code to REG_ERROR; a
            // failed status with a register code of ACCESS_OK still returns ACCESS_OK.
            if (!status)
            {
                if (physTypeReg.WarningCode == REG_WARNING_CODE.DBRDY_LOW)
                {
                    warningCode = MEM_WARNING_CODE.DBRDY_LOW;
                }
                else
                {
                    if (physTypeReg.WarningCode != REG_WARNING_CODE.ACCESS_OK)
                    {
                        warningCode = MEM_WARNING_CODE.REG_ERROR;
                    }
                }
            }
            return warningCode;
        }

 

        /// <summary>
        /// Search threw the memory buffers based on offset
        /// </summary>
        /// <param name="offset">Offset into memory buffer</param>
        /// <returns>Index of the buffer in which the offset lies</returns>
        private int GetMemoryBuffer(UInt64 offset)
        {
            // Binary search for the buffer whose [Offset, Offset+Size) holds offset. With buffers
            // [0,0x100) and [0x100,0x300), offset 0x150 first checks index 0, moves right and
            // matches index 1; an empty list or an uncovered offset returns -1.
            int index = -1;
            int start = 0;
            int end = m_memoryBuffers.Count - 1;

            while (start <= end)
            {
                int mid = (start + end) / 2;
                MemoryBuffer2 memory = (MemoryBuffer2)m_memoryBuffers[mid];
                if (memory.Offset <= offset
                   && (memory.Offset + memory.Size) > offset)
                {
                    index = mid;
                    break;
                }
                else if (offset < memory.Offset)
                {
                    end = mid - 1;
                }
                else
                {
                    start = mid + 1;
                }
            }
            return index;
        }

        /// <summary>
        /// Get a memory buffer instance and create one if
        /// necessary.
        /// </summary>
        /// <param name="offset">Byte offset from the beginning of the cursor</param>
        /// <param name="warningCode">If error occurs then this will be set</param>
        private MemoryBuffer2 GetMemoryBuffer2(int offset, ref MEM_WARNING_CODE warningCode)
        {
            // ReadTarget and WriteTarget pass m_warningCode itself as warningCode, so a creation
            // failure becomes the object's state; null is returned in that case.
            MemoryBuffer2 memBuffer = null;
            int bufferIndex = GetMemoryBuffer((UInt64)offset);
            if (bufferIndex >= 0)
            {
                memBuffer = (MemoryBuffer2)m_memoryBuffers[bufferIndex];
            }
            else
            {
                // A miss creates a buffer starting exactly at this offset, which keeps the list
                // sorted while offsets are requested in increasing order.
                warningCode = CreateMemBuffer((UInt32)offset);
                if (warningCode == MEM_WARNING_CODE.ACCESS_OK)
                {
                    memBuffer = (MemoryBuffer2)m_memoryBuffers[m_memoryBuffers.Count - 1];
                }
            }
            return memBuffer;
        }

        public MemoryMap.MEMORY_BUS GetMemBus(UInt32 offset)
        {
            MemoryMap.MEMORY_BUS memType = MemoryMap.MEMORY_BUS.INVALID_MEMORY_BUS;
            MEM_WARNING_CODE warningCode = MEM_WARNING_CODE.ACCESS_OK;
            // May create a buffer, and so touch the target, but uses a local warning code so the
            // object's status is left alone; returns INVALID_MEMORY_BUS on failure.
            MemoryBuffer2 memBuffer = GetMemoryBuffer2((int)offset, ref warningCode);
            if (warningCode == MEM_WARNING_CODE.ACCESS_OK)
            {
                memType = memBuffer.BusType;
            }
            return memType;
        }

        /// <summary>
        /// Gets the error message based upon the warning code
        /// </summary>
        public String ErrorMessage
        {
            get
            {
                // Only ADDR_CONVERSION_ERROR and WIN_SYMBOL_ERROR include m_errorMsg; the other
                // codes map to fixed text.
                switch (m_warningCode)
                {
                    case MEM_WARNING_CODE.ACCESS_OK:
                        return "No error.";
                    case MEM_WARNING_CODE.ACCESS_ERROR:
                        return "HDT failed to access target Memory!";
                    case MEM_WARNING_CODE.ADDR_CONVERSION_ERROR:
                        return "Warning: " + m_errorMsg + "\nUse DRAM Address Translator to verify.";
                    case MEM_WARNING_CODE.DBRDY_LOW:
                        return "The target is not in HDT mode!";
                    case MEM_WARNING_CODE.MEMORY_MAPPING_ERROR:
                        return "HDT failed to calculate memory type\nbased on current target setting!";
                    case MEM_WARNING_CODE.REG_ERROR:
                        return "HDT failed to access PhysType register\ndue to target/host communication error.\n" +
                                "Please refresh status window.\n" +
                                "If an Invalid Mode is found, reboot target and retry.";
                    case MEM_WARNING_CODE.WIN_SYMBOL_ERROR:
                        return m_errorMsg;
                    default:
                        return "Unknown error!";
                }
            }
        }

        /// <summary>
        /// Gets the current error code
        /// </summary>
        public MEM_WARNING_CODE WarningCode
        {
            get { return m_warningCode; }
        }

		/// <summary>
        /// Adds memory bytes to the end of the memory buffer,
        /// sets the state to dirty so that they can be written
        /// out to the target.
        /// </summary>
		public void AddMemBytes( Byte[] data )
        {
            // After appending, the whole store's state is set to DIRTY, so a following WriteTarget
            // picks the bytes up.
            this.m_data.Add(data);
            this.m_data.SetState = VALUE_STATUS.DIRTY;
        }

		/// <summary>
        /// Gets the specified memory offset
        /// </summary>
		public Byte GetMemByte( UInt32 offset )
        {
            return m_data.GetByte(offset);
        }

        public Byte[] GetMemBytes(int offset, int count)
        {
            return m_data.GetBytes(offset, count);
        }

        public Byte[] GetMemBytes()
        {
            // Returns every byte held, from offset 0 to Count.
            return m_data.GetBytes(0, (Int32)m_data.Count);
        }

        public Byte GetXORByte(UInt32 offset)
        {
            return 0;
        }
		
		/// <summary>
        /// Sets the specified memory offset
        /// </summary>
		public void SetMemByte( UInt32 offset, Byte memByte )
        {
            this.m_data.SetByte(offset, memByte);
        }

		/// <summary>
        /// Gets the data status for the specified memory offset
        /// </summary>
		public VALUE_STATUS GetDataState( UInt32 offset )
        {
            return m_data.GetDataState(offset);
        }

		/// <summary>
        /// Gets the number of bytes in the object.
        /// </summary>
        public Int32 DataCount
        {
            get
            {
                return (Int32)m_data.Count;
            }
        }

		/// <summary>
        /// Gets the physical address
        /// </summary>
        public UInt64 GetPhysicalAddress( UInt32 offset )
        {
            // UInt64.MaxValue means no buffer covers the offset yet; for example, a buffer at
            // Offset 0x100 with StartAddress 0x5000 maps offset 0x120 to 0x5020.
            UInt64 FetchAddr = UInt64.MaxValue;

            int index = GetMemoryBuffer(offset);
            if(index >= 0)
            {
                MemoryBuffer2 memBuffer = (MemoryBuffer2)m_memoryBuffers[index];

                FetchAddr = memBuffer.StartAddress + offset - memBuffer.Offset;
            }

            return FetchAddr;
        }

		/// <summary>
		/// Gets the address string of specified offset.
        /// This offset is added to the starting memory address.
        /// </summary>
		public String GetAddressString( int offset, bool useOpMode )
        {
            // StartAddress is evaluated first even for segment-style addresses, so this call can
            // trigger conversion.
            var addrStr = "";
            var address = StartAddress + (UInt64)offset;
            if(m_addressType == ADDRESS_TYPE.LOGICAL || m_addressType == ADDRESS_TYPE.INDEX)
            {
                // Segment-style addresses print as segment:offset from the stored segment offset,
                // not from the converted linear address.
                addrStr = m_segment.ToString("X4") + ":";
                address = m_segmentOffset + (UInt64)offset;
            }

            var format = "X8";
            //mask upper address bits based opmode
            if(useOpMode)
            {
                format = "X4";
                var mode = m_core.OpMode;
                if(mode.Type == OP_MODE_TYPE.LONG_64)
                {
                    format = "X16";
                }
                else if(mode.Type == OP_MODE_TYPE.COMPATIBLE_32 || mode.Type == OP_MODE_TYPE.PROTECTED_32)
                {
                    format = "X8";
                    // For example, 0x123456789 in a 32-bit mode prints as 23456789; in 16-bit
                    // modes the same value becomes 6789.
                    address = address % 0x100000000;
                }
                else
                {
                    //16 bit - stack address is lower 16bits
                    address = address % 0x10000;
                }
            }
            addrStr += address.ToString(format);

            return addrStr;
        }

		/// <summary>
		/// Gets the address description of specified offset.
		/// </summary>
		public String GetAddressDescription(UInt64 offset)
        {
            // The cursor part always appears; the physical and page details are added only when a
            // buffer already covers the offset.
            var description = "Cursor Addr = " + GetAddressString((int)offset, false);

            int index = GetMemoryBuffer(offset);
            if(index >= 0)
            {
                MemoryBuffer2 memBuffer = (MemoryBuffer2)m_memoryBuffers[index];
                if(m_addressType != ADDRESS_TYPE.PHYSICAL)
                {
                    // The same offset-to-physical mapping as GetPhysicalAddress, shown only when
                    // the address type is not already physical.
                    UInt64 physAddress = memBuffer.StartAddress + offset - memBuffer.Offset;
                    description += " = " + String.Format("{0:X8}", physAddress) + " (Phys)\n";
                }
                else
                {
                    description += "\n";
                }

                // Buffers built on the physical path are created with page size 0 here, so this
                // line appears only for translated buffers.
                if(memBuffer.PageSize > 0)
                {
                    description += "Phys Addr Len = " +   memBuffer.PhysAddrLen.ToString() + 
                                   " bits,  Page Size = " + memBuffer.PageSize.ToString() + " KB (dec)";
                    if(m_autoPhysType)
                    {
                        description += ",  ";
                    }
                }

                if(m_autoPhysType)
                {
                    description += memBuffer.MemType;
                }
            }

            return description;
        }
        
         /// <summary>
         /// Description of the object
         /// </summary>
		public String Description
        {
            get
            {
                // Uses offset 0 without opmode masking, so the start address prints in X8 form or
                // as segment:offset.
                var description = "Memory: " + m_core.Description + Environment.NewLine;
                description += "Start Address: " + GetAddressString(0, false) + Environment.NewLine;
                description += "Number of Bytes: " + DataCount + Environment.NewLine;
                description += "Memory Type: " + m_addressType.ToString() + Environment.NewLine;

                return description;
            }
        }

        protected void PrependData(MemoryAccess prependData)
        {
            // Expects prependData to start at or below this object's start address; for example,
            // 0x2000 and 0x1F00 give a difference of 0x100, and the unsigned subtraction wraps
            // otherwise.
            UInt64 offsetDiff = m_startAddress - prependData.m_startAddress;
            m_segmentOffset -= offsetDiff;
            m_startAddress -= offsetDiff;

            // Bytes are prepended before the buffer lists are merged, so byte offsets and buffer
            // offsets agree again only after the rebuild below.
            m_data.Prepend(prependData.GetMemBytes());

            ArrayList memBuffers = new ArrayList();
            if (m_memoryBuffers.Count > 0)
            {
                int prependIndex = prependData.m_memoryBuffers.Count - 1;
                MemoryBuffer2 lastPrependBuffer = (MemoryBuffer2)prependData.m_memoryBuffers[prependIndex];
                // When the other access's last buffer reaches this one's first buffer, the two
                // describe the same region, so that buffer takes the first slot and is removed
                // from prependData's list, which this call mutates.
                if(lastPrependBuffer.StartAddress + lastPrependBuffer.Size >= (((MemoryBuffer2)m_memoryBuffers[0]).StartAddress))
                {
                    m_memoryBuffers[0] = lastPrependBuffer;
                    prependData.m_memoryBuffers.RemoveAt(prependIndex);
                    prependIndex--;
                }

                // The loop copies every remaining prepended buffer, up to and including
                // prependIndex.
                for (int i = 0; i <= prependIndex; i++)
                {
                    memBuffers.Add(prependData.m_memoryBuffers[i]);
                }
 
                foreach(MemoryBuffer2 buffer in m_memoryBuffers)
                {
                    memBuffers.Add(buffer);
                }
            }
            else
            {
                // With no local buffers, the other access's list is used as is and rebuilt below.
                memBuffers = prependData.m_memoryBuffers;
            }
              
            // Offsets are reassigned as running sums of sizes; for example, sizes 0x100 and 0x300
            // give offsets 0 and 0x100, keeping the list ordered and contiguous for the binary
            // search.
            m_memoryBuffers.Clear();
            UInt64 offset = 0;
            foreach (MemoryBuffer2 newBuffer in memBuffers)
            {
                m_memoryBuffers.Add(new MemoryBuffer2(newBuffer, offset, 0));
                offset += newBuffer.Size;
            }
        }

        protected void RemoveData(UInt32 offset, bool fromTop)
        {
            // Offsets at or past the end leave both the bytes and the buffers untouched.
            if (offset < m_data.Count)
            {
                if (fromTop)
                {
                    // adjust memory buffer list
                    int bufferIndex = GetMemoryBuffer(offset);
                    if (bufferIndex > 0)
                    {
                        //remove any old buffers
                        m_memoryBuffers.RemoveRange(0, bufferIndex);
                    }
                    MemoryBuffer2 curBuffer = (MemoryBuffer2)m_memoryBuffers[0];
                    // For example, buffers at 0 (size 0x100) and 0x100 (size 0x200) with offset
                    // 0x180 remove the first buffer and rebuild the second with 0x80, and any
                    // later buffers shift down by 0x180.
                    m_memoryBuffers[0] = new MemoryBuffer2(curBuffer, 0, offset - (UInt32)curBuffer.Offset);

                    //adjust rest of bytes/buffer startAddress/offsets
                    for (int index = 1; index < m_memoryBuffers.Count; index++)
                    {
                        ((MemoryBuffer2)m_memoryBuffers[index]).Offset -= offset;
                    }
                    // Start address and segment offset advance by the bytes dropped, so index 0
                    // still matches StartAddress.
                    m_startAddress += offset;
                    m_segmentOffset += offset;

                    // remove mem bytes
                    m_data.Remove((Int32)offset, true);
                }
                else
                {
                    // Keeps buffers up to the one holding offset and drops later ones; an
                    // uncovered offset gives index 0, which removes every buffer.
                    int bufferIndex = GetMemoryBuffer(offset) + 1;
                    if (bufferIndex < m_memoryBuffers.Count)
                    {
                        m_memoryBuffers.RemoveRange(bufferIndex, m_memoryBuffers.Count - bufferIndex);
                    }
                    m_data.Remove((Int32)offset, false);
                }
            }
        }

        /// <summary>
        /// Get the Register Perl Code associated with this object
        /// </summary>
        public string GetPerlCodeRefresh()
        {
            string perlCode = "";
            UInt32 i, rwSize = 0;
            // Chunks are 4 bytes while four remain, then 2, then 1; for example, 7 bytes give
            // reads at offsets 0, 4 and 6 of 32, 16 and 8 bits.
            for (i = 0; i < m_data.Count; i += rwSize)
            {
                // An offset with no buffer prints as FFFFFFFFFFFFFFFF, since GetPhysicalAddress
                // returns UInt64.MaxValue.
                string physicalAddress = string.Format("0x{0:X8}", this.GetPhysicalAddress(i));
                if (i + 4 <= m_data.Count)
                {
                    rwSize = 4;
                }
                else if (i + 2 <= m_data.Count)
                {
                    rwSize = 2;
                }
                else if (i + 1 <= m_data.Count)
                {
                    rwSize = 1;
                }
                perlCode += "# Begin reading at physical address " + physicalAddress + Environment.NewLine;
                perlCode += "$retStatus=0;" + Environment.NewLine;
                perlCode += "$Val_offset" + string.Format("{0:d}", i) + "=hdtPerl::newqw '" +
                     string.Format("{0:X8}", 0) + "';" + Environment.NewLine;
                perlCode += "$address=hdtPerl::newqw '" + physicalAddress + "';" + Environment.NewLine;
                // The inner Format puts the decimal offset into the variable name, and the outer
                // Format then fills in the bit width, rwSize times 8.
                perlCode += string.Format("$retStatus = hdtPerl::read_memory64 $address, {0:d}, $Val_offset" 
                                            + string.Format("{0:d}", i) + ";" + Environment.NewLine, ((ulong)rwSize * 8), i);

                perlCode += "# End reading at physical address " + physicalAddress
                    + Environment.NewLine + Environment.NewLine;
            }
            return (perlCode);
        }

        /// <summary>
        /// Gets the Write Changes Perl code
        /// </summary>
        public string GetPerlCodeWriteChanges()
        {
            // Walks dirty runs the way WriteTarget does but emits script lines instead of writing;
            // GetMemoryBuffer2 can still create buffers, which needs the target, and its warning
            // is ignored.
            string perlCode = "";
            MEM_WARNING_CODE warningCodeNotUsed = MEM_WARNING_CODE.ACCESS_OK;

            while (m_data.DirtyCount > 0)
            {

                UInt32 curDirtyOffset = m_data.GetDirtyOffset;

                MemoryBuffer2 memBuffer = GetMemoryBuffer2((int)curDirtyOffset, ref warningCodeNotUsed);
                // Stops when no buffer can be built, leaving the remaining dirty bytes unscripted.
                if (memBuffer == null)
                {
                    break;
                }
                UInt32 memBufferOffset = curDirtyOffset - (UInt32)memBuffer.Offset;

                Byte[] data = m_data.GetDirtyData((Int32)(memBuffer.Size - memBufferOffset));
                // Marking the bytes written advances the dirty offset so the loop moves on; they
                // are reset to dirty at the end.
                m_data.SetWrittenData(data.Length);
                for (int index = 0; index < data.Length; )
                {
                    // Eight bytes so BitConverter.ToUInt64 always has enough input, with unused
                    // high bytes left at zero.
                    Byte[] bytes = new Byte[8];
                    bytes[0] = data[index];
                    int size = 1;
                    if ((data.Length - index) >= 2)
                    {
                        bytes[1] = data[index + 1];
                        size = 2;
                    }
                    // With 3 bytes left, the first chunk is 2 bytes and the next is 1; only four
                    // or more remaining give a 4-byte chunk.
                    if ((data.Length - index) >= 4)
                    {
                        bytes[2] = data[index + 2];
                        bytes[3] = data[index + 3];
                        size = 4;
                    }

                    // BitConverter uses the host byte order, which is little-endian on common
                    // hosts, so bytes[0] becomes the least significant byte.
                    UInt64 dataValue = BitConverter.ToUInt64(bytes, 0);
                    string physicalAddress = string.Format("0x{0:X8}", (memBuffer.StartAddress + memBufferOffset + (UInt32)index));
                    perlCode += "# Begin writing at physical address " + physicalAddress + Environment.NewLine;
                    perlCode += "$retStatus=0;" + Environment.NewLine;
                    perlCode += "$address=hdtPerl::newqw '" + physicalAddress + "';" + Environment.NewLine;
                    perlCode += "$value=hdtPerl::newqw '" + String.Format("0x{0:X8}", dataValue) + "';" + Environment.NewLine;
                    perlCode += string.Format("$retStatus = hdtPerl::write_memory64 $address, {0:d}, $value;" + Environment.NewLine, (size * 8));
                    perlCode += "# End writing at physical address " + physicalAddress + Environment.NewLine + Environment.NewLine;

                    index += size;
                }
            }
            // Bytes marked written only to advance the loop return to dirty, so generating the
            // script does not stop a later WriteTarget from sending them.
            m_data.ResetWrittenToDirty();
            return (perlCode);
        }

        #region ISerializable Members

        //Special Serialization Constructor
        public MemoryAccess(SerializationInfo info, StreamingContext context)
        {
            //if the core doesn't exist grab core (0,0)
            int nodeIndex = (int)info.GetValue("NodeIndex", typeof(System.Int32));
            int coreIndex = (int)info.GetValue("CoreIndex", typeof(System.Int32));

            // Stored indices that do not exist on the current platform fall back to core (0,0).
            PCB.Platform p = PCB.Platform.Current;
            m_core = p[0, 0];
            if (nodeIndex < p.Count && coreIndex < p[nodeIndex].Count)
            {
                m_core = p[nodeIndex, coreIndex];
            }

            // The register is looked up again on the chosen core rather than deserialized.
            m_physTypeReg = m_core.RegisterArray.RegByID("2000000001C");

            //initialize the memory data
            m_data = (MemoryData)info.GetValue("MemoryAccess_data", typeof(MemoryData));
            m_startAddress = (UInt64)info.GetValue("MemoryAccess_startAddress", typeof(System.UInt64));
            m_segment = (UInt64)info.GetValue("MemoryAccess_segment", typeof(System.UInt64));
            m_segmentOffset = (UInt64)info.GetValue("MemoryAccess_segmentOffset", typeof(System.UInt64));
            m_autoPhysType = (bool)info.GetValue("MemoryAccess_autoPhysType", typeof(System.Boolean));
            m_physTypeValue = (UInt64)info.GetValue("MemoryAccess_physTypeValue", typeof(System.UInt64));
            // The enum is read back as an int and cast to ADDRESS_TYPE.
            m_addressType = (ADDRESS_TYPE)info.GetValue("MemoryAccess_addressType", typeof(int));
            MemoryBuffer2[] arr = (MemoryBuffer2[])info.GetValue("MemoryAccess_memoryBuffers", typeof(MemoryBuffer2[]));
            // Order is preserved from the stored array, which keeps the sorted-offset rule that
            // GetMemoryBuffer needs.
            m_memoryBuffers = new ArrayList(arr);

            //added 07-08 request for xor Memory
            try
            {
                // Streams written without these two keys make GetValue throw, and the catch falls
                // back to empty XOR data and no slave.
                m_xorData = (MemoryData)info.GetValue("MemoryAccess_xorData", typeof(MemoryData));
                m_hasSlave = (bool)info.GetValue("MemoryAccess_hasSlave", typeof(bool));
            }
            catch (Exception)
            {
                m_xorData = new MemoryData();
                m_hasSlave = false;
            }
        }

        /// <summary>
        /// Called by the serializer to serialize this object, sets up all data used
        /// to re-create the object during deserialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The core is stored by node and core index only; the warning code and error text are
            // not stored.
            info.AddValue("NodeIndex", m_core.Node.NodeIndex);
            info.AddValue("CoreIndex", m_core.CoreIndex);

            info.AddValue("MemoryAccess_data", m_data);
            info.AddValue("MemoryAccess_startAddress", m_startAddress);
            info.AddValue("MemoryAccess_segment", m_segment);
            info.AddValue("MemoryAccess_segmentOffset", m_segmentOffset);
            info.AddValue("MemoryAccess_autoPhysType", m_autoPhysType);
            info.AddValue("MemoryAccess_physTypeValue", m_physTypeValue);
            info.AddValue("MemoryAccess_addressType", m_addressType);
            // Stored as a typed MemoryBuffer2 array to match the cast in the serialization
            // constructor.
            info.AddValue("MemoryAccess_memoryBuffers", (MemoryBuffer2[])m_memoryBuffers.ToArray(typeof(MemoryBuffer2)));
            info.AddValue("MemoryAccess_xorData", m_xorData);
            info.AddValue("MemoryAccess_hasSlave", m_hasSlave);
        }
        #endregion
    }
}
