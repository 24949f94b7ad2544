/*
 * Drives a debugger view of one selected node and core of the target platform. It shows three
 * register grids (general, segment and register fields), a disassembly grid kept around CS:rIP, a
 * memory dump, and inputs for I/O and PCI hardware breakpoints. The constructor ties each view to
 * a sub-controller of BIOSDebuggerController and subscribes to the JTAG single-step and DBReady
 * events. Those events, and a node/core change in the feature controller strip, re-read registers,
 * regenerate the disassembly and refresh the memory dump in that order. The disassembly grid never
 * scrolls itself: MoveInstruction shifts a fixed window of rows, and MoveTopInstruction asks the
 * controller to slide its instruction buffer when the window runs past it. Edits in registers or
 * memory enable Apply buttons that write back and re-read, and the grids and disassembly can be
 * saved as tab-separated text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Disassembly;
using LANLETRA.HDT.HDTLib.Memory;


namespace LANLETRA.HDT.Features.BIOSDebugger
{
	/// <summary>
	/// IHDTForm is served by FormData, and ISaveToText and IHDTSaveable by the save members near
	/// the end. Every hardware call goes through m_controller, using the node/core held in
	/// m_currentNode and m_currentCore.
	/// </summary>
	public class FrmBIOSDebugger : System.Windows.Forms.Form, IHDTForm, ISaveToText, IHDTSaveable
	{
		/// <summary>
		/// Number of bytes to display in memory dump view
		/// </summary>
		private const UInt32 NumOfBytes = 512;
		
		#region Data Members
		/// <summary>
		/// This is true only for the span of a register re-read triggered by a step or a DBReady
		/// event, so that label highlighting in RegisterDataChanged marks only values changed by
		/// running the target.
		/// </summary>
		private bool checkForState = false;
		/// <summary>
		/// This is used as the caption of the breakpoint confirmation boxes and as the first text
		/// line written by SaveToText.
		/// </summary>
		private string m_featureName;

		/// <summary>
		/// This supplies the register grid objects, the disassembly and memory sub-controllers, and
		/// every register, breakpoint and memory read or write.
		/// </summary>
		private BIOSDebuggerController m_controller;
		private HDTFeatureController hdtFeatureController;
		/// <summary>
		/// Both start at 0 and are changed only by hdtFeatureController_SelectedNodeCoreChanged.
		/// ContextMenuSetup therefore reads the operating mode of node 0 core 0 during
		/// construction.
		/// </summary>
		private int m_currentNode;
		private int m_currentCore;
		private System.Windows.Forms.MenuItem miShowGridLine;
		private System.Windows.Forms.MenuItem miGenReg;
		private System.Windows.Forms.MenuItem miR8_R15Reg;

		/// <summary>
		/// This is the index, in the controller's instruction buffer, of the instruction drawn on
		/// grid row 1. MoveTopInstruction may push it below zero for a moment before rebasing it.
		/// </summary>
		private int m_topInstructionIndex;
		/// <summary>
		/// The CS:rIP address returned by GenerateInstructions. It is passed to every cell-image
		/// update so the marker lands on the matching row.
		/// </summary>
		private UInt64 m_csripAddr;
		/// <summary>
		/// The buffer index of the instruction that carries the CS:rIP marker. PopulateRow and
		/// UpdateDisassembly set it, and MoveTopInstruction shifts it with the buffer.
		/// </summary>
		private int m_csripIndex;
		/// <summary>
		/// The general-register grid row holding the register named m_R8Name. It stays 0 until
		/// AddRegisterToGrid finds a match, and ShowR8_R15Registers hides rows from here down.
		/// </summary>
		private int m_R8Row;
		private string m_R8Name;
		/// <summary>
		/// Both Set BP handlers show this text before they delete the existing hardware breakpoints
		/// on the current node/core.
		/// </summary>
		private string m_deleteBPConfirmMsg = "Some harware breakpoints are already set." + Environment.NewLine + 
												"They will be deleted in order to add this breakpoint";

		#endregion

		#region Form Generated variables
		/// <summary>
		/// This is the parent of the four size items. Their order in its MenuItems is the index
		/// miDisplaySize_Click switches on.
		/// </summary>
		private System.Windows.Forms.MenuItem miDisplaySize;
		private System.Windows.Forms.MenuItem miDisp8;
		private System.Windows.Forms.MenuItem miDisp16;
		private System.Windows.Forms.MenuItem miDisp32;
		private System.Windows.Forms.MenuItem miDisp64;
		private System.Windows.Forms.Panel paRegister;
		private LANLETRA.HDT.HDTLib.HDTGridControl gcRegField;
		private LANLETRA.HDT.HDTLib.HDTGridControl gcHotKeys;
		private System.Windows.Forms.Button buApplyRegister;
		private System.Windows.Forms.Panel paStatusBar;
		private System.Windows.Forms.Panel paTabview;
		private System.Windows.Forms.Panel paDisasm;
		private System.Windows.Forms.GroupBox gbDisasm;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.TabControl tabViewControl;
		private System.Windows.Forms.TabPage tabMemDump;
		private System.Windows.Forms.TabPage tabBreakPoints;
		private System.Windows.Forms.TabPage tabHotKeys;
		private System.Windows.Forms.GroupBox gbMemDumpInput;
		private System.Windows.Forms.GroupBox gbMemDumpView;
		private System.Windows.Forms.ComboBox cbMemDumpInput;
		private System.Windows.Forms.Button buMDInput;
		private System.Windows.Forms.Button buMDRefresh;
		private System.Windows.Forms.Button buMDApply;
		private System.Windows.Forms.RadioButton rbBreakIO;
		private System.Windows.Forms.RadioButton rbBreakPCI;
		private System.Windows.Forms.Label lblBreakIOPort;
		private System.Windows.Forms.Label lblBreakIOData;
		private System.Windows.Forms.Label lblBreakIODataMask;
		private System.Windows.Forms.CheckBox cbBreakIOData;
		private System.Windows.Forms.GroupBox gbBreakIOData;
		private System.Windows.Forms.Button buSetIOBreakpoint;
		private System.Windows.Forms.Label lblBreakPCIDev;
		private System.Windows.Forms.Label lblBreakPCIBus;
		private System.Windows.Forms.Label lblBreakPCIFunc;
		private System.Windows.Forms.Label lblBreakPCIOffset;
		private System.Windows.Forms.CheckBox cbBreakPCIOffset;
		private System.Windows.Forms.GroupBox gbBreakPCIOffset;
		private System.Windows.Forms.Button buSetPCIBreakpoints;
		private MemoryGUIControl memoryGUIControl;
		private DisassemblyGUIControl disasmGUIControl;
		/// <summary>
		/// This stands in for the disassembly grid's own vertical bar, which is disabled. Its
		/// events are turned into row moves by OnScrollBarChange.
		/// </summary>
		private VScrollBar m_scrollBar;
		private HDTGridControl gcIOPortInput;
		private HDTGridControl gcIODataInput;
		private HDTGridControl gcIODataMaskInput;
		private HDTGridControl gcPCIBusInput;
		private HDTGridControl gcPCIDevInput;
		private HDTGridControl gcPCIFuncInput;
		private HDTGridControl gcPCIOffsetInput;
		/// <summary>
		/// Checking None hides every breakpoint input and deletes the breakpoint through
		/// BreakOnChanged.
		/// </summary>
		private RadioButton rbNone;
		private HDTGridControl gcGenRegisters;
		private HDTGridControl gcSegRegisters;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Constructor and Destructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="featureName">The name of the feature</param>
		/// <param name="controller">The controller of this feature</param>
		public FrmBIOSDebugger(string featureName, BIOSDebuggerController controller)
		{
			m_featureName = featureName;
			m_controller = controller;

			// The register is looked up on node 0 core 0 only. Its name is used later to find the
			// grid row where R8 lands.
			Register s = LANLETRA.HDT.Functions.PCB.Platform.Current[0,0].RegisterArray.RegByID("1000000000B");
			// When the lookup fails, the empty name later hides the 64-bit and R8-R15 menu items,
			// and no grid row matches it.
			if (s != null)
			{
				m_R8Name = s.Name;
			}
			else
			{
				m_R8Name = "";
			}

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			#region memoryGUIControl setup
			// The view starts on node 0 core 0. The selected node/core is pushed to it later by
			// UpdateDataOnNodeCoreChanged.
			memoryGUIControl.Init(m_controller.MemViewController, 0, 0, true);
			#endregion

			#region disasmGUIControl setup
			// The disassembly control also starts on node 0 core 0. Its rows are filled only by
			// PopulateGrid and MoveInstruction in this form.
			disasmGUIControl.Init(m_controller.DisasmViewController as DisassemblyGUIController, 0, 0, false, false, true);

			// this prevents clicking VScrollBar
			disasmGUIControl.GridMemData.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;

			//this is required to speed the program up
			//for the virtualmode to populate all rows
			//do not doing this causes the program to hang for a long time
			disasmGUIControl.GridMemData.RowCount = 50;
			// Up, Down, PageUp and PageDown in the grid are intercepted here so that they move the
			// instruction window instead of the cursor.
			disasmGUIControl.GridMemData.KeyDown += new KeyEventHandler(GridMemData_KeyDown);
			
			// Rows 1..50 are frozen so the grid never scrolls itself. MoveInstruction moves the
			// view by replacing rows instead.
			disasmGUIControl.GridMemData.Rows.FreezeRange(1, 50);

			// The bar's range only gives the thumb room. Its value never selects an instruction.
			m_scrollBar.Minimum = 0;
			m_scrollBar.Maximum = 10000;
			// The bar starts mid-range (5000 of 0..10000) so there is always room to scroll both
			// up and down. OnScrollBarChange re-centres it after a thumb drag.
			m_scrollBar.Value = (m_scrollBar.Maximum + m_scrollBar.Minimum) / 2;
			m_scrollBar.LargeChange = 0;    // Disable thumb dragging
			m_scrollBar.SmallChange = 0;    // Disable thumb dragging
			// Every scroll bar event is converted into a MoveInstruction call of one row or one
			// page.
			m_scrollBar.Scroll += new ScrollEventHandler(OnScrollBarChange);

			// Row 1 starts at buffer index 0 until UpdateDisassembly centres CS:rIP.
			m_topInstructionIndex = 0;
			#endregion

			#region hdtFeatureController setup
			// The strip is used here only to pick one node and core. Its buttons and the
			// all-nodes/all-cores choice are removed, because every view works on a single
			// node/core.
			hdtFeatureController.ButtonsVisible = false;
			hdtFeatureController.ShowAllNodeAllCoreOption = false;
			hdtFeatureController.InitializeNodeCore(LANLETRA.HDT.Functions.PCB.Platform.Current.CoresPerNode);
			#endregion

			// Both events are static or shared. FrmBIOSDebugger_Closed removes these handlers when
			// the form closes.
			LANLETRA.HDT.Functions.JTAG.JTagLib.Current.OnSingleStep += new JTagLib.JTagDelegate(OnSingleStep);
			LANLETRA.HDT.Functions.JTAG.JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);
			
			#region Setup context menu
			// This must run before InitMemdumpView, which checks miDisp8, an item created here. It
			// also clicks the register menu items, which resizes the register grids.
			ContextMenuSetup();
			#endregion

			// The header row and column are hidden so only the name/value cells show, drawn
			// borderless on the form colour.
			gcGenRegisters.Rows.Hidden[0] = true;
			gcGenRegisters.Cols.Hidden[0] = true;
			gcGenRegisters.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;
			gcGenRegisters.BackColor = this.BackColor;
			gcGenRegisters.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
			gcGenRegisters.HScroll = false;
			gcGenRegisters.VScroll = false;

			// The segment and field grids get the same header hiding and colouring, but they keep
			// their scrollbar settings.
			gcSegRegisters.Rows.Hidden[0] = true;
			gcSegRegisters.Cols.Hidden[0] = true;
			gcSegRegisters.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;
			gcSegRegisters.BackColor = this.BackColor;

			gcRegField.Rows.Hidden[0] = true;
			gcRegField.Cols.Hidden[0] = true;
			gcRegField.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;
			gcRegField.BackColor = this.BackColor;

			// The disassembly control's own address input and buttons are hidden, because
			// navigation here is by CS:rIP, the scroll bar and keys.
			disasmGUIControl.ShowMemAddressInput = false;
			disasmGUIControl.ButtonsVisible = false;

			// The disassembly controller raises this when breakpoints or CS:rIP change, so the
			// grid icons can be redrawn.
			m_controller.DisasmViewController.UpdateGridIcon += new DisassemblyGUIController.UpdateGridIconDelegate(DisasmController_UpdateGridIcon);

			// The memory dump, breakpoint and hot-key views are built last, after the grids and
			// menus they depend on exist.
			InitMemdumpView();
			InitBreakpointView();
			InitHotKey();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here. The shared event subscriptions are
			// removed in FrmBIOSDebugger_Closed instead.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmBIOSDebugger));
			this.paRegister = new System.Windows.Forms.Panel();
			this.gcRegField = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.buApplyRegister = new System.Windows.Forms.Button();
			this.gcGenRegisters = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.gcSegRegisters = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.gcHotKeys = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.hdtFeatureController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.paStatusBar = new System.Windows.Forms.Panel();
			this.lblStatus = new System.Windows.Forms.Label();
			this.paTabview = new System.Windows.Forms.Panel();
			this.tabViewControl = new System.Windows.Forms.TabControl();
			this.tabMemDump = new System.Windows.Forms.TabPage();
			this.gbMemDumpView = new System.Windows.Forms.GroupBox();
			this.memoryGUIControl = new LANLETRA.HDT.HDTLib.Memory.MemoryGUIControl();
			this.gbMemDumpInput = new System.Windows.Forms.GroupBox();
			this.buMDApply = new System.Windows.Forms.Button();
			this.buMDRefresh = new System.Windows.Forms.Button();
			this.buMDInput = new System.Windows.Forms.Button();
			this.cbMemDumpInput = new System.Windows.Forms.ComboBox();
			this.tabBreakPoints = new System.Windows.Forms.TabPage();
			this.rbNone = new System.Windows.Forms.RadioButton();
			this.gcPCIFuncInput = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.gcPCIDevInput = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.gcPCIBusInput = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.gcIOPortInput = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.buSetPCIBreakpoints = new System.Windows.Forms.Button();
			this.gbBreakPCIOffset = new System.Windows.Forms.GroupBox();
			this.gcPCIOffsetInput = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.lblBreakPCIOffset = new System.Windows.Forms.Label();
			this.cbBreakPCIOffset = new System.Windows.Forms.CheckBox();
			this.lblBreakPCIFunc = new System.Windows.Forms.Label();
			this.lblBreakPCIBus = new System.Windows.Forms.Label();
			this.lblBreakPCIDev = new System.Windows.Forms.Label();
			this.buSetIOBreakpoint = new System.Windows.Forms.Button();
			this.gbBreakIOData = new System.Windows.Forms.GroupBox();
			this.gcIODataMaskInput = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.gcIODataInput = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.cbBreakIOData = new System.Windows.Forms.CheckBox();
			this.lblBreakIODataMask = new System.Windows.Forms.Label();
			this.lblBreakIOData = new System.Windows.Forms.Label();
			this.lblBreakIOPort = new System.Windows.Forms.Label();
			this.rbBreakPCI = new System.Windows.Forms.RadioButton();
			this.rbBreakIO = new System.Windows.Forms.RadioButton();
			this.tabHotKeys = new System.Windows.Forms.TabPage();
			this.disasmGUIControl = new LANLETRA.HDT.HDTLib.Disassembly.DisassemblyGUIControl();
			this.paDisasm = new System.Windows.Forms.Panel();
			this.gbDisasm = new System.Windows.Forms.GroupBox();
			this.m_scrollBar = new System.Windows.Forms.VScrollBar();
			this.splitter = new System.Windows.Forms.Splitter();
			this.paRegister.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcRegField)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcGenRegisters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcSegRegisters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcHotKeys)).BeginInit();
			this.paStatusBar.SuspendLayout();
			this.paTabview.SuspendLayout();
			this.tabViewControl.SuspendLayout();
			this.tabMemDump.SuspendLayout();
			this.gbMemDumpView.SuspendLayout();
			this.gbMemDumpInput.SuspendLayout();
			this.tabBreakPoints.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcPCIFuncInput)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcPCIDevInput)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcPCIBusInput)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcIOPortInput)).BeginInit();
			this.gbBreakPCIOffset.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcPCIOffsetInput)).BeginInit();
			this.gbBreakIOData.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcIODataMaskInput)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcIODataInput)).BeginInit();
			this.tabHotKeys.SuspendLayout();
			this.paDisasm.SuspendLayout();
			this.gbDisasm.SuspendLayout();
			this.SuspendLayout();
			// 
			// paRegister
			// 
			this.paRegister.AutoScroll = true;
			this.paRegister.Controls.Add(this.gcRegField);
			this.paRegister.Controls.Add(this.buApplyRegister);
			this.paRegister.Controls.Add(this.gcGenRegisters);
			this.paRegister.Controls.Add(this.gcSegRegisters);
			this.paRegister.Dock = System.Windows.Forms.DockStyle.Top;
			this.paRegister.Location = new System.Drawing.Point(0, 0);
			this.paRegister.Name = "paRegister";
			this.paRegister.Size = new System.Drawing.Size(856, 128);
			this.paRegister.TabIndex = 4;
			// 
			// gcRegField
			// 
			this.gcRegField.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcRegField.AllowDrop = true;
			this.gcRegField.ColCount = 0;
			this.gcRegField.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcRegField.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcRegField.Location = new System.Drawing.Point(170, 64);
			this.gcRegField.Name = "gcRegField";
			this.gcRegField.RowCount = 0;
			this.gcRegField.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcRegField.Size = new System.Drawing.Size(382, 40);
			this.gcRegField.TabIndex = 2;
			// 
			// buApplyRegister
			// 
			this.buApplyRegister.Location = new System.Drawing.Point(640, 88);
			this.buApplyRegister.Name = "buApplyRegister";
			this.buApplyRegister.Size = new System.Drawing.Size(64, 24);
			this.buApplyRegister.TabIndex = 1;
			this.buApplyRegister.Text = "Apply";
			this.buApplyRegister.Click += new System.EventHandler(this.buApplyRegister_Click);
			// 
			// gcGenRegisters
			// 
			this.gcGenRegisters.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcGenRegisters.AllowDrop = true;
			this.gcGenRegisters.ColCount = 0;
			this.gcGenRegisters.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcGenRegisters.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcGenRegisters.Location = new System.Drawing.Point(0, 0);
			this.gcGenRegisters.Name = "gcGenRegisters";
			this.gcGenRegisters.RowCount = 0;
			this.gcGenRegisters.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcGenRegisters.Size = new System.Drawing.Size(856, 88);
			this.gcGenRegisters.TabIndex = 0;
			this.gcGenRegisters.Text = "Register view";
			this.gcGenRegisters.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Disabled;
			// 
			// gcSegRegisters
			// 
			this.gcSegRegisters.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcSegRegisters.AllowDrop = true;
			this.gcSegRegisters.ColCount = 0;
			this.gcSegRegisters.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcSegRegisters.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcSegRegisters.Location = new System.Drawing.Point(8, 96);
			this.gcSegRegisters.Name = "gcSegRegisters";
			this.gcSegRegisters.RowCount = 0;
			this.gcSegRegisters.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcSegRegisters.Size = new System.Drawing.Size(624, 16);
			this.gcSegRegisters.TabIndex = 3;
			this.gcSegRegisters.Text = "hdtGridControl1";
			// 
			// gcHotKeys
			// 
			this.gcHotKeys.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcHotKeys.AllowDrop = true;
			this.gcHotKeys.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcHotKeys.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcHotKeys.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcHotKeys.Location = new System.Drawing.Point(0, 0);
			this.gcHotKeys.Name = "gcHotKeys";
			this.gcHotKeys.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcHotKeys.Size = new System.Drawing.Size(848, 150);
			this.gcHotKeys.TabIndex = 0;
			// 
			// hdtFeatureController
			// 
			this.hdtFeatureController.ButtonsEnabled = true;
			this.hdtFeatureController.ButtonsVisible = true;
			this.hdtFeatureController.CoresVisible = true;
			this.hdtFeatureController.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hdtFeatureController.Location = new System.Drawing.Point(0, 16);
			this.hdtFeatureController.Name = "hdtFeatureController";
			this.hdtFeatureController.NodeCoreEnabled = true;
			this.hdtFeatureController.NodesVisible = true;
			this.hdtFeatureController.RefreshEnabled = true;
			this.hdtFeatureController.ShowAllNodeAllCoreOption = true;
			this.hdtFeatureController.Size = new System.Drawing.Size(856, 24);
			this.hdtFeatureController.TabIndex = 0;
			this.hdtFeatureController.WriteAllEnabled = true;
			this.hdtFeatureController.WriteAllVisible = true;
			this.hdtFeatureController.WriteChangeEnabled = true;
			this.hdtFeatureController.WriteChgVisible = true;
			this.hdtFeatureController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController_SelectedNodeCoreChanged);
			// 
			// paStatusBar
			// 
			this.paStatusBar.Controls.Add(this.lblStatus);
			this.paStatusBar.Controls.Add(this.hdtFeatureController);
			this.paStatusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.paStatusBar.Location = new System.Drawing.Point(0, 453);
			this.paStatusBar.Name = "paStatusBar";
			this.paStatusBar.Size = new System.Drawing.Size(856, 40);
			this.paStatusBar.TabIndex = 1;
			// 
			// lblStatus
			// 
			this.lblStatus.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblStatus.Location = new System.Drawing.Point(0, 0);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(856, 16);
			this.lblStatus.TabIndex = 0;
			// 
			// paTabview
			// 
			this.paTabview.AutoScroll = true;
			this.paTabview.Controls.Add(this.tabViewControl);
			this.paTabview.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.paTabview.Location = new System.Drawing.Point(0, 277);
			this.paTabview.Name = "paTabview";
			this.paTabview.Size = new System.Drawing.Size(856, 176);
			this.paTabview.TabIndex = 2;
			// 
			// tabViewControl
			// 
			this.tabViewControl.Controls.Add(this.tabMemDump);
			this.tabViewControl.Controls.Add(this.tabBreakPoints);
			this.tabViewControl.Controls.Add(this.tabHotKeys);
			this.tabViewControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabViewControl.Location = new System.Drawing.Point(0, 0);
			this.tabViewControl.Name = "tabViewControl";
			this.tabViewControl.SelectedIndex = 0;
			this.tabViewControl.Size = new System.Drawing.Size(856, 176);
			this.tabViewControl.TabIndex = 0;
			// 
			// tabMemDump
			// 
			this.tabMemDump.AutoScroll = true;
			this.tabMemDump.Controls.Add(this.gbMemDumpView);
			this.tabMemDump.Controls.Add(this.gbMemDumpInput);
			this.tabMemDump.Location = new System.Drawing.Point(4, 22);
			this.tabMemDump.Name = "tabMemDump";
			this.tabMemDump.Size = new System.Drawing.Size(848, 150);
			this.tabMemDump.TabIndex = 0;
			this.tabMemDump.Text = "Memory";
			// 
			// gbMemDumpView
			// 
			this.gbMemDumpView.Controls.Add(this.memoryGUIControl);
			this.gbMemDumpView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbMemDumpView.Location = new System.Drawing.Point(0, 34);
			this.gbMemDumpView.Name = "gbMemDumpView";
			this.gbMemDumpView.Size = new System.Drawing.Size(848, 116);
			this.gbMemDumpView.TabIndex = 1;
			this.gbMemDumpView.TabStop = false;
			this.gbMemDumpView.Text = "Memory Dump";
			// 
			// memoryGUIControl
			// 
			this.memoryGUIControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.memoryGUIControl.GridTopRow = 1;
			this.memoryGUIControl.Location = new System.Drawing.Point(3, 16);
			this.memoryGUIControl.MemAddrInputControlData = ((LANLETRA.HDT.HDTLib.MemoryAddressInput.MemAddrInputControlData)(resources.GetObject("memoryGUIControl.MemAddrInputControlData")));
			this.memoryGUIControl.Name = "memoryGUIControl";
			this.memoryGUIControl.ShowMemAddressInput = false;
			this.memoryGUIControl.Size = new System.Drawing.Size(842, 97);
			this.memoryGUIControl.TabIndex = 0;
			// 
			// gbMemDumpInput
			// 
			this.gbMemDumpInput.Controls.Add(this.buMDApply);
			this.gbMemDumpInput.Controls.Add(this.buMDRefresh);
			this.gbMemDumpInput.Controls.Add(this.buMDInput);
			this.gbMemDumpInput.Controls.Add(this.cbMemDumpInput);
			this.gbMemDumpInput.Dock = System.Windows.Forms.DockStyle.Top;
			this.gbMemDumpInput.Location = new System.Drawing.Point(0, 0);
			this.gbMemDumpInput.Name = "gbMemDumpInput";
			this.gbMemDumpInput.Size = new System.Drawing.Size(848, 34);
			this.gbMemDumpInput.TabIndex = 0;
			this.gbMemDumpInput.TabStop = false;
			// 
			// buMDApply
			// 
			this.buMDApply.Location = new System.Drawing.Point(384, 8);
			this.buMDApply.Name = "buMDApply";
			this.buMDApply.TabIndex = 3;
			this.buMDApply.Text = "Apply";
			this.buMDApply.Click += new System.EventHandler(this.buMDApply_Click);
			// 
			// buMDRefresh
			// 
			this.buMDRefresh.Location = new System.Drawing.Point(272, 8);
			this.buMDRefresh.Name = "buMDRefresh";
			this.buMDRefresh.TabIndex = 2;
			this.buMDRefresh.Text = "Refresh";
			this.buMDRefresh.Click += new System.EventHandler(this.buMDRefresh_Click);
			// 
			// buMDInput
			// 
			this.buMDInput.Location = new System.Drawing.Point(160, 8);
			this.buMDInput.Name = "buMDInput";
			this.buMDInput.TabIndex = 1;
			this.buMDInput.Text = "Input >>";
			this.buMDInput.Click += new System.EventHandler(this.buMDInput_Click);
			// 
			// cbMemDumpInput
			// 
			this.cbMemDumpInput.Location = new System.Drawing.Point(16, 9);
			this.cbMemDumpInput.Name = "cbMemDumpInput";
			this.cbMemDumpInput.Size = new System.Drawing.Size(96, 21);
			this.cbMemDumpInput.TabIndex = 0;
			this.cbMemDumpInput.SelectedIndexChanged += new System.EventHandler(this.cbMemDumpInput_SelectedIndexChanged);
			// 
			// tabBreakPoints
			// 
			this.tabBreakPoints.AutoScroll = true;
			this.tabBreakPoints.Controls.Add(this.rbNone);
			this.tabBreakPoints.Controls.Add(this.gcPCIFuncInput);
			this.tabBreakPoints.Controls.Add(this.gcPCIDevInput);
			this.tabBreakPoints.Controls.Add(this.gcPCIBusInput);
			this.tabBreakPoints.Controls.Add(this.gcIOPortInput);
			this.tabBreakPoints.Controls.Add(this.buSetPCIBreakpoints);
			this.tabBreakPoints.Controls.Add(this.gbBreakPCIOffset);
			this.tabBreakPoints.Controls.Add(this.lblBreakPCIFunc);
			this.tabBreakPoints.Controls.Add(this.lblBreakPCIBus);
			this.tabBreakPoints.Controls.Add(this.lblBreakPCIDev);
			this.tabBreakPoints.Controls.Add(this.buSetIOBreakpoint);
			this.tabBreakPoints.Controls.Add(this.gbBreakIOData);
			this.tabBreakPoints.Controls.Add(this.lblBreakIOPort);
			this.tabBreakPoints.Controls.Add(this.rbBreakPCI);
			this.tabBreakPoints.Controls.Add(this.rbBreakIO);
			this.tabBreakPoints.Location = new System.Drawing.Point(4, 22);
			this.tabBreakPoints.Name = "tabBreakPoints";
			this.tabBreakPoints.Size = new System.Drawing.Size(848, 150);
			this.tabBreakPoints.TabIndex = 1;
			this.tabBreakPoints.Text = "I/O Breakpoints";
			// 
			// rbNone
			// 
			this.rbNone.Location = new System.Drawing.Point(16, 96);
			this.rbNone.Name = "rbNone";
			this.rbNone.Size = new System.Drawing.Size(96, 16);
			this.rbNone.TabIndex = 2;
			this.rbNone.Text = "None";
			this.rbNone.CheckedChanged += new System.EventHandler(this.BreakOnChanged);
			// 
			// gcPCIFuncInput
			// 
			this.gcPCIFuncInput.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcPCIFuncInput.AllowDrop = true;
			this.gcPCIFuncInput.ColCount = 1;
			this.gcPCIFuncInput.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcPCIFuncInput.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcPCIFuncInput.Location = new System.Drawing.Point(408, 62);
			this.gcPCIFuncInput.Name = "gcPCIFuncInput";
			this.gcPCIFuncInput.RowCount = 1;
			this.gcPCIFuncInput.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcPCIFuncInput.Size = new System.Drawing.Size(72, 16);
			this.gcPCIFuncInput.TabIndex = 9;
			this.gcPCIFuncInput.Text = "gcPCIFuncInput";
			// 
			// gcPCIDevInput
			// 
			this.gcPCIDevInput.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcPCIDevInput.AllowDrop = true;
			this.gcPCIDevInput.ColCount = 1;
			this.gcPCIDevInput.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcPCIDevInput.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcPCIDevInput.Location = new System.Drawing.Point(288, 62);
			this.gcPCIDevInput.Name = "gcPCIDevInput";
			this.gcPCIDevInput.RowCount = 1;
			this.gcPCIDevInput.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcPCIDevInput.Size = new System.Drawing.Size(80, 16);
			this.gcPCIDevInput.TabIndex = 8;
			this.gcPCIDevInput.Text = "gcPCIDevInput";
			// 
			// gcPCIBusInput
			// 
			this.gcPCIBusInput.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcPCIBusInput.AllowDrop = true;
			this.gcPCIBusInput.ColCount = 1;
			this.gcPCIBusInput.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcPCIBusInput.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcPCIBusInput.Location = new System.Drawing.Point(160, 62);
			this.gcPCIBusInput.Name = "gcPCIBusInput";
			this.gcPCIBusInput.RowCount = 1;
			this.gcPCIBusInput.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcPCIBusInput.Size = new System.Drawing.Size(80, 16);
			this.gcPCIBusInput.TabIndex = 7;
			this.gcPCIBusInput.Text = "gcPCIBusInput";
			// 
			// gcIOPortInput
			// 
			this.gcIOPortInput.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcIOPortInput.AllowDrop = true;
			this.gcIOPortInput.ColCount = 1;
			this.gcIOPortInput.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcIOPortInput.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcIOPortInput.Location = new System.Drawing.Point(160, 22);
			this.gcIOPortInput.Name = "gcIOPortInput";
			this.gcIOPortInput.RowCount = 1;
			this.gcIOPortInput.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcIOPortInput.Size = new System.Drawing.Size(96, 16);
			this.gcIOPortInput.TabIndex = 3;
			this.gcIOPortInput.Text = "gcIOPortInput";
			// 
			// buSetPCIBreakpoints
			// 
			this.buSetPCIBreakpoints.Location = new System.Drawing.Point(696, 56);
			this.buSetPCIBreakpoints.Name = "buSetPCIBreakpoints";
			this.buSetPCIBreakpoints.Size = new System.Drawing.Size(64, 24);
			this.buSetPCIBreakpoints.TabIndex = 12;
			this.buSetPCIBreakpoints.Text = "Set BP";
			this.buSetPCIBreakpoints.Click += new System.EventHandler(this.buSetPCIBreakpoints_Click);
			// 
			// gbBreakPCIOffset
			// 
			this.gbBreakPCIOffset.Controls.Add(this.gcPCIOffsetInput);
			this.gbBreakPCIOffset.Controls.Add(this.lblBreakPCIOffset);
			this.gbBreakPCIOffset.Controls.Add(this.cbBreakPCIOffset);
			this.gbBreakPCIOffset.Location = new System.Drawing.Point(496, 48);
			this.gbBreakPCIOffset.Name = "gbBreakPCIOffset";
			this.gbBreakPCIOffset.Size = new System.Drawing.Size(192, 42);
			this.gbBreakPCIOffset.TabIndex = 22;
			this.gbBreakPCIOffset.TabStop = false;
			this.gbBreakPCIOffset.Text = "Offset";
			// 
			// gcPCIOffsetInput
			// 
			this.gcPCIOffsetInput.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcPCIOffsetInput.AllowDrop = true;
			this.gcPCIOffsetInput.ColCount = 1;
			this.gcPCIOffsetInput.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcPCIOffsetInput.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcPCIOffsetInput.Location = new System.Drawing.Point(96, 14);
			this.gcPCIOffsetInput.Name = "gcPCIOffsetInput";
			this.gcPCIOffsetInput.RowCount = 1;
			this.gcPCIOffsetInput.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcPCIOffsetInput.Size = new System.Drawing.Size(80, 16);
			this.gcPCIOffsetInput.TabIndex = 11;
			this.gcPCIOffsetInput.Text = "gcPCIOffsetInput";
			// 
			// lblBreakPCIOffset
			// 
			this.lblBreakPCIOffset.Location = new System.Drawing.Point(48, 8);
			this.lblBreakPCIOffset.Name = "lblBreakPCIOffset";
			this.lblBreakPCIOffset.Size = new System.Drawing.Size(40, 32);
			this.lblBreakPCIOffset.TabIndex = 20;
			this.lblBreakPCIOffset.Text = "Offset (hex)";
			// 
			// cbBreakPCIOffset
			// 
			this.cbBreakPCIOffset.Location = new System.Drawing.Point(16, 16);
			this.cbBreakPCIOffset.Name = "cbBreakPCIOffset";
			this.cbBreakPCIOffset.Size = new System.Drawing.Size(16, 16);
			this.cbBreakPCIOffset.TabIndex = 10;
			this.cbBreakPCIOffset.CheckedChanged += new System.EventHandler(this.cbBreakPCIOffset_CheckedChanged);
			// 
			// lblBreakPCIFunc
			// 
			this.lblBreakPCIFunc.Location = new System.Drawing.Point(368, 56);
			this.lblBreakPCIFunc.Name = "lblBreakPCIFunc";
			this.lblBreakPCIFunc.Size = new System.Drawing.Size(32, 26);
			this.lblBreakPCIFunc.TabIndex = 19;
			this.lblBreakPCIFunc.Text = "Func (hex)";
			// 
			// lblBreakPCIBus
			// 
			this.lblBreakPCIBus.Location = new System.Drawing.Point(120, 56);
			this.lblBreakPCIBus.Name = "lblBreakPCIBus";
			this.lblBreakPCIBus.Size = new System.Drawing.Size(32, 26);
			this.lblBreakPCIBus.TabIndex = 16;
			this.lblBreakPCIBus.Text = "Bus (hex)";
			// 
			// lblBreakPCIDev
			// 
			this.lblBreakPCIDev.Location = new System.Drawing.Point(248, 56);
			this.lblBreakPCIDev.Name = "lblBreakPCIDev";
			this.lblBreakPCIDev.Size = new System.Drawing.Size(32, 26);
			this.lblBreakPCIDev.TabIndex = 17;
			this.lblBreakPCIDev.Text = "Dev (hex)";
			// 
			// buSetIOBreakpoint
			// 
			this.buSetIOBreakpoint.Location = new System.Drawing.Point(664, 16);
			this.buSetIOBreakpoint.Name = "buSetIOBreakpoint";
			this.buSetIOBreakpoint.Size = new System.Drawing.Size(70, 23);
			this.buSetIOBreakpoint.TabIndex = 6;
			this.buSetIOBreakpoint.Text = "Set BP";
			this.buSetIOBreakpoint.Click += new System.EventHandler(this.buSetIOBreakpoint_Click);
			// 
			// gbBreakIOData
			// 
			this.gbBreakIOData.Controls.Add(this.gcIODataMaskInput);
			this.gbBreakIOData.Controls.Add(this.gcIODataInput);
			this.gbBreakIOData.Controls.Add(this.cbBreakIOData);
			this.gbBreakIOData.Controls.Add(this.lblBreakIODataMask);
			this.gbBreakIOData.Controls.Add(this.lblBreakIOData);
			this.gbBreakIOData.Location = new System.Drawing.Point(256, 8);
			this.gbBreakIOData.Name = "gbBreakIOData";
			this.gbBreakIOData.Size = new System.Drawing.Size(400, 39);
			this.gbBreakIOData.TabIndex = 21;
			this.gbBreakIOData.TabStop = false;
			this.gbBreakIOData.Text = "Data";
			// 
			// gcIODataMaskInput
			// 
			this.gcIODataMaskInput.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcIODataMaskInput.AllowDrop = true;
			this.gcIODataMaskInput.ColCount = 1;
			this.gcIODataMaskInput.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcIODataMaskInput.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcIODataMaskInput.Location = new System.Drawing.Point(272, 16);
			this.gcIODataMaskInput.Name = "gcIODataMaskInput";
			this.gcIODataMaskInput.RowCount = 1;
			this.gcIODataMaskInput.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcIODataMaskInput.Size = new System.Drawing.Size(120, 16);
			this.gcIODataMaskInput.TabIndex = 5;
			this.gcIODataMaskInput.Text = "gcIODataMaskInput";
			// 
			// gcIODataInput
			// 
			this.gcIODataInput.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcIODataInput.AllowDrop = true;
			this.gcIODataInput.ColCount = 1;
			this.gcIODataInput.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcIODataInput.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcIODataInput.Location = new System.Drawing.Point(80, 14);
			this.gcIODataInput.Name = "gcIODataInput";
			this.gcIODataInput.RowCount = 1;
			this.gcIODataInput.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcIODataInput.Size = new System.Drawing.Size(120, 16);
			this.gcIODataInput.TabIndex = 4;
			this.gcIODataInput.Text = "gcIODataInput";
			// 
			// cbBreakIOData
			// 
			this.cbBreakIOData.Location = new System.Drawing.Point(13, 18);
			this.cbBreakIOData.Name = "cbBreakIOData";
			this.cbBreakIOData.Size = new System.Drawing.Size(16, 15);
			this.cbBreakIOData.TabIndex = 8;
			this.cbBreakIOData.CheckedChanged += new System.EventHandler(this.cbBreakIOData_CheckedChanged);
			// 
			// lblBreakIODataMask
			// 
			this.lblBreakIODataMask.Location = new System.Drawing.Point(200, 8);
			this.lblBreakIODataMask.Name = "lblBreakIODataMask";
			this.lblBreakIODataMask.Size = new System.Drawing.Size(64, 26);
			this.lblBreakIODataMask.TabIndex = 15;
			this.lblBreakIODataMask.Text = "Data Mask (hex)";
			// 
			// lblBreakIOData
			// 
			this.lblBreakIOData.Location = new System.Drawing.Point(40, 8);
			this.lblBreakIOData.Name = "lblBreakIOData";
			this.lblBreakIOData.Size = new System.Drawing.Size(32, 26);
			this.lblBreakIOData.TabIndex = 14;
			this.lblBreakIOData.Text = "Data (hex)";
			// 
			// lblBreakIOPort
			// 
			this.lblBreakIOPort.Location = new System.Drawing.Point(120, 16);
			this.lblBreakIOPort.Name = "lblBreakIOPort";
			this.lblBreakIOPort.Size = new System.Drawing.Size(32, 32);
			this.lblBreakIOPort.TabIndex = 13;
			this.lblBreakIOPort.Text = "Port (hex)";
			// 
			// rbBreakPCI
			// 
			this.rbBreakPCI.Location = new System.Drawing.Point(16, 56);
			this.rbBreakPCI.Name = "rbBreakPCI";
			this.rbBreakPCI.Size = new System.Drawing.Size(96, 24);
			this.rbBreakPCI.TabIndex = 1;
			this.rbBreakPCI.Text = "Break on PCI";
			this.rbBreakPCI.CheckedChanged += new System.EventHandler(this.BreakOnChanged);
			// 
			// rbBreakIO
			// 
			this.rbBreakIO.Location = new System.Drawing.Point(16, 16);
			this.rbBreakIO.Name = "rbBreakIO";
			this.rbBreakIO.Size = new System.Drawing.Size(96, 24);
			this.rbBreakIO.TabIndex = 0;
			this.rbBreakIO.Text = "Break on IO";
			this.rbBreakIO.CheckedChanged += new System.EventHandler(this.BreakOnChanged);
			// 
			// tabHotKeys
			// 
			this.tabHotKeys.AutoScroll = true;
			this.tabHotKeys.Controls.Add(this.gcHotKeys);
			this.tabHotKeys.Location = new System.Drawing.Point(4, 22);
			this.tabHotKeys.Name = "tabHotKeys";
			this.tabHotKeys.Size = new System.Drawing.Size(848, 150);
			this.tabHotKeys.TabIndex = 2;
			this.tabHotKeys.Text = "Hot Keys";
			// 
			// disasmGUIControl
			// 
			this.disasmGUIControl.AutoTrackEnabled = false;
			this.disasmGUIControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.disasmGUIControl.Location = new System.Drawing.Point(3, 16);
			this.disasmGUIControl.MemAddrInputControlData = ((LANLETRA.HDT.HDTLib.MemoryAddressInput.MemAddrInputControlData)(resources.GetObject("disasmGUIControl.MemAddrInputControlData")));
			this.disasmGUIControl.Name = "disasmGUIControl";
			this.disasmGUIControl.ShowMemAddressInput = false;
			this.disasmGUIControl.Size = new System.Drawing.Size(850, 130);
			this.disasmGUIControl.TabIndex = 0;
			// 
			// paDisasm
			// 
			this.paDisasm.AutoScroll = true;
			this.paDisasm.Controls.Add(this.gbDisasm);
			this.paDisasm.Dock = System.Windows.Forms.DockStyle.Fill;
			this.paDisasm.Location = new System.Drawing.Point(0, 128);
			this.paDisasm.Name = "paDisasm";
			this.paDisasm.Size = new System.Drawing.Size(856, 149);
			this.paDisasm.TabIndex = 5;
			// 
			// gbDisasm
			// 
			this.gbDisasm.Controls.Add(this.m_scrollBar);
			this.gbDisasm.Controls.Add(this.disasmGUIControl);
			this.gbDisasm.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbDisasm.Location = new System.Drawing.Point(0, 0);
			this.gbDisasm.Name = "gbDisasm";
			this.gbDisasm.Size = new System.Drawing.Size(856, 149);
			this.gbDisasm.TabIndex = 1;
			this.gbDisasm.TabStop = false;
			this.gbDisasm.Text = "Disassembly";
			// 
			// m_scrollBar
			// 
			this.m_scrollBar.Dock = System.Windows.Forms.DockStyle.Right;
			this.m_scrollBar.Location = new System.Drawing.Point(837, 16);
			this.m_scrollBar.Maximum = 10000;
			this.m_scrollBar.Name = "m_scrollBar";
			this.m_scrollBar.Size = new System.Drawing.Size(16, 130);
			this.m_scrollBar.TabIndex = 1;
			this.m_scrollBar.Value = 5000;
			// 
			// splitter
			// 
			this.splitter.BackColor = System.Drawing.SystemColors.Control;
			this.splitter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitter.Cursor = System.Windows.Forms.Cursors.HSplit;
			this.splitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter.Location = new System.Drawing.Point(0, 274);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(856, 3);
			this.splitter.TabIndex = 6;
			this.splitter.TabStop = false;
			// 
			// FrmBIOSDebugger
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(856, 493);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.paDisasm);
			this.Controls.Add(this.paTabview);
			this.Controls.Add(this.paStatusBar);
			this.Controls.Add(this.paRegister);
			this.Name = "FrmBIOSDebugger";
			this.Text = "BIOS Debugger Form";
			this.Closed += new System.EventHandler(this.FrmBIOSDebugger_Closed);
			this.paRegister.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcRegField)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcGenRegisters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcSegRegisters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcHotKeys)).EndInit();
			this.paStatusBar.ResumeLayout(false);
			this.paTabview.ResumeLayout(false);
			this.tabViewControl.ResumeLayout(false);
			this.tabMemDump.ResumeLayout(false);
			this.gbMemDumpView.ResumeLayout(false);
			this.gbMemDumpInput.ResumeLayout(false);
			this.tabBreakPoints.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcPCIFuncInput)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcPCIDevInput)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcPCIBusInput)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcIOPortInput)).EndInit();
			this.gbBreakPCIOffset.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcPCIOffsetInput)).EndInit();
			this.gbBreakIOData.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcIODataMaskInput)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcIODataInput)).EndInit();
			this.tabHotKeys.ResumeLayout(false);
			this.paDisasm.ResumeLayout(false);
			this.gbDisasm.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region IHDTForm Members
		/// <summary>
		/// Returns or sets the FormData for this IHDTForm
		/// </summary>
		public FormDataObject FormData
		{
			// The snapshot carries only the feature title and the form name, with none of the grid
			// contents.
			get
			{
				// Each read builds a new snapshot, and assignments are ignored.
				BIOSDebugFormData featureData = new BIOSDebugFormData(this);
				return featureData;
			}
			set
			{
			}
		}
		#endregion

		#region Form member functions
		#region AddRegisterToGrid
		/// <summary>
		/// Fills the general register, segment register and register field grids
		/// </summary>
		private void AddRegisterToGrid()
		{
			// Field objects are fetched once before the two register passes and are laid out into
			// gcRegField after them.
			HDTGridObject[] fieldObjects = m_controller.GetFieldObject(m_currentNode, m_currentCore);
			HDTGridObject[] regObjects;
			int row, col;

			// Pass 0 fills gcGenRegisters at four registers per row, and pass 1 fills
			// gcSegRegisters at six per row.
			for (int gridIndex = 0; gridIndex < 2; gridIndex++)
			{
				HDTGridControl grid;
				int regsPerRow, regCount;

				if (gridIndex == 0)
				{
					regObjects = m_controller.GetGenRegGridObject(m_currentNode, m_currentCore);
					regsPerRow = 4;
					grid = gcGenRegisters;
					// The last general-register object is left out of the grid.
					regCount = regObjects.Length - 1;
				}
				else
				{
					regObjects = m_controller.GetSegRegGridObject(m_currentNode, m_currentCore);
					regsPerRow = 6;
					grid = gcSegRegisters;
					regCount = regObjects.Length;
				}

				// Each grid is filled from its first visible cell, row 1 column 1.
				row = 1;
				col = 1;

				if (regObjects != null)
				{
					if (grid == gcGenRegisters)
					{
						// Rows are counted over regCount - 1 registers, rounded up, and one more
						// row is added. For example, 17 objects give regCount 16, then 15/4 = 3
						// plus 1 for the remainder, plus 1, for 5 rows.
						grid.RowCount = (regCount - 1) / regsPerRow + ((regCount - 1) % regsPerRow > 0 ? 1 : 0);
						grid.RowCount += 1;
					}
					else
					{
						// Rows are rounded up. For example, 6 segment registers at 6 per row give
						// 1 row, and 7 give 2.
						grid.RowCount = regCount / regsPerRow + (regCount % regsPerRow > 0 ? 1 : 0);
					}
					// Each register takes two cells, a read-only "name=" label and its editable
					// value.
					grid.ColCount = regsPerRow * 2;

					// Null entries are skipped without advancing col, so the registers after them
					// close up with no gap.
					for (int i = 0; i < regCount; i++)
					{
						HDTGridObject regObject = regObjects[i];
						if (regObject != null)
						{
							// Removing before adding keeps exactly one subscription, although this
							// method runs again on every node/core change.
							regObject.OnDataChanged -= new HDTGridObject.DataChangedDelegate(RegisterDataChanged);
							regObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(RegisterDataChanged);

							// Because each register adds 2 to col, col is odd at this check. With
							// ColCount 8, col reaches 9 after four registers and wraps to the next
							// row.
							if (col >= grid.ColCount)
							{
								row++;
								col = 1;
							}

							// Matching is by the target register's name, not its display name. The
							// last matching row wins.
							if (regObject.TargetData.Name == m_R8Name)
							{
								m_R8Row = row;
							}

							// The label cell is made read-only so only the value cell beside it
							// can be edited.
							grid[row,col].Text = regObject.Name + "=";
							grid[row,col].HorizontalAlignment = GridHorizontalAlignment.Center;
							grid[row,col].ReadOnly = true;
							col++;

							// Binding the object to this cell gives it the RowIndex and ColIndex
							// that RegisterDataChanged later uses to find the label one column to
							// the left.
							grid.AddHDTGridObject(row, col, regObject);
							grid[row,col].HorizontalAlignment = GridHorizontalAlignment.Left;
							grid[row,col].Text = regObject.Data;
							col++;
						}
					}

					// The unused cells at the end of the last row are blanked and disabled.
					for (; col <= grid.ColCount; col++)
					{
						grid[row,col].Text = string.Empty;
						grid[row,col].BackColor = grid.BackColor;
						grid[row,col].Enabled = false;
					}
				}
			}

			// Fields lay out as one column each, with the description in row 1 and the editable
			// value in row 2. For example, 5 fields give a 2 by 5 grid.
			if (fieldObjects != null)
			{
				col = 1;
				gcRegField.RowCount = 2;
				gcRegField.ColCount = fieldObjects.Length;

				for (int i = 0; i < fieldObjects.Length; i++, col++)
				{
					HDTGridObject fieldObject = fieldObjects[i];
					if (fieldObject != null)
					{
						fieldObject.OnDataChanged -= new HDTGridObject.DataChangedDelegate(RegisterDataChanged);
						fieldObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(RegisterDataChanged);

						// TargetData is cast to RegisterField. An object of another type would
						// make this cast null before Description is read.
						gcRegField[1,col].Text = (fieldObject.TargetData as RegisterField).Description;

						// The column width follows the description length: more than 3 characters
						// gives 32, 3 gives 26, and otherwise 20.
						if (gcRegField[1,col].Text.Length > 3)
						{
							gcRegField.ColWidths[col] = 32;
						}
						else if (gcRegField[1,col].Text.Length > 2)
						{
							gcRegField.ColWidths[col] = 26;
						}
						else
						{
							gcRegField.ColWidths[col] = 20;
						}

						// Only the description row is read-only. Row 2 stays editable for writing
						// the field value back.
						gcRegField[1,col].ReadOnly = true;
						gcRegField.AddHDTGridObject(2, col, fieldObject);
						gcRegField[2,col].HorizontalAlignment = GridHorizontalAlignment.Left;
						gcRegField[2,col].Text = fieldObject.Data;
					}
				}

				// col already sits past the last field here, so this loop normally does nothing.
				for (; col <= gcRegField.ColCount; col++)
				{
					gcRegField[1,col].Text = string.Empty;
					gcRegField[1,col].BackColor = gcRegField.BackColor;
					gcRegField[1,col].Enabled = false;
					gcRegField[2,col].Text = string.Empty;
					gcRegField[2,col].BackColor = gcRegField.BackColor;
					gcRegField[2,col].Enabled = false;
				}

				gcRegField.Width = gcRegField.Right - gcRegField.Location.X;
			}
		}
		#endregion

		#region ShowR8_R15Registers
		/// <summary>
		/// This hides or restores rows by row height. The rows stay in the grid, so SaveGridToText
		/// still writes them.
		/// </summary>
		private void ShowR8_R15Registers(bool show)
		{
			// Showing gives rows m_R8Row up to RowCount-1 the height of row 1, and sizes the grid
			// to all RowCount rows.
			if (show)
			{
				for (int row = m_R8Row; row < gcGenRegisters.RowCount; row++)
				{
					// Row 1's height is the reference for restoring the hidden rows and for sizing
					// the grid.
					gcGenRegisters.RowHeights[row] = gcGenRegisters.RowHeights[1];
				}
				gcGenRegisters.Height = gcGenRegisters.RowHeights[1] * gcGenRegisters.RowCount;
			}
			else
			{
				// The last row is outside this loop and stays visible. For example, with RowCount
				// 5 and m_R8Row 3, rows 3 and 4 are hidden and the height is 3 rows, covering rows
				// 1, 2 and 5.
				for (int row = m_R8Row; row < gcGenRegisters.RowCount; row++)
				{
					gcGenRegisters.RowHeights[row] = 0;
				}
				gcGenRegisters.Height = gcGenRegisters.RowHeights[1] * (gcGenRegisters.RowCount - m_R8Row + 1);
			}
		}
		#endregion

		#region LocateRegViewControls
		/// <summary>
		/// This must run after the general grid's size changes. The field grid is placed beside its
		/// bottom row, and everything below follows from that position.
		/// </summary>
		private void LocateRegViewControls()
		{
			gcRegField.Location = new Point(
				gcGenRegisters.Location.X + gcGenRegisters.ColWidths[1] + gcGenRegisters.ColWidths[2] + 20,
				gcGenRegisters.Location.Y + gcGenRegisters.Height - gcGenRegisters.RowHeights[1]);
			// The Apply button sits right of the field grid, top-aligned with it.
			buApplyRegister.Location = new Point(gcRegField.Location.X + gcRegField.Width, gcRegField.Location.Y);
			gcRegField.Height = gcRegField.RowHeights[1] * gcRegField.RowCount;
			// The segment grid goes 2 pixels under the field grid, and the panel grows to 4 pixels
			// below it, so a taller general grid pushes both down.
			gcSegRegisters.Location = new Point(0, gcRegField.Location.Y + gcRegField.Height + 2);
			paRegister.Height = gcSegRegisters.Bottom + 4;
		}
		#endregion

		#region UpdateStatusBarInfo
		/// <summary>
		/// The status text reads like "CPU = &lt;node name&gt;   DBReq = 1   DBRdy = 0", with each
		/// flag shown as 1 or 0.
		/// </summary>
		private void UpdateStatusBarInfo()
		{
			string dbReq = "   DBReq = ";
			string dbRdy = "   DBRdy = ";

			// The version is read on every status update, and the CPU mask for the current
			// node/core is built only if the version check passes.
			ulong version = LANLETRA.HDT.Functions.JTAG.JTagLib.Current.Version;
			// Only the low 16 bits of the version are compared. DBReq is read only when they equal
			// 0x800D, and is shown as 0 otherwise.
			version &= 0xFFFF;

			if (version == 0x800D && JTagOperation.GetDBReqAsserted(JTagLib.Current.GetCpuMask(m_currentNode, m_currentCore)))
			{
				dbReq = dbReq + 1;
			}
			else
			{
				dbReq = dbReq + 0;
			}

			// The DBReady flag comes from the platform's core object, not from a fresh JTAG query.
			if (Platform.Current[m_currentNode, m_currentCore].DBReadyState)
			{
				dbRdy = dbRdy + 1;
			}
			else
			{
				dbRdy = dbRdy + 0;
			}

			// The node name is looked up by index in NodeList, which assumes m_currentNode is
			// within that list.
			lblStatus.Text = "CPU = " + ((Node)Platform.Current.NodeList[m_currentNode]).Name + dbReq + dbRdy;
			lblStatus.Refresh();
		}
		#endregion

		#region Resize Registers Grid
		/// <summary>
		/// Resizes General Register Grid, Segment Register Grid, and RegisterView Grid.
		/// Need to call this after any size change in those grid.
		/// </summary>
		private void ResizeRegisterGrid()
		{
			// Every column is reset to 45 first, so the fit below starts from a common width
			// instead of the previous layout.
			for(int i=1;i<=gcGenRegisters.ColCount;++i)
			{
				gcGenRegisters.ColWidths[i] = 45;
			}

			// The grid is redrawn before measuring, so the fit uses the current cell texts.
			gcGenRegisters.RefreshHDTView();
			FormUtilities.ResizeAllColumns(gcGenRegisters, GridResizeToFitOptions.ResizeCoveredCells);
			FormUtilities.ResizeAllColumns(gcSegRegisters, GridResizeToFitOptions.ResizeCoveredCells);

			// The width assumes that all label columns match column 1 and all value columns match
			// column 2. For example, ColCount 8 gives 4 times ColWidths[1] plus 4 times
			// ColWidths[2].
			gcGenRegisters.Width =
				gcGenRegisters.ColWidths[1] * (gcGenRegisters.ColCount / 2) +
				gcGenRegisters.ColWidths[2] * (gcGenRegisters.ColCount / 2);

			LocateRegViewControls();
		}
		#endregion

		#region InitHotKey
		/// <summary>
		/// This builds a read-only reference table with general keys in columns 1 and 2 and
		/// disassembly keys in columns 3 and 4. It only lists keys and binds none.
		/// </summary>
		private void InitHotKey()
		{
			// A medium border drawn right of column 2 separates the two key groups.
			GridBorder border = new GridBorder((GridBorderStyle)Enum.Parse(typeof(GridBorderStyle), "Solid"),
				System.Drawing.SystemColors.ControlDark, (GridBorderWeight)Enum.Parse(typeof(GridBorderWeight), "Medium"));

			// Nine rows cover one header row plus the eight disassembly entries, which is the
			// longer list.
			gcHotKeys.RowCount = 9;
			gcHotKeys.ColCount = 4;

			gcHotKeys.HideCols[0] = true;
			gcHotKeys.HideRows[0] = true;

			// Columns 1 and 3 have no right border, so each action reads together with its key in
			// the next column.
			gcHotKeys.ColStyles[1].Borders.Right = new GridBorder((GridBorderStyle)Enum.Parse(typeof(GridBorderStyle), "None"));
			gcHotKeys.ColStyles[3].Borders.Right = new GridBorder((GridBorderStyle)Enum.Parse(typeof(GridBorderStyle), "None"));
			gcHotKeys.ColStyles[2].Borders.Right = border;

			// Force text to be bold in the Column header
			gcHotKeys.CoveredRanges.Add(GridRangeInfo.Cells(1,1,1,2));
			gcHotKeys.CoveredRanges.Add(GridRangeInfo.Cells(1,3,1,4));

			gcHotKeys[1,1].Borders.Right = border;

			gcHotKeys[1,1].BackColor = this.BackColor;
			gcHotKeys[1,1].Font.Bold = true;

			gcHotKeys[1,3].BackColor = this.BackColor;
			gcHotKeys[1,3].Font.Bold = true;

			gcHotKeys.ColStyles[2].Font.Bold = true;
			gcHotKeys.ColStyles[4].Font.Bold = true;
			
			gcHotKeys[1,1].Text = "All Views";
			gcHotKeys[2,1].Text = "Copy";
			gcHotKeys[3,1].Text = "Paste";
			gcHotKeys[4,1].Text = "Find";
			gcHotKeys[5,1].Text = "Print";
			
			gcHotKeys[2,2].Text = "Ctrl+C";
			gcHotKeys[3,2].Text = "Ctrl+V";
			gcHotKeys[4,2].Text = "Ctrl+F";
			gcHotKeys[5,2].Text = "Ctrl+P";
			
			gcHotKeys[1,3].Text = "Disassembly View";
			gcHotKeys[2,3].Text = "Insert/Remove HW Breakpoint";
			gcHotKeys[3,3].Text = "Enable/Disable HW Breakpoint";
			gcHotKeys[4,3].Text = "Insert/Remove SW Breakpoint";
			gcHotKeys[5,3].Text = "Enable/Disable SW Breakpoint";
			gcHotKeys[6,3].Text = "StepInto";
			gcHotKeys[7,3].Text = "StepOver";
			gcHotKeys[8,3].Text = "Jump rIP to Next Row";
			gcHotKeys[9,3].Text = "Run to Cursor";
			
			gcHotKeys[2,4].Text = "F9";
			gcHotKeys[3,4].Text = "Ctrl+F9";
			gcHotKeys[4,4].Text = "Shift+F9";
			gcHotKeys[5,4].Text = "Ctrl+Shift+F9";
			gcHotKeys[6,4].Text = "F8";
			gcHotKeys[7,4].Text = "Alt+F10";
			gcHotKeys[8,4].Text = "Alt+F11";
			gcHotKeys[9,4].Text = "Shift+F10";
			
			// The grid is sized to its text before it is locked read-only.
			FormUtilities.ResizeGridControl(gcHotKeys);
			gcHotKeys.ReadOnly = true;
		}
		#endregion

		#region InitInputGrid
		/// <summary>
		/// This turns a grid into a single hex entry cell whose mask limits the characters typed.
		/// </summary>
		private void InitInputGrid(HDTGridControl grid, string mask)
		{
			grid.HideCols[0] = true;
			grid.HideRows[0] = true;
			grid.RowCount = 1;
			grid.ColCount = 1;

			// This cell type is what applies the mask below. Each H in the mask takes one hex
			// digit.
			grid[1,1].CellType = "HDTViewCell";
			grid[1,1].CellAppearance = Syncfusion.Windows.Forms.Grid.GridCellAppearance.Sunken;
			grid[1,1].MaskEdit.Mask = mask;
		}
		#endregion

		#region InitBreakpointView
		/// <summary>
		/// The checkbox handlers run before the input grids are masked, so the cleared " " texts
		/// and grey colours are already in place on the cells.
		/// </summary>
		private void InitBreakpointView()
		{
			cbBreakIOData.Checked = false;
			cbBreakPCIOffset.Checked = true;
			// The handlers are called directly because assigning a Checked value that does not
			// change raises no event. The calls apply the initial enable state and colours.
			cbBreakIOData_CheckedChanged(null, null);
			cbBreakPCIOffset_CheckedChanged(null, null);

			// This raises BreakOnChanged, which shows only the I/O inputs.
			rbBreakIO.Checked = true;

			// The masks fix the hex digit counts: port 4, data and mask 8, bus 2, device 2,
			// function 1, offset 2.
			InitInputGrid(gcIOPortInput, "HHHH");
			InitInputGrid(gcIODataInput, "HHHHHHHH");
			InitInputGrid(gcIODataMaskInput, "HHHHHHHH");

			InitInputGrid(gcPCIBusInput, "HH");
			InitInputGrid(gcPCIDevInput, "HH");
			InitInputGrid(gcPCIFuncInput, "H");
			InitInputGrid(gcPCIOffsetInput, "HH");
		}
		#endregion

		#region InitMemdumpView
		private void InitMemdumpView()
		{
			// The item order is the index tested in cbMemDumpInput_SelectedIndexChanged and
			// UpdateMemdumpView: 0 None, 1 SS:rSP, 2 Referenced Data, 3 User Defined.
			cbMemDumpInput.Items.Add("None");
			cbMemDumpInput.Items.Add("SS:rSP");
			cbMemDumpInput.Items.Add("Referenced Data");
			cbMemDumpInput.Items.Add("User Defined");

			// Edits in the dump grid enable Apply through this handler.
			memoryGUIControl.OnGridMemDataChanged += new HDTGridObject.DataChangedDelegate(memoryGUIControl_OnGridMemDataChanged);
			memoryGUIControl.ButtonsVisible = false;
			memoryGUIControl.UseDisplaySize = false;
			memoryGUIControl.DisplaySize = DataDisplayType.DISP_8BIT;

			miDisp8.Checked = true;
			// Selecting index 0 raises SelectedIndexChanged, which hides the dump until another
			// source is chosen.
			cbMemDumpInput.SelectedIndex = 0;

			// Apply stays off until memoryGUIControl_OnGridMemDataChanged sees a dirty cell.
			buMDApply.Enabled = false;
		}
		#endregion

		#region UpdateMemdumpView
		/// <summary>
		/// This runs after a step, a DBReady event or a node/core change. A hidden dump for None
		/// stays hidden and unread.
		/// </summary>
		private void UpdateMemdumpView()
		{
			bool needToRefresh = false;			

			// Only a visible dump can hold unsaved edits, so the prompt is limited to that case.
			if (memoryGUIControl.Visible)
			{
				// An enabled Apply button is the only sign of pending edits that this method uses.
				if (buMDApply.Enabled)
				{
					DialogResult dr = MessageBox.Show("The values has been changed in memory dump view.  Refreshing without writing will lose your changes."+
						Environment.NewLine+Environment.NewLine+
						"Do you want to write your changes to the target computer?",
						"Refresh Confirm", 
						MessageBoxButtons.YesNoCancel,
						MessageBoxIcon.Warning);

					// Yes writes the edits and then refreshes. No discards them by refreshing.
					// Cancel leaves the view as it is.
					if (dr == DialogResult.Yes)
					{
						needToRefresh = true;
						// This writes through buMDApply_Click, and the refresh below then re-reads
						// the target.
						buMDApply.PerformClick();
					}
					if (dr == DialogResult.No)
					{
						needToRefresh = true;
					}
				}
				else
				{
					needToRefresh = true;
				}
			}


			// "Referenced Data" is recomputed on every update because its address comes from the
			// current instruction. If no effective address can be computed, the dump is hidden.
			if (needToRefresh || !memoryGUIControl.Visible)
			{
				#region Reference Data
				if (cbMemDumpInput.SelectedIndex == 2)
				{
					// This reuses the rule from the combo handler. A dump that was hidden for lack
					// of an address is shown again once the current instruction yields one.
					InstructionData inst = m_controller.DisasmViewController.GetCSrIPInstr(ADDRESS_TYPE.LINEAR, false);

					UInt64 addr = 0;
					if(m_controller.DisasmViewController.CalculateEffectiveAddress(inst, out addr))
					{
						memoryGUIControl.Visible = true;
						needToRefresh = true;
						memoryGUIControl.SetInputSelection(ADDRESS_TYPE.LINEAR, addr, NumOfBytes);
					}
					else
					{
						memoryGUIControl.Visible = false;
						needToRefresh = false;
					}
				}
				#endregion
			}

			// For example, with index 1 and no pending edits, needToRefresh is true and the SS:rSP
			// dump is re-read.
			if (needToRefresh)
			{
				// The refresh re-reads the target and disables Apply.
				buMDRefresh_Click(buMDRefresh, new System.EventArgs());
			}
		}
		#endregion

		#region UpdateRegisterView
		/// <summary>
		/// Updates register view
		/// </summary>
		private void UpdateRegisterView()
		{
			// The read updates the bound grid objects, which reach RegisterDataChanged. Apply is
			// then turned off, because the grid again matches the target.
			m_controller.ReadRegisters(m_currentNode,m_currentCore);
			buApplyRegister.Enabled = false;
		}
		#endregion

		#region RegisterDataChanged
		/// <summary>
		/// The handler is shared by every register and field grid object. It enables Apply for
		/// dirty values and recolours the object's label cell.
		/// </summary>
		private void RegisterDataChanged(HDTGridObject gridObject, System.EventArgs e)
		{
			// Apply is only ever enabled here. It is disabled again by UpdateRegisterView and
			// buApplyRegister_Click.
			if (gridObject.DataState == LANLETRA.HDT.Functions.VALUE_STATUS.DIRTY)
			{
				buApplyRegister.Enabled = true;
			}

			// For example, a value at row 2 column 4 of a register grid has its label at 2,3,
			// while a field value at 2,5 has its label at 1,5.
			int gridRow = gridObject.RowIndex;
			int gridCol = gridObject.ColIndex;
			// The field grid has each label above its value, the register grids to its left.
			int labelRow = (gridObject.Grid == gcRegField) ? gridRow - 1 : gridRow;
			int labelCol = (gridObject.Grid == gcRegField) ? gridCol : gridCol - 1;

			// The position is checked against the grid's current size, because the objects keep
			// old indices after a node/core change rebuilds the grid.
			if (gridRow <= gridObject.Grid.RowCount && gridCol <= gridObject.Grid.ColCount)
			{
				// IgnoreReadOnly must be set so the read-only label cell can be recoloured. It is
				// reset afterwards.
				gridObject.Grid.IgnoreReadOnly = true;
				string str = gridObject.Grid[gridRow,gridCol].Text;

				// Text-box objects are masked first, so that the raw data and the masked cell text
				// compare in the same format.
				string dataStr = gridObject.Data;
				if (gridObject is HDTGridTextBoxObject)
				{
					dataStr = HDTMaskEdit.MaskData(gridObject.Data, (gridObject as HDTGridTextBoxObject).Mask);
				}

				// Outside checkForState, any change resets the label to the grid colour, which
				// clears the previous step's highlights.
				if(checkForState && dataStr != str)
				{
					gridObject.Grid[labelRow,labelCol].BackColor = Color.GreenYellow;
				}
				else
				{			
					gridObject.Grid[labelRow,labelCol].BackColor = gridObject.Grid.BackColor;
				}
				gridObject.Grid.IgnoreReadOnly = false;
			}
		}
		#endregion
		#region buApplyRegister_Click
		/// <summary>
		/// Write any value changes to core and update display comparison
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buApplyRegister_Click(object sender, System.EventArgs e)
		{
			// Apply is disabled before writing, so a second click cannot start a second write
			// during this one.
			buApplyRegister.Enabled = false;

			// The read after the write shows what the target actually holds once the write is
			// done.
			m_controller.WriteRegisters(m_currentNode, m_currentCore);
			m_controller.ReadRegisters(m_currentNode, m_currentCore);
		}
		#endregion
		#region hdtFeatureController_SelectedNodeCoreChanged
		/// <summary>
		/// The order matters. The grids are rebuilt for the new core's objects before the registers
		/// are read, and the memory controller is switched before the dump refreshes.
		/// </summary>
		private void hdtFeatureController_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			// The wait cursor covers the whole sequence of target reads and is restored at the
			// end.
			this.Cursor = Cursors.WaitCursor;

			m_currentNode = e.currentNode;
			m_currentCore = e.currentCore;

			UpdateStatusBarInfo();

			// The grid is rebuilt on every change, because each node/core has its own grid
			// objects.
			AddRegisterToGrid();
			UpdateRegisterView();

			// The disassembly control learns the new node/core before UpdateDisassembly
			// regenerates instructions for it.
			disasmGUIControl.UpdateDataOnNodeCoreChanged(m_currentNode, m_currentCore);
			UpdateDisassembly();

			memoryGUIControl.UpdateDataOnNodeCoreChanged(m_currentNode,m_currentCore);
			// Both the memory control and its controller are set to the new node/core, so the
			// reads in UpdateMemdumpView go to it.
			m_controller.MemViewController.SetNodeCore(m_currentNode,m_currentCore);
			UpdateMemdumpView();

			this.Cursor = Cursors.Default;
		}
		#endregion
		#region OnSingleStep
		/// <summary>
		/// After one instruction step, the views are refreshed in the order status, registers,
		/// disassembly, memory.
		/// </summary>
		private void OnSingleStep(object sender, JTagArgs e)
		{
			UpdateStatusBarInfo();
			// checkForState is true only while registers are re-read after a step. During that
			// read, RegisterDataChanged highlights values that differ from the grid text, which
			// marks registers changed by the step.
			checkForState = true;//for registers
			UpdateRegisterView();
			checkForState = false;
			// The disassembly is updated after the registers, and the memory dump after that,
			// because Referenced Data needs the new CS:rIP instruction.
			UpdateDisassembly();
			UpdateMemdumpView();
		}
		#endregion
		#region JTagOperation_OnDBReadyAssertedAll
		/// <summary>
		/// The status bar is always refreshed. The views refresh only when all CPUs report high or
		/// the disassembly controller's core reports DBReady.
		/// </summary>
		private void JTagOperation_OnDBReadyAssertedAll(DBReadyState state)
		{
			UpdateStatusBarInfo();
			//if this node doesn't assert dbreadyAllcpu, we don't update the features
			if (state == DBReadyState.ALL_HIGH || m_controller.DisasmViewController.core.DBReadyState)
			{
				// The same highlighting window is used as in OnSingleStep. The temporary hardware
				// breakpoint is removed before the views re-read the target.
				this.checkForState = true;//for registers
				m_controller.DisasmViewController.RemoveTempHwBp();
				UpdateRegisterView();
				checkForState = false;
				UpdateDisassembly();
				UpdateMemdumpView();
			}
		}
		#endregion
		#region FrmBIOSDebugger_Closed
		/// <summary>
		/// The controller-level event and the memory grid event are also removed here, not in
		/// Dispose.
		/// </summary>
		private void FrmBIOSDebugger_Closed(object sender, System.EventArgs e)
		{
			// These are static or shared events. Without unsubscribing, the closed form stays
			// referenced and its handlers keep running.
			LANLETRA.HDT.Functions.JTAG.JTagLib.Current.OnSingleStep -= new JTagLib.JTagDelegate(OnSingleStep);
			LANLETRA.HDT.Functions.JTAG.JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);
			m_controller.DisasmViewController.UpdateGridIcon -= new DisassemblyGUIController.UpdateGridIconDelegate(DisasmController_UpdateGridIcon);
			memoryGUIControl.OnGridMemDataChanged -= new HDTGridObject.DataChangedDelegate(memoryGUIControl_OnGridMemDataChanged);
		}
		#endregion
		#region ContextMenuSetup
		/// <summary>
		/// This builds three menus. One is shared by the register panel and its three grids, the
		/// disassembly gets a Save As only menu, and the memory dump gets a Display Size submenu.
		/// </summary>
		private void ContextMenuSetup()
		{
			// The register menu's items are stored in fields, because their click handlers toggle
			// and read their own Checked state.
			ContextMenu cm = new ContextMenu();

			miShowGridLine = new MenuItem("Show Grid Line");
			miShowGridLine.Click += new EventHandler(miShowGridLine_Click);
			miShowGridLine.Checked = true;
			// miShowGridLine_Click inverts Checked before acting, so starting at true leaves grid
			// lines off after this click.
			miShowGridLine.PerformClick();

			miGenReg = new MenuItem("64-bit General Registers");
			miGenReg.Click += new EventHandler(miGenReg_Click);

			miR8_R15Reg = new MenuItem("R8 - R15 Registers");
			miR8_R15Reg.Click += new EventHandler(miR8_R15Reg_Click);

			MenuItem miSaveAs = new MenuItem("Save As");
			miSaveAs.Click += new EventHandler(miSaveAs_Click);
			
			cm.MenuItems.AddRange(new MenuItem[]{
													miShowGridLine,
													miGenReg,
													miR8_R15Reg,
													miSaveAs});

			

			// In REAL_16 mode, both 64-bit general registers and R8-R15 start off. Every other
			// mode starts with both on.
			if (Platform.Current[m_currentNode,m_currentCore].OpMode.Type == Functions.OperatingMode.OP_MODE_TYPE.REAL_16)
			{
				miGenReg.Checked = false;
				miR8_R15Reg.Checked = false;
			}
			else
			{
				miGenReg.Checked = true;
				miR8_R15Reg.Checked = true;
			}
			// An empty m_R8Name means the register with that ID was not found on node 0 core 0.
			// The 64-bit and R8-R15 items are then hidden.
			if (m_R8Name.Length==0)
			{
				miGenReg.Visible = false;
				miR8_R15Reg.Visible = false;
				miR8_R15Reg.Checked = false;
			}

			// Both handlers invert Checked first, so each item is inverted here and the click
			// brings back the state assigned above and applies it.
			miGenReg.Checked = !miGenReg.Checked;
			miR8_R15Reg.Checked = !miR8_R15Reg.Checked;
			// Each click runs the item's handler, which calls SetDisplayMask or
			// ShowR8_R15Registers and then ResizeRegisterGrid.
			miGenReg.PerformClick();
			miR8_R15Reg.PerformClick();

			// The same menu instance is attached to four controls, so its check marks are shared
			// among them.
			paRegister.ContextMenu = cm;
			gcRegField.ContextMenu = cm;
			gcGenRegisters.ContextMenu = cm;
			gcSegRegisters.ContextMenu = cm;

			// The disassembly menu offers only Save As, which uses the same handler as the
			// register menu.
			ContextMenu cm2 = new ContextMenu();
			cm2.MenuItems.Add(new MenuItem("Save As", new EventHandler(miSaveAs_Click)));
			disasmGUIControl.ContextMenu = cm2;

			// The display-size items are created here and checked later by InitMemdumpView.
			ContextMenu cm3 = new ContextMenu();
			miDisplaySize = new  MenuItem("Display Size");

			miDisp8 = new MenuItem("8 bits");
			miDisp8.Click += new EventHandler(miDisplaySize_Click);
			miDisp16 = new MenuItem("16 bits");
			miDisp16.Click += new EventHandler(miDisplaySize_Click);
			miDisp32 = new MenuItem("32 bits");
			miDisp32.Click += new EventHandler(miDisplaySize_Click);
			miDisp64 = new MenuItem("64 bits");
			miDisp64.Click += new EventHandler(miDisplaySize_Click);
			cm3.MenuItems.Add(miDisplaySize);
			miDisplaySize.MenuItems.AddRange(new MenuItem[]{
															   miDisp8,
															   miDisp16,
															   miDisp32,
															   miDisp64});;
			memoryGUIControl.ContextMenu = cm3;
		}
		#endregion
		#region miGenReg_Click
		/// <summary>
		/// Each click flips the check and passes it to the controller as the display mask for the
		/// current node/core.
		/// </summary>
		private void miGenReg_Click(object sender, EventArgs e)
		{
			miGenReg.Checked = !miGenReg.Checked;
			// The mask changes the register texts, so the columns are refitted.
			m_controller.SetDisplayMask(m_currentNode, m_currentCore, miGenReg.Checked);
			ResizeRegisterGrid();
		}
		#endregion
		#region miR8_R15Reg_Click
		/// <summary>
		/// Rows are hidden or restored from m_R8Row, and the layout is then redone for the new grid
		/// height.
		/// </summary>
		private void miR8_R15Reg_Click(object sender, EventArgs e)
		{
			miR8_R15Reg.Checked = !miR8_R15Reg.Checked;
			// This depends on m_R8Row, which is valid only after AddRegisterToGrid has run for the
			// current core.
			ShowR8_R15Registers(miR8_R15Reg.Checked);
			ResizeRegisterGrid();
		}
		#endregion
		#region miShowGridLine_Click
		/// <summary>
		/// The setting is applied to all three register grids and passed on to the disassembly and
		/// memory controls.
		/// </summary>
		private void miShowGridLine_Click(object sender, EventArgs e)
		{
			miShowGridLine.Checked = !miShowGridLine.Checked;
			if (miShowGridLine.Checked)
			{
				gcGenRegisters.DefaultGridBorderStyle = GridBorderStyle.Solid;
				gcSegRegisters.DefaultGridBorderStyle = GridBorderStyle.Solid;
				gcRegField.DefaultGridBorderStyle = GridBorderStyle.Solid;
			}
			else
			{
				gcGenRegisters.DefaultGridBorderStyle = GridBorderStyle.None;
				gcSegRegisters.DefaultGridBorderStyle = GridBorderStyle.None;
				gcRegField.DefaultGridBorderStyle = GridBorderStyle.None;
			}
			// The disassembly and memory controls take the flag as a property, not a border style.
			disasmGUIControl.ShowGridline = miShowGridLine.Checked;
			memoryGUIControl.ShowGridLine = miShowGridLine.Checked;
		}
		#endregion

		#region cbBreakIOData_CheckedChanged
		/// <summary>
		/// Data and mask are enabled together, because an I/O data breakpoint needs both values.
		/// </summary>
		private void cbBreakIOData_CheckedChanged(object sender, System.EventArgs e)
		{
			// The Enabled state and the background colour are set together, so a disabled cell
			// also looks inactive.
			gcIODataInput.Enabled = cbBreakIOData.Checked;
			gcIODataMaskInput.Enabled = cbBreakIOData.Checked;
			
			if (cbBreakIOData.Checked)
			{
				gcIODataInput[1,1].BackColor = Color.White;
				gcIODataMaskInput[1,1].BackColor = Color.White;

				// A single space is the cleared-value marker written when the box is unchecked. In
				// that case the mask defaults to all ones.
				if (gcIODataMaskInput[1,1].Text == " ")
				{
					gcIODataMaskInput[1,1].Text = "FFFFFFFF";
				}
			}
			else
			{
				// Cleared inputs hold " " rather than an empty string, which matches the check in
				// the branch above.
				gcIODataInput[1,1].Text = " ";
				gcIODataMaskInput[1,1].Text = " ";
				
				gcIODataInput[1,1].BackColor = System.Drawing.SystemColors.InactiveBorder;
				gcIODataMaskInput[1,1].BackColor = System.Drawing.SystemColors.InactiveBorder;
			}
		}
		#endregion

		#region cbBreakPCIOffset_CheckedChanged
		/// <summary>
		/// This follows the same enable, colour and " " clearing rules as the I/O data inputs, but
		/// it has no default value.
		/// </summary>
		private void cbBreakPCIOffset_CheckedChanged(object sender, System.EventArgs e)
		{
			// When unchecked, buSetPCIBreakpoints skips the offset and calls the three-argument
			// SetPCIBreakpoint.
			gcPCIOffsetInput.Enabled = cbBreakPCIOffset.Checked;
			if (cbBreakPCIOffset.Checked)
			{
				gcPCIOffsetInput[1,1].BackColor = Color.White;
			}
			else
			{
				gcPCIOffsetInput[1,1].Text = " ";

				gcPCIOffsetInput[1,1].BackColor = System.Drawing.SystemColors.InactiveBorder;
			}
		}
		#endregion

		#region BreakOnChanged
		/// <summary>
		/// All three radio buttons share this handler. It reads their current Checked values rather
		/// than the sender, so it gives the same result for the button losing the check and the one
		/// gaining it.
		/// </summary>
		private void BreakOnChanged(object sender, System.EventArgs e)
		{
			// With None, every I/O and PCI input and both Set BP buttons are hidden.
			if (rbNone.Checked)
			{
				lblBreakIOPort.Visible = false;
				gcIOPortInput.Visible = false;
				buSetIOBreakpoint.Visible = false;
				gbBreakIOData.Visible = false;
				lblBreakPCIBus.Visible = false;
				gcPCIBusInput.Visible = false;
				lblBreakPCIDev.Visible = false;
				gcPCIDevInput.Visible = false;
				lblBreakPCIFunc.Visible = false;
				gcPCIFuncInput.Visible = false;
				buSetPCIBreakpoints.Visible=false;
				gbBreakPCIOffset.Visible = false;

				// Choosing None also deletes the breakpoint on the current node/core.
				m_controller.DeleteBreakpoint(m_currentNode, m_currentCore);
			}
			else
			{
				// Otherwise each I/O control follows rbBreakIO and each PCI control follows
				// rbBreakPCI, so only one group shows.
				lblBreakIOPort.Visible = rbBreakIO.Checked;
				gcIOPortInput.Visible = rbBreakIO.Checked;
				buSetIOBreakpoint.Visible = rbBreakIO.Checked;
				gbBreakIOData.Visible = rbBreakIO.Checked;
				lblBreakPCIBus.Visible = rbBreakPCI.Checked;
				gcPCIBusInput.Visible = rbBreakPCI.Checked;
				lblBreakPCIDev.Visible = rbBreakPCI.Checked;
				gcPCIDevInput.Visible = rbBreakPCI.Checked;
				lblBreakPCIFunc.Visible = rbBreakPCI.Checked;
				gcPCIFuncInput.Visible = rbBreakPCI.Checked;
				buSetPCIBreakpoints.Visible = rbBreakPCI.Checked;
				gbBreakPCIOffset.Visible = rbBreakPCI.Checked;
			}
		}
		#endregion

		#region cbMemDumpInput_SelectedIndexChanged
		/// <summary>
		/// Every selection re-evaluates visibility, reads the dump for sources 1 and 2, and shows
		/// the manual address controls only for source 3.
		/// </summary>
		private void cbMemDumpInput_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool showInput = false;
			
			// The dump is assumed visible, and each case below hides it if it has nothing to show.
			memoryGUIControl.Visible = true;

			// User Defined reads nothing yet. The address input is shown and the user triggers
			// Refresh.
			if (cbMemDumpInput.SelectedIndex == 3)
			{
				showInput = true;
			}
			else
			{
				// None hides the dump and skips the refresh below.
				if (cbMemDumpInput.SelectedIndex == 0)
				{
					memoryGUIControl.Visible = false;
				}
				else if (cbMemDumpInput.SelectedIndex == 1)
				{
					// The SS:rSP dump is selected by register IDs and always spans NumOfBytes.
					memoryGUIControl.SetInputSelection("200000000E2", "10000000004", NumOfBytes);
				}
				else if (cbMemDumpInput.SelectedIndex == 2)
				{
					// Referenced Data takes the address of the current CS:rIP instruction's
					// operand. With no computable address, the dump is hidden instead.
					InstructionData inst = m_controller.DisasmViewController.GetCSrIPInstr(ADDRESS_TYPE.LINEAR, true);
					UInt64 dataAddr = 0;
					if(m_controller.DisasmViewController.CalculateEffectiveAddress(inst, out dataAddr))
					{
						memoryGUIControl.SetInputSelection(ADDRESS_TYPE.LINEAR, dataAddr, NumOfBytes);
					}
					else
					{
						memoryGUIControl.Visible = false;
					}
				}

				// The fixed sources are read at once so the view is not left stale.
				if (memoryGUIControl.Visible)
				{
					buMDRefresh_Click(this.buMDRefresh, new System.EventArgs());
				}
			}

			// Refresh and the Input toggle are offered only for User Defined, where the user sets
			// the address.
			buMDInput.Visible = showInput;
			buMDRefresh.Visible = showInput;
			memoryGUIControl.ShowMemAddressInput = showInput;
			
			if (showInput)
			{
				buMDInput.Text = "Input <<";
			}
		}
		#endregion
		#region buMDInput_Click
		/// <summary>
		/// The button text is the only record of whether the address input is shown, so it must
		/// stay in step with ShowMemAddressInput.
		/// </summary>
		private void buMDInput_Click(object sender, System.EventArgs e)
		{
			// ">>" means the input is hidden. Clicking shows it and flips the arrows, and the
			// other branch does the reverse.
			if (buMDInput.Text.IndexOf(">>") > -1)
			{
				buMDInput.Text = "Input <<";
				memoryGUIControl.ShowMemAddressInput = true;
			}
			else
			{
				buMDInput.Text = "Input >>";
				memoryGUIControl.ShowMemAddressInput = false;
			}
		}
		#endregion

		#region buSetIOBreakpoint_Click
		/// <summary>
		/// The node/core is captured once, so the check, the delete and the set all use the same
		/// target.
		/// </summary>
		private void buSetIOBreakpoint_Click(object sender, System.EventArgs e)
		{
			int node = m_currentNode;
			int core = m_currentCore;

			UInt64 port = 0;
			UInt64 data = 0;
			UInt64 dataMask = 0;

			bool performSetBP = true;

			// An empty port does nothing. A parse failure is only logged, and no breakpoint is
			// set.
			if (gcIOPortInput[1,1].Text != string.Empty)
			{
				try
				{
					// The values are parsed as hex. For example, "80" gives port 0x80, and the
					// cleared " " text makes Convert throw, which the catch below logs.
					port = System.Convert.ToUInt64(gcIOPortInput[1,1].Text, 16);
					if (cbBreakIOData.Checked)
					{
						// Data and mask are read only when the data box is checked. Otherwise the
						// cleared " " texts are never parsed.
						data = System.Convert.ToUInt64(gcIODataInput[1,1].Text, 16);
						dataMask = System.Convert.ToUInt64(gcIODataMaskInput[1,1].Text, 16);

						// A new hardware breakpoint first needs all existing ones deleted. Cancel,
						// or a failed delete, skips setting it.
						if (m_controller.IsHarwareBreakpointSet(node, core))
						{
							DialogResult r = MessageBox.Show(m_deleteBPConfirmMsg, m_featureName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
							if (r == DialogResult.OK)
							{
								performSetBP = m_controller.DelAllHwBreakpoints(node, core);
							}
							else
							{
								performSetBP = false;
							}
						}

						if (performSetBP)
						{
							// This sets the I/O breakpoint with a data match under the given mask.
							m_controller.SetIOBreakpoint(node, core, port, data, dataMask);
						}
					}
					else	//no data
					{
						// Without data, the same delete-confirm step runs before a port-only
						// breakpoint is set.
						if (m_controller.IsHarwareBreakpointSet(node, core))
						{
							DialogResult r = MessageBox.Show(m_deleteBPConfirmMsg, m_featureName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
							if (r == DialogResult.OK)
							{
								performSetBP = m_controller.DelAllHwBreakpoints(node, core);
							}
							else
							{
								performSetBP = false;
							}
						}

						if (performSetBP)
						{
							// This sets the port-only breakpoint.
							m_controller.SetIOBreakpoint(node, core, port);
						}
					}
				}
				catch (Exception ex)
				{
					// Parse errors and controller exceptions both end here. They are logged and
					// the user sees no message.
					Functions.Logger.log.Error(ex.Message);
				}
			}
		}
		#endregion
		#region buSetPCIBreakpoints_Click
		/// <summary>
		/// This follows the same confirm, delete and set flow as buSetIOBreakpoint_Click, with bus,
		/// device and function in place of port and data.
		/// </summary>
		private void buSetPCIBreakpoints_Click(object sender, System.EventArgs e)
		{
			int node = m_currentNode;
			int core = m_currentCore;

			bool performSetBP = true;

			// All of bus, device and function must be non-empty. Offset is parsed only when its
			// box is checked.
			if (gcPCIBusInput[1,1].Text != string.Empty &&
				gcPCIDevInput[1,1].Text != string.Empty &&
				gcPCIFuncInput[1,1].Text != string.Empty)
			{
				try
				{
					// Bus, device and function are all parsed before any breakpoint is checked, so
					// a bad value aborts before anything is deleted.
					UInt64 bus = System.Convert.ToUInt64(gcPCIBusInput[1,1].Text, 16);
					UInt64 dev = System.Convert.ToUInt64(gcPCIDevInput[1,1].Text, 16);
					UInt64 func = System.Convert.ToUInt64(gcPCIFuncInput[1,1].Text, 16);
					if (cbBreakPCIOffset.Checked)
					{
						// The offset is parsed here, so an unparsable offset also aborts before
						// the confirmation.
						UInt64 offset = System.Convert.ToUInt64(gcPCIOffsetInput[1,1].Text, 16);

						if (m_controller.IsHarwareBreakpointSet(node, core))
						{
							DialogResult r = MessageBox.Show(m_deleteBPConfirmMsg, m_featureName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
							if (r == DialogResult.OK)
							{
								performSetBP = m_controller.DelAllHwBreakpoints(node, core);
							}
							else
							{
								performSetBP = false;
							}
						}

						if (performSetBP)
						{
							// This sets the breakpoint with an offset.
							m_controller.SetPCIBreakpoint(node, core,
								bus, dev, func, offset);
						}
					}
					else
					{
						if (m_controller.IsHarwareBreakpointSet(node, core))
						{
							DialogResult r = MessageBox.Show(m_deleteBPConfirmMsg, m_featureName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
							if (r == DialogResult.OK)
							{
								performSetBP = m_controller.DelAllHwBreakpoints(node, core);
							}
							else
							{
								performSetBP = false;
							}
						}

						if (performSetBP)
						{
							m_controller.SetPCIBreakpoint(node, core,
								bus, dev, func);
						}
					}
				}
				catch (Exception ex)
				{
					// As in the I/O handler, failures are only logged.
					Functions.Logger.log.Error(ex.Message);
				}
			}
		}
		#endregion

		#region buMDRefresh_Click
		/// <summary>
		/// UpdateMemdumpView and the combo handler call this directly as well as the Refresh
		/// button. It discards unapplied edits.
		/// </summary>
		private void buMDRefresh_Click(object sender, System.EventArgs e)
		{
			// The target is read before the grid is updated from what was read.
			memoryGUIControl.ReadTarget();
			memoryGUIControl.UpdateThingsAfterRead();
			// Apply is disabled because the grid now matches the target.
			buMDApply.Enabled = false;
		}

		/// <summary>
		/// Only a dirty state enables Apply. Other data changes leave it as it is.
		/// </summary>
		private void memoryGUIControl_OnGridMemDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			if (gridObject.DataState == Functions.VALUE_STATUS.DIRTY)
			{
				buMDApply.Enabled = true;
			}
		}
		#endregion
		#region buMDApply_Click
		/// <summary>
		/// The controller writes every changed cell, and the grid is then redrawn with the written
		/// values.
		/// </summary>
		private void buMDApply_Click(object sender, System.EventArgs e)
		{
			// The write goes through the shared MemViewController, which holds the node/core set
			// in SelectedNodeCoreChanged.
			m_controller.MemViewController.WriteChangesToTarget();
			memoryGUIControl.RefreshGrid();
			buMDApply.Enabled = false;
		}
		#endregion

		#region miDisplaySize_Click
		/// <summary>
		/// The four items behave like radio buttons. All are unchecked, then the sender is checked.
		/// </summary>
		private void miDisplaySize_Click(object sender, System.EventArgs e)
		{
			MenuItem item = sender as MenuItem;

			// Clearing all the items first keeps exactly one size checked.
			foreach(MenuItem i in miDisplaySize.MenuItems)
			{
				i.Checked = false;
			}

			item.Checked = true;

			// IndexOf returns -1 for an item outside the submenu, which falls to the default case.
			int miIndex = miDisplaySize.MenuItems.IndexOf(item);

			// The index follows the submenu order 8, 16, 32, 64 bits.
			switch (miIndex)
			{
				case 0:
					memoryGUIControl.DisplaySize = DataDisplayType.DISP_8BIT;
					break;
				case 1:
					memoryGUIControl.DisplaySize = DataDisplayType.DISP_16BIT;
					break;
				case 2:
					memoryGUIControl.DisplaySize = DataDisplayType.DISP_32BIT;
					break;
				case 3:
					memoryGUIControl.DisplaySize = DataDisplayType.DISP_64BIT;
					break;
				default:
					memoryGUIControl.DisplaySize = DataDisplayType.DISP_NORMAL;
					break;
			}	
		}
		#endregion

		#region DisasmController_UpdateGridIcon
		/// <summary>
		/// A breakpoint-only change redraws the icons in place. Any other change regenerates or
		/// re-centres the disassembly.
		/// </summary>
		private void DisasmController_UpdateGridIcon(bool breakpointChange)
		{
			// Icons are redrawn on all RowCount rows, against the last known CS:rIP address.
			if (breakpointChange)
			{
				for(int i = 1; i <= disasmGUIControl.GridMemData.RowCount; i++)
				{
					disasmGUIControl.UpdateCellImage(i, m_csripAddr);
				}
			}
			else
			{
				// This can reach PopulateGrid or MoveInstruction, depending on whether
				// GenerateInstructions builds a new list.
				UpdateDisassembly();	// Updates CSRIP with new breakpoints
			}
		}
		#endregion

		#region UpdateDisassembly
		/// <summary>
		/// A true result from GenerateInstructions means a new instruction list, which is redrawn
		/// from a new top index. A false result means the same list, and only the marker and window
		/// move.
		/// </summary>
		private void UpdateDisassembly()
		{
			int newIndex = 0;
			// halfRow keeps CS:rIP near the middle of the view. For example, a LastVisibleRow of
			// 11 gives 5.
			int halfRow = (disasmGUIControl.GridMemData.ViewLayout.LastVisibleRow - 1) / 2;
            
			// newIndex is CS:rIP's index in the buffer. It is used both to place the top row and
			// to shift the view.
			if (m_controller.DisasmViewController.GenerateInstructions(out m_csripAddr, out newIndex))
			{
				// The grid is rebuilt only when the controller produced a new instruction list and
				// the index is positive.
				if(newIndex>0)
				{
					m_topInstructionIndex = newIndex - halfRow;
					PopulateGrid();
				}
			}
			else
			{
				// BeginUpdate batches the marker changes and the row shift into one repaint at
				// EndUpdate.
				disasmGUIControl.GridMemData.BeginUpdate();
				// The first call clears the marker on the old CS:rIP row and the second draws it
				// on the new one. Adding 1 turns an instruction index into a 1-based grid row.
				disasmGUIControl.UpdateCSRIPCell(m_csripIndex - m_topInstructionIndex + 1, m_csripAddr);
				disasmGUIControl.UpdateCSRIPCell(newIndex - m_topInstructionIndex + 1, m_csripAddr);

				// This is how far the view must shift to re-centre CS:rIP. For example, index 30,
				// top 20 and halfRow 5 give 5.
				int offset = newIndex - m_topInstructionIndex - halfRow;
				m_csripIndex = newIndex;
				MoveInstruction(offset);

				disasmGUIControl.GridMemData.EndUpdate(true);
			}
			// The control's CS:rIP address is updated on both paths.
			disasmGUIControl.CSRIPAddress = m_csripAddr;
		}
		#endregion

		#region PopulateGrid
		/// <summary>
		/// Every row is rebuilt from m_topInstructionIndex, and m_csripIndex is reset as a side
		/// effect of PopulateRow.
		/// </summary>
		private void PopulateGrid()
		{
			disasmGUIControl.GridMemData.BeginUpdate();
			// Column widths are set before the rows are filled, while the update is suspended.
			disasmGUIControl.SetColWidths();

			for (int i = 1; i <= disasmGUIControl.GridMemData.RowCount; i++)
			{
				PopulateRow(i);
			}	

			// EndUpdate is followed by Refresh, so the rebuilt grid repaints at once.
			disasmGUIControl.GridMemData.EndUpdate(true);
			disasmGUIControl.GridMemData.Refresh();
		}
		#endregion

		#region PopulateRow
		/// <summary>
		/// m_topInstructionIndex must already be updated before this is called, because it picks
		/// the instruction for the row.
		/// </summary>
		private void PopulateRow(int row)
		{
			// Row 1 shows instruction m_topInstructionIndex.
			InstructionData data = m_controller.DisasmViewController.InstrNode(m_topInstructionIndex + row - 1);
			// The control fills the cells, and the icon check below marks the row if it holds
			// CS:rIP.
			disasmGUIControl.PopulateRow(row, data);

			if (disasmGUIControl.UpdateCellImage(row, m_csripAddr))
			{
				// This records which instruction index carries the CS:rIP marker.
				m_csripIndex = row + m_topInstructionIndex - 1;
			}
		}
		#endregion

		#region MoveInstruction
		/// <summary>
		/// A positive offset moves the window down and a negative one moves it up. Only the rows
		/// that scroll in are read from the controller.
		/// </summary>
		private void MoveInstruction(int offset)
		{
			// With no instructions nothing moves, and the current cell is left alone.
			if (disasmGUIControl.InstructionCount > 0)
			{
				HDTGridControl CodeGrid = disasmGUIControl.GridMemData;
				// The current cell is saved and restored by position, so the cursor stays on the
				// same screen row while the instructions under it change.
				int currentRow = CodeGrid.CurrentCell.RowIndex;
				int currentCol = CodeGrid.CurrentCell.ColIndex;

				// With no current cell, the cursor defaults to row 1, column 3 after the move.
				if (currentRow < 1 || currentCol < 1)	// Outside data region && no current cell on screen
				{
					currentRow = 1;
					currentCol = 3;
				}

				// BeginUpdate stops the grid from repainting between the remove, insert and fill
				// steps.
				CodeGrid.BeginUpdate();

				// When MoveTopInstruction returns true, the grid was already regenerated or no
				// movement was possible, so rows are not shifted here.
				if (!MoveTopInstruction(offset))
				{
					if(offset < 0)
					{
						// Scrolling up drops rows from the bottom, inserts blanks at the top and
						// fills only those. The shift is capped at RowCount.
						int instructionsShifted = -offset;
						if (instructionsShifted > CodeGrid.RowCount)
						{
							instructionsShifted = CodeGrid.RowCount;
						}
						
						// For example, with offset -3 and RowCount 50, rows 48 to 50 are removed,
						// 3 blank rows go in at the top, and rows 1 to 3 are filled.
						CodeGrid.Rows.RemoveRange(CodeGrid.RowCount - instructionsShifted + 1, CodeGrid.RowCount);
						// Inserting as many rows as were removed keeps RowCount fixed, as the
						// frozen range and the other index calculations expect.
						CodeGrid.Rows.InsertRange(1, instructionsShifted);

						for (int i = 0; i < (instructionsShifted); i++)
						{
							PopulateRow(i + 1);
						}
					}
					else
					{
						int instructionsShifted = offset;
						if (instructionsShifted > CodeGrid.RowCount)
						{
							instructionsShifted = CodeGrid.RowCount;
						}

						// Scrolling down drops rows from the top, appends blanks and fills only
						// the new bottom rows.
						CodeGrid.Rows.RemoveRange(1, instructionsShifted);
						// For example, with offset 3 and RowCount 50, rows 1 to 3 are removed and
						// 3 rows are appended, and the loop fills rows 48 to 50.
						CodeGrid.Rows.InsertRange(CodeGrid.RowCount + 1, instructionsShifted);

						// The loop index is 0-based, so i plus 1 is the grid row.
						for (int i = (CodeGrid.RowCount - instructionsShifted); i < CodeGrid.RowCount; i++)
						{
							PopulateRow(i + 1);
						}
					}
				}

				// The saved cursor position is restored after the rows move.
				CodeGrid.CurrentCell.MoveTo(currentRow, currentCol);
				CodeGrid.EndUpdate(true);
			}
		}
		#endregion

		#region MoveTopInstruction
		/// <summary>
		/// This returns true when the caller must not shift rows itself, because the grid was
		/// rebuilt or no movement was possible.
		/// </summary>
		private bool MoveTopInstruction(int offset)
		{
			bool retVal = false;

			// The top index moves first, so PopulateRow in MoveInstruction reads the new
			// instructions if no rebuild happens.
			m_topInstructionIndex = m_topInstructionIndex + offset;
			// Int32.MaxValue marks the case where neither MoveUp nor MoveDown was called.
			int actualOffset = Int32.MaxValue;

			// The controller is asked to move its buffer only when the window leaves it: above
			// index 0, or at or beyond twice NUM_INSTRS_READ minus RowCount.
			if (m_topInstructionIndex < 0)				// Scrolling up
			{
				// MoveUp's result is added to both indices below, to rebase them on the moved
				// buffer.
				actualOffset = m_controller.DisasmViewController.MoveUp();
			}
			else if (m_topInstructionIndex >= (DisasmViewController.NUM_INSTRS_READ * 2) - disasmGUIControl.GridMemData.RowCount)	// Scrolling down
			{
				// MoveDown's result is negated, so both directions share the rule that
				// actualOffset is added to the indices.
				actualOffset = -m_controller.DisasmViewController.MoveDown();
			}

			// When neither move was attempted, false lets the caller shift rows within the current
			// buffer.
			if (actualOffset == Int32.MaxValue)			// MoveUp/MoveDown failed, use values in View Object
			{
				retVal = false;
			}
			else if (actualOffset == 0)					// MoveUp/MoveDown succeeded but we didn't move up or down because we're at the end
			{
				// A zero result means the buffer is at its end. The caller then shifts nothing,
				// although m_topInstructionIndex keeps the offset added above.
				retVal = true;
			}
			else			// MoveUp/MoveDown returns actual offset, need to adjust screen accordingly
			{
				// The controller reports how far its buffer moved, so both indices are rebased by
				// that amount.
				m_topInstructionIndex = m_topInstructionIndex + actualOffset;
				// m_csripIndex is rebased together with the top index, so the later marker
				// arithmetic in UpdateDisassembly stays consistent.
				m_csripIndex = m_csripIndex + actualOffset;

				// This checks CS:rIP against the visible range from the top index to
				// LastVisibleRow minus 1 rows below it. A false result triggers a full
				// UpdateDisassembly, which can call MoveInstruction again.
				bool noNewInstructions = m_controller.DisasmViewController.VerifyCSRIP(m_csripAddr, m_topInstructionIndex, m_topInstructionIndex + disasmGUIControl.GridMemData.ViewLayout.LastVisibleRow - 1);

				if (!noNewInstructions)
				{
					UpdateDisassembly();
					retVal = true;
				}
			}
			// A true result from VerifyCSRIP leaves retVal false, so the caller shifts rows as
			// usual.
			return retVal;
		}
		#endregion

		#region OnScrollBarChange
		/// <summary>
		/// Line arrows move the window one instruction, and page clicks move it one page. The thumb
		/// position is ignored.
		/// </summary>
		private void OnScrollBarChange(object sender, ScrollEventArgs e)
		{
			if (e.Type == ScrollEventType.ThumbPosition)
			{
				// The thumb always snaps back to the middle. The bar's position means nothing, and
				// only the direction of a scroll event moves the disassembly.
				e.NewValue = (m_scrollBar.Maximum + m_scrollBar.Minimum) / 2;
			}
			else if (e.Type == ScrollEventType.SmallIncrement || 
				e.Type == ScrollEventType.SmallDecrement || 
				e.Type == ScrollEventType.LargeDecrement || 
				e.Type == ScrollEventType.LargeIncrement)
			{
				if (e.Type == ScrollEventType.SmallDecrement)
				{
					// This is one instruction up, the same as the Up key in GridMemData_KeyDown.
					MoveInstruction(-1);
				}
				else if (e.Type == ScrollEventType.SmallIncrement)
				{
					MoveInstruction(1);
				}
				else
				{
					// A page is the number of visible rows minus one, and PageUp/PageDown use the
					// same size.
					int instructions = disasmGUIControl.GridMemData.ViewLayout.LastVisibleRow - 1;

					if (e.Type == ScrollEventType.LargeDecrement)
					{
						MoveInstruction(-instructions);
					}
					else if (e.Type == ScrollEventType.LargeIncrement)
					{
						MoveInstruction(instructions);
					}					
				}
			}
		}
		#endregion

		#region KeyDown
		/// <summary>
		/// The four navigation keys use the same one-row and one-page offsets as the scroll bar, so
		/// both inputs move the window alike.
		/// </summary>
		private void GridMemData_KeyDown(object sender, KeyEventArgs e)
		{
			// Other keys fall through to the grid unchanged.
			if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up || e.KeyCode == Keys.PageDown || e.KeyCode == Keys.PageUp)
			{
				int offset = 0;
				if(e.KeyCode == Keys.Down)
				{
					offset = 1;
				}
				else if (e.KeyCode == Keys.Up)
				{
					offset = -1;
				}
				else
				{
					offset = disasmGUIControl.GridMemData.ViewLayout.LastVisibleRow - 1;
					if (e.KeyCode == Keys.PageUp)
					{
						offset = -offset;
					}
				}
				// Down is 1, Up is -1, and PageDown or PageUp is plus or minus LastVisibleRow
				// minus 1.
				MoveInstruction(offset);
				// Handled stops the grid's own navigation, which is disabled in favour of
				// MoveInstruction.
				e.Handled = true;
			}
		}
		#endregion
		#endregion

		#region IHDTSaveable Members

		#region miSaveAs_Click
		/// <summary>
		/// Both context menus route here, so every Save As goes through the file dialog in
		/// SaveFormAs.
		/// </summary>
		private void miSaveAs_Click(object sender, EventArgs e)
		{
			SaveFormAs();
		}
		#endregion

		/// <summary>
		/// The file holds a blank line, the feature name, a blank line, a node/core line, a blank
		/// line, the three register grids, then the disassembly.
		/// </summary>
		public void SaveToText(System.IO.StreamWriter streamWriter)
		{
			streamWriter.WriteLine();
			streamWriter.WriteLine(m_featureName);
			streamWriter.WriteLine();

			// The file records which node/core the saved views belong to.
			streamWriter.WriteLine("Node : " + hdtFeatureController.GetSelectedNode() + ", Core : " + hdtFeatureController.GetSelectedCore());
			streamWriter.WriteLine();

			// The grids are written in the same order as they appear on screen: general, segment,
			// then fields.
			SaveGridToText(gcGenRegisters, streamWriter);
			SaveGridToText(gcSegRegisters, streamWriter);
			SaveGridToText(gcRegField, streamWriter);

			// The disassembly control writes its own section to the same writer.
			disasmGUIControl.SaveToTextFile(streamWriter);
		}
		
		/// <summary>
		/// Each visible-data cell from row 1 and column 1 is written with a tab after it, including
		/// the last cell of a row. Rows hidden by zero height are still written.
		/// </summary>
		private void SaveGridToText(HDTGridControl gridControl, System.IO.StreamWriter streamWriter)
		{
			for(int row = 1; row <= gridControl.RowCount; row++)
			{
				for(int col = 1; col <= gridControl.ColCount; col++)
				{
					// Cell text is written as shown, so masked values keep their mask formatting.
					streamWriter.Write(gridControl[row,col].Text+"\t");
				}
				streamWriter.WriteLine("");
			}
			// A blank line separates each grid's section from the next.
			streamWriter.WriteLine();
		}

		/// <summary>
		/// Saving is always offered. Nothing here depends on what has been read.
		/// </summary>
		public bool SaveEnabled()
		{
			return true;
		}

		/// <summary>
		/// The user is prompted every time, because SaveForm also routes here.
		/// </summary>
		public void SaveFormAs()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Text File (*.txt)|*.txt";
			// Cancelling the dialog writes nothing and creates no file.
			DialogResult sfdResult = sfd.ShowDialog();
			if (sfdResult == DialogResult.OK)
			{
				System.IO.FileStream fs;
				try
				{
					// FileMode.Create replaces any existing file, so the seek to the end below
					// lands at position 0.
					fs = new System.IO.FileStream(sfd.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
					System.IO.StreamWriter m_streamWriter = new System.IO.StreamWriter(fs);
					// The seek leaves the writer at the end of the new, empty stream.
					m_streamWriter.BaseStream.Seek(0, System.IO.SeekOrigin.End);

					// Only filter 1 (text) exists. For any other filter index, nothing is written.
					if (sfd.FilterIndex == 1)
					{
						SaveToText(m_streamWriter);
					}

					// The writer is flushed before the stream is closed, so buffered text reaches
					// the file.
					m_streamWriter.Flush();
					fs.Close();
				}
				catch (Exception exIO)
				{
					// Open or write failures are shown to the user rather than logged.
					MessageBox.Show(exIO.Message, "Save Error");
				}
			}
		}
		/// <summary>
		/// Save As is always offered, the same as SaveEnabled.
		/// </summary>
		public bool SaveAsEnabled()
		{
			return true;
		}
		/// <summary>
		/// There is no remembered file name, so a plain save also asks for one.
		/// </summary>
		public void SaveForm()
		{
			SaveFormAs();
		}
		/// <summary>
		/// Nothing is restored. This matches the FormData setter, which ignores what it is given.
		/// </summary>
		public 	void	LoadFormData() 
		{
		}

		#endregion

		#region Form Data Classes
		/// <summary>
		/// The only state held is what FormDataObject keeps, which is the feature title and the
		/// form name.
		/// </summary>
		[Serializable]
		public class BIOSDebugFormData : FormDataObject
		{
			/// <summary>
			/// The title is fixed and the form's Name is passed as the second value.
			/// </summary>
			public BIOSDebugFormData(Form f) : base("BIOS Debugger", f.Name)
			{
			}

			/// <summary>
			/// Ctor for deserialization
			/// </summary>
			public BIOSDebugFormData(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}
		#endregion
	}
}
