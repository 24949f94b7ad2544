/*
 * Builds and holds the single description of the target system. On first use it connects through
 * the JTAG library, reads the CPU IDs, loads matching records from the DataStore, and creates one
 * Node per recognized ID plus a platform-wide register list. Callers reach it through the static
 * Current property, and the static helpers look up nodes, cores and register sets through that
 * same instance. Lookups by index, core mask or register walk the nested node and core
 * collections. HyperTransport PCI devices come from PCIDeviceFactory's cached collection; their
 * registers join the platform-based register list and back the device-ID and register-name lookups
 * by bus, device and function.
 */
using System;
using System.Collections;
using log4net;
using LANLETRA.HDT.Functions.WinSymbols;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.PCIDevices;

namespace LANLETRA.HDT.Functions.PCB
{
    public class Platform
    {
        #region Private Member
        /// <summary>
        /// Node objects in the order their CPU IDs were matched during Create; node numbers used by
        /// the indexers and the static helpers are positions in this list.
        /// </summary>
        private ArrayList m_nodes = new ArrayList();
        /// <summary>
        /// Platform-wide registers, built from node 0's revision key, mask and index;
        /// ResetRegisterMask retargets them to another node's mask.
        /// </summary>
        private RegisterList m_registerList;
        /// <summary>
        /// Set once during Create and not changed afterwards by this class.
        /// </summary>
        private PlatformStatus m_status;
        private WinSymbolsController m_winSymCtrl;
        #endregion

        #region Constructor
        /// <summary>
        /// Private, so instances come only from Create, which stores the one static instance.
        /// </summary>
        private Platform()
        {
            // Creates and Starts Windows Symbol Controller
            m_winSymCtrl = new WinSymbolsController();
        }
        #endregion

        #region Public Methods

        public ArrayList NodeList
        {
            get { return m_nodes; }
        }

