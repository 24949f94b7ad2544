using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Data;

using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.HDTProperties;


// PCIDevices PCIDeviceFactory

namespace LANLETRA.HDT.Functions.PCIDevices
{
	/// <summary>
	/// A factory to produce a collection of PCI/HT Devices
	/// </summary>
	public class PCIDeviceFactory
	{
		// Event Stuff
		#region EXT_EVT_CODE
		//******This region is for holding Event based access to the Test from outside this object*******

		/// <summary>
		/// Event handler which gets invoked when a PCI device is encountered.
		/// </summary>
		public event PCIDeviceFoundEventHandler PCIDeviceFoundEvent;
 
		/// <summary>
		/// Event handler which gets invoked when Gui has to be refreshed.
		/// </summary>
		public event PCIRefreshGui OnRefreshGui;

		/// <summary>
		/// Collection of HT Devices.
		/// </summary>
		public static ArrayList HTDeviceCollection
		{
			get{ return m_HTDeviceCollection; }
		}

		//******This region is for holding Event based access to the Test from outside this object*******
		#endregion EXT_EVT_CODE	

		/// <summary>
		/// Initialize the instance of a PCIDeviceFactory
		/// </summary>
		public PCIDeviceFactory()
		{
		}


		#region Methods

		// CreateBusScan returns an array list of PCIDevice
		/// <summary>
		/// Creates a bas scan from a given node.
		/// </summary>
		public ArrayList Create(int bus, int node)
		{
		    ArrayList pciDevs = new ArrayList();
			
		    string vendorID="";
		    string deviceID="";
		    string revisionID="";
		    int classCode = 0;
		    ulong regValue=0x0;
			
			// cpumask for the first processor?s first core is 0x0001
			ulong cpuMask = GetCpuMask(node);

			// Assume the MAX number of devices on a PCI bus is 32 (0:31)
			for (int i=0;i<= 31;i++) 
			{
				// Assume the MAX number of functions for each device is 8 (0:7)
				for (int j=0;j<= 7;j++)   
				{	
					// fire refresh gui
					if (this.OnRefreshGui != null)
					{
						this.OnRefreshGui();
					}
				
					// bus scan							
					if(BusScan(cpuMask, bus, i, j, false, 0x00, ref regValue))
					{
						// A read of all ones means no function answered at this
						// bus/device/function, so nothing is built for it.
						if (regValue!=0xFFFFFFFF)
						{
							PCIDevice pciDev = null;
				
							// assign the register values to the appropriate variables
							string regStr = regValue.ToString("X8");
							// The low 16 bits of the first dword are the vendor ID and the high 16
							// bits the device ID; for 0x12341022 that gives vendor "1022" and
							// device "1234".
							vendorID = regStr.Substring(4,4);
							deviceID = regStr.Substring(0,4);
						
							// read 8 offset for R08 revision
							if (BusScan(cpuMask, bus, i, j, true, 0x08, ref regValue)) 
							{
								// The revision is the low byte of the dword at 0x08.
								revisionID = regValue.ToString("X16").Substring(14,2);
								// The cast binds before the shift, so the value is truncated to
								// int first and then shifted arithmetically; a class code of 0x80
								// or more comes out negative.
								classCode= (int) regValue>>24;
							}
							pciDev = this.BuildPCIHTDeviceObject(vendorID, 
								                                 deviceID, 
								                                 revisionID, 
								                                 classCode, 
								                                 bus, 
								                                 i, 
								                                 j, 
								                                 false, 
								                                 cpuMask, 
								                                 true
								                                 );
							pciDevs.Add(pciDev);
							
							if (this.PCIDeviceFoundEvent != null)
							{
								this.PCIDeviceFoundEvent(pciDev);
							}
							// Only function 0 carries the multi-function flag; when bit 23 of
							// dword 0x0C (bit 7 of the header type byte) is clear, functions 1..7
							// are skipped.
							if (j == 0)
							{
								// read 0xC to determine whether a single function device or not
							    BusScan(cpuMask, bus, i, j, true, 0x0C, ref regValue);
								if ((regValue & 0x800000) == 0)
									break;
							}
						} // if busscan
					}
				} // internal loop - for function
			} // external loop - for devices

			return pciDevs;
		} // Create
		//******************************************************************************************
		/// <summary>
		/// Scan a bus for a given device.
		/// </summary>
		public bool BusScan(ulong cpuMask, int bus, int device, int function, bool offSet, ulong offSetValue, ref ulong regValue) 
		{			
			bool result = false;
			try
			{
				// Is DBRdyAsserted
				if (JTagLib.Current.GetDBRdyAsserted(cpuMask))
				{
					// DevF0Reg0	
					regValue = 0x80000000;

					// shift bus over
					regValue |= (ulong)bus << 16;
					
					// shift device over
					regValue |= (ulong)device << 11;
					
					// shift function over
					regValue |= (ulong)function << 8;
					
					// clear out bits 2..7
					regValue &= 0xFFFFFF03;
					
					// Are we looking for an offset
					if (offSet)
					{
						// The offset is ORed in after the mask, so bits 0..1 of offSetValue
						// survive; an offset that is not dword aligned, such as 0x0E, ends up in
						// the address as given.
						regValue |= offSetValue;
					}

					// Write the DIPSADR_ENA_R
					JTagLib.Current.HDT_Write(cpuMask, 
						JTagLibWrapper.ADDRTYPE_IO, 
						0xCF8, 
						32, 
						regValue);
					
					// Read out the DIPADR_RSLT_R
					regValue = JTagLib.Current.HDT_Read(cpuMask, 
						JTagLibWrapper.ADDRTYPE_IO, 
						0xCFC, 
						32); 

					result = true;
				}//if
			}
			catch (Exception ex)
			{
				// Errors are only logged; the caller sees false and must not trust regValue.
				Logger.log.Error(ex.Message+":"+bus+":"+device+":"+function);
			}
			return result;
		} // ulong BusScan

