/*
 * Shows disassembled instructions for one node and core of a target in a Syncfusion grid, with
 * icons for breakpoints and the current CS:rIP. MemAddrInput supplies the address range, and
 * DisassemblyGUIController reads and disassembles it. The grid is then filled in one of two ways:
 * in virtual mode the grid pulls 50-row blocks through GetGridBuf, and otherwise PopulateRow
 * writes cells directly. Each row stores its instruction's linear address in the Tag of the
 * breakpoint column. The context menu, the breakpoint handlers and the CS:rIP highlighting all
 * read that address back. Init must run before anything else, because it creates the controller
 * link, the menu delegates and the code size list. The auto-track cells decide whether a refresh
 * re-centres on CS:rIP or on the last branch, and choosing the last branch also forces the LBR
 * debug-control bit on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib.Memory;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.Functions.JTAG;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib.Disassembly
{
	/// <summary>
	/// User control that owns its controller: Dispose disposes the controller it was given in Init.
	/// Grid column 0 and, in virtual mode, row 0 act as headers.
	/// </summary>
	public class DisassemblyGUIControl : UserControl
	{
		#region Constructors, Destructors
		/// <summary>
		/// Hides the symbol panel until ShowSymbolsPanel(true) is called. The control is not usable
		/// until one of the Init overloads has run.
		/// </summary>
		public DisassemblyGUIControl()
		{
			InitializeComponent();
			paSymbolControls.Visible = false;
		}

		/// <summary>
		/// Initializes and configures this instances UI and internal data structures.
		/// </summary>
		/// <param name="controller">The controller that will control all information access and overall state of this control instance</param>
		/// <param name="node">The initial node to be used</param>
		/// <param name="core">The initial core to be used</param>
		/// <param name="virtualMode">virtual display</param>
		/// <param name="useCodeSizeCol">Set code size to 0 to indicate default value or use CodeSize column?</param>
		public void Init(DisassemblyGUIController controller, int node, int core, bool virtualMode, bool useCodeSizeCol, bool checkOpMode)
		{
			// Both flags must be set before the three-argument Init runs, because it reads
			// m_virtualMode to decide whether to create the buffer delegate.
			m_virtualMode = virtualMode;
			m_useCodeSizeCol = useCodeSizeCol;
			Init(controller, node, core);
			// In non-virtual mode, Init(controller, node, core) leaves the header row visible and
			// RowCount at 1. This step hides that header row and makes room for 50 directly
			// populated rows.
			if (!m_virtualMode)
			{
				GridMemData.Rows.Hidden[0] = true;
				GridMemData.RowCount = 50;
			}

			// Both handlers were already attached by the three-argument Init. Detaching them here
			// means any cell event raised while the auto-track checkbox is set does not reach
			// them. Reattaching afterwards leaves exactly one subscription of each.
			GridMemData.CurrentCellMoved -= new GridCurrentCellMovedEventHandler(this.GridMemData_CurrentCellMoved);
			GridAutoTrack.CurrentCellChanged -= new System.EventHandler(this.GridAutoTrack_CurrentCellChanged);
			AutoTrackEnabled = true;
			GridMemData.CurrentCellMoved += new GridCurrentCellMovedEventHandler(this.GridMemData_CurrentCellMoved);
			GridAutoTrack.CurrentCellChanged += new System.EventHandler(this.GridAutoTrack_CurrentCellChanged);

			// Passed straight to the controller, which decides how operating mode is checked when
			// reading.
			m_controller.CheckOpMode = checkOpMode;
		}
		/// <summary>
		/// Initializes and configures this instances UI and internal data structures (not virtualized grid).
		/// </summary>
		/// <param name="controller">The controller that will control all information access and overall state of this control instance</param>
		/// <param name="node">The initial node to be used</param>
		/// <param name="core">The initial core to be used</param>
		public void Init(DisassemblyGUIController controller, int node, int core)
		{
			// Order matters: m_controller, the node and the core must be set before
			// MemAddrInput.Init asks the controller for the core.
			m_controller = controller;
			m_currentNode = node;
			m_currentCore = core;

			GridMemData.ShowDisplaySize(false);
			GridMemData.Rows.Hidden[0] = false;
			// Column 0 is hidden, so the six data columns are 1 through 6, matching
			// VirtualGridCols.
			GridMemData.Cols.Hidden[0] = true;

			this.GridMemData.RowCount = 1;
			this.GridMemData.ColCount = 6;
			MemAddrInput.Init(m_controller.GetCore(m_currentNode, m_currentCore), false);
			// The eight breakpoint handlers are kept as fields so OnMenuPopup can detach all of
			// them and then attach only the ones that match the row under the cursor.
			this.m_InsertHwBpEvent = new System.EventHandler(this.menuItemInsertHwBp_Click);
			this.m_RemoveHwBpEvent = new System.EventHandler(this.menuItemRemoveHwBp_Click);
			this.m_EnableHwBpEvent = new System.EventHandler(this.menuItemEnableHwBp_Click);
			this.m_DisableHwBpEvent = new System.EventHandler(this.menuItemDisableHwBp_Click);
			this.m_InsertSwBpEvent = new System.EventHandler(this.menuItemInsertSwBp_Click);
			this.m_RemoveSwBpEvent = new System.EventHandler(this.menuItemRemoveSwBp_Click);
			this.m_EnableSwBpEvent = new System.EventHandler(this.menuItemEnableSwBp_Click);
			this.m_DisableSwBpEvent = new System.EventHandler(this.menuItemDisableSwBp_Click);

			// Header texts go into row 0. That row is only visible in virtual mode, because the
			// six-argument Init hides it otherwise.
			this.GridMemData[0, 1].Text = "BP";
			this.GridMemData[0, 2].Text = "Address";
			this.GridMemData[0, 3].Text = m_OpcodesColHeader;
			this.GridMemData[0, 4].Text = m_MnemonicColHeader;
			this.GridMemData[0, 5].Text = m_CodeColHeader;
			this.GridMemData[0, 6].Text = "Size";

			buMemOperandInfo.Visible = true;
			GridAutoTrack.Visible = true;
			GridAutoTrack.Rows.Hidden[0] = true;
			GridAutoTrack.Cols.Hidden[0] = true;
			// Cell [1,1] is the auto-track checkbox, read through AutoTrackEnabled as the text "0"
			// or not. Cell [1,2] is the tracking-mode combo, read through SelectedAutoTrack.
			GridAutoTrack[1, 1].CellType = "CheckBox";
			GridAutoTrack[1, 1].CheckBoxOptions.FlatLook = false;
			GridAutoTrack.ColWidths[1] = 20;

			GridAutoTrack[1, 2].CellType = "ComboBox";
			GridAutoTrack[1, 2].HorizontalAlignment = GridHorizontalAlignment.Left;
			GridAutoTrack.ColWidths[2] = 120;
			StringCollection autoTrackChoiceList = new StringCollection();
			autoTrackChoiceList.Add("Auto Track CS:rIP");
			autoTrackChoiceList.Add("Auto Track CS:LBR");
			GridAutoTrack[1, 2].ChoiceList = autoTrackChoiceList;
			GridAutoTrack[1, 2].Text = autoTrackChoiceList[0];
			// ExclusiveChoiceList limits the combo to the two entries. AutoRefresh and the LBR
			// handlers then only need to look for "rIP" or "LBR" in the text.
			GridAutoTrack[1, 2].ExclusiveChoiceList = true;

			// Only create a new context menu if the control doesn't have one.
			if (contextMenu1 == null)
			{
				this.InitContextMenu();
			}
			// This subscription is removed and re-added by the six-argument Init, so that overload
			// does not end up with two.
			this.GridAutoTrack.CurrentCellChanged += new System.EventHandler(this.GridAutoTrack_CurrentCellChanged);
			this.buMemOperandInfo.Click += new System.EventHandler(this.buMemOperandInfo_Click);
			//make sure cudesize is updated when cell is exited. The info not get updated if escape is pressed.
			GridMemData.CurrentCellCloseDropDown += new PopupClosedEventHandler(GridMemData_CurrentCellCloseDropDown);

			GridMemData.CurrentCellActivated += new EventHandler(GridMemData_CurrentCellActivated);
			GridMemData.CurrentCellMoved += new GridCurrentCellMovedEventHandler(GridMemData_CurrentCellMoved);

			// JTagOperation raises this event statically. Dispose must remove the handler, or the
			// static event would keep this control alive.
			JTagOperation.OnDebugCtlMSR_LBR1Changed += new JTagOperation.DebugCtlMSR_LBR1Delegate(JTagOperation_OnDebugCtlMSR_LBR1Changed);
			if (m_virtualMode)
			{
				// Only virtual mode gets a buffer delegate. RefreshVirtualGrid hands it to
				// SetBufferSize so the grid can request rows on demand.
				this.gridBufDelegate = new HDTGridControl.HDTGridBufferDelegate(GetGridBuf);
			}

			// The choices are the decimal strings "16", "32" and "64".
			// GridMemData_CurrentCellCloseDropDown parses the chosen one back with Convert.ToInt32
			// in base 10 and casts it to CODE_SIZE.
			this.m_codeSizes = new System.Collections.Specialized.StringCollection();
			this.m_codeSizes.Add(16.ToString());
			this.m_codeSizes.Add(32.ToString());
			this.m_codeSizes.Add(64.ToString());
		}
		/// <summary>
		/// Detaches the handlers attached in Init, including the static JTagOperation one, then
		/// disposes the controller this control owns.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				GridMemData.CurrentCellCloseDropDown -= new PopupClosedEventHandler(GridMemData_CurrentCellCloseDropDown);

				JTagOperation.OnDebugCtlMSR_LBR1Changed -= new JTagOperation.DebugCtlMSR_LBR1Delegate(JTagOperation_OnDebugCtlMSR_LBR1Changed);
				GridAutoTrack.CurrentCellChanged -= new System.EventHandler(this.GridAutoTrack_CurrentCellChanged);
				this.buMemOperandInfo.Click -= new System.EventHandler(this.buMemOperandInfo_Click);
				m_controller.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Handling data update
		
		/// <summary>
		/// Hides a column by giving it width 0 rather than removing it, so column indexes never
		/// shift. The address column gets 9 pixels per character plus 5: a 16-character address
		/// gives 16 * 9 + 5 = 149.
		/// </summary>
		public void SetColWidths()
		{
			GridMemData.ColWidths[1] = 22;
			GridMemData.ColWidths[2] = m_controller.GetAddrStringLength() * 9 + 5;
			if (m_displayOpcode)
			{
				GridMemData.ColWidths[3] = 200;
			}
			else
			{
				GridMemData.ColWidths[3] = 0;
			}
			GridMemData.ColWidths[4] = 70;
			GridMemData.ColWidths[5] = 250;
			if (m_useCodeSizeCol)
				GridMemData.ColWidths[6] = 40;
			else
				GridMemData.ColWidths[6] = 0;
		}

		/// <summary>
		/// Virtual-mode callback. gridData.TopRow is a zero-based instruction index, and buffer
		/// column j maps to grid column j + 1. Grid rows are one higher than instruction indexes
		/// because of the header row: with TopRow 20, buffer row 3 shows instruction 23 in grid row
		/// 24.
		/// </summary>
		protected void GetGridBuf(GridDataBuffer gridData)
		{
			ulong csBase = 0;
			ulong ripValue = 0;
			// The linear CS:rIP address is fetched once per buffer fill and compared with every
			// row's address below.
			ulong currentCSrIPAddress = m_controller.GetCSrIPAddress(ADDRESS_TYPE.LINEAR, true, out csBase, out ripValue);

			// The breakpoint addresses are collected once per fill, so each row only needs a
			// Contains check. The Enabled state is looked up only for addresses that have a
			// breakpoint.
			ArrayList hwbps = new ArrayList();
			foreach (HardwareBreakpoint bp in m_controller.core.Breakpoints.HWBreakpoints) hwbps.Add(bp.Value);
			ArrayList swbps = new ArrayList();
			foreach (SoftwareBreakpoint bp in m_controller.core.Breakpoints.SWBreakpoints) swbps.Add(bp.Value);

			// Stops at whichever is smaller, the buffer height or the instructions left after
			// TopRow, so rows past InstructionCount are never read.
			for (int i = 0; i < gridData.Buffer.GetLength(0) && i + gridData.TopRow < m_controller.InstructionCount; i++)
			{
				InstructionData instrNode = m_controller.InstrNode(i + gridData.TopRow);

				for (int j = 0; j < gridData.Buffer.GetLength(1); j++)
				{
					// Handle the rows that are not being used
					gridData.Buffer[i, j] = new GridStyleInfo();
				}

				int row = gridData.TopRow + i;
				// A symbol entry covers columns 1 to 6 of its grid row, so the symbol name written
				// into the first buffer cell spans the whole row.
				if (instrNode.IsSymbolEntry)
				{
					GridMemData.CoveredRanges.Add(GridRangeInfo.Cells(row + 1, 1, row + 1, 6));
					gridData.Buffer[i, 0].Text = instrNode.Mnemonic;
					gridData.Buffer[i, 0].BackColor = SystemColors.Control;
				}
				else
				{
					PopulateRow(instrNode,
						 gridData.Buffer[i, 0]// c_BpCol
						, gridData.Buffer[i, 1]// c_AddrCol
						, gridData.Buffer[i, 2]// c_OpCodesCol
						, gridData.Buffer[i, 3]// c_MnemonicCol
						, gridData.Buffer[i, 4]// c_CodeCol
						, gridData.Buffer[i, 5]/*c_CodeSizeCol*/
						, row + 1);
					// PopulateRow stored StartAddress + Offset in this Tag. With a start address
					// of 0x1000 and an offset of 0x10, the row's address is 0x1010.
					ulong instrAddr = (ulong)gridData.Buffer[i, 0].Tag;

					bool csripMatched = false;
					// CS:rIP is only marked while auto-tracking is on. With tracking off, no row
					// gets the arrow icon or the blue background.
					if (AutoTrackEnabled)
					{
						if (currentCSrIPAddress == instrAddr)
						{
							csripMatched = true;
						}
					}
					bool hwbpEnabled = false;
					bool swbpEnabled = false;
					bool isHwBp = hwbps.Contains(instrAddr);
					if (isHwBp)
						hwbpEnabled = ((Breakpoint)m_controller.core.Breakpoints.GetHardwareBreakpoint(instrAddr)).Enabled;
					bool isSwBp = swbps.Contains(instrAddr);
					if (isSwBp)
						swbpEnabled = ((Breakpoint)m_controller.core.Breakpoints.GetSoftwareBreakpoint(instrAddr)).Enabled;

					// GetImageIndex needs the enabled flags to be false whenever the matching
					// breakpoint flag is false, and the code above guarantees that.
					gridData.Buffer[i, 0].ImageIndex = GetImageIndex(csripMatched, isHwBp, hwbpEnabled, isSwBp, swbpEnabled);
					if (csripMatched)
					{
						for (int j = 0; j < gridData.Buffer.GetLength(1); j++)
						{
							gridData.Buffer[i, j].BackColor = Color.LightBlue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps the five flags to one BP_ICON value. Every combination the callers can produce,
		/// where an enabled flag is false whenever its breakpoint flag is false, has exactly one
		/// branch. Example: a hardware breakpoint that is enabled, a software breakpoint that is
		/// disabled and no CS:rIP gives HW_ENA_SW_DIS.
		/// </summary>
		private int GetImageIndex(bool csrip, bool hwbp, bool hwEnabled, bool swbp, bool swEnabled)
		{
			BP_ICON imageIndex = BP_ICON.NONE;
			if (csrip || hwbp || swbp)
			{
				if (!hwbp && !hwEnabled &&
					!swbp && !swEnabled &&
					csrip == true) imageIndex = BP_ICON.ARROW;
				else if (hwbp && !hwEnabled &&
						!swbp && !swEnabled &&
						!csrip) imageIndex = BP_ICON.HW_DIS;
				else if (hwbp && !hwEnabled &&
						!swbp && !swEnabled &&
						csrip == true) imageIndex = BP_ICON.HW_DIS_ARROW;
				else if (hwbp && !hwEnabled &&
						swbp == true && swEnabled == true &&
						!csrip) imageIndex = BP_ICON.HW_DIS_SW_ENA;
				else if (hwbp && !hwEnabled &&
						swbp == true && swEnabled == true &&
						csrip == true) imageIndex = BP_ICON.HW_DIS_SW_ENA_ARROW;
				else if (hwbp && hwEnabled == true &&
						!swbp && !swEnabled &&
						!csrip) imageIndex = BP_ICON.HW_ENA;
				else if (hwbp && hwEnabled == true &&
						!swbp && !swEnabled &&
						csrip == true) imageIndex = BP_ICON.HW_ENA_ARROW;
				else if (hwbp && hwEnabled == true &&
						swbp == true && !swEnabled &&
						!csrip) imageIndex = BP_ICON.HW_ENA_SW_DIS;
				else if (hwbp && hwEnabled == true &&
						swbp == true && !swEnabled &&
						csrip == true) imageIndex = BP_ICON.HW_ENA_SW_DIS_ARROW;
				else if (hwbp && !hwEnabled &&
						swbp == true && !swEnabled &&
						!csrip) imageIndex = BP_ICON.HW_SW_DIS;
				else if (hwbp && !hwEnabled &&
						swbp == true && !swEnabled &&
						csrip == true) imageIndex = BP_ICON.HW_SW_DIS_ARROW;
				else if (hwbp && hwEnabled == true &&
						swbp == true && swEnabled == true &&
						!csrip) imageIndex = BP_ICON.HW_SW_ENA;
				else if (hwbp && hwEnabled == true &&
						swbp == true && swEnabled == true &&
						csrip == true) imageIndex = BP_ICON.HW_SW_ENA_ARROW;
				else if (!hwbp && !hwEnabled &&
						!swbp && !swEnabled &&
						!csrip) imageIndex = BP_ICON.NONE;
				else if (!hwbp && !hwEnabled &&
						swbp == true && !swEnabled &&
						!csrip) imageIndex = BP_ICON.SW_DIS;
				else if (!hwbp && !hwEnabled &&
						swbp == true && !swEnabled &&
						csrip == true) imageIndex = BP_ICON.SW_DIS_ARROW;
				else if (!hwbp && !hwEnabled &&
						swbp == true && swEnabled == true &&
						!csrip) imageIndex = BP_ICON.SW_ENA;
				else if (!hwbp && !hwEnabled &&
						swbp == true && swEnabled == true &&
						csrip == true) imageIndex = BP_ICON.SW_ENA_ARROW;
			}
			// Returns NONE when none of csrip, hwbp or swbp is set.
			return (int)imageIndex;
		}

		/// <summary>
		/// Non-virtual counterpart of the gridline setting. It rewrites the borders of every data
		/// cell, whereas virtual mode gets the same result through SetCellProperties when rows are
		/// refetched.
		/// </summary>
		private void UpdateGridLines()
		{
			// Rows and columns start at 1 to skip the header row and header column.
			for (int i = 1; i <= GridMemData.RowCount; i++)
			{
				// Draw grid borders for only the top and left border.
				for (int j = 1; j <= GridMemData.ColCount; j++)
				{
					if (m_ShowGridline == false)
					{
						GridMemData[i, j].Borders.Top = new GridBorder(GridBorderStyle.None);
						GridMemData[i, j].Borders.Left = new GridBorder(GridBorderStyle.None);
						GridMemData[i, j].Borders.Right = new GridBorder(GridBorderStyle.None);
						GridMemData[i, j].Borders.Bottom = new GridBorder(GridBorderStyle.None);
					}
					else
					{
						GridMemData[i, j].Borders.Bottom = new GridBorder(GridBorderStyle.Solid);
						GridMemData[i, j].Borders.Right = new GridBorder(GridBorderStyle.Solid);
					}
				}
			}
		}

		/// <summary>
		/// Fills one row's six cells. A null codeSizeCell selects the non-virtual path, where there
		/// is no code size column and the opcodes are plain text. Otherwise the opcodes become an
		/// editable multi-byte object and the size becomes a 16/32/64 combo.
		/// </summary>
		public void PopulateRow(InstructionData instruction, GridStyleInfo bpCell, GridStyleInfo addrCell, GridStyleInfo opCodeCell, GridStyleInfo mnemonicCell, GridStyleInfo codeCell, GridStyleInfo codeSizeCell, int row)
		{
			SetCellProperties(bpCell);
			bpCell.CellType = "Static";
			bpCell.ImageList = imageBPIcons;
			// The icon is cleared here and set afterwards by GetImageIndex or UpdateCellImage. The
			// Tag holds the address those callers compare against.
			bpCell.ImageIndex = -1;
			bpCell.Tag = m_controller.StartAddress + instruction.Offset;

			SetCellProperties(addrCell);
			addrCell.CellValue = m_controller.GetAddrStr(instruction);

			SetCellProperties(mnemonicCell);
			mnemonicCell.CellValue = instruction.MnemonicOp;
			SetCellProperties(codeCell);
			codeCell.WrapText = true;
			codeCell.CellValue = instruction.MnemonicCode;
			// The code column wraps its text, so the row height is resized to fit that cell after
			// the value is set.
			GridMemData.RowHeights.ResizeToFit(GridRangeInfo.Cell(row, 5));	// Column 5

			if (codeSizeCell != null)
			{
				codeSizeCell.CellType = "ComboBox";
				codeSizeCell.ChoiceList = m_codeSizes;
				codeSizeCell.ExclusiveChoiceList = true;
				codeSizeCell.CellValue = ((int)instruction.CodeSize).ToString();
				// With Windows symbol support on, the code size is shown but not editable.
				// Choosing a size re-disassembles from that row, which this mode does not allow.
				if (cbEnableSymbol.Checked == true)
				{
					codeSizeCell.CellType = "Static";
					codeSizeCell.ReadOnly = true;//can't edit
					codeSizeCell.BackColor = SystemColors.InactiveBorder;
				}
				ArrayList bytes = m_controller.GetDisplayBytes(instruction);

				// Handle masking and code size for the OpCode cell
				HDTGridMultiByteObject OpcodesObject = new HDTGridMultiByteObject(bytes, " ");
				// Edits to the opcode bytes are passed on as OnGridMemDataChanged through
				// MemObjectDataChanged.
				OpcodesObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(MemObjectDataChanged);

				// Opcodes cell is set up here, along with the code size cell
				// and the border style that goes with the opcodes/mnemonic.
				HDTGridControl.SetCellProperties(opCodeCell, OpcodesObject);
				opCodeCell.HorizontalAlignment = GridHorizontalAlignment.Left;
				opCodeCell.CellValue = HDTMaskEdit.MaskData(OpcodesObject.Data, OpcodesObject.Mask);
				// && binds tighter than ||, so the opcodes are read-only in reader mode, or in
				// virtual mode when symbols are enabled.
				if (m_controller.ReaderMode || m_virtualMode && cbEnableSymbol.Checked == true)
				{
					opCodeCell.ReadOnly = true;//can't edit
					opCodeCell.BackColor = SystemColors.InactiveBorder;
				}
			}
			else
			{
				SetCellProperties(opCodeCell);
				string hexByteString = "";
				ArrayList bytes = m_controller.GetDisplayBytes(instruction);
				// Each byte is put in front of the string, so the bytes come out reversed. For
				// bytes A, B, C the result grows from "A " to "B A " to "C B A ".
				foreach (MemoryDisplayByte b in bytes)
				{
					hexByteString = b.StrValue + " " + hexByteString;
				}
				opCodeCell.CellValue = hexByteString;
			}
		}

		/// <summary>
		/// Non-virtual overload: it writes directly into the grid cells of the given row and passes
		/// a null code size cell.
		/// </summary>
		public void PopulateRow(int row, InstructionData instruction)
		{
			PopulateRow(instruction
				 , GridMemData[row, 1]// c_BpCol
				, GridMemData[row, 2]// c_AddrCol
				, GridMemData[row, 3]// c_OpCodesCol
				, GridMemData[row, 4]// c_MnemonicCol
				, GridMemData[row, 5]// c_CodeCol
				, (GridStyleInfo)null
				, row);
		}

		/// <summary>
		/// Solid bottom and right borders are set first and then replaced with None when gridlines
		/// are off. The later assignments win, so the order must stay. Every cell made here is
		/// read-only and static.
		/// </summary>
		private void SetCellProperties(GridStyleInfo cell)
		{
			HDTGridControl.SetCellProperties(cell);
			cell.CellType = "Static";
			cell.Borders.Bottom = new GridBorder(GridBorderStyle.Solid);
			cell.Borders.Right = new GridBorder(GridBorderStyle.Solid);
			if (m_ShowGridline == false)
			{
				cell.Borders.Top = new GridBorder(GridBorderStyle.None);
				cell.Borders.Left = new GridBorder(GridBorderStyle.None);
				cell.Borders.Right = new GridBorder(GridBorderStyle.None);
				cell.Borders.Bottom = new GridBorder(GridBorderStyle.None);
			}
			cell.ReadOnly = true;
			cell.BackColor = SystemColors.InactiveBorder;
			cell.HorizontalAlignment = GridHorizontalAlignment.Left;
		}
		/// <summary>
		/// Toggles only the arrow part of the current icon, leaving the breakpoint part as it is.
		/// Example: HW_ENA becomes HW_ENA_ARROW when the row's address equals csripAddr, and
		/// HW_ENA_ARROW becomes HW_ENA otherwise. Rows outside 1 to RowCount are ignored.
		/// </summary>
		public void UpdateCSRIPCell(int row, ulong csripAddr)
		{
			if (row > 0 && row <= GridMemData.RowCount)
			{
				bool csrip = (csripAddr == (ulong)GridMemData[row, c_BpCol].Tag);
				BP_ICON CurrImgIndx = (BP_ICON)GridMemData[row, c_BpCol].ImageIndex;
				Color backGrndColor = Color.LightBlue;
				if (csrip == true)
				{
					if (CurrImgIndx == BP_ICON.NONE) CurrImgIndx = BP_ICON.ARROW;
					else if (CurrImgIndx == BP_ICON.HW_ENA) CurrImgIndx = BP_ICON.HW_ENA_ARROW;
					else if (CurrImgIndx == BP_ICON.HW_DIS) CurrImgIndx = BP_ICON.HW_DIS_ARROW;
					else if (CurrImgIndx == BP_ICON.SW_ENA) CurrImgIndx = BP_ICON.SW_ENA_ARROW;
					else if (CurrImgIndx == BP_ICON.SW_DIS) CurrImgIndx = BP_ICON.SW_DIS_ARROW;
					else if (CurrImgIndx == BP_ICON.HW_DIS_SW_ENA) CurrImgIndx = BP_ICON.HW_DIS_SW_ENA_ARROW;
					else if (CurrImgIndx == BP_ICON.HW_ENA_SW_DIS) CurrImgIndx = BP_ICON.HW_ENA_SW_DIS_ARROW;
					else if (CurrImgIndx == BP_ICON.HW_SW_DIS) CurrImgIndx = BP_ICON.HW_SW_DIS_ARROW;
					else if (CurrImgIndx == BP_ICON.HW_SW_ENA) CurrImgIndx = BP_ICON.HW_SW_ENA_ARROW;
				}
				else
				{
					if (CurrImgIndx == BP_ICON.NONE) CurrImgIndx = BP_ICON.NONE;
					else if (CurrImgIndx == BP_ICON.HW_ENA_ARROW) CurrImgIndx = BP_ICON.HW_ENA;
					else if (CurrImgIndx == BP_ICON.HW_DIS_ARROW) CurrImgIndx = BP_ICON.HW_DIS;
					else if (CurrImgIndx == BP_ICON.SW_ENA_ARROW) CurrImgIndx = BP_ICON.SW_ENA;
					else if (CurrImgIndx == BP_ICON.SW_DIS_ARROW) CurrImgIndx = BP_ICON.SW_DIS;
					else if (CurrImgIndx == BP_ICON.HW_DIS_SW_ENA_ARROW) CurrImgIndx = BP_ICON.HW_DIS_SW_ENA;
					else if (CurrImgIndx == BP_ICON.HW_ENA_SW_DIS_ARROW) CurrImgIndx = BP_ICON.HW_ENA_SW_DIS;
					else if (CurrImgIndx == BP_ICON.HW_SW_DIS_ARROW) CurrImgIndx = BP_ICON.HW_SW_DIS;
					else if (CurrImgIndx == BP_ICON.HW_SW_ENA_ARROW) CurrImgIndx = BP_ICON.HW_SW_ENA;
					// Rows that are not CS:rIP go back to the default background that
					// SetCellProperties uses.
					backGrndColor = SystemColors.InactiveBorder;
				}
				for (int i = 1; i <= GridMemData.ColCount; i++) GridMemData[row, i].BackColor = backGrndColor;
				GridMemData[row, c_BpCol].ImageIndex = (int)CurrImgIndx;
			}
		}

		/// <summary>
		/// Rebuilds the icon of one row from the breakpoint state currently stored on the core. It
		/// returns whether this row is the CS:rIP row, so a caller can tell which row now holds the
		/// arrow.
		/// </summary>
		public bool UpdateCellImage(int row, ulong csripAddr)
		{
			LANLETRA.HDT.Functions.PCB.Core core = m_controller.core;
			bool isHwBp = false;
			bool hwbpEnabled = false;
			bool isSwBp = false;
			bool swbpEnabled = false;
			bool csripMatched = false;

			ulong instrAddr = (ulong)GridMemData[row, c_BpCol].Tag;
			HardwareBreakpoint h = core.Breakpoints.GetHardwareBreakpoint(instrAddr);
			if (h != null)
			{
				isHwBp = true;
				hwbpEnabled = ((Breakpoint)h).Enabled;
			}
			SoftwareBreakpoint s = core.Breakpoints.GetSoftwareBreakpoint(instrAddr);
			if (s != null)
			{
				isSwBp = true;
				swbpEnabled = ((Breakpoint)s).Enabled;
			}
			if (instrAddr == csripAddr)
			{
				csripMatched = true;
			}
			// -1 means no image when the row has no breakpoint and is not CS:rIP, the same value
			// PopulateRow starts with.
			int imageIndex = -1;
			if (csripMatched || isHwBp || isSwBp)
			{
				imageIndex = GetImageIndex(csripMatched, isHwBp, hwbpEnabled, isSwBp, swbpEnabled);
			}
			if (csripMatched)
			{
				for (int i = 1; i <= GridMemData.ColCount; i++)
				{
					GridMemData[row, i].BackColor = Color.LightBlue;
				}
			}
			else if (GridMemData[row, 3].BackColor == Color.LightBlue)
			{
				for (int i = 1; i <= GridMemData.ColCount; i++)
				{
					GridMemData[row, i].BackColor = SystemColors.InactiveBorder;
				}
			}
			GridMemData[row, c_BpCol].ImageIndex = imageIndex;
			return csripMatched;
		}

		/// <summary>
		/// Returns false, doing nothing, when auto-track is off. Otherwise it puts CS:rIP or the
		/// last branch address into MemAddrInput, looks up that address among the disassembled
		/// instructions and refreshes the virtual grid. It returns true so RefreshGrid does not
		/// refresh a second time.
		/// </summary>
		private bool AutoRefresh()
		{
			bool performed = false;
			if (AutoTrackEnabled)
			{
				if (SelectedAutoTrack.IndexOf("rIP", 0) >= 0)
					this.MemAddrInput.DisplayCSRip();
				else
					this.MemAddrInput.DisplayCSLastBranch();

				MemoryInputs memInputs = MemAddrInput.GetMemInputs(false);
				// m_csripAddr is also what StepOver and JumpRIPToNextRow receive from the context
				// menu.
				m_csripAddr = memInputs.GetLinearAddress();

				int row = m_controller.GetInstrIndex(m_csripAddr);

                // A negative index means the tracked address is not in the current disassembly.
                // The grid scrolls to the top and the target is read again from the new inputs,
                // and any read error is shown to the user.
                if (row < 0)
                {
                    GridMemData.TopRowIndex = 1;
                    if (!ReadTarget())
                    {
                        MessageBox.Show(m_controller.ErrorMessage);
                    }
                }
                else
                {
                    // crow is the grid row, one higher than the index because of the header. For
                    // index 5, crow is 6; if rows 10 to 40 are visible, the grid scrolls so row 6
                    // is on top. A row that is already visible does not move.
                    int crow = row + 1;
                    if ((crow < GridMemData.TopRowIndex) || (crow >= GridMemData.ViewLayout.LastVisibleRow))
                        GridMemData.TopRowIndex = crow;
                }

				RefreshVirtualGrid();
				performed = true;
			}
			return performed;
		}

		/// <summary>
		/// Write-only. The value is used by Step Over and Jump rIP, and AutoRefresh overwrites it.
		/// </summary>
		public ulong CSRIPAddress
		{
			set { m_csripAddr = value; }
		}

		#endregion

		/// <summary>
		/// MemAddrInput switches cores before the controller does. The controller then takes its
		/// index address registers from MemAddrInput, so that step must come last.
		/// </summary>
		public void UpdateDataOnNodeCoreChanged(int selectedNode, int selectedCore)
		{
			m_currentNode = selectedNode;
			m_currentCore = selectedCore;
			this.MemAddrInput.ChangeCore(m_controller.GetCore(m_currentNode, m_currentCore));
			m_controller.SetNodeCore(m_currentNode, m_currentCore);
			m_controller.IndexAddrRegs = MemAddrInput.IndexAddrRegs;
		}

		#region Context Menu

		/// <summary>
		/// Menu items are appended to contextMenu1, so a menu passed in through the ContextMenu
		/// setter keeps its own items ahead of these. The menu is attached to GridMemData, not to
		/// the control itself.
		/// </summary>
		protected void InitContextMenu()
		{
			// Only create a new context menu if the control doesn't have one.
			if (contextMenu1 == null)
			{
				contextMenu1 = new ContextMenu();
			}
			m_miDisplayOpcode = new MenuItem("Display Opcode Column", new System.EventHandler(menuItemDisplayOpcode_Click));
			m_miDisplayOpcode.Shortcut = Shortcut.AltF3;
			m_miDisplayOpcode.Checked = m_displayOpcode;
			// The check mark mirrors m_displayOpcode. menuItemDisplayOpcode_Click flips both
			// together.
			this.contextMenu1.MenuItems.Add(m_miDisplayOpcode);

			this.contextMenu1.MenuItems.Add(new MenuItem("-"));

			m_miInsertHWBP = new MenuItem("Insert HW Breakpoint", m_InsertHwBpEvent);
			m_miInsertHWBP.Shortcut = Shortcut.F9;
			contextMenu1.MenuItems.Add(m_miInsertHWBP);

			m_miEnableHWBP = new MenuItem("Enable HW Breakpoint", m_EnableHwBpEvent);
			m_miEnableHWBP.Shortcut = Shortcut.CtrlF9;
			contextMenu1.MenuItems.Add(m_miEnableHWBP);

			m_miInsertSWBP = new MenuItem("Insert SW Breakpoint", m_InsertSwBpEvent);
			m_miInsertSWBP.Shortcut = Shortcut.ShiftF9;
			this.contextMenu1.MenuItems.Add(m_miInsertSWBP);

			m_miEnableSWBP = new MenuItem("Enable SW Breakpoint", m_EnableSwBpEvent);
			m_miEnableSWBP.Shortcut = Shortcut.CtrlShiftF9;
			contextMenu1.MenuItems.Add(m_miEnableSWBP);

			this.contextMenu1.MenuItems.Add(new MenuItem("-"));

			m_miStepInto = new MenuItem("Step Into (Single Step)", new System.EventHandler(menuItemStepInto_Click));
			m_miStepInto.Shortcut = Shortcut.F8;
			contextMenu1.MenuItems.Add(m_miStepInto);

			m_miStepOver = new MenuItem("Step Over", new System.EventHandler(menuItemStepOver_Click));
			m_miStepOver.Shortcut = Shortcut.AltF10;
			contextMenu1.MenuItems.Add(m_miStepOver);

			m_miJumpRip = new MenuItem("Jump rIP to Next Row", new System.EventHandler(menuItemJumpRIP_Click));
			contextMenu1.MenuItems.Add(m_miJumpRip);

			m_miRunToCursor = new MenuItem("Run to Cursor", new System.EventHandler(menuItemRunToCursor_Click));
			m_miRunToCursor.Shortcut = Shortcut.ShiftF10;
			contextMenu1.MenuItems.Add(m_miRunToCursor);

			this.contextMenu1.MenuItems.Add(new MenuItem("-"));

			// List of non-HTG dependent menu items should be initially disabled
			// because they are enabled when the cell cursor enters the cell
			m_miInsertHWBP.Enabled = false;
			m_miEnableHWBP.Enabled = false;
			m_miInsertSWBP.Enabled = false;
			m_miEnableSWBP.Enabled = false;
			m_miStepInto.Enabled = false;
			m_miStepOver.Enabled = false;
			m_miJumpRip.Enabled = false;
			m_miRunToCursor.Enabled = false;

			contextMenu1.Popup += new EventHandler(OnMenuPopup);
			// Attach the context menu to the MemoryDisplay
			this.GridMemData.ContextMenu = this.contextMenu1;
		}
		/// <summary>
		/// Runs on every menu opening and sets the Enabled flag, text and click handler of each
		/// item from the address type, the auto-track setting and the breakpoints at the current
		/// row's address.
		/// </summary>
		private void OnMenuPopup(object sender, EventArgs e)
		{
			if (m_controller == null)
				return;

			// Physical addresses return early and leave the breakpoint items disabled. Only Step
			// Into and Jump rIP stay available, and only while auto-track is on.
			if (MemAddrInput.AddrType == ADDRESS_TYPE.PHYSICAL)
			{
				// This only works for linear and virtual addresses.
				m_miInsertHWBP.Enabled = false;
				m_miEnableHWBP.Enabled = false;
				m_miInsertSWBP.Enabled = false;
				m_miEnableSWBP.Enabled = false;
				m_miStepOver.Enabled = false;
				m_miRunToCursor.Enabled = false;
				if (AutoTrackEnabled)
				{
					m_miJumpRip.Enabled = true;

					m_miStepInto.Enabled = true;
					m_miStepInto.Shortcut = Shortcut.F8;
				}
				else
				{
					// For this one, we need to read the RIP, but CS:rIP
					// auto-track is disabled.
					m_miJumpRip.Enabled = false;
					m_miStepInto.Enabled = false;
				}
				return;
			}

			if (AutoTrackEnabled)
			{
				m_miStepInto.Enabled = true;
				m_miStepOver.Enabled = true;
				// Run to Cursor needs a row between 1 and RowCount, because its handler reads that
				// row's address Tag.
				if (GridMemData.CurrentCell.RowIndex <= 0 ||
					GridMemData.CurrentCell.RowIndex > GridMemData.RowCount)
				{
					m_miRunToCursor.Enabled = false;
				}
				else
				{
					m_miRunToCursor.Enabled = true;
				}
				m_miJumpRip.Enabled = true;

				m_miStepInto.Shortcut = Shortcut.F8;
			}
			else
			{
				m_miStepInto.Enabled = false;
				m_miStepOver.Enabled = false;
				m_miRunToCursor.Enabled = false;
				m_miJumpRip.Enabled = false;
			}

			// Remove all handlers.
			m_miInsertHWBP.Click -= m_InsertHwBpEvent;
			m_miInsertHWBP.Click -= m_RemoveHwBpEvent;
			m_miEnableHWBP.Click -= m_EnableHwBpEvent;
			m_miEnableHWBP.Click -= m_DisableHwBpEvent;

			m_miInsertSWBP.Click -= m_InsertSwBpEvent;
			m_miInsertSWBP.Click -= m_RemoveSwBpEvent;
			m_miEnableSWBP.Click -= m_EnableSwBpEvent;
			m_miEnableSWBP.Click -= m_DisableSwBpEvent;

			// For an invalid row the method returns with no click handler on the four breakpoint
			// items, so choosing one does nothing.
			if (GridMemData.CurrentCell.RowIndex <= 0 ||
				GridMemData.CurrentCell.RowIndex > GridMemData.RowCount)
			{
				// Disable breakpoints and break when we have an invalid cell.
				return;
			}
			// Need to disable HW bp, SW bp, and break here if possible
			ulong row = (ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag;
			// The core is looked up through Platform.Current for the stored node and core rather
			// than through the controller.
			LANLETRA.HDT.Functions.PCB.Core core = Platform.Current[m_currentNode, m_currentCore];
			HardwareBreakpoint hwbp = core.Breakpoints.GetHardwareBreakpoint(row);
			SoftwareBreakpoint swbp = core.Breakpoints.GetSoftwareBreakpoint(row);
			// An existing hardware breakpoint turns Insert into Remove, and the second item offers
			// Enable or Disable depending on its state. With no breakpoint, the second item is
			// disabled.
			if (hwbp != null)
			{
				m_miInsertHWBP.Enabled = true;
				m_miInsertHWBP.Text = "Remove HW Breakpoint";
				m_miInsertHWBP.Shortcut = Shortcut.F9;
				m_miInsertHWBP.Click += m_RemoveHwBpEvent;
				m_miEnableHWBP.Enabled = true;
				m_miEnableHWBP.Shortcut = Shortcut.CtrlF9;
				if (((Breakpoint)hwbp).Enabled)
				{
					m_miEnableHWBP.Text = "Disable HW Breakpoint";
					m_miEnableHWBP.Click += m_DisableHwBpEvent;
				}
				else
				{
					m_miEnableHWBP.Text = "Enable HW Breakpoint";
					m_miEnableHWBP.Click += m_EnableHwBpEvent;
				}
			}
			else
			{
				m_miInsertHWBP.Enabled = true;
				m_miInsertHWBP.Text = "Insert HW Breakpoint";
				m_miInsertHWBP.Shortcut = Shortcut.F9;
				m_miInsertHWBP.Click += m_InsertHwBpEvent;
				m_miEnableHWBP.Enabled = false;
				m_miEnableHWBP.Shortcut = Shortcut.CtrlF9;
			}

			// Software breakpoints follow the same scheme with their own items and shortcuts.
			if (swbp != null)
			{
				m_miInsertSWBP.Enabled = true;
				m_miInsertSWBP.Text = "Remove SW Breakpoint";
				m_miInsertSWBP.Shortcut = Shortcut.ShiftF9;
				m_miInsertSWBP.Click += m_RemoveSwBpEvent;
				m_miEnableSWBP.Enabled = true;
				m_miEnableSWBP.Shortcut = Shortcut.CtrlShiftF9;
				if (((Breakpoint)swbp).Enabled)
				{
					m_miEnableSWBP.Text = "Disable SW Breakpoint";
					m_miEnableSWBP.Click += m_DisableSwBpEvent;
				}
				else
				{
					m_miEnableSWBP.Text = "Enable SW Breakpoint";
					m_miEnableSWBP.Click += m_EnableSwBpEvent;
				}
			}
			else
			{
				m_miInsertSWBP.Enabled = true;
				m_miInsertSWBP.Text = "Insert SW Breakpoint";
				m_miInsertSWBP.Shortcut = Shortcut.ShiftF9;
				m_miInsertSWBP.Click += m_InsertSwBpEvent;
				m_miEnableSWBP.Enabled = false;
				m_miEnableSWBP.Shortcut = Shortcut.CtrlShiftF9;
			}
		}

		#endregion

		/// <summary>
		/// Header texts for columns 3 to 5, written into row 0 by Init.
		/// </summary>
		private string m_MnemonicColHeader = "Mnemonic";
		private string m_OpcodesColHeader = "Opcodes";
		private string m_CodeColHeader = "Code";
		protected bool m_displayOpcode = true;
		/// <summary>
		/// Passed to the controller by Step Over and Run to Cursor. Callers may set it.
		/// </summary>
		public string m_ExitCommand = "";

		protected bool m_virtualMode = true;
		protected bool m_useCodeSizeCol = true;

		/// <summary>
		/// Choices shared by every code size combo cell. They are created in Init and remain null
		/// before it runs.
		/// </summary>
		private StringCollection m_codeSizes = null;

		//Columns:
		// RowHdr|BpIcon   |Address  |Opcodes   |Mnemonic     |Code     |code size
		//Rows:
		// ColHdr
		// CS:rIP[EIP]
		private enum VirtualGridCols
		{
			/// <summary>
			/// Index of each grid column. c_numCols comes out as 7, the header column included.
			/// </summary>
			c_Header = 0,
			c_BpCol = 1,
			c_AddrCol = 2,
			c_OpCodesCol = 3,
			c_MnemonicCol = 4,
			c_CodeCol = 5,
			c_CodeSizeCol = 6,
			c_numCols
		}
		//This is an index value.  If you want to change the column order, change it
		//here and in the table above.
		private const int c_BpCol = (int)VirtualGridCols.c_BpCol;
		private const int c_AddrCol = (int)VirtualGridCols.c_AddrCol;
		private const int c_OpCodesCol = (int)VirtualGridCols.c_OpCodesCol;
		private const int c_MnemonicCol = (int)VirtualGridCols.c_MnemonicCol;
		private const int c_CodeCol = (int)VirtualGridCols.c_CodeCol;

		/// <summary>
		/// The getter reads the menu item, which exists only after InitContextMenu. The setter goes
		/// through the click handler, and only when the value changes, so the check mark,
		/// m_displayOpcode and the column widths stay in step.
		/// </summary>
		public bool DisplayOpcode
		{
			get { return m_miDisplayOpcode.Checked; }
			set { if (value != m_miDisplayOpcode.Checked) menuItemDisplayOpcode_Click(m_miDisplayOpcode, new EventArgs()); }
		}

		// Delegate
		protected EventHandler m_InsertHwBpEvent;
		protected EventHandler m_RemoveHwBpEvent;
		protected EventHandler m_EnableHwBpEvent;
		protected EventHandler m_DisableHwBpEvent;
		protected EventHandler m_InsertSwBpEvent;
		protected EventHandler m_RemoveSwBpEvent;
		protected EventHandler m_EnableSwBpEvent;
		protected EventHandler m_DisableSwBpEvent;

		// Context Menu
		private MenuItem m_miDisplayOpcode;
		private MenuItem m_miInsertHWBP;
		private MenuItem m_miEnableHWBP;
		private MenuItem m_miInsertSWBP;
		private MenuItem m_miEnableSWBP;
		private MenuItem m_miStepInto;
		private MenuItem m_miStepOver;
		private MenuItem m_miJumpRip;
		private MenuItem m_miRunToCursor;

		/// <summary>
		/// The LBR bit as it was before LBR tracking forced it on. It is restored when tracking
		/// switches back to rIP.
		/// </summary>
		private bool m_LBRstate;

		protected DisassemblyGUIController m_controller;
		protected int m_currentNode;
		protected int m_currentCore;
		/// <summary>
		/// Set only in virtual mode. Outside it the delegate stays null.
		/// </summary>
		protected HDTGridControl.HDTGridBufferDelegate gridBufDelegate;
		#region Controls
		// Auto Track: indicates and controls to if RIP changes, so does the window
		//        : "Track CS:RIP" "[Enable]"
		// The control on the left is a panel that sits above the grid control.  The two controls
		// on the right are tightly coupled with the auto track functionality, so they go into the
		// same panel.
		private System.Windows.Forms.Panel paInput;
		protected HDTGridControl GridAutoTrack;
		private System.Windows.Forms.ImageList imageBPIcons;
		#endregion
		private System.Windows.Forms.Button buBreakpoints;

		private System.Windows.Forms.Button buMemOperandInfo;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenu contextMenu1;

		public event HDTGridObject.DataChangedDelegate OnGridMemDataChanged;
		public event GridCellActivated OnGridCellActivated;
		#region Auto Manage Gridline
		/// <summary>
		/// Read by SetCellProperties and UpdateGridLines. It is changed through ShowGridline.
		/// </summary>
		private bool m_ShowGridline = true;
		#endregion
		#region Control data
		private MemoryAddressInput MemAddrInput;
		public HDTGridControl GridMemData;
		/// <summary>
		/// Linear address last found by AutoRefresh or set through CSRIPAddress.
		/// </summary>
		private ulong m_csripAddr;
		#endregion
		#region Windows Generated Code
		#region Symbol Command
		private System.Windows.Forms.Panel paSymbolControls;
		private System.Windows.Forms.Panel paView;
		private System.Windows.Forms.CheckBox cbEnableSymbol;
		private System.Windows.Forms.TextBox tbSymbolPath;
		private System.Windows.Forms.Button buBrowse;
		private System.Windows.Forms.Label lblsymbolpath;
		#endregion
		/// <summary>
		/// Designer-built layout. From top to bottom: the input panel holding the address input,
		/// the auto-track grid and two buttons; the grid panel that fills the middle; and the
		/// symbol panel docked at the bottom.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DisassemblyGUIControl));
			this.paSymbolControls = new System.Windows.Forms.Panel();
			this.lblsymbolpath = new System.Windows.Forms.Label();
			this.buBrowse = new System.Windows.Forms.Button();
			this.tbSymbolPath = new System.Windows.Forms.TextBox();
			this.cbEnableSymbol = new System.Windows.Forms.CheckBox();
			this.GridMemData = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.imageBPIcons = new System.Windows.Forms.ImageList(this.components);
			this.paInput = new System.Windows.Forms.Panel();
			this.GridAutoTrack = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.MemAddrInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
			this.buMemOperandInfo = new System.Windows.Forms.Button();
			this.buBreakpoints = new System.Windows.Forms.Button();
			this.paView = new System.Windows.Forms.Panel();
			this.paSymbolControls.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.GridMemData)).BeginInit();
			this.paInput.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.GridAutoTrack)).BeginInit();
			this.paView.SuspendLayout();
			this.SuspendLayout();
			// 
			// paSymbolControls
			// 
			this.paSymbolControls.Controls.Add(this.lblsymbolpath);
			this.paSymbolControls.Controls.Add(this.buBrowse);
			this.paSymbolControls.Controls.Add(this.tbSymbolPath);
			this.paSymbolControls.Controls.Add(this.cbEnableSymbol);
			this.paSymbolControls.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.paSymbolControls.Location = new System.Drawing.Point(0, 472);
			this.paSymbolControls.Name = "paSymbolControls";
			this.paSymbolControls.Size = new System.Drawing.Size(824, 40);
			this.paSymbolControls.TabIndex = 6;
			// 
			// lblsymbolpath
			// 
			this.lblsymbolpath.Location = new System.Drawing.Point(184, 22);
			this.lblsymbolpath.Name = "lblsymbolpath";
			this.lblsymbolpath.Size = new System.Drawing.Size(88, 16);
			this.lblsymbolpath.TabIndex = 3;
			this.lblsymbolpath.Text = "Symbol file path";
			// 
			// buBrowse
			// 
			this.buBrowse.Location = new System.Drawing.Point(560, 16);
			this.buBrowse.Name = "buBrowse";
			this.buBrowse.Size = new System.Drawing.Size(75, 24);
			this.buBrowse.TabIndex = 2;
			this.buBrowse.Text = "Browse...";
			this.buBrowse.Click += new System.EventHandler(this.buBrowse_Click);
			// 
			// tbSymbolPath
			// 
			this.tbSymbolPath.Location = new System.Drawing.Point(272, 18);
			this.tbSymbolPath.Name = "tbSymbolPath";
			this.tbSymbolPath.Size = new System.Drawing.Size(280, 20);
			this.tbSymbolPath.TabIndex = 1;
			this.tbSymbolPath.Text = "";
			// 
			// cbEnableSymbol
			// 
			this.cbEnableSymbol.Location = new System.Drawing.Point(8, 16);
			this.cbEnableSymbol.Name = "cbEnableSymbol";
			this.cbEnableSymbol.Size = new System.Drawing.Size(160, 24);
			this.cbEnableSymbol.TabIndex = 0;
			this.cbEnableSymbol.Text = "Windows Symbol Support";
			this.cbEnableSymbol.CheckedChanged += new System.EventHandler(this.cbEnableSymbol_CheckedChanged);
			// 
			// GridMemData
			// 
			this.GridMemData.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
			this.GridMemData.AllowDrop = true;
			this.GridMemData.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.GridMemData.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.GridMemData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GridMemData.Location = new System.Drawing.Point(0, 0);
			this.GridMemData.Name = "GridMemData";
			this.GridMemData.RowCount = 50;
			this.GridMemData.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.GridMemData.Size = new System.Drawing.Size(824, 408);
			this.GridMemData.TabIndex = 3;
			// 
			// imageBPIcons
			// 
			this.imageBPIcons.ImageSize = new System.Drawing.Size(20, 20);
			this.imageBPIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageBPIcons.ImageStream")));
			this.imageBPIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// paInput
			// 
			this.paInput.Controls.Add(this.GridAutoTrack);
			this.paInput.Controls.Add(this.MemAddrInput);
			this.paInput.Controls.Add(this.buMemOperandInfo);
      this.paInput.Controls.Add(this.buBreakpoints);
			this.paInput.Dock = System.Windows.Forms.DockStyle.Top;
			this.paInput.Location = new System.Drawing.Point(0, 0);
			this.paInput.Name = "paInput";
			this.paInput.Size = new System.Drawing.Size(824, 64);
			this.paInput.TabIndex = 5;
			// 
			// GridAutoTrack
			// 
			this.GridAutoTrack.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
			this.GridAutoTrack.AllowDrop = true;
			this.GridAutoTrack.ColCount = 2;
			this.GridAutoTrack.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.GridAutoTrack.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.GridAutoTrack.Location = new System.Drawing.Point(560, 32);
			this.GridAutoTrack.Name = "GridAutoTrack";
			this.GridAutoTrack.RowCount = 1;
			this.GridAutoTrack.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.GridAutoTrack.Size = new System.Drawing.Size(152, 32);
			this.GridAutoTrack.TabIndex = 9;
			// 
			// MemAddrInput
			// 
			this.MemAddrInput.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LINEAR;
			this.MemAddrInput.AutoPhysType = false;
			this.MemAddrInput.core = null;
			this.MemAddrInput.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_8BIT;
			this.MemAddrInput.EnableInputs = true;
			this.MemAddrInput.Location = new System.Drawing.Point(1, 1);
			this.MemAddrInput.Name = "MemAddrInput";
			this.MemAddrInput.Size = new System.Drawing.Size(538, 59);
			this.MemAddrInput.TabIndex = 8;
			this.MemAddrInput.UseDisplaySize = false;
			// 
			// buMemOperandInfo
			// 
			this.buMemOperandInfo.Location = new System.Drawing.Point(672, 1);
			this.buMemOperandInfo.Name = "buMemOperandInfo";
			this.buMemOperandInfo.Size = new System.Drawing.Size(112, 25);
			this.buMemOperandInfo.TabIndex = 3;
			this.buMemOperandInfo.Text = "Mem Operand Info";
			// 
			// buBreakpoints
			// 
			this.buBreakpoints.Location = new System.Drawing.Point(560, 1);
			this.buBreakpoints.Name = "buBreakpoints";
			this.buBreakpoints.Size = new System.Drawing.Size(95, 25);
			this.buBreakpoints.TabIndex = 2;
			this.buBreakpoints.Text = "Breakpoints";
			this.buBreakpoints.Click += new System.EventHandler(this.buBreakpoints_Click);
			// 
			// paView
			// 
			this.paView.Controls.Add(this.GridMemData);
			this.paView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.paView.Location = new System.Drawing.Point(0, 64);
			this.paView.Name = "paView";
			this.paView.Size = new System.Drawing.Size(824, 408);
			this.paView.TabIndex = 7;
			// 
			// DisassemblyGUIControl
			// 
			this.Controls.Add(this.paView);
			this.Controls.Add(this.paSymbolControls);
			this.Controls.Add(this.paInput);
			this.Name = "DisassemblyGUIControl";
			this.Size = new System.Drawing.Size(824, 512);
			this.paSymbolControls.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.GridMemData)).EndInit();
			this.paInput.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.GridAutoTrack)).EndInit();
			this.paView.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Opens the breakpoints feature form. If that form exposes a feature controller, it is
		/// pointed at this control's node and core.
		/// </summary>
		private void buBreakpoints_Click(object sender, EventArgs e)
		{
			Form frm = HDTGlobals.HDTApplication.CreateFeature(FeatureNames.BreakpointsForm, true);
			if (frm is IHDTFeatureController)
			{
				(frm as IHDTFeatureController).HDTFeatureController.SetNodeCore(m_currentNode, m_currentCore);
			}
		}
		private void buBrowse_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();

			if (dlg.ShowDialog() == DialogResult.OK)
				this.tbSymbolPath.Text = dlg.SelectedPath;
		}
		/// <summary>
		/// The symbol path box and the Browse button are only usable while Windows symbol support
		/// is checked.
		/// </summary>
		private void cbEnableSymbol_CheckedChanged(object sender, EventArgs e)
		{
			if (cbEnableSymbol.Checked == true)
			{
				this.tbSymbolPath.Enabled = true;
				this.buBrowse.Enabled = true;
			}
			else
			{
				this.tbSymbolPath.Enabled = false;
				this.buBrowse.Enabled = false;
			}
		}
		#region Misc
		/// <summary>
		/// Called when a code size combo closes. The grid row index minus one is the zero-based
		/// instruction index, so choosing "32" on grid row 8 re-disassembles from instruction 7 as
		/// 32-bit code, and the grid is refreshed afterwards.
		/// </summary>
		private void GridMemData_CurrentCellCloseDropDown(object sender, PopupClosedEventArgs e)
		{
			string CodeSize = FormUtilities.GetComboBoxText(sender);

			this.m_controller.DisassembleInstructions(this.GridMemData.CurrentCell.RowIndex - 1, (CODE_SIZE)Convert.ToInt32(CodeSize, 10));
			RefreshVirtualGrid();
		}
		/// <summary>
		/// While auto-track is on and set to LBR, any outside change to the LBR bit is recorded and
		/// the bit is forced back on. The handler is detached around its own write so the write
		/// does not run it again. A new delegate instance is enough to detach, because delegates
		/// compare equal by target and method.
		/// </summary>
		private void JTagOperation_OnDebugCtlMSR_LBR1Changed(bool DebugCtlMSR_LBR1State)
		{
			if ((this.GridAutoTrack[1, 2].Text.IndexOf("LBR", 0) >= 0) &&
				(AutoTrackEnabled))
			{
				this.m_LBRstate = JTagOperation.DebugCtlMSR_LBR1;
				JTagOperation.OnDebugCtlMSR_LBR1Changed -= new JTagOperation.DebugCtlMSR_LBR1Delegate(JTagOperation_OnDebugCtlMSR_LBR1Changed);
				JTagOperation.DebugCtlMSR_LBR1 = true;
				JTagOperation.OnDebugCtlMSR_LBR1Changed += new JTagOperation.DebugCtlMSR_LBR1Delegate(JTagOperation_OnDebugCtlMSR_LBR1Changed);
			}
		}

		/// <summary>
		/// Computes the effective address of the memory operand of the instruction at CS:rIP and
		/// opens the address translator with the parameters (0, effective address, node, core). It
		/// then reads 8 bytes at the translated physical address and shows them together with the
		/// instruction.
		/// </summary>
		private void buMemOperandInfo_Click(object sender, EventArgs e)
		{
			if (m_controller != null)
			{
				ulong effAddr;
				InstructionData instNode = m_controller.GetCSrIPInstr(MemAddrInput.AddrType, true); // true if blocking and will auto disassemble
				if (instNode != null)
				{
					if (m_controller.CalculateEffectiveAddress(instNode, out effAddr))
					{
						//get paddr
						ArrayList AT_params = new ArrayList();
						AT_params.Add((ulong)0);
						AT_params.Add(effAddr);
						AT_params.Add(m_currentNode);
						AT_params.Add(m_currentCore);
						Form dialog = HDTGlobals.HDTApplication.CreateFeature(FeatureNames.AddrTranslatorForm, true, AT_params);
						//peek memory
						ulong mem = 0xFFFFFFFFFFFFFFFF;
                        MemoryAccess mem_tool = new MemoryAccess(m_controller.core, (dialog as IAddrTransForm).PhysicalAddress, 576);
						if (mem_tool.ReadTarget(8) == MEM_WARNING_CODE.ACCESS_OK)
						{
							// The 8 bytes are read in the machine's byte order by BitConverter and
							// printed as 16 hex digits.
							mem = BitConverter.ToUInt64(mem_tool.GetMemBytes(), 0);
						}
						//Disassembled Instruction
						string info = "Disassembly instruction:   " + m_controller.GetAddrStr(instNode) + "      " + instNode.Mnemonic + "\n";
						info += "Memory data:   0x" + mem.ToString("X16");
						(dialog as IAddrTransForm).ProvideExtraInfo(info);
					}
					else
						MessageBox.Show("The current CS:rIP instruction doesn't have memory operand.", "Disassembly");
				}
			}
		}

		/// <summary>
		/// Reacts to either auto-track cell. Choosing LBR, or ticking the checkbox while LBR is
		/// selected, saves the current LBR bit and forces it on. Choosing rIP in the combo restores
		/// the saved bit. Each write detaches the JTagOperation handler so it does not react to its
		/// own change. The grid is refreshed every time.
		/// </summary>
		private void GridAutoTrack_CurrentCellChanged(object sender, EventArgs e)
		{
			// We don't actually need to handle any cell changes on the value cell,
			// but we can fix the appearance of the combo cell.
			if (this.GridAutoTrack.CurrentCell.ColIndex == 2)
			{
				// If we move one to the left and one to the right, that will reset this cell and it becomes
				// a high visibility cell with an arrow highlighted.
				this.GridAutoTrack.CurrentCell.MoveLeft(1);
				// Moving left then right again repaints the combo cell. The cursor returns to
				// column 2, so the checks below still see column 2.
				this.GridAutoTrack.CurrentCell.MoveRight(1);
			}

			// Need to turn ON LBR
			if (((this.GridAutoTrack.CurrentCell.ColIndex == 2) &&
				(this.GridAutoTrack[1, 2].Text.IndexOf("LBR", 0) >= 0) &&
				(AutoTrackEnabled)) ||
				(GridAutoTrack.CurrentCell.ColIndex == 1) &&
				(this.GridAutoTrack[1, 2].Text.IndexOf("LBR", 0) >= 0) &&
				(AutoTrackEnabled))
			{
				this.m_LBRstate = JTagOperation.DebugCtlMSR_LBR1;
				JTagOperation.OnDebugCtlMSR_LBR1Changed -= new JTagOperation.DebugCtlMSR_LBR1Delegate(JTagOperation_OnDebugCtlMSR_LBR1Changed);
				JTagOperation.DebugCtlMSR_LBR1 = true;
				JTagOperation.OnDebugCtlMSR_LBR1Changed += new JTagOperation.DebugCtlMSR_LBR1Delegate(JTagOperation_OnDebugCtlMSR_LBR1Changed);
			}
			// Restore LBR
			else if ((this.GridAutoTrack.CurrentCell.ColIndex == 2) &&
				(this.GridAutoTrack[1, 2].Text.IndexOf("rIP", 0) >= 0) &&
				(AutoTrackEnabled))
			{
				JTagOperation.OnDebugCtlMSR_LBR1Changed -= new JTagOperation.DebugCtlMSR_LBR1Delegate(JTagOperation_OnDebugCtlMSR_LBR1Changed);
				JTagOperation.DebugCtlMSR_LBR1 = this.m_LBRstate;
				JTagOperation.OnDebugCtlMSR_LBR1Changed += new JTagOperation.DebugCtlMSR_LBR1Delegate(JTagOperation_OnDebugCtlMSR_LBR1Changed);
			}
			RefreshGrid();
		}
		/// <summary>
		/// Forwards opcode edits from a grid cell object to whoever subscribed to
		/// OnGridMemDataChanged.
		/// </summary>
		private void MemObjectDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			if (OnGridMemDataChanged != null)
				OnGridMemDataChanged(gridObject, e);
		}

		/// <summary>
		/// Reports the page information for the activated row's address. The row must carry an
		/// address Tag.
		/// </summary>
		private void GridMemData_CurrentCellActivated(object sender, EventArgs e)
		{
			if (OnGridCellActivated != null)
				OnGridCellActivated(GridMemData, m_controller.GetAddrPageInfo((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag));
		}

		// Make sure that the cells in the mnemonic column are skipped
		private void GridMemData_CurrentCellMoved(object sender, GridCurrentCellMovedEventArgs e)
		{
			// Moving into the mnemonic column jumps to the opcodes column of the next row. Landing
			// on row 7, column 4 moves the cursor to row 8, column 3.
			if (GridMemData.CurrentCell.ColIndex == c_MnemonicCol)
			{
				GridMemData.CurrentCell.MoveTo(GridMemData.CurrentCell.RowIndex + 1, c_OpCodesCol);
			}
		}

		/// <summary>
		/// Toggles the opcode column. SetColWidths hides it by setting its width to 0.
		/// </summary>
		protected void menuItemDisplayOpcode_Click(object sender, System.EventArgs e)
		{
			m_miDisplayOpcode.Checked = !m_miDisplayOpcode.Checked;
			m_displayOpcode = m_miDisplayOpcode.Checked;
			SetColWidths();
		}

		protected void menuItemStepInto_Click(object sender, System.EventArgs e)
		{
			m_controller.SingleStep();
		}

		protected void menuItemStepOver_Click(object sender, System.EventArgs e)
		{
			m_controller.StepOver(m_ExitCommand, m_csripAddr);
		}

		protected void menuItemJumpRIP_Click(object sender, System.EventArgs e)
		{
			m_controller.JumpRIPToNextRow(m_csripAddr);
		}

		protected void menuItemRunToCursor_Click(object sender, System.EventArgs e)
		{
			// Each handler below passes the linear address stored in the current row's
			// breakpoint-column Tag. OnMenuPopup only attaches the breakpoint handlers when that
			// row is in range.
			m_controller.RunToCursor((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag, m_ExitCommand);
		}

		private void menuItemInsertHwBp_Click(object sender, System.EventArgs e)
		{
			m_controller.InsertHwBp((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag);
		}

		private void menuItemRemoveHwBp_Click(object sender, System.EventArgs e)
		{
			m_controller.RemoveHwBp((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag);
		}

		private void menuItemEnableHwBp_Click(object sender, System.EventArgs e)
		{
			m_controller.EnableHwBp((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag);
		}

		private void menuItemDisableHwBp_Click(object sender, System.EventArgs e)
		{
			m_controller.DisableHwBp((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag);
		}

		private void menuItemInsertSwBp_Click(object sender, System.EventArgs e)
		{
			m_controller.InsertSwBp((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag);
		}

		private void menuItemRemoveSwBp_Click(object sender, System.EventArgs e)
		{
			m_controller.RemoveSwBp((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag);
		}

		private void menuItemEnableSwBp_Click(object sender, System.EventArgs e)
		{
			m_controller.EnableSwBp((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag);
		}

		private void menuItemDisableSwBp_Click(object sender, System.EventArgs e)
		{
			m_controller.DisableSwBp((ulong)GridMemData[GridMemData.CurrentCell.RowIndex, c_BpCol].Tag);
		}

		/// <summary>
		/// Reader mode disables every input control and sets the grid to read-only. PopulateRow
		/// also reads the controller's ReaderMode to lock the opcode cells.
		/// </summary>
		public void SetReaderMode(bool readerMode)
		{
			MemAddrInput.Enabled = !readerMode;
			buBreakpoints.Enabled = !readerMode;
			GridAutoTrack.Enabled = !readerMode;
			buMemOperandInfo.Enabled = !readerMode;
			if (readerMode == true)
			{
				GridMemData.SetViewState(HDTGridState.READONLY);
			}
			else
			{
				GridMemData.SetViewState(HDTGridState.NORMAL);
			}
		}
		#endregion
		#region public methods

		/// <summary>
		/// AutoRefresh already refreshes the grid when auto-track is on. The refresh here only
		/// covers the tracking-off case, so the grid is refreshed exactly once either way.
		/// </summary>
		public void RefreshGrid()
		{
			if (!AutoRefresh())
			{
				RefreshVirtualGrid();
			}
		}

		private void RefreshVirtualGrid()
		{
			GridMemData.BeginUpdate();
			SetColWidths();
			// Setting the row count to 0 and then back to InstructionCount makes the grid drop its
			// cached rows. The buffer is then rebound, so the next paint pulls fresh 50-row blocks
			// through GetGridBuf.
			GridMemData.RowCount = 0;
			GridMemData.RowCount = this.m_controller.InstructionCount;
			GridMemData.SetBufferSize(50, gridBufDelegate);
			GridMemData.EndUpdate();
			GridMemData.Refresh();
		}

		public int InstructionCount
		{
			get { return m_controller.InstructionCount; }
		}

		public HDTGridControl DisplayGrid
		{
			get { return GridMemData; }
		}

		public void LoadBuffer(FileStream fs)
		{
			// The controller loads the file using the current address inputs. The byte count it
			// reports is copied back into MemAddrInput so both show the same range.
			m_controller.LoadBuffer(MemAddrInput.GetMemInputs(), fs);
			MemAddrInput.NumOfBytes = m_controller.NumBytes;
		}

		/// <summary>
		/// Writes the address inputs as a header when they are visible, then hands the rows to a
		/// progress controller. It calls SaveToTextDelegate in steps of 50 rows with the writer as
		/// its Tag.
		/// </summary>
		public void SaveToTextFile(StreamWriter streamWriter)
		{
			if (MemAddrInput.Visible)
			{
				streamWriter.WriteLine(MemAddrInput.GetDisplayString() + Environment.NewLine);
			}
      SmartProgressController pc = new SmartProgressController(this.GridMemData.RowCount, 50, new WorkDelegate(SaveToTextDelegate), null);
			pc.ProgressTitle = "Saving to text file";
			pc.Tag = streamWriter;
			pc.StartProgress();
		}

    /// <summary>
    /// Writes up to 50 grid rows per call, starting after the rows already done. With 120 rows and
    /// 100 done, stop is 120 and rows 101 to 120 are written. Columns 2 to ColCount - 1 are
    /// written, which leaves out the breakpoint icon column and the last column.
    /// </summary>
    protected void SaveToTextDelegate(ProgressEventArgs e)
    {
      if (!e.WorkIsCancelled && !e.WorkIsDone)
      {
        int stop = 0;
        if (e.OverallCompletedWork + 50 > GridMemData.RowCount)
        {
          stop = GridMemData.RowCount;
        }
        else
        {
          stop = e.OverallCompletedWork + 50;
        }
        StreamWriter writer = e.Tag as StreamWriter;
        for (int inOffset = e.OverallCompletedWork + 1; inOffset <= stop; inOffset++)
        {
          // Skip the check symbol
          // Down the row
          for (int j = 2; j < this.GridMemData.ColCount; j++)
          {
          writer.Write(GridMemData[inOffset, j].Text + "  ");
          }
          // End of row
          writer.WriteLine("");
        }
      }
    }

		/// <summary>
		/// Clears the listener's page information with an empty string. The address input's byte
		/// count is only updated when the controller reports a positive count.
		/// </summary>
		public void UpdateThingsAfterRead()
		{
			if (OnGridCellActivated != null)
				OnGridCellActivated(GridMemData, "");

			if (m_controller.NumBytes > 0)
			{
				this.MemAddrInput.NumOfBytes = m_controller.NumBytes;
			}
			RefreshGrid();
		}

		/// <summary>
		/// Sets MemAddrInput to start numBytesbBeforeCSrIP bytes before CS:rIP and to read
		/// numBytesToRead bytes. Nothing is read here.
		/// </summary>
		public void SetStartAddrBeforeCSrIP(uint numBytesToRead, int numBytesbBeforeCSrIP)
		{
			MemAddrInput.StartAddressBeforeCSrIP(numBytesbBeforeCSrIP);
			MemAddrInput.NumOfBytes = numBytesToRead;
		}

		/// <summary>
		/// With symbols enabled, the path must be longer than one character. Otherwise the method
		/// fails, leaving a message in the controller's ErrorMessage, which AutoRefresh shows.
		/// </summary>
		public bool ReadTarget()
		{
			WinSymbolSupportInfo winSym = new WinSymbolSupportInfo();
      
			if (cbEnableSymbol.Checked == true)
			{
				winSym.Enabled = true;
        if (tbSymbolPath.Text.Length > 1)
        {
          winSym.SymbolPath = tbSymbolPath.Text;
        }
        else
        {
          m_controller.ErrorMessage = "Make sure symbol file path is selected";
          return false;        
        }
			}
			return m_controller.ReadTarget(MemAddrInput.GetMemInputs(), winSym);
		}

	  public void ShowSymbolsPanel(bool enableSymCtrlPane)
		{
			paSymbolControls.Visible = enableSymCtrlPane;
			if (enableSymCtrlPane)
			{
				//call this to make sure grid update every time
				cbEnableSymbol.CheckState = CheckState.Unchecked;
				// The handler is called directly because CheckedChanged does not fire when the box
				// was already unchecked. This makes sure the path controls end up disabled.
				cbEnableSymbol_CheckedChanged(this.cbEnableSymbol, null);
			}
		}

		/// <summary>
		/// The setter does not set base.ContextMenu. It stores the menu, appends this control's
		/// items and attaches the menu to GridMemData, so the getter returns whatever the base
		/// control holds.
		/// </summary>
		public override ContextMenu ContextMenu
		{
			set
			{
				contextMenu1 = value;
				InitContextMenu();
			}
			get { return base.ContextMenu; }
		}

		public string SelectedAutoTrack
		{
			get { return GridAutoTrack[1, 2].Text; }
		}

		/// <summary>
		/// Backed by the text of the checkbox cell. Only "0" means off; any other text, an empty
		/// one included, counts as on.
		/// </summary>
		public bool AutoTrackEnabled
		{
			get
			{
				if (GridAutoTrack[1, 1].Text == "0")
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set
			{
				if (value)
				{
					GridAutoTrack[1, 1].Text = "1";
				}
				else
				{
					GridAutoTrack[1, 1].Text = "0";
				}
			}
		}

		/// <summary>
		/// Hides or shows the Breakpoints button, the Mem Operand Info button and the auto-track
		/// cells together. Hiding the auto-track grid does not change its checkbox value.
		/// </summary>
		public virtual bool ButtonsVisible
		{
			set
			{
				this.buBreakpoints.Visible = value;
				this.buMemOperandInfo.Visible = value;
				this.GridAutoTrack.Visible = value;
			}
		}

		public virtual MemoryAddressInput.MemAddrInputControlData MemAddrInputControlData
		{
			get { return MemAddrInput.GetControlData(); }
			set { MemAddrInput.SetControlData(value); }
		}

		public void SetMemoryInputs(MemoryInputs inputs)
		{
			MemAddrInput.SetMemInputs(inputs);
		}

		public MemoryInputs GetMemoryInputs()
		{
			return MemAddrInput.GetMemInputs(false);
		}

		public string GetMemoryInputsDisplayString()
		{
			return MemAddrInput.GetDisplayString();
		}

		/// <summary>
		/// With the input panel visible, the grid panel is placed 2 pixels below it. Hidden, the
		/// grid panel moves to the top.
		/// </summary>
		public bool ShowMemAddressInput
		{
			set
			{
				paInput.Visible = value;
				if (paInput.Visible)
				{
					paInput.Location = new Point(0, 0);
					paView.Location = new Point(0, paInput.Size.Height + 2);
				}
				else
				{
					paView.Location = new Point(0, 0);
				}
			}
			get
			{
				return paInput.Visible;
			}
		}

		/// <summary>
		/// In virtual mode a refresh rebuilds the cells through SetCellProperties, which reads
		/// m_ShowGridline. In non-virtual mode UpdateGridLines rewrites the borders in place.
		/// </summary>
		public bool ShowGridline
		{
			set
			{
				m_ShowGridline = value;
				if (m_virtualMode == true)
				{
					RefreshGrid();
				}
				else
				{
					UpdateGridLines();
				}
			}
		}
		#endregion
	}
}
