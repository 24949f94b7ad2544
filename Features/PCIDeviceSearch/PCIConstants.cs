/*
 * Limits for PCI bus, device and function counts; the search form checks bus ranges against
 * MaxNumBuses.
 */
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    public class PCIConstants
    {
        public static int  MaxNumBuses = 256;
        public static int MaxNumDevices = 32;
        public static int MaxNumFunctions = 8;
    }
}
