/*
 * Reads one PCI function's configuration space through JTag into a list of 32-bit cells, splits
 * each cell into four display bytes, and groups those bytes into grid objects of the chosen
 * display width. Edits flow back the other way: each group of four display bytes is joined into a
 * hex value, written to its cell on the target, and the bytes are refreshed from that cell.
 * CheckECS uses the device's header type and capability search to set the ECS flag, which selects
 * the 4096-byte extended space over the 256-byte one, and it looks up the device name in the PCI
 * data set. GetHDTMultiBytes must run after GetConfigSpace before DirtyCells or SaveAllToTextFile
 * can see grid objects. The whole state is saved and restored through PCIConfigControllerData,
 * whose reader mode decides how much a restore rebuilds.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Data;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	/// <summary>
	/// Controller class for the PCI Config Space View.
	/// </summary>
	public class PCIConfigSpaceController : IHDTController
	{
		#region Private Variables
		/// <summary>
		/// Used by CheckECS for bus scans and the PCI Express capability search.
		/// </summary>
		private PCIDeviceFactory m_objPCIDeviceFactory = null;
		/// <summary>
		/// One PCICell per 32-bit config-space dword, with index 0 at offset 0; GetConfigSpace and
		/// the ControllerData setter replace the whole list.
		/// </summary>
		private ArrayList m_PCICellList = new ArrayList();
		/// <summary>
		/// One DisplayByte per config-space byte, four per cell in HexByteAt(0..3) order, so byte k
		/// belongs to cell k/4; ExecuteWrite depends on this alignment.
		/// </summary>
		public ArrayList m_PCIDisplayType = null;
		/// <summary>
		/// Holds the bus, device, function, cells, ECS flag, name and display size that
		/// ControllerData hands out for saving and takes back on restore.
		/// </summary>
		public PCIConfigControllerData info = null;
		#endregion

		#region Class Constructor
		/// <summary>
		/// Default constructor for the PCIConfigSpaceController.
		/// </summary>
		public PCIConfigSpaceController()
		{
			m_objPCIDeviceFactory = new PCIDeviceFactory();
			m_PCIDisplayType= new ArrayList();
			// Created here because its declaration further down has no initializer, and
			// GetConfigSpace clears it.
			m_arrGridObjects = new ArrayList();
            info = new PCIConfigControllerData();
		}
		#endregion

		#region Private Variables
		private string			m_filter			= ".PCICS";
		public ArrayList		PCIDispType {get{ return m_PCIDisplayType; }}
		#endregion

		/// <summary>
		/// Each grid object spans displaySize/8 display bytes; only GetHDTMultiBytes fills this
		/// list.
		/// </summary>
		ArrayList m_arrGridObjects = null;
		public string Filter { get{ return m_filter; } }
		public bool				ReaderMode{ get{ return info.m_readerMode; } }

		/// <summary>
		/// Set by GetConfigSpace from its boolECS argument and by CheckECS from the device's
		/// capabilities, so whichever ran last decides.
		/// </summary>
		private bool m_ECS = false;
		public bool ECS { get { return m_ECS; } }

		private string m_deviceName = "";
        public string DeviceName { get { return m_deviceName; } }

		/// <summary>
		/// Retrieves the PCI Config space data from target and stores it in the PCICell arrayList.
		/// </summary>
		/// <param name="busNumber">Bus Number information</param>
		/// <param name="deviceNumber">Device Number information</param>
		/// <param name="functionNumber">Function Number information</param>
		/// <param name="displaySize">Type of Display</param>
		/// <param name="boolECS">Indicator for Extended Configuration Space</param>
        public void GetConfigSpace(int busNumber, int deviceNumber, int functionNumber,
            int displaySize, bool boolECS, string deviceName)
        {
            // Every cell is read from the target; the grid objects are cleared because they refer
            // to the old display bytes, and the caller must call GetHDTMultiBytes again to rebuild
            // them.
            m_PCICellList = GetConfigSpace(busNumber, deviceNumber, functionNumber, displaySize, boolECS, true);
            m_deviceName = deviceName;
            m_arrGridObjects.Clear();
            CreatePCIDisplayByte();
            info.busNumber = busNumber;
            info.deviceNumber = deviceNumber;
            info.functionNumber = functionNumber;
            info.cellList = m_PCICellList;
            info.ecs = boolECS;
            info.deviceName = m_deviceName;
        }

		/// <summary>
		/// Builds a fresh list without touching m_PCICellList, but it does overwrite m_ECS; with
		/// readTarget false the cells are created and never read. ECS gives 1024 dwords (4096
		/// bytes), otherwise 64 dwords (256 bytes).
		/// </summary>
		public ArrayList GetConfigSpace(int busNumber, int deviceNumber, int functionNumber,
			int displaySize, bool boolECS, bool readTarget)
		{
			int	totalEntries;

			ArrayList pciCellList = new ArrayList();
			if (boolECS == true)
			{
				totalEntries = 1024;
				m_ECS = true;
			}
			else 
			{
				totalEntries = 64;
				m_ECS = false;
			}
						
			// The CPU mask comes from the "IO Access Node" property and is the same for every
			// cell, so it is fetched once before the loop.
			ulong cpuMask = JTagLib.Current.GetCpuMask(LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetNode("General", "IO Access Node"), 0);

			for (int index = 0; index < totalEntries; index ++)
			{
				PCICell pciCell;
				pciCell = new PCICell(index, cpuMask, busNumber, deviceNumber, functionNumber, displaySize);
				if (readTarget == true)
					pciCell.ReadTarget();
				pciCellList.Add(pciCell);
			}

			return pciCellList;
		}

        public void WriteChanges()
        {
            ExecuteWrite(false);
        }

        private void ExecuteWrite(bool writeAll)
        {
            // Walks the display bytes four at a time; group i maps to cell i/4, so i = 8 is cell 2
            // at offset 8.
            for (int i = 0; i < m_PCIDisplayType.Count; i += 4)
            {
                String strHexString = string.Empty;
                bool isDirty = false;
                for (int j = i; j < i + 4; j++)
                {
                    DisplayByte ddByte = (DisplayByte)m_PCIDisplayType[j];
                    // With writeAll every group is written; otherwise one dirty byte is enough to
                    // rewrite the whole dword, and its clean neighbours are sent back unchanged.
                    if (ddByte.DataState == VALUE_STATUS.DIRTY || writeAll == true)
                    {
                        isDirty = true;
                    }
                    // Each byte is prepended, so the first byte of the group becomes least
                    // significant: bytes "78","56","34","12" give "12345678".
                    strHexString = ddByte.StrValue + strHexString;
                }
                if (isDirty == true)
                {
                    PCICell cell = UpdatePCICell((i / 4), strHexString);
                    for (int j = i; j < i + 4; j++)
                    {
                        DisplayByte ddByte = (DisplayByte)m_PCIDisplayType[j];
                        // After the write the bytes take their values from the cell and the
                        // WRITTEN state, which replaces the DIRTY state that triggered the write.
                        ddByte.SetValueState(cell.HexByteAt(j - i), VALUE_STATUS.WRITTEN);
                    }
                }
            }
        }

        /// <summary>
        /// Updates all the entries in the PCIGrid.
        /// </summary>
        public void WriteAll()
        {
            ExecuteWrite(true);
        }

		/// <summary>
		/// Returns the total number of dirty grid cells.
		/// </summary>
		/// <returns>Number of Dirty Cells.</returns>
		public int DirtyCells()
		{
			int count = 0;
			// Counts grid objects, not bytes, so a dirty 32-bit object counts once; the result is
			// 0 until GetHDTMultiBytes has filled the list.
			foreach (HDTGridMultiByteObject mActiveCell in m_arrGridObjects)
			{
				if(mActiveCell.DataState == VALUE_STATUS.DIRTY)
					count++;
			}

			return count;
		}

		/// <summary>
		/// Updates the PCICell to the 32 bit value and writes to the target.
		/// </summary>
		/// <param name="index">Starting position of the bits to be updated.</param>
		/// <param name="hexData">Value to be written</param>
		/// <returns>Returns the updated PCICell</returns>
		private PCICell UpdatePCICell(int index, string hexData)
		{
			// index is a cell index, not a byte offset; the hex string is parsed base 16 into
			// Value before WriteTarget sends it.
			PCICell pciCell = m_PCICellList[index] as PCICell;

            pciCell.Value = Convert.ToUInt64(hexData, 16);
			pciCell.WriteTarget();

			return pciCell;
		}

		/// <summary>
		/// Creates the display bytes from the PCI cells.
		/// </summary>
		private void CreatePCIDisplayByte()
		{
			// Rebuilt from the cells' current values, so any DIRTY state held by the old display
			// bytes is discarded.
			m_PCIDisplayType.Clear();
			for (int index = 0; index < m_PCICellList.Count; index ++)
			{
				PCICell cell = m_PCICellList[index] as PCICell;
				for(int byteIndex = 0; byteIndex < 4; byteIndex++)
				{
					DisplayByte ddByte = new DisplayByte(cell.HexByteAt(byteIndex));
					m_PCIDisplayType.Add(ddByte);
				}
			}
		}

		/// <summary>
		/// Generates the MultiByte Objects needed in the GUI based on the displaySize.
		/// </summary>
		/// <param name="dispSize">The size of the MultiByte Objects</param>
		/// <returns>Returns an ArrayList of the HDTGridMultiByteObject</returns>
		public ArrayList GetHDTMultiBytes(string dispSize)
		{
			m_arrGridObjects.Clear();
			// dispSize is in bits, so "8", "16", "32" and "64" give 1, 2, 4 or 8 bytes per grid
			// object; the byte count must be a multiple of this or the inner loop indexes past the
			// end.
			int	iCellCount = (Convert.ToInt32(dispSize) / 8);

			for(int body = 0; body < m_PCIDisplayType.Count; body ++)
			{
				ArrayList	tempHDTByteArray = new ArrayList();
				int	startPos;
				for(startPos = body; startPos < body + iCellCount; startPos++)
				{
					tempHDTByteArray.Add(m_PCIDisplayType[startPos] as DisplayByte);
				}
				
				HDTGridMultiByteObject mActiveCell = new HDTGridMultiByteObject(tempHDTByteArray);
				m_arrGridObjects.Add(mActiveCell);
				// Together with the loop increment this advances body by iCellCount, so groups
				// never overlap: with 4 bytes per object body runs 0, 4, 8 and so on.
				body = body + iCellCount - 1;
			}
			// Recorded so SaveAllToTextFile and a later save or restore use the same width.
			this.info.displaySize = Convert.ToInt32(dispSize);
			return m_arrGridObjects;
		}

		/// <summary>
		/// Save all entries to a text file.
		/// </summary>
		/// <param name="sw">Stream Writer Object</param>
		public void SaveAllToTextFile(StreamWriter sw)
		{
			string strDelimiter = "\t";
            #region Variables
			int rowIncrement = 0;
			int headerIncrement = 0;
            int headerStep = 0;
			#endregion

            sw.WriteLine("PCI Config Space for Device :" + this.info.deviceName);
            sw.WriteLine("Scanned for Bus:" + info.busNumber);
            sw.WriteLine("Scanned for Device Number:" + info.deviceNumber);
            sw.WriteLine("Scanned for Function Number:" + info.functionNumber);

			// 128 bits per row means each text row covers 16 bytes: 16 columns at width 8, 4 at
			// width 32, 2 at width 64. info.displaySize must be nonzero, which GetHDTMultiBytes
			// ensures for widths of 8 or more.
			for (int headerIndex = 0; headerIndex < (128/info.displaySize) ; headerIndex ++)
			{
				sw.Write(strDelimiter + headerStep.ToString("X"));
                // Column labels are byte offsets in hex: at width 32 they read 0, 4, 8, C.
                headerStep = headerStep + info.displaySize / 8;
				// Wider values get extra tabs after each label so the header spans about as wide
				// as the data below it.
				if (info.displaySize == 32)
					sw.Write(strDelimiter);
				else if (info.displaySize == 64)
					sw.Write(strDelimiter + strDelimiter);
			}

			sw.WriteLine();

			for (int headerIndex = 0; headerIndex < (128/info.displaySize) ; headerIndex ++)
			{
				sw.Write(strDelimiter + "-" );
				if (info.displaySize == 32)
					sw.Write(strDelimiter);
				else if (info.displaySize == 64)
					sw.Write(strDelimiter + strDelimiter);
			}
			sw.WriteLine();

			// Row labels count rows in hex (0, 1, 2 …) rather than byte offsets; each row holds
			// 0x10 bytes.
			sw.Write(headerIncrement.ToString("X") + "|" + strDelimiter);
			
			foreach (HDTGridMultiByteObject mGridObject in m_arrGridObjects)
			{
				// The row break is checked before writing, so a new label is written only when
				// another object follows and no empty trailing row appears.
				if ((128/info.displaySize) == rowIncrement) 
				{
					headerIncrement++;

					sw.WriteLine();
					sw.Write(headerIncrement.ToString("X") + "|" + strDelimiter);
					rowIncrement = 0;
				}
				rowIncrement++;
				sw.Write(mGridObject.Data + strDelimiter);
			}
		}

		/// <summary>
		/// Checks if the bus, device and function are associated with a PCI Express device, thereby determinging if ECS is supported.
		/// </summary>
		/// <param name="busNumber">Bus Number</param>
		/// <param name="deviceNumber">Device Number</param>
		/// <param name="functionNumber">Function Number</param>
		public void CheckECS(int busNumber, int deviceNumber, int functionNumber)
		{
			ulong aValue = 0;
			ulong result1 = 0;
			ulong result = 0;
            ulong cpuMask = JTagLib.Current.GetCpuMask(LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetNode("General", "IO Access Node"), 0);

			// Offset 0 reads the dword holding the vendor and device IDs; when BusScan returns
			// false nothing below runs, so m_ECS and m_deviceName keep their earlier values.
			if (m_objPCIDeviceFactory.BusScan(cpuMask, busNumber, deviceNumber, functionNumber, false, 0, ref aValue))
			{
				// All ones is what a PCI configuration read returns when no function answers, so
				// it is treated as no device.
				if (aValue != 0xFFFFFFFF)
				{
					string val = aValue.ToString("X8");
					ulong aValue1 = 0;
					// In the eight-digit hex form the vendor ID is the low word and the device ID
					// the high word: 0xABCD1234 gives the key "1234ABCD".
					string sVendID = val.Substring(4, 4);
					string sDevID = val.Substring(0, 4);
					string Vendev = sVendID.ToString() + sDevID.ToString();
					
					DataRow[] aRow;
					aRow = DataStore.DataSetPCI.Tables[1].Select("VidDid='" + Vendev + "'");
					System.Collections.IEnumerator myEnum;
					myEnum = aRow.GetEnumerator();
					DataRow row;

					// Each matching row overwrites the name, so with duplicates the last row wins;
					// with no match the previous m_deviceName stays.
					while (myEnum.MoveNext())
					{
						row = (System.Data.DataRow) myEnum.Current;
						m_deviceName = row.ItemArray.GetValue(2).ToString();
					}
					

					m_objPCIDeviceFactory.BusScan(cpuMask, busNumber, deviceNumber, functionNumber, true, 0x0E, ref aValue1);
					// Bits 16 to 22 of the returned value are kept as the header type; the 0x7F
					// mask drops bit 7, the multi-function flag of PCI's header-type byte, so
					// multi-function devices still match type 0 or 1.
					aValue1 = aValue1>>16;
					aValue1 = aValue1 & 0x7F;
					result = 0;
					// Type 0 and type 1 headers both keep their capabilities pointer at 0x34. Any
					// other type skips the search, so m_ECS becomes false.
					if (aValue1 == 0x00)
						result = 0x34;
					else if (aValue1 == 0x1)
						result = 0x34;
					
					// When result stays 0, result1 also stays 0, which sends the code to the
					// branch that clears m_ECS.
					if ( result != 0)
						result1 = m_objPCIDeviceFactory.FindPCIExpressCap(busNumber, deviceNumber, functionNumber, result, cpuMask);

                    //Get value from Property Page to see if PCIE has to be shown
                    bool pciePropValue = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetBool("General", "Show PCIe Space");
                    // 0x10 is the PCI Express capability ID, so ECS is enabled only for PCI
                    // Express functions and only when the property allows it.
                    if (result1 == 0x10)
                    {
                        if (pciePropValue == true)
                        {
                            m_ECS = true;
                        }
                        else
                        {
                            m_ECS = false;
                        }
                    }
                    else
                         m_ECS = false;
				}
				else
				{
					// m_ECS is left as it was on this branch.
					m_deviceName = "Unknown Device";
				}
			}
		}


        /// <summary>
        /// Get hands out the live info object, not a copy; set ignores anything that is not
        /// PCIConfigControllerData.
        /// </summary>
        public ControllerData ControllerData
        {
            get
            {
                return info;
            }
            set
            {
                if (value is PCIConfigControllerData)
                {
                    PCIConfigControllerData svData = value as PCIConfigControllerData;
                    this.m_PCICellList = svData.cellList;
                    this.m_ECS = svData.ecs;
                    this.m_deviceName = svData.deviceName;
                    this.info.displaySize = svData.displaySize;

                    // A full rebuild happens only when the saved data equals this controller's
                    // data and was not loaded in reader mode; otherwise the controller switches to
                    // reader mode and only the display bytes are rebuilt, leaving the grid objects
                    // for the caller to create.
                    if (info.Equals(svData) == true
                        && svData.m_readerMode == false)
                    {
                        info.m_readerMode = svData.m_readerMode;
                        RetrieveData(svData);
                    }
                    else
                    {
                        this.info.m_readerMode = true;
                        CreatePCIDisplayByte();
                    }
                    this.info.busNumber = svData.busNumber;
                    this.info.deviceNumber = svData.deviceNumber;
                    this.info.functionNumber = svData.functionNumber;
                    this.info.cellList = svData.cellList;
                    this.info.ecs = svData.ecs;
                    this.info.deviceName = svData.deviceName;
                }
            }
        }

        /// <summary>
        /// Repopulate the grid and create MultiBytes from the data 
        /// retrieved from serialized file
        /// </summary>
        /// <param name="sData"></param>
        public void RetrieveData(PCIConfigControllerData sData)
        {
            // Placeholder bytes, four per cell, give the first GetHDTMultiBytes call the right
            // count before real values exist.
            m_PCIDisplayType.Clear();
            
            for (int index = 0; index < m_PCICellList.Count; index++)
            {
                // Populate the PCIDisplayType array list 
                for (int byteIndex = 0; byteIndex < 4; byteIndex++)
                {
                    DisplayByte ddByte = new DisplayByte();
                    m_PCIDisplayType.Add(ddByte);
                }
            }
            // GetHDTMultiBytes clears, refills and returns the same list that m_arrGridObjects
            // already refers to.
            m_arrGridObjects = GetHDTMultiBytes(sData.displaySize.ToString());
            //Populates m_PCIDisplayType array list with DisplayBytes
            CreatePCIDisplayByte();
            //Populate the HDTMultiBytes
            ArrayList multiByteArray = new ArrayList(m_arrGridObjects.Count);
            // This call rebuilds the grid objects over the display bytes that CreatePCIDisplayByte
            // has just filled from the cells, replacing the groups built over placeholders.
            multiByteArray = GetHDTMultiBytes(sData.displaySize.ToString());
            // Step: Copy the HDTMultiByteObjects
            for (int cellCounter = 0; cellCounter < m_arrGridObjects.Count; cellCounter++)
            {
                ((HDTGridMultiByteObject)m_arrGridObjects[cellCounter]).Data
                    = ((HDTGridMultiByteObject)multiByteArray[cellCounter]).Data;
            }
        }
	}
    #region PCIConfigControllerData Class
    /// <summary>
    /// The string keys written by GetObjectData must match those read by the deserialization
    /// constructor, or loading a saved view fails.
    /// </summary>
    [Serializable]
    public class PCIConfigControllerData : ControllerData
    {
        // Data elements to be stored in the serialized file
        #region Data Members
        public int busNumber;
        public int deviceNumber;
        public int functionNumber;
        public int displaySize;
        public bool ecs;
        public string deviceName;
        /// <summary>
        /// Stores the PCICell objects themselves, so a restored view shows the saved values without
        /// reading the target.
        /// </summary>
        public ArrayList cellList = new ArrayList();
        #endregion

        // Default Constructor
        public PCIConfigControllerData() : base() { }

        // Constructor X - Used for serialization
        public PCIConfigControllerData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // Initialize the Cell ArrayList
            cellList = new ArrayList();

            // These keys are read outside the try, so a stream lacking any of them throws from the
            // constructor instead of falling back to reader mode.
            busNumber = (int)info.GetValue("busNumber", typeof(int));
            deviceNumber = (int)info.GetValue("deviceNumber", typeof(int));
            functionNumber = (int)info.GetValue("functionNumber", typeof(int));
            cellList = (ArrayList)info.GetValue("cellList", typeof(ArrayList));
            displaySize = (int)info.GetValue("displaySize", typeof(int));
            ecs = (bool)info.GetValue("ecs", typeof(bool));
            deviceName = (string)info.GetValue("deviceName", typeof(string));

            // A missing "Controller_m_revKeys" is caught, logged and sets reader mode, which makes
            // the controller's setter skip the full rebuild.
            m_readerMode = false;
            try
            {
                m_revKeys = (int[])info.GetValue("Controller_m_revKeys", typeof(int[]));
            }
            catch (Exception exc)
            {
                Logger.log.Error("PCIConfigControllerData", exc);
                m_readerMode = true;
            }
        }

        // Method to serialize the members of this class
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("busNumber", busNumber);
            info.AddValue("deviceNumber", deviceNumber);
            info.AddValue("functionNumber", functionNumber);
            info.AddValue("cellList", cellList);
            info.AddValue("displaySize", displaySize);
            info.AddValue("ecs", ecs);
            info.AddValue("deviceName", deviceName);
        }
    }
    #endregion // PCIConfigControllerData Class End
}
