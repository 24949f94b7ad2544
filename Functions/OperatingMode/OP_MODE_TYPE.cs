/*
 * Lists operating modes, with INVALID at -1 and the rest numbered upward from 0.
 */
using System;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.OperatingMode
{
	/// <summary>
	/// Enum for OP_MODE_TYPE
	/// </summary>
	public enum OP_MODE_TYPE
	{
		INVALID = -1,
		REAL_16				,			
		PROTECTED_16		,
		PROTECTED_32		,
		COMPATIBLE_16		,
		COMPATIBLE_32		,
		LONG_64				,
	}
}
