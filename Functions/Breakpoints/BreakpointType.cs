/*
 * Base for every cause the debugger can report: a status name, which doubles as the register field
 * tested, and a readable description.
 */
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public abstract class BreakpointType
    {
        /******************************************************************/
        private string m_statusName;
        protected string m_description;
        /******************************************************************/
        public BreakpointType(string statusName, string description)
        {
            m_statusName = statusName;
            m_description = description;
        }
        /******************************************************************/
        public virtual string Name
        {
            get{ return m_statusName; }
        }
        /******************************************************************/       
        public bool BPStatus(Register statusRegister)
        {
            bool status = false;
            if (statusRegister.GetFieldValue(m_statusName)==1) status = true;
            return status;
        }
        /******************************************************************/     
        public string Description
        {
            get { return m_description; }
        }
        /******************************************************************/
    }
}
