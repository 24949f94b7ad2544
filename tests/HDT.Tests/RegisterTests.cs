/*
 * Integration tests for the register windows and the Custom Registers, IO Access, Custom Action
 * and JTAG features, run against the target behind Platform.Current and JTagLib.Current. Static
 * helpers read and write node 0 registers directly through the register array. Each test sets up
 * target values with them, drives a form through its HDTFeatureController or its buttons, then
 * reads the target again. Saved form data goes through BinaryFormatter or XmlSerializer to check
 * the restore rules, including reader mode when the rev keys differ. The "Target" collection keeps
 * these tests from running in parallel with others that change the same target.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml.Serialization;
using LANLETRA.HDT.Features.CustomActionFeature;
using LANLETRA.HDT.Features.CustomRegFeature;
using LANLETRA.HDT.Features.IOAccessFeature;
using LANLETRA.HDT.Features.JtagFeature;
using LANLETRA.HDT.Features.Registers;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;
using Action = LANLETRA.HDT.Features.CustomActionFeature.Action;

namespace HDT.Tests
{
	/// <summary>Register jobs: register windows (021), Custom Registers (018), IO Access (013), Custom Action (017), JTAG (014).</summary>
	[Collection("Target")]
	public class RegisterTests
	{
		/// <summary>
		/// IDs passed to RegByID. The register grids label these rows "rAX" and "rBX".
		/// </summary>
		const string RAX = "10000000000", RBX = "10000000003";

		/// <summary>
		/// Searches every nested control and takes the first match; it throws when no control has
		/// that name.
		/// </summary>
		static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];
		/// <summary>
		/// Always node 0; core picks the core.
		/// </summary>
		static Register Reg(int core, string id) => Platform.Current[0, core].RegisterArray.RegByID(id);
		/// <summary>
		/// Both helpers assert that the target access succeeded, so a failed setup stops the test.
		/// Get reads the target first, so it returns the target's value rather than a cached one.
		/// </summary>
		static void Set(int core, string id, ulong value) { Register r = Reg(core, id); r.Value = value; Assert.True(r.WriteTarget()); }
		static ulong Get(int core, string id) { Register r = Reg(core, id); Assert.True(r.ReadTarget()); return r.Value; }

		/// <summary>The register box in the row the grid names <paramref name="name"/>.</summary>
		static HDTGridTextBoxObject Box(HDTGridControl grid, string name, int col = 2)
		{
			// Grid rows are 1-based, and column 1 holds the row labels. The result is null when no
			// row matches or when the cell's Tag is not a box.
			for (int row = 1; row <= grid.RowCount; row++)
				if (grid[row, 1].Text == name)
					return grid[row, col].Tag as HDTGridTextBoxObject;
			return null;
		}

		[Fact]
		public void RegisterWindowReadsAndWritesTheChosenCore()
		{
			// The values differ per core so the check after the read shows which core the window
			// used.
			Set(0, RAX, 0x11);
			Set(1, RAX, 0x22);
			using (var form = new FrmRegisters("CPU Registers", new RegisterController()))
			{
				form.Show();
				HDTFeatureController fc = form.HDTFeatureController;
				var grid = Find<HDTGridControl>(form, "gcRegisters");
				fc.SetNodeCore(0, 1);
				fc.ReadClickAction();
				HDTGridTextBoxObject rax = Box(grid, "rAX");
				// Core 1's 0x22, padded to 16 digits.
				Assert.Equal("0000000000000022", grid[rax.RowIndex, 2].Text);
				rax.Data = "5A5A";
				// Editing a box turns on WriteChangeEnabled, and a write turns it off again. The
				// two final reads show that only core 1 changed.
				Assert.True(fc.WriteChangeEnabled);
				fc.WriteClickAction();
				Assert.False(fc.WriteChangeEnabled);
			}
			Assert.Equal(0x5A5Aul, Get(1, RAX));
			Assert.Equal(0x11ul, Get(0, RAX));
		}

		/// <summary>
		/// Feature names that RegisterController.Init accepts; the next test initialises each one.
		/// </summary>
		static readonly string[] RegisterFeatures = { "CPU Registers", "Performance Registers", "SSE Registers", "Model Specific Registers", "GPRs", "SBRs",
			"Segment Registers", "Last Branch Registers", "TR & SMM Registers", "SVM Registers", "MTRR Registers", "Debug Registers", "MCA Registers",
			"Emulation Memory Registers", "FPU Registers", "Local APIC Registers", "rIP", "GPRCompact", "Program Registers", "Dct Additional Regs" };

		[Fact]
		public void EveryRegisterFeatureListsItsRegistersAndTablesFillTheirCells()
		{
			foreach (string name in RegisterFeatures)
			{
				var c = new RegisterController();
				c.Init(name);
				// The test checks each group that exists. Its view at [0][1] must have at least
				// one box, and a table group must have one slot for each row and column header
				// pair.
				foreach (RegisterGroupsInfo g in new[] { c.groupsInfo1, c.groupsInfo2, c.groupsInfo3 }.Where(g => g != null))
				{
					HDTGridTextBoxObject[] view = g.view[0][1];
					Assert.True(view.Count(b => b != null) > 0, name);
					if (g.type == REG_VIEW_TYPE.VIEW_TABLE)
						Assert.True(g.rowHeaders.Length * g.colHeaders.Length == view.Length, name + ": " + g.name);
				}
				// After a read, each box in the first group must either be write-only or have left
				// the INITIAL state.
				c.Read(0, 1);
				foreach (HDTGridTextBoxObject b in c.groupsInfo1.view[0][1].Where(b => b != null))
					Assert.True(b.AccessPriv == ACCESS_RIGHT.WRITEONLY || b.DataState != VALUE_STATUS.INITIAL, name + ": " + b.Name);
				c.Dispose();
			}
		}

		[Fact]
		public void SegmentTableShowsEachSegmentInItsRow()
		{
			// The Base column (header in row 2, column 3) of the DS row (row 4) must be bound to
			// register 200000000A3 and show the 0x1230 written here.
			Set(0, "200000000A3", 0x1230);
			using (var form = new FrmRegisters("Segment Registers", new RegisterController()))
			{
				form.Show();
				form.HDTFeatureController.ReadClickAction();
				var grid = Find<HDTGridControl>(form, "gcRegisters");
				Assert.Equal("Base", grid[2, 3].Text);
				Assert.Equal("DS", grid[4, 1].Text);
				Assert.Equal("200000000A3", Box(grid, "DS", 3).TargetData is Register r ? r.ID : null);
				Assert.EndsWith("1230", grid[4, 3].Text);
			}
		}

		[Fact]
		public void IoApicTableGrowsToTheEntriesTheVersionRegisterGives()
		{
			var c = new IOApicRegisterController();
			using (var form = new FrmRegisters("IO APIC Registers", c))
			{
				form.Show();
				var grid = Find<HDTGridControl>(form, "gcRegisters");
				form.HDTFeatureController.ReadClickAction();
				// The first read sizes the table to 24 entries, the last of which is numbered 23.
				Assert.Equal(24, c.TotalRows);
				Assert.NotNull(Box(grid, "Redirection Entry 23", 3));
				Find<TextBox>(form, "tbBase").Text = "FEC01000";
				form.HDTFeatureController.ReadClickAction();
				Assert.Equal(0xFEC01000ul, c.BaseAddress);
				// After reading at the typed base address, BaseAddress is 0xFEC01000 and the table
				// drops to a single entry, so its size comes from what is read at the base.
				Assert.Equal(1, c.TotalRows);
				Assert.Null(Box(grid, "Redirection Entry 1", 3));
			}
		}

		[Fact]
		public void WriteChangesWritesOnlyEditedRegistersAndAllCoresReachesEveryCore()
		{
			// Core 0 gets rAX 1 and rBX 2, and core 1 gets rAX 3; the window reads these before
			// the change behind its back.
			Set(0, RAX, 1); Set(0, RBX, 2); Set(1, RAX, 3);
			using (var form = new FrmRegisters("GPRs", new RegisterController()))
			{
				form.Show();
				HDTFeatureController fc = form.HDTFeatureController;
				var grid = Find<HDTGridControl>(form, "gcRegisters");
				fc.ReadClickAction();
				// Changed behind the window's back, so its rBX box still shows 2.
				JTagLib.Current.HDT_Write(Platform.Current[0, 0].CoreMask, 1, 3, 64, 0xBB);
				Box(grid, "rAX").Data = "AA";
				// WriteClickAction writes only the edited rAX. rBX keeps 0xBB and core 1 keeps 3.
				fc.WriteClickAction();
				Assert.Equal(0xAAul, Get(0, RAX));
				Assert.Equal(0xBBul, Get(0, RBX));
				Assert.Equal(3ul, Get(1, RAX));
				// WriteAllClickAction writes every box, so rBX gets the window's 2 again.
				fc.WriteAllClickAction();
				Assert.Equal(2ul, Get(0, RBX));

				Box(grid, "rAX").Data = "CC";
				// Selecting core 2 on node 0 sets AllNodesOrCoresSelected, and the next write
				// reaches rAX on both cores.
				fc.SetNodeCore(0, 2);
				Assert.True(fc.AllNodesOrCoresSelected);
				fc.WriteClickAction();
				Assert.Equal(0xCCul, Get(0, RAX));
				Assert.Equal(0xCCul, Get(1, RAX));
			}
		}

		[Fact]
		public void SavedWindowRestoresItsValuesOrOpensReadOnlyFromAnotherTarget()
		{
			Set(0, RAX, 0x77);
			byte[] saved;
			using (var form = new FrmRegisters("GPRs", new RegisterController()))
			{
				// The window reads 0x77, and its FormData is serialized before the target changes
				// to 0x99.
				form.HDTFeatureController.ReadClickAction();
				var ms = new MemoryStream();
				new BinaryFormatter().Serialize(ms, form.FormData);
				saved = ms.ToArray();
			}
			Set(0, RAX, 0x99);
			var c = new RegisterController();
			using (var form = new FrmRegisters("GPRs", c))
			{
				// On the same target, reader mode stays off and the box shows the saved 0x77, not
				// the target's 0x99.
				form.FormData = (FormDataObject)new BinaryFormatter().Deserialize(new MemoryStream(saved));
				Assert.False(c.ReaderMode);
				Assert.EndsWith("77", Box(Find<HDTGridControl>(form, "gcRegisters"), "rAX").Data);
			}
			var other = (FormDataObject)new BinaryFormatter().Deserialize(new MemoryStream(saved));
			// Other rev keys open the window in reader mode. Refresh is disabled, Read keeps the
			// saved value, and the box is bound to no register.
			other.ControllerData.m_revKeys = new[] { 1 };
			c = new RegisterController();
			using (var form = new FrmRegisters("GPRs", c))
			{
				form.FormData = other;
				Assert.True(c.ReaderMode);
				Assert.False(form.HDTFeatureController.RefreshEnabled);
				HDTGridTextBoxObject rax = Box(Find<HDTGridControl>(form, "gcRegisters"), "rAX");
				c.Read(0, 0);
				Assert.EndsWith("77", rax.Data);
				Assert.Null(rax.TargetData);
			}
		}

		[Fact]
		public void SaveToTextListsTheCoreAndItsRegisters()
		{
			Set(1, RAX, 0x1234);
			using (var form = new FrmRegisters("GPRs", new RegisterController()))
			{
				form.HDTFeatureController.SetNodeCore(0, 1);
				form.HDTFeatureController.ReadClickAction();
				// The writer is flushed and rewound so the text SaveToText wrote can be read back.
				var w = new StreamWriter(new MemoryStream());
				form.SaveToText(w);
				w.Flush();
				w.BaseStream.Position = 0;
				string text = new StreamReader(w.BaseStream).ReadToEnd();
				Assert.Contains("GPRs", text);
				Assert.Contains("Node: 0, Core: 1", text);
				// The rAX row as tab-separated columns, ending in core 1's value padded to 16
				// digits.
				Assert.Contains("rAX\t\t00000000\t\t0000000000001234", text);
			}
		}

		[Fact]
		public void LocalApicPerlRefreshReadsTheRegister()
		{
			// Takes the first Local APIC register whose refresh script is not empty.
			string perl = Platform.Current[0, 0].RegisterArray.Registers.OfType<LocalAPICRegister>().Select(r => r.GetPerlCodeRefresh()).First(p => p.Length > 0);
			// Only the APIC access register is written; the APIC register is read into $val_hi and $val_lo.
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(perl, "write_msr32"));
			// The \\ in the C# string puts a backslash before each $ in the expected script text.
			Assert.Contains(", \\$val_hi, \\$val_lo;", perl);
		}

		[Fact]
		public void JtagWindowShiftsDataThroughTheTapAndShowsWhatCameBack()
		{
			using (var form = new FrmJtag("JTAG", new JtagController()))
			{
				form.Show();
				Find<TextBox>(form, "tbCommand").Text = "10";
				Find<TextBox>(form, "tbData").Text = "12345678";
				Find<TextBox>(form, "tbBits").Text = "32";
				Button run = Find<Button>(form, "buExecute");
				run.PerformClick();
				run.PerformClick();
				Find<TextBox>(form, "tbCommand").Text = "2";
				run.PerformClick();
				// 12 bits in a 2-byte buffer: the register gives back its 12 bits, the top 4 bits stay.
				Find<TextBox>(form, "tbCommand").Text = "11";
				Find<TextBox>(form, "tbBits").Text = "12";
				Find<TextBox>(form, "tbData").Text = "0FFF";
				// The 0FFF shift loads the register's 12 bits. Shifting F000 then gives back FFF
				// in the low 12 bits, while the top nibble keeps the input's F, so the output is
				// FFFF.
				run.PerformClick();
				Find<TextBox>(form, "tbData").Text = "F000";
				run.PerformClick();
				string[] lines = Find<TextBox>(form, "tbResult").Lines;
				Assert.Equal("Node 0  Cmd 10  Bits 32  In 12345678  Out 12345678", lines[1]);
				Assert.Equal("Node 0  Cmd 02  Bits 32  In 12345678  Out 00F51001", lines[2]);
				Assert.Equal("Node 0  Cmd 11  Bits 12  In F000  Out FFFF", lines[4]);
			}
		}
		/// <summary>
		/// Register ID used by the field test below.
		/// </summary>
		const string CR0 = "20000000000";

		[Fact]
		public void CustomRegistersWriteTheirListAndOpenAgainAsAFeature()
		{
			Set(1, RAX, 0);
			var c = new CustomRegController();
			c.AddTargetValue(Reg(1, RAX));
			c.AddTargetValue(Reg(0, RBX));
			string file = Path.GetTempFileName();
			// FeatureRoot names the form and controller types and the group for the saved list.
			// SaveAsXmlFile writes the list under it, so the file reads back as a FeatureRoot.
			var root = new FeatureRoot { Data = new SelectionFeatureListConfigMembers { FeatureName = "MyRegs", GroupName = "Custom", FormName = typeof(FrmCustomReg).FullName, ControllerName = typeof(CustomRegController).FullName, Assembly = "HDTApplication" } };
			using (var w = new StreamWriter(file))
				c.SaveAsXmlFile(w, root);

			// The main window lists the file by its Feature element and opens it with the saved list.
			using (FileStream f = File.OpenRead(file))
				Assert.Equal("MyRegs", ((FeatureRoot)new XmlSerializer(typeof(FeatureRoot)).Deserialize(f)).Data.FeatureName);
			using (var form = new FrmCustomReg("MyRegs", new CustomRegController()))
			{
				form.Show();
				// Loading the file gives two rows. The first shows node 0, core 1 and rAX, and its
				// column 4 box writes to core 1's rAX.
				form.InitializeForm(new ArrayList { file });
				HDTGridControl grid = form.Controls.OfType<HDTGridControl>().First();
				Assert.Equal(2, grid.RowCount);
				Assert.Equal(new[] { "0", "1", "rAX" }, new[] { grid[1, 1].Text, grid[1, 2].Text, grid[1, 3].Text });
				((HDTGridTextBoxObject)grid[1, 4].Tag).Data = "4321";
				form.HDTFeatureController.WriteClickAction();
			}
			File.Delete(file);
			Assert.Equal(0x4321ul, Get(1, RAX));
		}

		[Fact]
		public void CustomFieldComesAfterItsRegisterAndWritesThroughIt()
		{
			Set(0, CR0, 0x60000010);
			var c = new CustomRegController();
			// The field is added before its register. Adding CR0 then returns the entry at index
			// 0, so the register ends up ahead of its field and is not listed twice.
			CustomGridObject pe = c.AddTargetValue(Reg(0, CR0).GetRegisterField("CR0_PE"));
			Assert.Same(c.CustomGridObjects[0], c.AddTargetValue(Reg(0, CR0)));
			Assert.Equal(new[] { "", "CR0_PE" }, c.CustomGridObjects.Cast<CustomGridObject>().Select(o => o.FieldId));
			c.Read();
			pe.GridObject.Data = "1";
			c.WriteChanges(true);
			// The field writes through CR0 and keeps the other bits: 0x60000010 with bit 0 set
			// becomes 0x60000011.
			Assert.Equal(0x60000011ul, Get(0, CR0));
		}

		[Fact]
		public void CustomDefaultsComeBackOnReset()
		{
			var c = new CustomRegController();
			HDTGridObject rax = c.AddTargetValue(Reg(0, RAX)).GridObject;
			rax.Data = "10";
			// SetDefaults records the current "10". ResetToDefault brings it back after "20" is
			// typed, and the check uses EndsWith because Data is padded.
			c.SetDefaults();
			rax.Data = "20";
			c.ResetToDefault();
			Assert.EndsWith("10", rax.Data);
		}

		[Fact]
		public void UnknownCustomRegisterIsKeptReadOnlyFromASavedWindowButDroppedFromXml()
		{
			var saved = new CustomizedDataControllerData();
			saved.m_regDetails.Add(new CustomGridObject(0, 0, RAX));
			saved.m_regDetails.Add(new CustomGridObject(0, 0, "1FFFFFFFFFF") { Name = "gone" });
			var c = new CustomRegController();
			// Assigning ControllerData keeps the entry whose ID the target lacks and turns on
			// reader mode.
			c.ControllerData = saved;
			Assert.Equal(2, c.CustomGridObjects.Count);
			Assert.True(c.ReaderMode);

			string file = Path.GetTempFileName();
			using (var w = new StreamWriter(file))
				new XmlSerializer(typeof(CustomDataRoot)).Serialize(w, new CustomDataRoot { m_cDataList = saved.m_regDetails.Cast<CustomGridObject>().ToArray() });
			c = new CustomRegController();
			using (FileStream f = File.OpenRead(file))
				c.LoadXmlFile(f);
			File.Delete(file);
			Assert.Equal(new[] { RAX }, c.CustomGridObjects.Cast<CustomGridObject>().Select(o => o.RegId));
			Assert.False(c.ReaderMode);
		}

		[Fact]
		public void IoAccessWritesAndReadsAPortIntoTheHistory()
		{
			using (var form = new FrmIOAccess("IO Access", new IOAccessController()))
			{
				form.Show();
				var input = Find<HDTGridControl>(form, "gcInputValues");
				((HDTGridTextBoxObject)input[1, 2].Tag).Data = "80";
				((HDTGridTextBoxObject)input[3, 2].Tag).Data = "5A";
				// Port 0x80 (row 1) gets value 0x5A (row 3), and the read that follows reads it
				// back.
				form.HDTFeatureController.WriteAllClickAction();
				form.HDTFeatureController.ReadClickAction();
				var history = Find<HDTGridControl>(form, "gcIOHistory");
				// History puts the newest entry first, with the operation, port, size and value
				// columns.
				Assert.Equal(new[] { "R", "80", "8", "5A" }, Enumerable.Range(1, 4).Select(col => history[1, col].Text));
				Assert.Equal(new[] { "W", "80", "8", "5A" }, Enumerable.Range(1, 4).Select(col => history[2, col].Text));

				// A zero port count is set to one when an address is typed; the address stays.
				input[2, 2].Text = "00";
				MemoryTests.Type(input, 1, 2, "84");
				MemoryTests.Press(input, Keys.Enter);
				// The address comes back padded to four digits, and the count becomes 0001.
				Assert.Equal(new[] { "0084", "0001" }, new[] { input[1, 2].Text, input[2, 2].Text });
			}
		}

		[Fact]
		public void IoAccessEscapeInTheSizeCellKeepsTheValueWidthOfTheSize()
		{
			using (var form = new FrmIOAccess("IO Access", new IOAccessController()))
			{
				form.Show();
				var input = Find<HDTGridControl>(form, "gcInputValues");
				((HDTGridTextBoxObject)input[1, 2].Tag).Data = "CF8";
				MemoryTests.Type(input, 4, 2, "3");
				((Syncfusion.Windows.Forms.Grid.GridTextBoxCellRenderer)input.CurrentCell.Renderer).TextBox.AppendText("2");
				MemoryTests.Press(input, Keys.Enter);
				MemoryTests.Type(input, 4, 2, "1");
				MemoryTests.Press(input, Keys.Escape);
				// Escape after typing "1" brings back the committed "32".
				Assert.Equal("32", input[4, 2].Text);
				MemoryTests.Type(input, 3, 2, "8000C000");
				MemoryTests.Press(input, Keys.Enter);
				form.HDTFeatureController.WriteAllClickAction();
				// The write of port CF8 is recorded with the size 32 and the whole eight-digit
				// value.
				Assert.Equal(new[] { "W", "CF8", "32", "8000C000" }, Enumerable.Range(1, 4).Select(col => Find<HDTGridControl>(form, "gcIOHistory")[1, col].Text));
			}
		}

		[Fact]
		public void IoReadCountIsClampedAndStepsOnePortAtATime()
		{
			var c = new IOAccessController();
			string err = "";
			// ReadPort returns one entry per port, counting up from the start address. A count of
			// 0 gives none, a negative count gives one, and a count above MAX_PORTS_READABLE gives
			// exactly that maximum.
			Assert.Equal(new ulong[] { 0x80, 0x81, 0x82 }, c.ReadPort(0x80, 8, 3, ref err).Cast<IOPortData>().Select(p => p.PortAddress));
			Assert.Empty(c.ReadPort(0x80, 8, 0, ref err));
			Assert.Single(c.ReadPort(0x80, 8, -5, ref err));
			Assert.Equal(IOAccessController.MAX_PORTS_READABLE, c.ReadPort(0, 8, 300, ref err).Count);
			Assert.Equal("", err);
			c.WritePort(0x70, 0x1234, 16, ref err);
			var w = new StreamWriter(new MemoryStream());
			c.SaveTextfile(w);
			w.Flush();
			w.BaseStream.Position = 0;
			string[] lines = new StreamReader(w.BaseStream).ReadToEnd().Split('\n');
			// lines[1] holds the write as tab-separated fields: W, port 70, size 16, value 1234.
			Assert.StartsWith("W\t\t70\t\t16\t\t1234", lines[1]);
		}

		[Fact]
		public void IoAccessOnARunningTargetFailsWithoutHistory()
		{
			var c = new IOAccessController();
			string err = "";
			// RESUME sets the cores running, so the port accesses below are made on a running
			// target.
			Assert.True(JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME));
			try
			{
				Assert.Empty(c.ReadPort(0x80, 8, 2, ref err));
				Assert.NotEqual("", err);
				err = "";
				// WritePort still returns an entry marked "W" and sets err. Neither access is
				// added to HistoryList.
				Assert.Equal("W", c.WritePort(0x80, 1, 8, ref err).LastPortOperation);
				Assert.NotEqual("", err);
				Assert.Empty(c.HistoryList);
			}
			finally
			{
				// Puts every core back into HDT debug mode so later tests find the target as they
				// expect.
				JTagOperation.EnterHDTDebugModeAll();
			}
		}
		/// <summary>The main window's part that Run asks for: the DBRdy poll toggle.</summary>
		class MainWindow : IHDTApplication
		{
			public bool PollDBReadyButtonChecked { get; set; }
			public bool TriggerOutOnDBRdyChecked { get; set; }
			public Form CreateFeature(string featureName, bool show, ArrayList objects) => null;
			public Form CreateFeature(string featureName, bool show) => null;
			public ArrayList GetFeatures() => null;
			public FeatureRoot GetFeatureRoot(string featureName) => null;
		}

		/// <summary>
		/// Last entry of ActionList; it throws when the list is empty.
		/// </summary>
		static CustomAction Last(CustomActionController c) => (CustomAction)c.ActionList[c.ActionList.Count - 1];

		[Fact]
		public void CustomActionRunsItsSavedListOnTheTarget()
		{
			const string DR6 = "20000000248";
			Set(0, RAX, 0); Set(0, RBX, 0x0F); Set(1, DR6, 0);
			byte[] saved;
			var made = new CustomActionController();
			using (var form = new FrmCustomAction("Customized Action", made))
			{
				form.Show();
				// The two button clicks add an Enter HDT action and a Single Step action. The step
				// is aimed at node 0, core 1 through its ActionValue.
				Find<Button>(form, "buHDTOn").PerformClick();
				Find<Button>(form, "buSingStep").PerformClick();
				Last(made).ActionValue = "Node 0,Core 1";
				made.AddTargetValue(Reg(0, RAX));
				Last(made).ActionValue = "AB";
				// rAX gets the WRITE action with value AB, and rBX gets SET_BITS with value F00.
				Last(made).REGISTERACTION = RegisterAction.WRITE;
				made.AddTargetValue(Reg(0, RBX));
				Last(made).ActionValue = "F00";
				Last(made).REGISTERACTION = RegisterAction.SET_BITS;
				var ms = new MemoryStream();
				new BinaryFormatter().Serialize(ms, form.FormData);
				saved = ms.ToArray();
			}
			made.Dispose();

			var c = new CustomActionController();
			IHDTApplication main = HDTGlobals.HDTApplication;
			// The test swaps in MainWindow for the run, and the finally block puts the old
			// application back.
			HDTGlobals.HDTApplication = new MainWindow();
			try
			{
				using (var form = new FrmCustomAction("Customized Action", c))
				{
					form.Show();
					form.FormData = (FormDataObject)new BinaryFormatter().Deserialize(new MemoryStream(saved));
					var grid = Find<HDTGridControl>(form, "gcActionList");
					Assert.Equal(new[] { "Enter HDT", "Single Step", "rAX", "rBX" }, new[] { grid[1, 1].Text, grid[2, 1].Text, grid[3, 3].Text, grid[4, 3].Text });
					Assert.Equal("SET_BITS", grid[4, 5].Text);
					var steps = new ArrayList();
					// OnActionProcess fires once per action with a 1-based index and the total
					// count.
					c.OnActionProcess += (i, n) => steps.Add(i + " of " + n);
					Find<Button>(form, "buRun").PerformClick();
					Assert.Equal(new[] { "1 of 4", "2 of 4", "3 of 4", "4 of 4" }, steps.Cast<string>());
					Assert.Equal("Processing Completed", Find<Label>(form, "lblProcess").Text);
				}
			}
			finally
			{
				HDTGlobals.HDTApplication = main;
				c.Dispose();
			}
			Assert.Equal(0xABul, Get(0, RAX));
			// SET_BITS ORs F00 into rBX's 0x0F, giving 0xF0F. The DR6 check tests the single
			// 0x4000 bit on core 1.
			Assert.Equal(0xF0Ful, Get(0, RBX));
			Assert.Equal(0x4000ul, Get(1, DR6) & 0x4000);
		}

		[Fact]
		public void CustomActionBitsClearAndReadBackRegisters()
		{
			Set(0, RBX, 0xFF);
			Set(0, RAX, 0x5A);
			var c = new CustomActionController();
			HDTGridObject rax = c.AddTargetValue(Reg(0, RAX));
			c.AddTargetValue(Reg(0, RBX));
			Last(c).REGISTERACTION = RegisterAction.CLEAR_BITS;
			// CLEAR_BITS with 3 clears the two low bits of 0xFF, giving 0xFC. The rAX entry, left
			// at its default action, shows the target's 5A afterwards.
			Last(c).ActionValue = "3";
			c.RunScript();
			c.Dispose();
			Assert.EndsWith("5A", rax.Data);
			Assert.Equal(0xFCul, Get(0, RBX));
		}

		[Fact]
		public void ExitHdtWaitsUntilTheTimerStopsTheCoresAgain()
		{
			var c = new CustomActionController();
			c.AddAction(new CustomAction(Action.EXIT_HDT) { ActionValue = "1" });
			var watch = System.Diagnostics.Stopwatch.StartNew();
			c.RunScript();
			c.Dispose();
			// With ActionValue "1", RunScript takes at least 900 ms and ends with DBReady asserted
			// on all cores.
			Assert.True(watch.ElapsedMilliseconds >= 900);
			Assert.True(JTagOperation.IsDBReadyAssertedAll());
		}

		[Fact]
		public void ABreakBeforeTheTimeoutStopsTheTimerOfItsStep()
		{
			// The first step is broken into at once; the second, without a timeout, must wait for
			// its own break after the first step's second has passed.
			var c = new CustomActionController();
			c.AddAction(new CustomAction(Action.EXIT_HDT) { ActionValue = "1" });
			c.AddAction(new CustomAction(Action.EXIT_HDT));
			var watch = System.Diagnostics.Stopwatch.StartNew();
			int ticks = 0;
			// A Windows Forms timer ticks through this thread's message loop, and the test relies
			// on these ticks coming while RunScript runs.
			var poll = new Timer { Interval = 100 };
			poll.Tick += (s, e) =>
			{
				// The second tick, about 200 ms in, breaks into the first step. Later ticks only
				// poll until 1500 ms have passed, and only then do they break for the second step.
				if (++ticks == 2 || watch.ElapsedMilliseconds > 1500) JTagOperation.EnterHDTDebugModeAll();
				else JTagOperation.IsDBReadyAssertedAll();
			};
			poll.Start();
			c.RunScript();
			poll.Stop();
			c.Dispose();
			Assert.True(watch.ElapsedMilliseconds > 1500);
		}

		[Fact]
		public void RestoredActionsDropRegistersTheTargetLacks()
		{
			var saved = new ActionControllerData();
			saved.m_actionList.Add(new CustomAction(Action.ENTER_HDT));
			// The last two entries are addressed 0, 1 and 5, 0.
			saved.m_actionList.Add(new CustomAction(Action.REGISTERACTION, Reg(0, RAX), 0, 1) { ActionValue = "7" });
			saved.m_actionList.Add(new CustomAction(Action.REGISTERACTION, Reg(0, RAX), 5, 0));
			var c = new CustomActionController();
			c.ControllerData = saved;
			// The entry at 5, 0 has no register on this target and is dropped. The kept one is
			// bound to core 1's rAX object.
			Assert.Equal(2, c.ActionList.Count);
			Assert.Same(Reg(1, RAX), ((CustomAction)c.ActionList[1]).GridObject.TargetData);
			Assert.False(c.ReaderMode);
			saved.m_revKeys = new[] { 1 };
			c.ControllerData = saved;
			// Changing the rev keys and assigning the data again turns on reader mode.
			Assert.True(c.ReaderMode);
			c.Dispose();
		}

		[Fact]
		public void DebugRegistersGiveTheEventAnalyzerAPerlWriteOfTheChosenCore()
		{
			using (var form = new FrmRegisters("Debug Registers", new RegisterController()))
			{
				form.HDTFeatureController.SetNodeCore(0, 1);
				form.HDTFeatureController.ReadClickAction();
				Box(Find<HDTGridControl>(form, "gcRegisters"), "DR0").Data = "401000";
				var w = new StreamWriter(new MemoryStream());
				form.SaveToPerlWriteAll(w);
				w.Flush();
				w.BaseStream.Position = 0;
				string perl = new StreamReader(w.BaseStream).ReadToEnd();
				// Carriage returns are removed so the line ends can be compared. The script first
				// selects the chosen node and core, then opens the DR0 block.
				Assert.StartsWith("hdtPerl::setnode 0;\nhdtPerl::setcore 1;\n# Begin writing DR0\n", perl.Replace("\r", ""));
				// The new DR0 value 0x401000 appears as the final, low 32-bit word of the write.
				Assert.Contains("hdtPerl::write_sr32 0x00000000, 0x00000002, 64, 0x00000000, 0x00401000;", perl);
			}
		}
	}
}
