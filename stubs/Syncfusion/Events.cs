// Stand-in for the Syncfusion Windows Forms library: grid event arguments and delegates.
// Our own code, written from the callers in this repository.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms
{
	public enum PopupCloseType { Done, Canceled, Deactivated }

	// The event-args type written fully qualified; derives from the Grid one (see Grid.PopupClosedEventHandler).
	public class PopupClosedEventArgs : Grid.PopupClosedEventArgs
	{
		public PopupClosedEventArgs(PopupCloseType type) : base(type) { }
	}

	public delegate void PopupClosedEventHandler(object sender, PopupClosedEventArgs e);
}

namespace Syncfusion.Windows.Forms.Grid
{
	// Base of Syncfusion.Windows.Forms.PopupClosedEventArgs, so handlers written against either bind.
	public class PopupClosedEventArgs : EventArgs
	{
		public PopupClosedEventArgs(Syncfusion.Windows.Forms.PopupCloseType type) { PopupCloseType = type; }
		public Syncfusion.Windows.Forms.PopupCloseType PopupCloseType { get; }
	}

	// Code that imports only this namespace writes "new PopupClosedEventHandler(method)"; this class
	// wraps such a method and converts to the delegate type of GridControlBase.CurrentCellCloseDropDown.
	public sealed class PopupClosedEventHandler
	{
		readonly Syncfusion.Windows.Forms.PopupClosedEventHandler d;
		public PopupClosedEventHandler(Syncfusion.Windows.Forms.PopupClosedEventHandler method) { d = method; }
		public static implicit operator Syncfusion.Windows.Forms.PopupClosedEventHandler(PopupClosedEventHandler h) => h?.d;
	}

	public class GridCellClickEventArgs : EventArgs
	{
		public GridCellClickEventArgs(int rowIndex, int colIndex) { RowIndex = rowIndex; ColIndex = colIndex; }
		public int RowIndex { get; }
		public int ColIndex { get; }
	}
	public delegate void GridCellClickEventHandler(object sender, GridCellClickEventArgs e);

	public class GridCellButtonClickedEventArgs : EventArgs
	{
		public GridCellButtonClickedEventArgs(int rowIndex, int colIndex) { RowIndex = rowIndex; ColIndex = colIndex; }
		public int RowIndex { get; }
		public int ColIndex { get; }
	}
	public delegate void GridCellButtonClickedEventHandler(object sender, GridCellButtonClickedEventArgs e);

	public class GridQueryCellInfoEventArgs : EventArgs
	{
		public GridQueryCellInfoEventArgs(int rowIndex, int colIndex, GridStyleInfo style) { RowIndex = rowIndex; ColIndex = colIndex; Style = style; }
		public int RowIndex { get; }
		public int ColIndex { get; }
		public GridStyleInfo Style { get; }
	}
	public delegate void GridQueryCellInfoEventHandler(object sender, GridQueryCellInfoEventArgs e);

	public class GridCurrentCellMovedEventArgs : EventArgs { }
	public delegate void GridCurrentCellMovedEventHandler(object sender, GridCurrentCellMovedEventArgs e);

	public class GridCutPasteEventArgs : EventArgs
	{
		public bool Handled { get; set; }
	}
	public delegate void GridCutPasteEventHandler(object sender, GridCutPasteEventArgs e);

	public class GridCurrentCellControlKeyMessageEventArgs : EventArgs
	{
		public GridCurrentCellControlKeyMessageEventArgs(Message msg, Control control) { Msg = msg; Control = control; }
		public Message Msg { get; }
		public Control Control { get; }
		public bool Handled { get; set; }
		public bool Result { get; set; }
	}
	public delegate void GridCurrentCellControlKeyMessageEventHandler(object sender, GridCurrentCellControlKeyMessageEventArgs e);

	public class GridCurrentCellValidateStringEventArgs : CancelEventArgs
	{
		public GridCurrentCellValidateStringEventArgs(string text) { Text = text; }
		public string Text { get; }
	}
	public delegate void GridCurrentCellValidateStringEventHandler(object sender, GridCurrentCellValidateStringEventArgs e);

	public class GridCurrentCellShowingDropDownEventArgs : CancelEventArgs
	{
		public GridCurrentCellShowingDropDownEventArgs(Size size) { Size = size; }
		public Size Size { get; set; }
	}
	public delegate void GridCurrentCellShowingDropDownEventHandler(object sender, GridCurrentCellShowingDropDownEventArgs e);

	public class GridRowColSizeEventArgs : EventArgs
	{
		public GridRowColSizeEventArgs(int index, int size) { Index = index; Size = size; }
		public int Index { get; }
		public int Size { get; set; }
		public bool Handled { get; set; }
	}

	public class GridRowColIndexChangedEventArgs : EventArgs { }
	public delegate void GridRowColIndexChangedEventHandler(object sender, GridRowColIndexChangedEventArgs e);
}
