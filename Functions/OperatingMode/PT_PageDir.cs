/*
 * Long-mode page directory with 512 eight-byte entries indexed by linear bits 21-29. With PS
 * clear, an entry points to a 4-Kbyte page table. With PS set, it describes a 2-Mbyte page whose
 * base starts at bit 21. SetPSBit picks which layout EntryFields returns.
 */
using System;

namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class PT_PageDir : PageDirectoryTable
	{
        public PT_PageDir () : base(PageDirTable,12,51,21,29,3)
        {
            TableEntryField.AddCommonFields(this.m_entryFieldsPS0);
            this.m_entryFieldsPS0.Add(new TableEntryField(7, 7, "PS", "Page Size"));
            this.m_entryFieldsPS0.Add(new TableEntryField(9, 11, "AVL", "Available to Software"));
            this.m_entryFieldsPS0.Add(new TableEntryField(12, 51, "Base", "Base Address"));
            this.m_entryFieldsPS0.Add(new TableEntryField(63, 63, "NX", "No Execute"));

            TableEntryField.AddCommonFields(this.m_entryFieldsPS1);
            this.m_entryFieldsPS1.Add(new TableEntryField(6, 6, "D", "Dirty"));
            this.m_entryFieldsPS1.Add(new TableEntryField(7, 7, "PS", "Page Size"));
            this.m_entryFieldsPS1.Add(new TableEntryField(8, 8, "G", "Global Page"));
            this.m_entryFieldsPS1.Add(new TableEntryField(9, 11, "AVL", "Available to Software"));
            this.m_entryFieldsPS1.Add(new TableEntryField(12, 12, "PAT", "Page-Attribute Table"));
            this.m_entryFieldsPS1.Add(new TableEntryField(21, 51, "Base", "Base Address"));
        }	
	}
}
