using System;
using System.Collections;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib.Memory;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Breakpoints;
using System.IO;
using System.Collections.Specialized;


namespace LANLETRA.HDT.HDTLib.Disassembly
{
	/// <summary>
	/// General constants used in the Disassembly section
	/// </summary>
	public class DisassemblyConstants
	{
        /// <summary>
        /// Context menu text
        /// </summary>
        public const string DISPLAY_OPCODE = "Display Opcode Column";
        public const string INSERT_HWBP = "Insert HW Breakpoint";
        public const string REMOVE_HWBP = "Remove HW Breakpoint";
        public const string ENABLE_HWBP = "Enable HW Breakpoint";
        public const string DISABLE_HWBP = "Disable HW Breakpoint";
        public const string INSERT_SWBP = "Insert SW Breakpoint";
        public const string REMOVE_SWBP = "Remove SW Breakpoint";
        public const string ENABLE_SWBP = "Enable SW Breakpoint";
        public const string DISABLE_SWBP = "Disable SW Breakpoint";
        public const string STEP_INTO = "Step Into (Single Step)";
        public const string STEP_OVER = "Step Over";
        public const string EXIT_HDT = "Exit HDT";
        public const string EXIT_RIP = "Exit rIP";
        public const string EXIT_RES = "Exit RES";
        public const string JUMP_RIP = "Jump rIP to Next Row";
        public const string RUN_TO_CURSOR = "Run to Cursor";

        /// <summary>
        /// Shortcut keys used by context menus
        /// </summary>
        public const Shortcut SK_DISPLAY_OPCODE = Shortcut.AltF3;
        public const Shortcut SK_INSERT_HWBP = Shortcut.F9;
        public const Shortcut SK_ENABLE_HWBP = Shortcut.CtrlF9;
        public const Shortcut SK_INSERT_SWBP = Shortcut.ShiftF9;
        public const Shortcut SK_ENABLE_SWBP = Shortcut.CtrlShiftF9;
        public const Shortcut SK_STEP_INTO = Shortcut.F8;
        public const Shortcut SK_STEP_OVER = Shortcut.AltF10;
        public const Shortcut SK_RUN_TO_CURSOR = Shortcut.ShiftF10;
	}

	/// <summary>
	/// Connects the disassembly grid to target memory, breakpoints and run control for the core
	/// selected in m_core. Grid icons are refreshed only through the UpdateGridIcon event, with
	/// true for breakpoint changes and false for register writes.
	/// </summary>
	public class DisassemblyGUIController : IDisposable
	{
        /// <summary>
        /// This delegate is invoked when the grid icons need to be refreshed.
        /// </summary>
        /// <param name="breakpointChange">Specifies whether to update the breakpoint or pc icon</param>
        public delegate void UpdateGridIconDelegate(bool breakpointChange);

        /// <summary>
        /// This delegate is invoked when the grid icons need to be refreshed. Defining it is to invoke it
        /// we have to use the event keyword.
        /// </summary>
        public event UpdateGridIconDelegate UpdateGridIcon;

		//class observable by the DisassemblyGUILogic
        protected ArrayList m_instrNodesList2 = new ArrayList();
		protected string m_errorMsg;
		protected bool m_readerMode = false;
		protected Core m_core;
        protected IndexAddressRegisters m_indexAddrRegs;
        protected MemoryDisasm m_memDisasm;
        protected Breakpoint.BreakpointChangedDelegate BreakpointChanged;
        protected BreakpointList.SWListChangedDelegate SwBpListChanged;
        protected bool m_checkOpMode = false;

        //used for stepover and temp breakpoint
        protected bool m_restoreTempHWBP = false;
        protected ulong m_tempHWBPAddress = 0;
        protected bool m_restoreTempHWBPEnabled = false;

        //used for jump hwbp
        protected bool m_restoreJumpHWBP = false;
        protected ulong m_jumpHWBPAddress = 0;
        protected bool m_restoreJumpHWBPEnabled = false;
        
        #region Public Methods

