/*
 * Breakpoint type that BreakpointController reports when JTagLib detects a CPU reset, checked
 * after DBReq and before trigger-in; its description is listed only for two device types.
 */
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BPCPUReset : BreakpointType 
    {
        /******************************************************************/
        public BPCPUReset() : base("CPUReset",BPTypeDescription) 
        {}
        /******************************************************************/
        public static string BPTypeDescription = "CPU Reset Detected";
        /******************************************************************/
    }
}
