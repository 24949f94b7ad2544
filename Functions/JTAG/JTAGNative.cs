using System;
using System.Runtime.InteropServices;

namespace LANLETRA.HDT.Functions.JTAG
{
	/// <summary>
	/// This class wraps the low level DLLImports.
	/// </summary>
	internal class JTagLibWrapper
	{
		// Device Info -- From jtaglib.h
		// #define JTAG_JLDEVICETYPE 1
		public const byte JTAG_JLDEVICETYPE = 1;

		// #define SCAN_JLDEVICETYPE 2
		public const byte SCAN_JLDEVICETYPE = 2;

		// #define HDT_JLDEVICETYPE  3							
		public const byte HDT_JLDEVICETYPE = 3;

		// #define JL_CONFIG_SHERLOCK_HDT_NODE	0
		public const byte JL_CONFIG_SHERLOCK_HDT_NODE = 0;

		// #define JL_CONFIG_SHERLOCK_SCAN_NODE    1
		public const byte JL_CONFIG_SHERLOCK_SCAN_NODE = 1;

		// #define JL_CONFIG_SHERLOCK_GOLD        	0			
		public const byte JL_CONFIG_SHERLOCK_GOLD = 0;

		// #define JL_CONFIG_SHERLOCK_TEST        	1
		public const byte JL_CONFIG_SHERLOCK_TEST = 1;

		// #define OPTYPE_READ        		0
		public const byte OPTYPE_READ = 0;

		// #define OPTYPE_WRITE        		1
		public const byte OPTYPE_WRITE = 1;

		// #define OPTYPE_GET        		0
		public const byte OPTYPE_GET = 0;

		// #define OPTYPE_SET        		1
		public const byte OPTYPE_SET = 1;

		// #define OPTYPE_ENABLE        	2
		public const byte OPTYPE_ENABLE = 2;

		// #define OPTYPE_CLEAR        		3
		public const byte OPTYPE_CLEAR = 3;

		// #define SHERLOCK_GOLD			0		/* (Slot 0) 
		public const byte SHERLOCK_GOLD = 0;

		// #define SHERLOCK_TEST			1		/* (Slot 1) Lynxpoint
		public const byte SHERLOCK_TEST = 1;

		// #define SHERLOCK_BOTH			2		/* Gold and Test 
		public const byte SHERLOCK_BOTH = 2;

		// #define	ADDRTYPE_GPR		1
		public const int ADDRTYPE_GPR = 1;

		// #define ADDRTYPE_SR		2
		public const int ADDRTYPE_SR = 2;

		// #define ADDRTYPE_MSR		3
		public const int ADDRTYPE_MSR = 3;

		// #define ADDRTYPE_MEM		4
		public const int ADDRTYPE_MEM = 4;

		// #define ADDRTYPE_IO		5
		public const int ADDRTYPE_IO = 5;

		// #define SIZE_8BIT			8
		public const byte SIZE_8BIT = 8;

		// #define SIZE_16BIT			16
		public const byte SIZE_16BIT = 16;

		// #define SIZE_32BIT			32
		public const byte SIZE_32BIT = 32;

		// #define SIZE_64BIT			64
		public const byte SIZE_64BIT = 64;

		// MISC sub-functions
		// #define MISC_SUBFUNC_RESUME_EIP		0	// Passed EIP 
		public const int MISC_SUBFUNC_RESUME_EIP = 0;

		// #define MISC_SUBFUNC_RESUME_RESET	1
		public const int MISC_SUBFUNC_RESUME_RESET = 1;

		// #define MISC_SUBFUNC_RESUME_INIT	2
		public const int MISC_SUBFUNC_RESUME_INIT = 2;

		// #define MISC_SUBFUNC_RESUME_SMI		3
		public const int MISC_SUBFUNC_RESUME_SMI = 3;

		// #define MISC_SUBFUNC_RESUME_RSM		4
		public const int MISC_SUBFUNC_RESUME_RSM = 4;

		// #define MISC_SUBFUNC_SINGLE_STEP	5
		public const int MISC_SUBFUNC_SINGLE_STEP = 5;

		// #define MISC_SUBFUNC_RESUME			6
		public const int MISC_SUBFUNC_RESUME = 6;

