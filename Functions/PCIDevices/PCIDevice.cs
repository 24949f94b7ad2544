using System;
using System.Collections;

using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.PCIDevices
{
    /// <summary>
    /// This class defines the PCIDevice object
    /// </summary>
    [Serializable]
    public class PCIDevice
    {
        /// <summary>
        /// The capability IDs the capability search stops at.
        /// </summary>
        public enum SpecialCapabilityID : ulong
        {
            PCI_X_CAP_ID = 0x07,
            PCI_EXPRESS_CAP_ID = 0x10
        }

        #region: Class Members
		private string m_StrVendorName;
        private string m_StrVendorID;			// VendorID
		private string m_IntDeviceID;			// DeviceID
        private string m_StrRevisionID;
		private int m_IntBusNumber;				// Bus Number
		private int m_IntDeviceNumber;			// Device Number
		private int m_IntFunctionNumber;		// Function Number
        private ulong m_IntCapabilityID;        // DWORD of the Capability ID
        private string m_StrDeviceName;
        private bool m_BoolDeviceECS;           // Supports extended config space or not

        /// <summary>
        /// This is not a list of the offsets supported by this device, rather
        /// this is a collection of all the registers that are defined for this
        /// type of device.  The register "definitions" are all added to this
        /// PCI device type so that when a PCI device instance of this type is
        /// created, it can create a the RegisterList to contain the in-line
        /// Value and List of offsets pointing to the actual register instances.
        /// </summary>
        private RegisterList m_PCIRegisterList;

        private bool m_HTDevice;
        #endregion: Class Members
        #region: Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public PCIDevice()
        {
        }

        /// <summary>
        /// This constructor takes an ArrayList as a parameter object and fills
        /// in the device properties of the PCIDevice with its contents.
        /// </summary>
        /// <param name="ObjectParameters">This object should be
        /// an ArrayList and contain the PCIDevice properties.</param>
        public PCIDevice(ArrayList ObjectParameters)
        {
            // Fixed slot order, 0 to 11: vendor ID, vendor name, device ID, device name, revision,
            // capability (ulong), bus, device, function, ECS (bool), RegisterList, HT flag. A
            // wrong boxed type throws InvalidCastException.
            m_StrVendorID = ObjectParameters[0].ToString();
            m_StrVendorName = ObjectParameters[1].ToString();
            m_IntDeviceID = ObjectParameters[2].ToString();
            m_StrDeviceName = ObjectParameters[3].ToString();
            m_StrRevisionID = ObjectParameters[4].ToString();
            m_IntCapabilityID = (ulong)ObjectParameters[5];
            // Bus, device and function are parsed as decimal text, so the slots may hold numbers
            // or strings.
            m_IntBusNumber = (int.Parse(ObjectParameters[6].ToString()));
            m_IntDeviceNumber = (int.Parse(ObjectParameters[7].ToString()));
            m_IntFunctionNumber = (int.Parse(ObjectParameters[8].ToString()));
            m_BoolDeviceECS = (bool)ObjectParameters[9];
            m_PCIRegisterList = (RegisterList)ObjectParameters[10];
            m_HTDevice = (bool)ObjectParameters[11];
        }
        #endregion: constructors

        #region: Public method

        public string VendorID
        {
            get { return m_StrVendorID; }
        }

        public string VendorName
        {
            get { return m_StrVendorName; }
        }

        /// <summary>
        /// Get the DeviceID property of the object
        /// </summary>
        public string DeviceID
        {
            // Returned as a string. Platform.GetDeviceId adds it to its "DeviceID " text
            // unchanged.
            get { return m_IntDeviceID; }
        }

        public string DeviceName
        {
            get { return m_StrDeviceName; }
        }

        public string RevisionID
        {
            get { return m_StrRevisionID; }
        }

        /// <summary>
        /// Get the BusNumber property of the object
        /// </summary>
        public int BusNumber
        {
            get { return m_IntBusNumber; }
        }

        /// <summary>
        /// Get the DeviceNumber property of the device
        /// </summary>
        public int DeviceNumber
        {
            get { return m_IntDeviceNumber; }
        }

        /// <summary>
        /// Get the FunctionNumber property of the Device.
        /// </summary>
        public int FunctionNumber
        {
            get { return m_IntFunctionNumber; }
        }

        /// <summary>
        /// Gets a boolean indicating if the device has ECS.
        /// </summary>
        public bool DeviceECS
        {
            get { return m_BoolDeviceECS; }
        }

        /// <summary>
        /// Gets a boolean indicating if the device is one of the
        /// Hypertransport internal devices.  These devices cannot
        /// have their base address changed by software.
        /// </summary>
        public bool HTDevice
        {
            get { return m_HTDevice; }
        }

        /// <summary>
        /// Gets the raw PCIRegister list that is associated with the
        /// PCIDevice Definition (not the expanded PCIDevice Instances).
        /// </summary>
        public RegisterList PCIRegisterList
        {
            // Platform searches this list by ID and by name to map a register back to its HT
            // device.
            get { return m_PCIRegisterList; }
        }

        /// <summary>
        /// Gets the 16-bit device capability ID.  This ID will be
        /// used to correlate between PCIDevices and specific offsets
        /// in the capability ID structure found in the registers
        /// changed or current registers list dialogs.
        /// </summary>
        public ulong CapabilityID
        {
            get { return m_IntCapabilityID; }
        }
        #endregion: Public method
    }
}
