namespace LANLETRA.HDT.Features.Disassembly
{
	/// <summary>
	/// Byte offsets into a memory range for MemoryDisasm.Disassemble to start at.
	/// </summary>
	public class DisasmMemRangeOption
	{
		/// <summary>
		/// No part of the range is skipped: disassembly starts at its first byte.
		/// </summary>
		public const int NONE = 0;
	}
}
