/*
 * Declares the callback type that is passed one IOApicDevice when a device is found.
 */
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Functions.IOApicDevices
{
	#region delegates for IOApicDevice events
	public delegate void DeviceFoundEventHandler( IOApicDevice device );
	#endregion
}
