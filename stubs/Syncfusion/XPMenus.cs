// Stand-in for the Syncfusion Windows Forms library: XP menus and toolbars, mapped onto MenuStrip /
// ToolStrip items. Our own code on plain System.Windows.Forms, written from the callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Syncfusion.Runtime.Serialization;

namespace Syncfusion.Windows.Forms.Tools.XPMenus
{
	[Flags] public enum BarStyle { None = 0, DrawDragBorder = 2, IsMainMenu = 4, Visible = 16 }
	public enum ParentBarItemStyle { Default, DropDown }

	// A command. Each place it is shown in gets its own ToolStripItem, kept in step with it.
	public class BarItem : Component
	{
		internal readonly List<ToolStripItem> views = new List<ToolStripItem>();
		string text = "", tooltip;
		bool isChecked, enabled = true, visible = true;
		int imageIndex = -1;
		ImageList imageList;
		Shortcut shortcut = Shortcut.None;

		public BarItem() { }
		public BarItem(string text) { this.text = text ?? ""; }
		public BarItem(string text, EventHandler clickHandler) : this(text) { if (clickHandler != null) Click += clickHandler; }

		public event EventHandler Click;

		public string Text { get => text; set { text = value ?? ""; Update(); } }
		public bool Checked { get => isChecked; set { isChecked = value; Update(); } }
		public string ID { get; set; } = "";
		public int CategoryIndex { get; set; }
		public int ImageIndex { get => imageIndex; set { imageIndex = value; Update(); } }
		public ImageList ImageList { get => imageList; set { imageList = value; Update(); } }
		public string Tooltip { get => tooltip; set { tooltip = value; Update(); } }
		public bool Enabled { get => enabled; set { enabled = value; Update(); } }
		public Shortcut Shortcut { get => shortcut; set { shortcut = value; Update(); } }
		public bool Visible { get => visible; set { visible = value; Update(); } }
		public object Tag { get; set; }

		internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

		Image Image => imageList != null && imageIndex >= 0 && imageIndex < imageList.Images.Count ? imageList.Images[imageIndex] : null;

		internal virtual ToolStripItem CreateView(bool menu)
		{
			ToolStripItem v = menu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
			v.Click += (s, e) => PerformClick();
			return Register(v);
		}
		internal ToolStripItem Register(ToolStripItem v)
		{
			v.Tag = this;
			views.Add(v);
			Apply(v);
			return v;
		}

		void Update() { foreach (var v in views.ToArray()) Apply(v); }

		internal virtual void Apply(ToolStripItem v)
		{
			v.Text = text;
			v.Enabled = enabled;
			v.Available = visible;
			v.ToolTipText = tooltip;
			var img = Image;
			v.Image = img;
			bool inMenu = v is ToolStripMenuItem;
			if (!inMenu) v.DisplayStyle = img != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
			if (v is ToolStripMenuItem mi)
			{
				mi.Checked = isChecked;
				try { mi.ShortcutKeys = shortcut == Shortcut.None ? Keys.None : (Keys)(int)shortcut; } catch (Exception) { }
			}
			else if (v is ToolStripButton b) b.Checked = isChecked;
		}

		// Forgets the views inside a strip's items (before they are rebuilt).
		internal static void Unregister(ToolStripItemCollection items)
		{
			foreach (ToolStripItem i in items)
			{
				(i.Tag as BarItem)?.views.Remove(i);
				if (i is ToolStripDropDownItem d) Unregister(d.DropDownItems);
			}
		}
	}

	// A submenu (in a menu) or drop-down button (in a toolbar).
	public class ParentBarItem : BarItem
	{
		public ParentBarItem() { Items = new BarItemCollection(Rebuild); SeparatorIndices = new SeparatorIndexCollection(Rebuild); }
		public ParentBarItem(string text) : this() { Text = text; }

		public BarItemCollection Items { get; }
		public SeparatorIndexCollection SeparatorIndices { get; }
		public ParentBarItemStyle ParentStyle { get; set; }
		public event EventHandler Popup;
		public event CancelEventHandler BeforePopup;

