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
	/// Writes a block of data into the L2 cache of a node and core.
	/// </summary>
	public class L2CacheData{
		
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
		// Bytes one way holds: the address offset at which the next way is taken.
		protected ulong m_waySize;


		//more states:
		int node = 0;
		int core = 0;
		internal bool m_sharedState = false;
		internal bool m_dirtyBit = false;//M == true, E == false
		private bool m_IxDBit = false;
		private bool m_dirtyState = false;//no referigion, but modified

		#region Ctor
		internal L2CacheData(byte[] data, ulong physAddr, int node, int core)
			// Array 31 holds the L2 data and array 30 the L2 tags of the chosen node and core.
			: this(data, physAddr, node, core, 31, 30){//0x1F, 0x1E
			m_waySize = ((ulong)Platform.Current[node,core].DieCoreOn.L2CacheSizeInKB * 1024) / (ulong)m_caData.MaxWay;
		}

		/// <summary>
		/// Writes into another pair of data and tag arrays laid out like the L2's (DCacheData).
		/// </summary>
		protected L2CacheData(byte[] data, ulong physAddr, int node, int core, int dataArray, int tagArray){
			m_caData = Platform.Current[node,core].CacheArray.CacheArrayByID(dataArray);
			m_caTag = Platform.Current[node,core].CacheArray.CacheArrayByID(tagArray);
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
			m_dirtyState = false;
			this.node = node;
			this.core = core;
		}
		#endregion

		#region GetL2CacheDelegate

		private void WriteCacheDelegate(ProgressEventArgs e){
			if(!e.WorkIsCancelled && !e.WorkIsDone){
				ArrayList elements = new ArrayList();
				// Index and tag come from the bit ranges the cache array defines for those fields,
				// not from fixed shifts.
				ulong l2Index = HDTUtilities.GetBitsValue(m_physAddr,m_indexField.StartBit,m_indexField.EndBit);
				ulong tag = HDTUtilities.GetBitsValue(m_physAddr,m_tagField.StartBit,m_tagField.EndBit);

				// Change Way
				if(m_physAddr != m_startAddr && (m_physAddr - m_startAddr) % m_waySize == 0)
					m_way++;

				if(m_bestFit){
					bool bestFit = false;
					// Best fit picks the way afresh for every line, so the way computed from the
					// address offset above is not used.
					m_way = 0;
					for(int wayCount = 0; wayCount < m_caData.MaxWay; wayCount++){
						m_caTag.Reset();
						m_caTag.SetFieldValue("Index",l2Index);
						m_caTag.SetFieldValue("WAY",(ulong)wayCount);
						m_caTag.Read();
						// Rewriting a line that is already cached goes back into the same way: a
						// way counts as a match only when its tag equals this address's tag and
						// its valid bit (0x4) is set.
						if(m_caTag.GetField("Tag").Value == tag && LineValid()){
							m_way = (ulong)wayCount;
							bestFit = true;
							break;
						}
					}
					// This pass runs only when no way matched, and takes the lowest way whose
					// valid bit is clear.
					for(int wayCount = 0; wayCount < m_caData.MaxWay && !bestFit; wayCount++){
						m_caTag.Reset();
						m_caTag.SetFieldValue("Index",l2Index);
						m_caTag.SetFieldValue("WAY",(ulong)wayCount);
						m_caTag.Read();
						if(!LineValid()){
							m_way = (ulong)wayCount;
							bestFit = true;
							break;
						}
					}
					if(!bestFit){
						DialogResult result = MessageBox.Show("There are no available Ways at Index 0x" + l2Index.ToString("X") +
							Environment.NewLine + "Do you want to override the data in Way 0?", "Cache Download Error", 
							MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error,MessageBoxDefaultButton.Button2);
						// No skips this 64-byte line without writing it. The address and data
						// position still advance so the next call handles the following line.
						if(result == DialogResult.No){
							// Adjust the physical address to the one below
							m_physAddr += 64;
							m_dataIndex += (m_caData.DataSize/8);
							return;
						}else if(result == DialogResult.Cancel){
							e.WorkIsCancelled = true;
							return;
						}else{
							// Yes overwrites way 0 at this index, whatever it held.
							m_way = 0;
						}
					}
				}
				// Write the element and add it to the batch
				for(int bankCount = 0; bankCount < m_caData.MaxBank && m_dataIndex < m_data.Count; bankCount++){
					m_caData.Reset();
					m_caData.SetFieldValue("WAY",m_way);
					m_caData.SetFieldValue("Index",l2Index);
					m_caData.SetFieldValue("Bank",(ulong)bankCount);
					m_caData.SetFieldValue("Data",(ulong)m_data[m_dataIndex++]);
					m_bytesWritten += (m_caData.DataSize / 8);
					elements.AddRange(m_caData.WriteBatchElements());
				}

				// Write the Tag and add it to the batch
				m_caTag.Reset();
				m_caTag.SetFieldValue("WAY",m_way);
				m_caTag.SetFieldValue("Index",l2Index);
				m_caTag.SetFieldValue("Tag",tag);
				// Set state bit to valid and all other globals
				if(!m_dirtyState){
					// Bit 0x4 marks the line valid. Every state written below keeps it set.
					m_caTag.SetFieldValue("State",(ulong)(0x4));
				}else{
					m_caTag.SetFieldValue("State",(ulong)(0x6));	//MODIFIED ONLY
				}
				// The dirty and shared flags are set only through WriteBlockExtra. When either is
				// true it replaces the state chosen from m_dirtyState: dirty and shared gives 0x7,
				// dirty only 0x6, shared only 0x5.
				if(m_dirtyBit){
					if(m_sharedState){
						m_caTag.SetFieldValue("State",(ulong)(0x7));	//means o
					}else{
						m_caTag.SetFieldValue("State",(ulong)(0x6));	//means MODIFIED ONLY
					}
				}else if(m_sharedState){
					m_caTag.SetFieldValue("State",(ulong)(0x5));	//means s
				}
				SetTagAttributes();
				// The tag goes into the batch after the data banks, so one batch writes the whole
				// line.
				elements.AddRange(m_caTag.WriteBatchElements());
				// Send the DoBatch
				JTagLib.Current.HDT_DoBatch(elements);

				// Increment the Physical Address for the next element
				m_physAddr += 64;
			}
		}

		/// <summary>
		/// Whether the tag just read holds a valid line: its state has the valid bit (0x4).
		/// </summary>
		protected virtual bool LineValid(){
			return (m_caTag.GetField("State").Value & 0x4) == 0x4;
		}

		/// <summary>
		/// Sets the tag fields beside Tag and State of the line being written.
		/// </summary>
		protected virtual void SetTagAttributes(){
			if(m_IxDBit){
				m_caTag.SetFieldValue("IxD",(ulong)(0x1));
			}
			// LRU is cleared on every line written.
			m_caTag.SetFieldValue("LRU",(ulong)(0x0));
		}
		#endregion

		#region Write
		public static int WriteBlockExtra(byte[] data, ulong physAddr, int node, int core, bool bestfit,
			bool sharedState, bool dirtyBit, bool IxDBit)
		{
			L2CacheData l2CacheData = new L2CacheData(data, physAddr,node,core);
			l2CacheData.m_IxDBit = IxDBit;
			l2CacheData.m_sharedState = sharedState;
			l2CacheData.m_dirtyBit = dirtyBit;
			l2CacheData.m_bestFit = bestfit;
			return l2CacheData.Write("Loading L2Cache...");
		}


		/// <summary>
		/// Only dirtystate selects between a valid line (0x4) and a modified one (0x6).
		/// </summary>
		public static int WriteBlock(byte[] data, ulong physAddr, int node, int core, bool bestfit, bool dirtystate){
			L2CacheData l2CacheData = new L2CacheData(data, physAddr,node,core);
			l2CacheData.m_bestFit = bestfit;
			l2CacheData.m_dirtyState = dirtystate;
			return l2CacheData.Write("Loading L2Cache...");
		}

		internal int Write(string title){
			SmartProgressController getProgress = new SmartProgressController(m_data.Count,8,
				new WorkDelegate(WriteCacheDelegate),null);
			getProgress.ProgressTitle = title;
			// The byte count is read only after StartProgress returns. If the load is cancelled it
			// covers just the lines written so far.
			getProgress.StartProgress();
			return(m_bytesWritten);
		}
		#endregion
	}
}
