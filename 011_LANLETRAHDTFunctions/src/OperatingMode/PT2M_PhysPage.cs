namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class PT2M_PhysPage : PhysicalPage
	{
        /// <summary>
        /// The base is taken from bits 12 upward, but the offset covers bits 0..20, so the two
        /// ranges overlap at bits 12..20.
        /// </summary>
        public PT2M_PhysPage() : base("2-Mbyte", 12,51,0,20)
        {
        }
	}
}
