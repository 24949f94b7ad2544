/*
 * Result of BreakpointController's search: the node and core indices where a cause was found, and
 * the BreakpointType describing it. Values are fixed at construction.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BreakpointStatus
    {
        /******************************************************************/
        private int m_nodeIndex;
        private int m_coreIndex;
        /// <summary>
        /// Often not a Breakpoint: fixed conditions such as BPSingleStep or BPUnknown are only
        /// BreakpointType, so callers must check before casting.
        /// </summary>
        private BreakpointType m_breakpoint;
        /******************************************************************/
        public BreakpointStatus(int nodeIndex, int coreIndex, BreakpointType breakpoint)
        {
            // Global causes and unmatched searches arrive with core 0.
            m_nodeIndex = nodeIndex;
            m_coreIndex = coreIndex;
            m_breakpoint = breakpoint;
        }
        /******************************************************************/
        public int Node
        {
            get { return m_nodeIndex; }
        }
        /******************************************************************/
        public int Core
        {
            get { return m_coreIndex; }
        }
        /******************************************************************/
        public BreakpointType Breakpoint
        {
            get { return m_breakpoint; }
        }
        /******************************************************************/
    }
}
