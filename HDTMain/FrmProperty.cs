/*
 * A modal dialog for viewing and editing feature properties: a tree of feature groups on the left
 * and a two-column grid of name and value editors on the right. ShowProperties builds the form,
 * and the constructor takes the shared PropertyPage reader and fills the tree from it. Each change
 * of tree selection runs BeforeSelect, which copies the grid back into the tagged Property
 * objects, and then AfterSelect, which rebuilds the grid from m_reader.GetProperties for the new
 * node. Apply and OK copy the grid once more and then call m_reader.Save, while Default resets and
 * saves only the selected feature.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Collections.Specialized;
using System.Data.OleDb;  

using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.HDTLib;


namespace  LANLETRA.HDT.HDTMain
{
	
	/// <summary>
	/// Instances can only be created through ShowProperties, and every grid row is backed by a
	/// Property object obtained from m_reader.
	/// </summary>
	public class FrmProperty : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView tvFeatures;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Button butDefault;
		private System.Windows.Forms.Button butApply;
		private System.Windows.Forms.Button butOK;
		private System.Windows.Forms.Button butCancel;
		private System.ComponentModel.IContainer components;
		
		private FrmProperty(string featureName)			
		{
			InitializeComponent();
			
			// This must be set before FillTreeView runs, because FillTreeView calls
			// m_reader.GetFeatures.
			m_reader = PropertyPage.Properties;			  
			// Column 0 stays hidden; names go in column 1 (with the Property in Tag) and editors
			// in column 2, which GetDataFromControls relies on.
			gcProperties.HideCols[0] = true;
			gcProperties[0,1].Text = "Name";			
			gcProperties[0,2].Text = "Value";
			FillTreeView(featureName);		    
			// FillTreeView always adds two fixed nodes, so the count is zero only when
			// PropertyPage lists no features.
			if (tvFeatures.Nodes.Count <= 0)
				EnableAllButtons = false; 
			SetToolTip();	
		}
				
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{				
				if (components != null) 
				{
					components.Dispose();
				}			
			}
			base.Dispose(disposing);
		}
				
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmProperty));
			this.tvFeatures = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panelBottom = new System.Windows.Forms.Panel();
			this.butCancel = new System.Windows.Forms.Button();
			this.butOK = new System.Windows.Forms.Button();
			this.butApply = new System.Windows.Forms.Button();
			this.butDefault = new System.Windows.Forms.Button();
			this.gcProperties = new HDTGridControl();
			this.panelGrid = new System.Windows.Forms.Panel();
			this.panelSelector = new System.Windows.Forms.Panel();
			this.panelBottom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcProperties)).BeginInit();
			this.panelGrid.SuspendLayout();
			this.panelSelector.SuspendLayout();
			this.SuspendLayout();
			// 
			// tvFeatures
			// 
			this.tvFeatures.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tvFeatures.ImageIndex = 2;
			this.tvFeatures.ImageList = this.imageList1;
			this.tvFeatures.Location = new System.Drawing.Point(8, 8);
			this.tvFeatures.Name = "tvFeatures";
			this.tvFeatures.Size = new System.Drawing.Size(176, 287);
			this.tvFeatures.Sorted = true;
			this.tvFeatures.TabIndex = 0;
			this.tvFeatures.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFeatures_AfterSelect);
			this.tvFeatures.BeforeSelect +=  new TreeViewCancelEventHandler(this.tvFeatures_BeforeSelect);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.butCancel);
			this.panelBottom.Controls.Add(this.butOK);
			this.panelBottom.Controls.Add(this.butApply);
			this.panelBottom.Controls.Add(this.butDefault);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(0, 303);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(538, 24);
			this.panelBottom.TabIndex = 1;
			// 
			// butCancel
			// 
			this.butCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.butCancel.Location = new System.Drawing.Point(450, 3);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(75, 20);
			this.butCancel.TabIndex = 3;
			this.butCancel.Text = "Cancel";
			// 
			// butOK
			// 
			this.butOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butOK.Location = new System.Drawing.Point(370, 3);
			this.butOK.Name = "butOK";
			this.butOK.Size = new System.Drawing.Size(75, 20);
			this.butOK.TabIndex = 2;
			this.butOK.Text = "OK";
			this.butOK.Click +=new EventHandler(butOK_Click);            
			// 
			// butApply
			// 
			this.butApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butApply.Location = new System.Drawing.Point(290, 3);
			this.butApply.Name = "butApply";
			this.butApply.Size = new System.Drawing.Size(75, 20);
			this.butApply.TabIndex = 1;
			this.butApply.Text = "Apply";
			this.butApply.Click +=new EventHandler(butApply_Click);
			// 
			// butDefault
			// 
			this.butDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butDefault.Location = new System.Drawing.Point(210, 3);
			this.butDefault.Name = "butDefault";
			this.butDefault.Size = new System.Drawing.Size(75, 20);
			this.butDefault.TabIndex = 0;
			this.butDefault.Text = "Default";
			this.butDefault.Click += new EventHandler(butDefault_Click);
			// 
			// gcProperties
			// 
			this.gcProperties.ColCount = 2;
			this.gcProperties.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcProperties.HorizontalThumbTrack = true;
			this.gcProperties.Location = new System.Drawing.Point(0, 0);
			this.gcProperties.Name = "gcProperties";
			this.gcProperties.RowCount = 0;
			this.gcProperties.Size = new System.Drawing.Size(346, 303);
			this.gcProperties.TabIndex = 0;
			this.gcProperties.Text = "gridControl1";
			this.gcProperties.VerticalThumbTrack = true;
			// 
			// panelGrid
			// 
			this.panelGrid.Controls.Add(this.gcProperties);
			this.panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelGrid.Location = new System.Drawing.Point(192, 0);
			this.panelGrid.Name = "panelGrid";
			this.panelGrid.Size = new System.Drawing.Size(346, 303);
			this.panelGrid.TabIndex = 2;
			// 
			// panelSelector
			// 
			this.panelSelector.Controls.Add(this.tvFeatures);
			this.panelSelector.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelSelector.Location = new System.Drawing.Point(0, 0);
			this.panelSelector.Name = "panelSelector";
			this.panelSelector.Size = new System.Drawing.Size(192, 303);
			this.panelSelector.TabIndex = 3;
			// 
			// FrmProperty
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(538, 327);
			this.Controls.Add(this.panelGrid);
			this.Controls.Add(this.panelSelector);
			this.Controls.Add(this.panelBottom);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmProperty";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Property Page";			
			this.panelBottom.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcProperties)).EndInit();
			this.panelGrid.ResumeLayout(false);
			this.panelSelector.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void SetToolTip()
		{
			// The delays are in milliseconds: a tip appears after one second and stays for three,
			// and ShowAlways shows tips even when the dialog is not the active window.
			ToolTip tip = new ToolTip();
			tip.AutoPopDelay = 3000;
			tip.InitialDelay = 1000;
			tip.ReshowDelay = 500;
			tip.ShowAlways = true;
			tip.SetToolTip(butDefault, "Retains the default values for the Selected Feature");
			tip.SetToolTip(butApply, "Saves all feature properties");
			tip.SetToolTip(butOK, "Saves all feature properties");
			
		}

		/// <summary>
		/// Builds a two-level tree, with group nodes at the root and feature nodes under them, and
		/// preselects the node whose text equals selectedFeature.
		/// </summary>
		private  void FillTreeView(string selectedFeature)
		{			
			ArrayList featuresList = m_reader.GetFeatures();			
			// A null or empty list returns before the two fixed nodes are added, which leaves the
			// tree empty for the constructor's button check.
			if(featuresList == null)
				return;
			if(featuresList.Count <= 0 )	
				return;						
			// Values and Keys of the same dictionary are walked in step: nameEnu is advanced once
			// here so its Current matches the first info, and every loop pass must advance it
			// exactly once, including the skip path.
			IEnumerator infoEnu = HDTFeatures.featureList.Values.GetEnumerator();																										
			IEnumerator nameEnu = HDTFeatures.featureList.Keys.GetEnumerator();
			nameEnu.MoveNext();
			FeatureInfo info;
			string featureName;		
			TreeNode child;
			TreeNode parent;
			while(infoEnu.MoveNext())
			{						
				info = infoEnu.Current as FeatureInfo;
				featureName = nameEnu.Current as string;
				// Features with no group, or that PropertyPage does not list, get no node.
				if(info.featureGroup == string.Empty || !featuresList.Contains(featureName) )	
				{
					nameEnu.MoveNext();	
					continue;	
				}													
				// Features that share a group reuse the first root node created for that group.
				parent = FindGroupNode(info.featureGroup);
				if(parent == null)
				{
					parent = new TreeNode(info.featureGroup);
					tvFeatures.Nodes.Add(parent);
				}
				child = new TreeNode(featureName);
				parent.Nodes.Add(child);
				if(selectedFeature == featureName)
					tvFeatures.SelectedNode = child;			
				nameEnu.MoveNext();
			}	
			// This node is added while Sorted is still on, so it sorts among the groups.
			TreeNode toolBarNode = new TreeNode("Tool Bar Buttons");
			tvFeatures.Nodes.Add(toolBarNode);
			// Sorting is switched off first so that "General" stays at index 0 after the insert.
			tvFeatures.Sorted = false;
			TreeNode general = new TreeNode("General");
			tvFeatures.Nodes.Insert(0, general);
			// Falls back to "General" when the requested feature has no node.
			if(tvFeatures.SelectedNode == null)
				tvFeatures.SelectedNode = general;
		}

		/// <summary>
		/// Scans only the root level for a node whose text exactly matches, returning null when
		/// none does, so feature nodes nested under groups are never matched.
		/// </summary>
		private TreeNode FindGroupNode(string groupName)
		{
			IEnumerator treeEnu = tvFeatures.Nodes.GetEnumerator();
			while(treeEnu.MoveNext())
			{
				TreeNode node = treeEnu.Current as TreeNode;
				if(node.Text == groupName)
					return node;
			}
			return null;
		}
		/// <summary>
		/// This is write-only, and the constructor uses it only to disable the action buttons when
		/// the tree has no nodes.
		/// </summary>
		private bool EnableAllButtons
		{
			set
			{
				butDefault.Enabled = value;
				butApply.Enabled = value;
				butOK.Enabled = value;
			}
		}
		
		/// <summary>
		/// Edits are copied into the Property objects here, before AfterSelect clears the grid for
		/// the new node.
		/// </summary>
		private void tvFeatures_BeforeSelect(object sender,  TreeViewCancelEventArgs e)
		{
			GetDataFromControls();
		}

		/// <summary>
		/// Writes each grid row's edited value back into the Property stored in its name cell's
		/// Tag, converting the value according to the editor's cell type.
		/// </summary>
		private void GetDataFromControls()
		{			
			this.gcProperties.RefreshRange(gcProperties.CurrentCell.RangeInfo, true);
			for(int row = 1; row <= gcProperties.RowCount; row++)
			{
				// Only name cells in column 1 carry a Tag, set by AddProperties, so this selects
				// property rows.
				if(gcProperties[row,1].Tag != null)
				{
					Property prop = gcProperties[row,1].Tag as Property;
					// Only rows whose name column still matches the tagged property are written
					// back.
					if(gcProperties[row,1].Text == prop.Name)
					{
						// These type strings must match the ones AddProperties assigns; a cell of
						// any other type leaves prop.Value unchanged.
						if(gcProperties[row,2].CellType == "TextBox")
							prop.Value = gcProperties[row,2].Text;
						else if(gcProperties[row,2].CellType == "CheckBox")
							prop.Value = gcProperties[row,2].CellValue.ToString();
						else if(gcProperties[row,2].CellType == "ComboBox")
							prop.Value = gcProperties[row,2].Text;
						else if(gcProperties[row,2].CellType == "ColorEdit")
							prop.Value = gcProperties[row,2].CellValue.ToString();
							
						else if(gcProperties[row,2].CellType == "HDTViewCell")
						{
							// Commas are only display separators; the rest is parsed as hex and
							// clamped to MaxValue, e.g. "1,F4" gives 0x1F4 = 500, so any value
							// above a MaxValue of "FF" is stored as "FF". Text that is empty or
							// not hex makes Convert.ToUInt64 throw.
							string tempVal = gcProperties[row,2].Text;
							tempVal = tempVal.Replace(",","");							
							if(Convert.ToUInt64(tempVal, 16) > Convert.ToUInt64(prop.MaxValue, 16))							
								tempVal = prop.MaxValue;
							prop.Value = tempVal;												}
					}
				}
			}
		}
		
		private void tvFeatures_AfterSelect(object sender, TreeViewEventArgs e)
		{								
			// The node's text is the lookup key, so group nodes, "General" and "Tool Bar Buttons"
			// are looked up exactly like feature nodes.
			ArrayList list = m_reader.GetProperties(e.Node.Text);
			// Rows are cleared before the rebuild; a node without properties leaves the grid empty
			// and nothing to reset.
			gcProperties.RowCount = 0;
			if(list == null)
			{
				butDefault.Enabled = false;
				return;		
			}
			butDefault.Enabled = true;			
			AddProperties(list, e.Node.Text);

			// Sizes each visible column to its widest content, header text included, after every
			// rebuild.
			for(int col=1; col<=gcProperties.ColCount; col++)					
				gcProperties.ColWidths.ResizeToFit(GridRangeInfo.Col(col), GridResizeToFitOptions.IncludeHeaders);
		}

		/// <summary>
		/// Adds one grid row per Property, with the name in column 1 and a type-specific editor in
		/// column 2; row starts at 1 and col goes from 1 to 2 and back for each property.
		/// </summary>
		private void AddProperties(ArrayList list, string feature)
		{			
			int count = list.Count;
			int row = 1;
			int col = 1;
			foreach(Property prop in list)
			{				
				// RowCount is raised before the cells are addressed, so each row exists when it is
				// written, and a row is added whatever the GuiType is.
				gcProperties.RowCount += 1;
				if(prop.GuiType == GuiType.TEXTBOX)
				{											
					// The Tag links the row back to its Property for GetDataFromControls.
					gcProperties[row,col].Tag = prop;
					gcProperties[row,col].CellType = "Header";
					gcProperties[row,col].BaseStyle = "Row Header";
					gcProperties[row,col].Text = prop.Name;
					gcProperties[row,col].Font.Size = 8;
					col++;
					gcProperties[row,col].CellType = "TextBox";
					gcProperties[row,col].CellValueType = typeof(string);
					gcProperties[row,col].Text = prop.Value;
					gcProperties[row,col].Font.Size = 8;
					col = 1;
					row++;
				}
				else if(prop.GuiType == GuiType.INTEGERTEXTBOX)
				{
					gcProperties[row,col].Tag = prop;
					gcProperties[row,col].CellType = "Header";
					gcProperties[row,col].BaseStyle = "Row Header";
					gcProperties[row,col].Text = prop.Name;
					gcProperties[row,col].Font.Size = 8;
					col++;
					gcProperties.AddHDTTextBox(row, col);					
					gcProperties[row,col].MaskEdit.Mask = prop.Mask;				
					gcProperties[row,col].Text = prop.Value;
					gcProperties[row,col].Font.Size = 8;
					col = 1;
					row++;
				}
				else if(prop.GuiType == GuiType.CHECKBOX)
				{
					gcProperties[row,col].Tag = prop;
					gcProperties[row,col].CellType = "Header";
					gcProperties[row,col].BaseStyle = "Row Header";
					gcProperties[row,col].Text = prop.Name;
					gcProperties[row,col].Font.Size = 8;
					col++;
					// The "True"/"False" strings match what CellValue.ToString() gives back when
					// the row is read.
					gcProperties.TableStyle.CheckBoxOptions = new GridCheckBoxCellInfo("True", "False", "", false);							
					gcProperties[row,col].CellType = "CheckBox";
					// Convert.ToBoolean accepts "True" or "False" in any letter case, and it
					// throws a FormatException for any other text, such as "1".
					gcProperties[row,col].CellValue = Convert.ToBoolean(prop.Value);
					gcProperties[row,col].TriState = false;
					col = 1;
					row++;
				}
				else if(prop.GuiType == GuiType.COMBOBOX)
				{
					gcProperties[row,col].Tag = prop;
					gcProperties[row,col].CellType = "Header";
					gcProperties[row,col].BaseStyle = "Row Header";
					gcProperties[row,col].Text = prop.Name;
					gcProperties[row,col].Font.Size = 8;
					col++;		
					StringCollection collection = new StringCollection();
					// The property's indexer supplies its choices from 0 to Count - 1, and
					// ExclusiveChoiceList keeps the cell limited to those choices.
					for(int k = 0; k < prop.Count; k++)
						collection.Add(prop[k]);
					gcProperties[row,col].CellType = "ComboBox";
					gcProperties[row,col].ChoiceList = collection;
					gcProperties[row,col].Text = prop.Value;
					gcProperties[row,col].ExclusiveChoiceList = true;
					col = 1;
					row++;
				}
				else if(prop.GuiType == GuiType.COLOREDIT)
				{
					gcProperties[row,col].Tag = prop;
					gcProperties[row,col].CellType = "Header";
					gcProperties[row,col].BaseStyle = "Row Header";
					gcProperties[row,col].Text = prop.Name;
					gcProperties[row,col].Font.Size = 8;
					col++;
					gcProperties[row,col].CellType = "ColorEdit";					
					// The colour is stored and read back as a string; GetDataFromControls takes it
					// through CellValue.ToString().
					gcProperties[row,col].CellValue = prop.Value;
					col = 1;
					row++;
				}					
				// At this point row has already moved on and col is back to 1, so this addresses
				// the value cell just filled. Masked hex cells are never disabled.
				if(!prop.Enable && prop.GuiType != GuiType.INTEGERTEXTBOX)
					gcProperties[row-1,col+1].Enabled = false;
			}
		}

		private void butApply_Click(object sender, System.EventArgs e)
		{
			SaveProperties();
		}

		/// <summary>
		/// The grid is copied before Save so that unapplied edits on the currently shown node are
		/// included.
		/// </summary>
		private void SaveProperties()
		{		
			GetDataFromControls();
			m_reader.Save();
		}

		/// <summary>
		/// Resets only the selected feature, saves at once and rebuilds its rows, dropping any
		/// unsaved edits shown for it.
		/// </summary>
		private void butDefault_Click(object sender, System.EventArgs e)
		{
			// Any answer other than Yes leaves both the values and the grid untouched.
			DialogResult ans = MessageBox.Show(this, "Do you want to retain the default values.", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if( ans == DialogResult.Yes)
			{
				TreeNode node = tvFeatures.SelectedNode;
				// The properties are fetched again by node text, and their defaults are written
				// into them before Save persists the change.
				ArrayList list = m_reader.GetProperties(node.Text);
				if(list == null)
					return;
				foreach(Property prop in list)
				{
					prop.Value = prop.Default;
				}
				m_reader.Save();
				// The rows are cleared first because AddProperties always starts writing at row 1
				// and increases RowCount.
				gcProperties.RowCount = 0;
				AddProperties(list, node.Text);
			}
		}

		private void butOK_Click(object sender, System.EventArgs e)
		{
			SaveProperties();
			// Setting DialogResult closes the modal dialog; Cancel closes through its own
			// DialogResult without saving, though earlier Apply clicks remain saved.
			this.DialogResult = DialogResult.OK;
		}		

		private PropertyPage m_reader;
		
		private System.Windows.Forms.Panel panelGrid;
		private HDTGridControl gcProperties;
		private System.Windows.Forms.Panel panelSelector;				

		/// <summary>
		/// The constructor is private, so this is the only way to open the dialog.
		/// </summary>
		public static DialogResult ShowProperties(string featureName)
		{
			// ShowDialog blocks until the dialog closes and returns OK only through butOK_Click.
			FrmProperty dlg = new FrmProperty(featureName);
			return dlg.ShowDialog();
		}
	}
}