		// #define MISC_SUBFUNC_BP_SETUP		7
		public const int MISC_SUBFUNC_BP_SETUP = 7;

		// #define MISC_SUBFUNC_FLUSH_TLB		8
		public const int MISC_SUBFUNC_FLUSH_TLB = 8;

		// #define MISC_SUBFUNC_WB_INV_CACHE	9
		public const int MISC_SUBFUNC_WB_INV_CACHE = 9;

		// #define MISC_SUBFUNC_RESUME_DBREQ	10
		public const int MISC_SUBFUNC_RESUME_DBREQ = 10;
		//
		// TRANSLATED ERROR CODES
		//
		// #define JL_E_USB						-16	// libusb_control_transfer error
		public const int JL_E_USB = -16;

		// #define WIGGLER_OUT_OF_SYNC	( -18 )
		public const int WIGGLER_OUT_OF_SYNC = -18;

		/// <summary>
		/// Every import below binds through this one name, so changing it rebinds them all. No
		/// calling convention is given, so each import uses the platform default (stdcall on 32-bit
		/// Windows), which must match how the native exports are declared.
		/// </summary>
		protected const string JTAGLIB_PATH = "JTAGLib.dll";

		//JL_DECLSPEC int JL_API JL_OpenDevice( BYTE byDeviceType, JL_HANDLE* phDevice );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JL_OpenDevice(byte deviceType, ref IntPtr phDevice);

		//JL_DECLSPEC int  JL_API JL_OpenDeviceEx(OPENDEVICE_INFO deviceInfo, JL_HANDLE* phDevice );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JL_OpenDeviceEx(OPENDEVICE_INFO deviceInfo, ref IntPtr phDevice);

		//JL_DECLSPEC int  JL_API JL_CloseDevice( JL_HANDLE	deviceHandle );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JL_CloseDevice(IntPtr deviceHandle);

		//JL_DECLSPEC int  JL_API JTAG_ShiftOutInstruction( JL_HANDLE deviceHandle, BYTE *OutBits, int numberOfBits );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_ShiftOutInstruction(IntPtr deviceHandle, byte[] OutBits, int numberOfBits);

		//JL_DECLSPEC int  JL_API HDT_GetDBRdyAsserted( JL_HANDLE deviceHandle, UINT64 cpuMask, bool *DBRdyAsserted );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_GetDBRdyAsserted(IntPtr deviceHandle, UInt64 cpuMask, ref bool DBRdyAsserted);

		//JL_DECLSPEC int  JL_API HDT_AssertDBReq( JL_HANDLE deviceHandle, UINT64 cpuMask, bool asserted );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_AssertDBReq(IntPtr deviceHandle, UInt64 cpuMask, Boolean asserted);

		//JL_DECLSPEC int  JL_API HDT_Read( JL_HANDLE deviceHandle, UINT64 cpuMask, BYTE addrType, UINT32 regAddr, BYTE sizeInBits, UINT64 *regValue );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_Read(IntPtr deviceHandle, UInt64 cpuMask, byte addrType, UInt64 regAddr, byte sizeInBits, ref UInt64 regValue);

		// JL_DECLSPEC int  JL_API HDT_ReadBlock( JL_HANDLE deviceHandle, UINT64 cpuMask, BYTE addrType, UINT32 regAddr, UINT32 *bytesRead, BYTE *regBytes);
		// the input is a single byte sized for the number of elements to read
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_ReadBlock(IntPtr deviceHandle, UInt64 cpuMask, byte addrType, UInt64 regAddr, ref UInt32 bytesRead, byte[] regBytes);



		// JL_DECLSPEC int  JL_API HDT_WriteBlock( JL_HANDLE deviceHandle, UINT64 cpuMask, BYTE addrType, UINT32 regAddr, UINT32 *bytesRead, BYTE *regBytes);
		// the input is a single byte sized for the number of elements to write
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_WriteBlock(IntPtr deviceHandle, UInt64 cpuMask, byte addrType, UInt64 regAddr, ref UInt32 bytesWritten, byte[] regBytes);


		// JL_DECLSPEC int  JL_API HDT_Write( JL_HANDLE deviceHandle, UINT64 cpuMask, BYTE addrType, UINT32 regAddr, BYTE sizeInBits, UINT64 regValue );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_Write(IntPtr deviceHandle, UInt64 cpuMask, byte addrType, UInt64 regAddr, byte sizeInBits, UInt64 regValue);

