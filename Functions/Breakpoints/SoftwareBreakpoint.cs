/*
 * Memory breakpoints that replace one byte at an address with 0xCC, the x86 INT3 opcode, and later
 * put the saved byte back. SoftwareBreakpoint holds the address, enable flag, SMM flag and saved
 * byte, and exposes the address as an editable 64-bit target value. SWBreakpointEnabled exposes
 * the enable flag as a 1-bit value. While the byte is patched, the address cannot be changed and
 * the warning code reports DBRDY_LOW. BreakpointList decides when to patch and restore.
 */
using System;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    /// <summary>
    /// Writes m_enabled directly, bypassing Enabled, so edits made through this adapter raise no
    /// change event.
    /// </summary>
    public class SWBreakpointEnabled : ITargetValue
    {
        /******************************************************************/
        private SoftwareBreakpoint m_swBreakpoint;
        /******************************************************************/
        public SWBreakpointEnabled(SoftwareBreakpoint swBreakpoint)
        {
            m_swBreakpoint = swBreakpoint;
        }
        /******************************************************************/
        public SoftwareBreakpoint SWBreakpoint
        {
            get
            {
                return m_swBreakpoint;
            }
        }
        /******************************************************************/
        #region Member of ITargetValue
        /******************************************************************/
        //Dont do anything as there is nothing on the hardware to read or write
        //from / to.
        public bool ReadTarget()
        {
            // Returns false, reporting that no target transfer happened.
            return false;
        }
        /******************************************************************/
        //Dont do anything here
        public bool WriteTarget()
        {
            return false;
        }
        /******************************************************************/
        //Dont do anything here
        public bool WriteReadTarget()
        {
            return false;
        }
        /******************************************************************/
        public int ValueSizeInBits
        {
            get
            {
                return 1;
            }
        }
        /******************************************************************/
      
        //The value in string format
        public string StrValue
        {
            get
            {
                string val = "0";
                if (m_swBreakpoint.Enabled)
                    val = "1";
                return val;
            }
            set
            {
                // Any text other than exactly "0" enables; for example, "00" enables.
                if (value.Equals("0")) 
                    m_swBreakpoint.m_enabled = false; 
                else
                    m_swBreakpoint.m_enabled = true;
            }
        }
        /******************************************************************/
        //The value of the register
        public ulong Value
        {
            get
            {
                ulong val = 0;
                if (m_swBreakpoint.Enabled)
                    val = 1;
                return val;
            }
            set
            {
                // Any non-zero value enables; for example, 2 enables.
                if (value==0) 
                    m_swBreakpoint.m_enabled = false; 
                else
                    m_swBreakpoint.m_enabled = true;
            }
        }
        /******************************************************************/        
        //Will always be READWRITE lets the system know this registers can 
        //be edited
        public ACCESS_RIGHT AccessRight
        {
            get
            {
                return ACCESS_RIGHT.READWRITE;
            }
        }
        /******************************************************************/
        //The state of the data in the target
        public VALUE_STATUS DataState
        {
            get
            {
                // Forwarded from the breakpoint, which reports REFRESHED in every case.
                return m_swBreakpoint.DataState;
            }
        }
        /******************************************************************/
        public REG_WARNING_CODE WarningCode
        {
            get
            {
                // DBRDY_LOW while the breakpoint byte is patched, ACCESS_OK otherwise.
                return m_swBreakpoint.WarningCode;
            }
        }
        
        /******************************************************************/
        public string Name
        {
            get
            {
                return "SWBP Enabled";
            }
        }
        /******************************************************************/
        #endregion
        /******************************************************************/
    }
    
    public class SoftwareBreakpoint : Breakpoint, ITargetValue
    {
        /******************************************************************/
        private byte m_opcode;
        private ulong m_address;
        /// <summary>
        /// Internal so that SWBreakpointEnabled can set it without raising events.
        /// </summary>
        internal bool m_enabled;
        private bool m_deleted;
        /// <summary>
        /// True from a successful read in SetBreakpoint until UnsetBreakpoint; it gates address
        /// edits and the warning code.
        /// </summary>
        private bool m_breakpointSet;
        private SWBreakpointEnabled m_swBPEnabledObject;
        /// <summary>
        /// When true, SetSWBreakpoints writes the byte whatever the memory bus, with PhysTypeValue
        /// 64.
        /// </summary>
        private bool m_SMM;
        public static string BPTypeDescription = "SW breakpoint";        
        /******************************************************************/
        public SoftwareBreakpoint(ulong address, bool enabled) : base("SW", BPTypeDescription)
        {
            m_enabled = enabled;
            m_address = address;
            m_deleted = false;
            m_swBPEnabledObject = new SWBreakpointEnabled(this);
            m_breakpointSet = false;
            m_SMM = false;
        }
        /******************************************************************/
        public bool BPStatus(ulong instAddress)
        {
            return (m_address==instAddress);
        }
        /******************************************************************/
        public bool SMM
        {
            get
            {
                return m_SMM;
            }
            set
            {
                m_SMM = value;
            }
        }
        /******************************************************************/
        public override bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                // Raises an event only on a real change; the memory byte is not touched here.
                if (m_enabled != value)
                {
                    m_enabled = value;
                    BreakpointChanged();
                }
            }
        }
        /******************************************************************/
        public SWBreakpointEnabled EnabledField
        {
            get
            {
                return m_swBPEnabledObject;
            }
        }
        /******************************************************************/
        public bool Deleted
        {
            get
            {
                return m_deleted;
            }
        }
        /******************************************************************/
        public override void Delete()
        {
            m_deleted = true;
            BreakpointDeleted();
        }
        /******************************************************************/
        public void SetBreakpoint(MemoryAccess memObj)
        {
            if (m_enabled)
            {
                if (memObj.ReadTarget(1) != MEM_WARNING_CODE.ACCESS_OK)
                {
                    Logger.log.Error("SWBP could not read " + m_address);
                    return;
                }
                m_opcode = memObj.GetMemByte(0);
                memObj.SetMemByte(0,0xCC);
                memObj.WriteTarget();
                m_breakpointSet = true;
                Logger.log.Info("SWBP replaced " + m_address + " value: " + m_opcode);
            }
        }
        /******************************************************************/
        public void UnsetBreakpoint(Core core)
        {
            // Writes the saved byte back through a new MemoryAccess at the address and clears the
            // set flag, so a second call does nothing.
            if (m_breakpointSet)
            {
                MemoryAccess mem = new MemoryAccess(core,Value);
                mem.WriteTarget(new byte[]{m_opcode});
                m_breakpointSet = false;
                Logger.log.Info("SWBP restored " + m_address + " value: " + m_opcode);
            }
        }
        /******************************************************************/
        public bool IsBPSet
        {
            get
            {
                return m_breakpointSet;
            }
        }
        /******************************************************************/
        #region Member of ITargetValue
        /******************************************************************/
        //Dont do anything as there is nothing on the hardware to read or write
        //from / to.
        public bool ReadTarget()
        {
            // Returns true, unlike SWBreakpointEnabled, whose ReadTarget returns false.
            return true;
        }
        /******************************************************************/
        //Dont do anything here
        public bool WriteTarget()
        {
            return false;
        }
        /******************************************************************/
        //Dont do anything here
        public bool WriteReadTarget()
        {
            // True only while unpatched, matching the times when the address may be edited.
            return (!m_breakpointSet);
        }
        /******************************************************************/
        public int ValueSizeInBits
        {
            get
            {
                return 64;
            }
        }
        /******************************************************************/
        //The value in string format
        public string StrValue
        {
            get 
            { 
                // ValueSizeInBits / 4 gives 16 digits, so address 0x1000 formats as
                // 0000000000001000.
                string format = "{0:X" + ValueSizeInBits / 4 + "}";
                return String.Format(format,Value);
            }
            set
            {
                if (!m_breakpointSet)
                {
                    // Parses the text as hex digits without a 0x prefix; invalid text throws
                    // FormatException.
                    m_address = UInt64.Parse(value,System.Globalization.NumberStyles.HexNumber);
                    BreakpointChanged();
                }
                else
                {
                    Logger.log.Error("Cannot modify addr of Software Breakpoint that is already set");
                }
            }
        }
        /******************************************************************/
        //The value of the register
        public override UInt64 Value
        {
            get 
            {
                return m_address; 
            }
            set 
            { 
                // Same rule as StrValue: edits are refused and logged while the byte is patched.
                if (!m_breakpointSet)
                {
                    m_address = value;
                    BreakpointChanged();
                }
                else
                {
                    Logger.log.Error("Cannot modify addr of Software Breakpoint that is already set");
                }
            }
        }
        /******************************************************************/
        //Will always be READWRITE lets the system know this registers can 
        //be edited
        public ACCESS_RIGHT AccessRight
        {
            get
            {
                return ACCESS_RIGHT.READWRITE;
            }
        }
        /******************************************************************/
        //The state of the data in the target
        public VALUE_STATUS DataState
        {
            get
            {
                return VALUE_STATUS.REFRESHED;
            }
        }
        /******************************************************************/
        public REG_WARNING_CODE WarningCode
        {
            get
            {
                REG_WARNING_CODE code = REG_WARNING_CODE.ACCESS_OK;
                if (m_breakpointSet) code = REG_WARNING_CODE.DBRDY_LOW;
                return code;
            }
        }
        /******************************************************************/
        /******************************************************************/
        public override string Name
        {
            get
            {
                // Overrides the base name "SW" with a fixed display label.
                return "SWBP Address";
            }
        }
        /******************************************************************/
        #endregion
        /******************************************************************/
    }
}
