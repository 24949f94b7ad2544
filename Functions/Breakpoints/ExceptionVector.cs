/*
 * Two-digit uppercase hexadecimal strings from "00" to "13", one per constant, in ascending order
 * with no gaps.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
    /// <summary>
    /// Values are text, not integers, so callers compare or parse them as strings; for example, GP
    /// holds "0D", which parses as hex to 13, and Reserved holds "0F".
    /// </summary>
    public class ExceptionVector
    {
        /******************************************************************/
        public const string DE          = "00";
        public const string DB          = "01";
        public const string NMI         = "02";
        public const string BP          = "03";
        public const string OF          = "04";
        public const string BR          = "05";
        public const string UD          = "06";
        public const string NM          = "07";
        public const string DF          = "08";
        public const string CSO         = "09";
        public const string TS          = "0A";
        public const string NP          = "0B";
        public const string SS          = "0C";
        public const string GP          = "0D";
        public const string PF          = "0E";
        public const string Reserved    = "0F";
        public const string MF          = "10";
        public const string AC          = "11";
        public const string MC          = "12";
        public const string XM          = "13";
        /******************************************************************/
    }
}
