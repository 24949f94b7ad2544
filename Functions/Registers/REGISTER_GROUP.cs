/*
 * Lists register groups, numbered from 0 in declared order.
 */
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// REGISTER_GROUP
	/// </summary>
	public enum  REGISTER_GROUP
	{
		PROGRAMREGS,
		MCAREGS,
		CPUREGS,
		DEBUGREGS,
		LASTBRANCHREGS,
		FPUREGS,
		MTRRREG1,
		MTRRREG2,
		SEMREGS,
		PERFORMANCEREGS,
		SSEREGS,
		SEGMENTREGS,
		GDTR_LDTR_REGS,
		/// <summary>
		/// ALL equals 13, the number of groups declared before it.
		/// </summary>
		ALL			
	};
}
