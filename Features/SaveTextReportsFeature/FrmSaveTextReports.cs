/*
 * Shows the report choices held by a SaveTextReportsController as controls and writes them back
 * into it. The constructor builds the controls, sets up the node/core selector and then copies the
 * controller's values into the controls with LoadFromController. Changing the node or core points
 * both address inputs at that core through GetCore. OK and Export Report both call
 * StoreToController first, so the controller holds what is on screen before the caller reads it or
 * WriteTextFile runs.
 */
using System;
using System.Windows.Forms;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.SaveTextReportsFeature
{
	/// <summary>
	/// Save Text Reports feature window: the reports to write (registers, PCI value, memory dump,
	/// disassembly, open cache windows, PCI devices) and the file name. Export Report writes the
	/// chosen reports for the selected node and core into the file. OK and Cancel are hidden here;
	/// DlgSaveTextReports shows them when the form is used as a dialog.
	/// </summary>
	public class FrmSaveTextReports : System.Windows.Forms.Form, IHDTForm
	{
		/// <summary>
		/// Node/core selector; its SelectedNodeCoreChanged event is wired to
		/// hdtFeatureController1_SelectedNodeCoreChanged in InitializeComponent.
		/// </summary>
		protected LANLETRA.HDT.HDTLib.HDTFeatureController hdtFeatureController1;
		protected System.Windows.Forms.TextBox tbFileName;
		protected System.Windows.Forms.Button buExportReport;
		protected System.Windows.Forms.Button buOK;
		protected System.Windows.Forms.Button buCancel;
		private System.Windows.Forms.GroupBox gbRegisters;
		private System.Windows.Forms.CheckBox cbRIP;
		private System.Windows.Forms.CheckBox cbGPR;
		private System.Windows.Forms.CheckBox cbGPRCompact;
		private System.Windows.Forms.CheckBox cbMSR;
		private System.Windows.Forms.CheckBox cbSBR;
		private System.Windows.Forms.GroupBox gbMemory;
		private System.Windows.Forms.CheckBox cbMemoryDump;
		private System.Windows.Forms.Label lblColumns;
		private System.Windows.Forms.NumericUpDown nudColumns;
		private LANLETRA.HDT.HDTLib.MemoryAddressInput memInput;
		private System.Windows.Forms.GroupBox gbDisasm;
		private System.Windows.Forms.CheckBox cbDisasm;
		private System.Windows.Forms.Label lblOpMode;
		private System.Windows.Forms.ComboBox cbOpMode;
		private LANLETRA.HDT.HDTLib.MemoryAddressInput disasmInput;
		private System.Windows.Forms.GroupBox gbCaches;
		private System.Windows.Forms.CheckBox cbICache;
		private System.Windows.Forms.CheckBox cbDCache;
		private System.Windows.Forms.CheckBox cbL2Cache;
		private System.Windows.Forms.CheckBox cbRefreshCache;
		private System.Windows.Forms.GroupBox gbPCI;
		private System.Windows.Forms.CheckBox cbPCIDevice;
		private System.Windows.Forms.Label lblBus;
		private System.Windows.Forms.NumericUpDown nudBusStart;
		private System.Windows.Forms.Label lblBusTo;
		private System.Windows.Forms.NumericUpDown nudBusEnd;
		private System.Windows.Forms.Label lblPCIDisplaySize;
		private System.Windows.Forms.ComboBox cbPCIDisplaySize;
		private System.Windows.Forms.CheckBox cbPCIRegsOnly;
		private System.Windows.Forms.CheckBox cbPCIValue;
		private System.Windows.Forms.Label lblPCIBus;
		private System.Windows.Forms.NumericUpDown nudPCIBus;
		private System.Windows.Forms.Label lblPCIDevice;
		private System.Windows.Forms.NumericUpDown nudPCIDevice;
		private System.Windows.Forms.Label lblPCIFunction;
		private System.Windows.Forms.NumericUpDown nudPCIFunction;
		private System.Windows.Forms.Label lblPCIOffset;
		private System.Windows.Forms.NumericUpDown nudPCIOffset;
		private System.Windows.Forms.Label lblPCISize;
		private System.Windows.Forms.ComboBox cbPCIValueSize;
		private System.Windows.Forms.Label lblFileName;
		private System.Windows.Forms.Button buBrowse;

		/// <summary>
		/// Used as both names of the FormDataObject and as the caption of the export error box.
		/// </summary>
		private string m_featureName;
		/// <summary>
		/// Read once in the constructor and written on OK and on Export Report; this form keeps no
		/// other copy of the choices.
		/// </summary>
		private SaveTextReportsController m_controller;
		private FormDataObject m_formData;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Shows the controller's current choices; the memory inputs start on the controller's
		/// node and core.
		/// </summary>
		public FrmSaveTextReports(string featureName, SaveTextReportsController controller)
		{
			// Must come first: every control below is null until InitializeComponent has created
			// it.
			InitializeComponent();

			m_featureName = featureName;
			m_controller = controller;
			m_formData = new FormDataObject(featureName, featureName);

			hdtFeatureController1.ButtonsVisible = false;
			hdtFeatureController1.ShowAllNodeAllCoreOption = false;
			// Gets the same per-node core counts that GetCore checks indices against.
			hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);

			// Runs after the selector is set up, so the controls show the controller's values from
			// the start.
			LoadFromController();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released when disposing is true; base.Dispose runs in
			// both cases.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.gbRegisters = new System.Windows.Forms.GroupBox();
			this.cbRIP = new System.Windows.Forms.CheckBox();
			this.cbGPR = new System.Windows.Forms.CheckBox();
			this.cbGPRCompact = new System.Windows.Forms.CheckBox();
			this.cbMSR = new System.Windows.Forms.CheckBox();
			this.cbSBR = new System.Windows.Forms.CheckBox();
			this.gbMemory = new System.Windows.Forms.GroupBox();
			this.cbMemoryDump = new System.Windows.Forms.CheckBox();
			this.lblColumns = new System.Windows.Forms.Label();
			this.nudColumns = new System.Windows.Forms.NumericUpDown();
			this.memInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
			this.gbDisasm = new System.Windows.Forms.GroupBox();
			this.cbDisasm = new System.Windows.Forms.CheckBox();
			this.lblOpMode = new System.Windows.Forms.Label();
			this.cbOpMode = new System.Windows.Forms.ComboBox();
			this.disasmInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
			this.gbCaches = new System.Windows.Forms.GroupBox();
			this.cbICache = new System.Windows.Forms.CheckBox();
			this.cbDCache = new System.Windows.Forms.CheckBox();
			this.cbL2Cache = new System.Windows.Forms.CheckBox();
			this.cbRefreshCache = new System.Windows.Forms.CheckBox();
			this.gbPCI = new System.Windows.Forms.GroupBox();
			this.cbPCIDevice = new System.Windows.Forms.CheckBox();
			this.lblBus = new System.Windows.Forms.Label();
			this.nudBusStart = new System.Windows.Forms.NumericUpDown();
			this.lblBusTo = new System.Windows.Forms.Label();
			this.nudBusEnd = new System.Windows.Forms.NumericUpDown();
			this.lblPCIDisplaySize = new System.Windows.Forms.Label();
			this.cbPCIDisplaySize = new System.Windows.Forms.ComboBox();
			this.cbPCIRegsOnly = new System.Windows.Forms.CheckBox();
			this.cbPCIValue = new System.Windows.Forms.CheckBox();
			this.lblPCIBus = new System.Windows.Forms.Label();
			this.nudPCIBus = new System.Windows.Forms.NumericUpDown();
			this.lblPCIDevice = new System.Windows.Forms.Label();
			this.nudPCIDevice = new System.Windows.Forms.NumericUpDown();
			this.lblPCIFunction = new System.Windows.Forms.Label();
			this.nudPCIFunction = new System.Windows.Forms.NumericUpDown();
			this.lblPCIOffset = new System.Windows.Forms.Label();
			this.nudPCIOffset = new System.Windows.Forms.NumericUpDown();
			this.lblPCISize = new System.Windows.Forms.Label();
			this.cbPCIValueSize = new System.Windows.Forms.ComboBox();
			this.lblFileName = new System.Windows.Forms.Label();
			this.tbFileName = new System.Windows.Forms.TextBox();
			this.buBrowse = new System.Windows.Forms.Button();
			this.buExportReport = new System.Windows.Forms.Button();
			this.buOK = new System.Windows.Forms.Button();
			this.buCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.nudColumns)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudBusStart)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudBusEnd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCIBus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCIDevice)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCIFunction)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCIOffset)).BeginInit();
			this.gbRegisters.SuspendLayout();
			this.gbMemory.SuspendLayout();
			this.gbDisasm.SuspendLayout();
			this.gbCaches.SuspendLayout();
			this.gbPCI.SuspendLayout();
			this.SuspendLayout();
			// 
			// hdtFeatureController1
			// 
			this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Top;
			this.hdtFeatureController1.Location = new System.Drawing.Point(0, 0);
			this.hdtFeatureController1.Name = "hdtFeatureController1";
			this.hdtFeatureController1.Size = new System.Drawing.Size(576, 32);
			this.hdtFeatureController1.TabIndex = 0;
			this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
			// 
			// gbRegisters
			// 
			this.gbRegisters.Controls.Add(this.cbRIP);
			this.gbRegisters.Controls.Add(this.cbGPR);
			this.gbRegisters.Controls.Add(this.cbGPRCompact);
			this.gbRegisters.Controls.Add(this.cbMSR);
			this.gbRegisters.Controls.Add(this.cbSBR);
			this.gbRegisters.Location = new System.Drawing.Point(8, 40);
			this.gbRegisters.Name = "gbRegisters";
			this.gbRegisters.Size = new System.Drawing.Size(560, 44);
			this.gbRegisters.TabIndex = 1;
			this.gbRegisters.TabStop = false;
			this.gbRegisters.Text = "Registers";
			// 
			// cbRIP
			// 
			this.cbRIP.Location = new System.Drawing.Point(8, 16);
			this.cbRIP.Name = "cbRIP";
			this.cbRIP.Size = new System.Drawing.Size(72, 20);
			this.cbRIP.TabIndex = 0;
			this.cbRIP.Text = "rIP";
			// 
			// cbGPR
			// 
			this.cbGPR.Location = new System.Drawing.Point(88, 16);
			this.cbGPR.Name = "cbGPR";
			this.cbGPR.Size = new System.Drawing.Size(72, 20);
			this.cbGPR.TabIndex = 1;
			this.cbGPR.Text = "GPRs";
			// 
			// cbGPRCompact
			// 
			this.cbGPRCompact.Location = new System.Drawing.Point(168, 16);
			this.cbGPRCompact.Name = "cbGPRCompact";
			this.cbGPRCompact.Size = new System.Drawing.Size(112, 20);
			this.cbGPRCompact.TabIndex = 2;
			this.cbGPRCompact.Text = "GPR Compact";
			// 
			// cbMSR
			// 
			this.cbMSR.Location = new System.Drawing.Point(288, 16);
			this.cbMSR.Name = "cbMSR";
			this.cbMSR.Size = new System.Drawing.Size(72, 20);
			this.cbMSR.TabIndex = 3;
			this.cbMSR.Text = "MSRs";
			// 
			// cbSBR
			// 
			this.cbSBR.Location = new System.Drawing.Point(368, 16);
			this.cbSBR.Name = "cbSBR";
			this.cbSBR.Size = new System.Drawing.Size(72, 20);
			this.cbSBR.TabIndex = 4;
			this.cbSBR.Text = "SBRs";
			// 
			// gbMemory
			// 
			this.gbMemory.Controls.Add(this.cbMemoryDump);
			this.gbMemory.Controls.Add(this.lblColumns);
			this.gbMemory.Controls.Add(this.nudColumns);
			this.gbMemory.Controls.Add(this.memInput);
			this.gbMemory.Location = new System.Drawing.Point(8, 88);
			this.gbMemory.Name = "gbMemory";
			this.gbMemory.Size = new System.Drawing.Size(560, 112);
			this.gbMemory.TabIndex = 2;
			this.gbMemory.TabStop = false;
			this.gbMemory.Text = "Memory";
			// 
			// cbMemoryDump
			// 
			this.cbMemoryDump.Location = new System.Drawing.Point(8, 16);
			this.cbMemoryDump.Name = "cbMemoryDump";
			this.cbMemoryDump.Size = new System.Drawing.Size(112, 20);
			this.cbMemoryDump.TabIndex = 0;
			this.cbMemoryDump.Text = "Memory Dump";
			// 
			// lblColumns
			// 
			this.lblColumns.Location = new System.Drawing.Point(200, 18);
			this.lblColumns.Name = "lblColumns";
			this.lblColumns.Size = new System.Drawing.Size(96, 16);
			this.lblColumns.TabIndex = 1;
			this.lblColumns.Text = "Columns per line";
			// 
			// nudColumns
			// 
			this.nudColumns.Location = new System.Drawing.Point(296, 16);
			this.nudColumns.Maximum = new decimal(new int[] {64, 0, 0, 0});
			this.nudColumns.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.nudColumns.Name = "nudColumns";
			this.nudColumns.Size = new System.Drawing.Size(48, 20);
			this.nudColumns.TabIndex = 2;
			this.nudColumns.Value = new decimal(new int[] {8, 0, 0, 0});
			// 
			// memInput
			// 
			this.memInput.core = null;
			this.memInput.Location = new System.Drawing.Point(8, 40);
			this.memInput.Name = "memInput";
			this.memInput.Size = new System.Drawing.Size(538, 64);
			this.memInput.TabIndex = 3;
			// 
			// gbDisasm
			// 
			this.gbDisasm.Controls.Add(this.cbDisasm);
			this.gbDisasm.Controls.Add(this.lblOpMode);
			this.gbDisasm.Controls.Add(this.cbOpMode);
			this.gbDisasm.Controls.Add(this.disasmInput);
			this.gbDisasm.Location = new System.Drawing.Point(8, 204);
			this.gbDisasm.Name = "gbDisasm";
			this.gbDisasm.Size = new System.Drawing.Size(560, 112);
			this.gbDisasm.TabIndex = 3;
			this.gbDisasm.TabStop = false;
			this.gbDisasm.Text = "Disassembly";
			// 
			// cbDisasm
			// 
			this.cbDisasm.Location = new System.Drawing.Point(8, 16);
			this.cbDisasm.Name = "cbDisasm";
			this.cbDisasm.Size = new System.Drawing.Size(112, 20);
			this.cbDisasm.TabIndex = 0;
			this.cbDisasm.Text = "Disassembly";
			// 
			// lblOpMode
			// 
			this.lblOpMode.Location = new System.Drawing.Point(200, 18);
			this.lblOpMode.Name = "lblOpMode";
			this.lblOpMode.Size = new System.Drawing.Size(40, 16);
			this.lblOpMode.TabIndex = 1;
			this.lblOpMode.Text = "Mode";
			// 
			// cbOpMode
			// 
			this.cbOpMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbOpMode.Items.AddRange(new object[] {"16 Bit", "32 Bit", "64 Bit", "Auto"});
			this.cbOpMode.Location = new System.Drawing.Point(240, 16);
			this.cbOpMode.Name = "cbOpMode";
			this.cbOpMode.Size = new System.Drawing.Size(80, 21);
			this.cbOpMode.TabIndex = 2;
			// 
			// disasmInput
			// 
			this.disasmInput.core = null;
			this.disasmInput.Location = new System.Drawing.Point(8, 40);
			this.disasmInput.Name = "disasmInput";
			this.disasmInput.Size = new System.Drawing.Size(538, 64);
			this.disasmInput.TabIndex = 3;
			// 
			// gbCaches
			// 
			this.gbCaches.Controls.Add(this.cbICache);
			this.gbCaches.Controls.Add(this.cbDCache);
			this.gbCaches.Controls.Add(this.cbL2Cache);
			this.gbCaches.Controls.Add(this.cbRefreshCache);
			this.gbCaches.Location = new System.Drawing.Point(8, 320);
			this.gbCaches.Name = "gbCaches";
			this.gbCaches.Size = new System.Drawing.Size(560, 44);
			this.gbCaches.TabIndex = 4;
			this.gbCaches.TabStop = false;
			this.gbCaches.Text = "Open Cache Windows";
			// 
			// cbICache
			// 
			this.cbICache.Location = new System.Drawing.Point(8, 16);
			this.cbICache.Name = "cbICache";
			this.cbICache.Size = new System.Drawing.Size(72, 20);
			this.cbICache.TabIndex = 0;
			this.cbICache.Text = "ICache";
			// 
			// cbDCache
			// 
			this.cbDCache.Location = new System.Drawing.Point(88, 16);
			this.cbDCache.Name = "cbDCache";
			this.cbDCache.Size = new System.Drawing.Size(72, 20);
			this.cbDCache.TabIndex = 1;
			this.cbDCache.Text = "DCache";
			// 
			// cbL2Cache
			// 
			this.cbL2Cache.Location = new System.Drawing.Point(168, 16);
			this.cbL2Cache.Name = "cbL2Cache";
			this.cbL2Cache.Size = new System.Drawing.Size(80, 20);
			this.cbL2Cache.TabIndex = 2;
			this.cbL2Cache.Text = "L2 Cache";
			// 
			// cbRefreshCache
			// 
			this.cbRefreshCache.Location = new System.Drawing.Point(288, 16);
			this.cbRefreshCache.Name = "cbRefreshCache";
			this.cbRefreshCache.Size = new System.Drawing.Size(160, 20);
			this.cbRefreshCache.TabIndex = 3;
			this.cbRefreshCache.Text = "Refresh before saving";
			// 
			// gbPCI
			// 
			this.gbPCI.Controls.Add(this.cbPCIDevice);
			this.gbPCI.Controls.Add(this.lblBus);
			this.gbPCI.Controls.Add(this.nudBusStart);
			this.gbPCI.Controls.Add(this.lblBusTo);
			this.gbPCI.Controls.Add(this.nudBusEnd);
			this.gbPCI.Controls.Add(this.lblPCIDisplaySize);
			this.gbPCI.Controls.Add(this.cbPCIDisplaySize);
			this.gbPCI.Controls.Add(this.cbPCIRegsOnly);
			this.gbPCI.Controls.Add(this.cbPCIValue);
			this.gbPCI.Controls.Add(this.lblPCIBus);
			this.gbPCI.Controls.Add(this.nudPCIBus);
			this.gbPCI.Controls.Add(this.lblPCIDevice);
			this.gbPCI.Controls.Add(this.nudPCIDevice);
			this.gbPCI.Controls.Add(this.lblPCIFunction);
			this.gbPCI.Controls.Add(this.nudPCIFunction);
			this.gbPCI.Controls.Add(this.lblPCIOffset);
			this.gbPCI.Controls.Add(this.nudPCIOffset);
			this.gbPCI.Controls.Add(this.lblPCISize);
			this.gbPCI.Controls.Add(this.cbPCIValueSize);
			this.gbPCI.Location = new System.Drawing.Point(8, 368);
			this.gbPCI.Name = "gbPCI";
			this.gbPCI.Size = new System.Drawing.Size(560, 76);
			this.gbPCI.TabIndex = 5;
			this.gbPCI.TabStop = false;
			this.gbPCI.Text = "PCI";
			// 
			// cbPCIDevice
			// 
			this.cbPCIDevice.Location = new System.Drawing.Point(8, 16);
			this.cbPCIDevice.Name = "cbPCIDevice";
			this.cbPCIDevice.Size = new System.Drawing.Size(88, 20);
			this.cbPCIDevice.TabIndex = 0;
			this.cbPCIDevice.Text = "PCI Devices";
			// 
			// lblBus
			// 
			this.lblBus.Location = new System.Drawing.Point(100, 18);
			this.lblBus.Name = "lblBus";
			this.lblBus.Size = new System.Drawing.Size(40, 16);
			this.lblBus.TabIndex = 1;
			this.lblBus.Text = "Buses";
			// 
			// nudBusStart
			// 
			this.nudBusStart.Location = new System.Drawing.Point(140, 16);
			this.nudBusStart.Maximum = new decimal(new int[] {255, 0, 0, 0});
			this.nudBusStart.Name = "nudBusStart";
			this.nudBusStart.Size = new System.Drawing.Size(48, 20);
			this.nudBusStart.TabIndex = 2;
			// 
			// lblBusTo
			// 
			this.lblBusTo.Location = new System.Drawing.Point(192, 18);
			this.lblBusTo.Name = "lblBusTo";
			this.lblBusTo.Size = new System.Drawing.Size(20, 16);
			this.lblBusTo.TabIndex = 3;
			this.lblBusTo.Text = "to";
			// 
			// nudBusEnd
			// 
			this.nudBusEnd.Location = new System.Drawing.Point(212, 16);
			this.nudBusEnd.Maximum = new decimal(new int[] {255, 0, 0, 0});
			this.nudBusEnd.Name = "nudBusEnd";
			this.nudBusEnd.Size = new System.Drawing.Size(48, 20);
			this.nudBusEnd.TabIndex = 4;
			this.nudBusEnd.Value = new decimal(new int[] {255, 0, 0, 0});
			// 
			// lblPCIDisplaySize
			// 
			this.lblPCIDisplaySize.Location = new System.Drawing.Point(272, 18);
			this.lblPCIDisplaySize.Name = "lblPCIDisplaySize";
			this.lblPCIDisplaySize.Size = new System.Drawing.Size(48, 16);
			this.lblPCIDisplaySize.TabIndex = 5;
			this.lblPCIDisplaySize.Text = "Bits";
			// 
			// cbPCIDisplaySize
			// 
			this.cbPCIDisplaySize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPCIDisplaySize.Items.AddRange(new object[] {"8", "16", "32", "64", "128"});
			this.cbPCIDisplaySize.Location = new System.Drawing.Point(320, 16);
			this.cbPCIDisplaySize.Name = "cbPCIDisplaySize";
			this.cbPCIDisplaySize.Size = new System.Drawing.Size(56, 21);
			this.cbPCIDisplaySize.TabIndex = 6;
			// 
			// cbPCIRegsOnly
			// 
			this.cbPCIRegsOnly.Location = new System.Drawing.Point(392, 16);
			this.cbPCIRegsOnly.Name = "cbPCIRegsOnly";
			this.cbPCIRegsOnly.Size = new System.Drawing.Size(112, 20);
			this.cbPCIRegsOnly.TabIndex = 7;
			this.cbPCIRegsOnly.Text = "Registers only";
			// 
			// cbPCIValue
			// 
			this.cbPCIValue.Location = new System.Drawing.Point(8, 44);
			this.cbPCIValue.Name = "cbPCIValue";
			this.cbPCIValue.Size = new System.Drawing.Size(88, 20);
			this.cbPCIValue.TabIndex = 8;
			this.cbPCIValue.Text = "PCI Value";
			// 
			// lblPCIBus
			// 
			this.lblPCIBus.Location = new System.Drawing.Point(100, 46);
			this.lblPCIBus.Name = "lblPCIBus";
			this.lblPCIBus.Size = new System.Drawing.Size(28, 16);
			this.lblPCIBus.TabIndex = 9;
			this.lblPCIBus.Text = "Bus";
			// 
			// nudPCIBus
			// 
			this.nudPCIBus.Location = new System.Drawing.Point(128, 44);
			this.nudPCIBus.Maximum = new decimal(new int[] {255, 0, 0, 0});
			this.nudPCIBus.Name = "nudPCIBus";
			this.nudPCIBus.Size = new System.Drawing.Size(44, 20);
			this.nudPCIBus.TabIndex = 10;
			// 
			// lblPCIDevice
			// 
			this.lblPCIDevice.Location = new System.Drawing.Point(176, 46);
			this.lblPCIDevice.Name = "lblPCIDevice";
			this.lblPCIDevice.Size = new System.Drawing.Size(28, 16);
			this.lblPCIDevice.TabIndex = 11;
			this.lblPCIDevice.Text = "Dev";
			// 
			// nudPCIDevice
			// 
			this.nudPCIDevice.Hexadecimal = true;
			this.nudPCIDevice.Location = new System.Drawing.Point(204, 44);
			this.nudPCIDevice.Maximum = new decimal(new int[] {31, 0, 0, 0});
			this.nudPCIDevice.Name = "nudPCIDevice";
			this.nudPCIDevice.Size = new System.Drawing.Size(40, 20);
			this.nudPCIDevice.TabIndex = 12;
			// 
			// lblPCIFunction
			// 
			this.lblPCIFunction.Location = new System.Drawing.Point(248, 46);
			this.lblPCIFunction.Name = "lblPCIFunction";
			this.lblPCIFunction.Size = new System.Drawing.Size(20, 16);
			this.lblPCIFunction.TabIndex = 13;
			this.lblPCIFunction.Text = "Fn";
			// 
			// nudPCIFunction
			// 
			this.nudPCIFunction.Location = new System.Drawing.Point(268, 44);
			this.nudPCIFunction.Maximum = new decimal(new int[] {7, 0, 0, 0});
			this.nudPCIFunction.Name = "nudPCIFunction";
			this.nudPCIFunction.Size = new System.Drawing.Size(36, 20);
			this.nudPCIFunction.TabIndex = 14;
			// 
			// lblPCIOffset
			// 
			this.lblPCIOffset.Location = new System.Drawing.Point(308, 46);
			this.lblPCIOffset.Name = "lblPCIOffset";
			this.lblPCIOffset.Size = new System.Drawing.Size(40, 16);
			this.lblPCIOffset.TabIndex = 15;
			this.lblPCIOffset.Text = "Offset";
			// 
			// nudPCIOffset
			// 
			this.nudPCIOffset.Hexadecimal = true;
			this.nudPCIOffset.Location = new System.Drawing.Point(348, 44);
			this.nudPCIOffset.Maximum = new decimal(new int[] {255, 0, 0, 0});
			this.nudPCIOffset.Name = "nudPCIOffset";
			this.nudPCIOffset.Size = new System.Drawing.Size(48, 20);
			this.nudPCIOffset.TabIndex = 16;
			// 
			// lblPCISize
			// 
			this.lblPCISize.Location = new System.Drawing.Point(400, 46);
			this.lblPCISize.Name = "lblPCISize";
			this.lblPCISize.Size = new System.Drawing.Size(32, 16);
			this.lblPCISize.TabIndex = 17;
			this.lblPCISize.Text = "Bits";
			// 
			// cbPCIValueSize
			// 
			this.cbPCIValueSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPCIValueSize.Items.AddRange(new object[] {"8", "16", "32"});
			this.cbPCIValueSize.Location = new System.Drawing.Point(432, 44);
			this.cbPCIValueSize.Name = "cbPCIValueSize";
			this.cbPCIValueSize.Size = new System.Drawing.Size(48, 21);
			this.cbPCIValueSize.TabIndex = 18;
			// 
			// lblFileName
			// 
			this.lblFileName.Location = new System.Drawing.Point(8, 454);
			this.lblFileName.Name = "lblFileName";
			this.lblFileName.Size = new System.Drawing.Size(32, 16);
			this.lblFileName.TabIndex = 6;
			this.lblFileName.Text = "File";
			// 
			// tbFileName
			// 
			this.tbFileName.Location = new System.Drawing.Point(40, 452);
			this.tbFileName.Name = "tbFileName";
			this.tbFileName.Size = new System.Drawing.Size(488, 20);
			this.tbFileName.TabIndex = 7;
			this.tbFileName.Text = "";
			// 
			// buBrowse
			// 
			this.buBrowse.Location = new System.Drawing.Point(532, 451);
			this.buBrowse.Name = "buBrowse";
			this.buBrowse.Size = new System.Drawing.Size(36, 22);
			this.buBrowse.TabIndex = 8;
			this.buBrowse.Text = "...";
			this.buBrowse.Click += new System.EventHandler(this.buBrowse_Click);
			// 
			// buExportReport
			// 
			this.buExportReport.Location = new System.Drawing.Point(8, 484);
			this.buExportReport.Name = "buExportReport";
			this.buExportReport.Size = new System.Drawing.Size(100, 22);
			this.buExportReport.TabIndex = 9;
			this.buExportReport.Text = "Export Report";
			this.buExportReport.Click += new System.EventHandler(this.buExportReport_Click);
			// 
			// buOK
			// 
			this.buOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buOK.Location = new System.Drawing.Point(412, 484);
			this.buOK.Name = "buOK";
			this.buOK.Size = new System.Drawing.Size(75, 22);
			this.buOK.TabIndex = 10;
			this.buOK.Text = "OK";
			this.buOK.Visible = false;
			this.buOK.Click += new System.EventHandler(this.buOK_Click);
			// 
			// buCancel
			// 
			this.buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buCancel.Location = new System.Drawing.Point(493, 484);
			this.buCancel.Name = "buCancel";
			this.buCancel.Size = new System.Drawing.Size(75, 22);
			this.buCancel.TabIndex = 11;
			this.buCancel.Text = "Cancel";
			this.buCancel.Visible = false;
			// 
			// FrmSaveTextReports
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(576, 514);
			this.Controls.Add(this.buCancel);
			this.Controls.Add(this.buOK);
			this.Controls.Add(this.buExportReport);
			this.Controls.Add(this.buBrowse);
			this.Controls.Add(this.tbFileName);
			this.Controls.Add(this.lblFileName);
			this.Controls.Add(this.gbPCI);
			this.Controls.Add(this.gbCaches);
			this.Controls.Add(this.gbDisasm);
			this.Controls.Add(this.gbMemory);
			this.Controls.Add(this.gbRegisters);
			this.Controls.Add(this.hdtFeatureController1);
			this.Name = "FrmSaveTextReports";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Save Text Reports";
			((System.ComponentModel.ISupportInitialize)(this.nudColumns)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudBusStart)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudBusEnd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCIBus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCIDevice)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCIFunction)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCIOffset)).EndInit();
			this.gbRegisters.ResumeLayout(false);
			this.gbMemory.ResumeLayout(false);
			this.gbDisasm.ResumeLayout(false);
			this.gbCaches.ResumeLayout(false);
			this.gbPCI.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Gets or sets the form data used for layouts; the feature keeps no controller data.
		/// </summary>
		public FormDataObject FormData
		{
			get { return m_formData; }
			// Replaces the whole object; the form itself only hands it back through the getter.
			set { m_formData = value; }
		}

		/// <summary>
		/// The core of the given node and core indices. The Event Analyzer also passes its Auto
		/// entries (one past the last node or core); those, like any index out of range, give the
		/// first core.
		/// </summary>
		private Core GetCore(int node, int core)
		{
			// The node is checked against the array length before CoresPerNode[node] is read. With
			// CoresPerNode = {2, 2}, (1, 1) gives Platform.Current[1, 1], while (2, 0) or (0, 2)
			// gives Platform.Current[0, 0].
			if (node >= 0 && node < Platform.Current.CoresPerNode.Length && core >= 0 && core < Platform.Current.CoresPerNode[node])
			{
				return Platform.Current[node, core];
			}
			return Platform.Current[0, 0];
		}

		/// <summary>
		/// Fills the controls from the controller.
		/// </summary>
		private void LoadFromController()
		{
			// Used only for an address input that has no saved inputs in the controller.
			Core core = GetCore(m_controller.Node, m_controller.Core);

			cbRIP.Checked = m_controller.rIPChecked;
			cbGPR.Checked = m_controller.GPRChecked;
			cbGPRCompact.Checked = m_controller.GPRCompactChecked;
			cbMSR.Checked = m_controller.MSRChecked;
			cbSBR.Checked = m_controller.SBRChecked;

			cbMemoryDump.Checked = m_controller.MemoryDumpChecked;
			// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
			// the controller must hold 1 to 64 here; the same applies below to buses and offset (0
			// to 255), device (0 to 31) and function (0 to 7).
			nudColumns.Value = m_controller.ColumnsPerLine;
			// Saved inputs from an earlier StoreToController win over the node and core default.
			if (m_controller.MemInputs != null)
				memInput.Init(m_controller.MemInputs, true);
			else
				memInput.Init(core, true);
			// The int round-trips through DataDisplayType; StoreToController casts it back the
			// same way.
			memInput.DisplaySize = (DataDisplayType)m_controller.MemDisplaySize;

			cbDisasm.Checked = m_controller.MemoryDisasmChecked;
			// The list index is the OP_MODE value, so the four items must stay in enum order;
			// StoreToController casts the index back.
			cbOpMode.SelectedIndex = (int)m_controller.DisasmOpMode;
			if (m_controller.DisasmInputs != null)
				disasmInput.Init(m_controller.DisasmInputs, false);
			else
				disasmInput.Init(core, false);

			cbICache.Checked = m_controller.ICacheChecked;
			cbDCache.Checked = m_controller.DCacheChecked;
			cbL2Cache.Checked = m_controller.L2CacheChecked;
			cbRefreshCache.Checked = m_controller.RefreshCacheChecked;

			cbPCIDevice.Checked = m_controller.PCIDeviceChecked;
			nudBusStart.Value = m_controller.PCIDeviceBusStart;
			nudBusEnd.Value = m_controller.PCIDeviceBusEnd;
			// The controller takes indices 0 to 4 (8 to 128 bits) and treats any other value as
			// 8 bits, like index 0.
			if (m_controller.PCIDisplaySize >= 0 && m_controller.PCIDisplaySize < cbPCIDisplaySize.Items.Count)
				cbPCIDisplaySize.SelectedIndex = m_controller.PCIDisplaySize;
			else
				cbPCIDisplaySize.SelectedIndex = 0;
			cbPCIRegsOnly.Checked = m_controller.PCIRegsOnly;

			cbPCIValue.Checked = m_controller.PCIValueChecked;
			nudPCIBus.Value = m_controller.PCIValueBus;
			// The box shows hex but Value is the plain number, so device 31 shows as 1F.
			nudPCIDevice.Value = m_controller.PCIValueDevice;
			nudPCIFunction.Value = m_controller.PCIValueFunction;
			nudPCIOffset.Value = m_controller.PCIValueOffset;
			// Matched by text, so a size of 32 selects "32"; a size that is not listed selects
			// nothing.
			cbPCIValueSize.SelectedItem = m_controller.PCIValueSize.ToString();

			tbFileName.Text = m_controller.FileName;
		}

		/// <summary>
		/// Copies the controls into the controller. Node and core are left to the caller.
		/// </summary>
		private void StoreToController()
		{
			m_controller.rIPChecked = cbRIP.Checked;
			m_controller.GPRChecked = cbGPR.Checked;
			m_controller.GPRCompactChecked = cbGPRCompact.Checked;
			m_controller.MSRChecked = cbMSR.Checked;
			m_controller.SBRChecked = cbSBR.Checked;

			m_controller.MemoryDumpChecked = cbMemoryDump.Checked;
			m_controller.ColumnsPerLine = (int)nudColumns.Value;
			// Stored so that the next LoadFromController starts from these addresses instead of
			// the core default.
			m_controller.MemInputs = memInput.GetMemInputs(false);
			m_controller.MemDisplaySize = (int)memInput.DisplaySize;

			m_controller.MemoryDisasmChecked = cbDisasm.Checked;
			m_controller.DisasmOpMode = (OP_MODE)cbOpMode.SelectedIndex;
			m_controller.DisasmInputs = disasmInput.GetMemInputs(false);

			m_controller.ICacheChecked = cbICache.Checked;
			m_controller.DCacheChecked = cbDCache.Checked;
			m_controller.L2CacheChecked = cbL2Cache.Checked;
			m_controller.RefreshCacheChecked = cbRefreshCache.Checked;

			m_controller.PCIDeviceChecked = cbPCIDevice.Checked;
			m_controller.PCIDeviceBusStart = (int)nudBusStart.Value;
			m_controller.PCIDeviceBusEnd = (int)nudBusEnd.Value;
			// The index is stored, not the bit count: "32" is stored as 2.
			m_controller.PCIDisplaySize = cbPCIDisplaySize.SelectedIndex;
			m_controller.PCIRegsOnly = cbPCIRegsOnly.Checked;

			m_controller.PCIValueChecked = cbPCIValue.Checked;
			m_controller.PCIValueBus = (int)nudPCIBus.Value;
			m_controller.PCIValueDevice = (int)nudPCIDevice.Value;
			m_controller.PCIValueFunction = (int)nudPCIFunction.Value;
			m_controller.PCIValueOffset = (int)nudPCIOffset.Value;
			// The selected text is parsed as decimal, so "16" gives 16; with nothing selected the
			// cast yields null, which Convert.ToInt32 turns into 0.
			m_controller.PCIValueSize = Convert.ToInt32((string)cbPCIValueSize.SelectedItem, 10);

			m_controller.FileName = tbFileName.Text;
		}

		/// <summary>
		/// Only the address inputs follow the selector here; the controller's Node and Core change
		/// only on Export Report.
		/// </summary>
		private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			Core core = GetCore(e.currentNode, e.currentCore);
			memInput.ChangeCore(core);
			disasmInput.ChangeCore(core);
		}

		private void buBrowse_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = FileExtensions.TextFile;
			// Starts from the current text; closing the dialog any way but OK leaves the text box
			// unchanged.
			sfd.FileName = tbFileName.Text;
			if (sfd.ShowDialog(this) == DialogResult.OK)
			{
				tbFileName.Text = sfd.FileName;
			}
		}

		/// <summary>
		/// Dialog use: the choices go to the controller, which the caller keeps.
		/// </summary>
		private void buOK_Click(object sender, System.EventArgs e)
		{
			// buOK has DialogResult.OK, so the form closes after this handler has run.
			StoreToController();
		}

		/// <summary>
		/// Writes the chosen reports for the selected node and core into a new file.
		/// </summary>
		private void buExportReport_Click(object sender, System.EventArgs e)
		{
			// StoreToController leaves Node and Core alone, so they are taken from the selector
			// right after it.
			StoreToController();
			m_controller.Node = hdtFeatureController1.GetSelectedNode();
			m_controller.Core = hdtFeatureController1.GetSelectedCore();

			this.Cursor = Cursors.WaitCursor;
			// The bool result is the only thing that decides whether the error box appears.
			bool written = m_controller.WriteTextFile(false, m_controller.Node, m_controller.Core, true);
			this.Cursor = Cursors.Default;

			if (!written)
			{
				// FileName is the text box value that StoreToController has just copied into the
				// controller.
				MessageBox.Show(this, "The report could not be written to \"" + m_controller.FileName + "\".", m_featureName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
