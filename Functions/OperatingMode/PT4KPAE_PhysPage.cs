/*
 * PAE 4-Kbyte page: the base comes from bits 12-51 and the offset from bits 0-11.
 */
namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class PT4KPAE_PhysPage : PhysicalPage
    {
        public PT4KPAE_PhysPage()
            : base("4-Kbyte", 12, 51, 0, 11)
        {
        }
    }
}
