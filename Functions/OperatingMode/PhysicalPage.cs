/*
 * Last level of a walk. A shift of 0 makes the entry address base | offset, which is the physical
 * address itself, and TableSize equals the page size in bytes. AddressSize is baseEndBit + 1, for
 * example 52.
 */
namespace LANLETRA.HDT.Functions.OperatingMode
{
    public abstract class PhysicalPage : PageTable
    {
        #region Constructors

        public PhysicalPage(string name, int baseStartBit, int baseEndBit, int linearStartBit, int linearEndBit)
            : base(name + " Physical Page", baseStartBit, baseEndBit, linearStartBit, linearEndBit, 0)
        {
        }
        #endregion Constructors

        public ulong AddressSize
        {
            get { return (ulong)m_baseEndBit + 1; }
        }
    }
}
