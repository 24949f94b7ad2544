/*
 * Wraps a BTHBEntries trace so callers can page through it, either whole or through a filtered
 * index list, search it by logical address and export it as a fixed-column text table.
 * SetupController must run first, since it creates the collection that every other member uses,
 * Dispose included. FilterEntries swaps in the index list built by FilterBTHBEntries and switches
 * the view. EntryCount, GetEntry, FindLogicalAddress and SaveToText all read through that view.
 * TraceEntryControllerData carries two MemDisasmObj values through its serialization constructor
 * and GetObjectData.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.BTHB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.BTHBTraceEntry
{
	public class TraceEntryController : IHDTController, IDisposable
	{
		private BTHBEntries m_entries;
		private ArrayList m_filteredEntries;
		/// <summary>
		/// Selects whether indices passed to GetEntry are direct positions or positions within
		/// m_filteredEntries.
		/// </summary>
		private ViewType m_viewType;
		private bool m_useSPB;
		/// <summary>
		/// SaveToText sets this field and m_fromStart so the chunked SaveTextDelegate can reach
		/// them.
		/// </summary>
		private StreamWriter m_sw;
		private bool m_fromStart;

		public TraceEntryController()
		{
			m_filteredEntries = new ArrayList();
			m_viewType = ViewType.Normal;
			m_useSPB = false;
		}

		public void SetupController(string name, bool useSPB)
		{
			m_entries = new BTHBEntries(name);
			m_useSPB = useSPB;
			m_entries.UseSPB = m_useSPB;
		}

		public BTHBEntries BTHBEntries
		{
			get { return m_entries; }
		}

		public int EntryCount
		{
			get
			{
				int count = 0;

				if (m_viewType == ViewType.Filtered)
				{
					count = m_filteredEntries.Count;
				}
				else
				{
					count = m_entries.Count;
				}

				return count;
			}
		}

		public BTHBEntry GetEntry(int entryIndex)
		{
			// In the filtered view the index is first looked up in the list of kept positions, so
			// index 0 means the first kept entry, not entry 0.
			if (m_viewType == ViewType.Filtered)
			{
				entryIndex = (int)m_filteredEntries[entryIndex];
			}

			return m_entries.GetEntry(entryIndex);
		}

		public void SaveFile()
		{
			m_entries.Save();
		}

		public void CloseFile()
		{
			m_entries.Close();
		}

		public void RemoveFilter()
		{
			m_filteredEntries.Clear();
			m_viewType = ViewType.Normal;
		}

		/// <summary>
		/// Replaces any earlier filter rather than narrowing it, because FilterBTHBEntries scans
		/// the full collection each time.
		/// </summary>
		public void FilterEntries(ArrayList tags, bool traceSuspend, bool useSelector, int selectorFilter, bool noIntrSMISeq)
		{
			m_filteredEntries = FilterBTHBEntries.Run(m_useSPB, m_entries, tags, traceSuspend, useSelector, selectorFilter, noIntrSMISeq);
			m_viewType = ViewType.Filtered;
		}

		public int FindLogicalAddress(int startIndex, ulong address)
		{
			int entryCount = EntryCount;
			// The search starts after startIndex so that repeated calls step to the next match. If
			// no match remains, startIndex comes back, e.g. startIndex 5 with no later match
			// yields 5.
			int idx = startIndex + 1;
			for (;idx < entryCount; idx++)
			{
				BTHBEntry entry = GetEntry(idx);
				if (entry.LogicalAddress != address) continue;
				break;
			}
			if (idx >= entryCount)
			{
				idx = startIndex;
			}
			return idx;
		}

		public TraceEntryControllerData ControllerData
		{
			get { return null; }
			set { }
		}

		public void SaveToText(StreamWriter sw, bool fromStart)
		{

			m_sw = sw;
			m_fromStart = fromStart;

			// These header rows line up with the column widths in formatEntry and formatNextEntry,
			// so changing one means changing the other.
			m_sw.WriteLine(@"     Offset            TSC        95:92 91 90 89 88 87 86 85 84  83  82:80    79:64         63:00      Comments");
			m_sw.WriteLine(@"                                   Tag  PG PE  D VM SM SU L LMA REX Not Used Selector   Logical Addr");
			m_sw.WriteLine(@"                                                    Interrupt Vector         Selector");

			if (m_useSPB)
			{
				LANLETRA.HDT.HDTLib.SmartProgressBar.SmartProgressController spController = new LANLETRA.HDT.HDTLib.SmartProgressBar.SmartProgressController(EntryCount, 100, new LANLETRA.HDT.HDTLib.SmartProgressBar.WorkDelegate(SaveTextDelegate), null);
				spController.ProgressTitle = "Saving Text File";
				spController.StartProgress();
			}
			else
			{
				LANLETRA.HDT.HDTLib.SmartProgressBar.ProgressEventArgs e = new LANLETRA.HDT.HDTLib.SmartProgressBar.ProgressEventArgs(EntryCount);
				e.WorkIncrement = 100;
				// Uses the same chunk size of 100 as the progress-bar path. EntryCount is read
				// through the current view, so a filtered export writes only kept entries.
				for (int i = 0; i < EntryCount; i += 100)
				{
					SaveTextDelegate(e);
					e.OverallCompletedWork += 100;
				}
			}
		}

		private void SaveTextDelegate(LANLETRA.HDT.HDTLib.SmartProgressBar.ProgressEventArgs e)
		{
			string formatEntry     = @"{0,16} {1,16}   {2,1}    {3,1}  {4,1}  {5,1}  {6,1}  {7,1}  {8,1}  {9,1}  {10,1}  {11,1}     {12,1}       {13,4}   {14,16} {15}";
			string formatNextEntry = @"{0,59}              {1,10}   {2,16}";
			// Also stops at EntryCount, so the last partial chunk does not read past the end.
			for (int i = e.OverallCompletedWork; i < e.OverallCompletedWork + e.WorkIncrement && i < this.EntryCount; i++)
			{
				string s = "";
				BTHBEntry entry = this.GetEntry(i);
				// A high entry gets a continuation row with its selector and logical address. It
				// also shows an interrupt vector, but only when the entry before it carries one of
				// the two listed tags.
				if (entry.EntryHigh)
				{
					string interruptVector = "";
					BTHBEntry prevEntry = this.GetEntry(i-1);
					if (prevEntry.Tag == BTHB_ENTRY_TAG.INSTBRKPT_EXP || prevEntry.Tag == BTHB_ENTRY_TAG.INTERRUPT)
					{
						interruptVector = entry.InterruptVector.ToString("X3");
					}
					string logicalAddress = entry.LogicalAddress.ToString("X16");
					string selector = entry.Selector.ToString("X4");
					s = String.Format(formatNextEntry, interruptVector, selector, logicalAddress);
					m_sw.WriteLine(s);
					continue;
				}
				String offset = "";
				String timestamp = "";
				String tags = "";
				String PG  = "";
				String PE  = "";
				String DD  = "";
				String VM  = "";
				String SM  = "";
				String SU  = "";
				String L   = "";
				String LMA = "";
				String REX = "";
				String notUsed = "";
				String selector2 = "";
				String logicalAddress2 = "";
				// The offset is measured either from the start or from the base of the collection,
				// as chosen by the caller of SaveToText.
				if (this.m_fromStart)
				{
					offset = (this.m_entries.OffsetFromStart(entry.Address)).ToString("X16");
				}
				else
				{
					offset = (this.m_entries.OffsetFromBase(entry.Address)).ToString("X16");
				}
				timestamp = entry.Timestamp.ToString("X16");
				tags = ((Byte) entry.Tag).ToString("X1");
				// Tags above 11 leave the address and flag columns blank. TRACE_START shows only
				// its logical address, while BIT_MAP and TSC show flags but omit the selector.
				if ((int)entry.Tag <= 11)
				{
					logicalAddress2 = entry.LogicalAddress.ToString("X16");
					if (entry.Tag != BTHB_ENTRY_TAG.TRACE_START)
					{
						if (entry.Tag != BTHB_ENTRY_TAG.BIT_MAP && entry.Tag != BTHB_ENTRY_TAG.TSC)
						{
							selector2 = entry.Selector.ToString("X4");
						}
						REX       = entry.REX.ToString();
						LMA       = entry.LMA.ToString();
						L         = entry.L.ToString();
						SU        = entry.SU.ToString();
						SM        = entry.SM.ToString();
						VM        = entry.VM.ToString();
						DD        = entry.D.ToString();
						PE        = ((Byte) entry.PE).ToString();
						PG        = (entry.PG).ToString();
					}
				}
				// Only REG_LOAD entries fill the not-used column.
				if (entry.Tag == BTHB_ENTRY_TAG.REG_LOAD)
				{
					notUsed = ((Byte) entry.NotUsed).ToString("X");
				}
				s = String.Format(formatEntry, offset, timestamp, tags, PG, PE, DD, VM, SM, SU, L, LMA, REX, notUsed, selector2, logicalAddress2, entry.Comment);
				m_sw.WriteLine(s);
			}
		}

		public void Dispose()
		{
			m_entries.Close();
		}

		private enum ViewType
		{
			Normal = 0,
			Filtered,
		}
	}

	[Serializable]
	public class TraceEntryControllerData : ControllerData
	{
		public MemDisasmObj m_memObjHigh;
		public MemDisasmObj m_memObjLow;

		public TraceEntryControllerData()
		{}

		public TraceEntryControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// These key strings must match those written in GetObjectData, or GetValue cannot find
			// the stored values.
			m_memObjHigh = (MemDisasmObj) info.GetValue("TraceEntryController_m_memObjHigh", typeof(MemDisasmObj));
			m_memObjLow  = (MemDisasmObj) info.GetValue("TraceEntryController_m_memObjLow", typeof(MemDisasmObj));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("TraceEntryController_m_memObjHigh", m_memObjHigh);
			info.AddValue("TraceEntryController_m_memObjLow", m_memObjLow);
		}
	}
}
