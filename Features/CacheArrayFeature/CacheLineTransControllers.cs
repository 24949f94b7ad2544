using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
    /// <summary>
    /// Data cache controller
    /// </summary>
    public class DCLTController : CacheLineTransController
    {
        /// <summary>
        /// Displays:
        /// - Data array TAG way A
        /// - Data array TAG (combined ways)
        /// - Data array
        /// - Data L1 TLB
        /// </summary>
        public DCLTController()
            : base()
        {
            System.Collections.ArrayList cacheIds = new System.Collections.ArrayList();

            cacheIds.Add(1); // DCacheTagA
            cacheIds.Add(3); // DCacheTagC
            cacheIds.Add(4); // DCacheData
            // Families above 7 use the full L1 TLB array 7; others use the K7 subset, id 6.
            if (Platform.Current[0].Family > 7)
                cacheIds.Add(7); // DCache L1 TLB part A
            else
                cacheIds.Add(6); // K7 subset of DCache L1 TLB part A
                                                    
            // Order matters: positions in this list are the array positions used for data and
            // display.
            InitializeController(cacheIds);
        }
    }

    /// <summary>
    /// Instruction cache controller
    /// </summary>
    public class ICLTController : CacheLineTransController
    {
        /// <summary>
        /// Displays:
        /// - Instruction TAG way A
        /// - Instruction TAG way C
        /// - Instruction data array
        /// - Instruction predecode array
        /// - Instruction branch selector array
        /// - Instruction L1 TLB (not K7)
        /// </summary>
        public ICLTController()
            : base()
        {
            System.Collections.ArrayList cacheIds = new System.Collections.ArrayList();

            cacheIds.Add(15); // ICacheTagA
            cacheIds.Add(16); // ICacheTagC
            cacheIds.Add(17); // ICacheData
            cacheIds.Add(18); // ICachePredecode
            cacheIds.Add(26); // ICacheBranchSelector
            // The L1 TLB array is added only above family 7, so this list has five or six entries.
            if (Platform.Current[0].Family > 7) // not K7
                cacheIds.Add(21); // ICache L1 TLB

            InitializeController(cacheIds);
        }
    }

    /// <summary>
    /// Second level cache controller; id 31 makes UseLinearAddress return false.
    /// </summary>
    public class L2CLTController : CacheLineTransController
    {
        /// <summary>
        /// Displays:
        /// - L2 cache TAG
        /// - L2 cache data
        /// </summary>
        public L2CLTController()
            : base()
        {
            System.Collections.ArrayList cacheIds = new System.Collections.ArrayList();

            cacheIds.Add(30); // L2CacheTAG
            cacheIds.Add(31); // L2CacheData

            InitializeController(cacheIds);
        }
    }
}
