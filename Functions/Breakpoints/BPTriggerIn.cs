/*
 * Breakpoint type that BreakpointController reports when JTagLib detects a trigger-in, after DBReq
 * and CPU reset are ruled out and before any per-core status register is read.
 */
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BPTriggerIn : BreakpointType 
    {
        /******************************************************************/
        public BPTriggerIn() : base("TriggerIn",BPTypeDescription) 
        {}
        /******************************************************************/
        public static string BPTypeDescription = "Trigger In Detected";
        /******************************************************************/
    }
}
