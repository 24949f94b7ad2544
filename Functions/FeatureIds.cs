/*
 * Holds one string key per debugger feature: cache and TLB arrays, register views, trace, memory,
 * PCI, IO and tool windows. Each key is written in the 8-4-4-4-12 hexadecimal layout of a GUID,
 * with upper- and lower-case letters mixed. The members are const, so the C# compiler copies each
 * value into every assembly that reads it, and changing a value means rebuilding those callers
 * too. Nothing in the class checks that the values are distinct, so a new id has to be compared
 * against the existing ones by hand.
 */
using System;

namespace LANLETRA.HDT.Functions
{
    /// <summary>
    /// Has no instance state; callers read the ids as FeatureIds.Name without creating an object.
    /// </summary>
    public class FeatureIds
    {
        /// <summary>
        /// Disassembly feature id
        /// </summary>
        public const String Disassembly = "F0B880F5-9784-402c-8EBA-195C7CC4F87A";
        /// <summary>
        /// PCIConfigRegisters feature id
        /// </summary>
        public const String PCIConfigRegisters = "98AF39AB-FAED-4c0f-B9DD-5AD3274A096E";
        /// <summary>
        /// DCacheDataArray feature id
        /// </summary>
        public const String DCacheDataArray = "3C8E56E6-2DD0-46f7-BBDF-327C8758BCCD";
        /// <summary>
        /// DCacehDataArrayDetailed feature id
        /// </summary>
        public const String DCacehDataArrayDetailed = "AB8A380C-C0CD-4c64-A03C-2878B2DF6C22";
        /// <summary>
        /// DCacheTagAArray feature id
        /// </summary>
        public const String DCacheTagAArray = "679E0587-6C0C-4791-A703-FC6B6E66B47B";
        /// <summary>
        /// DCacheTagBArray feature id
        /// </summary>
        public const String DCacheTagBArray = "5CEFB823-426F-4abf-AF57-F82E391E982D";
        /// <summary>
        /// DCacheTagCArray feature id
        /// </summary>
        public const String DCacheTagCArray = "5870FF0F-B214-4a60-B8E3-AB44BA47D54E";
        /// <summary>
        /// DCacheEMAArray feature id
        /// </summary>
        public const String DCacheEMAArray = "CEFE6610-B95D-41c6-B1FF-01D4DF2EFBA0";
        /// <summary>
        /// DCacheL1TLBAArray feature id
        /// </summary>
        public const String DCacheL1TLBAArray = "F31E7576-9885-498e-B3E4-765FF3E64F3C";
        /// <summary>
        /// DCacheL1TLBPhysicalAArray feature id
        /// </summary>
        public const String DCacheL1TLBPhysicalAArray = "295F7754-6A03-4a1d-A2F7-3F31E22D18FA";
        /// <summary>
        /// DCacheL1TLBBArray feature id
        /// </summary>
        public const String DCacheL1TLBBArray = "07DA1C51-14C2-4183-82C3-6886E4D87A00";
        /// <summary>
        /// DCacheL1TLBPhysicalBArray feature id
        /// </summary>
        public const String DCacheL1TLBPhysicalBArray = "D011504F-093B-4cde-A9B3-19E7BF91F353";
        /// <summary>
        /// DCacheL1TLBLinearArray feature id
        /// </summary>
        public const String DCacheL1TLBLinearArray = "7A091117-7BCB-479d-BBBC-655D8A93144D";
        /// <summary>
        /// DCacheL2TLBArray feature id
        /// </summary>
        public const String DCacheL2TLBArray = "340F7560-0017-460f-BEAF-8A362F99EEAF";
        /// <summary>
        /// DCacheL2TLBPhysicalArray feature id
        /// </summary>
        public const String DCacheL2TLBPhysicalArray = "86488437-B3FF-4469-9D75-CCCCB59C37FE";
        /// <summary>
        /// DCacheL2TLBLinearArray feature id
        /// </summary>
        public const String DCacheL2TLBLinearArray = "FA0701C0-2085-458d-9386-11290D00B15C";
        /// <summary>
        /// DCacheLRUArray feature id
        /// </summary>
        public const String DCacheLRUArray = "8A41DC5F-FFA4-4b93-89E3-3E7B4ABD0C3B";
        /// <summary>
        /// ICacheDataArray feature id
        /// </summary>
        public const String ICacheDataArray = "C820CB71-9742-4ce6-B276-5DB0544469E5";
        /// <summary>
        /// ICacheDataArrayDetailed feature id
        /// </summary>
        public const String ICacheDataArrayDetailed = "78FF996B-D1D1-4c44-89F1-FACF4408D055";
        /// <summary>
        /// ICacheTagAArray feature id
        /// </summary>
        public const String ICacheTagAArray = "4A81281A-D796-436d-A666-2AC2071CC4E3";
        /// <summary>
        /// ICacheTagCArray feature id
        /// </summary>
        public const String ICacheTagCArray = "7E9C0281-598C-4a2a-982C-1160E2662083";
        /// <summary>
        /// Like the entries above, this value mixes upper- and lower-case hex letters ("4322"
        /// beside "EA"). A case-sensitive comparison with a copy written in another case will not
        /// match, so reuse the text exactly as written.
        /// </summary>
        public const String ICachePredecodeArray = "A9FCEBF0-E047-4322-80EA-46600E24EE2A";
        /// <summary>
        ///  ICacheL1TLBArray feature  id
        /// </summary>
        public const String ICacheL1TLBArray = "B1164FF8-E888-4249-9500-724D54E82327";
        /// <summary>
        /// Linear and physical variants of the instruction-cache L1 TLB, kept as separate keys
        /// beside the combined ICacheL1TLBArray above.
        /// </summary>
        public const String ICacheL1TLBLinearArray = "1D0CD3EF-3AA6-44c6-ABF7-569204672549";
        public const String ICacheL1TLBPhysicalArray = "58FC9E0C-4914-4d9b-B16B-605CDBB19B81";

