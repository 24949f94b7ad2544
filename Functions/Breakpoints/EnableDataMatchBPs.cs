/*
 * Four string codes, "0" to "3", named for address and data match modes; they are plain text
 * constants with no logic here.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class EnableDataMatchBPs
    {
        /******************************************************************/
        public const string OnlyAddrMatch        = "0";
        public const string OnlyDataMatch        = "1";
        public const string AddrDataMatch        = "2";
        public const string AddrDataMismatch     = "3";
        /******************************************************************/
    }
}
