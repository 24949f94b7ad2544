using System.Runtime.InteropServices;

namespace LANLETRA.HDT.Functions.JTAG
{
	/// <summary>
	/// Changes the process floating-point exception mask through the C runtime.
	/// </summary>
	public class FixForDotNetBug
	{
		public const int _MCW_EM			= 0x0008001F; // all _EM_ bit fields of _controlfp() -- not defined in float.h
		public const int _EM_INVALID        = 0x00000010;

		[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int _controlfp ( int IN_New, int IN_Mask );

		public static void TurnOffFPException()
		{
			// WORKAROUND FOR BUG IN .NET RUNTIME 1.0
			_controlfp(_MCW_EM, _EM_INVALID);
		}
	}
}
