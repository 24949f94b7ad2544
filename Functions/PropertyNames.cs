/*
 * Collects the display texts of option and property entries, grouped by feature: refresh sync,
 * node and core selection, the progress bar, breakpoints, IO access, BTHB tracing and its control
 * bits, and general options. The values are const strings, copied into each caller at compile
 * time. Several members in different groups hold identical text, so any lookup by the text itself
 * cannot tell those members apart.
 */
using System;
using System.Collections.Generic;

namespace LANLETRA.HDT.Functions
{
    /// <summary>
    /// Has no instance state; members are read as PropertyNames.Name.
    /// </summary>
    public class PropertyNames
    {
        /// <summary>
        /// The long refresh-sync labels; SingleStep, HDTOn and HDTOff further down hold the short
        /// forms of the same three events.
        /// </summary>
        public const String RefreshSingleStep = "Refresh sync with Single Step";
        public const String RefreshHDTOn = "Refresh sync with HDT On";
        public const String RefreshHDTOff = "Refresh sync with HDT Off";

        /// <summary>
        /// Node and core labels for opening a feature; SingleStepNode and SingleStepCore below are
        /// the single-step counterparts.
        /// </summary>
        public const String Node = "Open with Node";
        public const String Core = "Open with Core";

        /// <summary>
        /// Threshold and increment settings that go with the progress bar.
        /// </summary>
        public const String ProgressBarUseThreshold = "Progress Bar usage threshold";
        public const String ProgressBarWorkIncrement = "Progress Bar work increment";

        // breakpoints
        public const String DetectCPUReset = "Enter HDT on CPU Reset";
        /// <summary>
        /// Trigger labels: entering HDT on trigger in, pulsing trigger out on DBRdy, and choosing
        /// low polarity for each line.
        /// </summary>
        public const String DetectTriggerIn = "Enter HDT on Trigger In";
        public const String TriggerOutOnDBRdy = "Trigger Out on DBRdy";
        public const String TriggerInPolarityInv = "Trigger In Polarity Low";
        public const String TriggerOutPolarityInv = "Trigger Out Polarity Low";

        // IO Access
        public const String IOAccessNode = "IO Access Node";

        public const String DispL2Cache = "Display L2Cache";

        // BTHB

        public const String INSTR_BREAKPOINT_EXCEPTION = "Instruction Breakpoint, Exceptions";
        /// <summary>
        /// Same text as INTR_NMI_INT_INTO_BOUND_INT3 in the BTHBControl group.
        /// </summary>
        public const String INTR_INT3 = "INTR, NMI, INT, INTO, BOUND, or INT3";
        /// <summary>
        /// Same text as SystemManagementInterrupt below, and DATA_BREAKPOINT matches
        /// DataBreakpoints.
        /// </summary>
        public const String SYSTEM_INTERRUPT = "System Management Interrupt";
        public const String DATA_BREAKPOINT = "Data Breakpoints";

        public const String START_ANOTHER_TRACE = "Start Another Trace Process";
        /// <summary>
        /// Color and enable entries for highlighting taken conditional branches.
        /// </summary>
        public const String COND_BRANCH_TAKEN_COLOR = "Conditional Branch Taken";
        public const String COND_BRANCH_TAKEN_ENABLE = "Enable Conditional Branch Taken Color";

        public const String ShowTSCColumn = "Show TSC Column";


        // BTHBControl
        public const String TraceStart = "Trace Start";
        public const String ConditionalBranchBitmap = "Conditional Branch Bitmap";
        public const String JMP_CALL_RET_SYSCALL_SYSRET = "JMP, CALL, RET, SYSCALL, or SYSRET";
        /// <summary>
        /// Same text as INSTR_BREAKPOINT_EXCEPTION in the BTHB group above.
        /// </summary>
        public const String InstructionBreakpointExceptions = "Instruction Breakpoint, Exceptions";
        public const String INTR_NMI_INT_INTO_BOUND_INT3 = "INTR, NMI, INT, INTO, BOUND, or INT3";
        public const String IRET = "IRET";
        public const String SystemManagementInterrupt = "System Management Interrupt";
        public const String RSM = "RSM";
        public const String RegisterLoad = "Register Load";
        public const String UserSuppliedTraceMessage = "User Supplied Trace Message";
        /// <summary>
        /// The label names bit range 63:00, the full 64-bit counter.
        /// </summary>
        public const String TimeStampCounter = "Time Stamp Counter (63:00)";
        public const String DataBreakpoints = "Data Breakpoints";
        /// <summary>
        /// A label for a reserved bit; code matching on this text will match every entry that uses
        /// it.
        /// </summary>
        public const String Reserved = "Reserved";
        public const String WriteAllUponReset = "Write All Upon Reset";
        public const String PollingDBReady = "Polling DBRdy";
        public const String PollingDelay = "Polling Delay";

        // Options
        public const String ResetBeforeRefresh = "Reset Before Refresh";
        /// <summary>
        /// The member is named ResetAfterWrite but its text reads "Refresh After Write"; code
        /// matching on the text must use that wording.
        /// </summary>
        public const String ResetAfterWrite = "Refresh After Write";
        public const String AutoTrack_rIP = "Auto Track rIP";
        public const String StepOverExitCommand = "Step Over/Run Cursor Exit Command";
        public const String ShowPhysicalAddr = "Always Show Physical Address";

        public const String AppendToList = "Append To List";
        public const String ToolBarFeatureName = "Tool Bar Buttons";

        /// <summary>
        /// These labels state the bit and the value the option sets: LBR to 1, BPS to 0, and TF to
        /// 1 below.
        /// </summary>
        public const String SetLBR = "Set LBR=1";

        public const String SetBPS = "Set BPS=0";

        public const String DisableBIST = "Disable BIST";

        public const String PollDBReady = "Poll DBReady";

        public const String SingleStepNode = "Single Step Node";
        public const String SingleStepCore = "Single Step Core";


        public const String SetTF = "Set TF=1";


        /// <summary>
        /// Enter and exit labels for start both read "on Start", told apart only by their first
        /// word.
        /// </summary>
        public const String EnterDBRdyOnGo = "Enter HDT on Start";

        public const String ExitDBRdyOnGo = "Exit HDT on Start";

        public const String ResetTraceControl = "Reset Trace Control before writing";

        /// <summary>
        /// Short event names, without spaces, for the three refresh-sync cases above.
        /// </summary>
        public const String SingleStep = "SingleStep";
        public const String HDTOn = "HDTOn";
        public const String HDTOff = "HDTOff";

        public const String SetPtrToBase = "Set Pointer To Base";

        public const String UseTcbMode = "Default to TCB Mode";

        public const String HbUnit = "HBUnit Default";

        public const String MctUnit = "MctUnit Default";

        public const String NcldtPorts = "NcldtPorts Default";

        public const String WraparoundBuffer = "Wraparound Buffer";

        public const String SaveBinOnDump = "Save bin file on Dump";

        public const String BookmarkColor = "Bookmark Color";

        /// <summary>
        /// The label names three actions that the bypass bits go with: write changes, write all and
        /// start trace.
        /// </summary>
        public const String WriteBypassBits = "Set bypass bits on WrChgs/All and StartTrace";

        public const String StopTraceRefresh = "Stop Trace on Refresh";

        public const String InitTraceMode = "Init TraceMode from Buffer";

        public const String RefreshOnStartup = "Refresh on startup";

        /// <summary>
        /// Start address and size of the trace buffer, set as a pair.
        /// </summary>
        public const String TraceBufferStartAddr = "Trace Buffer Start Address";
        public const String TraceBufferSize = "Trace Buffer Size";
    }
}