		internal override ToolStripItem CreateView(bool menu)
		{
			ToolStripDropDownItem v = menu ? new ToolStripMenuItem()
				: ParentStyle == ParentBarItemStyle.DropDown ? new ToolStripSplitButton() : (ToolStripDropDownItem)new ToolStripDropDownButton();
			if (v is ToolStripSplitButton sb) sb.ButtonClick += (s, e) => PerformClick();
			// Its menu copy (the toolbar's overflow) runs the command as the split button's button part does.
			else if (menu && ParentStyle == ParentBarItemStyle.DropDown) v.Click += (s, e) => { PerformClick(); (v.Owner as ToolStripDropDown)?.Close(); };
			v.DropDownOpening += (s, e) => { BeforePopup?.Invoke(this, new CancelEventArgs()); Popup?.Invoke(this, EventArgs.Empty); };
			// Mono shifts a submenu that would pass the screen's right edge back over its own menu: it opens left of it.
			v.DropDown.Opened += (s, e) => { if (v.Owner is ToolStripDropDown o && v.DropDown.Left < o.Left + o.Width / 2) v.DropDown.Left = o.Left - v.DropDown.Width; };
			// A click outside closes only the open submenu under Mono: the menus above it stayed open
			// and kept the keyboard, so typing went nowhere. They close with it (a click in the menu above is not outside).
			v.DropDown.Closed += (s, e) => { if (e.CloseReason == ToolStripDropDownCloseReason.AppClicked && v.Owner is ToolStripDropDown o && !o.Bounds.Contains(Control.MousePosition)) o.Close(e.CloseReason); };
			// Choosing a command in the submenu closes the menu above as well (the toolbar's overflow stayed open).
			v.DropDown.ItemClicked += (s, e) => { if (v.Owner is ToolStripDropDown o && !(e.ClickedItem is ToolStripDropDownItem d && d.HasDropDownItems)) o.Close(ToolStripDropDownCloseReason.ItemClicked); };
			Register(v);
			Fill(v.DropDownItems);
			return v;
		}

		internal void Fill(ToolStripItemCollection into)
		{
			Unregister(into);
			into.Clear();
			for (int i = 0; i < Items.Count; i++)
			{
				if (i > 0 && SeparatorIndices.Contains(i)) into.Add(new ToolStripSeparator());
				into.Add(Items[i].CreateView(true));
			}
		}

		void Rebuild()
		{
			foreach (var v in views.ToArray()) if (v is ToolStripDropDownItem d) Fill(d.DropDownItems);
		}
	}

	public class BarItemCollection : IEnumerable
	{
		readonly List<BarItem> list = new List<BarItem>();
		readonly Action changed;
		internal BarItemCollection(Action changed) { this.changed = changed; }
		public int Count => list.Count;
		public BarItem this[int index] => list[index];
		public void Add(BarItem item) { list.Add(item); changed?.Invoke(); }
		public void AddRange(BarItem[] items) { list.AddRange(items); changed?.Invoke(); }
		public void Insert(int index, BarItem item) { list.Insert(Math.Min(Math.Max(0, index), list.Count), item); changed?.Invoke(); }
		public void Remove(BarItem item) { if (list.Remove(item)) changed?.Invoke(); }
		public bool Contains(BarItem item) => list.Contains(item);
		public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
	}

	// Item indices before which a separator is drawn.
	public class SeparatorIndexCollection
	{
		readonly SortedSet<int> set = new SortedSet<int>();
		readonly Action changed;
		internal SeparatorIndexCollection(Action changed) { this.changed = changed; }
		public void Add(int index) { if (set.Add(index)) changed(); }
		public void AddRange(int[] indices) { foreach (int i in indices) set.Add(i); changed(); }
		internal bool Contains(int index) => set.Contains(index);
	}

	// A menu bar (BarStyle.IsMainMenu, shown as the form's MenuStrip) or a toolbar (ToolStrip).
	public class Bar
	{
		MainFrameBarManager manager;
		BarStyle style = BarStyle.DrawDragBorder | BarStyle.Visible;
		internal ToolStrip strip;

		public Bar(MainFrameBarManager manager, string barName) { BarName = barName; Items = new BarItemCollection(Rebuild); Manager = manager; }

		public string BarName { get; set; }
		public BarItemCollection Items { get; }
		public MainFrameBarManager Manager { get => manager; set { manager = value; if (value != null && !value.Bars.Contains(this)) value.Bars.Add(this); } }
		public BarStyle BarStyle
		{
			get => style;
			set { bool wasMain = IsMainMenu; style = value; if (wasMain != IsMainMenu && strip != null) { manager?.Detach(this); strip = null; manager?.Attach(this); } }
		}
		internal bool IsMainMenu => (style & BarStyle.IsMainMenu) != 0;

