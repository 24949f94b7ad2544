/*
 * Sets up four-level translation. The page-map level-4, page-directory-pointer and page-directory
 * tables are walked in list order, ending in a 4-Kbyte or 2-Mbyte page.
 */
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class LongMode : PageTranslation
    {
        public LongMode() : base(new PT2M_PhysPage(), new PT4K_PageTable(), new PT4K_PhysPage(), "Long-Mode")
        {
            this.m_pageTables.Add(new PT_PageMapLevel4());
            this.m_pageTables.Add(new PT_PageDirPtr());
            this.m_pageTables.Add(new PT_PageDir());
        }
    }
}
