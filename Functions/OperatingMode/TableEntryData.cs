/*
 * Pairs a page table with its collected entries; the constructor swaps the initial empty list for
 * the caller's list.
 */
using System.Collections;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class TableEntryData
	{
		public PageTable			PageTable;
		public ArrayList			Entries = new ArrayList ( );

		public TableEntryData ( PageTable pageTable, ArrayList entries )
		{
			this.PageTable = pageTable;
			this.Entries = entries;
		}
	}
}
