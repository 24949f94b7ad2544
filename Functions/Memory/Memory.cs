using System;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.DataType;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Memory
{
	/// <summary>
	/// adress type
	/// </summary>
	public enum ADDRESS_TYPE 
	{
		PHYSICAL,
		LINEAR,
		LOGICAL,
		INDEX,
		/// <summary>
		/// NUM_ITEMS is the count of the address types before it, 4, and is not an address type.
		/// </summary>
		NUM_ITEMS
	};

    /// <summary>
    /// instruction type
    /// </summary>
	public enum INSTRUCTION_TYPE
	{
		/// <summary>
		/// OTHERS is -1 so that the known kinds start at 0 and can be used as indexes.
		/// </summary>
		OTHERS			= -1,
		COND_BRANCH 	= 0 ,
		JMP_NEAR_REL	,
		JMP_FAR_DIR		,
		JMP_INDIR		,
		CALL_NEAR_REL	,
		CALL_FAR_DIR	,
		CALL_INDIR		,
		RET				,
		SYSCALL			,
		SYSRET			,
		IRET			,
		RSM				,
		LOOP			
	};

    /// <summary>
    /// memory map type
    /// </summary>
	public enum MEMORYMAP_TYPE
	{
		Basic,
		Apic,
		SMM,
		MTRR_IORR,
		Aseg,
		TSeg,
		Fixed_MTRR,
		Variable_MTRR,
		IORR,
		PAT
	};

    /// <summary>
    /// memory attr bits
    /// </summary>
	public enum MEM_ATTR_BITS 
	{
		/// <summary>
		/// These values read as bit positions rather than masks; DIRTY is bit 0, so it must be
		/// shifted before being used as a mask.
		/// </summary>
		DIRTY=0x0,
		WRITTEN=0x1,
		ACCESS_FAIL=0x2,
		SEM_MODE=0x3
	}

    /// <summary>
    /// memory warning code
    /// </summary>
	public enum MEM_WARNING_CODE 
	{
		/// <summary>
		/// Sequential codes, not flags, unlike REG_WARNING_CODE, whose bits have other values.
		/// </summary>
		ACCESS_OK = 0x00,
		ACCESS_ERROR,	
		DBRDY_LOW,
		NUM_BYTES_EQUAL_0,
		ADDR_CONVERSION_ERROR,
		MEMORY_MAPPING_ERROR,
		NULL_PHYSTYPE_REG,
		REG_ERROR,
		WIN_SYMBOL_ERROR
	};

    /// <summary>
    /// code size
    /// </summary>
	public enum CODE_SIZE
	{
		/// <summary>
		/// Values equal the width in bits, so a cast to int gives the size directly.
		/// </summary>
		CODESIZE_16			= 16,
		CODESIZE_32			= 32,
		CODESIZE_64			= 64,
		INVALID				= -1
	}

    /// <summary>
    /// operand type
    /// </summary>
	public enum OPERAND_TYPE
	{
		REGISTER		= 0		,
		IMMEDIATE		,
		MEMORY			,
		PCRELATIVE		,
		NONE			
	}
}
