using Microsoft.Win32;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Functions.DataType
{
	/// <summary>
	/// define the  format style
	/// </summary>
	public enum FormatStyle
	{
		/// <summary>
		/// Numbering is explicit, so code may store these values as integers.
		/// </summary>
		HEX = 0,
		DECIMAL = 1, 
	}
}
