using System;
using System.Collections;
using System.Windows.Forms;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.CacheArrays;

namespace LANLETRA.HDT.HDTLib.Caches{

	/// <summary>
	/// Writes a block of data into the L1 data cache of a node and core, one 64-byte line at a
	/// time, as L2CacheData writes the L2: the data banks into array 4 (DCacheData) and the tag
	/// into array 1 (DCacheTagA), the pair the cache readers look a line up in.
	/// </summary>
	public class DCacheData : L2CacheData{

		// Further line attributes of a diagnostic load. Each goes into the tag field of the same
		// name when the tag array defines one.
		private bool m_writeBack = false;
		private bool m_smc = false;
		private bool m_writeBackL2 = false;

		#region Ctor
		internal DCacheData(byte[] data, ulong physAddr, int node, int core)
			: this(data, physAddr, node, core, CACHES.DCacheDataArray, CACHES.DCacheTagAArray){
		}

		/// <summary>
		/// Writes into another pair of data and tag arrays laid out like the DCache's (ICacheData).
		/// </summary>
		internal DCacheData(byte[] data, ulong physAddr, int node, int core, int dataArray, int tagArray)
			: base(data, physAddr, node, core, dataArray, tagArray){
			// One way holds MaxIndex lines of 64 bytes.
			m_waySize = (ulong)m_caData.MaxIndex * 64;
		}
		#endregion

		/// <summary>
		/// A line is valid by its V bit (the ICache tags have no state).
		/// </summary>
		protected override bool LineValid(){
			return m_caTag.GetField("V").Value == 1;
		}

		/// <summary>
		/// The line is marked valid by V as well as by its state.
		/// </summary>
		protected override void SetTagAttributes(){
			m_caTag.SetFieldValue("V",(ulong)1);
			if(m_writeBack){
				m_caTag.SetFieldValue("WB",(ulong)(0x1));
			}
			if(m_smc){
				m_caTag.SetFieldValue("SMC",(ulong)(0x1));
			}
			if(m_writeBackL2){
				m_caTag.SetFieldValue("WBL2",(ulong)(0x1));
			}
		}

		#region Write
		/// <summary>
		/// Writes the data with the line attributes of a diagnostic load. w has no field of its
		/// own here: "W" is the write strobe of the array address register.
		/// </summary>
		public static int WriteBlockExtra(byte[] data, ulong physAddr, int node, int core, bool bestfit,
			bool writeBack, bool sharedState, bool dirtyBit, bool w, bool smc, bool writeBackL2)
		{
			DCacheData dCacheData = new DCacheData(data, physAddr, node, core);
			dCacheData.m_bestFit = bestfit;
			dCacheData.m_writeBack = writeBack;
			dCacheData.m_sharedState = sharedState;
			dCacheData.m_dirtyBit = dirtyBit;
			dCacheData.m_smc = smc;
			dCacheData.m_writeBackL2 = writeBackL2;
			return dCacheData.Write("Loading DCache...");
		}

		/// <summary>
		/// Writes the data as valid lines; bestfit picks for each line the way that already holds
		/// it or a free one, otherwise ways follow the address.
		/// </summary>
		public static int WriteBlock(byte[] data, ulong physAddr, int node, int core, bool bestfit){
			DCacheData dCacheData = new DCacheData(data, physAddr, node, core);
			dCacheData.m_bestFit = bestfit;
			return dCacheData.Write("Loading DCache...");
		}
		#endregion
	}
}
