/*
 * Placeholder physical page named "No Page". Its zero bit ranges give it a TableSize of zero.
 */
namespace LANLETRA.HDT.Functions.OperatingMode
{
    public class NoPage : PhysicalPage
    {
        public NoPage()
            : base("No Page", 0, 0, 0, 0)
        {
            this.m_pageTableName = "No Page";
        }
    }
}
