// Stand-in for the Syncfusion Windows Forms library: cell models and renderers (text, mask, static,
// header, check box, combo box, push button, drop-down grid, hosted control) and the in-place editor.
// Our own code on plain System.Windows.Forms, written from the callers in this repository.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using PopupCloseType = Syncfusion.Windows.Forms.PopupCloseType;

namespace Syncfusion.Windows.Forms.Grid
{
	// A cell type: registered in a grid under a name and set as GridStyleInfo.CellType.
	public class GridCellModelBase
	{
		internal GridModel gridModel;
		protected GridCellModelBase(GridModel grid) { gridModel = grid; }
		protected GridCellModelBase(SerializationInfo info, StreamingContext context) { }

		// Creates the renderer that draws and edits cells of this type in one grid.
		public virtual GridCellRendererBase CreateRenderer(GridControlBase control) => new GridCellRendererBase(control, this);

		internal virtual bool CanEdit => false;
		internal virtual void Registered(string name) { }
		internal virtual int Extra(GridStyleInfo s) => s.ImageList != null && s.ImageIndex >= 0 ? 18 : 0;
		internal virtual string MeasureText(GridStyleInfo s) => s.Text;

		// The size that shows the whole cell (for ResizeToFit).
		internal Size Measure(GridStyleInfo s, int width)
		{
			var f = s.Font.GdiFont;
			string t = MeasureText(s);
			if (string.IsNullOrEmpty(t)) t = " ";
			Size sz = s.WrapText && width > 0
				? TextRenderer.MeasureText(t, f, new Size(Math.Max(1, width - 6), int.MaxValue), TextFormatFlags.WordBreak)
				: TextRenderer.MeasureText(t, f);
			return new Size(sz.Width + 8 + Extra(s), sz.Height + 4);
		}
	}

	public class GridTextBoxCellModel : GridCellModelBase
	{
		static string name = "TextBox";
		public GridTextBoxCellModel(GridModel grid) : base(grid) { }
		protected GridTextBoxCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
		// The cell type name for this model: the name a derived model was last registered under
		// (CellModels.Add), else "TextBox". A static cannot tell which derived class it is read through.
		public static string StaticName => name;
		internal override void Registered(string n) { if (GetType() != typeof(GridTextBoxCellModel)) name = n; }
		internal override bool CanEdit => true;
		public override GridCellRendererBase CreateRenderer(GridControlBase control) => new GridTextBoxCellRenderer(control, this);
	}

	public class GridCheckBoxCellModel : GridCellModelBase
	{
		static string name = "CheckBox";
		public GridCheckBoxCellModel(GridModel grid) : base(grid) { }
		protected GridCheckBoxCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
		// See GridTextBoxCellModel.StaticName.
		public static string StaticName => name;
		internal override void Registered(string n) { if (GetType() != typeof(GridCheckBoxCellModel)) name = n; }
		internal override int Extra(GridStyleInfo s) => 18;
		internal override string MeasureText(GridStyleInfo s) => s.Description;
		public override GridCellRendererBase CreateRenderer(GridControlBase control) => new GridCheckBoxCellRenderer(control, this);
	}

	public class GridComboBoxCellModel : GridCellModelBase
	{
		static string name = "ComboBox";
		public GridComboBoxCellModel(GridModel grid) : base(grid) { }
		protected GridComboBoxCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
		// See GridTextBoxCellModel.StaticName.
		public static string StaticName => name;
		internal override void Registered(string n) { if (GetType() != typeof(GridComboBoxCellModel)) name = n; }
		internal override bool CanEdit => true;
		internal override int Extra(GridStyleInfo s) => 18;
		public override GridCellRendererBase CreateRenderer(GridControlBase control) => new GridComboBoxCellRenderer(control, this);
	}

	// "ColorEdit" cells: a combo box whose list holds the named colours, and only those.
	internal sealed class GridColorCellModel : GridComboBoxCellModel
	{
		internal GridColorCellModel(GridModel grid) : base(grid) { }
	}

	public class GridDropDownGridCellModel : GridCellModelBase
	{
		public GridDropDownGridCellModel(GridModel grid) : base(grid) { }
		protected GridDropDownGridCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
		internal override bool CanEdit => true;
		internal override int Extra(GridStyleInfo s) => 18;
		public override GridCellRendererBase CreateRenderer(GridControlBase control) => new GridDropDownGridCellRenderer(control, this);
	}

