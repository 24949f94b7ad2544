/*
 * Breakpoint type matched when the status register's "BS" field equals 1; BreakpointList tests it
 * after debug-register access, and ResetBPStatus clears the field again.
 */
using System;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BPSingleStep : BreakpointType
    {
        /******************************************************************/
        public BPSingleStep() : base("BS",BPTypeDescription)
        {}        
        /******************************************************************/
        public static string BPTypeDescription = "Single Step";
        /******************************************************************/
    }
}
