/*
 * Event arguments carrying one 64-bit value, set once in the constructor and read-only.
 */
using System;

namespace LANLETRA.HDT.Functions.Registers
{
	public class RegisterArgs : EventArgs
	{
		ulong m_data;
		public RegisterArgs(UInt64 data)
		{
			m_data = data;
		}

		public ulong Data
		{
			get { return m_data; }
		}
	}
}