        public DisassemblyGUIController()
        {
            BreakpointChanged = new Breakpoint.BreakpointChangedDelegate(OnBreakpointChanged);
            SwBpListChanged = new BreakpointList.SWListChangedDelegate(OnSWListChanged);
            m_memDisasm = new MemoryDisasm();

            //register for HWBP status and event notifications
            for (int n = 0; n < Platform.Current.Count; n++)
            {
                for (int c = 0; c < Platform.Current[n].Count; c++)
                {
                    Register register = Platform.Current[n,c].RegisterArray.RegByID("200000000E1");
                    Register processesStatus = Platform.Current[n, c].RegisterArray.RegByID("10000000009");
                    register.OnRegisterWrite += new Register.RegisterWriteDelegate(OnRegisterWrite);
                    processesStatus.OnRegisterWrite += new Register.RegisterWriteDelegate(OnRegisterWrite);
                }
            }
        }

        public bool CheckOpMode
        {
            set
            {
                m_checkOpMode = value;
            }
        }

		public IndexAddressRegisters IndexAddrRegs
		{
			set
			{
				m_indexAddrRegs = value;
			}
		}

		public Core core
		{
			get
			{
				return m_core;
			}

			set
			{
				m_core = value;
			}
		}

		/// <summary>
		/// Gets or sets whether program can request content refresh.
		/// </summary>
        public virtual bool ReaderMode
        {
            get
            {
                return m_readerMode;
            }
            set
            {
                m_readerMode = value;
            }
        }

