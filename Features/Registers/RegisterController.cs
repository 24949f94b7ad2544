/*
 * Builds grids of register cells for one register feature, which Init chooses by name, and hands
 * reads, writes, Perl code output and text dumps over those grids to the static helpers on
 * HDTGridTextBoxObject. A builder fills up to three jagged arrays indexed [node][core][slot]. Each
 * array is described by a RegisterGroupsInfo that holds its name, its view and a list or table
 * layout, and Init then stores the arrays in aRegisters in group order. Each cell built over a
 * Register subscribes RegisterController_OnRegisterWrite, so a write to that register reloads
 * every cell that shows it, and Dispose removes those subscriptions. The ControllerData property
 * exports the groups as a serializable snapshot. On import it either copies the saved values into
 * matching live cells, or replaces the groups with the snapshot and switches to reader mode, where
 * Read, the Write variants and the write handler return early.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.Registers;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Features.Registers
{
    /// <summary>
    /// Init must run before any view, read, write, dirty-count or save method. Those methods index
    /// registers1 or walk aRegisters, and the arrays stay null until a builder has run.
    /// </summary>
    public class RegisterController : IHDTController, IDisposable
    {
        /// <summary>
        /// Platform object shared by every instance. The builders and the write handler take the
        /// node count from pCurPlatform.Count, the core count of node n from pCurPlatform[n].Count,
        /// a core's RegisterArray from pCurPlatform[n, c] and a node's RegisterArray from
        /// pCurPlatform[n].
        /// </summary>
        [NonSerialized]
        protected static Functions.PCB.Platform pCurPlatform = Functions.PCB.Platform.Current;

		/// <summary>
		/// Per-node core counts. In this class they are only assigned when the ControllerData
		/// setter adopts a snapshot, so they stay null for a controller built through Init alone.
		/// </summary>
		protected int[] m_CoresPerNode = null;
		/// <summary>
		/// Revision keys taken from an adopted snapshot. Like m_CoresPerNode, they remain null
		/// until the ControllerData setter replaces the groups.
		/// </summary>
		protected int[] m_RevKeys = null;

        /// <summary>
        /// Descriptor of the first display group. Every builder assigns at least this one, and its
        /// view field points at the same array object as registers1. The text dump methods read
        /// cells through these view fields, not through registers1.
        /// </summary>
        public RegisterGroupsInfo groupsInfo1 = null;
        /// <summary>
        /// Second group descriptor, paired with registers2. The MCA, MTRR and program builders
        /// create it, and the other builders leave it null.
        /// </summary>
        public RegisterGroupsInfo groupsInfo2 = null;
        /// <summary>
        /// Third group descriptor, paired with registers3. No builder in this class creates it, so
        /// it is only non-null after the ControllerData setter adopts a snapshot that carries one.
        /// </summary>
        public RegisterGroupsInfo groupsInfo3 = null;

        /// <summary>
        /// Makes Init a one-time call. A second call returns without rebuilding, whatever feature
        /// name it passes.
        /// </summary>
        private bool Inited = false;
        /// <summary>
        /// Set to true when the ControllerData setter adopts a snapshot in place of the live
        /// groups. While it is true, Read, all Write variants and the write handler return
        /// immediately. The public ReaderMode property exposes the same value read-only.
        /// </summary>
        public bool readerMode = false;
        /// <summary>
        /// Remembered from Init so that AddRegisterToList can limit itself to the MSR feature.
        /// Before Init it holds the initial string and matches no feature.
        /// </summary>
        private string featureName = "";

        /// <summary>
        /// Cell arrays indexed [node][core][slot]. A null slot is a spacer, an entry that was not
        /// an ITargetValue, or (in the table builders) padding. registers1 belongs to groupsInfo1,
        /// registers2 to groupsInfo2 and registers3 to groupsInfo3.
        /// </summary>
        protected HDTGridTextBoxObject[][][] registers1 = null;
        protected HDTGridTextBoxObject[][][] registers2 = null;
        HDTGridTextBoxObject[][][] registers3 = null;

        /// <summary>
        /// After Init this list holds registers1, registers2 and registers3 at indices 0, 1 and 2,
        /// with null for groups the builder did not create. The HDTGridTextBoxObject helpers,
        /// RegisterDirty, RestoreValue and the snapshot all walk this list. Any code that swaps one
        /// of the arrays must therefore replace the matching entry here as well.
        /// </summary>
        public ArrayList aRegisters = new ArrayList();

        /// <summary>
        /// Serializable snapshot of the controller's groups. The ControllerData getter builds it
        /// from references to the live list and descriptors. The base ControllerData carries the
        /// core counts and revision keys that the setter reads back.
        /// </summary>
        [Serializable]
        public class RegisterControllerData : ControllerData
        {
            /// <summary>
            /// Stores the three group arrays in group order, as copied from aRegisters. The setter
            /// reads indices 0, 1 and 2 from it.
            /// </summary>
            public ArrayList m_aRegisters = null;
            public RegisterGroupsInfo groupsInfo1 = null;
            public RegisterGroupsInfo groupsInfo2 = null;
            public RegisterGroupsInfo groupsInfo3 = null;

            /// <summary>
            /// Assigns the given references as they are, without cloning. While unserialized, the
            /// snapshot therefore shares its arrays and descriptors with the controller that made
            /// it.
            /// </summary>
            public RegisterControllerData(ArrayList aRegister, RegisterGroupsInfo groupsInfo1, RegisterGroupsInfo groupsInfo2, RegisterGroupsInfo groupsInfo3)
            {
                this.m_aRegisters = aRegister;
                this.groupsInfo1 = groupsInfo1;
                this.groupsInfo2 = groupsInfo2;
                this.groupsInfo3 = groupsInfo3;
            }

            /// <summary>
            /// Deserialization constructor for the ISerializable pattern. It reads the same four
            /// keys that GetObjectData writes, so renaming a key on one side stops saved data from
            /// loading on the other. The as casts leave a field null when the stored value has a
            /// different type.
            /// </summary>
            public RegisterControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                this.m_aRegisters = info.GetValue("aRegisters", typeof(ArrayList)) as ArrayList;
                groupsInfo1 = info.GetValue("groupsInfo1", typeof(RegisterGroupsInfo)) as RegisterGroupsInfo;
                groupsInfo2 = info.GetValue("groupsInfo2", typeof(RegisterGroupsInfo)) as RegisterGroupsInfo;
                groupsInfo3 = info.GetValue("groupsInfo3", typeof(RegisterGroupsInfo)) as RegisterGroupsInfo;
            }
            /// <summary>
            /// Writes the base data first, then the register list and the three descriptors under
            /// fixed keys. The deserialization constructor reads these keys back in the same order.
            /// </summary>
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("aRegisters", m_aRegisters);
                info.AddValue("groupsInfo1", groupsInfo1);
                info.AddValue("groupsInfo2", groupsInfo2);
                info.AddValue("groupsInfo3", groupsInfo3);
            }
            /// <summary>
            /// Equality here is a group-level shape check. It requires the same subclass, equal
            /// base data, the same number of entries in m_aRegisters, and null versus non-null
            /// agreement at each index. Cell values and array sizes are not compared. Example: live
            /// lists [array, null, null] against saved lists [array, array, null] differ at index
            /// 1, so the result is false.
            /// </summary>
            public override bool Equals(ControllerData data)
            {
                bool eq = false;
                if (data is RegisterControllerData
                    && base.Equals(data))
                {
                    RegisterControllerData regData = data as RegisterControllerData;
                    // Both lists must be non-null here, because a null m_aRegisters on either side
                    // throws when Count is read.
                    if (m_aRegisters.Count == regData.m_aRegisters.Count)
                    {
                        eq = true;
                        for (int i = 0; i < regData.m_aRegisters.Count; i++)
                        {
                            // The check is true when exactly one side is null. When both entries
                            // are arrays, they match even if their node, core or slot counts
                            // differ.
                            if ((m_aRegisters[i] == null && regData.m_aRegisters[i] != null) ||
                                (m_aRegisters[i] != null && regData.m_aRegisters[i] == null))
                            {
                                eq = false;
                                break;
                            }
                        }
                    }
                }
                return eq;
            }
        }
        /// <summary>
        /// File dialog filter returned by Filter. Init replaces it with a "label|pattern" string
        /// for a known feature, and it stays ".reg" when the name matches no branch.
        /// </summary>
        protected string filter = ".reg";

        /// <summary>
        /// Nothing is built here. The groups, arrays and filter are set up only when Init runs.
        /// </summary>
        public RegisterController()
        {
        }

        /// <summary>
        /// Copies saved cell values into the live cells, group by group and node by node.
        /// copyFromRegisters must line up with aRegisters by index. A null saved group is skipped,
        /// but a saved group whose live counterpart is null, or has fewer nodes or cores, throws on
        /// indexing.
        /// </summary>
        public virtual void RestoreValue(ArrayList copyFromRegisters)
        {
            for (int k = 0; k < copyFromRegisters.Count; k++)
            {
                HDTGridTextBoxObject[][][] copyFrom = (HDTGridTextBoxObject[][][])copyFromRegisters[k];
                // Saved groups that are null are skipped, so a snapshot that lacks a group leaves
                // that live group untouched.
                if (copyFrom != null)
                {
                    for (int i = 0; i < copyFrom.Length; i++)
                    {
                        for (int j = 0; j < copyFrom[i].Length; j++)
                        {
                            // Within each node/core the two slot arrays are matched by cell Name,
                            // not by position. A saved list in a different order, or with extra or
                            // missing entries, still restores every name that both sides have.
                            CopyRegisterValues(((HDTGridTextBoxObject[][][])aRegisters[k])[i][j], copyFrom[i][j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives each non-null target cell the Data of the first unused source cell with the same
        /// Name. Example: targets named [A, B, A] and sources named [A, A, B] holding 1, 2, 3 give
        /// the first A the value 1, B the value 3 and the second A the value 2. Targets with no
        /// match keep their data, and null sources are never matched.
        /// </summary>
        private void CopyRegisterValues(HDTGridTextBoxObject[] copyTo, HDTGridTextBoxObject[] copyFromList)
        {
            // Works on a copy so that matched entries can be removed without changing the caller's
            // array.
            ArrayList restoreFrom = new ArrayList(copyFromList);
            for (int i = 0; i < copyTo.Length; i++)
            {
                // Null target slots, which are spacers or padding, take no value and use up no
                // source.
                if (copyTo[i] != null)
                {
                    for (int j = 0; j < restoreFrom.Count; j++)
                    {
                        // The null check comes first because the source array may contain spacer
                        // slots.
                        if (restoreFrom[j] != null && copyTo[i].Name == ((HDTGridTextBoxObject)restoreFrom[j]).Name)
                        {
                            // Access is raised to READWRITE only for the assignment, and the
                            // previous right is then put back. Cells with a narrower access right
                            // can still be restored, and their access right is unchanged
                            // afterwards.
                            ACCESS_RIGHT priv = copyTo[i].AccessPriv;
                            copyTo[i].AccessPriv = ACCESS_RIGHT.READWRITE;
                            copyTo[i].Data = ((HDTGridTextBoxObject)restoreFrom[j]).Data;
                            copyTo[i].AccessPriv = priv;
                            // Removing the matched source ensures that each source value is used
                            // at most once. This is what pairs duplicate names in order, and the
                            // break then moves on to the next target.
                            restoreFrom.RemoveAt(j);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses one builder by exact, case-sensitive comparison of featureName against each
        /// branch in turn; the first match sets the filter and builds the groups. "GPRs", "SBRs",
        /// "rIP" and "GPRCompact" are matched as literal strings, and the other branches use
        /// FeatureNames constants. A name that matches nothing builds no groups, but still adds
        /// three nulls to aRegisters.
        /// </summary>
        public virtual void Init(String featureName)
        {
            if (!Inited)
            {
                // The flag is set before building, so a builder that throws is not retried by a
                // later Init call.
                Inited = true;
                Constants cons = new Constants();
                // Stored before the builder runs. AddRegisterToList compares against this value
                // later.
                this.featureName = featureName;
                if (featureName == FeatureNames.PerfRegistersForm)
                {
                    // Each filter is a "label|*.ext" pair, the format that Windows Forms file
                    // dialogs accept for their Filter property.
                    filter = "Performance Registers file (*.prfr)|*.prfr";
                    BuildPerformanceRegs();
                }
                else if (featureName == FeatureNames.CPURegistersForm)
                {
                    filter = "CPU Registers file (*.cpur)|*.cpur";
                    BuildCPURegs();
                }
                else if (featureName == FeatureNames.SSERegistersForm)
                {
                    filter = "SSE Registers file (*.sser)|*.sser";
                    BuildSSERegs();
                }
                else if (featureName == FeatureNames.MSRRegistersForm)
                {
                    filter = "MSRs file (*.msr)|*.msr";
                    BuildMSRRegs();
                }
                else if (featureName == "GPRs")
                {
                    filter = "GPRs file (*.gsr)|*.gsr";
                    BuildGPRRegs();
                }
                else if (featureName == "SBRs")
                {
                    filter = "SBRs file (*.sbr)|*.sbr";
                    BuildSBRRegs();
                }
                else if (featureName == FeatureNames.SegmentRegistersForm)
                {
                    filter = "Segment Registers file (*.segr)|*.segr";
                    BuildSegmentRegisters();
                }
                else if (featureName == FeatureNames.LastBranchRegistersForm)
                {
                    filter = "Last Branch Registers file (*.lbr)|*.lbr";
                    BuildLastBranchRegisters();
                }
                else if (featureName == FeatureNames.TRSMMRegistersForm)
                {
                    filter = "TR & SMM Registers file (*.trsmmr)|*.trsmmr";
                    BuildGDTR_LDTR_IDTR_TR_SMMRegisters();
                }
                else if (featureName == FeatureNames.SVMRegistersForm)
                {
                    filter = "SVM Registers file (*.svmr)|*.svmr";
                    BuildSEMRegisters();
                }
                else if (featureName == FeatureNames.MTRRRegistersForm)
                {
                    filter = "MTRR Registers file (*.mtrr)|*.mtrr";
                    BuildMTRRRegisters();
                }
                else if (featureName == FeatureNames.DebugRegistersForm)
                {
                    filter = "Debug Registers file (*.dbgr)|*.dbgr";
                    BuildDebugRegisters();
                }
                else if (featureName == FeatureNames.MCARegistersForm)
                {
                    filter = "MCA Registers file (*.mcar)|*.mcar";
                    BuildMCARegisters();
                }
                else if (featureName == FeatureNames.EmemRegistersForm)
                {
                    filter = "Emulation Mem Registers file (*.ememr)|*.ememr";
                    BuildEmemRegisters();
                }
                else if (featureName == FeatureNames.FPURegistersForm)
                {
                    filter = "FPU Registers file (*.fpur)|*.fpur";
                    BuildFPURegisters();
                }
                else if (featureName == FeatureNames.LocalAPICRegistersForm)
                {
                    filter = "Local APIC Registers file (*.lapicr)|*.lapicr";
                    BuildLocalAPICRegisters();
                }
                else if (featureName == "rIP")
                {
                    filter = "rIP file (*.rip)|*.rip";
                    BuildRIPRegister();
                }
                else if (featureName == "GPRCompact")
                {
                    filter = "GPRCompact file (*.gprc)|*.gprc";
                    BuildGPRCompactRegisters();
                }
                else if (featureName == FeatureNames.ProgramRegistersForm)
                {
                    filter = "ProgramRegisters file (*.pgmr)|*.pgmr";
                    BuildProgramRegisters();
                }
                else if (featureName == FeatureNames.DctRegistersForm)
                {
                    filter = "ProgramRegisters file (*.dctr)|*.dctr";
                    BuildDctRegisters();
                }

                // Added after the builder has run, so the list holds the arrays just created. The
                // arrays are added by reference, so code that later assigns a new array to
                // registers1, registers2 or registers3 must also replace the entry here. Groups
                // the builder did not create are added as null, keeping the list at exactly three
                // entries.
                aRegisters.Add(registers1);
                aRegisters.Add(registers2);
                aRegisters.Add(registers3);
            }
        }

        /// <summary>
        /// Builds the "Program Registers" list for each core, together with a "SubFields" table.
        /// The table holds one cell per field of the register whose ID is "10000000008", and its
        /// cells are linked both ways to that register's cell.
        /// </summary>
        private void BuildProgramRegisters()
        {
            // Only two descriptors are created, so groupsInfo3 and registers3 stay null for this
            // feature.
            groupsInfo1 = new RegisterGroupsInfo();          
            groupsInfo2 = new RegisterGroupsInfo();
            ITargetValue register;

            // A blank entry adds a null spacer slot at its position. If all 17 non-blank IDs are
            // found, each core gets 19 slots. An ID found on neither the core nor the node adds
            // nothing, and every later slot moves up by one.
            String[] sc_ProgramInfo = {
                                      "10000000000",
                                      "10000000003",
                                      "10000000001",
                                      "10000000002",
                                      "10000000004",
                                      "10000000005",
                                      "10000000006",
                                      "10000000007",
                                      "",
                                      "10000000009",
                                      "",
                                      "200000000E1",
                                      "200000000A1",
                                      "200000000E3",
                                      "200000000E0",
                                      "200000000E4",
                                      "200000000E5",
                                      "200000000E2",
                                      "10000000008"
                                      };

            // One scratch list is reused for every node and core, and it is cleared at the start
            // of each core.
            ArrayList register_names = new ArrayList();

            // Both group arrays are sized by node count. registers2[n][c] stays null for any core
            // where the subfield register is not found.
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];
            registers2 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            // Collects column headers for the subfield table. It is cleared each time the subfield
            // register is found, so the final headers are the field descriptions from the last
            // node and core processed that has that register.
            ArrayList colHeaders = new ArrayList();

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                registers2[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];

                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // Clearing here keeps one core's registers from leaking into the next core's
                    // slot list.
                    register_names.Clear();

                    for (int i = 0; i < sc_ProgramInfo.Length; i++)
                    {
                        // Looks in the core's own register array first and falls back to the
                        // node's register array. A register that only the node holds is therefore
                        // reached from the slot list of every core on that node.
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_ProgramInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_ProgramInfo[i]);
                        }

                        // Lookups that fail add nothing, which is why positions after a missing ID
                        // shift.
                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        // The spacer comes from the blank entry itself, so the grouping gaps in
                        // the list sit where the blanks are in the ID array.
                        if (sc_ProgramInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    // The array is sized to what was collected, so its length can differ between
                    // cores when lookups succeed on some cores and fail on others.
                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        // Entries that are not ITargetValue, which are the spacers here, become
                        // null slots.
                        if (register_names[r] is ITargetValue)
                        {
                            // Each wrapped register gets its own cell and subscribes the write
                            // handler. A write to that register then reloads this cell and any
                            // other cell over the same register.
                            HDTGridTextBoxObject fieldValue = new HDTGridTextBoxObject(register_names[r] as ITargetValue);
                            registers1[n][c][r] = fieldValue;

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);

                            Register reg = register_names[r] as Register;
                            // Only the register with this ID gets subfield cells. The check runs
                            // for every register on every core, so each core that has it gets its
                            // own subfield row.
                            if (reg.ID == "10000000008")
                            {
                                // One table cell per register field. The row is later labeled with
                                // the single row header "rFLAG".
                                registers2[n][c] = new HDTGridTextBoxObject[reg.RegisterFields.Count];
                                colHeaders.Clear();
                                for (int i = 0; i < registers2[n][c].Length; i++)
                                {
                                    // The field cell and the register's cell each add the other as
                                    // a sub-field, so the two views refer to one another. The
                                    // field cells are built from RegisterField, not from the
                                    // Register, and they do not subscribe to the write handler.
                                    HDTGridTextBoxObject subFieldValue = new HDTGridTextBoxObject(reg.RegisterFields[i] as RegisterField);
                                    subFieldValue.AddSubField(fieldValue);
                                    fieldValue.AddSubField(subFieldValue);
                                    registers2[n][c][i] = subFieldValue;

                                    // Headers follow the order of RegisterFields, so column i is
                                    // labeled with the Description of field i.
                                    colHeaders.Add((reg.RegisterFields[i] as RegisterField).Description);
                                }
                            }

                        }
                        else
                        {
                            // Writes the null explicitly, although new array slots already start
                            // as null.
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            // Group 1 is shown as a list in slot order, including its null spacers.
            groupsInfo1.name = "Program Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;

            // Group 2 is a table with one row and one column per field of the subfield register.
            groupsInfo2.name = "SubFields";
            groupsInfo2.view = registers2;
            groupsInfo2.type = REG_VIEW_TYPE.VIEW_TABLE;
            // One row header and one column header per collected field description. A register
            // with 12 fields gives a 1 × 12 table. If no core had the register, the header array
            // is empty.
            groupsInfo2.rowHeaders = new String[]{ "rFLAG" };
            groupsInfo2.colHeaders = new string[colHeaders.Count];
            for (int r = 0; r < colHeaders.Count; r++)
            {
                groupsInfo2.colHeaders[r] = (string)colHeaders[r];
            }
            groupsInfo2.Weight = 5;
        }

        /// <summary>
        /// Builds a "Global" list from three IDs and a "Local" table from twenty IDs. Both use the
        /// core-then-node lookup and the blank-spacer rule of the other ID-list builders. The
        /// second group is built in a separate pass over all nodes and cores after the first group
        /// is finished.
        /// </summary>
        private void BuildMCARegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // Three IDs with no blanks, so each core's global list has at most three slots.
            String[] sc_MCAInfo = {
                                      "30000000179",
                                      "3000000017B",
                                      "3000000017A"
                                      };

            // Twenty IDs, which matches 4 columns × 5 rows. Because unfound IDs add nothing, a
            // core that lacks some of them gets fewer than 20 slots, and the cells after a gap
            // move to earlier positions.
            String[] sc_MCALocalInfo = {
                                      "30000000400",
                                      "30000000404",
                                      "30000000408",
                                      "3000000040C",
                                      "30000000410",
                                      "30000000401",
                                      "30000000405",
                                      "30000000409",
                                      "3000000040D",
                                      "30000000411",
                                      "30000000402",
                                      "30000000406",
                                      "3000000040A",
                                      "3000000040E",
                                      "30000000412",
                                      "30000000403",
                                      "30000000407",
                                      "3000000040B",
                                      "3000000040F",
                                      "30000000413"
                                      };

            ArrayList register_names = new ArrayList();

            // Group 1 is allocated and filled for every node and core before any work on group 2
            // starts.
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    // Same lookup order as the other builders: the core array first, then the node
                    // array. The blank check never fires here because this list has no blanks.
                    for (int i = 0; i < sc_MCAInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_MCAInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_MCAInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_MCAInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    // Slot count equals the number of registers found for this core, up to three.
                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            // The global registers appear as a plain list.
            groupsInfo1.name = "Global";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;

            // The second descriptor is created only after group 1 is complete, so a failure in the
            // first pass leaves groupsInfo2 as it was.
            groupsInfo2 = new RegisterGroupsInfo();

            register_names = new ArrayList();

            // A fresh array for the local group, with the same [node][core][slot] shape as
            // registers1.
            registers2 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers2[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_MCALocalInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_MCALocalInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_MCALocalInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_MCALocalInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    // Up to 20 slots per core, in the order of sc_MCALocalInfo minus any unfound
                    // IDs.
                    registers2[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers2[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers2[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers2[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo2.name = "Local";
            groupsInfo2.view = registers2;
            // Table layout: the view code arranges the slots into the header grid set below.
            groupsInfo2.type = REG_VIEW_TYPE.VIEW_TABLE;
            groupsInfo2.colHeaders = new string[4];
            // The row count is decided by one lookup in the core array of node 0, core 0, with no
            // node fallback. Without the ID "30000000410" the table gets 4 rows, otherwise 5. With
            // 4 columns that gives 16 or 20 cells.
            if (pCurPlatform[0, 0].RegisterArray.RegByID("30000000410") == null)
            {
                groupsInfo2.rowHeaders = new string[4];
            }
            else
            {
                groupsInfo2.rowHeaders = new string[5];
            }
            groupsInfo2.colHeaders[0] = "Control";
            groupsInfo2.colHeaders[1] = "Status";
            groupsInfo2.colHeaders[2] = "Address";
            groupsInfo2.colHeaders[3] = "Misc";
            groupsInfo2.rowHeaders[0] = "DCache (MC0)";
            groupsInfo2.rowHeaders[1] = "ICache (MC1)";
            groupsInfo2.rowHeaders[2] = "BU (MC2)";
            groupsInfo2.rowHeaders[3] = "Load/Store (MC3)";
            // The fifth row header is written only when five rows were allocated, so the 4-row
            // case avoids indexing past the array.
            if (groupsInfo2.rowHeaders.Length > 4)
            {
                groupsInfo2.rowHeaders[4] = "North Bridge (MC4)";
            }
        }

        /// <summary>
        /// Builds the "CPU Regs" list from a fixed ID order with the core-then-node lookup. Blanks
        /// become null spacers that split the list into blocks.
        /// </summary>
        public void BuildCPURegs()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // 26 entries, three of them blank. A core where all 23 IDs are found gets 26 slots,
            // and the three spacers sit right after the 9th, 11th and 16th registers.
            String[] sc_CPUInfo = {
                                      "10000000000",
                                      "10000000003",
                                      "10000000001",
                                      "10000000002",
                                      "10000000004",
                                      "10000000005",
                                      "10000000006",
                                      "10000000007",
                                      "10000000008",
                                      "",
                                      "10000000009",
                                      "",
                                      "20000000000",
                                      "20100000228",
                                      "2000000010A",
                                      "20000000001",
                                      "201000002A8",
                                      "",
                                      "1000000000B",
                                      "1000000000C",
                                      "1000000000D",
                                      "1000000000E",
                                      "1000000000F",
                                      "10000000010",
                                      "10000000011",
                                      "10000000012"
                                      };

            ArrayList register_names = new ArrayList();

            // Single group: registers2 and registers3 stay null, so aRegisters gets two null
            // entries after it.
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_CPUInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_CPUInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_CPUInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_CPUInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    // The slot count varies per core with how many IDs were found. The three
                    // spacers are always present.
                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            // Shown as a list, so spacers appear as empty rows between blocks.
            groupsInfo1.name = "CPU Regs";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds the "Debug Registers" list from a fixed ID order. It uses the same lookup, spacer
        /// and subscription steps as the other ID-list builders.
        /// </summary>
        public void BuildDebugRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // 20 entries with two blanks. All 18 IDs found gives 20 slots, with spacers after the
            // 12th and 15th registers.
            String[] sc_DebugInfo = {
                                      "20000000002",
                                      "300C0011025",
                                      "300C0011026",
                                      "300C0011027",
                                      "20000000003",
                                      "20000000004",
                                      "20000000005",
                                      "20000000248",
                                      "20000000006",
                                      "300000001D9",
                                      "300C0011024",
                                      "300C0011006",
                                      "",
                                      "300C0011014",
                                      "300C0011015",
                                      "300C0011018",
                                      "",
                                      "300C0011000",
                                      "300C001100E",
                                      "300C001100F"
                                       };

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_DebugInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_DebugInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_DebugInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_DebugInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "Debug Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds the "Last Branch Registers" list from four IDs using the shared lookup pattern.
        /// With no blanks, each core gets between zero and four slots.
        /// </summary>
        public void BuildLastBranchRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // No blank entries, so this group never contains spacer slots.
            String[] sc_SegmentInfo = {
                                        "300000001DB",
                                        "300000001DC",
                                        "300000001DD",
                                        "300000001DE"
                                    };

            ArrayList register_names = new ArrayList(); 

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_SegmentInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_SegmentInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_SegmentInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_SegmentInfo[i] == "")
                        {
                           register_names.Add(null);
                        }
                    }

                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "Last Branch Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds the "FPU Registers" list from eleven IDs with the core-then-node lookup. With no
        /// blanks, a core with every ID found gets 11 slots.
        /// </summary>
        public void BuildFPURegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // The order of this array is the order the list shows, minus any IDs not found.
            String[] sc_FpuInfo = {
                                     "10100000020",
                                     "10100000024",
                                     "10100000028",
                                     "1010000002C",
                                     "10100000030",
                                     "10100000034",
                                     "10100000038",
                                     "1010000003C",
                                     "10000000023",
                                     "10000000027",
                                     "1000000002B"
                                     };

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_FpuInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_FpuInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_FpuInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_FpuInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "FPU Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds the "Emem Registers" list by address instead of by ID. It asks for an SRB-class
        /// register at every fourth address from 0x200 to 0x500 inclusive, checking the core's
        /// array first and then the node's.
        /// </summary>
        public void BuildEmemRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();          

            ArrayList register_names = new ArrayList();

            // One group only. Slots are added only for addresses where a register is found.
            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();
                    
                    // The bounds are inclusive: (0x500 − 0x200) / 4 + 1 = 192 + 1 = 193 candidate
                    // addresses per core. An address with no register adds nothing, so this list
                    // has no spacers.
                    for (int dwAddr = 0x200; dwAddr <= 0x500; dwAddr += 4)
                    {
                        // The lookup is filtered by REG_CLASS.SRB, so a register of another class
                        // at the same address is not picked up.
                        Register register = pCurPlatform[n, c].RegisterArray.RegisterByAddress_Class((ulong)dwAddr, REG_CLASS.SRB);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegisterByAddress_Class((ulong)dwAddr, REG_CLASS.SRB);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }                   
                    }

                    // Sized to the number of registers found, at most 193.
                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        // Every collected entry was a non-null register. The null test only covers
                        // an entry that is not an ITargetValue, which would leave its slot null.
                        ITargetValue register = (register_names[r] as ITargetValue);
                        if (register != null)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register);

                            (register as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }

            groupsInfo1.name = "Emem Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds two MTRR groups. The first is a list from sc_MTRRInfo1, with blanks as spacers.
        /// The second is a 4 × 8 table from sc_MTRRInfo2, filled in a separate pass after the list
        /// is complete.
        /// </summary>
        public void BuildMTRRRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // 17 entries, two blank, so a core with all 15 IDs found gets 17 list slots.
            String[] sc_MTRRInfo1 = {
                                      "300C001001A",
                                      "300C001001D",
                                      "",
                                      "30000000250",
                                      "30000000258",
                                      "30000000259",
                                      "30000000268",
                                      "30000000269",
                                      "3000000026A",
                                      "3000000026B",
                                      "3000000026C",
                                      "3000000026D",
                                      "3000000026E",
                                      "3000000026F",
                                      "",
                                      "30000000277",
                                      "300000002FF"
                                      };
            // 32 entries fill the 4 × 8 = 32 table cells set up below. There are 16 IDs in the
            // first half, two pairs of IDs, and 12 blanks that keep the total at 32 when every ID
            // is found. Any unfound ID shortens the slot list and moves every later cell to an
            // earlier position.
            String[] sc_MTRRInfo2 = {
                                      "30000000200",
                                      "30000000202",
                                      "30000000204",
                                      "30000000206",
                                      "30000000208",
                                      "3000000020A",
                                      "3000000020C",
                                      "3000000020E",
                                      "30000000201",
                                      "30000000203",
                                      "30000000205",
                                      "30000000207",
                                      "30000000209",
                                      "3000000020B",
                                      "3000000020D",
                                      "3000000020F",
                                      "300C0010016",
                                      "300C0010018",
                                      "",
                                      "",
                                      "",
                                      "",
                                      "",
                                      "",
                                      "300C0010017",
                                      "300C0010019",
                                      "",	
                                      "",	
                                      "",	
                                      "",	
                                      "",	
                                      ""
                                      };

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_MTRRInfo1.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_MTRRInfo1[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_MTRRInfo1[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_MTRRInfo1[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    // List slot count for this core. Missing IDs shorten it.
                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "Definitions, Fixed-Range MTRRs, and Top Memory";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;

            // The second descriptor is only created once group 1 has been built for every node and
            // core.
            groupsInfo2 = new RegisterGroupsInfo();

            register_names = new ArrayList();

            registers2 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers2[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_MTRRInfo2.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_MTRRInfo2[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_MTRRInfo2[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_MTRRInfo2[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    // With every ID found, each core gets exactly 32 slots, 12 of them null
                    // padding.
                    registers2[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers2[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers2[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers2[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo2.name = "Variable-Range MTRRs and I/O Range";
            groupsInfo2.view = registers2;
            groupsInfo2.type = REG_VIEW_TYPE.VIEW_TABLE;
            // The header counts are fixed at 4 columns and 8 rows. They are not derived from the
            // number of slots actually collected.
            groupsInfo2.colHeaders = new string[4];
            groupsInfo2.rowHeaders = new string[8];
            groupsInfo2.colHeaders[0] = "MTRRphysBase(n)";
            groupsInfo2.colHeaders[1] = "MTRRphysMask(n)";
            groupsInfo2.colHeaders[2] = "IORR BASE(n)";
            groupsInfo2.colHeaders[3] = "IORR MASK(n)";
            groupsInfo2.rowHeaders[0] = "n=0";
            groupsInfo2.rowHeaders[1] = "n=1";
            groupsInfo2.rowHeaders[2] = "n=2";
            groupsInfo2.rowHeaders[3] = "n=3";
            groupsInfo2.rowHeaders[4] = "n=4";
            groupsInfo2.rowHeaders[5] = "n=5";
            groupsInfo2.rowHeaders[6] = "n=6";
            groupsInfo2.rowHeaders[7] = "n=7";
        }

        /// <summary>
        /// Builds a list named "SVM Registers" from nine IDs with the core-then-node lookup, one
        /// slot per found ID and no spacers.
        /// </summary>
        public void BuildSEMRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // No blank entries, so at most nine slots per core.
            String[] sc_SEMInfo = {
                                      "300C0010114",
                                      "300C0010115",
                                      "300C0010116",
                                      "300C0010117",
                                      "300C0010118",
                                      "300C0010119",
                                      "300C001011A",
                                      "300C001011B",
                                      "300C001011C"
                                      };

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_SEMInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_SEMInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_SEMInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_SEMInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "SVM Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds the "Performance Regs" list. Two blank entries split it into blocks of four, four
        /// and two registers.
        /// </summary>
        public void BuildPerformanceRegs()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // 12 entries, two blank. All 10 IDs found gives 12 slots, with spacers at positions 4
            // and 9.
            String[] sc_SpecificRegis = {
                                      "300C0010004",
                                      "300C0010005",
                                      "300C0010006",
                                      "300C0010007",
                                      "",
                                      "300C0010000",
                                      "300C0010001",
                                      "300C0010002",
                                      "300C0010003",
                                      "",
                                      "2000000000B",
                                      "2000000000C"
                                       };

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_SpecificRegis.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_SpecificRegis[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_SpecificRegis[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_SpecificRegis[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "Performance Regs";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds a one-entry list. Each core gets a single slot when the ID is found in its core
        /// or node array, and an empty slot array otherwise.
        /// </summary>
        public void BuildRIPRegister()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // A one-entry ID array keeps the shared lookup loop unchanged for a single register.
            String[] sc_RipRegister = {
                                         "10000000009"
                                     };

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_RipRegister.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_RipRegister[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_RipRegister[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_RipRegister[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "rIP Register";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds a compact list of ten IDs, with the core-then-node lookup and no spacers.
        /// </summary>
        public void BuildGPRCompactRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // Ten entries, no blanks, so at most ten slots per core, in the order listed.
            String[] sc_GPRCompactInfo = {
                                        "10000000009",
                                        "10000000000",
                                        "10000000003",
                                        "10000000001",
                                        "10000000002",
                                        "10000000004",
                                        "10000000005",
                                        "10000000006",
                                        "10000000007",
                                        "10000000008"
                                        };

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_GPRCompactInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_GPRCompactInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_GPRCompactInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_GPRCompactInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "rIP Register";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }
		
        /// <summary>
        /// Builds the sortable "MSRs" list from lists that RegisterUtilities returns, instead of a
        /// fixed ID array.
        /// </summary>
        public void BuildMSRRegs()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // The core's own list comes first, and the list returned for core −1 is
                    // appended to it. The slots are ordered in that sequence before any sorting in
                    // the view.
                    ArrayList msrs = RegisterUtilities.GetMSRList(n, c);
                    msrs.AddRange(RegisterUtilities.GetMSRList(n, -1));

                    // One slot per list entry. Entries that are not ITargetValue keep the null
                    // that new array slots start with.
                    registers1[n][c] = new HDTGridTextBoxObject[msrs.Count];
                    for (int i = 0; i < msrs.Count; i++)
                    {
                        // Cells are subscribed through their TargetData, so every non-null slot
                        // here is wired to the write handler.
                        ITargetValue register = msrs[i] as ITargetValue;
                        if (register != null)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(register);
                            (registers1[n][c][i].TargetData as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }

            groupsInfo1.name = "MSRs";
            // Only the MSR, GPR and SRB builders set sortable. The other groups keep the
            // descriptor's default value.
            groupsInfo1.sortable = true;
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds the sortable "GPRs" list from RegisterUtilities.GetGPRList for each node and
        /// core. There is no second list and no node fallback.
        /// </summary>
        public void BuildGPRRegs()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // The list is used as returned. Its length sets the core's slot count.
                    ArrayList gprs = RegisterUtilities.GetGPRList(n, c);

                    registers1[n][c] = new HDTGridTextBoxObject[gprs.Count];
                    for (int i = 0; i < gprs.Count; i++)
                    {
                        ITargetValue register = gprs[i] as ITargetValue;
                        if (register != null)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(register);

                            (register as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }

            groupsInfo1.name = "GPRs";
            groupsInfo1.sortable = true;
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }	

        /// <summary>
        /// Builds a sortable list named "SRs" from RegisterUtilities.GetSRBList for each node and
        /// core, with one slot per returned entry.
        /// </summary>
        public void BuildSBRRegs()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // Entries that are not ITargetValue stay null in the slot array.
                    ArrayList srbs = RegisterUtilities.GetSRBList(n, c);

                    registers1[n][c] = new HDTGridTextBoxObject[srbs.Count];
                    for (int i = 0; i < srbs.Count; i++)
                    {
                        ITargetValue register = srbs[i] as ITargetValue;
                        if (register != null)
                        {
                            registers1[n][c][i] = new HDTGridTextBoxObject(register);

                            (register as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }

            // The group is named "SRs" while the feature branch in Init is "SBRs", so the saved
            // text dump header reads "SRs".
            groupsInfo1.name = "SRs";
            groupsInfo1.sortable = true;
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }		

        /// <summary>
        /// Builds the "SSE Registers" list from 17 IDs with the core-then-node lookup. It
        /// subscribes each cell through its TargetData.
        /// </summary>
        public void BuildSSERegs()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // 17 entries and no blanks, so all IDs found gives 17 slots per core.
            String[] sc_SegmentInfo = {
                                      "10000000043",
                                      "10100000040",
                                      "10100000044",
                                      "10100000048",
                                      "1010000004C",
                                      "10100000050",
                                      "10100000054",
                                      "10100000058",
                                      "1010000005C",
                                      "10100000060",
                                      "10100000064",
                                      "10100000068",
                                      "1010000006C",
                                      "10100000070",
                                      "10100000074",
                                      "10100000078",
                                      "1010000007C"
                                       };

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_SegmentInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_SegmentInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_SegmentInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_SegmentInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (registers1[n][c][r].TargetData as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "SSE Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds the "Segment Registers" table from 24 IDs in four blocks of six. The ID count
        /// equals the 4 columns × 6 rows = 24 cells declared below, provided every ID is found.
        /// </summary>
        public void BuildSegmentRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // Four blocks of six IDs. A missing ID shifts every later cell, so table positions
            // only match the headers when all 24 are found.
            String[] sc_SegmentInfo_tmp = {
                                        "200000000E1",
                                        "200000000E3",
                                        "200000000E0",
                                        "200000000E4",
                                        "200000000E5",
                                        "200000000E2",
                                        
                                        "200000000A1",
                                        "200000000A3",
                                        "200000000A0",
                                        "200000000A4",
                                        "200000000A5",
                                        "200000000A2",
                                        
                                        "20000000081",
                                        "20000000083",
                                        "20000000080",
                                        "20000000084",
                                        "20000000085",
                                        "20000000082",
                                        
                                        "200000000C1",
                                        "200000000C3",
                                        "200000000C0",
                                        "200000000C4",
                                        "200000000C5",
                                        "200000000C2"
                                        };

            // The lookup loops read this element-by-element copy of sc_SegmentInfo_tmp, which has
            // the same length and order.
            String[] sc_SegmentInfo = new string[sc_SegmentInfo_tmp.Length];
            for (int i = 0; i < sc_SegmentInfo_tmp.Length; i++)
            {
                sc_SegmentInfo[i] = sc_SegmentInfo_tmp[i];
            }

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_SegmentInfo.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_SegmentInfo[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_SegmentInfo[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_SegmentInfo[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    // The slot count is 24 when every ID is found. The table headers do not change
                    // when it is smaller.
                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (registers1[n][c][r].TargetData as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "Segment Registers";
            groupsInfo1.view = registers1;
            // Table layout with fixed headers. The view maps the per-core slot list onto the 4 × 6
            // grid.
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_TABLE;
			groupsInfo1.colHeaders = new string[4];
			groupsInfo1.rowHeaders = new string[6];
			groupsInfo1.colHeaders[0] = "Selector";
			groupsInfo1.colHeaders[1] = "Base";
			groupsInfo1.colHeaders[2] = "Limit";
			groupsInfo1.colHeaders[3] = "Attribute";
			groupsInfo1.rowHeaders[0] = "CS";
			groupsInfo1.rowHeaders[1] = "DS";
			groupsInfo1.rowHeaders[2] = "ES";
			groupsInfo1.rowHeaders[3] = "FS";
			groupsInfo1.rowHeaders[4] = "GS";
			groupsInfo1.rowHeaders[5] = "SS";
        }

        /// <summary>
        /// Builds a 4-column by 5-row table from a 20-entry ID list. Blank entries act as empty
        /// cells and hold the remaining IDs in their grid positions.
        /// </summary>
        public void BuildGDTR_LDTR_IDTR_TR_SMMRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // 20 entries with 5 blanks, one spacer per blank. When all 15 IDs are found, the slot
            // count equals the 4 × 5 = 20 cells declared below.
            String[] sc_TR_SMM_Regis = {
                                        "", "20000000218", "", "2000000021C",
                                        "", "200000000AA", "200000000AB", "200000000AC", "200000000AD",
                                        "20000000240", "2000000008A", "2000000008B", "2000000008C", "2000000008D",
                                        "", "200000000CA", "200000000CB", "200000000CC", "200000000CD", ""
                                       };

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_TR_SMM_Regis.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_TR_SMM_Regis[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_TR_SMM_Regis[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_TR_SMM_Regis[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    // Blanks always add a slot and found IDs add one each, so a missing ID leaves
                    // fewer than 20 slots.
                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (register_names[r] as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "GDTR_LDTR_IDTR_TR_SMM Registers";
            groupsInfo1.view = registers1;
            // Table with fixed 4 column headers and 5 row headers, independent of the slot count
            // actually found.
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_TABLE;
			groupsInfo1.colHeaders = new string[4];
			groupsInfo1.rowHeaders = new string[5];
			groupsInfo1.colHeaders[0] = "Selector";
			groupsInfo1.colHeaders[1] = "Base";
			groupsInfo1.colHeaders[2] = "Limit";
			groupsInfo1.colHeaders[3] = "Attribute";
			groupsInfo1.rowHeaders[0] = "GDTR";
			groupsInfo1.rowHeaders[1] = "LDTR";
			groupsInfo1.rowHeaders[2] = "IDTR";
			groupsInfo1.rowHeaders[3] = "TR";
			groupsInfo1.rowHeaders[4] = "SMM";
        }

        /// <summary>
        /// Builds the "Local APIC Registers" list from every APIC_LOCAL-class register in the
        /// core's array. One extra register is placed first and a spacer second. There is no node
        /// fallback here.
        /// </summary>
        public void BuildLocalAPICRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();          

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // The class lookup uses only the core's array. Registers held only by the node
                    // do not appear.
                    ArrayList regs = pCurPlatform[n, c].RegisterArray.RegistersByClass(REG_CLASS.APIC_LOCAL);
                    // The list is modified in place. If the core has no register with ID
                    // "3000000001B", Insert still adds a null, and slot 0 becomes an empty cell.
                    regs.Insert(0, pCurPlatform[n, c].RegisterArray.RegByID("3000000001B"));
                    regs.Insert(1, null); // empty space 
                    // Length is the class count plus two. Example: 40 APIC_LOCAL registers give 42
                    // slots.
                    registers1[n][c] = new HDTGridTextBoxObject[regs.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        ITargetValue register = (regs[r] as ITargetValue);
                        if (register != null)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register);

                            (register as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                    }
                }
            }

            groupsInfo1.name = "Local APIC Registers";
            groupsInfo1.view = registers1;
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_LIST;
        }

        /// <summary>
        /// Builds the "Dct Additional Registers" table of 2 columns × 13 rows from 26 IDs. Its row
        /// headers come from the register descriptions of node 0, core 0.
        /// </summary>
        public void BuildDctRegisters()
        {
            groupsInfo1 = new RegisterGroupsInfo();

            ITargetValue register;

            // 26 entries, which matches 2 × 13 cells. "B000000000A" appears at both index 8 and
            // index 21.
            string[] sc_DctRegis = {
                "B0000000000",
                "B0000000001",
                "B0000000002",
                "B0000000003",
                "B0000000004",
                "B0000000005",
                "B0000000006",
                "B0000000007",
                "B000000000A",
                "B0000000010",
                "B0000000013",
                "B0000000016",
                "B0000000019",
                "B0000000020",
                "B0000000021",
                "B0000000022",
                "B0000000023",
                "B0000000024",
                "B0000000025",
                "B0000000026",
                "B0000000027",
                "B000000000A",
                "B0000000030",
                "B0000000033",
                "B0000000036",
                "B0000000039"
            };

            // Outside INTERNAL builds, the entries at indices 8 and 21 become blanks. They turn
            // into null spacers, so the slot count stays 26 and the other registers keep their
            // table positions.
            if (Build.ACCESS_PRIVILEGE != BUILD_PRIVILEGE.INTERNAL)
            {
                sc_DctRegis[8] = "";
                sc_DctRegis[21] = "";
            }

            ArrayList register_names = new ArrayList();

            registers1 = new HDTGridTextBoxObject[pCurPlatform.Count][][];

            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                registers1[n] = new HDTGridTextBoxObject[pCurPlatform[n].Count][];
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    register_names.Clear();

                    for (int i = 0; i < sc_DctRegis.Length; i++)
                    {
                        register = pCurPlatform[n, c].RegisterArray.RegByID(sc_DctRegis[i]);
                        if (register == null)
                        {
                            register = pCurPlatform[n].RegisterArray.RegByID(sc_DctRegis[i]);
                        }

                        if (register != null)
                        {
                            register_names.Add(register);
                        }
                        if (sc_DctRegis[i] == "")
                        {
                            register_names.Add(null);
                        }
                    }

                    // All 26 slots are present when every non-blank ID is found, because blanks
                    // always add a slot.
                    registers1[n][c] = new HDTGridTextBoxObject[register_names.Count];
                    for (int r = 0; r < registers1[n][c].Length; r++)
                    {
                        if (register_names[r] is ITargetValue)
                        {
                            registers1[n][c][r] = new HDTGridTextBoxObject(register_names[r] as ITargetValue);

                            (registers1[n][c][r].TargetData as Register).OnRegisterWrite += new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                        }
                        else
                        {
                            registers1[n][c][r] = null;
                        }
                    }
                }
            }

            groupsInfo1.name = "Dct Additional Registers";
            groupsInfo1.view = registers1;
            // Table layout with two column headers. The row headers are filled from the built
            // cells below.
            groupsInfo1.type = REG_VIEW_TYPE.VIEW_TABLE;
            groupsInfo1.colHeaders = new String[] { "Channel A", "Channel B" };
            // Thirteen rows, half of the 26 slots.
            groupsInfo1.rowHeaders = new String[13];
            for (int i = 0; i < 13; i++)
            {
                // Row i takes the Description of slot i of node 0, core 0, for i from 0 to 12. A
                // spacer or a cell that is not a Register gives a single space. This requires node
                // 0, core 0 to have at least 13 slots, or the loop indexes past the array.
                if (registers1[0][0][i] != null && registers1[0][0][i].TargetData is Register)
                {
                    groupsInfo1.rowHeaders[i] = (registers1[0][0][i].TargetData as Register).Description;
                }
                else
                {
                    groupsInfo1.rowHeaders[i] = " ";
                }
            }
        }

        /// <summary>
        /// HDTController interface methods
        /// </summary>
        public HDTGridTextBoxObject GetHDTView(int n, int c, int r, int group)
        {
            // Group numbers start at 1: 1, 2 and 3 select registers1, registers2 and registers3.
            // Any other group returns null. Asking for a group whose array is null, or for indices
            // outside it, throws.
            if(group == 1)
                return this.registers1[n][c][r];
            else if(group == 2)
                return this.registers2[n][c][r];
            else if (group == 3)
                return this.registers3[n][c][r];

            return null;
        }

        /// <summary>
        /// Reads values for one node and core across all three groups in aRegisters, using
        /// HDTGridTextBoxObject.Read.
        /// </summary>
        public virtual void Read(int n, int c)
        {
            // An adopted snapshot is never read into, so its saved values stay as they were
            // loaded.
            if (readerMode) return;

            HDTGridTextBoxObject.Read(aRegisters, n, c);
        }

        /// <summary>
        /// Writes only changed cells for the given node and core, using
        /// HDTGridTextBoxObject.WriteChanges. It does nothing in reader mode.
        /// </summary>
        public virtual void Write(int node, int core)
        {
            if (readerMode) return;

            HDTGridTextBoxObject.WriteChanges(aRegisters, node, core);
        }

        /// <summary>
        /// Passes changed cells of the given node and core to the helper that writes them to all
        /// nodes and cores.
        /// </summary>
        public void WriteNodes(int node, int core)
        {
            if (readerMode) return;

            HDTGridTextBoxObject.WriteChangesToAllNodesCores(aRegisters, node, core);
        }

        /// <summary>
        /// Passes changed cells of the given node and core to the helper that writes them to all
        /// cores.
        /// </summary>
        public void WriteCores(int node, int core)
        {
            if (readerMode) return;

            HDTGridTextBoxObject.WriteChangesToAllCores(aRegisters, node, core);
        }

        /// <summary>
        /// Writes every cell of the given node and core, changed or not, to all nodes and cores.
        /// </summary>
        public void WriteAllNodes(int node, int core)
        {
            if (readerMode) return;

            HDTGridTextBoxObject.WriteToAllNodesCores(aRegisters, node, core);
        }

        /// <summary>
        /// Writes every cell of the given node and core, changed or not, to all cores.
        /// </summary>
        public void WriteAllCores(int node, int core)
        {
            if (readerMode) return;

            HDTGridTextBoxObject.WriteToAllCores(aRegisters, node, core);
        }

        /// <summary>
        /// Writes every cell for the given node and core through HDTGridTextBoxObject.WriteAll. It
        /// does nothing in reader mode, like the other write entry points.
        /// </summary>
        public virtual void WriteAll(int node, int core)
        {
            if (readerMode) return;

            HDTGridTextBoxObject.WriteAll(aRegisters, node, core);
        }

        /// <summary>
        /// The file dialog filter chosen by Init, or ".reg" if no branch matched.
        /// </summary>
        public String Filter
        {
            get
            {
                return filter;
            }
        }

        /// <summary>
        /// Writes Perl read code for one node and core to sw. The Perl methods do not check
        /// readerMode, so they also run over an adopted snapshot.
        /// </summary>
        public virtual void PerlCodeRefresh(int n, int c, StreamWriter sw)
        {
            HDTGridTextBoxObject.PerlCodeRead(aRegisters, n, c, sw);
        }

        /// <summary>
        /// Writes Perl code for changed cells only, using the same aRegisters list as the write
        /// methods.
        /// </summary>
        public virtual void PerlCodeWriteChanged(int n, int c, StreamWriter sw)
        {
            HDTGridTextBoxObject.PerlCodeWriteChanges(aRegisters, n, c, sw);
        }

        /// <summary>
        /// Convenience overload that always passes setNodeCore as true.
        /// </summary>
        public void PerlCodeWriteAnyway(int n, int c, StreamWriter sw)
        {
            this.PerlCodeWriteAnyway(n, c, sw, true);
        }

        /// <summary>
        /// Virtual, so subclasses can change how the full Perl write is emitted. This base version
        /// passes all groups to PerlCodeWriteAll.
        /// </summary>
        public virtual void PerlCodeWriteAnyway(int n, int c, StreamWriter sw, bool setNodeCore)
        {
            HDTGridTextBoxObject.PerlCodeWriteAll(aRegisters, n, c, sw, setNodeCore);
        }

        /// <summary>
        /// Saves one node and core as text. overwrite true creates or truncates the file, and
        /// overwrite false appends to it.
        /// </summary>
        public virtual void SaveTextFile(bool overwrite, string fileName, int node, int core, bool writeAddress)
        {
            // FileMode.Append is only allowed together with FileAccess.Write, which is the access
            // mode used below.
            FileMode opentype = FileMode.Create;

            if (!overwrite)
            {
                opentype = FileMode.Append;
            }

            FileStream streamStFile = new System.IO.FileStream(fileName, opentype, FileAccess.Write);

            StreamWriter streamWriter = new System.IO.StreamWriter(streamStFile);
            // After Create the stream is empty, and after Append it already sits at the end. The
            // Seek leaves the position at the end in both cases.
            streamWriter.BaseStream.Seek(0, SeekOrigin.End);

            this.SaveRegisterToText(streamWriter, node, core, writeAddress);
            // Flush pushes the StreamWriter's buffered text into the FileStream before the stream
            // is closed. Only the FileStream is closed here, so text still buffered in the writer
            // would otherwise not reach the file.
            streamWriter.Flush();
            streamStFile.Close();
        }

        /// <summary>
        /// Writes a "Node: n, Core: c" header followed by a blank line, then each non-null group:
        /// its name, then one line per cell. Each line is Name, optional Address and Data, each
        /// followed by two tabs. Absent groups still produce their blank separator lines.
        /// </summary>
        public virtual void SaveRegisterToText(StreamWriter streamWriter, int node, int core, bool writeAddress)
        {
            // NewLine appended before WriteLine yields the header line followed by an empty line.
            streamWriter.WriteLine("Node: " + node + ", Core: " + core + Environment.NewLine);
            if (this.groupsInfo1 != null)
            {
                streamWriter.WriteLine(this.groupsInfo1.name);
                for (int j = 0; j < this.groupsInfo1.view[node][core].Length; j++)
                {
                    // Spacer slots and cells without target data are skipped, so the dump lists
                    // only real entries.
                    if (this.groupsInfo1.view[node][core][j] != null && this.groupsInfo1.view[node][core][j].TargetData != null)
                    {
                        streamWriter.Write(this.groupsInfo1.view[node][core][j].Name + "\t\t");
                        // The address column appears only when the caller asks for it. Groups 1
                        // and 2 print it with default formatting.
                        if (writeAddress)
                        {
                            streamWriter.Write(this.groupsInfo1.view[node][core][j].Address + "\t\t");
                        }
                        streamWriter.Write(this.groupsInfo1.view[node][core][j].Data + "\t\t");
                        streamWriter.WriteLine();
                    }

                }
            }
            // Two blank lines separate the groups even when the next group is null.
            streamWriter.WriteLine("");
            streamWriter.WriteLine("");
            if (this.groupsInfo2 != null)
            {
                streamWriter.WriteLine(this.groupsInfo2.name);
                for (int j = 0; j < this.groupsInfo2.view[node][core].Length; j++)
                {
                    if (this.groupsInfo2.view[node][core][j] != null && this.groupsInfo2.view[node][core][j].TargetData != null)
                    {
                        streamWriter.Write(this.groupsInfo2.view[node][core][j].Name + "\t\t");
                        if (writeAddress)
                        {
                            streamWriter.Write(this.groupsInfo2.view[node][core][j].Address + "\t\t");
                        }
                        streamWriter.Write(this.groupsInfo2.view[node][core][j].Data + "\t\t");
                        streamWriter.WriteLine();
                    }

                }
            }
            streamWriter.WriteLine("");
            streamWriter.WriteLine("");
            if (this.groupsInfo3 != null)
            {
                streamWriter.WriteLine(this.groupsInfo3.name);
                for (int j = 0; j < this.groupsInfo3.view[node][core].Length; j++)
                {
                    if (this.groupsInfo3.view[node][core][j] != null && this.groupsInfo3.view[node][core][j].TargetData != null)
                    {
                        streamWriter.Write(this.groupsInfo3.view[node][core][j].Name + "\t\t");
                        if (writeAddress)
                        {
                            // Group 3 prints the address with the {0:x8} format, lowercase hex
                            // padded to eight digits: an integral address of 27 gives "0000001b".
                            streamWriter.Write(string.Format("{0:x8}", this.groupsInfo3.view[node][core][j].Address) + "\t\t");
                        }
                        streamWriter.Write(this.groupsInfo3.view[node][core][j].Data + "\t\t");
                        streamWriter.WriteLine();
                    }

                }
            }
            streamWriter.WriteLine("");
        }

        /// <summary>
        /// Same file handling as SaveTextFile, but it dumps every node and core in one call.
        /// </summary>
        public void SaveAllNodeCoreTextFile(bool overwrite, string fileName, bool writeAddress)
        {
            FileMode opentype = FileMode.Create;

            if (!overwrite)
            {
                opentype = FileMode.Append;
            }

            FileStream streamStFile = new System.IO.FileStream(fileName, opentype, FileAccess.Write);

            StreamWriter streamWriter = new System.IO.StreamWriter(streamStFile);
            // The position ends at the end of the file for both Create and Append, as in
            // SaveTextFile.
            streamWriter.BaseStream.Seek(0, SeekOrigin.End);

            this.SaveAllNodeCoreRegisterTextFile(streamWriter, writeAddress);
            streamWriter.Flush();
            streamStFile.Close();
        }

        /// <summary>
        /// Unlike SaveRegisterToText, each group is the outer loop. A "Node: n, Core: c" header
        /// comes before each core's cells inside every group, and the node and core counts come
        /// from the group's own view rather than from the platform.
        /// </summary>
        public void SaveAllNodeCoreRegisterTextFile(StreamWriter streamWriter, bool writeAddress)
        {
            if (this.groupsInfo1 != null)
            {
                streamWriter.WriteLine(this.groupsInfo1.name);
                for (int n = 0; n < this.groupsInfo1.view.Length; n++)
                {
                    for (int c = 0; c < this.groupsInfo1.view[n].Length; c++)
                    {
                        // The header is written even for a core whose slots are all null, so every
                        // node and core shows up under each group.
                        streamWriter.WriteLine("Node: " + n + ", Core: " + c + Environment.NewLine);
                        for (int j = 0; j < this.groupsInfo1.view[n][c].Length; j++)
                        {
                            if (this.groupsInfo1.view[n][c][j] != null && this.groupsInfo1.view[n][c][j].TargetData != null)
                            {
                                streamWriter.Write(this.groupsInfo1.view[n][c][j].Name + "\t\t");
                                if (writeAddress)
                                {
                                    streamWriter.Write(this.groupsInfo1.view[n][c][j].Address + "\t\t");
                                }
                                streamWriter.Write(this.groupsInfo1.view[n][c][j].Data + "\t\t");
                                streamWriter.WriteLine();
                            }

                        }
                    }
                }
            }
            streamWriter.WriteLine("");
            streamWriter.WriteLine("");
            if (this.groupsInfo2 != null)
            {
                streamWriter.WriteLine(this.groupsInfo2.name);
                for (int n = 0; n < this.groupsInfo2.view.Length; n++)
                {
                    for (int c = 0; c < this.groupsInfo2.view[n].Length; c++)
                    {
                        streamWriter.WriteLine("Node: " + n + ", Core: " + c + Environment.NewLine);
                        for (int j = 0; j < this.groupsInfo2.view[n][c].Length; j++)
                        {
                            if (this.groupsInfo2.view[n][c][j] != null && this.groupsInfo2.view[n][c][j].TargetData != null)
                            {
                                streamWriter.Write(this.groupsInfo2.view[n][c][j].Name + "\t\t");
                                if (writeAddress)
                                {
                                    streamWriter.Write(this.groupsInfo2.view[n][c][j].Address + "\t\t");
                                }
                                streamWriter.Write(this.groupsInfo2.view[n][c][j].Data + "\t\t");
                                streamWriter.WriteLine();
                            }

                        }
                    }
                }
            }

            streamWriter.WriteLine("");
            streamWriter.WriteLine("");
            if (this.groupsInfo3 != null)
            {
                streamWriter.WriteLine(this.groupsInfo3.name);
                for (int n = 0; n < this.groupsInfo3.view.Length; n++)
                {
                    for (int c = 0; c < this.groupsInfo3.view[n].Length; c++)
                    {
                        streamWriter.WriteLine("Node: " + n + ", Core: " + c + Environment.NewLine);
                        for (int j = 0; j < this.groupsInfo3.view[n][c].Length; j++)
                        {
                            if (this.groupsInfo3.view[n][c][j] != null && this.groupsInfo3.view[n][c][j].TargetData != null)
                            {
                                streamWriter.Write(this.groupsInfo3.view[n][c][j].Name + "\t\t");
                                if (writeAddress)
                                {
                                    // Only group 3 formats the address as eight hex digits, which
                                    // matches the single-core dump.
                                    streamWriter.Write(string.Format("{0:x8}", this.groupsInfo3.view[n][c][j].Address) + "\t\t");
                                }
                                streamWriter.Write(this.groupsInfo3.view[n][c][j].Data + "\t\t");
                                streamWriter.WriteLine();
                            }
                        }
                    }
                }
            }
            streamWriter.WriteLine("");
        }

        /// <summary>
        /// Counts the cells of one node and core, across all non-null groups, whose DataState is
        /// DIRTY. Example: two changed cells in group 1 and one in group 2 give 3. A result of 0
        /// means no cell for that core is marked dirty.
        /// </summary>
        public virtual int RegisterDirty(int n, int c)
        {
            int n_dirty = 0;

            for (int k = 0; k < this.aRegisters.Count; k++)
            {
                HDTGridTextBoxObject[][][] registers = (HDTGridTextBoxObject[][][])this.aRegisters[k];
                // Groups that were not built are null in aRegisters and are skipped.
                if (registers != null)
                {
                    // The node and core must exist in every non-null group, or the indexing
                    // throws.
                    for (int i = 0; i < registers[n][c].Length; i++)
                    {
                        if (registers[n][c][i] != null && registers[n][c][i].DataState == VALUE_STATUS.DIRTY)
                        {
                            n_dirty++;
                        }
                    }
                }
            }

            return n_dirty;
        }

        /// <summary>
        /// Appends one register to every node and core of each non-null group, but only when the
        /// controller was initialized for the MSR feature; other features ignore the call. Example:
        /// 2 nodes × 4 cores with 50 slots each become 51 slots each. All 8 new cells wrap the same
        /// register object.
        /// </summary>
        public void AddRegisterToList(Register register)
        {
            // Name check against the stored feature name, so a controller that has not been
            // initialized never changes.
            if (this.featureName == FeatureNames.MSRRegistersForm)
            {
                for (int k = 0; k < this.aRegisters.Count; k++)
                {
                    // Each entry of aRegisters is grown separately. The MSR builder only creates
                    // the first group, so in practice only index 0 is non-null.
                    HDTGridTextBoxObject[][][] registers = (HDTGridTextBoxObject[][][])this.aRegisters[k];
                    if (registers != null)
                    {
                        // A new outer array with the same node count. Arrays cannot grow in place,
                        // so every level is rebuilt.
                        HDTGridTextBoxObject[][][] newReg = new HDTGridTextBoxObject[registers.Length][][];
                        // Add a new register so we copy the rest of them to tmp registers.
                        for (int n = 0; n < newReg.Length; n++)
                        {
                            newReg[n] = new HDTGridTextBoxObject[registers[n].Length][];
                            for (int c = 0; c < newReg[n].Length; c++)
                            {
                                // One slot longer than the existing core array. The copy loop
                                // stops one short of the new length so that the last slot stays
                                // free.
                                newReg[n][c] = new HDTGridTextBoxObject[registers[n][c].Length + 1];
                                for (int i = 0; i < newReg[n][c].Length - 1; i++)
                                {
                                    newReg[n][c][i] = registers[n][c][i];
                                }
                            }
                        }

                        // The second pass fills the free last slot of every node and core with a
                        // new cell.
                        for (int n = 0; n < newReg.Length; n++)
                        {
                            for (int c = 0; c < newReg[n].Length; c++)
                            {
                                // Each node and core gets its own cell object, all of them
                                // wrapping the same register.
                                newReg[n][c][newReg[n][c].Length - 1] = new HDTGridTextBoxObject(register);
                            }
                        }
                        
                        // Assign this tmp array to current array.
                        this.aRegisters[k] = newReg;
                        // Assign the adding register to view object.
                        if (k == 0)
                        {
                            // The field and the descriptor view must both point at the new array,
                            // because the view code reads through groupsInfo and the handlers read
                            // through registersN.
                            this.registers1 = newReg;
                            this.groupsInfo1.view = this.registers1;
                        }
                        else if (k == 1)
                        {
                            this.registers2 = newReg;
                            this.groupsInfo2.view = this.registers2;
                        }
                        else if (k == 3)
                        {
                            this.registers3 = newReg;
                            this.groupsInfo3.view = this.registers3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a subscribed register reports a write. It reloads every cell in all groups
        /// whose TargetData is the sender. A register reached from several cores, or shown in
        /// several groups, refreshes everywhere. The loop bounds come from pCurPlatform, so
        /// registers1 must be non-null and have the platform's node and core counts.
        /// </summary>
        public virtual void RegisterController_OnRegisterWrite(Register sender, RegisterArgs e)
        {
            // Adopted snapshot cells are not refreshed, so a live register write does not change
            // saved values on screen.
            if (readerMode)
            {
                return;
            }
            // update all objects which use this register.
            for (int n = 0; n < pCurPlatform.Count; n++)
            {
                for (int c = 0; c < pCurPlatform[n].Count; c++)
                {
                    // The comparison is by reference. Only cells over that exact register object
                    // reload.
                    for (int i = 0; i < this.registers1[n][c].Length; i++)
                    {
                        if (this.registers1[n][c][i] != null && this.registers1[n][c][i].TargetData != null
                            && sender == this.registers1[n][c][i].TargetData)
                        {
                            this.registers1[n][c][i].ReloadData();
                        }
                    }
                    // registers2 is optional because most builders leave it null.
                    if (this.registers2 != null)
                    {
                        for (int i = 0; i < this.registers2[n][c].Length; i++)
                        {
                            if (this.registers2[n][c][i] != null && this.registers2[n][c][i].TargetData != null
                                && sender == this.registers2[n][c][i].TargetData)
                            {
                                this.registers2[n][c][i].ReloadData();
                            }
                        }
                        // registers3 is only scanned inside this block, so it is checked only when
                        // registers2 also exists.
                        if (this.registers3 != null)
                        {
                            for (int i = 0; i < this.registers3[n][c].Length; i++)
                            {
                                if (this.registers3[n][c][i] != null && this.registers3[n][c][i].TargetData != null
                                    && sender == this.registers3[n][c][i].TargetData)
                                {
                                    this.registers3[n][c][i].ReloadData();
                                }
                            }
                        }
                    }
                }
            }
        }


		/// <summary>
		/// Core counts from the last adopted snapshot, or null.
		/// </summary>
		public int[] CoresPerNode
		{
			get { return this.m_CoresPerNode; }
		}
		/// <summary>
		/// Revision keys from the last adopted snapshot, or null.
		/// </summary>
		public int[] RevKeys
		{
			get { return this.m_RevKeys; }
		}

        /// <summary>
        /// Read-only view of readerMode for code outside the class.
        /// </summary>
        public bool ReaderMode 
        {
            get { return readerMode; } 
        }

		/// <summary>
		/// The getter wraps the current references in a new snapshot on every call. The setter
		/// either restores values into the live grids or swaps them for the incoming snapshot.
		/// </summary>
		public virtual ControllerData ControllerData
		{
			get { return new RegisterControllerData(aRegisters, groupsInfo1, groupsInfo2, groupsInfo3); }
			set
			{
				// A null value, or one that is not RegisterControllerData, is ignored and changes
				// nothing.
				if (value != null && value is RegisterControllerData)
				{
                    RegisterControllerData regData = value as RegisterControllerData;
                    // The current state is taken through the getter so that it can be compared
                    // with the incoming data.
                    ControllerData curData = ControllerData;

                    // Restoring in place requires a live controller and matching group-level
                    // shape, as defined by RegisterControllerData.Equals. Otherwise the incoming
                    // data replaces the groups.
                    if (ReaderMode == false
                        && regData.Equals(curData))
                    {
                        readerMode = false;
                        // Values are copied into the existing cells by name. The subscriptions and
                        // arrays stay unchanged, and the controller keeps its live connection to
                        // the registers.
                        RestoreValue(regData.m_aRegisters);
                        return;
                    }
                    else
                    {
                        // The write handler is removed from the registers behind the current cells
                        // before the arrays are replaced. Those registers then no longer call back
                        // into this controller, and the adopted cells get no new subscriptions.
                        Dispose();

						m_CoresPerNode = regData.m_coresPerNode;
						m_RevKeys = regData.m_revKeys;
						// Reader mode stops reads, writes and handler refreshes on the adopted
						// data.
						readerMode = true;
                        aRegisters = regData.m_aRegisters;
                        // The snapshot list must have at least three entries. The as casts turn
                        // any entry of another type into null.
                        registers1 = regData.m_aRegisters[0] as HDTGridTextBoxObject[][][];
                        registers2 = regData.m_aRegisters[1] as HDTGridTextBoxObject[][][];
                        registers3 = regData.m_aRegisters[2] as HDTGridTextBoxObject[][][];
                        groupsInfo1 = regData.groupsInfo1;
                        groupsInfo2 = regData.groupsInfo2;
                        groupsInfo3 = regData.groupsInfo3;
                    }
				}
			}
		}

        /// <summary>
        /// Removes the write handler from every Register behind a cell in all three groups. A new
        /// delegate for the same instance and method compares equal, so each -= removes one earlier
        /// subscription. Cells whose target is not a Register are skipped, and the arrays
        /// themselves are left in place.
        /// </summary>
        public void Dispose()
        {
            // Each group is optional, so each one is checked for null before it is walked.
            if (registers1 != null)
            {
                for (int n = 0; n < registers1.Length; n++)
                {
                    for (int c = 0; c < registers1[n].Length; c++)
                    {
                        for (int i = 0; i < registers1[n][c].Length; i++)
                        {
                            if (null != registers1[n][c][i] 
                                && null != registers1[n][c][i].TargetData 
                                && registers1[n][c][i].TargetData is Register)
                            {
                                (registers1[n][c][i].TargetData as Register).OnRegisterWrite -= new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                            }
                        }
                    }
                }
            }
			
            // Same unsubscribe walk for group 2.
            if (registers2 != null)
            {
                for (int n = 0; n < registers2.Length; n++)
                {
                    for (int c = 0; c < registers2[n].Length; c++)
                    {
                        for (int i = 0; i < registers2[n][c].Length; i++)
                        {
                            if (null != registers2[n][c][i]
                                && null != registers2[n][c][i].TargetData
                                && registers2[n][c][i].TargetData is Register)
                            {
                                (registers2[n][c][i].TargetData as Register).OnRegisterWrite -= new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                            }
                        }
                    }
                }
            }
			
            // Same unsubscribe walk for group 3, which is only non-null after a snapshot has been
            // adopted.
            if (registers3 != null)
            {
                for (int n = 0; n < registers3.Length; n++)
                {
                    for (int c = 0; c < registers3[n].Length; c++)
                    {
                        for (int i = 0; i < registers3[n][c].Length; i++)
                        {
                            if (null != registers3[n][c][i]
                                && null != registers3[n][c][i].TargetData
                                && registers3[n][c][i].TargetData is Register)
                            {
                                (registers3[n][c][i].TargetData as Register).OnRegisterWrite -= new Register.RegisterWriteDelegate(RegisterController_OnRegisterWrite);
                            }
                        }
                    }
                }
            }
        }
	}
}
