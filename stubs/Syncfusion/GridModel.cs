// Stand-in for the Syncfusion Windows Forms library: the grid model (stored cell styles, row and
// column styles, sizes, hidden rows and columns, covered ranges, sorting, selections, clipboard).
// Our own code on plain System.Windows.Forms, written from the callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
	// The stored cells of a grid (what designer resources assign to grid.Data).
	[Serializable]
	public class GridData
	{
		internal int rowCount, colCount;
		internal Dictionary<long, GridStyleInfo> cells = new Dictionary<long, GridStyleInfo>();
		[NonSerialized] internal GridModel model;

		internal static long Key(int r, int c) => ((long)r << 32) | (uint)c;

		// Sorts the data rows (1..RowCount) by the text of a column; numbers compare as numbers.
		public void SortByColumn(int col, ListSortDirection direction)
		{
			if (model == null) return;
			int n = model.RowCount;
			var rows = Enumerable.Range(1, n).ToList();
			var keys = rows.ToDictionary(r => r, r => model[r, col].Text);
			Comparison<int> cmp = (a, b) =>
			{
				string x = keys[a], y = keys[b];
				int c = double.TryParse(x, out double dx) && double.TryParse(y, out double dy) ? dx.CompareTo(dy) : string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
				if (direction == ListSortDirection.Descending) c = -c;
				return c != 0 ? c : a.CompareTo(b);
			};
			rows.Sort(cmp);
			var map = new Dictionary<int, int>();
			for (int i = 0; i < n; i++) map[rows[i]] = i + 1;
			model.Remap(true, r => r == 0 ? 0 : map.TryGetValue(r, out int m) ? m : r);
		}
	}

	// Column widths or row heights (also assigned from designer resources).
	[Serializable]
	public class GridModelRowColSizeIndexer
	{
		internal Dictionary<int, int> sizes = new Dictionary<int, int>();
		internal int defaultSize;
		internal bool rows;
		[NonSerialized] internal GridModel model;

		internal GridModelRowColSizeIndexer(GridModel m, bool rows, int def) { model = m; this.rows = rows; defaultSize = def; }

		public int this[int index]
		{
			get => sizes.TryGetValue(index, out int s) ? s : defaultSize;
			set { sizes[index] = Math.Max(0, value); model?.Changed(true); }
		}

		// Sum of the sizes from..to (hidden ones count 0).
		public int GetTotal(int from, int to)
		{
			int t = 0;
			for (int i = from; i <= to; i++) if (model == null || !model.IsHidden(rows, i)) t += this[i];
			return t;
		}

		public void ResizeToFit(GridRangeInfo range) => ResizeToFit(range, GridResizeToFitOptions.None);
		public void ResizeToFit(GridRangeInfo range, GridResizeToFitOptions options) => model?.ResizeToFit(this, range, options);
	}

	// Hidden state per row or column.
	[Serializable]
	public class GridModelHideRowColsIndexer
	{
		internal HashSet<int> hidden = new HashSet<int>();
		[NonSerialized] internal GridModel model;
		internal GridModelHideRowColsIndexer(GridModel m) { model = m; }
		public bool this[int index]
		{
			get => hidden.Contains(index);
			set { if (value ? hidden.Add(index) : hidden.Remove(index)) model?.Changed(true); }
		}
	}

	public class GridModel
	{
		internal GridControlBase view;
		internal GridData data = new GridData();
		internal Dictionary<int, GridStyleInfo> rowStyles = new Dictionary<int, GridStyleInfo>(), colStyles = new Dictionary<int, GridStyleInfo>();
		internal readonly Dictionary<string, GridStyleInfo> baseStyles = new Dictionary<string, GridStyleInfo>(StringComparer.OrdinalIgnoreCase);
		internal readonly Dictionary<string, GridCellModelBase> cellModels = new Dictionary<string, GridCellModelBase>(StringComparer.OrdinalIgnoreCase);
		internal GridStyleInfo tableStyle;
		internal GridModelRowColSizeIndexer colWidths, rowHeights;
		internal GridModelHideRowColsIndexer hideRows, hideCols;
		internal int frozenRows, frozenCols, queryDepth;

		public GridModel()
		{
			data.model = this;
			colWidths = new GridModelRowColSizeIndexer(this, false, 65);
			rowHeights = new GridModelRowColSizeIndexer(this, true, Control.DefaultFont.Height + 4);
			hideRows = new GridModelHideRowColsIndexer(this);
			hideCols = new GridModelHideRowColsIndexer(this);
			CoveredRanges = new GridCoveredRangesCollection(this);
			tableStyle = Shared();
			GridStyleInfo header = Shared();
			header.v["CellType"] = "Header";
			header.v["BackColor"] = SystemColors.Control;
			header.v["HAlign"] = GridHorizontalAlignment.Center;
			header.v["VAlign"] = GridVerticalAlignment.Middle;
			baseStyles["Standard"] = tableStyle;
			baseStyles["Header"] = header;
			foreach (string n in new[] { "Column Header", "Row Header" }) { var h = Shared(); h.parents = new List<GridStyleInfo> { header }; baseStyles[n] = h; }
			cellModels["TextBox"] = new GridTextBoxCellModel(this);
			cellModels["ColorEdit"] = new GridColorCellModel(this);
			cellModels["Static"] = cellModels["Control"] = new GridBuiltinCellModel(this, false, false, null);
			cellModels["Header"] = cellModels["ColumnHeaderCell"] = cellModels["RowHeaderCell"] = new GridBuiltinCellModel(this, false, true, (g, m) => new GridHeaderCellRenderer(g, m));
			cellModels["CheckBox"] = new GridCheckBoxCellModel(this);
			cellModels["ComboBox"] = new GridComboBoxCellModel(this);
			cellModels["PushButton"] = new GridBuiltinCellModel(this, false, true, (g, m) => new GridPushButtonCellRenderer(g, m));
			cellModels["MaskEdit"] = new GridBuiltinCellModel(this, true, false, (g, m) => new GridMaskEditCellRenderer(g, m));
		}

		GridStyleInfo Shared() => new GridStyleInfo { model = this, shared = true };

		public GridStyleInfo this[int rowIndex, int colIndex]
		{
			get => GetCell(rowIndex, colIndex);
			set { if (value != null) { var s = GetCell(rowIndex, colIndex); foreach (var kv in value.v) s.S(kv.Key, kv.Value); } }
		}

		public int RowCount { get => data.rowCount; set => SetCount(true, value); }
		public int ColCount { get => data.colCount; set => SetCount(false, value); }
		public GridModelRowColSizeIndexer RowHeights => rowHeights;
		public GridModelRowColSizeIndexer ColWidths => colWidths;
		public GridCoveredRangesCollection CoveredRanges { get; }
		// The current cell, or null when the grid has none.
		public object CurrentCellInfo => view != null && view.CurrentCell.HasCurrentCell ? view.CurrentCell : null;

		internal GridStyleInfo RowStyle(int r) => Styled(rowStyles, r);
		internal GridStyleInfo ColStyle(int c) => Styled(colStyles, c);
		GridStyleInfo Styled(Dictionary<int, GridStyleInfo> d, int i) { if (!d.TryGetValue(i, out var s)) d[i] = s = Shared(); return s; }

		// The composed style of a cell: stored values, then what OnQueryCellInfo adds; changes write back.
		internal GridStyleInfo GetCell(int r, int c)
		{
			var s = new GridStyleInfo { model = this, row = r, col = c };
			if (data.cells.TryGetValue(GridData.Key(r, c), out var st)) foreach (var kv in st.v) s.v[kv.Key] = kv.Value;
			s.parents = Parents(r, c, s);
			if (view != null && queryDepth < 4)
			{
				queryDepth++;
				try { view.RaiseQueryCellInfo(new GridQueryCellInfoEventArgs(r, c, s)); }
				finally { queryDepth--; }
				s.parents = Parents(r, c, s);
			}
			s.bound = true;
			return s;
		}

		List<GridStyleInfo> Parents(int r, int c, GridStyleInfo s)
		{
			var l = new List<GridStyleInfo>(6);
			void AddBase(GridStyleInfo x) { if (x.v.TryGetValue("BaseStyle", out object b) && b is string n && baseStyles.TryGetValue(n, out var bs)) l.Add(bs); }
			AddBase(s);
			if (r == 0 || c == 0) l.Add(baseStyles[r == 0 && c > 0 ? "Column Header" : c == 0 && r > 0 ? "Row Header" : "Header"]);
			if (rowStyles.TryGetValue(r, out var rs)) { l.Add(rs); AddBase(rs); }
			if (colStyles.TryGetValue(c, out var cs)) { l.Add(cs); AddBase(cs); }
			l.Add(tableStyle);
			return l;
		}

		internal void StyleChanged(GridStyleInfo s, string k, object val)
		{
			if (s.bound)
			{
				long key = GridData.Key(s.row, s.col);
				if (!data.cells.TryGetValue(key, out var st)) data.cells[key] = st = new GridStyleInfo();
				if (val == null) st.v.Remove(k); else st.v[k] = val;
				view?.CellChanged(s.row, s.col, k);
			}
			else if (s.shared) Changed(false);
		}

		internal void Changed(bool layout) => view?.ModelChanged(layout);

		internal GridCellModelBase GetCellModel(string name) =>
			name != null && cellModels.TryGetValue(name, out var m) ? m : cellModels["TextBox"];

		internal bool IsHidden(bool rows, int i) => (rows ? hideRows : hideCols)[i] || (i == 0 && view != null && !(rows ? view.Properties.ColHeaders : view.Properties.RowHeaders));

		void SetCount(bool rows, int n)
		{
			n = Math.Max(0, n);
			int old = rows ? data.rowCount : data.colCount;
			if (n < old) Remap(rows, i => i > n ? -1 : i);
			if (rows) data.rowCount = n; else data.colCount = n;
			Changed(true);
		}

		// Moves or deletes (map returns -1) rows or columns in every per-row/column store.
		internal void Remap(bool rows, Func<int, int> map)
		{
			var cells = new Dictionary<long, GridStyleInfo>();
			foreach (var kv in data.cells)
			{
				int r = (int)(kv.Key >> 32), c = (int)(uint)kv.Key;
				int m = map(rows ? r : c);
				if (m >= 0) cells[rows ? GridData.Key(m, c) : GridData.Key(r, m)] = kv.Value;
			}
			data.cells = cells;
			Dictionary<int, T> Re<T>(Dictionary<int, T> d) { var n = new Dictionary<int, T>(); foreach (var kv in d) { int m = map(kv.Key); if (m >= 0) n[m] = kv.Value; } return n; }
			if (rows) rowStyles = Re(rowStyles); else colStyles = Re(colStyles);
			var sz = rows ? rowHeights : colWidths;
			sz.sizes = Re(sz.sizes);
			var hd = rows ? hideRows : hideCols;
			hd.hidden = new HashSet<int>(hd.hidden.Select(map).Where(i => i >= 0));
			CoveredRanges.Remap(rows, map);
			view?.Selections.Clear();
			Changed(true);
		}

		internal void Insert(bool rows, int at, int count)
		{
			if (count <= 0) return;
			Remap(rows, i => i >= at ? i + count : i);
			if (rows) data.rowCount += count; else data.colCount += count;
			Changed(true);
		}

		internal void Remove(bool rows, int from, int to)
		{
			int n = to - from + 1;
			if (n <= 0) return;
			Remap(rows, i => i < from ? i : i <= to ? -1 : i - n);
			if (rows) data.rowCount = Math.Max(0, data.rowCount - n); else data.colCount = Math.Max(0, data.colCount - n);
			Changed(true);
		}

		internal void Move(bool rows, int from, int count, int dest)
		{
			int total = rows ? RowCount : ColCount;
			var order = Enumerable.Range(1, total).ToList();
			var block = order.GetRange(from - 1, Math.Min(count, total - from + 1));
			order.RemoveRange(from - 1, block.Count);
			order.InsertRange(Math.Max(0, Math.Min(dest - 1, order.Count)), block);
			var map = new Dictionary<int, int>();
			for (int i = 0; i < order.Count; i++) map[order[i]] = i + 1;
			Remap(rows, i => map.TryGetValue(i, out int m) ? m : i);
		}

		// Fits column widths or row heights to the text of the cells in range (first 1000 rows).
		internal void ResizeToFit(GridModelRowColSizeIndexer sz, GridRangeInfo range, GridResizeToFitOptions opt)
		{
			if (range == null || range.IsEmpty) return;
			// Whole columns take in their header cell; rows only with IncludeHeaders.
			bool headers = (opt & GridResizeToFitOptions.IncludeHeaders) != 0 || range.kind != GridRangeInfo.Kind.Rows;
			var x = range.Expand(RowCount, ColCount);
			int top = headers ? x.Top : Math.Max(x.Top, 1), left = headers ? x.Left : Math.Max(x.Left, 1);
			int bottom = Math.Min(x.Bottom, RowCount), right = Math.Min(x.Right, ColCount);
			if (!sz.rows && bottom - top > 1000) bottom = top + 1000;
			var best = new Dictionary<int, int>();
			for (int r = top; r <= bottom; r++)
				for (int c = left; c <= right; c++)
				{
					var cr = CoveredRanges.FindRange(r, c);
					if (!cr.IsEmpty && (sz.rows ? cr.Height > 1 : cr.Right > cr.Left) && (opt & GridResizeToFitOptions.ResizeCoveredCells) == 0) continue;
					var s = GetCell(r, c);
					Size need = GetCellModel(s.CellType).Measure(s, sz.rows ? colWidths[c] : 0);
					int i = sz.rows ? r : c, v = sz.rows ? need.Height : need.Width;
					best[i] = Math.Max(best.TryGetValue(i, out int b) ? b : 0, v);
				}
			foreach (var kv in best)
			{
				int v = Math.Max(kv.Value, sz.rows ? 17 : 10);
				if ((opt & GridResizeToFitOptions.NoShrinkSize) != 0) v = Math.Max(v, sz[kv.Key]);
				sz.sizes[kv.Key] = v;
			}
			Changed(true);
		}
	}

	// Rows or Cols of a grid.
	public class GridRowColOperations
	{
		readonly GridModel m;
		readonly bool rows;
		internal GridRowColOperations(GridModel m, bool rows) { this.m = m; this.rows = rows; }
		public GridModelHideRowColsIndexer Hidden => rows ? m.hideRows : m.hideCols;
		// Number of rows/columns after the header that do not scroll.
		public int FrozenCount
		{
			get => rows ? m.frozenRows : m.frozenCols;
			set { if (rows) m.frozenRows = Math.Max(0, value); else m.frozenCols = Math.Max(0, value); m.Changed(true); }
		}
		public void FreezeRange(int from, int to) => FrozenCount = to;
		public void InsertRange(int index, int count) => m.Insert(rows, index, count);
		public void RemoveRange(int from, int to) => m.Remove(rows, from, to);
		public void MoveRange(int from, int count, int dest) => m.Move(rows, from, count, dest);
	}

	public class GridCoveredRangesCollection
	{
		readonly GridModel m;
		internal List<GridRangeInfo> list = new List<GridRangeInfo>();
		internal GridCoveredRangesCollection(GridModel m) { this.m = m; }
		// A range that overlaps a covered range already there is not added.
		public void Add(GridRangeInfo range) { if (range != null && !range.IsEmpty && !list.Exists(r => r.Top <= range.Bottom && range.Top <= r.Bottom && r.Left <= range.Right && range.Left <= r.Right)) { list.Add(range); m.Changed(false); } }
		public void Remove(GridRangeInfo range) { if (list.Remove(range)) m.Changed(false); }
		public void SetCoveredRange(GridRangeInfo range, bool set) { if (set) Add(range); else Remove(range); }
		// The covered range holding the cell, or an empty range.
		public GridRangeInfo FindRange(int row, int col)
		{
			foreach (var r in list) if (row >= r.Top && row <= r.Bottom && col >= r.Left && col <= r.Right) return r;
			return GridRangeInfo.Empty;
		}
		internal void Remap(bool rows, Func<int, int> map)
		{
			var n = new List<GridRangeInfo>();
			foreach (var r in list)
			{
				int t = rows ? r.Top : r.Left, e = rows ? r.Bottom : r.Right, a = map(t), b = map(e);
				// Rows or columns removed at its edges shrink the range.
				for (int i = t; a < 0 && i < e; ) a = map(++i);
				for (int i = e; b < 0 && i > t; ) b = map(--i);
				if (a < 0 || b < 0) continue;
				n.Add(rows ? r.With(a, r.Left, b, r.Right) : r.With(r.Top, a, r.Bottom, b));
			}
			list = n;
		}
	}

	// RowStyles / ColStyles: the shared style of a row or column.
	public class GridStyleInfoIndexer
	{
		readonly GridModel m;
		readonly bool rows;
		internal GridStyleInfoIndexer(GridModel m, bool rows) { this.m = m; this.rows = rows; }
		public GridStyleInfo this[int index] => rows ? m.RowStyle(index) : m.ColStyle(index);
	}

	public class GridPropertiesInfo
	{
		readonly GridControlBase g;
		bool rowHeaders = true, colHeaders = true;
		Color back = SystemColors.AppWorkspace;
		internal GridPropertiesInfo(GridControlBase g) { this.g = g; }
		// Shows column 0.
		public bool RowHeaders { get => rowHeaders; set { rowHeaders = value; g.ModelChanged(true); } }
		// Shows row 0.
		public bool ColHeaders { get => colHeaders; set { colHeaders = value; g.ModelChanged(true); } }
		// Colour of the area right of and below the cells.
		public Color BackgroundColor { get => back; set { back = value; g.Invalidate(); } }
	}

	public class GridCellModelCollection
	{
		readonly GridModel m;
		internal GridCellModelCollection(GridModel m) { this.m = m; }
		public void Add(string name, GridCellModelBase model) { m.cellModels[name] = model; model.Registered(name); }
	}

	public class GridSelections
	{
		readonly GridControlBase g;
		internal readonly List<GridRangeInfo> list = new List<GridRangeInfo>();
		internal GridSelections(GridControlBase g) { this.g = g; }
		public void Clear() { if (list.Count > 0) { list.Clear(); g.Invalidate(); } }
		public void Add(GridRangeInfo range) { if (range != null && !range.IsEmpty) { list.Add(range); g.Invalidate(); } }
		public void SelectRange(GridRangeInfo range, bool select)
		{
			if (select) Add(range); else if (list.Remove(range)) g.Invalidate();
		}
		internal bool Contains(int r, int c) => list.Any(x => x.Contains(r, c, g.RowCount, g.ColCount));

		public bool GetSelectedRanges(out GridRangeInfoList ranges, bool considerCurrentCell)
		{
			ranges = new GridRangeInfoList();
			foreach (var r in list) ranges.Add(r.Expand(g.RowCount, g.ColCount));
			if (ranges.Count == 0 && considerCurrentCell && g.CurrentCell.HasCurrentCell) ranges.Add(g.CurrentCell.RangeInfo);
			return ranges.Count > 0;
		}

		// The rows touched by the selection (or the current cell's row), one range per block.
		public GridRangeInfoList GetSelectedRows(bool entireRowsOnly, bool considerCurrentCell)
		{
			var res = new GridRangeInfoList();
			foreach (var r in list)
				if (!entireRowsOnly || r.kind == GridRangeInfo.Kind.Rows || r.kind == GridRangeInfo.Kind.Table)
				{
					var x = r.Expand(g.RowCount, g.ColCount);
					res.Add(GridRangeInfo.Rows(x.Top, x.Bottom));
				}
			if (res.Count == 0 && considerCurrentCell && g.CurrentCell.HasCurrentCell) res.Add(GridRangeInfo.Row(g.CurrentCell.RowIndex));
			return res;
		}
	}

	// Copy and paste of cell text through the clipboard (tab separated).
	public class GridCutPaste
	{
		readonly GridControlBase g;
		internal GridCutPaste(GridControlBase g) { this.g = g; }
		public ClipboardCopyFlags ClipboardFlags { get; set; } = ClipboardCopyFlags.Selection | ClipboardCopyFlags.Content;

		public void Copy()
		{
			var cc = g.CurrentCell;
			if (g.Selections.list.Count == 0 && cc.HasCurrentCell && cc.Renderer != null && cc.Renderer.Copy()) return;
			g.Selections.GetSelectedRanges(out var ranges, true);
			if (ranges.Count == 0) return;
			var sb = new StringBuilder();
			foreach (GridRangeInfo r in ranges)
			{
				bool ch = (ClipboardFlags & ClipboardCopyFlags.ColHeaders) != 0, rh = (ClipboardFlags & ClipboardCopyFlags.RowHeaders) != 0;
				int top = ch ? 0 : Math.Max(r.Top, 0), left = rh ? 0 : Math.Max(r.Left, 0);
				for (int row = top; row <= r.Bottom; row++)
				{
					if (row > 0 && row < r.Top) continue;
					if (g.Model.IsHidden(true, row)) continue;
					var cols = new List<string>();
					for (int col = left; col <= r.Right; col++)
						if ((col == 0 || col >= r.Left) && !g.Model.IsHidden(false, col)) cols.Add(g[row, col].Text);
					sb.Append(string.Join("\t", cols)).Append("\r\n");
				}
			}
			try { Clipboard.SetDataObject(sb.ToString(), true); } catch (Exception) { }
		}

		public void Paste()
		{
			var e = new GridCutPasteEventArgs();
			g.RaiseClipboardPaste(e);
			if (e.Handled) return;
			var cc = g.CurrentCell;
			if (!cc.HasCurrentCell || (cc.Renderer != null && cc.Renderer.Paste())) return;
			string text;
			try { text = Clipboard.GetDataObject()?.GetData(DataFormats.Text) as string; } catch (Exception) { return; }
			if (text == null) return;
			var lines = text.Replace("\r", "").Split('\n');
			g.BeginUpdate();
			for (int i = 0; i < lines.Length && cc.RowIndex + i <= g.RowCount; i++)
			{
				if (i == lines.Length - 1 && lines[i].Length == 0) break;
				var parts = lines[i].Split('\t');
				for (int j = 0; j < parts.Length && cc.ColIndex + j <= g.ColCount; j++)
				{
					var s = g[cc.RowIndex + i, cc.ColIndex + j];
					if (!s.ReadOnly && s.Enabled && s.CellModel.CanEdit) s.Text = parts[j];
				}
			}
			g.EndUpdate(true);
		}
	}
}
