/*
 * Defines three enums: whether a command is shown or hidden, the link command codes, and the link
 * port numbers.
 */
namespace LANLETRA.HDT.Functions.HTTrace
{
	/// <summary>
	/// whether a command is displayed
	/// </summary>
	public enum CmdDisplayable
	{
		Shown = 0,
		Hidden = 1,
	}

	/// <summary>
	/// link command types
	/// </summary>
	public enum CmdType : ulong
	{
		/// <summary>
		/// Codes run from 0 to 63, with 54, 55 and 62 left unnamed, so a raw code cast to this type
		/// may have no name.
		/// </summary>
		Nop = 0,
		VicBlk = 1,
		Flush = 2,
		ValidateBlk = 3,
		RdBlk = 4,
		RdBlkS = 5,
		RdBlkMod = 6,
		ChangToDirty = 7,
		/// <summary>
		/// The binary suffix repeats the low three bits of the code. For example, SizedWrNPC101 =
		/// 13 = 0b001101.
		/// </summary>
		SizedWrNPC000 = 8,
		SizedWrNPC001 = 9,
		SizedWrNPC010 = 10,
		SizedWrNPC011 = 11,
		SizedWrNPC100 = 12,
		SizedWrNPC101 = 13,
		SizedWrNPC110 = 14,
		SizedWrNPC111 = 15,
		/// <summary>
		/// Here the suffix is the low four bits. For example, SizedRd1010 = 26 = 0b11010.
		/// </summary>
		SizedRd0000 = 16,
		SizedRd0001 = 17,
		SizedRd0010 = 18,
		SizedRd0011 = 19,
		SizedRd0100 = 20,
		SizedRd0101 = 21,
		SizedRd0110 = 22,
		SizedRd0111 = 23,
		SizedRd1000 = 24,
		SizedRd1001 = 25,
		SizedRd1010 = 26,
		SizedRd1011 = 27,
		SizedRd1100 = 28,
		SizedRd1101 = 29,
		SizedRd1110 = 30,
		SizedRd1111 = 31,
		/// <summary>
		/// The hex digits after x equal the code, so Invalidx20 = 0x20 = 32.
		/// </summary>
		Invalidx20 = 32,
		Invalidx21 = 33,
		Invalidx22 = 34,
		Invalidx23 = 35,
		Invalidx24 = 36,
		Invalidx25 = 37,
		Invalidx26 = 38,
		Invalidx27 = 39,
		SizedWrPC000 = 40,
		SizedWrPC001 = 41,
		SizedWrPC010 = 42,
		SizedWrPC011 = 43,
		SizedWrPC100 = 44,
		SizedWrPC101 = 45,
		SizedWrPC110 = 46,
		SizedWrPC111 = 47,
		ReadResp = 48,
		ProbeResp = 49,
		TgtStart = 50,
		TgtDone = 51,
		SrcDone = 52,
		MemCancel = 53,
		Probe0 = 56,
		Probe1 = 57,
		Broadcast0 = 58,
		Broadcast1 = 59,
		Fence = 60,
		AtomicRMW = 61,
		Sync = 63,
	}

	/// <summary>
	/// link ports
	/// </summary>
	public enum LDTPorts : byte
	{
		/// <summary>
		/// Ports take values 0 to 7, stored in a byte.
		/// </summary>
		HB = 0,
		SRI = 1,
		MCT = 2,
		Error3 = 3,
		Error4 = 4,
		HT0 = 5,
		HT1 = 6,
		HT2 = 7,
	}
}
