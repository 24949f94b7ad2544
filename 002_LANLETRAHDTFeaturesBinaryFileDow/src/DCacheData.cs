using System;
using System.Collections;
using System.Windows.Forms;

using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.CacheArrays;

namespace LANLETRA.HDT.HDTLib.Caches{

	/// <summary>
	/// Writes a block of data into the L1 data cache of a node and core, one 64-byte line at a
	/// time: the data banks into array 4 (DCacheData) and the tag into array 1 (DCacheTagA), the
	/// pair the cache readers look a line up in.
	/// </summary>
	public class DCacheData{

		private ulong m_physAddr;
		private ulong m_startAddr;
		private ArrayList m_data;
		private int m_dataIndex;
		private ulong m_way;

		internal CacheArray m_caData;
		internal CacheArray m_caTag;
		private RegisterField m_indexField;
		private RegisterField m_tagField;
		private int m_bytesWritten;
		internal bool m_bestFit;
		private string m_title;

		int node = 0;
		int core = 0;
		private bool m_sharedState = false;
		private bool m_dirtyBit = false;
		// Further line attributes of a diagnostic load. Each goes into the tag field of the same
		// name when the tag array defines one.
		private bool m_writeBack = false;
		private bool m_smc = false;
		private bool m_writeBackL2 = false;

		#region Ctor
		internal DCacheData(byte[] data, ulong physAddr, int node, int core)
			: this(data, physAddr, node, core, CACHES.DCacheDataArray, CACHES.DCacheTagAArray, "Loading DCache..."){
		}

		/// <summary>
		/// Writes into another pair of data and tag arrays laid out like the DCache's (ICacheData).
		/// </summary>
		internal DCacheData(byte[] data, ulong physAddr, int node, int core, int dataArray, int tagArray, string title){
			m_caData = Platform.Current[node,core].CacheArray.CacheArrayByID(dataArray);
			m_caTag = Platform.Current[node,core].CacheArray.CacheArrayByID(tagArray);
			m_title = title;
			m_indexField = m_caData.GetField("Index");
			m_tagField = m_caTag.GetField("Tag");
			m_physAddr = physAddr;
			m_startAddr = physAddr;
			// The input is split into elements of DataSize/8 bytes, one per bank write.
			m_data = HDTUtilities.CreateArrayList(data,m_caData.DataSize/8);
			m_dataIndex = 0;
			m_way = 0;
			m_bytesWritten = 0;
			m_bestFit = false;
			this.node = node;
			this.core = core;
		}
		#endregion

		#region WriteCacheDelegate

