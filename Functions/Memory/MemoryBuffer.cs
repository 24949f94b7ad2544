using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Memory
{
    /// <summary>
    /// Holds bytes for the offset window [m_offset, m_offset + length) that maps to target
    /// addresses starting at m_start_address. Each byte has an attribute byte: bit 0 is dirty, bit
    /// 1 is written and bit 2 is access failure.
    /// </summary>
    [Serializable]
    public class MemoryBuffer : ISerializable
    {
        private ulong m_start_address = UInt64.MaxValue;
        private uint m_offset=0;
        private byte[] m_buffer = null;
        private byte[] m_xorBuffer = null;
        private MemoryMapping m_memMap = null;
        private MemDisasmObj m_memDisObj = null;
        private byte[] m_attributes = null;
        /// <summary>
        /// A running count: raised only by GetDirtyBytesNum and lowered as bytes are written.
        /// WriteTarget(ref uint) uses it as the byte budget, so call GetDirtyBytesNum first.
        /// </summary>
        private uint m_numDirtyBytes = 0 ;
        private VALUE_STATUS m_dataState = VALUE_STATUS.INITIAL;

        /// <summary>Gets the starting address.</summary>
        /// <value>The start address.</value>
        public UInt64 StartAddress { get { return m_start_address; } }

        /// <summary>Gets a value indicating whether this instance has slave.</summary>
        /// <value><c>true</c> if this instance has slave; otherwise, <c>false</c>.</value>
        public Boolean HasSlave
        {
            // Throws if the buffer was created with a null MemDisasmObj, and every XOR accessor
            // reads it.
            get { return m_memDisObj.core.Node.HasSlave;}
        }
        /// <summary>Gets the number of bytes.</summary>
        /// <value>The number of bytes.</value>
        public uint NumOfBytes { get { return (uint)m_buffer.Length; } }

        /// <summary>Gets the offset.</summary>
        /// <value>The offset.</value>
        public uint Offset { get { return m_offset; } }

        /// <summary>Gets or sets the memory map.</summary>
        /// <value>The memory map.</value>
        public MemoryMapping MemMapping { get { return m_memMap; } set { m_memMap = value; } }

        /// <summary>Existences the offset.</summary>
        /// <param name="offset">The offset.</param>
        /// <returns>true if the input offset is within range of the buffer.</returns>
        public bool IsValidOffset(uint offset)
        {
            // Offsets are absolute, so with m_offset 0x100 and 0x10 bytes the valid range is 0x100
            // to 0x10F.
            if (offset < m_offset || offset >= m_offset + NumOfBytes)
            {
                return false;
            }
            return true;
        }

        /// <summary>Gets the maximum number of the number bytes valid starting from an offset</summary>
        /// <param name="offset">The offset.</param>
        /// <param name="numBytes">The number bytes.</param>
        /// <returns>The valid number of bytes</returns>
        protected uint GetValidNumBytes(uint offset, uint numBytes)
        {
            // Widened to long so that the offset plus the count cannot wrap around uint.
            long end = (long)m_offset + NumOfBytes;
            long tend = (long)offset + numBytes;
            if(tend > end)
            {
                // This clips the count to the window: with the end at 0x110, offset 0x108 and 16
                // bytes, 8 are returned. The offset is not checked against the start, so callers
                // test IsValidOffset first.
                return (uint)((uint)numBytes - (tend - end));
            }
            return numBytes;
        }

        /// <summary>Physicals the address.</summary>
        /// <param name="offset">The offset.</param>
        /// <returns>0xFFFFFFFFFFFFFFFF if the input offset is out of the memory range.</returns>
        public UInt64 PhysicalAddress(uint offset)
        {
            if (IsValidOffset(offset))
            {
                // Out-of-range offsets give UInt64.MaxValue, the same sentinel that MemoryInputs
                // uses.
                return m_start_address + (offset - m_offset);
            }
            return UInt64.MaxValue;
        }

        /// <summary>Initializes a new instance of the MemoryBuffer class.</summary>
        /// <param name="offset">The offset.</param>
        /// <param name="startAddr">The start address.</param>
        /// <param name="numBytes">The number bytes.</param>
        /// <param name="memDisObj">The mem dis object.</param>
        public MemoryBuffer(uint offset, UInt64 startAddr, uint numBytes, MemDisasmObj memDisObj)
        {
            Create(offset, startAddr, numBytes, memDisObj);
        }

        /// <summary>Creates the new memory buffer instance.</summary>
        /// <param name="offset">The offset.</param>
        /// <param name="startAddr">The start address.</param>
        /// <param name="numBytes">The number bytes.</param>
        /// <param name="memDisObj">The mem dis object.</param>
        public void Create(uint offset, UInt64 startAddr, uint numBytes, MemDisasmObj memDisObj)
        {
            m_offset = offset;
            m_start_address = startAddr;
            // Resizes the buffer and clears all attributes, but leaves the dirty count and the
            // data state unchanged.
            m_buffer = new byte[numBytes];
            m_memDisObj = memDisObj;
            m_attributes = new byte[numBytes];
            for (int i = 0; i < m_attributes.Length; i++)
            {
                m_attributes[i] = 0;
            }
        }

        /// <summary>Gets the memory bytes.</summary>
        /// <param name="offset">The offset.</param>
        /// <param name="numBytes">The number bytes.</param>
        /// <returns>the byte array with whatever byte available</returns>
        public byte[] GetMemBytes(UInt32 offset, UInt32 numBytes)
        {
            if (!IsValidOffset(offset))
            {
                return null;
            }
            // The copy is clipped to the end of the buffer, so the returned array can be shorter
            // than the request.
            byte[] nxBytes = new byte[((numBytes <= NumOfBytes - (offset - m_offset)) ? (numBytes) : (NumOfBytes - (offset - m_offset)))];
            Array.Copy(m_buffer, offset - m_offset, nxBytes, 0, nxBytes.Length);
            return nxBytes;
        }

        /// <summary>Gets the memory bytes.</summary>
        /// <returns>the byte array for whole range</returns>
        public byte[] GetMemBytes()
        {
            // Returns the live array, not a copy, so changes by the caller bypass dirty tracking.
            return m_buffer;
        }

        /// <summary>Gets the memory byte.</summary>
        /// <param name="offset">The offset.</param>
        /// <param name="data">The data.</param>
        /// <returns>0 on fail . 1 on success</returns>
        public int GetMemByte(UInt32 offset, ref Byte data)
        {
            if (!IsValidOffset(offset))
            {
                return 0;
            }
            data = m_buffer[offset - m_offset];
            return 1;
        }

        /// <summary>
        /// Gets the XOR byte. If the memory is not double-bit checked, the XOR value should be 0
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="data">The data.</param>
        /// <returns>0 on fail . 1 on success</returns>
        public int GetXORByte(UInt32 offset, ref Byte data)
        {
            if (!IsValidOffset(offset) || !HasSlave)
            {
                return 0;
            }
            // m_xorBuffer is only filled by a read on a node with a slave, and it spans the whole
            // window.
            data = m_xorBuffer[offset - m_offset];
            return 1;
        }

        /// <summary>Gets the memory byte.</summary>
        /// <param name="offset">The offset.</param>
        /// <returns>return the byte value.</returns>
        public byte GetMemByte(UInt32 offset)
        {
           // There is no range check, so an offset outside the window throws from the array
           // access.
           return m_buffer[offset - m_offset];
        }

        /// <summary>
        /// Gets the XOR byte. If the memory is not double-bit checked, the XOR value should be 0
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <returns>return the byte value.</returns>
        public byte GetXORByte(UInt32 offset)
        {
            if (HasSlave)
            {
                return m_xorBuffer[offset - m_offset];
            }
            return 0;
        }

        /// <summary>Gets the memory bytes.</summary>
        /// <param name="srcOffs">The source offs.</param>
        /// <param name="desBuf">The destination buf.</param>
        /// <param name="desOffs">The destination offs.</param>
        /// <param name="numBytes">The number bytes.</param>
        /// <returns>0 on fail.   number of bytes got</returns>
        public uint GetMemBytes(uint srcOffs, byte[] desBuf, uint desOffs, uint numBytes)
        {
            if (!IsValidOffset(srcOffs))
            {
                return 0;
            }
            uint numbr = numBytes;
            // The count is limited by both the room in the destination and what remains in the
            // buffer.
            if (numbr > (desBuf.Length - desOffs))
            {
                numbr = (uint)desBuf.Length - desOffs;
            }
            if (numbr > (NumOfBytes - (srcOffs - m_offset)))
            {
                numbr = NumOfBytes - (srcOffs - m_offset); 
            }
            System.Array.Copy(m_buffer, srcOffs - m_offset, desBuf, desOffs, numbr);
            return numbr;
        }

        /// <summary>
        /// Gets the memory bytes of XOR. If the memory is not double-bit checked, the XOR value should be 0
        /// </summary>
        /// <param name="srcOffs">The source offs.</param>
        /// <param name="desBuf">The destination buf.</param>
        /// <param name="desOffs">The destination offs.</param>
        /// <param name="numBytes">The number bytes.</param>
        /// <returns>0 on fail.   number of bytes got</returns>
        public uint GetXORBytes(uint srcOffs, byte[] desBuf, uint desOffs, uint numBytes)
        {
            if (!IsValidOffset(srcOffs) || !HasSlave)
            {
                return 0;
            }
            uint numbr = numBytes;
            if (numbr > (desBuf.Length - desOffs))
            {
                numbr = (uint)desBuf.Length - desOffs;
            }
            if (numbr > (NumOfBytes - (srcOffs - m_offset)))
            {
                numbr = NumOfBytes - (srcOffs - m_offset);
            }
            System.Array.Copy(m_xorBuffer, srcOffs - m_offset, desBuf, desOffs, numbr);
            return numbr;
        }

        /// <summary>Sets the memory bytes.</summary>
        /// <param name="desOffs">The destination offs.</param>
        /// <param name="srcBytes">The source bytes.</param>
        /// <param name="srcOffs">The source offs.</param>
        /// <param name="numBytes">The number bytes.</param>
        /// <param name="setDirty">if set to <c>true</c> [set dirty].</param>
        /// <returns></returns>
        public uint SetMemBytes(uint desOffs, byte[] srcBytes, uint srcOffs, uint numBytes, bool setDirty)
        {
            if (!IsValidOffset(desOffs))
            {
                return 0;
            }
            uint numbw = numBytes;
            if (numbw > (srcBytes.Length - srcOffs))
            {
                numbw = (uint)srcBytes.Length - srcOffs;
            }

            if (numbw > (NumOfBytes - (desOffs - m_offset)))
            {
                numbw = NumOfBytes - (desOffs - m_offset);
            }
            // Only the first desOffs byte is range-checked; the count is clipped so the copy stays
            // inside the buffer.
            System.Array.Copy(srcBytes, srcOffs, m_buffer, (desOffs - m_offset), numbw);
            if (setDirty)
            {
                // The bytes are flagged dirty here but m_numDirtyBytes is not raised.
                SetDirtyAt(desOffs, numbw, true);
            }
            else
            { SetDirtyAt(desOffs, numbw, false); } // for updated memory not needed to wite back

            return numbw;
        }

        /// <summary>Sets the memory byte.</summary>
        /// <param name="offset">The offset.</param>
        /// <param name="memByte">The memory byte.</param>
        /// <returns></returns>
        public uint SetMemByte(uint offset, byte memByte)
        {
            if (!IsValidOffset(offset))
            {
                return 0 ;
            }
            m_buffer[offset - m_offset] = memByte;
            // Changes made through the API become dirty so that WriteTarget will send them.
            SetDirtyAt(offset, 1, true);
            return 1;
        }

        /// <summary>Write the physical  type.</summary>
        /// <param name="physTypeReg">The phys type register.</param>
        /// <param name="physTypeVal">The phys type value.</param>
        /// <returns></returns>
        public MEM_WARNING_CODE WritePhysType(Register physTypeReg, UInt64 physTypeVal)
        {
            if (physTypeReg == null)
            {
                return MEM_WARNING_CODE.NULL_PHYSTYPE_REG;
            }
            bool ret = true;
            // The cached register value decides whether to write, so a stale cache can skip a
            // needed write.
            UInt64 preVal = physTypeReg.Value;
            if (preVal != physTypeVal)
            {
                physTypeReg.Value = physTypeVal;
                ret = physTypeReg.WriteTarget();
                if (!ret)
                {
                    if (physTypeReg.WarningCode == REG_WARNING_CODE.DBRDY_LOW)
                    { return MEM_WARNING_CODE.DBRDY_LOW; }
                    if (physTypeReg.WarningCode != REG_WARNING_CODE.ACCESS_OK)
                    { return MEM_WARNING_CODE.REG_ERROR; }
                }
            }
            // The register is always read back, even when no write happened, so its cached value
            // matches the target.
            ret = physTypeReg.ReadTarget();
            if (!ret)
            {
                if (physTypeReg.WarningCode == REG_WARNING_CODE.DBRDY_LOW)
                { return MEM_WARNING_CODE.DBRDY_LOW; }
                if (physTypeReg.WarningCode != REG_WARNING_CODE.ACCESS_OK)
                { return MEM_WARNING_CODE.REG_ERROR; }
            }
            return MEM_WARNING_CODE.ACCESS_OK;
        }

        /// <summary>Reads the target.</summary>
        /// <param name="numBytesRead">The number bytes read.</param>
        /// <returns></returns>
        public MEM_WARNING_CODE ReadTarget(ref uint numBytesRead)
        {
            numBytesRead = this.NumOfBytes;
            return ReadTarget(m_offset, ref numBytesRead);
        }

        /// <summary>Reads the target.</summary>
        /// <param name="offset">The offset.</param>
        /// <param name="numBytes">The number bytes.</param>
        /// <returns></returns>
        public MEM_WARNING_CODE ReadTarget(uint offset, ref uint numBytes)
        {
            // An out-of-range offset is reported as success with zero bytes read.
            if(!IsValidOffset(offset))
            {
                numBytes = 0;
                return MEM_WARNING_CODE.ACCESS_OK;
            }
            MEM_WARNING_CODE ret = MEM_WARNING_CODE.ACCESS_OK;
            UInt32 numb = numBytes; 
            UInt32 numread = 0;
            if (m_memMap != null)
            {
                // The memory-map phys-type register is set before the block read, and the read is
                // aborted if that fails.
                ret = WritePhysType(m_memDisObj.m_phystype_reg, (UInt64)m_memMap.GetValuePHYS_TYPE(true, true, true)); // EDC, enable victim cache read
            }
            if(ret != MEM_WARNING_CODE.ACCESS_OK)
            {
                return ret;
            }
            // The request is clipped to the end of the buffer before the device read.
            numb = GetValidNumBytes(offset, numBytes);

            byte[] memBuf = new byte[numb];
            if(!HasSlave)
            {
                numread = JTagLib.Current.HDT_ReadBlock(m_memDisObj.core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, m_start_address + (offset - m_offset), numb, memBuf);
            }
            else if (HasSlave)
            {
                // The current setting is saved before switching between the gold and test reads,
                // then restored with OpType set to 1.
                JL_CONFIG jlc = JTagLib.Current.GetSherlockValue();

                JTagLib.Current.SetSherlockGold();
                numread = JTagLib.Current.HDT_ReadBlock(m_memDisObj.core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, m_start_address + (offset - m_offset), numb, memBuf);
                JTagLib.Current.SetSherlockTest();
                byte[] memBufbackup = new byte[numb];
                // The gold read's count is overwritten, so only the test read's count is reported.
                numread = JTagLib.Current.HDT_ReadBlock(m_memDisObj.core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, m_start_address + (offset - m_offset), numb, memBufbackup);

                // Bytes that differ between the two reads are set in m_xorBuffer, and bytes that
                // match are 0.
                if (m_xorBuffer == null || m_xorBuffer.Length != NumOfBytes)
                {
                    m_xorBuffer = new byte[NumOfBytes];
                }
                for(int c=0; c<memBuf.Length;c++)
                {
                    m_xorBuffer[(int)(offset - m_offset) + c] = (byte)(memBuf[c]^memBufbackup[c]);
                }
                jlc.OpType = 1;
                JTagLib.Current.SetSherlockValue(jlc);

            }
            numBytes = numread;
            // The stored bytes are marked clean, which also drops any earlier unwritten edits in
            // this range.
            SetMemBytes(offset, memBuf, 0, numread, false);
            m_dataState = VALUE_STATUS.REFRESHED;
            SetWrittenAt(offset, numread, false);
            if (numread < numb )
            {
                // A short read still stores the bytes that did arrive but reports ACCESS_ERROR.
                return MEM_WARNING_CODE.ACCESS_ERROR;
            }
            return MEM_WARNING_CODE.ACCESS_OK;
        }

        /// <summary>Writes the target.</summary>
        /// <param name="numBytesWritten">The number bytes written.</param>
        /// <returns></returns>
        public MEM_WARNING_CODE WriteTarget(ref uint numBytesWritten)
        {
            numBytesWritten = m_numDirtyBytes;
            uint startOffs = m_offset;
            return WriteTarget(ref startOffs, true, ref numBytesWritten);
        }

        /// <summary>Writes the target.</summary>
        /// <param name="startOffs">The start offs.</param>
        /// <param name="checkPhysType">if set to <c>true</c> [check phys type].</param>
        /// <param name="numBytes">The number bytes.</param>
        /// <returns></returns>
        public MEM_WARNING_CODE WriteTarget(ref uint startOffs, bool checkPhysType, ref uint numBytes)
        {
            uint offset = 0;
            // Offsets below the window are moved up to its start.
            if(startOffs < m_offset)
            {
                offset = m_offset;
            }
            else
            {
                offset = startOffs;
            }
            uint OffsInBuf = offset - m_offset;
            uint numb = numBytes;
            uint numDirtyBytesWrite = 0;
            uint bytesWritten = 0;


            bool hitInvalid = false;
            // Each pass sends one contiguous run of dirty bytes, until numBytes bytes have been
            // written or no dirty bytes remain.
            while (numDirtyBytesWrite < numBytes && !hitInvalid)
            {
                GetDirtyBytes(ref offset, ref numb);
                if (numDirtyBytesWrite < 1 && numb > 0)
                {
                    // startOffs returns the offset of the first dirty byte found, as the start of
                    // what was written.
                    startOffs = offset;
                }

                if (numb < 1)
                {
                    break;
                }
                if (!IsValidOffset(offset))
                {
                    hitInvalid = true;
                }
                OffsInBuf = offset - m_offset;
                MEM_WARNING_CODE ret = MEM_WARNING_CODE.ACCESS_OK;

                if (checkPhysType && m_memMap != null)
                {
                    ret = WritePhysType(m_memDisObj.m_phystype_reg, (UInt64)m_memMap.GetValuePHYS_TYPE(true, true, true));
                    if (ret != MEM_WARNING_CODE.ACCESS_OK)
                    {
                        return ret;
                    }
                }
                byte[] memBuf = new byte[numb];
                System.Array.Copy(m_buffer, OffsInBuf, memBuf, 0, numb);
                try
                {

                    // Runs shorter than 4 bytes are written one byte at a time, and longer runs go
                    // as a single block.
                    if (numb < 4)
                    {
                        for (int i = 0; i < numb; i++)
                        {
                            JTagLib.Current.HDT_Write(m_memDisObj.core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, (m_start_address + OffsInBuf) + (uint)(i), JTagLibWrapper.SIZE_8BIT, memBuf[i]);
                        }
                        bytesWritten = numb;
                    }
                    else
                    {
                        bytesWritten = JTagLib.Current.HDT_WriteBlock(m_memDisObj.core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, m_start_address + OffsInBuf, numb, memBuf);
                    }
                }
                catch (Exception)
                {
                    return MEM_WARNING_CODE.ACCESS_ERROR;
                }
                // Written bytes become clean and written, and the dirty counter drops by that
                // amount.
                SetWrittenAt(OffsInBuf + m_offset, bytesWritten, true);
                numDirtyBytesWrite += bytesWritten;
                if (bytesWritten < numb)
                {
                    numBytes = numDirtyBytesWrite;
                    return MEM_WARNING_CODE.ACCESS_ERROR;
                }

                // Scanning resumes after the run; numb is also the size limit for the next
                // GetDirtyBytes call.
                offset += numb;
            }
            numBytes = numDirtyBytesWrite;

            return MEM_WARNING_CODE.ACCESS_OK;
        }

        /// <summary>Gets the dirty bytes.</summary>
        /// <param name="offset">The offset.</param>
        /// <param name="nb">The nb.</param>
        public void GetDirtyBytes(ref uint offset, ref uint nb)
        {
            uint sizeRequest = nb;
            uint t = offset;
            nb = 0;
            // offset is only moved when a dirty byte is found, so if none is found nb is 0 and
            // offset is unchanged.
            while (nb < NumOfBytes && nb < sizeRequest && IsValidOffset(t))
            {
                if (GetDataState(t) == VALUE_STATUS.DIRTY)
                {
                    nb++;
                    if (nb < 2)
                    {
                        offset = t;
                    }
                }
                else
                {
                    // Stops at the first clean byte after a dirty run, so only one contiguous run
                    // is returned.
                    if (nb > 0)
                    { return; }
                }
                t++;
            }
        }

        internal VALUE_STATUS DataState { get { return m_dataState; } }
        public VALUE_STATUS GetDataState(uint offset)
        {
            offset -= m_offset ;
            VALUE_STATUS ret = VALUE_STATUS.INITIAL;
            // offset is unsigned, so an offset below m_offset wraps to a large value and fails the
            // length test.
            if(offset >= 0 && offset < m_attributes.Length)
            {
                byte Abits = m_attributes[offset];
                // Dirty takes priority over written when both bits are set.
                if(HDTUtilities.GetBitsValue(Abits, 0, 0) > 0)
                {
                   ret = VALUE_STATUS.DIRTY;
                }
                else if (HDTUtilities.GetBitsValue(Abits, 1, 1) > 0)
                {
                    ret = VALUE_STATUS.WRITTEN;
                }
            }
            return ret;
        }

        public void SetDirtyAt(uint offset, uint numBytes, bool dirty)
        {
            // A range that crosses the end of the buffer is ignored entirely rather than clipped.
            if (numBytes < 1 || !IsValidOffset(offset)  ||  GetValidNumBytes(offset, numBytes) < numBytes)
            {
                return;
            }
            if (dirty)
            {
                // Marking bytes dirty clears their written bit first, so a byte is never both.
                SetWrittenAt(offset, numBytes, false);
                m_dataState = VALUE_STATUS.DIRTY;
            }
            uint oBegin = offset - m_offset;
            uint nb = GetValidNumBytes(offset, numBytes);

            byte Abits = 0;
            for (uint i = oBegin; i < oBegin + nb; i++)
            {
                // Abits stays 0 when clearing and becomes 1 when setting, so the loop writes a
                // single value.
                if (dirty) Abits = 1;
                HDTUtilities.SetBitsValue(ref m_attributes[i], 0, 0, Abits);
            }
        }

        public bool IsAccessFailAt(uint offset, uint numBytes)
        {
            if (!IsValidOffset(offset))
            {
                return false;
            }
            uint oBegin = offset - m_offset;
            uint nb = GetValidNumBytes(offset, numBytes);

            for (uint i = oBegin; i < oBegin + nb; i++)
            {
                // True if any byte in the clipped range has failed.
                if (HDTUtilities.GetBitsValue(m_attributes[i], 2, 2) > 0)
                {
                    return true ;
                }
            }
            return false;
        }

        public void SetAccessFailAt(uint offset, uint numBytes, bool fail)
        {
            if (numBytes < 1 || !IsValidOffset(offset) || GetValidNumBytes(offset, numBytes) < numBytes)
            {
                return;
            }
            uint oBegin = offset - m_offset;
            uint nb = GetValidNumBytes(offset, numBytes);

            byte Abits = 0;
            for (uint i = oBegin; i < oBegin + nb; i++)
            {
                if (fail) Abits = 1;
                HDTUtilities.SetBitsValue(ref m_attributes[i], 2, 2, Abits);
            }
        }

        public bool IsWrittenAt(uint offset, uint numBytes)
        {
            if (!IsValidOffset(offset))
            {
                return false;
            }
            uint oBegin = offset - m_offset;
            uint nb = GetValidNumBytes(offset, numBytes);

            for (uint i = oBegin; i < oBegin + nb; i++)
            {
                if (HDTUtilities.GetBitsValue(m_attributes[i], 1, 1) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetWrittenAt(uint offset, uint numBytes, bool dirty)
        {
            if (numBytes < 1 || !IsValidOffset(offset) ||  GetValidNumBytes(offset, numBytes) < numBytes)
            {
                return;
            }
            if (dirty)
            {
                this.SetDirtyAt(offset, numBytes, false);
                // The counter is unsigned, so lowering it past the dirty bytes it counted wraps it
                // to a large value.
                m_numDirtyBytes -= numBytes;
                if (m_numDirtyBytes < 1)
                {
                    // The data state becomes WRITTEN only when the dirty counter reaches zero.
                    m_dataState = VALUE_STATUS.WRITTEN;
                }
            }
            uint oBegin = offset - m_offset;
            uint nb = GetValidNumBytes(offset, numBytes);


            byte Abits = 0;
            for (uint i = oBegin; i < oBegin + nb; i++)
            {
                if (dirty) Abits = 1;
                HDTUtilities.SetBitsValue(ref m_attributes[i], 1, 1, Abits);
            }
        }

        public string GetMemType()
        {
            if (m_memMap != null)
            {
                return m_memMap.GetMemoryTypeStr() + "/" +
                       m_memMap.GetBusTypeStr(true) + "@" +
                       m_memMap.GetMemoryMapTypeStr();
            }
            // An empty string means no memory map is attached.
            return "";
        }

        public MemoryMapping.MEMORY_BUS GetMemBus()
        {
            // Throws if MemMapping was never set.
            return this.m_memMap.GetBusType(true);
        }

        /// <summary>Gets the number of dirty bytes.</summary>
        /// <returns>the number of dirty bytes in the buffer</returns>
        public int GetDirtyBytesNum()
        {
            // A full recount from the attribute bits, which also resets the counter that
            // WriteTarget uses.
            m_numDirtyBytes = 0;
            for(uint i = m_offset; i< m_offset+NumOfBytes; i++)
            {
                if (GetDataState(i) == VALUE_STATUS.DIRTY)
                {
                    m_numDirtyBytes++;
                }
            }
            return (int)m_numDirtyBytes;
        }

        /// <summary>Initializes a new instance of the LANLETRA.HDT.Functions.Memory.MemoryBuffer class.</summary>
        /// <param name="info">A SerializationInfo to process.</param>
        /// <param name="context">A StreamingContext to process.</param>
        public MemoryBuffer(SerializationInfo info, StreamingContext context)
        {
            m_start_address = (UInt64)info.GetValue("m_start_address", typeof(UInt64));
            m_offset = (UInt32)info.GetValue("m_offset", typeof(UInt32));
            m_buffer = info.GetValue("m_buffer", typeof(Byte[])) as byte[];
            try
            {
                // Older streams without this entry load with no XOR data.
                m_xorBuffer = info.GetValue("m_xorBuffer", typeof(Byte[])) as byte[];
            }
            catch
            {
                m_xorBuffer = null;
            }
            m_memMap = info.GetValue("m_memMap", typeof(MemoryMapping)) as MemoryMapping;
            m_memDisObj = info.GetValue("m_memDisObj", typeof(MemDisasmObj)) as MemDisasmObj;
            // m_numDirtyBytes and m_dataState are not stored, so a restored buffer starts with a
            // zero dirty count.
            m_attributes = info.GetValue("m_attributes", typeof(Byte[])) as byte[];
        }

        /// <summary>Gets object data.</summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_start_address", m_start_address);
            info.AddValue("m_offset", m_offset);
            info.AddValue("m_buffer", m_buffer);
            info.AddValue("m_xorBuffer", m_xorBuffer);
            info.AddValue("m_memMap", m_memMap);
            info.AddValue("m_memDisObj", m_memDisObj);
            info.AddValue("m_attributes", m_attributes);
        }
    }
}
