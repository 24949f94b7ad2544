namespace LANLETRA.HDT.Features.CacheArrayFeature
{
    /// <summary>
    /// Data cache array
    /// </summary>
    public class DCacheDataController : CacheArrayController
    {
        /// <summary>
        /// Each controller here wraps one array id; the id must match the value used in the line
        /// controllers' id lists.
        /// </summary>
        public DCacheDataController() : base(4) { }
    }

    /// <summary>
    /// TAG cache array (way A)
    /// </summary>
    public class DCacheTagAController : CacheArrayController
    {
        public DCacheTagAController() : base(1) { }
    }

    /// <summary>
    /// TAG cache array (way B)
    /// </summary>
    public class DCacheTagBController : CacheArrayController
    {
        public DCacheTagBController() : base(2) { }
    }

    /// <summary>
    /// TAG cache array (combined ways A & B, LANLETRA internal use only)
    /// </summary>
    public class DCacheTagCController : CacheArrayController
    {
        /// <summary>
        /// Id 3 is the one the data cache line controller shows as the tag view.
        /// </summary>
        public DCacheTagCController() : base(3) { }
    }

    /// <summary>
    /// External modifying cache (LANLETRA internal use only)
    /// </summary>
    public class DCacheEMAController : CacheArrayController
    {
        public DCacheEMAController() : base(5) { }
    }

    /// <summary>
    /// DCache L1 I-TLB part A (LANLETRA internal use only)
    /// </summary>
    public class DCacheL1TLBAController : CacheArrayController
    {
        public DCacheL1TLBAController() : base(7) { }
    }

    /// <summary>
    /// K7 subset of DCache L1 I-TLB part A (LANLETRA internal use only)
    /// </summary>
    public class DCacheL1TLBAControllerK7 : CacheArrayController
    {
        /// <summary>
        /// Ids 6 and 7 must stay in step with the family check in DCLTController.
        /// </summary>
        public DCacheL1TLBAControllerK7() : base(6) { }
    }

    /// <summary>
    /// Combined DCache L1 I-TLB part B (LANLETRA internal use only)
    /// </summary>
    public class DCacheL1TLBBController : CacheArrayController
    {
        public DCacheL1TLBBController() : base(9) { }
    }

    /// <summary>
    /// K7 subset of DCache L1 I-TLB part B (LANLETRA internal use only)
    /// </summary>
    public class DCacheL1TLBBControllerK7 : CacheArrayController
    {
        public DCacheL1TLBBControllerK7() : base(8) { }
    }

    /// <summary>
    /// K7 linear address portion of DCache L1 I-TLB (LANLETRA internal use only)
    /// </summary>
    public class DCacheL1TLBLinearControllerK7 : CacheArrayController
    {
        public DCacheL1TLBLinearControllerK7() : base(10) { }
    }

    /// <summary>
    /// DCache L2 I-TLB (LANLETRA internal use only)
    /// </summary>
    public class DCacheL2TLBController : CacheArrayController
    {
        public DCacheL2TLBController() : base(11) { }
    }

    /// <summary>
    /// K7 physical address portion of DCache L2 I-TLB (LANLETRA internal use only)
    /// </summary>
    public class DCacheL2TLBPhysControllerK7 : CacheArrayController
    {
        public DCacheL2TLBPhysControllerK7() : base(12) { }
    }

    /// <summary>
    /// K7 linear address portion of DCache L2 I-TLB (LANLETRA internal use only)
    /// </summary>
    public class DCacheL2TLBLinearControllerK7 : CacheArrayController
    {
        public DCacheL2TLBLinearControllerK7() : base(13) { }
    }

    /// <summary>
    /// DCache least recently used table (LANLETRA internal use only)
    /// </summary>
    public class DCacheLRUController : CacheArrayController
    {
        public DCacheLRUController() : base(14) { }
    }

    /// <summary>
    /// Instruction cache array (TAG way A)
    /// </summary>
    public class ICacheTagAController : CacheArrayController
    {
        public ICacheTagAController() : base(15) { }
    }

    /// <summary>
    /// Instruction cache array (TAG way C)
    /// </summary>
    public class ICacheTagCController : CacheArrayController
    {
        public ICacheTagCController() : base(16) { }
    }

    /// <summary>
    /// Instruction cache data array
    /// </summary>
    public class ICacheDataController : CacheArrayController
    {
        public ICacheDataController() : base(17) { }
    }

    /// <summary>
    /// Instruction cache predecode array
    /// </summary>
    public class ICachePredecodeController : CacheArrayController
    {
        public ICachePredecodeController() : base(18) { }
    }

    /// <summary>
    /// ICache L1 I-TLB (combined physical & linear address, LANLETRA internal use only)
    /// </summary>
    public class ICacheL1TLBController : CacheArrayController
    {
        /// <summary>
        /// Id 21 is the one the instruction cache line controller adds only above family 7.
        /// </summary>
        public ICacheL1TLBController() : base(21) { }
    }

    /// <summary>
    /// K7 linear address portion of ICache L1 I-TLB (LANLETRA internal use only)
    /// </summary>
    public class ICacheL1TLBLinearControllerK7 : CacheArrayController
    {
        public ICacheL1TLBLinearControllerK7() : base(19) { }
    }

    /// <summary>
    /// K7 physical address portion of ICache L1 I-TLB (LANLETRA internal use only)
    /// </summary>
    public class ICacheL1TLBPhysControllerK7 : CacheArrayController
    {
        public ICacheL1TLBPhysControllerK7() : base(20) { }
    }

    /// <summary>
    /// ICache L2 I-TLB (combined physical & linear address, LANLETRA internal use only)
    /// </summary>
    public class ICacheL2TLBController : CacheArrayController
    {
        public ICacheL2TLBController() : base(24) { }
    }

    /// <summary>
    /// K7 linear address portion of ICache L2 I-TLB (LANLETRA internal use only)
    /// </summary>
    public class ICacheL2TLBLinearControllerK7 : CacheArrayController
    {
        public ICacheL2TLBLinearControllerK7() : base(22) { }
    }

    /// <summary>
    /// K7 physical address portion of ICache L2 I-TLB (LANLETRA internal use only)
    /// </summary>
    public class ICacheL2TLBPhysControllerK7 : CacheArrayController
    {
        public ICacheL2TLBPhysControllerK7() : base(23) { }
    }

    /// <summary>
    /// ICache least recently used table (LANLETRA internal use only)
    /// </summary>
    public class ICacheLRUController : CacheArrayController
    {
        public ICacheLRUController() : base(25) { }
    }

    /// <summary>
    /// Instruction branch selector array (LANLETRA internal use only)
    /// </summary>
    public class ICacheBranchSelectorController : CacheArrayController
    {
        /// <summary>
        /// Id 26 is also read by ICLTController.
        /// </summary>
        public ICacheBranchSelectorController() : base(26) { }
    }

    /// <summary>
    /// Instruction bimodal branch predictor counter (LANLETRA internal use only)
    /// </summary>
    public class ICacheBimodalCounterController : CacheArrayController
    {
        public ICacheBimodalCounterController() : base(27) { }
    }

    /// <summary>
    /// Instruction branch target array (LANLETRA internal use only)
    /// </summary>
    public class ICacheBranchTargetController : CacheArrayController
    {
        public ICacheBranchTargetController() : base(28) { }
    }

    /// <summary>
    /// K7 subset of the former (LANLETRA internal use only)
    /// </summary>
    public class ICacheBranchTarget2ControllerK7 : CacheArrayController
    {
        public ICacheBranchTarget2ControllerK7() : base(29) { }
    }

    /// <summary>
    /// L2 cache tags array
    /// </summary>
    public class L2CacheTagController : CacheArrayController
    {
        public L2CacheTagController() : base(30) { }
    }

    /// <summary>
    /// L2 cache data array
    /// </summary>
    public class L2CacheDataController : CacheArrayController
    {
        /// <summary>
        /// Id 31 is the data array of the second level controller and disables linear addressing
        /// there.
        /// </summary>
        public L2CacheDataController() : base(31) { }
    }

    /// <summary>
    /// L2 Data ECC Scrub control
    /// </summary>
    public class L2CacheECCScrubController : CacheArrayController
    {
        public L2CacheECCScrubController() : base(32) { }
    }

    /// <summary>
    /// Page descriptor cache (PDC) array
    /// </summary>
    public class PDCArrayController : CacheArrayController
    {
        public PDCArrayController() : base(33) { }
    }

    /// <summary>
    /// Page descriptor cache (PDC) least recently used (LRU) array (LANLETRA internal use only)
    /// </summary>
    public class PDCLRUController : CacheArrayController
    {
        public PDCLRUController() : base(34) { }
    }

    /// <summary>
    /// Cache/TLB flush filter array
    /// </summary>
    public class FlushFilterController : CacheArrayController
    {
        public FlushFilterController() : base(35) { }
    }
}