		private void WriteCacheDelegate(ProgressEventArgs e){
			if(!e.WorkIsCancelled && !e.WorkIsDone){
				ArrayList elements = new ArrayList();
				ulong index = HDTUtilities.GetBitsValue(m_physAddr,m_indexField.StartBit,m_indexField.EndBit);
				ulong tag = HDTUtilities.GetBitsValue(m_physAddr,m_tagField.StartBit,m_tagField.EndBit);

				// Change Way: one way holds MaxIndex lines of 64 bytes.
				if(m_physAddr != m_startAddr && (m_physAddr - m_startAddr) % ((ulong)m_caData.MaxIndex * 64) == 0)
					m_way++;

				if(m_bestFit){
					bool bestFit = false;
					m_way = 0;
					// A line already cached for this address goes back into its way.
					for(int wayCount = 0; wayCount < m_caTag.MaxWay; wayCount++){
						m_caTag.Reset();
						m_caTag.SetFieldValue("Index",index);
						m_caTag.SetFieldValue("WAY",(ulong)wayCount);
						m_caTag.Read();
						if(m_caTag.GetField("Tag").Value == tag && m_caTag.GetField("V").Value == 1){
							m_way = (ulong)wayCount;
							bestFit = true;
							break;
						}
					}
					// Otherwise the lowest way that holds no valid line is taken.
					for(int wayCount = 0; wayCount < m_caTag.MaxWay && !bestFit; wayCount++){
						m_caTag.Reset();
						m_caTag.SetFieldValue("Index",index);
						m_caTag.SetFieldValue("WAY",(ulong)wayCount);
						m_caTag.Read();
						if(m_caTag.GetField("V").Value == 0){
							m_way = (ulong)wayCount;
							bestFit = true;
							break;
						}
					}
					if(!bestFit){
						DialogResult result = MessageBox.Show("There are no available Ways at Index 0x" + index.ToString("X") +
							Environment.NewLine + "Do you want to override the data in Way 0?", "Cache Download Error", 
							MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error,MessageBoxDefaultButton.Button2);
						// No skips this line without writing it.
						if(result == DialogResult.No){
							m_physAddr += 64;
							m_dataIndex += m_caData.MaxBank;
							return;
						}else if(result == DialogResult.Cancel){
							e.WorkIsCancelled = true;
							return;
						}else{
							m_way = 0;
						}
					}
				}
				// Write the element and add it to the batch
				for(int bankCount = 0; bankCount < m_caData.MaxBank && m_dataIndex < m_data.Count; bankCount++){
					m_caData.Reset();
					m_caData.SetFieldValue("WAY",m_way);
					m_caData.SetFieldValue("Index",index);
					m_caData.SetFieldValue("Bank",(ulong)bankCount);
					m_caData.SetFieldValue("Data",(ulong)m_data[m_dataIndex++]);
					m_bytesWritten += (m_caData.DataSize / 8);
					elements.AddRange(m_caData.WriteBatchElements());
				}

				// Write the Tag and add it to the batch
				m_caTag.Reset();
				m_caTag.SetFieldValue("WAY",m_way);
				m_caTag.SetFieldValue("Index",index);
				m_caTag.SetFieldValue("Tag",tag);
				m_caTag.SetFieldValue("V",(ulong)1);
				// The state is coded as in the L2 tag: 0x4 valid, 0x6 modified, 0x5 shared,
				// 0x7 owned.
				if(m_dirtyBit){
					if(m_sharedState){
						m_caTag.SetFieldValue("State",(ulong)(0x7));
					}else{
						m_caTag.SetFieldValue("State",(ulong)(0x6));
					}
				}else if(m_sharedState){
					m_caTag.SetFieldValue("State",(ulong)(0x5));
				}else{
					m_caTag.SetFieldValue("State",(ulong)(0x4));
				}
				if(m_writeBack){
					m_caTag.SetFieldValue("WB",(ulong)(0x1));
				}
				if(m_smc){
					m_caTag.SetFieldValue("SMC",(ulong)(0x1));
				}
				if(m_writeBackL2){
					m_caTag.SetFieldValue("WBL2",(ulong)(0x1));
				}
				elements.AddRange(m_caTag.WriteBatchElements());
				// Send the DoBatch
				JTagLib.Current.HDT_DoBatch(elements);

				// Increment the Physical Address for the next element
				m_physAddr += 64;
			}
		}
		#endregion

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
			return dCacheData.Write();
		}

		/// <summary>
		/// Writes the data as valid lines; bestfit picks for each line the way that already holds
		/// it or a free one, otherwise ways follow the address.
		/// </summary>
		public static int WriteBlock(byte[] data, ulong physAddr, int node, int core, bool bestfit){
			DCacheData dCacheData = new DCacheData(data, physAddr, node, core);
			dCacheData.m_bestFit = bestfit;
			return dCacheData.Write();
		}

		internal int Write(){
			SmartProgressController getProgress = new SmartProgressController(m_data.Count,m_caData.MaxBank,
				new WorkDelegate(WriteCacheDelegate),null);
			getProgress.ProgressTitle = m_title;
			getProgress.StartProgress();
			return(m_bytesWritten);
		}
		#endregion
	}
}
