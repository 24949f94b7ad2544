/*
 * Non-PAE 4-Mbyte page whose base is split across two fields of the directory entry and
 * reassembled by GetBase.
 */
namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class PT4MNonPAE_PhysPage : PhysicalPage
	{

        public PT4MNonPAE_PhysPage() : base("4-Mbyte", 22, 39, 0, 21)
        {
        }

        /// <summary>
        /// Bits 13-20 move up to bits 32-39 while bits 22-31 stay in place. For example, a high
        /// field of 0x01 and a low field of 0x003 give 0x100C00000.
        /// </summary>
        public override ulong GetBase(ulong address)
        {
            ulong pageTable = HDTUtilities.GetBitsValue(address, 13, 20) << 32;
            pageTable = pageTable | (HDTUtilities.GetBitsValue(address, 22, 31) << 22);
            return pageTable;
        }
	}
}
