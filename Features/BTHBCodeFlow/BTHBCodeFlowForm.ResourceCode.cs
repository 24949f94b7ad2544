/*
 * Shows a processor trace as a colour-coded code-flow listing and lets the user pick a node and
 * core, trace addresses and the GDTR, LDTR and CR3 values used for the analysis. A Read click
 * gathers the register values and the address control's trace entries, hands them to the
 * BTHBCodeFlowController, and drives its per-entry analysis through a progress dialog. When the
 * analysis ends, the code-flow grid is resized to the controller's instruction count. The grid
 * then pulls rows on demand through a buffer delegate, asking the controller for each row's text
 * and entry kind and colouring it from colours kept in the property page. Register grid cells are
 * bound to per-node, per-core register objects, and their register-write and debug-ready events
 * keep "Target" rows in step with the hardware. Form state can be saved to a binary .bcf file or a
 * text listing, and a .bcf file can be loaded back.
 */
namespace LANLETRA.HDT.Features.BTHBCodeFlow
{
	public class BTHBCodeFlowForm : System.Windows.Forms.Form, LANLETRA.HDT.HDTLib.IHDTForm, LANLETRA.HDT.HDTLib.IHDTFeatureController, LANLETRA.HDT.HDTLib.IHDTSaveable, LANLETRA.HDT.HDTLib.IHDTPrintable, LANLETRA.HDT.HDTLib.ISaveToText
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;

