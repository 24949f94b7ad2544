/*
 * Builds and drives an editable view of I/O APIC registers for one platform node and core. Init
 * builds two groups once: a three-entry header list, and a redirection table in which each
 * register takes a ten-slot block holding a head box and its field boxes. Read, Write and WriteAll
 * first clear a fixed platform register through WritePTRegister, then move data between the boxes
 * and the target. Read also uses the second header register to work out how many table rows are
 * live, and that row count then limits the text dump and the restore of saved values. The
 * ControllerData property snapshots or restores the whole state, and can switch into a reader mode
 * that turns the target-facing methods into no-ops.
 */
namespace LANLETRA.HDT.Features.Registers
{
    using System;
    using System.IO;
    using System.Collections;
    using LANLETRA.HDT.HDTLib;
    using LANLETRA.HDT.Functions;
    using LANLETRA.HDT.Functions.Registers;
    using System.Runtime.Serialization;

    /// <summary>
    ///		Class that encapsulates an IO Apic Controller.
    ///		The controller has one view of the Registers
    /// </summary>
    public class IOApicRegisterController : RegisterController
    {
        #region Data
        /// <summary>
        /// Serializable snapshot of the controller: the base register arrays and groups, plus base
        /// address, live row count, node and core, each stored under its field name.
        /// </summary>
        [Serializable]
        public class IOApicRegisterControllerData : RegisterControllerData
        {
            public ulong m_baseAddress;
            /// <summary>
            /// Live redirection row count at snapshot time; the ControllerData setter copies it
            /// back before RestoreValue, which uses it as the table limit.
            /// </summary>
            public int m_rows;
            public int m_node;
            public int m_core;

            public IOApicRegisterControllerData(ArrayList aRegister, RegisterGroupsInfo groupsInfo1, RegisterGroupsInfo groupsInfo2, RegisterGroupsInfo groupsInfo3,
                                                    ulong baseAddress, int rows, int node, int core) :
                base(aRegister, groupsInfo1, groupsInfo2, groupsInfo3)
            {
                m_baseAddress = baseAddress;
                m_rows = rows;
                m_node = node;
                m_core = core;
            }

            /// <summary>
            /// Deserialization constructor; each key read here must match one written by
            /// GetObjectData, or GetValue throws.
            /// </summary>
            public IOApicRegisterControllerData(SerializationInfo info, StreamingContext context) :
                base(info, context)
            {
                m_baseAddress = (ulong)info.GetValue("m_baseAddress", typeof(ulong));
                m_rows = (int)info.GetValue("m_rows", typeof(int));
                m_node = (int)info.GetValue("m_node", typeof(int));
                m_core = (int)info.GetValue("m_core", typeof(int));
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("m_baseAddress", m_baseAddress);
                info.AddValue("m_rows", m_rows);
                info.AddValue("m_node", m_node);
                info.AddValue("m_core", m_core);
            }
            /// <summary>
            /// Equality comes from the base data alone, so two snapshots that differ only in base
            /// address, rows, node or core count as equal.
            /// </summary>
            public override bool Equals(ControllerData data)
            {
                return (base.Equals(data));
            }
        }
        #endregion
        #region Members
        /// <summary>
        /// Guards Init so the register views are built only once per instance.
        /// </summary>
        private bool m_check;
        /// <summary>
        /// Base address stamped onto every IOAPICRegister as IORegSel when the views are built or
        /// when SetBaseAddress runs.
        /// </summary>
        private UInt64 m_ioRegSel = 0xfec00000;	    // IO Controller Register Select
        /// <summary>
        /// Live redirection rows; 0x100 (256) until Read derives the count from the header or a
        /// snapshot restores it.
        /// </summary>
        private Int32 m_rows = 0x100;
        /// <summary>
        /// Node and core of the last completed Read, carried into snapshots.
        /// </summary>
        private Int32 m_node;
        private Int32 m_core;
        #endregion
        #region Properties
        public Int32 TotalRows { get { return m_rows; } }
        public UInt64 BaseAddress { get { return m_ioRegSel; } }
        public Int32 Node { get { return m_node; } }
        public Int32 Core { get { return m_core; } }
        #endregion
        #region defaultConstructor
        public IOApicRegisterController()
        {
            m_check = false;
        }
        #endregion

