/*
 * PAE 2-Mbyte page: the base comes from bits 21-51 and the offset from linear bits 0-20.
 */
namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class PT2MPAE_PhysPage : PhysicalPage
    {
        public PT2MPAE_PhysPage()
            : base("2-Mbyte", 21, 51, 0, 20)
        {
        }
    }
}
