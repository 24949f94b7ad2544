/*
 * Supplies file-type strings for file dialogs and extension checks. Most members follow the
 * Windows Forms FileDialog.Filter layout, a display label and a wildcard pattern separated by a
 * pipe, and several can be joined with further pipes into one filter string. The first two members
 * are bare extensions with no dot or label. As const values they are compiled into each caller, so
 * changes need a rebuild of dependent assemblies.
 */
using System;

namespace LANLETRA.HDT.Functions
{
    /// <summary>
    /// Has no instance state; members are read as FileExtensions.Name.
    /// </summary>
    public class FileExtensions
    {
        /// <summary>
        /// Bare extension without a leading dot. Path.GetExtension returns the dot (".juf"), so
        /// callers comparing against it or building file names must add or strip the dot
        /// themselves.
        /// </summary>
        public const String JTAGFileExt = "juf";
        public const String PerlFileExt = "pl";

        /// <summary>
        /// Both text filters use the same *.txt pattern, so the file name alone cannot show which
        /// one was chosen; only the dialog's selected filter index tells them apart.
        /// </summary>
        public const String TextFile = "Text File (*.txt)|*.txt";
        public const String TabDelimitedTextFile = "Tab-delimited Text File (*.txt)|*.txt";
        public const String Breakpoints = "Breakpoints file (*.bpr)|*.bpr";
        /// <summary>
        /// Three Perl filters share the *.pl pattern and differ only in their labels, matching
        /// PerlFileExt above.
        /// </summary>
        public const String PerlRefresh = "Perl Refresh File (*.pl)|*.pl";
        public const String PerlWriteChanges = "Perl Write Changes File (*.pl)|*.pl";
        public const String PerlWriteAll = "Perl Write All File (*.pl)|*.pl";

        public const String BTHB = "BTHB file (*.bthbr)|*.bthbr";
        public const String BTHBTraceEntry = "BTHB Data Viewer file (*.bthbte)|*.bthbte";
        public const String EventTrigger = "Events Analyzer Data (*.ead)|*.ead";
        /// <summary>
        /// The label contains the non-ASCII ™ sign, as do the two HTTrace filters below, so the
        /// source file's encoding must keep that character.
        /// </summary>
        public const String HTMemoryMap = "HyperTransport™ Memory Map file (*.htmm)|*.htmm";
        public const String IOAccess = "IOAccess file (*.ioa)|*.ioa";
        public const String JTAG = "Jtag file (*.jtag)|*.jtag";
        /// <summary>
        /// The two memory dump filters differ in pattern: .md for a full dump, .bin for the buffer
        /// alone.
        /// </summary>
        public const String MemoryDumpAll = "Memory Dump file - all (*.md)|*.md";
        public const String MemoryDumpBufferOnly = "Memory Dump file - buffer only (*.bin)|*.bin";
        public const String PCIDeviceSearch = "PCI Device Search file (*.pcids)|*.pcids";
        public const String PCIRegisters = "PCI Registers file (*.pcir)|*.pcir";
        public const String HTTRegisters = "HTT Registers file (*.httrs)|*.httrs";
        public const String PCIConfigSpace = "PCI Config Space  file (*.pcics)|*.pcics";
        public const String PerformanceRegister = "Performance Registers file (*.prfr)|*.prfr";
        public const String CPURegister = "CPU Registers file (*.cpur)|*.cpur";
        public const String SSERegisters = "SSE Registers file (*.sser)|*.sser";
        public const String MSRRegisters = "MSRs file (*.msr)|*.msr";
        /// <summary>
        /// GPRs and SBRs save to distinct extensions, .gsr and .sbr.
        /// </summary>
        public const String GPRs = "GPRs file (*.gsr)|*.gsr";
        public const String SBRs = "SBRs file (*.sbr)|*.sbr";
        public const String SegmentRegisters = "Segment Registers file (*.segr)|*.segr";
        public const String LastBranchRegisters = "Last Branch Registers file (*.lbr)|*.lbr";
        public const String TRSMMRegisters = "TR & SMM Registers file (*.trsmmr)|*.trsmmr";
        public const String SVMRegisters = "SVM Registers file (*.svmr)|*.svmr";
        public const String MTRRRegisters = "MTRR Registers file (*.mtrr)|*.mtrr";
        public const String DebugRegisters = "Debug Registers file (*.dbgr)|*.dbgr";
        public const String MCARegisters = "MCA Registers file (*.mcar)|*.mcar";
        public const String EmulationMemRegisters = "Emulation Mem Registers file (*.ememr)|*.ememr";
        public const String FPURegisters = "FPU Registers file (*.fpur)|*.fpur";
        public const String LocalAPICRegisters = "Local APIC Registers file (*.lapicr)|*.lapicr";
        public const String rIP = "rIP file (*.rip)|*.rip";
        public const String GPRCompact = "GPRCompact file (*.gprc)|*.gprc";
        public const String ProgramRegisters = "ProgramRegisters file (*.pgmr)|*.pgmr";
        /// <summary>
        /// Its pattern is *.dctr, the only part that separates it from ProgramRegisters above,
        /// which has the same label text.
        /// </summary>
        public const String DctRegisters = "ProgramRegisters file (*.dctr)|*.dctr";
        public const String IOApicLocator = "IOApic Locator file (*.ioapicl)|*.ioapicl";

        public const String SaveTextReports = "Save Text Reports File (*.str)|*.str";
        public const String HDTLayout = "HDT Layout Files(*.hdtcfg)|*.hdtcfg";
        public const String IOApicRegister = "IO Apic Register File (*.ioapicr)|*.ioapicr";
        public const String HTTraceDefinition = "HyperTransport™ Trace Control File (*.httc)|*.httc";
        public const String HTTraceAnalyzer = "HyperTransport™ Trace Data Viewer File (*.httdv)|*.httdv";

        public const String CacheArray = "Cache Array file (*.ca)|*.ca";
        public const String CacheLineTrans = "Cache Line Trans file (*.clt)|*.clt";
        public const String ICacheDisasm = "ICache Disassembly (*.icd)|*.icd";

        public const String PerfMon = "Performance Counter Monitors (*.pcm)|*.pcm";

        /// <summary>
        /// Matches any file name; it is usually appended last to a joined filter so the specific
        /// types come first.
        /// </summary>
        public const String AllFiles = "All Files(*.*)|*.*";

        public const String BTHBCodeFlow = "BTHB Code Flow file (*.bcf)|*.bcf";

        public const String CustomRegisters = "Customized Registers (*.cus)|*.cus";

        /// <summary>
        /// XmlFile and the entries after it are declared with the string keyword, the same type as
        /// String.
        /// </summary>
        public const string XmlFile = "Xml File (*.xml)|*.xml";

        public const string CustomAction = "Custom Action (*.cusa) | *.cusa";

        public const string Sherlock = "Sherlock Feature (*.she) | *.she";

        public const string VMCBRegisters = "VMCB Registers(*.vmcb) | *.vmcb";
    }
}
