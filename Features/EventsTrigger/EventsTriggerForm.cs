/*
 * Provides the window in which a user builds and runs a state machine over JTAG targets. Each
 * state holds ordered clauses, and each clause holds If expressions and Then actions. The
 * gridStates grid shows one title row per state, one row per expression and one Then row per
 * clause. Every edit changes the ETController model and the grid together, and each clause records
 * its own StartRow and EndRow, so any insert or delete must be followed by MoveClauseStartEndRow
 * to shift the rows stored for later clauses. Enable runs states one at a time through RunState
 * while a modal timer dialog is open, and the data is saved and loaded as a binary-serialized
 * ETDataObject, after which the grid is rebuilt from the stored rows.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.EventsTrigger
{
    /// <summary>
    /// EventsTriggerForm form is a (time based) state machine. It generates outputs based on
    /// the states of JTAG inputs. The user can specify a set of conditions for the inputs and 
    /// and actions for the outputs.  The form implements a GUI to allow user to select
    /// what constitue a condition and what constitue an action.
    /// </summary>
    public class EventsTriggerForm : Form, IHDTForm, IHDTSaveable, IHDTPrintable
    {
        /// <summary>
        /// Column indexes of gridStates. Column 1 holds the If, Else If or Then push button, and
        /// its Tag links the row to its State or Clause. Column 2 holds the expression or action
        /// text, column 3 the result text and column 4 the masked hex data. Column 0 is hidden, so
        /// these start at 1.
        /// </summary>
        public enum COL
        {
            IF_THEN_BUTTON = 1,
            EXPRESSION = 2,
            RESULT = 3,
            RES_DATA = 4
        }

        /// <summary>
        /// Rows of gridCounters: row 0 carries the "Counter n" labels, row 1 shows the value and
        /// row 2 holds the Reset button. Counter n (0-based) lives in column n+1.
        /// </summary>
        private const int ROW_COUNTER_VALUE = 1;
        private const int ROW_COUNTER_RESET = 2;

		private Container components = null;
		private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button buttonEnable;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem AddState;
        private System.Windows.Forms.MenuItem AddClause;
        private System.Windows.Forms.MenuItem CutClause;
        private System.Windows.Forms.MenuItem CopyClause;
        private System.Windows.Forms.MenuItem PasteClause;
        private System.Windows.Forms.MenuItem DeleteClause;
        protected HDTGridControl gridStates;
        protected HDTGridControl gridCounters;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem SaveAs;
        private System.Windows.Forms.MenuItem Open;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton radiobutPollDBRdy;
        private System.Windows.Forms.RadioButton radiobutForceHDT;

        /// <summary>
        /// Shown modally while the machine runs. The tick handlers check its Visible flag to know
        /// whether to keep going, and closing it ends the run.
        /// </summary>
        private ETTimerDialog m_timerDlg = new ETTimerDialog();
        /// <summary>
        /// Seconds elapsed since the run began, advanced by TimerEventProcessor1 and shown in the
        /// dialog.
        /// </summary>
        private ulong m_time = 0;
        /// <summary>
        /// Set while a polling tick is executing, so that a tick dispatched by Application.DoEvents
        /// inside it returns at once instead of nesting.
        /// </summary>
        private bool m_stateRunning = false;

        public ETController m_controller;
        protected string m_featureName;
        protected string m_fileName = "";
        /// <summary>
        /// State that owns the row last clicked, set by SelectClauseRows; clause and state commands
        /// act on it.
        /// </summary>
        protected State m_curSelState;
        /// <summary>
        /// Clipboard for cut and copy, holding either a Clause or a State. Paste inserts a Copy()
        /// of it, so the same object can be pasted repeatedly.
        /// </summary>
        protected object m_copyObject;
        /// <summary>
        /// FileDialog filter index of the last Save As, or -1 until then; together with m_fileName
        /// it lets SaveForm skip the dialog.
        /// </summary>
        protected int m_saveFilterIdx = -1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonResetAll;
        private System.Windows.Forms.ComboBox ComboBoxCurState;
        private NumericUpDown nudPollingDelay;
        /// <summary>
        /// Name given at construction; ETDataObject passes it to its base when the form is saved.
        /// </summary>
        public string FeatureName
        {
            get
            {
                return m_featureName;
            }
        }



        /// <summary>
        /// EventsTriggerForm constructor.
        /// </summary>
        public EventsTriggerForm( string featureName, IHDTController controller )
        {
            InitializeComponent();
		    Initialize( featureName, controller );
        }

        /// <summary>
        /// Binds the controller, builds the state grid with one empty state, and sets up the
        /// counters grid and trigger options. The controller must be an ETController, because the
        /// cast throws otherwise. It runs after InitializeComponent because it works on the
        /// designer-created controls.
        /// </summary>
        protected void Initialize( string featureName, IHDTController controller )
        {
            m_featureName = featureName;
            m_controller = (ETController) controller;
            m_controller.Init( Application.StartupPath );

            // Setup grid control for states
            gridStates.Cols.Hidden[0] = true;
            // Row and column 0 are hidden, so rows start at 1. The first AddNewState grows
            // RowCount from 0 to 3, which puts the title at row 1, the If row at row 2 and the
            // Then row at row 3.
            gridStates.Rows.Hidden[0] = true; 
            gridStates.ColCount = 4;
            gridStates.RowCount = 0;

            AddNewState();
            // State 1 becomes the starting state for Enable.
            ComboBoxCurState.SelectedIndex = 0;

            // Setup grid control for counters
            gridCounters.Cols.Hidden[0] = true;
            // Only column 0 is hidden here; row 0 stays visible as the header for the "Counter n"
            // labels.
            gridCounters.RowCount = ROW_COUNTER_RESET;
            gridCounters.ColCount = 4;
            for( int nCol=1; nCol <= gridCounters.ColCount; nCol++ )
            {
                gridCounters[0,nCol].Text = "Counter " + Convert.ToString(nCol, 10);
                gridCounters[ROW_COUNTER_RESET, nCol].CellType = "PushButton";
                gridCounters[ROW_COUNTER_RESET, nCol].Description = "Reset";
                gridCounters[ROW_COUNTER_RESET, nCol].CellAppearance = GridCellAppearance.Raised;
                // Value cells are disabled, masked to sixteen hex digits (enough for a 64-bit
                // counter) and grayed, so only the Reset buttons react to the user.
                gridCounters.AddHDTTextBox( ROW_COUNTER_VALUE, nCol );
                gridCounters[ROW_COUNTER_VALUE, nCol].MaskEdit.Mask = "HHHHHHHHHHHHHHHH";
                gridCounters[ROW_COUNTER_VALUE, nCol].BackColor = SystemColors.InactiveBorder;
                gridCounters[ROW_COUNTER_VALUE, nCol].Enabled = false;
            }
            // Values are filled in from the controller before the column widths are fitted to
            // them.
            UpdateAllCounters();
            for (int nCol = 1; nCol <= gridCounters.ColCount; nCol++)
            {
                gridCounters.ColWidths.ResizeToFit(GridRangeInfo.Col(nCol), GridResizeToFitOptions.ResizeCoveredCells);
            }

            // setup trigger options
            radiobutPollDBRdy.Checked = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetBool(m_featureName, "Polling DBRdy");
            if (!radiobutPollDBRdy.Checked)
            {
                radiobutForceHDT.Checked = true;
            }
            // The handler is called directly because setting Checked to its current value raises
            // no CheckedChanged, yet the controller's PollDBRdy must still follow the button.
            radiobutPollDBRdy_CheckedChanged( radiobutPollDBRdy, new EventArgs() );

            // Delay in milliseconds, read from the feature's saved properties. Zero selects
            // continuous running in buttonEnable_Click.
            nudPollingDelay.Value = LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetInt( m_featureName, "Polling Delay" );
            nudPollingDelay.ReadOnly = false;
            nudPollingDelay.Minimum = 0;
            nudPollingDelay.Maximum = 600000;

        }

        /// <summary>
        /// Shows one counter as its controller value in hex, padded through the sixteen-digit mask.
        /// Counter index n (0-based) goes to column n+1, so counter 0 appears in column 1.
        /// </summary>
        protected void UpdateCounter( int nCounterNum)
        {
            string strCount;

            strCount = Convert.ToString(m_controller.CounterValue(nCounterNum),16);
            strCount = HDTMaskEdit.MaskData(strCount, "HHHHHHHHHHHHHHHH");
            gridCounters[ROW_COUNTER_VALUE,nCounterNum+1].Text = strCount;
        }

        protected void UpdateAllCounters()
        {
            // Counters 0 to 3 match the four columns of gridCounters.
            for (int nCol = 0; nCol < 4; nCol++)
            {
                UpdateCounter( nCol );
            }
        }

        /// <summary>
        /// Rebuilds the list of 1-based state numbers after states change. It keeps the selected
        /// position when that is still valid and otherwise falls back to the last entry; with three
        /// states and a previous selection at index 3, the new selection is index 2. RunState reads
        /// this selection as the state to execute.
        /// </summary>
        protected void SetupComboBoxCurState()
        {
            int nPos = ComboBoxCurState.SelectedIndex;
            ComboBoxCurState.Items.Clear();
            for( int nState = 1; nState <= m_controller.StateCount; nState++ )
            {
                ComboBoxCurState.Items.Add( nState.ToString() );
            }
            if( nPos < ComboBoxCurState.Items.Count )
            {
                ComboBoxCurState.SelectedIndex = nPos;
            }
            else
            {
                ComboBoxCurState.SelectedIndex = ComboBoxCurState.Items.Count - 1;
            }
        }

        /// <summary>
        /// Appends a state to the controller and three grid rows at the bottom: the title, one If
        /// row and the Then row. The state's last clause is drawn into those rows, and its
        /// UpdateRes event is wired so that execution results appear in columns 3 and 4. With 6
        /// rows in use, the title lands on row 7, If on row 8 and Then on row 9.
        /// </summary>
        protected void AddNewState()
        {
            State newState;
            newState = m_controller.AddState();
            gridStates.RowCount = gridStates.RowCount + 3;
            SetupStateTitle(gridStates.RowCount-2, m_controller.StateCount-1, newState);
            SetupClauseRows("If", gridStates.RowCount-1, 2);
            UpdateClause( newState.GetClause(newState.ClauseCount-1), gridStates.RowCount-1 );
            newState.GetClause(newState.ClauseCount-1).UpdateRes += new UpdateResultHandler(UpdateResult);
            SetupComboBoxCurState();
        }

        /// <summary>
        /// Builds the title row by merging columns 1-4 into one static, centered, gray cell reading
        /// "State n". Its Tag holds the State, so clicks on the title resolve to the state rather
        /// than to a clause.
        /// </summary>
        protected void SetupStateTitle(int nRow, int nStateIdx, State state)
        {
            gridStates.Model.CoveredRanges.Add( GridRangeInfo.Cells(nRow,1,nRow,4) );
            gridStates[nRow,1].CellType = "Static";
            UpdateStateTitle(nRow, nStateIdx);
            gridStates[nRow,1].HorizontalAlignment = GridHorizontalAlignment.Center;
            gridStates[nRow,1].BackColor = System.Drawing.Color.FromArgb(192, 192, 192);
            gridStates[nRow,1].Borders.All = new GridBorder( GridBorderStyle.Solid );
            gridStates[nRow,1].Tag = state;
        }

        /// <summary>
        /// nStateIdx is 0-based and the shown number is 1-based, so index 2 reads "State 3". It is
        /// called again for the following states whenever states are inserted or removed.
        /// </summary>
        protected void UpdateStateTitle(int nRow, int nStateIdx)
        {
            gridStates[nRow,1].Text = "State "
                + Convert.ToString(nStateIdx+1,10);
        }

        /// <summary>
        /// Formats nRow as a condition row: a push button labeled sIfStr in column 1, static
        /// wrapped text in column 2, a centered result in column 3 and read-only masked hex data in
        /// column 4. If the row above has "If" in its label (which "Else If" also matches) or sits
        /// in a covered range of column 1, the column 1 range is re-covered down to nRow with a
        /// dotted separator. This way all condition rows of one clause share one button.
        /// </summary>
        protected void SetupIfRow(int nRow, string sIfStr)
        {
            int row;
            int col;
            int startrow = 0;
            int rownum = 0;
            string prevdesc = gridStates[nRow-1,1].Description;
            GridRangeInfo gri = gridStates.CoveredRanges.FindRange(nRow-1, 1);
            if (prevdesc.IndexOf("If", 0, prevdesc.Length) >= 0 || gri != GridRangeInfo.Empty)
            {
                if (gri != GridRangeInfo.Empty)
                {
                    // Merge example: a range covering rows 5-6 with nRow 7 gives a first row of 5,
                    // so rownum is 7-5+1 = 3 and rows 5-7 are covered.
                    gri.GetFirstCell(out row, out col); 
                    gridStates.CoveredRanges.SetCoveredRange(GridRangeInfo.Cells(row, 1, row + gri.Height - 1, 1), false);
                    startrow = row;
                    rownum = nRow - row + 1;
                }
                else
                {
                    // When there is no existing range, the row above and nRow are merged as a
                    // pair.
                    startrow = nRow-1;
                    rownum = 2;
                }
                gridStates.RowStyles[nRow-1].Borders.Bottom = new GridBorder( GridBorderStyle.Dotted );
                gridStates.CoveredRanges.SetCoveredRange(GridRangeInfo.Cells(startrow, 1, startrow + rownum - 1, 1), true);
            }
            gridStates[ nRow, 1 ].CellType = "PushButton";
            gridStates[ nRow, 1 ].CellAppearance = GridCellAppearance.Raised;
            gridStates[ nRow, 1 ].Description = sIfStr;
            gridStates.ColWidths[1] = 65;

            gridStates.RowStyles[nRow].Borders.Right = new GridBorder( GridBorderStyle.Solid );
            gridStates.RowStyles[nRow].Borders.Bottom = new GridBorder( GridBorderStyle.Solid );

            gridStates[nRow,2].CellType = "Static";
            gridStates[nRow,2].WrapText = true;
            gridStates.ColWidths[2] = 400;

            gridStates[nRow,3].CellType = "Static";
            gridStates[nRow,3].HorizontalAlignment = GridHorizontalAlignment.Center;
            gridStates.ColWidths[3] = 30;

            // The data cell is read-only so the user cannot type into it; UpdateResult lifts this
            // briefly through IgnoreReadOnly to write values.
            gridStates.AddHDTTextBox(nRow, 4);
            gridStates[nRow,4].MaskEdit.Mask = "HHHHHHHHHHHHHHHH";
            gridStates[nRow,4].HorizontalAlignment = GridHorizontalAlignment.Center;
            gridStates.ColWidths[4] = 150;
            gridStates.IgnoreReadOnly = false;
            gridStates[nRow,4].ReadOnly = true;

        }

        /// <summary>
        /// Formats the Then row of a clause: a "Then" button in column 1, with columns 2-4 merged
        /// into one static cell for the joined action text.
        /// </summary>
        protected void SetupThenRow(int nRow)
        {
            gridStates[ nRow, 1 ].CellType = "PushButton";
            gridStates[ nRow, 1 ].CellAppearance = GridCellAppearance.Raised;
            gridStates[ nRow, 1 ].Description = "Then";

            for( int nCol=1; nCol <= gridStates.ColCount; nCol++ )
            {
                gridStates.RowStyles[nRow].Borders.Right = new GridBorder( GridBorderStyle.Solid );
                gridStates.RowStyles[nRow].Borders.Bottom = new GridBorder( GridBorderStyle.Solid );
            }
            gridStates.Model.CoveredRanges.Add( GridRangeInfo.Cells(nRow,2,nRow,4) );
            gridStates[nRow,2].CellType = "static";

        }

        /// <summary>
        /// Writes a clause into already formatted rows starting at nRow. Each If expression gets
        /// its own row in column 2, with every one after the first prefixed by the clause's logic
        /// operator. All Then actions are joined by " AND " in the row right after them. Each row's
        /// column 1 Tag is set to the clause and StartRow/EndRow are recorded, which selection and
        /// row shifting rely on. Example: two expressions at row 5 fill rows 5 and 6, the actions
        /// go to row 7, StartRow becomes 5 and EndRow becomes 7. A null clause is ignored.
        /// </summary>
        protected void UpdateClause( Clause objClause, int nRow )
        {
            string strDisplay = "";
            string strExprn = "";
            string strThenPart = "";

            if( null == objClause )
            {
                return;
            }

            int num = objClause.IfExpressionCount;
            for( int nExprn=0; nExprn < num; nExprn++ )
            {
                strDisplay = "";
                if( nExprn > 0 )
                {
                    strDisplay = strDisplay + objClause.IfLogicOperator + " ";
                }
                strExprn = objClause.GetIfExpressionStr(nExprn);
                strDisplay = strDisplay + strExprn;
                gridStates[nRow+nExprn, 2].CellValue = strDisplay;
                gridStates[nRow+nExprn, 1].Tag = objClause;
                gridStates.RowHeights.ResizeToFit(GridRangeInfo.Row(nRow+nExprn), GridResizeToFitOptions.None);
            }
            
            num = objClause.ThenActionCount;
            for( int nAction=0; nAction < num; nAction++ )
            {
                if( nAction > 0 )
                {
                    strThenPart = strThenPart + " AND ";
                }
                strThenPart = strThenPart + objClause.GetThenActionsStr(nAction);
                objClause.GetThenAction(nAction);
            }

            gridStates[nRow + objClause.IfExpressionCount, 2].CellValue = strThenPart;
            gridStates.RowHeights.ResizeToFit(GridRangeInfo.Row(nRow + objClause.IfExpressionCount), GridResizeToFitOptions.NoShrinkSize );
            gridStates[nRow + objClause.IfExpressionCount, 1].Tag = objClause;

            objClause.StartRow = nRow;
            objClause.EndRow = nRow + objClause.IfExpressionCount;

        }

        /// <summary>
        /// nNumRows includes the Then row. With 3 rows starting at 10, rows 10 and 11 become If
        /// rows and row 12 becomes the Then row.
        /// </summary>
        protected void SetupClauseRows( string sIfStr, int nStartClRow, int nNumRows )
        {
            for( int nRow=nStartClRow; nRow < nStartClRow + nNumRows - 1; nRow++ )
            {
                SetupIfRow( nRow, sIfStr );
            }
            SetupThenRow( nStartClRow + nNumRows - 1 );
        }

        /// <summary>
        /// Inserts nNumRows new grid rows at nStartRow, pushing existing rows down, and formats
        /// each one as a condition row. The caller must adjust the stored StartRow/EndRow values
        /// afterwards.
        /// </summary>
        protected void InsertIfRows( string strIf, int nStartRow, int nNumRows )
        {
            gridStates.Rows.InsertRange(nStartRow, nNumRows);
            for( int nRow=nStartRow; nRow < nStartRow+nNumRows; nRow++ )
            {
                SetupIfRow( nRow, strIf );
            }
        }

        protected void InsertThenRow( int nRow )
        {
            gridStates.Rows.InsertRange(nRow, 1 );
            SetupThenRow( nRow );
        }

        /// <summary>
        /// Deletes nNumRows condition rows from the top of a clause. The first row's label is saved
        /// and put back because that row is deleted and the next row moves into its place.
        /// EndRow-StartRow is the old number of If rows, so subtracting nNumRows gives the rows
        /// that remain; below two, the column 1 merge is dropped. Example: rows 10-13 (three If
        /// rows) losing two leaves one, so the covered range 10-12 is removed.
        /// </summary>
        protected void RemoveIfRows( Clause cls, int nNumRows )
        {
            string strDesc = gridStates[cls.StartRow,1].Description;
            if( 2 > (cls.EndRow-cls.StartRow-nNumRows) )
            {
                gridStates.CoveredRanges.Remove( GridRangeInfo.Cells(cls.StartRow,1,cls.EndRow-1,1) );
            }
            gridStates.Rows.RemoveRange(cls.StartRow, cls.StartRow+nNumRows-1);
            gridStates[cls.StartRow,1].Description = strDesc;
        }

        /// <summary>
        /// Replaces the selection with full-width rows nStartRow..nEndRow across columns 1 to
        /// ColCount.
        /// </summary>
        protected void SelectRows( int nStartRow, int nEndRow )
        {
            GridRangeInfo gri = new GridRangeInfo();
            int nStartCol = 1;
            int nEndCol = gridStates.ColCount;

            gridStates.Selections.Clear();
            gridStates.Selections.SelectRange(GridRangeInfo.Cells(nStartRow, nStartCol, nEndRow, nEndCol), true);
        }

        /// <summary>
        /// Selects every row of the clause under the current cell, using the StartRow/EndRow stored
        /// on that clause, and sets m_curSelState to the clause's state or, on a title row, to that
        /// State. Any other row is selected alone and leaves m_curSelState unchanged. Returns the
        /// row count, which is IfExpressionCount+1 for a clause and 1 otherwise;
        /// gridStates_CellButtonClicked compares this count against the edited clause.
        /// </summary>
        protected int SelectClauseRows()
        {
            int nStartRow;
            int nEndRow;
            object objTag = gridStates[this.gridStates.CurrentCell.RowIndex,(int)EventsTriggerForm.COL.IF_THEN_BUTTON].Tag;
            if( objTag is Clause )
            {
                nStartRow = ((Clause)objTag).StartRow;
                nEndRow = ((Clause)objTag).EndRow;
                m_curSelState = ((Clause)objTag).StateObject;
            }
            else
            {
                nStartRow = this.gridStates.CurrentCell.RowIndex;
                nEndRow = this.gridStates.CurrentCell.RowIndex;
            }
            SelectRows( nStartRow, nEndRow );
            if( objTag is State )
            {
                m_curSelState = (State)objTag;
            }

            return nEndRow - nStartRow + 1;
        }

        /// <summary>
        /// Reads the Tag at the top row of the first selected range, so it depends on
        /// SelectClauseRows having selected the clause. A title row or an untagged row gives null.
        /// </summary>
        protected Clause GetCurrentClause()
        {
            object objTag;
            GridRangeInfoList grList = this.gridStates.Selections.GetSelectedRows(false,true);
            objTag = gridStates[grList[0].Top,(int)EventsTriggerForm.COL.IF_THEN_BUTTON].Tag;
            if( objTag is Clause )
            {
                return (Clause)objTag;
            }
            else
            {
                return null;
            }
        }

        protected object GetObjectAtCurrentRow()
        {
            return gridStates[this.gridStates.CurrentCell.RowIndex,(int)EventsTriggerForm.COL.IF_THEN_BUTTON].Tag;
        }

        /// <summary>
        /// Inserts a clause into m_curSelState and its rows into the grid. With no current clause
        /// (cursor on the title), the new clause goes directly under the title. If a row exists
        /// below, the old first If row is relabeled "Else If" before the new "If" rows push it
        /// down. Otherwise the new clause follows objCurrClause as "Else If". Later clauses then
        /// shift by IfExpressionCount+1 rows, starting one past the index State.InsertClause
        /// returns.
        /// </summary>
        protected void InsertClause( Clause objCurrClause, Clause objNewClause )
        {
            int nStateRow;
            int nClBefIdx = m_curSelState.InsertClause( objCurrClause, objNewClause );
            if( objCurrClause == null )
            {
                // Insert the new clause after the current cell
                nStateRow = this.gridStates.CurrentCell.RowIndex;
                if( this.gridStates.CurrentCell.RowIndex < this.gridStates.RowCount )
                {
                    SetupIfRow( nStateRow+1, "Else If" );
                }
                InsertIfRows( "If", nStateRow+1, objNewClause.IfExpressionCount );
            }
            else
            {
                // Insert the new clause after the current clause
                nStateRow = objCurrClause.EndRow;
                InsertIfRows( "Else If", nStateRow+1, objNewClause.IfExpressionCount );
            }
            // The Then row follows the new If rows. With the title at row 4 and one expression,
            // the If row is 5 and the Then row is 6.
            InsertThenRow( nStateRow+1+objNewClause.IfExpressionCount );
            UpdateClause(objNewClause, nStateRow+1);

            this.MoveClauseStartEndRow(false,objNewClause.IfExpressionCount+1,m_controller.GetIndexOf(m_curSelState),nClBefIdx+1,true);
        }

        /// <summary>
        /// Removes the clause's rows StartRow through EndRow, and the clause itself from
        /// m_curSelState. If it was at index 0, the clause that moves up into StartRow becomes
        /// first and is relabeled "If". Later clauses then shift up by IfExpressionCount+1 rows,
        /// starting at the removed index, which now holds the following clause.
        /// </summary>
        protected void RemoveClause( Clause objClause )
        {
            if( objClause == null )
            {
                return;
            }

            gridStates.Rows.RemoveRange(objClause.StartRow,objClause.EndRow);
            int nRmClIdx = m_curSelState.RemoveClause( objClause );
            if( nRmClIdx == 0 )
            {
                gridStates[objClause.StartRow,1].Description = "If";
            }

            this.MoveClauseStartEndRow(true,objClause.IfExpressionCount+1,m_controller.GetIndexOf(m_curSelState),nRmClIdx,true);
        }

        /// <summary>
        /// Places a pasted state after objCurrState. The new state's own span EndRow-StartRow+1
        /// sets how many rows are inserted after objCurrState.EndRow. Its clauses are laid out from
        /// the row under the title in list order, the first as "If". Only after the controller has
        /// inserted the state are the title drawn at the state's StartRow, the following states
        /// shifted by that many rows and renumbered, and the state list refreshed.
        /// </summary>
        protected void InsertState( State objCurrState, State objNewState )
        {
            int nStateStRow;
            int nNumRows;
            int nNewStateIdx;
            int nClStRow;

            nStateStRow = objCurrState.EndRow+1;
            nNumRows = objNewState.EndRow - objNewState.StartRow + 1;
            gridStates.Rows.InsertRange(nStateStRow,nNumRows);

            nClStRow = nStateStRow+1;
            for( int nCl=0; nCl < objNewState.ClauseCount; nCl++ )
            {
                Clause clause = objNewState.GetClause(nCl);
                int nNumRows2 = clause.EndRow - clause.StartRow + 1;
                if( nCl == 0 )
                {
                    SetupClauseRows("If",nClStRow,nNumRows2);
                }
                else
                {
                    SetupClauseRows("Else If",nClStRow,nNumRows2);
                }
                UpdateClause(clause,nClStRow);
                nClStRow = nClStRow + nNumRows2;
            }

            // insert it in the state list
            nNewStateIdx = m_controller.InsertState( objCurrState, objNewState );

            // insert it in the grid
            SetupStateTitle( objNewState.StartRow, nNewStateIdx, objNewState );

            this.MoveClauseStartEndRow(false,nNumRows,nNewStateIdx+1,0,true);
            for( int nState = nNewStateIdx+1; nState < m_controller.StateCount; nState++ )
            {
                State state = m_controller.State(nState);
                if( state != null )
                {
                    UpdateStateTitle(state.StartRow, nState);
                }
            }
            SetupComboBoxCurState();
        }

        /// <summary>
        /// Shifts the stored rows after nNumRows rows are inserted (bUp false) or deleted (bUp
        /// true). It walks states from nFirstStateIdx to the end, starting at clause
        /// nFirstClauseIdx in m_curSelState and at clause 0 in every other state. EndRow always
        /// moves. Because &amp;&amp; binds tighter than ||, StartRow moves when the clause is the
        /// first one addressed, bSetFirstClauseStartRow is true, and it is not clause 0 of state 0.
        /// It also moves when the state index exceeds nFirstStateIdx, or when the clause index
        /// exceeds nFirstClauseIdx.
        /// </summary>
        protected void MoveClauseStartEndRow( bool bUp, int nNumRows, int nFirstStateIdx, int nFirstClauseIdx, bool bSetFirstClauseStartRow )
        {
            // update StartRow and EndRow of the following states and clauses
            int nStartClauseIdx;
            for( int nSt=nFirstStateIdx; nSt < m_controller.StateCount; nSt++ )
            {
                State state = m_controller.State(nSt);

                if( state != null )
                {
                    if( state == this.m_curSelState )
                    {
                        nStartClauseIdx = nFirstClauseIdx;
                    }
                    else
                    {
                        nStartClauseIdx = 0;
                    }
                    for( int nCl=nStartClauseIdx; nCl < state.ClauseCount; nCl++ )
                    {
                        Clause clause = state.GetClause(nCl);

                        if( clause != null )
                        {
                            if( bUp )
                            {
                                clause.EndRow = clause.EndRow-nNumRows;
                                if( ( ( 0 < nSt ) || ( 0 < nCl ) ) && 
                                      ( ( nFirstStateIdx == nSt )&&( nFirstClauseIdx == nCl )&&( bSetFirstClauseStartRow != false ) ) ||
                                        ( nFirstStateIdx < nSt ) || ( nFirstClauseIdx < nCl ) )
                                {
                                    clause.StartRow = clause.StartRow-nNumRows;
                                }
                                    
                                if( clause.EndRow <= clause.StartRow )
                                {
                                    clause.StartRow = clause.StartRow-nNumRows;
                                }
                            }
                            else
                            {
                                if( ( ( 0 < nSt ) || ( 0 < nCl ) ) &&
                                    ( ( nFirstStateIdx == nSt )&&( nFirstClauseIdx == nCl )&&( bSetFirstClauseStartRow != false ) ) ||
                                    ( nFirstStateIdx < nSt ) || ( nFirstClauseIdx < nCl ) )
                                {
                                    clause.StartRow = clause.StartRow+nNumRows;
                                }
                                clause.EndRow = clause.EndRow+nNumRows;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the state from the controller first to learn its index, then deletes its rows
        /// StartRow..EndRow. The state that followed now sits at that index, so shifting and
        /// renumbering start there. Example: removing state index 1 that spans rows 4-9 moves every
        /// later clause up six rows and renames "State 3" to "State 2".
        /// </summary>
        protected void RemoveState( State objState )
        {
            int nEndRow;
            int nDelRows;
            int nRmStateIdx;

            nEndRow = objState.EndRow;
            nDelRows = nEndRow - objState.StartRow + 1;
            nRmStateIdx = m_controller.RemoveState( objState );
            gridStates.Rows.RemoveRange(objState.StartRow,nEndRow);

            this.MoveClauseStartEndRow(true,nDelRows,nRmStateIdx,0,true);
            for( int nState = nRmStateIdx; nState < m_controller.StateCount; nState++ )
            {
                State state = m_controller.State(nState);
                if( state != null )
                {
                    UpdateStateTitle(state.StartRow, nState);
                }
            }
            SetupComboBoxCurState();
        }

        /// <summary>
        /// Redraws the whole grid from the model using each state's and clause's stored
        /// StartRow/EndRow. RowCount grows by each state's span, so the spans must run
        /// consecutively from row 1 in list order for the rows to exist when they are formatted.
        /// </summary>
        protected void DisplayStates()
        {
            State state;
            Clause clause;
            string strIf="";
            gridStates.RowCount = 0;
            for( int nSt=0; nSt < m_controller.StateCount; nSt++ )
            {
                state = m_controller.State(nSt);
                gridStates.RowCount = gridStates.RowCount + ( state.EndRow - state.StartRow + 1 );
                SetupStateTitle(state.StartRow, nSt, state);
                for( int nCl=0; nCl < state.ClauseCount; nCl++ )
                {
                    clause = state.GetClause(nCl);
                    if( nCl == 0 )
                    {
                        strIf = "If";
                    }
                    else
                    {
                        strIf = "Else If";
                    }
                    SetupClauseRows(strIf, clause.StartRow, clause.EndRow - clause.StartRow + 1 );
                    UpdateClause(clause,clause.StartRow);
                }
            }
        }

        /// <summary>
        /// Attaches UpdateResult to every clause of every state and hands the live controller to
        /// ReplaceGlobalObjects, so that loaded clauses report results to this grid.
        /// </summary>
        protected void AssignDelegateMethodAndReplaceObjs()
        {
            foreach( State state in m_controller.StateList )
            {
                foreach( Clause clause in state.ClauseList )
                {
                    clause.UpdateRes += new UpdateResultHandler(UpdateResult);
                    clause.ReplaceGlobalObjects(m_controller);
                }
            }
        }

        /// <summary>
        /// Callback function to display the result and data of an if expression.
        /// </summary>
        public void UpdateResult(int row, object ifExprn)
        {
            // Writes Res to column 3 and Data to column 4 of the expression's row. IgnoreReadOnly
            // is lifted around the column 4 write because SetupIfRow made that cell read-only. Any
            // other argument type is ignored.
            if (ifExprn is IfExpression)
            {
                gridStates[row,3].Text = ((IfExpression)ifExprn).Res;
                gridStates.IgnoreReadOnly = true;
                gridStates[row,4].Text = ((IfExpression)ifExprn).Data;
                gridStates.IgnoreReadOnly = false;
            }
        }

		protected override void Dispose( bool disposing )
		{
            // The controller's temporary files, including those written by
            // CreateThenActionPerlFiles, are deleted before the rest of disposal.
            m_controller.DeleteTempFiles();

			if( disposing )
			{
				if( components != null )
				{
                    components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EventsTriggerForm));
            this.panel2 = new System.Windows.Forms.Panel();
            this.nudPollingDelay = new System.Windows.Forms.NumericUpDown();
            this.ComboBoxCurState = new System.Windows.Forms.ComboBox();
            this.buttonResetAll = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.radiobutPollDBRdy = new System.Windows.Forms.RadioButton();
            this.radiobutForceHDT = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.gridCounters = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.buttonEnable = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.gridStates = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.Open = new System.Windows.Forms.MenuItem();
            this.SaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.AddState = new System.Windows.Forms.MenuItem();
            this.AddClause = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.CutClause = new System.Windows.Forms.MenuItem();
            this.CopyClause = new System.Windows.Forms.MenuItem();
            this.PasteClause = new System.Windows.Forms.MenuItem();
            this.DeleteClause = new System.Windows.Forms.MenuItem();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPollingDelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridCounters)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridStates)).BeginInit();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.nudPollingDelay);
            this.panel2.Controls.Add(this.ComboBoxCurState);
            this.panel2.Controls.Add(this.buttonResetAll);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.radiobutPollDBRdy);
            this.panel2.Controls.Add(this.radiobutForceHDT);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.gridCounters);
            this.panel2.Controls.Add(this.buttonEnable);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 157);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(712, 152);
            this.panel2.TabIndex = 0;
            // 
            // nudPollingDelay
            // 
            this.nudPollingDelay.BackColor = System.Drawing.SystemColors.Window;
            this.nudPollingDelay.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.nudPollingDelay.Location = new System.Drawing.Point(128, 120);
            this.nudPollingDelay.Maximum = new decimal(new int[] {
            10000000,
            0,
            0,
            0});
            this.nudPollingDelay.Name = "nudPollingDelay";
            this.nudPollingDelay.ReadOnly = true;
            this.nudPollingDelay.Size = new System.Drawing.Size(96, 20);
            this.nudPollingDelay.TabIndex = 13;
            this.nudPollingDelay.Leave += new System.EventHandler(this.nudPollingDelay_Leave);
            // 
            // ComboBoxCurState
            // 
            this.ComboBoxCurState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxCurState.Location = new System.Drawing.Point(88, 4);
            this.ComboBoxCurState.Name = "ComboBoxCurState";
            this.ComboBoxCurState.Size = new System.Drawing.Size(56, 21);
            this.ComboBoxCurState.TabIndex = 12;
            // 
            // buttonResetAll
            // 
            this.buttonResetAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonResetAll.Location = new System.Drawing.Point(448, 104);
            this.buttonResetAll.Name = "buttonResetAll";
            this.buttonResetAll.Size = new System.Drawing.Size(112, 22);
            this.buttonResetAll.TabIndex = 11;
            this.buttonResetAll.Text = "Reset All Counters";
            this.buttonResetAll.Click += new System.EventHandler(this.buttonResetAll_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(224, 122);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(24, 16);
            this.label3.TabIndex = 10;
            this.label3.Text = "ms";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(128, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 16);
            this.label2.TabIndex = 9;
            this.label2.Text = "Polling Delay :";
            // 
            // radiobutPollDBRdy
            // 
            this.radiobutPollDBRdy.Location = new System.Drawing.Point(16, 128);
            this.radiobutPollDBRdy.Name = "radiobutPollDBRdy";
            this.radiobutPollDBRdy.Size = new System.Drawing.Size(104, 16);
            this.radiobutPollDBRdy.TabIndex = 7;
            this.radiobutPollDBRdy.Text = "Polling DBRdy";
            this.radiobutPollDBRdy.CheckedChanged += new System.EventHandler(this.radiobutPollDBRdy_CheckedChanged);
            // 
            // radiobutForceHDT
            // 
            this.radiobutForceHDT.Location = new System.Drawing.Point(16, 104);
            this.radiobutForceHDT.Name = "radiobutForceHDT";
            this.radiobutForceHDT.Size = new System.Drawing.Size(104, 16);
            this.radiobutForceHDT.TabIndex = 6;
            this.radiobutForceHDT.Text = "Force HDT On";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(0, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 16);
            this.label1.TabIndex = 4;
            this.label1.Text = "Current State  : ";
            // 
            // gridCounters
            // 
            this.gridCounters.ActivateCurrentCellBehavior = GridCellActivateAction.DblClickOnCell;
            this.gridCounters.AllowDrop = true;
            this.gridCounters.ColCount = 4;
            this.gridCounters.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridCounters.ColWidths")));
            this.gridCounters.DefaultGridBorderStyle = GridBorderStyle.Solid;
            this.gridCounters.DisplayType = ((LANLETRA.HDT.HDTLib.DataDisplayType)(LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL));
            this.gridCounters.HideCols = ((Syncfusion.Windows.Forms.Grid.GridModelHideRowColsIndexer)(resources.GetObject("gridCounters.HideCols")));
            this.gridCounters.Location = new System.Drawing.Point(0, 40);
            this.gridCounters.Name = "gridCounters";
            this.gridCounters.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gridCounters.RowCount = 2;
            this.gridCounters.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.gridCounters.Size = new System.Drawing.Size(584, 56);
            this.gridCounters.TabIndex = 3;
            this.gridCounters.Text = "gridControl2";
            this.gridCounters.CellButtonClicked += new GridCellButtonClickedEventHandler(this.gridCounters_CellButtonClicked);
            // 
            // buttonEnable
            // 
            this.buttonEnable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonEnable.Location = new System.Drawing.Point(264, 120);
            this.buttonEnable.Name = "buttonEnable";
            this.buttonEnable.Size = new System.Drawing.Size(75, 22);
            this.buttonEnable.TabIndex = 1;
            this.buttonEnable.Text = "Enable";
            this.buttonEnable.Click += new System.EventHandler(this.buttonEnable_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.gridStates);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(712, 309);
            this.panel1.TabIndex = 0;
            // 
            // gridStates
            // 
            this.gridStates.ActivateCurrentCellBehavior = GridCellActivateAction.DblClickOnCell;
            this.gridStates.AllowDrop = true;
            this.gridStates.ContextMenu = this.contextMenu1;
            this.gridStates.DefaultGridBorderStyle = GridBorderStyle.Solid;
            this.gridStates.DisplayType = ((LANLETRA.HDT.HDTLib.DataDisplayType)(LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL));
            this.gridStates.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridStates.Location = new System.Drawing.Point(0, 0);
            this.gridStates.Name = "gridStates";
            this.gridStates.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gridStates.RowHeights = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridStates.RowHeights")));
            this.gridStates.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.gridStates.Size = new System.Drawing.Size(712, 157);
            this.gridStates.TabIndex = 1;
            this.gridStates.Text = "gridControl1";
            this.gridStates.CellButtonClicked += new GridCellButtonClickedEventHandler(this.gridStates_CellButtonClicked);
            this.gridStates.CellClick += new GridCellClickEventHandler(this.gridStates_CellClick);
            this.gridStates.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridStates_MouseDown);
            this.gridStates.CurrentCellMoved += new GridCurrentCellMovedEventHandler(this.gridStates_CurrentCellMoved);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Open,
            this.SaveAs,
            this.menuItem1,
            this.AddState,
            this.AddClause,
            this.menuItem3,
            this.CutClause,
            this.CopyClause,
            this.PasteClause,
            this.DeleteClause});
            this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
            // 
            // Open
            // 
            this.Open.Index = 0;
            this.Open.Text = "Load";
            this.Open.Click += new System.EventHandler(this.Open_Click);
            // 
            // SaveAs
            // 
            this.SaveAs.Index = 1;
            this.SaveAs.Text = "Save As...";
            this.SaveAs.Click += new System.EventHandler(this.SaveAs_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.Text = "-";
            // 
            // AddState
            // 
            this.AddState.Index = 3;
            this.AddState.Text = "Add State";
            this.AddState.Click += new System.EventHandler(this.AddState_Click);
            // 
            // AddClause
            // 
            this.AddClause.Index = 4;
            this.AddClause.Text = "Add If-Then Clause";
            this.AddClause.Click += new System.EventHandler(this.AddClause_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 5;
            this.menuItem3.Text = "-";
            // 
            // CutClause
            // 
            this.CutClause.Index = 6;
            this.CutClause.Text = "Cut Clause";
            this.CutClause.Click += new System.EventHandler(this.CutClause_Click);
            // 
            // CopyClause
            // 
            this.CopyClause.Index = 7;
            this.CopyClause.Text = "Copy Clause";
            this.CopyClause.Click += new System.EventHandler(this.CopyClause_Click);
            // 
            // PasteClause
            // 
            this.PasteClause.Index = 8;
            this.PasteClause.Text = "Paste";
            this.PasteClause.Click += new System.EventHandler(this.PasteClause_Click);
            // 
            // DeleteClause
            // 
            this.DeleteClause.Index = 9;
            this.DeleteClause.Text = "Delete Clause";
            this.DeleteClause.Click += new System.EventHandler(this.DeleteClause_Click);
            // 
            // EventsTriggerForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(712, 309);
            this.ContextMenu = this.contextMenu1;
            this.Controls.Add(this.panel1);
            this.Name = "EventsTriggerForm";
            this.Text = "States Definition";
            this.Closed += new System.EventHandler(this.EventsTriggerForm_Closed);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudPollingDelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridCounters)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridStates)).EndInit();
            this.ResumeLayout(false);

        }

		[STAThread]
		private static void Main() 
		{
			// Lets the form run on its own with a fresh ETController and a fixed feature name.
			Application.Run( new EventsTriggerForm("Events Trigger", new ETController()) );
		}



        private void AddState_Click( object sender, EventArgs e )
        {
            AddNewState();
        }

        /// <summary>
        /// Does nothing until a row click has set m_curSelState. The new clause goes after the
        /// clause in the selection, or under the title when a title row is selected, and is wired
        /// to UpdateResult after it is inserted.
        /// </summary>
        private void AddClause_Click( object sender, EventArgs e )
        {
            if( m_curSelState == null )
            {
                return;
            }

            Clause currClause = GetCurrentClause();
            Clause newClause = new Clause( true );
            
            InsertClause( currClause, newClause );
            newClause.UpdateRes += new UpdateResultHandler(UpdateResult);
        }

        /// <summary>
        /// The item text set by contextMenu1_Popup decides whether a clause or a state is cut. A
        /// state keeps at least one clause, and the controller keeps at least one state. The
        /// removed object stays in m_copyObject for a later paste.
        /// </summary>
        private void CutClause_Click( object sender, EventArgs e )
        {
            if( ( this.CutClause.Text == "Cut Clause" ) && ( m_curSelState.ClauseCount > 1 ) )
            {
                Clause curCl = GetCurrentClause();
                if( curCl != null )
                {
                    m_copyObject = curCl;
                    RemoveClause(curCl);
                }
            }
            else if( ( this.CutClause.Text == "Cut State" ) && ( m_controller.StateCount > 1 ) )
            {
                m_copyObject = m_curSelState;
                RemoveState(m_curSelState);
            }
        }

        /// <summary>
        /// Stores a reference only; Copy() is called at paste time, so changes made to the object
        /// in between show up in what is pasted.
        /// </summary>
        private void CopyClause_Click( object sender, EventArgs e )
        {
            if( CopyClause.Text == "Copy Clause" )
            {
                m_copyObject = GetCurrentClause();
            }
            else if( CopyClause.Text == "Copy State")
            {
                m_copyObject = m_curSelState;
            }
        }

        /// <summary>
        /// Same choice and limits as cut, but nothing is kept for pasting.
        /// </summary>
        private void DeleteClause_Click( object sender, EventArgs e )
        {
              if( ( this.DeleteClause.Text == "Delete Clause" ) && ( m_curSelState.ClauseCount > 1  ) )
            {
                Clause curCl = GetCurrentClause();
                if( curCl != null )
                {
                    RemoveClause(curCl);
                }
            }
            else if( ( this.DeleteClause.Text == "Delete State" ) && ( m_controller.StateCount > 1 ) )
            {
                RemoveState(m_curSelState);
            }
        }

        /// <summary>
        /// The target comes from the current row's Tag. A clause row inserts the pasted clause
        /// after that clause, or the pasted state after that clause's state. A title row inserts a
        /// clause under the title, or a state after that state. Clauses go into m_curSelState
        /// through InsertClause. Each paste inserts a fresh Copy(), so one cut or copy can be
        /// pasted many times.
        /// </summary>
        private void PasteClause_Click(object sender, EventArgs e)
        {
            Clause currClause=null;
            Clause newClause=null;
            State currState=null;
            State newState=null;
            object objCurrent;
            if( m_copyObject == null )
            {
                return;
            }

            objCurrent = gridStates[this.gridStates.CurrentCell.RowIndex,(int)EventsTriggerForm.COL.IF_THEN_BUTTON].Tag;
            if( objCurrent is Clause )
            {
                currClause = (Clause)objCurrent;
                currState = currClause.StateObject;
            }
            else if(objCurrent is State)
            {
                currState = (State)objCurrent;
                currClause = null;
            }
            if( m_copyObject is Clause )
            {
                newClause = ((Clause)m_copyObject).Copy();
                InsertClause( currClause, newClause );
            }
            else if( m_copyObject is State )
            {
                newState = ((State)m_copyObject).Copy();
                InsertState( currState, newState );
            }
        }


        private void contextMenu1_Popup( object sender, EventArgs e )
        {
            // Title rows switch the cut, copy and delete items to state wording, and clause rows
            // switch them to clause wording. Any other row disables these items along with Add
            // State, Add If-Then Clause and Paste. The Paste item is then labeled after the
            // clipboard content, or hidden when nothing has been copied.
            object obj = gridStates[this.gridStates.CurrentCell.RowIndex,(int)EventsTriggerForm.COL.IF_THEN_BUTTON].Tag;
    
            if( obj is State )
            {
                AddState.Enabled = true;
                AddClause.Enabled = true;
                CutClause.Enabled = true;
                CopyClause.Enabled = true;
                PasteClause.Enabled = true;
                DeleteClause.Enabled = true;
                CutClause.Text = "Cut State";
                CopyClause.Text = "Copy State";
                DeleteClause.Text = "Delete State";
            }
            else if( obj is Clause )
            {
                AddState.Enabled = true;
                AddClause.Enabled = true;
                CutClause.Enabled = true;
                CopyClause.Enabled = true;
                PasteClause.Enabled = true;
                DeleteClause.Enabled = true;
                CutClause.Text = "Cut Clause";
                CopyClause.Text = "Copy Clause";
                DeleteClause.Text = "Delete Clause";
            }
            else
            {
                AddState.Enabled = false;
                AddClause.Enabled = false;
                CutClause.Enabled = false;
                CopyClause.Enabled = false;
                PasteClause.Enabled = false;
                DeleteClause.Enabled = false;
                return;
            }

            PasteClause.Visible = true;
            if( m_copyObject is Clause )
            {
                PasteClause.Text = "Paste Clause";
                PasteClause.Enabled = true;
                return;
            }
            else if( m_copyObject is State )
            {
                PasteClause.Text = "Paste State";
                PasteClause.Enabled = true;
                return;
            }

            PasteClause.Visible = false;
        }

        private void SaveAs_Click(object sender, EventArgs e)
        {
            SaveFormAs();
        }

        private void Open_Click(object sender, EventArgs e)
        {
            LoadFormData();
        }



        /// <summary>
        /// Opens the clause editor for the clicked button. The row count before editing comes from
        /// SelectClauseRows, and after OK the grid is made to fit IfExpressionCount+1 rows. Growth
        /// inserts If rows at EndRow, ahead of the Then row, and shrinkage removes rows from the
        /// top of the clause. Later clauses shift, while bSetFirstClauseStartRow false keeps this
        /// clause's StartRow. Example: a clause at rows 5-6 edited from one to three expressions
        /// gains two rows at row 6, and its Then row moves to row 8.
        /// </summary>
        private void gridStates_CellButtonClicked( object sender, GridCellButtonClickedEventArgs e )
        {
            // Button Clicked
            Clause objClause=null;
            // Moving the current cell first makes SelectClauseRows and GetCurrentClause see the
            // button's row.
            this.gridStates.CurrentCell.MoveTo(e.RowIndex,e.ColIndex);

            ClauseDefinitionForm clForm;
            int nCurClauseNumRow = SelectClauseRows();
            objClause = GetCurrentClause();
            
            clForm = new ClauseDefinitionForm( objClause, m_controller );
            clForm.StartPosition = FormStartPosition.CenterParent;
            if( clForm.ShowDialog (this) == DialogResult.OK )
            {
                if( objClause.IfExpressionCount+1 > nCurClauseNumRow )
                {
                    // The new rows get an empty label; SetupIfRow merges them into the clause's
                    // column 1 range, whose first row keeps the If or Else If text.
                    InsertIfRows("", objClause.EndRow, objClause.IfExpressionCount+1-nCurClauseNumRow );
                    this.MoveClauseStartEndRow(false, objClause.IfExpressionCount+1-nCurClauseNumRow, m_controller.GetIndexOf( m_curSelState ), m_curSelState.GetIndexOf( objClause ), false );
                }
                else if( nCurClauseNumRow > objClause.IfExpressionCount+1 )
                {
                    RemoveIfRows( objClause, nCurClauseNumRow-(objClause.IfExpressionCount+1) );
                    this.MoveClauseStartEndRow(true, nCurClauseNumRow-(objClause.IfExpressionCount+1), m_controller.GetIndexOf( m_curSelState ), m_curSelState.GetIndexOf( objClause ), false );
                }
                UpdateClause( objClause, objClause.StartRow );
            }
            clForm.Dispose();
        }

        /// <summary>
        /// Clicks, cursor moves and mouse presses all reselect the clause rows, so m_curSelState
        /// and the selection used by the menu commands stay in step with the cursor.
        /// </summary>
        private void gridStates_CellClick( object sender, GridCellClickEventArgs e )
        {
            // Select the row(s) of the selected clause
            // Associate clause to If-Then and Action cells
            SelectClauseRows();
        }

        private void gridStates_CurrentCellMoved( object sender, GridCurrentCellMovedEventArgs e )
        {
            // Select the row(s) of the selected clause
            // Associate clause to If-Then and Action cells
            SelectClauseRows();
        }

        private void gridStates_MouseDown( object sender, System.Windows.Forms.MouseEventArgs e )
        {
            SelectClauseRows();
        }

        /// <summary>
        /// Column n+1 holds counter n, so the column index minus one is the counter that is reset
        /// and redrawn.
        /// </summary>
        private void gridCounters_CellButtonClicked(object sender, GridCellButtonClickedEventArgs e)
        {
            // Reset clicked
            m_controller.ResetCounter( e.ColIndex-1 );
            UpdateCounter( e.ColIndex-1 );
        }



        /// <summary>
        /// Run the current selected state.
        /// </summary>
        protected int RunState()
        {
            // Runs one step. The combo's 0-based selection becomes a 1-based state number, and
            // Execute receives it by ref and replaces it with the next state number, which is then
            // selected in the combo. Returns -1 on failure or when the next number exceeds the
            // state count. Returns the number unchanged when the button reads Enable, meaning the
            // run was stopped. Example: with three states, running state 2 that leads to state 3
            // selects index 2 and returns 3.
            int nCurStateIdx = ComboBoxCurState.SelectedIndex+1;

            if( nCurStateIdx > 0 )
            {
                // DoEvents lets a pending click on the Enable/Disable button change its text
                // before the check below.
                Application.DoEvents();
                // stop execution if the user clicks on the enable button
                if( buttonEnable.Text == "Enable" )
                {
                    return nCurStateIdx;
                }
                State objState = m_controller.State(nCurStateIdx-1);
                if( ! objState.Execute( m_controller, ref nCurStateIdx ) )
                {
                    return -1;  // failed
                }

                UpdateAllCounters();
                // Only numbers 1..Items.Count can be selected. Zero or less is returned as is and
                // ends the loop in TimerEventProcessor2.
                if( ( nCurStateIdx > 0 ) && ( nCurStateIdx <= ComboBoxCurState.Items.Count ) )
                {
                    ComboBoxCurState.SelectedIndex = nCurStateIdx-1;
                }
                else if( nCurStateIdx > ComboBoxCurState.Items.Count )
                {
                    nCurStateIdx = -1;  // terminate the trigger sequence
                    MessageBox.Show("You are trying to run a state that is no longer existed.");

                }
            }

            // selected the next state
            return nCurStateIdx;
        }

        /// <summary>
        /// Event handler for running a series of trigger events, if the polling mode
        /// is chosen by the user.
        /// </summary>
        private void TimerEventProcessor(Object myObject,EventArgs myEventArgs)
        {
            // Polling tick, fired every nudPollingDelay milliseconds, that runs at most one state
            // and only when the target is halted. When IsDBReadyAssertedAll is false and PollDBRdy
            // is off, the target is forced into debug mode; with PollDBRdy on, the tick just
            // waits. A failed RunState closes the dialog, which ends the run in
            // buttonEnable_Click.
            bool bTargetHalted;

            // Drops ticks that come after the dialog has closed, or while an earlier tick is still
            // inside RunState.
            if( ( ! m_timerDlg.Visible ) || ( m_stateRunning ) )
            {
                return;
            }
            m_stateRunning = true;

            Application.DoEvents();
            bTargetHalted = JTagOperation.IsDBReadyAssertedAll();

            // for polling mode, use either force mode on or polling DB Ready.
            if( ( !m_controller.PollDBRdy ) && ( !bTargetHalted ) )
            {
                bTargetHalted = JTagOperation.EnterHDTDebugModeAll();
            }
            if( ( bTargetHalted ) && ( RunState() < 0 ) )
            {
                m_timerDlg.Close();
            }

            m_stateRunning = false;
        }

        /// <summary>
        /// Event handler for updating the elapsed time shown in the timer dialog.
        /// </summary>
        private void TimerEventProcessor1(Object myObject,EventArgs myEventArgs)
        {
            // Increments the stopwatch by one second.
            m_time += 1;
            m_timerDlg.UpdateTime(m_time);
        }


        /// <summary>
        /// Event handler for running a series of trigger events continuously, if no
        /// polling delay is set by the user.
        /// </summary>
        private void TimerEventProcessor2(Object myObject,EventArgs myEventArgs)
        {
            // In continuous mode the 1 ms timer only starts the loop after ShowDialog has made the
            // dialog visible. The first tick stops the timer, and states then run back to back in
            // this handler. Each pass checks or forces the halt just as the polling tick does, and
            // DoEvents keeps the dialog responsive. Closing the dialog, or RunState returning 0 or
            // less, ends the loop and closes the dialog.
            bool bTargetHalted;

            // A tick that arrives before the dialog is visible returns and waits for the next one.
            if( m_timerDlg.Visible )
            {
                ((System.Windows.Forms.Timer)myObject).Stop();
            }
            else
            {
                return;
            }

            int nStateToRun = ComboBoxCurState.SelectedIndex+1;
            while( nStateToRun > 0 )
            {
                bTargetHalted = JTagOperation.IsDBReadyAssertedAll();

                // for polling mode, use either force mode on or polling DB Ready.
                if( ( !m_controller.PollDBRdy ) && ( !bTargetHalted ) )
                {
                    bTargetHalted = JTagOperation.EnterHDTDebugModeAll();
                }
                if( bTargetHalted )
                {
                    nStateToRun = RunState();
                }
                Application.DoEvents();
                if( ! m_timerDlg.Visible )
                {
                    break;
                }
            }
            m_timerDlg.Close();
        }

        /// <summary>
        /// Starts a run when the text reads Enable. The application's Poll DB Ready setting is
        /// cleared for the run, and so is Trigger Out on DBRdy when the machine uses a pulse
        /// trigger out; both are restored afterwards through the two flags. ShowDialog blocks until
        /// the timer handlers or the user close the dialog, and the text then returns to Enable. A
        /// click while the text reads Disable only resets the text.
        /// </summary>
        private void buttonEnable_Click(object sender, EventArgs e)
        {
            bool bResetPoll=false;
            bool bResetTrigOut=false;

            // Check if button label indicates Enable.  If so, run state machine and change
            // button label to Disable.  If button label indicates Disable, release JTAG chain
            // and change button label back to Enable.
            //
            if( buttonEnable.Text == "Enable" )
            {
                m_controller.GPRInitialStart = true;
                buttonEnable.Text = "Disable";
                // Repaints at once so the Disable label shows before the modal dialog opens.
                Update();

                // disable poll DBRdy and trigger out on DBRdy, temporarily
                if( HDTGlobals.HDTApplication.PollDBReadyButtonChecked )
                {
                    bResetPoll = true;
                    HDTGlobals.HDTApplication.PollDBReadyButtonChecked = false;
                }

                if( m_controller.PulseTriggerOutUsed && HDTGlobals.HDTApplication.TriggerOutOnDBRdyChecked )
                {
                    bResetTrigOut = true;
                    HDTGlobals.HDTApplication.TriggerOutOnDBRdyChecked = false;
                }

                // start polling mode if the polling delay field is not zero.
                // otherwise, the trigger sequence is run without stopping.
                if( nudPollingDelay.Value > 0 )
                {
                    m_time = 0;

                    // Two timers run: a one-second clock for the elapsed-time display, and a
                    // polling timer whose interval is the delay in milliseconds. A delay of 500
                    // runs at most one state every half second.
                    System.Windows.Forms.Timer myTimer = new System.Windows.Forms.Timer();
                    myTimer.Tick += new EventHandler(TimerEventProcessor1);
                    myTimer.Interval = 1000; // Sets the timer interval to 1 second.
                    myTimer.Start();

                    System.Windows.Forms.Timer myTimer2 = new System.Windows.Forms.Timer();
                    myTimer2.Tick += new EventHandler(TimerEventProcessor);
                    myTimer2.Interval = (int)nudPollingDelay.Value;
                    myTimer2.Start();
                    m_timerDlg.DisplayTimer();

                    m_timerDlg.ShowDialog(this);

                    // Both timers stop once the dialog closes, so no more ticks arrive after the
                    // run.
                    myTimer2.Stop();
                    myTimer.Stop();
                }
                else if( ! m_timerDlg.Visible )  // disallows reentry into this branch
                {
                    m_time = 0;
                    System.Windows.Forms.Timer myTimer = new System.Windows.Forms.Timer();
                    myTimer.Tick += new EventHandler(TimerEventProcessor2);
                    myTimer.Interval = 1; // Sets the timer interval to 1 ms.
                    m_timerDlg.DisplayMessage = "Continuous polling...";
                    myTimer.Start();
                    m_timerDlg.ShowDialog(this);
                }
            }

            buttonEnable.Text = "Enable";

            // restore the user preferences for poll DBRdy and trigger out on DBRdy
            if( bResetPoll )
            {
                HDTGlobals.HDTApplication.PollDBReadyButtonChecked = true;
            }

            if( bResetTrigOut )
            {
                HDTGlobals.HDTApplication.TriggerOutOnDBRdyChecked = true;
            }
        }


        /// <summary>
        /// Writes FormData to fileName with BinaryFormatter. Only filter index 1, the single .ead
        /// entry (FileDialog indexes start at 1), writes anything. FileMode.Create overwrites an
        /// existing file, and IO errors are shown rather than thrown.
        /// </summary>
        protected void PerformSave(string fileName, int filterIdx)
        {
            if( filterIdx == 1 )
            {
                try
                { 
                    System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
                    BinaryFormatter binFormat = new BinaryFormatter();
                    binFormat.Serialize(fs, FormData);
                    fs.Close();
                }
                catch( IOException e )
                {
                    MessageBox.Show( e.Message, "Save Error");
                }
            }
        }


        /// <summary>
        /// For each Then action flagged TempFileUsed, writes its stored PerlFileData bytes into a
        /// new temp file from the controller and points ActionRegAddr at that file's name. Clauses
        /// with a rewritten action are redrawn through UpdateClause, so it must run after
        /// DisplayStates has laid out their rows.
        /// </summary>
        private void CreateThenActionPerlFiles()
        {
            bool bNewFile;
            int nSx;
            int nCx;
            string strActionFileName;

            for( nSx=0; nSx < m_controller.StateList.Count; nSx++ )
            {
                State sobj = (State)m_controller.StateList[nSx];
                for( nCx=0; nCx < sobj.ClauseList.Count; nCx++ )
                {
                    Clause clobj = (Clause)sobj.ClauseList[nCx];
                    bNewFile = false;
                    foreach( ThenAction act in clobj.ThenActionsList )
                    {
                        if( act.TempFileUsed )
                        {
                            System.IO.FileStream fs = m_controller.CreateTempFile( out strActionFileName );
                            act.ActionRegAddr = strActionFileName;
                            fs.Write( act.PerlFileData, 0, act.PerlFileData.Length );
                            fs.Flush();
                            fs.Close(); 
                            bNewFile = true;
                        }
                    }

                    if( bNewFile )
                    {
                        UpdateClause( clobj, clobj.StartRow );
                    }
                }
            }
        }

		public void LoadFormData()
		{
            // FormUtilities lets the user pick and read an .ead file. Assigning the result to
            // FormData rebuilds the controller and grid through the setter, and a result that is
            // not an ETDataObject becomes null, which the setter ignores. Counters, handlers and
            // the state list are then refreshed, and reader mode is applied.
            try 
            {
                string strWildCard = "Events Analyzer Data (*.ead)|*.ead";
                FormUtilities frmUtil = new FormUtilities("");
                
                FormData = frmUtil.LoadDataFile( strWildCard ) as ETDataObject;
            }
            catch( IOException e )
            {
                MessageBox.Show( e.Message, "Load Error");
            }


            UpdateAllCounters();
            // assign handlers and replace global objects
            AssignDelegateMethodAndReplaceObjs();
            SetupComboBoxCurState();

            if( m_controller.ReaderMode )
            {
                SetReaderMode( true );
            }
		}

        public void SaveForm()
        {
            // Reuses the path and filter from the last Save As; before any Save As, it falls back
            // to the dialog.
            if( (m_saveFilterIdx >= 0 )&&(m_fileName.Length>0) )
            {
                PerformSave(m_fileName,m_saveFilterIdx);
            }
            else
            {
                SaveFormAs();
            }

        }

        public bool SaveEnabled()
        {
            // Save and Save As are always offered.
            return true;
        }

        public bool SaveAsEnabled()
        {
            return true;
        }

        public void SaveFormAs()
        {
            // Save File Dialog..
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "Events Analyzer Data (*.ead)|*.ead";
            if( saveDialog.ShowDialog() == DialogResult.OK )
            {
                // The chosen filter index and path are remembered, so later SaveForm calls write
                // straight to that file.
                m_saveFilterIdx = saveDialog.FilterIndex;
                m_fileName = saveDialog.FileName;
                PerformSave(m_fileName,m_saveFilterIdx);
            }
        }

        private void radiobutPollDBRdy_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the controller's PollDBRdy in step with this radio button. Both radio buttons
            // sit in panel2, so unchecking this one means Force HDT On has been chosen.
            m_controller.PollDBRdy = radiobutPollDBRdy.Checked;
        }

        private void buttonResetAll_Click(object sender, EventArgs e)
        {
            // All four counters are reset in the controller before the display is redrawn once.
            for( int nCol=0; nCol < 4; nCol++ )
            {
                m_controller.ResetCounter( nCol );
            }
            UpdateAllCounters();
        }

        /// <summary>
        /// Reader mode disables running and counter resets: Enable, Reset All, the start state, the
        /// delay, and the Reset button in row 2 (ROW_COUNTER_RESET) of each counter column. The
        /// state grid is not touched.
        /// </summary>
        protected void SetReaderMode(bool readerMode)
        {
            buttonEnable.Enabled = ! readerMode;
            buttonResetAll.Enabled = ! readerMode;
            this.ComboBoxCurState.Enabled = ! readerMode;
            nudPollingDelay.Enabled = ! readerMode;
            for( int nUpCol=1; nUpCol <= gridCounters.ColCount; nUpCol++ )
            {
                gridCounters[2, nUpCol].Enabled = ! readerMode;
            }
        }

		#region IHDTSaveable Members

        public FormDataObject FormData
		{
			get
            {
                // Packs the controller's counters, state list and controller data into a new
                // ETDataObject for saving.
                ETDataObject aDataObject = new ETDataObject(this as Form);
                aDataObject.m_Counters = m_controller.Counters;
                aDataObject.m_StateList = m_controller.StateList;
                aDataObject.m_ETControllerData = m_controller.ControllerData as ETControllerData;

                return aDataObject;
            }
			set
            {
                // Ignores anything that is not an ETDataObject. The model is replaced first, and
                // handlers and global objects are rebound before the grid is redrawn from the
                // stored rows. Temp Perl files come last because they redraw clauses on rows
                // DisplayStates has set up. Reader mode is set either way, so a previous load's
                // setting does not linger.
                if( value is ETDataObject )
                {
                    m_controller.Counters = ( value as ETDataObject ).m_Counters;
                    m_controller.StateList = ( value as ETDataObject ).m_StateList;
                    m_controller.ControllerData = ( value as ETDataObject ).m_ETControllerData;
                    UpdateAllCounters();
                    AssignDelegateMethodAndReplaceObjs();
                    SetupComboBoxCurState();
                    DisplayStates();
                    CreateThenActionPerlFiles();

                    if( m_controller.ReaderMode )
                    {
                        SetReaderMode( true );
                    }
                    else
                    {
                        SetReaderMode( false );
                    }
                }
            }
		}

        /// <summary>
        /// Serializable snapshot of the form for .ead files. Serialization goes through
        /// GetObjectData and the (info, context) constructor, with the field names as keys.
        /// </summary>
        [Serializable]
        public class ETDataObject : FormDataObject
        {
            public long[] m_Counters;
            public System.Collections.ArrayList m_StateList;
            public ETControllerData m_ETControllerData;

            /// <summary>
            /// frm must be an EventsTriggerForm, since its FeatureName and control name are passed
            /// to the base.
            /// </summary>
            public ETDataObject( Form frm )
                : base( (frm as EventsTriggerForm).FeatureName, frm.Name )
            {
            }

            public ETDataObject(System.Runtime.Serialization.SerializationInfo info, 
                                System.Runtime.Serialization.StreamingContext context)
                                : base( info, context )
            {
                // reconstruct the data structure
                try
                {
                    // Each field is read separately so that a file lacking one still loads.
                    // Missing counters become four zeros, a missing state list becomes a single
                    // new State, and missing controller data stays null.
                    m_Counters = info.GetValue( "m_Counters", typeof(long[])) as long[];
                }
                catch
                {
                    m_Counters = new long[4];
                    for( int nCount=0; nCount < m_Counters.Length; nCount++ )
                    {
                        m_Counters[nCount] = 0;
                    }
                }

                try
                {
                    m_StateList = info.GetValue("m_StateList", typeof(ArrayList) ) as ArrayList;
                }
                catch
                {
                    m_StateList = new ArrayList();
                    State aNewState = new State(true);
                    m_StateList.Add( aNewState );
                }

                try
                {
                    m_ETControllerData = info.GetValue( "m_ETControllerData", typeof(ETControllerData)) as ETControllerData;
                }
                catch
                {
                }
            }


            public override void GetObjectData( System.Runtime.Serialization.SerializationInfo info, 
                                                System.Runtime.Serialization.StreamingContext context)
            {
                // The keys written here must match the ones read back in the deserialization
                // constructor.
                base.GetObjectData (info, context);

                info.AddValue( "m_Counters", m_Counters );
                info.AddValue( "m_StateList", m_StateList );
                info.AddValue( "m_ETControllerData", m_ETControllerData );
            }
        }

		#endregion

		#region IHDTPrintable Members

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
            // Prints the state grid under the Events Trigger feature name.
            return HDTLib.FormUtilities.GetPrintDocument( gridStates, FeatureNames.EventTriggerForm );
		}

		#endregion

        private void nudPollingDelay_Leave(object sender, EventArgs e)
        {
            decimal dec_value =0;
            dec_value =  nudPollingDelay.Value;
        }

        private void EventsTriggerForm_Closed(object sender, EventArgs e)
        {
            foreach ( State state in m_controller.StateList )
            {
                state.GetClause( state.ClauseCount-1 ).UpdateRes -= new UpdateResultHandler( UpdateResult );
            }
        }
    }
}