		/// <summary>
		/// Disposes the designer container only on an explicit dispose, then lets the base form
		/// release its handle and child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds three areas: a top panel (address control on the left, register grid, colour
		/// legend), a filling code-flow grid, and a bottom strip with the page-info label and
		/// node/core controller. All three grids, the address control and the form share one
		/// context menu, and the register grid's column widths and data come from the form's
		/// resources.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(BTHBCodeFlowForm));
			this.panel1 = new System.Windows.Forms.Panel();
			this.gridColors = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItemLoad = new System.Windows.Forms.MenuItem();
			this.menuItemSaveAs = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItemViewBitmap = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.gridRegisters = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.BTHBAddressControl = new LANLETRA.HDT.HDTLib.TraceAddressControls.BTHBTraceAddressControl();
			this.panel2 = new System.Windows.Forms.Panel();
			this.gridCodeFlow = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.panel3 = new System.Windows.Forms.Panel();
			this.labelAddrPageInfo = new System.Windows.Forms.Label();
			this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridColors)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridRegisters)).BeginInit();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridCodeFlow)).BeginInit();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			//
			// panel1
			//
			this.panel1.Controls.Add(this.gridColors);
			this.panel1.Controls.Add(this.gridRegisters);
			this.panel1.Controls.Add(this.BTHBAddressControl);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(816, 112);
			this.panel1.TabIndex = 0;
			//
			// gridColors
			//
			this.gridColors.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gridColors.AllowDrop = true;
			this.gridColors.ContextMenu = this.contextMenu1;
			this.gridColors.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
			this.gridColors.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gridColors.Location = new System.Drawing.Point(560, 0);
			this.gridColors.Name = "gridColors";
			this.gridColors.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gridColors.Size = new System.Drawing.Size(248, 104);
			this.gridColors.TabIndex = 2;
			this.gridColors.Text = "hdtGridControl1";
			//
			// contextMenu1
			//
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItemLoad,
																						  this.menuItemSaveAs,
																						  this.menuItem6,
																						  this.menuItemViewBitmap,
																						  this.menuItem7});
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			//
			// menuItemLoad
			//
			this.menuItemLoad.Index = 0;
			this.menuItemLoad.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuItemLoad.Text = "Load";
			this.menuItemLoad.Click += new System.EventHandler(this.menuItemLoad_Click);
			//
			// menuItemSaveAs
			//
			this.menuItemSaveAs.Index = 1;
			this.menuItemSaveAs.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItemSaveAs.Text = "Save As ...";
			this.menuItemSaveAs.Click += new System.EventHandler(this.menuItemSaveAs_Click);
			//
			// menuItem6
			//
			this.menuItem6.Index = 2;
			this.menuItem6.Text = "-";
			//
			// menuItemViewBitmap
			//
			this.menuItemViewBitmap.Index = 3;
			this.menuItemViewBitmap.Text = "View Bitmap";
			this.menuItemViewBitmap.Click += new System.EventHandler(this.menuItemViewBitmap_Click);
			//
			// menuItem7
			//
			this.menuItem7.Index = 4;
			this.menuItem7.Text = "-";
			//
			// gridRegisters
			//
			this.gridRegisters.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gridRegisters.AllowDrop = true;
			this.gridRegisters.ColCount = 3;
			this.gridRegisters.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(Resources.GetObject("gridRegisters.ColWidths")));
			this.gridRegisters.ContextMenu = this.contextMenu1;
			this.gridRegisters.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(Resources.GetObject("gridRegisters.Data")));
			this.gridRegisters.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
			this.gridRegisters.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gridRegisters.Location = new System.Drawing.Point(288, 0);
			this.gridRegisters.Name = "gridRegisters";
			this.gridRegisters.Properties.ColHeaders = false;
			this.gridRegisters.Properties.RowHeaders = false;
			this.gridRegisters.RowCount = 3;
			this.gridRegisters.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gridRegisters.Size = new System.Drawing.Size(264, 64);
			this.gridRegisters.TabIndex = 1;
			this.gridRegisters.Text = "gridRegisters";
			this.gridRegisters.CurrentCellChanged += new System.EventHandler(this.gridRegisters_CurrentCellChanged);
			//
			// BTHBAddressControl
			//
			this.BTHBAddressControl.ContextMenu = this.contextMenu1;
			this.BTHBAddressControl.Dock = System.Windows.Forms.DockStyle.Left;
			this.BTHBAddressControl.Location = new System.Drawing.Point(0, 0);
			this.BTHBAddressControl.Name = "BTHBAddressControl";
			this.BTHBAddressControl.Size = new System.Drawing.Size(280, 112);
			this.BTHBAddressControl.StopAddressType = LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.USER_DEFINED;
			this.BTHBAddressControl.TabIndex = 0;
			//
			// panel2
			//
			this.panel2.Controls.Add(this.gridCodeFlow);
			this.panel2.Controls.Add(this.panel3);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 112);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(816, 317);
			this.panel2.TabIndex = 1;
			//
			// gridCodeFlow
			//
			this.gridCodeFlow.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gridCodeFlow.AllowDrop = true;
			this.gridCodeFlow.ContextMenu = this.contextMenu1;
			this.gridCodeFlow.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom;
			this.gridCodeFlow.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gridCodeFlow.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridCodeFlow.Location = new System.Drawing.Point(0, 0);
			this.gridCodeFlow.Name = "gridCodeFlow";
			this.gridCodeFlow.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gridCodeFlow.Size = new System.Drawing.Size(816, 247);
			this.gridCodeFlow.TabIndex = 1;
			this.gridCodeFlow.Text = "hdtGridControl1";
			this.gridCodeFlow.CurrentCellActivated += new System.EventHandler(this.gridCodeFlow_CurrentCellActivated);
			//
			// panel3
			//
			this.panel3.Controls.Add(this.labelAddrPageInfo);
			this.panel3.Controls.Add(this.hdtFeatureController1);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel3.Location = new System.Drawing.Point(0, 247);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(816, 70);
			this.panel3.TabIndex = 0;
			//
			// labelAddrPageInfo
			//
			this.labelAddrPageInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.labelAddrPageInfo.Location = new System.Drawing.Point(0, 6);
			this.labelAddrPageInfo.Name = "labelAddrPageInfo";
			this.labelAddrPageInfo.Size = new System.Drawing.Size(816, 40);
			this.labelAddrPageInfo.TabIndex = 2;
			//
			// hdtFeatureController1
			//
			this.hdtFeatureController1.ButtonsEnabled = true;
			this.hdtFeatureController1.ButtonsVisible = true;
			this.hdtFeatureController1.CoresVisible = true;
			this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hdtFeatureController1.Location = new System.Drawing.Point(0, 46);
			this.hdtFeatureController1.Name = "hdtFeatureController1";
			this.hdtFeatureController1.NodeCoreEnabled = true;
			this.hdtFeatureController1.NodesVisible = true;
			this.hdtFeatureController1.RefreshEnabled = true;
			this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
			this.hdtFeatureController1.Size = new System.Drawing.Size(816, 24);
			this.hdtFeatureController1.TabIndex = 0;
			this.hdtFeatureController1.WriteAllEnabled = true;
			this.hdtFeatureController1.WriteAllVisible = true;
			this.hdtFeatureController1.WriteChangeEnabled = true;
			this.hdtFeatureController1.WriteChgVisible = true;
			this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
			this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);

			//
			// BTHBCodeFlowForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(816, 429);
			this.ContextMenu = this.contextMenu1;
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Name = "BTHBCodeFlowForm";
			this.Text = "BTHBCodeFlowForm";
			this.Closed += new System.EventHandler(this.BTHBCodeFlowForm_Closed);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridColors)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridRegisters)).EndInit();
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridCodeFlow)).EndInit();
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#region 定义成员字段
		/// <summary>
		/// Callback handed to the code-flow grid in RefreshGrid; the grid calls it to fill each
		/// visible block of rows.
		/// </summary>
		protected LANLETRA.HDT.HDTLib.HDTGridControl.HDTGridBufferDelegate gridBufDelegate;
		private LANLETRA.HDT.HDTLib.TraceAddressControls.BTHBTraceAddressControl BTHBAddressControl;
		private LANLETRA.HDT.HDTLib.HDTGridControl gridCodeFlow;
		/// <summary>
		/// Property-page key for every setting this form reads, and the title line written by
		/// SaveToText.
		/// </summary>
		protected string m_featureName;
		/// <summary>
		/// Node number taken from the last Read click and passed to the controller's hasSlave check
		/// while opcode cells are built.
		/// </summary>
		private int m_node; // for Core selection

		/// <summary>
		/// Supplies every row's text, entry kind and analysis state; it is set once in the
		/// constructor.
		/// </summary>
		private BTHBCodeFlowController m_controller;
		/// <summary>
		/// Row background colours, loaded by GetProperties from the property page with a built-in
		/// default for each one that is unset.
		/// </summary>
		private System.Drawing.Color   m_instrBreakpointColor;
		private System.Drawing.Color   m_INTR_INT3Color;
		private System.Drawing.Color   m_sysInterruptColor;
		private System.Drawing.Color   m_dataBreakpointColor;
		private System.Drawing.Color   m_startAnotherTraceColor;
		private System.Drawing.Color   m_condBranchTakenColor;
		/// <summary>
		/// Mirrors the disabled checkbox cell in the legend's sixth row; SetupGridBuf re-reads it
		/// from that cell for each instruction row.
		/// </summary>
		private bool m_condBranchTakenColorEnable;
		private LANLETRA.HDT.HDTLib.HDTGridControl gridRegisters;
		private LANLETRA.HDT.HDTLib.HDTGridControl gridColors;
		/// <summary>
		/// Indexed [node][core][REG_INDEX], holding one grid object per GDTR, LDTR and CR3 register
		/// so that switching cores only rebinds the value cells.
		/// </summary>
		private LANLETRA.HDT.HDTLib.HDTGridTextBoxObject[][][] m_regGridObjects;
		private LANLETRA.HDT.HDTLib.HDTFeatureController hdtFeatureController1;
		protected System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItemLoad;
		private System.Windows.Forms.MenuItem menuItemSaveAs;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItemViewBitmap;
		private System.Windows.Forms.MenuItem menuItem7;
		protected System.Windows.Forms.Label labelAddrPageInfo;
		#endregion
		#region 定义成员类型
		/// <summary>
		/// Register grid columns start at 0, so NAME shares the row-header column and NUM_COLS
		/// equals TYPE, which is 2, matching the ColCount set in the constructor.
		/// </summary>
		private enum GRID_REGS_COL : int
		{
			NAME = 0x1 - 1,
			VALUE,
			TYPE,

			/// <summary>
			/// Used as a column count, not an index past the end: the last column index equals the
			/// count when column 0 is the header.
			/// </summary>
			NUM_COLS = GRID_REGS_COL.TYPE
		}

		/// <summary>
		/// Grid rows 1 to 3; row 0 is the column header row even though it is hidden.
		/// </summary>
		private enum GRID_REGS_ROW : int
		{
			GDTR = 1,
			LDTR,
			CR3,

			NUM_ROWS = GRID_REGS_ROW.CR3
		}

		/// <summary>
		/// Turns a grid row into a zero-based array slot: GDTR 1-1=0, LDTR 2-1=1, CR3 3-1=2, and
		/// NUM_ITEMS = 3-1+1 = 3.
		/// </summary>
		private enum REG_INDEX : int
		{
			GDTR = (GRID_REGS_ROW.GDTR - GRID_REGS_ROW.GDTR),
			LDTR = (GRID_REGS_ROW.LDTR - GRID_REGS_ROW.GDTR),
			CR3 = (GRID_REGS_ROW.CR3 - GRID_REGS_ROW.GDTR),

			/// <summary>
			/// Sizes both the per-core object arrays and the combo choice array, so adding a
			/// register row means extending all three enums together.
			/// </summary>
			NUM_ITEMS = (GRID_REGS_ROW.NUM_ROWS - GRID_REGS_ROW.GDTR + 1)
		}

		/// <summary>
		/// Legend rows 1 to 6, in the same order as the literal row numbers used by
		/// UpdateColorsOnGUI and the checkbox lookup in SetupGridBuf.
		/// </summary>
		private enum GRID_COLORS_ROW : int
		{
			INSTR_BRKPT_EXCPTN = 1,
			INTR_INT3,
			SYS_INTERRUPT,
			DATA_BRKPT,
			START_ANOTHER_TRACE,
			COND_BRANCH_TAKEN,
		}

		/// <summary>
		/// Code-flow columns 1 to 7 with no row-header column, so NUM_COLS is 7 and SetupGridBuf
		/// maps column j to buffer column j-1.
		/// </summary>
		private enum GRID_CODEFLOW_COL : int
		{
			ADDR = 1,
			OPCODE,
			MNEMONIC,
			CODE,
			CODE_SIZE,
			BTHB_OFFSET,
			LOOP_COUNT,

			NUM_COLS = GRID_CODEFLOW_COL.LOOP_COUNT
		}


		#endregion

		#region 编写构造函数
		/// <summary>
		/// The controller must be a BTHBCodeFlowController, because the cast throws otherwise; the
		/// steps are ordered so the register objects exist before the register grid and
		/// GetProperties(true) rely on them.
		/// </summary>
		public BTHBCodeFlowForm(string featureName, LANLETRA.HDT.HDTLib.IHDTController controller)
		{
			InitializeComponent();
			this.m_featureName = featureName;
			// Kept for the life of the form; its AppDoEvents event is subscribed here and removed
			// in the Closed handler.
			this.m_controller = (BTHBCodeFlowController)controller;

			this.m_controller.AppDoEvents += new DoEventsHandler(m_controller_AppDoEvents);

			// Creates and subscribes the register objects for every node and core before any cell
			// is bound to them.
			InitRegGridObjects();
			this.hdtFeatureController1.WriteAllVisible = false;
			this.hdtFeatureController1.WriteChgVisible = false;
			this.hdtFeatureController1.ShowAllNodeAllCoreOption = false;
			// Sizes the node/core selector from the current platform's cores per node.
			this.hdtFeatureController1.InitializeNodeCore(LANLETRA.HDT.Functions.PCB.Platform.Current.CoresPerNode);
			// Overrides the designer's 3-column, no-row-header layout: column 0 becomes the
			// row-header column holding the register names.
			gridRegisters.ColCount = 2;
			gridRegisters.RowCount = 3;
			gridRegisters.Properties.ColHeaders = false;
			gridRegisters.Properties.RowHeaders = true;
			gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.NAME].Text = "GDTR";
			gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.NAME].HorizontalAlignment
				= Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
			gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.NAME].Text = "LDTR";
			gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.NAME].HorizontalAlignment
				= Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
			gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.NAME].Text = "CR3";
			gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.NAME].HorizontalAlignment
				= Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
			gridRegisters.ColWidths.ResizeToFit(
				Syncfusion.Windows.Forms.Grid.GridRangeInfo.Col((int)GRID_REGS_COL.NAME),
				Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.None);
			// One choice list per register row, since AddRegValueToComboBox later adds different
			// remembered values to each row's list.
			System.Collections.Specialized.StringCollection[] tValueTypeComboChoices = new System.Collections.Specialized.StringCollection[(int)REG_INDEX.NUM_ITEMS];
			// Rows run from GDTR (1) to CR3 (3), so i-1 is the array slot; each row starts with
			// "Target" as its type.
			for (int i = (int)GRID_REGS_ROW.GDTR; i <= (int)GRID_REGS_ROW.CR3; i++)
			{
				tValueTypeComboChoices[i - 1] = new System.Collections.Specialized.StringCollection();
				tValueTypeComboChoices[i - 1].Add("Target");
				tValueTypeComboChoices[i - 1].Add("User");
				gridRegisters[i, (int)GRID_REGS_COL.TYPE].CellType = "ComboBox";
				gridRegisters[i, (int)GRID_REGS_COL.TYPE].ChoiceList
					= tValueTypeComboChoices[i - 1];
				gridRegisters[i, (int)GRID_REGS_COL.TYPE].ExclusiveChoiceList = true;
				gridRegisters[i, (int)GRID_REGS_COL.TYPE].Text = tValueTypeComboChoices[i - 1][0];
				// Makes the row current and runs the change handler directly, so the row's
				// starting type choice is applied the same way a user pick would be.
				gridRegisters.CurrentCell.MoveTo(i, (int)GRID_REGS_COL.TYPE);
				gridRegisters_CurrentCellChanged(gridRegisters, null);
			}
			gridRegisters.ColWidths.ResizeToFit(
				Syncfusion.Windows.Forms.Grid.GridRangeInfo.Col((int)GRID_REGS_COL.VALUE),
				Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.None);
			gridRegisters.ColWidths.ResizeToFit(
				Syncfusion.Windows.Forms.Grid.GridRangeInfo.Col((int)GRID_REGS_COL.TYPE),
				Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.None);

			#region colors

			// The legend has a colour swatch in column 1 and a caption in column 2; its rows
			// follow GRID_COLORS_ROW.
			gridColors.Properties.ColHeaders = false;
			gridColors.Properties.RowHeaders = false;
			gridColors.ColCount = 2;
			gridColors.RowCount = 6;

			gridColors[(int)GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, 1].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, 1].Text = "";
			gridColors[(int)GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, 2].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, 2].Text
				= "Instruction Breakpoint, Exceptions";
			gridColors[(int)GRID_COLORS_ROW.INSTR_BRKPT_EXCPTN, 2].BackColor
				= System.Drawing.SystemColors.Control;
			gridColors[(int)GRID_COLORS_ROW.INTR_INT3, 1].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.INTR_INT3, 1].Text = "";
			gridColors[(int)GRID_COLORS_ROW.INTR_INT3, 2].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.INTR_INT3, 2].Text
				= "INTR, NMI, INT, INTO, BOUND, or INT3";
			gridColors[(int)GRID_COLORS_ROW.INTR_INT3, 2].BackColor
				= System.Drawing.SystemColors.Control;
			gridColors[(int)GRID_COLORS_ROW.SYS_INTERRUPT, 1].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.SYS_INTERRUPT, 1].Text = "";
			gridColors[(int)GRID_COLORS_ROW.SYS_INTERRUPT, 2].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.SYS_INTERRUPT, 2].Text
				= "System Management Interrupt";
			gridColors[(int)GRID_COLORS_ROW.SYS_INTERRUPT, 2].BackColor
				= System.Drawing.SystemColors.Control;
			gridColors[(int)GRID_COLORS_ROW.DATA_BRKPT, 1].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.DATA_BRKPT, 1].Text = "";
			gridColors[(int)GRID_COLORS_ROW.DATA_BRKPT, 2].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.DATA_BRKPT, 2].Text = "Data Breakpoints";
			gridColors[(int)GRID_COLORS_ROW.DATA_BRKPT, 2].BackColor
				= System.Drawing.SystemColors.Control;
			gridColors[(int)GRID_COLORS_ROW.START_ANOTHER_TRACE, 1].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.START_ANOTHER_TRACE, 1].Text = "";
			gridColors[(int)GRID_COLORS_ROW.START_ANOTHER_TRACE, 2].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.START_ANOTHER_TRACE, 2].Text
				= "Start Another Trace Process";
			gridColors[(int)GRID_COLORS_ROW.START_ANOTHER_TRACE, 2].BackColor
				= System.Drawing.SystemColors.Control;
			gridColors[(int)GRID_COLORS_ROW.COND_BRANCH_TAKEN, 1].CellType = "Static";
			gridColors[(int)GRID_COLORS_ROW.COND_BRANCH_TAKEN, 1].Text = "";
			// The last row is a checkbox showing whether conditional-branch colouring is on; it is
			// disabled, so its value only changes through UpdateColorsOnGUI.
			gridColors[(int)GRID_COLORS_ROW.COND_BRANCH_TAKEN, 2].CellType = "CheckBox";
			gridColors[(int)GRID_COLORS_ROW.COND_BRANCH_TAKEN, 2].CheckBoxOptions.FlatLook
				= false;
			gridColors[(int)GRID_COLORS_ROW.COND_BRANCH_TAKEN, 2].Enabled = false;
			gridColors[(int)GRID_COLORS_ROW.COND_BRANCH_TAKEN, 2].Description
				= "Conditional Branch Taken";
			gridColors[(int)GRID_COLORS_ROW.COND_BRANCH_TAKEN, 2].BackColor
				= System.Drawing.SystemColors.Control;
			// Fixes the swatch column (index 1) at 20 pixels and fits the caption column (index 2)
			// to its text.
			gridColors.ColWidths[(0x1 - 1) + 1] = 20;
			gridColors.ColWidths.ResizeToFit(
				Syncfusion.Windows.Forms.Grid.GridRangeInfo.Col((0x2 - 1) + 1),
				Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.None);
			// Runs after the legend exists, because it ends in UpdateColorsOnGUI, which writes
			// into rows 1 to 6; passing true also applies the stored node/core.
			GetProperties(true);
			#endregion

			// Only the column count is set here; the row count comes later from RefreshGrid once
			// an analysis or a load has produced instructions.
			gridCodeFlow.ColCount = (int)GRID_CODEFLOW_COL.NUM_COLS;
			gridCodeFlow.Properties.RowHeaders = false;
			gridCodeFlow.Properties.ColHeaders = true;
			gridCodeFlow[0, (int)GRID_CODEFLOW_COL.ADDR].Text = "Address";
			gridCodeFlow[0, (int)GRID_CODEFLOW_COL.OPCODE].Text = "Opcodes";
			gridCodeFlow[0, (int)GRID_CODEFLOW_COL.MNEMONIC].Text = "Mnemonic";
			gridCodeFlow[0, (int)GRID_CODEFLOW_COL.CODE].Text = "Code";
			gridCodeFlow[0, (int)GRID_CODEFLOW_COL.CODE_SIZE].Text = "Size";
			gridCodeFlow[0, (int)GRID_CODEFLOW_COL.BTHB_OFFSET].Text = "BTHB Buffer Offset";
			gridCodeFlow[0, (int)GRID_CODEFLOW_COL.LOOP_COUNT].Text = "Loops";

			gridCodeFlow.ColWidths[(int)GRID_CODEFLOW_COL.ADDR] = 190;
			gridCodeFlow.ColWidths[(int)GRID_CODEFLOW_COL.OPCODE] = 200;
			gridCodeFlow.ColWidths[(int)GRID_CODEFLOW_COL.MNEMONIC] = 70;
			gridCodeFlow.ColWidths[(int)GRID_CODEFLOW_COL.CODE] = 180;
			gridCodeFlow.ColWidths[(int)GRID_CODEFLOW_COL.CODE_SIZE] = 40;
			gridCodeFlow.ColWidths[(int)GRID_CODEFLOW_COL.BTHB_OFFSET] = 170;
			gridCodeFlow.ColWidths[(int)GRID_CODEFLOW_COL.LOOP_COUNT] = 40;

			// Built once and reused in every RefreshGrid call.
			gridBufDelegate = new LANLETRA.HDT.HDTLib.HDTGridControl.HDTGridBufferDelegate(GetGridBuf);

			// These static events outlive the form, so the Closed handler removes both to stop
			// callbacks into a closed form.
			LANLETRA.HDT.Functions.JTAG.JTagOperation.OnDBReadyAssertedAll += new LANLETRA.HDT.Functions.JTAG.JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);
			LANLETRA.HDT.Functions.HDTProperties.PropertyPage.OnPropertyChanged += new LANLETRA.HDT.Functions.HDTProperties.PropertyPage.PropertyChangedDelegate(PropertyPage_OnPropertyChanged);
		}



		/// <summary>
		/// Walks the platform's nodes and cores in list order, so the first index follows node
		/// order and the second follows each node's core order. Every core's three registers get an
		/// OnRegisterWrite handler; the Closed handler looks them up by the same IDs to remove
		/// them.
		/// </summary>
		protected void InitRegGridObjects()
		{
			LANLETRA.HDT.Functions.PCB.Platform thePlatform = LANLETRA.HDT.Functions.PCB.Platform.Current;
			m_regGridObjects = new LANLETRA.HDT.HDTLib.HDTGridTextBoxObject[thePlatform.Count][][];
			int i = 0;
			foreach (LANLETRA.HDT.Functions.PCB.Node nodePCB in thePlatform.NodeList)
			{
				m_regGridObjects[i] = new LANLETRA.HDT.HDTLib.HDTGridTextBoxObject[nodePCB.Count][];
				int j = 0;
				foreach (LANLETRA.HDT.Functions.PCB.Core corePCB in nodePCB.Cores)
				{
					m_regGridObjects[i][j] = new LANLETRA.HDT.HDTLib.HDTGridTextBoxObject[(int)REG_INDEX.NUM_ITEMS];

					LANLETRA.HDT.Functions.Registers.Register gdtr = corePCB.RegisterArray.RegByID("200000000AA");
					LANLETRA.HDT.Functions.Registers.Register ldtr = corePCB.RegisterArray.RegByID("200000000AB");
					LANLETRA.HDT.Functions.Registers.Register cr3 = corePCB.RegisterArray.RegByID("2000000010A");
					m_regGridObjects[i][j][(int)REG_INDEX.GDTR] = new LANLETRA.HDT.HDTLib.HDTGridTextBoxObject(gdtr);
					m_regGridObjects[i][j][(int)REG_INDEX.LDTR] = new LANLETRA.HDT.HDTLib.HDTGridTextBoxObject(ldtr);
					m_regGridObjects[i][j][(int)REG_INDEX.CR3] = new LANLETRA.HDT.HDTLib.HDTGridTextBoxObject(cr3);
					gdtr.OnRegisterWrite += new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(gdtr_OnRegisterWrite);
					ldtr.OnRegisterWrite += new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(ldtr_OnRegisterWrite);
					cr3.OnRegisterWrite += new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(cr3_OnRegisterWrite);
					++j;
				}
				++i;
			}
		}

		/// <summary>
		/// Binds the register grid's value cells to the objects of the given node and core. For a
		/// row typed "User", the text currently shown is copied into the new core's object first,
		/// so a typed value carries over a core switch. After binding, rows typed "Target" read the
		/// new core's hardware value.
		/// </summary>
		protected void SetupRegGridValueField(int node, int core)
		{
			if (gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.TYPE].Text == "User")
				m_regGridObjects[node][core][(int)REG_INDEX.GDTR].Data
					= gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.VALUE].Text;
			if (gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.TYPE].Text == "User")
				m_regGridObjects[node][core][(int)REG_INDEX.LDTR].Data
					= gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.VALUE].Text;
			if (gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.TYPE].Text == "User")
				m_regGridObjects[node][core][(int)REG_INDEX.CR3].Data
					= gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.VALUE].Text;
			// Binding happens after the "User" copies above, so those copies take the text shown
			// for the previous core.
			gridRegisters.AddHDTGridObject(
				(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.VALUE,
				m_regGridObjects[node][core][(int)REG_INDEX.GDTR]);
			gridRegisters.AddHDTGridObject(
				(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.VALUE,
				m_regGridObjects[node][core][(int)REG_INDEX.LDTR]);
			gridRegisters.AddHDTGridObject(
				(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.VALUE,
				m_regGridObjects[node][core][(int)REG_INDEX.CR3]);

			// The reads come after binding, so the values they fetch land in the cells now on
			// screen.
			if (gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.TYPE].Text == "Target")
				m_regGridObjects[node][core][(int)REG_INDEX.GDTR].ReadTarget();
			if (gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.TYPE].Text == "Target")
				m_regGridObjects[node][core][(int)REG_INDEX.LDTR].ReadTarget();
			if (gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.TYPE].Text == "Target")
				m_regGridObjects[node][core][(int)REG_INDEX.CR3].ReadTarget();
		}

		/// <summary>
		/// Records each typed register value as an extra combo choice so it can be picked again
		/// later. Only rows in "User" mode whose value object is DIRTY are handled; they are marked
		/// REFRESHED and redrawn, so one edit is recorded once. A value already in the list,
		/// including "Target" or "User", is not added twice.
		/// </summary>
		protected void AddRegValueToComboBox()
		{
			bool tFound;
			string tVal;

			for (int i = (int)GRID_REGS_ROW.GDTR; i <= (int)GRID_REGS_ROW.CR3; i++)
			{
				tFound = false;
				// The value cell's Tag is the HDTGridTextBoxObject bound by
				// SetupRegGridValueField.
				if (gridRegisters[i, (int)GRID_REGS_COL.TYPE].Text == "User"
					&& ((LANLETRA.HDT.HDTLib.HDTGridObject)(gridRegisters[i, (int)GRID_REGS_COL.VALUE].Tag
						as LANLETRA.HDT.HDTLib.HDTGridTextBoxObject)).DataState == LANLETRA.HDT.Functions.VALUE_STATUS.DIRTY)
				{
					((LANLETRA.HDT.HDTLib.HDTGridObject)(gridRegisters[i, (int)GRID_REGS_COL.VALUE].Tag
						 as LANLETRA.HDT.HDTLib.HDTGridTextBoxObject)).DataState = LANLETRA.HDT.Functions.VALUE_STATUS.REFRESHED;
					((LANLETRA.HDT.HDTLib.HDTGridObject)(gridRegisters[i, (int)GRID_REGS_COL.VALUE].Tag
						 as LANLETRA.HDT.HDTLib.HDTGridTextBoxObject)).RefreshView();

					// Linear search of the row's choice list; for example, typing "1A000" twice
					// leaves a single "1A000" entry.
					tVal = gridRegisters[i, (int)GRID_REGS_COL.VALUE].Text;
					for (int j = 0; j < gridRegisters[i, (int)GRID_REGS_COL.TYPE].ChoiceList.Count; j++)
					{
						if (tVal == gridRegisters[i, (int)GRID_REGS_COL.TYPE].ChoiceList[j])
						{
							tFound = true;
							break;
						}
					}
					if (!tFound)
					{
						gridRegisters[i, (int)GRID_REGS_COL.TYPE].ChoiceList.Add(tVal);
					}
				}
			}

		}
		#endregion

		#region 定义各类方法
		/// <summary>
		/// Reloads all six colours and the conditional-branch flag from the property page, then
		/// repaints the legend. With true it also selects the stored "Open with Node/Core".
		/// </summary>
		private void GetProperties(bool getNodeCore)
		{
			if (getNodeCore)
			{
				int tNode = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetNode(this.m_featureName, "Open with Node");
				int tCore = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetCore(this.m_featureName, "Open with Core");

				hdtFeatureController1.SetNodeCore(tNode, tCore);
				// Setup runs only when the controller's resulting selection differs from the
				// stored node or core.
				if (tNode != hdtFeatureController1.GetSelectedNode() || tCore != hdtFeatureController1.GetSelectedCore())
				{
					NodeCoreChangeSetup();
				}
			}
			m_instrBreakpointColor
				= LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetColor(this.m_featureName, "Instruction Breakpoint, Exceptions");
			// Color.Empty means no stored value; for example, an unset "Data Breakpoints" colour
			// becomes LightBlue.
			if (m_instrBreakpointColor == System.Drawing.Color.Empty)
				m_instrBreakpointColor = System.Drawing.Color.Yellow;
			m_INTR_INT3Color
				= LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetColor(this.m_featureName, "INTR, NMI, INT, INTO, BOUND, or INT3");
			if (m_INTR_INT3Color == System.Drawing.Color.Empty)
				m_INTR_INT3Color = System.Drawing.Color.LightGreen;
			m_sysInterruptColor
				= LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetColor(this.m_featureName, "System Management Interrupt");
			if (m_sysInterruptColor == System.Drawing.Color.Empty)
				m_sysInterruptColor = System.Drawing.Color.Pink;
			m_dataBreakpointColor
				= LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetColor(this.m_featureName, "Data Breakpoints");
			if (m_dataBreakpointColor == System.Drawing.Color.Empty)
				m_dataBreakpointColor = System.Drawing.Color.LightBlue;
			m_startAnotherTraceColor
				= LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetColor(this.m_featureName, "Start Another Trace Process");
			if (m_startAnotherTraceColor == System.Drawing.Color.Empty)
				m_startAnotherTraceColor = System.Drawing.Color.Orange;
			m_condBranchTakenColor
				= LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetColor(this.m_featureName, "Conditional Branch Taken");
			if (m_condBranchTakenColor == System.Drawing.Color.Empty)
				m_condBranchTakenColor = System.Drawing.Color.BurlyWood;
			// Stored in the field and written into the legend checkbox, where SetupGridBuf reads
			// it back.
			m_condBranchTakenColorEnable
				= LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetBool
					(this.m_featureName, "Enable Conditional Branch Taken Color");
			UpdateColorsOnGUI();
		}

		/// <summary>
		/// Row numbers 1 to 6 match GRID_COLORS_ROW; the checkbox cell holds "1" or "0" as its
		/// text.
		/// </summary>
		private void UpdateColorsOnGUI()
		{
			gridColors[1, 1].BackColor = m_instrBreakpointColor;
			gridColors[2, 1].BackColor = m_INTR_INT3Color;
			gridColors[3, 1].BackColor = m_sysInterruptColor;
			gridColors[4, 1].BackColor = m_dataBreakpointColor;
			gridColors[5, 1].BackColor = m_startAnotherTraceColor;
			gridColors[6, 1].BackColor = m_condBranchTakenColor;
			// SetupGridBuf compares this text with "1", so the two must keep the same encoding.
			gridColors[6, 2].Text = m_condBranchTakenColorEnable ? "1" : "0";
		}

		/// <summary>
		/// Sets the grid to numRows by numCols and re-attaches the buffer delegate, so rows are
		/// fetched again in blocks of 50.
		/// </summary>
		protected void RefreshGrid(int numRows, int numCols)
		{
			gridCodeFlow.RowCount = numRows;
			gridCodeFlow.ColCount = numCols;
			gridCodeFlow.SetBufferSize(50, gridBufDelegate); // SetBuffer forces entire grid data resynch.
			this.gridCodeFlow.Refresh();
		}

		// Called from this class
		protected void SetupGridBuf(LANLETRA.HDT.HDTLib.GridDataBuffer gridData)
		{
			Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyle;
			// Colours are reloaded from the property page on every fill, so a changed property
			// shows on the next repaint.
			GetProperties(false);
			for (int i = gridData.TopRow + 1; (i <= gridData.BottomRow) && (i <= this.gridCodeFlow.RowCount); i++)
			{
				// Filled by the controller with the entry's stop or branching reason or its entry
				// type; int.MaxValue is kept when the controller sets nothing, and it matches no
				// colour case.
				int entryType = int.MaxValue;
				bool bIsInstruction = false;
				bool bIsConditionalBranchTaken = false;
				m_controller.GetEntryInfoAtRow(i, ref bIsInstruction,
					ref bIsConditionalBranchTaken, ref entryType);
				// Builds a fresh style for every cell, so no colour or mask leaks from the
				// previous cell.
				for (int j = 1; j <= gridData.Buffer.GetLength(1); j++)
				{
					gridStyle = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
					if (bIsInstruction)
					{
						m_condBranchTakenColorEnable = gridColors[6, 2].Text == "1";
						// The first matching case wins: new trace start, then breakpoint,
						// exception, pending interrupt, data breakpoint, and last a taken
						// conditional branch, coloured only when the flag is on. An instruction
						// matching none keeps the default background.
						if (m_controller.IsNewTraceStart(i))
						{
							gridStyle.BackColor = m_startAnotherTraceColor;
						}
						else if ((int)TraceInfoHeader.TRACE_STOP_BRANCHING_REASON.Breakpoint == entryType)
						{
							gridStyle.BackColor = m_instrBreakpointColor;
						}
						else if ((int)TraceInfoHeader.TRACE_STOP_BRANCHING_REASON.Exception == entryType)
						{
							gridStyle.BackColor = m_INTR_INT3Color;
						}
						else if ((int)TraceInfoHeader.TRACE_STOP_BRANCHING_REASON.InterruptPending == entryType)
						{
							gridStyle.BackColor = m_sysInterruptColor;
						}
						else if ((int)TraceInfoHeader.TRACE_STOP_BRANCHING_REASON.DataBreakpoint == entryType)
						{
							gridStyle.BackColor = m_dataBreakpointColor;
						}
						else if ((int)EntryType.ConditionalBranch == entryType)
						{
							if (m_condBranchTakenColorEnable)
							{
								if (bIsConditionalBranchTaken)
								{
									gridStyle.BackColor = m_condBranchTakenColor;
								}
							}
						}
					}
					else
					{
						// Rows that are not instructions get the inactive-border system colour in
						// every column.
						gridStyle.BackColor = System.Drawing.SystemColors.InactiveBorder;
					}
					gridStyle.Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom);
					gridStyle.Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Custom);

					// The address is masked as a 4-digit group, a colon, then 16 digits.
					if ((int)GRID_CODEFLOW_COL.ADDR == j)
					{
						LANLETRA.HDT.HDTLib.HDTGridControl.SetCellProperties(gridStyle, null);
						gridStyle.MaskEdit.Mask = "HHHH:HHHHHHHHHHHHHHHH";
						gridStyle.CellValue = m_controller.GetAddrStr(i);
					}
					else if ((int)GRID_CODEFLOW_COL.OPCODE == j)
					{
						LANLETRA.HDT.HDTLib.HDTGridControl.SetCellProperties(gridStyle, null);
						gridStyle.MaskEdit.Mask = m_controller.GetOpcodeMask(i);
						string tStr = "";
						tStr = m_controller.GetHexDataStr(i);
						// When the selected node has a slave and the controller has an XOR value
						// for this row, the cell gets the difference colour. The XOR value goes
						// into Tag, where View Bitmap reads it.
						if (m_controller.hasSlave(m_node) && m_controller.GetXorValue(i) != null)
						{
							gridStyle.BackColor = LANLETRA.HDT.HDTLib.HDTColor.DifferenceColor;
							gridStyle.Tag = m_controller.GetXorValue(i);
						}
						gridStyle.CellValue = LANLETRA.HDT.HDTLib.HDTMaskEdit.MaskData(tStr, gridStyle.MaskEdit.Mask);
					}
					else if ((int)GRID_CODEFLOW_COL.MNEMONIC == j)
					{
						LANLETRA.HDT.HDTLib.HDTGridControl.SetCellProperties(gridStyle, null);
						string tStr = "";
						tStr = m_controller.GetMnemonicOpStr(i);
						gridStyle.CellValue = tStr;
					}
					else if ((int)GRID_CODEFLOW_COL.CODE == j)
					{
						LANLETRA.HDT.HDTLib.HDTGridControl.SetCellProperties(gridStyle, null);
						string tStr = "";
						tStr = m_controller.GetMnemonicCodeStr(i);
						gridStyle.CellValue = tStr;
					}
					else if ((int)GRID_CODEFLOW_COL.CODE_SIZE == j)
					{
						gridStyle.CellType = "Static";
						string tStr = "";
						tStr = m_controller.GetCodeSize(i).ToString();
						gridStyle.CellValue = tStr;

					}
					else if ((int)GRID_CODEFLOW_COL.BTHB_OFFSET == j)
					{
						// The offset cell stays empty for rows where the controller says no offset
						// is shown.
						if (m_controller.DisplayEntryOffset(i))
						{
							LANLETRA.HDT.HDTLib.HDTGridControl.SetCellProperties(gridStyle, null);
							gridStyle.CellValue = m_controller.GetEntryOffsetStr(i);
						}
					}
					else if ((int)GRID_CODEFLOW_COL.LOOP_COUNT == j)//Loop Count
					{
						// Only counts above zero are shown, so a row without a loop has an empty
						// cell.
						int loopCount = m_controller.LoopCount(i);
						if (loopCount > 0)
						{
							LANLETRA.HDT.HDTLib.HDTGridControl.SetCellProperties(gridStyle, null);
							gridStyle.CellValue = loopCount.ToString();
						}
					}
					gridStyle.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
					gridStyle.ReadOnly = true;
					// Every cell is read-only and left-aligned, whatever its column.
					gridData.Buffer[i - (gridData.TopRow + 1), j - 1] = gridStyle;
				}
			}
		}

		/// <summary>
		/// Target of gridBufDelegate; the grid calls it with each row block it needs.
		/// </summary>
		public void GetGridBuf(LANLETRA.HDT.HDTLib.GridDataBuffer gridData)
		{
			SetupGridBuf(gridData);
		}
		#endregion
		#region 定义事件
		/// <summary>
		/// Called by the progress controller for each step. A false return from the controller ends
		/// the work with an error box. Otherwise the work is done once at most one unit remains,
		/// and a finished run with no instructions gets a warning. On completion or cancel the
		/// controller's mode is reset and the grid resized to its instruction count.
		/// </summary>
		private void AnalyzeTraceEntry(LANLETRA.HDT.HDTLib.SmartProgressBar.ProgressEventArgs e)
		{
			if (!m_controller.AnalyzeTraceEntry(e.OverallCompletedWork))
			{
				System.Windows.Forms.MessageBox.Show(
					"Analyzing process stopped in the middle because of invalid instruction" +
					"\nor code flow path breaking.",
					"BTHB Code Flow Error");
				e.WorkIsDone = true;
			}
			else
			{
				// With 10 entries, RemainingWork of 2 keeps going, and the call that sees 1 marks
				// the run done.
				e.WorkIsDone = (e.RemainingWork > 1) ? false : true;
				if ((e.WorkIsDone) && (m_controller.NumInstructions < 1))
				{
					System.Windows.Forms.MessageBox.Show(
						"Cannot analyze because all trace entries are bit map entries.",
						"BTHB Code Flow Warning");
				}
			}
			#region 当全部转换完成后，执行相应的动作。
			// Runs on both completion and cancel, so a cancelled run still shows the instructions
			// produced so far.
			if ((e.WorkIsDone) || (e.WorkIsCancelled))
			{
				m_controller.ResetOpMode();
				RefreshGrid(
					m_controller.NumInstructions,
					(int)GRID_CODEFLOW_COL.NUM_COLS);
			}
			#endregion
		}

		/// <summary>
		/// Only raises the controller's flag; stopping is left to the controller's own per-entry
		/// work.
		/// </summary>
		private void CancelAnalyze(LANLETRA.HDT.HDTLib.SmartProgressBar.ProgressEventArgs e)
		{
			m_controller.CancelAnalyze = true;
		}

		/// <summary>
		/// Starts the progress dialog that repeatedly calls AnalyzeTraceEntry. The total work is
		/// the number of trace entries. A null list returns without starting.
		/// </summary>
		private void RunCodeFlow(
			System.Collections.ArrayList entryList,
			System.Collections.ArrayList regLoadIndexList,
			ulong CR3Val,
			ulong GDTRVal,
			ulong LDTRVal)
		{
			if (entryList == null)
			{
				return;
			}
			m_controller.CancelAnalyze = false;
			// The flag is cleared first so a cancel from an earlier run does not stop this one.
			LANLETRA.HDT.HDTLib.SmartProgressBar.SmartProgressController progress
				= new LANLETRA.HDT.HDTLib.SmartProgressBar.SmartProgressController(
					entryList.Count, 1,
					new LANLETRA.HDT.HDTLib.SmartProgressBar.WorkDelegate(AnalyzeTraceEntry),
					new LANLETRA.HDT.HDTLib.SmartProgressBar.CancelDelegate(CancelAnalyze));
			progress.ProgressTitle = "Generating code flow instructions";
			progress.StartProgress();
		}

		/// <summary>
		/// Order matters: typed register values are recorded and colours reloaded first, then the
		/// register texts are parsed as hex. Empty text gives 0, for example "1A000" gives 0x1A000
		/// = 106496. Next the trace entries are built, the controller is prepared, and the analysis
		/// starts.
		/// </summary>
		private void hdtFeatureController1_ReadClick(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e)
		{
			ulong tCR3Val = 0;
			ulong tGDTRVal = 0;
			ulong tLDTRVal = 0;

			// Kept for the hasSlave check made while opcode cells are built.
			m_node = e.currentNode; // for Core select

			// Must run before the values are read so that DIRTY "User" entries are marked
			// refreshed and remembered as choices.
			AddRegValueToComboBox();
			GetProperties(false);
			if (gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.VALUE].Text != "")
			{
				tCR3Val = System.Convert.ToUInt64(gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.VALUE].Text, 16);
			}
			if (gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.VALUE].Text != "")
			{
				tGDTRVal = System.Convert.ToUInt64(gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.VALUE].Text, 16);
			}
			if (gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.VALUE].Text != "")
			{
				tLDTRVal = System.Convert.ToUInt64(gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.VALUE].Text, 16);
			}

			System.Collections.ArrayList tRegLoadIndexList = new System.Collections.ArrayList();
			// The address control builds the entry list and fills tRegLoadIndexList through the
			// ref argument.
			System.Collections.ArrayList tEntryList
				= BTHBAddressControl.CreateTraceEntries(ref tRegLoadIndexList);

			// Generate debug messages if invalid input!!!
			if (tEntryList.Count < 1)
			{
				// An empty list means the address input could not be used; the control's own error
				// message is shown and nothing is analysed.
				System.Windows.Forms.MessageBox.Show(BTHBAddressControl.ErrorMsg);
				return;
			}

			// Writes the addresses derived from the entries back into the control's fields before
			// the analysis.
			BTHBAddressControl.UpdateAddressFields(tEntryList);

			// The controller gets the entries and register values before the progress loop starts
			// calling AnalyzeTraceEntry.
			m_controller.PreAnalyzeSetup(tEntryList, tRegLoadIndexList, tCR3Val, tGDTRVal, tLDTRVal);
			this.RunCodeFlow(tEntryList, tRegLoadIndexList, tCR3Val, tGDTRVal, tLDTRVal);
		}

		/// <summary>
		/// In the type column, "Target" reads the hardware value, and a remembered value other than
		/// "User" is copied into the value cell, after which the combo is set back to "User". In
		/// the value column, a DIRTY edit switches the row's type to "User", so typing a value is
		/// treated as choosing it by hand.
		/// </summary>
		private void gridRegisters_CurrentCellChanged(object sender, System.EventArgs e)
		{
			if (gridRegisters.CurrentCell.ColIndex == (int)GRID_REGS_COL.TYPE)
			{
				string tComboText = LANLETRA.HDT.HDTLib.FormUtilities.GetComboBoxText(sender);
				if (tComboText == "Target")
					(gridRegisters[gridRegisters.CurrentCell.RowIndex, (int)GRID_REGS_COL.VALUE].Tag as LANLETRA.HDT.HDTLib.HDTGridTextBoxObject).ReadTarget();
				else if (tComboText != "User")
				{
					string val = LANLETRA.HDT.HDTLib.FormUtilities.GetComboBoxText(sender);
					gridRegisters[gridRegisters.CurrentCell.RowIndex, (int)GRID_REGS_COL.VALUE].Text = val;
					LANLETRA.HDT.HDTLib.FormUtilities.SetComboBoxText(sender, "User");
				}
			}
			else if (gridRegisters.CurrentCell.ColIndex == (int)GRID_REGS_COL.VALUE)
			{
				if (((LANLETRA.HDT.HDTLib.HDTGridObject)
					(gridRegisters[gridRegisters.CurrentCell.RowIndex, (int)GRID_REGS_COL.VALUE].Tag
					 	as LANLETRA.HDT.HDTLib.HDTGridTextBoxObject)).DataState == LANLETRA.HDT.Functions.VALUE_STATUS.DIRTY)
				{
					gridRegisters[gridRegisters.CurrentCell.RowIndex, (int)GRID_REGS_COL.TYPE].Text = "User";
				}
			}
		}

		/// <summary>
		/// The address control, register value cells and controller all follow the selected node
		/// and core; every selection change passes through here.
		/// </summary>
		private void NodeCoreChangeSetup()
		{
			BTHBAddressControl.SetCore(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
			SetupRegGridValueField(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
			m_controller.SetCore(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
		}

		private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e)
		{
			NodeCoreChangeSetup();
		}

		private void BTHBCodeFlowForm_RegGridOnDataChanged(LANLETRA.HDT.HDTLib.HDTGridObject gridObject, System.EventArgs e)
		{
		}
		/// <summary>
		/// The getter snapshots four colours and the controller's data for saving. The setter
		/// ignores anything that is not a BTHBCFFormData; otherwise it restores the same fields and
		/// resizes the grid to the restored instruction count. The trace-start and
		/// conditional-branch colours are not part of this data.
		/// </summary>
		public LANLETRA.HDT.HDTLib.FormDataObject FormData
		{
			get
			{
				BTHBCFFormData tFormdata = new BTHBCFFormData(this);
				tFormdata.m_instrBreakpointColor = this.m_instrBreakpointColor;
				tFormdata.m_INTR_INT3Color = this.m_INTR_INT3Color;
				tFormdata.m_sysInterruptColor = this.m_sysInterruptColor;
				tFormdata.m_dataBreakpointColor = this.m_dataBreakpointColor;
				// The "as" cast leaves null if the controller's data is of another type.
				tFormdata.m_controllerData = m_controller.ControllerData as BTHBCFControllerData;
				return tFormdata;
			}
			set
			{
				if (value is BTHBCFFormData)
				{
					BTHBCFFormData tFormData = value as BTHBCFFormData;
					m_controller.ControllerData = tFormData.m_controllerData;
					m_instrBreakpointColor = tFormData.m_instrBreakpointColor;
					m_INTR_INT3Color = tFormData.m_INTR_INT3Color;
					m_sysInterruptColor = tFormData.m_sysInterruptColor;
					m_dataBreakpointColor = tFormData.m_dataBreakpointColor;
					// Resizing re-attaches the buffer delegate, so the grid is refilled from the
					// restored controller data.
					RefreshGrid(m_controller.NumInstructions, (int)GRID_CODEFLOW_COL.NUM_COLS);
				}
			}
		}
		public LANLETRA.HDT.HDTLib.HDTFeatureController HDTFeatureController
		{
			get
			{
				return hdtFeatureController1;
			}
		}

		/// <summary>
		/// Raised for any core's GDTR write. Only the selected node and core's object is reloaded,
		/// and only while the row is in "Target" mode.
		/// </summary>
		private void gdtr_OnRegisterWrite(LANLETRA.HDT.Functions.Registers.Register sender, LANLETRA.HDT.Functions.Registers.RegisterArgs e)
		{
			if (gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.TYPE].Text == "Target")
				m_regGridObjects[hdtFeatureController1.GetSelectedNode()]
					[hdtFeatureController1.GetSelectedCore()]
					[(int)REG_INDEX.GDTR].ReloadData();
		}

		/// <summary>
		/// Same rule as the GDTR handler, applied to the LDTR row.
		/// </summary>
		private void ldtr_OnRegisterWrite(LANLETRA.HDT.Functions.Registers.Register sender, LANLETRA.HDT.Functions.Registers.RegisterArgs e)
		{
			if (gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.TYPE].Text == "Target")
				m_regGridObjects[hdtFeatureController1.GetSelectedNode()]
					[hdtFeatureController1.GetSelectedCore()]
					[(int)REG_INDEX.LDTR].ReloadData();
		}

		/// <summary>
		/// Same rule as the GDTR handler, applied to the CR3 row.
		/// </summary>
		private void cr3_OnRegisterWrite(LANLETRA.HDT.Functions.Registers.Register sender, LANLETRA.HDT.Functions.Registers.RegisterArgs e)
		{
			if (gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.TYPE].Text == "Target")
				m_regGridObjects[hdtFeatureController1.GetSelectedNode()]
					[hdtFeatureController1.GetSelectedCore()]
					[(int)REG_INDEX.CR3].ReloadData();
		}

		/// <summary>
		/// When the debug-ready signal is raised on all targets, each "Target" register row is
		/// re-read for the selected node and core, and the value column is fitted to the new text.
		/// </summary>
		private void JTagOperation_OnDBReadyAssertedAll(LANLETRA.HDT.Functions.JTAG.DBReadyState state)
		{
			if (gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.TYPE].Text == "Target")
				m_regGridObjects[hdtFeatureController1.GetSelectedNode()]
					[hdtFeatureController1.GetSelectedCore()]
					[(int)REG_INDEX.GDTR].ReadTarget();
			if (gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.TYPE].Text == "Target")
				m_regGridObjects[hdtFeatureController1.GetSelectedNode()]
					[hdtFeatureController1.GetSelectedCore()]
					[(int)REG_INDEX.LDTR].ReadTarget();
			if (gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.TYPE].Text == "Target")
				m_regGridObjects[hdtFeatureController1.GetSelectedNode()]
					[hdtFeatureController1.GetSelectedCore()]
					[(int)REG_INDEX.CR3].ReadTarget();
			gridRegisters.ColWidths.ResizeToFit(
				Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cols(
					(int)GRID_REGS_COL.VALUE,
					(int)GRID_REGS_COL.VALUE) );
		}

		/// <summary>
		/// Grid resizing happens even when no file was loaded, which simply redraws the current
		/// data.
		/// </summary>
		private void menuItemLoad_Click(object sender, System.EventArgs e)
		{
			LoadFormData();
			RefreshGrid(this.m_controller.NumInstructions, (int)GRID_CODEFLOW_COL.NUM_COLS);
		}

		private void menuItemSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}

		/// <summary>
		/// Gives the form's mnemonic keys first claim on a character before normal dialog handling.
		/// </summary>
		protected override System.Boolean ProcessDialogChar(char charCode)
		{
			if (ProcessMnemonic(charCode))
				return true;
			return base.ProcessDialogChar(charCode);
		}
		#endregion
		#region Implementation of ISaveToText

		/// <summary>
		/// Saves the form data to a text file. 
		/// </summary>
		/// <param name="streamWriter">  text file writer </param>
		public void SaveToText(System.IO.StreamWriter streamWriter)
		{
			// Writes a header with the feature name, node, core, start and stop addresses and
			// register texts, then one line per grid row. Addresses use at least eight uppercase
			// hex digits, for example 0x1F becomes "0000001F"; each cell's text is followed by two
			// spaces.
			streamWriter.WriteLine();
			streamWriter.WriteLine(m_featureName);
			streamWriter.WriteLine();
			streamWriter.WriteLine("Node: " + hdtFeatureController1.GetSelectedNode() + ", Core: " + hdtFeatureController1.GetSelectedCore() + System.Environment.NewLine);
			streamWriter.WriteLine("Start Address: " + string.Format("{0:X8}", BTHBAddressControl.StartAddress));
			streamWriter.WriteLine("Stop Address: " + string.Format("{0:X8}", BTHBAddressControl.StopAddress) + System.Environment.NewLine);
			streamWriter.WriteLine("GDTR: " + gridRegisters[(int)GRID_REGS_ROW.GDTR, (int)GRID_REGS_COL.VALUE].Text);
			streamWriter.WriteLine("LDTR: " + gridRegisters[(int)GRID_REGS_ROW.LDTR, (int)GRID_REGS_COL.VALUE].Text);
			streamWriter.WriteLine("CR3: " + gridRegisters[(int)GRID_REGS_ROW.CR3, (int)GRID_REGS_COL.VALUE].Text + System.Environment.NewLine);
			// Reads the cell texts through the grid indexer, so the text comes from the cell
			// styles the grid returns for each row.
			for (int i = 1; i <= gridCodeFlow.RowCount; i++)
			{
				string line = "";
				for (int j = 1; j <= gridCodeFlow.ColCount; j++)
				{
					line += gridCodeFlow[i, j].Text + "  ";
				}
				streamWriter.WriteLine(line);
			}
		}

		/// <summary>
		/// Saves the form data to a text file as per user input. 
		/// </summary>
		public void SaveFormAs()
		{
			// Filter 1 writes a binary .bcf file of FormData; filter 2 writes the text listing.
			// Any exception during the write is shown in a message box.
			System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog();
			saveFileDlg.Filter = "BTHB Code Flow file (*.bcf)|*.bcf|Text File (*.txt)|*.txt";
			if (saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				System.IO.StreamWriter streamWriter = null;
				try
				{
					// FileMode.Create truncates an existing file, so the seek to the end leaves
					// the position at 0.
					System.IO.FileStream fileStream = new System.IO.FileStream(saveFileDlg.FileName, System.IO.FileMode.Create);
					streamWriter = new System.IO.StreamWriter(fileStream);
					streamWriter.BaseStream.Seek(0, System.IO.SeekOrigin.End);
					// The binary form goes straight to the FileStream, while the text form goes
					// through the StreamWriter; both end in the flush and close below.
					if (saveFileDlg.FilterIndex == 1)
					{
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
						serializer.Serialize(fileStream, FormData);
					}
					else if (saveFileDlg.FilterIndex == 2)
					{
						this.SaveToText(streamWriter);
					}
					//谨记，用完之后还是要关闭的。
					streamWriter.Flush();
					// Closing the FileStream also releases the file for the StreamWriter wrapped
					// around it.
					fileStream.Close();
				}
				catch (System.Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.Message, "Save Error");
				}
			}
		}

		/// <summary>
		/// Lets the caller know whether saving is allowed.
		/// </summary>
		/// <returns>true - allow Save; false - don't allow Save</returns>
		public System.Boolean SaveEnabled()
		{
			return true;
		}

		/// <summary>
		/// Lets the caller know whether saving as is allowed.
		/// </summary>
		/// <returns>true - allow Save As; false - don't allow Save As</returns>
		public System.Boolean SaveAsEnabled()
		{
			return true;
		}

		#endregion
		#region Implementation of IHDTSaveable

		/// <summary>
		/// Saves the form data to a file.
		/// </summary>
		public void SaveForm()
		{
			// Same dialog and formats as Save As.
			this.SaveFormAs();
		}

		/// <summary>
		/// Loads the form data from a saved file.
		/// </summary>
		public void LoadFormData()
		{
			// Asks for a file with the .bcf and all-files filters. A cancelled dialog, which gives
			// an empty name, returns at once. Only filter 1 is loaded: the file is read back as
			// BTHBCFFormData and handed to the FormData setter. Only IOException is caught and
			// shown.
			string tFileName;
			int tFilterIndex = -1;
			string tFilters = "BTHB Code Flow file (*.bcf)|*.bcf|All Files(*.*)|*.*";//Preset filter for HDT

			try
			{
				tFileName = LANLETRA.HDT.HDTLib.FormUtilities.LoadOpenFileDlg(
					tFilters, "", ref tFilterIndex);
				if (tFileName.Length < 1)
					return;

				// 1 = form data file; other filters are not loaded
				if (tFilterIndex == 1)
					this.FormData = LANLETRA.HDT.HDTLib.FormUtilities.LoadFormData(tFileName) as BTHBCFFormData;
			}
			catch (System.IO.IOException e)
			{
				System.Windows.Forms.MessageBox.Show(e.Message, "BTHB Code Flow: Load Error");
			}
		}

		/// <summary>
		/// The title is "BTHB Debuggers" joined directly to the feature controller's description.
		/// </summary>
		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			return LANLETRA.HDT.HDTLib.FormUtilities.GetPrintDocument(gridCodeFlow, "BTHB Debuggers" + this.HDTFeatureController.Description);
		}

		#endregion
		#region Form Data
		#region Define Form Data

		/// <summary>
		/// Serialised with the ISerializable pattern: GetObjectData and the deserialisation
		/// constructor must use the same five key names, and changing one breaks reading older .bcf
		/// files.
		/// </summary>
		[System.Serializable()]
		public class BTHBCFFormData : LANLETRA.HDT.HDTLib.FormDataObject
		{
			public System.Drawing.Color m_instrBreakpointColor;
			public System.Drawing.Color m_INTR_INT3Color;
			public System.Drawing.Color m_sysInterruptColor;
			public System.Drawing.Color m_dataBreakpointColor;
			public BTHBCFControllerData m_controllerData = null;

			/// <summary>
			/// f must be a BTHBCodeFlowForm, because its feature name is read through the cast; the
			/// form's Name goes to the base as well.
			/// </summary>
			public BTHBCFFormData(System.Windows.Forms.Form f)
				: base((f as BTHBCodeFlowForm).m_featureName, f.Name)
			{ }

			// Deserialization constructor.
			public BTHBCFFormData(System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
				// Each field is read back under the key written by GetObjectData; the controller
				// data may be null.
				m_instrBreakpointColor = (System.Drawing.Color)info.GetValue("m_instrBreakpointColor",
					typeof(System.Drawing.Color));
				m_INTR_INT3Color = (System.Drawing.Color)info.GetValue("m_INTR_INT3Color",
					typeof(System.Drawing.Color));
				m_sysInterruptColor = (System.Drawing.Color)info.GetValue("m_sysInterruptColor",
					typeof(System.Drawing.Color));
				m_dataBreakpointColor = (System.Drawing.Color)info.GetValue("m_dataBreakpointColor",
					typeof(System.Drawing.Color));
				m_controllerData = info.GetValue("m_controllerData",
					typeof(BTHBCFControllerData)) as BTHBCFControllerData;
			}

			/// <summary>
			/// The base data is written first, then the four colours and the controller data.
			/// </summary>
			public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			{
				base.GetObjectData(info, context);

				info.AddValue("m_instrBreakpointColor", m_instrBreakpointColor);
				info.AddValue("m_INTR_INT3Color", m_INTR_INT3Color);
				info.AddValue("m_sysInterruptColor", m_sysInterruptColor);
				info.AddValue("m_dataBreakpointColor", m_dataBreakpointColor);
				info.AddValue("m_controllerData", m_controllerData);
			}
		}
		#endregion
		#endregion
		#region Context Menu
		/// <summary>
		/// Shows the controller's page information for the activated code-flow row.
		/// </summary>
		private void gridCodeFlow_CurrentCellActivated(object sender, System.EventArgs e)
		{
			labelAddrPageInfo.Text
				= m_controller.GetAddrPageInfo(gridCodeFlow.CurrentCell.RowIndex);
		}

		/// <summary>
		/// Shows the current code-flow cell's bytes as a bitmap. If the cell carries an XOR value
		/// in Tag, a difference bitmap is shown instead. Otherwise the spaced hex text has its
		/// spaces removed and its byte pairs reversed before display.
		/// </summary>
		private void menuItemViewBitmap_Click(object sender, System.EventArgs e)
		{
			Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyle =
				gridCodeFlow[gridCodeFlow.CurrentCell.RowIndex, gridCodeFlow.CurrentCell.ColIndex];

			string hexStr = gridStyle.CellValue.ToString();
			hexStr = hexStr.Replace(" ", "");
			if (gridStyle.Tag != null) // difList
			{
				string difStr = gridStyle.Tag.ToString();
				LANLETRA.HDT.HDTLib.HDTDiffBitmapForm.ShowDiffBitmap(ref hexStr, difStr);
				return; // View difference bitmap
			}
			//hex str
			string tempStr = "";
			// Each two-character byte is put in front of the previous ones, so "A1B2C3" becomes
			// "C3B2A1".
			for (int i = 0; i < hexStr.Length; i += 2)
			{
				tempStr = hexStr.Substring(i, 2) + tempStr;
			}
			LANLETRA.HDT.HDTLib.HDTBitmapForm.ShowBitmap(ref tempStr);
		}

		/// <summary>
		/// The menu is shared by every control, but View Bitmap is enabled only when the code-flow
		/// grid's current cell is in the opcode column.
		/// </summary>
		private void contextMenu1_Popup(object sender, System.EventArgs e)
		{
			if (gridCodeFlow.CurrentCell.ColIndex == (int)GRID_CODEFLOW_COL.OPCODE) // "Bitmap"
			{
				menuItemViewBitmap.Enabled = true;
			}
			else
			{
				menuItemViewBitmap.Enabled = false;
			}
		}

		/// <summary>
		/// Any property change reloads the colours and flag and repaints the legend; the code-flow
		/// rows pick up the change on their next fill.
		/// </summary>
		private void PropertyPage_OnPropertyChanged(LANLETRA.HDT.Functions.HDTProperties.PropertyPageArgs e)
		{
			GetProperties(false);
		}

		/// <summary>
		/// Removes every handler the constructor and InitRegGridObjects added, looking registers up
		/// by the same IDs, so static and register events no longer reach this closed form.
		/// </summary>
		private void BTHBCodeFlowForm_Closed(object sender, System.EventArgs e)
		{
			this.m_controller.AppDoEvents -= new DoEventsHandler(m_controller_AppDoEvents);
			LANLETRA.HDT.Functions.JTAG.JTagOperation.OnDBReadyAssertedAll -= new LANLETRA.HDT.Functions.JTAG.JTagOperation.JTagOperationDelegate(JTagOperation_OnDBReadyAssertedAll);
			LANLETRA.HDT.Functions.HDTProperties.PropertyPage.OnPropertyChanged -= new LANLETRA.HDT.Functions.HDTProperties.PropertyPage.PropertyChangedDelegate(PropertyPage_OnPropertyChanged);
			LANLETRA.HDT.Functions.PCB.Platform thePlatform = LANLETRA.HDT.Functions.PCB.Platform.Current;
			foreach (LANLETRA.HDT.Functions.PCB.Node nodePCB in thePlatform.NodeList)
			{
				foreach (LANLETRA.HDT.Functions.PCB.Core corePCB in nodePCB.Cores)
				{
					LANLETRA.HDT.Functions.Registers.Register gdtr = corePCB.RegisterArray.RegByID("200000000AA");
					LANLETRA.HDT.Functions.Registers.Register ldtr = corePCB.RegisterArray.RegByID("200000000AB");
					LANLETRA.HDT.Functions.Registers.Register cr3 = corePCB.RegisterArray.RegByID("2000000010A");
					gdtr.OnRegisterWrite -= new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(gdtr_OnRegisterWrite);
					ldtr.OnRegisterWrite -= new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(ldtr_OnRegisterWrite);
					cr3.OnRegisterWrite -= new LANLETRA.HDT.Functions.Registers.Register.RegisterWriteDelegate(cr3_OnRegisterWrite);
				}
			}
		}

		/// <summary>
		/// Lets the controller keep the UI responsive during long work by pumping pending window
		/// messages.
		/// </summary>
		private void m_controller_AppDoEvents()
		{
			System.Windows.Forms.Application.DoEvents();
		}
		#endregion
	}
}
