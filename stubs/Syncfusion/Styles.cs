// Stand-in for the Syncfusion Windows Forms library: grid styles, borders, fonts, ranges and grid enums.
// Our own code on plain System.Windows.Forms, written from the callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
	public enum GridBorderStyle { None, Solid, Dotted, Custom, Flat, VS2005, FlatTrackBar, FlatTrim, Cell, FlatBorder, Office2003Silver, ThickRecessed, DoubleFlat }
	public enum GridBorderWeight { ExtraThin, Thin, Medium, Thick }
	public enum GridHorizontalAlignment { Left, Center, Right }
	public enum GridVerticalAlignment { Top, Middle, Bottom }
	public enum GridCellActivateAction { None, SetCurrent, SelectAll, ClickOnCell, DblClickOnCell, Click }
	[Flags] public enum GridResizeToFitOptions { None = 0, IncludeHeaders = 1, NoShrinkSize = 2, ResizeCoveredCells = 4, NoVisible = 8, ResizeSpaceEvenly = 16, ResizeHeadersAndData = 33 }
	public enum GridMergeCellDirection { None, RowsInColumn, ColumnsInRow, Auto }
	public enum GridCellAppearance { Flat, Raised, Sunken }
	[Flags] public enum ClipboardCopyFlags { None = 0, Selection = 1, Content = 2, RowHeaders = 4, ColHeaders = 8 }
	public enum GridScrollbarMode { Automatic, Disabled }
	public enum GridShowCurrentCellBorder { HideAlways, AlwaysVisible, GrayWhenLostFocus, HideWhenLostFocus, ThinFrame }
	public enum GridDropDownStyle { Editable, Exclusive }
	[Flags] public enum GridSetCurrentCellOptions { None = 0, SetFocus = 1, ScrollInView = 2 }
	public enum GridCellSizeKind { ActualSize, VisibleSize }
	public enum GridTextAlign { Default, Left }

	// Cell type names the grid knows without registration.
	public static class GridCellTypeName
	{
		public const string Static = "Static", ComboBox = "ComboBox", CheckBox = "CheckBox";
	}

	public static class GridCursors
	{
		// Shown over the edge of a selection; a mouse down there starts a drag.
		public static readonly Cursor DragSelectionCursor = Cursors.SizeAll;
	}

	[Serializable]
	public class GridBorder
	{
		public GridBorder(GridBorderStyle style) : this(style, SystemColors.ControlDark, GridBorderWeight.Thin) { }
		public GridBorder(GridBorderStyle style, Color color) : this(style, color, GridBorderWeight.Thin) { }
		public GridBorder(GridBorderStyle style, Color color, GridBorderWeight weight) { Style = style; Color = color; Weight = weight; }
		internal GridBorderStyle Style;
		internal Color Color;
		internal GridBorderWeight Weight;
		internal int Width => Weight == GridBorderWeight.Thick ? 3 : Weight == GridBorderWeight.Medium ? 2 : 1;
	}

	// A set of cell properties. Unset properties are read from the parent styles (base style, row,
	// column, header and table style). A style got from grid[r,c] writes every change back to the cell.
	[Serializable]
	public class GridStyleInfo
	{
		internal Dictionary<string, object> v = new Dictionary<string, object>();
		[NonSerialized] internal List<GridStyleInfo> parents;
		[NonSerialized] internal GridModel model;
		[NonSerialized] internal int row = -1, col = -1;
		[NonSerialized] internal bool bound, shared;

		public GridStyleInfo() { }

		internal bool TryGet(string k, out object o)
		{
			if (v.TryGetValue(k, out o)) return true;
			if (parents != null)
				foreach (GridStyleInfo p in parents)
					if (p != this && p.TryGet(k, out o)) return true;
			o = null;
			return false;
		}
		internal T G<T>(string k, T def) => TryGet(k, out object o) && o is T t ? t : def;
		internal void S(string k, object val)
		{
			if (val == null) v.Remove(k); else v[k] = val;
			model?.StyleChanged(this, k, val);
		}
		// Copies every set or inherited value whose key starts with prefix from src.
		internal void CopyFrom(GridStyleInfo src, string prefix)
		{
			var keys = new HashSet<string>();
			void Collect(GridStyleInfo s) { foreach (string k in s.v.Keys) if (k.StartsWith(prefix)) keys.Add(k); if (s.parents != null) foreach (var p in s.parents) if (p != s) Collect(p); }
			Collect(src);
			foreach (string k in keys) { src.TryGet(k, out object o); S(k, o); }
		}

		public string Text
		{
			get { object o = CellValue; return o == null ? "" : o is string s ? s : Convert.ToString(o); }
			set => S("CellValue", value);
		}
		public object CellValue { get => G<object>("CellValue", null); set => S("CellValue", value); }
		public Type CellValueType { get => G<Type>("CellValueType", null); set => S("CellValueType", value); }
		public string CellType { get => G("CellType", "TextBox"); set => S("CellType", value); }
		public object Tag { get => G<object>("Tag", null); set => S("Tag", value); }
		public bool HasTag => TryGet("Tag", out object _);
		public Color BackColor { get => G("BackColor", Color.Empty); set => S("BackColor", value); }
		public Color TextColor { get => G("TextColor", Color.Empty); set => S("TextColor", value); }
		public GridHorizontalAlignment HorizontalAlignment { get => G("HAlign", GridHorizontalAlignment.Left); set => S("HAlign", value); }
		public GridVerticalAlignment VerticalAlignment { get => G("VAlign", GridVerticalAlignment.Top); set => S("VAlign", value); }
		public GridTextAlign TextAlign { get => G("TextAlign", GridTextAlign.Default); set => S("TextAlign", value); }
		public bool Enabled { get => G("Enabled", true); set => S("Enabled", value); }
		public bool ReadOnly { get => G("ReadOnly", false); set => S("ReadOnly", value); }
		public string Description { get => G("Description", ""); set => S("Description", value); }
		public string BaseStyle { get => G<string>("BaseStyle", null); set => S("BaseStyle", value); }
		public string ValueMember { get => G("ValueMember", ""); set => S("ValueMember", value); }
		public bool ExclusiveChoiceList { get => G("Exclusive", false); set => S("Exclusive", value); }
		public GridDropDownStyle DropDownStyle { get => G("DropDownStyle", GridDropDownStyle.Editable); set => S("DropDownStyle", value); }
		public object DataSource { get => G<object>("DataSource", null); set => S("DataSource", value); }
		public int ImageIndex { get => G("ImageIndex", -1); set => S("ImageIndex", value); }
		public ImageList ImageList { get => G<ImageList>("ImageList", null); set => S("ImageList", value); }
		public GridMergeCellDirection MergeCell { get => G("MergeCell", GridMergeCellDirection.None); set => S("MergeCell", value); }
		public GridCellAppearance CellAppearance { get => G("Appearance", GridCellAppearance.Flat); set => S("Appearance", value); }
		public bool WrapText { get => G("WrapText", false); set => S("WrapText", value); }
		public bool TriState { get => G("TriState", false); set => S("TriState", value); }
		public bool Themed { get => G("Themed", false); set => S("Themed", value); }
		public int MaxLength { get => G("MaxLength", 0); set => S("MaxLength", value); }
		public Control Control { get => G<Control>("Control", null); set => S("Control", value); }

		// The choices of a combo box cell; the collection returned is stored in the style.
		public StringCollection ChoiceList
		{
			get
			{
				if (TryGet("ChoiceList", out object o) && o is StringCollection sc) return sc;
				sc = new StringCollection();
				if (DataSource is IEnumerable e) foreach (object x in e) sc.Add(Convert.ToString(x));
				S("ChoiceList", sc);
				return sc;
			}
			set => S("ChoiceList", value);
		}

		public GridFontInfo Font { get => new GridFontInfo(this); set { if (value != null) CopyFrom(value.s, "Font."); } }
		public GridBordersInfo Borders => new GridBordersInfo(this);
		public GridMaskEditInfo MaskEdit => new GridMaskEditInfo(this);
		public GridValidateInfo ValidateValue => new GridValidateInfo(this);
		public GridCheckBoxCellInfo CheckBoxOptions
		{
			get => new GridCheckBoxCellInfo(this);
			set { if (value == null) return; var c = CheckBoxOptions; c.CheckedValue = value.CheckedValue; c.UncheckedValue = value.UncheckedValue; c.IndeterminateValue = value.IndeterminateValue; c.FlatLook = value.FlatLook; }
		}

		// The registered cell model named by CellType, or null for a style outside a grid.
		public GridCellModelBase CellModel => model?.GetCellModel(CellType);

		internal GridBorder Border(string side) => G<GridBorder>("Borders." + side, null);
	}

	public class GridFontInfo
	{
		internal readonly GridStyleInfo s;
		internal GridFontInfo(GridStyleInfo s) { this.s = s; }
		// Unset font values come from the grid's Font.
		Font Default => s.model?.view?.Font ?? Control.DefaultFont;
		public string Facename { get => s.G<string>("Font.Facename", null) ?? Default.Name; set => s.S("Font.Facename", value); }
		public float Size { get => s.G("Font.Size", Default.SizeInPoints); set => s.S("Font.Size", value); }
		public bool Bold { get => s.G("Font.Bold", false); set => s.S("Font.Bold", value); }
		public bool Italic { get => s.G("Font.Italic", false); set => s.S("Font.Italic", value); }
		public bool Underline { get => s.G("Font.Underline", false); set => s.S("Font.Underline", value); }
		public bool Strikeout { get => s.G("Font.Strikeout", false); set => s.S("Font.Strikeout", value); }
		public GraphicsUnit Unit { get => s.G("Font.Unit", GraphicsUnit.Point); set => s.S("Font.Unit", value); }

		static readonly Dictionary<string, Font> cache = new Dictionary<string, Font>();
		// The GDI font for these settings (shared, do not dispose).
		internal Font GdiFont
		{
			get
			{
				FontStyle st = (Bold ? FontStyle.Bold : 0) | (Italic ? FontStyle.Italic : 0) | (Underline ? FontStyle.Underline : 0) | (Strikeout ? FontStyle.Strikeout : 0);
				string key = Facename + "|" + Size + "|" + st + "|" + Unit;
				lock (cache)
				{
					if (!cache.TryGetValue(key, out Font f))
					{
						try { f = new Font(Facename, Size > 0 ? Size : 8.25f, st, Unit); } catch (ArgumentException) { f = Control.DefaultFont; }
						cache[key] = f;
					}
					return f;
				}
			}
		}
	}

	public class GridBordersInfo
	{
		readonly GridStyleInfo s;
		internal GridBordersInfo(GridStyleInfo s) { this.s = s; }
		public GridBorder Left { get => s.Border("Left"); set => s.S("Borders.Left", value); }
		public GridBorder Right { get => s.Border("Right"); set => s.S("Borders.Right", value); }
		public GridBorder Top { get => s.Border("Top"); set => s.S("Borders.Top", value); }
		public GridBorder Bottom { get => s.Border("Bottom"); set => s.S("Borders.Bottom", value); }
		public GridBorder All { set { Left = value; Right = value; Top = value; Bottom = value; } }
	}

	public class GridMaskEditInfo
	{
		readonly GridStyleInfo s;
		internal GridMaskEditInfo(GridStyleInfo s) { this.s = s; }
		public string Mask { get => s.G("Mask.Mask", ""); set => s.S("Mask.Mask", value); }
		public char PromptCharacter { get => s.G("Mask.Prompt", '_'); set => s.S("Mask.Prompt", value); }
		public char PassivePromptCharacter { get => s.G("Mask.Passive", '\0'); set => s.S("Mask.Passive", value); }
	}

	public class GridValidateInfo
	{
		readonly GridStyleInfo s;
		internal GridValidateInfo(GridStyleInfo s) { this.s = s; }
		// Largest number accepted when the edited text is committed.
		public double Maximum { get => s.G("Validate.Max", double.NaN); set => s.S("Validate.Max", value); }
	}

	// Check box values: a view on a style, or standalone (constructor).
	public class GridCheckBoxCellInfo
	{
		readonly GridStyleInfo s;
		internal GridCheckBoxCellInfo(GridStyleInfo s) { this.s = s; }
		public GridCheckBoxCellInfo(string checkedValue, string uncheckedValue, string indeterminateValue, bool flatLook) : this(new GridStyleInfo())
		{ CheckedValue = checkedValue; UncheckedValue = uncheckedValue; IndeterminateValue = indeterminateValue; FlatLook = flatLook; }
		public string CheckedValue { get => s.G("Check.On", "1"); set => s.S("Check.On", value); }
		public string UncheckedValue { get => s.G("Check.Off", "0"); set => s.S("Check.Off", value); }
		public string IndeterminateValue { get => s.G("Check.Ind", ""); set => s.S("Check.Ind", value); }
		public bool FlatLook { get => s.G("Check.Flat", false); set => s.S("Check.Flat", value); }
	}

	// A cell range: cells, whole rows, whole columns, the table, or empty.
	[Serializable]
	public class GridRangeInfo
	{
		internal enum Kind { Empty, Cells, Rows, Cols, Table }
		internal Kind kind;
		int top, left, bottom, right;

		public GridRangeInfo() { kind = Kind.Empty; }
		GridRangeInfo(Kind k, int t, int l, int b, int r) { kind = k; top = Math.Min(t, b); bottom = Math.Max(t, b); left = Math.Min(l, r); right = Math.Max(l, r); }

		public static GridRangeInfo Empty => new GridRangeInfo();
		public static GridRangeInfo Cells(int top, int left, int bottom, int right) => new GridRangeInfo(Kind.Cells, top, left, bottom, right);
		public static GridRangeInfo Cell(int row, int col) => Cells(row, col, row, col);
		public static GridRangeInfo Row(int row) => new GridRangeInfo(Kind.Rows, row, 0, row, 0);
		internal static GridRangeInfo Rows(int top, int bottom) => new GridRangeInfo(Kind.Rows, top, 0, bottom, 0);
		public static GridRangeInfo Col(int col) => Cols(col, col);
		public static GridRangeInfo Cols(int left, int right) => new GridRangeInfo(Kind.Cols, 0, left, 0, right);

		public int Top => top;
		public int Left => left;
		public int Bottom => bottom;
		public int Right => right;
		public int Height => kind == Kind.Empty ? 0 : bottom - top + 1;
		internal bool IsEmpty => kind == Kind.Empty;
		internal bool IsCells => kind == Kind.Cells;

		public bool GetFirstCell(out int row, out int col) { row = top; col = left; return kind != Kind.Empty; }

		// This range as plain cells inside a grid of the given size.
		internal GridRangeInfo Expand(int rowCount, int colCount)
		{
			switch (kind)
			{
				case Kind.Rows: return Cells(top, 0, bottom, colCount);
				case Kind.Cols: return Cells(0, left, rowCount, right);
				case Kind.Table: return Cells(0, 0, rowCount, colCount);
				default: return this;
			}
		}
		internal bool Contains(int r, int c, int rowCount, int colCount)
		{
			if (kind == Kind.Empty) return false;
			var x = Expand(rowCount, colCount);
			return r >= x.top && r <= x.bottom && c >= x.left && c <= x.right;
		}
		internal GridRangeInfo With(int t, int l, int b, int r) => new GridRangeInfo(kind, t, l, b, r);

		public override bool Equals(object obj) => obj is GridRangeInfo o && o.kind == kind && o.top == top && o.left == left && o.bottom == bottom && o.right == right;
		// Ranges compare by value (code tests "range != GridRangeInfo.Empty").
		public static bool operator ==(GridRangeInfo a, GridRangeInfo b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(GridRangeInfo a, GridRangeInfo b) => !(a == b);
		public override int GetHashCode() => ((int)kind * 31 + top) * 31 + left ^ (bottom << 16) ^ right;
		public override string ToString() => kind == Kind.Empty ? "Empty" : $"{kind} R{top}C{left}:R{bottom}C{right}";
	}

	public class GridRangeInfoList : IEnumerable
	{
		internal readonly List<GridRangeInfo> list = new List<GridRangeInfo>();
		public GridRangeInfoList() { }
		public GridRangeInfo this[int index] => list[index];
		public int Count => list.Count;
		public void Add(GridRangeInfo r) => list.Add(r);
		public IEnumerator GetEnumerator() => list.GetEnumerator();
	}
}
