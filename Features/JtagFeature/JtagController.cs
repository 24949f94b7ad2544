/*
 * Forwards a TAP command for one node's CPU mask to the JTAG library and returns the caller's
 * buffer.
 */
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.JtagFeature
{
    public class JtagController : IHDTController
    {
        public JtagController() { }

        public byte[] WriteData(int node, byte command, byte[] data, ulong bits, bool read)
        {
            ulong mask;

            mask = JTagLib.Current.GetCpuMask(node, 0);
            JTagLib.Current.TAPCommand(mask, command, data, bits, read);

            // Returns the same array reference that was passed in, not a new buffer.
            return data;
        }
    }
}
