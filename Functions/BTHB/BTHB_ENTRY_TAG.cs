/*
 * Names sixteen trace entry tags, numbered 0 to 15 in order; the last four are reserved.
 */
namespace LANLETRA.HDT.Functions.BTHB
{
	public enum BTHB_ENTRY_TAG
	{
		TRACE_START = 0	,
		BIT_MAP		,
		UNCOND_BRANCH	,
		INSTBRKPT_EXP	,
		INTERRUPT		,
		IRET			,
		SYS_INTERRUPT	,
		RSM				,
		REG_LOAD		,
		USER_LABEL		,
		TSC				,
		DATABRKPT		,
		RESERVED_1		,
		RESERVED_2		,
		RESERVED_3		,
		RESERVED_4		,
	}
}
