/*
 * Breakpoint type whose status name "Brnch Hist Buf Ovrflw" is the register field BPStatus reads;
 * BreakpointList tests it last among the fixed conditions, after the exception-match field.
 */
using System;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BPBranchHistTraceBufOverflow : BreakpointType
    {
        /******************************************************************/
        public BPBranchHistTraceBufOverflow() : base("Brnch Hist Buf Ovrflw",BPTypeDescription)
        {}
        /******************************************************************/
        public static string BPTypeDescription = "Branch History Trace Buffer Overflow";
        /******************************************************************/
    }
}
