using System;
using System.Collections;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib.Disassembly;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;


namespace LANLETRA.HDT.Features.Disassembly
{
    /// <summary>
    /// Byte view over the cache chunks of one core. Each chunk supplies 8 bytes, in order, with a
    /// state for each byte.
    /// </summary>
    [Serializable]
    public class ICacheDisasmData : DisasmDataObj, ISerializable
    {
        private uint m_offset;
        private byte[] m_data;
        private VALUE_STATUS[] m_state;
        private CODE_SIZE m_codeSize;
        private DisassemblyCacheData[] m_cacheData;

        private CacheDisplayField m_icData;
        private CacheDisplayField m_l2Data;
        public ICacheDisasmData(CacheDisplayField icData, CacheDisplayField l2Data)
        {
            m_icData = icData;
            m_l2Data = l2Data;
            m_cacheData = new DisassemblyCacheData[0];
            m_start_address = (UInt64)0;
            m_offset = 0;
            m_data = new byte[0];
            m_state = new VALUE_STATUS[0];
            m_disasmInstrList = new ArrayList();
            m_num_bytes = 0;
            m_codeSize = CODE_SIZE.INVALID;
        }

        #region Public Members

        /// <summary>
        /// Reset the data model with specified starting address, memory offset within the first line, cache line data 
        /// and the state
        /// </summary>
        /// <param name="address">Physical starting address of all these data</param>
        /// <param name="offset">Memory offset in the first cache line</param>
        /// <param name="cacheData">Cache data from target, if empty data is generated from the state</param>
        /// <param name="codeSize">CodeSize, to avoid a full disassembly</param>
        /// <param name="state">State of the data</param>
        public void ResetValues(ulong address, ulong offset, ArrayList cacheData, CODE_SIZE codeSize, VALUE_STATUS state)
        {
            m_start_address = address;
            m_offset = (uint)offset;
            m_codeSize = codeSize;
            // The chunks are the only source data. The byte and state arrays are always rebuilt
            // from them.
            m_cacheData = (DisassemblyCacheData[])cacheData.ToArray(typeof(DisassemblyCacheData));
            ResetValues(state);
        }

        /// <summary>
        /// Reset data from the current cache data
        /// </summary>
        /// <param name="state">Reset state</param>
        public void ResetValues(VALUE_STATUS state)
        {
            ArrayList byteList = new ArrayList();
            foreach (DisassemblyCacheData cacheData in m_cacheData)
            {
                ulong data = 0;
                if (cacheData.DataType == DisassemblyCacheData.CacheDataType.ICData)
                {
                    // Uses the 64 bits of the matching "Data" field. The L2 field is used for any
                    // type other than ICData.
                    data = cacheData.CacheData.Data.GetBits(m_icData.StartBit, m_icData.EndBit);
                }
                else
                {
                    data = cacheData.CacheData.Data.GetBits(m_l2Data.StartBit, m_l2Data.EndBit);
                }
                // Bytes are little-endian within a chunk: bits 0 to 7 become the first byte.
                for (int bitsIndex = 0; bitsIndex < 64; bitsIndex += 8)
                {
                    byteList.Add((byte)(HDTUtilities.GetBitsValue(data, bitsIndex, bitsIndex + 7)));
                }
            }
            m_data = (byte[])byteList.ToArray(typeof(byte));
            m_state = new VALUE_STATUS[m_data.Length];
            for (int dataIndex = 0; dataIndex < m_data.Length; dataIndex++)
            {
                m_state[dataIndex] = state;
            }
            m_num_bytes = (uint)m_data.Length;
            m_disasmInstrList.Clear();
            // Disassembles from the in-line offset up to the end, so the bytes before the
            // requested address are not shown as instructions. An undefined code size (none
            // chosen in the Size column yet) is the core's current one, as in the memory view.
            DisassembleMemChunck(m_offset, m_codeSize == CODE_SIZE.INVALID ? m_core.OpMode.CodeSize : m_codeSize, m_num_bytes - m_offset);
        }

        /// <summary>
        /// Returns all the dirty cachedata
        /// </summary>
        public ArrayList DirtyCacheData
        {
            get
            {
                ArrayList dirtyList = new ArrayList();
                // Chunks are 8 bytes. One DIRTY byte marks the whole chunk dirty, and the
                // chunk is rebuilt from all 8 current bytes before it is added once.
                for (int index = 0; index < m_data.Length; index += 8)
                {
                    for (int byteIndex = 0; byteIndex < 8; byteIndex++)
                    {
                        if (m_state[index + byteIndex] == VALUE_STATUS.DIRTY)
                        {
                            ulong value = 0;
                            for (int bitIndex = 0; bitIndex < 8; bitIndex++)
                            {
                                HDTUtilities.SetBitsValue(ref value, bitIndex * 8, bitIndex * 8 + 7, (ulong)m_data[bitIndex + index]);
                            }
                            if (m_cacheData[index / 8].DataType == DisassemblyCacheData.CacheDataType.ICData)
                            {
                                m_cacheData[index / 8].CacheData.Data.SetBits(value, m_icData.StartBit, m_icData.EndBit);
                            }
                            else if (m_cacheData[index / 8].DataType == DisassemblyCacheData.CacheDataType.L2Data)
                            {
                                m_cacheData[index / 8].CacheData.Data.SetBits(value, m_l2Data.StartBit, m_l2Data.EndBit);
                            }
                            dirtyList.Add(m_cacheData[index / 8]);
                            break;
                        }
                    }
                }
                return dirtyList;
            }
        }

