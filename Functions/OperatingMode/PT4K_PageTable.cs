/*
 * Long-mode 4-Kbyte page table with the same bit ranges and fields as the PAE one: 512 eight-byte
 * entries indexed by linear bits 12-20.
 */
using System;
namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class PT4K_PageTable : PageTable
    {
        public PT4K_PageTable() : base(PageTableName, 12,51,12,20,3)
        {
            // Dirty, PAT, Global and AVL follow the common fields. The base spans bits 12-51 and
            // NX sits at bit 63.
            TableEntryField.AddCommonFields(this.m_entryFields);
            this.m_entryFields.Add(new TableEntryField(6, 6, "D", "Dirty"));
            this.m_entryFields.Add(new TableEntryField(7, 7, "PAT", "Page-Attribute Table"));
            this.m_entryFields.Add(new TableEntryField(8, 8, "G", "Global Page"));
            this.m_entryFields.Add(new TableEntryField(9, 11, "AVL", "Available to Software"));
            this.m_entryFields.Add(new TableEntryField(12, 51, "Base", "Base Address"));
            this.m_entryFields.Add(new TableEntryField(63, 63, "NX", "No Execute"));
        }
    }
}
