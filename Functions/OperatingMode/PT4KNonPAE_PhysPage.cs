/*
 * Non-PAE 4-Kbyte page: the base comes from bits 12-31 and the offset from bits 0-11.
 */
namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class PT4KNonPAE_PhysPage : PhysicalPage
    {
        public PT4KNonPAE_PhysPage() : base("4-Kbyte", 12, 31, 0, 11)
        {
        }
    }
}
