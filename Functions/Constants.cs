/*
 * Gathers fixed values shared across the tool: bit widths, address limits, MSR number ranges, 4
 * KiB page masks, captions for docking pane groups and panes, and the values used to build and
 * decode PCI configuration addresses. The classes hold values only. FeatureNames keeps its pane
 * captions in static fields rather than constants, and PCIDeviceConstants keeps its HTFunctions
 * table in an instance field.
 */
using System;

namespace LANLETRA.HDT.Functions
{
    public sealed class Constants
    {
        /// <summary>
        /// Bit counts of quadword, doubleword, word and byte data.
        /// </summary>
        public const byte QWORD_BITS = 64;
        public const byte DWORD_BITS = 32;
        public const byte WORD_BITS = 16;
        public const byte BYTE_BITS = 8;

        /// <summary>
        /// Inclusive upper limits: the last byte address below 1 MiB (0xFFFFF = 1,048,575) and the
        /// last byte address below 4 GiB.
        /// </summary>
        public const UInt32 ADDR_1M = 0xFFFFF;
        public const UInt32 ADDR_4G = 0xFFFFFFFF;

        public const UInt64 DEADBEEF_64 = 0xdeadbeefdeadbeef;
        public const UInt32 DEADBEEF_32 = 0xdeadbeef;

        /// <summary>
        /// Two adjacent inclusive MSR number ranges of 4096 numbers each; the private range begins
        /// right after the semi-private one ends.
        /// </summary>
        public const UInt32 SEMI_PRIVATE_MSR_LOW = 0xC0011000;
        public const UInt32 SEMI_PRIVATE_MSR_HIGH = 0xC0011FFF;
        
        public const UInt32 PRIVATE_MSR_LOW = 0xC0012000;
        public const UInt32 PRIVATE_MSR_HIGH = 0xC0012FFF;
        
        public const string BugReportURL = "mailto:debug.tools@vendor.example";
        public const string LegalAgreementURL = "HDT_NDA_GR_SLA.rtf";

        /// <summary>
        /// One 4 KiB page is 0x1000 bytes. The masks clear the low 12 bits to give a page's base,
        /// so 0x12345678 &amp; UI_MASK_4KADDR is 0x12345000; UL_MASK_4KADDR does the same for
        /// 64-bit addresses.
        /// </summary>
        public const UInt64 NUM_4KBYTES = 0x1000;
        public const UInt64 UL_MASK_4KADDR = 0xFFFFFFFFFFFFF000;
        public const UInt32 UI_MASK_4KADDR = 0xFFFFF000;

        /// <summary>
        /// Has bits 12 through 51 set and the low 12 bits clear, so the value is itself 4 KiB
        /// aligned.
        /// </summary>
        public const UInt64 LANLETRA64_TBL_BASE_ADDR = 0x000FFFFFFFFFF000UL;

        public const string TempDirectory = "Temp";
    }

    /// <summary>
    /// Captions for docking pane groups and panes. Group names are compile-time constants, copied
    /// into every assembly that uses them. Pane captions are static fields, so they can be changed
    /// at run time and every later reader sees the new value.
    /// </summary>
    public class FeatureNames
    {
        // docking pane groups
        public const string EmptyGroup = ""; // used to denote default docking pane is on its own window and not in any group
        public const string JTAGGroup = "JTAG Command Tools";
        public const string PCIGroup = "PCI Configuration";
        public const string DebugGroup = "Debug Utilities";
        public const string RegisterGroup = "Processor Registers";
        public const string APICGroup = "APIC";
        public const string MemoryGroup = "Memory Debuggers";
        public const string DownloadGroup = "Download Tools";
        public const string BTHBGroup = "BTHB Debuggers";
        public const string HTGroup = "HyperTransport™ Technology";
        /// <summary>
        /// A folder name rather than a group caption, though it is kept with the group names.
        /// </summary>
        public const string CustomFeaturesDir = "CustomFeatures";
        public const string SherlockFeature = "Sherlock Feature";
        public const string BIOSDebugger = "BIOS Debugger";
        public const string SVMGroup = "SVM";
        // new groupings
        public const string VMCBRegisters = "VMCB Registers";
        public const string JTAGRegisters = "JTAG Registers";