        /// <summary>
        /// Instruction-cache L2 TLB and LRU ids, following the same combined, linear and physical
        /// split as the L1 TLB group.
        /// </summary>
        public const String ICacheL2TLBArray = "8CAF8723-8FD8-4d57-B1DA-6841AD021715";
        public const String ICacheL2TLBLinearArray = "D27721D8-FA9C-4010-9713-931D03680EC9";
        public const String ICacheL2TLBPhysicalArray = "FC208632-8046-4c8c-B5B3-18755CE32FC5";
        public const String ICacheLRUArray = "3DD0C299-11B2-4615-A3B9-A23C5E8026F9";
        /// <summary>
        /// Branch-prediction arrays kept with the instruction cache: selector, bimodal counter, and
        /// two branch-target arrays with separate ids.
        /// </summary>
        public const String ICacheBranchSelectorArray = "38E6030D-FFC6-4337-AFB7-F31617D6D75A";
        public const String ICacheBimodalCounterArray = "4ABE0940-EDA9-4bc0-BDF2-66BC0D73AC5E";
        public const String ICacheBranchTargetArray = "0058C456-D657-4f80-9D06-639E0BE9AA00";
        public const String ICacheBranchTarget2Array = "9884F893-F6D7-429c-9D5F-4F7C7FDB7AB3";
        /// <summary>
        /// Unified L2 cache ids: tag, data, detailed data and the ECC scrub register, mirroring the
        /// data and detailed-data pairs of the DCache and ICache groups.
        /// </summary>
        public const String L2CacheTagArray = "BF503F45-20DD-455d-9041-A261E3C62882";
        public const String L2CacheDataArray = "D2B48CEA-5E69-422b-AA6C-E262A7268B50";
        public const String L2CacheDataArrayDetailed = "BAE5DF18-3058-4231-81F2-EDA0E3D9D934";
        public const String L2CacheECCScrubRegister = "B9C2886A-CAA5-426e-A1C8-F7F1772A22DF";
        /// <summary>
        /// Shares its member name with FileExtensions.BTHBTraceEntry, but the two are unrelated
        /// constants in different classes; this one is a feature key, that one a file filter.
        /// </summary>
        public const String BTHBTraceEntry = "74CE10E9-33EF-42cd-A828-5DD73888444F";
        public const String HyperTransportMemoryMap = "CEF149FF-238D-4afb-9CAB-51E52CA4AEE5";
        public const String HTTraceDefinition = "68C9AAA2-3BF1-42b4-97CF-0C33C34079FD";
        public const String BinaryFileDownload = "90CADAC7-1E5C-41cf-A7E9-E6AB9EDF7AD1";
        public const String PCIDeviceSearch = "1C4C08F9-C2DA-4e35-833A-451E4E4F43EB";
        public const String Breakpoints = "A72C4091-1A96-476b-8224-EC2259B47E5D";
        /// <summary>
        /// From here on the constants are declared with the string keyword instead of String; both
        /// name the same System.String type.
        /// </summary>
        public const string SingleMSR = "AC0F5E32-94C4-44a6-93F2-89E3385DBCAA";
        public const string MemoryDump = "C3DC5065-8F4B-4ddf-8F06-5DEB382872C3";
        public const string BTHBControl = "B3AB5E29-DBD9-4258-9945-801C20D2CD02";
        public const string EventAnalyzer = "336768CC-A30A-40d0-B87F-002FE108BD8B";
        public const string SaveTextReports = "EED4E5A5-97AC-4a22-962D-3F7A757F467F";
        public const string ScriptConsole = "D47C8988-D409-4078-B89D-C303F5AB6EC7";
        // for hdt console command
        public const string CPURegisters = "F5C3AC8A-8ADF-4a7b-80D7-161ECD7EE80B";
        public const string PerformanceRegisters = "39CA30CD-2C41-425c-A41B-9863300D1D21";
        public const string SSERegisters = "FD7E9096-611F-436e-B088-A45404B9401D";
        public const string ModelSpecificRegisters = "AF7DCAF3-DB20-4c8b-887A-E133D10058B0";
        public const string SegmentRegisters = "70255443-7EC3-432d-BE89-1C8560E9A461";
        public const string LastBranchRegisters = "82D5FF71-685B-45ae-A0DD-2A8272997B36";
        /// <summary>
        /// Matches LastBranchRegisters except for its last two characters, so any code that
        /// compares or stores only part of an id would treat the two as the same feature.
        /// </summary>
        public const string DctRegisters = "82D5FF71-685B-45ae-A0DD-2A8272997B42";
        public const string TRSMMRegisters = "BA8C556E-0D07-432a-A968-71D608F95A6D";
        public const string SVMRegisters = "49ABCEEB-DF07-4cfe-9E87-77949E5044CE";
        public const string MTRRRegisters = "CF73A70E-09ED-411b-AD83-6FD5BCDC6AAE";
        public const string DebugRegisters = "85F7CFA1-488C-4c52-8A85-602DCCFC4971";
        public const string MCARegisters = "D6B0F482-CB5F-44e7-B8F5-3FD866492FCE";
        public const string EmulationMemoryRegisters = "AC63EA7D-75C0-49e1-B5E8-38305A426CBE";
        public const string FPURegisters = "F69DB08E-5E71-49b4-8078-CAE05AAED660";
        public const string LocalAPICRegisters = "81BF557E-F7FB-4a32-884F-CBBBF6F7D028";
        public const string IOAPICRegisters = "0E824AEE-A0EE-4130-940B-24AFCCCA8616";
        /// <summary>
        /// Last of the register-view ids that the console command section groups together.
        /// </summary>
        public const string DRAMAddressTranslator = "7336AB07-F66D-4ec2-AC08-534BF6EE8706";
        // for hdt/PCI command
        public const string PCIConfigurationSpace = "3A2BB05F-A116-4f57-A368-A095B6714557";
        // for hdt/JTAG
        public const string GenericJTAGInstructions = "BCB583A4-AF83-4f95-9BA7-6DD7876393C7";
        // for hdt/IO
        public const string IOAccess = "52D3BF4C-7164-4d01-958C-21EFAA5A575C";
        /// <summary>
        /// Grouped under the IO section with IOAccess, though it carries its own key.
        /// </summary>
        public const string IOAPICLocator = "B2ECE1FF-C43B-495d-AABA-B18FD11638D8";
        //for memory dump
        public const string TargetMemorySearch = "E4905C4A-6378-4a47-AB73-FFE995564F8E";
        /// <summary>
        /// Differs from TargetMemorySearch on the line above only in its final character, so the
        /// full string must be compared.
        /// </summary>
        public const string ICacheDisassembly = "E4905C4A-6378-4a47-AB73-FFE995564F8F";
        //for cache diagnotics
        public const string CacheDiagnosticLoader = "2D0388A3-5796-4281-AF07-E9D99793E6CD";
        // added for HT trace
        public const string HTTraceRegisters = "93A38FE5-0040-44ec-96D9-53CC92CD644E";
        /// <summary>
        /// Paired with HTTraceRegisters as the second HyperTransport trace key; HTTraceDefinition
        /// above is a third.
        /// </summary>
        public const string HTTraceAnalyzer = "273E6DD9-0C14-4dc3-B051-BB86DAA3F04E";
        // added for program registers
        public const string ProgramRegisters = "5021DA36-B010-47c6-B77A-8EFAC88F83BC";

