/*
 * Holds an events-trigger program as an ordered list of State objects, together with four 64-bit
 * counters and the option lists offered for operands, actions, exit preconditions, nodes and
 * cores. A node index equal to the node count, or a core index equal to that node's core count,
 * means "Auto". List-building lookups map Auto to node 0 or core 0, while live access resolves it
 * to the node and core of the current breakpoint status. Operand reads go through register, PCI,
 * I/O port and memory objects and report a low DBRdy through a ref flag. Exit and step actions set
 * JTAG precondition flags and then call JTagOperation.MiscFunction, while script and temp-file
 * methods rely on values set by Init.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using LANLETRA.HDT.HDTLib;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.IOAccess;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.HDTLib.Memory;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Features.ScriptConsole;
using System.IO;

namespace LANLETRA.HDT.Features.EventsTrigger
{
    public class ETController : IHDTController
    {
        /// <summary>
        /// Static, so every instance shares it; Init sets it, and CreateTempFile builds paths under
        /// its Temp subfolder.
        /// </summary>
        private static string StartupPath;

        /// <summary>
        /// Ordered State list; position i is shown as state number i+1 by StateNumList, and the
        /// StateList setter can replace the whole list.
        /// </summary>
        ArrayList m_SL = new ArrayList();

        // logic state
        bool m_readerMode = false;      // whether in reader mode or not
        bool m_gprinitialStart = false;      // so that hdt doesn't try to get the user specified debug user only when initial start

        // list of items being monitored
        StringCollection m_nodeList = new StringCollection();
        /// <summary>
        /// "Auto" is appended last, so it sits at index NumNodes; with two nodes the entries are
        /// "0", "1", "Auto", and index 2 is the Auto code the other methods expect.
        /// </summary>
        StringCollection m_nodeListWithAuto = new StringCollection();

        // string list for the left operand
        StringCollection m_ifItemList = new StringCollection();

        // string list for the right operand
        StringCollection m_dataItemList = new StringCollection();

        // then action list
        StringCollection m_thenActionList = new StringCollection();

        // exit HDT precondition list
        StringCollection m_exitHDTPreCondList = new StringCollection();
        private ArrayList m_tempFilesList = new ArrayList();

        /// <summary>
        /// Only the lower bound is checked, because indices at or above NumNodes are the Auto code
        /// and callers treat them separately.
        /// </summary>
        private static bool IsValidNodeIndex(int nNode)
        {
            if (nNode < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// As with nodes, the core's upper bound is left to callers, since NumCores(nNode) also
        /// stands for Auto.
        /// </summary>
        protected static bool IsValidCoreIndex(int nNode, int nCore)
        {
            if (!IsValidNodeIndex(nNode) || nCore < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Static and overwritten by each constructor with Platform.Current; the static NumNodes
        /// and NumCores read it, so a controller must be constructed before they are used.
        /// </summary>
        static Platform pf;

        /// <summary>
        /// Builds every option list once, so the Then actions reflect the JTAG device type, the
        /// family of node 0 and the build privilege as they stand at construction time.
        /// </summary>
        public ETController()
        {
            m_SL.Clear();

            // Length 4 matches ETConstants.NUM_COUNTERS, which bounds every counter method.
            m_countersVal = new long[4];
            for (int i = 0; i < 4; i++)
            {
                m_countersVal[i] = 0;
            }

            pf = Platform.Current;

            // Order here is the order offered; each text must equal an IfLeftItemStrs value for
            // GetOperandValue to recognise it.
            m_ifItemList.Add("GPR");
            m_ifItemList.Add("SRB");
            m_ifItemList.Add("MSR");
            m_ifItemList.Add("PCI Register");
            m_ifItemList.Add("PCI Space");
            m_ifItemList.Add("Memory");
            m_ifItemList.Add("I/O (Byte)");
            m_ifItemList.Add("I/O (Word)");
            m_ifItemList.Add("I/O (DWord)");
            m_ifItemList.Add("Counter");
            m_ifItemList.Add("TRUE");
            m_ifItemList.Add("FALSE");
            m_ifItemList.Add("Breakpoint Status");
            m_ifItemList.Add("DBRdy high");
            m_ifItemList.Add("Operating Mode");

            m_dataItemList.Add("GPR");
            m_dataItemList.Add("SRB");
            m_dataItemList.Add("MSR");
            m_dataItemList.Add("PCI Register");
            m_dataItemList.Add("PCI Space");
            m_dataItemList.Add("Memory");
            m_dataItemList.Add("I/O (Byte)");
            m_dataItemList.Add("I/O (Word)");
            m_dataItemList.Add("I/O (DWord)");
            m_dataItemList.Add("Counter");
            m_dataItemList.Add("Constant");

            m_thenActionList.Add("Decrement Counter");
            m_thenActionList.Add("Do Nothing");
            m_thenActionList.Add("Enter HDT for All");
            m_thenActionList.Add("Exit HDT for All");
            m_thenActionList.Add("Exit Resume for All");
            m_thenActionList.Add("Exit RIP for All");
            m_thenActionList.Add("Go to State");
            m_thenActionList.Add("Increment Counter");
            // Pulse Trigger Out is offered only for the two listed device types.
            DEVTYPE devType = JTagLib.Current.GetDeviceType();
            if (devType == DEVTYPE.POSSUM_USB_1 || devType == DEVTYPE.POSSUM_USB_2)
            {
                m_thenActionList.Add("Pulse Trigger Out");
            }
            m_thenActionList.Add("Reset Counter");
            m_thenActionList.Add("Run Perl File");
            m_thenActionList.Add("Single Step");
            m_thenActionList.Add("Skip Current Instruction");
            m_thenActionList.Add("Replace Current Instruction with NOPs");
            m_thenActionList.Add("Stop");
            if (pf[0].Family > 7)                                   // for now, HT Trace is for family 10h
            {
                m_thenActionList.Add("Stop HT Trace");
            }
            m_thenActionList.Add("Write to File");
            m_thenActionList.Add("Write to GPR");
            m_thenActionList.Add("Write to SRB");
            m_thenActionList.Add("Write to MSR");
            m_thenActionList.Add("Write to I/O (Byte)");
            m_thenActionList.Add("Write to I/O (Word)");
            m_thenActionList.Add("Write to I/O (DWord)");
            m_thenActionList.Add("Write to Memory");
            // The setup actions require an access privilege value of at least 50, and the HT trace
            // pair additionally needs the family test.
            if ((int)Build.ACCESS_PRIVILEGE >= 50)
            {
                m_thenActionList.Add("Run Debug Registers Setup");
                m_thenActionList.Add("Run BTHB Control Setup");
                m_thenActionList.Add("Run Breakpoint Setup");

                if (pf[0].Family > 7)               // HT trace currently supported only for family 10h
                {
                    m_thenActionList.Add("Run HT Trace Registers Setup");
                    m_thenActionList.Add("Run HT Trace Control Setup");
                }
            }

            m_exitHDTPreCondList.Add("Empty");
            m_exitHDTPreCondList.Add("LBR=1");
            m_exitHDTPreCondList.Add("BPS=0");

            // Node entries are decimal strings from "0" to Count-1, one per platform node.
            for (int i = 0; i < pf.Count; i++)
            {
                m_nodeList.Add(Convert.ToString(i, 10));
                m_nodeListWithAuto.Add(Convert.ToString(i, 10));
            }
            m_nodeListWithAuto.Add("Auto");
        }

        /// <summary>
        /// True as soon as any state reports it; an empty state list gives false.
        /// </summary>
        public bool PulseTriggerOutUsed
        {
            get
            {
                foreach (State objState in m_SL)
                {
                    if (objState.PulseTriggerOutUsed)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        // logic state
        public bool ReaderMode
        {
            get { return m_readerMode; }
        }

        public bool PollDBRdy
        {
            get
            {
                return m_pollingDBRdy;
            }
            set
            {
                m_pollingDBRdy = value;
            }
        }
        public bool GPRInitialStart
        {
            get
            {
                return m_gprinitialStart;
            }
            set
            {
                m_gprinitialStart = value;
            }
        }

        // number of states
        public int StateCount
        {
            get
            {
                return m_SL.Count;
            }
        }

        // state list
        public ArrayList StateList
        {
            get
            {
                return m_SL;
            }
            set
            {
                m_SL = value;
            }
        }

        // counter Value list
        long[] m_countersVal;
        bool m_pollingDBRdy;
        /// <summary>
        /// A replacement array needs at least NUM_COUNTERS entries, since the counter methods index
        /// up to NUM_COUNTERS-1.
        /// </summary>
        public long[] Counters
        {
            get { return m_countersVal; }
            set { m_countersVal = value; }
        }

        // counter list
        public StringCollection CounterList
        {
            // Builds a new list on each call with "1" to "4"; counter number n maps to array index
            // n-1, as GetOperandValue does when it subtracts one.
            get
            {
                StringCollection objBrkptStatusList = new StringCollection();

                for (int i = 0; i < ETConstants.NUM_COUNTERS; i++)
                {
                    objBrkptStatusList.Add(Convert.ToString((long)(i + 1), 10));
                }

                return objBrkptStatusList;
            }
        }

        /// <summary>
        /// Returns the controller's own collection rather than a copy, so changes made by a caller
        /// alter the lists this controller offers.
        /// </summary>
        public StringCollection NodeList(bool anyNode)
        {
            if (anyNode)
            {
                return m_nodeListWithAuto;
            }
            else
            {
                return m_nodeList;
            }
        }

        // if node item list
        public StringCollection IfItemList
        {
            get
            {
                return m_ifItemList;
            }
        }
        // data node item list
        public StringCollection DataItemList
        {
            get
            {
                return m_dataItemList;
            }
        }
        // then action item list
        public StringCollection ThenActionList
        {
            get
            {
                return m_thenActionList;
            }
        }
        // breakpoint status list

        public StringCollection BrkptStatusList(int nNode, int nCore)
        {
            if (!IsValidCoreIndex(nNode, nCore))
            {
                return null;
            }

            // Auto node falls back to node 0 core 0, and Auto core on a real node falls back to
            // core 0; with 2 nodes of 4 cores, (2,x) reads node 0 core 0 and (1,4) reads node 1
            // core 0.
            int nodeIndex = nNode;
            int coreIndex = nCore;
            if (nNode >= NumNodes)
            {
                nodeIndex = 0;
                coreIndex = 0;
            }
            else
            {
                if (nCore >= NumCores(nNode))
                {
                    coreIndex = 0;
                }
            }

            StringCollection objBrkptStatusList = new StringCollection();
            objBrkptStatusList.AddRange(pf[nodeIndex, coreIndex].Breakpoints.Descriptions);
            return objBrkptStatusList;
        }

        // state number list
        public StringCollection StateNumList
        {
            // One-based state numbers, recomputed on each call from StateCount.
            get
            {
                StringCollection objStateNumList = new StringCollection();

                for (int i = 0; i < StateCount; i++)
                {
                    objStateNumList.Add(Convert.ToString((long)(i + 1), 10));
                }

                return objStateNumList;
            }
        }

        // num of nodes after reconnect
        public static int NumNodes
        {
            get { return pf.Count; }
        }

        // exit HDT Pre-condition list
        public StringCollection ExitHDTPreCondList
        {
            get
            {
                return m_exitHDTPreCondList;
            }
        }
        // operating mode names list

        public StringCollection OpModeNameList
        {
            // A new collection of four fixed names on each call.
            get
            {
                StringCollection names = new StringCollection();
                names.Add("Real Mode");
                names.Add("Protected 16-bit Mode");
                names.Add("Protected 32-bit Mode");
                names.Add("Invalid Operating Mode");

                return names;
            }
        }

        /// <summary>
        /// Only negative indices return 0; any other index is looked up in pf.CoresPerNode as
        /// given.
        /// </summary>
        public static int NumCores(int nNode)
        {
            if (IsValidNodeIndex(nNode))
            {
                return pf.CoresPerNode[nNode];
            }

            return 0;
        }

        /// <summary>
        /// Out-of-range requests return -1; GetOperandValue casts this to ulong, which in the
        /// default unchecked context becomes ulong.MaxValue, its own "no value" result.
        /// </summary>
        public long CounterValue(int nCounterNum)
        {
            if (nCounterNum < 0 || nCounterNum >= ETConstants.NUM_COUNTERS)
            {
                return -1;
            }

            return m_countersVal[nCounterNum];
        }

        /// <summary>
        /// This and the next three counter methods ignore out-of-range indices without reporting
        /// it.
        /// </summary>
        public void SetCounterValue(int nCounterNum, long nValue)
        {
            if (nCounterNum < 0 || nCounterNum >= ETConstants.NUM_COUNTERS)
            {
                return;
            }

            m_countersVal[nCounterNum] = nValue;
        }

        public void ResetCounter(int nCounterNum)
        {
            if (nCounterNum < 0 || nCounterNum >= ETConstants.NUM_COUNTERS)
            {
                return;
            }

            m_countersVal[nCounterNum] = 0;
        }

        public void IncrementCounter(int nCounterNum)
        {
            if (nCounterNum < 0 || nCounterNum >= ETConstants.NUM_COUNTERS)
            {
                return;
            }

            // At long.MaxValue this wraps to long.MinValue in the default unchecked context;
            // decrement wraps the other way.
            m_countersVal[nCounterNum]++;
        }

        public void DecrementCounter(int nCounterNum)
        {
            if (nCounterNum < 0 || nCounterNum >= ETConstants.NUM_COUNTERS)
            {
                return;
            }

            m_countersVal[nCounterNum]--;
        }

        /// <summary>
        /// Appends a new State(true) and returns that same object from the end of the list.
        /// </summary>
        public State AddState()
        {
            m_SL.Add(new State(true));

            State objState = (State)m_SL[m_SL.Count - 1];

            return objState;
        }

        /// <summary>
        /// Returns null rather than throwing when the index is outside the list.
        /// </summary>
        public State State(int nIdx)
        {
            if (nIdx < 0 || nIdx >= this.StateCount)
            {
                return null;
            }

            return (State)m_SL[nIdx];
        }

        /// <summary>
        /// Negative nodes give null; a node at or above NumNodes gives an empty list, or just
        /// "Auto" when anyCore is set. A node with 2 cores and anyCore gives "0", "1", "Auto".
        /// </summary>
        public StringCollection CoreList(int nNode, bool anyCore)
        {
            if (!IsValidNodeIndex(nNode))
            {
                return null;
            }

            StringCollection objCoreList = new StringCollection();

            if (nNode < NumNodes)
            {
                for (int i = 0; i < pf.CoresPerNode[nNode]; i++)
                {
                    objCoreList.Add(Convert.ToString(i, 10));
                }
            }

            if (anyCore)
            {
                objCoreList.Add("Auto");
            }

            return objCoreList;
        }
        /// <summary>
        /// A null objStateInsert returns -1 and inserts nothing, while a null objStateBefore
        /// inserts at the front. Otherwise the state goes right after objStateBefore, and if that
        /// state is not in the list the result is -1 with no insert.
        /// </summary>
        public int InsertState(State objStateBefore, State objStateInsert)
        {
            int nInsertedIdx;

            if (objStateInsert == null)
            {
                nInsertedIdx = -1;
            }
            else if (objStateBefore == null)
            {
                nInsertedIdx = 0;
            }
            else
            {
                nInsertedIdx = m_SL.IndexOf(objStateBefore, 0, m_SL.Count);

                if (nInsertedIdx > -1)
                {
                    nInsertedIdx++;
                }
            }

            if (nInsertedIdx > -1)
            {
                m_SL.Insert(nInsertedIdx, objStateInsert);
            }

            return nInsertedIdx;
        }

        public void RemoveState(int nIdx)
        {
            if (nIdx < 0 || nIdx >= m_SL.Count)
            {
                return;
            }

            m_SL.RemoveAt(nIdx);
        }

        /// <summary>
        /// Returns the index held before removal, or -1 if the state was absent, in which case
        /// Remove changes nothing.
        /// </summary>
        public int RemoveState(State objState)
        {
            int nIdx = m_SL.IndexOf(objState, 0, m_SL.Count);

            m_SL.Remove(objState);

            return nIdx;
        }

        public int GetIndexOf(State objState)
        {
            if (objState == null)
            {
                return -1;
            }

            return (m_SL.IndexOf(objState, 0, StateCount));
        }

        public ArrayList GetGPRList(int nNode, int nCore)
        {
            if (!IsValidCoreIndex(nNode, nCore))
            {
                return null;
            }

            // Auto maps to node 0 or core 0 here rather than to the breakpoint core, so the list
            // can be built with no breakpoint status; GetSRBList, GetMSRList and GetRegisterArray
            // use the same fallback.
            int nodeIndex = nNode;
            int coreIndex = nCore;
            if (nNode >= NumNodes)
            {
                nodeIndex = 0;
                coreIndex = 0;
            }
            else
            {
                if (nCore >= NumCores(nNode))
                {
                    coreIndex = 0;
                }
            }

            return RegisterUtilities.GetGPRList(nodeIndex, coreIndex);
        }

        public ArrayList GetSRBList(int nNode, int nCore)
        {
            if (!IsValidCoreIndex(nNode, nCore))
            {
                return null;
            }

            int nodeIndex = nNode;
            int coreIndex = nCore;
            if (nNode >= NumNodes)
            {
                nodeIndex = 0;
                coreIndex = 0;
            }
            else
            {
                if (nCore >= NumCores(nNode))
                {
                    coreIndex = 0;
                }
            }

            return RegisterUtilities.GetSRBList(nodeIndex, coreIndex);
        }

        public ArrayList GetMSRList(int nNode, int nCore)
        {
            if (!IsValidCoreIndex(nNode, nCore))
            {
                return null;
            }

            int nodeIndex = nNode;
            int coreIndex = nCore;
            if (nNode >= NumNodes)
            {
                nodeIndex = 0;
                coreIndex = 0;
            }
            else
            {
                if (nCore >= NumCores(nNode))
                {
                    coreIndex = 0;
                }
            }

            return RegisterUtilities.GetMSRList(nodeIndex, coreIndex);
        }

        public RegisterList GetRegisterArray(int nNode, int nCore)
        {
            if (!IsValidCoreIndex(nNode, nCore))
            {
                return null;
            }

            int nodeIndex = nNode;
            int coreIndex = nCore;
            if (nNode >= NumNodes)
            {
                nodeIndex = 0;
                coreIndex = 0;
            }
            else
            {
                if (nCore >= NumCores(nNode))
                {
                    coreIndex = 0;
                }
            }

            return pf[nodeIndex, coreIndex].RegisterArray;
        }

        /// <summary>
        /// Creates a fresh IOPort for each read; GetOperandValue passes widths of 8, 16 or 32 bits.
        /// </summary>
        public ulong ReadIO(ulong ioPort, int sizeInBits)
        {
            IOPort objIOPort;
            objIOPort = new IOPort(ioPort, sizeInBits);
            objIOPort.ReadTarget();
            return objIOPort.Value;
        }

        /// <summary>
        /// The value must be assigned before WriteTarget, which sends it to the target.
        /// </summary>
        public void WriteIO(ulong ioPort, int sizeInBits, ulong ioValue)
        {
            IOPort objIOPort;
            objIOPort = new IOPort(ioPort, sizeInBits);
            objIOPort.Value = ioValue;
            objIOPort.WriteTarget();
        }

        /// <summary>
        /// With an Auto node, both node and core come from the current breakpoint status; with an
        /// Auto core on a real node, only the core does. Real indices pass unchanged. Without a
        /// breakpoint status the replaced indices become -1. Example: 2 nodes, input (2,0),
        /// breakpoint on node 1 core 3 gives (1,3).
        /// </summary>
        public void GetNodeCoreIndex(ref int nNode, ref int nCore)
        {
            if (nNode >= NumNodes)
            {
                if (BreakpointController.Current.BPStatus == null)
                {
                    nNode = -1;
                    nCore = -1;
                    return;
                }

                nNode = BreakpointController.Current.BPStatus.Node;
                nCore = BreakpointController.Current.BPStatus.Core;
            }
            else if (nCore >= NumCores(nNode))
            {
                if (BreakpointController.Current.BPStatus == null)
                {
                    nCore = -1;
                    return;
                }

                nCore = BreakpointController.Current.BPStatus.Core;
            }
        }

        public Core GetCore(int nNode, int nCore)
        {
            if (!IsValidCoreIndex(nNode, nCore))
            {
                return null;
            }

            int nodeIndex = nNode;
            int coreIndex = nCore;
            this.GetNodeCoreIndex(ref nodeIndex, ref coreIndex);

            // Catches the -1 that GetNodeCoreIndex sets when no breakpoint status exists, so Auto
            // then yields null.
            if (!IsValidCoreIndex(nodeIndex, coreIndex))
            {
                return null;
            }

            return pf[nodeIndex, coreIndex];
        }

        public Node GetNode(int nNode)
        {
            if (!IsValidNodeIndex(nNode))
            {
                return null;
            }

            int nodeIndex = nNode;
            // Resolves an Auto node to the breakpoint node, or to -1 when there is none, which the
            // next check turns into null.
            if (nNode >= NumNodes)
            {
                if (BreakpointController.Current.BPStatus != null)
                {
                    nodeIndex = BreakpointController.Current.BPStatus.Node;
                }
                else
                {
                    nodeIndex = -1;
                }
            }

            if (!IsValidNodeIndex(nodeIndex))
            {
                return null;
            }

            return pf[nodeIndex];
        }

        /// <summary>
        /// Returns ulong.MaxValue when nothing could be read. regAddr is parsed as a decimal
        /// one-based number for counters and as hex for I/O ports and constants. Register and PCI
        /// items need obj to be of the matching type. A DBRDY_LOW warning sets dbRdyLow. Items with
        /// no branch, such as Memory or a left-side Constant, also return ulong.MaxValue.
        /// </summary>
        public ulong GetOperandValue(int node, int core, string item, string regAddr, object obj, bool ifLeftOperand, ref bool dbRdyLow)
		{
			ulong ret = ulong.MaxValue;
			dbRdyLow = false;

			if ((item == IfLeftItemStrs.GPR) || (item == IfLeftItemStrs.SRB) || (item == IfLeftItemStrs.MSR))
			{
				if (obj is Register)
				{
					if (((Register)(obj)).ReadTarget())
					{
						ret = ((Register)(obj)).Value;
					}
					else
					{
						if (((Register)(obj)).WarningCode == REG_WARNING_CODE.DBRDY_LOW)
						{
							dbRdyLow = true;
						}
					}
				}
			}
			else if (item == IfLeftItemStrs.COUNTER)
			{
				// Counter "1" reads index 0; a number outside 1 to 4 yields -1, which the cast
				// turns into ulong.MaxValue.
				ret = (ulong)this.CounterValue(Convert.ToInt32(regAddr,10) - 1);
			}
			else if (item == IfLeftItemStrs.IO_BYTE)
			{
				ret = this.ReadIO(Convert.ToUInt64(regAddr,16), 8);
			}
			else if (item == IfLeftItemStrs.IO_WORD)
			{
				ret = this.ReadIO(Convert.ToUInt64(regAddr,16), 16);
			}
			else if (item == IfLeftItemStrs.IO_DWORD)
			{
				ret = this.ReadIO(Convert.ToUInt64(regAddr,16), 32);
			}
			else if ((!ifLeftOperand) && (item == DataItemStrs.CONSTANT))	// BABba03128: Constant value only on the right side
			{
				// An empty constant keeps ulong.MaxValue; otherwise the text is hex, so "1F" gives
				// 31.
				if (regAddr.ToString().Length > 0)
				{
					ret = Convert.ToUInt64(regAddr.ToString(), 16);
				}
			}
			else if (item == IfLeftItemStrs.PCI_REGS)
			{
				if (obj is PCIRegister)
				{
					if (((PCIRegister)obj).ReadTarget())
					{
						ret = ((PCIRegister)obj).Value;
					}
					else
					{
						if (((PCIRegister)obj).WarningCode == REG_WARNING_CODE.DBRDY_LOW)
						{
							dbRdyLow = true;
						}
					}
				}
			}
			else if (item == IfLeftItemStrs.PCI_SPACE)
			{
				if (obj is PCICell)
				{
					if (((PCICell)obj).ReadTarget())
					{
						ret = ((PCICell)obj).Value;
					}
					else
					{
						if (((PCICell)obj).WarningCode == REG_WARNING_CODE.DBRDY_LOW)
						{
							dbRdyLow = true;
						}
					}
				}
			}

			return ret;
		}

        /// <summary>
        /// Rebinds the inputs to pf[node][core] and looks up the segment registers by ID in the new
        /// core's register array, so they no longer refer to the old core; it does nothing when the
        /// core already matches.
        /// </summary>
        public void CheckMemoryInputCore(int node, int core, MemoryInputs inputs)
        {
            if (inputs.Core != pf[node][core])
            {
                inputs.Core = pf[node][core];
                if (inputs.SegmentRegister != null)
                {
                    inputs.SegmentRegister = inputs.Core.RegisterArray.RegByID(inputs.SegmentRegister.ID);
                }
                if (inputs.SegmentOffsetRegister != null)
                {
                    inputs.SegmentOffsetRegister = inputs.Core.RegisterArray.RegByID(inputs.SegmentOffsetRegister.ID);
                }
            }
        }

		/// <summary>
		/// Refreshes the inputs before reading. It returns null on any warning other than ACCESS_OK
		/// and only ever sets dbRdyLow to true, leaving any earlier value otherwise.
		/// </summary>
		public byte[] GetMemoryData(MemoryInputs inputs, ref bool dbRdyLow)
		{
			inputs.Refresh();
			MemoryAccess objMemAccess = MemoryController.Read(inputs);
			byte[] memContent = null;

			if (objMemAccess.WarningCode == MEM_WARNING_CODE.ACCESS_OK)
			{
				memContent = objMemAccess.GetMemBytes();
			}
			else if (objMemAccess.WarningCode == MEM_WARNING_CODE.DBRDY_LOW)
			{
				dbRdyLow = true;
			}

            return memContent;
		}

        public bool IsBreakpointStatusTrue(int node, int core, string statusDes)
        {
            // Requires a current breakpoint status, which is dereferenced without a null test;
            // description, node and core must all match.
            if (statusDes == BreakpointController.Current.BPStatus.Breakpoint.Description
                        && node == BreakpointController.Current.BPStatus.Node
                        && core == BreakpointController.Current.BPStatus.Core)
            {
                // The PERSISTENT status matches our user's selection.
                return true;
            }

            return false;
        }

        public bool IsOpModeTrue(int nNode, int nCore, string OpModeName)
        {
            // Resolves Auto through GetCore; an unresolved core gives false.
            Core objCore = this.GetCore(nNode, nCore);
            if (objCore != null)
            {
                if (objCore.OpMode.Name == OpModeName)
                {
                    return true;
                }
            }
            return false;
        }
        public void RunScriptFile(string fileName)
        {
            // m_se is created by Init, which must run first.
            m_se.ExecuteScriptFile(fileName, null, null);
        }

        public void RunScriptFile(int node, int core, string fileName)
        {
            // Resolves Auto first, then sends the node and core as two Perl commands before
            // running the file, so the script sees the resolved numbers.
            this.GetNodeCoreIndex(ref node, ref core);
            m_se.ExecuteScriptCommand("hdtPerl::setnode " + node.ToString() + ";", null, null);
            m_se.ExecuteScriptCommand("hdtPerl::setcore " + core.ToString() + ";", null, null);
            m_se.ExecuteScriptFile(fileName, null, null);
        }

        private void ScriptOutput(object sender, ScriptOutputArgs e)
        {
            Console.WriteLine("Script Output:" + e.output);
        }

        /// <summary>
        /// Sets static JTagOperation flags to true and never clears them here; "Empty" or any other
        /// text sets nothing.
        /// </summary>
        public void SetExitPreCondition(string preCondStr)
        {
            if (ExitHDTPreCond.LBR_1 == preCondStr)
            {
                JTagOperation.DebugCtlMSR_LBR1 = true;
            }
            else if (ExitHDTPreCond.BPS_0 == preCondStr)
            {
                JTagOperation.ResetBPStatus = true;
            }
        }

        public bool ExitRipAll(string preCondStr)
        {
            SetExitPreCondition(preCondStr);
            // All CPUs resume through RESUME_IP, after the precondition flag is set.
            return (JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP));
        }

        /// <summary>
        /// Sets bit 16 (0x10000) in the same register ID on every core, then exits through the same
        /// RESUME_IP call as ExitRipAll.
        /// </summary>
        public bool ExitResumeAll(string preCondStr)
        {
            SetExitPreCondition(preCondStr);
            // Iterates Platform.Current directly rather than the pf captured at construction.
            foreach (Node objNode in Platform.Current.NodeList)
            {
                foreach (Core objCore in objNode.Cores)
                {
                    Register.SetBits(objCore.RegisterArray.RegByID("10000000008"), 0x10000);
                }
            }
            return (JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP));
        }

        public bool ExitHDTAll(string preCondStr)
        {
            SetExitPreCondition(preCondStr);
            // Same as ExitRipAll except that it uses RESUME instead of RESUME_IP.
            return (JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME));
        }

        public bool SingleStep(int nNode, int nCore)
        {
            Core objCore = this.GetCore(nNode, nCore);
            if (objCore != null)
            {
                // Steps only the resolved core, using its core mask; an unresolved core returns
                // false.
                return (JTagOperation.MiscFunction(objCore.CoreMask, MISC_FUNCTION.SINGLE_STEP));
            }
            return false;
        }

        public static void GetNodeCoreStr(int nNode, int nCore, ref string sNode, ref string sCore)
        {
            // Converts indices back to display strings. An Auto node forces both strings to
            // "Auto", a negative core gives an empty core string, and a negative node leaves both
            // refs untouched. With NumNodes 2 and 4 cores on node 0, (0,4) gives "0" and "Auto".
            if (nNode >= 0)
            {
                if (nNode == NumNodes)
                {
                    sNode = "Auto";
                    sCore = "Auto";
                }
                else
                {
                    sNode = nNode.ToString();
                    if (nCore == NumCores(nNode))
                    {
                        sCore = "Auto";
                    }
                    else if (nCore < 0)
                    {
                        sCore = "";
                    }
                    else
                    {
                        sCore = nCore.ToString();
                    }
                }
            }
        }

        public bool IsDBRdyHigh(int nNode, int nCore)
        {
            Core objCore = this.GetCore(nNode, nCore);
            if (objCore == null)
            {
                return false;
            }

            // False also when the core cannot be resolved.
            return (objCore.DBReadyState);
        }

        #region IHDTController Members

        public virtual ControllerData ControllerData
        {
            // Each read builds a new default ETControllerData, and the setter compares against
            // that.
            get
            {
                ETControllerData objCData = new ETControllerData();

                return objCData;
            }
            set
            {
                if (value is ETControllerData)
                {
                    ETControllerData cData = value as ETControllerData;

                    // Data equal to a fresh default turns reader mode off, and anything else turns
                    // it on; values of other types leave the mode unchanged.
                    if (cData.Equals(ControllerData))
                    {
                        m_readerMode = false;
                    }
                    else
                    {
                        m_readerMode = true;
                    }
                }
            }
        }

        #endregion

        public FileStream CreateTempFile(out string fileName)
        {
            // Path is StartupPath\Temp\EA_ followed by a new GUID; the Temp folder must already
            // exist or the FileStream constructor throws.
            fileName = StartupPath + "\\Temp\\EA_" + System.Guid.NewGuid();
            FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
            // The caller owns the returned stream and must close it before DeleteTempFiles, since
            // File.Delete throws IOException for a file still in use.
            m_tempFilesList.Add(fileName);
            return fs;
        }

        public void DeleteTempFiles()
        {
            // File.Delete does not throw for a file that no longer exists.
            foreach (string fileName in m_tempFilesList)
            {
                File.Delete(fileName);
            }
        }

        private ScriptEngine m_se;

        #region IHDTController Members


        public void Init(string StartupPath)
        {
            // Static assignment, so it changes the temp path for every instance; a new
            // ScriptEngine is created on each call.
            ETController.StartupPath = StartupPath;
            m_se = new ScriptEngine(StartupPath);
        }

        #endregion
    }

    /// <summary>
    /// Adds no fields of its own; serialization and equality defer to ControllerData.
    /// </summary>
    [Serializable]
    public class ETControllerData : ControllerData
    {
        public ETControllerData()
        {
        }

        public ETControllerData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public override bool Equals(ControllerData cData)
        {
            bool fRet = false;

            // Equal only when the other object is also an ETControllerData and the base comparison
            // agrees.
            if (cData is ETControllerData && base.Equals(cData))
            {
                fRet = true;
            }

            return fRet;
        }
    }
}
