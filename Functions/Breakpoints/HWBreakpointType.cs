/*
 * Transaction-type codes as digit strings "0" to "3"; ApplyBreakpoint parses them, and
 * AddHWBreakpoint compares a type with IO_RW to turn on the CR4 debugging extension.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class HWBreakpointType
    {
        /******************************************************************/
        public const string INST_EXEC   = "0";
        public const string DATA_WRITE  = "1";
        public const string IO_RW       = "2";
        public const string DATA_RW     = "3";
        /******************************************************************/
    }
}
