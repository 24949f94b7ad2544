// Stand-in for the Syncfusion Windows Forms library: layout managers (grid bag and flow layout) that
// arrange the children of ContainerControl on its Layout event. Our own code on plain
// System.Windows.Forms, written from the callers in this repository.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
	public enum AnchorTypes { Center, North, East, South, West }
	public enum FillType { None, Horizontal, Vertical, Both }
	public enum FlowAlignment { Left, Center, Right }

	public class Insets
	{
		public Insets(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Left, Top, Right, Bottom;
	}

	public class GridBagConstraints
	{
		public GridBagConstraints(int cellX, int cellY, int cellSpanX, int cellSpanY, double weightX, double weightY,
			AnchorTypes anchor, FillType fill, Insets insets, int ipadX, int ipadY, bool isPercentage)
		{
			CellX = cellX; CellY = cellY; CellSpanX = Math.Max(1, cellSpanX); CellSpanY = Math.Max(1, cellSpanY);
			WeightX = weightX; WeightY = weightY; Anchor = anchor; Fill = fill; Insets = insets ?? new Insets(0, 0, 0, 0); IPadX = ipadX; IPadY = ipadY;
		}
		internal int CellX, CellY, CellSpanX, CellSpanY, IPadX, IPadY;
		internal double WeightX;
		public double WeightY { get; set; }
		internal AnchorTypes Anchor;
		internal FillType Fill;
		internal Insets Insets;
		internal GridBagConstraints Clone() => (GridBagConstraints)MemberwiseClone();
	}

	// Base of the layout managers: per-control sizes and re-layout on the container's Layout event.
	public abstract class LayoutManagerBase : Component, ISupportInitialize
	{
		Control container;
		internal readonly Dictionary<Control, Size> preferred = new Dictionary<Control, Size>(), minimum = new Dictionary<Control, Size>();
		internal bool suspended;

		public Control ContainerControl
		{
			get => container;
			set
			{
				if (container != null) container.Layout -= OnLayout;
				container = value;
				if (container != null) { container.Layout += OnLayout; container.PerformLayout(); }
			}
		}
		public void SetPreferredSize(Control c, Size s) { preferred[c] = s; Relayout(); }
		public void SetMinimumSize(Control c, Size s) { minimum[c] = s; Relayout(); }
		internal Size Preferred(Control c) => preferred.TryGetValue(c, out var s) ? s : c.Size;
		internal void Relayout() { if (!suspended) container?.PerformLayout(); }
		// Lays out in the visible client size: a scrolling container's display area keeps the width of
		// its widest layout, so children placed against its right edge would never move back.
		void OnLayout(object sender, LayoutEventArgs e) { if (!suspended && container != null) DoLayout(new Rectangle(container.DisplayRectangle.Location, container.ClientSize)); }
		internal abstract void DoLayout(Rectangle area);
		void ISupportInitialize.BeginInit() => suspended = true;
		void ISupportInitialize.EndInit() { suspended = false; Relayout(); }
	}

	// Cells in rows and columns; spare space goes to rows/columns by weight.
	public class GridBagLayout : LayoutManagerBase
	{
		readonly Dictionary<Control, GridBagConstraints> cons = new Dictionary<Control, GridBagConstraints>();
		public GridBagLayout(IContainer container) { container?.Add(this); }
		public void SetConstraints(Control c, GridBagConstraints gbc) { cons[c] = gbc.Clone(); Relayout(); }
		public GridBagConstraints GetConstraints(Control c) => cons.TryGetValue(c, out var g) ? g.Clone() : null;

		internal override void DoLayout(Rectangle area)
		{
			var items = cons.Where(kv => kv.Key.Parent == ContainerControl && kv.Key.Visible).ToList();
			if (items.Count == 0) return;
			int[] Sizes(bool x, int total)
			{
				int n = items.Max(kv => x ? kv.Value.CellX + kv.Value.CellSpanX : kv.Value.CellY + kv.Value.CellSpanY);
				var size = new int[n];
				var weight = new double[n];
				foreach (var kv in items)
				{
					var g = kv.Value;
					int i = x ? g.CellX : g.CellY, span = x ? g.CellSpanX : g.CellSpanY;
					int want = (x ? Preferred(kv.Key).Width + g.IPadX + g.Insets.Left + g.Insets.Right : Preferred(kv.Key).Height + g.IPadY + g.Insets.Top + g.Insets.Bottom) / span;
					for (int k = i; k < i + span; k++) { size[k] = Math.Max(size[k], want); weight[k] = Math.Max(weight[k], (x ? g.WeightX : g.WeightY) / span); }
				}
				int spare = total - size.Sum();
				double wsum = weight.Sum();
				if (spare > 0 && wsum > 0) for (int k = 0; k < n; k++) size[k] += (int)(spare * weight[k] / wsum);
				return size;
			}
			int[] cols = Sizes(true, area.Width), rows = Sizes(false, area.Height);
			foreach (var kv in items)
			{
				var g = kv.Value;
				var cell = new Rectangle(area.X + cols.Take(g.CellX).Sum(), area.Y + rows.Take(g.CellY).Sum(), cols.Skip(g.CellX).Take(g.CellSpanX).Sum(), rows.Skip(g.CellY).Take(g.CellSpanY).Sum());
				cell = new Rectangle(cell.X + g.Insets.Left, cell.Y + g.Insets.Top, Math.Max(0, cell.Width - g.Insets.Left - g.Insets.Right), Math.Max(0, cell.Height - g.Insets.Top - g.Insets.Bottom));
				var p = Preferred(kv.Key);
				minimum.TryGetValue(kv.Key, out var min);
				int w = g.Fill == FillType.Both || g.Fill == FillType.Horizontal ? cell.Width : Math.Min(cell.Width, Math.Max(p.Width, min.Width));
				int h = g.Fill == FillType.Both || g.Fill == FillType.Vertical ? cell.Height : Math.Min(cell.Height, Math.Max(p.Height, min.Height));
				int x = cell.X + (g.Anchor == AnchorTypes.West ? 0 : g.Anchor == AnchorTypes.East ? cell.Width - w : (cell.Width - w) / 2);
				int y = cell.Y + (g.Anchor == AnchorTypes.North ? 0 : g.Anchor == AnchorTypes.South ? cell.Height - h : (cell.Height - h) / 2);
				kv.Key.SetBounds(x, y, w, h);
			}
		}
	}

	// Places the visible children in rows, left to right, aligned within each row.
	public class FlowLayout : LayoutManagerBase
	{
		public FlowLayout(IContainer container) { container?.Add(this); }
		public FlowAlignment Alignment { get; set; } = FlowAlignment.Center;
		public bool AutoHeight { get; set; }
		public bool ReverseRows { get; set; }
		internal const int Gap = 5;

		internal override void DoLayout(Rectangle area)
		{
			var ctrls = ContainerControl.Controls.Cast<Control>().Where(c => c.Visible).ToList();
			var rows = new List<List<Control>> { new List<Control>() };
			int x = 0;
			foreach (var c in ctrls)
			{
				int w = Preferred(c).Width;
				if (rows[rows.Count - 1].Count > 0 && x + w > area.Width) { rows.Add(new List<Control>()); x = 0; }
				rows[rows.Count - 1].Add(c);
				x += w + Gap;
			}
			int total = rows.Sum(r => r.Count == 0 ? 0 : r.Max(c => Preferred(c).Height)) + Gap * (rows.Count - 1);
			int y = ReverseRows ? area.Bottom - total : area.Y;
			foreach (var row in ReverseRows ? Enumerable.Reverse(rows) : rows)
			{
				if (row.Count == 0) continue;
				int width = row.Sum(c => Preferred(c).Width) + Gap * (row.Count - 1), h = row.Max(c => Preferred(c).Height);
				x = Alignment == FlowAlignment.Right ? area.Right - width : Alignment == FlowAlignment.Center ? area.X + (area.Width - width) / 2 : area.X;
				foreach (var c in row) { var p = Preferred(c); c.SetBounds(x, y + (h - p.Height) / 2, p.Width, p.Height); x += p.Width + Gap; }
				y += h + Gap;
			}
			if (AutoHeight && total > 0 && ContainerControl.Height != total + (ContainerControl.Height - area.Height)) ContainerControl.Height = total + (ContainerControl.Height - area.Height);
		}
	}
}
