/*
 * Tests the cache features against the shared target: the cache and TLB array windows and their
 * controllers, the cache line translation windows, the Cache Diagnostic Loader, and ICache
 * disassembly. The helpers at the top read and write registers on node 0 through ReadTarget and
 * WriteTarget, and assert that each call succeeds. They also find controls by name and read
 * private fields by reflection. Tests that change target state put it back in finally blocks, or
 * run inside Restoring with DiagRegs. Restoring saves both cores' values, halts the cores again if
 * needed and writes the values back. Diag builds diagnostic images in memory with the 64-byte
 * header the loader parses.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LANLETRA.HDT.Features.CacheArrayFeature;
using LANLETRA.HDT.Features.CacheDiagnosticLoader;
using LANLETRA.HDT.Features.Disassembly;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Caches;
using Xunit;

namespace HDT.Tests
{
	/// <summary>The cache jobs: cache and TLB arrays, cache line translation, Cache Diagnostic Loader,
	/// ICache Disassembly. The stand-in keeps one value per array entry; an array's data register
	/// reads the entry last addressed (or the value last written).</summary>
	[Collection("Target")]
	public class CacheTests
	{
		/// <summary>
		/// Register IDs used to check what an array write reached: DcTagData is read after DCache
		/// tag writes, IcData after ICache data writes.
		/// </summary>
		const string DcTagData = "A00C00121A2", IcData = "A08C00121D2";

		/// <summary>
		/// Platform.Current is indexed [node, core], so every helper here works on node 0.
		/// </summary>
		static Register Reg(int core, string id) { return Platform.Current[0, core].RegisterArray.RegByID(id); }

		/// <summary>
		/// A failed target read fails the test instead of returning a stale Value.
		/// </summary>
		static ulong Get(int core, string id) { Register r = Reg(core, id); Assert.True(r.ReadTarget()); return r.Value; }

		/// <summary>
		/// Value is assigned before WriteTarget, which sends the assigned value; a failed write
		/// fails the test.
		/// </summary>
		static void Set(int core, string id, ulong value) { Register r = Reg(core, id); r.Value = value; Assert.True(r.WriteTarget()); }

		/// <summary>
		/// Searches nested controls too and takes the first match; a name that is not found throws
		/// on the [0] index.
		/// </summary>
		static T Find<T>(Control form, string name) where T : Control { return (T)form.Controls.Find(name, true)[0]; }

		static object Field(object o, string name)
		{
			// Walks up the base types because GetField with NonPublic | Instance does not return
			// private fields declared on a base class.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
				if (f != null) return f.GetValue(o);
			}
			// Returns null instead of throwing, so callers must know the field exists.
			return null;
		}

		static string[] Headers(HDTGridControl grid)
		{
			string[] h = new string[grid.ColCount];
			// Header text is in row 0 and columns are 1-based, so with ColCount 4 the cells
			// grid[0,1] to grid[0,4] fill h[0] to h[3].
			for (int col = 1; col <= grid.ColCount; col++) h[col - 1] = grid[0, col].Text;
			return h;
		}

		/// <summary>Restores the registers a diagnostic run changes, so other tests see the reset state.</summary>
		static void Restoring(Action body, params string[] ids)
		{
			// Indexed [core, register] and covers cores 0 and 1 only.
			ulong[,] saved = new ulong[2, ids.Length];
			for (int core = 0; core < 2; core++)
				for (int i = 0; i < ids.Length; i++) saved[core, i] = Get(core, ids[i]);
			// The finally part runs even when an assert in body throws, so a failed test still
			// restores the registers.
			try { body(); }
			finally
			{
				// A diagnostic run can leave the cores running, so debug mode is entered again
				// before the saved values are written.
				if (!JTagOperation.IsDBReadyAssertedAll()) JTagOperation.EnterHDTDebugModeAll();
				for (int core = 0; core < 2; core++)
					for (int i = 0; i < ids.Length; i++) Set(core, ids[i], saved[core, i]);
			}
		}

		/// <summary>
		/// The registers Restoring saves around the loader tests, on both cores.
		/// </summary>
		static readonly string[] DiagRegs = { "10000000000", "10000000001", "10000000002", "10000000003", "10000000004",
			"10000000005", "10000000006", "10000000007", "10000000009", "20000000000", "300C001100A", "300000002FF" };

		// ---- cache and TLB arrays ----

		[Fact]
		public void CacheArrayWindowShowsOneWayAndWritesAnEditedEntry()
		{
			// The generic array window driven by DCacheDataController; the first argument is the
			// feature name.
			FrmCacheDataArray form = new FrmCacheDataArray("DCache Data", new DCacheDataController());
			HDTGridControl grid = Find<HDTGridControl>(form, "gcCacheArray");
			// Reads the array from the target into the grid.
			form.HDTFeatureController.ReadClickAction();
			Assert.Equal(new[] { "WAY", "Index", "Bank", "Data" }, Headers(grid));
			Assert.Equal(512 * 8, grid.RowCount);		// Index bits 6..14, Bank bits 3..5
			// Rows list the banks fastest. Row 10 is entry 9, so the index is 9 / 8 = 1, shown as
			// 001, and the bank is 9 % 8 = 1.
			Assert.Equal("001", grid[10, 2].Text);
			Assert.Equal("1", grid[10, 3].Text);

			((HDTGridTextBoxObject)grid[2, 4].Tag).Data = "1122334455667788";
			// Setting the cell object's Data marks the entry as changed, which is what enables
			// Write Changes.
			Assert.True(form.HDTFeatureController.WriteChangeEnabled);
			form.HDTFeatureController.WriteClickAction();
			// After the write nothing is pending, so the button is disabled again.
			Assert.False(form.HDTFeatureController.WriteChangeEnabled);
			form.HDTFeatureController.ReadClickAction();		// read back at its own index and bank only
			Assert.Equal("1122334455667788", ((HDTGridTextBoxObject)grid[2, 4].Tag).Data);
			// Row 1 (bank 0 of the same index) and row 10 (another index) must keep their own
			// values, which shows the write addressed only row 2's index and bank.
			Assert.NotEqual("1122334455667788", ((HDTGridTextBoxObject)grid[1, 4].Tag).Data);
			Assert.NotEqual("1122334455667788", ((HDTGridTextBoxObject)grid[10, 4].Tag).Data);
		}

		[Fact]
		public void EscapeAfterTypingShowsTheValueThatWriteChangesWrites()
		{
			FrmCacheDataArray form = new FrmCacheDataArray("DCache Data", new DCacheDataController());
			// Keystrokes need a shown window with created handles.
			form.Show();
			try
			{
				HDTGridControl grid = Find<HDTGridControl>(form, "gcCacheArray");
				form.HDTFeatureController.ReadClickAction();
				MemoryTests.Type(grid, 3, 4, "56");
				// Escape ends the edit. The cell must then show the same text as its object's
				// Data, the value Write Changes sends.
				MemoryTests.Press(grid, Keys.Escape);
				Assert.False(grid.CurrentCell.IsEditing);
				Assert.Equal(((HDTGridTextBoxObject)grid[3, 4].Tag).Data, grid[3, 4].Text);
				form.HDTFeatureController.WriteClickAction();
				form.HDTFeatureController.ReadClickAction();
				// The typed "56" is written zero-padded to 16 hex digits.
				Assert.Equal("0000000000000056", grid[3, 4].Text);
			}
			finally { form.Close(); }
		}

		[Fact]
		public void ArrayWithoutDataFieldShowsEveryFieldAndSavedDataOfAnotherPlatformIsReadOnly()
		{
			// This controller's array has no data field, so every field gets its own column.
			DCacheTagAController c = new DCacheTagAController();
			FrmCacheDataArray form = new FrmCacheDataArray("DCache Tag A", c);
			Assert.Equal(new[] { "WAY", "Index", "V", "State", "Tag" }, Headers(Find<HDTGridControl>(form, "gcCacheArray")));

			FormDataObject saved = new FormDataObject("DCache Tag A", form.Name);
			saved.ControllerData = new DCacheTagAController().ControllerData;
			// Gives the saved data a revision key of its own. Assigning it as FormData must switch
			// the controller to reader mode and disable the buttons.
			saved.ControllerData.m_revKeys = new[] { 70000 };
			form.FormData = saved;
			Assert.True(c.ReaderMode);
			Assert.False(form.HDTFeatureController.ButtonsEnabled);
			// Data taken from a fresh controller on the current platform leaves a controller
			// writable.
			DCacheTagAController same = new DCacheTagAController();
			same.ControllerData = new DCacheTagAController().ControllerData;
			Assert.False(same.ReaderMode);
		}

		[Fact]
		public void WriteChangesWritesOnlyEditedEntriesAndWriteAllMarksEveryEntry()
		{
			ICacheDataController c = new ICacheDataController();
			c.ReadCache(0, 0, 1);
			// Entry 5 is edited and entry 0 is left alone, so the states of the two can be
			// compared after each write.
			CacheData edited = (CacheData)c.Data[5], other = (CacheData)c.Data[0];
			CacheDisplayField data = c.Fields[3];
			// Changing the bits alone is not enough: SetDirty marks the field so that WriteChanges
			// picks this entry up.
			edited.Data.SetBits(0xABCDul, data.StartBit, data.EndBit);
			edited.SetDirty(data.FieldIndex);

			// Sends only the dirty entries to core 1; the ICache data register on core 1 must then
			// hold 0xABCD.
			c.WriteChanges(0, 1);
			Assert.Equal(0xABCDul, Get(1, IcData));
			Assert.Equal(VALUE_STATUS.WRITTEN, edited.GetDataState(data.FieldIndex));
			// An entry that was only read stays REFRESHED after WriteChanges.
			Assert.Equal(VALUE_STATUS.REFRESHED, other.GetDataState(data.FieldIndex));

			// Marks every entry as written, whether dirty or not.
			c.WriteAllToAllCores(0);
			Assert.Equal(VALUE_STATUS.WRITTEN, other.GetDataState(data.FieldIndex));
			Assert.Equal(0ul, Get(1, IcData));		// the last entry of the way, written to core 1 too
		}

		// ---- cache line translation ----

		/// <summary>The main window's part: opens the named feature with the controller the list names.</summary>
		class App : IHDTApplication
		{
			/// <summary>
			/// Holds the list passed to CreateFeature so the test can check what the translator
			/// handed over.
			/// </summary>
			public ArrayList Items;
			public Form CreateFeature(string featureName, bool show, ArrayList objects)
			{
				Items = objects;
				// Builds a DCache line view whatever the feature name is.
				FrmCacheLineTrans f = new FrmCacheLineTrans(featureName, new DCLTController());
				f.InitializeForm(objects);
				return f;
			}
			/// <summary>
			/// Forwards with an empty list.
			/// </summary>
			public Form CreateFeature(string featureName, bool show) { return CreateFeature(featureName, show, new ArrayList()); }
			public ArrayList GetFeatures() { return new ArrayList(); }
			public bool PollDBReadyButtonChecked { get; set; }
			public bool TriggerOutOnDBRdyChecked { get; set; }
			public FeatureRoot GetFeatureRoot(string featureName) { return null; }
		}

		[Fact]
		public void TranslatorShowsLinearEqualsPhysicalAndOpensTheLineView()
		{
			// The application is global and shared with other tests, so the old one is put back in
			// finally.
			IHDTApplication before = HDTGlobals.HDTApplication;
			App app = new App();
			HDTGlobals.HDTApplication = app;
			try
			{
				FrmCLTAll form = new FrmCLTAll("Cache Line Translator", new CacheLineTransController());
				form.Show();
				Find<MemoryAddressInput>(form, "memoryAddressInput").SegOffsetValue = 0x12345;
				Find<CheckBox>(form, "cbDCache").Checked = true;
				Find<Button>(form, "buTranslate").PerformClick();
				// The target is in real mode after reset, so the translator reports the same value
				// for linear and physical.
				Assert.Equal("00012345 (Linear) = 00012345 (Physical)", Find<Label>(form, "laAddress").Text);
				// The first four items are node, core, linear and physical address, the order the
				// line view test below feeds back in.
				Assert.Equal(new object[] { 0, 0, 0x12345ul, 0x12345ul }, app.Items.GetRange(0, 4).ToArray());
				form.Dispose();

				// Opened with a saved core, the address input works on that core.
				PropertyPage.SetInt("Cache Line Translator", "Open with Core", 1);
				form = new FrmCLTAll("Cache Line Translator", new CacheLineTransController());
				Assert.Same(Platform.Current[0, 1], Find<MemoryAddressInput>(form, "memoryAddressInput").core);
				form.Dispose();
			}
			finally
			{
				PropertyPage.SetInt("Cache Line Translator", "Open with Core", 0);
				HDTGlobals.HDTApplication = before;
			}
		}

		[Fact]
		public void LineViewReadsTheLineAtTheAddressLinearForL1PhysicalForL2()
		{
			// Node 0, core 1, linear 0x40, physical 0x12345.
			ArrayList items = new ArrayList { 0, 1, 0x40ul, 0x12345ul };
			FrmCacheLineTrans l1 = new FrmCacheLineTrans("DCache Line Translator", new DCLTController());
			l1.InitializeForm(items);
			// An L1 view shows the linear address.
			Assert.Equal("40", Find<TextBox>(l1, "tbAddress").Text);
			Assert.Equal(1, l1.HDTFeatureController.GetSelectedCore());
			Assert.Equal(new[] { "DCache Tag A", "DCache Tag C", "DCache Data", "DCache L1 TLB A" },
				Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => Find<TabControl>(l1, "tcArrays").TabPages[i].Text));

			L2CLTController c = new L2CLTController();
			FrmCacheLineTrans l2 = new FrmCacheLineTrans("L2 Cache Line Translator", c);
			l2.InitializeForm(items);
			// An L2 view works on the physical address instead.
			Assert.Equal("Physical Address", Find<Label>(l2, "laAddress").Text);
			Assert.Equal(16, c.Data(0, 1, 0).Count);						// one tag per way
			Assert.Equal(16 * 8, c.Data(0, 1, 1).Count);					// every bank of every way
			// 0x12345 >> 6 = 0x48D, and keeping ten bits (6 to 15) gives 0x08D.
			Assert.Equal(0x8Dul, ((CacheData)c.Data(0, 1, 1)[9]).Data.GetBits(6, 15));	// bits 6..15 of 12345
		}

		[Fact]
		public void LineChangesGoToEveryCoreOfTheNode()
		{
			DCLTController c = new DCLTController();
			c.ReadCache(0, 0, 0x12345);
			// Entry 1 of array 0, the tag array.
			CacheData tag = (CacheData)c.Data(0, 0, 0)[1];
			// The tag array's field 2. Its bit arrives in bit 0 of the tag data register, as the
			// asserts check.
			CacheDisplayField v = c.Fields[0][2];
			tag.Data.SetBits(1, v.StartBit, v.EndBit);
			tag.SetDirty(v.FieldIndex);

			// Sends the dirty entry to every core of node 0, so both cores' registers change.
			c.WriteChangesToAllCores(0, 0);
			Assert.Equal(1ul, Get(0, DcTagData) & 1);
			Assert.Equal(1ul, Get(1, DcTagData) & 1);

			// Again: the next write goes to the same cores.
			tag.Data.SetBits(0, v.StartBit, v.EndBit);
			tag.SetDirty(v.FieldIndex);
			c.WriteChangesToAllCores(0, 0);
			// A second write must reach core 1 as well, so the list of cores is not used up by the
			// first write.
			Assert.Equal(0ul, Get(1, DcTagData) & 1);
		}

		// ---- Cache Diagnostic Loader ----

		static byte[] Diag(string tag, byte[] payload, int type, ulong start, int overlay, int coreMask = 0, int nodeMask = 0)
		{
			// Initialises CRC32 before the payload checksum is computed.
			CRC32.Init();
			// A 64-byte header followed by the payload; a 16-byte payload gives an 80-byte file.
			byte[] d = new byte[64 + payload.Length];
			Encoding.ASCII.GetBytes(tag).CopyTo(d, 0);
			// Header layout: tag at 0, payload length at 8, CRC at 12, type flags at 24, start
			// address at 32, overlay at 40, core mask at 44, node mask at 48.
			BitConverter.GetBytes(payload.Length).CopyTo(d, 8);
			CRC32.Crc32(payload).CopyTo(d, 12);
			BitConverter.GetBytes(type).CopyTo(d, 24);
			BitConverter.GetBytes(start).CopyTo(d, 32);
			BitConverter.GetBytes(overlay).CopyTo(d, 40);
			BitConverter.GetBytes(coreMask).CopyTo(d, 44);
			BitConverter.GetBytes(nodeMask).CopyTo(d, 48);
			payload.CopyTo(d, 64);
			return d;
		}

		/// <summary>
		/// Type flag bits. The tests show that only images with IDB load at once, and that ECM and
		/// ENM make the core and node masks apply.
		/// </summary>
		const int IDB = 1 << 29, ECM = 1 << 28, ENM = 1 << 27, SIPB = 1;

		/// <summary>
		/// Reads from node 0, core 0 without checking the warning code; callers compare the bytes.
		/// </summary>
		static byte[] Mem(ulong address, int n) { MemoryAccess m = new MemoryAccess(Platform.Current[0, 0], address, 0ul); m.ReadTarget((uint)n); return m.GetMemBytes(); }

		static string Folder()
		{
			// A new folder for each call, so runs never see each other's files.
			string dir = Path.Combine(Path.GetTempPath(), "hdt-diag-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// A valid image with IDB and SIPB, loaded at 0x52000 as overlay 1.
			File.WriteAllBytes(Path.Combine(dir, "mm.bin"), Diag("MMLOAD", Encoding.ASCII.GetBytes("diagnostic text!"), IDB | SIPB, 0x52000, 1));
			byte[] bad = Diag("ICLOAD", new byte[16], IDB, 0x53000, 2);
			// Flipping one bit of the stored CRC makes bad.bin fail the check, which the loader
			// reports as CRC_MISMATCH.
			bad[12] ^= 1;
			File.WriteAllBytes(Path.Combine(dir, "bad.bin"), bad);
			return dir;
		}

		static CacheDiagnosticLoaderForm Loaded(string dir, params string[] args)
		{
			CacheDiagnosticLoaderForm form = new CacheDiagnosticLoaderForm("Cache Diagnostic Loader", new CacheDiagnosticLoaderController());
			// The argument grid is private. Each argument goes into column 1, starting at row 1.
			Syncfusion.Windows.Forms.Grid.GridControl grid = (Syncfusion.Windows.Forms.Grid.GridControl)Field(form, "GridArgs");
			for (int i = 0; i < args.Length; i++) grid[i + 1, 1].Text = args[i];
			form.Show();
			Find<TextBox>(form, "tbDiagPath").Text = dir;
			Find<Button>(form, "buLoad").PerformClick();
			return form;
		}

		/// <summary>
		/// Polls for up to 10 seconds and pumps messages so the form's polling can run. A timeout
		/// returns without failing, so callers assert afterwards.
		/// </summary>
		static void WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!done() && DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
		}

		[Fact]
		public void LoaderLoadsTheFolderWithCrcCheckAndRunsUntilTheTargetReports()
		{
			Restoring(() =>
			{
				// The seventh argument, 64EE95, appears in register 10000000001 after loading.
				CacheDiagnosticLoaderForm form = Loaded(Folder(), "0", "0", "0", "0", "1234", "0", "64EE95", "20000");
				RichTextBox console = Find<RichTextBox>(form, "tbConsole");
				// The bad image is reported and skipped; the good one is loaded as overlay 1 on
				// node 0, core 0.
				Assert.Contains("bad.bin (CRC_MISMATCH)", console.Text);
				Assert.Contains("Overlay ID: 1  [0, 0] ", console.Text);
				Assert.Equal("diagnostic text!", Encoding.ASCII.GetString(Mem(0x52000, 16)));
				// The loader points register 10000000009 at the image start.
				Assert.Equal(0x52000ul, Get(0, "10000000009"));
				Assert.Equal(0x64EE95ul, Get(0, "10000000001"));

				form.buRun.PerformClick();		// resets the target: registers to reset values, memory kept
				Assert.Equal("Cancel Diagnostic", form.buRun.Text);
				// The target is running, so not every core reports DBReady.
				Assert.False(JTagOperation.IsDBReadyAssertedAll());
				// Halts the cores again so registers and memory can be read.
				JTagOperation.EnterHDTDebugModeAll();
				Assert.Equal(0xE05Bul, Get(0, "10000000009"));
				Assert.Equal("diagnostic text!", Encoding.ASCII.GetString(Mem(0x52000, 16)));
				Set(0, "10000000001", 0x64EE95);	// the diagnostic reports: mailbox, output string, value
				Set(0, "10000000000", 0x20000);
				Set(0, "10000000003", 0x1234);
				// The form polls the running target and prints the report.
				WaitFor(() => console.Text.Contains("Diagnostic Complete"));
				// The return value is printed as 16 hex digits.
				Assert.Contains("Return Value: 0000000000001234" + Environment.NewLine + "Diagnostic Complete (Node 0, Core 0).", console.Text);
				Assert.Equal("Continue Diagnostic", form.buRun.Text);
				form.Dispose();
			}, DiagRegs);
		}

		[Fact]
		public void CancelStopsPollingWithTheTargetRunningAndBreakHaltsIt()
		{
			Restoring(() =>
			{
				CacheDiagnosticLoaderForm form = Loaded(Folder());
				// The first click starts the run and the second cancels polling; the target is
				// left running.
				form.buRun.PerformClick();
				form.buRun.PerformClick();
				Assert.Equal("Continue Diagnostic", form.buRun.Text);
				Assert.False(JTagOperation.IsDBReadyAssertedAll());

				JTagOperation.EnterHDTDebugModeAll();
				form.Dispose();
				form = Loaded(Folder());
				form.buRun.PerformClick();
				// The private timer dialog shown during a run. Its Stop button halts the target
				// and closes the dialog.
				TimerDialog dialog = (TimerDialog)Field(form, "m_timerDlg");
				Find<Button>(dialog, "buttonStop").PerformClick();
				Assert.True(JTagOperation.IsDBReadyAssertedAll());
				WaitFor(() => dialog.IsDisposed);
				Assert.True(dialog.IsDisposed);
				// Stopping is not treated as a finished diagnostic, so no return code is checked
				// or printed.
				Assert.DoesNotContain("Invalid Return Code", Find<RichTextBox>(form, "tbConsole").Text);
				form.Dispose();
			}, DiagRegs);
		}

		[Fact]
		public void DiagnosticFileChecksTagSizeAndReadsTypeBits()
		{
			// IDB plus bit 31, which the ISB flag reads; BFB stays clear.
			byte[] d = Diag("DCLOAD", new byte[8], IDB | unchecked((int)0x80000000), 0x1000, 3);
			CacheDiagnostic cd = CacheDiagnostic.BuildCacheDiagnostic(d);
			Assert.Equal("DCLOAD", cd.FileTag);
			Assert.True(cd.ISB && cd.IDB && !cd.BFB);

			// One byte more than the header's length makes the size check throw.
			Array.Resize(ref d, d.Length + 1);
			Assert.Equal(DiagException.EXCEPTION_CODE.FILE_SIZE_MISMATCH,
				Assert.Throws<DiagException>(() => CacheDiagnostic.BuildCacheDiagnostic(d)).ExceptionCode);
			// An unknown tag gives null instead of an exception.
			Assert.Null(CacheDiagnostic.BuildCacheDiagnostic(Diag("XXLOAD", new byte[8], IDB, 0, 0)));
			// Fewer than 64 bytes cannot hold a header.
			Assert.False(CacheDiagnostic.ValidateDiagnosticFile(new byte[63]));
		}

		[Fact]
		public void MasksChooseNodesAndCoresAndOnlyImagesWithIdbLoadAtOnce()
		{
			Restoring(() =>
			{
				CacheDiagnosticLoaderController c = new CacheDiagnosticLoaderController();
				// ECM with core mask 2 (bit 1) selects core 1 only.
				CacheDiagnostic core1 = CacheDiagnostic.BuildCacheDiagnostic(Diag("MMLOAD", Encoding.ASCII.GetBytes("core one"), ECM, 0x54000, 1, 2));
				// ENM with node mask 4 selects only node 2. Nothing is recorded as loaded there.
				CacheDiagnostic node2 = CacheDiagnostic.BuildCacheDiagnostic(Diag("MMLOAD", new byte[8], ENM | IDB, 0x55000, 2, 0, 4));
				c.LoadCacheDiagnostic(new ArrayList { node2, core1 }, 0, 0);
				Assert.Equal(new object[] { "[0, 1] " }, core1.NodesCoresLoaded.ToArray());
				Assert.Empty(node2.NodesCoresLoaded);
				Assert.Equal("1.7", c.cdlVersion);
				Assert.NotEqual("core one", Encoding.ASCII.GetString(Mem(0x54000, 8)));	// IDB clear: not written

				c.FileDownload(0x01000000, 0, 1);		// overlay 1 into main memory
				Assert.Equal("core one", Encoding.ASCII.GetString(Mem(0x54000, 8)));
			}, DiagRegs);
		}

		[Fact]
		public void ConsoleBytesGoToMemoryWhenNoCacheLineHoldsTheAddress()
		{
			CacheDiagnosticLoaderController c = new CacheDiagnosticLoaderController();
			c.LoadInputByteBuffer("AB");
			// Copies the buffered "AB" plus a newline, 3 bytes, even though 10 are allowed.
			Assert.Equal(3ul, c.ReadBytesFromAddress(0x56000, 10, 0, 0));
			Assert.Equal(new byte[] { (byte)'A', (byte)'B', (byte)'\n' }, Mem(0x56000, 3));
			// Reads 2 bytes at the address back as text; starting one byte later gives "B".
			Assert.Equal("AB", c.WriteBytesFromAddress(0x56000, 2, 0, 0));
			Assert.Equal("B", c.WriteBytesFromAddress(0x56001, 1, 0, 0));
		}

		// ---- ICache Disassembly ----

		/// <summary>Two valid ICache lines from physical 0x12340 (tag = bits 15..39 = 2), each bank holding
		/// mov ax,1234h / inc ax / dec ax / nop / nop / ret (16-bit).</summary>
		static void ICacheLine()
		{
			// 128 bytes are 16 little-endian qwords, 8 banks for each of the two lines.
			byte[] lines = new byte[128];
			for (int i = 0; i < lines.Length; i += 8) BitConverter.GetBytes(0xC3909048401234B8).CopyTo(lines, i);
			ICacheData.WriteBlock(lines, 0x12340, 0, 0);
		}

		[Fact]
		public void ICacheWindowDisassemblesTheLinesAndWritesEditsBack()
		{
			ICacheLine();
			ICacheDisasmController c = new ICacheDisasmController();
			FrmICacheDisassembly form = new FrmICacheDisassembly("ICache Disassembly", c);
			CacheAddressControl input = Find<CacheAddressControl>(form, "cacheAddressControl");
			// The address goes in column 2 and the number of lines in column 4.
			input.GridCtrl[1, 2].Text = "12340";
			input.GridCtrl[1, 4].Text = "2";
			form.HDTFeatureController.ReadClickAction();
			Assert.Equal(2ul, input.NumberOfLineIndex);
			Assert.Equal(2 * 8 * 6, c.Data(0, 0).Count);		// 2 lines of 8 banks, 6 instructions in each bank's 8 bytes
			InstructionNode first = (InstructionNode)c.Data(0, 0)[0];
			Assert.Equal(CODE_SIZE.CODESIZE_16, first.CodeSize);	// none chosen: the real-mode core's size
			Assert.Equal("ax, 1234h", first.MnemonicCode);
			Assert.Equal(2, first.NumOperands);		// its own, not those of the ret decoded last
			Assert.Equal(OPERAND_TYPE.IMMEDIATE, first.GetOperandType(1));
			// The start address is the one entered.
			Assert.Equal(0x12340ul, c.StartAddress(0, 0));

			// Byte 5 changes from 0x90 to 0x41. The bytes B8 34 12 40 48 90 90 C3 become B8 34 12
			// 40 48 41 90 C3, which is 0xC3904148401234B8.
			first.DisasmDataObj.SetMemByte(5, 0x41);
			form.HDTFeatureController.WriteClickAction();
			Assert.Equal(0xC3904148401234B8ul, Get(0, IcData));
			// After the write nothing is pending.
			Assert.False(c.IsDirty(0, 0));

			// In 32-bit code, B8 takes 4 immediate bytes (34 12 40 48), so the first instruction
			// becomes mov eax, 48401234h.
			c.SetCodeSize(0, 0, 0, CODE_SIZE.CODESIZE_32);
			Assert.Equal("eax, 48401234h", ((InstructionNode)c.Data(0, 0)[0]).MnemonicCode);
		}

		[Fact]
		public void ICacheReadStopsAtTheFirstMissAndWritesOnlyToAHaltedTarget()
		{
			ICacheLine();
			ICacheDisasmController c = new ICacheDisasmController();
			// 0x22340 >> 15 = 4, and no line has tag 4, so no lines are read and no data is kept.
			Assert.Equal(0, c.ReadTarget(0, 0, 0x22340, 4));		// tag 4 is not in the cache
			Assert.Empty(c.Data(0, 0));

			Assert.Equal(1, c.ReadTarget(0, 0, 0x12344, 1));
			Assert.Equal(4u, ((InstructionNode)c.Data(0, 0)[0]).Offset);	// starts at the address within the line
			// Resumes every core; a write while the target runs must fail. finally halts the cores
			// again for the tests that follow.
			JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME);
			try { Assert.False(c.WriteTarget(0, 0)); }
			finally { JTagOperation.EnterHDTDebugModeAll(); }
		}
	
	}
}