	// The other built-in types: Static, Header, PushButton, MaskEdit and Control (the grid's paint
	// places GridStyleInfo.Control inside "Control" cells).
	internal sealed class GridBuiltinCellModel : GridCellModelBase
	{
		readonly Func<GridControlBase, GridCellModelBase, GridCellRendererBase> make;
		readonly bool edit, button;
		internal GridBuiltinCellModel(GridModel grid, bool edit, bool button, Func<GridControlBase, GridCellModelBase, GridCellRendererBase> make) : base(grid) { this.edit = edit; this.button = button; this.make = make; }
		internal override bool CanEdit => edit;
		internal override int Extra(GridStyleInfo s) => base.Extra(s) + (button ? 12 : 0);
		internal override string MeasureText(GridStyleInfo s) => button && s.Description.Length > 0 ? s.Description : s.Text;
		public override GridCellRendererBase CreateRenderer(GridControlBase control) => make?.Invoke(control, this) ?? base.CreateRenderer(control);
	}

	// Draws cells of one model in one grid and, for the current cell, handles keys, mouse and editing.
	public class GridCellRendererBase
	{
		readonly GridControlBase grid;
		readonly GridCellModelBase model;
		internal int row = -1, col = -1;

		public GridCellRendererBase(GridControlBase grid, GridCellModelBase cellModel) { this.grid = grid; model = cellModel; }

		protected GridControlBase Grid => grid;
		protected GridCellModelBase Model => model;
		protected GridCurrentCell CurrentCell => grid.CurrentCell;
		internal GridStyleInfo Style => grid.Model[row, col];
		internal virtual bool CanEdit => model.CanEdit;

		// The text of the current cell as the editor holds it.
		public virtual string ControlText
		{
			get => row >= 0 ? Style.Text : "";
			set { if (row < 0) return; Style.Text = value; grid.RaiseCurrentCellChanged(); }
		}
		public bool HasControlText => row >= 0;

		internal void Initialize(int r, int c) { row = r; col = c; OnInitialize(r, c); }
		internal void Deactivate(int r, int c) { OnDeactived(r, c); row = col = -1; }
		protected virtual void OnInitialize(int rowIndex, int colIndex) { }
		// Called when the current cell leaves this cell.
		protected virtual void OnDeactived(int rowIndex, int colIndex) { }

		internal void RaiseKeyDown(KeyEventArgs e) => OnKeyDown(e);
		// True while OnKeyPress runs: cell writes of the key's handler do not reset the edit box.
		internal bool keying;
		internal void RaiseKeyPress(KeyPressEventArgs e) { keying = true; try { OnKeyPress(e); } finally { keying = false; } }
		protected virtual void OnKeyDown(KeyEventArgs e) { }
		protected virtual void OnKeyPress(KeyPressEventArgs e) { }

		public virtual bool Copy()
		{
			if (row < 0) return false;
			try { Clipboard.SetDataObject(ControlText ?? "", true); } catch (Exception) { return false; }
			return true;
		}
		// Returns false to let the grid paste the clipboard text into the cells.
		public virtual bool Paste() => false;
		public virtual bool CanCut() => CanEdit;

		// editing hooks (text renderers override)
		internal virtual void ShowEditor(bool focus, bool selectAll) { }
		internal virtual bool Commit() => false;
		internal virtual void Revert() { }
		internal virtual bool HideEditor() => false;
		internal virtual void Reposition() { }
		internal virtual void SyncFromCell() { }
		internal virtual bool MouseDown(MouseEventArgs e, Rectangle cell) => false;
		internal virtual void MouseUp(MouseEventArgs e, int r, int c) { }

		internal virtual void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo s)
		{
			FillBack(g, r, s);
			DrawText(g, DrawImage(g, r, s), s.Text, s);
		}

		internal void FillBack(Graphics g, Rectangle r, GridStyleInfo s)
		{
			Color c = s.BackColor.IsEmpty ? grid.BackColor : s.BackColor;
			using (var b = new SolidBrush(c)) g.FillRectangle(b, r);
			if (s.CellAppearance != GridCellAppearance.Flat)
				ControlPaint.DrawBorder3D(g, r, s.CellAppearance == GridCellAppearance.Raised ? Border3DStyle.RaisedInner : Border3DStyle.SunkenOuter);
		}

		internal static Rectangle DrawImage(Graphics g, Rectangle r, GridStyleInfo s)
		{
			var il = s.ImageList;
			int i = s.ImageIndex;
			if (il == null || i < 0 || i >= il.Images.Count) return r;
			var img = il.Images[i];
			g.DrawImage(img, r.X + 2, r.Y + (r.Height - img.Height) / 2, img.Width, img.Height);
			return new Rectangle(r.X + img.Width + 3, r.Y, Math.Max(0, r.Width - img.Width - 3), r.Height);
		}

