/*
 * Event argument that carries the software breakpoint added to or deleted from a BreakpointList;
 * it is stored as given and is null when the deleted item is not a SoftwareBreakpoint.
 */
using System;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BreakpointListArgs : EventArgs
    {
        /******************************************************************/
        private Breakpoint m_breakpoint;
        /******************************************************************/
        public BreakpointListArgs(Breakpoint breakpoint)
        {
            m_breakpoint = breakpoint;
        }
        /******************************************************************/
        public Breakpoint Breakpoint
        {
            get { return m_breakpoint; }
        }
        /******************************************************************/
    }
}