        /// <summary>
        /// The four cache-line translator ids share their first 24 characters with one another and
        /// with TargetMemorySearch and ICacheDisassembly. They are told apart only by the last
        /// group, where DCache and ICache differ by just two letters.
        /// </summary>
        public const string DCacheLineTranslator = "E4905C4A-6378-4a47-AB73-DDE995564F9F";
        public const string ICacheLineTranslator = "E4905C4A-6378-4a47-AB73-FFE995564F9F";
        public const string L2CacheLineTranslator = "E4905C4A-6378-4a47-AB73-LLE995564F9F";
        public const string AllCacheLineTranslator = "E4905C4A-6378-4a47-AB73-AAE995564F9F";

        /// <summary>
        /// Key for the performance-counter monitor feature, whose saved files use
        /// FileExtensions.PerfMon.
        /// </summary>
        public const string PerfMonEvents = "C52E6E38-8619-4dc2-A552-8E0F64591678";

        /// <summary>
        /// Custom register and custom action keys, matched by the CustomRegisters and CustomAction
        /// filters in FileExtensions.
        /// </summary>
        public const string CustomRegisters = "F7B9E2E3-6565-438c-8FE8-40ED1318796A";
        public const string CustomAction = "C31E2745-810F-4d10-B886-DD473FAAFE11";
        /// <summary>
        /// PDC array and LRU ids are kept apart from the DCache, ICache and L2 groups above.
        /// </summary>
        public const string PDCArray = "17752FAC-DD68-4b1e-B92A-8E5203584056";
        public const string PDCLRU = "55C91E46-79B6-44d9-8E71-72F42253B1A3";
        public const string FlushFilter = "B88D0055-7CA3-474b-89E1-EF383247945C";

        /// <summary>
        /// Keys for two standalone tools, the Sherlock feature and the BIOS debugger.
        /// </summary>
        public const string SherlockFeature = "FC4548D9-D18D-4892-9F48-29DA2ED2ECDD";
        public const string BIOSDebugger = "371B7716-24F0-4675-ABAE-0F9C53474653";

        /// <summary>
        /// VMCB register view and BTHB code-flow keys; both have matching file filters in
        /// FileExtensions.
        /// </summary>
        public const string VMCBRegister = "B5E9DA17-F859-4892-9B9F-CCEBD3BCF21E";
        public const string BTHBCodeFlow = "BC7F39FA-E033-44a4-AC91-7B795C4E9229";

        /// <summary>
        /// JTAG register key, separate from GenericJTAGInstructions in the hdt/JTAG section.
        /// </summary>
        public const string JTAGRegisters = "AEEF2526-A7DA-4288-9B44-96038D48F267";
    }
}
