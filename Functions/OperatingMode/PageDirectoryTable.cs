/*
 * Directory level that keeps two entry-field layouts and points the inherited m_entryFields at one
 * of them according to an entry's PS bit. This lets EntryFields describe the entry most recently
 * handled.
 */
#region

using System.Collections;

#endregion

namespace LANLETRA.HDT.Functions.OperatingMode
{
    public abstract class PageDirectoryTable : PageTable
    {
        protected ArrayList m_entryFieldsPS0;
        protected ArrayList m_entryFieldsPS1;

        #region Constructors
        public PageDirectoryTable(string name, int baseStartBit, int baseEndBit, int linearStartBit, int linearEndBit, int shiftBits)
            : base(name, baseStartBit, baseEndBit, linearStartBit, linearEndBit, shiftBits)
        {
            this.m_entryFieldsPS0 = new ArrayList();
            this.m_entryFieldsPS1 = new ArrayList();
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Only the reference is swapped, without copying. Until this is first called, EntryFields
        /// returns the empty list created by the PageTable constructor.
        /// </summary>
        internal void SetPSBit(bool PSBit)
        {
            if (PSBit)
            {
                this.m_entryFields = this.m_entryFieldsPS1;
            }
            else
            {
                this.m_entryFields = this.m_entryFieldsPS0;
            }
        }

        #endregion
    }
}
