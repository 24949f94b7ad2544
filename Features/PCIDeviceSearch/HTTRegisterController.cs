/*
 * Drives a register grid for the HT trace function of every HT node: for each node it wraps a
 * fixed subset of that function's PCI registers in text-box grid objects and, on INTERNAL builds,
 * two extra registers with three check-box bits. CreateRegisters and CreateExtraBits build the
 * per-node arrays once at construction. The write, start/stop and pointer methods then edit or
 * write those objects for one node or for all nodes. Register-write events reload the grid
 * objects, and Dispose detaches these handlers again. The nested data class carries the same
 * arrays so the view can be serialized and restored through the ControllerData property.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.HDTLib;

using System.IO;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.PCB;


namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    public class HTTRegisterController : PCIRegisterController, IDisposable
    {
        //ctrl idex is for deselecting all the holes. 
        const int controlIndex = 4;
        /// <summary>
        /// Positions in each node's register row as CreateRegisters builds it: controlIndex gets
        /// the flush bit and startIndex and stopIndex get the start and stop bits in ApplyTraceBit.
        /// </summary>
        const int startIndex = 5;
        const int stopIndex = 6;        
        
        /// <summary>
        /// Per node, three check boxes: [0] and [1] wrap fields of the register in extra slot 0,
        /// and [2] wraps a field of the register in extra slot 1 when one exists. Null unless the
        /// build is INTERNAL.
        /// </summary>
        HDTGridCheckBoxObject[][] m_extraBits;
        /// <summary>
        /// Indexed [node][view][slot], with one view of two slots per node. Only allocated on
        /// INTERNAL builds, so every use first checks the privilege or null.
        /// </summary>
        HDTGridTextBoxObject[][][] m_extraRegisters = null;
        /// <summary>
        /// Copied from Platform.Current.CoresPerNode when the registers are built, and replaced
        /// from the incoming data by the ControllerData setter.
        /// </summary>
        int[] m_coresPerNode = null;
        /// <summary>
        /// OR-masks for ApplyTraceBit. flushTCB is also tested in ClearTraceControl to decide
        /// whether the Trace Control register is zeroed before a write.
        /// </summary>
        ulong stopNow = 0x80000000;
        ulong startNow = 0x80000000;
        ulong flushTCB = 0x1000;

        /// <summary>
        /// Snapshot handed out through ControllerData. It holds the same array references as the
        /// live fields, not copies.
        /// </summary>
        public HTTRegisterController.HTTRegisterControllerData info = null;
        /// <summary>
        /// Register IDs passed to CreateSubsetListByID, both when building and in Dispose, so both
        /// steps pick the same registers.
        /// </summary>
        ArrayList subsetList = null;
        /// <summary>
        /// Defaults to the build's access privilege. Only the constructor that takes a privilege
        /// overrides it before Init runs.
        /// </summary>
        BUILD_PRIVILEGE m_buildPrivilege = Build.ACCESS_PRIVILEGE;

        public HTTRegisterController()
        {
            Init();
        }
        public HTTRegisterController(BUILD_PRIVILEGE privilege)
        {
            m_buildPrivilege = privilege;
            Init();
        }

        /// <summary>
        /// Fills subsetList before CreateRegisters, which needs it. CreateExtraBits must run after
        /// CreateRegisters because it fills the m_extraRegisters and m_extraBits arrays that
        /// CreateRegisters allocates.
        /// </summary>
        private void Init()
        {
            subsetList = new ArrayList();
            subsetList.Add("1200000000B0");//NbHTTBaseLow0
            subsetList.Add("1200000000B4");//NbHTTBaseHigh0
            subsetList.Add("1200000000B8");//NbHTTLimitLow0
            subsetList.Add("1200000000BC");//NbHTTLimitHigh0
            subsetList.Add("1200000000C0");//NbHTTCoreMask0
            subsetList.Add("1200000000C4");//NbHTTCoreMask1
            subsetList.Add("1200000000C8");//NbHTTCoreMask2
            subsetList.Add("1200000000CC");//NbHTTCoreMask3
            subsetList.Add("1200000000D0");//NbHTTCoreMask4
            subsetList.Add("1200000000D4");//NbHTTCoreMask5
            subsetList.Add("1200000000D8");//NbHTTCoreMask6
            subsetList.Add("1200000000DC");//NbHTTCoreMask7
            subsetList.Add("1200000000E0");//NbHTTFilter0FlushMask0
            subsetList.Add("1200000000E4");//NbHTTFilter0FlushMask1
            subsetList.Add("1200000000E8");//NbHTTFilter0PacketMask0
            subsetList.Add("1200000000EC");//NbHTTFilter0PacketMask1
            
            CreateRegisters();
            if (m_buildPrivilege == BUILD_PRIVILEGE.INTERNAL) 
                CreateExtraBits();
        }

        /// <summary>
        /// Builds one view per HT node from the registers of subsetList on that node's HT trace
        /// function, and binds their writes so that writes made elsewhere reload the grid. Level-50
        /// builds also get the per-node slots that CreateExtraBits fills.
        /// </summary>
        private void CreateRegisters()
        {
            // Node indices 0..Count-1 are also the first index of every per-node array here.
            int nodeCount = Platform.Current.Count;
            info = new HTTRegisterControllerData();
            m_coresPerNode = Platform.Current.CoresPerNode;
            m_registers = new HDTGridTextBoxObject[nodeCount][][];
            if (m_buildPrivilege == BUILD_PRIVILEGE.INTERNAL)
            {
                m_extraRegisters = new HDTGridTextBoxObject[nodeCount][][];
                m_extraBits = new HDTGridCheckBoxObject[nodeCount][];
            }
            for (int node = 0; node < nodeCount; node++)
            {
                PCIDevice device = HTTraceUtilities.GetPCIDeviceFromNode(HTTraceUtilities.HTTRACE_BUS, node, HTTraceUtilities.HTTRACE_FUNCTION);
                RegisterList regList = device.PCIRegisterList.CreateSubsetListByID(subsetList);
                // Each node has exactly one view, index 0. Every other method reads
                // m_registers[node][0].
                m_registers[node] = new HDTGridTextBoxObject[1][];
                m_registers[node][0] = new HDTGridTextBoxObject[regList.Registers.Count];
                for (int i = 0; i < regList.Registers.Count; i++)
                {
                    m_registers[node][0][i] = new HDTGridTextBoxObject(regList.Registers[i] as Register);
                    (regList.Registers[i] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(PCIRegisterController_OnRegisterWrite);
                }
                // Only the outer per-node slot is created here; CreateExtraBits fills its view.
                if (m_extraRegisters != null)
                    m_extraRegisters[node] = new HDTGridTextBoxObject[1][];
            }
            info.view = m_registers;
            info.coresPerNode = m_coresPerNode;
            info.busNumber = HTTraceUtilities.HTTRACE_BUS;
            info.functionNumber = HTTraceUtilities.HTTRACE_FUNCTION;
        }

        /// <summary>
        /// Null only before CreateRegisters has run.
        /// </summary>
        public int[] CoresPerNode { get { return m_coresPerNode; } }

        /// <summary>
        /// Init reads the privilege only once, so setting it afterwards neither creates nor drops
        /// the extra register and bit arrays.
        /// </summary>
        public BUILD_PRIVILEGE BuildPrivilege
        {
            get { return m_buildPrivilege; }
            set { m_buildPrivilege = value; }
        }
         

        /// <summary>
        /// For each node, GetDisableObjects returns two lists. In list [1], item 0 is a register
        /// and item 1 an optional field. In list [0], item 0 is a register and items 1 and 2 are
        /// fields. Each register becomes an extra text box, its fields become check-box sub-fields
        /// of it, and its writes trigger HTTRegisterController_OnRegisterWrite.
        /// </summary>
        private void CreateExtraBits()
        {
            Register reg;
            RegisterField field;
            HDTGridTextBoxObject tbObj, cbObj;
            // Allocation runs as a separate pass so every node has its three bit slots and two
            // register slots before any is filled.
            for (int i = 0; i < m_extraRegisters.Length; i++)
            {
                m_extraBits[i] = new HDTGridCheckBoxObject[3];
                m_extraRegisters[i][0] = new HDTGridTextBoxObject[2];
            }
            for (int node = 0; node < Platform.Current.Count; node++)
            {
                ArrayList[] htObjects = HTTraceUtilities.GetDisableObjects(node);
                reg = htObjects[1][0] as Register;
                m_extraRegisters[node][0][1] = new HDTGridTextBoxObject(reg);
                tbObj = m_extraRegisters[node][0][1];
                field = htObjects[1][1] as RegisterField;
                // With no field, bit slot [2] stays null and this register gets no write handler,
                // so writes to it do not reload its text box.
                if (field != null)
                {
                    m_extraBits[node][2] = new HDTGridCheckBoxObject(field, tbObj);
                    tbObj.AddSubField(m_extraBits[node][2]);
                    (tbObj.TargetData as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(HTTRegisterController_OnRegisterWrite);
                }

                reg = htObjects[0][0] as Register;
                m_extraRegisters[node][0][0] = new HDTGridTextBoxObject(reg);
                cbObj = m_extraRegisters[node][0][0];

                m_extraBits[node][0] = new HDTGridCheckBoxObject(htObjects[0][1] as RegisterField, cbObj);
                m_extraBits[node][1] = new HDTGridCheckBoxObject(htObjects[0][2] as RegisterField, cbObj);
                cbObj.AddSubField(m_extraBits[node][0]);
                cbObj.AddSubField(m_extraBits[node][1]);
                (cbObj.TargetData as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(HTTRegisterController_OnRegisterWrite); 
            }
            // Publishes the arrays into the shared snapshot; CreateRegisters has already set view
            // and the other fields of info.
            info.extraBits = m_extraBits;
            info.extraRegisters = m_extraRegisters; 
        }

        /// <summary>
        /// Rebuilds m_arrayListRegisters so it holds only the given node. Each view array is
        /// wrapped in a one-element outer array, so that node sits at index 0 and the extra
        /// registers follow as a second entry.
        /// </summary>
        public void SetRegisterList(int htNode)
        {
            m_arrayListRegisters.Clear();
            HDTGridTextBoxObject[][][] arr = new HDTGridTextBoxObject[1][][];
            arr[0] = m_registers[htNode];
            m_arrayListRegisters.Add(arr);            
            if (m_buildPrivilege == BUILD_PRIVILEGE.INTERNAL)
            {
                HDTGridTextBoxObject[][][] arrX = new HDTGridTextBoxObject[1][][];
                arrX[0] = m_extraRegisters[htNode];
                m_arrayListRegisters.Add(arrX);
            }
        }

        /// <summary>
        /// Only Trace Control entries that are DIRTY get the zeroing write (writeAll false) before
        /// the pending changes go out.
        /// </summary>
        public void WriteChanges(bool resetControl)
        {
            if (resetControl)
                ClearTraceControl(false, RegisterList);
            WriteChanges();
        }

        /// <summary>
        /// Every Trace Control entry gets the zeroing write, dirty or not, before all values are
        /// written.
        /// </summary>
        public void WriteAll(bool resetControl)
        {
            if (resetControl)
                ClearTraceControl(true, RegisterList);
            WriteAll();
        }

        /// <summary>
        /// Unlike WriteToAllNodesCores, the main and extra registers go in one list, so both are
        /// cleared and written in a single call.
        /// </summary>
        public void WriteChangesToAllNodesCores(int htNode, bool resetControl)
        {
            ArrayList lst = new ArrayList(); 
            lst.Add(m_registers);            
            if (m_buildPrivilege == BUILD_PRIVILEGE.INTERNAL) 
                lst.Add(m_extraRegisters); 
            // Trace Control is cleared on every node only when resetControl is set.
            if (resetControl)
                ClearTraceControl(true, lst);
            HDTGridObject.WriteChangesToAllNodesCores(lst, htNode, 0);
        }

        public void WriteToAllNodesCores(int htNode, bool resetControl)
        {
            ArrayList lst = new ArrayList();
            lst.Add(m_registers);
            // As in WriteChangesToAllNodesCores, Trace Control is cleared only when resetControl
            // is set. The extra registers are written in a separate pass after the main ones.
            if (resetControl)
                ClearTraceControl(true, lst);
            HDTGridObject.WriteToAllNodesCores(lst, htNode, 0);

            if (m_buildPrivilege == BUILD_PRIVILEGE.INTERNAL)
            {
                lst.Clear();
                lst.Add(m_extraRegisters);
                HDTGridObject.WriteToAllNodesCores(lst, htNode, 0);
            }
        }

        /// <summary>
        /// For each Trace Control text box in view 0 of every node, within the scope that writeAll
        /// sets, the hardware register is written to zero first. The text box then goes back to its
        /// pending value, so the caller's next write applies it. This is skipped when the flushTCB
        /// bit is set in that value. Example: data "00000001" AND 0x1000 is 0, so zero is written
        /// first; data "00001001" leaves the register as it is.
        /// </summary>
        private void ClearTraceControl(bool writeAll, ArrayList regList)
        {
            if (regList != null)
            {
                HDTGridTextBoxObject regNode;
                string dataStr;
                foreach (HDTGridObject[][][] subList in regList)
                {
                    if (subList != null)
                    {
                        for (int node = 0; node < subList.Length; node++)
                        {
                            foreach (object retObj in subList[node][0])
                            {
                                if (retObj is HDTGridTextBoxObject)
                                {
                                    regNode = retObj as HDTGridTextBoxObject;
                                    if (regNode.Name == "Trace Control")
                                    {
                                        if (writeAll || regNode.DataState == VALUE_STATUS.DIRTY)
                                        {
                                            //in case writeAll comes through here and the data value isn't read..
                                            if (regNode.DataState == VALUE_STATUS.INITIAL)
                                                regNode.ReadTarget();

                                            // Data is parsed as hex. A Trace Control entry that is
                                            // still empty after the read would make this
                                            // conversion throw.
                                            ulong value = Convert.ToUInt64(regNode.Data, 16);
                                            if ((value & flushTCB) == 0) //TraceEnable has already been set.. If TraceEnable is set then the Hole is being flushed..
                                            {
                                                dataStr = regNode.Data;
                                                // dataStr keeps the edited value, so only the
                                                // hardware gets zero and the grid still holds the
                                                // user's value afterwards.
                                                regNode.Data = 0.ToString();
                                                regNode.WriteReadTarget();
                                                regNode.Data = dataStr;
                                            }
                                        }
                                    }
                                }
                            }
                        }//end for
                    }//end if
                }//end foreach
            }//end outer if
        }//end function


        /// <summary>
        /// Works out new Trace Control and Address Pointer values for one node or all nodes and
        /// stores them only in the grid data. Nothing is written to hardware here. A negative
        /// htNode does nothing, even when allNodesSelected is set.
        /// </summary>
        public void SetPointersToBase(int htNode, bool allNodesSelected)
        {
            int startNode, endNode;
            ulong retCTRL = 0, retADDR = 0, retBASE = 0, retTEST = 0;
            int count = 0; 

            if (htNode >= 0)
            {             
                if (allNodesSelected) { startNode = 0; endNode = Platform.Current.Count; }
                else { startNode = htNode; endNode = startNode + 1; }

                for(int n = startNode; n < endNode; n++)
                {  
                    // Reset per node. count reaches 2 only when both the Base/Limit and the Trace
                    // Control text boxes have data.
                    count = 0;
                    foreach (HDTGridTextBoxObject hdt in m_registers[n][0])
                    { 
                        if (hdt.Data != "")
                        {
                            if (hdt.Name == "Trace Buffer Base/Limit Address")
                            {
                                // Only the low 16 bits of the Base/Limit value are used. Example:
                                // 0x12345678 gives 0x5678.
                                retBASE = Convert.ToUInt64(hdt.Data, 16) & 0xFFFF;
                                count++;
                            }
                            else if (hdt.Name == "Trace Control")
                            {
                                count++; 
                                retTEST = Convert.ToUInt64(hdt.Data, 16);
                            }
                        }
                    }

                    // With both values at hand they are passed in directly. Otherwise the overload
                    // gets the node's HT device number (node + FIRST_HT_DEVICE) to obtain the
                    // values.
                    if(count == 2)
                        HTTraceUtilities.SetAddressPointerToBase(retBASE, retTEST, ref retCTRL, ref retADDR);
                    else
                        HTTraceUtilities.SetAddressPointerToBase((int)n + HTTraceUtilities.FIRST_HT_DEVICE, ref retCTRL, ref retADDR);

                    SetPtrData(n, retCTRL, retADDR, m_registers);
                }
            }
        }

        /// <summary>
        /// Truncates each value to 32 bits and formats it as eight hex digits. Example: 0x100000010
        /// becomes "00000010". Names that don't match are left as they are.
        /// </summary>
        private void SetPtrData(int htNode, ulong ctrlVal, ulong addrVal, HDTGridTextBoxObject[][][] reg)
        {
            foreach (HDTGridTextBoxObject hdt in reg[htNode][0])
            {
                if (hdt.Name == "Trace Control")
                {
                    UInt32 newVal = (UInt32)ctrlVal;
                    hdt.Data = newVal.ToString("X8");
                }
                else if (hdt.Name == "Trace Buffer Address Pointer")
                {
                    UInt32 newVal = (UInt32)addrVal;
                    hdt.Data = newVal.ToString("X8");
                }
            }
        }

        /// <summary>
        /// Sets the startNow mask in the register at startIndex on the chosen nodes and writes it
        /// at once.
        /// </summary>
        public void StartNow(int htNode, bool allNodesSelected)
        {
            ApplyTraceBit(htNode, startIndex, startNow, allNodesSelected);
        }

        /// <summary>
        /// Two separate calls, so the stop-bit register is written on every chosen node before the
        /// flushTCB bit is written to the control register.
        /// </summary>
        public void StopNow(int htNode, bool allNodesSelected)
        {
            ApplyTraceBit(htNode, stopIndex, stopNow, allNodesSelected);
            ApplyTraceBit(htNode, controlIndex, flushTCB, allNodesSelected);
        }

        /// <summary>
        /// ORs the mask into the current value and never clears bits. An empty text box is first
        /// read from hardware so that the OR starts from the real value. Example: "00000010" OR
        /// 0x1000 gives "00001010". The first loop sets the grid value of every chosen node, and
        /// the second writes them and reads them back.
        /// </summary>
        private void ApplyTraceBit(int htNode, int registerIndex, ulong registerValue, bool allNodesSelected)
        {            
            ulong result = 0;
            int start, end;
            if (allNodesSelected)
            {
                start = 0;
                end = Platform.Current.Count;
            }
            else
            {
                start = htNode;
                end = start + 1;
            }

            HDTGridTextBoxObject iteratorOBJ;
            for (int node = start; node < end; node++)
            {
                result = 0; 
                iteratorOBJ = m_registers[node][0][registerIndex];
                if (iteratorOBJ.Data == "") 
                    iteratorOBJ.ReadTarget(); 
                result = Convert.ToUInt64(iteratorOBJ.Data, 16);
                result |= registerValue;
                // The format gives at least eight hex digits. A result above 32 bits would print
                // with more digits.
                iteratorOBJ.Data = String.Format("{0:X8}", result);
            }

            for (int node = start; node < end; node++)
            {
                m_registers[node][0][registerIndex].WriteReadTarget();
            }
        }

        /// <summary>
        /// Leaves either ref argument unchanged when the node is out of range or no register with
        /// that name exists, so callers should pass in a known starting value. When names repeat,
        /// the last match wins.
        /// </summary>
        public void GetAddrPtrObjects(ref HDTGridTextBoxObject addrObject, ref HDTGridTextBoxObject ctrlObject, int node)
        {
            if (node >= 0 && node < m_registers.Length)
            {
                foreach (HDTGridTextBoxObject reg in m_registers[node][0])
                {
                    if (reg.Name == "Trace Buffer Address Pointer")
                    {
                        addrObject = reg;
                    }
                    else if (reg.Name == "Trace Control")
                    {
                        ctrlObject = reg;
                    }

                }
            }
        }

        /// <summary>
        /// Counts only the main view of the node. Extra registers are not included. An out-of-range
        /// node yields 0.
        /// </summary>
        public int RegisterDirty(int htNode)
        {
            int dirtyCount = 0;

            if (htNode >= 0 && htNode < Platform.Current.Count)
            {
                foreach (HDTGridTextBoxObject hdt in m_registers[htNode][0])
                {                    
                     if (hdt != null && hdt.DataState == VALUE_STATUS.DIRTY)
                         dirtyCount++;
                }
            }
            return dirtyCount;
        }

        /// <summary>
        /// Subscribed only by CreateExtraBits. It searches every node's extra slots for the text
        /// box whose target is the sender and reloads it, so writes made outside the grid show up
        /// in the view.
        /// </summary>
        void HTTRegisterController_OnRegisterWrite(Register sender, RegisterArgs e)
        {
                for (int node = 0; node < m_extraRegisters.Length; node++)
                {
                    if (m_extraRegisters[node] != null)
                    {
                        for (int i = 0; i < m_extraRegisters[node][0].Length; i++)
                        {
                            if (m_extraRegisters[node][0][i].TargetData != null)                    
                                if (sender == m_extraRegisters[node][0][i].TargetData)
                                    m_extraRegisters[node][0][i].ReloadData(); 
                        }
                    }
                }
        }

        /// <summary>
        /// The node number appears only in the header line. The registers saved are whatever
        /// RegisterList holds.
        /// </summary>
        public void SaveAllToTextFile(StreamWriter sw, int node)
        {
            sw.WriteLine("Node: " + node + Environment.NewLine);
            HDTGridObject.SaveToTextFile(RegisterList, 0, 0, sw, true, false);
        }

        #region Overrides
        public override ControllerData ControllerData
        {
            get
            {
                return info;
            }
            // Incoming data that is not an HTTRegisterControllerData is ignored. When reader mode
            // is off and the comparison succeeds, the incoming values are copied into the existing
            // grid objects, which stay bound to live registers. Otherwise the handlers are
            // detached and the incoming arrays become the live ones, with reader mode marked on.
            set
            {
                if (value is HTTRegisterControllerData)
                {
                    info = value as HTTRegisterControllerData;

                    //Need to make sure registers are Built before calling Equal
                    if (!info.m_readerMode && ControllerDataEquals(info, ControllerData as HTTRegisterControllerData))
                    {
                        info.m_readerMode = false;
                        // Loops run over the incoming view's node count and index the live arrays
                        // with the same indices, so the two layouts must match, as
                        // ControllerDataEquals checks.
                        for (int i = 0; i < info.view.Length; i++)
                        {
                            for (int j = 0; j < info.view[i][0].Length; j++)
                                m_registers[i][0][j].Data = info.view[i][0][j].Data;
                            if (info.extraRegisters != null)
                                for (int j = 0; j < info.extraRegisters[i][0].Length; j++)
                                    m_extraRegisters[i][0][j].Data = info.extraRegisters[i][0][j].Data;
                            if (info.extraBits != null)
                                for (int j = 0; j < info.extraBits[i].Length; j++)
                                    m_extraBits[i][j].Data = info.extraBits[i][j].Data;
                        }
                    }
                    else
                    {
                        // Dispose removes the event handlers from the current live registers
                        // before the arrays are swapped, so stale objects no longer reload on
                        // writes.
                        Dispose();
                        info.m_readerMode = true;                        
                        m_registers = info.view;                        
                        m_extraRegisters = info.extraRegisters;
                        m_extraBits = info.extraBits;
                        
                    }   
                    m_coresPerNode = info.coresPerNode;
                    // Unlike SetRegisterList, this adds the whole multi-node arrays, main then
                    // extra. The extra entry can be null on non-INTERNAL builds.
                    m_arrayListRegisters.Clear();
                    m_arrayListRegisters.Add(m_registers);                   
                    m_arrayListRegisters.Add(m_extraRegisters);                    
                    info.view = m_registers;
                    info.extraRegisters = m_extraRegisters;
                    info.extraBits = m_extraBits;
                }
            }
        }

        // compare all registers data populated against current data
        private bool ControllerDataEquals(HTTRegisterControllerData info, HTTRegisterControllerData data)
        {
            bool result = false;
            try
            {
                // Needs the base Equals check and the same node count, then the same register
                // count and the same names in the same order in every view. Extra registers and
                // bits are not compared. Any exception, such as a null view, counts as not equal.
                if (info.Equals((HDTLib.ControllerData)data) && m_registers.Length == data.view.Length)
                {
                    result = true;
                    for (int node = 0; node < m_registers.Length && result != false; node++)
                    {
                        for (int view = 0; view < m_registers[node].Length && result != false; view++)
                        {
                            if (m_registers[node][view].Length == data.view[node][view].Length)
                            {
                                for (int reg = 0; reg < m_registers[node][view].Length; reg++)
                                {
                                    if (m_registers[node][view][reg].Name.Equals(data.view[node][view][reg].Name) == false)
                                        result = false;
                                }
                            }
                            else
                                result = false;
                        }
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        #endregion
        
        /// <summary>
        /// Removing the handler with a new delegate works because delegates compare equal by target
        /// and method. The second pass finds the HT trace function on every HT device, rebuilds the
        /// same subset through subsetList and detaches PCIRegisterController_OnRegisterWrite from
        /// each register.
        /// </summary>
        public void Dispose()
        {
            // unsubscribe from register events that are cached across tab clicks.
            if (m_extraRegisters != null)
            {
                for (int node = 0; node < m_extraRegisters.Length; node++)
                {
                    // Extra slots that never got a register would make the TargetData access below
                    // throw, so the loop expects CreateExtraBits or incoming data to have filled
                    // them.
                    if (m_extraRegisters[node][0] != null)
                    {
                        for (int i = 0; i < m_extraRegisters[node][0].Length; i++)
                        {
                            if (m_extraRegisters[node][0][i].TargetData != null)
                                (m_extraRegisters[node][0][i].TargetData as Register).OnRegisterWrite -= new Register.RegisterWriteDelegate(HTTRegisterController_OnRegisterWrite);
                        }
                    }
                }
            }

            ArrayList htDevices = Platform.Current.GetAllHTDevices(0);
            RegisterList pciList = null;
            foreach (PCIDevice pciDevice in htDevices)
            {
                if (pciDevice.BusNumber == HTTraceUtilities.HTTRACE_BUS &&
                    pciDevice.FunctionNumber == HTTraceUtilities.HTTRACE_FUNCTION)
                {
                    pciList = pciDevice.PCIRegisterList;
                    if (subsetList != null)
                        pciList = pciList.CreateSubsetListByID(subsetList);
                    for (int i = 0; i < pciList.Registers.Count; i++)
                        (pciList.Registers[i] as Register).OnRegisterWrite -= new Register.RegisterWriteDelegate(PCIRegisterController_OnRegisterWrite);
                }
            }
        }  
 

        /// <summary>
        /// Serialized snapshot of a controller's grid. The view and extra arrays are the
        /// controller's own arrays, not copies. CreateRegisters leaves deviceNumber and devicename
        /// at their defaults.
        /// </summary>
        [Serializable]
        public class HTTRegisterControllerData : HDTLib.ControllerData
        {            
            public HDTGridTextBoxObject[][][] view;             //all HTT registers controlled per HT, per described view,
            public HDTGridTextBoxObject[][][] extraRegisters;   //all extra HTT register controls per HT
            public HDTGridCheckBoxObject[][] extraBits;         //this class will hold all checkbox everything, extra bits are seperate controls that 
                                                                //describe bits @ reg level, field level is what the register controls wrap                                                                
            public int busNumber;
            public int deviceNumber;
            public int functionNumber;
            public string devicename;
            public int[] coresPerNode;

            public HTTRegisterControllerData()
                : base()
            {
            }

            /// <summary>
            /// Our ToolWindowController class/object must implement this method to
            /// serialize object data.
            /// </summary>
            /// <param name="info"></param>
            /// <param name="context"></param>
            public HTTRegisterControllerData(SerializationInfo info, StreamingContext context)
            {
                view = (HDTGridTextBoxObject[][][])info.GetValue("view", typeof(HDTGridTextBoxObject[][][]));
                extraBits = (HDTGridCheckBoxObject[][])info.GetValue("extraBits", typeof(HDTGridCheckBoxObject[][]));
                extraRegisters = (HDTGridTextBoxObject[][][])info.GetValue("extraRegisters", typeof(HDTGridTextBoxObject[][][]));
                busNumber = (int)info.GetValue("busNumber", typeof(int));
                deviceNumber = (int)info.GetValue("deviceNumber", typeof(int));
                functionNumber = (int)info.GetValue("functionNumber", typeof(int));
                devicename = (string)info.GetValue("devicename", typeof(string));
                coresPerNode = (int[])info.GetValue("coresPerNode", typeof(int[]));
            }

            /// <summary>
            /// Our ToolWindowController class/object must implement this method to
            /// serialize object data.
            /// </summary>
            /// <param name="info"></param>
            /// <param name="context"></param>
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("view", view);
                info.AddValue("extraBits", extraBits);
                info.AddValue("extraRegisters", extraRegisters);
                info.AddValue("busNumber", busNumber);
                info.AddValue("deviceNumber", deviceNumber);
                info.AddValue("functionNumber", functionNumber);
                info.AddValue("devicename", devicename);
                info.AddValue("coresPerNode", coresPerNode);
            }
            
            /// <summary>
            /// Equal only when cData is of this nested type and the base comparison agrees. The
            /// arrays are not compared here; ControllerDataEquals does that.
            /// </summary>
            public override bool Equals(HDTLib.ControllerData cData)
            {
                bool result = false;
                if (cData is HTTRegisterController.HTTRegisterControllerData && base.Equals(cData))
                    result = true;
                return result;
            }
        }
    }
}
