/*
 * Defines a four-valued enum whose zero value, NONE, is its default.
 */
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.BIOSDebugger
{
    enum MEM_SEL
    {
        NONE = 0,
        SS_rSP = 1,
        REF_DATA = 2,
        USER_DEF = 3
    }
}
