/*
 * Serializable record pairing a device name with its base address, both fixed by the constructor
 * and exposed read-only.
 */
using System;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.PCIDevices;

namespace LANLETRA.HDT.Functions.IOApicDevices
{
	// IOApicDevice class
	[System.Serializable]
	public class IOApicDevice 
	{	
		public IOApicDevice( string deviceName, ulong baseAddress )
		{
			m_deviceName = deviceName;
			m_baseAddress = baseAddress;
		}

		// public properties
		public string DeviceName
		{
			get {return m_deviceName;}
		}

		public ulong BaseAddress
		{
			get {return m_baseAddress;}
		}

		//private data
		private string m_deviceName;
		private ulong m_baseAddress;
	}
}
