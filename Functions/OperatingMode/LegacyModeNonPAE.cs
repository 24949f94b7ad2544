/*
 * Sets up two-level non-PAE translation: a page directory is read first, and then either a 4-Kbyte
 * page table and page or a single 4-Mbyte page.
 */
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class LegacyModeNonPAE : PageTranslation
    {
        public LegacyModeNonPAE()
            : base(new PT4MNonPAE_PhysPage(),
                   new PT4KNonPAE_PageTable(),
                   new PT4KNonPAE_PhysPage(),
                   "Non-PAE Paging Legacy-Mode")
        {
            this.m_pageTables.Add(new PTNonPAE_PageDir());
        }
    }
}
