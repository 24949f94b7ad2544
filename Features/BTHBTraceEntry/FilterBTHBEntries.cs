/*
 * Builds a list of entry indices that pass a trace filter by walking a BTHBEntries collection in
 * chunks of 0x1000. Run creates a one-shot instance holding the filter settings. FilterEntries
 * then drives FilterDelegate either through a SmartProgressController or through a plain loop over
 * the same ProgressEventArgs. Each FilterDelegate call appends matching indices, in ascending
 * order, to the shared m_filteredEntries list, which is returned once every chunk is done.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.BTHB;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.BTHBTraceEntry
{
	internal class FilterBTHBEntries
	{
		private bool m_useSPB;
		private ArrayList m_tags;
		private bool m_traceSuspend;
		private BTHBEntries m_entries;
		private bool m_selector;
		private int m_selectorFilter;
		private bool m_noIntrSMIsequence;
		/// <summary>
		/// Holds indices into m_entries, not entries; callers map them back through GetEntry.
		/// </summary>
		private ArrayList m_filteredEntries;

		public static ArrayList Run(bool useSPB, BTHBEntries entries, ArrayList tags, bool traceSuspend, bool useSelector, int selectorFilter, bool noIntrSMISequence)
		{
			FilterBTHBEntries filter = new FilterBTHBEntries(useSPB, entries, tags, traceSuspend, useSelector, selectorFilter, noIntrSMISequence);
			return filter.FilterEntries();
		}

		private FilterBTHBEntries(bool useSPB, BTHBEntries entries, ArrayList tags, bool traceSuspend, bool selector, int selectorFilter, bool noIntrSMISequence)
		{
			m_useSPB    = useSPB;
			m_entries   = entries;
			m_tags      = tags;
			m_traceSuspend = traceSuspend;
			m_selector = selector;
			m_selectorFilter = selectorFilter;
			m_noIntrSMIsequence = noIntrSMISequence;
		}

		private ArrayList FilterEntries()
		{
			m_filteredEntries = new ArrayList();

			if (m_useSPB)
			{
				LANLETRA.HDT.HDTLib.SmartProgressBar.SmartProgressController spController = new LANLETRA.HDT.HDTLib.SmartProgressBar.SmartProgressController(m_entries.Count, 0x1000, new LANLETRA.HDT.HDTLib.SmartProgressBar.WorkDelegate(FilterDelegate), null);
				spController.ProgressTitle = "Filter... ";
				spController.StartProgress();
			}
			else
			{
				LANLETRA.HDT.HDTLib.SmartProgressBar.ProgressEventArgs e = new LANLETRA.HDT.HDTLib.SmartProgressBar.ProgressEventArgs(m_entries.Count);
				e.WorkIncrement = 0x1000;

				// Mirrors the progress-bar path: each pass handles one chunk starting at
				// OverallCompletedWork, so the counter must advance after every call.
				for (int i = 0; i < e.TotalWork; i += e.WorkIncrement)
				{
					FilterDelegate(e);
					e.OverallCompletedWork += e.WorkIncrement;
				}

			}


			return m_filteredEntries;
		}

		private void FilterDelegate(LANLETRA.HDT.HDTLib.SmartProgressBar.ProgressEventArgs e)
		{
			// This flag is local to one call, so interrupt state starts false at each chunk
			// boundary.
			bool inIntr = false;
			int endIdx = e.OverallCompletedWork + e.WorkIncrement;

			// if we are at the end of our work, send endIdx to total
			if (e.WorkIncrement > e.RemainingWork)
			{
				// Clips the final chunk so GetEntry is not asked for an index at or past
				// TotalWork.
				endIdx = e.TotalWork;
			}

			for (int i = e.OverallCompletedWork; i < endIdx; i++)
			{
				BTHBEntry entry = m_entries.GetEntry(i);

				if (m_noIntrSMIsequence)
				{
					//  0x5  SMI/INTR Interrupt entry tag
					//  0x4  INTR Trap entry tag
					if (!inIntr && !entry.EntryHigh && i > 0 && BTHB_ENTRY_TAG.INTERRUPT == m_entries.GetEntry(i-1).Tag)
					{
						inIntr = true;
					}
					else if (BTHB_ENTRY_TAG.IRET == entry.Tag)
					{
						inIntr = false;
					}
				}

				// Checks that i-1 is the last kept index; the cast relies on the list holding only
				// boxed ints.
				if (entry.EntryHigh && m_filteredEntries.Count > 0 && (int)m_filteredEntries[m_filteredEntries.Count - 1] == (i-1))
				{
					// always show the high bytes of an entry with the low
					m_filteredEntries.Add(i);
					continue;
				}

				// A high entry whose low entry was not kept is dropped. The exception is
				// selector-only mode, where the selector is read from the high entry's own data
				// and a match adds both halves.
				if (entry.EntryHigh)
				{
					if (!m_traceSuspend && m_tags.Count == 0 && m_selector)
					{
						// Little-endian 16-bit value: Data[8]=0x34 and Data[9]=0x12 give 0x1234.
						int sel = (entry.Data[9] << 8) + entry.Data[8];
						if (sel == m_selectorFilter)
						{
							m_filteredEntries.Add(i-1);
							m_filteredEntries.Add(i);
						}
					}

					continue;
				}

				// Suspend mode keeps only low entries with SU above zero, then applies the same
				// tag, selector and interrupt checks as the tag-only branch.
				if (m_traceSuspend)
				{
					if (entry.SU <= 0) continue;

					if (m_tags.Count > 0)
					{
						bool match = false;
						foreach (BTHB_ENTRY_TAG tag in m_tags)
						{
							if (entry.Tag == tag)
							{
								match = true;
								break;
							}
						}

						if (!match) continue;
					}

					if (m_selector)
					{
						int selector = (entry.Data[9] << 8) + entry.Data[8];
						if (selector != m_selectorFilter) continue;
					}

					// inIntr can only be true when m_noIntrSMIsequence is set, so without that
					// option no entry is skipped here.
					if (!inIntr)
					{
						m_filteredEntries.Add(i);
					}
				}

				else if (m_tags.Count > 0)
				{
					bool match = false;
					foreach (BTHB_ENTRY_TAG tag in m_tags)
					{
						if (entry.Tag == tag)
						{
							match = true;
							break;
						}
					}

					if (!match) continue;

					if (m_selector)
					{
						int selector = (entry.Data[9] << 8) + entry.Data[8];
						if (selector != m_selectorFilter) continue;
					}

					if (!inIntr)
					{
						m_filteredEntries.Add(i);
					}
				}

				else
				{
					// With no tags and no suspend filter, every low entry passes unless the
					// selector check rejects it.
					if (m_selector)
					{
						int selector = (entry.Data[9] << 8) + entry.Data[8];
						if (selector != m_selectorFilter) continue;
					}

					if (!inIntr)
					{
						m_filteredEntries.Add(i);
					}
				}
			}
		}
	}
}
