/*
 * Drives one main window, built once by a shared fixture, through its non-public handlers and
 * fields reached by reflection, then checks the target, the status grid, the configuration files
 * and the open feature windows. The fixture registers the features named in the program's
 * FeatureList section and builds the window while a timer answers message boxes. On disposal it
 * unhooks the DBReady handler, runs the closing handler, disposes the window and halts every core
 * in HDT debug mode. Tests that change the target's state, the settings or the open features set
 * them back before returning, because the window and the target are shared.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.PollingWindow;
using LANLETRA.HDT.HDTMain;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools.XPMenus;
using Xunit;

namespace HDT.Tests
{
	/// <summary>One main window on the stand-in target, shared by the tests; features come from the program's FeatureList.</summary>
	public class MainWindowFixture : IDisposable
	{
		public readonly FrmMain Main;
		/// <summary>
		/// Field initializers run before the constructor body, so this holds the application object
		/// from before the window existed, and Dispose restores it.
		/// </summary>
		readonly IHDTApplication previous = HDTGlobals.HDTApplication;

		public MainWindowFixture()
		{
			// What HDTFeatures does with HDTApplication.exe.config (the test host has its own config).
			foreach (SelectionFeatureListConfigMembers m in MainWindowTests.FeatureList().featuresAL)
			{
				// Assembly.Load throws for a name it cannot resolve, which fails the whole class.
				// A type name that GetType cannot find yields null in the FeatureInfo instead.
				Assembly a = Assembly.Load(m.Assembly);
				HDTFeatures.featureList[m.FeatureName] = new FeatureInfo(m.GroupName, a.GetType(m.FormName), a.GetType(m.ControllerName), m.ImageIndex, m.Selector, m.Guid);
			}
			// A message box shown while the window is being constructed is answered Yes, so
			// construction does not wait for a click.
			Main = MainWindowTests.Answering(DialogResult.Yes, () => new FrmMain());
		}

		public void Dispose()
		{
			// The program keeps its main window for the whole run; here the target's DBRdy event must not reach a disposed one.
			JTagOperation.RemoveDBReadyChangedDelegate((JTagOperation.JTagOperationDelegate)MainWindowTests.Get(Main, "m_OnDBReadyAssertedAll"));
			// The handler gets a fresh, uncancelled CancelEventArgs, so the window's own shutdown
			// steps run before Dispose.
			MainWindowTests.Call(Main, "FrmMain_Closing", Main, new System.ComponentModel.CancelEventArgs());
			Main.Dispose();
			HDTGlobals.HDTApplication = previous;
			// Leaves every core halted in HDT debug mode for whatever runs next in the Target
			// collection.
			JTagOperation.EnterHDTDebugModeAll();
		}
	}

	/// <summary>The main window's jobs through its own handlers on the stand-in target.</summary>
	[Collection("Target")]
	public class MainWindowTests : IClassFixture<MainWindowFixture>
	{
		readonly FrmMain main;
		public MainWindowTests(MainWindowFixture f) { main = f.Main; }

		/// <summary>
		/// Path of the configuration file beside the assembly that defines FrmMain.
		/// </summary>
		internal static string ExeConfig => typeof(FrmMain).Assembly.Location + ".config";

		internal static SelectionFeatureListConfigSection FeatureList()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(ExeConfig);
			// Only the FeatureList node is handed to the program's section handler, with a null
			// parent and context, so the rest of the file is never parsed.
			return (SelectionFeatureListConfigSection)new SelectionFeatureListConfigSectionHandler().Create(null, null, doc.SelectSingleNode("/configuration/FeatureList"));
		}

		/// <summary>Runs the action; a message box it opens is answered with the given button.</summary>
		internal static T Answering<T>(DialogResult answer, Func<T> action)
		{
			// A Windows Forms timer ticks on the UI thread only while a message loop runs. A
			// message box's modal loop provides one, so the tick lands while the box is waiting.
			Timer t = new Timer { Interval = 200 };
			// The open forms are copied first because setting DialogResult closes the box and
			// changes the collection being walked. The box is matched by type name only.
			t.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) if (f.GetType().Name == "MessageBoxForm") f.DialogResult = answer; };
			t.Start();
			try { return action(); }
			finally { t.Dispose(); }
		}

		/// <summary>
		/// Only members visible on the runtime type are searched, so a private field or method
		/// declared on a base class is not found and the resulting null fails the call.
		/// </summary>
		internal static object Get(object o, string field) => o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		internal static object Call(object o, string method, params object[] args) =>
			o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		void Click(string item) => Call(main, item, null, EventArgs.Empty);

		/// <summary>
		/// The row is the core index. As the tests read it, column 3 holds the HDT state and column
		/// 4 the DBReq state.
		/// </summary>
		string Status(int core, int col) => ((DataGridView)Get(Get(main, "m_statusInfo"), "dgStatus")).Rows[core].Cells[col].Value as string;

		[Fact]
		public void StartBuildsWindowOnTheStandInTarget()
		{
			Assert.True(main.StartApplication);
			Assert.StartsWith("LANLETRA HDT-7Gen", main.Text);
			Assert.Single(Directory.GetFiles(Path.Combine(Application.StartupPath, "Temp"), "HDTLockDirectory*"));
			TreeView tree = (TreeView)Get(main, "tvFeatureList");
			Assert.Contains(tree.Nodes.Cast<TreeNode>(), n => n.Text == "Memory Debuggers" && n.Nodes.Cast<TreeNode>().Any(c => c.Text == "Memory Dump"));
			// Two cores: the single-step drop-down lists each core and "All".
			ParentBarItem step = (ParentBarItem)Get(main, "biNodeCoreSingleStep");
			// Each core gets one entry and "All" comes last, so two cores give three items.
			Assert.Equal(new[] { "Node 0, Core 0", "Node 0, Core 1", "All" }, step.Items.Cast<BarItem>().Select(b => b.Text));
		}

		[Fact]
		public void FeatureListNamesFormsAndControllersOfThisProgram()
		{
			// Every feature's revision range must include node 0's revision key.
			int revKey = Platform.Current[0].RevKey;
			foreach (SelectionFeatureListConfigMembers m in FeatureList().featuresAL)
			{
				// Both types are looked up in the program assembly, and a null for either fails
				// with the feature name as the message.
				Type form = typeof(FrmMain).Assembly.GetType(m.FormName), controller = typeof(FrmMain).Assembly.GetType(m.ControllerName);
				Assert.True(form != null && controller != null, m.FeatureName);
				// CreateFeatureForm builds the form from (feature name, controller).
				Assert.True(form.GetConstructors().Any(c => c.GetParameters().Length == 2 && c.GetParameters()[1].ParameterType.IsAssignableFrom(controller)), m.FeatureName);
				Assert.InRange(revKey, m.LowKeyRevision, m.HighKeyRevision);
			}
			// Names the code opens features by.
			string[] names = FeatureList().featuresAL.Cast<SelectionFeatureListConfigMembers>().Select(m => m.FeatureName).ToArray();
			Assert.Contains(FeatureNames.ScriptConsoleForm, names);
			Assert.Contains(FeatureNames.CustomRegisters, names);
			Assert.Contains(FeatureNames.AddrTranslatorForm, names);
			Assert.Contains(FeatureNames.BTHBDataViewerForm, names);
		}

		[Fact]
		public void FirmwareOfStandInMeetsTheConfiguredVersion()
		{
			Configuration cfg = ConfigurationManager.OpenExeConfiguration(typeof(FrmMain).Assembly.Location);
			int required = Convert.ToInt32(cfg.AppSettings.Settings["FirmWare"].Value, 16);
			Assert.Equal(DEVTYPE.POSSUM_USB_2, JTagLib.Current.GetDeviceType());
			// Bits 16 to 31 of the probe version, left in place as GetBitsValue returns them, must
			// equal the configured value.
			Assert.Equal(required, (int)HDTUtilities.GetBitsValue(JTagLib.Current.Version, 16, 31));
			// With the versions matching, the check returns false.
			Assert.False((bool)Call(main, "PossumFirmwareCheck"));
		}

		[Fact]
		public void ProbeListColumnWidthsComeFromItsResources()
		{
			using (FrmPossumSelect f = new FrmPossumSelect())
			{
				GridControl grid = (GridControl)Get(f, "possumGrid");
				// The probe's target system fits its column on one line, and the three columns fit the list.
				Assert.True(grid.ColWidths[2] > TextRenderer.MeasureText(grid[1, 2].Text, grid.Font).Width, grid[1, 2].Text);
				Assert.True(grid.ColWidths.GetTotal(1, 3) < grid.Width);
			}
		}

		[Fact]
		public void HdtCommandsReachTargetAndStatusInfoShowsThem()
		{
			// Off comes first so the following On has running cores to halt.
			Click("biHDTOff_Click");
			Assert.Equal("Deasserted (Running)", Status(1, 3));
			Click("biHDTOn_Click");
			Assert.Equal("Asserted (HDT)", Status(0, 3));
			Assert.Equal("Asserted (HDT)", Status(1, 3));
			Click("biDBReqAssert_Click");
			Assert.Equal("Asserted", Status(0, 4));
			Click("biDBReqDeAssert_Click");
			Assert.Equal("Deasserted", Status(1, 4));
			// A mixed state counts as in HDT: with core 1 already running, Exit rIP still resumes core 0.
			JTagOperation.MiscFunction(Platform.Current[0, 1].CoreMask, MISC_FUNCTION.RESUME);
			Click("biExitrIP_Click");
			Assert.Equal("Deasserted (Running)", Status(0, 3));
			// Puts both cores back into HDT mode for the tests that follow.
			Click("biHDTOn_Click");
		}

		[Fact]
		public void SingleStepGoesToTheCoreChosenInTheDropDown()
		{
			ParentBarItem step = (ParentBarItem)Get(main, "biNodeCoreSingleStep");
			// In the toolbar's overflow (the window is narrower than the toolbar).
			ToolStripOverflowButton more = ((ToolStrip)main.Controls["HDTToolBar"]).OverflowButton;
			// Layout assigns items to the overflow; before it runs, the overflow drop-down may not
			// hold the single-step entry.
			more.Owner.PerformLayout();
			more.ShowDropDown();
			// The overflow entry for the single-step item is the one whose Tag is that
			// ParentBarItem.
			ToolStripMenuItem entry = more.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Tag == step);
			Core c0 = Platform.Current[0, 0], c1 = Platform.Current[0, 1];
			Register dr6a = c0.RegisterArray.RegByID("20000000248"), dr6b = c1.RegisterArray.RegByID("20000000248");
			// The saved node and core choices are read first so the finally block can put them
			// back.
			string node = PropertyPage.GetString("Tool Bar Buttons", "Single Step Node"), core = PropertyPage.GetString("Tool Bar Buttons", "Single Step Core");
			try
			{
				// Item 1 is core 1, and choosing it stores "1" in the property page.
				entry.DropDownItems[1].PerformClick();
				Assert.Equal("1", PropertyPage.GetString("Tool Bar Buttons", "Single Step Core"));
				// Both cores' copies of the register are cleared on the target, so a set bit
				// afterwards can only come from this step.
				dr6a.Value = dr6b.Value = 0;
				dr6a.WriteTarget(); dr6b.WriteTarget();
				// Clicking the entry itself steps the chosen core, so only core 1's register then
				// has bit 0x4000 set.
				entry.PerformClick();
				dr6a.ReadTarget(); dr6b.ReadTarget();
				Assert.Equal(0ul, dr6a.Value & 0x4000);
				Assert.Equal(0x4000ul, dr6b.Value & 0x4000);
			}
			finally
			{
				more.HideDropDown();
				PropertyPage.SetString("Tool Bar Buttons", "Single Step Node", node);
				PropertyPage.SetString("Tool Bar Buttons", "Single Step Core", core);
			}
		}

		[Fact]
		public void PollDBReadyOpensPollingWindowUntilTargetHalts()
		{
			// Set from the timer only when the polling window is seen open.
			bool polled = false;
			Click("biHDTOff_Click");
			Timer t = new Timer { Interval = 300 };
			t.Tick += (s, e) =>
			{
				// Entering HDT mode asserts DBReady, after which the handler returns and the
				// assertions below hold.
				if (Application.OpenForms.OfType<FrmPollingDBRdy>().Any()) { polled = true; JTagOperation.EnterHDTDebugModeAll(); }
			};
			t.Start();
			try
			{
				// The handler stays in the polling window's loop, where the timer's ticks run, and
				// returns once the target halts.
				Click("biPollDBReady_Click");
				Assert.True(polled);
				Assert.True(main.PollDBReadyButtonChecked);
				Assert.True(JTagOperation.IsDBReadyAssertedAll());
			}
			finally
			{
				t.Dispose();
				// A second click unchecks the button, and the unchecked state is saved as false
				// under "Poll DBReady".
				Click("biPollDBReady_Click");
			}
			Assert.False(PropertyPage.GetBool("Tool Bar Buttons", "Poll DBReady"));
		}

		[Fact]
		public void LayoutSavesAndOpensAgainWithItsFeaturesAtTheirPlacesAndSizes()
		{
			string file = Path.Combine(Path.GetTempPath(), "hdt-layout-test.hdtcfg");
			Rectangle io = new Rectangle(10, 20, 300, 200), mem = new Rectangle(150, 60, 420, 260);
			try
			{
				// Bounds are set on the feature's parent control and compared there after the
				// reload.
				main.CreateFeature("IO Access", true).Parent.Bounds = io;
				main.CreateFeature("Memory Dump", true).Parent.Bounds = mem;
				Call(main, "SaveLayout", file, false);
				Call(main, "CloseAllFeatures");
				Assert.Empty(main.GetFeatures());
				Call(main, "LoadLayout", file, true);
				// Each feature is reduced to "name: bounds" and the list is sorted, so the order
				// of reopening does not matter. Rectangle.ToString gives the bounds text.
				Assert.Equal(new[] { "IO Access: " + io, "Memory Dump: " + mem }, main.GetFeatures().Cast<Form>().Select(f => ((IHDTForm)f).FormData.feature + ": " + f.Parent.Bounds).OrderBy(n => n));
			}
			finally
			{
				Call(main, "CloseAllFeatures");
				File.Delete(file);
			}
		}

		[Fact]
		public void FileOpenShowsASavedFeatureAtItsOwnSize()
		{
			string file = Path.Combine(Path.GetTempPath(), "hdt-open-test.dbgr");
			// The saved form stays open, so the feature opened from the file is the only other
			// one.
			Form saved = main.CreateFeature("Debug Registers", true);
			// Mono's file dialog is given the file and its Open button is clicked. It starts in the folder it
			// was last left in, or in the desktop folder when that is gone, and stops on a message box if neither exists.
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
			// The field is looked up on the given type rather than the runtime type, which reaches
			// private fields that FileDialog declares from the derived dialog object.
			Func<object, Type, string, object> field = (o, type, name) => type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
			Timer t = new Timer { Interval = 200 };
			t.Tick += (s, e) =>
			{
				Form d = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
				// Ticks before the dialog opens do nothing. Once it is open, each tick sets the
				// file name and clicks Open.
				if (d == null) return;
				((ComboBox)field(field(d, d.GetType(), "owner"), typeof(FileDialog), "fileNameComboBox")).Text = file;
				((Button)field(field(d, d.GetType(), "owner"), typeof(FileDialog), "openSaveButton")).PerformClick();
			};
			try
			{
				// The form's FormData is written with BinaryFormatter, the format the Open handler
				// reads back here.
				using (FileStream fs = File.Create(file)) new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(fs, ((IHDTForm)saved).FormData);
				t.Start();
				Click("biOpen_Click");
				Form opened = main.GetFeatures().Cast<Form>().Single(f => f != saved);
				Assert.Equal(saved.Parent.ClientSize, opened.Parent.ClientSize);
			}
			finally
			{
				t.Dispose();
				Call(main, "CloseAllFeatures");
				File.Delete(file);
			}
		}

		[Fact]
		public void TargetMemorySearchShowOpensDisassemblyAtTheHit()
		{
			// Bytes 90 C3 90 90 are written at physical 0x320010 on node 0, core 0.
			new LANLETRA.HDT.Functions.Memory.MemoryAccess(Platform.Current[0, 0], 0x320010ul, 0ul).WriteTarget(new byte[] { 0x90, 0xC3, 0x90, 0x90 });
			Form search = main.CreateFeature("Target Memory Search", true);
			try
			{
				MemoryAddressInput input = (MemoryAddressInput)Get(search, "MemAddrInput");
				input.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.PHYSICAL;
				input.SegOffsetValue = 0x320000;
				input.NumOfBytes = 0x40;
				((HDTGridControl)Get(search, "gcSearchData"))[1, 2].Text = "9090C390";
				((IHDTFeatureController)search).HDTFeatureController.ReadClickAction();
				HDTGridControl result = (HDTGridControl)Get(search, "gcSearchResult");
				// Read as one 32-bit group with the lowest byte first, "9090C390" is the bytes 90
				// C3 90 90, which match at 0x320010, so row 1 shows that address.
				Assert.Equal("00320010", result[1, 1].Text);
				// Show (the button beside the hit) with "Disassembly" chosen.
				Call(search, "gcSearchResult_CellButtonClicked", result, new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs(1, 2));
				// Exactly one Disassembly feature must have opened.
				Form disasm = main.GetFeatures().Cast<Form>().Single(f => f is LANLETRA.HDT.Features.Disassembly.DisassemblyForm);
				((IHDTFeatureController)disasm).HDTFeatureController.ReadClickAction();	// Refresh: auto track is off, the hit stays
				Assert.Equal(0x320010ul, ((MemoryAddressInput)Get(Get(disasm, "m_disasmGUIControl"), "MemAddrInput")).SegOffsetValue);
			}
			finally { Call(main, "CloseAllFeatures"); }
		}

		[Fact]
		public void CloseWindowClosesOnlyThatFeatureAndItsWindowsEntry()
		{
			// Two features with the same name get distinct titles, which lets a title pick one of
			// them.
			Form a = main.CreateFeature("IO Access", true), b = main.CreateFeature("IO Access", true);
			ParentBarItem windows = (ParentBarItem)Get(main, "pbWindows");
			try
			{
				Assert.NotEqual(a.Text, b.Text);
				((BarItem)Get(main, "biRename")).Tag = a.Text;
				// The handler closes the feature whose title is in biRename's Tag, which is a
				// here.
				Click("biCloseWindow_Click");
				Assert.Equal(new[] { b }, main.GetFeatures().Cast<Form>());
				Assert.DoesNotContain(windows.Items.Cast<BarItem>(), i => i.Text == a.Text);
				Assert.Contains(windows.Items.Cast<BarItem>(), i => i.Text == b.Text);
			}
			finally { Call(main, "CloseAllFeatures"); }
		}

		[Fact]
		public void RightClickOpensCoreBasedFeatureOncePerCore()
		{
			Call(main, "ShowSelectorMenu", "Memory Dump");
			Menu menu = (ContextMenu)Get(main, "m_selectorMenu");
			// Node entries come first, then "All Nodes". Node 0's submenu lists each core and then
			// "All Cores".
			Assert.Equal(new[] { "Node 0", "All Nodes" }, menu.MenuItems.Cast<MenuItem>().Select(i => i.Text));
			Assert.Equal(new[] { "Core 0", "Core 1", "All Cores" }, menu.MenuItems[0].MenuItems.Cast<MenuItem>().Select(i => i.Text));
			try
			{
				// With -1 and 0, one Memory Dump opens per core, which is two on this two-core
				// target.
				Call(main, "OpenFeatureForSelectedNodeCore", "Memory Dump", -1, 0);
				Assert.Equal(2, main.GetFeatures().Count);
			}
			finally { Call(main, "CloseAllFeatures"); }
		}

		[Fact]
		public void OptionsChangeReachesToolbarAndTarget()
		{
			try
			{
				// Setting the property updates both the toolbar check and the target's
				// debug-control flag without any other call.
				PropertyPage.SetBool("Tool Bar Buttons", "Set LBR=1", true);
				Assert.True(((BarItem)Get(main, "biLBR1")).Checked);
				Assert.True(JTagOperation.DebugCtlMSR_LBR1);
				// Saved: a fresh read of the file holds the new value.
				System.Data.DataSet ds = new System.Data.DataSet();
				// The file is read from the current directory, where the property page keeps it.
				ds.ReadXml(Path.Combine(Environment.CurrentDirectory, "PropertyPage.config"));
				Assert.Contains(ds.Tables["Property"].Rows.Cast<System.Data.DataRow>(), r => (string)r["name"] == "Set LBR=1" && (string)r["value"] == "True");
			}
			finally { PropertyPage.SetBool("Tool Bar Buttons", "Set LBR=1", false); }
			Assert.False(JTagOperation.DebugCtlMSR_LBR1);
		}

		[Fact]
		public void LoggingLevelIsRewrittenInTheProgramConfig()
		{
			string dir = Path.Combine(Path.GetTempPath(), "hdt-logging-test"), cwd = Environment.CurrentDirectory;
			Directory.CreateDirectory(dir);
			// The handler rewrites HDTApplication.exe.config in the current directory, so a copy
			// in a temporary folder takes the edits instead of the program's own file.
			File.Copy(ExeConfig, Path.Combine(dir, "HDTApplication.exe.config"), true);
			Environment.CurrentDirectory = dir;
			try
			{
				Call(main, "Logging_Click", Get(main, "biDebug"), EventArgs.Empty);
				Assert.Contains("<level value=\"DEBUG\" />", File.ReadAllText("HDTApplication.exe.config"));
				// The popup handler sets the level checks from the file: DEBUG is checked and WARN
				// is cleared.
				Call(main, "pbLogging_Popup", null, EventArgs.Empty);
				Assert.True(((BarItem)Get(main, "biDebug")).Checked);
				Assert.False(((BarItem)Get(main, "biWarn")).Checked);
				// A level the program does not know reads as WARN and is written back as WARN.
				File.WriteAllText("HDTApplication.exe.config", File.ReadAllText("HDTApplication.exe.config").Replace("DEBUG", "LOUD"));
				// Once EnabledState has been read, the file holds WARN in place of the unknown
				// level.
				Assert.Equal(LogState.WARN, Logger.EnabledState);
				Assert.Contains("<level value=\"WARN\" />", File.ReadAllText("HDTApplication.exe.config"));
			}
			finally
			{
				// The current directory is restored before the folder is deleted, because Windows
				// cannot remove a directory that is in use as the current one.
				Environment.CurrentDirectory = cwd;
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void AboutShowsTheProbeVersion()
		{
			// The version appears as 16 lowercase hex digits in a control one level inside the
			// dialog's top-level controls.
			using (FrmAboutDlgWnd about = new FrmAboutDlgWnd())
				Assert.Contains(about.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()), c => c.Text == "JTAG Framework Version: " + JTagLib.Current.Version.ToString("x16"));
		}

		[Fact]
		public void StatusInfoPaneToggles()
		{
			Control status = (Control)Get(main, "m_statusInfo");
			Syncfusion.Windows.Forms.Tools.DockingManager docking = (Syncfusion.Windows.Forms.Tools.DockingManager)Get(main, "dockingManager");
			Assert.True(docking.GetDockVisibility(status));
			// Each click flips the pane's dock visibility, so two clicks leave it shown as before.
			Click("biStatusInfo_Click");
			Assert.False(docking.GetDockVisibility(status));
			Click("biStatusInfo_Click");
			Assert.True(docking.GetDockVisibility(status));
		}
	}
}
