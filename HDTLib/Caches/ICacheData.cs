using LANLETRA.HDT.Functions.CacheArrays;

namespace LANLETRA.HDT.HDTLib.Caches{

	/// <summary>
	/// Writes a block of data into the L1 instruction cache of a node and core, one 64-byte line
	/// at a time: the data banks into array 17 (ICacheData) and the tag into array 15
	/// (ICacheTagA), the pair the ICache disassembly looks a line up in. The lines are written
	/// as DCacheData writes its own.
	/// </summary>
	public class ICacheData{

		/// <summary>
		/// Writes the data as valid lines; bestfit picks for each line the way that already holds
		/// it or a free one, otherwise ways follow the address.
		/// </summary>
		public static int WriteBlockExtra(byte[] data, ulong physAddr, int node, int core, bool bestfit)
		{
			DCacheData iCacheData = Create(data, physAddr, node, core);
			iCacheData.m_bestFit = bestfit;
			return iCacheData.Write("Loading ICache...");
		}

		/// <summary>
		/// Writes the data as valid lines, ways following the address.
		/// </summary>
		public static int WriteBlock(byte[] data, ulong physAddr, int node, int core){
			return Create(data, physAddr, node, core).Write("Loading ICache...");
		}

		private static DCacheData Create(byte[] data, ulong physAddr, int node, int core){
			return new DCacheData(data, physAddr, node, core, CACHES.ICacheDataArray, CACHES.ICacheTagAArray);
		}
	}
}
