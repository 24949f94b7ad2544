/*
 * Enumerates how a trace address is chosen: user-defined, or trace buffer base, offset, limit,
 * plus or minus; INVALID is -1.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.HDTLib.TraceAddressControls
{
    public enum TRACE_ADDRESS_TYPE
    {
        USER_DEFINED	= 0,
		TRACE_BUFFER_BASE = 1,
		TRACE_BUFFER_OFFSET = 2,
		TRACE_BUFFER_LIMIT = 3,
        TRACE_BUFFER_PLUS = 4,
        TRACE_BUFFER_MINUS = 5,
        INVALID = -1
    }
}