		// PadLeftZeros pad left with zeros
		/// <summary>
		/// Pad left 0 out to 8 digits.
		/// </summary>
		public string PadLeftZeros(string regValue) 
		{
			regValue = regValue.PadLeft(8,'0'); 
			return regValue;	
		}
		
		/// <summary>
		/// Get CPU Mask of a given node.
		/// </summary>
		public ulong GetCpuMask(int nodeNumber)
		{
			return JTagLib.Current.GetCpuMask(nodeNumber, 0 /*First core*/);
		}

		private PCIDevice BuildPCIHTDeviceObject(string vendorIDString, 
			string deviceID, 
			string revisionID, 
			int classCode, 
			int busNumber,
			int deviceNumber,
			int functionNumber,
			bool	 boolHTDevice,
			ulong cpuMask,
			bool scanForHeader
			)
		{
			ArrayList devProps = new ArrayList();

			string vidDidString = vendorIDString.ToString() + deviceID.ToString();

			string vendorName = "";
			string className = "";
			// Device ID followed by vendor ID, read as hex, rebuilds the original dword; it is
			// passed on as the key for HT register lists.
			int deviceIDVendorID = Convert.ToInt32(deviceID.ToString() + vendorIDString.ToString(), 16);
			ulong pciEXP=0x0;
			ulong offsetRegister =0x0;
			ulong regValue=0x0;
			bool pCIeSpace = false;

			// Arraylists to store the information from the filtered datatables.
			DataRow[] drVendorResults = DataStore.DataSetPCI.Tables[0].Select("VendorIdString='"+vendorIDString+"'");
			// Both lookups splice the ID strings straight into the filter expression, so the
			// strings must be plain hex digits.
			DataRow[] drVidDidResults = DataStore.DataSetPCI.Tables[1].Select("VidDid='"+vidDidString+"'");
			IEnumerator isClassID = drVidDidResults.GetEnumerator();
			IEnumerator isVenNme = drVendorResults.GetEnumerator();
     		DataRow rowItemID;
			// store the name
			while (isClassID.MoveNext()) 
			{
				rowItemID = (DataRow)isClassID.Current;
				// If several rows match, the last one wins; column 2 holds the name.
				className = rowItemID.ItemArray.GetValue(2).ToString();
			}
			DataRow rowItemVen;
			// store the name
			while (isVenNme.MoveNext()) 
			{
				rowItemVen = (DataRow)isVenNme.Current;
				vendorName = rowItemVen.ItemArray.GetValue(2).ToString();
			}
			if (className.Length == 0)
			{
				// The class name from the database takes priority; the class code is only a
				// fallback when no VidDid row matched.
				className = ClassCodeToClassType(classCode);
			}
			if (vendorName.Length == 0)
			{
				vendorName = "Unknown Vendor";
			}

			// The order of devProps is the contract with the PCIDevice constructor, so inserting
			// or reordering entries shifts every later field.
			devProps.Add(vendorIDString);
			devProps.Add(vendorName);
			devProps.Add(deviceID);
			devProps.Add(className);
			devProps.Add(revisionID);

			// BUS SCAN offset = 0x0E Value = 0x8001  nad = 0b0000 0x000
			// BUS SCAN offset = 0x0E Value = 0x8100  sad = 0b0000 0x001
			//	header = 0b000 0000 = single function
			//  header = 0b000 0001 = multi function
	
			//  Read Offset = 0x0E h 
			BusScan(cpuMask, busNumber, deviceNumber, functionNumber, true, 0x0E, ref regValue);													
			// shift 16 bits to move right
			regValue >>= PCIDeviceConstants.READ_HEADER_SHIFT16; 
			// mask out header bits to just 7 low order bits 
			regValue &=  PCIDeviceConstants.READ_HEADER_MASK_7BITS; 
			// A header type other than 0 or 1 leaves this at zero, so no capability search is done
			// and pciEXP stays 0.
			offsetRegister = 0x0;

			if (regValue == 0x0)
			{
				// device is single function THi or TMd
				offsetRegister = 0x34;
			}
			else if (regValue == 0x1)
			{
				// PCI-to-PCI bridge header, whose capabilities pointer is also at 0x34
				offsetRegister = 0x34;
			}

			// To tell the firmware you can start scanning for 
            // the pciexpress capability you supply a nonzero value inside the lo order byte and a zero in the high order byte.
			if (offsetRegister != 0x0)
			{
                pciEXP = FindPCIExpressCap(busNumber, deviceNumber,functionNumber,offsetRegister, cpuMask);
			}

            devProps.Add(pciEXP);
            devProps.Add(busNumber);
            devProps.Add(deviceNumber);
            devProps.Add(functionNumber);
            
            pCIeSpace = PropertyPage.GetBool("General", "Show PCIe Space");
            // Check if SSID Register has to be read.
            if (pciEXP == 0x10 && pCIeSpace != false)
            {
                devProps.Add(true);
            }
            else
            {
                devProps.Add(false);
            }
			devProps.Add(BuildRegisterList(cpuMask, 
				busNumber, 
				deviceNumber, 
				functionNumber, 
				deviceIDVendorID, 
				boolHTDevice, 
				scanForHeader));
			
			if (boolHTDevice)
			{
				devProps.Add(true);
			}
			else 
			{
				devProps.Add(false);
			}
			PCIDevice pciDev = new PCIDevice(devProps);
			
			
			return pciDev;
		}


