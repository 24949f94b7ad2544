/*
 * Edits one if...then Clause through two grids: the If grid holds one IfExpression per row and the
 * Then grid holds one ThenAction per row. On construction DisplayClause rebuilds the rows from the
 * clause, first calling SetupGridIf or SetupGridThen and then replaying each stored selection
 * through the two HandleComboBoxSelection methods. Those methods retype the dependent cells
 * (register combos, hex text boxes, memory or file buttons) and disable the cells an item or
 * action does not use. User edits reach the same handlers through the CurrentCellChanged and
 * CellButtonClicked events with comboBoxAction true, which also opens the memory, PCI, file and
 * feature dialogs. Between events, each cell's Tag, ValueMember and Description carry the selected
 * index, the chosen object and the list a combo was built from; on OK SaveClause validates the
 * rows, copies them back into the clause and trims surplus entries.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Features.SaveTextReportsFeature;
using LANLETRA.HDT.Features.PCIDeviceSearch;
using PCIDevices = LANLETRA.HDT.Functions.PCIDevices;

namespace LANLETRA.HDT.Features.EventsTrigger
{
	/// <summary>
	/// This form allows the user to define an if ... then clause (Clause object).
	/// </summary>
	public class ClauseDefinitionForm : Form 
	{
		/// <summary>
		/// Open-file filter shared by the Run Perl File combo choice and by that action's file
		/// button, so both dialogs list only .pl files.
		/// </summary>
		private const string PERL_FILE_FILTER = "Perl File (*.pl)|*.pl";
		/// <summary>
		/// Grid column numbers of the If grid, matching the headers laid out in SetColHeaders;
		/// column 0 is the hidden row header, so AND_OR is 1. The button-click handler compares
		/// e.ColIndex with these values, but the other methods use the raw numbers, so moving a
		/// column means changing both.
		/// </summary>
		public enum IF_COL 
		{
			AND_OR = 1,
			NODE = 2,
			CORE = 3,
			ITEM = 4,
			REG_ADDR = 5,
			OPERATOR = 6,
			MATCH_ITEM = 7,
			MATCH_REG_ADDR = 8,
			MASK = 9,
			REM_BUTTON = 10,
			ADD_BUTTON = 11
		}

		/// <summary>
		/// Column numbers of the Then grid. It has no AND/OR column, so Node is 1, and the Rem and
		/// Add buttons are 8 and 9, the last two of its nine columns.
		/// </summary>
		public enum THEN_COL 
		{
			NODE = 1,
			CORE = 2,
			ACTION = 3,
			REG_ADDR = 4,
			DATA_ITEM = 5,
			DATA_REG_ADDR = 6,
			MASK = 7,
			REM_BUTTON = 8,
			ADD_BUTTON = 9
		}

		private System.Windows.Forms.Panel panelIf;
		private System.Windows.Forms.Panel panelThen;
		private System.Windows.Forms.Panel panelIfThen;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Panel panelLabelThen;
		private System.Windows.Forms.Label labelIf;
		private System.Windows.Forms.Panel panelLabelIf;
		private LANLETRA.HDT.HDTLib.HDTGridControl gridIf;
		private LANLETRA.HDT.HDTLib.HDTGridControl gridThen;
		private System.Windows.Forms.Splitter splitterIfThen;
		private System.Windows.Forms.Splitter splitterButtons;
		private System.Windows.Forms.Label labelThen;
		private System.Windows.Forms.Button buttonOK;
		/// <summary>
		/// Clause being edited. DisplayClause reads it and SaveClause writes into it in place, so
		/// Cancel leaves it untouched, but on a failed OK the rows validated before the first
		/// invalid one are already written.
		/// </summary>
		private Clause m_clause;
		/// <summary>
		/// Supplies the node, core, item, action, counter, state and register lists and temp files;
		/// its ReaderMode disables OK.
		/// </summary>
		private ETController m_controller;
		/// <summary>
		/// Node names with the any entry last. The first SetupGridIf call fetches it and both
		/// grids' handlers then share it, treating index Count - 1 as the any node, so the Then
		/// grid also depends on it.
		/// </summary>
		private StringCollection m_ifNodeList = null;
		private StringCollection m_ifItemList = null;
		/// <summary>
		/// Data item names, shared by the If match-item column and the Then item column; whichever
		/// setup method runs first loads it.
		/// </summary>
		private StringCollection m_matchItemList = null;
		/// <summary>
		/// Operator names; unlike the other lists it is fetched from the clause again on each
		/// SetupGridIf call when a clause is present.
		/// </summary>
		private StringCollection m_ifOperList = null;
		private StringCollection m_actionList = null;

		// Required designer variable.
		private System.Windows.Forms.ContextMenu contextMenu2;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor for this form
		/// </summary>
		/// <param name="objClause">Clause to analyze</param>
		/// <param name="controller">Encapsulates code to set up the grid and cells in the cell</param>
		public ClauseDefinitionForm(Clause objClause, ETController controller)
		{
			// The order here matters: the designer controls must exist before the grids are
			// configured, the column layout must be in place before DisplayClause fills rows, and
			// DisplayClause needs both fields set. In reader mode only Cancel, which carries
			// DialogResult.Cancel, can close the form, because ControlBox is off and OK is
			// disabled.
			InitializeComponent();

			m_clause = objClause;
			m_controller = controller;

			// hide display size in grids
			gridIf.ShowDisplaySize(false);
			gridThen.ShowDisplaySize(false);
			SetColHeaders();
			DisplayClause();
			if (m_controller.ReaderMode)
			{
				buttonOK.Enabled = false;
			}
		}
		
		/// <summary>
		/// Sets the column count, header text and width of each grid and hides column 0, so data
		/// starts at column 1: 11 columns in the If grid and 9 in the Then grid.
		/// SetupAddRemButtonCell relies on Rem and Add being the last two columns, and
		/// DisableColumns callers use ColCount - 2 as the last operand column (9 in the If grid, 7
		/// in the Then grid).
		/// </summary>
		protected void SetColHeaders()
		{
			// if column
			gridIf.Cols.Hidden[0] = true;
			gridIf.ColCount = 11;
			gridIf[0,1].Text = " ";
			gridIf.ColWidths[1] = 35;
			gridIf[0,2].Text = "Node";
			gridIf.ColWidths[2] = 48;
			gridIf[0,3].Text = "Core";
			gridIf.ColWidths[3] = 48;
			gridIf[0,4].Text = "Item";
			gridIf.ColWidths[4] = 80;
			gridIf[0,5].Text = "Reg/Addr";
			gridIf.ColWidths[5] = 150;
			gridIf[0,6].Text = "Oper";
			gridIf.ColWidths[6] = 40;
			gridIf[0,7].Text = "Match Item";
			gridIf.ColWidths[7] = 85;
			gridIf[0,8].Text = "Match Reg/Addr";
			gridIf.ColWidths[8] = 150;
			gridIf[0,9].Text = "Mask";
			gridIf.ColWidths[9] = 140;
			gridIf[0,10].Text = " ";
			gridIf.ColWidths[10] = 40;
			gridIf[0,11].Text = " ";
			gridIf.ColWidths[11] = 40;

			// then column
			gridThen.Cols.Hidden[0] = true;
			gridThen.ColCount = 9;
			gridThen[0,1].Text = "Node";
			gridThen.ColWidths[1] = 48;
			gridThen[0,2].Text = "Core";
			gridThen.ColWidths[2] = 48;
			gridThen[0,3].Text = "Action";
			gridThen.ColWidths[3] = 100;
			gridThen[0,4].Text = "Reg/Addr";
			gridThen.ColWidths[4] = 170;
			gridThen[0,5].Text = "Item";
			gridThen.ColWidths[5] = 100;
			gridThen[0,6].Text = "Data";
			gridThen.ColWidths[6] = 150;
			gridThen[0,7].Text = "Mask";
			gridThen.ColWidths[7] = 140;
			gridThen[0,8].Text = " ";
			gridThen.ColWidths[8] = 40;
			gridThen[0,9].Text = " ";
			gridThen.ColWidths[9] = 40;
		}

		/// <summary>
		///  This method populates the table on the If screen
		/// </summary>
		/// <param name="nRow">If grid row to set up</param>
		protected void SetupGridIf(int nRow)
		{
			// Without a controller no lists can be loaded, so the row stays an empty grid row.
			if (m_controller == null)
				return;

			// setup the command button column
			if (nRow > 1)
			{
				// Rows after the first get a flat push button in column 1 that holds the shared
				// AND/OR text; row 1 has none because no operator joins it to an earlier
				// expression. Row 2 starts as AND and later rows copy the row above, so all rows
				// carry the same operator.
				gridIf[nRow,1].CellType = "PushButton";
				gridIf[nRow,1].CellAppearance = GridCellAppearance.Flat;
			}

			// set up the and or column
			if (nRow > 2)
				gridIf[nRow,1].Description = gridIf[nRow-1,1].Description;
			else if (nRow == 2)
				gridIf[nRow,1].Description = "AND";

			// set up the node column
			if (m_ifNodeList == null)
			{
				// Loaded once and reused by later rows and by the Then grid handlers, which index
				// it without loading it themselves.
				m_ifNodeList = m_controller.NodeList(true);
			}
			gridIf[nRow,2].CellType = "ComboBox";
			gridIf[nRow,2].HorizontalAlignment = GridHorizontalAlignment.Left;
			gridIf[nRow,2].ChoiceList = m_ifNodeList;
			// Every newly set-up row starts on the first node.
			gridIf[nRow,2].Text = m_ifNodeList[0];
			gridIf[nRow,2].ExclusiveChoiceList = true;

			// set up the core column
			gridIf[nRow,3].CellType = "ComboBox";
			gridIf[nRow,3].HorizontalAlignment = GridHorizontalAlignment.Left;
			gridIf[nRow,3].ExclusiveChoiceList = true;

			// force invokation of handle selection method
			gridIf_HandleComboBoxSelection(nRow, 2, m_ifNodeList[0], 0, false, null);
			// The node replay just above fills the core ChoiceList, which is why the first core
			// can only be picked now; the replay after it stores the core index in ValueMember.
			// Both replays pass comboBoxAction false, so no dialog opens and nothing is propagated
			// to other rows.
			gridIf[nRow,3].Text = gridIf[nRow,3].ChoiceList[0];
			gridIf_HandleComboBoxSelection(nRow, 3, gridIf[nRow,3].ChoiceList[0], 0, false, null);

			// set up the item column
			if (m_ifItemList == null)
			{
				// Item names are loaded once and shared by later rows.
				m_ifItemList = m_controller.IfItemList;
			}
			gridIf[nRow,4].CellType = "ComboBox";
			gridIf[nRow,4].HorizontalAlignment = GridHorizontalAlignment.Left;
			gridIf[nRow,4].ChoiceList = m_ifItemList;
			gridIf[nRow,4].ExclusiveChoiceList = true;


			// set up the Operator List
			if (m_clause != null)
			{
				// The operator choices come from the clause, so they are the same for every row of
				// that clause.
				m_ifOperList = m_clause.GetIfOperatorList();
			}
			gridIf[nRow,6].CellType = "ComboBox";
			gridIf[nRow,6].HorizontalAlignment = GridHorizontalAlignment.Left;
			gridIf[nRow,6].ChoiceList = m_ifOperList;
			gridIf[nRow,6].ExclusiveChoiceList = true;


			// set up the match item column
			if (m_matchItemList == null)
			{
				m_matchItemList = m_controller.DataItemList;
			}
			gridIf[nRow,7].CellType = "ComboBox";
			gridIf[nRow,7].HorizontalAlignment = GridHorizontalAlignment.Left;
			gridIf[nRow,7].ChoiceList = m_matchItemList;
			gridIf[nRow,7].ExclusiveChoiceList = true;

			// set up the mask column
			gridIf.AddHDTGridObject(nRow,9,new HDTGridTextBoxObject("HHHHHHHHHHHHHHHH"));

			// set up the add and remove columns
			SetupAddRemButtonCell(gridIf, nRow, "Remove");
		}

		/// <summary>
		///  This method populates the table on the Then screen
		/// </summary>
		/// <param name="nRow">Then grid row to set up</param>
		protected void SetupGridThen(int nRow)
		{
			// set up the node column
			StringCollection nodeList = m_controller.NodeList(true);
			// Unlike the If grid, the node list is fetched again for each Then row instead of
			// being cached; it includes the any entry.
			gridThen[nRow,1].CellType = "ComboBox";
			gridThen[nRow,1].HorizontalAlignment = GridHorizontalAlignment.Left;
			gridThen[nRow,1].ChoiceList = nodeList;
			gridThen[nRow,1].Text = nodeList[0];
			gridThen[nRow,1].ExclusiveChoiceList = true;

			// set up the core column
			gridThen[nRow,2].CellType = "ComboBox";
			gridThen[nRow,2].HorizontalAlignment = GridHorizontalAlignment.Left;
			gridThen[nRow,2].ExclusiveChoiceList = true;

			// force invokation of handle selection method
			gridThen_HandleComboBoxSelection(nRow, 1, nodeList[0], 0, false, null);
			// Same ordering as in SetupGridIf: the node replay builds the core ChoiceList before
			// the first core can be selected and recorded.
			gridThen[nRow,2].Text = gridThen[nRow,2].ChoiceList[0];
			gridThen_HandleComboBoxSelection(nRow, 2, gridThen[nRow,2].ChoiceList[0], 0, false, null);

			// set up the action column
			if (m_actionList == null)
			{
				// Action names are loaded once and reused by later rows.
				m_actionList = m_controller.ThenActionList;
			}
			gridThen[nRow,3].CellType = "ComboBox";
			gridThen[nRow,3].HorizontalAlignment = GridHorizontalAlignment.Left;
			gridThen[nRow,3].ChoiceList = m_actionList;
			gridThen[nRow,3].ExclusiveChoiceList = true;

			// set up the item column
			if (m_matchItemList == null)
			{
				// Shares m_matchItemList with the If match-item column, so whichever grid sets up
				// a row first loads it.
				m_matchItemList = m_controller.DataItemList;
			}
			gridThen[nRow,5].CellType = "ComboBox";
			gridThen[nRow,5].HorizontalAlignment = GridHorizontalAlignment.Left;
			gridThen[nRow,5].ChoiceList = m_matchItemList;
			gridThen[nRow,5].ExclusiveChoiceList = true;

			// set up the data reg addr column
			gridThen.AddHDTGridObject(nRow,6,new HDTGridTextBoxObject("HHHHHHHHHHHHHHHH"));

			// set up the mask column
			gridThen.AddHDTGridObject(nRow,7,	new HDTGridTextBoxObject("HHHHHHHHHHHHHHHH"));

			// set up the add and remove columns
			SetupAddRemButtonCell(gridThen, nRow, "Remove");
		}


		/// <summary>
		/// Displays the clause to the grids
		/// </summary>
		protected void DisplayClause()
		{
			// With no clause, no rows are built and the grids keep their designer state.
			if (m_clause == null)
			{
				return;
			}
			int nClauseIfCount = m_clause.IfExpressionCount;
			int nClauseThenCount = m_clause.ThenActionCount;
			// Grid row counts come straight from the clause. Grid rows are 1-based while clause
			// indexes are 0-based, hence nRow - 1 below; a clause with no expressions or actions
			// leaves that grid empty.
			gridIf.RowCount = nClauseIfCount;
			gridThen.RowCount = nClauseThenCount;

			for (int nRow = 1; nRow <= nClauseIfCount; nRow++)
			{
				// SetupGridIf first resets the row to defaults (first node, first core); the
				// stored values then overwrite them.
				SetupGridIf(nRow);
				IfExpression ifexpr = m_clause.GetIfExpression(nRow-1);
				if (nRow > 1)
					gridIf[nRow,1].Description = m_clause.IfLogicOperator;
				// A negative Node or Core is what SaveClause writes for a disabled cell, so the
				// default stays. Otherwise the stored index selects the text and is replayed so
				// that the core list follows the node.
				if (ifexpr.Node >= 0)
				{
					gridIf[nRow,2].Text = m_ifNodeList[ifexpr.Node];
					gridIf_HandleComboBoxSelection(nRow, 2, gridIf[nRow,2].Text, ifexpr.Node, false, null);
				}
				if (ifexpr.Core >= 0)
				{
					gridIf[nRow,3].Text = gridIf[nRow,3].ChoiceList[ifexpr.Core];
					gridIf_HandleComboBoxSelection(nRow, 3, gridIf[nRow,3].Text, ifexpr.Core, false,null);
				}
				// The item text must be in place before its handler runs, because the handler
				// retypes columns 5 to 9 from it. ifObj is passed so that a register, memory or
				// PCI cell adopts the stored object instead of defaulting to the first entry.
				gridIf[nRow,4].Text = ifexpr.LeftItem;
				object ifObj = null;
				if (ifexpr.LeftObj is ArrayList)
				{
					// LeftObj may be the nested list built by GetObjectList. Its first listed
					// node's first core entry stands for the whole set when the cell is rebuilt.
					ifObj = FirstListedObject(ifexpr.LeftObj as ArrayList);
				}
				else
				{
					ifObj = ifexpr.LeftObj;
				}
				gridIf_HandleComboBoxSelection(nRow, 4, ifexpr.LeftItem, ifexpr.LeftItemIdx, false, ifObj);
				// Columns that the item handler disabled are skipped. The value is written in the
				// form the cell now has: masked data for a hex text box, Description for a memory
				// or file button, Text for a combo. The column handler then records the index, and
				// with comboBoxAction false it leaves the Tag that the item handler set.
				if (gridIf[nRow,5].Enabled)
				{
					if (gridIf[nRow,5].Tag is HDTGridObject)
					{
						((HDTGridObject)(gridIf[nRow,5].Tag)).Data = HDTMaskEdit.MaskData(ifexpr.LeftRegAddr, gridIf[nRow,5].MaskEdit.Mask);
					}
					else if ("PushButton" == gridIf[nRow,5].CellType)
					{
						gridIf[nRow,5].Description = ifexpr.LeftRegAddr;
					}
					else
					{
						gridIf[nRow,5].Text = ifexpr.LeftRegAddr;
					}
					gridIf_HandleComboBoxSelection(nRow, 5, ifexpr.LeftRegAddr, ifexpr.LeftRegAddrIdx, false, ifObj);
				}
				// The operator is restored only if the item left that column enabled; TRUE and
				// FALSE disable it.
				if (gridIf[nRow,6].Enabled)
				{
					gridIf[nRow,6].Text = ifexpr.Operator;
				}
				// The match item is replayed with its own stored object, so the right-hand cell is
				// rebuilt just like the left one.
				if (gridIf[nRow,7].Enabled)
				{

					gridIf[nRow,7].Text = ifexpr.RightItem;
					if (ifexpr.RightObj is ArrayList)
					{
						ifObj = FirstListedObject(ifexpr.RightObj as ArrayList);
					}
					else
					{
						ifObj = ifexpr.RightObj;
					}
					gridIf_HandleComboBoxSelection(nRow, 7, ifexpr.RightItem, ifexpr.RightItemIdx,false,ifObj);
				}
				if (gridIf[nRow,8].Enabled)
				{
					if (gridIf[nRow,8].Tag is HDTGridObject)
					{
						((HDTGridObject)(gridIf[nRow,8].Tag)).Data = HDTMaskEdit.MaskData(ifexpr.RightRegAddr, gridIf[nRow,8].MaskEdit.Mask);
					}
					else if ("PushButton" == gridIf[nRow,8].CellType)
					{
						gridIf[nRow,8].Description = ifexpr.RightRegAddr;
					}
					else
					{
						gridIf[nRow,8].Text = ifexpr.RightRegAddr;
					}
					gridIf_HandleComboBoxSelection(nRow, 8, ifexpr.RightRegAddr, ifexpr.RightRegAddrIdx,false,ifObj);
				}
				// The mask is shown as upper-case hex. The cast to long keeps all 64 bits: a mask
				// of 0xFF shows as FF, and an all-ones mask becomes -1, which Convert.ToString in
				// base 16 writes as sixteen F digits.
				if (gridIf[nRow,9].Enabled)
				{
					if (gridIf[nRow,9].Tag is HDTGridObject)
					{
						((HDTGridObject)(gridIf[nRow,9].Tag)).Data = HDTMaskEdit.MaskData(Convert.ToString((long) ifexpr.Mask, 16).ToUpper(), gridIf[nRow,9].MaskEdit.Mask);
					}
					else
					{
						gridIf[nRow,9].Text = HDTMaskEdit.MaskData(Convert.ToString((long) ifexpr.Mask, 16).ToUpper(), gridIf[nRow,9].MaskEdit.Mask);
					}
				}
			}

			// Then rows are rebuilt the same way; node text comes from m_ifNodeList, the list
			// loaded while the If rows were set up.
			for (int nRow = 1; nRow <= nClauseThenCount; nRow++)
			{
				SetupGridThen(nRow);
				ThenAction thenaction = m_clause.GetThenAction(nRow-1);
				if (thenaction.Node >= 0)
				{
					gridThen[nRow,1].Text = m_ifNodeList[thenaction.Node];
					gridThen_HandleComboBoxSelection(nRow, 1, m_ifNodeList[thenaction.Node], thenaction.Node, false, null);
				}
				if (thenaction.Core >= 0)
				{
					gridThen[nRow,2].Text = gridThen[nRow,2].ChoiceList[thenaction.Core];
					gridThen_HandleComboBoxSelection(nRow, 2, gridThen[nRow,2].Text, thenaction.Core, false, null);
				}
				// The action text is set before its handler runs so that the handler takes the
				// matching switch branch and retypes columns 4 to 7.
				gridThen[nRow,3].Text = thenaction.Action;
				object tenObj = null;
				if (thenaction.ActionObj is ArrayList)
				{
					tenObj = FirstListedObject(thenaction.ActionObj as ArrayList);
				}
				else
				{
					tenObj = thenaction.ActionObj;
				}
				gridThen_HandleComboBoxSelection(nRow, 3, thenaction.Action, thenaction.ActionIdx, false, tenObj);
				if (gridThen[nRow,4].Enabled)
				{
					if (gridThen[nRow,4].Tag is HDTGridObject)
					{
						((HDTGridObject)(gridThen[nRow,4].Tag)).Data = HDTMaskEdit.MaskData(thenaction.ActionRegAddr, gridThen[nRow,4].MaskEdit.Mask);
					}
					else if ("PushButton" == gridThen[nRow,4].CellType)
					{
						gridThen[nRow,4].Description = thenaction.ActionRegAddr;
					}
					else
					{
						gridThen[nRow,4].Text = thenaction.ActionRegAddr;
					}
					gridThen_HandleComboBoxSelection(nRow, 4, thenaction.ActionRegAddr, thenaction.ActionRegAddrIdx,false, tenObj);
				}
				// The data item is restored only when the action left it enabled, as Write to GPR
				// does; operand-free actions such as Do Nothing disable columns 4 to 7.
				if (gridThen[nRow,5].Enabled)
				{
					gridThen[nRow,5].Text = thenaction.DataItem;
					if (thenaction.DataObj is ArrayList)
					{
						tenObj = FirstListedObject(thenaction.DataObj as ArrayList);
					}
					else
					{
						tenObj = thenaction.DataObj;
					}
					gridThen_HandleComboBoxSelection(nRow, 5, thenaction.DataItem, thenaction.DataItemIdx,false,tenObj);
				}
				if (gridThen[nRow,6].Enabled)
				{
					if (gridThen[nRow,6].Tag is HDTGridObject)
					{
						((HDTGridObject)(gridThen[nRow,6].Tag)).Data = HDTMaskEdit.MaskData(thenaction.DataRegAddr, gridThen[nRow,6].MaskEdit.Mask);
					}
					else if ("PushButton" == gridThen[nRow,6].CellType)
					{
						gridThen[nRow,6].Description = thenaction.DataRegAddr;
					}
					else
					{
						gridThen[nRow,6].Text = thenaction.DataRegAddr;
					}
					gridThen_HandleComboBoxSelection(nRow, 6, thenaction.DataRegAddr, thenaction.DataRegAddrIdx,false, tenObj);
				}
				if (gridThen[nRow,7].Enabled)
				{
					if (gridThen[nRow,7].Tag is HDTGridObject)
					{
						((HDTGridObject)(gridThen[nRow,7].Tag)).Data = HDTMaskEdit.MaskData(Convert.ToString((long) thenaction.Mask, 16).ToUpper(), gridThen[nRow,7].MaskEdit.Mask);
					}
					else
					{
						gridThen[nRow,7].Text = HDTMaskEdit.MaskData(Convert.ToString((long) thenaction.Mask, 16).ToUpper(), gridThen[nRow,7].MaskEdit.Mask);
					}
				}
			}
		}


		/// <summary>
		/// Saves the clause data on the Clause object.
		/// </summary>
		protected bool SaveClause()
		{
			// With no clause attached it reports success, so OK simply closes the form.
			if (m_clause == null)
			{
				return true;
			}
			int nIfRowCount = gridIf.RowCount;
			int nThenRowCount = gridThen.RowCount;
			// bDataValid is only ever set to false. After a row fails, later rows are still
			// checked and highlighted but no longer copied into the clause, and the trailing
			// removal steps are skipped.
			bool bDataValid = true;

			// The pulse flag is recomputed from the Then rows below; starting at false means
			// removing the last Pulse Trigger Out action clears it.
			m_clause.PulseTriggerOutUsed = false;
			for (int nRow = 1; nRow <= nIfRowCount; nRow++)
			{
				// An empty required cell turns light blue and a filled one white, so a second OK
				// also clears highlights the user has since fixed. The item column is checked on
				// every row, whatever else is disabled.
				if ("" == gridIf[nRow,4].Text)
				{
					gridIf[nRow,4].BackColor = Color.LightBlue;
					bDataValid = false;
				}
				else
				{
					gridIf[nRow,4].BackColor = Color.White;
				}
				// Button cells (memory, file) keep their value in Description and other cells keep
				// it in Text, so emptiness is tested on whichever one the cell type uses. A
				// disabled cell takes the white branch and is never required.
				if (gridIf[nRow,5].Enabled &&
					(("PushButton" != gridIf[nRow,5].CellType && "" == gridIf[nRow,5].Text) ||
					("PushButton" == gridIf[nRow,5].CellType && "" == gridIf[nRow,5].Description)))
				{
					gridIf[nRow,5].BackColor = Color.LightBlue;
					bDataValid = false;
				}
				else
				{
					gridIf[nRow,5].BackColor = Color.White;
				}
				if (gridIf[nRow,6].Enabled && "" == gridIf[nRow,6].Text)
				{
					gridIf[nRow,6].BackColor = Color.LightBlue;
					bDataValid = false;
				}
				else
				{
					gridIf[nRow,6].BackColor = Color.White;
				}
				if (gridIf[nRow,7].Enabled && "" == gridIf[nRow,7].Text)
				{
					gridIf[nRow,7].BackColor = Color.LightBlue;
					bDataValid = false;
				}
				else
				{
					gridIf[nRow,7].BackColor = Color.White;
				}
				if (gridIf[nRow,8].Enabled &&
					(("PushButton" != gridIf[nRow,8].CellType && "" == gridIf[nRow,8].Text) ||
					("PushButton" == gridIf[nRow,8].CellType && "" == gridIf[nRow,8].Description)))
				{
					gridIf[nRow,8].BackColor = Color.LightBlue;
					bDataValid = false;
				}
				else
				{
					gridIf[nRow,8].BackColor = Color.White;
				}

				if (bDataValid)
				{
					IfExpression ifexpr;
					// Rows up to the clause's current count overwrite existing expressions in
					// place; extra rows are appended as new expressions.
					if (nRow <= m_clause.IfExpressionCount)
					{
						ifexpr = m_clause.GetIfExpression(nRow-1);
					}
					else
					{
						ifexpr = new IfExpression();
						m_clause.AddIfExpression(ifexpr);
					}
					// handle column 1
					try
					{
						// Every row writes the same clause-wide operator, so the column 1
						// Description of the last row that gets here is the value that remains.
						m_clause.IfLogicOperator = gridIf[nRow,1].Description;
						// A disabled node or core is stored as -1, which DisplayClause reads as
						// leaving the default.
						if (gridIf[nRow,2].Enabled)
						{
							// ValueMember holds the selected index as base-10 text; a value that
							// cannot be parsed throws, and the catch below marks the data invalid.
							ifexpr.Node = Convert.ToInt32(gridIf[nRow,2].ValueMember,10);
						}
						else
						{
							ifexpr.Node = -1;
						}
						if (gridIf[nRow,3].Enabled)
						{
							ifexpr.Core = Convert.ToInt32(gridIf[nRow,3].ValueMember,10);
						}
						else
						{
							ifexpr.Core = -1;
						}
						ifexpr.LeftItemIdx = Convert.ToInt32(gridIf[nRow,4].ValueMember,10);
						ifexpr.LeftItem    = gridIf[nRow,4].Text;
						ifexpr.LeftRegAddrIdx = Convert.ToInt32(gridIf[nRow,5].ValueMember,10);
						// The address text is read from Description for buttons, unmasked to plain
						// hex for HDT text-box cells, and taken from Text for combos.
						if ("PushButton" == gridIf[nRow,5].CellType)
						{
							ifexpr.LeftRegAddr = gridIf[nRow,5].Description;
						}
						else if ("HDTViewCell" == gridIf[nRow,5].CellType)
						{
							ifexpr.LeftRegAddr = HDTMaskEdit.UnmaskedData(gridIf[nRow,5].Text, gridIf[nRow,5].MaskEdit.Mask);
						}
						else
						{
							ifexpr.LeftRegAddr    = gridIf[nRow,5].Text;
						}
						// The Tag holds the chosen Register, MemoryInputs, PCI register or PCI
						// cell; HDTGridObject tags belong to text boxes and are not stored. For an
						// any node or core, GetObjectList expands the object into a per-node,
						// per-core list; for a specific node and core it returns null and the
						// single object is kept.
						ifexpr.LeftObj = null;
						object obj = gridIf[nRow,5].Tag;
						if (obj != null && !(obj is HDTGridObject))
						{
							ifexpr.LeftObj = GetObjectList(ifexpr.Node, ifexpr.Core, obj);
							if (ifexpr.LeftObj == null)
							{
								ifexpr.LeftObj = obj;
							}
						}
						ifexpr.Operator		  = gridIf[nRow,6].Text;
						ifexpr.RightItemIdx	  = Convert.ToInt32(gridIf[nRow,7].ValueMember,10);
						ifexpr.RightItem	  = gridIf[nRow,7].Text;
						ifexpr.RightRegAddrIdx= Convert.ToInt32(gridIf[nRow,8].ValueMember,10);
						if ("PushButton" == gridIf[nRow,8].CellType)
						{
							ifexpr.RightRegAddr = gridIf[nRow,8].Description;
						}
						else if ("HDTViewCell" == gridIf[nRow,8].CellType)
						{
							ifexpr.RightRegAddr = HDTMaskEdit.UnmaskedData(gridIf[nRow,8].Text, gridIf[nRow,8].MaskEdit.Mask);
						}
						else
						{
							ifexpr.RightRegAddr   = gridIf[nRow,8].Text;
						}
						ifexpr.RightObj = null;
						obj = gridIf[nRow,8].Tag;
						if (obj != null && !(obj is HDTGridObject))
						{
							ifexpr.RightObj = GetObjectList(ifexpr.Node, ifexpr.Core, obj);
							if (ifexpr.RightObj == null)
							{
								ifexpr.RightObj = obj;
							}
						}
						// An empty mask cell leaves the expression's previous mask in place.
						if (gridIf[nRow,9].Text != "")
						{
							// The masked text is stripped back to hex digits and parsed as an
							// unsigned 64-bit value, so sixteen F digits give 0xFFFFFFFFFFFFFFFF.
							ifexpr.Mask = Convert.ToUInt64(HDTMaskEdit.UnmaskedData(gridIf[nRow,9].Text, gridIf[nRow,9].MaskEdit.Mask), 16);
						}
					}
					catch (Exception e)
					{
						// A conversion failure on any row is written to the console and makes the
						// whole save invalid.
						Console.WriteLine(e.ToString());
						bDataValid = false;
					}

				}
			}
			if (bDataValid)
			{
				// Surplus expressions are dropped only after a fully valid pass, working from the
				// end so that lower indexes stay in place: with 4 stored expressions and 2 grid
				// rows, index 3 is removed and then index 2.
				for (int nRow = m_clause.IfExpressionCount - 1; nRow >= nIfRowCount; nRow--)
				{
					m_clause.RemoveIfExpression(nRow);
				}
			}

			// Process the then data
			for (int nRow = 1; nRow <= nThenRowCount; nRow++)
			{
				// The action column is required on every row; columns 4 to 6 are required only
				// while enabled.
				if ("" == gridThen[nRow,3].Text)
				{
					gridThen[nRow,3].BackColor = Color.LightBlue;
					bDataValid = false;
				}
				else
				{
					gridThen[nRow,3].BackColor = Color.White;
				}
				if (gridThen[nRow,4].Enabled &&
					(("PushButton" != gridThen[nRow,4].CellType && "" == gridThen[nRow,4].Text) ||
					("PushButton" == gridThen[nRow,4].CellType && "" == gridThen[nRow,4].Description)))
				{
					gridThen[nRow,4].BackColor = Color.LightBlue;
					bDataValid = false;
				}
				else
				{
					gridThen[nRow,4].BackColor = Color.White;
				}
				if (gridThen[nRow,5].Enabled && "" == gridThen[nRow,5].Text)
				{
					gridThen[nRow,5].BackColor = Color.LightBlue;
					bDataValid = false;
				}
				else
				{
					gridThen[nRow,5].BackColor = Color.White;
				}
				if (gridThen[nRow,6].Enabled &&
					(("PushButton" != gridThen[nRow,6].CellType && "" == gridThen[nRow,6].Text) ||
					("PushButton" == gridThen[nRow,6].CellType && "" == gridThen[nRow,6].Description)))
				{
					gridThen[nRow,6].BackColor = Color.LightBlue;
					bDataValid = false;
				}
				else
				{
					gridThen[nRow,6].BackColor = Color.White;
				}
				if (bDataValid)
				{
					ThenAction then;
					// As with expressions, existing actions are overwritten in row order and extra
					// rows append new actions.
					if (nRow <= m_clause.ThenActionCount)
					{
						then = m_clause.GetThenAction(nRow-1);
					}
					else
					{
						then = new ThenAction();
						m_clause.AddThenAction(then);
					}
					// handle column 1
					try
					{
						if (gridThen[nRow,1].Enabled)
						{
							then.Node = Convert.ToInt32(gridThen[nRow,1].ValueMember,10);
						}
						else
						{
							then.Node = -1;
						}
						if (gridThen[nRow,2].Enabled)
						{
							then.Core = Convert.ToInt32(gridThen[nRow,2].ValueMember,10);
						}
						else
						{
							then.Core = -1;
						}
						then.ActionIdx = Convert.ToInt32(gridThen[nRow,3].ValueMember,10);
						then.Action    = gridThen[nRow,3].Text;
						// Any saved row whose action is Pulse Trigger Out sets the clause flag
						// that was cleared above.
						if ("Pulse Trigger Out" == then.Action)
						{
							m_clause.PulseTriggerOutUsed = true;
						}
						then.ActionRegAddrIdx = Convert.ToInt32(gridThen[nRow,4].ValueMember,10);
						if ("PushButton" == gridThen[nRow,4].CellType)
						{
							then.ActionRegAddr = gridThen[nRow,4].Description;
						}
						else if ("HDTViewCell" == gridThen[nRow,4].CellType)
						{
							then.ActionRegAddr = HDTMaskEdit.UnmaskedData(gridThen[nRow,4].Text, gridThen[nRow,4].MaskEdit.Mask);
						}
						else
						{
							then.ActionRegAddr = gridThen[nRow,4].Text;
						}
						then.ActionObj = null;
						object obj = gridThen[nRow,4].Tag;
						if (obj != null && !(obj is HDTGridObject))
						{
							// A SaveTextReportsController Tag is never expanded per node and core;
							// it is stored as it is.
							if (!(obj is SaveTextReportsController))
							{
								then.ActionObj = GetObjectList(then.Node, then.Core, obj);
							}
							if (then.ActionObj == null)
							{
								then.ActionObj = obj;
							}
						}
						then.DataItemIdx  = Convert.ToInt32(gridThen[nRow,5].ValueMember,10);
						then.DataItem     = gridThen[nRow,5].Text;
						then.DataRegAddrIdx = Convert.ToInt32(gridThen[nRow,6].ValueMember,10);
						if ("PushButton" == gridThen[nRow,6].CellType)
						{
							then.DataRegAddr = gridThen[nRow,6].Description;
						}
						else if ("HDTViewCell" == gridThen[nRow,6].CellType)
						{
							then.DataRegAddr = HDTMaskEdit.UnmaskedData(gridThen[nRow,6].Text, gridThen[nRow,6].MaskEdit.Mask);
						}
						else
						{
							then.DataRegAddr = gridThen[nRow,6].Text;
						}
						then.DataObj = null;
						obj = gridThen[nRow,6].Tag;
						if (obj != null && !(obj is HDTGridObject))
						{
							then.DataObj = GetObjectList(then.Node, then.Core, obj);
							if (then.DataObj == null)
							{
								then.DataObj = obj;
							}
						}
						// An empty mask cell keeps the action's previous mask; otherwise the hex
						// digits are parsed as a 64-bit unsigned value.
						if (gridThen[nRow,7].Text != "")
						{
							then.Mask = Convert.ToUInt64(HDTMaskEdit.UnmaskedData(gridThen[nRow,7].Text, gridThen[nRow,7].MaskEdit.Mask),16);
						}

					}
					catch (Exception e)
					{
						Console.WriteLine(e.ToString());
						bDataValid = false;
					}
				}
			}
			if (bDataValid)
			{
				// Surplus actions are removed from the end, and only after both grids validated.
				for (int nRow = m_clause.ThenActionCount - 1; nRow >= nThenRowCount; nRow--)
				{
					m_clause.RemoveThenAction(nRow);
				}
			}
			if (!bDataValid)
			{
				// One message covers every failure, both empty required cells and conversion
				// errors; the form stays open because OK closes only on true.
				MessageBox.Show("Please select or enter data into empty buttons or required fields of blue background.", "Events Analyzer error");
			}
			return bDataValid;
		}

		/// <summary>
		/// The first core entry of the first node that the nested list from GetObjectList holds.
		/// </summary>
		private static object FirstListedObject(ArrayList objList)
		{
			// Node slots that GetObjectList left null (nodes not selected) are skipped, and index
			// 0 of the first real core list is returned; that entry is itself null when a specific
			// core other than 0 was chosen. A list with no node lists gives null.
			foreach (object nodeList in objList)
			{
				if (nodeList != null)
					return ((ArrayList)nodeList)[0];
			}
			return null;
		}

		/// <summary>
		/// Expands one selected object into an ArrayList indexed by node, where each slot is null
		/// or an ArrayList indexed by core. A node index at or past NumNodes, or a core index at or
		/// past that node's core count, selects all of them. Example with 2 nodes of 2 cores, node
		/// 2 and core 1: the result is [[null, R01], [null, R11]], where each R is the register
		/// with the same ID taken from that core's register array.
		/// </summary>
		private ArrayList GetObjectList(int node, int core, object obj)
		{
			if (node < ETController.NumNodes && core < ETController.NumCores(node))
			{
				return null;
			}
			ArrayList objList = new ArrayList();
			int nNode = 0;
			for (int i = 0; i < ETController.NumNodes; i++)
			{
				// Nodes other than a specifically chosen one get a null slot, so list positions
				// still match node numbers.
				if (node < ETController.NumNodes && node != i)
				{
					objList.Add(null);
					nNode++;
					continue;
				}
				else
				{
					objList.Add(new ArrayList());
					// Registers are looked up by ID in each core's own register array, so every
					// entry refers to that core's register; MemoryInputs is shared unchanged, and
					// a PCI register is reduced to its ID.
					for (int j = 0; j < ETController.NumCores(i); j++)
					{
						if (core < ETController.NumCores(i) && core != j)
						{
							((ArrayList)objList[nNode]).Add(null);
						}
						else if (obj is Register)
						{
							((ArrayList)objList[nNode]).Add(m_controller.GetRegisterArray(i,j).RegByID(((Register)obj).ID));
						}
						else if (obj is MemoryInputs)
						{
							((ArrayList)objList[nNode]).Add(obj);
						}
						else if (obj is PCIRegister)
						{
							((ArrayList)objList[nNode]).Add(((Register)(PCIRegister)obj).ID);
						}
						else
						{
							((ArrayList)objList[nNode]).Add(null);
						}
					}
					// Both branches add exactly one slot and advance nNode, so nNode equals i and
					// objList[nNode] is the slot just added.
					nNode++;
				}
			}
			return objList;
		}

		/// <summary>
		/// This method populates the counter cell in the Grid
		/// </summary>
		/// <param name="grid">The grid to populate</param>
		/// <param name="nRow">Grid row</param>
		/// <param name="nCol">Grid col</param>
		/// <param name="nIdx">Index of cell in grid</param>
		protected void SetupCounterCell(HDTGridControl grid, int nRow, int nCol, int nIdx)
		{
			// Counter names are fetched on each call. An index past the list shows the last name,
			// but ValueMember still stores the index given: with 4 counters and index 6, the cell
			// shows entry 3 and ValueMember is "6".
			grid[nRow,nCol].CellType = "ComboBox";
			grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			StringCollection strList = m_controller.CounterList;
			grid[nRow,nCol].ChoiceList = strList;
			if (nIdx < strList.Count)
			{
				grid[nRow,nCol].Text = strList[nIdx];
			}
			else
			{
				grid[nRow,nCol].Text = strList[strList.Count - 1];
			}
			grid[nRow,nCol].ValueMember = Convert.ToString(nIdx, 10);
		}

		/// <summary>
		/// This method populates the state number cell in the Grid
		/// </summary>
		/// <param name="grid">The grid to populate</param>
		/// <param name="nRow">Grid row</param>
		/// <param name="nCol">Grid col</param>
		/// <param name="nIdx">Index of cell in grid</param>
		protected void SetupStateCell(HDTGridControl grid, int nRow, int nCol, int nIdx)
		{
			// Same pattern as the counter cell, using the state-number list; an index past the
			// list shows the last state while ValueMember keeps the given index.
			grid[nRow,nCol].CellType = "ComboBox";
			grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			StringCollection strList = m_controller.StateNumList;
			grid[nRow,nCol].ChoiceList = strList;
			if (nIdx < strList.Count)
			{
				grid[nRow,nCol].Text = strList[nIdx];
			}
			else
			{
				grid[nRow,nCol].Text = strList[strList.Count - 1];
			}
			grid[nRow,nCol].ValueMember = Convert.ToString(nIdx, 10);
		}

		/// <summary>
		/// This method populates the register cell in the Grid
		/// </summary>
		/// <param name="grid">The grid to populate</param>
		/// <param name="nRow">Grid row</param>
		/// <param name="nCol">Grid col</param>
		/// <param name="nIdx">Index of cell in grid</param>
		protected void SetupRegCell(REG_CLASS RegClass, HDTGridControl grid, int nRow, int nCol, int nIdx, object regObj)
		{
			// ValueMember is set first, so SaveClause reads an index even when no register list
			// can be built.
			grid[nRow,nCol].ValueMember = Convert.ToString(nIdx, 10);

			ArrayList regList = null;
			int nodeNum = 0;
			int coreNum = 0;
			// Node and core are resolved with any mapped to 0, because register names are taken
			// from one concrete core.
			GetNodeCoreNum(grid, nRow, ref nodeNum, ref coreNum);
			
			if (RegClass == REG_CLASS.GPR)
				regList = m_controller.GetGPRList(nodeNum,coreNum);
			else if (RegClass == REG_CLASS.SRB)
				regList = m_controller.GetSRBList(nodeNum,coreNum);
			else if (RegClass == REG_CLASS.MSR)
				regList = m_controller.GetMSRList(nodeNum,coreNum);

			if (regList != null)
			{
				// Sorting before the names are collected keeps name position i and list position i
				// on the same register; the register-column handler relies on this when it copies
				// list[nSelIdx] into the Tag.
				regList.Sort(new RegisterSort());
				StringCollection strList = new StringCollection();
				foreach(Register reg in regList)
				{
					strList.Add(reg.Name);
				}
				grid[nRow,nCol].CellType = "ComboBox";
				grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
				grid[nRow,nCol].ChoiceList = strList;
				grid[nRow,nCol].ExclusiveChoiceList = true;
				// A stored Register (passed in during replay) becomes the Tag and the text is left
				// for the caller to set; otherwise the entry at nIdx is selected and tagged.
				if (regObj is Register)
				{
					grid[nRow,nCol].Tag = regObj;
				}
				else if (strList.Count > 0)
				{
					grid[nRow,nCol].Text = strList[nIdx];
					grid[nRow,nCol].Tag = (Register) regList[nIdx];
				}
			}
			// this method stores the reginsters on the grid for later access
			grid[nRow,nCol-1].Tag = regList;
		}

		/// <summary>
		/// This method populates the value cell in the Grid
		/// </summary>
		/// <param name="grid">The grid to populate</param>
		/// <param name="nRow">Grid row</param>
		/// <param name="nCol">Grid col</param>
		protected void SetupConstantCell(HDTGridControl grid, int nRow, int nCol)
		{
			// A value already typed into a hex text box, for example 1F, is kept when the cell is
			// rebuilt; otherwise it starts at 0. ValueMember -1 marks that no list index applies.
			string strData = "0";
			if ("HDTViewCell" == grid[nRow,nCol].CellType && "" != grid[nRow,nCol].Text)
			{
				strData = grid[nRow,nCol].Text;
			}
			grid.AddHDTGridObject(nRow,nCol,new HDTGridTextBoxObject("HHHHHHHHHHHHHHHH"));
			((HDTGridObject)(grid[nRow,nCol].Tag)).Data = HDTMaskEdit.MaskData(strData, "HHHHHHHHHHHHHHHH");
			grid[nRow,nCol].ValueMember = Convert.ToString(-1, 10);
		}
		
		/// <summary>
		/// This method populates the memory cell in the Grid
		/// </summary>
		/// <param name="grid">The grid to populate</param>
		/// <param name="nRow">Grid row</param>
		/// <param name="nCol">Grid col</param>
		protected void SetupMemoryCell(HDTGridControl grid, int nRow, int nCol, LANLETRA.HDT.Functions.Memory.MemoryInputs inputs)
		{
			// The MemoryInputs object lives in the Tag and only its display string goes into
			// Description; SaveClause reads both.
			grid[nRow,nCol].ValueMember = Convert.ToString(-1, 10);
			grid[nRow,nCol].Tag = inputs;
			grid[nRow,nCol].CellType = "PushButton";
			grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			grid[nRow,nCol].Description = "";
			// A logical address whose segment and offset registers are both set is shown by
			// register names: registers named S and O with an offset of 0x20 show "S:O + 0x20",
			// and an offset of 0 is left off.
			if (inputs.AddressType == ADDRESS_TYPE.LOGICAL && inputs.SegmentRegister != null && inputs.SegmentOffsetRegister != null)
			{
				string str = inputs.SegmentRegister.Name + ":" + inputs.SegmentOffsetRegister.Name;
				if (inputs.StartAddrOffset > 0)
					str += " + " + string.Format("0x{0:X}", inputs.StartAddrOffset);
				grid[nRow,nCol].Description = str;
			}
			else if (inputs.AddressType >= ADDRESS_TYPE.LOGICAL)
			{
				// Every address type declared from LOGICAL onward shows segment:offset. For
				// example, segment 0x10 with offset 0x1234 shows "0010:00001234", and the other
				// types show only "00001234".
				string str = inputs.Segment.ToString("X4") + ":" + inputs.SegmentOffset.ToString("X8");
				grid[nRow,nCol].Description = str;
			}
			else
			{
				string str = inputs.SegmentOffset.ToString("X8");
				grid[nRow,nCol].Description = str;
			}
		}

		/// <summary>
		/// This method populates the I/O cell in the Grid
		/// </summary>
		/// <param name="grid">The grid to populate</param>
		/// <param name="nRow">Grid row</param>
		/// <param name="nCol">Grid col</param>
		protected void SetupIOCell(HDTGridControl grid, int nRow, int nCol)
		{
			// Same as the constant cell, but the sixteen-digit hex mask comes from GetHexMask(16).
			string strData = "0";
			if ("HDTViewCell" == grid[nRow,nCol].CellType && "" != grid[nRow,nCol].Text)
			{
				strData = grid[nRow,nCol].Text;
			}
			grid.AddHDTGridObject(nRow,nCol, new HDTGridTextBoxObject(HDTMaskEdit.GetHexMask(16).ToString()));
			((HDTGridObject)(grid[nRow,nCol].Tag)).Data = HDTMaskEdit.MaskData(strData, HDTMaskEdit.GetHexMask(16).ToString());
			grid[nRow,nCol].ValueMember = Convert.ToString(-1, 10);
		}

		/// <summary>
		/// This method populates the breakpoint status cell in the Grid
		/// </summary>
		/// <param name="grid">Grid to be populated</param>
		/// <param name="nRow">Row to put selection combobox in</param>
		/// <param name="nCol">Column to put selection combobox in</param>
		/// <param name="nRegAddrIdx">Index selected in combobox</param>
		protected void SetupBrkptStatusCell(HDTGridControl grid, int nRow, int nCol, int nRegAddrIdx)
		{
			// The status list depends on the row's node and core. An index out of range, including
			// -1, falls back to 0: with 3 statuses and index 5, the first status is shown. Columns
			// to its right, up to the one before Rem, are disabled.
			int nSelIdx;
			int nNode = 0, nCore = 0;
			GetNodeCoreNum(grid, nRow, ref nNode, ref nCore);
			StringCollection strList = m_controller.BrkptStatusList(nNode, nCore);
			grid[nRow,nCol].CellType = "ComboBox";
			grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			grid[nRow,nCol].ChoiceList = strList;
			grid[nRow,nCol].ExclusiveChoiceList = true;
			// determine which single display to show
			if (nRegAddrIdx < strList.Count && nRegAddrIdx >= 0)
			{
				nSelIdx = nRegAddrIdx;
			}
			else
			{
				nSelIdx = 0;
			}
			grid[nRow,nCol].Text = strList[nSelIdx];
			grid[nRow,nCol].ValueMember = Convert.ToString(nSelIdx, 10);

			DisableColumns(grid,nRow,nCol+1, grid.ColCount - 2);
		}

		/// <summary>
		/// Sets up the true and false cells. These cells are placeholders and are disabled.
		/// </summary>
		/// <param name="grid">Grid for setup</param>
		/// <param name="nRow">Row of grid.</param>
		/// <param name="nCol">Starting column for disable</param>
		protected void SetupTrueFalseCells(HDTGridControl grid, int nRow, int nCol)
		{
			// TRUE and FALSE take no operands, so every column from nCol to the last before the
			// buttons is cleared and disabled; from column 5 in the If grid that covers 5 to 9.
			DisableColumns(grid, nRow, nCol, grid.ColCount - 2);
		}

		/// <summary>
		/// Sets up the cells for the exit HDT action
		/// </summary>
		/// <param name="grid">Grid for setup</param>
		/// <param name="nRow">Row of grid</param>
		/// <param name="nCol">Starting column for display</param>
		protected void SetupExitHDTCells(HDTGridControl grid, int nRow, int nCol)
		{
			// The first pre-condition is selected when one exists, and index 0 is recorded even
			// for an empty list. Columns 5 to 7 of the Then grid are disabled, leaving column 4 as
			// the only operand.
			StringCollection strList = m_controller.ExitHDTPreCondList;
			grid[nRow,nCol].CellType = "ComboBox";
			grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			grid[nRow,nCol].ChoiceList = strList;
			grid[nRow,nCol].ExclusiveChoiceList = true;
			if (strList.Count > 0)
			{
				grid[nRow,nCol].Text = strList[0];
			}
			grid[nRow,nCol].ValueMember = Convert.ToString(0, 10);
			DisableColumns(gridThen,nRow,5,7);
		}

		protected void SetupAddRemButtonCell(HDTGridControl grid, int nRow, string strText)
		{
			// The last two columns are Rem and then Add, matching REM_BUTTON and ADD_BUTTON; the
			// button text comes from the Description set here.
			int nCol = grid.ColCount - 1;
			grid[nRow,nCol].CellType = "PushButton";
			grid[nRow,nCol].Description = "Rem";
			grid[nRow,nCol].CellAppearance = GridCellAppearance.Flat;
			nCol++;
			grid[nRow,nCol].CellType = "PushButton";
			grid[nRow,nCol].Description = "Add";
			grid[nRow,nCol].CellAppearance = GridCellAppearance.Flat;
		}

		/// <summary>
		/// Sets up the op mode cell
		/// </summary>
		/// <param name="grid">Grid to set up</param>
		/// <param name="nRow">grid row</param>
		/// <param name="nCol">grid column</param>
		protected void SetupOpModeCells(HDTGridControl grid, int nRow, int nCol)
		{
			// The first mode is selected by default and the rest of the row up to the buttons is
			// disabled.
			grid[nRow,nCol].CellType = "ComboBox";
			grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			StringCollection strList = m_controller.OpModeNameList;
			grid[nRow,nCol].ChoiceList = strList;
			grid[nRow,nCol].ExclusiveChoiceList = true;
			grid[nRow,nCol].Text = strList[0];
			grid[nRow,nCol].ValueMember = Convert.ToString(0, 10);

			DisableColumns(grid,nRow,nCol+1, grid.ColCount - 2);
		}

		/// <summary>
		/// Runs a feature setup dialog and saves its settings to a file
		/// </summary>
		/// <param name="nRow">grid row</param>
		/// <param name="nCol">grid column</param>
		/// <param name="featureName">Name of the feature to run</param>
		/// <param name="fileName">File for the settings, empty for a temporary file</param>
		protected void SetupFeature(int nRow, int nCol, string featureName, string fileName)
		{
			// The feature is pointed at the Then row's node and core, with any mapped to 0.
			int nodeNum = 0;
			int coreNum = 0;
			GetNodeCoreNum(gridThen, nRow, ref nodeNum, ref coreNum);
			Form featureForm = HDTGlobals.HDTApplication.CreateFeature(featureName, false);
			// Only a form that implements both interfaces can be used; for any other form nothing
			// happens and the cell is left unchanged.
			if (featureForm is IFeatureForEventsTrigger && featureForm is IHDTFeatureController)
			{
				featureForm.TopLevel = true;
				((IHDTFeatureController)featureForm).HDTFeatureController.SetNodeCore(nodeNum, coreNum);
				((IHDTFeatureController)featureForm).HDTFeatureController.WriteAllVisible = false;
				((IHDTFeatureController)featureForm).HDTFeatureController.WriteChgVisible = false;
				((IHDTFeatureController)featureForm).HDTFeatureController.NodeCoreEnabled = false;
				((IHDTFeatureController)featureForm).HDTFeatureController.AddCloseCancelButtons();
				((IFeatureForEventsTrigger) featureForm).DisableControls();
				// since there is no accessor for getting the info out of the GetCore features,
				// we need to use their accessors to save the setting out to a file/memory
				// then the gets there.
				if (featureForm.ShowDialog() == DialogResult.OK)
				{
					if (featureForm is ISaveToPerl)
					{
						FileStream fsW;
						// An empty name means a first run from the combo: the controller creates a
						// temp file and returns its name through fileName. A name taken from the
						// button's Description is overwritten through FileMode.Create.
						if (fileName.Length < 1)
						{
							fsW = m_controller.CreateTempFile(out fileName);
						}
						else
						{
							fsW = new FileStream(fileName, FileMode.Create, FileAccess.Write);
						}
						StreamWriter swW = new StreamWriter(fsW);
						((ISaveToPerl) featureForm).SaveToPerlWriteAll(swW);
						swW.Flush();
						// Flushing the writer before closing the stream puts all buffered text
						// into the file.
						fsW.Close();

					}
				}
				// This runs whether or not the dialog was accepted, so a cancelled first run
				// leaves an empty Description, which SaveClause then flags as missing.
				SetupOpenSaveFileCells(gridThen, nRow, nCol, fileName);
			}
		}

		/// <summary>
		/// Resolves a row's node and core indexes for building lists; the If grid keeps them in
		/// columns 2 and 3, the Then grid in columns 1 and 2.
		/// </summary>
		protected void GetNodeCoreNum(HDTGridControl grid, int nRow, ref int nNode, ref int nCore)
		{
			int nodeIdxCol = 0;
			int coreIdxCol = 0;
			StringCollection nodelist = null;
			StringCollection corelist = null;
			if (grid == this.gridIf)
			{
				nodeIdxCol = 2;
				coreIdxCol = 3;
				nodelist = gridIf[nRow,2].ChoiceList;
			}
			else if (grid == this.gridThen)
			{
				nodeIdxCol = 1;
				coreIdxCol = 2;
				nodelist = gridThen[nRow,1].ChoiceList;
			}
			corelist = grid[nRow,coreIdxCol].ChoiceList;
			// in some cases we must determine the current index, not based on the valuemember
			if (grid.CurrentCell.RowIndex == nRow && grid.CurrentCell.ColIndex == nodeIdxCol)
			{
				// While the node combo itself is the current cell, its live selection is read
				// instead of the stored ValueMember.
				nNode = FormUtilities.GetComboBoxIndex(grid);
			}
			else
			{
				nNode = Convert.ToInt32(grid[nRow,nodeIdxCol].ValueMember,10);
			}

			if (grid.CurrentCell.RowIndex == nRow && grid.CurrentCell.ColIndex == coreIdxCol)
			{
				nCore = FormUtilities.GetComboBoxIndex(grid);
			}
			else
			{
				nCore = Convert.ToInt32(grid[nRow,coreIdxCol].ValueMember,10);
			}

			// if this is the "any" node or core, set to 0 for purposes of getting lists of registers
			if (nNode == nodelist.Count -1)
			{
				// The any entry is last in each list, so with 3 nodes plus any, index 3 becomes
				// node 0.
				nNode = 0;
			}
			if (nCore == corelist.Count - 1)
			{
				nCore = 0;
			}
		}

		protected void RunMemoryDialog(HDTGridControl grid, int nRow, int nCol, bool changeCore)
		{
			// Opens the memory address dialog for the row's node and core and writes the result
			// into the button cell.
			int nNode = -1, nCore = -1;
			GetNodeCoreNum(grid, nRow, ref nNode, ref nCore);
			MemAddrInputForm memInputForm = new MemAddrInputForm(8);
			if (grid[nRow,nCol].Tag is LANLETRA.HDT.Functions.Memory.MemoryInputs)
			{
				memInputForm.Init((LANLETRA.HDT.Functions.Memory.MemoryInputs) grid[nRow,nCol].Tag);
				// On a node or core change the existing inputs are kept and rebound to the new
				// core.
				if (changeCore)
					memInputForm.ChangeCore(m_controller.GetCore(nNode, nCore));
			}
			else
			{
				memInputForm.Init(m_controller.GetCore(nNode, nCore));
			}
			// When changeCore is true the dialog is not shown at all, because || stops at the
			// first true operand, and the cell is rebuilt with the rebound inputs. Otherwise the
			// cell is updated on OK, and also on Cancel when it held no MemoryInputs yet, so a new
			// Memory cell always gets the dialog's default inputs.
			if (changeCore || memInputForm.ShowDialog(this) == DialogResult.OK || !(grid[nRow,nCol].Tag is LANLETRA.HDT.Functions.Memory.MemoryInputs))
			{
				SetupMemoryCell(grid, nRow, nCol, memInputForm.MemInputs);
			}
		}

		protected void RunSaveTextDialog(HDTGridControl grid, int nRow, int nCol)
		{
			int nNode = -1, nCore = -1;
			GetNodeCoreNum(grid, nRow, ref nNode, ref nCore);
			// A controller already in the Tag is reused, so the dialog opens with its earlier
			// settings, and its node and core are refreshed from the row. On Cancel the
			// Description is rewritten unchanged and the Tag keeps whatever controller it held.
			SaveTextReportsController contoller;
			if (grid[nRow,nCol].Tag is SaveTextReportsController)
			{
				contoller = (SaveTextReportsController) grid[nRow,nCol].Tag;
			}
			else
			{
				contoller = new SaveTextReportsController();
			}
			contoller.Node = nNode;
			contoller.Core = nCore;
			SaveTextReportsFeature.DlgSaveTextReports saveTextDlg = new DlgSaveTextReports("Save Text Reports", contoller);
			if (saveTextDlg.ShowDialog(this) == DialogResult.OK)
			{
				SetupOpenSaveFileCells(grid, nRow, nCol, contoller);
			}
			else
			{
				SetupOpenSaveFileCells(grid, nRow, nCol,grid[nRow,nCol].Description);
			}
		}

		protected void SetupOpenSaveFileCells(HDTGridControl grid, int nRow, int nCol, object obj)
		{
			// Turns the cell into a button that shows a file name. A SaveTextReportsController
			// goes into the Tag and shows its FileName, and a string only sets Description; any
			// other object leaves both as they were. Columns to the right, up to the one before
			// Rem, are disabled.
			grid[nRow,nCol].ValueMember = Convert.ToString(-1,10);
			grid[nRow,nCol].CellType = "PushButton";
			grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
			if (obj is SaveTextReportsController)
			{
				grid[nRow,nCol].Tag = obj;
				grid[nRow,nCol].Description = ((SaveTextReportsController) obj).FileName;
			}
			else if (obj is string)
			{
				grid[nRow,nCol].Description = (string) obj;
			}
			DisableColumns(grid,nRow,nCol+1, grid.ColCount - 2);
		}
		
		protected void EnableNodeCore(HDTGridControl grid, int nRow, bool enabled)
		{
			// Disabled node and core cells get the inactive-border colour, and SaveClause stores
			// -1 for them.
			int nNodeCol;
			int nCoreCol;
			if (grid == this.gridIf)
			{
				nNodeCol = 2;
				nCoreCol = 3;
			}
			else
			{
				nNodeCol = 1;
				nCoreCol = 2;
			}
			if (enabled)
			{
				grid[nRow, nNodeCol].Enabled = true;
				grid[nRow, nNodeCol].BackColor = SystemColors.Window;
				grid[nRow, nCoreCol].Enabled = true;
				grid[nRow, nCoreCol].BackColor = SystemColors.Window;
			}
			else
			{
				grid[nRow, nNodeCol].Enabled = false;
				grid[nRow, nNodeCol].BackColor = SystemColors.InactiveBorder;
				grid[nRow, nCoreCol].Enabled = false;
				grid[nRow, nCoreCol].BackColor = SystemColors.InactiveBorder;
			}
		}
		
		protected void SetupDoNothingCells(int nRow)
		{
			// Clears node, core and columns 4 to 7 (reg/addr, item, data, mask); callers re-enable
			// node and core for actions that target a core.
			EnableNodeCore(gridThen, nRow, false);
			DisableColumns(gridThen, nRow, 4, 7);
		}

		private void SetupPCIRegsCell(HDTGridControl grid, int nRow, int nCol, int nIdx, object regObj, int bus, int dev, int func)
		{
			// The PCI registers are read on the node named by the General / IO Access Node
			// property, not on the row's node.
			PCIRegisterController PCIRegistercontroller = new PCIRegisterController();

			RegisterList regList = PCIRegistercontroller.GetPCIRegisters(LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetNode("General", "IO Access Node"), bus, dev, func);
			
			if (regList != null)
			{
				StringCollection strList = new StringCollection();
				foreach(PCIRegister reg in regList.Registers)
				{
					string busDevFunc;
					// Each entry shows the register name followed by bus, device and function in
					// hex and an eight-digit address; bus 0, device 0x18, function 3 and address
					// 0x44 give "Name (0,18,3,00000044)".
					busDevFunc = string.Format("{0:X}", reg.Bus);
					busDevFunc += string.Format(",{0:X}", reg.Device);
					busDevFunc += string.Format(",{0:X}", reg.Function);
					busDevFunc += string.Format(",{0:X8}", reg.Address);
					strList.Add(reg.Name + " (" + busDevFunc + ")");
				}
				grid[nRow,nCol].CellType = "ComboBox";
				grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
				grid[nRow,nCol].ChoiceList = strList;
				grid[nRow,nCol].ExclusiveChoiceList = true;
				if (regObj is PCIRegister)
				{
					grid[nRow,nCol].Tag = regObj;
				}
				else if (strList.Count > 0)
				{
					grid[nRow,nCol].Text = strList[nIdx];
					grid[nRow,nCol].Tag = (PCIRegister) regList.Registers[nIdx];
				}
			}
			// this method stores the reginsters on the grid for later access
			grid[nRow,nCol-1].Tag = regList != null ? regList.Registers : null;

			// The controller is disposed once the list is built; the grid Tags keep references to
			// the register objects taken from it.
			PCIRegistercontroller.Dispose();
		}

		private void SetupPCISpaceCell(HDTGridControl grid, int nRow, int nCol, int nIdx, object pciCellObj, int bus, int dev, int func, int size)
		{
			// CheckECS is called first, and its ECS value is then passed to GetConfigSpace.
			PCIConfigSpaceController PCIconfigSpacecontroller = new PCIConfigSpaceController();
            PCIconfigSpacecontroller.CheckECS(bus, dev, func);
			ArrayList cellList = (ArrayList) PCIconfigSpacecontroller.GetConfigSpace(bus, dev, func, size, PCIconfigSpacecontroller.ECS, false);
			
			if (cellList.Count > 0)
			{
				StringCollection strList = new StringCollection();
				foreach(PCIDevices.PCICell cell in cellList)
				{
					string busDevFunc;
					// Entries read "offs = " plus an eight-digit hex offset and then bus, device
					// and function in hex, for example "offs = 00000040 (0,18,3)". The cell list
					// is kept in the column to the left for later selection.
					busDevFunc = "offs = " + string.Format("{0:X8}", cell.OffSet);
					busDevFunc += " (" + string.Format("{0:X}", cell.Bus);
					busDevFunc += string.Format(",{0:X}", cell.Device);
					busDevFunc += string.Format(",{0:X})", cell.Function);
					strList.Add(busDevFunc);
				}
				grid[nRow,nCol].CellType = "ComboBox";
				grid[nRow,nCol].HorizontalAlignment = GridHorizontalAlignment.Left;
				grid[nRow,nCol].ChoiceList = strList;
				grid[nRow,nCol].ExclusiveChoiceList = true;
				if (pciCellObj is PCIDevices.PCICell)
				{
					grid[nRow,nCol].Tag = pciCellObj;
				}
				else if (strList.Count > 0)
				{
					grid[nRow,nCol].Text = strList[nIdx];
					grid[nRow,nCol].Tag = (PCIDevices.PCICell) cellList[nIdx/4];
				}
			}
			// this method stores the cells on the grid for later access
			grid[nRow,nCol-1].Tag = cellList;
		}

		/// <summary>
		/// Clears and disables columns startCol to endCol inclusive. Push buttons become Static
		/// cells so they show no button, and ValueMember -1 with empty text leaves SaveClause no
		/// index; as disabled cells they skip the required check.
		/// </summary>
		protected void DisableColumns(HDTGridControl grid, int nRow, int startCol, int endCol)
		{
			for (int nCol = startCol; nCol <= endCol; nCol++)
			{
				if ("PushButton" == grid[nRow,nCol].CellType)
				{
					grid[nRow,nCol].CellType = "Static";
				}
				grid[nRow,nCol].ValueMember = Convert.ToString(-1,10);
				grid[nRow,nCol].Text = "";
				grid[nRow,nCol].Enabled = false;
			}
		}

		/// <summary>
		/// This method handles processing when a selection cell is modified in the data Grid
		/// </summary>
		/// <param name="nRow">Row in grid to put selection combobox in</param>
		/// <param name="nCol">Column in grid to put seelection combobox in</param>
		/// <param name="sSelText">Text on button selected</param>
		/// <param name="nSelIdx">Index integer of button selected</param>
		protected void gridIf_HandleComboBoxSelection(int nRow, int nCol, string sSelText, int nSelIdx, bool comboBoxAction, object obj)
		{
			// Reacts to a selection in the If grid. CurrentCellChanged calls it with
			// comboBoxAction true, and setup and replay code call it with false. Columns 2 and 3
			// rebuild the core list and, for user changes, propagate the any node; columns 4 and 7
			// retype the column to their right; columns 5 and 8 record the chosen register or
			// address. Recursive calls pass false so that dialogs and propagation run only for the
			// user's own edit.
			if (nCol == 2 || nCol == 3)
			{
				gridIf[nRow,nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				if (nCol == 2)
				{
					// Choosing a node reloads its cores with an any entry; choosing the any node
					// (the last index) also selects the first core entry.
					StringCollection corelist = m_controller.CoreList(nSelIdx, true);
					gridIf[nRow,3].ChoiceList = corelist;
					if (m_ifNodeList.Count - 1 == nSelIdx)
					{
						gridIf[nRow,3].Text = corelist[0];
					}
				}

				if (comboBoxAction)
				{
					// Picking the any node in one row forces every later row to the any node as
					// well; rows above it are left alone.
					for (int i = nRow + 1; i <= gridIf.RowCount; i++)
					{
						// this statement propagates the "any" node to subsequent rows.
						if (nCol == 2 && m_ifNodeList.Count - 1 == nSelIdx)
						{
							gridIf[i, 2].Text = gridIf[i, 2].ChoiceList[m_ifNodeList.Count - 1];
							gridIf_HandleComboBoxSelection(i, 2, gridIf[i, 2].ChoiceList[m_ifNodeList.Count - 1], m_ifNodeList.Count - 1, false, null);
						}
					}
					// Then rows follow the If node choice. Choosing any puts the any entry into
					// their node list and selects it; leaving any restores a list without it and
					// selects node 0, but only in rows whose node showed the any text.
					for (int i = 1; i <= gridThen.RowCount; i++)
					{
						if (nCol == 2)
						{
							// moving the current cell fixes an  index out of bounds execption
							gridThen.CurrentCell.MoveTo(i, 1, GridSetCurrentCellOptions.SetFocus);
							if (m_ifNodeList.Count - 1 == nSelIdx)
							{
								StringCollection nodelist;
								// Now we must refresh the possibilities to include "any" option
								nodelist = m_controller.NodeList(true);
								gridThen[i, 1].ChoiceList = nodelist;
								gridThen[i, 1].Text = nodelist[nodelist.Count - 1];
								gridThen_HandleComboBoxSelection(i, 1, nodelist[nodelist.Count - 1], nodelist.Count - 1, false, null);
							}
								// handle case where user has changed "any" node to another node
							else if (m_ifNodeList[m_ifNodeList.Count-1] == gridThen[i,1].Text)
							{
								StringCollection nodelist;
								// Now we must refresh the possibilities to no longer include "any" option
								nodelist = m_controller.NodeList(false);
								gridThen[i, 1].ChoiceList = nodelist;
								gridThen[i, 1].Text = nodelist[0];
								gridThen_HandleComboBoxSelection(i, 1, nodelist[0], 0, false, null);
							}
						}
						else
						{
							// moving the current cell fixes an  index out of bounds execption
							gridThen.CurrentCell.MoveTo(i, 2, GridSetCurrentCellOptions.SetFocus);
							// For a core change the same is done in Then column 2, comparing with
							// the text of the last node-list entry.
							if (m_ifNodeList[m_ifNodeList.Count-1] == sSelText)
							{
								StringCollection corelist;
								// Now we must refresh the possibilities to include "any" option
								corelist = m_controller.CoreList(nSelIdx, true);
								gridThen[i, 2].ChoiceList = corelist;
								gridThen[i, 2].Text = corelist[corelist.Count - 1];
								gridThen_HandleComboBoxSelection(i, 2, corelist[corelist.Count - 1], corelist.Count - 1,false, null);
							}
								// handle case where user has changed "any" core to another core
							else if (m_ifNodeList[m_ifNodeList.Count-1] == gridThen[i,2].Text)
							{
								StringCollection corelist;
								// Now we must refresh the possibilities to no longer include "any" option
								corelist = m_controller.CoreList(nSelIdx, false);
								gridThen[i, 2].ChoiceList = corelist;
								gridThen[i, 2].Text = corelist[0];
								gridThen_HandleComboBoxSelection(i, 2, corelist[0], 0, false, null);
							}
						}
					}
				}
				// After a user picks a specific node or core, the item and match-item cells are
				// rebuilt so that their register lists come from the new core. Memory cells keep
				// their inputs and are rebound through RunMemoryDialog with changeCore true, which
				// opens no dialog.
				if (comboBoxAction && m_ifNodeList.Count - 1 > nSelIdx)
				{
					if (gridIf[nRow,4].Text == "Memory")
					{
						RunMemoryDialog(gridIf, nRow, 5, true);
					}
					else
					{
						gridIf_HandleComboBoxSelection(nRow, 4, gridIf[nRow,4].Text, Convert.ToInt32(gridIf[nRow,4].ValueMember,10), false, null);
						if (gridIf[nRow,7].Text == "Memory")
						{
							RunMemoryDialog(gridIf, nRow, 8, true);
						}
						else
						{
							gridIf_HandleComboBoxSelection(nRow, 7, gridIf[nRow,7].Text, Convert.ToInt32(gridIf[nRow,7].ValueMember,10), false, null);
						}
					}
				}
			}
			else if (nCol == 4 || nCol == 7)
			{
				// Columns 5 to 9 are re-enabled first, since an earlier item such as TRUE may have
				// disabled them; the switch then disables what this item does not use.
				int nRegAddrIdx = 0;
				if (nCol == 4)
				{
					gridIf[nRow,5].Enabled = true;
					gridIf[nRow,6].Enabled = true;
					gridIf[nRow,7].Enabled = true;
					gridIf[nRow,8].Enabled = true;
					gridIf[nRow,9].Enabled = true;
				}
				gridIf[nRow,nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				// During replay the index already stored in the next column selects the default
				// entry; on a user change it starts again at 0.
				if (!comboBoxAction && "" != gridIf[nRow,nCol+1].ValueMember)
				{
					nRegAddrIdx = Convert.ToInt32(gridIf[nRow,nCol+1].ValueMember,10);
				}
				// An item text that matches no case gets only the enabling above and the mask
				// reset below.
				switch (sSelText)
				{
					case "Constant": // value
						SetupConstantCell(gridIf, nRow, nCol+1);
						if (!gridIf[nRow,2].Enabled)
						{
							EnableNodeCore(gridIf, nRow, false);
						}
						break;
					case "TRUE": //true
					case "FALSE": //false
						EnableNodeCore(gridIf, nRow, false);
						SetupTrueFalseCells(gridIf, nRow, nCol+1);
						break;
					case "GPR": //GPR
						EnableNodeCore(gridIf, nRow, true);
						SetupRegCell(REG_CLASS.GPR, gridIf, nRow, nCol+1, nRegAddrIdx, obj);
						break;
					case "SRB": //SRB
						EnableNodeCore(gridIf, nRow, true);
						SetupRegCell(REG_CLASS.SRB, gridIf, nRow, nCol+1, nRegAddrIdx, obj);
						break;
					case "MSR": //MSR
						EnableNodeCore(gridIf, nRow, true);
						SetupRegCell(REG_CLASS.MSR, gridIf, nRow, nCol+1, nRegAddrIdx, obj);
						break;
					case "Counter": //Counter
						SetupCounterCell(gridIf, nRow, nCol + 1, nRegAddrIdx);
						// A Counter on the left side disables node and core only while the match
						// item is still empty; the I/O items below follow the same rule.
						if (nCol == 4 && "" == gridIf[nRow,7 ].Text)
						{
							EnableNodeCore(gridIf, nRow, false);
						}
						break;
					case "Memory": //Memory
						EnableNodeCore(gridIf, nRow, true);
						if (comboBoxAction)
						{
							RunMemoryDialog(gridIf, nRow, nCol+1, false);
						}
						else if (obj is LANLETRA.HDT.Functions.Memory.MemoryInputs)
						{
							SetupMemoryCell(gridIf, nRow, nCol+1, (LANLETRA.HDT.Functions.Memory.MemoryInputs) obj);
						}
						break;
					case "Breakpoint Status": // Breakpoint Status
						EnableNodeCore(gridIf, nRow, true);
						SetupBrkptStatusCell(gridIf, nRow, nCol+1, nRegAddrIdx);
						break;
					case "I/O (Byte)": //IO Byte
					case "I/O (Word)": //IO Word
					case "I/O (DWord)": //IO Dword
						SetupIOCell(gridIf, nRow, nCol+1);
						if (nCol != 7 && "" == gridIf[nRow,7].Text)
						{
							EnableNodeCore(gridIf, nRow, false);
						}
						break;
					case "DBRdy high": //DBRdy high (true)
						SetupTrueFalseCells(gridIf, nRow, nCol + 1);
						EnableNodeCore(gridIf, nRow, true);
						break;
					case "Operating Mode": //Operating Mode
						SetupOpModeCells(gridIf, nRow, nCol+1);
						EnableNodeCore(gridIf, nRow, true);
						break;
					case "PCI Register":
						EnableNodeCore(gridIf, nRow, false);
						int nBus = 0;
						int nDev = 0;
						int nFunc = 0;
						// A user choice opens the PCI location dialog; during replay bus, device
						// and function come from the stored PCIRegister, and otherwise all three
						// stay 0.
						if (comboBoxAction)
						{
							PCIInputControl pciInput = new PCIInputControl(false);
							pciInput.ShowDialog(this);
							nBus = pciInput.Bus;
							nDev = pciInput.Device;
							nFunc = pciInput.Function;
						}
						else if (obj is LANLETRA.HDT.Functions.Registers.PCIRegister)
						{
							nBus = ((LANLETRA.HDT.Functions.Registers.PCIRegister)obj).Bus;
							nDev = ((LANLETRA.HDT.Functions.Registers.PCIRegister)obj).Device;
							nFunc = ((LANLETRA.HDT.Functions.Registers.PCIRegister)obj).Function;
						}
						SetupPCIRegsCell(gridIf, nRow, nCol+1, nRegAddrIdx, obj, nBus, nDev, nFunc);
						break;
					case "PCI Space":
						EnableNodeCore(gridIf, nRow, false);
						nBus = 0;
						nDev = 0;
						nFunc = 0;
						int nDataSize = 0;
						if (comboBoxAction)
						{
							PCIInputControl pciInput = new PCIInputControl(true);
							pciInput.ShowDialog(this);
							nBus = pciInput.Bus;
							nDev = pciInput.Device;
							nFunc = pciInput.Function;
							nDataSize = pciInput.DataSize;
						}
						else if (obj is PCIDevices.PCICell)
						{
							nBus = ((PCIDevices.PCICell)obj).Bus;
							nDev = ((PCIDevices.PCICell)obj).Device;
							nFunc = ((PCIDevices.PCICell)obj).Function;
							nDataSize = ((PCIDevices.PCICell)obj).Size;
						}
						SetupPCISpaceCell(gridIf, nRow, nCol+1, nRegAddrIdx, obj, nBus, nDev, nFunc, nDataSize);
						break;
				}

				// Any item change resets the mask to all ones, sixteen F digits, so an earlier
				// mask is not carried over; DisplayClause restores the stored mask after this
				// call.
				if (gridIf[nRow,9].Enabled)
				{
					UInt64 nMask = 0xFFFFFFFFFFFFFFFF;
					if (gridIf[nRow,9].Tag is HDTGridObject)
					{
						((HDTGridObject)(gridIf[nRow,9].Tag)).Data = HDTMaskEdit.MaskData(Convert.ToString((long) nMask, 16).ToUpper(), gridIf[nRow,9].MaskEdit.Mask);
					}
					else
					{
						gridIf[nRow,9].Text = HDTMaskEdit.MaskData(Convert.ToString((long) nMask, 16).ToUpper(), gridIf[nRow,9].MaskEdit.Mask);
					}
				}

				// A new left item with an empty match item gets defaults: the first operator and a
				// Constant right side, set up through a non-user call.
				if (nCol == 4 && gridIf[nRow,7].Enabled && gridIf[nRow,7].Text.Length < 1)
				{
					gridIf[nRow,6].Text = gridIf[nRow,6].ChoiceList[0]; // should be equal
					gridIf[nRow,7].Text = "Constant";
					gridIf_HandleComboBoxSelection(nRow, 7, gridIf[nRow,7].Text, -1, false, null);
				}
			}
			else if (nCol == 5 || nCol == 8)
			{
				// ValueMember keeps the picked index; on a user pick the Tag becomes list[nSelIdx]
				// from the list that SetupRegCell or the PCI setup left in the column to the left.
				gridIf[nRow,nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				if (comboBoxAction && gridIf[nRow,nCol-1].Tag is ArrayList)
				{
					gridIf[nRow,nCol].Tag = ((ArrayList) gridIf[nRow,nCol-1].Tag)[nSelIdx];
				}
			}
			if (comboBoxAction)
			{
				// After a user change the current cell is moved right and back again, leaving the
				// same cell current.
				gridIf.CurrentCell.MoveRight(1);
				gridIf.CurrentCell.MoveLeft(1);
			}
		}

		/// <summary>
		/// This method handles processing when a selection cell is modified in the data Grid
		/// </summary>
		/// <param name="nRow">Row in grid to put selection combobox in</param>
		/// <param name="nCol">Column in grid to put seelection combobox in</param>
		/// <param name="sSelText">Text on button selected</param>
		/// <param name="nSelIdx">Index integer of button selected</param>
		protected void gridThen_HandleComboBoxSelection(int nRow, int nCol, string sSelText, int nSelIdx, bool comboBoxAction, object obj)
		{
			// Same role for the Then grid: column 1 (node) rebuilds the core choices, column 3
			// (action) retypes columns 4 to 7, column 5 (data item) retypes column 6, and columns
			// 4 and 6 record the chosen entry.
			if (nCol == 1)
			{
				gridThen[nRow,nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				StringCollection corelist;
				// A specific node gets a core list without the any entry and the any node gets one
				// with it; for the any node the first core entry is selected.
				if (m_ifNodeList.Count - 1 > nSelIdx)
				{
					corelist = m_controller.CoreList(nSelIdx, false);
				}
				else
				{
					corelist = m_controller.CoreList(nSelIdx, true);
				}
				gridThen[nRow,2].ChoiceList = corelist;
				if (m_ifNodeList.Count - 1 == nSelIdx)
				{
					gridThen[nRow,2].Text = corelist[0];
				}
				// After a user node change, the action and data cells are rebuilt for the new
				// node; Memory cells in column 4 (nCol + 3) and column 6 (nCol + 5) are rebound
				// rather than reopened.
				if (comboBoxAction && m_ifNodeList.Count - 1 > nSelIdx)
				{
					if (gridThen[nRow,3].Text == "Write to Memory")
					{
						RunMemoryDialog(gridThen, nRow, nCol+3, true);
					}
					else
					{
						gridThen_HandleComboBoxSelection(nRow, 3, gridThen[nRow,3].Text, Convert.ToInt32(gridThen[nRow,3].ValueMember,10), false, null);
					}
					if (gridThen[nRow,5].Text == "Memory")
					{
						RunMemoryDialog(gridThen, nRow, nCol+5, true);
					}
					else
					{
						gridThen_HandleComboBoxSelection(nRow, 5, gridThen[nRow,5].Text, Convert.ToInt32(gridThen[nRow,5].ValueMember,10), false, null);
					}
				}
			}
			// This is a separate if rather than an else-if, so a column 1 call falls through it;
			// column 2 only records the core index.
			if (nCol == 2)
			{
				gridThen[nRow,nCol].ValueMember = Convert.ToString(nSelIdx, 10);
			}
			else if (nCol == 3)
			{
				// Columns 4 to 7 are re-enabled before each action, so the switch starts from a
				// full row.
				gridThen[nRow,4].Enabled = true;
				gridThen[nRow,5].Enabled = true;
				gridThen[nRow,6].Enabled = true;
				gridThen[nRow,7].Enabled = true;
				int nRegAddrIdx = 0;
				gridThen[nRow,nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				if (!comboBoxAction && "" != gridThen[nRow,nCol+1].ValueMember)
				{
					nRegAddrIdx = Convert.ToInt32(gridThen[nRow,nCol+1].ValueMember,10);
				}
				switch (sSelText)
				{
					case "Do Nothing": // Do nothing
					case "Enter HDT for All": //Enter HDT
					case "Stop": //Stop
						SetupDoNothingCells(nRow);
						break;

					// Exit actions apply to all nodes, so node and core are disabled and only the
					// pre-condition combo in column 4 remains.
					case "Exit HDT for All": //Exit HDT
						EnableNodeCore(gridThen, nRow, false);
						SetupExitHDTCells(gridThen, nRow, nCol+1);
						break;
					case "Exit RIP for All": //Exit RIP
						EnableNodeCore(gridThen, nRow, false);
						SetupExitHDTCells(gridThen, nRow, nCol+1);
						break;
					case "Exit Resume for All": //Exit Resume
						EnableNodeCore(gridThen, nRow, false);
						SetupExitHDTCells(gridThen, nRow, nCol+1);
						break;

					// Core-specific actions with no operands: the row is cleared first, then node
					// and core are re-enabled.
					case "Single Step": //Single Step
						SetupDoNothingCells(nRow);
						EnableNodeCore(gridThen, nRow, true);
						break;
					case "Skip Current Instruction": //Skip Current Instruction
						SetupDoNothingCells(nRow);
						EnableNodeCore(gridThen, nRow, true);
						break;
					case "Replace Current Instruction with NOPs": //Replace Current Instruction With NOPs
						SetupDoNothingCells(nRow);
						EnableNodeCore(gridThen, nRow, true);
						break;

					// Counter actions need only the counter in column 4; columns 5 to 7 are
					// disabled.
					case "Increment Counter": //Increment Counter
					case "Decrement Counter": //Decrement Counter
					case "Reset Counter": //Reset counter
						EnableNodeCore(gridThen, nRow, false);
						gridThen[nRow,nCol+1].Enabled = true;
						SetupCounterCell(gridThen, nRow, nCol+1, nRegAddrIdx);
						DisableColumns(gridThen,nRow,5,7);
						break;

					case "Go to State": // Go to State
						EnableNodeCore(gridThen, nRow, false);
						gridThen[nRow,nCol+1].Enabled = true;
						SetupStateCell(gridThen, nRow, nCol+1, nRegAddrIdx);
						DisableColumns(gridThen,nRow,5,7);
						break;

					case "Write to GPR": // Write to GPR
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.GPR, gridThen, nRow, nCol+1, nRegAddrIdx, obj);
						break;
					case "Write to SRB": // Write to SRB
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.SRB, gridThen, nRow, nCol+1, nRegAddrIdx, obj);
						break;
					case "Write to MSR":// Write to MSR
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.MSR, gridThen, nRow, nCol+1, nRegAddrIdx, obj);
						break;
					case "Write to Memory": //Write to memory
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							RunMemoryDialog(gridThen, nRow, nCol+1, false);
						}
						else if (obj is LANLETRA.HDT.Functions.Memory.MemoryInputs)
						{
							SetupMemoryCell(gridThen, nRow, nCol+1, (LANLETRA.HDT.Functions.Memory.MemoryInputs) obj);
						}
						break;
					case "Write to I/O (Byte)":// Write IO Byte
					case "Write to I/O (Word)": // Write IO Word
					case "Write to I/O (DWord)": // Write IO DWord
						SetupIOCell(gridThen, nRow, nCol+1);
						// Write to I/O disables node and core only while the data item is still
						// empty.
						if ("" == gridThen[nRow,5].Text)
						{
							EnableNodeCore(gridThen, nRow, false);
						}
						break;

					case "Write to File": // write to file
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							RunSaveTextDialog(gridThen, nRow, nCol+1);
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol+1, obj);
						}
						break;
					// A user choice asks for a Perl file; during replay the stored object is
					// passed, and DisplayClause then sets the Description from the saved address
					// text.
					case "Run Perl File": // Run Perl File
						EnableNodeCore(gridThen, nRow, false);
						if (comboBoxAction)
						{
							int saveFilesCount = -1;
							string name = LANLETRA.HDT.HDTLib.FormUtilities.LoadOpenFileDlg(PERL_FILE_FILTER, "", ref saveFilesCount);
							SetupOpenSaveFileCells(gridThen, nRow, nCol + 1, name);
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol+1, obj);
						}
						break;

					// The setup actions open the feature dialog on a user choice and save its
					// settings to a new temp file; during replay only the button cell is rebuilt.
					case "Run Debug Registers Setup": // Debug Registers
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							SetupFeature(nRow, nCol+1, FeatureNames.DebugRegistersForm, "");
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol+1, obj);
						}
						break;
					case "Run BTHB Control Setup": // Bus Trace
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							SetupFeature(nRow, nCol+1, FeatureNames.BTHBControlForm, "");
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol+1, obj);
						}
						break;
					case "Run Breakpoint Setup": //Breakpoints
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							SetupFeature(nRow, nCol+1, FeatureNames.BreakpointsForm, "");
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol+1, obj);
						}
						break;
					case "Run HT Trace Registers Setup": //HT Trace Registers
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							SetupFeature(nRow, nCol+1, FeatureNames.HTTraceRegistersForm, "");
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol+1, obj);
						}
						break;
					case "Run HT Trace Control Setup": //HT Trace Control
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							SetupFeature(nRow, nCol+1, FeatureNames.HTTDefinitionForm, "");
						}
						else
						{
							SetupOpenSaveFileCells(gridThen, nRow, nCol+1, obj);
						}
						break;

					case "Stop HT Trace": //Stop HT Trace
						SetupDoNothingCells(nRow);
						EnableNodeCore(gridThen, nRow, true);
						break;
					// Pulse Trigger Out has no operands and no core; SaveClause sets
					// PulseTriggerOutUsed when it finds this action.
					case "Pulse Trigger Out": // Pulse Trigger Out
						SetupDoNothingCells(nRow);
						EnableNodeCore(gridThen, nRow, false);
						break;
				}
				// As in the If grid, a new action resets the mask to all ones before any stored
				// mask is restored.
				if (gridThen[nRow,7].Enabled)
				{
					UInt64 nMask = 0xFFFFFFFFFFFFFFFF;
					if (gridThen[nRow,7].Tag is HDTGridObject)
					{
						((HDTGridObject)(gridThen[nRow,7].Tag)).Data = HDTMaskEdit.MaskData(Convert.ToString((long) nMask, 16).ToUpper(), gridThen[nRow,7].MaskEdit.Mask);
					}
					else
					{
						gridThen[nRow,7].Text = HDTMaskEdit.MaskData(Convert.ToString((long) nMask, 16).ToUpper(), gridThen[nRow,7].MaskEdit.Mask);
					}
				}
				// A new action that leaves the data item enabled but empty gets Constant as its
				// default.
				if (nCol == 3 && gridThen[nRow,5].Enabled && gridThen[nRow,5].Text.Length < 1)
				{
					gridThen[nRow,5].Text = "Constant";
					gridThen_HandleComboBoxSelection(nRow, 5, gridThen[nRow,5].Text, -1, false, null);
				}
			}
			else if (nCol == 5)
			{
				// Retypes column 6 the same way as the If item columns, but without disabling node
				// and core for Counter, Constant and I/O.
				int nRegAddrIdx = 0;
				gridThen[nRow,nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				if (!comboBoxAction && "" != gridThen[nRow,nCol+1].ValueMember)
				{
					nRegAddrIdx = Convert.ToInt32(gridThen[nRow,nCol+1].ValueMember,10);
				}
				switch (sSelText)
				{
					case "GPR": //GPR
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.GPR, gridThen, nRow, nCol+1, nRegAddrIdx, obj);
						break;
					case "SRB": //SRB
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.SRB, gridThen, nRow, nCol+1, nRegAddrIdx, obj);
						break;
					case "MSR": //MSR
						EnableNodeCore(gridThen, nRow, true);
						SetupRegCell(REG_CLASS.MSR, gridThen, nRow, nCol+1, nRegAddrIdx, obj);
						break;
					case "Counter": //Counter
						SetupCounterCell(gridThen, nRow, nCol+1, nRegAddrIdx);
						break;
					case "Constant": // value
						SetupConstantCell(gridThen, nRow, nCol+1);
						break;
					case "Memory": //Memory
						EnableNodeCore(gridThen, nRow, true);
						if (comboBoxAction)
						{
							RunMemoryDialog(gridThen, nRow, nCol+1, false);
						}
						else if (obj is LANLETRA.HDT.Functions.Memory.MemoryInputs)
						{
							SetupMemoryCell(gridThen, nRow, nCol+1, (LANLETRA.HDT.Functions.Memory.MemoryInputs) obj);
						}
						break;
					case "I/O (Byte)": //IO Byte
					case "I/O (Word)": //IO Word
					case "I/O (DWord)": //IO Dword
						SetupIOCell(gridThen, nRow, nCol+1);
						break;
					case "PCI Register":
						EnableNodeCore(gridThen, nRow, false);
						int nBus = 0;
						int nDev = 0;
						int nFunc = 0;
						if (comboBoxAction)
						{
							PCIInputControl pciInput = new PCIInputControl(false);
							pciInput.ShowDialog(this);
							nBus = pciInput.Bus;
							nDev = pciInput.Device;
							nFunc = pciInput.Function;
						}
						else if (obj is LANLETRA.HDT.Functions.Registers.PCIRegister)
						{
							nBus = ((LANLETRA.HDT.Functions.Registers.PCIRegister)obj).Bus;
							nDev = ((LANLETRA.HDT.Functions.Registers.PCIRegister)obj).Device;
							nFunc = ((LANLETRA.HDT.Functions.Registers.PCIRegister)obj).Function;
						}
						SetupPCIRegsCell(gridThen, nRow, nCol+1, nRegAddrIdx, obj, nBus, nDev, nFunc);
						break;
					case "PCI Space":
						EnableNodeCore(gridThen, nRow, false);
						nBus = 0;
						nDev = 0;
						nFunc = 0;
						int nDataSize = 0;
						if (comboBoxAction)
						{
							PCIInputControl pciInput = new PCIInputControl(true);
							pciInput.ShowDialog(this);
							nBus = pciInput.Bus;
							nDev = pciInput.Device;
							nFunc = pciInput.Function;
							nDataSize = pciInput.DataSize;
						}
						else if (obj is PCIDevices.PCICell)
						{
							nBus = ((PCIDevices.PCICell)obj).Bus;
							nDev = ((PCIDevices.PCICell)obj).Device;
							nFunc = ((PCIDevices.PCICell)obj).Function;
							nDataSize = ((PCIDevices.PCICell)obj).Size;
						}
						SetupPCISpaceCell(gridThen, nRow, nCol+1, nRegAddrIdx, obj, nBus, nDev, nFunc, nDataSize);
						break;
				}
			}
			else if (nCol == 4 || nCol == 6)
			{
				// ValueMember keeps the picked index; on a user pick the Tag becomes the matching
				// entry of the list stored one column to the left.
				gridThen[nRow,nCol].ValueMember = Convert.ToString(nSelIdx, 10);
				if (comboBoxAction && gridThen[nRow,nCol-1].Tag is ArrayList)
				{
					gridThen[nRow,nCol].Tag = ((ArrayList) gridThen[nRow,nCol-1].Tag)[nSelIdx];
				}
			}
			if (comboBoxAction)
			{
				// As in the If handler, the current cell is moved right and back, leaving the same
				// cell current.
				gridThen.CurrentCell.MoveRight(1);
				gridThen.CurrentCell.MoveLeft(1);
			}
		}
		
		/// <summary>
		/// Sets the if item of row nRow to TRUE.
		/// </summary>
		/// <param name="nRow">Row whose item is affected.</param>
		protected void SetDefaultIfItem(int nRow)
		{
			// New rows start as TRUE, which disables node, core and every operand column until an
			// item is chosen.
			gridIf[nRow,4].Text = "TRUE";
			gridIf_HandleComboBoxSelection(nRow, 4, gridIf[nRow,4].Text, -1, false, null);
		}

		/// <summary>
		/// Sets the then action of row nRow to Do Nothing.
		/// </summary>
		/// <param name="nRow">Row whose action is affected.</param>
		protected void SetDefaultThenAction(int nRow)
		{
			// New rows start as Do Nothing, which disables node, core and columns 4 to 7.
			gridThen[nRow,3].Text = "Do Nothing";
			gridThen_HandleComboBoxSelection(nRow, 3, gridThen[nRow,3].Text, -1, false, null);
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		
		/// <summary>
		/// Designer layout: the If panel fills the space above a splitter, and the Then panel docks
		/// to the bottom. Both grids share contextMenu2, activate cells on double-click and route
		/// CurrentCellChanged and CellButtonClicked to the handlers below. Cancel carries
		/// DialogResult.Cancel, while OK has none, so buttonOK_Click decides whether the form
		/// closes.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ClauseDefinitionForm));
			this.panelLabelThen = new System.Windows.Forms.Panel();
			this.labelThen = new System.Windows.Forms.Label();
			this.panelIf = new System.Windows.Forms.Panel();
			this.gridIf = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.contextMenu2 = new System.Windows.Forms.ContextMenu();
			this.panelLabelIf = new System.Windows.Forms.Panel();
			this.labelIf = new System.Windows.Forms.Label();
			this.panelThen = new System.Windows.Forms.Panel();
			this.gridThen = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.panelIfThen = new System.Windows.Forms.Panel();
			this.splitterIfThen = new System.Windows.Forms.Splitter();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.splitterButtons = new System.Windows.Forms.Splitter();
			this.buttonOK = new System.Windows.Forms.Button();
			this.panelLabelThen.SuspendLayout();
			this.panelIf.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridIf)).BeginInit();
			this.panelLabelIf.SuspendLayout();
			this.panelThen.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridThen)).BeginInit();
			this.panelIfThen.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelLabelThen
			// 
			this.panelLabelThen.Controls.Add(this.labelThen);
			this.panelLabelThen.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelLabelThen.Location = new System.Drawing.Point(0, 0);
			this.panelLabelThen.Name = "panelLabelThen";
			this.panelLabelThen.Size = new System.Drawing.Size(852, 24);
			this.panelLabelThen.TabIndex = 3;
			// 
			// labelThen
			// 
			this.labelThen.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelThen.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelThen.Location = new System.Drawing.Point(0, 0);
			this.labelThen.Name = "labelThen";
			this.labelThen.Size = new System.Drawing.Size(852, 24);
			this.labelThen.TabIndex = 0;
			this.labelThen.Text = "Then";
			this.labelThen.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// panelIf
			// 
			this.panelIf.Controls.Add(this.gridIf);
			this.panelIf.Controls.Add(this.panelLabelIf);
			this.panelIf.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelIf.Location = new System.Drawing.Point(0, 0);
			this.panelIf.Name = "panelIf";
			this.panelIf.Size = new System.Drawing.Size(856, 154);
			this.panelIf.TabIndex = 7;
			// 
			// gridIf
			// 
			this.gridIf.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gridIf.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridIf.ColWidths")));
			this.gridIf.ContextMenu = this.contextMenu2;
			this.gridIf.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Flat;
			this.gridIf.DisplayType = ((LANLETRA.HDT.HDTLib.DataDisplayType)(DataDisplayType.DISP_NORMAL));
			this.gridIf.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridIf.Location = new System.Drawing.Point(0, 24);
			this.gridIf.Name = "gridIf";
			this.gridIf.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.gridIf.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.gridIf.Size = new System.Drawing.Size(856, 130);
			this.gridIf.TabIndex = 4;
			this.gridIf.Text = "gridControl1";
			this.gridIf.CurrentCellChanged += new System.EventHandler(this.gridIf_CurrentCellChanged);
			this.gridIf.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gridIf_CellButtonClicked);
			// 
			// panelLabelIf
			// 
			this.panelLabelIf.Controls.Add(this.labelIf);
			this.panelLabelIf.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelLabelIf.Location = new System.Drawing.Point(0, 0);
			this.panelLabelIf.Name = "panelLabelIf";
			this.panelLabelIf.Size = new System.Drawing.Size(856, 24);
			this.panelLabelIf.TabIndex = 3;
			// 
			// labelIf
			// 
			this.labelIf.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelIf.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelIf.Location = new System.Drawing.Point(0, 0);
			this.labelIf.Name = "labelIf";
			this.labelIf.Size = new System.Drawing.Size(856, 24);
			this.labelIf.TabIndex = 1;
			this.labelIf.Text = "If";
			this.labelIf.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// panelThen
			// 
			this.panelThen.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelThen.Controls.Add(this.gridThen);
			this.panelThen.Controls.Add(this.panelLabelThen);
			this.panelThen.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelThen.Location = new System.Drawing.Point(0, 157);
			this.panelThen.Name = "panelThen";
			this.panelThen.Size = new System.Drawing.Size(856, 160);
			this.panelThen.TabIndex = 8;
			// 
			// gridThen
			// 
			this.gridThen.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gridThen.ContextMenu = this.contextMenu2;
			this.gridThen.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Flat;
			this.gridThen.DisplayType = ((LANLETRA.HDT.HDTLib.DataDisplayType)(DataDisplayType.DISP_NORMAL));
			this.gridThen.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridThen.Location = new System.Drawing.Point(0, 24);
			this.gridThen.Name = "gridThen";
			this.gridThen.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.gridThen.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.gridThen.Size = new System.Drawing.Size(852, 132);
			this.gridThen.TabIndex = 4;
			this.gridThen.Text = "gridControl2";
			this.gridThen.CurrentCellChanged += new System.EventHandler(this.gridThen_CurrentCellChanged);
			this.gridThen.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gridThen_CellButtonClicked);
			// 
			// panelIfThen
			// 
			this.panelIfThen.Controls.Add(this.panelIf);
			this.panelIfThen.Controls.Add(this.splitterIfThen);
			this.panelIfThen.Controls.Add(this.panelThen);
			this.panelIfThen.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelIfThen.Location = new System.Drawing.Point(0, 0);
			this.panelIfThen.Name = "panelIfThen";
			this.panelIfThen.Size = new System.Drawing.Size(856, 317);
			this.panelIfThen.TabIndex = 9;
			this.panelIfThen.Resize += new System.EventHandler(this.panelIfThen_Resize);
			// 
			// splitterIfThen
			// 
			this.splitterIfThen.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitterIfThen.Location = new System.Drawing.Point(0, 154);
			this.splitterIfThen.Name = "splitterIfThen";
			this.splitterIfThen.Size = new System.Drawing.Size(856, 3);
			this.splitterIfThen.TabIndex = 9;
			this.splitterIfThen.TabStop = false;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(96, 328);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// splitterButtons
			// 
			this.splitterButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitterButtons.Location = new System.Drawing.Point(0, 317);
			this.splitterButtons.MinExtra = 100;
			this.splitterButtons.MinSize = 75;
			this.splitterButtons.Name = "splitterButtons";
			this.splitterButtons.Size = new System.Drawing.Size(856, 40);
			this.splitterButtons.TabIndex = 10;
			this.splitterButtons.TabStop = false;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.buttonOK.Location = new System.Drawing.Point(8, 328);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 11;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// ClauseDefinitionForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(856, 357);
			this.ControlBox = false;
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.panelIfThen);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.splitterButtons);
			this.Name = "ClauseDefinitionForm";
			this.ShowInTaskbar = false;
			this.Text = "Clause Definition";
			this.panelLabelThen.ResumeLayout(false);
			this.panelIf.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridIf)).EndInit();
			this.panelLabelIf.ResumeLayout(false);
			this.panelThen.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridThen)).EndInit();
			this.panelIfThen.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void panelIfThen_Resize(object sender, System.EventArgs e)
		{
			Size szIfTotal = panelIfThen.ClientSize;
			Size szIfGrid = gridIf.ClientSize;
			int nIfRowCount = gridIf.RowCount;
			int nThenRowCount = gridThen.RowCount;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// When validation fails the form stays open with the missing cells highlighted.
			if (SaveClause())
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void gridIf_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
		{
			// The AND/OR button flips its own text and writes the result to every row from 2 on,
			// so the whole clause keeps one operator; clicking AND in row 3 sets rows 2 to n to
			// OR.
			if (e.ColIndex == (int)IF_COL.AND_OR)
			{
				string strAndOr = this.gridIf[e.RowIndex, e.ColIndex].Description;
				if (strAndOr == "AND") strAndOr = "OR";
				else strAndOr = "AND";
				for (int nRow = 2; nRow <= this.gridIf.RowCount; nRow++)
				{
					this.gridIf[nRow,e.ColIndex].Description = strAndOr;
				}
			}
			else if (e.ColIndex == (int)IF_COL.ADD_BUTTON)
			{
				// A new row is inserted below the clicked one, set up with defaults and then
				// switched to TRUE.
				this.gridIf.Rows.InsertRange(e.RowIndex + 1,1);
				SetupGridIf(e.RowIndex + 1);
				SetDefaultIfItem(e.RowIndex + 1);
			}
			else if (e.ColIndex == (int)IF_COL.REM_BUTTON)
			{
				// The last remaining row cannot be removed; the clicked row index is passed as
				// both ends of the removed range.
				if (this.gridIf.RowCount > 1)
				{
					this.gridIf.Rows.RemoveRange(e.RowIndex, e.RowIndex);
				}
			}
			else if (e.ColIndex == (int)IF_COL.REG_ADDR || e.ColIndex == (int)IF_COL.MATCH_REG_ADDR)
			{
				// Reg/addr buttons open the memory dialog only for a Memory item; other button
				// cells in these columns do nothing here.
				if (this.gridIf[e.RowIndex, e.ColIndex - 1].Text == "Memory")
				{
					this.RunMemoryDialog(this.gridIf, e.RowIndex, e.ColIndex, false);
				}
			}
		}

		private void gridThen_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
		{
			// The Then grid's Add button inserts a row below the clicked one and sets it to Do
			// Nothing.
			if (e.ColIndex == (int)THEN_COL.ADD_BUTTON)
			{
				this.gridThen.Rows.InsertRange(e.RowIndex + 1,1);
				SetupGridThen(e.RowIndex + 1);
				SetDefaultThenAction(e.RowIndex + 1);
			}
			else if (e.ColIndex == (int)THEN_COL.REM_BUTTON)
			{
				if (this.gridThen.RowCount > 1)
				{
					this.gridThen.Rows.RemoveRange(e.RowIndex, e.RowIndex);
				}
			}
			else if (e.ColIndex == (int)THEN_COL.REG_ADDR)
			{
				// The column 4 button dispatches on the action text: file dialogs, the memory
				// dialog, or a feature dialog. The feature dialogs reuse the file name already in
				// Description, so their settings are written back to the same file.
				if (this.gridThen[e.RowIndex, e.ColIndex - 1].Text == "Write to File")
				{
					RunSaveTextDialog(this.gridThen, e.RowIndex, e.ColIndex);
					return;
				}
				else if (this.gridThen[e.RowIndex, e.ColIndex - 1].Text == "Run Perl File")
				{
					int saveFilesCount = -1;
					// The current file name seeds the open dialog.
					string name = LANLETRA.HDT.HDTLib.FormUtilities.LoadOpenFileDlg(PERL_FILE_FILTER, this.gridThen[e.RowIndex, e.ColIndex].Description, ref saveFilesCount);
					SetupOpenSaveFileCells(gridThen, e.RowIndex, e.ColIndex,name);
					return;
				}
				else if (this.gridThen[e.RowIndex, e.ColIndex - 1].Text == "Write to Memory")
				{
					RunMemoryDialog(this.gridThen, e.RowIndex, e.ColIndex, false);
					return;
				}
				else if (this.gridThen[e.RowIndex, e.ColIndex - 1].Text == "Run Debug Registers Setup")
				{
					SetupFeature(e.RowIndex, e.ColIndex, FeatureNames.DebugRegistersForm, this.gridThen[e.RowIndex, e.ColIndex].Description);
					return;
				}
				else if (this.gridThen[e.RowIndex, e.ColIndex - 1].Text == "Run BTHB Control Setup")
				{
					SetupFeature(e.RowIndex, e.ColIndex, FeatureNames.BTHBControlForm, this.gridThen[e.RowIndex, e.ColIndex].Description);
					return;
				}
				else if (this.gridThen[e.RowIndex, e.ColIndex - 1].Text == "Run Breakpoint Setup")
				{
					SetupFeature(e.RowIndex, e.ColIndex, FeatureNames.BreakpointsForm, this.gridThen[e.RowIndex, e.ColIndex].Description);
					return;
				}
				else if (this.gridThen[e.RowIndex, e.ColIndex - 1].Text == "Run HT Trace Registers Setup")
				{
					SetupFeature(e.RowIndex, e.ColIndex, FeatureNames.HTTraceRegistersForm, this.gridThen[e.RowIndex, e.ColIndex].Description);
					return;
				}
				else if (this.gridThen[e.RowIndex, e.ColIndex - 1].Text == "Run HT Trace Control Setup")
				{
					SetupFeature(e.RowIndex, e.ColIndex, FeatureNames.HTTDefinitionForm, this.gridThen[e.RowIndex, e.ColIndex].Description);
					return;
				}
			}
			else if (e.ColIndex == (int)THEN_COL.DATA_REG_ADDR && this.gridThen[e.RowIndex, e.ColIndex - 1].Text == "Memory")
			{
				RunMemoryDialog(this.gridThen, e.RowIndex, e.ColIndex, false);
			}
		}

		private void gridIf_CurrentCellChanged(object sender, System.EventArgs e)
		{
			// Each cell that becomes current gets red text, and nothing in this form resets it.
			// For combo cells the selection is dispatched as a user action; an empty text is
			// ignored.
			this.gridIf[this.gridIf.CurrentCell.RowIndex, this.gridIf.CurrentCell.ColIndex].TextColor = System.Drawing.Color.Red;
			if ("ComboBox" == this.gridIf[this.gridIf.CurrentCell.RowIndex, this.gridIf.CurrentCell.ColIndex].CellType)
			{
				int i = this.gridIf.CurrentCell.RowIndex;
				int j = this.gridIf.CurrentCell.ColIndex;
				string strSelText = FormUtilities.GetComboBoxText(sender);
				if ("" == strSelText)
				{
					return;
				}
				int nSelIdx = FormUtilities.GetComboBoxIndex((object)sender);
				gridIf_HandleComboBoxSelection(i,j,strSelText,nSelIdx,true, null);
			}
		}

		private void gridThen_CurrentCellChanged(object sender, System.EventArgs e)
		{
			// Same dispatch for the Then grid: red text on the current cell, then a combo
			// selection with non-empty text is passed to the Then handler with comboBoxAction
			// true.
			this.gridThen[this.gridThen.CurrentCell.RowIndex, this.gridThen.CurrentCell.ColIndex].TextColor = System.Drawing.Color.Red;
			if ("ComboBox" == this.gridThen[this.gridThen.CurrentCell.RowIndex, this.gridThen.CurrentCell.ColIndex].CellType)
			{
				int i = this.gridThen.CurrentCell.RowIndex;
				int j = this.gridThen.CurrentCell.ColIndex;
				string strSelText = FormUtilities.GetComboBoxText(sender);
				if ("" == strSelText)
				{
					return;
				}
				int nSelIdx = FormUtilities.GetComboBoxIndex((object)sender);
				gridThen_HandleComboBoxSelection(i,j,strSelText,nSelIdx,true, null);
			}
		}
 
		private void gridObj_OnDataChanged(LANLETRA.HDT.HDTLib.HDTGridObject gridObject, System.EventArgs e)
		{
		}
	}
}