		// JL_DECLSPEC int JL_API JL_GetLastErrorCode( void );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JL_GetLastErrorCode();

		// JL_DECLSPEC int JL_API JL_LockDriver( void );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JL_LockDriver();

		// JL_DECLSPEC int JL_API JL_UnlockDriver( void );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JL_UnlockDriver();

		//JL_DECLSPEC int JL_API JTAG_ConnectedToTarget( JL_HANDLE	deviceHandle );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_ConnectedToTarget(IntPtr deviceHandle);

		// JL_DECLSPEC int JL_API JTAG_GetVersionInfo( JL_HANDLE deviceHandle, UINT64 *versionInfo );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_GetVersionInfo(IntPtr deviceHandle, ref UInt64 versionInfo);

		// JL_DECLSPEC int JL_API JTAG_ResetTAP( JL_HANDLE	deviceHandle );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_ResetTAP(IntPtr deviceHandle);

		// BOOL  JTAG_TAPCommand( JL_HANDLE deviceHandle, UINT64 cpuMask, BYTE command, UINT64 numBits, PBYTE data, BOOL dataonly);
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_TAPCommand(IntPtr deviceHandle, UInt64 cpuMask, byte command, UInt64 numBits,
			byte[] data, bool dataonly);

		// JL_DECLSPEC int  JL_API JTAG_ShiftOutInData( JL_HANDLE deviceHandle, BYTE *OutBits, int numberOfBits, BYTE *InBits );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_ShiftOutInData(IntPtr deviceHandle, byte[] OutBits, int numberOfBits,
			byte[] InBits);

		// JL_DECLSPEC int JL_API HDT_EnterHDTMode( JL_HANDLE deviceHandle, UINT64 cpuMask );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_EnterHDTMode(IntPtr deviceHandle, UInt64 cpuMask);

		// JL_DECLSPEC int  JL_API HDT_Misc( JL_HANDLE deviceHandle, UINT64 cpuMask, UINT64 subFunction );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_Misc(IntPtr deviceHandle, UInt64 cpuMask, UInt64 subFunction);

		// JL_DECLSPEC int  JL_API HDT_NULLCommand( JL_HANDLE deviceHandle, UINT64 cpuMask, UINT64 value );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_NULLCommand(IntPtr deviceHandle, UInt64 cpuMask, UInt64 value);

		// JL_DECLSPEC int  JL_API HDT_ExecuteCommand( JL_HANDLE deviceHandle, UINT64 cpuMask, BYTE command, UINT64 data );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_ExecuteCommand(IntPtr deviceHandle, UInt64 cpuMask, byte command, UInt64 data);

		// JL_DECLSPEC int  JL_API HDT_GetCommandResults( JL_HANDLE deviceHandle, UINT64 cpuMask, UINT64 *dataResult );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_GetCommandResults(IntPtr deviceHandle, UInt64 cpuMask, ref UInt64 dataResult);

		//JL_DECLSPEC int  JL_API HDT_DoBatch( JL_HANDLE deviceHandle, BatchElement *batchElements, int size );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_DoBatch(IntPtr deviceHandle, [In][Out] BatchElement[] batchElements, Int32 size);

		// JL_DECLSPEC int  JL_API SCAN_RetrieveData( JL_HANDLE deviceHandle, UINT64 cpuMask, BYTE *flopStates, int numberOfBits );
		// byte* flopStates
		[DllImport(JTAGLIB_PATH)]
		public static extern int SCAN_RetrieveData(IntPtr deviceHandle, UInt64 cpuMask, byte[] flopStates, Int32 numberOfBits);

		// JL_DECLSPEC int JL_API JTAG_GetNumberNodes( JL_HANDLE deviceHandle, BYTE *numberOfNodes );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_GetNumberNodes(IntPtr deviceHandle, ref byte numberOfNodes);

		// JL_DECLSPEC int JL_API JTAG_GetNumberCoresPerNode( JL_HANDLE deviceHandle, BYTE *numberOfCoresPerNodes );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_GetNumberCoresPerNode(IntPtr deviceHandle, ref byte numberOfCoresPerNodes);

