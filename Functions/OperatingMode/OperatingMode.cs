/*
 * Works out which operating mode a processor core is in from eight of its registers, caches that
 * mode, and translates segment:offset and linear addresses through it. Register writes, single
 * steps on this core and debug-ready events only set a refresh flag, and GetOpMode re-reads every
 * register and rebuilds the mode on the next query. SetOpMode instead rebuilds the mode from a
 * packed history word. PageTableException from the mode classes becomes a false result plus a
 * message.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Memory;


namespace LANLETRA.HDT.Functions.OperatingMode
{

    /// <summary>
    /// Display strings that the mode classes store as their Name; OpMode.Name returns the one for
    /// the current mode.
    /// </summary>
    public class OpModeName
    {
        public const string INVALID = "Invalid Operating Mode";
        public const string REAL = "Real Mode";
        public const string PAGEDREAL = "Paged Real Mode";
        public const string PROTECTED_16 = "Protected 16-bit Mode";
        public const string COMP_16 = "Compatible 16-bit Mode";
        public const string PROTECTED_32 = "Protected 32-bit Mode";
        public const string COMP_32 = "Compatible 32-bit Mode";
        public const string LONG_64 = "Long 64-bit Mode";
    }

    /// <summary>
    /// Every public query goes through GetOpMode, so reading a property or translating an address
    /// may first re-read the tracked registers from the target.
    /// </summary>
    public class OpMode
    {
        private PCB.Core m_core;
        /// <summary>
        /// Set by the constructor, ResetOpMode and each invalidating event, and cleared by
        /// RefreshRegisters and SetOpMode; while set, the next GetOpMode reads the target and
        /// rebuilds the mode.
        /// </summary>
        private bool m_refreshRegisters;

        private LANLETRA.HDT.Functions.Registers.Register m_SRCR0;
        private LANLETRA.HDT.Functions.Registers.Register m_SRCR4;
        private LANLETRA.HDT.Functions.Registers.Register m_EFER;
        private LANLETRA.HDT.Functions.Registers.Register m_rFlags;
        private LANLETRA.HDT.Functions.Registers.Register m_csAttr;
        private LANLETRA.HDT.Functions.Registers.Register m_ldtrBase;
        private LANLETRA.HDT.Functions.Registers.Register m_gdtrBase;
        private LANLETRA.HDT.Functions.Registers.Register m_debugStatusMSR;
        private ArrayList m_registers;
        private byte m_family;

        /// <summary>
        /// Cached mode; null until the first GetOpMode or SetOpMode call.
        /// </summary>
        private OperatingModeType m_opMode;

        /// <summary>
        /// Drops the error text; on failure the result is 0, the value the out parameter is reset
        /// to.
        /// </summary>
        public ulong GetLinearAddress(ulong segment, ulong offset)
        {
            ulong lin; string errMsg = "";
            GetLinearAddress(segment, offset, out lin, out errMsg);
            return lin;
        }

        /// <summary>
        /// Only PageTableException is caught; any other exception from the mode or a target read
        /// propagates to the caller.
        /// </summary>
        public virtual bool GetLinearAddress(ulong segment, ulong offset, out ulong linearAddress, out string errorMsg)
        {
            bool status = true;

            linearAddress = 0;
            errorMsg = "";

            try
            {
                OperatingModeType opMode = GetOpMode();
                // OpModeLong derives from OpModeProtected, so long mode also takes this branch and
                // gets the OpMode it needs for the LDTR/GDTR bases and descriptor-table
                // translation.
                if (opMode is OpModeProtected)
                {
                    linearAddress = (opMode as OpModeProtected).GetLinearAddress(m_core, segment, offset, this);
                }
                else
                {
                    linearAddress = opMode.GetLinearAddress(m_core, segment, offset);
                }
            }
            catch (PageTableException e)
            {
                errorMsg = e.Message;
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Returns UInt64.MaxValue when either translation step fails, since that is the initial
        /// out value and neither failure path overwrites it.
        /// </summary>
        public ulong GetPhysicalAddress(ulong segment, ulong offset)
        {
            ulong physical;
            string errMsg = "";
            GetPhysicalAddress(segment, offset, out physical, out errMsg);
            return physical;
        }

        public bool GetPhysicalAddress(ulong segment, ulong offset, out ulong physicalAddress, out string errorMsg)
        {
            physicalAddress = UInt64.MaxValue;
            bool status = true;
            ulong linear = 0;

            // Segment:offset becomes linear first and then physical; errorMsg ends up holding the
            // message from whichever step failed.
            if (GetLinearAddress(segment, offset, out linear, out errorMsg))
            {
                status = GetPhysicalAddress(linear, out physicalAddress, out errorMsg);
            }
            else
            {
                status = false;
            }

            return status;
        }
        public ulong GetPhysicalAddress(ulong linearAddress)
        {
            ulong physical;
            string errMsg = "";
            GetPhysicalAddress(linearAddress, out physical, out errMsg);
            return physical;
        }

        /// <summary>
        /// An OpModeInvalid mode returns UInt64.MaxValue without throwing, so in that case this
        /// method reports true with that address.
        /// </summary>
        public bool GetPhysicalAddress(ulong linearAddress, out ulong physicalAddress, out string errorMsg)
        {
            errorMsg = "";
            physicalAddress = UInt64.MaxValue;

            OperatingModeType opMode = GetOpMode();
            try
            {
                physicalAddress = opMode.GetPhysicalAddress(m_core, linearAddress);
            }
            catch (PageTableException e)
            {
                errorMsg = e.Message;
                return false;
            }

            return true;
        }

        public PageTranslation GetTranslationForPhysToLin()
        {
            return GetOpMode().PageTrans;
        }

        /// <summary>
        /// These pass-through properties each call GetOpMode, so a read after an invalidating event
        /// triggers a full register refresh.
        /// </summary>
        public string Name
        {
            get { return GetOpMode().Name; }
        }

        public string TranslationName
        {
            get { return GetOpMode().TranslationName; }
        }

        public OP_MODE_TYPE Type
        {
            get { return GetOpMode().OpModeType; }
        }

        public PhysicalPage PhysPage
        {
            get { return GetOpMode().PhysPage; }
        }

        public ArrayList PageTables
        {
            get { return GetOpMode().PageTables; }
        }

        public CODE_SIZE CodeSize
        {
            get { return GetOpMode().CodeSize; }
        }

        public bool IsPagedMode
        {
            get { return GetOpMode().IsPagedMode; }
        }

        /// <summary>
        /// PE with both LMA and PAE gives long mode, PE otherwise gives protected, PG without PE
        /// gives paged real, and neither gives real; for example PE=1, LMA=1, PAE=0 yields
        /// OpModeProtected. The chosen constructor reads further flags from opMode, such as CS L
        /// and CS D, to set name, type and code size.
        /// </summary>
        private OperatingModeType CalculateOpMode(OpMode opMode)
        {
            OperatingModeType mode = new OpModeInvalid();

            if (CR0_PE)
            {
                if (EFER_LMA && CR4_PAE)
                {
                    // Long mode
                    mode = new OpModeLong(opMode);
                }
                else
                {
                    mode = new OpModeProtected(opMode);
                }
            }
            else if (CR0_PG)
            {
                mode = new OpModePagedReal(opMode);
            }
            else
            {
                mode = new OpModeReal(opMode);
            }

            return mode;
        }

        /// <summary>
        /// If any register read fails the cache holds OpModeInvalid, and RefreshRegisters has left
        /// the flag set, so the next call retries the read.
        /// </summary>
        private OperatingModeType GetOpMode()
        {
            if (m_opMode == null || m_refreshRegisters)
            {
                if (!RefreshRegisters())
                {
                    m_opMode = new OpModeInvalid();
                }
                else
                {
                    m_opMode = CalculateOpMode(this);
                }
            }

            return m_opMode;
        }

        /// <summary>
        /// Only marks the mode stale; the target is not read until the next query.
        /// </summary>
        public void ResetOpMode()
        {
            m_refreshRegisters = true;
        }

        /// <summary>
        /// Writes the history bits into the cached register fields: 0x800 CR0_PG, 0x400 CR0_PE,
        /// 0x200 CS D, 0x100 RFLAGS VM, 0x80 SMM active, 0x20 CS L, 0x10 EFER LMA; other bits are
        /// ignored. CR4 PAE is not in the word, so it keeps its last read value unless forceRefresh
        /// reads the target first. For example 0x430 sets PE, L and LMA and clears the rest, giving
        /// long 64-bit mode when PAE was last seen set.
        /// </summary>
        public void SetOpMode(uint historyFields, bool forceRefresh)
        {
            if (forceRefresh)
            {
                RefreshRegisters();
            }

            // Clearing the flag keeps a later GetOpMode from replacing these history values with a
            // target read, unless an event sets it again.
            m_refreshRegisters = false;

            // CR0_PG is history bit 11
            if ((historyFields & 0x800u) > 0)
            {
                m_SRCR0.SetFieldValue("CR0_PG", 1);
            }
            else
            {
                m_SRCR0.SetFieldValue("CR0_PG", 0);
            }

            // CR0_PE is history bit 10
            if ((historyFields & 0x400u) > 0)
            {
                m_SRCR0.SetFieldValue("CR0_PE", 1);
            }
            else
            {
                m_SRCR0.SetFieldValue("CR0_PE", 0);
            }

            // CS Attr D is history bit 9
            if ((historyFields & 0x200u) > 0)
            {
                m_csAttr.SetFieldValue("D", 1);
            }
            else
            {
                m_csAttr.SetFieldValue("D", 0);
            }

            // RFLAGS VM is history bit 8
            if ((historyFields & 0x100u) > 0)
            {
                m_rFlags.SetFieldValue("VM", 1);
            }
            else
            {
                m_rFlags.SetFieldValue("VM", 0);
            }

            // CS Attr L is history bit 5
            if ((historyFields & 0x20u) > 0)
            {
                m_csAttr.SetFieldValue("L", 1);
            }
            else
            {
                m_csAttr.SetFieldValue("L", 0);
            }

            // EFER LMA mode is history bit 4
            if ((historyFields & 0x10u) > 0)
            {
                m_EFER.SetFieldValue("LMA", 1);
            }
            else
            {
                m_EFER.SetFieldValue("LMA", 0);
            }

            // Debug Status MSR Sys Mgm Mode is history bit 7
            if ((historyFields & 0x80u) > 0)
            {
                m_debugStatusMSR.SetFieldValue("Sys Manage Mode Active", 1);
            }
            else
            {
                m_debugStatusMSR.SetFieldValue("Sys Manage Mode Active", 0);
            }

            m_opMode = CalculateOpMode(this);
        }

        /// <summary>
        /// These flag getters never call RefreshRegisters, so they show the values from the last
        /// refresh or SetOpMode.
        /// </summary>
        public bool CR0_PG
        {
            get { return (m_SRCR0.GetFieldValue("CR0_PG") != 0); }
        }

        internal bool CR0_PE
        {
            get { return (m_SRCR0.GetFieldValue("CR0_PE") != 0); }
        }

        public bool CR4_PAE
        {
            get { return (m_SRCR4.GetFieldValue("Physical Addr Exts") != 0); }
        }

        public bool CR4_PSE
        {
            get { return (m_SRCR4.GetFieldValue("Page Size Exts") != 0); }
        }

        public bool EFER_LMA
        {
            get { return (m_EFER.GetFieldValue("LMA") != 0); }
        }

        public bool CSAttr_L
        {
            get { return (m_csAttr.GetFieldValue("L") != 0); }
        }

        public bool CSAttr_D
        {
            get { return (m_csAttr.GetFieldValue("D") != 0); }
        }

        public bool DSMsr_SMM
        {
            get { return (m_debugStatusMSR.GetFieldValue("Sys Manage Mode Active") != 0); }
        }

        internal bool Virtual8086Mode
        {
            get { return (m_rFlags.GetFieldValue("VM") != 0); }
        }

        internal LANLETRA.HDT.Functions.Registers.Register LDTRBase
        {
            get { return m_ldtrBase; }
        }

        internal LANLETRA.HDT.Functions.Registers.Register GDTRBase
        {
            get { return m_gdtrBase; }
        }

        /// <summary>
        /// Starts with the refresh flag set so the first query reads the target; the register
        /// objects looked up here are reused by every later refresh.
        /// </summary>
        internal OpMode(PCB.Core core)
        {
            m_refreshRegisters = true;
            m_core = core;
            m_registers = new ArrayList();

            m_SRCR0 = core.RegisterArray.RegByID("20000000000");
            m_registers.Add(m_SRCR0);

            m_SRCR4 = core.RegisterArray.RegByID("20000000001");
            m_registers.Add(m_SRCR4);

            m_EFER = core.RegisterArray.RegByID("300C0000080");
            m_registers.Add(m_EFER);

            m_rFlags = core.RegisterArray.RegByID("10000000008");
            m_registers.Add(m_rFlags);

            m_ldtrBase = core.RegisterArray.RegByID("200000000AB");
            m_registers.Add(m_ldtrBase);

            m_gdtrBase = core.RegisterArray.RegByID("200000000AA");
            m_registers.Add(m_gdtrBase);

            m_csAttr = core.RegisterArray.RegByID("200000000C1");
            m_registers.Add(m_csAttr);

            m_debugStatusMSR = core.RegisterArray.RegByID("300C0011006");
            m_registers.Add(m_debugStatusMSR);

            // For each register in the array register
            foreach (Register r in m_registers)
            {
                // Hooking writes lets changes made through these register objects invalidate the
                // cached mode.
                r.OnRegisterWrite += new Register.RegisterWriteDelegate(OnRegisterWrite);
            }

            // Steping Event
            JTAG.JTagLib.Current.OnSingleStep += new JTAG.JTagLib.JTagDelegate(OnSingleStep);

            // Used to force register refresh anytime a debug break have occured
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);

            m_family = core.Node.Family;
        }

        private void OnRegisterWrite(Register sender, RegisterArgs e)
        {
            m_refreshRegisters = true;
        }

        /// <summary>
        /// Single-step events from other cores are ignored; only a step of this core marks the mode
        /// stale.
        /// </summary>
        private void OnSingleStep(object sender, JTAG.JTagArgs e)
        {
            if (e.Core == m_core)
            {
                m_refreshRegisters = true;
            }
        }

        /// <summary>
        /// The state argument is not examined; every debug-ready event forces a re-read.
        /// </summary>
        private void OnDBReadyAssertedAll(DBReadyState state)
        {
            m_refreshRegisters = true; // reset operating state
        }

        /// <summary>
        /// The flag is cleared before reading so a full success leaves it clear. Reading stops at
        /// the first failure, leaving earlier registers updated and later ones at their previous
        /// values, and the flag is set again so the next GetOpMode retries.
        /// </summary>
        private bool RefreshRegisters()
        {
            m_refreshRegisters = false;

            // For each register in the array register
            foreach (Register r in m_registers)
            {
                if (!r.ReadTarget())
                {
                    m_refreshRegisters = true; // We need to refresh next time
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Exception class for page table access
    /// </summary>
    public class PageTableException : ApplicationException
    {
        /// <summary>
        /// Thrown when a descriptor-table address cannot be translated or a descriptor cannot be
        /// read; OpMode's translation methods catch it and return its message.
        /// </summary>
        public PageTableException(String errorMsg) : base(errorMsg) { }
    }
}
