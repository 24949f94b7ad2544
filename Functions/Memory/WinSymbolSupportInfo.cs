#region Resharper settings
// ReSharper disable InconsistentNaming
#endregion
using System;

namespace LANLETRA.HDT.Functions.Memory
{
	/// <summary>
	/// Settings for resolving Windows symbols in disassembly
	/// </summary>
	public class WinSymbolSupportInfo
	{
		/// <summary>
		/// Symbol lookup is enabled
		/// </summary>
		public bool Enabled = false;

		/// <summary>
		/// Path to the symbol files
		/// </summary>
		public string SymbolPath = null;

		/// <summary>
		/// Default constructor
		/// </summary>
		public WinSymbolSupportInfo()
		{
		}
	}
}
