using System;
using System.Collections;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.Features.CacheArrayFeature
{
    /// <summary>
    /// Reads and writes one cache or TLB array, chosen by its id, on any node and core. A read takes
    /// one way: every index and bank of it, in index order with the banks of an index together.
    /// </summary>
    public class CacheArrayController : IHDTController
    {
        /// <summary>
        /// Session payload; each field is stored under its own "CAController_" key.
        /// </summary>
        [Serializable]
        internal class CacheArrayControllerData : ControllerData, System.Runtime.Serialization.ISerializable
        {
            public int m_arrayId;
            public string m_name;
            public CacheDisplayField[] m_fields;
            public int m_maxWay;
            public int m_node;
            public int m_core;
            public int m_way;
            /// <summary>
            /// The CacheData of the last read way.
            /// </summary>
            public ArrayList m_cacheData;

            public CacheArrayControllerData()
                : base() { }

            public CacheArrayControllerData(System.Runtime.Serialization.SerializationInfo info,
                        System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                m_arrayId = (int)info.GetValue("CAController_arrayId", typeof(int));
                m_name = (string)info.GetValue("CAController_name", typeof(string));
                m_fields = (CacheDisplayField[])info.GetValue("CAController_fields", typeof(CacheDisplayField[]));
                m_maxWay = (int)info.GetValue("CAController_maxWay", typeof(int));
                m_node = (int)info.GetValue("CAController_node", typeof(int));
                m_core = (int)info.GetValue("CAController_core", typeof(int));
                m_way = (int)info.GetValue("CAController_way", typeof(int));
                m_cacheData = (ArrayList)info.GetValue("CAController_cacheData", typeof(ArrayList));
            }

            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                        System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);

                info.AddValue("CAController_arrayId", m_arrayId);
                info.AddValue("CAController_name", m_name);
                info.AddValue("CAController_fields", m_fields);
                info.AddValue("CAController_maxWay", m_maxWay);
                info.AddValue("CAController_node", m_node);
                info.AddValue("CAController_core", m_core);
                info.AddValue("CAController_way", m_way);
                info.AddValue("CAController_cacheData", m_cacheData);
            }
        }


        private CacheArrayControllerData m_controllerData;
        /// <summary>
        /// Indexed [node][core]; each core has its own handle on the array.
        /// </summary>
        private CacheArray[][] m_cacheArray;


        /// <summary>
        /// The id is the array's sequence id in the platform's cache array list (CACHES).
        /// </summary>
        public CacheArrayController(int arrayId)
        {
            m_controllerData = new CacheArrayControllerData();
            m_controllerData.m_arrayId = arrayId;
            m_controllerData.m_cacheData = new ArrayList();

            Platform platform = Platform.Current;
            m_cacheArray = new CacheArray[platform.Count][];
            for (int node = 0; node < platform.Count; node++)
            {
                m_cacheArray[node] = new CacheArray[platform[node].Count];
                for (int core = 0; core < platform[node].Count; core++)
                {
                    m_cacheArray[node][core] = platform[node, core].CacheArray.CacheArrayByID(arrayId);
                }
            }

            // Name and layout are taken from node 0 core 0; all cores are assumed to share them.
            m_controllerData.m_name = m_cacheArray[0][0].Name;
            m_controllerData.m_fields = m_cacheArray[0][0].DisplayFields;
            m_controllerData.m_maxWay = m_cacheArray[0][0].MaxWay;
        }


        #region Properties

        public int[] CoresPerNode { get { return m_controllerData.m_coresPerNode; } }

        public bool ReaderMode { get { return m_controllerData.m_readerMode; } }

        public string Name { get { return m_controllerData.m_name; } }

        public CacheDisplayField[] Fields { get { return m_controllerData.m_fields; } }

        public int MaxWay { get { return m_controllerData.m_maxWay; } }

        /// <summary>
        /// Node, core and way of the last read.
        /// </summary>
        public int Node { get { return m_controllerData.m_node; } }
        public int Core { get { return m_controllerData.m_core; } }
        public int Way { get { return m_controllerData.m_way; } }

        /// <summary>
        /// CacheData of the last read way.
        /// </summary>
        public ArrayList Data { get { return m_controllerData.m_cacheData; } }

        #endregion


        /// <summary>
        /// Reads every index and bank of one way of the chosen core's array.
        /// </summary>
        public void ReadCache(int node, int core, int way)
        {
            CacheArray ca = m_cacheArray[node][core];

            m_controllerData.m_node = node;
            m_controllerData.m_core = core;
            m_controllerData.m_way = way;
            m_controllerData.m_cacheData = ca.BatchRead(way, 0, ca.MaxIndex, ca.MaxBank);
        }


        #region Write cache data back

        /// <summary>
        /// Each entry carries its own way, index and bank, so it goes back to the place it was read
        /// from.
        /// </summary>
        public void WriteChanges(int node, int core)
        {
            ArrayList writeData = DirtyData();
            m_cacheArray[node][core].BatchWrite(writeData);
            MarkWritten(writeData, true);
        }

        public void WriteAll(int node, int core)
        {
            m_cacheArray[node][core].BatchWrite(m_controllerData.m_cacheData);
            MarkWritten(m_controllerData.m_cacheData, false);
        }

        public void WriteChangesToAllCores(int node)
        {
            ArrayList writeData = DirtyData();
            foreach (CacheArray ca in m_cacheArray[node])
                ca.BatchWrite(writeData);
            MarkWritten(writeData, true);
        }

        public void WriteAllToAllCores(int node)
        {
            foreach (CacheArray ca in m_cacheArray[node])
                ca.BatchWrite(m_controllerData.m_cacheData);
            MarkWritten(m_controllerData.m_cacheData, false);
        }

        public void WriteChangesToAllNodesCores()
        {
            ArrayList writeData = DirtyData();
            foreach (CacheArray[] nodeArrays in m_cacheArray)
                foreach (CacheArray ca in nodeArrays)
                    ca.BatchWrite(writeData);
            MarkWritten(writeData, true);
        }

        public void WriteAllToAllNodesCores()
        {
            foreach (CacheArray[] nodeArrays in m_cacheArray)
                foreach (CacheArray ca in nodeArrays)
                    ca.BatchWrite(m_controllerData.m_cacheData);
            MarkWritten(m_controllerData.m_cacheData, false);
        }


        private ArrayList DirtyData()
        {
            ArrayList writeData = new ArrayList();
            foreach (CacheData cData in m_controllerData.m_cacheData)
            {
                if (cData.IsDirty)
                    writeData.Add(cData);
            }
            return writeData;
        }

        /// <summary>
        /// Marks each written entry clean, either only its changed fields or the whole entry.
        /// </summary>
        private void MarkWritten(ArrayList writeData, bool writeDirty)
        {
            foreach (CacheData cData in writeData)
            {
                if (writeDirty)
                    cData.WriteDirty();
                else
                    cData.WriteAll();
            }
        }

        #endregion


        #region IHDTController Members

        /// <summary>
        /// Saved data from the same platform is taken over with the live array handles; data from
        /// another platform is shown read-only.
        /// </summary>
        public ControllerData ControllerData
        {
            get
            {
                return m_controllerData;
            }
            set
            {
                CacheArrayControllerData savedData = value as CacheArrayControllerData;
                if (savedData != null)
                {
                    savedData.m_readerMode = !m_controllerData.Equals(savedData);
                    m_controllerData = savedData;
                }
            }
        }

        #endregion
    }
}
