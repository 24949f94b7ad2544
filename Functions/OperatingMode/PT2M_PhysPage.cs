namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class PT2M_PhysPage : PhysicalPage
	{
        /// <summary>
        /// The base is taken from bits 21 upward, and the offset covers bits 0..20, so the two
        /// ranges do not overlap.
        /// </summary>
        public PT2M_PhysPage() : base("2-Mbyte", 21,51,0,20)
        {
        }
	}
}
