using System;
using System.Collections;

using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    /// <summary>   Memory registers.    </summary>
    public class MemoryRegisters
    {
        /// <summary>The compute core</summary>
        private Core m_core;
        /// <summary>List of registers</summary>
        protected ArrayList m_registers;
        /// <summary>The state.</summary>
        protected VALUE_STATUS m_state;

        /// <summary>Default constructor.</summary>
        /// <param name="core">The core index.</param>
        public MemoryRegisters(Core core)
        {
            m_registers = new ArrayList();
            m_core = core;
        }

        /// <summary>Initializes the m_registers.</summary>
        protected void Initialize()
        {
            // Starts dirty so that the first Refresh reads every register.
            m_state = VALUE_STATUS.DIRTY;
            foreach (Register reg in m_registers)
            {
                // Only registers already in the list when this runs get the write handler.
                reg.OnRegisterWrite += new Register.RegisterWriteDelegate(OnRegisterWrite);
            }
            // The static events keep this object alive and are never unsubscribed.
            JTagLib.Current.OnSingleStep += new JTagLib.JTagDelegate(OnSingleStep);
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);
        }

        /// <summary>Event handler. Called by m_reg for on register write events.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnRegisterWrite(Register sender, RegisterArgs e)
        {
            m_state = VALUE_STATUS.DIRTY;
        }

        /// <summary>Event handler. Called by JtagLib for on single step events.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnSingleStep(object sender, JTagArgs e)
        {
            // Only a single step on this core invalidates the registers; other cores are ignored.
            if(e.Core == m_core)
            {
                m_state = VALUE_STATUS.DIRTY;
            }
        }

        /// <summary>Event handler. Called by JtagOperation for on DB ready asserted all events.</summary>
        /// <param name="state">The state.</param>
        private void OnDBReadyAssertedAll(DBReadyState state)
        {
            m_state = VALUE_STATUS.DIRTY;
        }

        /// <summary>Calls ReadTarget() for all registers if the m_state is dirty. return true if the m_state was not dirty or calling ReadTarget() was successful for all registers</summary>
        /// <returns>true if it succeeds, false if it fails.</returns>
        public virtual bool Refresh()
        {
            bool ret = true;
            if (m_state == VALUE_STATUS.DIRTY)
            {
                foreach (Register reg in m_registers)
                {
                    // Stops at the first failed read, leaving the state dirty so that the next
                    // call tries every register again.
                    if (!reg.ReadTarget())
                    {
                        ret = false;
                        break;
                    }
                }
                if (ret)
                {
                    m_state = VALUE_STATUS.REFRESHED;
                }
            }
            return ret;
        }
    }

    /// <summary>Internal memory type registers.</summary>
    public class MemMapRegisters : MemoryRegisters
    {
        public Register SMMAddr;
        public Register SMMMask;
        public Register MTRRDefType;
        public Register SysConfig;
        public Register DebugStatus;
        public Register CR0;
        public Register ApicBase;
        public Register[] IORRBase = new Register[2];
        public Register[] IORRMask = new Register[2];
        public Register CpuIdExtFeatures;

        /// <summary>Default constructor.</summary>
        /// <param name="core">The compute complex.</param>
        public MemMapRegisters(Core core)
            : base(core)
        {
            RegisterList regs = core.RegisterArray;
            SMMAddr = regs.RegByID("300C0010112");
            SMMMask = regs.RegByID("300C0010113");
            MTRRDefType = regs.RegByID("300000002FF");
            SysConfig = regs.RegByID("300C0010010");
            DebugStatus = regs.RegByID("300C0011006");
            CR0 = regs.RegByID("20000000000");
            ApicBase = regs.RegByID("3000000001B");
            IORRBase[0] = regs.RegByID("300C0010016");
            IORRBase[1] = regs.RegByID("300C0010018");
            IORRMask[0] = regs.RegByID("300C0010017");
            IORRMask[1] = regs.RegByID("300C0010019");
            CpuIdExtFeatures = regs.RegByID("300C0011005");

            this.m_registers.Add(SMMAddr);
            this.m_registers.Add(SMMMask);
            this.m_registers.Add(MTRRDefType);
            // SysConfig is deliberately added only after Initialize.
            this.m_registers.Add(DebugStatus);
            this.m_registers.Add(CR0);
            this.m_registers.Add(ApicBase);
            this.m_registers.Add(IORRBase[0]);
            this.m_registers.Add(IORRBase[1]);
            this.m_registers.Add(IORRMask[0]);
            this.m_registers.Add(IORRMask[1]);
            this.m_registers.Add(CpuIdExtFeatures);
            Initialize();
            // Added after Initialize, so SysConfig is read on Refresh but a write to it does not
            // mark this set dirty.
            this.m_registers.Add(SysConfig);
        }
    }
}