		internal static void DrawText(Graphics g, Rectangle r, string text, GridStyleInfo s, Color fore = default(Color))
		{
			if (string.IsNullOrEmpty(text)) return;
			using (var sf = new StringFormat())
			{
				var ha = s.HorizontalAlignment;
				sf.Alignment = ha == GridHorizontalAlignment.Center ? StringAlignment.Center : ha == GridHorizontalAlignment.Right ? StringAlignment.Far : StringAlignment.Near;
				var va = s.VerticalAlignment;
				sf.LineAlignment = va == GridVerticalAlignment.Middle ? StringAlignment.Center : va == GridVerticalAlignment.Bottom ? StringAlignment.Far : StringAlignment.Near;
				if (!s.WrapText) sf.FormatFlags |= StringFormatFlags.NoWrap;
				sf.Trimming = StringTrimming.None;
				if (fore.IsEmpty) fore = s.TextColor.IsEmpty ? SystemColors.WindowText : s.TextColor;
				using (var b = new SolidBrush(fore))
					g.DrawString(text, s.Font.GdiFont, b, new RectangleF(r.X + 2, r.Y + 1, Math.Max(0, r.Width - 4), Math.Max(0, r.Height - 2)), sf);
			}
		}

		internal bool Editable(GridStyleInfo s) => !grid.ReadOnly && !s.ReadOnly && s.Enabled;
	}

	// Text cells: an edit box over the cell while editing; also the base of drop-down cells.
	public class GridTextBoxCellRenderer : GridCellRendererBase
	{
		GridMaskedEditBox tb;
		bool sync;
		internal bool dirty;

		public GridTextBoxCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		// The edit box of the current cell (kept in step with the cell while not editing).
		public TextBox TextBox { get { if (tb == null) MakeBox(); return tb; } }

		void MakeBox()
		{
			tb = new GridMaskedEditBox { grid = Grid, Visible = false, BorderStyle = BorderStyle.None };
			Grid.Controls.Add(tb);
			tb.KeyDown += (s, e) => EditKeyDown(e);
			tb.KeyPress += (s, e) => EditKeyPress(e);
			tb.TextChanged += (s, e) => { if (!sync) { dirty = true; Grid.RaiseCurrentCellChanged(); } };
			tb.GotFocus += (s, e) => Grid.RaiseControlGotFocus(tb);
		}

		internal virtual int ButtonWidth => 0;
		internal virtual bool DropOpen => false;
		internal virtual void ShowDropDown() { }
		internal virtual string MaskFor(GridStyleInfo s) => null;

		internal void SetText(string t)
		{
			sync = true;
			try { if (TextBox.Text != (t ?? "")) TextBox.Text = t ?? ""; }
			finally { sync = false; }
		}

		protected override void OnInitialize(int rowIndex, int colIndex)
		{
			SetText(Grid.Model[rowIndex, colIndex].Text);
			TextBox.SelectionStart = 0;
			dirty = false;
			base.OnInitialize(rowIndex, colIndex);
		}
		internal override void SyncFromCell() { if (row >= 0 && TextBox.Text != Style.Text) { SetText(Style.Text); dirty = false; } }

		public override string ControlText
		{
			get => row >= 0 ? TextBox.Text : base.ControlText;
			set
			{
				if (row < 0) return;
				TextBox.Text = value ?? "";
				if (!CurrentCell.IsEditing) { Style.Text = TextBox.Text; dirty = false; }
			}
		}

		// Raises CurrentCellValidateString; false when a handler cancels.
		protected bool ValidateString(string text)
		{
			var e = new GridCurrentCellValidateStringEventArgs(text);
			Grid.RaiseValidateString(e);
			return !e.Cancel;
		}

		internal override void ShowEditor(bool focus, bool selectAll)
		{
			var s = Style;
			var t = TextBox;
			if (!dirty) SetText(s.Text);
			tb.Mask = MaskFor(s);
			tb.Font = s.Font.GdiFont;
			tb.BackColor = s.BackColor.IsEmpty ? Grid.BackColor : s.BackColor;
			tb.ForeColor = s.TextColor.IsEmpty ? SystemColors.WindowText : s.TextColor;
			var ha = s.HorizontalAlignment;
			tb.TextAlign = ha == GridHorizontalAlignment.Center ? HorizontalAlignment.Center : ha == GridHorizontalAlignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
			tb.MaxLength = s.MaxLength > 0 ? s.MaxLength : tb.HasMask ? tb.Mask.Length : 32767;
			tb.Visible = true;
			Reposition();
			if (focus) t.Focus();
			if (selectAll) t.SelectAll();
			else if (!dirty) t.SelectionStart = 0;
		}

		internal override void Reposition()
		{
			if (tb == null || row < 0 || !CurrentCell.IsEditing) return;
			var r = Grid.GetCellRectangle(row, col);
			var d = Grid.DataRect;
			if (r.IsEmpty || !d.IntersectsWith(r)) { tb.Location = new Point(-1000, -1000); return; }
			r.Width -= ButtonWidth;
			int h = Math.Min(tb.PreferredHeight, r.Height - 2);
			tb.Bounds = new Rectangle(r.X + 2, r.Y + Math.Max(1, (r.Height - h) / 2), Math.Max(4, r.Width - 4), Math.Max(4, h));
		}

		internal override bool Commit()
		{
			if (!dirty || row < 0) return false;
			string text = TextBox.Text;
			dirty = false;
			if (!ValidateString(text) || !WithinMaximum(text)) { SetText(Style.Text); return false; }
			var s = Style;
			if (s.Text != text) s.Text = text;
			return true;
		}
		bool WithinMaximum(string text)
		{
			double max = Style.ValidateValue.Maximum;
			if (double.IsNaN(max) || text.Trim().Length == 0) return true;
			string m = Style.MaskEdit.Mask ?? "";
			bool hex = m.IndexOf('H') >= 0 || m.IndexOf('X') >= 0;
			string t = text.Replace(" ", "");
			return hex ? !ulong.TryParse(t, NumberStyles.HexNumber, null, out ulong u) || u <= max
					   : !double.TryParse(t, out double d) || d <= max;
		}
		// Text that Escape puts back is a change of the current cell, as typed text is.
		internal override void Revert() { if (row >= 0) TextBox.Text = Style.Text ?? ""; dirty = false; }
		internal override bool HideEditor()
		{
			if (tb == null) return false;
			bool had = tb.Focused;
			tb.Visible = false;
			// The next edit starts as the first one does, typing from the first character.
			tb.SelectionStart = 0;
			return had;
		}

		void EditKeyDown(KeyEventArgs e)
		{
			OnKeyDown(e);
			if (!e.Handled)
				switch (e.KeyCode)
				{
					case Keys.Escape: CurrentCell.CancelEdit(); e.Handled = true; break;
					case Keys.Enter: case Keys.Tab: case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown:
						CurrentCell.EndEdit(); Grid.Navigate(e.KeyData); e.Handled = true; break;
				}
			if (e.Handled) e.SuppressKeyPress = true;
		}

		void EditKeyPress(KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r' || e.KeyChar == '\t' || e.KeyChar == (char)27) { e.Handled = true; return; }
			Grid.RaiseKeyPress(e);
			if (!e.Handled) OnKeyPress(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled || row < 0) return;
			if (ButtonWidth > 0 && (e.KeyCode == Keys.F4 || e.Alt && e.KeyCode == Keys.Down)) { ShowDropDown(); e.Handled = true; }
			else if (e.KeyCode == Keys.Delete && !CurrentCell.IsEditing && CanEdit && Editable(Style))
			{
				Style.Text = "";
				SetText("");
				Grid.RaiseCurrentCellChanged();
				e.Handled = true;
			}
		}

		// A typed character starts editing; unless already handled it replaces the text.
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (row < 0 || char.IsControl(e.KeyChar)) return;
			if (!CurrentCell.IsEditing)
			{
				bool handled = e.Handled;
				if (handled && !dirty) return;
				if (!CurrentCell.BeginEditByKey()) { e.Handled = true; return; }
				if (!handled)
				{
					e.Handled = true;
					tb.SelectAll();
					if (tb.HasMask) tb.TypeMasked(e); else tb.SelectedText = e.KeyChar.ToString();
				}
				return;
			}
			if (!e.Handled && tb.HasMask) tb.TypeMasked(e);
		}

		internal override void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo s)
		{
			FillBack(g, r, s);
			int bw = ButtonWidth;
			var tr = new Rectangle(r.X, r.Y, r.Width - bw, r.Height);
			DrawText(g, DrawImage(g, tr, s), s.Text, s);
			if (bw > 0 && r.Width > bw + 4)
				ControlPaint.DrawComboButton(g, new Rectangle(r.Right - bw - 1, r.Y + 1, bw, Math.Min(r.Height - 2, 20)), Editable(s) ? ButtonState.Normal : ButtonState.Inactive);
		}

		internal override bool MouseDown(MouseEventArgs e, Rectangle cell)
		{
			if (ButtonWidth == 0 || !Editable(Style)) return false;
			if (e.X < cell.Right - ButtonWidth - 2 && CanEdit) return false;
			ShowDropDown();
			return true;
		}
	}

	// "MaskEdit" cells: the edit box keeps input to GridStyleInfo.MaskEdit.Mask.
	public class GridMaskEditCellRenderer : GridTextBoxCellRenderer
	{
		public GridMaskEditCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }
		internal override string MaskFor(GridStyleInfo s) => s.MaskEdit.Mask;
	}

	// The in-place edit box. With a mask, X/H take hex digits, 9/0 digits, # digits or sign, A/a
	// letters or digits, L/? letters, C/&amp; anything; other mask characters are literals.
	public class GridMaskedEditBox : TextBox
	{
		internal GridControlBase grid;
		internal string Mask;
		internal bool HasMask => !string.IsNullOrEmpty(Mask);

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Enter: case Keys.Tab: case Keys.Escape: case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown: return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override bool ProcessKeyMessage(ref Message m)
		{
			if (grid != null)
			{
				var e = new GridCurrentCellControlKeyMessageEventArgs(m, this);
				grid.RaiseControlKeyMessage(e);
				if (e.Handled) return e.Result;
			}
			return base.ProcessKeyMessage(ref m);
		}

		static bool Slot(char m) => "XH90#AaL?C&".IndexOf(m) >= 0;
		static bool Accept(char m, ref char c)
		{
			switch (m)
			{
				case 'X': case 'H': c = char.ToUpperInvariant(c); return Uri.IsHexDigit(c);
				case '9': case '0': return char.IsDigit(c);
				case '#': return char.IsDigit(c) || c == ' ' || c == '+' || c == '-';
				case 'A': case 'a': return char.IsLetterOrDigit(c);
				case 'L': case '?': return char.IsLetter(c);
				default: return true;
			}
		}

		// Types one character at the caret (overwriting), skipping literal mask characters.
		internal void TypeMasked(KeyPressEventArgs e)
		{
			e.Handled = true;
			string t = Text;
			int p = SelectionStart;
			if (SelectionLength > 0) t = t.Remove(p, SelectionLength);
			while (p < Mask.Length && !Slot(Mask[p])) { if (p >= t.Length) t += Mask[p]; p++; }
			if (p >= Mask.Length) return;
			char c = e.KeyChar;
			if (!Accept(Mask[p], ref c)) return;
			t = p < t.Length ? t.Substring(0, p) + c + t.Substring(p + 1) : t + c;
			p++;
			while (p < Mask.Length && !Slot(Mask[p])) { if (p >= t.Length) t += Mask[p]; p++; }
			Text = t;
			SelectionStart = Math.Min(p, t.Length);
		}
	}

	public class GridCheckBoxCellRenderer : GridCellRendererBase
	{
		public GridCheckBoxCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		static CheckState State(GridStyleInfo s)
		{
			var o = s.CheckBoxOptions;
			object v = s.CellValue;
			if (v is bool b) return b ? CheckState.Checked : CheckState.Unchecked;
			string t = s.Text;
			if (string.Equals(t, o.CheckedValue, StringComparison.OrdinalIgnoreCase)) return CheckState.Checked;
			if (s.TriState && t.Length > 0 && string.Equals(t, o.IndeterminateValue, StringComparison.OrdinalIgnoreCase)) return CheckState.Indeterminate;
			return CheckState.Unchecked;
		}


		internal static Rectangle GlyphRect(Rectangle r, GridStyleInfo s)
		{
			int x = s.HorizontalAlignment == GridHorizontalAlignment.Center && s.Description.Length == 0 ? r.X + (r.Width - 13) / 2
				  : s.HorizontalAlignment == GridHorizontalAlignment.Right && s.Description.Length == 0 ? r.Right - 16 : r.X + 3;
			return new Rectangle(x, r.Y + (r.Height - 13) / 2, 13, 13);
		}

		internal override void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo s)
		{
			FillBack(g, r, s);
			var box = GlyphRect(r, s);
			var st = State(s);
			ButtonState bs = st == CheckState.Checked ? ButtonState.Checked : ButtonState.Normal;
			if (s.CheckBoxOptions.FlatLook) bs |= ButtonState.Flat;
			if (!s.Enabled || st == CheckState.Indeterminate) bs |= ButtonState.Inactive;
			ControlPaint.DrawCheckBox(g, box, bs);
			string d = s.Description;
			if (d.Length > 0)
			{
				var ds = new GridStyleInfo { parents = new System.Collections.Generic.List<GridStyleInfo> { s } };
				ds.v["HAlign"] = GridHorizontalAlignment.Left;
				if (!s.v.ContainsKey("VAlign")) ds.v["VAlign"] = GridVerticalAlignment.Middle;
				DrawText(g, new Rectangle(box.Right + 2, r.Y, Math.Max(0, r.Right - box.Right - 2), r.Height), d, ds);
			}
		}

		internal override bool MouseDown(MouseEventArgs e, Rectangle cell)
		{
			if (!Rectangle.Inflate(GlyphRect(cell, Style), 3, 3).Contains(e.Location)) return false;
			Toggle();
			return true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled && e.KeyCode == Keys.Space) { Toggle(); e.Handled = true; }
		}

		void Toggle()
		{
			if (row < 0 || !Editable(Style)) return;
			OnClickedCheckBox();
			Grid.RaiseCurrentCellChanged();
			Grid.Invalidate();
		}

		// Sets the current cell to the next check value (unchecked, checked, then indeterminate when TriState).
		protected virtual void OnClickedCheckBox()
		{
			var s = Style;
			var o = s.CheckBoxOptions;
			var st = State(s);
			s.Text = st == CheckState.Unchecked ? o.CheckedValue
				   : st == CheckState.Checked && s.TriState ? o.IndeterminateValue : o.UncheckedValue;
		}
	}

	// Combo box cells: a list drops below the cell; ExclusiveChoiceList cells only take list values.
	public class GridComboBoxCellRenderer : GridTextBoxCellRenderer
	{
		readonly ListBox list = new ListBox { BorderStyle = BorderStyle.FixedSingle, IntegralHeight = false };
		readonly GridDropDownContainer container = new GridDropDownContainer();
		bool listSync;

		public GridComboBoxCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
		{
			list.MouseUp += (s, e) => { if (list.IndexFromPoint(e.Location) >= 0) container.Close(PopupCloseType.Done); };
			list.KeyDown += (s, e) =>
			{
				if (e.KeyCode == Keys.Enter) container.Close(PopupCloseType.Done);
				else if (e.KeyCode == Keys.Escape) container.Close(PopupCloseType.Canceled);
			};
			list.SelectedIndexChanged += (s, e) => { if (!listSync && !container.IsOpen && row >= 0 && list.SelectedItem != null) Apply(list.SelectedItem.ToString()); };
		}

		// The list of choices shown in the drop-down.
		public ListBox ListBoxPart => list;

		internal override int ButtonWidth => 16;
		internal override bool DropOpen => container.IsOpen;
		bool Exclusive(GridStyleInfo s) => s.ExclusiveChoiceList || s.DropDownStyle == GridDropDownStyle.Exclusive || Model is GridColorCellModel;
		internal override bool CanEdit => row < 0 || !Exclusive(Style);
		static readonly string[] colors = Enum.GetValues(typeof(KnownColor)).Cast<KnownColor>().Where(k => !Color.FromKnownColor(k).IsSystemColor).Select(k => k.ToString()).ToArray();

		IEnumerable Choices(GridStyleInfo s)
		{
			if (Model is GridColorCellModel) return colors;
			var sc = s.G<StringCollection>("ChoiceList", null);
			if (sc != null && sc.Count > 0) return sc;
			return s.DataSource as IEnumerable ?? new string[0];
		}

		void Fill()
		{
			listSync = true;
			try
			{
				var s = Style;
				list.Items.Clear();
				foreach (object o in Choices(s)) list.Items.Add(Convert.ToString(o));
				list.SelectedIndex = list.Items.IndexOf(s.Text);
			}
			finally { listSync = false; }
		}

		protected override void OnInitialize(int rowIndex, int colIndex)
		{
			base.OnInitialize(rowIndex, colIndex);
			Fill();
		}

		void Apply(string t)
		{
			if (row < 0) return;
			var s = Style;
			if (s.Text != t) s.Text = t;
			// After the cell write: a virtual grid's cell may still read the old value and the write
			// syncs the edit box from it; the picked value stays the renderer's ControlText.
			SetText(t);
			dirty = false;
			Grid.RaiseCurrentCellChanged();
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (row >= 0 && !e.Handled && !char.IsControl(e.KeyChar) && Exclusive(Style) && Editable(Style))
			{
				Fill();
				int n = list.Items.Count, start = list.SelectedIndex;
				for (int k = 1; k <= n; k++)
				{
					string item = (string)list.Items[(start + k + n) % n];
					if (item.Length > 0 && char.ToUpperInvariant(item[0]) == char.ToUpperInvariant(e.KeyChar)) { Apply(item); break; }
				}
				e.Handled = true;
				return;
			}
			base.OnKeyPress(e);
		}

		internal override void ShowDropDown()
		{
			if (row < 0 || container.IsOpen) return;
			var ce = new CancelEventArgs();
			DropDownContainerShowingDropDown(this, ce);
			if (ce.Cancel) return;
			Fill();
			var rc = Grid.GetCellRectangle(row, col);
			if (rc.IsEmpty) return;
			int h = Math.Min(Math.Max(1, list.Items.Count), 10) * list.ItemHeight + 4;
			var se = new GridCurrentCellShowingDropDownEventArgs(new Size(Math.Max(rc.Width, 60), h));
			Grid.RaiseShowingDropDown(se);
			if (se.Cancel) return;
			container.Show(Grid, list, rc, se.Size, OnCloseDropDown);
			// Again at the popup's height: a list that last dropped shorter would open scrolled.
			Fill();
		}

		// Called before the list drops; set e.Cancel to keep it closed.
		public virtual void DropDownContainerShowingDropDown(object sender, CancelEventArgs e) { }

		// Takes the picked entry (when Done) and raises CurrentCellCloseDropDown.
		protected virtual void OnCloseDropDown(Syncfusion.Windows.Forms.PopupCloseType reason)
		{
			if (reason == PopupCloseType.Done && list.SelectedItem != null) Apply(list.SelectedItem.ToString());
			Grid.RaiseCloseDropDown(reason);
			if (Grid.CanFocus) Grid.Focus();
		}

	}

	// A cell whose drop-down shows a control made by CreateInnerControl (by default a grid).
	public class GridDropDownGridCellRenderer : GridTextBoxCellRenderer
	{
		GridDropDownContainer container;
		bool initialized;

		public GridDropDownGridCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		// When true the cell text cannot be typed, only the drop-down is used.
		protected bool DisableTextBox { get; set; }
		protected GridCellComboBoxButton DropDownButton { get; set; }
		protected GridDropDownContainer DropDownContainer => container ?? (container = new GridDropDownContainer());
		internal override int ButtonWidth => 16;
		internal override bool DropOpen => container != null && container.IsOpen;
		internal override bool CanEdit => !DisableTextBox;

		protected virtual void InitializeDropDownContainer() { _ = DropDownContainer; }
		protected virtual Control CreateInnerControl(out GridControlBase grid)
		{
			grid = new GridControlBaseImp();
			return grid;
		}

		internal override void ShowDropDown()
		{
			if (row < 0 || DropOpen) return;
			if (!initialized) { InitializeDropDownContainer(); initialized = true; }
			var inner = CreateInnerControl(out _);
			var rc = Grid.GetCellRectangle(row, col);
			if (inner == null || rc.IsEmpty) return;
			var se = new GridCurrentCellShowingDropDownEventArgs(new Size(Math.Max(rc.Width, 200), 150));
			Grid.RaiseShowingDropDown(se);
			if (se.Cancel) return;
			DropDownContainer.Show(Grid, inner, rc, se.Size, r => { Grid.RaiseCloseDropDown(r); if (Grid.CanFocus) Grid.Focus(); });
		}
	}

	// The drop-down button of a drop-down cell.
	public class GridCellComboBoxButton
	{
		public GridCellComboBoxButton(GridCellRendererBase renderer) { Renderer = renderer; }
		internal GridCellRendererBase Renderer { get; }
	}

	// The popup window of drop-down cells (a borderless form below the cell).
	public class GridDropDownContainer : IMessageFilter
	{
		Form popup;
		Action<PopupCloseType> closed;

		// A mouse press outside the popup closes it (window managers may not deactivate it).
		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			if (m.Msg != 0x201 && m.Msg != 0x204 && m.Msg != 0xA1 && m.Msg != 0xA4) return false;
			for (var c = Control.FromHandle(m.HWnd); c != null; c = c.Parent) if (c == popup) return false;
			Close(PopupCloseType.Deactivated);
			return false;
		}

		// When true, dialog keys (Enter, Tab) go to the inner control.
		public bool IgnoreDialogKey { get; set; }
		internal bool IsOpen => closed != null;

		internal void Show(Control owner, Control inner, Rectangle cell, Size size, Action<PopupCloseType> onClosed)
		{
			if (IsOpen) return;
			if (popup == null || popup.IsDisposed)
			{
				popup = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, KeyPreview = true };
				popup.Deactivate += (s, e) => Close(PopupCloseType.Deactivated);
				popup.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) { Close(PopupCloseType.Canceled); e.Handled = true; } };
			}
			if (inner.Parent != popup) { inner.Parent?.Controls.Remove(inner); inner.Dock = DockStyle.Fill; popup.Controls.Add(inner); }
			closed = onClosed;
			popup.Bounds = new Rectangle(owner.PointToScreen(new Point(cell.Left, cell.Bottom)), size);
			var form = owner.FindForm();
			if (form != null) popup.Show(form); else popup.Show();
			popup.Activate();
			inner.Focus();
			Application.AddMessageFilter(this);
		}

		internal void Close(PopupCloseType r)
		{
			var cb = closed;
			if (cb == null) return;
			closed = null;
			Application.RemoveMessageFilter(this);
			popup.Hide();
			cb(r);
		}
	}

	internal class GridHeaderCellRenderer : GridCellRendererBase
	{
		public GridHeaderCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		internal override void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo s)
		{
			Color back = s.BackColor.IsEmpty ? SystemColors.Control : s.BackColor;
			using (var b = new SolidBrush(back)) g.FillRectangle(b, r);
			g.DrawLine(SystemPens.ControlLightLight, r.Left, r.Top, r.Right - 1, r.Top);
			g.DrawLine(SystemPens.ControlLightLight, r.Left, r.Top, r.Left, r.Bottom - 1);
			g.DrawLine(SystemPens.ControlDark, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
			g.DrawLine(SystemPens.ControlDark, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
			var tr = r;
			if (s.Tag is ListSortDirection dir && string.Equals(s.CellType, "ColumnHeaderCell", StringComparison.OrdinalIgnoreCase) && r.Width > 16)
			{
				int x = r.Right - 12, y = r.Y + r.Height / 2;
				var pts = dir == ListSortDirection.Ascending
					? new[] { new Point(x, y + 3), new Point(x + 8, y + 3), new Point(x + 4, y - 3) }
					: new[] { new Point(x, y - 3), new Point(x + 8, y - 3), new Point(x + 4, y + 3) };
				g.FillPolygon(SystemBrushes.ControlDarkDark, pts);
				tr.Width -= 14;
			}
			string text = s.Text;
			if (text.Length == 0 && !s.v.ContainsKey("CellValue") && (row == 0) != (col == 0)) text = row == 0 ? ColName(col) : row.ToString();
			DrawText(g, DrawImage(g, tr, s), text, s);
		}

		// Numbered headers: A..Z, AA.. for columns (shown when the header has no text).
		static string ColName(int c) { string n = ""; for (; c > 0; c = (c - 1) / 26) n = (char)('A' + (c - 1) % 26) + n; return n; }
	}

	internal class GridPushButtonCellRenderer : GridCellRendererBase
	{
		int downRow = -1, downCol = -1;
		public GridPushButtonCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

		internal override void Draw(Graphics g, Rectangle r, int row, int col, GridStyleInfo s)
		{
			FillBack(g, r, s);
			var br = Rectangle.Inflate(r, -1, -1);
			bool down = row == downRow && col == downCol;
			ControlPaint.DrawButton(g, br, down ? ButtonState.Pushed : s.Enabled ? ButtonState.Normal : ButtonState.Inactive);
			var ts = new GridStyleInfo { parents = new System.Collections.Generic.List<GridStyleInfo> { s } };
			ts.v["HAlign"] = GridHorizontalAlignment.Center;
			ts.v["VAlign"] = GridVerticalAlignment.Middle;
			DrawText(g, br, s.Description.Length > 0 ? s.Description : s.Text, ts, s.Enabled ? Color.Empty : SystemColors.GrayText);
		}

		internal override bool MouseDown(MouseEventArgs e, Rectangle cell)
		{
			if (row < 0 || !Style.Enabled) return false;
			downRow = row; downCol = col;
			Grid.Invalidate();
			return true;
		}

		internal override void MouseUp(MouseEventArgs e, int r, int c)
		{
			bool hit = r == downRow && c == downCol;
			downRow = downCol = -1;
			Grid.Invalidate();
			if (hit) Grid.RaiseButtonClicked(r, c);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled && e.KeyCode == Keys.Space && row >= 0 && Style.Enabled) { Grid.RaiseButtonClicked(row, col); e.Handled = true; }
		}
	}
}
