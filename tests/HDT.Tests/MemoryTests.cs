/*
 * Exercises the memory features on node 0, core 0 of the target: tests write their own bytes at
 * physical addresses, then check what a form or controller reads, finds, saves or writes. The
 * helpers find controls by type and name, feed key presses to grid cells through the protected
 * Control handlers, and answer the next modal dialog from a timer, which must be started before
 * the click that opens the dialog. The tests share the target with the main-window tests through
 * the Target collection. Those that resume cores or set static switches put them back in finally
 * blocks.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using LANLETRA.HDT.Features.BinaryFileDownload;
using LANLETRA.HDT.Features.MemoryDump;
using LANLETRA.HDT.Features.TargetMemorySearch;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Caches;
using LANLETRA.HDT.HDTLib.Memory;
using Xunit;

namespace HDT.Tests
{
	/// <summary>The memory jobs: Memory Dump, Target Memory Search, Binary File Download.</summary>
	[Collection("Target")]
	public class MemoryTests
	{
		/// <summary>
		/// Searches depth-first in control order, testing a control before its children; the first
		/// match wins, and null is returned when none matches.
		/// </summary>
		static T Find<T>(Control root, string name = null) where T : Control
		{
			foreach (Control c in root.Controls)
			{
				if (c is T && (name == null || c.Name == name)) return (T)c;
				T inner = Find<T>(c, name);
				if (inner != null) return inner;
			}
			return null;
		}

		/// <summary>
		/// The writer is left undisposed, and Flush pushes its buffered text into the stream before
		/// the bytes are decoded as UTF-8.
		/// </summary>
		static string Text(Action<StreamWriter> save)
		{
			MemoryStream ms = new MemoryStream();
			StreamWriter sw = new StreamWriter(ms);
			save(sw);
			sw.Flush();
			return System.Text.Encoding.UTF8.GetString(ms.ToArray());
		}

		// Keys as the program gets them: to the grid, or to the cell's edit box while it edits.
		internal static void Type(HDTGridControl g, int row, int col, string keys)
		{
			g.Focus();
			g.CurrentCell.MoveTo(row, col);
			System.Reflection.MethodInfo press = typeof(Control).GetMethod("OnKeyPress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			// Each key is routed on its own because an earlier key can start the cell's edit,
			// after which the remaining keys must reach the edit box.
			foreach (char k in keys)
				press.Invoke(g.CurrentCell.IsEditing ? ((Syncfusion.Windows.Forms.Grid.GridTextBoxCellRenderer)g.CurrentCell.Renderer).TextBox : (Control)g, new object[] { new KeyPressEventArgs(k) });
		}

		// A key pressed in the edit box of the cell being edited (Enter, Escape).
		internal static void Press(HDTGridControl g, Keys key)
		{
			// The current cell must be editing with a text box renderer, or the cast fails.
			KeyDown(((Syncfusion.Windows.Forms.Grid.GridTextBoxCellRenderer)g.CurrentCell.Renderer).TextBox, key);
		}

		// A key pressed in a control (a grid, a drop-down list).
		internal static void KeyDown(Control c, Keys key)
		{
			// OnKeyDown is protected, so it is reached by reflection on Control and runs the
			// control's own override.
			typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(c, new object[] { new KeyEventArgs(key) });
		}

		// Runs act on the next modal dialog the code opens (a progress bar does not count).
		static void OnDialog(Action<Form> act)
		{
			Timer t = new Timer { Interval = 50 };
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					// Any modal form except the progress bar counts, and the first one found in
					// OpenForms is taken.
					if (f.Modal && !(f is LANLETRA.HDT.HDTLib.SmartProgressBar.FrmSmartProgressBar))
					{
						// The timer is stopped before act runs, so a dialog is handled once. It is
						// not disposed and keeps polling until some dialog appears.
						t.Stop();
						act(f);
						return;
					}
				}
			};
			t.Start();
		}

		[Fact]
		public void MemoryDumpShowsEditsAndWritesTargetMemory()
		{
			Core core = Platform.Current[0, 0];
			new MemoryAccess(core, 0x300000ul, 0ul).WriteTarget(new byte[] { 0x48, 0x44, 0x54, 0x21, 1, 2, 3, 4 });
			using (MemDumpForm form = new MemDumpForm("Memory Dump", new MDController()))
			{
				MemoryAddressInput input = Find<MemoryAddressInput>(form);
				input.AddrType = ADDRESS_TYPE.PHYSICAL;
				input.SegOffsetValue = 0x300000;
				input.NumOfBytes = 0x10;
				form.HDTFeatureController.ReadClickAction();
				// Groups are 16-bit with the lowest byte first, so bytes 48 44 show as 4448, and
				// the text column shows the same bytes as characters.
				Assert.Contains("0000 4448 2154 0201 0403 0000 0000 0000 0000 HDT!", Text(form.SaveToText));
				// Columns narrower than a byte still save (one byte each).
				MemoryAccess small = new MemoryAccess(core, 0x300000ul, 0ul);
				small.ReadTarget(4);
				// The save runs in a task, so a save that never returns fails the test after five
				// seconds instead of hanging it.
				Assert.True(System.Threading.Tasks.Task.Run(() => MemoryController.SaveToText(small, new StreamWriter(Stream.Null), 4, 4)).Wait(5000));

				// A value typed into the grid is written by Write Changes.
				HDTGridControl grid = Find<HDTGridControl>(form, "GridMemData");
				// Read as a 16-bit group, "4241" is the bytes 41 42, which replace the first two
				// bytes.
				Type(grid, 1, 3, "4241");
				Assert.True(form.HDTFeatureController.WriteChangeEnabled);
				form.HDTFeatureController.WriteClickAction();
				MemoryAccess back = new MemoryAccess(core, 0x300000ul, 0ul);
				back.ReadTarget(8);
				Assert.Equal(new byte[] { 0x41, 0x42, 0x54, 0x21, 1, 2, 3, 4 }, back.GetMemBytes());

				// Fill Memory asks for a value and fills the whole range with it.
				form.Show();
				// Registered before the click below, because the dialog opens only inside that
				// click.
				OnDialog(dlg =>
				{
					Find<HDTGridControl>(dlg, "gridValue")[1, 1].Text = "55AA";
					Find<Button>(dlg, "buttonOK").PerformClick();
				});
				Find<Button>(form, "buFillMem_BP").PerformClick();
				form.HDTFeatureController.WriteClickAction();
				back = new MemoryAccess(core, 0x300000ul, 0ul);
				back.ReadTarget(0x11);
				// Read as a 16-bit group, "55AA" is the bytes AA 55, repeated over the range.
				Assert.Equal(new byte[] { 0xAA, 0x55, 0xAA, 0x55 }, back.GetMemBytes(0, 4));
				// The range is 0x10 bytes, so offsets 14 and 15 are filled while offset 16, just
				// past the range, is untouched.
				Assert.Equal(new byte[] { 0xAA, 0x55, 0x00 }, back.GetMemBytes(14, 3));
			}
		}

		[Fact]
		public void MemoryDumpNumBytesCanBeRetypedAfterRefresh()
		{
			using (MemDumpForm form = new MemDumpForm("Memory Dump", new MDController()))
			{
				MemoryAddressInput input = Find<MemoryAddressInput>(form);
				HDTGridControl grid = Find<HDTGridControl>(input, "GridMemAddr");
				// Row 3, column 2 of the address grid is the byte count.
				Type(grid, 3, 2, "00000040");
				form.HDTFeatureController.ReadClickAction();
				// Typed into again, the cell takes the digits from its first one.
				Type(grid, 3, 2, "00000010");
				// The second typing replaced the earlier digits instead of adding to them, so the
				// count is 0x10.
				Assert.Equal(0x10u, input.NumOfBytes);
			}
		}

		[Fact]
		public void TargetMemorySearchFindsHexBytesAndStrings()
		{
			Core core = Platform.Current[0, 0];
			byte[] data = new byte[0x40];
			System.Text.Encoding.ASCII.GetBytes("Hello HDT").CopyTo(data, 0x08);
			new byte[] { 0x44, 0x33, 0x22, 0x11 }.CopyTo(data, 0x21);
			System.Text.Encoding.ASCII.GetBytes("Hello HDT").CopyTo(data, 0x30);
			new MemoryAccess(core, 0x310000ul, 0ul).WriteTarget(data);
			using (FrmTargetMemorySearch form = new FrmTargetMemorySearch("Target Memory Search", new TargetMemorySearchController()))
			{
				form.Show();
				MemoryAddressInput input = Find<MemoryAddressInput>(form);
				input.AddrType = ADDRESS_TYPE.PHYSICAL;
				input.SegOffsetValue = 0x310000;
				input.NumOfBytes = 0x40;
				HDTGridControl search = Find<HDTGridControl>(form, "gcSearchData");
				HDTGridControl result = Find<HDTGridControl>(form, "gcSearchResult");

				// Hex groups of the display size are read lowest byte first. The typed bytes are in the
				// cell when Refresh, which takes the focus, is clicked.
				Type(search, 1, 2, "11223344");
				Button refresh = Find<Button>(form, "buRead");
				refresh.Focus();
				refresh.PerformClick();
				Assert.Equal(1, result.RowCount);
				// The group "11223344" is the bytes 44 33 22 11, found only at offset 0x21, so
				// 0x310000 + 0x21 = 0x310021.
				Assert.Equal("00310021", result[1, 1].Text);
				// The search leaves the byte count as it was set.
				Assert.Equal(0x40u, input.NumOfBytes);

				((RadioButton)search[2, 1].Control).PerformClick();
				// Row 2's radio button switches the search to a string, and its two copies give
				// two rows in address order.
				search[2, 2].Text = "Hello HDT";
				form.HDTFeatureController.ReadClickAction();
				Assert.Equal(2, result.RowCount);
				Assert.Equal("00310008", result[1, 1].Text);
				Assert.Equal("00310030", result[2, 1].Text);
			}
		}

		[Fact]
		public void BinaryFileDownloadDumpsCopiesCachesAndLoadsMicrocode()
		{
			Core core = Platform.Current[0, 0];
			byte[] data = new byte[0x40];
			for (int i = 0; i < data.Length; i++) data[i] = (byte)(0x80 + i);
			string file = Path.GetTempFileName();
			try
			{
				using (FrmBinaryFileDownload form = new FrmBinaryFileDownload("Binary File Download", new BinaryFileDownloadController()))
				{
					form.Show();
					ComboBox mode = Find<ComboBox>(form, "comboBoxBFD");
					MemoryAddressInput input = Find<MemoryAddressInput>(form);
					HDTGridControl cacheInput = Find<HDTGridControl>(form, "hdtGridControl1");
					Find<TextBox>(form, "tbFilePath").Text = file;
					Button execute = Find<Button>(form, "buExecute");

					// Target memory to a file, and a file to target memory.
					new MemoryAccess(core, 0x320000ul, 0ul).WriteTarget(data);
					input.AddrType = ADDRESS_TYPE.PHYSICAL;
					input.SegOffsetValue = 0x320000;
					input.NumOfBytes = 0x40;
					// At index 0 the range is dumped into the file; index 1 loads the file at the
					// new address.
					execute.PerformClick();
					Assert.Equal(data, File.ReadAllBytes(file));
					mode.SelectedIndex = 1;
					input.SegOffsetValue = 0x320100;
					execute.PerformClick();
					MemoryAccess back = new MemoryAccess(core, 0x320100ul, 0ul);
					back.ReadTarget(0x40);
					Assert.Equal(data, back.GetMemBytes());

					// The file into the ICache and the DCache: data banks and a valid tag.
					for (int m = 2; m <= 3; m++)
					{
						mode.SelectedIndex = m;
						cacheInput[1, 2].Text = "0000000000123440";
						execute.PerformClick();
						// The count shown after execution is 0x40, the file's length.
						Assert.Equal("0x40", cacheInput[2, 2].Text);
						CacheArray tags = core.CacheArray.CacheArrayByID(m == 2 ? CACHES.ICacheTagAArray : CACHES.DCacheTagAArray);
						CacheArray lines = core.CacheArray.CacheArrayByID(m == 2 ? CACHES.ICacheDataArray : CACHES.DCacheDataArray);
						tags.Read();
						lines.Read();
						Assert.Equal(0x24ul, tags.GetField("Tag").Value);
						Assert.Equal(1ul, tags.GetField("V").Value);
						// Data holds the file's last eight bytes, B8 to BF, read lowest byte first
						// as one 64-bit value.
						Assert.Equal(0xBFBEBDBCBBBAB9B8ul, lines.GetField("Data").Value);
					}

					// Microcode: the file goes to memory and its address into every core's patch loader.
					mode.SelectedIndex = 4;
					// With every node and core chosen, the patch address goes to both cores, and
					// each is read back below.
					Find<CheckBox>(form, "cbPatchAllNodeCore").Checked = true;
					input.SegOffsetValue = 0x328000;
					execute.PerformClick();
					foreach (Core c in new[] { core, Platform.Current[0, 1] })
					{
						ArrayList read = new ArrayList();
						read.Add(new BatchElement { CPUMask = c.CoreMask, Address = 0xC0010020, AddrType = 3, OpType = 0, sizeInBits = 64 });
						// A 64-bit batch read of that address on each core's mask returns the
						// memory address the file was loaded at.
						Assert.Equal(0x328000ul, JTagLib.Current.HDT_DoBatch(read)[0].Value);
					}
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void SavedMemoryDumpRestoresItsBufferAtItsAddress()
		{
			Core core = Platform.Current[0, 0];
			byte[] saved = { 1, 2, 3, 4, 5, 6, 7, 8 };
			new MemoryAccess(core, 0x330000ul, 0ul).WriteTarget(saved);
			string file = Path.GetTempFileName();
			try
			{
				using (MemDumpForm form = new MemDumpForm("Memory Dump", new MDController()))
				{
					MemoryAddressInput input = Find<MemoryAddressInput>(form);
					input.AddrType = ADDRESS_TYPE.PHYSICAL;
					input.SegOffsetValue = 0x330000;
					input.NumOfBytes = 8;
					form.HDTFeatureController.ReadClickAction();
					Assert.True(FormUtilities.SaveFormData(file, form.FormData));
				}
				// The target is zeroed so only the write from the loaded form can bring the bytes
				// back.
				new MemoryAccess(core, 0x330000ul, 0ul).WriteTarget(new byte[8]);

				// A loaded file shows its own address and bytes, ready to be written back.
				using (MemDumpForm form = new MemDumpForm("Memory Dump", new MDController()))
				{
					form.FormData = (FormDataObject)FormUtilities.LoadFormData(file);
					MemoryAddressInput input = Find<MemoryAddressInput>(form);
					Assert.Equal(0x330000ul, input.SegOffsetValue);
					Assert.Equal(ADDRESS_TYPE.PHYSICAL, input.AddrType);
					// Write Changes is enabled straight after loading, without a read.
					Assert.True(form.HDTFeatureController.WriteChangeEnabled);
					form.HDTFeatureController.WriteClickAction();
				}
				MemoryAccess back = new MemoryAccess(core, 0x330000ul, 0ul);
				back.ReadTarget(8);
				Assert.Equal(saved, back.GetMemBytes());
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void TargetOutOfHdtModeIsReported()
		{
			ulong all = JTagLib.Current.AllCPUs;
			// All cores are resumed so each feature below finds the target outside HDT mode.
			Assert.True(JTagOperation.MiscFunction(all, MISC_FUNCTION.RESUME));
			try
			{
				// Memory Dump shows the controller's message in a box.
				bool shown = false;
				MDController dump = new MDController();
				using (MemDumpForm form = new MemDumpForm("Memory Dump", dump))
				{
					form.Show();
					// The handler records that the dialog was shown and closes it.
					OnDialog(dlg => { shown = true; dlg.Close(); });
					form.HDTFeatureController.ReadClickAction();
				}
				Assert.True(shown);
				Assert.Equal("The target is not in HDT mode!", dump.ErrorMessage);

				TargetMemorySearchController search = new TargetMemorySearchController();
				MemoryInputs inputs = new MemoryInputs(Platform.Current[0, 0]);
				inputs.AddressType = ADDRESS_TYPE.PHYSICAL;
				inputs.NumBytes = 0x100;
				Assert.Equal("The target is not in HDT mode!", search.SearchMemory(inputs, "HDT"));
				// No bytes are counted as searched while the target is not halted.
				Assert.Equal(0u, search.BytesSearched);

				// The microcode patch throws instead of returning a message.
				Assert.ThrowsAny<Exception>(() => new BinaryFileDownloadController().DoMicrocodePatch(new byte[4], 0x1000, 0, 1));
			}
			finally
			{
				// DBReq is asserted on all cores to halt them again for the following tests.
				Assert.True(JTagOperation.AssertDBReqAll(true));
			}
		}

		[Fact]
		public void DisplaySizeSetsColumnsAndRegroupsSearchBytes()
		{
			// A dump row keeps at least 16 bytes: the column count follows the display size.
			using (MemDumpForm form = new MemDumpForm("Memory Dump", new MDController()))
			{
				MemoryAddressInput input = Find<MemoryAddressInput>(form);
				NumericUpDown columns = Find<NumericUpDown>(form);
				input.DisplaySize = DataDisplayType.DISP_8BIT;
				// With 8-bit cells, 16 columns give 16 bytes.
				Assert.Equal(16m, columns.Value);
				input.DisplaySize = DataDisplayType.DISP_80BIT;
				// 80-bit cells are 10 bytes each, and 2 columns give 20 bytes, the fewest that
				// reach 16.
				Assert.Equal(2m, columns.Value);
			}

			// Search bytes keep their order when the groups change size; a short group is padded.
			Core core = Platform.Current[0, 0];
			new MemoryAccess(core, 0x350010ul, 0ul).WriteTarget(new byte[] { 0x44, 0x33, 0x22, 0x11, 0x88, 0x77, 0x66, 0x55, 0x23, 0x01 });
			using (FrmTargetMemorySearch form = new FrmTargetMemorySearch("Target Memory Search", new TargetMemorySearchController()))
			{
				form.Show();
				MemoryAddressInput input = Find<MemoryAddressInput>(form);
				HDTGridControl search = Find<HDTGridControl>(form, "gcSearchData");
				HDTGridControl result = Find<HDTGridControl>(form, "gcSearchResult");
				input.AddrType = ADDRESS_TYPE.PHYSICAL;
				input.SegOffsetValue = 0x350000;
				input.NumOfBytes = 0x40;
				search[1, 2].Text = "11223344 55667788 123";
				input.DisplaySize = DataDisplayType.DISP_16BIT;
				// The 32-bit groups are the bytes 44 33 22 11 88 77 66 55, and "123" is the bytes
				// 23 01. Regrouped by two bytes they read 3344 1122 7788 5566, and the short group
				// keeps its text.
				Assert.Equal("3344 1122 7788 5566 123", search[1, 2].Text.Trim());
				form.HDTFeatureController.ReadClickAction();
				Assert.Equal(1, result.RowCount);
				// Those ten bytes were written at 0x350010.
				Assert.Equal("00350010", result[1, 1].Text);
			}
		}

		[Fact]
		public void SearchFindsPatternAcrossReadChunks()
		{
			Core core = Platform.Current[0, 0];
			// "HDT!" runs from 0x360FFE to 0x361001, across the 0x361000 boundary.
			new MemoryAccess(core, 0x360FFEul, 0ul).WriteTarget(System.Text.Encoding.ASCII.GetBytes("HDT!"));
			TargetMemorySearchController search = new TargetMemorySearchController();
			search.UseSmartProgressBar = true;
			MemoryInputs inputs = new MemoryInputs(core);
			inputs.AddressType = ADDRESS_TYPE.PHYSICAL;
			inputs.SegmentOffset = 0x360000;
			inputs.NumBytes = 0x1800;
			// An empty string is the success result.
			Assert.Equal("", search.SearchMemory(inputs, "HDT!"));
			Assert.Equal(new[] { "00360FFE" }, search.AddressList.ToArray());
			// All 0x1800 bytes are counted, not only those up to the hit.
			Assert.Equal(0x1800u, search.BytesSearched);

			Assert.Equal("No string data to search", search.SearchMemory(inputs, ""));
			Assert.Equal("No Data to search", search.SearchMemory(inputs, new byte[0]));
			// A rejected search leaves no addresses from the previous search.
			Assert.Empty(search.AddressList);

			// A broken partial match falls back to the overlapping start.
			new MemoryAccess(core, 0x361400ul, 0ul).WriteTarget(System.Text.Encoding.ASCII.GetBytes("AAAB"));
			inputs.SegmentOffset = 0x361400;
			inputs.NumBytes = 4;
			Assert.Equal("", search.SearchMemory(inputs, "AAB"));
			// At 0x361400, "AA" matches but the third byte, A, fails against B. The scan restarts
			// at offset 1, where "AAB" matches, giving 0x361401.
			Assert.Equal(new[] { "00361401" }, search.AddressList.ToArray());
		}

		[Fact]
		public void LargeFilesGoToAndFromTargetInSteps()
		{
			// The program reads and writes 0x2000 bytes or more in progress-bar steps.
			MemoryController.UseSPB = true;
			byte[] data = new byte[0x2345];
			// The fixed seed gives the same bytes on every run.
			new Random(7).NextBytes(data);
			string file = Path.GetTempFileName(), dump = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(file, data);
				MemoryInputs inputs = new MemoryInputs(Platform.Current[0, 0]);
				inputs.AddressType = ADDRESS_TYPE.PHYSICAL;
				inputs.SegmentOffset = 0x370000;
				using (FileStream fs = new FileStream(file, FileMode.Open))
				{
					Assert.Equal(MEM_WARNING_CODE.ACCESS_OK, MemoryController.Write(inputs, fs).WarningCode);
				}
				// Write sets the input's byte count to the file length, and the read below then
				// uses that count.
				Assert.Equal((uint)data.Length, inputs.NumBytes);
				using (FileStream fs = new FileStream(dump, FileMode.Create))
				{
					Assert.Equal(data.Length, MemoryController.Read(inputs, fs).DataCount);
				}
				Assert.Equal(data, File.ReadAllBytes(dump));
			}
			finally
			{
				// UseSPB is static, so it is reset for the tests that follow.
				MemoryController.UseSPB = false;
				File.Delete(file);
				File.Delete(dump);
			}
		}
	}
}
