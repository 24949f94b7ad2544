/*
 * Describes one bit range of a page-table entry by name and description, and supplies the six
 * single-bit fields, bits 0 to 5, that entries have in common.
 */
using System.Collections;


namespace LANLETRA.HDT.Functions.OperatingMode
{
	internal class TableEntryField
	{
		/// <summary>
		/// Long descriptions for entry fields; the short name is passed to the constructor
		/// separately.
		/// </summary>
		internal const string		P						= "Present";
		internal const string		RW						= "Read/Write";
		internal const string		US						= "User/Supervisor";
		internal const string		PWT						= "Page-Level Writethrough";
		internal const string		PCD						= "Page-Level Cache Disable";
		internal const string		A						= "Accessed";
		internal const string		D						= "Dirty";
		internal const string		PS						= "Page Size";
		internal const string		G						= "Global Page";
		internal const string		AVL						= "Available to Software";
		internal const string		PAT						= "Page-Attribute Table";
		internal const string		NX						= "No Execute";
		internal const string		BASE					= "Base Address";
		public int					StartBit;
		public int					EndBit;
		public string				Name;
		public string				Description;

		public TableEntryField ( int startBit, int endBit, string name, string description )
		{
			StartBit = startBit;
			EndBit = endBit;
			Name = name;
			Description = description;
		}

		/// <summary>
		/// Appends in bit order, from P at bit 0 to A at bit 5, each with start bit equal to end
		/// bit; MemoryLocation turns each added field into a RegisterField.
		/// </summary>
		public static void AddCommonFields ( ArrayList entryFields )
		{
			entryFields.Add ( new TableEntryField ( 0, 0, "P", P ) );
			entryFields.Add ( new TableEntryField ( 1, 1, "R/W", RW ) );
			entryFields.Add ( new TableEntryField ( 2, 2, "U/S", US ) );
			entryFields.Add ( new TableEntryField ( 3, 3, "PWT", PWT ) );
			entryFields.Add ( new TableEntryField ( 4, 4, "PCD", PCD ) );
			entryFields.Add ( new TableEntryField ( 5, 5, "A", A ) );
		}
	}
}