        #region Implementation of RegisterController
        /// <summary>
        ///	Initialize some data about the Registers that allows
        ///	the application to set marked registers.
        /// </summary>
        public override void Init(string featureName)
        {
            if (m_check)
                return;

            // The flag is set before the name check, so a first call with any other feature name
            // leaves the views unbuilt and later calls return at once.
            m_check = true;
            // Only the IOAPIC form builds views; aRegisters gets the header at index 0 and the
            // table at index 1, the order RestoreValue relies on.
            if (featureName == FeatureNames.IOAPICRegistersForm)
            {
                filter = "IO Apic Register File (*.ioapicr)|*.ioapicr";
                BuildIOAPICRegisters();
                aRegisters.Add(registers1);
                aRegisters.Add(registers2);
            }
        }


        /// <summary>
        ///     Build the IOAPIC Register View
        /// </summary>
        public void BuildIOAPICRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();
            groupsInfo2 = new RegisterGroupsInfo();
            registers1 = new HDTGridTextBoxObject[1][][];
            registers2 = new HDTGridTextBoxObject[1][][];
            // All APIC_IO registers of the current platform; the first three feed the header list
            // and the rest feed the redirection table.
            ArrayList regs = pCurPlatform.RegisterArray.RegistersByClass(REG_CLASS.APIC_IO);

            registers1[0] = new HDTGridTextBoxObject[1][];
            registers2[0] = new HDTGridTextBoxObject[1][];
            registers1[0][0] = new HDTGridTextBoxObject[3];
            // Ten slots per table register: with five registers there are (5 - 3) * 10 = 20 slots,
            // register 3 in slots 0–9 and register 4 in slots 10–19.
            registers2[0][0] = new HDTGridTextBoxObject[(regs.Count - 3) * 10];

            for (int n = 0; n < regs.Count; n++)
            {
                IOAPICRegister reg;
                if (n < 3)
                {
                    reg = regs[n] as IOAPICRegister;
                    reg.IORegSel = m_ioRegSel;
                    if (reg != null)
                    {
                        registers1[0][0][n] = new HDTGridTextBoxObject(reg);
                        // Header registers report writes so OnRegisterWrite can reload the
                        // matching box; table registers are not subscribed here.
                        reg.OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                    }
                }
                else
                {
                    reg = regs[n] as IOAPICRegister;
                    reg.IORegSel = m_ioRegSel;
                    if (reg != null)
                    {
                        HDTGridTextBoxObject head = new HDTGridTextBoxObject(reg);

                        // Block start for this register; the head takes the first slot and its
                        // displayable fields fill the following ones, so the head of table row r
                        // is at r * 10.
                        int offset = (n - 3) * 10;
                        registers2[0][0][offset++] = head;
                        for (int field = 0; field < reg.DisplayableFields.Count; ++field, ++offset)
                        {
                            HDTGridTextBoxObject boxx = new HDTGridTextBoxObject((RegisterField)reg.DisplayableFields[field]);
                            // Head and field boxes are linked both ways as sub-fields.
                            boxx.AddSubField(head);
                            head.AddSubField(boxx);
                            registers2[0][0][offset] = boxx;
                        }
                    }
                }
            }

            groupsInfo1.name = "Header";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;  // there is no table for this

            groupsInfo2.name = "Redirection Table";
            groupsInfo2.view = registers2;
            groupsInfo2.type = REG_VIEW_TYPE.VIEW_TABLE;

            groupsInfo2.rowHeaders = new string[0];
            groupsInfo2.colHeaders = new string[12];
            groupsInfo2.colHeaders[0] = "Name";
            groupsInfo2.colHeaders[1] = "Address";
            groupsInfo2.colHeaders[2] = "Value";
            groupsInfo2.colHeaders[3] = "Int Vec";
            groupsInfo2.colHeaders[4] = "Del Mode";
            groupsInfo2.colHeaders[5] = "Dest Mode";
            groupsInfo2.colHeaders[6] = "Del Status";
            groupsInfo2.colHeaders[7] = "Int Pin Pol";
            groupsInfo2.colHeaders[8] = "Rem Irr";
            groupsInfo2.colHeaders[9] = "Trig Mode";
            groupsInfo2.colHeaders[10] = "Int Mask";
            groupsInfo2.colHeaders[11] = "Dest Field";

            groupsInfo1.Weight = 1;
            groupsInfo2.Weight = 2;
        }

