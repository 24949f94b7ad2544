/*
 * Wraps the Windows Forms file, print and confirm dialogs and a set of Syncfusion GridControl
 * helpers used by the HDT forms. An instance remembers the path of the last form file it loaded or
 * saved, so SaveForm writes back to that path and only shows the SaveFileDialog while no path is
 * known. Form data goes to and from disk through BinaryFormatter. Static helpers read or set the
 * current grid cell's editor text or combo index, and sort a grid while keeping HDTGridObject cell
 * tags in step with their new positions. Others build print documents by copying one or more grids
 * into a hidden grid sized to its content.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for FormUtilities.
	/// </summary>
	/// 
	public class FormUtilities
	{
		/// <summary>
		/// Path of the file last loaded or saved by this instance; empty means SaveForm must ask
		/// the user for a path.
		/// </summary>
		private string formDataFile;
		private string defaultDataFile;
        /// <summary>
        /// Per-name counters for GetUniqueName, held in a static field so every instance and static
        /// caller shares one sequence until ResetUniqueHash.
        /// </summary>
        private static Hashtable uniqueNameID;

		public FormUtilities(string defaultFile)
		{
			formDataFile = "";
			defaultDataFile = defaultFile;

			// Cuts off a trailing " - [...]" part, so "Plant - [View]" gives the default name
			// "Plant"; a marker at index 0 is left in place because the test needs an index above
			// 0.
			if (defaultFile.IndexOf(" - [") > 0)
			{
				defaultDataFile = defaultFile.Substring(0, defaultFile.IndexOf(" - [") );
			}

            // Creates the shared counter table only once, so later instances keep the counts
            // already handed out.
            if (uniqueNameID == null)
            {
                uniqueNameID = new Hashtable();
            }
		}
			
		// Static
		public static string LoadOpenFileDlg(string filter, string defFileName, ref int filterIdx)
		{
			string fileName = defFileName;
			filterIdx = -1;
			OpenFileDialog openFileDialog = new OpenFileDialog();
			
			openFileDialog.Filter = filter;
			openFileDialog.FileName = defFileName;

			if (openFileDialog.ShowDialog() == DialogResult.OK) 
			{
				fileName = openFileDialog.FileName;
				filterIdx = openFileDialog.FilterIndex;
			}
			return fileName;
		}

		// Called from Grid Control to save data
		public bool SaveFormAs(string defaultExt, Object data)
		{
			bool SavedFile = false;

			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.DefaultExt = defaultExt;
			if (formDataFile.Length > 0)
			{
				saveFileDialog1.FileName = formDataFile;
			}
			else
			{
				saveFileDialog1.FileName = defaultDataFile;
			}
			if (saveFileDialog1.ShowDialog() == DialogResult.OK) 
			{
				// The path is remembered before writing, so a failed write still changes where
				// later SaveForm calls go.
				formDataFile = saveFileDialog1.FileName;
				SavedFile = SaveFormData(saveFileDialog1.FileName, data);
			}
			return SavedFile;
		}

		/// <summary>
		/// Ignores the save result; failures are only shown to the user by SaveFormData.
		/// </summary>
		public void SaveForm(string defaultExt, Object data)
		{

			if (formDataFile.Length == 0)
			{
				SaveFormAs(defaultExt, data);
			}
			else
			{
				SaveFormData(formDataFile, data);
			}
		}

		/// <summary>
		/// FileMode.Create replaces any existing file. Only IOException is caught and shown in a
		/// message box, giving false; other exceptions go to the caller.
		/// </summary>
		public static bool SaveFormData(string fileName, Object data)
		{

			bool success = false;

			try
			{
				// Save data to Proto binary file.
				Stream outfile = new FileStream(fileName, FileMode.Create);
				BinaryFormatter fmt = new BinaryFormatter();
				fmt.Serialize(outfile, data);
				outfile.Close();

				success = true;
			}
			catch (System.IO.IOException e) 
			{
				MessageBox.Show(e.Message,  "Save Error");
			}

			return success;
		}

		/// <summary>
		/// Returns null on cancel, and also when LoadFormData fails.
		/// </summary>
		public Object LoadDataFile(string filter)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();

			openFileDialog.Filter = filter;
			Object data = null;
			if (openFileDialog.ShowDialog() == DialogResult.OK) 
			{
				// The chosen path becomes the save target even if reading it then fails.
				formDataFile = openFileDialog.FileName;
				data = LoadFormData(openFileDialog.FileName);
			}

			return data;
		}

		/// <summary>
		/// Two failure paths both return null. An open error shows a "Load Error" box, while a
		/// deserialize error is only logged, because the inner catch handles it first.
		/// </summary>
		public static Object LoadFormData(string fileName)
		{
			Object retrievedData = null;

			try
			{
				Stream infile = new FileStream(fileName, FileMode.Open);

				BinaryFormatter fmt = new BinaryFormatter();
				// Type lookup during deserialization is routed through FormDataBinder.
				fmt.Binder = new FormDataBinder();

				try
				{
					retrievedData = fmt.Deserialize(infile);
				}
				catch(Exception e2)
				{
                    Functions.Logger.log.Error("Cannot Deserialize file:" + fileName);
                    Functions.Logger.log.Error(e2);
					retrievedData = null;
				}
				infile.Close();
			}
			catch (Exception e) 
			{
				MessageBox.Show(e.Message, "Load Error");
			}
			return retrievedData;
		}

		public string DataFile
		{
			get 
			{
				return formDataFile;
			}
			set
			{
				formDataFile = value;
			}
		}

        /// <summary>
        /// The first call for a name returns "name 1" and each later call adds one: "Grid", "Grid"
        /// gives "Grid 1" then "Grid 2". Different names count separately.
        /// </summary>
        public static string GetUniqueName(string name)
        {
            string uniqueName = "";

            // Handle if hash is still null
            if (uniqueNameID == null)
            {
                uniqueNameID = new Hashtable();
            }

            if (uniqueNameID.Contains(name))
            {
                int nameCnt = (int) uniqueNameID[name] + 1;
                uniqueName = name + " " + nameCnt.ToString();
                uniqueNameID[name] = nameCnt;
            }
            else
            {
                uniqueNameID.Add(name, 1);
                uniqueName = name + " 1";
            }
            return uniqueName;
        }

        /// <summary>
        /// Replaces the table, so every name starts again at 1.
        /// </summary>
        public static void ResetUniqueHash()
        {
            uniqueNameID = new Hashtable();
        }

        /// <summary>
        /// Returns the current cell renderer's ControlText whatever the cell type, or "" when there
        /// is no current cell. A null argument casts to null and is handled; a non-GridControl
        /// argument throws InvalidCastException.
        /// </summary>
        public static string GetComboBoxText(object gridControl)
        {
            GridControl grid = (GridControl)gridControl;
            GridCurrentCell gridCurCell = null;
            GridCellRendererBase cellRendBase = null;
            string txt = "";

            if (grid != null &&
                grid.CurrentCell.HasCurrentCell == true)
            {
                gridCurCell = grid.CurrentCell;
                cellRendBase = gridCurCell.Renderer;
                GridStyleInfo gridStyInfo = grid[gridCurCell.RowIndex, gridCurCell.ColIndex];

                txt = cellRendBase.ControlText;
                if (cellRendBase.HasControlText == true)
                {
                    txt = cellRendBase.ControlText;
                }
            }

            //If the combobox doesn't have a cell active then the gridcell has no text for 
            //the control.  In this case we leave text equal to string.empty

            return txt;
        }

        /// <summary>
        /// Returns true whenever a current cell exists, whatever type its renderer is; false
        /// otherwise.
        /// </summary>
        public static bool SetComboBoxText(object gridControl, string text)
        {
            GridControl grid = (GridControl)gridControl;
            GridCurrentCell gridCurCell = null;
            GridCellRendererBase cellRendBase = null;

            if (grid != null &&
                grid.CurrentCell.HasCurrentCell == true)
            {
                gridCurCell = grid.CurrentCell;
                cellRendBase = gridCurCell.Renderer;
                GridStyleInfo gridStyInfo = grid[gridCurCell.RowIndex, gridCurCell.ColIndex];

                string tmpText = cellRendBase.ControlText;
                cellRendBase.ControlText = text;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns -1 when there is no current cell or its renderer is not a combo box renderer;
        /// otherwise the list part's selected index.
        /// </summary>
        public static int GetComboBoxIndex(object gridControl)
        {
            GridControl grid = (GridControl)gridControl;
            GridCurrentCell gridCurCell = null;

            if (grid != null &&
                grid.CurrentCell.HasCurrentCell == true)
            {
                gridCurCell = grid.CurrentCell;
                GridComboBoxCellRenderer renderer = gridCurCell.Renderer as GridComboBoxCellRenderer;
                if (renderer != null)
                {
                    return renderer.ListBoxPart.SelectedIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns false in the same two cases where GetComboBoxIndex returns -1.
        /// </summary>
        public static bool SetComboBoxIndex(object gridControl, int index)
        {
            GridControl grid = (GridControl)gridControl;
            GridCurrentCell gridCurCell = null;

            if (grid != null &&
                grid.CurrentCell.HasCurrentCell == true)
            {
                gridCurCell = grid.CurrentCell;
                GridComboBoxCellRenderer renderer = gridCurCell.Renderer as GridComboBoxCellRenderer;
                if (renderer != null)
                {
                    renderer.ListBoxPart.SelectedIndex = index;
                }
                else 
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
 
        /// <summary>
        /// Gives "" both when there is no current cell and when its renderer is not an
        /// HDTViewCellRenderer.
        /// </summary>
        public static String GetHDTViewCellText(object gridControl)
        {
            GridControl grid = (GridControl)gridControl;
            GridCurrentCell gridCurCell = null;

            if (grid != null && grid.CurrentCell.HasCurrentCell == true)
            {
                gridCurCell = grid.CurrentCell;
                HDTViewCellRenderer renderer = gridCurCell.Renderer as HDTViewCellRenderer;
                if (renderer != null)
                {
                    return renderer.ControlText;
                }
            }
            return "";
        }

        /// <summary>
        /// Re-applies the existing sort after the grid data changed. It relies on the sorted
        /// header's Tag already holding a ListSortDirection, as SortGridByColumn stores it.
        /// </summary>
        public static void ReSortGrid(GridControl g)
        {
            int currentSortCol = -1;
            
            // Commits a pending edit first so the edited value takes part in the sort.
            if (g.CurrentCell.IsEditing)
            {
                g.CurrentCell.EndEdit();
            }

            GridStyleInfo gsi = new GridStyleInfo();
            gsi.Tag = "";       // Force Highest order reset to be none (SortDirection.Ascending is actually set at 0)
                
            // If any of the headers are sorted, return them to normal
            for (int i = 1; i <= g.ColCount; i++) 
            {
                // currentSortCol is still -1 here, so the test only looks for the first header
                // marked "ColumnHeaderCell"; the loop stops there.
                if (i!= currentSortCol && g[0, i].CellType == "ColumnHeaderCell")
                {
                    g[0, i].CellType = "Header";
                    currentSortCol = i;
                    break;
                }
            }

            // No sorted header means nothing to re-sort.
            if (currentSortCol == -1)
                return;

            // Sort the selected column
            g[0, currentSortCol].CellType = "ColumnHeaderCell";

            // The direction stored in the header Tag is reused unchanged, unlike SortGridByColumn,
            // which flips it.
            g.Data.SortByColumn(currentSortCol, (System.ComponentModel.ListSortDirection) g[0, currentSortCol].Tag);
            g.Refresh();

            // Reset RowIndex, ColIndex in all HDTGridObjects

            for (int row=1; row <= g.RowCount; row++)
            {
                for (int col=1; col <= g.ColCount; col++)
                {
                    // Sorting moves cell contents, so each HDTGridObject tag gets its new position
                    // here; row 0 and column 0 are headers and are skipped.
                    if (g[row, col].Tag is HDTGridObject)
                    {
                        (g[row, col].Tag as HDTGridObject).RowIndex = row;
                        (g[row, col].Tag as HDTGridObject).ColIndex = col;
                    }
                }
            }
        }

        /// <summary>
        /// Each call on the same column flips its direction: no Tag gives Ascending, then
        /// Descending, then Ascending again.
        /// </summary>
        public static void SortGridByColumn(GridControl g, int col)
        {
            if (g.CurrentCell.IsEditing)
            {
                g.CurrentCell.EndEdit();
            }

            GridStyleInfo gsi = new GridStyleInfo();
            gsi.Tag = "";       // Force Highest order reset to be none (SortDirection.Ascending is actually set at 0)

            // If any of the headers are sorted, return them to normal
            for (int i = 1; i <= g.ColCount; i++)
            {
                // Only the first other column marked as sorted is set back to "Header".
                if (i != col && g[0, i].CellType == "ColumnHeaderCell")
                {
                    g[0, i].CellType = "Header";
                    break;
                }
            }

            // Sort the selected column

            g[0, col].CellType = "ColumnHeaderCell";

            if (g[0, col].HasTag)
            {
                if ((System.ComponentModel.ListSortDirection)g[0, col].Tag == ListSortDirection.Ascending)
                {
                    g[0, col].Tag = (System.ComponentModel.ListSortDirection)ListSortDirection.Descending;
                }
                else
                {
                    g[0, col].Tag = (System.ComponentModel.ListSortDirection)ListSortDirection.Ascending;
                }
            }
            else
            {
                // A header without a Tag has not been sorted yet, so the first sort is ascending.
                g[0, col].Tag = (System.ComponentModel.ListSortDirection)ListSortDirection.Ascending;
            }
            g.Data.SortByColumn(col, (System.ComponentModel.ListSortDirection)g[0, col].Tag);
            g.Refresh();

            // Reset RowIndex, ColIndex in all HDTGridObjects

            for (int row = 1; row <= g.RowCount; row++)
            {
                for (int column = 1; column <= g.ColCount; column++)
                {
                    // Same position refresh as in ReSortGrid, for the cells moved by this sort.
                    if (g[row, column].Tag is HDTGridObject)
                    {
                        (g[row, column].Tag as HDTGridObject).RowIndex = row;
                        (g[row, column].Tag as HDTGridObject).ColIndex = column;
                    }
                }
            }

        }

        /// <summary>
        /// Print the PrintDocument pr
        /// </summary>
        /// <param name="pd"></param>
        public static void Print(System.Drawing.Printing.PrintDocument pd)
        {
            // A null document does nothing, and printing only starts if the user confirms the
            // dialog.
            if (pd != null)
            {
                System.Windows.Forms.PrintDialog printDlg = new PrintDialog();
                printDlg.Document = pd;
                if (printDlg.ShowDialog() == DialogResult.OK)
                {
                    pd.Print();
                }

            }
        }

        /// <summary>
        /// Asks only when the controller reports pending changes. Yes writes first and returns
        /// true, No returns true without writing, and Cancel returns false so the caller skips the
        /// refresh.
        /// </summary>
        public static bool VerifyRefresh(HDTFeatureController controller)
        {
            bool ok = true;

            if (controller.WriteChangeEnabled)
            {
                DialogResult dr = MessageBox.Show("One or more of the values has been changed.  Refreshing without writing will lose your changes." + Environment.NewLine + Environment.NewLine + "Do you want to write your changes to the target computer?", "Refresh Confirm", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                if (dr == DialogResult.Cancel)
                {
                    ok = false;
                }

                if (dr == DialogResult.Yes)
                {
                    controller.WriteClickAction();
                }
            }
            return ok;
        }

        ///<summary>
        /// Resize all the columns in the Grid to fit the longest column
        /// </summary>
        /// <param name="grid">A syncfusion grid control</param>
        /// <param name="fitOption">The options for the resize</param>
        public static void ResizeAllColumns(GridControl grid, GridResizeToFitOptions fitOption)
        {
            // Starts at 0 so the row header column is fitted too.
            for (int colIdx = 0; colIdx <= grid.ColCount; colIdx++)
                grid.ColWidths.ResizeToFit(GridRangeInfo.Col(colIdx), fitOption);
        }

        /// <summary>
        /// Fits every column to its content and headers, then sizes the control to the sum of the
        /// column widths and row heights.
        /// </summary>
        public static void ResizeGridControl(GridControl grid)
        {
            FormUtilities.ResizeAllColumns(grid, GridResizeToFitOptions.IncludeHeaders);

            int width = 0;

            // Width leaves out column 0, while the height loop below includes row 0.
            for (int colIdx = 1; colIdx <= grid.ColCount; colIdx++)
            {
                width += grid.ColWidths[colIdx];
            }

            //Adjust the size of the gridcontrol to the Size of it's GridPrintDocument
            grid.Width = width;

            int height = 0;

            for (int rowIdx = 0; rowIdx <= grid.RowCount; rowIdx++)
            {
                height += grid.RowHeights[rowIdx];
            }

            grid.Height = height;
        }

        /// <summary>
        /// Builds a hidden copy of the grid parented to the source grid, so the source grid's own
        /// widths and sizes stay unchanged.
        /// </summary>
        public static PrintDocument GetPrintDocument(GridControl gridControl, string title)
        {
            // First create a copy of gridControl.  Then iterate through the copy assigning 
            // a width of 1 to every column.  This will cause the correct PrintDocument to
            // be created when the HDTPrintDocument is constructed
            GridControl printGrid = new GridControl();
            printGrid.Visible = false;
            printGrid.Parent = gridControl;
            printGrid.RowCount = gridControl.RowCount;
            printGrid.ColCount = gridControl.ColCount;

            FormUtilities.CopyGridControl(gridControl, printGrid, 0, 0);

            // Widths are shrunk to 1 first so the resize that follows only grows each column to
            // its content.
            for (int i = 0; i <= printGrid.ColCount; i++)
            {
                printGrid.ColWidths[i] = 1;
            }

            FormUtilities.ResizeGridControl(printGrid);

            HDTPrintDocument printDocument = new HDTPrintDocument(printGrid, true, title);
            return printDocument;
        }

        /// <summary>
        /// Same steps as the single-grid overload, on the grid built by CombineGridsControls.
        /// </summary>
        public static PrintDocument GetPrintDocument(ArrayList gridControls, string title)
        {
            // First combine the grids into one.  Then iterate through it assigning 
            // a width of 1 to every column.  This will cause the correct PrintDocument to
            // be created when the HDTPrintDocument is constructed

            GridControl printGrid = FormUtilities.CombineGridsControls(gridControls);

            for (int i = 0; i <= printGrid.ColCount; i++)
            {
                printGrid.ColWidths[i] = 1;
            }

            FormUtilities.ResizeGridControl(printGrid);

            HDTPrintDocument printDocument = new HDTPrintDocument(printGrid, true, title);
            return printDocument;
        }

        /// <summary>
        /// Copies cell styles of rows 0..RowCount and columns 0..ColCount of grid into printGrid,
        /// shifted down by curRow and right by curCol. Row heights are copied, column widths are
        /// not.
        /// </summary>
        private static void CopyGridControl(GridControl grid, GridControl printGrid, int curRow, int curCol)
        {
            GridStyleInfo printStyle;
            GridStyleInfo style;

            for (int r = 0; r <= grid.RowCount; r++)
            {
                printGrid.RowHeights[r + curRow] = grid.RowHeights[r];

                for (int c = 0; c <= grid.ColCount; c++)
                {
                    printStyle = printGrid[r + curRow, c + curCol];
                    style = grid[r, c];
                    printStyle.Text = style.Text;
                    printStyle.BackColor = style.BackColor;
                    printStyle.CellType = style.CellType;
                    printStyle.TextColor = style.TextColor;
                    printStyle.Font = style.Font;
                    printStyle.HorizontalAlignment = style.HorizontalAlignment;
                    printStyle.VerticalAlignment = style.VerticalAlignment;

                    printStyle.Description = style.Description;

                    printStyle.ImageList = style.ImageList;
                    printStyle.ImageIndex = style.ImageIndex;
                    // Shrink the font for multi-line text
                    if (printStyle.Text.IndexOf(Environment.NewLine) > 0)
                        printStyle.Font.Size = 6;
                }

                // Only applies when grids are stacked (curRow above 0) and more rows follow the
                // last one copied. The gap row after this grid is then covered from column 1 to
                // the end.
                if (curRow != 0 && r == grid.RowCount && printGrid.RowCount > (r + curRow + 1))
                {
                    // The col below this one must be a ROW header so cover the entire row with a break cell
                    printGrid.CoveredRanges.Add(GridRangeInfo.Cells(r + curRow + 1, 1, r + curRow + 1, printGrid.ColCount));
                }
            }
        }

        /// <summary>
        /// Two grids with RowCount 3 and 5 give 4 + 6 + 1 gap = 11 rows. They are copied to rows
        /// 1-4 and 6-11, and row 5 becomes the covered gap row. The widest grid sets the column
        /// count.
        /// </summary>
        private static GridControl CombineGridsControls(ArrayList gridControls)
        {
            GridControl printGrid = new GridControl();

            int totalRowCount = 0;
            int newColCount = 0;
            int offset = 0;

            // Find the table with the most columns and total number of rows 
            // also check if we are covering a column header
            foreach (GridControl grid in gridControls)
            {
                totalRowCount += grid.RowCount + 1;
                if (grid.ColCount > newColCount)
                {
                    newColCount = grid.ColCount;
                }

                // If any grid shows its row header column, every grid is shifted right by one
                // column.
                if (grid.HideCols[0] == false && grid.Properties.RowHeaders == true)
                {
                    // We need room for the column header
                    offset = 1;
                }
            }

            // Add room for the html table column header
            newColCount += offset;
            // Need one blank row for a break between tables  (The RowCount was summed before it was adjusted for 0 base)
            totalRowCount += gridControls.Count - 1;

            printGrid.RowCount = totalRowCount;
            printGrid.ColCount = newColCount;

            // Now to copy the values from each gridcontrol to the print grid
            int insertRow = 1;
            foreach (GridControl grid in gridControls)
            {
                FormUtilities.CopyGridControl(grid, printGrid, insertRow, offset);

                // Skips this grid's RowCount + 1 rows and one more for the gap row.
                insertRow += grid.RowCount + 2;
            }
            return printGrid;
        }
    }
}
