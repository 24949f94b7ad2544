/*
 * Holds the chain of table entries used to translate one linear address, either as given by the
 * caller or rebuilt from an EntryData chain.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class TranslationData
	{
		public UInt64			LinearAddress;
		public ArrayList		PageTables;

		public TranslationData ( UInt64 linearAddress, ArrayList pageTables )
		{
			LinearAddress = linearAddress;
			PageTables = pageTables;
		}

		internal TranslationData ( UInt64 core, EntryData entry )
		{
			LinearAddress = entry.LinearAddress;
			PageTables = new ArrayList ( );

			PageTables.Add ( new MemoryLocation ( core, entry ) );
			// Walks back through PrevEntry and inserts each copy at the front, so a chain C→B→A
			// yields [A, B, C], first level first.
			while ( null != entry.PrevEntry )
			{
				entry = entry.PrevEntry;
				PageTables.Insert ( 0, new MemoryLocation ( core, entry ) );
			}
		}
	}
}
