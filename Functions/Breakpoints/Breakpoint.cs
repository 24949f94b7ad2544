/*
 * Abstract base for user-settable breakpoints, adding an address Value, an Enabled flag and Delete
 * to BreakpointType. Subclasses call BreakpointChanged after edits, which raises
 * OnBreakpointChanged unless the static notify flag is off, and BreakpointDeleted, which raises
 * the internal deletion event that BreakpointList listens to.
 */
using System;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public abstract class Breakpoint : BreakpointType
    {
        /******************************************************************/
        public delegate void BreakpointChangedDelegate(Breakpoint sender, EventArgs e);
        public event BreakpointChangedDelegate OnBreakpointChanged;
                
        internal delegate void BreakpointDeletedDelegate(Breakpoint sender, EventArgs e);
        internal event BreakpointDeletedDelegate OnBreakpointDeleted;
        /******************************************************************/
        private static bool m_notifyBPState = true;
        /******************************************************************/
        public Breakpoint(string statusField, string description) : base(statusField,description) 
        {}
        /******************************************************************/
        public abstract ulong Value
        {
            get;set;
        }
        /******************************************************************/
        public abstract bool Enabled
        {
            get;set;
        }
        /******************************************************************/
        public abstract void Delete();        
        /******************************************************************/
        protected void BreakpointChanged()
        {
            if (m_notifyBPState)
                if (OnBreakpointChanged != null)
                    OnBreakpointChanged(this,new EventArgs());
        }
        /******************************************************************/
        protected void BreakpointDeleted()
        {
            if (OnBreakpointDeleted != null)
                OnBreakpointDeleted(this,new EventArgs());
        }
        /******************************************************************/
        protected static bool NotifyBPState
        {
            set { m_notifyBPState = value; }
        }
        /******************************************************************/                      
    }
}
