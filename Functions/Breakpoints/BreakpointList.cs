/*
 * Per-core breakpoint bookkeeping: four hardware slots, each backed by its own address register
 * and all sharing one control register, plus a list of software breakpoints kept by address.
 * BPStatus determines which slot, status condition or software breakpoint is active, and
 * BreakpointController calls it core by core. Hardware slots are claimed by AddHWBreakpoint and
 * freed by writing address 0. Software breakpoints are patched into memory by the static
 * SetSWBreakpoints and restored by UnsetSWBreakpoints. Claiming a slot, or adding an enabled
 * software breakpoint, sets the HDT_DBG configuration field, and OnSWListChanged reports software
 * additions and deletions.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BreakpointList
    {
        /******************************************************************/
        private ArrayList m_hardwareBreakpoints;
        /// <summary>
        /// Software breakpoints in insertion order; adding one does not check for an existing
        /// breakpoint at the same address.
        /// </summary>
        private ArrayList m_softwareBreakpoints;
        private Register m_controlRegister;
        private Register m_instRegister;
        private Register m_segmentRegister;
        private Register m_statusRegister;
        private Register m_debugStatusMSR;
        private Register m_hdtcfgRegister;
        private Register m_CR4;
        public  delegate void SWListChangedDelegate(BreakpointList sender, BreakpointListArgs e);
        public event SWListChangedDelegate OnSWListChanged;
        /// <summary>
        /// The five fixed conditions are created once and reused, so BPStatus returns these same
        /// instances each time they match.
        /// </summary>
        private BPDebugRegisterAccess debugRegAccess;
        private BPSingleStep singleStep;
        private BPTaskSwitch taskSwitch;
        private BPExceptionBPMatch excpBPMatch;
        private BPBranchHistTraceBufOverflow branchHistTBO;
        private Core m_core;
        /******************************************************************/
        public BreakpointList(RegisterList regList, Core core)
        {
            // Register IDs are looked up once; the control register is passed to every hardware
            // slot, so all four share it.
            m_controlRegister     = regList.RegByID("20000000006");
            m_statusRegister      = regList.RegByID("20000000248");
            m_debugStatusMSR      = regList.RegByID("300C0011006");
            m_hdtcfgRegister      = regList.RegByID("300C001100A");
            m_CR4                 = regList.RegByID("20000000001");
            debugRegAccess        = new BPDebugRegisterAccess();
            singleStep            = new BPSingleStep();
            taskSwitch            = new BPTaskSwitch();
            excpBPMatch           = new BPExceptionBPMatch();
            branchHistTBO         = new BPBranchHistTraceBufOverflow();
            
            m_hardwareBreakpoints = new ArrayList();
            Register bpRegister = regList.RegByID("20000000002");
            m_hardwareBreakpoints.Add(new HardwareBreakpoint(bpRegister,m_controlRegister,"B0","L0","G0","RW0","LEN0"));
            bpRegister = regList.RegByID("20000000003");
            m_hardwareBreakpoints.Add(new HardwareBreakpoint(bpRegister,m_controlRegister,"B1","L1","G1","RW1","LEN1"));
            bpRegister = regList.RegByID("20000000004");
            m_hardwareBreakpoints.Add(new HardwareBreakpoint(bpRegister,m_controlRegister,"B2","L2","G2","RW2","LEN2"));
            bpRegister = regList.RegByID("20000000005");
            m_hardwareBreakpoints.Add(new HardwareBreakpoint(bpRegister,m_controlRegister,"B3","L3","G3","RW3","LEN3"));
            m_core = core;
            // The instruction and segment registers feed the linear-address calculation used to
            // match software breakpoints.
            m_instRegister = regList.RegByID("10000000009");
            m_segmentRegister = regList.RegByID("200000000E1");
            m_softwareBreakpoints = new ArrayList();
        }
        /******************************************************************/
        public BreakpointType BPStatus(byte family,byte revId)
        {
            BreakpointType bpHW = null;
            m_statusRegister.ReadTarget();
            foreach (HardwareBreakpoint breakpoint in m_hardwareBreakpoints)
                if (breakpoint.BPStatus(m_statusRegister)) 
                {
                    bpHW = breakpoint;
                    break;
                }
            if (bpHW==null)
            {
                if (!(family==0x8 && (revId==0x0 || revId==0x1)) && debugRegAccess.BPStatus(m_statusRegister))
                    bpHW = debugRegAccess;
                else if (singleStep.BPStatus(m_statusRegister))
                    bpHW = singleStep;
                else if (taskSwitch.BPStatus(m_statusRegister))
                    bpHW = taskSwitch;
                else
                {
                    // The second register is read only when none of the first register's
                    // conditions matched.
                    m_debugStatusMSR.ReadTarget();
                    if (excpBPMatch.BPStatus(m_debugStatusMSR))
                        bpHW = excpBPMatch;
                    else if (branchHistTBO.BPStatus(m_debugStatusMSR))
                        bpHW = branchHistTBO;
                }
            }
            
            if (bpHW == null)
            {
                //To find a SW breakpoint we need to calculate the linear address
                //by using the EIP register and the CS for the core that is DBReady
                m_instRegister.ReadTarget();
                m_segmentRegister.ReadTarget();
                ulong linearAddr = 0;
                OpMode mode = m_core.OpMode;
                string msg;
                // If GetLinearAddress fails, no software breakpoint is tested, null is returned
                // and its message is discarded. A software breakpoint matches on address alone,
                // whether it is enabled or patched.
                if (mode.GetLinearAddress(m_segmentRegister.Value,m_instRegister.Value,out linearAddr,out msg))
                    foreach (SoftwareBreakpoint glswbp in m_softwareBreakpoints)
                        if (glswbp.BPStatus(linearAddr))
                        {
                            bpHW = glswbp;
                            break;
                        }
            }
            return bpHW;
        }
        /******************************************************************/
        public void RefreshHWBPs()
        {
            m_controlRegister.ReadTarget(); 
            foreach (HardwareBreakpoint hwbp in m_hardwareBreakpoints)
                hwbp.Refresh();
        }
        /******************************************************************/
        public void ResetBPStatus()
        {
            m_statusRegister.ReadTarget();
            m_statusRegister.SetFieldValue("B0",0); m_statusRegister.SetFieldValue("B1",0);
            m_statusRegister.SetFieldValue("B2",0); m_statusRegister.SetFieldValue("B3",0);
            m_statusRegister.SetFieldValue("BD",0); m_statusRegister.SetFieldValue("BS",0);
            m_statusRegister.SetFieldValue("BT",0); m_statusRegister.WriteDirty();
            m_debugStatusMSR.ReadTarget();
            // These field names equal the status names of BPExceptionBPMatch and
            // BPBranchHistTraceBufOverflow.
            m_debugStatusMSR.SetFieldValue("Excpt BP Match",0);
            m_debugStatusMSR.SetFieldValue("Brnch Hist Buf Ovrflw",0);
            m_debugStatusMSR.WriteDirty();
        }
        /******************************************************************/
        public HardwareBreakpoint AddHWBreakpoint(ulong data, string type, string length)
        {
            foreach (HardwareBreakpoint hwbp in m_hardwareBreakpoints)
                if (hwbp.Value == 0)
                {
                    hwbp.ApplyBreakpoint(data,type,length,true);
                    SetRedirectionBit();
                    // Type is compared as an exact string, so only "2" takes this path; CR4's
                    // "Debugging Exts" field is then set to 1 if it is still 0.
                    if (type.Equals(HWBreakpointType.IO_RW))
                    {
                        m_CR4.ReadTarget();
                        if (m_CR4.GetRegisterField("Debugging Exts").Value == 0)
                        {
                            m_CR4.SetFieldValue("Debugging Exts",1);
                            m_CR4.WriteReadTarget();
                        }
                    }
                    return hwbp;
                }
            return null;
        }
        /******************************************************************/
        private void SetRedirectionBit()
        {
            m_hdtcfgRegister.ReadTarget();
            m_hdtcfgRegister.SetFieldValue("HDT_DBG",1);
            m_hdtcfgRegister.WriteDirty();
        }
        /******************************************************************/
        public bool DeleteHWBreakpoint(ulong data, string type, string length)
        {
            bool done = false;
            foreach (HardwareBreakpoint hwbp in m_hardwareBreakpoints)
            {
                if (hwbp.Value == data 
                    && hwbp.Type.Equals(type) 
                    && hwbp.Length.Equals(length))
                {
                    done = hwbp.ApplyBreakpoint(0,
                        HWBreakpointType.INST_EXEC,BreakpointLength.BYTE,false);
                    break;
                }
            }
            return done;
        }
        /******************************************************************/
        public HardwareBreakpoint GetHardwareBreakpoint(UInt64 linearAddr)
        {
            foreach (HardwareBreakpoint hwbp in m_hardwareBreakpoints)
            {
                if (hwbp.Value == linearAddr)
                    return hwbp;
            }
            return null;
        }
        /******************************************************************/
        /******************************************************************/
        public ArrayList HWBreakpoints
        {
            get { return m_hardwareBreakpoints; }
        }
        /******************************************************************/
        public ArrayList SWBreakpoints
        {
            get { return m_softwareBreakpoints; }
        }
        /******************************************************************/
        public static void SetSWBreakpoints(Core core)
        {
            foreach (SoftwareBreakpoint breakpoint in core.Breakpoints.SWBreakpoints)
                if (breakpoint.Enabled)
                {
                    MemoryAccess mem = new MemoryAccess(core,breakpoint.Value);
                    if (breakpoint.SMM)
                        mem.PhysTypeValue = 64UL;
                    if (breakpoint.SMM || (mem.GetMemBus(0) == MemoryMap.MEMORY_BUS.DRAM))
                    {
                        breakpoint.SetBreakpoint(mem);
                    }
                    else
                    {
                        breakpoint.Enabled = false;
                    }
                }
        }
        /******************************************************************/
        public static void UnsetSWBreakpoints(Core core)
        {
            foreach (SoftwareBreakpoint breakpoint in core.Breakpoints.SWBreakpoints)
                if (breakpoint.IsBPSet)
                    breakpoint.UnsetBreakpoint(core);
        }
        /******************************************************************/
        public SoftwareBreakpoint GetSoftwareBreakpoint(UInt64 linearAddr)
        {
            foreach (SoftwareBreakpoint swbp in SWBreakpoints)
            {
                if (swbp.Value == linearAddr)
                    return swbp;
            }

            return null;
        }
        /******************************************************************/
        public void AddSWBreakpoint(SoftwareBreakpoint swBreakpoint)
        {
            swBreakpoint.OnBreakpointDeleted+= new Breakpoint.BreakpointDeletedDelegate(OnSWBreakpointDeleted);
            m_softwareBreakpoints.Add(swBreakpoint);
            if (swBreakpoint.Enabled)
                SetRedirectionBit();
            SWListChanged(swBreakpoint);
        }
        /******************************************************************/
        private void SWListChanged(SoftwareBreakpoint swBreakpoint)
        {
            if (OnSWListChanged != null)
                OnSWListChanged(this, new BreakpointListArgs(swBreakpoint));
        }
        /******************************************************************/
        private void OnSWBreakpointDeleted(Breakpoint swBreakpoint, EventArgs e)
        {
            if (m_softwareBreakpoints.Contains(swBreakpoint))
                m_softwareBreakpoints.Remove(swBreakpoint);
            SWListChanged(swBreakpoint as SoftwareBreakpoint);
        }
        /******************************************************************/
        public string[] Descriptions
        {
            get
            { 
                ArrayList descriptions = new ArrayList();
                foreach (HardwareBreakpoint breakpoint in m_hardwareBreakpoints)
                   descriptions.Add(breakpoint.Description);
                
                descriptions.Add(BPDebugRegisterAccess.BPTypeDescription);
                descriptions.Add(BPSingleStep.BPTypeDescription);
                descriptions.Add(BPTaskSwitch.BPTypeDescription);
                descriptions.Add(BPExceptionBPMatch.BPTypeDescription);
                descriptions.Add(BPBranchHistTraceBufOverflow.BPTypeDescription);
                if (JTagLib.Current.GetDeviceType() == DEVTYPE.POSSUM_USB_1 || JTagLib.Current.GetDeviceType() == DEVTYPE.POSSUM_USB_2)
                {
                    descriptions.Add(BPCPUReset.BPTypeDescription);
                    descriptions.Add(BPTriggerIn.BPTypeDescription);
                }
                descriptions.Add(BPDBReqAssert.BPTypeDescription);
                descriptions.Add("SW breakpoint");

                string [] strDescr = new string[descriptions.Count];
                for (int i=0 ; i<descriptions.Count ; i++)
                    strDescr[i] = (string)descriptions[i];

                return strDescr;
            }
        }
        /******************************************************************/
    }
}
