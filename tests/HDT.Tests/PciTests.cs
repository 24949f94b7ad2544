/*
 * Drives the PCI forms and controllers against the target and checks their grids, labels and
 * enabled states. Writes made through a form or controller are confirmed by reading the dword back
 * with Cfg, which goes through PCIDeviceFactory.BusScan. Each test that changes a register zeroes
 * it again with SetCfg, a PCICell write, so later tests in the shared target collection start from
 * zero. Private form methods are reached by reflection where no control exposes them.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.Windows.Forms;
using LANLETRA.HDT.Features.PCIDeviceSearch;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace HDT.Tests
{
	/// <summary>PCI jobs (part 020): device search, PCI registers, HT registers, configuration space.</summary>
	[Collection("Target")]
	public class PciTests
	{
		/// <summary>
		/// Searches child controls at every depth. Indexing [0] throws when no control has the
		/// name.
		/// </summary>
		static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

		/// <summary>Configuration dword of bus 0 through CF8/CFC, as the program reads it.</summary>
		static ulong Cfg(int dev, int fn, int off)
		{
			ulong v = 0;
			new PCIDeviceFactory().BusScan(1, 0, dev, fn, true, (ulong)off, ref v);
			// Only the low 32 bits of what BusScan returns form the dword.
			return v & 0xFFFFFFFF;
		}

		/// <summary>
		/// The cell is indexed by dword, so off must be a multiple of 4; 0x3C gives index 15.
		/// </summary>
		static void SetCfg(int dev, int fn, int off, ulong value) => new PCICell(off / 4, 1, 0, dev, fn, 32) { Value = value }.WriteTarget();

		/// <summary>
		/// Columns start at 1; column 0 holds the row's offset label, as the config-space test
		/// shows.
		/// </summary>
		static string[] Row(HDTGridControl grid, int row, int cols) => Enumerable.Range(1, cols).Select(c => grid[row, c].Text).ToArray();

		[Fact]
		public void DeviceSearchListsBusZero()
		{
			using (var form = new FrmPCIDeviceSearch("PCI Device Search", new PCIDeviceSearchController()))
			{
				form.Show();
				Find<TextBox>(form, "txtBusesToScan").Text = "0";
				Find<Button>(form, "cmdRefresh").PerformClick();
				var grid = Find<HDTGridControl>(form, "gcPCISearch");
				// Bus 0 yields five rows, including the host bridge in row 1 and the DRAM
				// controller in row 4.
				Assert.Equal(5, grid.RowCount);
				// The bus, device and function columns come after the type column. Device is shown
				// in hex: "18" in row 4 is device 0x18, the one the HT tests read.
				Assert.Equal(new[] { "LANLETRA", "1022", "9600", "11", "PCI", "0", "0", "0", "Simulated Host Bridge" }, Row(grid, 1, 9));
				Assert.Equal(new[] { "LANLETRA", "1022", "1102", "00", "PCI", "0", "18", "2", "DRAM Controller" }, Row(grid, 4, 9));
				Assert.Equal("BCS", grid[4, 10].Description);
				Assert.Equal("PushButton", grid[4, 11].CellType);
			}
		}

		[Fact]
		public void PciRegistersShowAndWriteADeviceHeader()
		{
			var controller = new PCIRegisterController();
			using (var form = new FrmPCIRegisters("PCI Configuration Registers", controller))
			{
				form.Show();
				// The three zeros select the host bridge listed in row 1 of the search.
				form.InitializeForm(new ArrayList { 0, 0, 0 });
				var grid = Find<HDTGridControl>(form, "gcPCIRegister");
				Assert.Equal("Simulated Host Bridge", Find<Label>(form, "lblDeviceName").Text);
				Assert.Equal(new[] { "Vendor ID", "00000000", "1022" }, Row(grid, 1, 3));
				Assert.Equal(new[] { "Device ID", "00000002", "9600" }, Row(grid, 2, 3));
				HDTGridTextBoxObject line = controller.info.view[0][0].First(o => o.Name == "Interrupt Line");
				line.Data = "5A";
				form.HDTFeatureController.WriteClickAction();
				// Interrupt Line is the low byte of the dword at 0x3C, so the edited "5A" reads
				// back as 0x5A.
				Assert.Equal(0x5Aul, Cfg(0, 0, 0x3C));
				SetCfg(0, 0, 0x3C, 0);

				// A 16-bit register at offset 6 keeps the Command word beside it.
				SetCfg(0, 0, 0x04, 0x00000006);
				var status = (PCIRegister)controller.GetPCIRegisters(0, 0, 0, 0).RegisterByName("Status");
				status.Value = 0x10;
				Assert.True(status.ExecuteWrite());
				// Status 0x10 goes to the upper word and Command 6 stays below it, giving
				// 0x00100006.
				Assert.Equal(0x00100006ul, Cfg(0, 0, 0x04));
				SetCfg(0, 0, 0x04, 0);
			}
		}

		[Fact]
		public void HtRegistersStartStopAndShowTheAddressPointer()
		{
			// The static PortTypes value is cleared before the controller is created.
			HTTraceUtilities.PortTypes = null;
			var controller = new HTTRegisterController();
			using (var form = new FrmHTTRegisters("Registers", controller))
			{
				form.Show();
				var grid = Find<HDTGridControl>(form, "gcPCIRegister");
				Assert.Equal(16, grid.RowCount);
				Assert.Equal(new[] { "Trace Control", "000000C0" }, Row(grid, 5, 2));
				Find<Button>(form, "startButton").PerformClick();
				// Start sets bit 31 of the dword at 0xC4; stop sets bit 31 at 0xC8 and leaves
				// 0x1000 at 0xC0.
				Assert.Equal(0x80000000ul, Cfg(0x18, 2, 0xC4));
				Find<Button>(form, "stopButton").PerformClick();
				Assert.Equal(0x80000000ul, Cfg(0x18, 2, 0xC8));
				Assert.Equal(0x1000ul, Cfg(0x18, 2, 0xC0));

				SetCfg(0x18, 2, 0xBC, 0x10);
				SetCfg(0x18, 2, 0xC0, 0x10000);
				HDTGridTextBoxObject addr = null, ctrl = null;
				// Fills the two refs with the controller's own address and control objects. Both
				// are read from the target after the two writes above, before the pointer form
				// builds its address from them.
				controller.GetAddrPtrObjects(ref addr, ref ctrl, 0);
				addr.ReadTarget();
				ctrl.ReadTarget();
				using (var pointer = new FrmAddressPointer(ctrl, addr))
					Assert.Equal("0x4000000400", Find<TextBox>(pointer, "tbAddress").Text);
			}
			// Returns the four trace registers to zero for later tests.
			foreach (int off in new[] { 0xBC, 0xC0, 0xC4, 0xC8 })
				SetCfg(0x18, 2, off, 0);
		}

		[Fact]
		public void ConfigSpaceShowsAndWritesADevice()
		{
			using (var form = new FrmPCIConfigSpace("PCI Configuration Space", new PCIConfigSpaceController()))
			{
				form.Show();
				form.InitializeForm(new ArrayList { 0, 0x18, 3, "false", "Miscellaneous Control" });
				var grid = Find<HDTGridControl>(form, "gcConfigSpace");
				// Sixteen rows of 16 bytes cover the 256-byte configuration space.
				Assert.Equal(16, grid.RowCount);
				Assert.Equal(new[] { "11031022", "00000000", "06000000", "00800000" }, Row(grid, 1, 4));
				Assert.Equal("040", grid[5, 0].Text);
				var buttons = Find<HDTFeatureController>(form, "fcConfigSpace");
				((HDTGridObject)grid[5, 2].Tag).Data = "12345678";
				Assert.True(buttons.WriteChangeEnabled);
				buttons.WriteClickAction();
				Assert.Equal(0x12345678ul, Cfg(0x18, 3, 0x44));
				// The write clears the changed state, so Write is disabled again.
				Assert.False(buttons.WriteChangeEnabled);
				SetCfg(0x18, 3, 0x44, 0);
			}
		}

		[Fact]
		public void BusRangeMustStayWithinTheBuses()
		{
			using (var form = new FrmPCIDeviceSearch("PCI Device Search", new PCIDeviceSearchController()))
			{
				// GetBusNumbersFromRange is private, so it is reached by reflection. It returns 0
				// for a valid range and 1 when the end passes 255, the start exceeds the end or
				// the end is empty.
				MethodInfo range = typeof(FrmPCIDeviceSearch).GetMethod("GetBusNumbersFromRange", BindingFlags.NonPublic | BindingFlags.Instance);
				Assert.Equal(0, range.Invoke(form, new object[] { new[] { "250", "255" } }));
				Assert.Equal(1, range.Invoke(form, new object[] { new[] { "250", "256" } }));
				Assert.Equal(1, range.Invoke(form, new object[] { new[] { "5", "3" } }));
				Assert.Equal(1, range.Invoke(form, new object[] { new[] { "1", "" } }));
			}
		}

		[Fact]
		public void AppendAndRestoreDoNotRepeatDevices()
		{
			using (var form = new FrmPCIDeviceSearch("PCI Device Search", new PCIDeviceSearchController()))
			using (var restored = new FrmPCIDeviceSearch("PCI Device Search", new PCIDeviceSearchController()))
			{
				form.Show();
				Find<TextBox>(form, "txtBusesToScan").Text = "0";
				Find<Button>(form, "cmdRefresh").PerformClick();
				Find<CheckBox>(form, "chkAppend").Checked = true;
				// A second scan of bus 0 with Append checked must not add the same devices again,
				// so the count stays 5.
				Find<Button>(form, "cmdRefresh").PerformClick();
				Assert.Equal(5, Find<HDTGridControl>(form, "gcPCISearch").RowCount);
				// The form data of the first form is handed to the second, which must rebuild the
				// same five rows.
				restored.FormData = form.FormData;
				Assert.Equal(5, Find<HDTGridControl>(restored, "gcPCISearch").RowCount);
			}
		}

		[Fact]
		public void RegistersOfAbsentFunctionAndOfHtFunction()
		{
			var controller = new PCIRegisterController();
			// Device 0 function 1 is absent, so no register set comes back, yet GetRegisters still
			// names it "Unknown Device".
			Assert.Null(controller.GetPCIRegisters(0, 0, 1, 0));
			controller.GetRegisters(0, 0, 1, 0);
			Assert.Equal("Unknown Device", controller.DeviceName);
			// Device 24 (0x18) function 2 is the DRAM controller, whose register view also holds
			// the HT Trace Control register.
			HDTGridTextBoxObject[][][] view = controller.GetRegisters(0, 0, 24, 2);
			Assert.Equal("DRAM Controller", controller.DeviceName);
			Assert.Contains(view[0][0], o => o.Name == "Trace Control");
			controller.Dispose();
		}

		[Fact]
		public void TraceBitsAndPointersKeepTheOtherBits()
		{
			SetCfg(0x18, 2, 0xC4, 0x5);
			SetCfg(0x18, 2, 0xB8, 0x00404012);
			SetCfg(0x18, 2, 0xC0, 0x1);
			var fromTarget = new HTTRegisterController();
			fromTarget.StartNow(0, true);
			// StartNow sets bit 31 and keeps the 5 already in the register.
			Assert.Equal(0x80000005ul, Cfg(0x18, 2, 0xC4));
			fromTarget.SetPointersToBase(0, false);          // no grid values: read from the device
			HDTGridTextBoxObject addr = null, ctrl = null;
			fromTarget.GetAddrPtrObjects(ref addr, ref ctrl, 0);
			// From the target, base/limit 0x00404012 yields address 00480000, and control 1
			// becomes 00010001.
			Assert.Equal(new[] { "00480000", "00010001" }, new[] { addr.Data, ctrl.Data });

			var fromGrid = new HTTRegisterController();
			// Points addr and ctrl at the new controller's objects; this must happen before
			// ctrl.Data is set below.
			fromGrid.GetAddrPtrObjects(ref addr, ref ctrl, 0);
			fromGrid.info.view[0][0].First(o => o.Name == "Trace Buffer Base/Limit Address").Data = "00C04013";
			ctrl.Data = "00030002";
			fromGrid.SetPointersToBase(0, false);
			// Only the upper half of the control value changes: 00030002 becomes 00010002 and the
			// low half 0002 stays.
			Assert.Equal(new[] { "004C0000", "00010002" }, new[] { addr.Data, ctrl.Data });
			fromTarget.Dispose();
			fromGrid.Dispose();
			foreach (int off in new[] { 0xB8, 0xC0, 0xC4 })
				SetCfg(0x18, 2, off, 0);
		}

		[Fact]
		public void ConfigSpaceWritesTheWholeDwordOfAChangedByte()
		{
			SetCfg(0x18, 3, 0x48, 0x11223344);
			var controller = new PCIConfigSpaceController();
			controller.GetConfigSpace(0, 0x18, 3, 8, false, "");
			ArrayList bytes = controller.GetHDTMultiBytes("8");
			Assert.Equal(256, bytes.Count);
			((HDTGridObject)bytes[0x49]).Data = "AB";
			Assert.Equal(1, controller.DirtyCells());
			controller.WriteChanges();
			// The whole dword is written back with only that byte replaced: 0x11223344 becomes
			// 0x1122AB44.
			Assert.Equal(0x1122AB44ul, Cfg(0x18, 3, 0x48));
			Assert.Equal(0, controller.DirtyCells());
			SetCfg(0x18, 3, 0x48, 0);
		}

		[Fact]
		public void ConfigSpaceOfAbsentDeviceReadsAllOnes()
		{
			var controller = new PCIConfigSpaceController();
			controller.CheckECS(0, 1, 0);
			Assert.Equal("Unknown Device", controller.DeviceName);
			Assert.False(controller.ECS);
			ArrayList cells = controller.GetConfigSpace(0, 1, 0, 32, false, true);
			// An absent function reads back all ones in every dword.
			Assert.All(cells.Cast<PCICell>(), c => Assert.Equal(0xFFFFFFFFul, c.Value));
		}

		[Fact]
		public void SavedConfigSpaceFromAnotherTargetOpensReadOnly()
		{
			using (var form = new FrmPCIConfigSpace("PCI Configuration Space", new PCIConfigSpaceController()))
			using (var same = new FrmPCIConfigSpace("PCI Configuration Space", new PCIConfigSpaceController()))
			using (var other = new FrmPCIConfigSpace("PCI Configuration Space", new PCIConfigSpaceController()))
			{
				form.InitializeForm(new ArrayList { 0, 0x18, 1, "false", "Address Map" });
				var stream = new MemoryStream();
				// Round-trips the form data through BinaryFormatter, as a saved file would.
				new BinaryFormatter().Serialize(stream, form.FormData);
				stream.Position = 0;
				var saved = (FormDataObject)new BinaryFormatter().Deserialize(stream);
				same.FormData = saved;
				Assert.Equal("11011022", Find<HDTGridControl>(same, "gcConfigSpace")[1, 1].Text);
				Assert.Equal("1", Find<ComboBox>(same, "cmbFunction").Text);
				// Data restored from the same target keeps the write buttons enabled.
				Assert.True(Find<HDTFeatureController>(same, "fcConfigSpace").ButtonsEnabled);

				// Replacing m_revKeys with { 1 } makes the saved data count as another target's.
				// The values still show, but the buttons stay disabled.
				saved.ControllerData.m_revKeys = new[] { 1 };
				other.FormData = saved;
				Assert.Equal("11011022", Find<HDTGridControl>(other, "gcConfigSpace")[1, 1].Text);
				Assert.False(Find<HDTFeatureController>(other, "fcConfigSpace").ButtonsEnabled);
			}
		}
	}
}
