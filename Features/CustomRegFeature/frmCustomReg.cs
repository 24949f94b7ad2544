/*
 * Shows a list of register and register-field entries in a four-column grid (node, core, name,
 * value) and lets the user read, write, reorder, rename, delete, save and load them. The list is
 * held by a CustomRegController, and the form mirrors it. After most changes RefreshGrid rebuilds
 * every row from CustomGridObjects and hooks each value object so that a dirty edit enables
 * writing changes. Entries arrive by dragging grid data onto the grid, by loading a binary .cus
 * file through the FormData setter, or by loading XML through the controller. The bottom node/core
 * bar sends Read, Write and Write All clicks to the controller.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.CustomRegFeature
{
	public class FrmCustomReg : Form, IHDTForm, IHDTSaveable, IHDTFeatureController, IHDTInitialize, IHDTPrintable
	{
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem miMoveUp;
		private System.Windows.Forms.MenuItem miMoveDown;
		private System.Windows.Forms.MenuItem miDelete;
		private System.Windows.Forms.MenuItem miRename;
		private System.Windows.Forms.MenuItem miLoad;
		private System.Windows.Forms.MenuItem miResetToDefault;
		
		/// <summary>
		/// Feature name used to look up the FeatureRoot that is exported by "Create New Register
		/// Feature".
		/// </summary>
		private string m_featureName;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// Bottom bar built in InitializeComponent; the constructor then overrides some of its
		/// designer settings.
		/// </summary>
		private HDTFeatureController nodeCoreController;
		
		/// <summary>
		/// Owns the entry list; grid row r (rows start at 1 below the header row) corresponds to
		/// controller index r - 1.
		/// </summary>
		private CustomRegController m_controller;
		/// <summary>
		/// Created in the constructor rather than in InitializeComponent, so it is added to
		/// Controls after the docked bottom bar and fills the remaining space.
		/// </summary>
		private HDTGridControl gridControl;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miSaveAs;
		private System.Windows.Forms.MenuItem miCreateNewRegFeature;
		private System.Windows.Forms.MenuItem miForceRefresh;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem miSetDefaults;

		public FrmCustomReg(string featureName, CustomRegController c)
		{
			InitializeComponent();
			m_controller = c;
			m_featureName = featureName;
			gridControl = new HDTGridControl();
			this.Controls.Add(gridControl);
			gridControl.ContextMenu = contextMenu;
			gridControl.Dock = System.Windows.Forms.DockStyle.Fill;
			gridControl.RowCount = 0;
			// Column 0 is hidden, and row 0 holds the headers, so data occupies rows 1..RowCount
			// and columns 1..4.
			this.gridControl.HideCols[0] = true;
			this.gridControl.TabIndex = 0;
			this.gridControl.DragDrop += new DragEventHandler(gridControl_DragDrop);
			this.gridControl.Cols.Hidden[0] = true;
            gridControl.ColCount = 4;
            gridControl[0, 1].Text = "Node";
            gridControl[0, 2].Text = "Core";
            gridControl[0, 3].Text = "Name";
            gridControl[0, 4].Text = "Value";
			
			// Node and core selection are turned off here, and Write Changes stays disabled until
			// an edit becomes dirty or data is loaded.
			this.nodeCoreController.NodeCoreEnabled = false;
			this.nodeCoreController.NodesVisible = false;
			this.nodeCoreController.CoresVisible = false;
			this.nodeCoreController.WriteChangeEnabled = false;
			this.ContextMenu = this.contextMenu;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.nodeCoreController = new HDTFeatureController();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.miLoad = new System.Windows.Forms.MenuItem();
            this.miSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.miMoveUp = new System.Windows.Forms.MenuItem();
            this.miMoveDown = new System.Windows.Forms.MenuItem();
            this.miDelete = new System.Windows.Forms.MenuItem();
            this.miRename = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.miSetDefaults = new System.Windows.Forms.MenuItem();
            this.miResetToDefault = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miForceRefresh = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.miCreateNewRegFeature = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // nodeCoreController
            // 
            this.nodeCoreController.ButtonsEnabled = true;
            this.nodeCoreController.ButtonsVisible = true;
            this.nodeCoreController.CoresVisible = true;
            this.nodeCoreController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.nodeCoreController.Location = new System.Drawing.Point(0, 249);
            this.nodeCoreController.Name = "nodeCoreController";
            this.nodeCoreController.NodeCoreEnabled = true;
            this.nodeCoreController.NodesVisible = true;
            this.nodeCoreController.RefreshEnabled = true;
            this.nodeCoreController.ShowAllNodeAllCoreOption = true;
            this.nodeCoreController.Size = new System.Drawing.Size(560, 24);
            this.nodeCoreController.TabIndex = 0;
            this.nodeCoreController.WriteAllEnabled = true;
            this.nodeCoreController.WriteAllVisible = true;
            this.nodeCoreController.WriteChangeEnabled = true;
            this.nodeCoreController.WriteChgVisible = true;
            this.nodeCoreController.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteAllClick);
            this.nodeCoreController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_ReadClick);
            this.nodeCoreController.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteClick);
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miLoad,
            this.miSaveAs,
            this.menuItem8,
            this.miMoveUp,
            this.miMoveDown,
            this.miDelete,
            this.miRename,
            this.menuItem5,
            this.miSetDefaults,
            this.miResetToDefault,
            this.menuItem1,
            this.miForceRefresh,
            this.menuItem3,
            this.miCreateNewRegFeature});
            this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
            // 
            // miLoad
            // 
            this.miLoad.Index = 0;
            this.miLoad.Text = "Load";
            this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
            // 
            // miSaveAs
            // 
            this.miSaveAs.Index = 1;
            this.miSaveAs.Text = "Save As...";
            this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 2;
            this.menuItem8.Text = "-";
            // 
            // miMoveUp
            // 
            this.miMoveUp.Index = 3;
            this.miMoveUp.Text = "Move Up";
            this.miMoveUp.Click += new System.EventHandler(this.miMoveUp_Click);
            // 
            // miMoveDown
            // 
            this.miMoveDown.Index = 4;
            this.miMoveDown.Text = "Move Down";
            this.miMoveDown.Click += new System.EventHandler(this.miMoveDown_Click);
            // 
            // miDelete
            // 
            this.miDelete.Index = 5;
            this.miDelete.Text = "Delete";
            this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
            // 
            // miRename
            // 
            this.miRename.Index = 6;
            this.miRename.Text = "Rename";
            this.miRename.Click += new System.EventHandler(this.miRename_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 7;
            this.menuItem5.Text = "-";
            // 
            // miSetDefaults
            // 
            this.miSetDefaults.Index = 8;
            this.miSetDefaults.Text = "Set Defaults";
            this.miSetDefaults.Click += new System.EventHandler(this.miSetDefaults_Click);
            // 
            // miResetToDefault
            // 
            this.miResetToDefault.Index = 9;
            this.miResetToDefault.Text = "Reset To Defaults ";
            this.miResetToDefault.Click += new System.EventHandler(this.miResetToDefault_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 10;
            this.menuItem1.Text = "-";
            // 
            // miForceRefresh
            // 
            this.miForceRefresh.Index = 11;
            this.miForceRefresh.Text = "Force Refresh";
            this.miForceRefresh.Click += new System.EventHandler(this.miForceRefresh_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 12;
            this.menuItem3.Text = "-";
            // 
            // miCreateNewRegFeature
            // 
            this.miCreateNewRegFeature.Index = 13;
            this.miCreateNewRegFeature.Text = "Create New Register Feature...";
            this.miCreateNewRegFeature.Click += new System.EventHandler(this.miCreateNewRegFeature_Click);
            // 
            // FrmCustomReg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(560, 273);
            this.Controls.Add(this.nodeCoreController);
            this.Name = "FrmCustomReg";
            this.Text = "CustomForm";
            this.ResumeLayout(false);
		}
		#endregion

		#region Form Data
		/// <summary>
		/// Binary-serializable snapshot of the form; the (SerializationInfo, StreamingContext)
		/// constructor is the one deserialization calls.
		/// </summary>
		[Serializable]
		public class CustomFormData : FormDataObject
		{
			public CustomFormData(Form f) :
				base(FeatureNames.CustomRegisters, f.Name)
			{
			}
			public CustomFormData(SerializationInfo info, StreamingContext context) :
				base(info, context)
			{
			}
		}

		/// <summary>
		/// The getter packages the controller's current data; the setter replaces it and redraws
		/// the grid, so FormData is the round trip used by save and load.
		/// </summary>
		public FormDataObject FormData 
		{
			get
			{
				CustomFormData f = new CustomFormData(this);
				f.ControllerData = m_controller.ControllerData;
				return f;
			}
			set 
			{
				// The value must be a CustomFormData; LoadFormData checks the type before
				// assigning.
				CustomFormData f = value as CustomFormData;
				
				// The grid is emptied before the controller data is swapped, so rows from the old
				// list are not shown against the new one.
				this.gridControl.RowCount = 0;
				this.m_controller.ControllerData = f.ControllerData as 
					LANLETRA.HDT.Features.CustomRegFeature.CustomizedDataControllerData;

				// In reader mode the grid becomes read-only and the bar's buttons are disabled;
				// otherwise Write Changes is enabled for the loaded values.
				if(m_controller.ReaderMode)
				{
					gridControl.SetViewState(HDTGridState.READONLY);
					this.nodeCoreController.ButtonsEnabled = false;
				}
				else
				{
					this.nodeCoreController.WriteChangeEnabled = true;
				}
								
				RefreshGrid();
			}
		}
		#endregion

		#region IHDTSaveable Members
		public bool SaveEnabled()
		{
			return true;
		}

		public bool SaveAsEnabled()
		{
			return true;
		}

		/// <summary>
		/// Save has no remembered file name, so it always prompts like Save As.
		/// </summary>
		public void SaveForm()
		{
			SaveFormAs();
		}

		public void SaveFormAs()
		{
			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.Filter = "Customized Registers (*.cus)|*.cus";
			if(saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				System.IO.FileStream stream = null;
				try
				{
					// FileMode.Create truncates any existing file, so the following seek to the
					// end lands at position 0.
					stream = new System.IO.FileStream(saveDialog.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
					System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
					writer.BaseStream.Seek(0, System.IO.SeekOrigin.End);
					// The filter has one entry and FilterIndex is 1-based, so index 1 is the .cus
					// binary format.
					if(saveDialog.FilterIndex == 1)
					{
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Serialize(stream, FormData);
					}
					writer.Flush();
					stream.Close();
				}
				catch(Exception exc)
				{
					// Failures are reported in a message box and not rethrown; the finally block
					// still closes the stream.
					MessageBox.Show(exc.Message, "Save Error");
				}
				finally
				{
					if(stream != null)
						stream.Close();
				}
			}
		}

		public void LoadFormData()
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			object loadedData = null;
			// FilterIndex 1 selects binary .cus deserialization and 2 selects XML loaded by the
			// controller.
			openDialog.Filter = "Customized Registers (*.cus)|*.cus|Xml File (*.xml)|*.xml";
			if(openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				System.IO.FileStream stream = null;
				try
				{
					stream = new System.IO.FileStream(openDialog.FileName, System.IO.FileMode.Open);
					switch(openDialog.FilterIndex)
					{
						case 1:
							BinaryFormatter formatter = new BinaryFormatter();
							// Deserialization resolves types through FormDataBinder.
							formatter.Binder = new FormDataBinder();
							loadedData = formatter.Deserialize(stream);
							break;
						case 2:
							// The XML path updates the controller and grid directly, leaving
							// loadedData null so the FormData assignment below is skipped.
							m_controller.LoadXmlFile(stream);
							RefreshGrid();
							break;
					}
					stream.Close();
				}
				catch(Exception exc)
				{
					MessageBox.Show(exc.Message, "Load Error");
				}
				finally
				{
					if(stream != null)
						stream.Close();
				}
			}
			// Binary results are applied only after the stream is closed and only if they are a
			// CustomFormData; any other deserialized type is ignored.
			if(loadedData != null && loadedData is CustomFormData)
			{
				FormData = loadedData as CustomFormData;
			}
		}
		#endregion

		#region NodeCoreController
		private void nodeCoreController_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			// The read runs only when FormUtilities.VerifyRefresh returns true for the bar.
			if(FormUtilities.VerifyRefresh(nodeCoreController))
			{
				this.m_controller.Read();
				// After a read there are no pending edits, so Write Changes stays off until
				// OnDataChanged sees a dirty value.
				nodeCoreController.WriteChangeEnabled = false;
				this.gridControl.ColWidths.ResizeToFit(GridRangeInfo.Cols(1,4));
			}
		}

		private void nodeCoreController_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			this.nodeCoreController.WriteChangeEnabled = false;
			// The Force Refresh check state is passed through to the controller on both write
			// paths.
			this.m_controller.WriteChanges(miForceRefresh.Checked);
		}

		private void nodeCoreController_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			this.nodeCoreController.WriteChangeEnabled = false;
			this.m_controller.WriteAll(miForceRefresh.Checked);
		}

		/// <summary>
		/// Accepts the "HDTGridControlDragData" format: an ArrayList of object[,] blocks. Every
		/// cell holding an HDTGridObject whose target is a Register or RegisterField is added to
		/// the controller; all other cells are ignored.
		/// </summary>
		private void gridControl_DragDrop(object sender, DragEventArgs e)
		{
			if(e.Data.GetDataPresent("HDTGridControlDragData"))
			{
				ArrayList dragData = (ArrayList)e.Data.GetData("HDTGridControlDragData");
				if(dragData == null)
				{
					return;
				}
                // Additions are wrapped in BeginUpdate/EndUpdate, and the grid is then rebuilt
                // once by RefreshGrid.
                gridControl.BeginUpdate();
				foreach(object[,] array in dragData)
				{
					for(int i = 0; i < array.GetLength(0); i++)
					{
						for(int j = 0; j < array.GetLength(1); j++)
						{
							if(array[i,j] is HDTGridObject)
							{
								HDTGridObject h = (HDTGridObject)array[i,j];
								if(h.TargetData is LANLETRA.HDT.Functions.Registers.Register)
								{
									HDTGridObject h1;
                                    h1 = m_controller.AddTargetValue((LANLETRA.HDT.Functions.Registers.Register)h.TargetData).GridObject;
								}
								else if (h.TargetData is LANLETRA.HDT.Functions.Registers.RegisterField)
								{
									HDTGridObject h1;
                                    h1 = m_controller.AddTargetValue((LANLETRA.HDT.Functions.Registers.RegisterField)h.TargetData).GridObject;
								}
							}
						}
					}
				}
                gridControl.EndUpdate();
                gridControl.ColWidths.ResizeToFit(GridRangeInfo.Cols(1, 4));
                RefreshGrid();
			}
		}
		#endregion

		#region Grid control methods
		/// <summary>
		/// Hooked to every value object by RefreshGrid; only a DIRTY state enables Write Changes,
		/// and nothing here disables it again.
		/// </summary>
		private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			if(gridObject.DataState == VALUE_STATUS.DIRTY)
			{
				this.nodeCoreController.WriteChangeEnabled = true;
			}
		}

		/// <summary>
		/// Rebuilds all rows from the controller's list. For example, with 3 entries RowCount
		/// becomes 3 and entry 0 is drawn on row 1, entry 2 on row 3.
		/// </summary>
		private void RefreshGrid()
		{
			gridControl.RowCount = m_controller.CustomGridObjects.Count;
            for (int i = 0; i < m_controller.CustomGridObjects.Count; i++)
            {
                CustomGridObject cgo = (CustomGridObject)m_controller.CustomGridObjects[i];
                HDTGridObject h = cgo.GridObject;
                // Entries with a Devid span columns 1–2 as one covered cell showing the Devid;
                // other entries show node and core in separate cells.
                if (cgo.Devid != null)
                {
                    gridControl[i + 1, 1].MergeCell = GridMergeCellDirection.RowsInColumn;
                    gridControl.CoveredRanges.Add(GridRangeInfo.Cells(i + 1, 1, i + 1, 2));
                    gridControl[i + 1, 1].CellType = "Static";
                    gridControl[i + 1, 1].HorizontalAlignment = GridHorizontalAlignment.Center;
                    gridControl[i + 1, 1].BackColor = SystemColors.Control;
                    gridControl[i + 1, 1].Text = cgo.Devid;
                }
                else
                {
                    gridControl[i + 1, 1].Text = cgo.Node.ToString();
                    gridControl[i + 1, 1].CellType = "Static";
                    gridControl[i + 1, 1].BackColor = SystemColors.Control;
                    gridControl[i + 1, 1].HorizontalAlignment = GridHorizontalAlignment.Center;
                    gridControl[i + 1, 2].Text = cgo.Core.ToString();
                    gridControl[i + 1, 2].CellType = "Static";
                    gridControl[i + 1, 2].BackColor = SystemColors.Control;
                    gridControl[i + 1, 2].HorizontalAlignment = GridHorizontalAlignment.Center;
                }
                gridControl[i + 1, 3].Text = cgo.Name;
                gridControl[i + 1, 3].CellType = "Static";
                gridControl[i + 1, 3].BackColor = SystemColors.Control;
                // Removing before adding keeps exactly one subscription per object, even though
                // RefreshGrid runs after every change.
                h.OnDataChanged -= new HDTGridObject.DataChangedDelegate(this.OnDataChanged);
                h.OnDataChanged += new HDTGridObject.DataChangedDelegate(this.OnDataChanged);
                // Column 4 is bound to the live grid object, so edits there go to the value object
                // rather than only to the cell text.
                gridControl.AddHDTGridObject(i + 1, 4, h);
            }
			gridControl.ColWidths.ResizeToFit(GridRangeInfo.Cols(1,4));
		}

		#endregion
		#region File Handling
		private void miLoad_Click(object sender, System.EventArgs e)
		{
			LoadFormData();
		}

		private void miSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}
		#endregion

		#region Context Menu
		private void miMoveUp_Click(object sender, System.EventArgs e)
		{
			// The current row must be a data row; the popup handler disables this item when no
			// cell is current.
			int cellRowIndex = gridControl.CurrentCell.RowIndex;
			
			gridControl.Rows.MoveRange(cellRowIndex, 1, cellRowIndex - 1);
			// The grid row moves from r to r - 1, and the controller gets index r - 1. For row 3,
			// MoveUp(2) is called, and RefreshGrid then redraws from the controller's order.
			this.m_controller.MoveUp(cellRowIndex - 1);

			RefreshGrid();
		}

		private void miMoveDown_Click(object sender, System.EventArgs e)
		{
			int cellRowIndex = gridControl.CurrentCell.RowIndex;
			
			gridControl.Rows.MoveRange(cellRowIndex, 1, cellRowIndex + 1);
			// The controller index is the row minus 1, as in MoveUp; the controller moves that
			// entry down by one.
			this.m_controller.MoveDown(cellRowIndex - 1);

			RefreshGrid();
		}

		private void miDelete_Click(object sender, System.EventArgs e)
		{
			int cellRowIndex = gridControl.CurrentCell.RowIndex;

			// RemoveRange takes a from and to row; passing the same row twice removes that one
			// row.
			gridControl.Rows.RemoveRange(cellRowIndex, cellRowIndex); 
			this.m_controller.Delete(cellRowIndex - 1);

			RefreshGrid();
		}

		private void miRename_Click(object sender, System.EventArgs e)
		{
			int cellRowIndex = gridControl.CurrentCell.RowIndex;
			// The rename dialog is prefilled with the current name from column 3.
			FrmRename f = new FrmRename(gridControl[cellRowIndex, 3].Text);
			f.Text = "Rename";
			DialogResult r = f.ShowDialog(this);
			if(r == System.Windows.Forms.DialogResult.OK)
			{
				string s = f.NewName;
				gridControl[cellRowIndex, 3].Text = s;
				// Only the name cell and the controller entry change, so no full RefreshGrid is
				// needed.
				this.m_controller.Rename(cellRowIndex - 1, s);
			}				
		}

		private void contextMenu_Popup(object sender, System.EventArgs e)
		{
			if(this.gridControl.CurrentCell == null ||
				!this.gridControl.CurrentCell.HasCurrentCell)
			{
				this.miMoveDown.Enabled = false;
				this.miMoveUp.Enabled = false;
				this.miDelete.Enabled = false;
				this.miRename.Enabled = false;
				return;
			}

			// Row 1 is the first data row, so it cannot move up.
			if(this.gridControl.CurrentCell.RowIndex == 1)
			{
				this.miMoveUp.Enabled = false;
			}
			else
			{
				this.miMoveUp.Enabled = true;
			}

			// Because row 0 is the header, RowCount is also the index of the last data row, which
			// cannot move down.
			if(this.gridControl.CurrentCell.RowIndex == this.gridControl.RowCount)
			{
				this.miMoveDown.Enabled = false;
			}
			else
			{
				this.miMoveDown.Enabled = true;
			}

			this.miDelete.Enabled = true;
			this.miRename.Enabled = true;

		}


		#endregion

		#region IHDTForm Members
		public HDTFeatureController HDTFeatureController
		{
			get
			{
				return this.nodeCoreController;
			}
		}
		#endregion

		private void miResetToDefault_Click(object sender, System.EventArgs e)
		{
			m_controller.ResetToDefault();
			this.RefreshGrid();
			return;
		}
        /// <summary>
        /// Acts only when given exactly one string, which is opened as an XML file path; any other
        /// argument list leaves the form unchanged.
        /// </summary>
        public void InitializeForm(ArrayList objects)
        {
            if (objects.Count == 1 && objects[0] is string)
            {
                string filename = objects[0] as string;
                System.IO.FileStream stream = new System.IO.FileStream(filename, System.IO.FileMode.Open);
                m_controller.LoadXmlFile(stream);

                stream.Close();
                nodeCoreController.WriteChangeEnabled = true;
                RefreshGrid();
            }
        }
        /// <summary>
        /// Exports the current feature definition as XML under a new name, in a CustomFeatures
        /// folder beside the executable; the folder is created if needed.
        /// </summary>
        private void miCreateNewRegFeature_Click(object sender, System.EventArgs e)
        {
            FrmRename f = new FrmRename(this.Text);
            DialogResult r = f.ShowDialog(this);
            if (r == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    string path = Application.StartupPath + "\\" + "CustomFeatures";
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                    // The name entered by the user becomes the file name, e.g. "MyRegs" gives
                    // CustomFeatures\MyRegs.xml.
                    string filename = path + "\\" + f.NewName + ".xml";

                    System.IO.FileStream stream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                    writer.BaseStream.Seek(0, System.IO.SeekOrigin.End);

                    // The feature root is found by this form's feature name, and its FeatureName
                    // is overwritten with the new name before saving. When root.Data is null, the
                    // file is created but nothing is written to it.
                    FeatureRoot root = HDTGlobals.HDTApplication.GetFeatureRoot(m_featureName);
                    if (root.Data != null)
                    {
                        root.Data.FeatureName = f.NewName;
                        m_controller.SaveAsXmlFile(writer, root);
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, "Save Error");
                }
            }
        }

        /// <summary>
        /// Toggles a flag that is read on each Write and Write All click.
        /// </summary>
        private void miForceRefresh_Click(object sender, System.EventArgs e)
        {
            miForceRefresh.Checked = !miForceRefresh.Checked;
        }

        public System.Drawing.Printing.PrintDocument GetPrintDocument()
        {
            // Printing reproduces the grid as it is currently drawn.
            return FormUtilities.GetPrintDocument(gridControl, FeatureNames.CustomRegisters);
        }

        private void miSetDefaults_Click(object sender, System.EventArgs e)
        {
            // Only the controller is updated; the grid is not refreshed here.
            this.m_controller.SetDefaults();
        }
	}
}
