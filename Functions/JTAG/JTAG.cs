using System;

namespace LANLETRA.HDT.Functions.JTAG
{ 
	#region  enum OPTYPE
	/// <summary>
	/// op types for JL_ENABLE and JL_CLEAR
	/// </summary>
	public enum OPTYPE
	{
		/// <summary>
		/// Values are explicit, so they can be passed as the byte OpType in JL_CONFIG and FUNCCTRL.
		/// </summary>
		READ	= 0,
		WRITE	= 1,
		ENABLE  = 2,
		CLEAR   = 3
	}//enum OPTYPE
	#endregion

	#region enum CFGTYPE
	/// <summary>
	/// enum for CONFIGTYPE
	/// </summary>
	public enum CFGTYPE
	{
		RETRY_CNT_REGISTERS		= 0,
		RETRY_CNT_MEMORY		= 1,
		RETRY_CNT_IO			= 2,
		TRIG_IN_POLARITY		= 3,
		TRIG_OUT_POLARITY		= 4
	}//enum CONFIGTYPE
	#endregion

	#region enum DEVTYPE
	/// <summary>
	/// DEVTYPE	enum
	/// </summary>
	public enum DEVTYPE
	{
		/// <summary>
		/// Values are explicit and stored in DevType bytes, so members must not be renumbered;
		/// UNKNOWN sits at 6 in the middle, not at the end.
		/// </summary>
		RAVEN				= 0,
		RAVEN_SPROCKET		= 1,
		POSSUM_USB_1		= 2,
		POSSUM_USB_2		= 3,
		SPROCKET			= 4,
		SIMULATOR			= 5,
		UNKNOWN				= 6,
		SHERLOCK_USB_1		= 7,
		SHERLOCK_USB_2		= 8,
		SERENGETI_USB_1		= 9,
		SERENGETI_USB_2		= 10
	}//enum DEVTYPE
	#endregion

	#region enum FUNCTYPE
	/// <summary>
	/// define the FUNCTYPE enum
	/// </summary>
	public enum FUNCTYPE
	{
		CPU_RESET_DETECT	= 0,
		FIRST_DBRDY_NODE	= 1,
		TRIGGER_IN			= 2,
		FORCE_TRIGGER_OUT	= 3,
		DBRDY_TRIGGER_OUT	= 4
	}//enum FUNCTYPE
	#endregion

	/// <summary>
	/// TAP instruction codes sent as the command byte of JTAG_TAPCommand.
	/// </summary>
	public sealed class JLInstruction
	{
		/// <summary>
		/// Shifts out the node's 32-bit id word, CPUID in bits 27-12.
		/// </summary>
		public const byte READ_ADDR_XCHNG = 0x1E;
	}

	#region enum DBReadyState
	/// <summary>
	/// define DBReady state enum
	/// </summary>
	public enum DBReadyState : int
	{
		ALL_HIGH	= 0		,
		ALL_LOW			,
		MIXED			
	}
	#endregion

	#region JTAG.cs Structs and Enums

	#region structure BatchElement
	/// <summary>
	/// define BatchElement structure
	/// </summary>
	public struct BatchElement
	{
		public UInt64		CPUMask;
		public UInt64		Address;
		public UInt64		 Value;
		public int		Result; 
		public byte		AddrType;
		public byte		OpType;
		public byte		sizeInBits;
	}
	#endregion

	#region structure OPENDEVICE_INFO
	/// <summary>
	/// define OPENDEVICE_INFO structure
	/// </summary>
	public struct OPENDEVICE_INFO
	{
		/// <summary>
		/// Four bytes come first and then the 64-bit fields; keep this order and the reserved
		/// fields so the layout stays fixed.
		/// </summary>
		public byte DevType;
		public byte DevIndex;
		public byte bReserved1;
		public byte bReserved2;

		public UInt64 Reserved3;
		public UInt64 Reserved4;
	}
	#endregion

	#region structure DEVICE_INFO
	/// <summary>
	/// define DEVICE_INFO structure
	/// </summary>
	public struct DEVICE_INFO
	{
		/// <summary>
		/// Same layout rule as OPENDEVICE_INFO: the reserved bytes pad to four before the 64-bit
		/// fields.
		/// </summary>
		public byte DevType;
		public byte bReserved1;
		public byte bReserved2;
		public byte bReserved3;

		public UInt64 Reserved1;
		public UInt64 Reserved2;
	}//struct DEVICE_INFO
	#endregion

	#region structure JL_CONFIG
	/// <summary>
	/// define JL_CONFIG structure
	/// </summary>
	public struct JL_CONFIG
	{
		/// <summary>
		/// OpType takes an OPTYPE value and ConfigType a CFGTYPE value, each as a byte.
		/// </summary>
		public byte OpType;
		public byte ConfigType;
		public byte bReserved1;
		public byte bReserved2;

		public UInt64 ConfigValue;
		public UInt64 Reserved1;
		public UInt64 Reserved2;
		public UInt64 Reserved3;

		public UInt32 IsSupported;
	}//struct JL_CONFIG
	#endregion

	#region structure FUNCCTRL
	/// <summary>
	/// define the FUNCCTRL structure
	/// </summary>
	public struct FUNCCTRL
	{
		/// <summary>
		/// FuncType takes a FUNCTYPE value as a byte; the layout must match JL_CONFIG's pattern.
		/// </summary>
		public byte OpType;
		public byte FuncType;
		public byte bReserved1;
		public byte bReserved2;

		public UInt64 CtrlValue;
		public UInt64 Reserved1;
		public UInt64 Reserved2;
		public UInt64 Reserved3;

		public UInt32 IsSupported;
	}//struct FUNCCTRL
	#endregion

	#region enum MISC_FUNCTION
	/// <summary>
	/// define MISC_FUNCTION enum
	/// </summary>
	public enum MISC_FUNCTION
	{
		/// <summary>
		/// INVALID is -1 so that the real functions start at 0; MAX is the count and must stay
		/// last.
		/// </summary>
		INVALID				= -1,

		RESUME_IP  			= 0	,
		RESUME_RESET    	    , 
		RESUME_INIT		    , 
		RESUME_SMI 			,
		RESUME_RSM 			,
		SINGLE_STEP	        , 
		RESUME				,
		IC_BKPT_SETUP		,
		FLUSH_TLB		    , 
		WBINVD			    , 
		EXIT_WAIT               ,
		MAX
	};
	 #endregion
	#endregion
}//namespace JTAG