		// Converts classcode to descriptive text
		/// <summary>
		/// Converts ClassCode to the class type.
		/// </summary>
		public string ClassCodeToClassType(int classCode)
		{
				
			// http://pcidatabase.com/class_codes.php
		
			if (classCode == 0)
					return "Unknown PCI Device"; 
			if (classCode == 1)
					return "Mass storage controller"; 
			if (classCode == 2)
					return "Network controller"; 
			if (classCode == 3)
					return "Display controller"; 
			if (classCode == 4)
					return "Multimedia device"; 
			if (classCode == 5)
					return "Memory Controller"; 
			if (classCode == 6)
					return "Bridge Device"; 
			if (classCode == 7)
					return "Simple communications controller"; 
			if (classCode == 8)
					return "Base system peripheral"; 
			if (classCode == 9)
					return "Input device"; 
			if (classCode == 10)
					return "Docking Station"; 
			if (classCode == 11)
					return "Processor"; 
			if (classCode == 12)
					return "Serial bus controller"; 
			return "Unknown PCI Device"; 			
			
		} // ClassCodeToClassType

		// buildRegisterList
		/// <summary>
		/// Builds Register List
		/// </summary>
		public RegisterList BuildRegisterList(ulong cpuMask, int busNumber, int deviceNumber, int functionNumber, int deviceIDVendorID, bool htDevice, bool scanForHeader)
		{
			// get the header field for the type of RegisterList to construct
			ulong regValue = 0x0;
			ulong readHeaderOffset = 0x0E;
			
			if (scanForHeader)
			{
				BusScan(cpuMask, busNumber, deviceNumber, functionNumber, true, readHeaderOffset, ref regValue);
			}
				
			// With the dword at offset 0x0E padded to 8 hex digits, character 3 is bits 16..19,
			// the low nibble of the header type. When scanForHeader is false regValue stays 0,
			// which selects header 0.
			string regResults = PadLeftZeros(regValue.ToString("X")).Substring(3,1);
				
			if (regResults == "0")
			{
				if (htDevice)
				{
					// HT devices are numbered from 24 up, one per node, so device 24 maps to node
					// list entry 0.
					int revKey = ((Node)Platform.Current.NodeList[deviceNumber - 24]).RevKey;
					return RegisterList.CreateHTRegisterList(DataStore.PCIHeader0, cpuMask, busNumber, deviceNumber, functionNumber, revKey, deviceIDVendorID);
				}
				else
				{
					// Create standard reglist
					return RegisterList.CreatePCIRegisterList(DataStore.PCIHeader0, cpuMask, busNumber, deviceNumber, functionNumber);
				}
			}
			else if (regResults == "1")
			{
				if (htDevice)
				{
					int revKey = ((Node)Platform.Current.NodeList[deviceNumber - 24]).RevKey;
					return RegisterList.CreateHTRegisterList(DataStore.PCIHeader1, cpuMask, busNumber, deviceNumber, functionNumber, revKey, deviceIDVendorID);
				}
				else
				{
					// Create standard reglist
					return RegisterList.CreatePCIRegisterList(DataStore.PCIHeader1, cpuMask, busNumber, deviceNumber, functionNumber);
				}
			}
					
			// A header type other than 0 or 1 yields no register list, and null is stored in the
			// device properties.
			return null;
			
			
		} // buildRegisterList

	
		// Create HT Devices
		/// <summary>
		/// Create HT Devices By Node Number.
		/// </summary>
		public static ArrayList  CreateHTDevices(int intNodeNumber)
		{			
			// The collection is built once and cached for all callers, so later calls return the
			// first result whatever node number they pass.
			if (m_HTDeviceCollection != null)
				return m_HTDeviceCollection;
			m_HTDeviceCollection = new ArrayList();
			
			PCIDeviceFactory ht = new PCIDeviceFactory();
					
			string vendorID="";
			string deviceID="";
			string revisionID="";
			int classCode=0;

			// ht devices are stored on bus 0
			int busNumber;
			int deviceNumber;
			int functionNumber;
				
			ulong regValue=0x0;
			int[] cpuCores = Platform.Current.CoresPerNode;
					
			// static node and core info
			PCIDeviceConstants htDevConst = new PCIDeviceConstants();

			// query
			ulong cpuMask=JTagLib.Current.GetCpuMask(intNodeNumber, 0 /*First core*/);
					
			// one core per node
			for (int coreCount=0; coreCount < cpuCores.Length; coreCount++)
			{	
				// read the pci header from the body - scan all ht functions
				for (int scanFunc=0; scanFunc < htDevConst.HTFunctions.Length; scanFunc++)  
				{	
					// functionNumber is reset to zero here, so the check below always passes; the
					// real function number is set from scanFunc further down.
					functionNumber = 0x0;
					// HT function IDs come from the constants table rather than from a bus read.
					regValue =  htDevConst.HTFunctions[scanFunc];
					if (functionNumber == 0x0)
					{
						if (regValue != 0xFFFFFFFF)
						{
							try
							{
								// assign the register values to the appropriate variables
								string regStr = regValue.ToString("X8");
								vendorID = regStr.Substring(4,4);
								deviceID = regStr.Substring(0,4);
								revisionID = "00";
							
								// classCode is never changed from 0, so HT devices are always
								// placed on bus 0.
								busNumber = classCode;
								deviceNumber = coreCount + 24;
								functionNumber = scanFunc;
				 
								m_HTDeviceCollection.Add(ht.BuildPCIHTDeviceObject(vendorID, 
																				   deviceID, 
																				   revisionID, 
																				   0, 
																				   busNumber, 
																				   deviceNumber, 
																				   functionNumber, 
																				   true,
																				   cpuMask,
																				   false));
							}
							catch (Exception ex)
							{
								Logger.log.Error(ex.Message);
							}
						} // if busscan
					}
				} // internal loop - for function
			} // external loop - for devices

			// An empty result returns null but leaves an empty cached list, so later calls get the
			// empty list rather than null.
			if (m_HTDeviceCollection.Count > 0)
				return m_HTDeviceCollection;	
			else
				return null;
		} // CreateHTDevices

