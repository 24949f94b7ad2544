using System.Drawing;

using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.BinaryFileDownload
{
	/// <summary>
	/// Memory address input of the Binary File Loader. The address type can be fixed to
	/// Physical, and the byte count can be fixed where a file's length gives it.
	/// </summary>
	public class BFDMemoryInputControl : MemoryAddressInput
	{
		private const int ROW_ADDR_TYPE = 1;
		private const int COL_ADDR_TYPE = 8;
		private const int ROW_NUM_BYTES = 3;
		private const int COL_NUMBYTES = 2;

		/// <summary>
		/// true sets the address type to Physical and locks it; false lets it be picked again.
		/// </summary>
		public void SetStaticAddressTypePhysical(bool isStatic)
		{
			if (isStatic)
			{
				AddrType = ADDRESS_TYPE.PHYSICAL;
				GridCtrl[ROW_ADDR_TYPE, COL_ADDR_TYPE].CellType = "Static";
				GridCtrl[ROW_ADDR_TYPE, COL_ADDR_TYPE].BackColor = SystemColors.Control;
			}
			else
			{
				GridCtrl[ROW_ADDR_TYPE, COL_ADDR_TYPE].CellType = "ComboBox";
				GridCtrl[ROW_ADDR_TYPE, COL_ADDR_TYPE].BackColor = Color.White;
			}
		}

		/// <summary>
		/// true makes the byte count display only; false makes it an input again.
		/// </summary>
		public void SetStaticNumBytes(bool isStatic)
		{
			if (isStatic)
			{
				GridCtrl[ROW_NUM_BYTES, COL_NUMBYTES].CellType = "Static";
				GridCtrl[ROW_NUM_BYTES, COL_NUMBYTES].BackColor = SystemColors.Control;
			}
			else
			{
				GridCtrl.AddHDTTextBox(ROW_NUM_BYTES, COL_NUMBYTES);
				GridCtrl[ROW_NUM_BYTES, COL_NUMBYTES].BackColor = Color.White;
			}
		}
	}
}
