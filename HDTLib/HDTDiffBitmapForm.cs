/*
 * Shows a modal bit-by-bit grid of a hex value, with the bits that differ from a second value
 * highlighted. The master hex text and the XOR hex text become HDTData objects at four bits per
 * hex digit. Their XOR is kept as the compared value. InitBitmap sizes the inherited grid to one
 * column per bit, with a checkbox row for the bits and a label row in groups of four. It then
 * calls the base form's ConvertChecksToFields and DisplayValues. ShowDiffBitmap runs the dialog
 * and writes the form's GetAlteredValue result back into the caller's string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.DataType;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for HDTDiffBitmapForm.
	/// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class HDTDiffBitmapForm : HDTBitmapForm
	{
		private HDTData m_slave;
		

		private HDTDiffBitmapForm(string masterValue, string xorValue)
		{
			// Four bits per hex digit: "1A2B" gives a 16-bit value and therefore 16 grid columns.
			HDTData hdtMaster = new HDTData(masterValue, masterValue.Length*4);
			HDTData hdtXOR = new HDTData(xorValue, xorValue.Length*4);
			// XORing the master with the difference mask gives the other side of the comparison,
			// which DisplayValues labels (Test).
			m_slave = HDTData.XORData(hdtMaster, hdtXOR);

			InitBitmap(hdtMaster, hdtXOR);
		}

		public void InitBitmap(HDTData master, HDTData xor)
		{
			int hiBit = 0;
			int lowBit = 0;
			int spaceCount = 0;
			String spaces = "";

			hdtGridControl1.Size = new Size(704, 75);
			hdtGridControl1.Properties.ColHeaders = false;
			hdtGridControl1.Properties.RowHeaders = false;
			hdtGridControl1.ColCount = (int)master.BitSize;
			for(int i = 1; i <= hdtGridControl1.ColCount; i++)
			{
				hdtGridControl1.ColWidths[i] = 25;
			}
			for(int i = 1; i <= hdtGridControl1.RowCount; i++)
			{
				if(i == 3)
				{
					hdtGridControl1.RowHeights[i] = 25;
				}
				else
				{
					hdtGridControl1.RowHeights[i] = 15;
				}
			}

			hdtGridControl1.RowStyles[3].CellType = GridCellTypeName.CheckBox;
			hdtGridControl1.RowStyles[3].HorizontalAlignment = GridHorizontalAlignment.Center;
			hdtGridControl1.RowStyles[3].VerticalAlignment = GridVerticalAlignment.Middle;
			hdtGridControl1.RowStyles[3].CheckBoxOptions.FlatLook = false;

			// Bit i goes in column ColCount-i, so bit 0 lands in the rightmost column; with 16
			// columns, bit 15 is column 1.
			for(int i = 0, j = hdtGridControl1.ColCount; j > 0; j--, i++)
			{
				if(master.GetBits(i, i) > 0)
				{
					hdtGridControl1[3, j].Text = "1";
				}
				else
				{
					hdtGridControl1[3, j].Text = "0";
				}

				// A set XOR bit marks a position where the master and the compared value differ.
				if(xor.GetBits(i, i) > 0)
				{
					hdtGridControl1[3, j].BackColor = HDTColor.DifferenceColor;
				}
			}
			// Rows 1 and 2 are merged over each group of four columns, and row 1 is labelled with
			// that group's high and low bit numbers.
			for(int i = 1; i <= hdtGridControl1.ColCount; i+=4)
			{
				hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(1, i, 1, (i+3)));
				hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(2, i, 2, (i+3)));
				hdtGridControl1[1, i].CellType = GridCellTypeName.Static;
				hdtGridControl1[2, i].HorizontalAlignment = GridHorizontalAlignment.Center;

				// The padding makes the two numbers plus the spaces 13 characters long; with 16
				// columns and i=1, hiBit=15 and lowBit=12, so 9 spaces give "15         12".
				spaceCount = 13;
				hiBit = hdtGridControl1.ColCount - i;
				lowBit = hdtGridControl1.ColCount - i - 3;
				spaceCount -= hiBit.ToString().Length;
				spaceCount -= lowBit.ToString().Length;

				spaces = "";
				for(int j = 0; j < spaceCount; j++)
				{
					spaces += " ";
				}
				hdtGridControl1[1, i].Text = hiBit + spaces + lowBit;
			}

			ConvertChecksToFields();
			hdtGridControl1.BackColor = SystemColors.Control;
			this.hdtGridControl1.Properties.BackgroundColor = SystemColors.Control;
	
			DisplayValues();
		}

		/// <summary>
		/// The caller's string is overwritten with the form's altered value after the dialog
		/// closes, whatever the DialogResult is. On any exception it is left unchanged and Cancel
		/// is returned.
		/// </summary>
		public static DialogResult ShowDiffBitmap(ref string masterHexValue, string xorHexValue)
		{
            try
            {
                HDTDiffBitmapForm bitmap = new HDTDiffBitmapForm(masterHexValue, xorHexValue);
                DialogResult result = bitmap.ShowDialog();
                masterHexValue = bitmap.GetAlteredValue();
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error:" + e.ToString());
                return DialogResult.Cancel;
            }
		}

		public override void DisplayValues()
		{
			// m_slave is set only in the constructor, so edits change the Gold line but not the
			// Test line.
			this.labelValue.Text = "(Gold):0x" + GetAlteredValue() + "\n(Test):0x" + m_slave.HexValue;
		}
	} //End HDTDiffBitmapForm class

} //End HDTLib namespace
