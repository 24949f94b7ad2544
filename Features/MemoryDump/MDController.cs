/*
 * Keeps one memory object for each core of each node on the current platform, and moves the memory
 * dump's buffer in and out of saved form data. The constructor fills that per-node, per-core
 * table. ControllerData wraps the base controller's m_memObj2 in an MDControllerData for saving.
 * When ControllerData is set, it rebuilds m_memObj2 either from that saved object or from an older
 * per-core list. MDControllerData serializes only the memory object, and its deserializing
 * constructor falls back to reading that key when the list key is absent.
 */
using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;

namespace LANLETRA.HDT.Features.MemoryDump
{
	/// <summary>
	/// Controller for the memory dump feature.
	/// </summary>
	[Serializable]
	public class MDController : MemoryGUIController, IHDTController, IDisposable
	{
		//-------------------------------------Constants----------------------------
        public const String ALL_FILTER = ".mdaf";
        public const String BUFFER_ONLY_FILTER = ".mdbo";
        public const String PERL_FILTER = ".pl";
		protected SPBMemDisasmObj[][] m_memObjsList;

		/// <summary>
		/// The table has one row per node and, in each row, one entry per core; for example, 2
		/// nodes of 4 cores give two arrays of 4 objects. Each entry is bound to its core and has
		/// UseSPB turned on.
		/// </summary>
		public MDController()
		{
			m_memObjsList = new SPBMemDisasmObj[Platform.Current.Count][];
			for(int n = 0; n < Platform.Current.Count; n++)
			{
				m_memObjsList[n] = new SPBMemDisasmObj[Platform.Current[n].Count];
				for(int c = 0; c < Platform.Current[n].Count; c++)
				{
					m_memObjsList[n][c] = new SPBMemDisasmObj();
					m_memObjsList[n][c].core = Platform.Current[n][c];
					m_memObjsList[n][c].UseSPB = true;
				}
			}
		}

		//Indicators that the data were loaded from a "Memory File"

        private bool m_readerMode = false;
        public Boolean ReaderMode
        {
            get 
            {
                return m_readerMode;
            }
        }

		//------------------------------Private Members-----------------------------
		#region Private Members
		public override void SetNodeCore(int nNode, int nCore)
		{
			base.SetNodeCore (nNode, nCore);
		}

        public Node GetNode(int nNode)
        {
            return Platform.Current[nNode];
        }

        /// <summary>
        /// The cast keeps the number, so the core's code size maps to whichever DataDisplayType
        /// member has the same numeric value.
        /// </summary>
        public DataDisplayType DefaultDisplaySize
        {
            get
            {
                return (DataDisplayType)m_core.OpMode.CodeSize;
            }
        }

        /// <summary>
        /// Every address type and address gives true, so a caller asking this always refreshes.
        /// </summary>
        public bool IsRefreshRequired(ADDRESS_TYPE addrType, ulong addr)
        {
            return true;
        }

        public virtual ControllerData ControllerData
        {
            get 
            {
                // A new wrapper is built on each get, holding the current m_memObj2 and no
                // per-core list.
                MDControllerData mdControllerData = new MDControllerData();
                mdControllerData.MemoryObject = m_memObj2;
                return mdControllerData;
            }
            set
            {
                // A null value or another ControllerData type fails this test and leaves m_memObj2
                // unchanged.
                if (value is MDControllerData)
                {
                    MDControllerData data = value as MDControllerData;
                    if (data.m_memObjsList != null)
                    {
                        // Only the first node's first core is read from the older list; the other
                        // entries are ignored. Its cached bytes become a new buffer whose input
                        // size equals the byte count, so 256 cached bytes give NumBytes 256.
                        SPBMemDisasmObj savedMemObj = data.m_memObjsList[0][0]; // we are using MemAddr, MemSize only
                        byte[] memCache = (byte[])savedMemObj.GetMemBytes().ToArray(typeof(byte));
                        MemoryInputs memoryInputs = new MemoryInputs();
                        memoryInputs.NumBytes = (uint)memCache.Length;
                        m_memObj2 = new MemoryAccess(memoryInputs, memCache);
                    }
                    else
                        m_memObj2 = data.MemoryObject;
                }
            }
           
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
		#endregion

        #region Serialization
		/// <summary>
		/// MemDump controller data used for save/load.
		/// </summary>
		[Serializable]
		public class MDControllerData : ControllerData, ISerializable
		{
            public MemoryAccess MemoryObject;
            public SPBMemDisasmObj[][] m_memObjsList;
            
            //Default ctor
            public MDControllerData():base()
            {
            }
			/// <summary>
			/// Constructor required for ISerializable.
			/// </summary>
			/// <param name="info"></param>
			/// <param name="context"></param>
			public MDControllerData(SerializationInfo info, StreamingContext context)
			{
                // This class's GetObjectData never adds "m_memObjsList", so GetValue throws for
                // such data and the catch reads the memory object instead; only data that carries
                // the list key takes the list path.
                m_memObjsList = null;
                try
                {
                    m_memObjsList = info.GetValue("m_memObjsList", typeof(SPBMemDisasmObj[][])) as SPBMemDisasmObj[][];
                }
                catch (Exception )
                {
                    MemoryObject = (MemoryAccess)info.GetValue("MDController_MemoryObject", typeof(MemoryAccess));
                }
			}

			/// <summary>
			/// This must be serialized per our property page behavior.
			/// </summary>
			/// <param name="info"></param>
			/// <param name="context"></param>
			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
                // Only the memory object is written, so a reload of this data always goes through
                // the fallback in the deserializing constructor.
                info.AddValue("MDController_MemoryObject", MemoryObject);
			}

			public override bool Equals(ControllerData cData)
			{				
				//Return true to avoid refreshing. Refreshing causes regrabbing of memory from targets which
				//can look cluttered and suggests a form refresh is happening
				return true;
			}
		}
        #endregion
    }
}
