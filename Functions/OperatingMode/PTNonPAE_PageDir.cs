/*
 * Non-PAE page directory with 1024 four-byte entries indexed by linear bits 22-31; its base comes
 * from bits 12-31. It builds two field layouts: one for entries with PS clear, which point to a
 * page table, and one for PS set, which map a 4-Mbyte page. SetPSBit chooses between them.
 */
#region

using System;

#endregion

namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class PTNonPAE_PageDir : PageDirectoryTable
    {
        #region Constructors

        public PTNonPAE_PageDir() : base(PageDirTable, 12, 31, 22, 31, 2)
        {
            TableEntryField.AddCommonFields(this.m_entryFieldsPS0);
            this.m_entryFieldsPS0.Add(new TableEntryField(7, 7, "PS", "Page Size"));
            this.m_entryFieldsPS0.Add(new TableEntryField(9, 11, "AVL", "Available to Software"));
            this.m_entryFieldsPS0.Add(new TableEntryField(12, 31, "Base", "Base Address"));

            TableEntryField.AddCommonFields(this.m_entryFieldsPS1);
            this.m_entryFieldsPS1.Add(new TableEntryField(6, 6, "D", "Dirty"));
            this.m_entryFieldsPS1.Add(new TableEntryField(7, 7, "PS", "Page Size"));
            this.m_entryFieldsPS1.Add(new TableEntryField(8, 8, "G", "Global Page"));
            this.m_entryFieldsPS1.Add(new TableEntryField(9, 11, "AVL", "Available to Software"));
            this.m_entryFieldsPS1.Add(new TableEntryField(12, 12, "PAT", "Page-Attribute Table"));
            // The 4-Mbyte layout splits the page base into two fields, bits 13-20 and bits 22-31,
            // which PT4MNonPAE_PhysPage.GetBase recombines.
            this.m_entryFieldsPS1.Add(new TableEntryField(13, 20, "Base High", "Base Address bits(39-32)"));
            this.m_entryFieldsPS1.Add(new TableEntryField(22, 31, "Base Low", "Base Address bits(31-22)"));
        }

        #endregion
    }
}