        // docking panes
        public static string PCIConfigSpaceForm = "PCI Configuration Space";
        public static string PCIDeviceSearchForm = "PCI Device Search";
        public static string PCIRegistersForm = "PCI Configuration Registers";
        public static string HTTraceRegistersForm = "Registers";
        public static string HTTraceAnalyzerForm = "Data Viewer";
        public static string HTTDefinitionForm = "Control";
        public static string HTMemoryMapForm = "Memory Map";
        public static string BreakpointsForm = "Breakpoints";
        public static string JtagForm = "JTAG";
        public static string ScriptConsoleForm = "Script Console";
        public static string StatusInfoForm = "Status Info";
        public static string EventTriggerForm = "Event Analyzer";
        public static string CPURegistersForm = "CPU Registers";
        public static string PerfRegistersForm = "Performance Registers";
        public static string SSERegistersForm = "SSE Registers";
        public static string MSRRegistersForm = "Model Specific Registers";
        public static string SegmentRegistersForm = "Segment Registers";
        public static string LastBranchRegistersForm = "Last Branch Registers";
        public static string TRSMMRegistersForm = "TR & SMM Registers";
        public static string SVMRegistersForm = "SVM Registers";
        public static string MTRRRegistersForm = "MTRR Registers";
        public static string DebugRegistersForm = "Debug Registers";
        public static string MCARegistersForm = "MCA Registers";
        public static string EmemRegistersForm = "Emulation Memory Registers";
        public static string FPURegistersForm = "FPU Registers";
        public static string ProgramRegistersForm = "Program Registers";
        public static string DctRegistersForm = "Dct Additional Regs";
        public static string LocalAPICRegistersForm = "Local APIC Registers";
        public static string SaveTextReportsForm = "Save Text Reports";
        public static string MemoryDumpForm = "Memory Dump";
        public static string DisassemblyForm = "Disassembly";
        public static string SingleMSR = "Single MSR";
        public static string BTHBControlForm = "BTHB Control";
        public static string AddrTranslatorForm = "DRAM Address Translator";
        public static string TargetMemorySearchForm = "Target Memory Search";
        public static string IOAPICRegistersForm = "IO APIC Registers";
        public static string DCacheLineTransForm = "";
        public static string ICacheLineTransForm = "";
        public static string L2CacheLineTransForm = "";
        public static string ICacheDisassemblyForm = "ICache Disassembly";
        public static string BTHBDataViewerForm = "BTHB Data Viewer";

        public static string CustomRegisters = "Customized Registers";
        public static string CustomAction = "Customized Action";
    }

    /// <summary>
    /// Values for PCI configuration access mechanism 1: an address dword written to port 0xCF8
    /// selects bus, device, function and register, and the data dword is then read or written at
    /// port 0xCFC.
    /// </summary>
    public class PCIDeviceConstants
    {
        /// <summary>
        /// Bit 31 of the address dword must be set for the access to reach configuration space.
        /// </summary>
        public const UInt32 PCI_ENABLE = 0x80000000;
        /// <summary>
        /// All ones is what a read of the vendor/device dword returns when no device answers at
        /// that bus, device and function.
        /// </summary>
        public const UInt32 PCI_NO_DEVICE = 0xFFFFFFFF;

        /// <summary>
        /// Field positions in the address dword: bus in bits 23-16, device in 15-11, function in
        /// 10-8. Example: bus 1, device 2, function 3, register 0x10 gives 0x80000000 | 0x10000 |
        /// 0x1000 | 0x300 | 0x10 = 0x80011310.
        /// </summary>
        public const int PCI_BUS_SHIFT = 16;
        public const int PCI_DEV_SHIFT = 11;
        public const int PCI_FUNC_SHIFT = 8;

        /// <summary>
        /// Each mask covers exactly its field: 0xF800 is five bits for devices 0-31 and 0x700 is
        /// three bits for functions 0-7.
        /// </summary>
        public const UInt32 PCI_BUS_MASK = 0x00ff0000;
        public const UInt32 PCI_DEV_MASK = 0x0000f800;
        public const UInt32 PCI_FUNC_MASK = 0x00000700;
        /// <summary>
        /// Clears bits 7-2, the register field, and keeps every other bit, including the two
        /// lowest.
        /// </summary>
        public const UInt32 PCI_REG_MASK = 0xFFFFFF03;

        /// <summary>
        /// Highest byte offset of the 256-byte configuration space.
        /// </summary>
        public const UInt32 PCI_MAX_OFFSET = 0xff;

        public const UInt32 PCI_ADDR_PORT = 0xCF8;
        public const UInt32 PCI_DATA_PORT = 0xCFC;

        /// <summary>
        /// Inclusive limits matching the field widths: bus 0-255, function 0-7, device 0-31.
        /// </summary>
        public const int MAX_PCI_BUS = 0xff;
        public const int MAX_PCI_FUNC = 0x7;
        public const int MAX_PCI_DEVICE = 0x1f;

        /// <summary>
        /// The header type byte sits at bits 23-16 of the dword at offset 0x0C; bit 7 is the
        /// multi-function flag.
        /// </summary>
        public const int READ_HEADER_SHIFT16 = 16;
        /// <summary>
        /// Keeps bits 6-0 of the header type byte and drops the multi-function flag, so 0x80
        /// becomes 0x00 and 0x81 becomes 0x01.
        /// </summary>
        public const UInt32 READ_HEADER_MASK_7BITS = 0x7F;

        /// <summary>
        /// One value per function, listed in function order 0 to 3. Because this is an instance
        /// field, each PCIDeviceConstants object gets its own array.
        /// </summary>
        public UInt64[] HTFunctions = {
                            0x11001022,  //Function 0
                            0x11011022,  //Function 1
                            0x11021022,  //Function 2
                            0x11031022   //Function 3
                        };
    }
}
