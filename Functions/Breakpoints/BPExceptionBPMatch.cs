/*
 * Breakpoint type whose "Excpt BP Match" field lives in the second status register, which
 * BreakpointList reads only after the hardware slot and BD, BS and BT checks find nothing.
 */
using System;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BPExceptionBPMatch : BreakpointType
    {
        /******************************************************************/
        public BPExceptionBPMatch() : base("Excpt BP Match",BPTypeDescription)
        {}
        /******************************************************************/
        public static string BPTypeDescription = "Exception Breakpoint Match";
        /******************************************************************/
    }
}
