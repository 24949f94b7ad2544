using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.BTHBControl
{
    /// <summary>
    /// This is the main controller class for the feature. All reads, writes, and intialization
    /// is done here.
    /// </summary>
    public class BTHBControlController : IHDTController, IDisposable
    {
        // Indices into the HDTGridObject[core] array returned by GridObjects()
        private const int BTHBBaseIndex  = 0;
        /// <summary>
        /// These indices follow the order in which the constructor adds the registers to each
        /// core's list. Index 3 is the fourth register, and the checkbox and combo objects come
        /// after the control register.
        /// </summary>
        private const int BTHBLimitIndex = 1;
        private const int BTHBPtrIndex   = 2;
        private const int BTHBCTLIndex   = 4;

        /// <summary>
        /// Constructor
        /// </summary>
        public BTHBControlController()
        {
            Platform pcb = Platform.Current;
            m_coresPerNode = pcb.CoresPerNode;

            m_readerMode = false;
            m_BTHBData = new Hashtable();

            m_gridObjects = new HDTGridObject[pcb.Count][][];
            int node = 0;
            foreach (Node n in pcb.NodeList)
            {
                m_gridObjects[node] = new HDTGridObject[n.Count][];
                int core = 0;
                foreach (Core c in n.Cores)
                {
                    ArrayList tmp = new ArrayList();
                    Register reg;
                    HDTGridTextBoxObject text;

                    // The order of these Add calls sets the indices above. Reordering them breaks
                    // every index-based access.
                    tmp.Add(AddRegister(c.RegisterArray.RegByID("300C0011007")));
                    tmp.Add(AddRegister(c.RegisterArray.RegByID("300C0011009")));
                    tmp.Add(AddRegister(c.RegisterArray.RegByID("300C0011008")));
                    tmp.Add(AddRegister(c.RegisterArray.RegByID("300C0011011")));

                    reg = c.RegisterArray.RegByID("300C0011010");
                    text = AddRegister(reg);
                    tmp.Add(text);
                    // Each 1-bit field gets a checkbox tied to the register's text object, so the
                    // checkbox edits that register.
                    foreach (RegisterField field in reg.RegisterFields)
                    {
                        if (field.ValueSizeInBits == 1)
                        {
                            HDTGridCheckBoxObject check = new HDTGridCheckBoxObject(field, text);
                            tmp.Add(check);
                            text.AddSubField(check);
                        }
                    }
                    // These multi-bit fields get combo boxes, attached after the checkboxes. Each
                    // name must exist in the register.
                    tmp.Add(AddComboBox(reg.GetRegisterField("Memory Type Descriptor"), text));
                    tmp.Add(AddComboBox(reg.GetRegisterField("Enable Privilege Level Specific Trace"), text));
                    tmp.Add(AddComboBox(reg.GetRegisterField("TRNG Field Privilege"), text));
                    tmp.Add(AddComboBox(reg.GetRegisterField("Trace SMI Code"), text));
                    tmp.Add(AddComboBox(reg.GetRegisterField("Trace Operation Control"), text));

                    m_gridObjects[node][core] = new HDTGridObject[tmp.Count];
                    for ( int i = 0; i < tmp.Count; i ++)
                        m_gridObjects[node][core][i] = (HDTGridObject)tmp[i];

                    core++;
                }
                node++;
            }
        }

        /// <summary>
        /// Returns Cores Per Node
        /// </summary>
        public int[] CoresPerNode
        {
            get
            {
                return this.m_coresPerNode;
            }
        }


        /// <summary>
        /// Returns if the current instance is a reader
        /// </summary>
        public bool ReaderMode
        {
            get
            {
                return this.m_readerMode;
            }
        }

        #region Initialization functions
        private HDTGridTextBoxObject AddRegister(Register register)
        {            
            HDTGridTextBoxObject rtn = new HDTGridTextBoxObject(register);
            // Every register added here is subscribed to write events, so a write from anywhere
            // refreshes its grid cell. Dispose removes these handlers.
            register.OnRegisterWrite +=new Register.RegisterWriteDelegate(OnRegisterChanged);
            // Hashtable.Add throws if the same register is added twice.
            m_BTHBData.Add(register, rtn);
            return rtn;
        }

        private HDTGridComboBoxObject AddComboBox(RegisterField regField, HDTGridTextBoxObject regObject)
        {            
            HDTGridComboBoxObject rtn = new HDTGridComboBoxObject(regField, regObject);
            regObject.AddSubField(rtn);
            return rtn;
        }

        #endregion Initialization functions
       
        #region Hash Access
        private void OnRegisterChanged(Register register, RegisterArgs e)
        {
            // Writes to registers that are not tracked are ignored.
            if (m_BTHBData.Contains(register))
            {
                HDTGridTextBoxObject regText = (HDTGridTextBoxObject)m_BTHBData[register];                
                regText.ReloadData();
            }
        }
        
        #endregion Hash Access

        #region Direct Access to controller objects
        
        /// <summary>
        /// Returns an array containing all of the GridObjects related to this feature. The array is
        /// organized by node number first and then the element in the node array is core related.
        /// Thus to get the gridobjects for a specific core use:  gridobject = GridObjects(nodeId)[coreId]
        /// </summary>
        /// <returns>An array containing all of the GridObjects related to this feature</returns>
        public HDTGridObject[] GridObjects(int node, int core)
        {
            return m_gridObjects[node][core];
        }
        #endregion Direct Access to controller objects

        #region HDT/Register Read/Write Access
        private void UpdateLimitRegister(int node, int core)
        {
            // Make sure base and/or limit register has changed and align the limit register with 
            // the size of one 12byte trace packet. If the next address is not equal to the start
            // then there is an extra byte or two at the end
            if (m_gridObjects[node][core][BTHBBaseIndex].DataState == VALUE_STATUS.DIRTY ||
                m_gridObjects[node][core][BTHBLimitIndex].DataState == VALUE_STATUS.DIRTY)
            {
                // Both values are parsed as hex text from the grid. Non-hex data throws a
                // FormatException before anything is written.
                ulong BaseAddress  = Convert.ToUInt64(m_gridObjects[node][core][BTHBBaseIndex].Data, 16);
                ulong LimitAddress = Convert.ToUInt64(m_gridObjects[node][core][BTHBLimitIndex].Data, 16);
                
                // Whole-packet rule: span = Limit + 1 - Base. Example: Base 0x1000, Limit 0x1010
                // gives a span of 17 bytes. 17 % 12 = 5, so Limit drops to 0x100B and the span
                // becomes 12. The arithmetic is unsigned, so a Limit below Base wraps around
                // instead of failing.
                if ((LimitAddress + 1 - BaseAddress) % 12 > 0)
                {
                    // lower the limit address
                    LimitAddress = LimitAddress - ((LimitAddress + 1 - BaseAddress) % 12);                    
                    m_gridObjects[node][core][BTHBLimitIndex].Data = LimitAddress.ToString("X");
                }           
            }
        }
        
        /// <summary>
        /// Sets the BTHB register values for code flow debug for a specific core
        /// </summary>
        /// <param name="node">The ID of the node that contains the core whose BTHB registers need to be configured</param>
        /// <param name="core">The ID of the core whose BTHB registers need to be configured</param>
        public void SetupForCodeFlowDELETE(int node, int core)
        {
            int coreId = 0;
            int count  = 0;
            // Count is the total number of cores. coreId is the number of cores on nodes before
            // the given one.
            for (int i = 0; i < Platform.Current.CoresPerNode.Length; i++)
            {
                int numCores = Platform.Current.CoresPerNode[i];
                count = count + numCores;
                if (i < node)
                {
                    coreId = coreId + numCores;
                }
            }
            coreId = coreId + core;
            // The 32KB region is split evenly across all cores on every node. The base is counted
            // from the global core index: the cores of earlier nodes plus the given core. Example:
            // with 4 cores, each gets 8KB and core 2 starts at 0xA4000.
            ulong sectionSize = (ulong)(32 * 1024 / count);
            ulong Base = 640 * 1024 + (sectionSize * (ulong)coreId);
            ulong Limit = Base + sectionSize - 1;

            m_gridObjects[node][core][BTHBBaseIndex].Data  = Base.ToString("X");                // 0xA0000          640KB  (hard-coded)
            m_gridObjects[node][core][BTHBLimitIndex].Data = Limit.ToString("X");               // 0xA7FFF          32KB   (hard-coded)
            // The limit is realigned to whole packets before the pointer and control registers are
            // set.
            UpdateLimitRegister(node, core);
            m_gridObjects[node][core][BTHBPtrIndex].Data = "0";                                 // none
            m_gridObjects[node][core][BTHBCTLIndex].Data = "10340";                    // 0x10340          sets necessary fields
        }

        /// <summary>
        /// Sets the BTHB register values for code flow debug for a specific core
        /// </summary>
        /// <param name="node">The ID of the node that contains the core whose BTHB registers need to be configured</param>
        /// <param name="core">The ID of the core whose BTHB registers need to be configured</param>
        public void SetupForCodeFlow(int node, int core)
        {
            // make sure all the cores are set to tracking disbaled.  
            // currently only one core can be traced 
            for( int n = 0; n < m_gridObjects.Length; n ++)
            {
                for (int c = 0; c < m_gridObjects[n].Length; c++)
                {
                    // Trace Enable is cleared on every other core, and written only where it was
                    // set, to avoid needless hardware writes. Only the chosen core is left able to
                    // trace.
                    if( node != n || core != c )
                    {                        
                        Register reg = (Register)m_gridObjects[n][c][BTHBCTLIndex].TargetData;
                        // The current value is read first so that only Trace Enable changes. The
                        // register's other fields keep their hardware values.
                        reg.ReadTarget();
                        if (reg.GetFieldValue("Trace Enable") > 0) 
                        {
                            reg.SetFieldValue("Trace Enable", 0);
                            reg.WriteTarget();
                        }
                    }
                }
            }

            // get start address and buffer size
            ulong Start = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetInt(FeatureNames.BTHBControlForm, "Trace Buffer Start Address");
            ulong Size  = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetInt(FeatureNames.BTHBControlForm, "Trace Buffer Size");
            // The size is rounded down to whole 12-byte packets. A Size below 12 becomes 0, and
            // the decrement below then wraps to ulong.MaxValue.
            if (Size % 12 > 0) {
                // keep the buffer aligned with the size of one 12byte trace packet
                Size -= Size % 12;
            }            
            // The limit register holds the last byte of the buffer, not the one past the end. So
            // Limit = Start + Size - 1. Example: Start 0xA0000 and Size 120 give a Limit of
            // 0xA0077.
            Size--; // no plus 1 of buffer size becasue we want it to be base + (size -1)

            m_gridObjects[node][core][BTHBBaseIndex].TargetData.Value = Start;
            m_gridObjects[node][core][BTHBBaseIndex].TargetData.WriteReadTarget();

            m_gridObjects[node][core][BTHBLimitIndex].TargetData.Value = Start + Size;
            m_gridObjects[node][core][BTHBLimitIndex].TargetData.WriteReadTarget();

            // The write pointer is reset to 0 so tracing starts from the new base.
            m_gridObjects[node][core][BTHBPtrIndex].TargetData.Value = 0;
            m_gridObjects[node][core][BTHBPtrIndex].TargetData.WriteReadTarget();

            // The control value is written last, after base, limit and pointer already hold the
            // new buffer.
            m_gridObjects[node][core][BTHBCTLIndex].TargetData.Value = 0x10340;
            m_gridObjects[node][core][BTHBCTLIndex].TargetData.WriteReadTarget();
        }

        /// <summary>
        /// Sets the BTHB register values for code flow debug for all cores
        /// </summary>
        public void SetupAllForCodeFlow()
        {
            // get the total number of cores
            ulong nodesCount = 0;
            for( int n = 0; n < m_gridObjects.Length; n++) 
            {
                nodesCount = nodesCount + (ulong)m_gridObjects[n].Length;
            }

            // get start address and buffer size
            ulong Start = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetInt(FeatureNames.BTHBControlForm, "Trace Buffer Start Address");
            ulong Size  = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetInt(FeatureNames.BTHBControlForm, "Trace Buffer Size");

            // now get buffer size per core and align it to 12 bytes            
            ulong coreBTHBSize = Size / nodesCount;                        

            Size = coreBTHBSize; // no needed, but here temp variable
            if (Size % 12 > 0)
            {
                // keep the buffer aligned with the size of one 12byte trace packet
                Size -= Size % 12;
            }
            Size--; // no plus 1 of buffer size becasue we want it to be base + (size -1)

            for (int n = 0; n < m_gridObjects.Length; n++)
            {
                for (int c = 0; c < m_gridObjects[n].Length; c++)
                {
                    m_gridObjects[n][c][BTHBBaseIndex].TargetData.Value = Start;
                    m_gridObjects[n][c][BTHBBaseIndex].TargetData.WriteReadTarget();
                    
                    m_gridObjects[n][c][BTHBLimitIndex].TargetData.Value = Start + Size;
                    m_gridObjects[n][c][BTHBLimitIndex].TargetData.WriteReadTarget();

                    m_gridObjects[n][c][BTHBPtrIndex].TargetData.Value = 0;
                    m_gridObjects[n][c][BTHBPtrIndex].TargetData.WriteReadTarget();

                    m_gridObjects[n][c][BTHBCTLIndex].TargetData.Value = 0x10340;
                    m_gridObjects[n][c][BTHBCTLIndex].TargetData.WriteReadTarget();

                    // The next base advances by the untrimmed share, not by the trimmed size. So
                    // each core's buffer starts exactly coreBTHBSize bytes after the previous one,
                    // leaving gaps of up to 11 bytes.
                    Start = Start+ coreBTHBSize; // the next core's BTHB base                
                }
            }
        }


        /// <summary>
        /// Read the registers of this controller 
        /// </summary>
        /// <param name="node">Node ID whose controller we want to read</param>
        /// <param name="core">Core ID of the node whose controller we want to read</param>
        public void Read(int node, int core)
        {
            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.Read(controllers, node, core);
        }

        /// <summary>
        /// Updates the registers related to the core specified in the arguments. Only the bit fields
        /// that were changed by the user are updated. All others are not written.
        /// </summary>
        /// <param name="core">Core id pertaining to whose registers we want to write</param>
        public void WriteChanges(int node, int core)
        {
            // Every write and script path first trims the limit to whole packets, so an unaligned
            // user value never reaches hardware or a script.
            UpdateLimitRegister(node, core);

            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.WriteChanges(controllers, node, core);
        }

        /// <summary>
        /// Updates the registers related to the core specified in the arguments. All the bit fields
        /// are updated. Changed or not.
        /// </summary>
        /// <param name="core">Core id pertaining to whose registers we want to write</param>
        public void WriteAll(int node, int core)
        {
            UpdateLimitRegister(node, core);

            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.WriteAll(controllers, node, core);
        }

        /// <summary>
        /// Updates the registers related to the core specified in the arguments for all the cores. 
        /// Only the bit fields that were changed by the user are updated. All others are not written.
        /// </summary>
        /// <param name="core">Core id pertaining whose registers we want to read</param>
        public void WriteChangesToAllCores(int node, int core)
        {
            UpdateLimitRegister(node, core);

            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.WriteChangesToAllCores(controllers, node, core);
        }

        /// <summary>
        /// Updates the registers related to the core specified in the arguments for all the cores. 
        /// All the bit fields are updated. Changed or not.
        /// </summary>
        /// <param name="core">Core id pertaining whose registers we want to write</param>
        public void WriteToAllCores(int node, int core)
        {
            UpdateLimitRegister(node, core);

            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.WriteToAllCores(controllers, node, core);
        }

        /// <summary>
        /// Updates the registers related to the core specified in the arguments for all the nodes and cores
        /// Only the bit fields that were changed by the user are updated. All others are not written.
        /// </summary>
        /// <param name="core">Core id pertaining whose registers we want to write</param>
        public void WriteChangesToAllNodesCores(int node, int core)
        {
            UpdateLimitRegister(node, core);

            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.WriteChangesToAllNodesCores(controllers, node, core);
        }

        /// <summary>
        /// Updates the registers related to the core specified in the arguments for all the nodes and cores. 
        /// All the bit fields are updated. Changed or not.
        /// </summary>
        /// <param name="core">Core id pertaining whose registers we want to write</param>
        public void WriteToAllNodesCores(int node, int core)
        {
            UpdateLimitRegister(node, core);
            
            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.WriteToAllNodesCores(controllers, node, core);
        }

        /// <summary>
        /// This function executes PERL code to read the this controller
        /// </summary>
        /// <param name="core">Core ID whose controller we wish to read</param>
        /// <param name="sw">Output stream for generated PERL</param>
        public void PerlCodeRead(int node, int core, System.IO.StreamWriter sw)
        {
            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.PerlCodeRead(controllers, node, core, sw); 
        }

        /// <summary>
        /// Writes to the HDT only those changes made to the controller
        /// </summary>
        /// <param name="core">Core ID whose controller we wish to write</param>
        /// <param name="sw">Output stream for the generated PERL</param>
        public void PerlCodeWriteChanges(int node, int core, System.IO.StreamWriter sw)
        {
            UpdateLimitRegister(node, core);
             
            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.PerlCodeWriteChanges(controllers, node, core, sw); 
        }

        /// <summary>
        /// Writes to the HDT all the changes to the controller for a specific core
        /// </summary>
        /// <param name="core">Core ID whose controller we wish to write</param>
        /// <param name="sw">Output stream for the generated PERL</param>
        public void PerlCodeWriteAll(int node, int core, System.IO.StreamWriter sw)
        {
            PerlCodeWriteAll(node, core, sw, true);
        }

        /// <summary>
        /// Writes to the HDT all the changes to the controller for a specific core
        /// </summary>
        /// <param name="core">Core ID whose controller we wish to write</param>
        /// <param name="sw">Output stream for the generated PERL</param>
        /// <param name="setNodeCore">Pass NodeID and CoreId to PerlCode</param>
        public void PerlCodeWriteAll(int node, int core, System.IO.StreamWriter sw, bool setNodeCore)
        {
            UpdateLimitRegister(node, core);

            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.PerlCodeWriteAll(controllers, node, core, sw, setNodeCore);
        }

        /// <summary>
        /// Outputs the current state of the specific core controller in a easy to read format
        /// </summary>
        /// <param name="core">Core ID whose controller we wish to save off</param>
        /// <param name="sw">Output stream for the saved off data</param>
        public void SaveToTextFile(int node, int core, System.IO.StreamWriter sw)
        {
            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.SaveToTextFile(controllers, node, core, sw, true);
        }

        /// <summary>
        /// Outputs the current state of all the core controllers in a easy to read format
        /// </summary>
        /// <param name="sw">Output stream for the saved off data</param>
        public void SaveAllToTextFile(System.IO.StreamWriter sw)
        {
            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            HDTGridObject.SaveAllToTextFile(controllers, sw, true);
        }

        /// <summary>
        /// Checks if the state of the controller is different than the one in the HDT register
        /// </summary>
        /// <param name="core">Core ID whose controller we wish to check</param>
        /// <returns>Indication whether or not a no write condition exists.</returns>
        public bool IsDirty(int node, int core)
        {
            ArrayList controllers = new ArrayList();
            controllers.Add(this.m_gridObjects);

            return HDTGridObject.IsDirty(controllers, node, core); 
        }
        #endregion HDT/Register Read/Write Access

        #region ControllerData[Polymorhpism] Access Functions 

        public ControllerData ControllerData
        {
            get
            {
                // Each get wraps the live array without copying it, so changes through the result
                // affect this controller.
                return new BTHBControllerData(m_gridObjects);
            }
            set
            {
                // Data of any other type is reported on the console and leaves the state
                // unchanged.
                if (value is BTHBControlController.BTHBControllerData)
                {
                    BTHBControlController.BTHBControllerData castValue = value as BTHBControlController.BTHBControllerData;
                    BTHBControlController.BTHBControllerData oldValue = this.ControllerData as BTHBControlController.BTHBControllerData;

                    // if the user hasn't made any changes while in reader mode
                    // make sure to update the grids data so that data doesn't get lost                  

                    if (!m_readerMode && castValue.Equals(oldValue))
                    {
                        for (int i = 0; i < castValue.m_gridObjects.Length; i++)
                        {
                            for (int j = 0; j < castValue.m_gridObjects[i].Length; j++)
                            {
                                for (int z = 0; z < castValue.m_gridObjects[i][j].Length; z++)
                                {
                                    if (castValue.m_gridObjects[i][j][z] is HDTGridTextBoxObject)
                                    {
                                        ((HDTGridTextBoxObject)this.m_gridObjects[i][j][z]).Data = ((HDTGridTextBoxObject)castValue.m_gridObjects[i][j][z]).Data;
                                    }

                                }
                            }
                        }
                        m_readerMode = false;
                    }
                    else
                    {
                        this.m_coresPerNode = value.m_coresPerNode;
                        this.m_revKeys = value.m_revKeys;
                        // In any other case the incoming objects replace the live ones and the
                        // controller becomes a reader. Those objects were not registered in
                        // m_BTHBData, so they get no write-event refresh.
                        this.m_gridObjects = ((BTHBControlController.BTHBControllerData)value).m_gridObjects;
                        m_readerMode = true;
                    }
                }
                else
                {
                    System.Console.WriteLine("ERROR");
                }
            }
        }

        #endregion ControllerData[Polymorhpism] Access Functions 

        #region Resource Freeing Functions
        /// <summary>
        /// Frees the resources that are allocater for the setting controller.
        /// </summary>
        public void Dispose()
        {
            // Handlers are removed for exactly the registers subscribed in AddRegister.
            foreach (Register register in m_BTHBData.Keys)
            {
                register.OnRegisterWrite -= new Register.RegisterWriteDelegate(OnRegisterChanged);
            }
        }
        #endregion Resource Freeing Functions

        #region Local Data Members
        private Hashtable m_BTHBData;
        private HDTGridObject[][][] m_gridObjects;
        private int[] m_revKeys;

        private int[] m_coresPerNode;

        private bool m_readerMode;

        #endregion Local Data Members

        #region Serializing Stuff
        [Serializable]
        public class BTHBControllerData : ControllerData, ISerializable
        {
            public BTHBControllerData(HDTGridObject[][][] gridObjects)
            {
                this.m_gridObjects = gridObjects;
            }

            public BTHBControllerData(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // The key must match the one used in GetObjectData.
                this.m_gridObjects = (HDTGridObject[][][])info.GetValue("BTHBControlController_gridObjects", typeof(HDTGridObject[][][]));
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("BTHBControlController_gridObjects", this.m_gridObjects);                
            }

            public override bool Equals(ControllerData data)
            {
                bool isEqual = false;
                // Two data sets are equal when the base data matches and every core has the same
                // grid objects in the same order by Name. Values are not compared.
                if (data is BTHBControlController.BTHBControllerData && base.Equals(data))
                {
                    BTHBControlController.BTHBControllerData thisdata = data as BTHBControlController.BTHBControllerData;
                    isEqual = true;

                    // Only the node and core counts of this instance are walked. If the other
                    // instance has fewer nodes or cores, an IndexOutOfRangeException is thrown.
                    for (int i = 0; i < m_gridObjects.Length && isEqual != false; i++)
                    {
                        for (int j = 0; j < m_gridObjects[i].Length && isEqual != false; j++)
                        {
                            if (m_gridObjects[i][j].Length == thisdata.m_gridObjects[i][j].Length)
                            {
                                for (int z = 0; z < m_gridObjects[i][j].Length; z++)
                                {
                                    if (!m_gridObjects[i][j][z].Name.Equals(thisdata.m_gridObjects[i][j][z].Name))
                                    {
                                        isEqual = false;
                                    }
                                }
                            }
                            else
                            {
                                isEqual = false;
                            }
                        }
                    }
                }
                return isEqual;
            }

            public HDTGridObject[][][] m_gridObjects;
        }
        #endregion Serializing Stuff
    }
}
