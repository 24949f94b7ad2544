/*
 * Holds the fixed display strings and numeric limits used by the events-trigger feature. They
 * cover If operands, right-hand data operands, Then actions and exit preconditions. ETController
 * fills its selection lists with the same texts and tests selections with plain string equality,
 * so each value must match those list entries character for character. NUM_COUNTERS sets the index
 * range its counter methods accept.
 */
using System;

namespace LANLETRA.HDT.Features.EventsTrigger
{
    /// <summary>
    /// General limits and labels shared by the feature; NUM_COUNTERS is the one that bounds counter
    /// indices in ETController.
    /// </summary>
    public class ETConstants
    {
        public const string HEX_MASK = "HHHHHHHHHHHHHHHH";
        public const string STR_IF = "If";
        public const string STR_ELSEIF = "Else If";
        public const string STR_THEN = "Then";
        public const string FILE_EXT = ".ead";
        /// <summary>
        /// ETController spells the same "Auto" text literally when it appends the automatic node
        /// and core choice to its lists.
        /// </summary>
        public const string AUTO = "Auto";
        public const int IOPORT_SIZE_IN_BITS = 16;
        /// <summary>
        /// Counter indices 0 to 3 are valid in ETController; its CounterList shows them one-based,
        /// as "1" to "4".
        /// </summary>
        public const int NUM_COUNTERS = 4;
    }

    /// <summary>
    /// Names for the left operand of an If condition; GetOperandValue compares its item argument
    /// against these values.
    /// </summary>
    public class IfLeftItemStrs
    {
        public const string GPR = "GPR";
        public const string SRB = "SRB";
        public const string MSR = "MSR";
        public const string MEMORY = "Memory";
        public const string IO_BYTE = "I/O (Byte)";
        public const string IO_WORD = "I/O (Word)";
        public const string IO_DWORD = "I/O (DWord)";
        public const string COUNTER = "Counter";
        public const string TRUE = "TRUE";
        public const string FALSE = "FALSE";
        public const string BP_STATUS = "Breakpoint Status";
        public const string DBRDY_HIGH = "DBRdy high";
        public const string OP_MODE = "Operating Mode";
        public const string PCI_REGS = "PCI Register";
        public const string PCI_SPACE = "PCI Space";
    }

    /// <summary>
    /// Right-operand names; apart from CONSTANT, every value equals its IfLeftItemStrs counterpart,
    /// which lets GetOperandValue test either operand against IfLeftItemStrs alone.
    /// </summary>
    public class DataItemStrs
    {
        public const string GPR = "GPR";
        public const string SRB = "SRB";
        public const string MSR = "MSR";
        public const string MEMORY = "Memory";
        public const string IO_BYTE = "I/O (Byte)";
        public const string IO_WORD = "I/O (Word)";
        public const string IO_DWORD = "I/O (DWord)";
        public const string COUNTER = "Counter";
        public const string CONSTANT = "Constant";
        public const string PCI_REGS = "PCI Register";
        public const string PCI_SPACE = "PCI Space";
    }

    /// <summary>
    /// Then-action labels; ETController offers PULSE_TRIGGER_OUT, STOP_HTTRACE and the setup
    /// entries only when device type, processor family or access privilege allow them.
    /// </summary>
    public class ThenActionStrs
    {
        public const string DECREMENT_COUNTER = "Decrement Counter";
        public const string DO_NOTHING = "Do Nothing";
        public const string ENTER_HDT = "Enter HDT for All";
        public const string EXIT_HDT = "Exit HDT for All";
        public const string EXIT_RES = "Exit Resume for All";
        public const string EXIT_RIP = "Exit RIP for All";
        public const string GO_TO_STATE = "Go to State";
        public const string INCREMENT_COUNTER = "Increment Counter";
        public const string RESET_COUNTER = "Reset Counter";
        public const string RUN_PERL_FILE = "Run Perl File";
        public const string SINGLE_STEP = "Single Step";
        public const string SKIP_CUR_INSTR = "Skip Current Instruction";
        public const string REPLACE_CUR_INSTR_NOP = "Replace Current Instruction with NOPs";
        public const string STOP = "Stop";
        public const string WRITE_FILE = "Write to File";
        public const string WRITE_GPR = "Write to GPR";
        public const string WRITE_SRB = "Write to SRB";
        public const string WRITE_MSR = "Write to MSR";
        public const string WRITE_IO_BYTE = "Write to I/O (Byte)";
        public const string WRITE_IO_WORD = "Write to I/O (Word)";
        public const string WRITE_IO_DWORD = "Write to I/O (DWord)";
        public const string WRITE_MEM = "Write to Memory";
        public const string DEBUG_REG_SETUP = "Run Debug Registers Setup";
        public const string BTHB_SETUP = "Run BTHB Control Setup";
        public const string BP_SETUP = "Run Breakpoint Setup";
        public const string HTT_REGISTERS_SETUP = "Run HT Trace Registers Setup";
        public const string HTT_CONTROL_SETUP = "Run HT Trace Control Setup";
        public const string STOP_HTTRACE = "Stop HT Trace";
        public const string PULSE_TRIGGER_OUT = "Pulse Trigger Out";

    }

    /// <summary>
    /// SetExitPreCondition maps LBR_1 and BPS_0 to JTagOperation flags; EMPTY sets no flag.
    /// </summary>
    public class ExitHDTPreCond
    {
        public const string EMPTY = "Empty";
        public const string LBR_1 = "LBR=1";
        public const string BPS_0 = "BPS=0";
    }
}
