using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

// HDT Feature Controller: control used for all column headers, handling all auto behaviors and calls.

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// This control is used to control all headers, read write calls, actions, permissions.  To coordinate everything we pass this class on initialization from each form to even register controls.
	/// </summary>
	public class HDTFeatureController : System.Windows.Forms.UserControl
	{
		private const int ControlSeparation = 4;
				
		/// <summary>
		/// private component pointers to control objects which we reference often instead of using the handle to the control.
		/// </summary>
		private System.Windows.Forms.ComboBox cbNode;
		private System.Windows.Forms.ComboBox cbCore;
		private System.Windows.Forms.Button buRead;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button buWrite;
		private System.Windows.Forms.Button buWriteAll;
		private int[] cores;

		string nodePrefix = "Node";
		string corePrefix = "Core";
		string allNodeString = "All Nodes";
		string allCoreString = "All Cores";

		bool showAllNodeAllCoreOption;
		bool m_readEnabled = true;
		private Syncfusion.Windows.Forms.Tools.FlowLayout flowLayout1;

		int m_selectedCore;
		int m_selectedNode;

		public HDTFeatureController()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			showAllNodeAllCoreOption = true;
			m_selectedCore = -1;
			m_selectedNode = -1;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cbNode = new System.Windows.Forms.ComboBox();
			this.cbCore = new System.Windows.Forms.ComboBox();
			this.buRead = new System.Windows.Forms.Button();
			this.buWrite = new System.Windows.Forms.Button();
			this.buWriteAll = new System.Windows.Forms.Button();
			this.flowLayout1 = new Syncfusion.Windows.Forms.Tools.FlowLayout(this.components);
			((System.ComponentModel.ISupportInitialize)(this.flowLayout1)).BeginInit();
			this.SuspendLayout();
			// 
			// cbNode
			// 
			this.cbNode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbNode.Location = new System.Drawing.Point(54, 1);
			this.cbNode.Name = "cbNode";
			this.flowLayout1.SetPreferredSize(this.cbNode, new System.Drawing.Size(80, 21));
			this.cbNode.Size = new System.Drawing.Size(80, 21);
			this.cbNode.TabIndex = 0;
			this.cbNode.SelectedIndexChanged += new System.EventHandler(this.cbNode_SelectedIndexChanged);
			this.cbNode.Visible = false;
			// 
			// cbCore
			// 
			this.cbCore.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCore.Location = new System.Drawing.Point(139, 1);
			this.cbCore.Name = "cbCore";
			this.flowLayout1.SetPreferredSize(this.cbCore, new System.Drawing.Size(80, 21));
			this.cbCore.Size = new System.Drawing.Size(80, 21);
			this.cbCore.TabIndex = 1;
			this.cbCore.SelectedIndexChanged += new System.EventHandler(this.cbCore_SelectedIndexChanged);
			this.cbCore.Visible = false;
			// 
			// buRead
			// 
			this.buRead.Location = new System.Drawing.Point(224, 0);
			this.buRead.Name = "buRead";
			this.buRead.Size = new System.Drawing.Size(59, 24);
			this.buRead.TabIndex = 2;
			this.buRead.Text = "&Refresh";
			this.buRead.Click += new System.EventHandler(this.buRead_Click);
			// 
			// buWrite
			// 
			this.buWrite.Location = new System.Drawing.Point(288, 0);
			this.buWrite.Name = "buWrite";
			this.buWrite.Size = new System.Drawing.Size(64, 24);
			this.buWrite.TabIndex = 3;
			this.buWrite.Text = "&Wr Chgs";
			this.buWrite.Click += new System.EventHandler(this.buWrite_Click);
			// 
			// buWriteAll
			// 
			this.buWriteAll.Location = new System.Drawing.Point(357, 0);
			this.buWriteAll.Name = "buWriteAll";
			this.buWriteAll.Size = new System.Drawing.Size(59, 24);
			this.buWriteAll.TabIndex = 4;
			this.buWriteAll.Text = "Wr &All";
			this.buWriteAll.Click += new System.EventHandler(this.buWriteAll_Click);
			// 
			// flowLayout1
			// 
			this.flowLayout1.Alignment = Syncfusion.Windows.Forms.Tools.FlowAlignment.Right;
			this.flowLayout1.AutoHeight = true;
			this.flowLayout1.ContainerControl = this;
			this.flowLayout1.ReverseRows = true;
			// 
			// HDTFeatureController
			// 
			this.Controls.Add(this.cbNode);
			this.Controls.Add(this.cbCore);
			this.Controls.Add(this.buRead);
			this.Controls.Add(this.buWrite);
			this.Controls.Add(this.buWriteAll);
			this.Name = "HDTFeatureController";
			this.Size = new System.Drawing.Size(416, 24);
			((System.ComponentModel.ISupportInitialize)(this.flowLayout1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Lays out right to left from the control's right edge, because the flow layout is
		/// right-aligned. Each control sits just left of the one before it, with a
		/// ControlSeparation gap. A hidden Write All button still gets a location, but it takes no
		/// width and no gap.
		/// </summary>
		private void ResizeAllControls()
		{
			int x_pos = this.Size.Width;

			if(buWriteAll.Visible)
				x_pos -= buWriteAll.Width;

			buWriteAll.Location = new Point(x_pos, 0);
			
			
			if(buWriteAll.Visible) x_pos -= ControlSeparation;

			x_pos -= buWrite.Width;
			buWrite.Location = new Point(x_pos, 0);

			x_pos -= buRead.Width + ControlSeparation;
			buRead.Location = new Point(x_pos, 0);

			x_pos -= ControlSeparation;

			// The core box is stepped back by the node box's width, not its own. So a wider core
			// box can overlap the controls to its right.
			if(cbCore.Visible)
				x_pos -= cbNode.Width;

			cbCore.Location = new Point(x_pos, 0);

			// The node and core boxes sit 2 pixels apart, not ControlSeparation. The gap applies
			// only when the core box is shown.
			if(cbCore.Visible) x_pos -= 2;

			x_pos -= cbNode.Width;
			cbNode.Location = new Point(x_pos, 0);
		}

		#region Control Action Callbacks
		/// <summary>
		/// The button is disabled and the wait cursor shown only while handlers run synchronously
		/// inside ReadClickAction. If a handler throws, neither is restored.
		/// </summary>
		private void buRead_Click(object sender, System.EventArgs e)
		{
			this.buRead.Enabled = false;
			this.Cursor = Cursors.WaitCursor;
			ReadClickAction();
			this.Cursor = Cursors.Default;
			this.buRead.Enabled = true;
		}

        public void ReadClickAction()
        {
            // Signal Read Clicked
            HDTFeatureControllerArgs args = new HDTFeatureControllerArgs();
            // Read passes the raw combo indices, so an "All" entry arrives as its own index. Write
            // and Write All pass the last single node/core selection instead.
            args.currentNode = this.cbNode.SelectedIndex;
            args.currentCore = this.cbCore.SelectedIndex;

            this.buRead.Focus();

            // Control is actually handling the button click
            if (ReadClick != null)
                ReadClick(this, args);
        }

        private void buWrite_Click(object sender, System.EventArgs e)
		{
			WriteClickAction();
		}

		/// <summary>
		/// Process Write Change
		/// </summary>
		public void WriteClickAction()
		{
			// Signal Write Clicked
			HDTFeatureControllerArgs args = new HDTFeatureControllerArgs();
			args.currentNode = m_selectedNode;
			args.currentCore = m_selectedCore;

			buWrite.Focus();

			// Any entry text containing "All" counts as the aggregate choice. This includes the
			// default "All Nodes" and any prefix-derived string. A plain node or core name
			// containing "All" would be treated the same way.
			if(cbNode.Text.IndexOf("All") >= 0)
			{
				// The aggregate write fires only if a single node/core was chosen before.
				// Otherwise, or with no subscriber, the method falls through and raises nothing.
				if(AllNodesWriteClick != null && m_selectedNode >= 0 && m_selectedCore >= 0)
				{
					AllNodesWriteClick(this, args);
					return;
				}
			}
			else if(cbCore.Text.IndexOf("All") >= 0)
			{
				if(AllCoresWriteClick != null && m_selectedNode >= 0 && m_selectedCore >= 0)
				{
					AllCoresWriteClick(this, args);
					return;
				}
			}
			else
			{
				// Control is actually handling the button click
				if(WriteClick != null)
				    WriteClick(this, args);

				return;
			}
		}

		private void buWriteAll_Click(object sender, System.EventArgs e)
		{
			WriteAllClickAction();
		}

		/// <summary>
		/// Process Write All Change
		/// </summary>
		public void WriteAllClickAction()
		{
			// Signal Write Clicked
			HDTFeatureControllerArgs args = new HDTFeatureControllerArgs();
			args.currentNode = m_selectedNode;
			args.currentCore = m_selectedCore;

			buWriteAll.Focus();

			// Same routing as WriteClickAction: all nodes first, then all cores, else the
			// single-target event.
			if(cbNode.Text.IndexOf("All") >= 0)
			{
				if(AllNodesWriteAllClick != null && m_selectedNode >= 0 && m_selectedCore >= 0)
				{
					AllNodesWriteAllClick(this, args);
					return;
				}
			}
			else if(cbCore.Text.IndexOf("All") >= 0)
			{
				if(AllCoresWriteAllClick != null && m_selectedNode >= 0 && m_selectedCore >= 0)
				{
					AllCoresWriteAllClick(this, args);
					return;
				}
			}
			else
			{
				// Control is actually handling the button click
				if(WriteAllClick != null)
				    WriteAllClick(this, args);

				return;
			}
		}
		#endregion

		#region Property Get / SET
		public bool NodesVisible
		{
			get
			{
				return cbNode.Visible;
			}
			// The setter ignores value and always hides the combo box.
			set
			{
				this.cbNode.Visible = false;
				ResizeAllControls();
			}
		}

		public bool CoresVisible
		{
			get
			{
				return cbCore.Visible;
			}
			// The setter ignores value and always hides the combo box.
			set
			{
				this.cbCore.Visible = false;
				ResizeAllControls();
			}
		}

		public bool WriteAllVisible
		{
			get
			{
				return buWriteAll.Visible;
			}
			set
			{
				buWriteAll.Visible = value;
				ResizeAllControls();
			}
		}

		public bool WriteChgVisible
		{
			get
			{
				return buWrite.Visible;
			}
			set
			{
				buWrite.Visible = value;
				ResizeAllControls();
			}
		}

		public bool ButtonsVisible
		{
			get
			{
				if(!buWriteAll.Visible) return false;
				if(!buRead.Visible) return false;
				if(!buWrite.Visible) return false;

				return true;
			}
			set
			{
				buWriteAll.Visible = value;
				buRead.Visible = value;
				buWrite.Visible = value;
				ResizeAllControls();
			}
		}

		public bool NodeCoreEnabled
		{
			get
			{
				if(!cbCore.Enabled || !cbNode.Enabled) return false;
				return true;
			}
			set
			{
				this.cbNode.Enabled = value;
				this.cbCore.Enabled = value;
			}
		}

		public bool ButtonsEnabled
		{
			get
			{
				if(!buWriteAll.Enabled) return false;
				if(!buRead.Enabled) return false;
				if(!buWrite.Enabled) return false;

				return true;
			}
			set
			{
				buWriteAll.Enabled = value;
				buRead.Enabled = value;
				buWrite.Enabled = value;
				// m_readEnabled remembers the wanted Refresh state. Choosing an "All" entry
				// disables Refresh, and picking a single core re-enables it only when this flag is
				// true.
				m_readEnabled = value;
			}
		}

		public bool RefreshEnabled
		{
			get
			{
				return buRead.Enabled;
			}
			set
			{
				buRead.Enabled = value;
				m_readEnabled = value;
			}
		}

		public bool WriteChangeEnabled
		{
			get
			{
				return buWrite.Enabled;
			}
			set
			{
				buWrite.Enabled = value;
			}
		}

		public bool WriteAllEnabled
		{
			get
			{
				return this.buWriteAll.Enabled;
			}
			set
			{
				this.buWriteAll.Enabled = value;
			}
		}

		public bool ShowAllNodeAllCoreOption
		{
			get
			{
				return showAllNodeAllCoreOption;
			}
			set
			{
				this.showAllNodeAllCoreOption = value;
			}
		}

		/// <summary>
		/// Changing the prefix also rebuilds the aggregate label, e.g. "Socket" gives "All
		/// Sockets". It affects only items added by later InitializeNodeCore or populateCores
		/// calls. A null value is ignored.
		/// </summary>
		public string NodePrefix
		{
			set
			{
				if(value != null)
				{
					nodePrefix = value;
					allNodeString = "All " + value + "s";
				}
			}
		}

		public string CorePrefix
		{
			set
			{
				if(value != null)
				{
					corePrefix = value;
					allCoreString = "All " + value + "s";
				}
			}
		}

		/// <summary>
		/// Get Selected Node
		/// </summary>
		/// <returns></returns>
		public int GetSelectedNode()
		{
			return m_selectedNode;
		}

		/// <summary>
		/// Get Selected Core
		/// </summary>
		/// <returns></returns>
		public int GetSelectedCore()
		{
			return m_selectedCore;
		}

		/// <summary>
		/// Rebuilds the core list for the chosen node and tries to keep the previous core index. If
		/// the previous pick was the last item (possibly "All"), it resets to 0.
		/// </summary>
		private void populateCores(int node)
		{
			int sel = this.cbCore.SelectedIndex;

			if(sel == cbCore.Items.Count -1)
				sel = 0;

			cbCore.Items.Clear();

			// A node index past the array end is the "All Nodes" entry. It shows only the
			// all-cores entry, since core counts may differ between nodes.
			if(node < cores.Length)
			{
				for(int i = 0; i < this.cores[node]; i++)
				{
					this.cbCore.Items.Add(corePrefix + ' ' + i.ToString());
				}

				// "All Cores" is offered only for nodes with more than one core.
				if(showAllNodeAllCoreOption && cores[node] > 1)
					this.cbCore.Items.Add(allCoreString);

				// This also resets the last real core to 0. For example, with 4 cores, a previous
				// index of 3 fails sel >= 3, so it becomes 0.
				if(sel >= cores[node] -1 || sel < 0)
					sel = 0;
			}
			else
			{
				if(showAllNodeAllCoreOption)
				{
					this.cbCore.Items.Add(allCoreString);
					sel = 0;
				}
			}

			// With zero cores and the all option off, the list is empty. Setting index 0 would
			// then throw.
			this.cbCore.SelectedIndex = sel;
			AutofitComboBox(cbCore);
		}

		/// <summary>
		/// Public interface to initialize the combo boxes with the proper number of entries
		/// </summary>
		public void InitializeNodeCore(int[] cores)
		{
			this.cbNode.Items.Clear();
			this.cbCore.Items.Clear();

			this.cores = cores;

			int nodes = cores.Length;

			if(nodes > 0)
			{
				for(int i = 0; i < nodes; i++)
				{
					this.cbNode.Items.Add(nodePrefix + ' ' + i.ToString());
				}

				// "All Nodes" is appended last, so its index equals cores.Length.
				if(showAllNodeAllCoreOption && nodes>1)
					this.cbNode.Items.Add(allNodeString);

				this.cbNode.SelectedIndex = 0;
				AutofitComboBox(cbNode);
			}
		}

		/// <summary>
		/// Sizes the combo to its last item, which is the longest when an "All" entry exists. It
		/// adds 25 pixels for the drop-down button and padding. It needs at least one item.
		/// </summary>
		private void AutofitComboBox(ComboBox combo)
		{
			// fix the widths so the entries are readable and stuff gets centered.
			// the last entry is measured to determine the width for all entries.

			// have to get the value to measure in order to handle the fact that combo box mins is 21 which centers the text.
			// have to set the width because of a bug in combobox while visibility is off.  An update done while Visibility is off does not stick once turned on.

			string text = (string)combo.Items[combo.Items.Count - 1];

			StringFormat sf = new StringFormat(StringFormat.GenericTypographic );
			// Reading combo.Handle forces handle creation even while the combo is hidden.
			Graphics gfx = Graphics.FromHwnd(combo.Handle);

			SizeF stringworkspace = gfx.MeasureString(text, Font, 500, sf);

			//Dispose graphics to avoid a memory leak
			gfx.Dispose();

			//The 25 is to take into account the offset from the look of the text.			
			combo.Width = (int)(stringworkspace.Width) + 25;
			flowLayout1.SetPreferredSize(combo, new System.Drawing.Size(combo.Width, combo.Height));
			flowLayout1.SetMinimumSize(combo, new System.Drawing.Size(combo.Width, combo.Height));
		}

		/// <summary>
		/// Set Node Core
		/// </summary>
		/// <param name="node"></param>
		/// <param name="core"></param>
		public void SetNodeCore(int node, int core)
		{
			// Selecting the node repopulates the cores before the core index is applied. The
			// core index is checked again against the repopulated list.
			if(cbNode.Items.Count > node && cbCore.Items.Count > core)
			{
				this.cbNode.SelectedIndex = node;
				if(cbCore.Items.Count > core)
					this.cbCore.SelectedIndex = core;
			}
		}

		private void cbCore_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			HDTFeatureControllerArgs args = new HDTFeatureControllerArgs();
			args.currentNode = this.cbNode.SelectedIndex;
			args.currentCore = this.cbCore.SelectedIndex;

			// Clearing or rebuilding the list fires this handler with index -1, which is ignored.
			if(args.currentNode < 0 || args.currentCore < 0)
				return;

			// Forwards calls to handle disabling color and boxes.
			if(cbNode.Text.IndexOf("All") >= 0 || cbCore.Text.IndexOf("All") >= 0)
			{
				// For the aggregate choice, args carry the last single selection, not the "All"
				// index. That selection stays unchanged.
				args.currentNode = m_selectedNode;
				args.currentCore = m_selectedCore;
				if(buRead.Enabled)
					m_readEnabled = true;
				buRead.Enabled = false;

				// In cases of >1 nodes are available with no 'all nodes'
				// the core list ends up as Empty as the cores may not be
				// consistent amongst nodes
				if(cbCore.Items.Count==1 && 
                    ((string)cbCore.Items[0])==allCoreString)
				{
					if(AllNodesSelected != null)
                        AllNodesSelected(sender,args);
                }
                else
				{
					if(AllCoresSelected != null)
                        AllCoresSelected(sender,args);
                }
				return;
			}

			m_selectedCore = args.currentCore;
			m_selectedNode = args.currentNode;

			if(m_readEnabled)
				buRead.Enabled = true;

			// Anyone using controller?  
			if(SelectedNodeCoreChanged != null)
				SelectedNodeCoreChanged(sender, args);
			
		}

		private void cbNode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			populateCores(this.cbNode.SelectedIndex);
		}

		/// <summary>Event fires when user clicks refresh button
		/// event args include Node/Core numbers </summary>
		public event HDTFeatureControllerDelegate ReadClick;
		public event HDTFeatureControllerDelegate WriteClick;
		public event HDTFeatureControllerDelegate WriteAllClick;
		public event HDTFeatureControllerDelegate AllCoresWriteClick;
		public event HDTFeatureControllerDelegate AllNodesWriteClick;
		public event HDTFeatureControllerDelegate AllCoresWriteAllClick;
		public event HDTFeatureControllerDelegate AllNodesWriteAllClick;
		/// <summary>Event fires when dialog box also have NodeCore controls</summary>
		public event HDTFeatureControllerDelegate SelectedNodeCoreChanged;
		/// <summary>Event fires when dialog box also have NodeCore controls and user selects the "all nodes" option</summary>
		public event HDTFeatureControllerDelegate AllNodesSelected;
		/// <summary>Event fires when dialog box also have NodeCore controls and user selects the "all cores" option</summary>
		public event HDTFeatureControllerDelegate AllCoresSelected;
		#endregion

		/// <summary>
		/// Are All Nodes or Cores selected (ie. all nodes and cores are being scanned instead of one specific node or core
		/// </summary>
		public bool AllNodesOrCoresSelected
		{
			get
			{
				if(cbCore.Text.IndexOf("All") >= 0)
					return true;
				if(cbNode.Text.IndexOf("All") >= 0)
					return true;
				return false;
			}
		}

		// Following method is an offshoot of windows with nodecores and cancel & close buttons.  
		// attaches them to the controller.

		/// <summary>
		/// Add Buttons to Feature Controller
		/// </summary>
		public void AddCloseCancelButtons()
		{
			Button close = new System.Windows.Forms.Button();
			Button cancel = new System.Windows.Forms.Button();

			close.Text = "Close";
			close.DialogResult = DialogResult.OK;
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;

			this.Controls.Add(close);
			this.Controls.Add(cancel);

			// position them so they automatically work.
			close.Top = cancel.Top = 0;
			close.Left = 0;
			cancel.Left = close.Location.X + close.Width;
		}

		/// <summary>
		/// Get Description for focused item
		/// </summary>
		public string Description
		{
			get
			{
				string description = "";

				if(NodesVisible)
				{
					description = "(" + this.cbNode.Text;

					if(CoresVisible)
						description += ", " + this.cbCore.Text;

					description += ")";
				}

				return description;
			}
		}

		/// <summary>
		/// Delegate for HDTFeatureController events
		/// </summary>
		public delegate void HDTFeatureControllerDelegate(object sender, HDTFeatureControllerArgs e);
	}

	/// <summary>
	/// EventArgs for HDTFeatureController events
	/// </summary>
	public class HDTFeatureControllerArgs : EventArgs
	{
		/// <summary>
		/// Node Number (-1) for invalid or all/none
		/// </summary>
		public int currentNode;
		/// <summary>
		/// Core Number (-1) for invalid or all/none
		/// </summary>
		public int currentCore;

		/// <summary>
		/// -1 marks no valid node or core.
		/// </summary>
		public HDTFeatureControllerArgs()
		{
			this.currentNode = -1;
			this.currentCore = -1;
		}
	}
}
