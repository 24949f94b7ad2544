using System.Collections;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Features.EventsTrigger
{
	/// <summary>
	/// Orders registers by name, so the register choice lists of the clause grids are
	/// alphabetical. Every item must be a Register.
	/// </summary>
	public class RegisterSort : IComparer
	{
		public int Compare(object x, object y)
		{
			return string.Compare(((Register)x).Name, ((Register)y).Name);
		}
	}
}
