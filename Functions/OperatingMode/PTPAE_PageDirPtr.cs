/*
 * PAE page-directory-pointer table with four eight-byte entries indexed by linear bits 30-31. Its
 * base comes from bits 5-31, so the table is 32-byte aligned. For linear 0xC0000000 the index is 3
 * and the entry is at base | 0x18.
 */
namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class PTPAE_PageDirPtr : PageTable
    {
        #region Constructors

        public PTPAE_PageDirPtr() : base(PageDirPointerTable, 5, 31, 30, 31, 3)
        {
            this.m_entryFields.Add(new TableEntryField(0, 0, "P", "Present"));
            this.m_entryFields.Add(new TableEntryField(3, 3, "PWT", "Page-Level Writethrough"));
            this.m_entryFields.Add(new TableEntryField(4, 4, "PCD", "Page-Level Cache Disable"));
            this.m_entryFields.Add(new TableEntryField(9, 11, "AVL", "Available to Software"));
            this.m_entryFields.Add(new TableEntryField(12, 51, "Base", "Base Address"));
        }

        #endregion
    }
}