        /// <summary>
        /// Indices at or beyond Count give null with a console message instead of an exception; a
        /// negative index still throws from ArrayList.
        /// </summary>
        public Node this[int i]
        {
            get
            {
                if (i < m_nodes.Count)
                    return (Node)m_nodes[i];
                else
                {
                    Console.WriteLine("ERROR: Node returned NULL");
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves the node with the same out-of-range handling as the single indexer, then leaves
        /// the core index to the Node indexer.
        /// </summary>
        public Core this[int node, int core]
        {
            get
            {
                if (node < m_nodes.Count)
                {
                    Node aNode = (Node)m_nodes[node];
                    if (aNode != null)
                    {
                        return aNode[core];
                    }
                    else
                    {
                        Console.WriteLine("ERROR: Core returned NULL");
                        return null;
                    }
                }
                else
                {
                    Console.WriteLine("ERROR: Core returned NULL");
                    return null;
                }
            }
        }

        public int Count
        {
            get { return m_nodes.Count; }
        }

        /// <summary>
        /// One entry per node holding its core count, in node order; for example two nodes with 4
        /// and 2 cores give {4, 2}.
        /// </summary>
        public int[] CoresPerNode
        {
            get
            {
                int[] temp = new int[m_nodes.Count];
                for (int i = 0; i < m_nodes.Count; i++)
                {
                    temp[i] = ((Node)m_nodes[i]).Count;
                }
                return temp;
            }
        }

        public RegisterList RegisterArray
        {
            get { return m_registerList; }
        }

        /// <summary>
        /// Backing field for Current. Create assigns it before the hardware is queried, so it is
        /// non-null from that point on, even while Create is still adding nodes.
        /// </summary>
        private static Platform platform = null;
        /// <summary>
        /// Builds the platform on first access and returns the same instance afterwards; later
        /// calls do not reconnect or rescan the CPUs.
        /// </summary>
        public static Platform Current
        {
            get
            {
                if (platform != null)
                    return platform;
                return Create();
                // Fortify False Positives - Create() doesn't return null
            }
        }

        private static Platform Create()
        {
            uint[] ids = new uint[1];
            platform = new Platform();
            platform.m_status = PlatformStatus.SUCCESS;
            // A failed connection only changes the status; the DataStore and the node loop below
            // still run on ids.
            if (JTagLib.Current.ConnectToTarget())
            {
                ids = JTagLib.Current.GetCpuIds();
            }
            else
            {
                 platform.m_status = PlatformStatus.COMMUNICATION_ERROR;
            }

            //DataStore will assign info to its containers
            DataStore dataStore = DataStore.Create(ids);

            // SUCCESS is the highest status, so only a target that answered is checked here;
            // INVALID_K7 or UNKNOWN_CPU then replaces SUCCESS.
            if (platform.m_status >= PlatformStatus.SUCCESS)
            {
                if (dataStore.IsInvalidK7)
                    platform.m_status = PlatformStatus.INVALID_K7;
                else if(dataStore.UnknownCPU)
                    platform.m_status = PlatformStatus.UNKNOWN_CPU;
            }

            // Each CPU ID is compared with every DataStore record's CPUId parsed as hex, so a
            // record of "1F" matches id 31. The first match creates a Node that receives i as its
            // index and ends the search for that ID.
            for (byte i = 0; i < ids.Length; i++)
            {
                bool found = false;
                foreach (CpuRec Cpu in dataStore.CPUArrayRecs)
                    if (Convert.ToInt32(Cpu.CPUId, 16) == ids[i])
                    {
                        found = true;
                        // The flag depends only on the JTAG device type, so every node gets the
                        // same value.
                        bool isSurface = false;
                        // Check for HDT Surface
                        if ((JTagLib.Current.GetDeviceType() == DEVTYPE.SHERLOCK_USB_1 ||
                            (JTagLib.Current.GetDeviceType() == DEVTYPE.SHERLOCK_USB_2)))
                        {
                                isSurface = true;
                        }
                        platform.m_nodes.Add(new Node(dataStore, i, Cpu,isSurface));
                        break;
                    }
                // An ID with no record adds no node, so any later node sits one position lower in
                // m_nodes than the i it was created with.
                if (!found)
                    Logger.log.Error("Error: CPU ID was not found in dataStore array. This should never happen");
            }

            // Node 0 supplies the revision key, mask and index that the platform register list is
            // built with.
            Node node = platform[0];
            
                platform.m_registerList = RegisterList.CreateRegisterList(dataStore.PlatformRegisters,
                    node.RevKey, node.NodeMask, node.NodeIndex,false);
                // Called here so the HT device collection is created during construction when node
                // 0's RevKey is 80000 or higher; the returned list is not used.
                platform.GetAllHTDevices(0);
                return platform;
        }

        /// <summary>
        /// This function sets the proper CPU selection to the register list
        /// </summary>
        /// <param name="processorId">new selected CPU</param>
        public void ResetRegisterMask(int processorId)
        {
            // An id at or beyond Count leaves all masks unchanged. The mask is taken from the
            // static instance's node, not from this object's list.
            if (processorId < Count)
            {
                // set the proper ProcessorMask for in platform register list
                foreach (Register reg in m_registerList.Registers)
                {
                    reg.ChangeCpuMask(platform[processorId].NodeMask);
                }
            }
        }

        /// <summary>
        /// Compares mask with every core of every node without stopping early, so if two cores
        /// share a mask the last one in node and core order wins; the result is null when none
        /// matches.
        /// </summary>
        public Core GetCore(ulong mask)
        {
            Core retVal = null;
            foreach (Node aNode in this.NodeList)
            {
                foreach (Core theCore in aNode.Cores)
                {
                    if (theCore.CoreMask == mask)
                    {
                        retVal = theCore;
                    }
                }
            }
            return retVal;
        }

        #endregion

        #region: Public Methods
        /// <summary>
        /// Creates a hash table of HyperTransportDevices to be displayed in the HyperTransportDeviceView
        /// </summary>
        public ArrayList GetAllHTDevices(int nodeNumber)
        {
            try
            {
                // Builds the collection only once, and only when node nodeNumber has RevKey 80000
                // or higher. After that, the cached collection is returned for any nodeNumber.
                // No collection gives an empty list, as callers enumerate the result unchecked.
                if ((PCIDeviceFactory.HTDeviceCollection == null) && (((Node)(m_nodes[nodeNumber])).RevKey >= 80000))
                {
                    return (PCIDeviceFactory.CreateHTDevices(nodeNumber) ?? new ArrayList());
                }
                else
                {
                    return PCIDeviceFactory.HTDeviceCollection ?? new ArrayList();
                }
            }
            catch (Exception e)
            {
                // Any failure, including an out-of-range nodeNumber, is logged and yields an
                // empty list.
                Logger.log.Error(e.Message);
                return new ArrayList();
            }
        }
        #endregion

        public PlatformStatus Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// Searches node by node. A match in a node's own registers sets only node; otherwise each
        /// core's registers are searched, and a match there sets both. The outer loop stops once
        /// node is set and the inner one once core is set, and the result is true only when both
        /// were set.
        /// </summary>
        public bool GetNodeCore(Register register, out int node, out int core)
        {
            node = -1;
            core = -1;
            for (int k = 0; k < Count && node == -1; k++)
            {
                if (this[k].RegisterArray.Registers.Contains(register))
                {
                    node = k;
                }
                else
                {
                    for (int j = 0; j < this[k].Count && core == -1; j++)
                    {
                        if (this[k, j].RegisterArray.Registers.Contains(register))
                        {
                            node = k;
                            core = j;
                        }
                    }
                }
            }
            return !(node == -1 || core == -1);
        }

        /// <summary>
        /// Picks the list by dependency: a core's list, a node's list, or for PLATFORM_BASED the
        /// platform registers followed by each HT device's registers. Any other dependency value
        /// gives a new empty list.
        /// </summary>
        public static ArrayList GetRegisterList(int node, int core, REG_DEPENDENT dep)
        {
            ArrayList retVal = new ArrayList();
            if (dep == REG_DEPENDENT.CORE_BASED)
                retVal = Platform.Current[node, core].RegisterArray.Registers;
            else if (dep == REG_DEPENDENT.NODE_BASED)
                retVal = Platform.Current[node].RegisterArray.Registers;
            else if (dep == REG_DEPENDENT.PLATFORM_BASED)
            {
                // A copy of the platform list, so the HT device registers added below do not
                // pile up in the platform list itself.
                retVal = new ArrayList(Platform.Current.RegisterArray.Registers);
                ArrayList devices = Platform.Current.GetAllHTDevices(0);
                foreach (PCIDevice device in devices)
                {
                    foreach (Register reg in device.PCIRegisterList.Registers)
                    {
                        retVal.Add(reg);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Maps the group to its ID array in RegisterGroups and asks the selected core for those
        /// registers; a group not listed below returns null.
        /// </summary>
        public static Register[] GetRegisterGroup(int node, int core, REGISTER_GROUP regGroup)
        {
            Register[] registerList = null;
            if (regGroup == REGISTER_GROUP.CPUREGS)
            {
                registerList = new Register[RegisterGroups.CPURegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.CPURegIDs);
            }
            else if (regGroup == REGISTER_GROUP.DEBUGREGS)
            {
                registerList = new Register[RegisterGroups.DebugRegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.DebugRegIDs);
            }
            else if (regGroup == REGISTER_GROUP.FPUREGS)
            {
                registerList = new Register[RegisterGroups.FPURegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.FPURegIDs);
            }
            else if (regGroup == REGISTER_GROUP.GDTR_LDTR_REGS)
            {
                registerList = new Register[RegisterGroups.GDTR_LDTR_RegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.GDTR_LDTR_RegIDs);
            }
            else if (regGroup == REGISTER_GROUP.LASTBRANCHREGS)
            {
                registerList = new Register[RegisterGroups.LastBranchRegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.LastBranchRegIDs);
            }
            else if (regGroup == REGISTER_GROUP.MCAREGS)
            {
                registerList = new Register[RegisterGroups.MCARegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.MCARegIDs);
            }
            else if (regGroup == REGISTER_GROUP.MTRRREG1)
            {
                registerList = new Register[RegisterGroups.MTRRRegIDs1.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.MTRRRegIDs1);
            }
            else if (regGroup == REGISTER_GROUP.MTRRREG2)
            {
                registerList = new Register[RegisterGroups.MTRRRegIDs2.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.MTRRRegIDs2);
            }
            else if (regGroup == REGISTER_GROUP.PERFORMANCEREGS)
            {
                registerList = new Register[RegisterGroups.PerformanceRegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.PerformanceRegIDs);
            }
            else if (regGroup == REGISTER_GROUP.PROGRAMREGS)
            {
                registerList = new Register[RegisterGroups.ProgramRegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.ProgramRegIDs);
            }
            else if (regGroup == REGISTER_GROUP.SEGMENTREGS)
            {
                registerList = new Register[RegisterGroups.SegmentRegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.SegmentRegIDs);
            }
            else if (regGroup == REGISTER_GROUP.SEMREGS)
            {
                registerList = new Register[RegisterGroups.SEMRegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.SEMRegIDs);
            }
            else if (regGroup == REGISTER_GROUP.SSEREGS)
            {
                registerList = new Register[RegisterGroups.SSERegIDs.Length];
                registerList = Platform.Current[node, core].GetRegisterList(RegisterGroups.SSERegIDs);
            }
            return registerList;
        }

        /// <summary>
        /// For bus 0, devices above 23 and functions 0 to 3, the ID comes from the cached HT device
        /// that defines a register with pciReg's ID, and stays null if none does. Other locations
        /// are scanned directly, and the first four of the eight hex digits form the text, so
        /// 0x12345678 gives "DeviceID 1234".
        /// </summary>
        public static string GetDeviceId(PCIRegister pciReg)
        {
            string deviceId = null;
            if ((pciReg.Bus == 0) && (pciReg.Device > 23) && (pciReg.Function < 4))
            {
                ArrayList devices = Platform.Current.GetAllHTDevices(0);
                foreach (PCIDevice device in devices)
                {
                    if (device.PCIRegisterList.RegByID(pciReg.ID) != null)
                    {
                        deviceId = "DeviceID " + device.DeviceID;
                        break;
                    }
                }
            }
            else
            {
                ulong devidREGID = 0;

                PCIDeviceFactory pciDevFactory = new PCIDeviceFactory();
                pciDevFactory.BusScan(
                    pciDevFactory.GetCpuMask(0),
                    pciReg.Bus,
                    pciReg.Device,
                    pciReg.Function,
                    false, 0, ref devidREGID);

                string res1 = "DeviceID " + devidREGID.ToString("X8").Substring(0, 4);
                deviceId = res1;
            }
            return deviceId;
        }

        /// <summary>
        /// Tries the platform register list by name first. On a miss at bus 0, devices above 23 and
        /// functions 0 to 3, it searches the HT devices and stops at one whose name, bus, device
        /// and function all match. Any other miss scans the location and builds that device's
        /// register list on the fly.
        /// </summary>
        public static Register GetPlatformRegister(int bus, int dev, int fun, string regName)
        {
            Register retReg = null;
            retReg = Platform.Current.RegisterArray.RegisterByName(regName);
            if ((retReg == null) && (bus == 0) && (dev > 23) && (fun < 4))
            {
                ArrayList devices = Platform.Current.GetAllHTDevices(0);
                foreach (PCIDevice device in devices)
                {
                    retReg = device.PCIRegisterList.RegisterByName(regName);
                    if ((retReg != null) && (device.BusNumber == bus) && (device.DeviceNumber == dev) && (device.FunctionNumber == fun))
                        break;
                }
            }
            else if (retReg == null)
            {
                ulong devidREGID = 0;
                PCIDeviceFactory pciDevFactory = new PCIDeviceFactory();
                RegisterList devRegisterList = new RegisterList();

                pciDevFactory.BusScan(pciDevFactory.GetCpuMask(0), bus, dev, fun, false, 0, ref devidREGID);
                string res1 = devidREGID.ToString("X8");
                string res2 = res1.Substring(4, 4);
                string res3 = res1.Substring(0, 4);

                // The two four-digit halves are joined in their original order, so the hex string
                // equals the scanned value: 0x00001234 gives "00001234" and devID 4660.
                int devID = int.Parse(Convert.ToInt64(res3.ToString()+res2.ToString(), 16).ToString());

                devRegisterList = pciDevFactory.BuildRegisterList(
                    pciDevFactory.GetCpuMask(0),
                    bus,
                    dev,
                    fun,
                    devID,
                    false,
                    true
                    );

                // The lookup runs on the list just built for this bus, device and function, and
                // gives null when no register has that name.
                retReg = devRegisterList.RegisterByName(regName);
            }
            return retReg;
        }
    }
}