		// FindPCIExpressCap method
		/// <summary>
		/// Finds PCI Express Capabilities.
		/// </summary>
		public ulong FindPCIExpressCap(int bus, int dev, int fun, ulong capOffset, ulong cpuMask) 
		{

			// This caps the capability walk at 256 hops, so a looping pointer chain cannot hang
			// the scan.
			ulong limitCount = 0x100;
			ulong regValue = 0x00;

			// BUS SCAN offset = 0x0E Value = 0x8001  nad = 0b0000 0x000
			// BUS SCAN offset = 0x0E Value = 0x8100  sad = 0b0000 0x001
			//	header = 0b000 0000 = single function
			//  header = 0b000 0001 = multi function
	
			//  Read the capability pointer
			BusScan(cpuMask, bus, dev , fun , true , capOffset , ref regValue);													
			
			
			bool capCheck = false;
			ulong regValueCap=0x0;
			ulong nxtPtr=0x0;
			ulong timeOut = limitCount;
			
			// The capability pointer is the low byte; a value of 0 or 0xFF ends the walk with
			// nothing found.
			regValue &= 0xFF;
			
			while ((timeOut > 0x0) && 
				  (capCheck == false) && 
					// CAP_PTR
				  (regValue != 0x0) && 
				  (regValue != 255))
			{	
				// Reg 0x0 is the PCI Express Cap Reg
				BusScan(cpuMask, bus, dev , fun , true ,regValue , ref regValue);													
				// Each entry is read at its own offset; the low byte is the capability ID and the
				// next byte points to the next entry.
				regValueCap = (regValue & 0xFF);

				// Reg 0x2 is next ptr 
				nxtPtr		= regValue & 0xFF00;
				nxtPtr >>= 8;

				// The search stops at either ID 0x10 or ID 0x07, and that ID is what gets
				// returned.
				if ((regValueCap == 0x10) || 
					(regValueCap == 0x07))
				{
					// exit while loop if there is a match
					capCheck = true;
				}
				else
				{
					// initialize with next ptr value
					regValue = nxtPtr;	
					timeOut--;
				}
			}	
			
			// if the check was not found return zero
			if (capCheck == false) {
				return 0x0;
			}
			
			return regValueCap;

		} // FindPCIExpressCap

		#endregion
		// Local variable declaration
		#region LocalVars

		// Local cache variables
		static ArrayList m_HTDeviceCollection=null;
		#endregion
	} // PCIDeviceFactory
 } // PCIDevices namespace
