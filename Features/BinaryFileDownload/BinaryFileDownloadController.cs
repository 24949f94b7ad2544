using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.BinaryFileDownload
{
	/// <summary>
	/// Controller of the Binary File Loader. Dumps and copies are done by the form through
	/// MemoryController and the cache writers; the controller loads microcode.
	/// </summary>
	public class BinaryFileDownloadController : IHDTController
	{
		public BinaryFileDownloadController() { }

		/// <summary>
		/// Loads a microcode patch that is already in target memory at address into a core, by
		/// writing that address to the core's patch loader MSR. Throws when the register is
		/// missing or the write fails.
		/// </summary>
		public void DoMicrocodePatch(byte[] patchData, ulong address, int node, int core)
		{
			Register patchLoader = Platform.Current[node, core].RegisterArray.RegByID(RegIds.PATCH_LOADER);
			patchLoader.Value = address;
			if (!patchLoader.WriteTarget())
			{
				throw new System.Exception("Microcode patch could not be written to node " + node + ", core " + core);
			}
		}
	}
}
