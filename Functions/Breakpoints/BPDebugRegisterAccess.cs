/*
 * Breakpoint type matched when the status register's "BD" field is 1; BreakpointList skips this
 * check for family 0x8 with revId 0 or 1 and tests single step instead.
 */
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BPDebugRegisterAccess : BreakpointType 
    {
        /******************************************************************/
        public BPDebugRegisterAccess() : base("BD",BPTypeDescription) 
        {}
        /******************************************************************/
        public static string BPTypeDescription = "Debug-Register-Access Detected";
        /******************************************************************/
    }
}
