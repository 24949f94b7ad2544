using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Cell styles of a block of consecutive virtual grid rows. Rows are data rows (grid row - 1)
	/// and columns data columns (grid column - 1). Buffer[i, j] holds row TopRow + i; the block
	/// runs from TopRow up to, not including, BottomRow.
	/// </summary>
	public class GridDataBuffer
	{
		GridStyleInfo[,] m_buffer;
		int m_topRow;
		int m_firstRow;
		bool m_valid;

		/// <summary>
		/// firstRow is the lowest row the block may start at; rows before it are not virtual.
		/// </summary>
		public GridDataBuffer(int rows, int cols, int firstRow)
		{
			m_buffer = new GridStyleInfo[rows, cols];
			m_firstRow = firstRow;
			m_topRow = firstRow;
			m_valid = false;
		}

		/// <summary>
		/// The cells to fill, [row - TopRow, column].
		/// </summary>
		public GridStyleInfo[,] Buffer
		{
			get { return m_buffer; }
		}

		/// <summary>
		/// Setting it moves the block: the cells are cleared for a new fill and the block counts as
		/// valid. A row before firstRow starts the block at firstRow.
		/// </summary>
		public int TopRow
		{
			get { return m_topRow; }
			set
			{
				m_topRow = value < m_firstRow ? m_firstRow : value;
				System.Array.Clear(m_buffer, 0, m_buffer.Length);
				m_valid = true;
			}
		}

		public int BottomRow
		{
			get { return m_topRow + m_buffer.GetLength(0); }
		}

		/// <summary>
		/// True when the block holds row and has not been invalidated since it was moved.
		/// </summary>
		public bool IsValid(int row)
		{
			return m_valid && row >= m_topRow && row < BottomRow;
		}

		public void Invalidate()
		{
			m_valid = false;
		}

		/// <summary>
		/// The style of a row and column, or null when the block does not hold it or it was not
		/// filled.
		/// </summary>
		public GridStyleInfo Data(int row, int col)
		{
			if (!IsValid(row) || col < 0 || col >= m_buffer.GetLength(1))
				return null;
			return m_buffer[row - m_topRow, col];
		}
	}
}
