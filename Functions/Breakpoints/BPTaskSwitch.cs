/*
 * Breakpoint type matched by the "BT" status field, checked after single step; ResetBPStatus
 * clears BT together with B0 to B3, BD and BS.
 */
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BPTaskSwitch : BreakpointType
    {
        /******************************************************************/
        public BPTaskSwitch() : base("BT",BPTypeDescription)
        {}
        /******************************************************************/
        public static string BPTypeDescription = "Task-Switch";
        /******************************************************************/
    }
}
