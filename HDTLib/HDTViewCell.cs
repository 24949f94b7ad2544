using System.Runtime.Serialization;
using System.Windows.Forms;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;


namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// A custom GridTextBoxCellModel that creates a custom HDTViewCellRenderer.
	/// </summary>
	public class HDTViewCell : GridTextBoxCellModel
	{
		/// <summary>
		/// Required for serialization.
		/// </summary>
		/// <param name="info">info</param>
		/// <param name="context">context</param>
		protected HDTViewCell(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public HDTViewCell(GridModel grid) : base(grid)
		{
		}

		/// <summary>
		/// Each grid control that uses this cell type gets its own HDTViewCellRenderer, bound to
		/// this model.
		/// </summary>
		public override GridCellRendererBase CreateRenderer(GridControlBase control)
		{
			return new HDTViewCellRenderer(control, this);
		}
	}
}
