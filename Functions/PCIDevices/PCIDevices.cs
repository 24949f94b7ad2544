using LANLETRA.HDT.Functions.DataType;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Functions.PCIDevices
{
	/// <summary>
	/// delegates for NotifyPCIDeviceFound event
	/// </summary>
	public delegate void PCIDeviceFoundEventHandler( PCIDevice device );

	/// <summary>
	/// delegates for NotifyPCIRefreshGUI event
	/// </summary>
	public delegate void PCIRefreshGui();
}
