/*
 * Unit tests that check the HDTLib helpers by their results. They cover hex mask formatting and
 * unmasking, digit grouping for display types, and editing a masked cell keystroke by keystroke.
 * They also cover saving a layout's form data to a file and reading it back, the virtual grid's
 * buffered cell fetching, printing a narrow grid, and how the memory address input reads its
 * fields. The class sits in the "Target" xUnit collection, so its tests run one at a time with the
 * other tests that use Platform.Current.
 */
using System;
using System.Collections;
using System.Drawing.Printing;
using System.IO;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace HDT.Tests
{
	/// <summary>The HDTLib part's rules: hex masks, saved form data, the virtual grid, the address input.</summary>
	[Collection("Target")]
	public class HDTLibTests
	{
		/// <summary>
		/// Mask widths are given in bits, one H digit per 4 bits: 32 gives 8 digits and 80 gives
		/// 20. MaskData pads short input with leading zeros ("200" becomes "00000200"). It inserts
		/// literals such as ':' whether or not the input already has them. It keeps the rightmost
		/// digits of long input and upper-cases them ("ffee" in "HHH" gives "FEE"). UnmaskedData
		/// removes literals and keeps the rightmost digits the mask has room for ("1234ABCD5678"
		/// with four H gives "5678").
		/// </summary>
		[Fact]
		public void MaskDataRightAlignsDigitsAndPutsInLiterals()
		{
			Assert.Equal("HHHHHHHH", HDTMaskEdit.GetHexMask(32));
			Assert.Equal("HHHHHHHHHHHHHHHHHHHH", HDTMaskEdit.GetHexMask(80));
			Assert.Equal("00000200", HDTMaskEdit.MaskData("200", HDTMaskEdit.GetHexMask(32)));
			Assert.Equal("0010:0000000000400000", HDTMaskEdit.MaskData("0010" + "0000000000400000", "HHHH:HHHHHHHHHHHHHHHH"));
			Assert.Equal("0010:0000000000400000", HDTMaskEdit.MaskData("0010:0000000000400000", "HHHH:HHHHHHHHHHHHHHHH"));
			Assert.Equal("FEE", HDTMaskEdit.MaskData("ffee", "HHH"));
			Assert.Equal("12 34 56", HDTMaskEdit.MaskData("123456", "HH HH HH"));
			Assert.Equal("A", HDTMaskEdit.MaskData("41", "A"));
			Assert.Equal("001000400000", HDTMaskEdit.UnmaskedData("0010:00400000", "HHHH:HHHHHHHH"));
			Assert.Equal("5678", HDTMaskEdit.UnmaskedData("1234ABCD5678", "HHHH"));
		}

		/// <summary>
		/// A 64-bit mask has 16 digits. DISP_32BIT pads "1234" to 16 digits and splits them into
		/// two 8-digit groups, DISP_8BIT splits into 2-digit groups, and DISP_NORMAL adds no
		/// spaces. UnmaskedDisplayType takes the group spaces out again.
		/// </summary>
		[Fact]
		public void DisplayTypesGroupDigitsFromTheRight()
		{
			string mask = HDTMaskEdit.GetHexMask(64);
			Assert.Equal("00000000 00001234", HDTMaskEdit.GetDisplayData("1234", DataDisplayType.DISP_32BIT, mask));
			Assert.Equal("HH HH HH HH HH HH HH HH", HDTMaskEdit.GetDisplayData(mask, DataDisplayType.DISP_8BIT, mask));
			Assert.Equal("0000000000001234", HDTMaskEdit.UnmaskedDisplayType("00000000 00001234", "HHHHHHHH HHHHHHHH", DataDisplayType.DISP_32BIT));
			Assert.Equal("0000000000001234", HDTMaskEdit.GetDisplayData("1234", DataDisplayType.DISP_NORMAL, mask));
		}

		[Fact]
		public void TypingFillsTheMaskAndSkipsLiterals()
		{
			string mask = "HHHH:HHHH";
			string text = "";
			int pos = 0;
			foreach (char c in "123456")
			{
				// GetValidPosition chooses where each digit goes and skips the literal at index 4.
				// Six digits therefore give "1234:56", with the caret at masked index 7, which is
				// index 6 in the unmasked text because the colon is not counted.
				int at = HDTMaskEdit.GetValidPosition(text.Length, pos, mask);
				Assert.True(HDTMaskEdit.ValidInput(c, at, mask));
				text = HDTMaskEdit.AddToMaskedData(text, mask, c, ref pos);
			}
			Assert.Equal("1234:56", text);
			Assert.Equal(7, pos);
			Assert.Equal(6, HDTMaskEdit.UnmaskedPosition(mask, pos));

			// Typing at the caret replaces the digit there.
			pos = 1;
			// The caret moves past the replaced digit, from 1 to 2.
			text = HDTMaskEdit.AddToMaskedData(text, mask, 'F', ref pos);
			Assert.Equal("1F34:56", text);
			Assert.Equal(2, pos);

			// Backspace after the colon removes the digit before it.
			pos = 5;
			// The colon is stripped and the caret moves from masked index 5 to unmasked index 4.
			// The decrement then points at '4', which is removed, and MaskPartialData puts the
			// colon back into "1F356", giving "1F35:6" with the caret at 3.
			string raw = HDTMaskEdit.UnmaskPartialData(text, mask, ref pos);
			Assert.Equal("1F3456", raw);
			Assert.Equal(4, pos);
			pos--;
			text = HDTMaskEdit.MaskPartialData(raw.Remove(pos, 1), mask, ref pos);
			Assert.Equal("1F35:6", text);
			Assert.Equal(3, pos);

			// Leaving the cell completes the value.
			pos = 0;
			// Partial masking leaves the value short, so MaskData pads it on the left to eight
			// digits.
			Assert.Equal("0001:F356", HDTMaskEdit.MaskData(HDTMaskEdit.UnmaskPartialData("1F35:6", mask, ref pos), mask));
		}

		[Fact]
		public void InputIsCheckedPerMaskPosition()
		{
			// Hex positions take only 0-9 and upper-case A-F. A 'B' position takes '1' but not
			// '2', and an 'A' position takes a letter. A literal position, or one past the mask's
			// end, takes nothing.
			Assert.True(HDTMaskEdit.ValidInput('F', 0, "H"));
			Assert.False(HDTMaskEdit.ValidInput('G', 0, "H"));
			Assert.False(HDTMaskEdit.ValidInput('f', 0, "H"));
			Assert.True(HDTMaskEdit.ValidInput('1', 0, "B"));
			Assert.False(HDTMaskEdit.ValidInput('2', 0, "B"));
			Assert.True(HDTMaskEdit.ValidInput('z', 0, "A"));
			Assert.False(HDTMaskEdit.ValidInput('1', 4, "HHHH:HHHH"));
			Assert.False(HDTMaskEdit.ValidInput('1', 4, "HHHH"));
			Assert.Equal(5, HDTMaskEdit.GetValidPosition(4, 4, "HHHH:HHHH"));
		}

		[Fact]
		public void FormDataWithControllerDataSurvivesALayoutFile()
		{
			// The ControllerData constructor copies values from Platform.Current: the number of
			// cores per node and the first node's rev key.
			Platform platform = Platform.Current;
			FormDataObject form = new FormDataObject("Memory Dump", "Memory Dump 2");
			form.ControllerData = new ControllerData();
			Assert.Equal(platform.CoresPerNode, form.ControllerData.m_coresPerNode);
			Assert.Equal(platform[0].RevKey, form.ControllerData.m_revKeys[0]);

			// A layout stores its windows' form data as a list.
			ArrayList featureForms = new ArrayList();
			featureForms.Add(form);
			featureForms.Add(new FormDataObject("Script Console", "Script Console"));
			// GetTempFileName creates the file, and the finally block deletes it even if an assert
			// fails.
			string file = Path.GetTempFileName();
			try
			{
				Assert.True(FormUtilities.SaveFormData(file, featureForms));
				// Loading on the same platform must leave reader mode off, and a form saved
				// without controller data must come back with null.
				ArrayList loaded = (ArrayList)FormUtilities.LoadFormData(file);

				FormDataObject back = (FormDataObject)loaded[0];
				Assert.Equal("Memory Dump", back.feature);
				Assert.Equal("Memory Dump 2", back.formName);
				Assert.True(back.ControllerData.Equals(form.ControllerData));
				Assert.False(back.ControllerData.m_readerMode);
				Assert.Null(((FormDataObject)loaded[1]).ControllerData);

				// A file that holds a type from outside the program's data is not loaded.
				using (FileStream fs = File.Create(file))
					new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(fs, new ArrayList { new System.Text.StringBuilder("x") });
				// LoadFormData returns null for this file instead of throwing.
				Assert.Null(FormUtilities.LoadFormData(file));
			}
			finally
			{
				File.Delete(file);
			}

			// Data taken on another platform differs.
			ControllerData other = new ControllerData();
			other.m_revKeys = new int[] { 1 };
			Assert.False(other.Equals(form.ControllerData));
		}

		[Fact]
		public void DisplayByteValueReadsTheHexText()
		{
			// A new DisplayByte reads as 0. Value parses the hex text ("1F" gives 0x1F), and
			// setting Value writes it back as two hex digits.
			DisplayByte b = new DisplayByte();
			Assert.Equal(0ul, b.Value);
			b.SetValueState("1F", LANLETRA.HDT.Functions.VALUE_STATUS.REFRESHED);
			Assert.Equal(0x1Ful, b.Value);
			b.Value = 0x20;
			Assert.Equal("20", b.StrValue);
		}

		[Fact]
		public void VirtualGridShowsCellsFromTheBuffer()
		{
			using (HDTGridControl grid = new HDTGridControl())
			{
				grid.RowCount = 1000;
				grid.ColCount = 3;
				int fills = 0;
				string tag = "a";
				// The fill callback labels each cell with tag, its data row (TopRow plus the
				// offset) and its column. The label therefore shows which fill produced a cell,
				// and the fills counter shows whether a read used the cached buffer.
				grid.SetBufferSize(50, delegate(GridDataBuffer buffer)
				{
					fills++;
					for (int i = 0; i < buffer.Buffer.GetLength(0); i++)
					{
						for (int j = 0; j < buffer.Buffer.GetLength(1); j++)
						{
							buffer.Buffer[i, j] = new GridStyleInfo();
							buffer.Buffer[i, j].Text = tag + (buffer.TopRow + i) + ":" + j;
						}
					}
				});

				// Grid row r, column c shows data row r - 1, column c - 1.
				Assert.Equal("a2:1", grid[3, 2].Text);
				// Reading data row 599 loads a 50-row buffer. Rows 600 and 648 then come from it
				// with no new fill, so that buffer covers 599 to 648.
				Assert.Equal("a599:2", grid[600, 3].Text);
				// The next rows come from the same fill.
				int filled = fills;
				Assert.Equal("a600:0", grid[601, 1].Text);
				Assert.Equal("a648:1", grid[649, 2].Text);
				Assert.Equal(filled, fills);

				// Refreshing drops the buffers, so the cells are fetched again.
				tag = "b";
				grid.RefreshVirtualGrid();
				Assert.Equal("b2:1", grid[3, 2].Text);
			}
		}

		[Fact]
		public void GridNarrowerThanThePagePrintsOnOnePage()
		{
			using (GridControl grid = new GridControl())
			{
				grid.ColCount = 2;
				grid.RowCount = 1;
				grid[1, 1].Text = "XMM0";
				grid[1, 2].Text = new string('0', 64);
				HDTPrintDocument doc = (HDTPrintDocument)FormUtilities.GetPrintDocument(grid, "GPRs");
				// PreviewPrintController collects the pages in memory instead of sending them to a
				// printer. After Print, the two columns of the print grid must total 450 to 600
				// units wide, and the preview must hold exactly one page.
				PreviewPrintController pages = new PreviewPrintController();
				doc.PrintController = pages;
				doc.Print();
				Assert.InRange(doc.m_printGrid.Model.ColWidths.GetTotal(0, 2), 450, 600);
				Assert.Single(pages.GetPreviewPageInfo());
			}
		}

		[Fact]
		public void AddressInputReadsSegmentOffsetAndByteCount()
		{
			using (MemoryAddressInput input = new MemoryAddressInput())
			{
				// After Init the input starts in LINEAR mode with 0x200 bytes.
				input.Init(Platform.Current[0, 0], false);
				Assert.Equal(ADDRESS_TYPE.LINEAR, input.AddrType);
				Assert.Equal(0x200u, input.NumOfBytes);

				input.AddrType = ADDRESS_TYPE.LOGICAL;
				Assert.Equal("HHHH:HHHHHHHHHHHHHHHH", input.AddrMask);
				input.GridCtrl[1, 2].Text = "0010:0000000000400000";
				input.NumOfBytes = 0x1000;
				// GetMemInputs splits the row 1 text at the colon into segment 0x10 and offset
				// 0x400000. The byte count appears in row 3 as eight hex digits.
				MemoryInputs inputs = input.GetMemInputs();
				Assert.Equal(ADDRESS_TYPE.LOGICAL, inputs.AddressType);
				Assert.Equal(0x10ul, inputs.Segment);
				Assert.Equal(0x400000ul, inputs.SegmentOffset);
				Assert.Equal(0x1000u, inputs.NumBytes);
				Assert.Equal("00001000", input.GridCtrl[3, 2].Text);

				// Physical and linear addresses have no segment.
				input.AddrType = ADDRESS_TYPE.PHYSICAL;
				// The segment digits are dropped from the text, and SegValue reads as all ones.
				Assert.Equal("0000000000400000", input.GridCtrl[1, 2].Text);
				Assert.Equal(0xFFFFFFFFFFFFFFFFul, input.SegValue);
				Assert.Equal(0x400000ul, input.SegOffsetValue);
			}
		}
	}
}