        /// <summary>
        /// Returns the dirty status of the current data
        /// </summary>
        /// <returns>Dirty status of the current data</returns>
        public bool IsDirty()
        {
            bool retDirty = false;
            for(int index = 0; index < m_state.Length && retDirty == false; index++)
            {
                if(m_state[index] == VALUE_STATUS.DIRTY)
                {
                    retDirty = true;
                }
            }
            return retDirty;
        }

        /// <summary>
        /// Set the code size for the data from the specifed instruction index
        /// </summary>
        /// <param name="instrIndex">Instruction index</param>
        /// <param name="codeSize">Cocde size to be set</param>
        public void SetCodeSize(int instrIndex, CODE_SIZE codeSize)
        {
            // Only a change at the first instruction becomes the stored code size that reloads
            // use.
            if (instrIndex == 0)
            {
                m_codeSize = codeSize;
            }
            GenerateDisasmInstructions(instrIndex, codeSize);
        }
        #endregion
        #region functions implementing DisasmDataObj abstractions

        public override UInt64 PhysicalAddress(uint offset)
        {
            // Adds the offset to the aligned start address.
            return m_start_address + offset;
        }

        public override bool ReadTarget()
        {
            return false;
        }

        public override byte GetMemByte(UInt32 offset)
        {
            return m_data[offset];
        }

        public override UInt32 SetMemByte(uint offset, byte memByte)
        {
            m_data[offset] = memByte;
            m_state[offset] = VALUE_STATUS.DIRTY;
            return memByte;
        }

        public override VALUE_STATUS GetDataState(uint offset, uint numBytes)
        {            
            // Only the state of the first byte is reported; numBytes is ignored.
            return m_state[offset];
        }
        public void SetDataState(uint offset, uint numBytes, VALUE_STATUS state)
        {
            for (int index = 0; index < numBytes; index++)
            {
                m_state[offset + index] = state;
            }
        }
        public override bool WriteTarget()
        {
            for (int index = 0; index < m_state.Length; index++)
            {
                if (m_state[index] == VALUE_STATUS.DIRTY)
                {
                    m_state[index] = VALUE_STATUS.WRITTEN;
                }
            }
            return true;
        }

        public override byte[] GetMemBytes(UInt32 offset, UInt32 numBytes)
        {
            if (m_data.Length < offset + numBytes)
            {
                numBytes = (uint)(m_data.Length - offset);
            }
            // The result size is also capped by NumOfBytes past the line offset. The copy still
            // uses numBytes, so the cap must not fall below it.
            byte[] retBytes = new byte[numBytes <= NumOfBytes - (offset - m_offset) ? numBytes : NumOfBytes - (offset - m_offset)];
            Array.Copy(m_data, offset, retBytes, 0, numBytes);
            return retBytes;
        }

        public override UInt32 SetMemBytes(UInt32 offset, byte[] memBytes, bool setDirty)
        {
            return 0;
        }


        #endregion


        #region ISerializable Members

        //deserialization
        public ICacheDisasmData(SerializationInfo info, StreamingContext context)
        {
            // The byte and state arrays are not serialized. They stay unset until ResetValues
            // rebuilds them.
            m_disasmInstrList = new ArrayList();
            m_icData = (info.GetValue("ICacheDisasmData_icData", typeof(CacheDisplayField)) as CacheDisplayField);
            m_l2Data = (info.GetValue("ICacheDisasmData_l2Data", typeof(CacheDisplayField)) as CacheDisplayField);
            m_offset = (uint)info.GetValue("ICacheDisasmData_offset", typeof(uint));
            m_start_address = (ulong)info.GetValue("ICacheDisasmData_address", typeof(ulong));
            m_codeSize = (CODE_SIZE)info.GetValue("ICacheDisasmData_codeSize", typeof(CODE_SIZE));
            m_cacheData = (DisassemblyCacheData[])info.GetValue("ICacheDisasmData_cacheData", typeof(DisassemblyCacheData[]));
        }

        //serialization
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ICacheDisasmData_offset", m_offset);
            info.AddValue("ICacheDisasmData_address", m_start_address);
            info.AddValue("ICacheDisasmData_codeSize", m_codeSize);
            info.AddValue("ICacheDisasmData_cacheData", m_cacheData);
            info.AddValue("ICacheDisasmData_icData", m_icData);
            info.AddValue("ICacheDisasmData_l2Data", m_l2Data);
        }

        #endregion
    }
}
