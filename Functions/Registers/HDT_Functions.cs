/*
 * Declares a delegate type that takes one VMCBRegister and returns nothing.
 */
using System.Windows.Forms;
using System.Data.OleDb;
using System.Xml.Serialization;

namespace LANLETRA.HDT.Functions.Registers
{
	#region delegate
	public delegate void VMCBRegistersWriteDelegate( VMCBRegister register );
    #endregion
}
