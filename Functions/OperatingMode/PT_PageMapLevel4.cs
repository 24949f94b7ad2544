/*
 * Top long-mode level, read first from cr3Reg's value. It has 512 eight-byte entries indexed by
 * linear bits 39-47, so a linear address whose bits 39-47 equal 5 selects the entry at base |
 * 0x28.
 */
namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class PT_PageMapLevel4 : PageTable
    {
        #region Constructors
        public PT_PageMapLevel4()
            : base(PageMapLevel4, 12, 51, 39, 47, 3)
        {
            TableEntryField.AddCommonFields(this.m_entryFields);
            this.m_entryFields.Add(new TableEntryField(9, 11, "AVL", "Available to Software"));
            this.m_entryFields.Add(new TableEntryField(12, 51, "Base", "Base Address"));
            this.m_entryFields.Add(new TableEntryField(63, 63, "NX", "No Execute"));
        }
        #endregion Constructors
    }
}