		#endregion
		#region Public Helpers
		/// <summary>
		/// Gets disassembly data cache error message.
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return m_errorMsg;
			}
			set
			{
				m_errorMsg = value;
			}
		}

        /// <summary>
        /// Checks to see if the instruction index is valid
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        protected bool IsValidInstrIndex(int index)
        {
            // Only the upper bound is checked, so negative indexes pass.
            if (index >= m_memDisasm.Instructions.Count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Return the index in the disassemble array matching the linear instruction address provided.
        /// </summary>
        /// <param name="linearAddr">Address of instruction in target memory</param>
        /// <returns>Index corresponding to instruction address provided</returns>
        public int GetInstrIndex(ulong linearAddr)
        {
            // Instructions are indexed by their offset from the buffer start. For example, 0x1023
            // with start 0x1000 looks up offset 0x23.
            return m_memDisasm.GetInstrIndex(linearAddr - StartAddress);
        }

		public uint NumBytes
		{
			get
			{
                return (uint)m_memDisasm.DataCount;
			}
		}


		/// <summary>
		/// Registers for breakpoint changed events on hw and sw breakpoints.
		/// Must be called after HardwareBreakpoints have been fetched.
		/// Used to refresh the grid view when breakpoints change.
		/// </summary>
		public void RegisterBpChangedEvents()
        {
            try
            {
                Core core = m_core;
                for (int i = 0; i < core.Breakpoints.HWBreakpoints.Count; i++)
                {
                    ((Breakpoint)(core.Breakpoints.HWBreakpoints[i] as HardwareBreakpoint)).OnBreakpointChanged -= BreakpointChanged;
                    ((Breakpoint)(core.Breakpoints.HWBreakpoints[i] as HardwareBreakpoint)).OnBreakpointChanged += BreakpointChanged;
                }

                core.Breakpoints.OnSWListChanged -= SwBpListChanged;
                core.Breakpoints.OnSWListChanged += SwBpListChanged;

                for (int i = 0; i < core.Breakpoints.SWBreakpoints.Count; i++)
                {
                    ((Breakpoint)(core.Breakpoints.SWBreakpoints[i] as SoftwareBreakpoint)).OnBreakpointChanged -= BreakpointChanged;
                    ((Breakpoint)(core.Breakpoints.SWBreakpoints[i] as SoftwareBreakpoint)).OnBreakpointChanged += BreakpointChanged;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates a list of Code Sizes (16,32,64)
        /// </summary>
        /// <returns></returns>
        public StringCollection GetCodeSizeList()
        {
            StringCollection ret = new StringCollection();
            ret.Add(16.ToString());
            ret.Add(32.ToString());
            ret.Add(64.ToString());
            return ret;
        }

        /// <summary>
        /// Writes the current disassembly data to the target
        /// </summary>
        /// <returns></returns>
        public bool WriteChangesToTarget()
        {
            bool bRefresh = false;
            if (m_memDisasm.Instructions.Count > 0)
            {
                if (m_memDisasm.WriteTarget() == MEM_WARNING_CODE.ACCESS_OK)
                {
                    // The buffer is disassembled again from row 0 after a successful write, using
                    // the code size of the first row. The grid is refreshed only in that case.
                    m_memDisasm.ReDisassemble(0, ((InstructionData)m_memDisasm.Instructions[0]).CodeSize);
                    bRefresh = true;
                }
            }
            return bRefresh;
        }

        /// <summary>
        /// Get the disasembles instruction that corresponds to given linear address.
        /// Returns null if there were no matches.
        /// </summary>
        /// <param name="address">Linear address to match</param>
        /// <returns>Disassemble instruction that matches Offset</returns>
        protected InstructionData GetInstrWithAddress(ulong address, ref int instrIdx)
        {
            //Here is where it actually binary searches for the address
            int nLow = 0;
            int nHi = m_memDisasm.Instructions.Count - 1;
            ulong startAddress = StartAddress;

            while (nLow <= nHi)
            {
                // The binary search requires instruction offsets to be in ascending order.
                // instrIdx is written only on a match and is left unchanged otherwise.
                int nMid = (nLow + nHi) / 2;
                InstructionData instr = (InstructionData)m_memDisasm.Instructions[nMid];
                if (startAddress + instr.Offset == address)
                {
                    instrIdx = nMid;
                    return instr;
                }
                else if (startAddress + instr.Offset > address)
                {
                    nHi = nMid - 1;
                }
                else
                {
                    nLow = nMid + 1;
                }
            }

            return null;
        }

        /// <summary>
        /// Exits the HDT Scripts
        /// </summary>
        /// <returns></returns>
        protected bool ExitHDT(string exitHDTStr)
        {
            //create run jump/busy loop
            //exit hdt script
            if (exitHDTStr == DisassemblyConstants.EXIT_HDT)
            {
                // These two exits act on all CPUs, not only on the selected core.
                return JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME);
            }
            else if (exitHDTStr == DisassemblyConstants.EXIT_RIP)
            {
                return JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
            }
            else
            {
                foreach (Node node in Platform.Current.NodeList)
                {
                    foreach (Core core in node.Cores)
                    {
                        // Before the exit, bit 16 is set in this register on every core of every
                        // node, not only on m_core.
                        Register.SetBits(core.RegisterArray.RegByID("10000000008"), 0x10000UL);
                    }
                }

                //used for stepping and running to cursor
                //set bkpts
                //exit hdt scripts
                return JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
            }
        }
        #endregion

		#region Private Callbacks

        /// <summary>
        /// On any register write this function is called.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		protected void OnRegisterWrite(Register sender, RegisterArgs e)
		{
			//if 0000.0200.0000.00E1 && 0000.1000.0000.0009
			//BKPTCFG[1:0]NoMatch + BKPTTarget[2:0]Halt + BKPTStatus[1:0]Coarse + BKPTStatus[4:2]Halt
            if (UpdateGridIcon != null)
            {
                UpdateGridIcon(false);
            }

		}

        /// <summary>
        /// Callback for breakpoint changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBreakpointChanged(Breakpoint sender, EventArgs e)
        {
            // A zero address means no temporary or jump breakpoint is set. Changes to the
            // breakpoints that StepOver and RunToCursor plant themselves raise no icon refresh, so
            // the grid does not show them.
            if (m_tempHWBPAddress == 0 || m_tempHWBPAddress != sender.Value)
            {
                if (m_jumpHWBPAddress == 0 || m_jumpHWBPAddress != sender.Value)
                {
                    if (UpdateGridIcon != null)
                    {
                        UpdateGridIcon(true);
                    }
                }
            }
        }

        /// <summary>
        /// Registers for SW breakpoint changes when the SW breakpoint list changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSWListChanged(BreakpointList sender, BreakpointListArgs e)
        {
            Core core = m_core;
            int i;
            for (i = 0; i < core.Breakpoints.SWBreakpoints.Count; i++)
            {
                // The cast to object makes this a reference comparison with the list entry.
                if ((object)e.Breakpoint == core.Breakpoints.SWBreakpoints[i])
                {
                    e.Breakpoint.OnBreakpointChanged -= BreakpointChanged;
                    e.Breakpoint.OnBreakpointChanged += BreakpointChanged;
                    break;
                }
            }

            // The loop ran to the end without a match, so the breakpoint was removed from the list
            // and its handler is detached.
            if (i == core.Breakpoints.SWBreakpoints.Count) //if not in list
            {
                e.Breakpoint.OnBreakpointChanged -= BreakpointChanged;
            }

            if (UpdateGridIcon != null)
            {
                UpdateGridIcon(true);
            }
        }
		#endregion

		#region Step Over
        /// <summary>
        /// Inserts/Enables a HWBP at the specified address and saves
        /// the status of the HWBP for later restoring.
        /// </summary>
        /// <param name="linearAddress"></param>
        /// <returns></returns>
        protected bool SetTempHwBp(ulong linearAddress)
        {
            // The address is recorded before the lookup so that enabling or inserting the
            // breakpoint raises no icon refresh. It is reset to zero if no breakpoint could be
            // obtained.
            m_tempHWBPAddress = linearAddress;
			m_restoreTempHWBP = false;

			HardwareBreakpoint hwbp = m_core.Breakpoints.GetHardwareBreakpoint(linearAddress);
            if (hwbp != null)
            {
                m_restoreTempHWBP = true;
                m_restoreTempHWBPEnabled = hwbp.Enabled;
                if (!hwbp.Enabled)
                {
                    hwbp.Enabled = true;
                }
            }
            else
            {
                hwbp = InsertHwBp(linearAddress);
            }

            //if inserting was not successfull
            if (hwbp == null)
            {
                m_tempHWBPAddress = 0;
            }

            return hwbp != null;
        }

        /// <summary>
        /// Restores the temp hwbp and the hwbp set when performing a step over. If
        /// the status was already set it doesn't restore it.
        /// </summary>
        /// <returns></returns>
        public bool RemoveTempHwBp()
        {
			bool ret = true;
            // Only a breakpoint this class inserted is deleted. A breakpoint that already existed
            // is only disabled again if it was disabled before. ret keeps the result of the last
            // operation run, so a failed jump restore can be masked by a successful temp restore.
            if (m_jumpHWBPAddress > 0)
            {
                if (!m_restoreJumpHWBP)
                {
                    ret = RemoveHwBp(m_jumpHWBPAddress);
                }
                else if (!m_restoreJumpHWBPEnabled)
                {
                    ret = DisableHwBp(m_jumpHWBPAddress);
                }
                m_jumpHWBPAddress = 0;
            }

            // Zeroing the address afterwards makes a second call do nothing.
            if (m_tempHWBPAddress > 0)
            {
                if (!m_restoreTempHWBP)
                {
                    ret = RemoveHwBp(m_tempHWBPAddress);
                }
                else if (!m_restoreTempHWBPEnabled)
                {
                    ret = DisableHwBp(m_tempHWBPAddress);
                }
                m_tempHWBPAddress = 0;
            }
            return ret;
        }

        /// <summary>
        /// Steps into a single instruction
        /// </summary>
        /// <returns></returns>
        public bool SingleStep()
        {
            return JTagOperation.MiscFunction(m_core.CoreMask, MISC_FUNCTION.SINGLE_STEP);
        }

        public bool CalculateEffectiveAddress(InstructionData instr, out ulong instrEffectiveAddr)
        {
            return m_memDisasm.CalculateEffectiveAddress(m_core, instr, out instrEffectiveAddr);
        }

        /// <summary>
        /// Step over an instruction, break points are sent to non call instructions
        /// and single step is performed for call instructions.
        /// </summary>
        /// <returns></returns>
		public bool StepOver(string exitHDTStr, ulong csripAddr)
		{
            bool ret = true;
            // An address outside the buffer returns true without planting breakpoints or exiting
            // debug mode.
            int index = m_memDisasm.GetInstrIndex(csripAddr - StartAddress);
            if (index < 0)
            {
                return ret;
            }

            InstructionData instr = m_memDisasm.Instructions[index] as InstructionData;
            ulong startAddress = StartAddress;

            //check if the instruction is a call or a ret, if not set a hwbp at next
            //instruction
            INSTRUCTION_TYPE instrType = m_memDisasm.InstructionType(instr);
            if (instrType == INSTRUCTION_TYPE.JMP_NEAR_REL || //eg jmp 0x123
                instrType == INSTRUCTION_TYPE.JMP_INDIR || //eg jmp qword ptr rax
                instrType == INSTRUCTION_TYPE.SYSCALL || //eg syscall
                instrType == INSTRUCTION_TYPE.RET) //eg ret
            {
                //calculate branch address for non indirect
                ulong branch = startAddress + instr.Offset + (ulong)instr.NumBytes;
                ulong disp = 0;
                if (m_memDisasm.GetDisplacement(instr, ref disp))
                {
                    branch += disp;
                }
                // The address is recorded before the breakpoint is enabled or inserted, so
                // OnBreakpointChanged already skips the icon refresh for it.
                m_jumpHWBPAddress = branch;
                m_restoreJumpHWBP = false;
                HardwareBreakpoint hwbp = m_core.Breakpoints.GetHardwareBreakpoint(branch);
                if (hwbp != null)
                {
                    m_restoreJumpHWBP = true;
                    m_restoreJumpHWBPEnabled = hwbp.Enabled;
                    if (!hwbp.Enabled)
                    {
                        hwbp.Enabled = true;
                    }
                }
                else
                {
                    hwbp = InsertHwBp(branch);
                }

                //if inserting was not successfull
                if (hwbp == null)
                {
                    m_jumpHWBPAddress = 0;
                    ret = false;
                }
            }

            // RETURN is not excluded here, so a ret gets both the jump breakpoint and a temporary
            // breakpoint on the next row. JMP, indirect jumps and SYSCALL rely only on the jump
            // breakpoint. On the last row no temporary breakpoint is set, and the target still
            // exits debug mode.
            if (ret && 
                instrType != INSTRUCTION_TYPE.JMP_NEAR_REL &&
                instrType != INSTRUCTION_TYPE.JMP_INDIR &&
                instrType != INSTRUCTION_TYPE.SYSCALL &&
                m_memDisasm.Instructions.Count > index + 1 &&
                !SetTempHwBp(startAddress + InstrNode(index + 1).Offset))
            {
                // Undoes the jump breakpoint set above as well as any partial temporary one, so a
                // failed step leaves the breakpoints as they were.
                RemoveTempHwBp();
                ret = false;
            }

            if (ret)
            {
                // Breakpoints must be in place before the target leaves debug mode, otherwise it
                // runs past the step.
                ret = ExitHDT(exitHDTStr);
            }

            return ret;
		}

        /// <summary>
        /// Jump the instruction pointer to the next row
        /// </summary>
        /// <returns></returns>
		public bool JumpRIPToNextRow(ulong csripAddr)
		{
			int index = m_memDisasm.GetInstrIndex(csripAddr - StartAddress);
			// A next row is required, because the move is measured from it.
			if (index < 0 || index + 1 >= m_memDisasm.Instructions.Count)
			{
				return false;
			}

			InstructionData instr = InstrNode(index);
			InstructionData nextInstr = InstrNode(index+1);

			// The shift is the distance in bytes between the two rows. For example, offsets 0x10
			// and 0x13 give 3.
			ulong shift = nextInstr.Offset - instr.Offset;

			Register rip = m_core.RegisterArray.RegByID("10000000009");
			// The current value is read first so the shift is added to what the target holds, not
			// to a cached value.
			if (!rip.ReadTarget())
			{
				return false;
			}

			rip.Value += shift;
			return rip.WriteTarget();
		}

		public bool RunToCursor(ulong linearAddress, string exitHDTStr)
		{
            // The && stops the exit when the breakpoint could not be set, so the target is never
            // released without a stop point.
            return (SetTempHwBp(linearAddress) && ExitHDT(exitHDTStr));
		}
		#endregion

        /// <summary>
        /// Gets the instruction at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
		public virtual InstructionData InstrNode(int index)
        {
            if (index >= 0 && index < m_memDisasm.Instructions.Count)
            {
                return m_memDisasm.Instructions[index] as InstructionData;
            }
            return null;
        }

        /// <summary>
        /// Gets the architectural active address from the cs and rip registers.
        /// </summary>
        /// <param name="refreshRegs"></param>
        /// <returns></returns>
        public virtual ulong GetCSrIPAddress(ADDRESS_TYPE addrType, bool refreshRegs, out ulong csVal, out ulong ripVal)
        {
            return m_indexAddrRegs.GetCSRip(addrType, refreshRegs, out csVal, out ripVal);
        }

        public ulong StartAddress
        {
            get
            {
                return m_memDisasm.StartAddress;
            }
        }

        public string GetAddrStr(InstructionData instr)
        {
            return m_memDisasm.GetAddressString((int)instr.Offset, m_checkOpMode);
        }

        public HardwareBreakpoint InsertHwBp(ulong linearAddress)
        {
            // The breakpoint is added with "0" as both its second and third arguments. A null
            // result means no hardware slot was free, and the user is warned before null is
            // returned.
            string control = "0";
            HardwareBreakpoint hwbp = m_core.Breakpoints.AddHWBreakpoint(linearAddress, "0", control) as HardwareBreakpoint;
            if (hwbp == null)
            {
                MessageBox.Show("No more HW breakpoints available. Remove a HW breakpoint and try again.", "Disassembly Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return hwbp;
        }

        public bool RemoveHwBp(ulong linearAddress)
        {
            // Returns false when no hardware breakpoint exists at the address.
            HardwareBreakpoint hwbp = m_core.Breakpoints.GetHardwareBreakpoint(linearAddress);
            if (hwbp != null)
            {
                hwbp.Delete();
                return true;
            }
            return false;
        }

        public bool InsertSwBp(ulong linearAddress)
        {
            SoftwareBreakpoint swbp = new SoftwareBreakpoint(linearAddress, true);
            if (swbp != null)
            {
                m_core.Breakpoints.AddSWBreakpoint(swbp);
            }
            // Always returns true.
            return true;
        }

        public bool RemoveSwBp(ulong linearAddress)
        {
            SoftwareBreakpoint swbp = m_core.Breakpoints.GetSoftwareBreakpoint(linearAddress) as SoftwareBreakpoint;
            if (swbp != null)
            {
                swbp.Delete();
            }
            // Returns true even when no breakpoint exists at the address.
            return true;
        }

        public bool EnableHwBp(ulong linearAddress)
        {
            HardwareBreakpoint hwbp = m_core.Breakpoints.GetHardwareBreakpoint(linearAddress) as HardwareBreakpoint;
            if (hwbp != null)
            {
                hwbp.Enabled = true;
                return true;
            }
            return false;
        }

        public bool DisableHwBp(ulong linearAddress)
        {
            HardwareBreakpoint hwbp = m_core.Breakpoints.GetHardwareBreakpoint(linearAddress) as HardwareBreakpoint;
            if (hwbp != null)
            {
                hwbp.Enabled = false;
                return true;
            }
            return false;
        }

        public bool EnableSwBp(ulong linearAddress)
        {
            SoftwareBreakpoint swbp = m_core.Breakpoints.GetSoftwareBreakpoint(linearAddress) as SoftwareBreakpoint;
            if (swbp != null)
            {
                swbp.Enabled = true;
            }
            return true;
        }

        public bool DisableSwBp(ulong linearAddress)
        {
            SoftwareBreakpoint swbp = m_core.Breakpoints.GetSoftwareBreakpoint(linearAddress) as SoftwareBreakpoint;
            if (swbp != null)
            {
                swbp.Enabled = false;
            }
            return true;
        }

        public virtual Core GetCore(int nNode, int nCore)
        {
            return Platform.Current[nNode, nCore];
        }

        public void SetNodeCore(int node, int core)
        {
            m_core = Platform.Current[node, core];
            // After switching cores, breakpoint events are registered for the new core's lists.
            RegisterBpChangedEvents();
        }

        public void DisassembleInstructions(int instrIdx, CODE_SIZE codeSize)
        {
            // Indexes past the end are ignored. Negative values are not checked here.
            if (!IsValidInstrIndex(instrIdx))
            {
                return;
            }
            m_memDisasm.ReDisassemble(instrIdx, codeSize);
        }

        public virtual InstructionData GetCSrIPInstr(ADDRESS_TYPE addrType, bool refreshRegs)
        {
            // This placeholder stays in place when no instruction matches.
            int instrIdx = int.MaxValue;
            return GetCSrIPInstr(addrType, refreshRegs, ref instrIdx);
        }

        public InstructionData GetCSrIPInstr(ADDRESS_TYPE addrType, bool refreshRegs, ref int instrIdx)
        {
            ulong instrAddress = ulong.MaxValue;
            if (addrType == ADDRESS_TYPE.PHYSICAL)
            {
                ulong csVal, ripVal;
                instrAddress = GetCSrIPAddress(ADDRESS_TYPE.PHYSICAL, refreshRegs, out csVal, out ripVal);
            }
            else
            {
                instrAddress = GetLinearCSrIPAddress(refreshRegs);
            }
            return GetInstrWithAddress(instrAddress, ref instrIdx);
        }

        public virtual ulong GetLinearCSrIPAddress(bool refreshRegs)
        {
            ulong csVal, ripVal;
            return GetCSrIPAddress(ADDRESS_TYPE.LINEAR, refreshRegs, out csVal, out ripVal);
        }

        public bool ReadTarget(MemoryInputs inputs, WinSymbolSupportInfo symbolInfo)
        {
            // The previous buffer is replaced even when reading fails. The error message is
            // updated only on a warning.
            m_memDisasm = MemoryController.ReadAndDisassemble(inputs, symbolInfo);
            if (m_memDisasm.WarningCode != MEM_WARNING_CODE.ACCESS_OK)
            {
                m_errorMsg = m_memDisasm.ErrorMessage;
            }
            return (m_memDisasm.WarningCode == MEM_WARNING_CODE.ACCESS_OK);
        }

        /// <summary>
        /// Concrete class will call the super class method. 
        /// </summary>
        /// <param name="memObj"></param>
        public virtual void GenerateInstructions(SPBMemDisasmObj memObj)
        {
            // Regenerates the full list from offset 0 with the core's current code size.
            // Breakpoint events are then subscribed again for the new rows.
            m_instrNodesList2 = memObj.GenerateDisasmInstructions(0, memObj.core.OpMode.CodeSize);
            RegisterBpChangedEvents();
        }

        /// <summary>
        /// Generate Instructions overload that regenerates just the instruction containing
        /// the specified address.
        /// </summary>
        /// <param name="linearAddr">Linear instruction address to search</param>
        public virtual void GenerateInstructions(ulong linearAddr)
        {
            int instrPosition = 0;
            InstructionData instr = GetInstrWithAddress(linearAddr, ref instrPosition);
            if (instr != null)
            {
                // Only the instruction found at that address and the rows after it are
                // disassembled again, using that instruction's own code size.
                m_memDisasm.ReDisassemble(instrPosition, instr.CodeSize);
            }
        }

        public ArrayList GetDisplayBytes(InstructionData instr)
        {
            ArrayList list = new ArrayList();
            // Bytes are added from the last to the first. For example, 3 bytes at offset 0x10 give
            // 0x12, 0x11, 0x10.
            for (int i = instr.NumBytes - 1; i >= 0; i--)
            {
                list.Add(new MemoryDisplayByte(m_memDisasm, (uint)instr.Offset + (uint)i));
            }
            return list;
        }

        public int InstructionCount
        {
            get
            {
                return m_memDisasm.Instructions.Count;
            }
        }

        public void SavePerlCodeRefresh(StreamWriter sw)
        {
            sw.WriteLine(m_memDisasm.GetPerlCodeRefresh());
        }

        public void SavePerlCodeWriteChanges(StreamWriter sw)
        {
            sw.WriteLine(m_memDisasm.GetPerlCodeWriteChanges());
        }

        public void SaveBuffer(FileStream fs)
        {
            MemoryController.SaveBinaryFile(m_memDisasm, fs);
        }

        public void LoadBuffer(MemoryInputs inputs, FileStream fs)
        {
            m_memDisasm = MemoryController.LoadAndDisassmbleBinaryFile(inputs, fs);
        }

        /// <summary>
        /// Gets the string length of the address displayed. Used for string formatting.
        /// </summary>
        /// <returns></returns>
        public int GetAddrStringLength()
        {
            // The width of 9 is used while the buffer is empty. Otherwise the width is measured
            // from the first row's address string.
            int retVal = 9;
            if (m_memDisasm.Instructions.Count > 0)
            {
                retVal = m_memDisasm.GetAddressString((int)((InstructionData)m_memDisasm.Instructions[0]).Offset, m_checkOpMode).Length;
            }
            return retVal;
        }

        public string GetAddrPageInfo(ulong linearAddress)
        {
            return m_memDisasm.GetAddressDescription(linearAddress - StartAddress);
        }

        public void Dispose()
        {
            for (int n = 0; n < Platform.Current.Count; n++)
            {
                for (int c = 0; c < Platform.Current[n].Count; c++)
                {
                    Register register = Platform.Current[n, c].RegisterArray.RegByID("200000000E1");
                    Register processesStatus = Platform.Current[n, c].RegisterArray.RegByID("10000000009");
                    // A new delegate instance still detaches the handler, because delegates
                    // compare equal by target and method.
                    register.OnRegisterWrite -= new Register.RegisterWriteDelegate(OnRegisterWrite);
                    processesStatus.OnRegisterWrite -= new Register.RegisterWriteDelegate(OnRegisterWrite);
                }
            }
        }
    }
}