        public override void Read(int n, int c)
        {
            // In reader mode, set by the ControllerData setter, no target access happens.
            if (readerMode)
                return;
            // we need to write PT reg to zero to make sure we use register space 0
            WritePTRegister(n, c);
            // The core mask of the chosen node and core is pushed onto every register before
            // anything is read.
            SetMask(n, c);
            // read the header registers to determine how many registers there are
            ArrayList temp = new ArrayList();
            temp.Add(registers1);
            // The header is read on its own first, because the table's live size depends on it.
            HDTGridTextBoxObject.Read(temp, 0, 0);
            ulong value = Convert.ToUInt64(registers1[0][0][1].Data, 16);
            // Row count is bits 16–23 of the second header register's hex value plus one: for Data
            // "170011" the value is 0x170011, and (0x17 & 0xff) + 1 = 24 rows.
            m_rows = ((((int)(value >> 16)) & 0xff) + 1);

            // now lets read the rest and get it over with
            temp.Clear();
            // Only the head box of each live row is passed; the field boxes are reached as
            // sub-fields of their heads.
            temp.Add(GetRegisterArray(0, 0));
            HDTGridTextBoxObject.Read(temp, 0, 0);
            // Node and core are recorded only after both reads have finished.
            m_node = n;
            m_core = c;
        }

        /// <summary>
        /// Builds a one-node, one-core view that holds just the head box of each live table row,
        /// taken from every tenth slot of the table.
        /// </summary>
        private HDTGridTextBoxObject[][][] GetRegisterArray(int n, int c)
        {
            HDTGridTextBoxObject[][][] temp = null;
            temp = new HDTGridTextBoxObject[1][][];
            // Callers pass 0, 0; these arrays have one element, so any other index throws.
            temp[n] = new HDTGridTextBoxObject[1][];
            // Row count is capped by the number of ten-slot blocks: with m_rows at its default of
            // 256 and a 240-slot table, rows is 24.
            int rows = Math.Min(m_rows, registers2[0][0].Length / 10);
            temp[n][c] = new HDTGridTextBoxObject[rows];
            for (int row = 0; row < rows; ++row)
            {
                temp[n][c][row] = registers2[0][0][row*10];
            }
            return temp;
        }

        /// <summary>
        /// Writes only changed boxes of the header and the live rows; unlike Read, it does not
        /// refresh the core mask or the row count first.
        /// </summary>
        public override void Write(int node, int core)
        {
            if (readerMode)
                return;
            // we need to write PT reg to zero to make sure we use register space 0
            WritePTRegister(node, core);
            ArrayList temp = new ArrayList();
            temp.Add(registers1);
            temp.Add(GetRegisterArray(0, 0));
            HDTGridTextBoxObject.WriteChanges(temp, 0, 0);
        }
        /// <summary>
        /// Same sequence as Write, but every box is written, whether changed or not.
        /// </summary>
        public override void WriteAll(int node, int core)
        {
            if (readerMode)
                return;
            // we need to write PT reg to zero to make sure we use register space 0
            WritePTRegister(node, core);
            ArrayList temp = new ArrayList();
            temp.Add(registers1);
            temp.Add(GetRegisterArray(0, 0));
            HDTGridTextBoxObject.WriteAll(temp, 0, 0);
        }

        /// <summary>
        /// Reads the register with this fixed ID for the given node and core and clears it, writing
        /// back only when it is not already zero.
        /// </summary>
        private void WritePTRegister(int node, int core)
        {
            Register ptr = pCurPlatform[node, core].RegisterArray.RegByID("2000000001C");
            ptr.ReadTarget();
            if (ptr.Value != 0)
            {
                ptr.Value = 0;
                ptr.WriteTarget();
            }
        }

        /// <summary>
        ///		Set the Base Address of the I/O Registers based 
        ///		on user input and update the targets
        /// </summary>
        /// <param name="baseAddress"></param>
        public void SetBaseAddress(UInt64 baseAddress, int node, int core)
        {
            // set the global
            m_ioRegSel = baseAddress;

            // tell the targets
            IOAPICRegister t1;

            // Node and core are not used here; the stored base is updated first so later snapshots
            // carry it, then every IOAPICRegister in both views gets the new address.
            foreach (HDTGridTextBoxObject hdtBox in registers1[0][0])
            {
                if (hdtBox.TargetData is IOAPICRegister)
                {
                    t1 = hdtBox.TargetData as IOAPICRegister;
                    t1.IORegSel = baseAddress;
                }
            }
            IOAPICRegister t2;
            // The type test passes over any table box whose TargetData is of some other type.
            foreach (HDTGridTextBoxObject hdtBox in registers2[0][0])
            {
                if (hdtBox.TargetData is IOAPICRegister)
                {
                    t2 = hdtBox.TargetData as IOAPICRegister;
                    t2.IORegSel = baseAddress;
                }
            }
        }

