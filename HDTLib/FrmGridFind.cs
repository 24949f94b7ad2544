/*
 * Find dialog that searches one or more HDTGridControl grids in turn for the entered text. The
 * form passes itself, with a start row and column, to each grid's FindNextInGrid, and the grid
 * reads the search options from its read-only properties. After a hit, the grid's current cell
 * becomes the start for the next Find Next. When a grid yields nothing, the search moves to the
 * next grid at 0,0, and once all are exhausted a message is shown and the search wraps to the
 * first grid.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for FrmGridFind.
	/// </summary>
	public class FrmGridFind : System.Windows.Forms.Form
	{
	    private System.Windows.Forms.Label m_laFind;
	    private System.Windows.Forms.TextBox m_tbSearchString;
	    private System.Windows.Forms.Button m_buFindNext;
	    private System.Windows.Forms.Button m_buCancel;
	    private System.Windows.Forms.CheckBox m_cbMatchCase;
	    private System.Windows.Forms.GroupBox m_gbDirection;
	    private System.Windows.Forms.RadioButton m_rbUp;
	    private System.Windows.Forms.RadioButton m_rbDown;
	    private System.Windows.Forms.GroupBox m_gbSelection;
	    private System.Windows.Forms.RadioButton m_rbRow;
	    private System.Windows.Forms.RadioButton m_rbCell;
        private Cursor m_cursor;
	    private System.ComponentModel.Container components = null;
		/// <summary>
		/// Grids searched in order; the list constructor keeps the caller's list itself, and an
		/// ArrayList enumerator throws on MoveNext if that list changes while the dialog is open.
		/// </summary>
		private ArrayList m_gridArray;
		private bool m_cancelled;
		/// <summary>
		/// Points at the grid being searched; it moves past a grid only when that grid reports no
		/// further match.
		/// </summary>
		private IEnumerator m_currentGrid;
		private int m_startRow;
		private int m_startCol;

		public FrmGridFind(HDTGridControl grid)
		{
			InitializeComponent();
			m_gridArray = new ArrayList();
			m_gridArray.Add(grid);
			m_cancelled = false;
			m_currentGrid = m_gridArray.GetEnumerator();
			m_currentGrid.MoveNext();
			// A single-grid search starts from the cell the user is on.
			m_startRow = grid.CurrentCell.RowIndex;
			m_startCol = grid.CurrentCell.ColIndex;
		}

		public FrmGridFind(ArrayList grids)
		{
			InitializeComponent();
			m_gridArray = grids;
		    m_cancelled = false;
		    m_currentGrid = m_gridArray.GetEnumerator();
		    m_currentGrid.MoveNext();
		    m_startRow = 0;
		    m_startCol = 0;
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_laFind = new System.Windows.Forms.Label();
			this.m_tbSearchString = new System.Windows.Forms.TextBox();
			this.m_buFindNext = new System.Windows.Forms.Button();
			this.m_buCancel = new System.Windows.Forms.Button();
			this.m_cbMatchCase = new System.Windows.Forms.CheckBox();
			this.m_gbDirection = new System.Windows.Forms.GroupBox();
			this.m_rbDown = new System.Windows.Forms.RadioButton();
			this.m_rbUp = new System.Windows.Forms.RadioButton();
			this.m_gbSelection = new System.Windows.Forms.GroupBox();
			this.m_rbRow = new System.Windows.Forms.RadioButton();
			this.m_rbCell = new System.Windows.Forms.RadioButton();
			this.m_gbDirection.SuspendLayout();
			this.m_gbSelection.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_laFind
			// 
			this.m_laFind.Location = new System.Drawing.Point(8, 16);
			this.m_laFind.Name = "m_laFind";
			this.m_laFind.Size = new System.Drawing.Size(64, 23);
			this.m_laFind.TabIndex = 0;
			this.m_laFind.Text = "Find what: ";
			// 
			// m_tbSearchString
			// 
			this.m_tbSearchString.Location = new System.Drawing.Point(72, 16);
			this.m_tbSearchString.Name = "m_tbSearchString";
			this.m_tbSearchString.Size = new System.Drawing.Size(192, 20);
			this.m_tbSearchString.TabIndex = 1;
			this.m_tbSearchString.Text = "";
			this.m_tbSearchString.TextChanged += new System.EventHandler(this.m_tbSearchString_TextChanged);
			// 
			// m_buFindNext
			// 
			this.m_buFindNext.Enabled = false;
			this.m_buFindNext.Location = new System.Drawing.Point(272, 16);
			this.m_buFindNext.Name = "m_buFindNext";
			this.m_buFindNext.TabIndex = 3;
			this.m_buFindNext.Text = "Find Next";
			this.m_buFindNext.Click += new System.EventHandler(this.m_buFindNext_Click);
			// 
			// m_buCancel
			// 
			this.m_buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_buCancel.Location = new System.Drawing.Point(272, 48);
			this.m_buCancel.Name = "m_buCancel";
			this.m_buCancel.TabIndex = 4;
			this.m_buCancel.Text = "Cancel";
			this.m_buCancel.Click += new System.EventHandler(this.m_buCancel_Click);
            this.m_buCancel.MouseEnter += new System.EventHandler(this.m_buCancel_MouseEnter);
            this.m_buCancel.MouseLeave += new System.EventHandler(this.m_buCancel_MouseLeave);
			// 
			// m_cbMatchCase
			// 
			this.m_cbMatchCase.Location = new System.Drawing.Point(272, 80);
			this.m_cbMatchCase.Name = "m_cbMatchCase";
			this.m_cbMatchCase.TabIndex = 2;
			this.m_cbMatchCase.Text = "Match Case";
			// 
			// m_gbDirection
			// 
			this.m_gbDirection.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.m_rbDown,
			this.m_rbUp});
			this.m_gbDirection.Location = new System.Drawing.Point(128, 56);
			this.m_gbDirection.Name = "m_gbDirection";
			this.m_gbDirection.Size = new System.Drawing.Size(112, 48);
			this.m_gbDirection.TabIndex = 5;
			this.m_gbDirection.TabStop = false;
			this.m_gbDirection.Text = "Direction";
			// 
			// m_rbDown
			// 
			this.m_rbDown.Checked = true;
			this.m_rbDown.Location = new System.Drawing.Point(48, 24);
			this.m_rbDown.Name = "m_rbDown";
			this.m_rbDown.Size = new System.Drawing.Size(56, 16);
			this.m_rbDown.TabIndex = 1;
			this.m_rbDown.TabStop = true;
			this.m_rbDown.Text = "Down";
			// 
			// m_rbUp
			// 
			this.m_rbUp.Location = new System.Drawing.Point(8, 24);
			this.m_rbUp.Name = "m_rbUp";
			this.m_rbUp.Size = new System.Drawing.Size(40, 16);
			this.m_rbUp.TabIndex = 0;
			this.m_rbUp.Text = "Up";
			// 
			// m_gbSelection
			// 
			this.m_gbSelection.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.m_rbRow,
			this.m_rbCell});
			this.m_gbSelection.Location = new System.Drawing.Point(8, 56);
			this.m_gbSelection.Name = "m_gbSelection";
			this.m_gbSelection.Size = new System.Drawing.Size(112, 48);
			this.m_gbSelection.TabIndex = 6;
			this.m_gbSelection.TabStop = false;
			this.m_gbSelection.Text = "Selection";
			// 
			// m_rbRow
			// 
			this.m_rbRow.Checked = true;
			this.m_rbRow.Location = new System.Drawing.Point(8, 24);
			this.m_rbRow.Name = "m_rbRow";
			this.m_rbRow.Size = new System.Drawing.Size(48, 16);
			this.m_rbRow.TabIndex = 7;
			this.m_rbRow.TabStop = true;
			this.m_rbRow.Text = "Row";
			// 
			// m_rbCell
			// 
			this.m_rbCell.Location = new System.Drawing.Point(56, 24);
			this.m_rbCell.Name = "m_rbCell";
			this.m_rbCell.Size = new System.Drawing.Size(48, 16);
			this.m_rbCell.TabIndex = 7;
			this.m_rbCell.Text = "Cell";
			// 
			// FrmGridFind
			// 
			this.AcceptButton = this.m_buFindNext;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_buCancel;
			this.ClientSize = new System.Drawing.Size(362, 120);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.m_gbSelection,
			this.m_gbDirection,
			this.m_cbMatchCase,
			this.m_buCancel,
			this.m_buFindNext,
			this.m_tbSearchString,
			this.m_laFind});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FrmGridFind";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Find";
			this.m_gbDirection.ResumeLayout(false);
			this.m_gbSelection.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public string SearchString
		{
			get
			{
				return m_tbSearchString.Text;
			}
		}

		public bool MatchCase
		{
			get
			{
				return m_cbMatchCase.Checked;
			}
		}

		public bool SearchDown
		{
			get
			{
				return m_rbDown.Checked;
			}
		}

		public bool HighlightCell
		{
			get
			{
				return m_rbCell.Checked;
			}
		}

		public bool FindCancelled
		{
			get
			{
				return m_cancelled;
			}
		}

		private void m_buFindNext_Click(object sender, System.EventArgs e)
		{
		    Cursor = Cursors.WaitCursor;
		    // Input is locked for the search and unlocked only if it ends without cancel.
		    m_buFindNext.Enabled = false;
		    m_tbSearchString.Enabled = false;
		    bool found = false;
		    bool nextGridAvailable = true;
		    while ((!found) && (nextGridAvailable) && ( ! m_cancelled))
		    {
		        HDTGridControl grid = m_currentGrid.Current as HDTGridControl;
		        found = grid.FindNextInGrid(this, m_startRow, m_startCol);
		        if (found)
		        {
		            // The hit becomes the start position for the next click.
		            m_startRow = grid.CurrentCell.RowIndex;
		            m_startCol = grid.CurrentCell.ColIndex;
		        }
		        else
		        {
		            nextGridAvailable = m_currentGrid.MoveNext();
		            m_startRow = 0;
		            m_startCol = 0;
		        }
		    }
		    Cursor = Cursors.Default;
		    if ( ! m_cancelled)
		    {
		        if ( ! nextGridAvailable)
		        {
		            MessageBox.Show("Cannot find " + m_tbSearchString.Text, "Hardware Debug Tool");
		            // Reset leaves the enumerator before the first element, so MoveNext is needed
		            // to point at the first grid again; the start position is already 0,0 from the
		            // loop.
		            m_currentGrid.Reset();
		            m_currentGrid.MoveNext();
		        }
		        m_buFindNext.Enabled = true;
		        m_tbSearchString.Enabled = true;
		    }
		    else
		    {
		        Close();
		    }
		}

		private void m_buCancel_Click(object sender, System.EventArgs e)
		{
			m_cancelled = true;
			// Find Next is disabled while a search runs; in that case only the flag is set, and
			// the search loop checks it and closes the form when it stops.
			if (m_buFindNext.Enabled)
			{
				Close();
			}
			else
			{
				m_buCancel.Enabled = false;
			}
		}

		private void m_tbSearchString_TextChanged(object sender, System.EventArgs e)
		{
			if (m_tbSearchString.Text == "")
			{
				m_buFindNext.Enabled = false;
			}
			else
			{
				m_buFindNext.Enabled = true;
			}
		}

	    private void m_buCancel_MouseEnter(object sender, EventArgs e)
	    {
	        // The wait cursor set for a search is saved and swapped for an arrow over Cancel, then
	        // restored on leave.
	        m_cursor = Cursor;
            Cursor = Cursors.Arrow;
	    }

	    private void m_buCancel_MouseLeave(object sender, EventArgs e)
	    {
	        Cursor = m_cursor;
	    }
	}
}
