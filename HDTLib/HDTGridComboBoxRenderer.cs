/*
 * Syncfusion combo-box cell renderer for cells whose model is HDTGridComboBox and whose Tag holds
 * an HDTGridComboBoxObject. It keeps read-only cells from opening their list, and on close writes
 * the chosen text back through ComboBoxText. Both overrides find the object from the current
 * cell's style and then call the base renderer.
 */
using System;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using System.ComponentModel;
using System.Security.Permissions;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
	public class HDTGridComboBoxRenderer : Syncfusion.Windows.Forms.Grid.GridComboBoxCellRenderer
	{
		public HDTGridComboBoxRenderer(GridControlBase grid, GridCellModelBase cellModel)
			: base(grid, cellModel)
		{
		}

		public override void DropDownContainerShowingDropDown(object sender, CancelEventArgs e)
		{
			GridCurrentCell cell = Grid.CurrentCell;
			GridStyleInfo si = Grid.Model[cell.RowIndex, cell.ColIndex];
			if (si.CellModel is HDTGridComboBox && si.Tag != null && si.Tag is HDTGridComboBoxObject)
			{
				ACCESS_RIGHT priv = ((HDTGridComboBoxObject)si.Tag).AccessPriv;
				if (priv == ACCESS_RIGHT.READONLY)
				{
					// The base call below still runs, with the cancel flag already set.
					e.Cancel = true;
				}
			}
			base.DropDownContainerShowingDropDown(sender, e);
		}

		protected override void OnCloseDropDown(Syncfusion.Windows.Forms.PopupCloseType reason)
		{
			GridCurrentCell cell = Grid.CurrentCell;
			GridStyleInfo si = Grid.Model[cell.RowIndex, cell.ColIndex];
			if (si.CellModel is HDTGridComboBox && si.Tag != null && si.Tag is HDTGridComboBoxObject)
			{
				if (base.ListBoxPart.SelectedItem != null)
				{
					HDTGridComboBoxObject o = ((HDTGridComboBoxObject)si.Tag);
					string val = base.ListBoxPart.SelectedItem.ToString();
					// Unchanged text is still assigned while the state is INITIAL, so the setter
					// marks the object DIRTY and raises DataChanged.
					if (!o.ComboBoxText.Equals(val) || o.DataState == VALUE_STATUS.INITIAL)
					{
						o.ComboBoxText = val;
					}
				}
			}
			base.OnCloseDropDown(reason);
		}
	}
}
