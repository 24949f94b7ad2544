/*
 * Shows one node/core's register values as a two-column name/value grid, backed by a
 * BTHBControlController. The node/core bar docked at the bottom selects the target and raises read
 * and write events, and each handler passes the current node and core to the controller. Selecting
 * a node/core fills the grid with that controller's grid objects and subscribes to their change
 * events. Edits enable the Write Changes button until the next read or write. Reads can also start
 * on JTAG single-step and DB-ready events, which are subscribed in the constructor and removed
 * when the form closes. Data can be saved as binary, text or Perl, and loaded back from binary.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;


namespace LANLETRA.HDT.Features.BTHBControl
{
	/// <summary>
	/// class to create a new form for BTHBControlForm feature
	/// it creates a grid of two columns for name and data value
	/// </summary>
	public class FrmBTHBControl : System.Windows.Forms.Form, IHDTForm, IHDTSaveable, IFeatureForEventsTrigger, IHDTFeatureController, ISaveToPerl, ISaveToText, IHDTPrintable
	{
		// Variables
		BTHBControlController m_controller;
		/// <summary>
		/// Key for every PropertyPage lookup in this form; also written as the heading of the text
		/// save.
		/// </summary>
		string m_featureName;
		/// <summary>
		/// A single instance, created once in the constructor, so the grid fill can detach and
		/// reattach exactly this handler on each grid object.
		/// </summary>
		HDTGridObject.DataChangedDelegate OnDataChangedDelegate; // data changed delegate
		/// <summary>
		/// Bottom bar that picks the node/core; its selection is the argument to nearly every
		/// controller call in this form.
		/// </summary>
		private LANLETRA.HDT.HDTLib.HDTFeatureController nodeCoreController;
		private LANLETRA.HDT.HDTLib.HDTGridControl gcBTHB;
		private ContextMenu cmBTHB;
		private MenuItem menuItem2;
		private MenuItem miLoad;
		private MenuItem miSaveAs;
		private Panel panelGrid;
		private Panel panelView;
		private MenuItem miSetupCodeFlow;

		/// <summary>
		/// Serializable envelope for the binary save and load; the FormData getter fills it with a
		/// snapshot of the controller's data.
		/// </summary>
		[Serializable()]
		public class BTHBControlData : FormDataObject
		{
			/// <summary>
			/// Constructor taking the form - 'this'.
			/// Assumes only a Form Object is passed to, can easily be changed to UserControl instead of Form.
			/// </summary>
			public BTHBControlData(Form f) : base(FeatureNames.BTHBControlForm, f.Name)
			{
			}

			/// <summary>
			/// Constructor taking the SerializationInfo and StreamingContext for BinaryFormatter.
			/// </summary>
			public BTHBControlData(SerializationInfo info,StreamingContext context) : base(info, context)
			{
			}
		}

		/// <summary>
		/// Designer container, disposed in Dispose when disposing is true.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// FrmBTHBControl constructor
		/// </summary>
		public FrmBTHBControl(string featureName, BTHBControlController c)
		{
			// Initialize the form
			InitializeComponent();

			// Must be set before the PropertyPage lookups further down in this constructor.
			m_featureName = featureName;

			// Set Grid Properties
			gcBTHB.ColCount = 2;
            // 21 rows fit the fixed layout used when a node/core is selected: rows 1, 5, 6, 8 and
            // 9 are headers or spacers, leaving 16 rows for grid objects (rows 2–4, 7 and 10–21).
            gcBTHB.RowCount = 21;
			gcBTHB.Properties.ColHeaders = false;
			gcBTHB.Properties.RowHeaders = false;
			gcBTHB.BorderStyle = BorderStyle.None;
			// Replaces the Solid default set by the designer; borders are drawn per cell instead,
			// by AddHeader, AddBlank and the grid fill.
			gcBTHB.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.None;
			gcBTHB.OnDisplayTypeChanged += new HDTGridControl.DisplayTypeChanged(gcBTHB_OnDisplayTypeChanged);

			//Set Controller
			m_controller = c;

			// Created before any node/core selection can fill the grid and attach it to grid
			// objects.
			OnDataChangedDelegate = new HDTGridObject.DataChangedDelegate(OnDataChanged);

			// The bar is sized from the controller's cores-per-node layout before the initial
			// node/core is selected below.
			nodeCoreController.InitializeNodeCore(c.CoresPerNode);

			// attach the event handlers
            JTagLib.Current.OnSingleStep += new JTagLib.JTagDelegate(OnSingleStep);
            // Both events are static, so they would keep calling this form after it closes;
            // FrmBTHBControl_Closed removes them.
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);

			// The starting node/core comes from the feature's "Open with Node" and "Open with
			// Core" properties.
			nodeCoreController.SetNodeCore(PropertyPage.GetNode(m_featureName, "Open with Node"), PropertyPage.GetCore(m_featureName, "Open with Core"));

			SetUpForMultiNode();

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Wisard Generated Code
		/// <summary>
		/// All bar buttons are wired to the handlers below, and AllCoresSelected and
		/// AllNodesSelected share one handler.
		/// </summary>
		private void InitializeComponent()
		{
            this.gcBTHB = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.cmBTHB = new System.Windows.Forms.ContextMenu();
            this.miSetupCodeFlow = new System.Windows.Forms.MenuItem();
            this.miLoad = new System.Windows.Forms.MenuItem();
            this.miSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.nodeCoreController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.panelGrid = new System.Windows.Forms.Panel();
            this.panelView = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.gcBTHB)).BeginInit();
            this.panelGrid.SuspendLayout();
            this.panelView.SuspendLayout();
            this.SuspendLayout();
            // 
            // gcBTHB
            // 
            this.gcBTHB.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.gcBTHB.ContextMenu = this.cmBTHB;
            this.gcBTHB.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
            this.gcBTHB.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_16BIT;
            this.gcBTHB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcBTHB.Location = new System.Drawing.Point(0, 0);
            this.gcBTHB.Name = "gcBTHB";
            this.gcBTHB.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gcBTHB.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
            this.gcBTHB.Size = new System.Drawing.Size(576, 414);
            this.gcBTHB.TabIndex = 1;
            this.gcBTHB.Text = "hdtGridControl1";
            // 
            // cmBTHB
            // 
            this.cmBTHB.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miSetupCodeFlow,
            this.miLoad,
            this.miSaveAs,
            this.menuItem2});
            this.cmBTHB.Popup += new System.EventHandler(this.cmBTHB_Popup);
            this.miSetupCodeFlow.Text = "Setup For Code Flow";
            this.miSetupCodeFlow.Click += new System.EventHandler(this.miSetupCodeFlow_Click);
            // 
            // miLoad
            // 
            this.miLoad.Index = 1;
            this.miLoad.Text = "Load...";
            this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
            // 
            // miSaveAs
            // 
            this.miSaveAs.Index = 2;
            this.miSaveAs.Text = "Save As...";
            this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 3;
            this.menuItem2.Text = "-";
            // 
            // nodeCoreController
            // 
            this.nodeCoreController.AutoScroll = true;
            this.nodeCoreController.ButtonsEnabled = true;
            this.nodeCoreController.ButtonsVisible = true;
            this.nodeCoreController.CoresVisible = true;
            this.nodeCoreController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.nodeCoreController.Location = new System.Drawing.Point(0, 414);
            this.nodeCoreController.Name = "nodeCoreController";
            this.nodeCoreController.NodeCoreEnabled = true;
            this.nodeCoreController.NodesVisible = true;
            this.nodeCoreController.RefreshEnabled = true;
            this.nodeCoreController.ShowAllNodeAllCoreOption = true;
            this.nodeCoreController.Size = new System.Drawing.Size(576, 24);
            this.nodeCoreController.TabIndex = 0;
            this.nodeCoreController.WriteAllEnabled = true;
            this.nodeCoreController.WriteAllVisible = true;
            this.nodeCoreController.WriteChangeEnabled = true;
            this.nodeCoreController.WriteChgVisible = true;
            this.nodeCoreController.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteAllClick);
            this.nodeCoreController.AllCoresSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesOrCoresSelected);
            this.nodeCoreController.AllNodesWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesWriteClick);
            this.nodeCoreController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_ReadClick);
            this.nodeCoreController.AllNodesSelected += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesOrCoresSelected);
            this.nodeCoreController.AllCoresWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllCoresWriteClick);
            this.nodeCoreController.AllNodesWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllNodesWriteAllClick);
            this.nodeCoreController.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_WriteClick);
            this.nodeCoreController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_SelectedNodeCoreChanged);
            this.nodeCoreController.AllCoresWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.nodeCoreController_AllCoresWriteAllClick);
            // 
            // panelGrid
            // 
            this.panelGrid.Controls.Add(this.gcBTHB);
            this.panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGrid.Location = new System.Drawing.Point(0, 0);
            this.panelGrid.Name = "panelGrid";
            this.panelGrid.Size = new System.Drawing.Size(576, 414);
            this.panelGrid.TabIndex = 2;
            // 
            // panelView
            // 
            this.panelView.AutoScroll = true;
            this.panelView.Controls.Add(this.panelGrid);
            this.panelView.Controls.Add(this.nodeCoreController);
            this.panelView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelView.Location = new System.Drawing.Point(0, 0);
            this.panelView.Name = "panelView";
            this.panelView.Size = new System.Drawing.Size(576, 438);
            this.panelView.TabIndex = 3;
            // 
            // FrmBTHBControl
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(576, 438);
            this.ContextMenu = this.cmBTHB;
            this.Controls.Add(this.panelView);
            this.Name = "FrmBTHBControl";
            this.Text = "FrmBTHBControl";
            this.Closed += new System.EventHandler(this.FrmBTHBControl_Closed);
            ((System.ComponentModel.ISupportInitialize)(this.gcBTHB)).EndInit();
            this.panelGrid.ResumeLayout(false);
            this.panelView.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		#region Save Related
		/// <summary>
		/// Save and Save As are always available; SaveForm opens the same dialog as Save As.
		/// </summary>
		public bool SaveEnabled()
		{
			return true;
		}

		public bool SaveAsEnabled()
		{
			return true;
		}

		/// <summary>
		/// FilterIndex is 1-based and follows the filter order: 1 binary form data, 2 text, 3–5
		/// Perl read, write-changes and write-all. The three Perl entries are added only on
		/// internal builds, so other builds can only return 1 or 2.
		/// </summary>
		public void SaveFormAs() 
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "BTHB file (*.bthbr)|*.bthbr|Text File (*.txt)|*.txt";
			if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
			{
				sfd.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl|" +
				"Perl Write All File (*.pl)|*.pl";
			}
			
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// FileMode.Create truncates an existing file; the binary formatter and the
					// text writer both write to this stream.
					FileStream fileStream = new FileStream(sfd.FileName, FileMode.Create, FileAccess.Write);
					StreamWriter sw = new StreamWriter(fileStream);

					sw.BaseStream.Seek(0, SeekOrigin.End);
					// Based on filter index, call appropriate saving function
					switch(sfd.FilterIndex)
					{
						case 1:
							BinaryFormatter bf = new BinaryFormatter();
							// The FormData getter builds a fresh snapshot, so the file holds the
							// controller data as it is at save time.
							bf.Serialize(fileStream, this.FormData);
							break;
						case 2:
							SaveToText(sw);
							break;
						case 3:
							// The Perl variants use whichever node and core the bar currently has
							// selected.
							m_controller.PerlCodeRead(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), sw);
							break;
						case 4:
							m_controller.PerlCodeWriteChanges(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), sw);
							break;
						case 5:
							m_controller.PerlCodeWriteAll(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), sw);
							break;
					}

					// The StreamWriter buffers its output, so it must be flushed before the
					// underlying stream is closed, or text and Perl output could be lost.
					sw.Flush();
					fileStream.Close();
				}
				catch(Exception ex)
				{
					// Any failure while writing is shown to the user and is not rethrown.
					MessageBox.Show(ex.Message, "Save Error");
				}
			}
		}

		public void SaveForm()
		{
			SaveFormAs();
		}

		/// <summary>
		/// Loads only the binary format. A stream that fails to deserialize, or an object of
		/// another type, leaves the form unchanged.
		/// </summary>
		public void LoadFormData()
		{
			OpenFileDialog ofd = new OpenFileDialog();
			Object fileData = null;

			ofd.Filter = "BTHB file (*.bthbr)|*.bthbr";

			if (ofd.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// Open the file
					FileStream fs = new FileStream(ofd.FileName, FileMode.Open);
					// Create the formatter and deserialize the data into it
					BinaryFormatter bf = new BinaryFormatter();
					// Type resolution while deserializing goes through FormDataBinder.
					bf.Binder = new FormDataBinder();
					try
					{
						fileData = bf.Deserialize(fs);
					}
					catch(SerializationException)
					{
						// A corrupt or incompatible file is treated like no file at all.
						fileData = null;
					}

					// Close the file handle
					fs.Close();
				}
				catch(IOException ex)
				{
					MessageBox.Show(ex.Message, "Save Error");
				}
			}

			// Set the data in the current form
			if (fileData != null)
			{
				// Data saved by another form type deserializes without error but is ignored here.
				if (fileData is BTHBControlData)
				{
					FormData = fileData as BTHBControlData;
				}
			}
		}

		/// <summary>
		/// The getter returns a new envelope on each call. The setter replaces the controller's
		/// data, then sets the grid's view state from the controller's ReaderMode.
		/// </summary>
		public FormDataObject FormData
		{
			get
			{
				BTHBControlData bthbControlData = new BTHBControlData(this);
				bthbControlData.ControllerData = m_controller.ControllerData;
				return bthbControlData;
			}
			set
			{
				if(value != null && value is BTHBControlData)
				{
					BTHBControlData bthbControlData = value as BTHBControlData;
					m_controller.ControllerData = bthbControlData.ControllerData as BTHBControlController.BTHBControllerData;
                    // ReaderMode is read after the new data is assigned. In reader mode the grid
                    // is read-only, the bar is rebuilt from the controller's cores-per-node and
                    // its buttons are disabled.
                    if (m_controller.ReaderMode)
                    {
                        this.gcBTHB.SetViewState(HDTGridState.READONLY);
                        nodeCoreController.InitializeNodeCore(m_controller.CoresPerNode);
                        nodeCoreController.ButtonsEnabled = false;
                    }
                    else
                    {
                        this.gcBTHB.SetViewState(HDTGridState.NORMAL);
                    }
				}
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// The submenus are added only when the platform has more than one node entry or its first
		/// node has more than one core. For example, {1} adds none, while {2} or {1,1} adds both.
		/// </summary>
		private void SetUpForMultiNode()
		{
			if (Platform.Current.CoresPerNode.Length > 1 || Platform.Current.CoresPerNode[0] > 1)
			{
				MenuItem addrRange = new MenuItem("Apply full Address Range to current Node/Core");
				MenuItem setupAll = new MenuItem("Setup All Nodes/Cores");
				this.miSetupCodeFlow.MenuItems.Add(addrRange);
				this.miSetupCodeFlow.MenuItems.Add(setupAll);
				addrRange.Click += new EventHandler(miApplyAddrRange_Click);
				setupAll.Click += new EventHandler(miSetupAllNodes_Click);

			}
		}

		#region GridControlView State Code
		/// <summary>
		/// If the first grid object is still INITIAL, a read is started and Write Changes is
		/// disabled; otherwise the button follows the controller's dirty flag for that node/core.
		/// The grid is then filled row by row in controller order.
		/// </summary>
		private void nodeCoreController_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
            // refresh anyway if Status indicates Unavailable
            if (this.m_controller.GridObjects(e.currentNode, e.currentCore)[0].DataState == VALUE_STATUS.INITIAL)
            {
                this.nodeCoreController.WriteChangeEnabled = false;
                this.nodeCoreController.ReadClickAction();
            }
			else
				// either enable or disable if cores are dirty
				this.nodeCoreController.WriteChangeEnabled = this.m_controller.IsDirty(e.currentNode, e.currentCore);

			// populate hdtgrids
			IEnumerator ie = this.m_controller.GridObjects(e.currentNode, e.currentCore).GetEnumerator();
			// The enumerator advances only on data rows. With 16 objects, rows 2–4 get the first
			// three, row 7 the fourth and rows 10–21 the other twelve. Rows left over when objects
			// run out are not touched.
			for (int row = 1; row <= this.gcBTHB.RowCount; row++)
			{
                if (row == 1)
                {
                    AddHeader(row, "Trace Buffer Addresses");
                }
                else if (row == 5)
                {
                    AddBlank(row);
                }
                else if (row == 6)
                {
                    AddHeader(row, "User Data");
                }
                else if (row == 8)
                {
                    AddBlank(row);
                }
                else if (row == 9)
                {
                    AddHeader(row, "Trace Control");
                }
                else if (ie.MoveNext())
				{
					gcBTHB[row, 1].Text = ((HDTGridObject)ie.Current).Name;
					gcBTHB[row, 1].CellType = "Static";
					gcBTHB[row, 1].BackColor = SystemColors.Control;			
					gcBTHB[row, 1].Borders.Left = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
					gcBTHB[row, 1].Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
					gcBTHB[row, 1].Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);

					// Removing before adding keeps one subscription per object, even when the same
					// node/core is selected again.
					if (ie.Current is HDTGridObject)
					{
						((HDTGridObject)ie.Current).OnDataChanged -= this.OnDataChangedDelegate;
						((HDTGridObject)ie.Current).OnDataChanged += this.OnDataChangedDelegate;
					}					
					// Column 2 is bound to the grid object itself, so it can be edited and shows
					// the object's value.
					this.gcBTHB.AddHDTGridObject(row, 2, (HDTGridObject)ie.Current);
					gcBTHB[row, 2].Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
					gcBTHB[row, 2].Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
				}
			}

			// fit column 2 size
			gcBTHB.ColWidths[1] = 175;
			gcBTHB.ColWidths.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 2, 2, 2));			
			if (gcBTHB.ColWidths[2] < 125) gcBTHB.ColWidths[2] = 125;
			gcBTHB.RowHeights.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cols(1, 2));			

            // set Edit Mode on
            this.gcBTHB.SetViewState(HDTGridState.NORMAL);
        }

        /// <summary>
        /// A spacer row is a header with empty text and no borders on any side.
        /// </summary>
        private void AddBlank(int row)
        {
            AddHeader(row, "");
            gcBTHB[row, 1].Borders.Left = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gcBTHB[row, 1].Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gcBTHB[row, 1].Borders.Top = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gcBTHB[row, 1].Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
        }

        /// <summary>
        /// Covers columns 1–2 of the row, so the header text spans the grid's width as one
        /// centered, bold static cell.
        /// </summary>
        private void AddHeader(int row, string header)
        {
            gcBTHB[row, 1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.RowsInColumn;
            gcBTHB.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(row, 1, row, 2));
            gcBTHB[row, 1].CellType = "Static";
            gcBTHB[row, 1].HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
            gcBTHB[row, 1].BackColor = SystemColors.Control;
            gcBTHB[row, 1].Font.Bold = true;
            gcBTHB[row, 1].Text = header;
            gcBTHB[row, 1].Borders.Left = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
            gcBTHB[row, 1].Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
            gcBTHB[row, 1].Borders.Top = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
            gcBTHB[row, 1].Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid);
        }

		/// <summary>
		/// Nothing happens unless FormUtilities.VerifyRefresh allows it. After a read, Write
		/// Changes stays off until OnDataChanged sees a dirty object.
		/// </summary>
		private void nodeCoreController_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			if (FormUtilities.VerifyRefresh(this.nodeCoreController))
			{
				this.m_controller.Read(e.currentNode, e.currentCore);
				this.nodeCoreController.WriteChangeEnabled = false;  //disable write on reads


				// make sure width is not too narrow
				if (gcBTHB.ColWidths[2] <= 125)
				{
					// fit column 2 size
					gcBTHB.ColWidths.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 2, 2, 2));			
					if (gcBTHB.ColWidths[2] < 125) gcBTHB.ColWidths[2] = 125;
					gcBTHB.RowHeights.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cols(1, 2));			
				}
			}
		}
		#endregion

		#region Controller Data Code
		/// <summary>
		/// Each write handler passes the current node/core to its controller variant, then disables
		/// Write Changes until the next edit makes an object dirty.
		/// </summary>
		private void nodeCoreController_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			this.m_controller.WriteChanges(e.currentNode, e.currentCore);
			this.nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			this.m_controller.WriteAll(e.currentNode, e.currentCore);
			this.nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllCoresWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			this.m_controller.WriteChangesToAllCores(e.currentNode, e.currentCore);
			this.nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllCoresWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			this.m_controller.WriteToAllCores(e.currentNode, e.currentCore);
			this.nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			this.m_controller.WriteChangesToAllNodesCores(e.currentNode, e.currentCore);
			this.nodeCoreController.WriteChangeEnabled = false;
		}

		private void nodeCoreController_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			this.m_controller.WriteToAllNodesCores(e.currentNode, e.currentCore);
			this.nodeCoreController.WriteChangeEnabled = false;
		}
		#endregion

		#region Event Handler Code
		/// <summary>
		/// The grid shows a single node/core, so it is marked not applicable while all nodes or
		/// cores are selected.
		/// </summary>
		private void nodeCoreController_AllNodesOrCoresSelected(object sender, HDTFeatureControllerArgs e)
		{
			this.gcBTHB.SetViewState(HDTGridState.NOT_APPLICABLE);
		}

		private void miLoad_Click(object sender, System.EventArgs e)
		{
			LoadFormData();
		}

		private void miSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}

		/// <summary>
		/// Unlike the read and selection paths, this re-fit does not enforce the 125 minimum on
		/// column 2.
		/// </summary>
		private void gcBTHB_OnDisplayTypeChanged(HDTGridControl sender)
		{
			// reset grid spans
			gcBTHB.ColWidths[1] = 175;
			gcBTHB.ColWidths.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 2, 2, 2));
			gcBTHB.RowHeights.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cols(1, 2));
		}

        /// <summary>
        /// Reads only when the feature's "Refresh sync with Single Step" property is set and the
        /// bar allows refresh.
        /// </summary>
        private void OnSingleStep(object sender, JTagArgs e)
        {
            if (PropertyPage.GetBool(m_featureName, "Refresh sync with Single Step") &&
                this.nodeCoreController.RefreshEnabled)
            {
                this.nodeCoreController.ReadClickAction();
            }
        }

        /// <summary>
        /// ALL_HIGH reads only when "Refresh sync with HDT On" is set, and ALL_LOW only when
        /// "Refresh sync with HDT Off" is set. Any other state, or refresh being disabled, does
        /// nothing.
        /// </summary>
        private void OnDBReadyChanged(DBReadyState state)
        {
            if (this.nodeCoreController.RefreshEnabled)
            {
                // getting the values for refreshed at HDT on or off
                bool HDTON = PropertyPage.GetBool(m_featureName, "Refresh sync with HDT On");
                bool HDTOFF = PropertyPage.GetBool(m_featureName, "Refresh sync with HDT Off");

                if (((state == DBReadyState.ALL_HIGH) && (HDTON != false)) ||
                    ((state == DBReadyState.ALL_LOW) && (HDTOFF != false)))
                {
                    this.nodeCoreController.ReadClickAction();
                }
            }
        }
		#endregion

		/// <summary>
		/// Only turns Write Changes on; the read and write handlers turn it back off.
		/// </summary>
		private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			if (gridObject.DataState == VALUE_STATUS.DIRTY)
			{
				nodeCoreController.WriteChangeEnabled = true;
			}
		}
		#endregion
		#region IHDTForm Members

		/// <summary>
		/// Menu order is Setup For Code Flow, Load, Save As and separator. Starting at index 2
		/// disables only Save As and the separator.
		/// </summary>
		public void DisableControls()
		{
			for (int i = 2; i < this.cmBTHB.MenuItems.Count; i++)
			{
				this.cmBTHB.MenuItems[i].Enabled = false;
			}
		}
		#endregion

		#region PERL related
		/// <summary>
		/// Writes Perl write-all code for the node and core currently selected on the bar.
		/// </summary>
		public void SaveToPerlWriteAll(System.IO.StreamWriter streamWriter)
		{
			m_controller.PerlCodeWriteAll(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), streamWriter, false);
		}
		#endregion


        /// <summary>
        /// Mnemonics are handled first, so a matching key is consumed before the base dialog
        /// processing sees it.
        /// </summary>
        protected override bool ProcessDialogChar(char charCode)
        {
            // Check for item dialog characters first
            if (this.ProcessMnemonic(charCode))
                return true;

            // if not found, pass it onto the base method
            return base.ProcessDialogChar(charCode);
        }

		/// <summary>
		/// Applies the Property Page address range to the selected node/core, only after the user
		/// confirms.
		/// </summary>
		private void miSetupCodeFlow_Click(object sender, System.EventArgs e)
		{
			DialogResult dr = MessageBox.Show("The BTHB registers will be updated and applied to the target using the address range defined in the Property Page. " +
				"Do you want to continue?", 
				"SetUpForCodeFlow", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
			if (dr == DialogResult.Yes)
			{
				this.m_controller.SetupForCodeFlow(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore());
			}
		}

		/// <summary>
		/// Setup needs a single node/core, so the item is disabled while all nodes or cores are
		/// selected.
		/// </summary>
		private void cmBTHB_Popup(object sender, System.EventArgs e)
		{
			miSetupCodeFlow.Enabled = !nodeCoreController.AllNodesOrCoresSelected;
		}

		/// <summary>
		/// Removing a new delegate with the same target and method detaches the one added in the
		/// constructor. The controller is disposed here, so the form is not usable after closing.
		/// </summary>
		private void FrmBTHBControl_Closed(object sender, System.EventArgs e)
		{
            JTagLib.Current.OnSingleStep -= new JTagLib.JTagDelegate(OnSingleStep);
            JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
			m_controller.Dispose();
		}

        /// <summary>
        /// Exposes the node/core bar; GetPrintDocument uses its Description in the print title.
        /// </summary>
        public HDTFeatureController HDTFeatureController
        {
            get
            {
                return nodeCoreController;
            }
        }

        /// <summary>
        /// Writes a blank line, the feature name and a blank line, then the data for every
        /// node/core when all are selected, otherwise only for the current one.
        /// </summary>
        public void SaveToText(System.IO.StreamWriter streamWriter)
        {
            streamWriter.WriteLine("");
            streamWriter.WriteLine(m_featureName);
            streamWriter.WriteLine("");

            if (nodeCoreController.AllNodesOrCoresSelected)
            {
                m_controller.SaveAllToTextFile(streamWriter);
            }
            else
            {
                m_controller.SaveToTextFile(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore(), streamWriter);
            }
        }

        /// <summary>
        /// The print title is the feature name followed by the bar's Description.
        /// </summary>
        public PrintDocument GetPrintDocument()
        {
            return FormUtilities.GetPrintDocument(gcBTHB, FeatureNames.BTHBControlForm + HDTFeatureController.Description);
        }

        /// <summary>
        /// Makes the same SetupForCodeFlow call as the top-level menu item; only the confirmation
        /// text differs.
        /// </summary>
        private void miApplyAddrRange_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("The BTHB registers will be updated and applied to the target using the address range defined in the Property Page and the Trace Enable bit will be unset for all other node/cores.  " +
                "Do you want to continue?",
                "SetUpForCodeFlow", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (dr == DialogResult.Yes)
            {
                this.m_controller.SetupForCodeFlow(nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore());
            }
        }

        /// <summary>
        /// The controller receives no node/core here; it applies the range to all of them.
        /// </summary>
        private void miSetupAllNodes_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("The address range defined in the Property Page will be applied evenly for all node/cores and written to the target. " +
                "Do you want to continue?",
                "SetUpForCodeFlow", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (dr == DialogResult.Yes)
            {
                this.m_controller.SetupAllForCodeFlow();
            }
        }
	}
}
