/*
 * Translation for non-paged operation. The linear address is returned unchanged, no page tables
 * are reported and IsPagedMode is false, so no register or memory access is made.
 */
using System.Collections;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class NonPagedMode : PageTranslation
    {
        public NonPagedMode()
            : base(new NoPage(), null, null, "Non-Paged Mode")
        {
        }

        public NonPagedMode(PhysicalPage physPage, PageTable pageTablePS0, PhysicalPage physPagePS0, string name)
            : base(physPage, pageTablePS0, physPagePS0, name)
        {
        }

        #region Overridden Public Methods

        public override ulong GetPhysicalAddress(Core core, ulong linearAddress)
        {
            return linearAddress;
        }

        /// <summary>
        /// Empties the shared list before returning it, so callers always get an empty list of
        /// tables in this mode.
        /// </summary>
        public override ArrayList PageTables
        {
            get
            {
                this.m_pageTables.Clear();
                return this.m_pageTables;
            }
        }

        /// <summary>
        /// Returns the page given at construction (NoPage by default), since no walk ever fills a
        /// last level.
        /// </summary>
        public override PhysicalPage PhysPage
        {
            get
            {
                return this.m_physPage;
            }
        }

        public override bool IsPagedMode
        {
            get { return false; }
        }
        #endregion
    }
}
