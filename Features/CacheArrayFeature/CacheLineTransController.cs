/*
 * Reads and writes cache lines of hardware cache arrays through JTAG batches for each node and
 * core of the current platform, and keeps the results in a serializable data object.
 * InitializeController must run first. It resolves one CacheArray per node, core and requested
 * cache ID, creates empty result lists, and copies display metadata from node 0, core 0. ReadCache
 * and the Write methods put their target node, core and lists in fields, then run a work delegate
 * through a SmartProgressController or a plain loop. In each work unit, OverallCompletedWork picks
 * the array. The ControllerData property lets saved data replace or refill the current state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.Features.CacheArrayFeature
{
    public class CacheLineTransController : IHDTController
    {
        /// <summary>
        /// Holds everything that is saved or restored for the controller. The CacheArray handles
        /// stay in the controller and are rebuilt by InitializeController.
        /// </summary>
        [Serializable]
        internal class CacheLineTransControllerData : ControllerData, System.Runtime.Serialization.ISerializable
        {
            public ArrayList m_cacheIds;
            /// <summary>
            /// Indexed by node, then core, then array position. Each list holds what the last
            /// ReadCache produced for that array: CacheData objects or raw BatchRead results.
            /// ReadCache clears these lists for its node and core before reading.
            /// </summary>
            public ArrayList[][][] m_cacheData;
            /// <summary>
            /// Display metadata for each array, indexed by position in m_cacheIds and copied from
            /// node 0, core 0.
            /// </summary>
            public CacheDisplayField[][] m_cacheFields;
            public int[] m_indexChange;
            public string[] m_cacheNames;
            public int m_dataSize;
            /// <summary>
            /// Position in m_cacheIds of the cache data array (ID 4, 17 or 31). It stays 0 if none
            /// of those IDs was requested.
            /// </summary>
            public int m_cacheDataIndex;
            /// <summary>
            /// For each array, this is the way count when MaxWay is above 1, otherwise MaxIndex.
            /// </summary>
            public int[] m_rowCounts;

            public CacheLineTransControllerData()
                : base() { }

            /// <summary>
            /// Deserialization constructor. The key strings must match the ones GetObjectData
            /// writes, or GetValue cannot find them.
            /// </summary>
            public CacheLineTransControllerData(System.Runtime.Serialization.SerializationInfo info,
                        System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                m_cacheIds = (ArrayList)info.GetValue("CLTController_cacheIds", typeof(ArrayList));
                m_cacheData = (ArrayList[][][])info.GetValue("CLTController_cacheData", typeof(ArrayList[][][]));
                m_cacheFields = (CacheDisplayField[][])info.GetValue("CLTController_cacheFields",
                                    typeof(CacheDisplayField[][]));
                m_indexChange = (int[])info.GetValue("CLTController_indexChange", typeof(int[]));
                m_cacheNames = (string[])info.GetValue("CLTController_cacheNames", typeof(string[]));
                m_dataSize = (int)info.GetValue("CLTController_dataSize", typeof(int));
                m_cacheDataIndex = (int)info.GetValue("CLTController_cacheDataIndex", typeof(int));
                m_rowCounts = (int[])info.GetValue("CLTController_rowCounts", typeof(int[]));
            }

            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                        System.Runtime.Serialization.StreamingContext context)
            {
                // Base data is added first, so the deserialization constructor's base call finds
                // its own entries.
                base.GetObjectData(info, context);

                info.AddValue("CLTController_cacheIds", m_cacheIds);
                info.AddValue("CLTController_cacheData", m_cacheData);
                info.AddValue("CLTController_cacheFields", m_cacheFields);
                info.AddValue("CLTController_indexChange", m_indexChange);
                info.AddValue("CLTController_cacheNames", m_cacheNames);
                info.AddValue("CLTController_dataSize", m_dataSize);
                info.AddValue("CLTController_cacheDataIndex", m_cacheDataIndex);
                info.AddValue("CLTController_rowCounts", m_rowCounts);
            }
        }
        

        private CacheLineTransControllerData m_controllerData;
        /// <summary>
        /// Hardware handles indexed by node, then core, then array position, resolved from the
        /// platform. They are not serialized.
        /// </summary>
        private CacheArray[][][] m_cacheArray;

        private bool m_useSPB;

        /// <summary>
        /// Target of the current read or write. The work delegates receive only ProgressEventArgs,
        /// so ReadCache and WriteCacheData store node, core and address here. WriteCacheDelegate
        /// advances m_node and m_core as it goes.
        /// </summary>
        private int m_node;
        private int m_core;
        private ulong m_address;

        /// <summary>
        /// The lists being written, and whether each written CacheData gets WriteDirty or WriteAll.
        /// WriteCacheData sets both for WriteCacheDelegate.
        /// </summary>
        private ArrayList[] m_writeData;
        private bool m_writeDirty;


        public CacheLineTransController()
        {
            m_useSPB = false;
        }


        /// <summary>
        /// Must be called before any other member, because every property and method reads
        /// m_controllerData or m_cacheArray built here. Each element of cacheIds is unboxed as int.
        /// </summary>
        protected internal void InitializeController(ArrayList cacheIds)
        {
            m_controllerData = new CacheLineTransControllerData();

            m_controllerData.m_cacheIds = cacheIds;

            // Retrieving register array
            Platform platform = Platform.Current;
            m_cacheArray = new CacheArray[platform.Count][][];

            // Overview data
            m_controllerData.m_cacheData = new ArrayList[platform.Count][][];
            for (int node = 0; node < platform.Count; node++)
            {
                m_cacheArray[node] = new CacheArray[platform[node].Count][];

                m_controllerData.m_cacheData[node] = new ArrayList[platform[node].Count][];
                for (int core = 0; core < platform[node].Count; core++)
                {
                    m_cacheArray[node][core] = new CacheArray[cacheIds.Count];

                    m_controllerData.m_cacheData[node][core] = new ArrayList[cacheIds.Count];
                    for (int cacheDex = 0; cacheDex < cacheIds.Count; cacheDex++)
                    {
                        // Each core gets its own handle for the same ID, so later reads and writes
                        // reach that core's hardware.
                        m_cacheArray[node][core][cacheDex] =
                            platform[node, core].CacheArray.CacheArrayByID((int)cacheIds[cacheDex]);

                        // Find L1/L2 controller index and store for later
                        if ((int)cacheIds[cacheDex] == 4
                            || (int)cacheIds[cacheDex] == 17
                            || (int)cacheIds[cacheDex] == 31)
                        {
                            // IDs 4, 17 and 31 are the data arrays the subclasses request
                            // (DCacheData, ICacheData and L2CacheData). If more than one is
                            // present, the last one's position and DataSize are kept.
                            m_controllerData.m_cacheDataIndex = cacheDex;
                            m_controllerData.m_dataSize =
                                m_cacheArray[node][core][cacheDex].DataSize;
                        }

                        m_controllerData.m_cacheData[node][core][cacheDex] =
                            new ArrayList();
                    }
                }
            }

            // Field details for each L1/L2
            m_controllerData.m_cacheFields = new CacheDisplayField[cacheIds.Count][];
            m_controllerData.m_indexChange = new int[cacheIds.Count];
            m_controllerData.m_cacheNames = new string[cacheIds.Count];
            m_controllerData.m_rowCounts = new int[cacheIds.Count];
            // Metadata comes only from node 0, core 0 and is shared by every node and core. The
            // bound equals cacheIds.Count.
            for (int cacheDex = 0; cacheDex < m_cacheArray[0][0].Length; cacheDex++)
            {
                m_controllerData.m_cacheFields[cacheDex] = m_cacheArray[0][0][cacheDex].DisplayFields;
                m_controllerData.m_indexChange[cacheDex] = m_cacheArray[0][0][cacheDex].IndexChange;
                m_controllerData.m_cacheNames[cacheDex] = m_cacheArray[0][0][cacheDex].Name;

                // Example: MaxWay 4 gives 4 rows, while MaxWay 1 with MaxIndex 64 gives 64 rows.
                if (m_cacheArray[0][0][cacheDex].MaxWay > 1)
                {
                    m_controllerData.m_rowCounts[cacheDex] =
                        m_cacheArray[0][0][cacheDex].MaxWay;
                }
                else
                {
                    m_controllerData.m_rowCounts[cacheDex] =
                        m_cacheArray[0][0][cacheDex].MaxIndex;
                }
            }
        }


        #region Properties (CacheLineTransController)

        /// <summary>
        /// Backed by the base ControllerData. WriteCacheDelegate and the all-cores writes rely on
        /// it to know where one node ends.
        /// </summary>
        public int[] CoresPerNode { get { return m_controllerData.m_coresPerNode; } }

        /// <summary>
        /// Write-only switch between a SmartProgressController and a plain loop for reads and
        /// writes. It is false after construction.
        /// </summary>
        public bool UseSPB
        {
            set { m_useSPB = value; }
        }

        /// <summary>
        /// The ControllerData setter sets this true when it adopts saved data that did not match
        /// the current data.
        /// </summary>
        public bool ReaderMode { get { return m_controllerData.m_readerMode; } }

        #endregion


        #region Properties (Fields, IndexChange, DataSize, CacheNames, UseLinearAddress & RowCount)

        public CacheDisplayField[][] Fields { get { return m_controllerData.m_cacheFields; } }
        public int[] IndexChange { get { return m_controllerData.m_indexChange; } }

        public int CacheDataIndex { get { return m_controllerData.m_cacheDataIndex; } }
        public int DataSize { get { return m_controllerData.m_dataSize; } }

        public string[] CacheNames { get { return m_controllerData.m_cacheNames; } }

        /// <summary>
        /// False only when the array at CacheDataIndex for that node and core has ID 31, the L2
        /// data array.
        /// </summary>
        public bool UseLinearAddress(int node, int core)
        {
            return !(m_cacheArray[node][core][m_controllerData.m_cacheDataIndex].ID == 31);
        }

        public int[] RowCount { get { return m_controllerData.m_rowCounts; } }

        #endregion


        /// <summary>
        /// Returns the stored list itself, not a copy. Changes a caller makes to its elements are
        /// what the Write methods later find.
        /// </summary>
        public ArrayList Data(int node, int core, int cacheIndex)
        {
            return m_controllerData.m_cacheData[node][core][cacheIndex];
        }


        #region CacheLine reading (Read)

        /// <summary>
        /// Reads every array of one node and core for the cache line selected by address. Results
        /// go into Data(node, core, i).
        /// </summary>
        public void ReadCache(int node, int core, ulong address)
        {
            m_node = node;
            m_core = core;
            m_address = address;

            // Clear stored data, because calculate cacheline to read can be different
            foreach (ArrayList dataList in m_controllerData.m_cacheData[node][core])
                dataList.Clear();

            // Both branches give ReadCacheDelegate one work unit per array, with
            // OverallCompletedWork as the array position.
            if (m_useSPB)
            {
                SmartProgressController spc = new SmartProgressController(
                    m_cacheArray[node][core].Length,
                    1,
                    new WorkDelegate(ReadCacheDelegate),
                    null);
                spc.StartProgress();
            }
            else
            {
                ProgressEventArgs e = new ProgressEventArgs(
                    m_cacheArray[node][core].Length);
                for (int cacheDex = 0; cacheDex < m_cacheArray[node][core].Length; cacheDex++)
                {
                    e.OverallCompletedWork = cacheDex;
                    ReadCacheDelegate(e);
                }
            }
        }


        /// <summary>
        /// Reads the one array picked by OverallCompletedWork. It does nothing once the work is
        /// cancelled or done.
        /// </summary>
        private void ReadCacheDelegate(ProgressEventArgs e)
        {
            if (!e.WorkIsCancelled && !e.WorkIsDone)
            {
                int cacheDex = e.OverallCompletedWork;

                // For simplicity
                CacheArray ca = m_cacheArray[m_node][m_core][cacheDex];

                // Get Lx base address
                RegisterField field = ca.GetField("Index");
                // The set index is the bits of m_address between the Index field's start and end
                // bits. Every way is then read at that one index.
                ulong index = HDTUtilities.GetBitsValue(m_address,
                    field.StartBit,
                    field.EndBit);

                // Make sure we are selecting the way
                ca.Reset();

                // There are three read paths. With no WAY field, the whole array is read index by
                // index. A banked array reads every bank at the index for each way. Otherwise the
                // line is built from batch elements for each way and read in one JTAG batch.
                if (ca.GetField("WAY") == null)
                {
                    // Just read the entire array if there is no way
                    m_controllerData.m_cacheData[m_node][m_core][cacheDex].AddRange(
                        ca.BatchRead(0, 0, ca.MaxIndex, 1)
                    );
                }
                else
                {
                    if (ca.MaxBank > 1)
                    {
                        // Each BatchRead covers one index at this way across MaxBank banks.
                        // Results are appended way by way.
                        for (int way = 0; way < ca.MaxWay; way++)
                        {
                            // Only read ways
                            m_controllerData.m_cacheData[m_node][m_core][cacheDex].AddRange(
                                ca.BatchRead(way, (int)index, 1, ca.MaxBank)
                            );
                        }
                    }
                    else
                    {
                        // Read element of Cacheline for an index for all ways

                        // get the first element of the a Cacheline
                        ArrayList readElements = new ArrayList();
                        // Index is set once and only WAY changes in the loop. The elements
                        // ReadBatchElements yields for each way are appended in way order.
                        ca.SetFieldValue("Index", index);

                        // read all the elements from the Cacheline
                        for (int way = 0; way < ca.MaxWay; way++)
                        {
                            ca.SetFieldValue("WAY", (ulong)way);
                            readElements.AddRange(ca.ReadBatchElements);
                        }

                        // This should read the whole array and I need to split into a cacheline
                        JL_CONFIG origConfig = new JL_CONFIG();
                        // On a node with a slave, the current JTAG configuration is saved before
                        // switching to the gold setting for the actual read.
                        if (Platform.Current[m_node].HasSlave)
                        {
                            origConfig = JTagLib.Current.GetSherlockValue();
                            JTagLib.Current.SetSherlockGold();
                        }

                        BatchElement[] readResults = JTagLib.Current.HDT_DoBatch(readElements);

                        // Check for tri-state bits
                        ArrayList triStateElements = new ArrayList();
                        
                        // Tri-state check: the read results are run again under the test setting,
                        // and the saved configuration is restored. Each read value is then XORed
                        // with its test value, so set bits mark positions that differed between
                        // the two runs.
                        if (Platform.Current[m_node].HasSlave)
                        {
                            JTagLib.Current.SetSherlockTest();

                            ArrayList modTestElements = new ArrayList(readResults);
                            BatchElement[] testResults = JTagLib.Current.HDT_DoBatch(modTestElements);
                            JTagLib.Current.SetSherlockValue(origConfig);

                            for (int elementIndex = 0; elementIndex < readElements.Count; elementIndex++)
                            {
                                if (modTestElements.Count > elementIndex)
                                {
                                    BatchElement tribit = new BatchElement();
                                    tribit.Value = readResults[elementIndex].Value
                                        ^ testResults[elementIndex].Value;
                                    triStateElements.Add(tribit);
                                }
                                else
                                {
                                    // Positions without a test result get an empty BatchElement,
                                    // so triStateElements stays aligned with readElements.
                                    triStateElements.Add(new BatchElement());
                                }
                            }
                        }

                        readElements = new ArrayList(readResults);

                        // Splits the results into cache lines of BatchElementCount elements each.
                        // Example: MaxWay 2 with 4 elements per way gives 8 results, and batches
                        // starting at 0 and 4 make two CacheData.
                        for (int batch = 0; batch < readElements.Count; )
                        {
                            // GetRange throws if fewer than BatchElementCount elements remain at
                            // the end.
                            ca.ReadBatchElements = readElements.GetRange(batch,
                                ca.BatchElementCount);

                            CacheData cData = new CacheData(ca.HexValue, ca.ValueSizeInBits);

                            // True only on slave nodes. Elsewhere triStateElements is empty, so no
                            // XOR data is attached.
                            if (triStateElements.Count == readElements.Count)
                            {
                                ca.ReadBatchElements = triStateElements.GetRange(
                                    batch, ca.BatchElementCount);
                                
                                cData.SetXORData(ca.HexValue);
                            }

                            m_controllerData.m_cacheData[m_node][m_core][cacheDex].Add(cData);

                            batch += ca.BatchElementCount;
                        }
                    }
                }
            }
        }

        #endregion


        #region Write cache data back

        /// <summary>
        /// Writes back only CacheData whose IsDirty is set, to the same node and core. Arrays with
        /// no dirty entries get an empty list but still take a work unit.
        /// </summary>
        public void WriteChanges(int node, int core)
        {
            // Grab only CacheData that are dirty
            ArrayList[] writeData = new ArrayList[m_controllerData.m_cacheData[node][core].Length];
            for (int eachCacheData = 0;
                eachCacheData < m_controllerData.m_cacheData[node][core].Length;
                eachCacheData++)
            {
                writeData[eachCacheData] = new ArrayList();
                foreach (CacheData cData in m_controllerData.m_cacheData[node][core][eachCacheData])
                {
                    if (cData.IsDirty)
                        writeData[eachCacheData].Add(cData);
                }
            }

            // With one core, there is one work unit per array. writeDirty true makes each written
            // item call WriteDirty.
            WriteCacheData(node, core, writeData, 1, true);
        }

        /// <summary>
        /// Writes every stored CacheData of every array back to the node and core it was read from.
        /// </summary>
        public void WriteAll(int node, int core)
        {
            WriteCacheData(node, core, m_controllerData.m_cacheData[node][core], 1, false);
        }

        /// <summary>
        /// Copies the dirty lines read from this node and core into every core of the same node.
        /// </summary>
        public void WriteChangesToAllCores(int node, int core)
        {
            // Grab only CacheData that are dirty
            ArrayList[] writeData = new ArrayList[m_controllerData.m_cacheData[node][core].Length];
            for (int eachCacheData = 0;
                eachCacheData < m_controllerData.m_cacheData[node][core].Length;
                eachCacheData++)
            {
                writeData[eachCacheData] = new ArrayList();
                foreach (CacheData cData in m_controllerData.m_cacheData[node][core][eachCacheData])
                {
                    if (cData.IsDirty)
                        writeData[eachCacheData].Add(cData);
                }
            }

            // Writes to every core of the node starting at core 0.
            WriteCacheData(node, 0, writeData, CoresPerNode[node], true);
        }

        public void WriteAllToAllCores(int node, int core)
        {
            WriteCacheData(node, 0, m_controllerData.m_cacheData[node][core],
                CoresPerNode[node], false);
        }

        /// <summary>
        /// Dirty lines from one node and core go to every core of every node, starting at node 0,
        /// core 0. The core count is the sum of CoresPerNode.
        /// </summary>
        public void WriteChangesToAllNodesCores(int node, int core)
        {
            // Grab only CacheData that are dirty
            ArrayList[] writeData = new ArrayList[m_controllerData.m_cacheData[node][core].Length];
            for (int eachCacheData = 0;
                eachCacheData < m_controllerData.m_cacheData[node][core].Length;
                eachCacheData++)
            {
                writeData[eachCacheData] = new ArrayList();
                foreach (CacheData cData in m_controllerData.m_cacheData[node][core][eachCacheData])
                {
                    if (cData.IsDirty)
                        writeData[eachCacheData].Add(cData);
                }
            }

            int totalCores = 0;
            foreach (int coreCount in CoresPerNode)
                totalCores += coreCount;

            WriteCacheData(0, 0, writeData, totalCores, true);
        }

        /// <summary>
        /// Writes every stored line of one node and core to all cores of all nodes, walking from
        /// node 0, core 0.
        /// </summary>
        public void WriteAllToAllNodesCores(int node, int core)
        {
            int totalCores = 0;
            foreach (int coreCount in CoresPerNode)
                totalCores += coreCount;

            WriteCacheData(0, 0, m_controllerData.m_cacheData[node][core],
                totalCores, false);
        }


        /// <summary>
        /// Stores the targets in fields for WriteCacheDelegate, then runs one work unit per array
        /// per core. Example: 3 arrays and 2 cores give 6 units.
        /// </summary>
        private void WriteCacheData(int node, int core, ArrayList[] cacheData,
            int totalCores, bool writeDirty)
        {
            m_node = node;
            m_core = core;
            m_writeDirty = writeDirty;
            m_writeData = cacheData;

            int totalWork = m_writeData.Length * totalCores;

            if (m_useSPB)
            {
                SmartProgressController spc = new SmartProgressController(
                    totalWork,
                    1,
                    new WorkDelegate(WriteCacheDelegate),
                    null);
                spc.StartProgress();
            }
            else
            {
                ProgressEventArgs e = new ProgressEventArgs(totalWork);
                for (int cacheDex = 0; cacheDex < totalWork; cacheDex++)
                {
                    e.OverallCompletedWork = cacheDex;
                    WriteCacheDelegate(e);
                }
            }
        }


        /// <summary>
        /// Work unit n writes list n modulo the array count to that array on the current m_node and
        /// m_core. It then calls WriteDirty or WriteAll on each written item.
        /// </summary>
        private void WriteCacheDelegate(ProgressEventArgs e)
        {
            if (!e.WorkIsCancelled && !e.WorkIsDone)
            {
                m_cacheArray[m_node][m_core][e.OverallCompletedWork % m_writeData.Length].BatchWrite(
                    m_writeData[e.OverallCompletedWork % m_writeData.Length]
                );

                foreach (CacheData eachCData in m_writeData[e.OverallCompletedWork % m_writeData.Length])
                {
                    if (m_writeDirty)
                        eachCData.WriteDirty();
                    else
                        eachCData.WriteAll();
                }

                // After the last array of a core, moves to the next core, and wraps to core 0 of
                // the next node after core CoresPerNode[m_node]-1. Example: with 2 arrays and 2
                // cores per node, starting at node 0, core 0, units 1 and 3 advance and end at
                // node 1, core 0.
                if (m_writeData.Length == e.OverallCompletedWork % m_writeData.Length + 1)
                {
                    if (m_core == CoresPerNode[m_node] - 1)
                    {
                        m_node++;
                        m_core = 0;
                    }
                    else
                    {
                        m_core++;
                    }
                }
            }
        }

        #endregion


        #region IHDTController Members

        /// <summary>
        /// The setter accepts only CacheLineTransControllerData. Any other value prints ERROR to
        /// the console and keeps the current data.
        /// </summary>
        public ControllerData ControllerData
        {
            get
            {
                return m_controllerData;
            }
            set
            {
                if (value is CacheLineTransControllerData)
                {
                    CacheLineTransControllerData savedData =
                        value as CacheLineTransControllerData;

                    // When Equals reports a match, the controller is rebuilt from the saved cache
                    // IDs and keeps the saved read results against live hardware handles, with
                    // reader mode off.
                    if (m_controllerData.Equals(savedData))
                    {
                        InitializeController(savedData.m_cacheIds);
                        m_controllerData.m_cacheData = savedData.m_cacheData;

                        m_controllerData.m_readerMode = false;
                    }
                    else
                    {
                        // Otherwise the saved data replaces the current data as it is,
                        // m_cacheArray is left unchanged, and reader mode is turned on.
                        m_controllerData = savedData;
                        m_controllerData.m_readerMode = true;
                    }
                }
                else
                {
                    System.Console.WriteLine("ERROR");
                }
            }
        }

        #endregion
    }
}
