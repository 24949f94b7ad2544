/*
 * Non-PAE 4-Kbyte page table. The base comes from bits 12-31 and the index from linear bits 12-21,
 * with 4-byte entries, giving 1024 entries and 4096 bytes. The field list describes the 32-bit
 * entry.
 */
#region

using System;

#endregion

namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class PT4KNonPAE_PageTable : PageTable
    {
        #region Constructors

        public PT4KNonPAE_PageTable()
            : base(PageTableName, 12, 31, 12, 21, 2)
        {
            TableEntryField.AddCommonFields(this.m_entryFields);
            this.m_entryFields.Add(new TableEntryField(6, 6, "D", "Dirty"));
            this.m_entryFields.Add(new TableEntryField(7, 7, "PAT", "Page-Attribute Table"));
            this.m_entryFields.Add(new TableEntryField(8, 8, "G", "Global Page"));
            this.m_entryFields.Add(new TableEntryField(9, 11, "AVL", "Available to Software"));
            // The base field spans bits 12-31, matching the base range passed to the constructor.
            this.m_entryFields.Add(new TableEntryField(12, 31, "Base", "Base Address"));
        }
        #endregion
    }
}