        public void SetMask(int node, int core)
        {
            // The mask comes from the platform entry for this node and core and is applied to
            // registers in both views.
            ulong mask = pCurPlatform[node, core].CoreMask;
            IOAPICRegister t1;
            foreach (HDTGridTextBoxObject hdtBox in registers1[0][0])
            {
                if (hdtBox.TargetData is IOAPICRegister)
                {
                    t1 = hdtBox.TargetData as IOAPICRegister;
                    t1.ChangeCpuMask(mask);
                }
            }
            IOAPICRegister t2;
            foreach (HDTGridTextBoxObject hdtBox in registers2[0][0])
            {
                if (hdtBox.TargetData is IOAPICRegister)
                {
                    t2 = hdtBox.TargetData as IOAPICRegister;
                    t2.ChangeCpuMask(mask);
                }
            }
        }

        public override void RegisterController_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            if (readerMode)
                return;

            // Only header boxes whose TargetData is the register that was written get reloaded;
            // null slots and target-less boxes are passed over.
            for (int n = 0; n < registers1[0][0].Length; ++n)
            {
                if (registers1[0][0][n] != null &&
                    registers1[0][0][n].TargetData != null && sender == registers1[0][0][n].TargetData)
                    registers1[0][0][n].ReloadData();
            }
        }
        /// <summary>
        ///		See if any of the Registers have been
        ///		marked for writing back down to the Platform.
        /// </summary>
        /// <returns>1 is returned if there are registers marked.  0 is returned if not</returns>
        public override int RegisterDirty(int n, int c)
        {
            // Dirty state is always checked at node 0, core 0, the only slot these views have,
            // whatever node and core are asked for.
            return base.RegisterDirty(0, 0);
        }

        public override void SaveTextFile(bool overwrite, string fileName, int node, int core, bool writeAddress)
        {
            // Create truncates an existing file, while Append keeps it; either way the seek below
            // puts new text at the end.
            FileMode mode = FileMode.Create;

            if (!overwrite)
                mode = FileMode.Append; // if for some reason you dont want to overwrite...

            FileStream file = new FileStream(fileName, mode, FileAccess.Write);
            StreamWriter streamWriter = new StreamWriter(file);

            // go to the end
            streamWriter.BaseStream.Seek(0, System.IO.SeekOrigin.End);
            // write the file to the end of the streamwriter
            SaveRegisterToText(streamWriter, node, core, writeAddress);

            streamWriter.Flush();
            file.Close();
            return;
        }

        public override void SaveRegisterToText(StreamWriter streamWriter, int node, int core, bool writeAddress)
        {
            // Output is a node/core line, the base address in hex, the header group and then the
            // live table slots, each entry written as name, optional address and data separated by
            // double tabs.
            streamWriter.WriteLine("Node: " + node + ", Core: " + core + Environment.NewLine);
            streamWriter.WriteLine();
            streamWriter.WriteLine("Base Address is : " + BaseAddress.ToString("X"));

            if (groupsInfo1 != null)
            {
                streamWriter.WriteLine(groupsInfo1.name);
                // Empty or target-less header slots are skipped.
                for (int row = 0; row < groupsInfo1.view[0][0].Length; ++row)
                {
                    if (groupsInfo1.view[0][0][row] != null &&
                        groupsInfo1.view[0][0][row].TargetData != null)
                    {
                        streamWriter.Write(groupsInfo1.view[0][0][row].Name + "\t\t");
                        if (writeAddress)
                            streamWriter.Write(groupsInfo1.view[0][0][row].Address + "\t\t");
                        streamWriter.Write(groupsInfo1.view[0][0][row].Data + "\t\t");
                        streamWriter.WriteLine();
                    }
                }
            }

            streamWriter.WriteLine("");
            streamWriter.WriteLine("");

            if (groupsInfo2 != null)
            {
                streamWriter.WriteLine(groupsInfo2.name);
                // This loop follows the current m_rows up to the size of the view, so the saved
                // output shrinks or grows with the most recent header read.
                for (int row = 0; row < (m_rows * 10) && row < groupsInfo2.view[0][0].Length; ++row)
                {
                    if (groupsInfo2.view[0][0][row] != null &&
                        groupsInfo2.view[0][0][row].TargetData != null)
                    {
                        streamWriter.Write(groupsInfo2.view[0][0][row].Name + "\t\t");
                        if (writeAddress)
                            streamWriter.Write(groupsInfo2.view[0][0][row].Address + "\t\t");
                        streamWriter.Write(groupsInfo2.view[0][0][row].Data + "\t\t");
                        streamWriter.WriteLine();
                    }
                }
            }

            streamWriter.WriteLine("");
        }

        public override void PerlCodeRefresh(int n, int c, StreamWriter sw)
        {
            // Script generation gets the header view and the live row heads; n and c go into the
            // script, while the views themselves are indexed at 0, 0.
            HDTGridTextBoxObject.PerlCodeRead(GetTempRegisters(), n, c, 0, 0, sw, true);
        }
        public override void PerlCodeWriteChanged(int n, int c, StreamWriter sw)
        {
            HDTGridTextBoxObject.PerlCodeWriteChanges(GetTempRegisters(), n, c, 0, 0, sw, true);
        }
        public override void PerlCodeWriteAnyway(int n, int c, StreamWriter sw, bool setNodeCore)
        {
            HDTGridTextBoxObject.PerlCodeWriteAll(GetTempRegisters(), n, c, 0, 0, sw, setNodeCore, true);
        }
        /// <summary>
        /// Same pair of views that Write and WriteAll use: the header first, then the live row
        /// heads.
        /// </summary>
        private ArrayList GetTempRegisters()
        {
            ArrayList temp = new ArrayList();
            temp.Add(registers1);
            temp.Add(GetRegisterArray(0,0));
            return temp;
        }

        public override ControllerData ControllerData
        {
            get
            {
                // Each get builds a fresh snapshot from the current views and values.
                return new IOApicRegisterControllerData(this.aRegisters, groupsInfo1, groupsInfo2, groupsInfo3, m_ioRegSel, m_rows, Node, Core);
            }
            set
            {
                if (value != null && value is IOApicRegisterControllerData)
                {
                    IOApicRegisterControllerData data = (value as IOApicRegisterControllerData);
                    // The current state is snapshotted before anything is copied, so the
                    // comparison is against the state from before this set.
                    ControllerData thisData = ControllerData;

                    // A snapshot whose base data differs, or any set made while already in reader
                    // mode, puts the controller in reader mode with the snapshot's cores-per-node
                    // and keys; only a matching snapshot outside reader mode leaves it live.
                    if (ReaderMode || (!data.Equals(thisData)))
                    {
                        m_CoresPerNode = data.m_coresPerNode;
                        m_RevKeys = data.m_revKeys;
                        readerMode = true;
                    }
                    else
                    {
                        readerMode = false;
                    }

                    m_ioRegSel = data.m_baseAddress;
                    // m_rows is restored before RestoreValue, which uses it to limit how many
                    // table slots are copied.
                    m_rows = data.m_rows;
                    m_node = data.m_node;
                    m_core = data.m_core;
                    RestoreValue(data.m_aRegisters);
                }
            }
        }
        /// <summary>
        /// Copies Data from a saved list into aRegisters slot by slot: index 0 is the header,
        /// copied in full; index 1 is the table; other indices are ignored.
        /// </summary>
        public override void RestoreValue(ArrayList tempRegisters)
        {
            for (int idx = 0; idx < tempRegisters.Count; ++idx)
            {
                HDTGridTextBoxObject[][][] source = (HDTGridTextBoxObject[][][])tempRegisters[idx];
                if (source != null)
                {
                    for (int node = 0; node < source.Length; ++node)
                    {
                        for (int core = 0; core < source[node].Length; ++core)
                        {
                            if (idx == 0)
                            {
                                for (int recIdx = 0; recIdx < (source[node][core].Length); ++recIdx)
                                {
                                    // Null source slots are skipped, so the current value stays.
                                    if (source[node][core][recIdx] != null &&
                                        ((HDTGridTextBoxObject[][][])tempRegisters[idx])[node][core][recIdx] != null)
                                    {
                                        ((HDTGridTextBoxObject[][][])aRegisters[idx])[node][core][recIdx].Data = source[node][core][recIdx].Data;
                                    }
                                }
                            }
                            else if (idx == 1)
                            {
                                // The limit is m_rows * 10 and the live table length: with m_rows
                                // 24 and a 240-slot table all 240 slots are copied, while with
                                // m_rows 4 only slots 0–39 are.
                                for (int row = 0; row < (m_rows * 10) && row < ((HDTGridTextBoxObject[][][])aRegisters[idx])[node][core].Length; ++row)
                                {
                                    if (source[node][core][row] != null &&
                                        ((HDTGridTextBoxObject[][][])tempRegisters[idx])[node][core][row] != null)
                                    {
                                        ((HDTGridTextBoxObject[][][])aRegisters[idx])[node][core][row].Data = source[node][core][row].Data;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
