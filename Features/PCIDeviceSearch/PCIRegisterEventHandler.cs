using System;

using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	/// <summary>
	/// Delegate definition for PCIRegisterUI's event.
	/// </summary>
	public delegate void PCIRegisterEventHandler(HDTGridTextBoxObject objHDTTextBox, bool readTarget);
}
