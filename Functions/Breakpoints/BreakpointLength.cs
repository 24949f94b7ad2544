/*
 * String codes for the hardware breakpoint length field; ApplyBreakpoint parses them as decimal
 * numbers, and DeleteHWBreakpoint compares them with the field's hex text.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BreakpointLength
    {
        /******************************************************************/
        public const string BYTE    = "0";
        public const string WORD    = "1";
        public const string QWORD   = "2";
        public const string DWORD   = "3";
        /******************************************************************/
    }
}
