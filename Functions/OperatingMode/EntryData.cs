/*
 * A page-table entry read during an address walk, keeping the linear address it was read for and
 * the entry from the walk's previous level.
 */
using System;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class EntryData : MemoryLocation
	{
		public EntryData ( PageTable pageTable, UInt64 linAddr, EntryData prevEntry ) : base ( 0, pageTable )
		{
			this.LinearAddress = linAddr;
			this.PrevEntry = prevEntry;
		}

		public EntryData ( EntryData entry, UInt64 linAddr, EntryData prevEntry ) : base ( 0, entry )
		{
			this.LinearAddress = linAddr;
			this.PrevEntry = prevEntry;
		}

		public UInt64				LinearAddress;
		public EntryData			PrevEntry;
	}
}
