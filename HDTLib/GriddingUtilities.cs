using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// HDTPrintDocument is a class derived from the GridPrintDocument.  The main support
    /// this class provides is to store a copy of the grid being printed.  A grid and a copy of
    /// the grid with width 1 on each column will produce different GridPrintDocuments.  Common
    /// problem is the page count.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class HDTPrintDocument : GridPrintDocument
    {
        public GridControl m_printGrid;
        private string m_featureName;
        private System.Collections.Hashtable m_hashPages; // This is the hashtable of GridPrintpages
        /// <summary>
        /// A 1-based key into m_hashPages. OnBeginPrint fills keys 1 to n in order and resets this
        /// to 1.
        /// </summary>
        private int m_intpage; // This is a counter through the hash
        
        public HDTPrintDocument(GridControl printGrid, bool bPrintview, string featureName):base(printGrid, bPrintview)
        {
            m_printGrid = printGrid;
            m_featureName = featureName; ;
            m_hashPages = new System.Collections.Hashtable();// This is the hashtable of GridPrintpages
        }


        /// <summary>
        /// Builds the page plan before any page prints. Pages go down every row band of one column
        /// band, then restart at row 1 for the next column band.
        /// </summary>
        protected override void OnBeginPrint(PrintEventArgs e)
        {
            if (m_hashPages != null)
            {
                m_hashPages.Clear();
            }
            m_intpage = 1;

            // We have to rebuild the column widths each time we print since the default print
            // settings may have changed since the last time we printed

            for (int c = 0; c <= m_printGrid.ColCount; c++)
            {
                m_printGrid.ColWidths[c] += 5;
            }
 
            int iGridPointer = 1;
            int iCurCol = 0;
            int lastRow = 0, lastColumn = 0;
            int intstopException = 0;
            // This is the bounds of the page if no user tweaking of the bounds has been done
            System.Drawing.Rectangle printBounds = this.DefaultPageSettings.Bounds;
            // The usable area is the page bounds minus the margins, in hundredths of an inch. For
            // example, 850x1100 with 100 margins gives 650x900.
            printBounds.Width -= (this.DefaultPageSettings.Margins.Left + this.DefaultPageSettings.Margins.Right);
            printBounds.Height -= (this.DefaultPageSettings.Margins.Top + this.DefaultPageSettings.Margins.Bottom);
	    
            try
            {
                // Loop once for each page
                while (intstopException <= 0)
                {
                    GridPrintPage gridPrintpage = new GridPrintPage();
                    gridPrintpage.Grid = m_printGrid;
                    gridPrintpage.Grid.PrintBounds = printBounds;
                    gridPrintpage.Grid.PrintingMode = true;

                    gridPrintpage.Grid.PrintInfo.m_awPageFirstRow = new System.Collections.ArrayList();
                    gridPrintpage.Grid.PrintInfo.m_awPageFirstCol = new System.Collections.ArrayList();
					 
                    // Set the upper left row and column
                    gridPrintpage.TopRow = iGridPointer;
                    gridPrintpage.LeftCol = iCurCol;
					
                    // Determine the lower right row
                    lastRow = GetLastRow(gridPrintpage.Grid, printBounds, iGridPointer);
					
                    gridPrintpage.BottomRow = lastRow;
					
                    // Determine the lower right column			
                    lastColumn = GetLastColumn(gridPrintpage.Grid, printBounds, iCurCol);
                    gridPrintpage.RightCol = lastColumn;
					
                    // Add the page to the hashtable
                    m_hashPages.Add(m_intpage, gridPrintpage);
                    // Math.Max moves the start forward by at least one row, so paging cannot stall
                    // when GetLastRow returns the start row.
                    if (lastRow < gridPrintpage.Grid.Model.RowCount)
                    {
                        // We haven't reached all rows
                        iGridPointer = Math.Max(lastRow, iGridPointer + 1);
                    }
                    else
                    {
                        // We have reached all rows
                        // If we have reached all columns then we are done
                        if ((gridPrintpage.Grid.Model.ColCount > lastColumn) && (lastColumn >= iCurCol))
                        {
                            iGridPointer = 1;
                            iCurCol = lastColumn + 1;
                        }
                        else
                        {
                            intstopException++;
                        }
                    }
                    gridPrintpage.Grid.PrintingMode = false;
                    m_intpage = m_intpage + 1;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            finally
            {
                // Reset the page counter
                m_intpage = 1;
            }
        }

        /// <summary>
        /// A start row at RowCount is returned alone. If the start row is taller than the page, the
        /// loop condition fails at once and that row is returned. For example, height 900 with a
        /// 1000 row gives 0 &lt; -100.
        /// </summary>
        private int GetLastRow(GridControlBase grid, System.Drawing.Rectangle bounds, int intStartRow)
        {
            int row = intStartRow;
            int Height = 0;

            if (row == grid.Model.RowCount)
            {
                return row;
            }

            while (Height < (bounds.Height - grid.Model.RowHeights[row]))
            {                
                int rowHeight = grid.Model.RowHeights[row];
                //check if current row can fit in bounds
                //if not and this is the first row of the page,
                //the row can't fit into a page so have to break it
                if ((row == intStartRow) && (rowHeight > bounds.Height))
                {
                    return row;
                }
                //check if the total height will exceed the bounds
                //(it may not the previous time because there are some extra
                //spaces in the bounds, but it moght next time so to make sure
                //consistency and the whole row can fit into the page, return row - 1
                if (Height + rowHeight > bounds.Height)
                {
                    return row - 1;
                }
                if (row == grid.Model.RowCount)
                {
                    return row;
                }
                Height += rowHeight;
                row = row + 1;
            }
            return row;
        }

        /// <summary>
        /// A start column at ColCount is returned alone. A start column wider than the page is
        /// returned by itself.
        /// </summary>
        private int GetLastColumn(GridControlBase grid, System.Drawing.Rectangle bounds, int intStartCol)
        {
            int column = intStartCol;
            int widthTotal = 0;

            if (column == grid.Model.ColCount)
            {
                return column;
            }
            while (widthTotal < bounds.Width)
            {
                
                int colWidth = grid.Model.ColWidths[column];
                //Determine if the current column can fit in the bounds
                //If not, this is the first column of the page, and the column can't fit in you must break it
                if (column == intStartCol && colWidth > bounds.Width)
                {
                    return column;
                }
                //Determine if the widthTotal as
                // it now stands, will exceed the bounds.  This is because sometimes
                //they are extra spaces in the bounds, but it might next time, so you
                //bring back the last column, mainly for consistency and that the whole
                //thing will fit into the page so return column - 1
                if (widthTotal + colWidth > bounds.Width)
                {
                    return column - 1;
                }
                if (column == grid.Model.ColCount)
                {
                    return column;
                }
                widthTotal += colWidth;
                column = column + 1;
            }
            return column;
        }

    
        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            // Page units drawn as points scaled by 0.72 are the same hundredths of an inch; Mono's
            // printer graphics place text in points and lines in page units, so this keeps both.
            if (!PrintController.IsPreview)
            {
                e.Graphics.PageUnit = GraphicsUnit.Point;
                e.Graphics.Transform = new System.Drawing.Drawing2D.Matrix(0.72f, 0, 0, 0.72f, 0, 0);
            }
            try
            {
                // Draw the header
                String[] headerArray = m_featureName.Split(new char[] { '\n' });
                // The header band is 30 units per line and sits just above the top margin. For
                // example, a 100 margin with two lines draws from 40 to 100.
                int intLines = headerArray.Length;
                int intHeight = 30 * intLines;
                int intLeft = this.DefaultPageSettings.Margins.Left;
                int intTop = this.DefaultPageSettings.Margins.Top - intHeight;
                int intWidth = this.DefaultPageSettings.Bounds.Width;
                int intHeights = intHeight;
                System.Drawing.StringFormat oFormat = new StringFormat();
                oFormat.LineAlignment = StringAlignment.Center;
                oFormat.Alignment = StringAlignment.Near;
                System.Drawing.Font oFont = new System.Drawing.Font(m_printGrid.Font.Name, 10.0f, FontStyle.Regular);
                e.Graphics.DrawString(m_featureName, oFont, Brushes.Black, new Rectangle(intLeft, intTop, intWidth, intHeights) , oFormat);

                // Now we can print the table
                GridPrintPage currentPage = (GridPrintPage)m_hashPages[m_intpage];
                currentPage.Grid.PrintingMode = true;

                // Now we can print the table
                currentPage.Grid.PrintBounds = e.MarginBounds;

                // Must reset the lower right cell because they have changed
                currentPage.Grid.ViewLayout.ClientRowColToPoint(currentPage.BottomRow + 1, currentPage.RightCol + 1, GridCellSizeKind.VisibleSize);

                int intWidth1 = e.MarginBounds.Width;
                int intHeight1 = e.MarginBounds.Height;
                int intTop1 = e.MarginBounds.Top ;
                int intLeft1 = e.MarginBounds.Left ;
                currentPage.Grid.PrintInfo.m_nPrintTopRow = currentPage.TopRow;
                currentPage.Grid.PrintInfo.m_nPrintLeftCol = currentPage.LeftCol;

                // Resize old width for PrintPrev's which have different settings than the original design
                intWidth1 = currentPage.Grid.Model.ColWidths.GetTotal(currentPage.LeftCol, currentPage.RightCol);
 
                Rectangle newPrintBounds1 = new Rectangle(intLeft1, intTop1, intWidth1, intHeight1);

                currentPage.Grid.PrintBounds = newPrintBounds1;

                currentPage.Grid.PrintInfo.m_awPageFirstCol.Add(currentPage.LeftCol);
                currentPage.Grid.PrintInfo.m_awPageFirstRow.Add(currentPage.TopRow);
                currentPage.Grid.PrintInfo.m_awPageFirstCol.Add(currentPage.RightCol);
                currentPage.Grid.PrintInfo.m_awPageFirstRow.Add(currentPage.BottomRow);

                currentPage.Grid.OnDrawClientRowCol(0, 0,
                    currentPage.BottomRow, currentPage.RightCol, e.Graphics, newPrintBounds1);
                // If an exception occurs before this line, HasMorePages keeps its default of false
                // and the job ends after this page.
                e.HasMorePages = m_hashPages.Contains(m_intpage + 1);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            finally
            {
                // Queue the next page
                m_intpage = m_intpage + 1;
            }
        }
    }

    /// <summary>
    /// One planned page, covering TopRow to BottomRow and LeftCol to RightCol. All pages of a
    /// document share the same Grid instance.
    /// </summary>
    internal class GridPrintPage
    {
        private int m_topRow = 0;
        private int m_bottomRow = 0;
        private int m_leftCol = 0;
        private int m_rightCol = 0;
        private GridControlBase m_grid;
        private System.Drawing.Rectangle m_rect;

        /// <summary>
        /// Returns the top row on the page
        /// </summary>
        public int TopRow
        {
            get
            {
                return m_topRow;
            }
            set
            {
                m_topRow = value;
            }
        }

        /// <summary>
        /// Returns the bottom row on the page
        /// </summary>
        public int BottomRow
        {
            get
            {
                return m_bottomRow;
            }
            set
            {
                m_bottomRow = value;
            }
        }

        /// <summary>
        /// Returns the left columns on the page
        /// </summary>
        public int LeftCol
        {
            get
            {
                return m_leftCol;
            }
            set
            {
                m_leftCol = value;
            }
        }
        
        /// <summary>
        /// Returns the right columns on the page
        /// </summary>
        public int RightCol
        {
            get
            {
                return m_rightCol;
            }
            set
            {
                m_rightCol = value;
            }
        }
      
        /// <summary>
        /// Returns the grid on the page
        /// </summary>
        public GridControlBase Grid
        {
            get
            {
                return m_grid;
            }
            set
            {
                m_grid = value;
            }
        }
      
        /// <summary>
        /// Returns the size and location data of the printing rectangle
        /// </summary>
        public System.Drawing.Rectangle PrintRectangle
        {
            get
            {
                return m_rect;
            }
            set
            {
                m_rect = value;
            }
        }
    }
}