		// JL_DECLSPEC int JL_API JTAG_GetCPUMask( JL_HANDLE deviceHandle, BYTE node, BYTE core, UINT64 *cpuMask );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_GetCPUMask(IntPtr deviceHandle, byte node, byte core, ref UInt64 cpuMask);

		// JL_DECLSPEC int JL_API JTAG_GetCoreEnabled( JL_HANDLE deviceHandle, BYTE node, BYTE core, UINT64	*enabled );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_GetCoreEnabled(IntPtr deviceHandle, byte node, byte core, ref UInt64 enabled);

		// JL_DECLSPEC int JL_API HDT_FirstDBRdyNode( JL_HANDLE deviceHandle, BYTE *node );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_FirstDBRdyNode(IntPtr deviceHandle, ref byte node);

		// JL_DECLSPEC int JL_API HDT_GetDBReqAsserted( JL_HANDLE deviceHandle, UINT64 cpuMask, bool *DBRdyAsserted );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_GetDBReqAsserted(IntPtr deviceHandle, UInt64 cpuMask, ref bool DBRdyAsserted);

		//JL_DECLSPEC int JL_API JL_GetDeviceInfo( JL_HANDLE deviceHandle, DEVICE_INFO *deviceInfo );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JL_GetDeviceInfo(IntPtr deviceHandle, ref DEVICE_INFO deviceInfo);

		//JL_DECLSPEC int  JL_API HDT_FunctionControl( JL_HANDLE deviceHandle, FUNCCTRL* pFuncCtrl);
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_FunctionControl(IntPtr deviceHandle, ref FUNCCTRL funcCtrl);


		//JL_DECLSPEC int JL_API HDT_Configuration( JL_HANDLE deviceHandle, BYTE opType, BYTE cfgType, UINT64 *lCfgValue );
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_Configuration(IntPtr deviceHandle, byte opType, byte cfgType,
			ref UInt64 lCfgValue);

		// JL_DECLSPEC int  JL_API JL_Configuration(JL_HANDLE deviceHandle, JL_CONFIG* phDevice );
		[DllImport(JTAGLIB_PATH)]
		public static extern int JL_Configuration(IntPtr deviceHandle, ref JL_CONFIG phDevice);

		// Atomic 
		// JL_DECLSPEC int  JL_API HDT_AtomicCommand( JL_HANDLE deviceHandle, int AtomicParam, int node, int core, int command, UINT64 Parameter, UINT64 *Value);
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_AtomicCommand(IntPtr deviceHandle, Int32 AtomicParam, Int32 node, Int32 core,
			Int32 command, UInt64 Parameter, ref UInt64 Value);

		// OEM Calls
		//bool USB_SendBulkData(unsigned char Command, unsigned int Count, unsigned int Address, const unsigned int* Data);
		[DllImport(JTAGLIB_PATH)]
		public static extern int USB_SendBulkData(IntPtr deviceHandle, byte Command, UInt32 Count, UInt32 Address, Byte[] Data);



		// Translating error codes is needed for working wit .Net
		// This array is indexed by the negative JtagLibErrorCode
		// that is the OPPOSITE of the value in the README file for JTAGLib.dll
		// a -3 is an index of 3.
		static string[] errorMsgs = { "OK", "General Failure", "Unitialized Device", "Invalid Device Type",
		"Invalid Arguments", "Invalid Bit Size", "No memory avialable", "Invalid Addr Type", "Load Library Fail",
		"Locate DLL Proc Fail", "Target Not Connected", "Driver Locked", "Invalid Unlocked", "Thread Locked",
		"Command Timed out", "Overflow error" };