		internal ToolStrip Strip
		{
			get
			{
				if (strip == null)
				{
					strip = IsMainMenu ? new MenuStrip() : new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
					strip.Name = BarName;
					strip.Dock = DockStyle.Top;
					if (!IsMainMenu) Overflow();
					Rebuild();
				}
				return strip;
			}
		}

		// The overflow button lists the items that do not fit as menu items (drop-downs as submenus).
		void Overflow()
		{
			var more = new ToolStripDropDownMenu();
			strip.OverflowButton.DropDown = more;
			strip.OverflowButton.DropDownOpening += (s, e) =>
			{
				BarItem.Unregister(more.Items);
				more.Items.Clear();
				foreach (ToolStripItem v in strip.Items) if (v.Placement == ToolStripItemPlacement.Overflow && v.Tag is BarItem b) more.Items.Add(b.CreateView(true));
				more.PerformLayout();
			};
		}

		internal void Rebuild()
		{
			if (strip == null) return;
			BarItem.Unregister(strip.Items);
			strip.Items.Clear();
			foreach (BarItem b in Items) strip.Items.Add(b.CreateView(IsMainMenu));
		}
	}

	public class BarCollection : IEnumerable
	{
		readonly MainFrameBarManager m;
		internal readonly List<Bar> list = new List<Bar>();
		internal BarCollection(MainFrameBarManager m) { this.m = m; }
		public void Add(Bar bar) { if (bar == null || list.Contains(bar)) return; list.Add(bar); m.Attach(bar); if (bar.Manager != m) bar.Manager = m; }
		public bool Contains(Bar bar) => list.Contains(bar);
		public int Count => list.Count;
		public IEnumerator GetEnumerator() => list.GetEnumerator();
	}

	// Puts the bars on the form (menu on top, toolbars below it) and keeps every item of the form.
	public class MainFrameBarManager : Component, ISupportInitialize
	{
		Form form;
		public MainFrameBarManager(IContainer container, Form form)
		{
			container?.Add(this);
			Bars = new BarCollection(this);
			Items = new BarItemCollection(null);
			this.form = form;
		}

		public BarItemCollection Items { get; }
		public StringCollection Categories { get; } = new StringCollection();
		public BarCollection Bars { get; }
		public MemoryStream BarPositionInfo { get; set; }
		public string CurrentBaseFormType { get; set; }
		public ImageList ImageList { get; set; }
		public ImageList LargeImageList { get; set; }
		public bool ResetCustomization { get; set; }
		public Form Form
		{
			get => form;
			set { if (form == value) return; foreach (var b in Bars.list) Detach(b); form = value; foreach (var b in Bars.list) Attach(b); }
		}

		internal void Attach(Bar bar)
		{
			if (form == null) return;
			var s = bar.Strip;
			// Behind the bars already there: a bar added later docks below them.
			if (s.Parent != form) { form.Controls.Add(s); form.Controls.SetChildIndex(s, 0); }
			if (bar.IsMainMenu) form.MainMenuStrip = (MenuStrip)s;
			Tools.DockOrder.Arrange(form);
		}
		internal void Detach(Bar bar)
		{
			if (bar.strip?.Parent != null) bar.strip.Parent.Controls.Remove(bar.strip);
		}

		void ISupportInitialize.BeginInit() { }
		// Items are set up after their bar was built, so the bars are built again.
		void ISupportInitialize.EndInit() { foreach (var b in Bars.list) b.Rebuild(); if (form != null) Tools.DockOrder.Arrange(form); }

		// Stores which toolbars are shown.
		public void SaveBarState(AppStateSerializer serializer)
		{
			var h = new Hashtable();
			foreach (var b in Bars.list) if (b.strip != null && b.BarName != null) h[b.BarName] = b.strip.Visible;
			serializer.SerializeObject("MainFrameBarManager.BarState", h, true);
		}
		public void LoadBarState(AppStateSerializer serializer)
		{
			if (!(serializer.DeserializeObject("MainFrameBarManager.BarState") is Hashtable h)) return;
			foreach (var b in Bars.list) if (b.BarName != null && h[b.BarName] is bool v && !b.IsMainMenu) b.Strip.Visible = v;
		}
	}
}
