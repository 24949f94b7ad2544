/*
 * Backs a BIOS debugging view for every core on the platform. At construction it builds per-node,
 * per-core grid objects bound to general and segment registers, plus field objects for register
 * 10000000008, and sizes their hex display masks from register width and operating mode.
 * ReadRegisters and WriteRegisters move grid values to and from the target through HDTGridObject.
 * Breakpoint methods put a hardware breakpoint on an I/O port, optionally narrowed by a data value
 * and mask written into three per-core configuration registers; PCI breakpoints watch port 0xCF8
 * with a PCI configuration-address pattern. A per-core string records the last breakpoint set, for
 * display.
 */
using System;
using System.Collections;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Features.MemoryDump;
using LANLETRA.HDT.HDTLib.Memory;
using LANLETRA.HDT.HDTLib.Disassembly;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.BIOSDebugger
{
    /// <summary>
    /// Every per-core array is indexed [node][core] and sized in BuildGridObject, so node and core
    /// arguments must fall within the platform's node count and that node's core count, or an
    /// IndexOutOfRangeException is thrown.
    /// </summary>
    public class BIOSDebuggerController : IHDTController
    {
        /// <summary>
        /// Row order of the general register grid follows this list; any ID a core lacks becomes a
        /// null slot at that position.
        /// </summary>
        private string[] K7GenRegList = { "10000000000", "10000000003", "10000000001", "10000000002", "10000000006", "10000000007", "10000000005", "10000000004", "10000000009", "10000000008"};
        private string[] K7SegRegList = { "200000000E1", "200000000E3", "200000000E0", "200000000E4", "200000000E5", "200000000E2" };
        /// <summary>
        /// Same as the K7 list with eight extra IDs (0B through 12) inserted before the last two;
        /// SetDisplayMask leaves the masks of those eight untouched.
        /// </summary>
        private string[] K8GenRegList = { "10000000000", "10000000003", "10000000001", "10000000002", "10000000006", "10000000007", "10000000005", "10000000004", 
                                          "1000000000B", "1000000000C", "1000000000D", "1000000000E", "1000000000F", "10000000010", "10000000011", "10000000012",
                                          "10000000009", "10000000008"};
        private string[] K8SegRegList = { "200000000E1", "200000000E3", "200000000E0", "200000000E4", "200000000E5", "200000000E2" };
        
        /// <summary>
        /// Chosen once in the constructor; selects the K8 or K7 ID lists and allows the
        /// 16-character mask.
        /// </summary>
        private bool m_isK8;

        /// <summary>
        /// Indexed [node][core][slot]; slot k matches position k of the register list chosen in
        /// BuildGridObject.
        /// </summary>
        private HDTGridObject[][][] m_GenRegGridObjects;
        private HDTGridObject[][][] m_SegRegGridObjects;
        /// <summary>
        /// Per core, one grid object per field of register 10000000008, linked both ways to that
        /// register's grid object; stays null for a core without that register.
        /// </summary>
        private HDTGridObject[][][] m_fieldObjects;

        private MemoryGUIController m_mdController;
        private DisasmViewController m_disasmController;

        /// <summary>
        /// Configuration, data value and data mask registers per core, looked up once by ID in
        /// BuildGridObject and written by SetHDTConfig.
        /// </summary>
        private Register[][] m_hdtCfg;
        private Register[][] m_hdtCfgValue;
        private Register[][] m_hdtCfgMask;
        private BreakpointList[][] m_breakpoint;
        /// <summary>
        /// Holds only the last breakpoint added through SetBreakpoint; DeleteBreakpoint acts on
        /// this one alone.
        /// </summary>
        private HardwareBreakpoint[][] m_currentBreakpoint;
        /// <summary>
        /// Text returned by GetBreakpointInfo; reset to "None" whenever breakpoints are deleted.
        /// </summary>
        private string[][] m_currBpInfo;

        public BIOSDebuggerController()
        {
            m_mdController = new MDController();
            m_disasmController = new DisasmViewController();
            // Must be set before BuildGridObject, which picks the register lists from it; only
            // node 0's RevKey is compared with 80000.
            m_isK8 = Platform.Current[0].RevKey >= 80000;
            BuildGridObject();
        }
                
        /// <summary>
        /// Returns the stored array itself, so a caller sees later mask changes made by
        /// SetDisplayMask.
        /// </summary>
        public HDTGridObject[] GetGenRegGridObject(int node, int core)
        {
            return m_GenRegGridObjects[node][core];
        }

        public HDTGridObject[] GetSegRegGridObject(int node, int core)
        {
            return m_SegRegGridObjects[node][core];
        }

        public HDTGridObject[] GetFieldObject(int node, int core)
        {
            return m_fieldObjects[node][core];
        }

        /// <summary>
        /// Exposes the MDController created in the constructor through its MemoryGUIController
        /// type.
        /// </summary>
        public MemoryGUIController MemViewController
        {
            get
            {
                return m_mdController;
            }
        }

        public DisasmViewController DisasmViewController
        {
            get
            {
                return m_disasmController;
            }
        }

        /// <summary>
        /// Rebuilds the hex input masks for one core. The width cap is 8 characters, or 16 on K8
        /// when bit64 is true or the core is in 64-bit long mode.
        /// </summary>
        public void SetDisplayMask(int node, int core, bool bit64)
        {
            string mask = "HHHHHHHH";

            if (m_isK8)
            {
                if (bit64 || Platform.Current[node, core].OpMode.Type == Functions.OperatingMode.OP_MODE_TYPE.LONG_64)
                {
                    mask = "HHHHHHHHHHHHHHHH";
                }
            }
            
            for (int i = 0; i < m_GenRegGridObjects[node][core].Length; i++)
            {
                if (m_GenRegGridObjects[node][core][i] == null)
                {
                    continue;
                }
                // The eight K8-only general registers are skipped, so their masks keep whatever
                // the grid object already had.
                if (((m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData as Register).ID != "1000000000B" &&
                    ((m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData as Register).ID != "1000000000C" &&
                    ((m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData as Register).ID != "1000000000D" &&
                    ((m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData as Register).ID != "1000000000E" &&
                    ((m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData as Register).ID != "1000000000F" &&
                    ((m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData as Register).ID != "10000000010" &&
                    ((m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData as Register).ID != "10000000011" &&
                    ((m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData as Register).ID != "10000000012")
                {
                    // One hex character per 4 bits. A 64-bit register gives 16, but the break
                    // below stops at 8 when the cap is 8; a 32-bit register gives 8 either way.
                    int nbOfChars = (m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData.ValueSizeInBits / 4;
                    (m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).Mask = "";
                    for (int j = 0; j < nbOfChars; j++)
                    {
                        (m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).Mask += "H";
                        if ((m_GenRegGridObjects[node][core][i] as HDTGridTextBoxObject).Mask.Length == mask.Length)
                        {
                            break;
                        }
                    }
                }
            }

            // Segment register masks are not capped; they always take the full width from
            // ValueSizeInBits.
            for (int i = 0; i < m_SegRegGridObjects[node][core].Length; i++)
            {
                if (m_SegRegGridObjects[node][core][i] == null)
                {
                    continue;
                }
                int nbOfChars = (m_SegRegGridObjects[node][core][i] as HDTGridTextBoxObject).TargetData.ValueSizeInBits / 4;
                (m_SegRegGridObjects[node][core][i] as HDTGridTextBoxObject).Mask = "";
                for (int j = 0; j < nbOfChars; j++)
                {
                    (m_SegRegGridObjects[node][core][i] as HDTGridTextBoxObject).Mask += "H";
                }
            }
        }

        /// <summary>
        /// Allocates every per-core array, then for each core resolves the configuration registers
        /// and breakpoint list, wraps each listed register in a grid object, and finally sets its
        /// display masks.
        /// </summary>
        private void BuildGridObject()
        {
            string[] genRegList = K7GenRegList;
            string[] segRegList = K7SegRegList;
            if (m_isK8)
            {
                genRegList = K8GenRegList;
                segRegList = K8SegRegList;
            }

            Platform platform = Platform.Current;
            m_GenRegGridObjects = new HDTGridObject[platform.Count][][];
            m_SegRegGridObjects = new HDTGridObject[platform.Count][][];
            m_fieldObjects = new HDTGridObject[platform.Count][][];

            
            m_hdtCfg = new Register[platform.Count][];
            m_hdtCfgValue = new Register[platform.Count][];
            m_hdtCfgMask = new Register[platform.Count][];

            m_breakpoint = new BreakpointList[platform.Count][];
            m_currentBreakpoint = new HardwareBreakpoint[platform.Count][];
            m_currBpInfo = new string[platform.Count][];

            for (int i = 0; i < platform.NodeList.Count; i++)
            {
                m_GenRegGridObjects[i] = new HDTGridObject[platform[i].Count][];
                m_SegRegGridObjects[i] = new HDTGridObject[platform[i].Count][];
                m_fieldObjects[i] = new HDTGridObject[platform[i].Count][];

                m_hdtCfg[i] = new Register[platform[i].Count];
                m_hdtCfgValue[i] = new Register[platform[i].Count];
                m_hdtCfgMask[i] = new Register[platform[i].Count];

                m_breakpoint[i] = new BreakpointList[platform[i].Count];
                m_currentBreakpoint[i] = new HardwareBreakpoint[platform[i].Count];
                m_currBpInfo[i] = new string[platform[i].Count];

                for (int j = 0; j < platform[i].Count; j++)
                {
                    Core core = platform[i, j];

                    m_hdtCfg[i][j] = core.RegisterArray.RegByID("300C001100A");
                    m_hdtCfgValue[i][j] = core.RegisterArray.RegByID("300C0011016");
                    m_hdtCfgMask[i][j] = core.RegisterArray.RegByID("300C0011017");
                    
                    m_breakpoint[i][j] = core.Breakpoints;

                    m_GenRegGridObjects[i][j] = new HDTGridObject[genRegList.Length];
                    // A new core starts with no tracked breakpoint and "None" as its display text.
                    m_currentBreakpoint[i][j] = null;
                    m_currBpInfo[i][j] = "None";
                    for (int k = 0; k < genRegList.Length; k++)
                    {
                        Register reg = core.RegisterArray.RegByID(genRegList[k]);
                        if (reg != null)
                        {
                            HDTGridTextBoxObject outerObj = new HDTGridTextBoxObject(reg);
                            if (reg.ID == "10000000008" || reg.ID == "10000000008")
                            {
                                // The field array is created for a core only when that register is
                                // found.
                                m_fieldObjects[i][j] = new HDTGridTextBoxObject[reg.RegisterFields.Count];
                                for (int l = 0; l < reg.RegisterFields.Count; l++)
                                {
                                    HDTGridTextBoxObject obj = new HDTGridTextBoxObject(reg.RegisterFields[l] as RegisterField);
                                    // Each field object and the register object are added as
                                    // sub-fields of each other, linking them in both directions.
                                    obj.AddSubField(outerObj);
                                    outerObj.AddSubField(obj);
                                    m_fieldObjects[i][j][l] = obj;
                                }
                            }
 
                            m_GenRegGridObjects[i][j][k] = outerObj;
                        }
                        else
                        {
                            // A missing register leaves a null slot so indices still match the ID
                            // list; SetDisplayMask skips null slots.
                            m_GenRegGridObjects[i][j][k] = null;
                        }
                    }

                    m_SegRegGridObjects[i][j] = new HDTGridObject[segRegList.Length];
                    for (int k = 0; k < segRegList.Length; k++)
                    {
                        Register reg = core.RegisterArray.RegByID(segRegList[k]);
                        if (reg != null)
                        {
                            HDTGridTextBoxObject outerObj = new HDTGridTextBoxObject(reg);

                            m_SegRegGridObjects[i][j][k] = outerObj;
                        }
                        else
                        {
                            m_SegRegGridObjects[i][j][k] = null;
                        }
                    }
                    
                    // Runs after both grids for the core are filled, because SetDisplayMask walks
                    // both arrays; false means the 16-character cap applies only if the core is
                    // already in long mode.
                    SetDisplayMask(i, j, false);
                }
            }
        }

        //Convenience method for read & write registers
        public void ReadRegisters(int node, int core)
        {
            // The whole jagged arrays are passed, with node and core given alongside to
            // HDTGridObject.Read.
            ArrayList allArray = new ArrayList();
            allArray.Add(m_GenRegGridObjects);
            allArray.Add(m_SegRegGridObjects);
            HDTGridObject.Read(allArray, node, core);
        }

        public void WriteRegisters(int node, int core)
        {
            // Only the general register grid is written back; segment register edits are not sent
            // by this method.
            ArrayList allArray = new ArrayList();
            allArray.Add(m_GenRegGridObjects);
            HDTGridObject.WriteChanges(allArray, node, core);
        }

        //Breakpoint functions

        public bool SetIOBreakpoint(int node, int core, ulong port)
        {
            // The configuration and value registers keep their previous contents; only the mask
            // register is rewritten below.
            SetBreakpoint(node, core, port);
            // A mask of 0 compares no data bits, so a data match set for an earlier breakpoint
            // no longer holds this one back.
            m_hdtCfgMask[node][core].Value = 0;
            m_hdtCfgMask[node][core].WriteReadTarget();
            m_currBpInfo[node][core] = "IO Breakpoint at port 0x" + port.ToString("X");

            return true;
        }

        /// <summary>
        /// Narrows the port breakpoint by data: SetHDTConfig writes data and mask, where the mask
        /// selects which data bits are compared.
        /// </summary>
        public bool SetIOBreakpoint(int node, int core, ulong port, ulong data, ulong mask)
        {
            SetBreakpoint(node, core, port);
            SetHDTConfig(node, core, data, mask);
            m_currBpInfo[node][core] = "IO Breakpoint at port 0x" + port.ToString("X") + ", Data 0x" + data.ToString("X") + ", Data Mask 0x" + mask.ToString("X");

            return true;
        }

        /// <summary>
        /// Breaks on port 0xCF8, the PCI configuration address port. Mask 0x80FFFF00 compares the
        /// enable bit and bits 8 to 23 (bus, device, function) but not bits 0 to 7, so an access to
        /// any register offset of that function matches.
        /// </summary>
        public bool SetPCIBreakpoint(int node, int core, ulong bus, ulong device, ulong funct)
        {
            SetBreakpoint(node, core, 0xCF8);
            ulong hdtConfig = GetPCICfgValue(bus, device, funct, 0);
            ulong hdtMask = 0x80FFFF00;
            SetHDTConfig(node, core, hdtConfig, hdtMask);
            m_currBpInfo[node][core] = "PCI Breakpoint at Bus 0x" + bus.ToString("X") + ", Dev 0x" + device.ToString("X") + ", Func 0x" + funct.ToString("X");
            return true;
        }

        /// <summary>
        /// Mask 0x80FFFFFC also compares bits 2 to 7, so only the given register offset matches;
        /// bits 0 and 1 are ignored.
        /// </summary>
        public bool SetPCIBreakpoint(int node, int core, ulong bus, ulong device, ulong funct, ulong offset)
        {
            SetBreakpoint(node, core, 0xCF8);
            ulong hdtConfig = GetPCICfgValue(bus, device, funct, offset);
            ulong hdtMask = 0x80FFFFFC;
            SetHDTConfig(node, core, hdtConfig, hdtMask);
            m_currBpInfo[node][core] = "PCI Breakpoint at Bus 0x" + bus.ToString("X") + ", Dev 0x" + device.ToString("X") + ", Func 0x" + funct.ToString("X") + ", Offset 0x" + offset.ToString("X");
            
            return true;
        }

        /// <summary>
        /// Builds a PCI configuration-address value: enable bit 31, bus in bits 16 to 23, device in
        /// 11 to 15, function in 8 to 10, offset in 2 to 7. For example bus 0, device 0x18,
        /// function 3, offset 0 gives 0x8000C300 when each value starts at the lower bit of its
        /// range.
        /// </summary>
        private ulong GetPCICfgValue(ulong bus, ulong device, ulong funct, ulong offset)
        {
            ulong cfgValue = 0;

            HDTUtilities.SetBitsValue(ref cfgValue, 31, 31, 1);
            HDTUtilities.SetBitsValue(ref cfgValue, 16, 23, bus);
            HDTUtilities.SetBitsValue(ref cfgValue, 11, 15, device);
            HDTUtilities.SetBitsValue(ref cfgValue, 8, 10, funct);

            // Skipping an offset of 0 leaves bits 2 to 7 at zero, the same result writing it would
            // give, since cfgValue starts at 0.
            if (offset > 0)
            {
                HDTUtilities.SetBitsValue(ref cfgValue, 2, 7, offset);
            }

            return cfgValue;
        }

        //Hardware break point
        private bool SetBreakpoint(int node, int core, ulong data)
        {
            // The port number is passed as the breakpoint's value; the returned object replaces
            // the tracked one, while earlier breakpoints stay in the core's list until
            // DelAllHwBreakpoints clears them.
            m_currentBreakpoint[node][core] = m_breakpoint[node][core].AddHWBreakpoint(data, "2", "0");
            return true;
        }

        public void DeleteBreakpoint(int node, int core)
        {
            // With no tracked breakpoint nothing is deleted, but the info text is still reset.
            if (m_currentBreakpoint[node][core] != null)
            {
                m_currentBreakpoint[node][core].Delete();
            }

            m_currBpInfo[node][core] = "None";
        }

        public bool DelAllHwBreakpoints(int node, int core)
        {
            // Walks the core's own breakpoint list, so breakpoints not tracked in
            // m_currentBreakpoint are deleted too.
            Core routCore = Platform.Current[node][core];
            foreach (HardwareBreakpoint hwBreakpoint in routCore.Breakpoints.HWBreakpoints)
            {
                hwBreakpoint.Delete();
            }
            m_currBpInfo[node][core] = "None";
            return true;
        }

        //Check any current hardware breakpoint set with the values
        public bool IsHarwareBreakpointSet(int node, int core)
        {
            // Returns true as soon as any hardware breakpoint on the core has a nonzero Value; one
            // whose value is 0 counts as unset.
            Core cheerios = Platform.Current[node][core];
            foreach (LANLETRA.HDT.Functions.Breakpoints.HardwareBreakpoint hwBreakpoint in cheerios.Breakpoints.HWBreakpoints)
            {
                if (hwBreakpoint.Value != 0)
                {
                    return true;
                }
            }

            return false;
        }

        public string GetBreakpointInfo(int node, int core)
        {
            return m_currBpInfo[node][core];
        }

        /// <summary>
        /// Writes the configuration register with 0x25, then the data value, then the mask, each by
        /// WriteReadTarget in that order; a failed write skips the later ones and false is
        /// returned.
        /// </summary>
        private bool SetHDTConfig(int node, int core, ulong data, ulong mask)
        {
            m_hdtCfg[node][core].Value = 0x25;
            m_hdtCfgValue[node][core].Value = data;
            m_hdtCfgMask[node][core].Value = mask;

            bool rc = m_hdtCfg[node][core].WriteReadTarget();
            if (rc)
            {
                rc = m_hdtCfgValue[node][core].WriteReadTarget();
            }

            if (rc)
            {
                rc = m_hdtCfgMask[node][core].WriteReadTarget();
            }

            return rc;
        }
    }
}
