using System;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Disassembly;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.CacheArrays;

using System.Collections;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Features.Disassembly
{
    /// <summary>
    /// Disassembles instruction cache lines, and optionally L2 lines, per node and core, and writes
    /// user edits back through the cache arrays.
    /// </summary>
    public class ICacheDisasmController : Features.Disassembly.DisassemblyController
    {
        private ICacheDisasmControllerData m_controllerData;

        public ICacheDisasmController()
        {
            m_instrNodesList2 = new ArrayList();
            Platform platform = Platform.Current;
            m_controllerData = new ICacheDisasmControllerData();
            // All per-core arrays are shaped [node][core] from the platform, so later indexing
            // depends on the same platform topology.
            m_controllerData.m_icd = new ICacheDisasmData[platform.Count][];
            m_icData = new CacheArray[platform.Count][];
            m_icTagA = new CacheArray[platform.Count][];
            m_l2Data = new CacheArray[platform.Count][];
            m_l2Tag = new CacheArray[platform.Count][];
            for (int node = 0; node < platform.Count; node++)
            {
                m_controllerData.m_icd[node] = new ICacheDisasmData[platform[node].Count];
                m_icData[node] = new CacheArray[platform[node].Count];
                m_icTagA[node] = new CacheArray[platform[node].Count];
                m_l2Data[node] = new CacheArray[platform[node].Count];
                m_l2Tag[node] = new CacheArray[platform[node].Count];
                for (int core = 0; core < platform[node].Count; core++)
                {
                    // The cache arrays are looked up by fixed IDs: 17 for instruction cache data,
                    // 15 for its tags, 31 for L2 data and 30 for L2 tags.
                    m_icData[node][core] = platform[node, core].CacheArray.CacheArrayByID(17);
                    m_icTagA[node][core] = platform[node, core].CacheArray.CacheArrayByID(15);
                    m_l2Data[node][core] = platform[node, core].CacheArray.CacheArrayByID(31);
                    m_l2Tag[node][core] = platform[node, core].CacheArray.CacheArrayByID(30);
                    CacheDisplayField icDataField = null;
                    CacheDisplayField l2DataField = null;
                    // Finds the "Data" display field, whose bit range is later used to pull bytes
                    // out of each line. If no field has that name, it stays null.
                    foreach (CacheDisplayField field in m_icData[node][core].DisplayFields)
                    {
                        if (field.Name == "Data")
                        {
                            icDataField = field;
                            break;
                        }
                    }
                    foreach (CacheDisplayField field in m_l2Data[node][core].DisplayFields)
                    {
                        if (field.Name == "Data")
                        {
                            l2DataField = field;
                            break;
                        }
                    }
                    m_controllerData.m_icd[node][core] = new ICacheDisasmData(icDataField, l2DataField);
                    m_controllerData.m_icd[node][core].core = platform[node, core];
                }
            }
        }

        #region ICacheDisasm specific Properties

        /// <summary>
        /// Array of number of cores per node
        /// </summary>
        public int[] CoresPerNode
        {
            get
            {
                // This comes from the saved controller data, which the constructor does not fill.
                return m_controllerData.m_coresPerNode;
            }
        }

        /// <summary>
        /// Data of the specified node and core
        /// </summary>
        /// <param name="node">Node index where the core data to be read from</param>
        /// <param name="core">Core index of the specified node</param>
        /// <returns>ArrayList of DisasmInstrData</returns>
        public ArrayList Data(int node, int core)
        {
            return m_controllerData.m_icd[node][core].DisasmInstrList;
        }

        /// <summary>
        /// Returns if the core data is diry
        /// </summary>
        /// <param name="node">Selected node containing the core</param>
        /// <param name="core">Selected core</param>
        /// <returns>Dirty status</returns>
        public bool IsDirty(int node, int core)
        {
            return m_controllerData.m_icd[node][core].IsDirty();
        }

        /// <summary>
        /// The starting address of the specified node and core
        /// </summary>
        /// <param name="node">Node index where the core data to be read from</param>
        /// <param name="core">Core index of the specified node</param>
        /// <returns>Starting physical address of the core data</returns>
        public ulong StartAddress(int node, int core)
        {
            return m_controllerData.m_icd[node][core].StartAddress;
        }

        /// <summary>
        /// Check if the specified instruction index is valid for the specified core
        /// </summary>
        /// <param name="node">Node index where the core data to be read from</param>
        /// <param name="core">Core index of the specified node</param>
        /// <param name="index">Instruction index to be checked</param>
        /// <returns>True if the specified index is valid</returns>
        protected bool IsValidInstrIndex(int node, int core, int index)
        {
            ArrayList instructions = Data(node, core);
            if (instructions != null)
            {
                // A null list counts as valid, so any index passes then.
                if (instructions.Count <= index)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region IDisasmInterface Specific Function Implementation

        /// <summary>
        /// Returns the specified node and core's CodeSize
        /// </summary>
        /// <param name="node">Node index where the core data to be read from</param>
        /// <param name="core">Core index of the specified node</param>
        /// <returns>CodeSize of the instructions</returns>
        public CODE_SIZE GetCodeSize(int node, int core)
        {
            CODE_SIZE codeSize = CODE_SIZE.INVALID;
            if (m_controllerData.m_icd[node][core].DisasmInstrList.Count > 0)
            {
                // The first instruction's code size stands for the whole core; an empty list gives
                // INVALID.
                codeSize = (m_controllerData.m_icd[node][core].DisasmInstrList[0] as InstructionNode).CodeSize;
            }
            return codeSize;
        }
        /// <summary>
        /// Set the codeSize of the data subsequent to the specified intruction index
        /// </summary>
        /// <param name="node">Selected node</param>
        /// <param name="core">Selected core</param>
        /// <param name="instrIndex">Instruction index</param>
        /// <param name="codeSize">Code size to be set</param>
        public void SetCodeSize(int node, int core, int instrIndex, CODE_SIZE codeSize)
        {
            m_controllerData.m_icd[node][core].SetCodeSize(instrIndex, codeSize);
        }
        #endregion

        #region HDTTargetEvents Members
        
        /// <summary>
        /// Target read hook; reading is done per core
        /// </summary>
        /// <returns>Always true</returns>
        public bool ReadTarget()
        {
            // Nothing is read here; reads happen in the per-core overload.
            return true;
        }

        /// <summary>
        /// Read data from the target and update the data model on success
        /// </summary>
        /// <param name="node">Node index where the core data to be read from</param>
        /// <param name="core">Core index of the specified node</param>
        /// <param name="address">Physical address of the item to be read from</param>
        /// <param name="numlines">Number of Cache lines to be read</param>
        /// <returns>Number of bytes read</returns>
        public int ReadTarget(int node, int core, ulong address, ulong numlines)
        {
            ArrayList cacheData = new ArrayList();
            // L2 is searched only when the user property is on; otherwise a line missing from the
            // instruction cache stops the read.
            bool isDisplayL2 = PropertyPage.GetBool(Functions.FeatureNames.ICacheDisassemblyForm, "Display L2Cache");
            // The tag and set index are taken from the starting address and reused for every line.
            // Each following line only increments the index, so all lines must share that tag.
            ulong tag = HDTUtilities.GetBitsValue(address, m_icTagA[node][core].GetField("Tag").StartBit, m_icTagA[node][core].GetField("Tag").EndBit);
            ulong index = HDTUtilities.GetBitsValue(address, m_icData[node][core].GetField("Index").StartBit, m_icData[node][core].GetField("Index").EndBit);
            // Bits from 0 up to the end of the Bank field give the byte offset inside the first
            // line.
            ulong offsetInLine = HDTUtilities.GetBitsValue(address, 0, m_icData[node][core].GetField("Bank").EndBit); ;
            int way = 0;
            // This loop always runs once; its breaks are used to leave the line scan early.
            while(true)
            {             
                for (ulong i = index; i < index + numlines; i++)
                {
                    // Reads each way's tag over JTAG until one has a matching tag with its valid
                    // bit set. After the loop, way equals MaxWay only if no way matched.
                    for (way = 0; way < m_icTagA[node][core].MaxWay; way++)
                    {
                        m_icTagA[node][core].Reset();
                        m_icTagA[node][core].SetFieldValue("WAY", (ulong)way);
                        m_icTagA[node][core].SetFieldValue("Index", i);
                        ArrayList batchItems = m_icTagA[node][core].ReadBatchElements;
                        BatchElement[] ret = JTagLib.Current.HDT_DoBatch(batchItems);
                        batchItems = new ArrayList(ret);
                        // The batch results must be stored back before the fields are read, or the
                        // tag compare sees stale values.
                        m_icTagA[node][core].ReadBatchElements = batchItems;
                        if (m_icTagA[node][core].GetField("Tag").Value == tag &&
                            m_icTagA[node][core].GetField("V").Value == 1)
                        {
                            break;
                        }
                    }
                    if (way < m_icTagA[node][core].MaxWay)
                    {
                        // Reads every bank of the matched line. Each CacheData becomes one 8-byte
                        // chunk in the data model.
                        ArrayList arrData = m_icData[node][core].BatchRead(way, (int)i, 1, m_icData[node][core].MaxBank);
                        foreach (CacheData data in arrData)
                        {
                            cacheData.Add(new DisassemblyCacheData(DisassemblyCacheData.CacheDataType.ICData, data));
                        }
                        continue;
                    }
                    //Check if read from L2
                    if (isDisplayL2)
                    {
                        // L2 has its own tag and index layout, so both are taken from this line's address.
                        ulong lineAddr = address - offsetInLine + (i - index) * (1UL << (int)(m_icData[node][core].GetField("Bank").EndBit + 1));
                        ulong l2Tag = HDTUtilities.GetBitsValue(lineAddr, m_l2Tag[node][core].GetField("Tag").StartBit, m_l2Tag[node][core].GetField("Tag").EndBit);
                        ulong l2Index = HDTUtilities.GetBitsValue(lineAddr, m_l2Data[node][core].GetField("Index").StartBit, m_l2Data[node][core].GetField("Index").EndBit);
                        for (way = 0; way < m_l2Tag[node][core].MaxWay; way++)
                        {
                            m_l2Tag[node][core].Reset();
                            m_l2Tag[node][core].SetFieldValue("WAY", (ulong)way);
                            m_l2Tag[node][core].SetFieldValue("Index", l2Index);
                            ArrayList batchItems = m_l2Tag[node][core].ReadBatchElements;
                            BatchElement[] ret = JTagLib.Current.HDT_DoBatch(batchItems);
                            batchItems = new ArrayList(ret);
                            m_l2Tag[node][core].ReadBatchElements = batchItems;
                            // An L2 line is valid by its state's valid bit (0x4), as L2CacheData writes it.
                            if (m_l2Tag[node][core].GetField("Tag").Value == l2Tag &&
                                (m_l2Tag[node][core].GetField("State").Value & 0x4) != 0)
                            {
                                break;
                            }
                        }
                        if (way < m_l2Tag[node][core].MaxWay)
                        {
                            ArrayList arrData = m_l2Data[node][core].BatchRead(way, (int)l2Index, 1, m_l2Data[node][core].MaxBank);
                            foreach (CacheData data in arrData)
                            {
                                cacheData.Add(new DisassemblyCacheData(DisassemblyCacheData.CacheDataType.L2Data, data));
                            }
                            continue;
                        }
                    }
                    // Reached when the line is in neither cache, so reading stops at the first
                    // miss and the lines before it are kept.
                    break;
                }
                break;
            }
            
            // The model's start is aligned down to the line start, and disassembly begins at the
            // offset. For example, address 0x1234 with offset 0x34 gives start 0x1200.
            m_controllerData.m_icd[node][core].ResetValues(address - offsetInLine, offsetInLine, cacheData,
                                CODE_SIZE.INVALID, VALUE_STATUS.REFRESHED);
            // Each chunk holds 8 bytes, so this is the chunk count divided by 8, rounded up. It is
            // not the byte count, despite the doc comment.
            return (cacheData.Count + 7) / 8;
        }       

        //to write to target
        /// <summary>
        /// Writes data to the target 
        /// </summary>
        /// <returns>True on Success</returns>
        public bool WriteTarget(int node, int core)
        {
            bool ret = false;
            // Nothing is written unless the debug-ready signal is asserted on all cores.
            if (JTagOperation.IsDBReadyAssertedAll())
            {
                ArrayList icDataList = new ArrayList();
                ArrayList l2DataList = new ArrayList();
                // Getting this value also merges the edited bytes back into each chunk's raw cache
                // data.
                ArrayList dirtyData = m_controllerData.m_icd[node][core].DirtyCacheData;
                foreach (DisassemblyCacheData data in dirtyData)
                {
                    if (data.DataType == DisassemblyCacheData.CacheDataType.ICData)
                    {
                        icDataList.Add(data.CacheData);
                    }
                    else if (data.DataType == DisassemblyCacheData.CacheDataType.L2Data)
                    {
                        l2DataList.Add(data.CacheData);
                    }
                }
                if (icDataList.Count > 0)
                {
                    m_icData[node][core].BatchWrite(icDataList);
                }
                if (l2DataList.Count > 0)
                {
                    m_l2Data[node][core].BatchWrite(l2DataList);
                }
                // Moves the user-edited bytes to WRITTEN so they no longer count as dirty. This
                // runs even if a batch write did not take effect.
                m_controllerData.m_icd[node][core].WriteTarget();
                ret = true;
            }
            return ret;
            
        }
        #endregion

        /// <summary>
        /// Property for current state of Controller
        /// </summary>
        public override bool ReaderMode
        {
            get { return m_controllerData.m_readerMode; }
        }

        /// <summary>
        /// Hides the base property; code using the base type still reaches the base get and set.
        /// </summary>
        public new ControllerData ControllerData
        {
            get
            {
                return m_controllerData;
            }
            set
            {
                if (value is ICacheDisasmControllerData)
                {
                    bool isNew = false;
                    // Reader mode is set only when the incoming object is a different one from the
                    // current data.
                    if (!m_controllerData.Equals(value))
                    {
                        isNew = true;
                    }
                    m_controllerData = value as ICacheDisasmControllerData;
                    m_controllerData.m_readerMode = isNew;
                    // Loops over m_coresPerNode, so the loaded data must have it filled in to
                    // match m_icd.
                    for (int node = 0; node < m_controllerData.m_coresPerNode.Length; node++)
                    {
                        for (int core = 0; core < m_controllerData.m_coresPerNode[node]; core++)
                        {
                            // Every restored byte is marked DIRTY, so after a load the whole
                            // line counts as dirty and is written back on the next write.
                            m_controllerData.m_icd[node][core].ResetValues(VALUE_STATUS.DIRTY);
                        }
                    }
                }
                else
                {
                    Logger.log.Error("ICacheDisassembly Load Error");
                }
            }
        }

        private CacheArray[][] m_icData;
        private CacheArray[][] m_icTagA;
        private CacheArray[][] m_l2Data;
        private CacheArray[][] m_l2Tag;

        [Serializable]
        public class ICacheDisasmControllerData : ControllerData, ISerializable
        {
            internal ICacheDisasmData[][] m_icd;
            public ICacheDisasmControllerData()
            {

            }

            public ICacheDisasmControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                // Only the disassembly data is restored here, and reader mode is always cleared.
                // The per-core cache arrays still come from the current platform.
                m_icd = info.GetValue("Controller_disasmData", typeof(ICacheDisasmData[][]))
                        as ICacheDisasmData[][];
                m_readerMode = false;
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("Controller_disasmData", m_icd);
            }
        }
    }    
}
