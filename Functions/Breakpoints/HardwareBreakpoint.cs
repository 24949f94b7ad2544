/*
 * One of four debug-register breakpoint slots. The address lives in its own register, while
 * enable, type and length live in named fields of a control register shared with the other slots.
 * Reads fetch a register from the target only when its DataState is not REFRESHED, and writes go
 * through WriteReadTarget. Edits spanning several fields suppress change events through the static
 * NotifyBPState flag, then raise a single BreakpointChanged.
 */
using System;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class HardwareBreakpoint : Breakpoint
    {
        /******************************************************************/
        private Register m_controlRegister;
        private Register m_breakpointRegister;
        private string m_transTypeField;
        private string m_lengthField;
        private string m_GEField;
        private string m_LEField;
        private string m_statusField;

        /// <summary>
        /// The status field is appended, giving "BP-Condition Detected - DR6 B1" for slot 1.
        /// </summary>
        public static string BPTypeDescription = "BP-Condition Detected - DR6 ";
        /******************************************************************/
        public HardwareBreakpoint(Register bpRegister,Register cRegister,
            string statusField,string localEnabled,string globalEnabled, 
            string transType,string length) 
                : base(statusField,BPTypeDescription+statusField)
        {
            m_breakpointRegister = bpRegister;
            // Subscribes to both registers; because the control register is shared, one write to
            // it raises BreakpointChanged on all four slots, subject to the notify flag.
            m_breakpointRegister.OnRegisterWrite+= new Register.RegisterWriteDelegate(OnRegisterWrite);
            m_controlRegister = cRegister;
            m_controlRegister.OnRegisterWrite+= new Register.RegisterWriteDelegate(OnRegisterWrite);
            m_statusField = statusField;
            m_LEField = localEnabled;
            m_GEField = globalEnabled;
            m_transTypeField = transType;
            m_lengthField = length;
        }
        /******************************************************************/
        internal string Type
        {
            get 
            { 
                if (m_controlRegister.DataState != VALUE_STATUS.REFRESHED) 
                    m_controlRegister.ReadTarget();
                // Field value as lowercase hex text without padding, so 2 becomes "2" and matches
                // the single-digit constants.
                return Convert.ToString((Int64)m_controlRegister.GetFieldValue(m_transTypeField),16); 
            }
        }
        /******************************************************************/
        internal string Length
        {
            get 
            { 
                if (m_controlRegister.DataState != VALUE_STATUS.REFRESHED) 
                    m_controlRegister.ReadTarget();
                return Convert.ToString((Int64)m_controlRegister.GetFieldValue(m_lengthField),16); 
            }
        }
        /******************************************************************/
        public override ulong Value
        {
            get 
            {
                if (m_breakpointRegister.DataState != VALUE_STATUS.REFRESHED)
                    m_breakpointRegister.ReadTarget(); 
                return m_breakpointRegister.Value; 
            }
            set 
            { 
                // Writes the address straight to the target and leaves the control fields
                // unchanged.
                m_breakpointRegister.Value = value; 
                m_breakpointRegister.WriteReadTarget();
            }
        }
        /******************************************************************/
        internal bool ApplyBreakpoint(ulong data,string type,string length,bool enabled)
        {
            // Does nothing and returns false if the control register cannot be read. Otherwise
            // writes length, type and global enable, clears local enable, and writes the address
            // only after the control write succeeds; true means both writes succeeded.
            // Convert.ToUInt64 parses type and length as decimal, so they must be digit strings
            // like the constants.
            bool applied = false;
            if (m_controlRegister.ReadTarget())
            {
                NotifyBPState = false;
                m_controlRegister.SetFieldValue(m_lengthField,Convert.ToUInt64(length));
                m_controlRegister.SetFieldValue(m_transTypeField,Convert.ToUInt64(type));
                m_controlRegister.SetFieldValue(m_GEField,(enabled)? 1UL : 0UL);
                m_controlRegister.SetFieldValue(m_LEField,0);
                if (m_controlRegister.WriteReadTarget())
                {
                    m_breakpointRegister.Value = data;
                    applied = m_breakpointRegister.WriteReadTarget();
                }
                // Turned back on before one explicit change event, so listeners see a single
                // notification even when a write failed.
                NotifyBPState = true;
                BreakpointChanged();
            }
            
            return applied;
        }                
        /******************************************************************/
        public override bool Enabled
        {
            get 
            { 
                if (m_controlRegister.DataState != VALUE_STATUS.REFRESHED) 
                    m_controlRegister.ReadTarget(); 
                // Only the global-enable field counts; the local-enable field is ignored.
                return (m_controlRegister.GetFieldValue(m_GEField)==1);
            }
            set 
            {
                // Unlike SoftwareBreakpoint, this setter writes and notifies even when the value
                // does not change.
                NotifyBPState = false;
                if (m_controlRegister.DataState != VALUE_STATUS.REFRESHED) 
                    m_controlRegister.ReadTarget();
                if (value) m_controlRegister.SetFieldValue(m_GEField,1);
                else m_controlRegister.SetFieldValue(m_GEField,0);
                m_controlRegister.WriteReadTarget();
                NotifyBPState = true;
                BreakpointChanged();
            }
        }
        /******************************************************************/
        internal void Refresh()
        {
            // Rereads only the address register; BreakpointList.RefreshHWBPs rereads the shared
            // control register.
            m_breakpointRegister.ReadTarget();
        }
        /******************************************************************/
        public override void Delete()
        {
            // Same reset as DeleteHWBreakpoint: it leaves address 0 so AddHWBreakpoint can reuse
            // the slot, and it raises no deletion event.
            ApplyBreakpoint(0,HWBreakpointType.INST_EXEC,BreakpointLength.BYTE,false);
        }
        /******************************************************************/
        private void OnRegisterWrite(Register sender, RegisterArgs e)
        {
            BreakpointChanged();
        }
        /******************************************************************/
    }
}
