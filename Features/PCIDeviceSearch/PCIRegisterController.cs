/*
 * Builds a one-row grid of register cells for a single PCI function, chosen by node, bus, device
 * and function number. It tracks the device name and wires each register's write event so the
 * matching cell reloads. GetRegisters gets its list from GetPCIRegisters, which takes it from the
 * platform's device list or builds it after a bus scan. The resulting view is kept in m_registers,
 * in info, and as the single entry of m_arrayListRegisters. RegisterDirty, Read, the write methods
 * and the save and Perl-code methods all work on that entry through HDTGridObject. Setting
 * ControllerData unhooks the write handlers with Dispose and restores a view with RetrieveData.
 */
using System;
using System.Collections;
using System.Windows.Forms;


using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.DB;
using log4net;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{    
    /// <summary>
    /// Loads, reads and writes the PCI registers of a device.
    /// </summary>
    [Serializable()]
    public class PCIRegisterController : IHDTController, IDisposable
    {
        #region Members
        /// <summary>
        /// Returned unchanged by Filter; nothing in this class assigns it again.
        /// </summary>
        private string m_filter = ".PCIRS";
        /// <summary>
        /// Indexed as [page][row][cell], but only m_registers[0][0] is filled, with one cell per
        /// register; the write handler and Dispose walk it.
        /// </summary>
        protected HDTGridTextBoxObject [][][] m_registers = null;
        /// <summary>
        /// Snapshot of the last loaded view, its register list, the device address and name, plus
        /// reader mode; the ControllerData getter hands this object out and the setter compares
        /// against it.
        /// </summary>
        public PCIRegisterControllerData info = null;
        PCIDeviceFactory m_objDeviceFactory;
        /// <summary>
        /// GetRegisters and RetrieveData both clear this list before adding, so it holds at most
        /// one view after either runs.
        /// </summary>
        protected ArrayList m_arrayListRegisters = new ArrayList();
        private string m_deviceName = "";
        #endregion
        #region Event Handlers
        /// <summary>
        /// Raised once per cell, with true, as cells are built in GetRegisters or restored in
        /// RetrieveData.
        /// </summary>
        public event PCIRegisterEventHandler PCIRegisterFound;
        #endregion   
        #region Constructors
        public PCIRegisterController()
        {

            m_objDeviceFactory = new PCIDeviceFactory();
            info = new PCIRegisterControllerData();
        }
        #endregion
        #region Overrides and Properties


        public string Filter 
        {
            get { return m_filter; }
        }

        /// <summary>
        /// Comes from info; the ControllerData setter forces it to true when incoming data does not
        /// equal info.
        /// </summary>
        public virtual bool ReaderMode
        {
            get {return info.m_readerMode;}

        }

        #endregion

        #region Functions
        /// <summary>
        /// Fills the Grid of each device with PCI Registers 
        /// </summary>
        /// <param name="nodeNumber">Node Number of the device</param>
        /// <param name="busNumber">Bus Number of the device</param>
        /// <param name="deviceNumber">Device Number of the device</param>
        /// <param name="functionNumber">Function Number of the device</param>
        /// <returns>view</returns>
        public HDTGridTextBoxObject[][][] GetRegisters (int nodeNumber, int busNumber, int deviceNumber, int functionNumber)
        {
            // Reset first, so a device that matches no name lookup keeps this placeholder.
            m_deviceName = "Unknown Device";
  
            // Fallback view with one empty row, so callers and RegisterDirty still find a
            // zero-length [0][0] when no register list comes back.
            HDTGridTextBoxObject[][][] view = new HDTGridTextBoxObject[1][][] { new HDTGridTextBoxObject[1][] { new HDTGridTextBoxObject[0] } };
            RegisterList regList =  GetPCIRegisters(nodeNumber,busNumber,deviceNumber,functionNumber);
            if (regList != null)
            {                
				// The list returned here, not the one from GetPCIRegisters, is what the cells wrap
				// and what info stores.
				regList = RegisterUtilities.GetCurrBuildRegList(regList);
                view = new HDTGridTextBoxObject [1][][];
                view[0] = new HDTGridTextBoxObject[1][];
                view[0][0] = new HDTGridTextBoxObject[regList.Registers.Count];
                
                for(int i = 0 ; i < view[0][0].Length ; i++)
                {
                    // Pumps pending UI messages between cells, so handlers can run while the view
                    // is only partly built.
                    Application.DoEvents();
                    // Each register is also subscribed to OnRegisterWrite so a write reloads its
                    // cell; Dispose removes these subscriptions.
                    view[0][0][i] = new HDTGridTextBoxObject(regList.Registers[i] as Register);  
                    (regList.Registers[i] as Register).OnRegisterWrite +=new Register.RegisterWriteDelegate(PCIRegisterController_OnRegisterWrite);
                    if(PCIRegisterFound != null)
                    {
                        Application.DoEvents();
                        PCIRegisterFound(view[0][0][i],true);
                    }
                }
                // m_registers is replaced only when a list was built; otherwise the previous view
                // stays for the write handler and Dispose.
                m_registers = view;
            }
            info.view = view;
            info.registerList = regList != null ? regList.Registers : null;
            info.busNumber = busNumber;
            info.deviceNumber = deviceNumber;
            info.functionNumber = functionNumber;
            info.devicename = m_deviceName;

            // Clearing first keeps only this device's view for RegisterDirty and the read and
            // write calls.
            m_arrayListRegisters.Clear();
            m_arrayListRegisters.Add(view);
            return view;
        }

        /// <summary>
        /// Builds the HDT Register List
        /// </summary>
        /// <param name="nodeNumber">Node Number of the device</param>
        /// <param name="busNumber">Bus Number of the device</param>
        /// <param name="deviceNumber">Device Number of the device</param>
        /// <param name="functionNumber">Function Number of the device</param>
        /// <returns>registerList</returns>
        public RegisterList GetPCIRegisters (int nodeNumber, int busNumber, int deviceNumber, int functionNumber)
        {
            UInt64 vendorID = 0;
            UInt64 cpuMask;
            int vidDid = 0;
            RegisterList regList = null;
            // Bus 0, device 24 or above and function 0 to 3 take the list from the platform's
            // device list; for example bus 0, device 24, function 4 falls through to the bus scan
            // instead.
            if (busNumber == 0 && deviceNumber > 23 && functionNumber < 4)
            {
                // If no entry matches the address, regList stays null and the name stays "Unknown
                // Device".
                ArrayList htdevice = Platform.Current.GetAllHTDevices(0);

                for(int i =0; i< htdevice.Count; i++)
                {

                    PCIDevice device = (PCIDevice)htdevice[i];
                    if (device.BusNumber == busNumber && device.DeviceNumber == deviceNumber && device.FunctionNumber == functionNumber)
                    {
                        regList = device.PCIRegisterList;
                        m_deviceName = device.DeviceName;
                        break;
                    }
                }
            }
            else
            {
                cpuMask = m_objDeviceFactory.GetCpuMask(nodeNumber);

				// BusScan fills vendorID by reference; when it returns false, vidDid stays 0 and
				// the list is still built below.
				bool IsEndPointDevice = m_objDeviceFactory.BusScan(cpuMask, busNumber, deviceNumber, functionNumber, false, 0, ref vendorID);
				if (IsEndPointDevice)
				{
					// An all-ones ID is what a PCI configuration read returns where no function
					// answers, so the method returns null and GetRegisters shows the empty view.
					if (vendorID != 0xffffffff)
					{
						try
						{
							// The upper four hex digits are the device ID and the lower four the
							// vendor ID. For example, 0x12345678 gives deviceId "1234", vendorId
							// "5678" and vidDid 0x12345678 = 305419896.
							string venId = vendorID.ToString("X8");
							string vendorId = venId.Substring(4, 4);
							string deviceId = venId.Substring(0, 4);
							// The name lookup key is vendor then device, e.g. "5678"+"1234" =
							// "56781234", while vidDid below is device then vendor.
							GetDeviceName(vendorId, deviceId);
							// A device ID of 0x8000 or more gives a value above int range, so
							// int.Parse throws; the catch logs it and vidDid stays 0, while the
							// name lookup above has already run.
							vidDid = int.Parse(Convert.ToInt64(deviceId.ToString() + vendorId.ToString(), 16).ToString());
						}
						catch (Exception e)
						{
							Logger.log.Error(e.Message);
						}
					}
					else
						return null;
				}
							
                // Reached for both endpoint and non-endpoint scan results, with vidDid 0 when no
                // ID was parsed.
                regList = m_objDeviceFactory.BuildRegisterList(cpuMask,busNumber,deviceNumber,functionNumber,vidDid, false, true);
            }
            return regList;
        }

        /// <summary>
        /// Counts the no. of modified registers on a particular device 
        /// </summary>        
        /// <returns>count</returns>
        public int RegisterDirty() 
        {
            int count = 0;
            HDTGridTextBoxObject[][][] roSelectedView ;
            // Walks every view in RegisterList and counts non-null cells whose DataState is DIRTY;
            // each view must have a [0][0] row.
            for (int n = 0; n < this.RegisterList.Count; n++)
            {
                roSelectedView = (HDTGridTextBoxObject[][][]) this.RegisterList[n];
                if (roSelectedView != null)
                {
                    for (int c = 0; c < roSelectedView[0][0].Length; c++)
                    {
                        if (roSelectedView[0][0][c] != null && roSelectedView[0][0][c].DataState == VALUE_STATUS.DIRTY)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }
        
        /// <summary>
        /// Reads the current register values from the device
        /// </summary>
        public void Read() 
        {
            // Read, WriteChanges and WriteAll all pass page 0 and row 0, the only row this class
            // fills.
            HDTGridObject.Read(RegisterList, 0, 0);
        }
        
        /// <summary>
        /// Writes the modified registers to the device
        /// </summary>
        public void WriteChanges() 
        {
            HDTGridObject.WriteChanges(RegisterList, 0, 0);
        }
        
        /// <summary>
        /// Writes all the registers with the displayed values
        /// </summary>
        public void WriteAll() 
        {
            HDTGridObject.WriteAll(RegisterList, 0, 0);
        }

        
        /// <summary>
        /// Reloads every cell whose TargetData is the very register object that was written,
        /// compared by reference, so the grid shows the new value.
        /// </summary>
        protected void PCIRegisterController_OnRegisterWrite(Register sender, RegisterArgs e)
        {

            for (int i = 0; i < m_registers.Length; i++)
            {
                if (m_registers[i] != null)
                {
                    for (int j = 0; j < m_registers[i][0].Length; j++)
                    {
                        if (m_registers[i][0][j].TargetData != null)
                        {
                            if (sender == m_registers[i][0][j].TargetData)
                            {
                                m_registers[i][0][j].ReloadData();
                            }
                        }
                    }
                }
            }
        }

        private void GetDeviceName(string vendorID,string deviceID)
        {

            string vidDid = vendorID.ToString() + deviceID.ToString();
            string filterExpression ="VidDid='" + vidDid  + "'" ;
            // Selects rows of the second table whose VidDid column equals the key; if several
            // match, the third column of the last one sets the name, and if none match the name is
            // unchanged.
            System.Data.DataRow[] Rows =DataStore.DataSetPCI.Tables[1].Select(filterExpression);
            // Collection of all rows in the table 
            foreach (System.Data.DataRow r in Rows) 
            // use the foreach method to walk through each row in the table
            {
                m_deviceName =r.ItemArray.GetValue(2).ToString();
            }
        }

        public void SaveAllToTextFile(System.IO.StreamWriter sw)
        {
            HDTGridObject.SaveToTextFile(RegisterList,0,0,sw,true);
        }

        public void PerlCodeRefresh(System.IO.StreamWriter sw,int node)
        {
            HDTGridObject.PerlCodeRead(RegisterList,node,0,0,0,sw,false); 

        }

        public void PerlCodeWriteChanged(System.IO.StreamWriter sw,int node)
        {
            HDTGridObject.PerlCodeWriteChanges(RegisterList,node,0,0,0,sw,false);
        }

        public void PerlCodeWriteAnyway(System.IO.StreamWriter sw,int node)
        {
            // The node overload passes true for the first flag; the overload below uses node 0 and
            // passes false.
            HDTGridObject.PerlCodeWriteAll(RegisterList,node,0,0,0,sw, true, false);

        }

        public void PerlCodeWriteAnyway (System.IO.StreamWriter sw) 
        {
            HDTGridObject.PerlCodeWriteAll (RegisterList,0,0,0,0,sw,false,false);
        }

        
        #endregion

       #region Accessors
        /// <summary>
        /// Returns the field itself, so callers share and can change the same list the methods
        /// above use.
        /// </summary>
        public ArrayList RegisterList
        {
            get {return m_arrayListRegisters;}
        }

        public string DeviceName
        {
            get {return m_deviceName;}
        }
        #endregion
        
        #region Data

        public virtual ControllerData ControllerData 
        {
            set	
            {
                // Values of any other type are ignored, with no Dispose and no restore.
                if ( value is PCIRegisterControllerData )
                {
                    PCIRegisterControllerData con = value as PCIRegisterControllerData;                    
                    // On a match only the address, name, revision keys and reader mode are copied
                    // into info; its view and register list are kept.
                    if(info.Equals((ControllerData)con))
                    {
                        info.m_revKeys   = con.m_revKeys;
                        info.busNumber = con.busNumber;
                        info.deviceNumber = con.deviceNumber;
                        info.devicename = con.devicename;
                        info.functionNumber = con.functionNumber;
                        info.m_readerMode = con.m_readerMode;
                    }
                    else
                    { 
                        // Reader mode makes RetrieveData reuse the incoming view objects instead
                        // of building new cells.
                        info.m_readerMode = true;
                    }
                    // Unhooks write handlers from the current cells before RetrieveData replaces
                    // m_registers.
                    Dispose();
                    RetrieveData (con);
                    
                }
            }

            get {return info;}

        }
        
        public void RetrieveData (PCIRegisterControllerData sData) 
        {
            // A null view leaves all current state as it is.
            if (sData.view != null)
            {
                // With a register list and reader mode off, new cells wrap each register and take
                // the saved Data values; the loop runs over the saved view, so the view and list
                // must be the same length.
                if(sData.registerList != null && !info.m_readerMode)
                {
                    m_registers = new HDTGridTextBoxObject [1][][];
                    m_registers[0] = new HDTGridTextBoxObject[1][]; 
                    m_registers[0][0] = new HDTGridTextBoxObject[sData.registerList.Count];
                    for (int i = 0; i < sData.view[0][0].Length; i++)
                    {
                        m_registers[0][0][i] = new HDTGridTextBoxObject(sData.registerList[i] as Register  );
                        m_registers[0][0][i].Data = sData.view[0][0][i].Data;
                        Application.DoEvents();
                        if(PCIRegisterFound != null)
                        {
                            Application.DoEvents();
                            PCIRegisterFound(m_registers[0][0][i],true);
                        }
                    }
                }
                else
                {
                    m_registers = sData.view;
                    for (int i = 0; i < sData.view[0][0].Length; i++)
                    {
                        Application.DoEvents();
                        if(PCIRegisterFound != null)
                        {
                            Application.DoEvents();
                            PCIRegisterFound(sData.view[0][0][i],true);
                        }
                    }
                }
                // The restored view becomes the current one in both branches.
                m_arrayListRegisters.Clear();
                // The name comes from the saved data, not from a new lookup.
                m_deviceName = sData.devicename;
                m_arrayListRegisters.Add(m_registers);
            }
        }
        #endregion
        
        #region IDisposable Members

        public void Dispose()
        {
            if (m_registers != null)
            {
                // Every cell in m_registers[0][0] must be non-null here; only the write
                // subscriptions are removed, and m_registers itself is kept.
                for (int i = 0; i < m_registers[0][0].Length; i++)
                {
                    if (m_registers[0][0][i].TargetData != null)
                    {
                        ((Register)m_registers[0][0][i].TargetData).OnRegisterWrite -= new Register.RegisterWriteDelegate(PCIRegisterController_OnRegisterWrite);
                    }
                }
            }
        }

        #endregion
    
    }
}
