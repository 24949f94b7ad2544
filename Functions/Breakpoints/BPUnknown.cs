/*
 * Default breakpoint type that BreakpointController starts from and reports at core 0 when it
 * finds no DBReq, reset, trigger-in or per-core cause.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BPUnknown : BreakpointType
    {
        /******************************************************************/
        public BPUnknown() : base("Unknown", BPTypeDescription)
        {}
        /******************************************************************/
        public static string BPTypeDescription = "Enter HDT Unknown";
        /******************************************************************/
    }
}
