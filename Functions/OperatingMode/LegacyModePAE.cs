/*
 * Sets up PAE translation. A page-directory-pointer table is read, then a page directory, and then
 * either a 4-Kbyte page table and page or a 2-Mbyte page.
 */
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class LegacyModePAE : PageTranslation
    {
        public LegacyModePAE()
            : base(new PT2MPAE_PhysPage(),
                   new PT4KPAE_PageTable(),
                   new PT4KPAE_PhysPage(),
                   "PAE Legacy-Mode")
        {
            this.m_pageTables.Add(new PTPAE_PageDirPtr());
            this.m_pageTables.Add(new PTPAE_PageDir());
        }
    }
}
