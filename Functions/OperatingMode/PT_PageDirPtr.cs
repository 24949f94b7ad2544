/*
 * Long-mode page-directory-pointer table with 512 eight-byte entries indexed by linear bits 30-38.
 * Its base comes from bits 12-51, and it has a single field layout.
 */
namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class PT_PageDirPtr : PageTable
	{
        public PT_PageDirPtr() : base(PageDirPointerTable,12,51,30,38,3)
        {
            TableEntryField.AddCommonFields(this.m_entryFields);
            this.m_entryFields.Add(new TableEntryField(9, 11, "AVL", "Available to Software"));
            this.m_entryFields.Add(new TableEntryField(12, 51, "Base", "Base Address"));
            this.m_entryFields.Add(new TableEntryField(63, 63, "NX", "No Execute"));
        }	
	}
}
