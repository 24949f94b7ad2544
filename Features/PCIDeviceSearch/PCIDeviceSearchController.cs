using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCIDevices;


namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    #region Event Definition
    /// <summary>
    /// Raised for each device found, and again for each saved device when restoring.
    /// </summary>
    public delegate void PCIDeviceUIEventHandler(PCIDevice device);
    #endregion

    [Serializable]
    public class PCIDeviceSearchController : IHDTController
    {
        #region Private Variables 
        /// <summary>
        /// Each bus counts as 8 work units for the progress bar, so the work done divided by 8
        /// gives the index of the bus being scanned.
        /// </summary>
        private const int WorkIncrement = 8;
        private event PCIDeviceUIEventHandler m_deviceFoundEvent;
        /// <summary>
        /// The factory is not serialized, so an instance rebuilt from a stream has no factory until
        /// one is set.
        /// </summary>
        [NonSerialized]private PCIDeviceFactory m_deviceFactory;
        private ArrayList m_pciDeviceList = null;
        private ArrayList m_scanBusArrayList;
        private bool m_useSPB = false;
        private int m_node;
        #endregion

        #region Class Properties
        public ArrayList DeviceList
        {
            get { return m_pciDeviceList; }
        }
        /// <summary>
        /// Property that allows the caller to use or not use the SPB.
        /// </summary>
        public bool UseSPB
        {
            set{ m_useSPB = value; }
        }
        #endregion
        
        #region Class Constructor
        /// <summary>
        /// Default constructor for PCIDeviceSearchController
        /// </summary>
        public PCIDeviceSearchController()
        {
            m_deviceFactory = new PCIDeviceFactory();
            m_scanBusArrayList = new ArrayList();
            m_pciDeviceList = new ArrayList();          
        }
        #endregion

        #region Event Capture
        /// <summary>
        /// Sets the event to inform the consumer when a device is found. Sets
        /// useSPB to true.
        /// </summary>
        /// <param name="deviceFoundEvent">Event to be fired.</param>
        public void CaptureDeviceFoundEvents(PCIDeviceUIEventHandler deviceFoundEvent)
        {
            // Registering a handler always turns on the progress bar, even when the handler is
            // null.
            m_useSPB = true;
            if (deviceFoundEvent != null)
            {
                // Each call adds another subscription, so calling this twice makes every device
                // raise the event twice.
                m_deviceFactory.PCIDeviceFoundEvent +=
                    new PCIDeviceFoundEventHandler(PCIDeviceFoundEvent);
                m_deviceFoundEvent += deviceFoundEvent;
            }
        }

        public PCIRefreshGui OnPCIRefreshGui { set { m_deviceFactory.OnRefreshGui += value; } }


        #endregion

        #region Gather Device Info
        /// <summary>
        /// Begins the process of retrieving device info from busses.
        /// </summary>
        /// <param name="busArray">Busses to search.</param>
        public void GetPCIDeviceInfo(int[] busArray, int node)
        {
            try
            {
                m_node = node;
                //Clear the device list.
                m_pciDeviceList.Clear();
                
                //Clear the busList.
                m_scanBusArrayList.Clear();
                

                for (int busListIndex = 0; busListIndex < busArray.Length; busListIndex++)
                {
                    m_scanBusArrayList.Add(busArray[busListIndex]);
                }

                // If the smart progress bar is to be used capture events...
                if (m_useSPB == true)
                {
                    // The total work is buses times 8, so the controller calls SearchDevice once
                    // for each bus.
                    SmartProgressController smartProgressController = new SmartProgressController(
                        (m_scanBusArrayList.Count * WorkIncrement), 
                        WorkIncrement, 
                        new WorkDelegate(SearchDevice),
                        new CancelDelegate(CancelSearch));
                    smartProgressController.ProgressTitle = "Finding PCI Devices";
                    smartProgressController.StartProgress();
                // Otherwise just return the device objects.
                } 
                else
                {
                    // Without the progress bar no per-device events are forwarded, and the
                    // handlers are dropped for good.
                    m_deviceFoundEvent = null;
                    for (int indexBusList = 0; indexBusList < m_scanBusArrayList.Count; indexBusList++)
                    {
                        m_pciDeviceList.AddRange(m_deviceFactory.Create((int)m_scanBusArrayList[indexBusList], m_node));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// This be passed into SPC to perform the device search work.
        /// </summary>
        /// <param name="e">Event Data.</param>
        private void SearchDevice(ProgressEventArgs e)
        {
            try
            {
                // A cancelled run ends without scanning. A failed scan also ends the run, so buses
                // after the failing one are skipped.
                if (e.WorkIsCancelled == true)
                {
                    e.WorkIsDone = true;
                    return;
                }

                int bus = (int)m_scanBusArrayList[e.OverallCompletedWork / WorkIncrement];
                m_pciDeviceList.AddRange(m_deviceFactory.Create(bus, m_node));                
            }
            catch (Exception ex)
            {
                e.WorkIsDone = true;
                Logger.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Kills any process left over in the middle of determining the
        /// bus scan results.
        /// </summary>
        /// <param name="e"></param>
        private void CancelSearch(ProgressEventArgs e)
        {
            //Stop anything else left to do and get rid of everything 
            // to be completed.
            int startIndex = (e.OverallCompletedWork / WorkIncrement) + 1;
            // Every bus after the current one is removed. This assumes the current index is still
            // in the list, otherwise RemoveRange throws.
            int remainingItems = m_scanBusArrayList.Count - startIndex;
            m_scanBusArrayList.RemoveRange(startIndex, remainingItems);
        }
        /// <summary>
        /// Save devices currently in the device list to a text file.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        public void SaveAllToTextFile(StreamWriter sw)
        {
            string strDelimiter = "\t\t";
            foreach (PCIDevice pciDevice in m_pciDeviceList)
            {
                sw.WriteLine(pciDevice.VendorName +
                strDelimiter +
                pciDevice.VendorID +
                strDelimiter +
                pciDevice.DeviceID +
                strDelimiter +
                pciDevice.RevisionID +
                strDelimiter +
                pciDevice.BusNumber +
                strDelimiter +
                pciDevice.FunctionNumber +
                strDelimiter +
                pciDevice.DeviceName +
                strDelimiter +
                pciDevice.DeviceNumber);
            }
        }
        /// <summary>
        /// Passes on the event from the device factory.
        /// </summary>
        /// <param name="device">PCI device.</param>
        private void PCIDeviceFoundEvent(PCIDevice device)
        {       
            if(m_deviceFoundEvent != null)
            {
                // Lets the UI repaint between devices while the scan runs on the UI thread.
                Application.DoEvents();
                m_deviceFoundEvent(device);
            }
        }
        #endregion
        
        /// <summary>
        /// Method forces a repopulation of objects in the UI
        /// </summary>
        public void RetrieveData()
        {
            // For a serialized instance this method will force the UI population of all
            // devices stored in the serialized file.
            try
            {
                if (m_pciDeviceList != null
                    && m_pciDeviceList.Count > 0)
                {
                    // Counts only the devices that were forwarded to a handler.
                    int i = 0;
                    foreach (PCIDevice device in m_pciDeviceList)
                    {
                        if (m_deviceFoundEvent != null)
                        {
                            Application.DoEvents();
                            m_deviceFoundEvent(device);
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message);
            }
        }


        /// <summary>
        /// Controller data associated with the PCIDeviceSearch controller.
        /// </summary>
        [Serializable]
        public class PCIControllerData : ControllerData, ISerializable
        {
            public PCIControllerData(ArrayList deviceList)
            {
                m_pciDeviceList = deviceList;
            }

            public PCIControllerData(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                m_pciDeviceList = (ArrayList)info.GetValue("PCIDeviceController_m_pciDeviceList", typeof(ArrayList));
            }


            private ArrayList m_pciDeviceList;
            public ArrayList DeviceList
            {
                get{ return m_pciDeviceList;}
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("PCIDeviceController_m_pciDeviceList", this.m_pciDeviceList);
            }

			public override bool Equals(ControllerData cData)
			{
				bool result = false;
				// Two values are equal only if both are PCIControllerData and the base comparison
				// also matches.
				if ((cData is PCIControllerData) == true)
				{
					if(base.Equals((ControllerData)cData) == true)
					{
						result = true;
					}
				}
				return result;
			}
        }
        /// <summary>
        /// This property is used for the serialization functionality in HDT.  It gets 
        /// or sets the controller data to an instance of the inner class PCIControllerData.
        /// </summary>
        public ControllerData ControllerData
        {
            get
            {
                // A new wrapper is made on each get, and it shares the live device list rather
                // than copying it.
                return (new PCIControllerData(m_pciDeviceList));
            }
            set
            {
                if(value is PCIControllerData)
                {                    
                    PCIControllerData data = value as PCIControllerData;
                    // The restored list replaces the current one, and its devices are replayed to
                    // any registered handler.
                    this.m_pciDeviceList = data.DeviceList;
                    RetrieveData();
                }
            }
        }
    }
}
