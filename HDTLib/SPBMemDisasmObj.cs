/*
 * Extends MemDisasmObj so large memory reads, writes and disassembly run in chunks under a
 * SmartProgressController, which calls ReadMemChunk, WriteMemChunk or SPBDisassembleMemChunck once
 * per piece of work. Reads and writes at or under SPBThreshold, or with UseSPB off, go to the base
 * methods in one call. The chunk callbacks share m_curOffset as their cursor, and each entry point
 * resets it before starting progress. Once progress is started the entry point returns true, so a
 * failing chunk shows up by ending the run and, for reads, by trimming m_num_bytes.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib.SmartProgressBar;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// Description of SPBMemDisasmObj.
    /// </summary>
    /// <seealso cref="LANLETRA.HDT.Functions.Memory.MemDisasmObj" />
    [Serializable()]
    public class SPBMemDisasmObj : MemDisasmObj
    {
        /// <summary>
        /// Handlers receive the offset of each chunk just read and the chunk size left after the
        /// read call.
        /// </summary>
        public delegate void MemBlockReadDelegate( Object sender, uint offset, uint numBytes );

        /// <summary>
        /// Marked NonSerialized so subscribed handlers are not carried with the serialized object.
        /// </summary>
        [NonSerialized()] private MemBlockReadDelegate			ReadMemBlockRead;

        public event MemBlockReadDelegate	OnMemBlockRead
        {
            add
            {
                ReadMemBlockRead		+= value;
            }
            remove
            {
                ReadMemBlockRead		-= value;
            }
        }

        private const uint NUM_BYTES_BOUNDARY = 1048576; // 1M
        private const uint CHUNK_DISASM_NUM_BYTES = 4608;

        private SmartProgressController	m_SPBController;

        private uint m_curOffset;
        /// <summary>
        /// Bytes per read chunk, 4096 by default; the cursor advances by this amount even when a
        /// read returns fewer.
        /// </summary>
        private uint m_spbWorkIncrement = 4096;
        private uint m_spbWriteWorkIncrement = 256 * 3;  // /MEM:SIZE:256 WORD /DATA:3 WORD per instruction to dump

        private CODE_SIZE m_codeSize;
        private bool m_readPhysType = false;
        private bool m_useSPB = true;
        /// <summary>
        /// Size above which progress chunking is used: with the defaults, an 8192-byte read is done
        /// in one call and an 8193-byte read in 4096-byte chunks.
        /// </summary>
        private uint m_spbThreshold = 8192;

        private string m_spbTitle;

        /// <summary>
        /// constructor
        /// </summary>
        public SPBMemDisasmObj()
        {
            // Only reads use this title; writes and disassembly set their own.
            m_spbTitle = "Dumping memory";
        }

        /// <summary>
        /// SPB work increment
        /// </summary>
        public uint SPBWorkIncrement
        {
            set { m_spbWorkIncrement = value; }
        }

        /// <summary>
        /// bytes dump size exceed which SPB is used
        /// </summary>
        public uint SPBThreshold
        {
            get { return m_spbThreshold; }
            set { m_spbThreshold = value; }
        }

        /// <summary>
        /// use SPB?
        /// </summary>
        public bool UseSPB
        {
            set { m_useSPB = value; }
        }

        /// <summary>
        /// SPB title
        /// </summary>
        public string SPBTitle
        {
            set { m_spbTitle = value; }
        }

        /// <summary>
        /// Given the parameters, loads the memory buffer in the object
        /// </summary>
        public override bool ReadTarget()
        {
            // update registers and buffermanager
            if (!UpdateIndexAddressAndCreate(false)) return false;

            // The physical access type register is read first; on failure its warning is recorded
            // and nothing is read.
            if (!m_phystype_reg.ReadTarget())
            {
                UpdateWarningCode(m_phystype_reg);
                return false;
            }

            // In manual mode the chosen physical type is written through the first buffer, so at
            // least one buffer must exist; auto mode skips this write.
            if (!m_auto_phystype)
            {
                if (m_bufferList.Count < 1) return false;

                MemoryBuffer buffer = (MemoryBuffer)m_bufferList[0];

                m_warningCode = buffer.WritePhysType(
                                                    m_phystype_reg, m_phys_type);

                if (m_warningCode != MEM_WARNING_CODE.ACCESS_OK)
                {
                    UpdateWarningCode(m_phystype_reg);
                    return false;
                }
            }

            // in write mode, will first be set to maximum number of buffers.
            // so set it back.
            m_memBufIdx = 0;

            // Reduces to: chunk only when UseSPB is on and m_num_bytes exceeds the threshold.
            if ((!m_useSPB) || (m_useSPB && m_num_bytes <= m_spbThreshold))
            {
                uint numBytes = m_num_bytes;
                return ReadTarget(0, ref numBytes);
            }

            // The cursor is reset here because ReadMemChunk reads and advances it on every call.
            m_curOffset = 0;
            m_readPhysType = true;

            m_SPBController =
                new SmartProgressController((int) m_num_bytes,
                                            (int)m_spbWorkIncrement,
                                            ReadMemChunk, null);

            m_SPBController.ProgressTitle = m_spbTitle;
            m_SPBController.StartProgress();

            return true;
        }

        /// <summary>
        /// chunk reading
        /// </summary>
        public void ReadMemChunk(ProgressEventArgs e)
        {
            try
            {
                // On cancel, m_num_bytes shrinks to the work completed so far, so the object's
                // length covers only what was read.
                if (e.WorkIsCancelled)
                {
                    m_num_bytes = (uint) e.OverallCompletedWork;
                }
                else
                {
                    bool rc = true;
                    uint chunkSize = m_spbWorkIncrement;

                    // Only before the first chunk are the index address and physical type register
                    // refreshed.
                    if (e.OverallCompletedWork < 1)
                    {
                        rc = UpdateIndexAddressAndCreate(false);
                        if (rc)
                        {
                            rc = m_phystype_reg.ReadTarget();
                            if (!rc) UpdateWarningCode(m_phystype_reg);
                        }
                    }
                    
                    // chunkSize is passed by ref, and its value after the call is what handlers
                    // see and what the failure trim below uses.
                    rc = ReadTarget(m_curOffset, ref chunkSize);

                    if (m_readPhysType) m_readPhysType = false;

                    if (ReadMemBlockRead != null)
                        ReadMemBlockRead( this, m_curOffset, chunkSize );

                    // On a failed read the length is cut to completed work plus this chunk, e.g.
                    // 8192 completed and a 4096-byte chunk leave m_num_bytes at 12288.
                    if (!rc && ((uint)(e.OverallCompletedWork + (int)chunkSize) > 0))
                        m_num_bytes = (uint)e.OverallCompletedWork + chunkSize;
                    // The cursor moves a full increment; the run then ends on a failed read or
                    // once completed work minus one increment reaches m_num_bytes.
                    m_curOffset += m_spbWorkIncrement;

                    // change progress bar and check whether needs ending
                    e.WorkIsDone = ((!rc) || 
                                    (e.OverallCompletedWork - m_spbWorkIncrement) >=
                                    m_num_bytes);
                }
            }
            catch
            {
                // Any exception ends the run instead of propagating out of the callback.
                e.WorkIsDone = true;
            }
        }

        /// <summary>
        /// Writes the memory buffer in the object to location given by parameters
        /// </summary>
        public override bool WriteTarget()
        {
            // Without a physical type register nothing is written.
            if (m_phystype_reg == null) return false;

            // read Physical Access Type register
            if (!m_phystype_reg.ReadTarget())
            {
                UpdateWarningCode(m_phystype_reg);
                return false;
            }

            if (!m_auto_phystype)
            {
                // write in manual mode (not in auto mode)
                if (m_bufferList.Count < 1) return false;

                MemoryBuffer buffer = (MemoryBuffer)m_bufferList[0];

                // write Physical Access Type register
                m_warningCode = buffer.WritePhysType(
                                            m_phystype_reg, m_phys_type);

                if (m_warningCode != MEM_WARNING_CODE.ACCESS_OK)
                {
                    UpdateWarningCode(m_phystype_reg);
                    return false;
                }
            }

            // in write mode, will first be set to maximum number of buffers.
            // so set it back.
            m_memBufIdx = 0;

            // A write covers only the GetDirtyBytesNum count, starting from offset 0, not
            // m_num_bytes.
            int dirtyBytesNum = GetDirtyBytesNum();

            if ( (!m_useSPB) || 
                 (m_useSPB && dirtyBytesNum <= m_spbThreshold) )
                return WriteTarget(0, (uint) dirtyBytesNum);

            m_curOffset = 0;
            m_readPhysType = true;

            // Progress counts dirty bytes and uses 768-byte steps.
            m_SPBController =
                new SmartProgressController(dirtyBytesNum,
                                            (int)m_spbWriteWorkIncrement,
                                            WriteMemChunk, null);

            m_SPBController.ProgressTitle = "Writing memory";
            m_SPBController.StartProgress();

            return true;
        }

        /// <summary>
        /// chunk writing
        /// </summary>
        public void WriteMemChunk(ProgressEventArgs e)
        {
            try
            {
                // Cancel writes nothing and leaves WorkIsDone untouched.
                if (e.WorkIsCancelled)
                {
                }
                else
                {
                    bool rc;
                    // Each call writes a full 768-byte step while RemainingWork allows, else only
                    // the remainder, e.g. 464 bytes when RemainingWork is 464.
                    if (m_spbWriteWorkIncrement <= e.RemainingWork)
                    {
                        rc = WriteTarget(m_curOffset, m_spbWriteWorkIncrement);
                    }
                    else
                    {
                        rc = WriteTarget(m_curOffset, (uint)e.RemainingWork);
                    }

                    if (m_readPhysType) m_readPhysType = false;

                    // The cursor moves a full step even after a shorter final write.
                    m_curOffset += m_spbWriteWorkIncrement;

                    // A failed chunk ends the run.
                    e.WorkIsDone = ((!rc) || (e.RemainingWork <= 0));
                }
            }
            catch
            {
                e.WorkIsDone = true;
            }
        }

        /// <summary>
        /// generates the Disassembly instructions at the offset
        /// </summary>
        /// <param name="instrIdx">instruction index</param>
        /// <param name="codeSize">Code Size</param>
        /// <returns>array of disassembled instructions</returns>
        public override ArrayList GenerateDisasmInstructions(int instrIdx, CODE_SIZE codeSize)
        {
            // update registers and buffermanager
            m_curOffset = PreDisasmSetup(instrIdx);

            // Stored because SPBDisassembleMemChunck reads the code size from this field instead
            // of a parameter.
            m_codeSize = codeSize;

            // Chunking depends only on UseSPB and more than 4608 bytes remaining past the start
            // offset; SPBThreshold plays no part here.
            if ((m_useSPB) && 
                (m_num_bytes - m_curOffset) > CHUNK_DISASM_NUM_BYTES)
            {
                m_SPBController =
                    new SmartProgressController((int) (m_num_bytes - m_curOffset),
                                                (int)CHUNK_DISASM_NUM_BYTES,
                                                SPBDisassembleMemChunck, null);

                m_SPBController.ProgressTitle = "Generating disassembly instructions";
                m_SPBController.StartProgress();
            }
            else
            {
                DisassembleMemChunck(m_curOffset, codeSize,
                                        (m_num_bytes - m_curOffset));
            }

            return m_disasmInstrList;
        }

        /// <summary>
        /// SPB chunk disassembling
        /// </summary>
        public void SPBDisassembleMemChunck(ProgressEventArgs e)
        {
            try
            {
                if (!e.WorkIsCancelled)
                {
                    // Each chunk is the smaller of 4608 bytes and what remains to m_num_bytes.
                    uint chunkLen = (CHUNK_DISASM_NUM_BYTES <
                                        (m_num_bytes - m_curOffset)) ?
                                            CHUNK_DISASM_NUM_BYTES :
                                            (m_num_bytes - m_curOffset);

                    DisassembleMemChunck(m_curOffset, m_codeSize,
                                            chunkLen);

                    // The next chunk starts just past the last decoded instruction, e.g. an
                    // instruction at offset 4605 with 5 opcode bytes puts the cursor at 4610, so
                    // chunks begin on instruction boundaries. An empty list makes this index
                    // throw, which the catch turns into the end of the run.
                    InstructionNode lastInstrNode =
                        (m_disasmInstrList[m_disasmInstrList.Count - 1] as
                                                InstructionNode);

                    m_curOffset = (uint)
                        ((uint) lastInstrNode.Offset +
                                 lastInstrNode.OpCodesSize);

                    e.WorkIsDone = (m_curOffset >= m_num_bytes);
                }
            }
            catch
            {
                e.WorkIsDone = true;
            }
        }

        /// <summary>
        /// constructor used by deserialization
        /// </summary>
        public SPBMemDisasmObj(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        /// <summary>
        /// gets object data - called by serialization
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only base data is stored; this class adds none of its own fields, so progress
            // settings and chunk state are not saved.
            base.GetObjectData(info, context);
        }
    }
}