		/// <summary>
		/// Maps a library return code to readable text. Only codes -1 through -15 get a table
		/// entry, so the result never indexes outside errorMsgs. For example, -3 gives index 3,
		/// "Invalid Device Type".
		/// </summary>
		public static string GetErrorMessage(int errorCode)
		{
			// Zero, every positive value, and -16 or lower fail this test and get the fallback
			// text. That covers JL_E_USB (-16) and WIGGLER_OUT_OF_SYNC (-18). Extending errorMsgs
			// alone does not widen this range; the bound here has to move with it.
			if ((errorCode < 0) && (errorCode > -(16)))
			{
				// it is an error code, convert to neg, and return the work
				return errorMsgs[-errorCode];
			}
			else
			{
				// The raw code is put into the text so that codes without a table entry can still
				// be traced.
				return "ErrorCode is out of range: " + errorCode.ToString();
			}
		}

	}

	/// <summary>
	///  This is an exception class which is used by the JTagLibWrapper and related classes
	/// </summary>

	public class JTagLibException : System.ApplicationException
	{
		/// <summary>
		/// The message is used exactly as given. Nothing here asks the library for an error code.
		/// </summary>
		public JTagLibException(string what) : base(what)
		{
			// bypass the .Net bug where it just sets the FPU into overflow with a C0000091
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// The message comes from the library's last error code, read while the constructor runs.
		/// Build this exception straight after the failing call, before any other library call can
		/// replace that code. A code outside -1..-15 yields the "out of range" text, not a
		/// description.
		/// </summary>
		public JTagLibException(IntPtr handle) : base(JTagLibWrapper.GetErrorMessage(JTagLibWrapper.JL_GetLastErrorCode()))
		{
			// bypass the .Net bug where it just sets the FPU into overflow with a C0000091
			FixForDotNetBug.TurnOffFPException();
		}

	}

	/// <summary>
	///  This is an exception class which is used by the JTagLibWrapper and related classes
	///  Special errors should use this class, because certain other error classes should inherit this class
	/// </summary>

	public class JTagLibExceptionEx : JTagLibException
	{
		/// <summary>
		/// Runs the base constructor first, which already resets the FPU state. The call below
		/// therefore runs a second time for this type.
		/// </summary>
		public JTagLibExceptionEx(string what) : base(what)
		{
			// bypass the .Net bug where it just sets the FPU into overflow with a C0000091
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// As with the base type, the message reflects whatever last error code the library holds
		/// at construction time, so create it directly after the failing call.
		/// </summary>
		public JTagLibExceptionEx(IntPtr handle) : base(JTagLibWrapper.GetErrorMessage(JTagLibWrapper.JL_GetLastErrorCode()))
		{
			// bypass the .Net bug where it just sets the FPU into overflow with a C0000091
			FixForDotNetBug.TurnOffFPException();
		}

	}

	/// <summary>
	///  This is an exception class which is used by the JTagLibWrapper and related classes, handing out of sync shift queues
	/// </summary>

	public class JTagLibExceptionOutOfSync : JTagLibException
	{
		/// <summary>
		/// Lets callers catch out-of-sync shift queues apart from other library failures. The base
		/// constructor has already reset the FPU state before this body runs.
		/// </summary>
		public JTagLibExceptionOutOfSync(string what) : base(what)
		{
			// bypass the .Net bug where it just sets the FPU into overflow with a C0000091
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// Takes its text from the library's last error code. WIGGLER_OUT_OF_SYNC (-18) has no
		/// entry in the message table, so that code produces the "out of range" text.
		/// </summary>
		public JTagLibExceptionOutOfSync(IntPtr handle) : base(JTagLibWrapper.GetErrorMessage(JTagLibWrapper.JL_GetLastErrorCode()))
		{
			// bypass the .Net bug where it just sets the FPU into overflow with a C0000091
			FixForDotNetBug.TurnOffFPException();
		}

	}

	/// <summary>
	///  This is an exception class which is used by the JTagLibWrapper and related classes, handing USB bad status calls
	/// </summary>

	public class JTagLibExceptionUSBError : JTagLibException
	{
		/// <summary>
		/// Lets callers catch USB failures apart from other library failures. The base constructor
		/// has already reset the FPU state before this body runs.
		/// </summary>
		public JTagLibExceptionUSBError(string what) : base(what)
		{
			// bypass the .Net bug where it just sets the FPU into overflow with a C0000091
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// Takes its text from the library's last error code. JL_E_USB (-16) falls just outside the
		/// range GetErrorMessage translates, so that code produces the "out of range" text, not a
		/// description.
		/// </summary>
		public JTagLibExceptionUSBError(IntPtr handle) : base(JTagLibWrapper.GetErrorMessage(JTagLibWrapper.JL_GetLastErrorCode()))
		{
			// bypass the .Net bug where it just sets the FPU into overflow with a C0000091
			FixForDotNetBug.TurnOffFPException();
		}

	}
}
