/*
 * Shows an ordered script of debug actions in a five-column grid, where grid row r always mirrors
 * entry r-1 of the controller's ActionList. Buttons append fixed actions, dragging registers onto
 * the grid appends register actions through the controller, and the context menu loads, saves,
 * reorders, deletes and renames entries. Before running or saving, UpdateControllerData copies the
 * edited cell text back into the actions, so grid rows and list entries must stay index-aligned.
 * Run pauses DB-ready polling, enters debug mode if needed, runs the controller's script while
 * listening for DB-ready changes, then restores polling. The node and core combos draw their
 * choices from shared string collections that are refilled when a node is picked.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Grid;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib.PollingWindow;
namespace LANLETRA.HDT.Features.CustomActionFeature
{
	/// <summary>
	/// Summary description for FrmCustomAction.
	/// </summary>
	public class FrmCustomAction : System.Windows.Forms.Form, IHDTForm, IHDTSaveable, IHDTPrintable, ISaveToText
	{
		private System.Windows.Forms.ImageList actionImageList;
		private System.Windows.Forms.Panel paActionButton;
		private System.Windows.Forms.Panel paActionList;
		private HDTGridControl gcActionList;
		private System.Windows.Forms.Button buRun;

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Written as the first line of the text export and passed into CustomActionFormData as its
		/// feature name.
		/// </summary>
		private string m_featureName;
		private System.Windows.Forms.Button buSingStep;
		private System.Windows.Forms.Button buExitRip;
		private System.Windows.Forms.Button buHDTOn;
		/// <summary>
		/// Owns the action list that the grid mirrors and runs the script; it is disposed when the
		/// form closes.
		/// </summary>
		private CustomActionController m_controller;
		private System.Windows.Forms.Button buExitHDT;
		private System.Windows.Forms.Button buExitRes;
		/// <summary>
		/// Grid row of the most recently appended button action, recomputed as RowCount + 1 by each
		/// add handler.
		/// </summary>
		private int m_rowcount;
		private System.Windows.Forms.ContextMenu ctxCustomAction;
		private System.Windows.Forms.MenuItem miLoad;
		private System.Windows.Forms.MenuItem miSaveAs;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem miMoveUp;
		private System.Windows.Forms.MenuItem miMoveDown;
		private System.Windows.Forms.MenuItem miDelete;
		private System.Windows.Forms.MenuItem miRename;
		private System.Windows.Forms.Label lblProcess;
		/// <summary>
		/// RegisterAction names in enum declaration order; the code treats a name's position here
		/// as the enum's integer value when converting in both directions.
		/// </summary>
		private System.Collections.Specialized.StringCollection registerAction;
		/// <summary>
		/// Choice list shared by every core combo; PopulateCore clears and refills it for whichever
		/// node was chosen last.
		/// </summary>
		private System.Collections.Specialized.StringCollection cores;
		/// <summary>
		/// "Node 0" to "Node n-1" followed by "All Nodes", so "All Nodes" is always at index
		/// nodes.Count - 1.
		/// </summary>
		private System.Collections.Specialized.StringCollection nodes;
		private System.Windows.Forms.Panel paRun;
		private System.Windows.Forms.Panel paCustomAction;
        private Platform platform;

		public FrmCustomAction(string featureName, CustomActionController c)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Configure default mode. Note: This controller does not support
			// read-only mode, which why we do not set the state here.
            gcActionList.Properties.ColHeaders = false;

			// Feature name, controller and lookup lists are set up here, after InitializeComponent
			// has created the grid these handlers attach to.
			m_featureName = featureName;
			m_controller = c;
			m_rowcount = 0;
			// Progress events from RunScript update lblProcess; this subscription is removed in
			// FrmCustomAction_Closed.
			m_controller.OnActionProcess += new ActionChangeEventHandler(m_controller_OnActionProcess);
			registerAction = new StringCollection();
			nodes = new StringCollection();
			cores = new StringCollection();

            #region registeraction
			// Fills the column-5 choice list used by every register row's combo.
			registerAction.AddRange(Enum.GetNames(typeof(RegisterAction)));
			#endregion

			gcActionList.CurrentCellCloseDropDown+=new Syncfusion.Windows.Forms.PopupClosedEventHandler(gcActionList_CurrentCellCloseDropDown);
			gcActionList.CurrentCellEditingComplete+=new EventHandler(gcActionList_CurrentCellEditingComplete);

			// Populate combo box - node & core.
			platform=Platform.Current;
			// One entry per node in the platform; for two nodes this gives "Node 0" and "Node 1".
			for (int i=0; i < platform.NodeList.Count; i++)
			{
				nodes.Add("Node "+i.ToString());
			}

			// The starting core list comes from node 0's core count; PopulateCore later rebuilds
			// it per node.
			for (int i=0; i < platform.CoresPerNode[0]; i++)
			{
				cores.Add("Core "+i.ToString());
			}

			// Added after the loop so it is the last entry, the index UpdateGrid uses for the "All
			// Nodes,All Cores" case.
			nodes.Add("All Nodes");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmCustomAction));
			this.gcActionList = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.ctxCustomAction = new System.Windows.Forms.ContextMenu();
			this.miLoad = new System.Windows.Forms.MenuItem();
			this.miSaveAs = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.miMoveUp = new System.Windows.Forms.MenuItem();
			this.miMoveDown = new System.Windows.Forms.MenuItem();
			this.miDelete = new System.Windows.Forms.MenuItem();
			this.miRename = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.paActionButton = new System.Windows.Forms.Panel();
			this.buSingStep = new System.Windows.Forms.Button();
			this.actionImageList = new System.Windows.Forms.ImageList(this.components);
			this.buExitRip = new System.Windows.Forms.Button();
			this.buHDTOn = new System.Windows.Forms.Button();
			this.buExitHDT = new System.Windows.Forms.Button();
			this.buExitRes = new System.Windows.Forms.Button();
			this.paActionList = new System.Windows.Forms.Panel();
			this.buRun = new System.Windows.Forms.Button();
			this.lblProcess = new System.Windows.Forms.Label();
			this.paRun = new System.Windows.Forms.Panel();
			this.paCustomAction = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.gcActionList)).BeginInit();
			this.paActionButton.SuspendLayout();
			this.paActionList.SuspendLayout();
			this.paRun.SuspendLayout();
			this.paCustomAction.SuspendLayout();
			this.SuspendLayout();
			// 
			// gcActionList
			// 
			this.gcActionList.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.Click;
			this.gcActionList.AllowDrop = true;
			this.gcActionList.ColCount = 5;
			this.gcActionList.ContextMenu = this.ctxCustomAction;
			this.gcActionList.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Office2003Silver;
			this.gcActionList.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.gcActionList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcActionList.Location = new System.Drawing.Point(0, 0);
			this.gcActionList.Name = "gcActionList";
			this.gcActionList.RowCount = 0;
			this.gcActionList.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)(MouseButtons.Left | MouseButtons.Middle));
			this.gcActionList.Size = new System.Drawing.Size(614, 280);
			this.gcActionList.TabIndex = 3;
			this.gcActionList.DragDrop += new System.Windows.Forms.DragEventHandler(this.gcActionList_DragDrop);
            // 
            // ctxCustomAction
            // 
            this.ctxCustomAction.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.miLoad,
																							 this.miSaveAs,
																							 this.menuItem3,
																							 this.miMoveUp,
																							 this.miMoveDown,
																							 this.miDelete,
																							 this.miRename,
																							 this.menuItem4});
            this.ctxCustomAction.Popup += new System.EventHandler(this.ctxCustomAction_Popup);
            // 
            // miLoad
            // 
            this.miLoad.Index = 0;
            this.miLoad.Text = "Load...";
            this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
            // 
            // miSaveAs
            // 
            this.miSaveAs.Index = 1;
            this.miSaveAs.Text = "Save As...";
            this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.Text = "-";
            // 
            // miMoveUp
            // 
            this.miMoveUp.Index = 3;
            this.miMoveUp.Text = "MoveUp";
            this.miMoveUp.Click += new System.EventHandler(this.miMoveUp_Click);
            // 
            // miMoveDown
            // 
            this.miMoveDown.Index = 4;
            this.miMoveDown.Text = "MoveDown";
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
            // menuItem4
            // 
            this.menuItem4.Index = 7;
            this.menuItem4.Text = "-";
            // 
            // paActionButton
            // 
            this.paActionButton.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.paActionButton.Controls.Add(this.buSingStep);
            this.paActionButton.Controls.Add(this.buExitRip);
            this.paActionButton.Controls.Add(this.buHDTOn);
            this.paActionButton.Controls.Add(this.buExitHDT);
            this.paActionButton.Controls.Add(this.buExitRes);
            this.paActionButton.Location = new System.Drawing.Point(24, 17);
            this.paActionButton.Name = "paActionButton";
            this.paActionButton.Size = new System.Drawing.Size(96, 280);
            this.paActionButton.TabIndex = 0;
            // 
            // buSingStep
            // 
            this.buSingStep.ImageIndex = 4;
            this.buSingStep.ImageList = this.actionImageList;
            this.buSingStep.Location = new System.Drawing.Point(24, 144);
            this.buSingStep.Name = "buSingStep";
            this.buSingStep.Size = new System.Drawing.Size(48, 23);
            this.buSingStep.TabIndex = 7;
            this.buSingStep.Click += new System.EventHandler(this.buSingStep_Click);
            // 
            // actionImageList
            // 
            this.actionImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.actionImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("actionImageList.ImageStream")));
            this.actionImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // buExitRip
            // 
            this.buExitRip.ImageIndex = 3;
            this.buExitRip.ImageList = this.actionImageList;
            this.buExitRip.Location = new System.Drawing.Point(24, 112);
            this.buExitRip.Name = "buExitRip";
            this.buExitRip.Size = new System.Drawing.Size(48, 23);
            this.buExitRip.TabIndex = 4;
            this.buExitRip.Click += new System.EventHandler(this.buExitRip_Click);
            // 
            // buHDTOn
            // 
            this.buHDTOn.ImageIndex = 0;
            this.buHDTOn.ImageList = this.actionImageList;
            this.buHDTOn.Location = new System.Drawing.Point(24, 16);
            this.buHDTOn.Name = "buHDTOn";
            this.buHDTOn.Size = new System.Drawing.Size(48, 23);
            this.buHDTOn.TabIndex = 3;
            this.buHDTOn.Click += new System.EventHandler(this.buHDTOn_Click);
            // 
            // buExitHDT
            // 
            this.buExitHDT.ImageIndex = 1;
            this.buExitHDT.ImageList = this.actionImageList;
            this.buExitHDT.Location = new System.Drawing.Point(24, 48);
            this.buExitHDT.Name = "buExitHDT";
            this.buExitHDT.Size = new System.Drawing.Size(48, 23);
            this.buExitHDT.TabIndex = 6;
            this.buExitHDT.Click += new System.EventHandler(this.buExitHDT_Click);
            // 
            // buExitRes
            // 
            this.buExitRes.ImageIndex = 2;
            this.buExitRes.ImageList = this.actionImageList;
            this.buExitRes.Location = new System.Drawing.Point(24, 80);
            this.buExitRes.Name = "buExitRes";
            this.buExitRes.Size = new System.Drawing.Size(48, 23);
            this.buExitRes.TabIndex = 5;
            this.buExitRes.Click += new System.EventHandler(this.buExitRes_Click);
            // 
            // paActionList
            // 
            this.paActionList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.paActionList.Controls.Add(this.gcActionList);
            this.paActionList.Location = new System.Drawing.Point(168, 17);
            this.paActionList.Name = "paActionList";
            this.paActionList.Size = new System.Drawing.Size(616, 282);
            this.paActionList.TabIndex = 1;
            // 
            // buRun
            // 
            this.buRun.Dock = System.Windows.Forms.DockStyle.Right;
            this.buRun.Location = new System.Drawing.Point(749, 0);
            this.buRun.Name = "buRun";
            this.buRun.Size = new System.Drawing.Size(75, 32);
            this.buRun.TabIndex = 2;
            this.buRun.Text = "Run";
            this.buRun.Click += new System.EventHandler(this.buRun_Click);
            // 
            // lblProcess
            // 
            this.lblProcess.Location = new System.Drawing.Point(176, 312);
            this.lblProcess.Name = "lblProcess";
            this.lblProcess.Size = new System.Drawing.Size(264, 23);
            this.lblProcess.TabIndex = 3;
            // 
            // paRun
            // 
            this.paRun.Controls.Add(this.buRun);
            this.paRun.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.paRun.Location = new System.Drawing.Point(0, 381);
            this.paRun.Name = "paRun";
            this.paRun.Size = new System.Drawing.Size(824, 32);
            this.paRun.TabIndex = 4;
            // 
            // paCustomAction
            // 
            this.paCustomAction.AutoScroll = true;
            this.paCustomAction.Controls.Add(this.paActionButton);
            this.paCustomAction.Controls.Add(this.lblProcess);
            this.paCustomAction.Controls.Add(this.paActionList);
            this.paCustomAction.Dock = System.Windows.Forms.DockStyle.Fill;
            this.paCustomAction.Location = new System.Drawing.Point(0, 0);
            this.paCustomAction.Name = "paCustomAction";
            this.paCustomAction.Size = new System.Drawing.Size(824, 381);
            this.paCustomAction.TabIndex = 5;
            // 
            // FrmCustomAction
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(824, 413);
            this.ContextMenu = this.ctxCustomAction;
            this.Controls.Add(this.paCustomAction);
            this.Controls.Add(this.paRun);
            this.Name = "FrmCustomAction";
            this.Text = "Customized Action";
            this.Closed += new System.EventHandler(this.FrmCustomAction_Closed);
            ((System.ComponentModel.ISupportInitialize)(this.gcActionList)).EndInit();
            this.paActionButton.ResumeLayout(false);
            this.paActionList.ResumeLayout(false);
            this.paRun.ResumeLayout(false);
            this.paCustomAction.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		#region IHDTForm Members
		/// <summary>
		/// Reading captures the controller's current data but does not read the grid, so callers
		/// run UpdateControllerData first, as SaveFormAs does.
		/// </summary>
		public LANLETRA.HDT.HDTLib.FormDataObject FormData
		{
			get 
			{	
				CustomActionFormData fd = new CustomActionFormData(this);
				fd.ControllerData = m_controller.ControllerData;				
				return fd;
			}
			set 
			{ 
			    // Values of any other type are ignored and leave the form unchanged.
			    if (value is CustomActionFormData)
				{
                    // The grid is emptied before the controller data is replaced, so RetrieveData
                    // builds rows only from the new list.
                    gcActionList.RowCount = 0;
				    m_controller.ControllerData = (value as CustomActionFormData).ControllerData;
					// In reader mode the grid is made read-only and Run is disabled; otherwise Run
					// is turned back on.
					if (m_controller.ReaderMode)
					{
						gcActionList.SetViewState(HDTGridState.READONLY);
						buRun.Enabled = false;
					}
                    else
						buRun.Enabled = true;
					RetrieveData();
				}
			}
		}


		#endregion

		#region IHDTPrintable Members

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			// Pass the FeatureName because we want the Report Header use it.
			// Ideally, it would be better to pass in the instance that implements
			// the INameableFeature, but since GetPrintDocument within this feature
			// is only used for printing (not previewing), passing the FeatureName
			// should yield the same result.
            return FormUtilities.GetPrintDocument(gcActionList, FeatureNames.CustomAction);
		}

		#endregion
		
		#region private form functions

		/// <summary>
		/// Rebuilds the grid from scratch: ActionList[i] becomes row i+1, then the columns share
		/// the width evenly.
		/// </summary>
		private void RetrieveData()
		{
            gcActionList.RowCount = 0;
			
			for (int i=0; i < m_controller.ActionList.Count; i++)
			{
				CustomAction action = (CustomAction)m_controller.ActionList[i];	
				UpdateGrid(action,i);
			}
			
			FormUtilities.ResizeAllColumns( gcActionList, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeSpaceEvenly);
			
		}

		/// <summary>
		/// Inserts row rowCount + 1 and lays it out by action type, restoring any saved ActionValue
		/// into the editable cells that UpdateControllerData later reads back.
		/// </summary>
		private void UpdateGrid(CustomAction action, int rowCount)
		{
			int c = rowCount +1;
			gcActionList.Rows.InsertRange(c,1);

			// Exit rows: the name spans columns 1 to 4, and column 5 holds a value of up to three
			// hex digits (max 0xFFF).
			if (action.GridAction == Action.EXIT_HDT || action.GridAction == Action.EXIT_RES || action.GridAction == Action.EXIT_RIP)
			{
				gcActionList[c,1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.Auto;
				gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(c,1,c,4));

				AddHexTextBox(c,5,"HHH",0xFFF);

				AddStatic(c,1,action.Name);
				if (action.ActionValue!= string.Empty && action.ActionValue!=null)
					gcActionList[c,5].Text = action.ActionValue;
			}
			else if (action.GridAction == Action.SINGLE_STEP)
			{
				// Single-step rows: the name spans columns 1 to 3, the node combo is in column 4
				// and the core combo in column 5.
				gcActionList[c,1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.Auto;
				gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(c,1,c,3));

				AddStatic(c,1,action.Name);

				if (action.ActionValue!= null && action.ActionValue != string.Empty)
				{
					// ActionValue has the form "Node n,Core m", written by UpdateControllerData;
					// for "Node 1,Core 3", nodeStr is "Node 1" and Substring(5) gives "1".
					int comma = action.ActionValue.IndexOf(',');
					int n=0;
					int co=0;
					string nodeStr = action.ActionValue.Substring(0,comma);
					string coreStr = action.ActionValue.Substring(comma+1);
					// Picks the trailing "All Nodes" entry and reduces the core list to "All
					// Cores"; co stays 0, which selects that single entry.
					if (nodeStr =="All Nodes" && coreStr =="All Cores")
					{
						n=nodes.Count-1;
						PopulateCore(nodeStr);
					}
					else if (nodeStr !=string.Empty && coreStr !=string.Empty)
					{
						n =int.Parse(nodeStr.Substring(5));
						co=int.Parse(coreStr.Substring(5));
						// An out-of-range node resets both indices to 0, and an out-of-range core
						// on a valid node resets only the core to 0.
						if (n < platform.NodeList.Count)
						{
							if (co >= platform[n].Cores.Count)
								co=0;
						}
						else
						{
							n=0;
							co=0;
						}
					}
					// Refills the shared core list for the chosen node before the core combo below
					// is built from it, so index co matches that node's cores.
					if (nodeStr != "All Nodes")
					{
						PopulateCore("Node "+n);
					}

					AddComboNode(c,4,n);
					AddComboCore(c,5,co);
				}
			}
			else if (action.GridAction == Action.ENTER_HDT)
			{
				// Enter rows carry no value, so the name covers all five columns.
				gcActionList[c,1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.Auto;
				gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(c,1,c,5));

				AddStatic(c,1,action.Name); // Configure Custom Action
			}
			else if (action.GridAction == Action.REGISTERACTION)
			{
				// Register rows: column 1 holds the device id spanning columns 1 and 2, or the
				// node in column 1 and core in column 2; column 3 holds the name, column 4 the
				// value object, and column 5 the register-action combo.
				HDTGridObject ob = action.GridObject; 
				
				if (action.DevID != string.Empty)
				{
					// .. and cover Node - Core
					gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(c, 1, c, 2));
					AddStatic(c,1,action.DevID);
				}
                else
				{
					// a register from target explorer - interleave node,core
					AddStatic(c, 1, "Node " + action.Node.ToString());
					AddStatic(c, 2, "Core " + action.Core.ToString());
				}

				AddStatic(c,3,action.Name);
				gcActionList.AddHDTGridObject(c, 4, ob);

                if (action.ActionValue != null && action.ActionValue != string.Empty)
				{
					gcActionList[c,4].Text = action.ActionValue;
				}
                
				AddCombo(c);
				// Replaces the combo's default first entry with the stored action, indexing
				// registerAction by the enum's integer value.
				if (registerAction != null && registerAction.Contains(action.REGISTERACTION.ToString()) )
				{
					gcActionList[c,5].Text = registerAction[Convert.ToInt32(action.REGISTERACTION)];
				}
			}
		}

		public bool SaveEnabled()
		{
			return false;
		}

		/// <summary>
		/// Writes either the binary form data (filter 1) or the grid as text (filter 2); any
		/// exception, including serialization errors, is reported in a message box.
		/// </summary>
		public void SaveFormAs()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Custom Action (*.cusa) | *.cusa|Text File (*.txt)|*.txt";

			if (sfd.ShowDialog() == DialogResult.OK)
			{
				string fileName = sfd.FileName;
				try
				{
					// Copies grid edits into the actions first, because FormData reads only the
					// controller.
					UpdateControllerData();
					System.IO.FileStream fs = new System.IO.FileStream(sfd.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
					StreamWriter sw = new StreamWriter(fs); 
					sw.BaseStream.Seek(0,SeekOrigin.End);

					// FilterIndex is 1-based and follows the order of the Filter string.
					switch (sfd.FilterIndex)
					{
						case 1:
							BinaryFormatter sf = new BinaryFormatter();
							sf.Serialize(fs,this.FormData);
							break;
						
						case 2:
							SaveToText(sw);
							break;
					}
					sw.Flush();
					fs.Close();
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message, "Save Error");
				}	
			}
		}

		public bool SaveAsEnabled()
		{
			return false;
		}

		public void SaveForm()
		{
		
		}

		/// <summary>
		/// Only CustomActionFormData is applied; a deserialization failure leaves obj null, so
		/// nothing is loaded and no message is shown.
		/// </summary>
		public void LoadFormData()
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Custom Action (*.cusa) | *.cusa";
			
			object obj =null;
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				try
				{
					FileStream fs = new FileStream(ofd.FileName, FileMode.Open);
					BinaryFormatter borrow = new BinaryFormatter();
					borrow.Binder = new FormDataBinder();
					try
					{
						obj = borrow.Deserialize(fs);
					}
					catch(Exception e)
					{						
						string errorMsg=e.ToString();
						if (errorMsg.Equals("ee"))
						{
							obj=null;
						}
						obj = null;
					}
					fs.Close();
				}
				catch (System.IO.IOException ioE)
				{
					// File open and read errors are reported; the form data stays as it was.
					MessageBox.Show(ioE.Message, "Save Error");
				}
			}

			if (obj != null && obj is CustomActionFormData)
			{
				// The FormData setter replaces the controller data and rebuilds the grid.
				this.FormData = obj as CustomActionFormData;
			}
		}

		#endregion
		
		#region private methods
		
		/// <summary>
		/// Read-only static cells show labels; miRename_Click has to turn on IgnoreReadOnly to
		/// change one.
		/// </summary>
		private void AddStatic(int row, int col, string text)
		{	
			GridStyleInfo style = new GridStyleInfo();
			style.CellType =GridCellTypeName.Static;
			style.Text = text;
			style.TextAlign= Syncfusion.Windows.Forms.Grid.GridTextAlign.Left;
			style.BackColor = System.Drawing.SystemColors.Control;
            style.ReadOnly = true;
            style.Font.Size = 9f;
			gcActionList[row,col]=style;
		}

        /// <summary>
        /// Mask "HHH" limits entry to three hex digits, and ValidateValue caps the value at maxVal.
        /// </summary>
        private void AddHexTextBox(int row, int col, string mask, int maxVal)
        {
            gcActionList.AddHDTTextBox(row, col);
            gcActionList[row, col].MaskEdit.Mask = mask;
            gcActionList[row, col].ValidateValue.Maximum = maxVal;
            gcActionList[row, col].HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
        }


		/// <summary>
		/// Register-action combo, always in column 5; it defaults to the first enum name until a
		/// saved value overrides it.
		/// </summary>
		private void AddCombo(int row)
		{
			GridStyleInfo style = new GridStyleInfo();
			style.CellType =GridCellTypeName.ComboBox;
			style.ExclusiveChoiceList=true;
			style.ChoiceList=registerAction;
			gcActionList[row,5]=style;
			gcActionList[row,5].Text = registerAction[0];
		}

		/// <summary>
		/// The "NodeCombo" tag is how the drop-down and editing handlers recognise node cells; an
		/// index at or past nodes.Count leaves the cell text empty.
		/// </summary>
		private void AddComboNode(int row, int col, int selectIndex)
		{
			GridStyleInfo style = new GridStyleInfo();
			style.CellType =GridCellTypeName.ComboBox;
			style.ExclusiveChoiceList=true;
			style.ChoiceList=nodes;
			gcActionList[row,col]=style;
			if (selectIndex < nodes.Count)
			{
				gcActionList[row,col].Text = nodes[selectIndex];
			}

			gcActionList[row,col].Tag = "NodeCombo";

		}

		/// <summary>
		/// Tagged "CoreCombo" so PopulateCoreCombo changes only real core cells; an out-of-range
		/// index leaves the text empty.
		/// </summary>
		private void AddComboCore(int row, int col, int selectIndex)
		{
			GridStyleInfo style = new GridStyleInfo();
			style.CellType =GridCellTypeName.ComboBox;
			style.ExclusiveChoiceList=true;
			style.ChoiceList=cores;
			gcActionList[row,col]=style;
			if (selectIndex < cores.Count)
				gcActionList[row,col].Text = cores[selectIndex];

			gcActionList[row,col].Tag="CoreCombo";
		}
		
		#endregion

		#region click events

		private void buExitRip_Click(object sender, System.EventArgs e)
		{
			// Each add handler appends one grid row at RowCount + 1 and one action at the end of
			// the list, keeping row = index + 1.
			m_rowcount = gcActionList.RowCount +1;
			gcActionList.Rows.InsertRange(m_rowcount,1);
			
			gcActionList[m_rowcount,1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.Auto;
			gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(m_rowcount,1,m_rowcount,4));

			AddHexTextBox(m_rowcount,5,"HHH",0xFFF);

			CustomAction action = new CustomAction(Action.EXIT_RIP);
			action.Name = "Exit rIP";
			// Exit actions start at "000", the same value shown in the hex cell.
			action.ActionValue = "000";

			AddStatic(m_rowcount,1,action.Name);
			gcActionList[m_rowcount,5].Text =action.ActionValue;
			
			m_controller.AddAction(action);

			FormUtilities.ResizeAllColumns(gcActionList, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeSpaceEvenly);
		}

		private void buHDTOn_Click(object sender, System.EventArgs e)
		{
			// Enter HDT has no editable value, so the whole row is covered by its name.
			m_rowcount = gcActionList.RowCount +1;
			gcActionList.Rows.InsertRange(m_rowcount,1);
			
			gcActionList[m_rowcount,1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.Auto;
			gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(m_rowcount,1,m_rowcount,5));
				
			CustomAction action = new CustomAction(Action.ENTER_HDT);
			action.Name = "Enter HDT";
			
			m_controller.AddAction(action);
			
			AddStatic(m_rowcount,1,action.Name);
			FormUtilities.ResizeAllColumns(gcActionList, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeSpaceEvenly);
		}

		private void buExitHDT_Click(object sender, System.EventArgs e)
		{
			m_rowcount = gcActionList.RowCount +1;
			gcActionList.Rows.InsertRange(m_rowcount,1);
			
			gcActionList[m_rowcount,1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.Auto;
			gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(m_rowcount,1,m_rowcount,4));
			
			AddHexTextBox(m_rowcount,5,"HHH",0xFFF);

			CustomAction action = new CustomAction(Action.EXIT_HDT);
			action.Name = "Exit HDT";
			// Same layout and default as the other exit actions: name over columns 1 to 4 and a
			// hex value in column 5.
			action.ActionValue ="000";

			AddStatic(m_rowcount,1,action.Name);
			gcActionList[m_rowcount,5].Text =action.ActionValue;
			m_controller.AddAction(action);
			FormUtilities.ResizeAllColumns(gcActionList, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeSpaceEvenly);
		}

		private void buExitRes_Click(object sender, System.EventArgs e)
		{
			m_rowcount = gcActionList.RowCount +1;
			gcActionList.Rows.InsertRange(m_rowcount,1);

			gcActionList[m_rowcount,1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.Auto;
			gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(m_rowcount,1,m_rowcount,4));

			// Same three-digit hex cell as the other exit rows.
			AddHexTextBox(m_rowcount,5,"HHH",0xfff);

			CustomAction action = new CustomAction(Action.EXIT_RES);
			action.Name = "Exit RES";
			action.ActionValue = "000";
			
			AddStatic(m_rowcount,1,action.Name);
			gcActionList[m_rowcount,5].Text =action.ActionValue;
			
			m_controller.AddAction(action);
			FormUtilities.ResizeAllColumns(gcActionList, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeSpaceEvenly);
		}

		private void buSingStep_Click(object sender, System.EventArgs e)
		{			
			// Starts at Node 0 / Core 0; ActionValue is left unset until UpdateControllerData
			// builds "Node n,Core m" from the combos.
			m_rowcount = gcActionList.RowCount +1;
			gcActionList.Rows.InsertRange(m_rowcount,1);

			gcActionList[m_rowcount,1].MergeCell = Syncfusion.Windows.Forms.Grid.GridMergeCellDirection.Auto;
			gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(m_rowcount,1,m_rowcount,3));

			AddComboNode(m_rowcount,4,0);
			AddComboCore(m_rowcount,5,0);
			
			CustomAction action = new CustomAction(Action.SINGLE_STEP);
			action.Name = "Single Step";

			m_controller.AddAction(action);
			
			AddStatic(m_rowcount,1,action.Name);
			FormUtilities.ResizeAllColumns(gcActionList, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeSpaceEvenly);
		}
		#endregion

		#region gridcontrol registeraction events

		/// <summary>
		/// Drag data is an ArrayList of object[,] cell blocks; each cell holding an HDTGridObject
		/// whose target is a Register is handed to the controller and gets its own appended row.
		/// </summary>
		private void gcActionList_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) 
		{
			if (e.Data.GetDataPresent("HDTGridControlDragData"))
			{
				ArrayList data = (ArrayList)e.Data.GetData("HDTGridControlDragData");
				if (data == null)
					return;
				
				// BeginUpdate and EndUpdate group the row additions into a single repaint.
				gcActionList.BeginUpdate();

				//as much as possible I just want to drag and drop register
				foreach(object[,] o in data)
				{
					for (int i=0; i< o.GetLength(0); i++)
					{
						for (int j=0; j< o.GetLength(1); j++)
						{
							if (o[i,j] is HDTGridObject)
							{
								HDTGridObject ob = o[i,j] as HDTGridObject;
								if (ob.TargetData is Register)
								{
									m_controller.AddTargetValue(ob.TargetData as Register);
									// RefreshGrid reads the action at the new last row, so it
									// relies on AddTargetValue having appended exactly one action.
									RefreshGrid();
								}
							}
						}
					}
				}
				gcActionList.EndUpdate();
				gcActionList.ColWidths.ResizeToFit(GridRangeInfo.Cols(1, 3));
			}
		}
				
		/// <summary>
		/// Grows the grid by one row and fills it from ActionList[count - 1]; e.g. with 3 rows,
		/// count becomes 4 and index 3 is read.
		/// </summary>
		private void RefreshGrid()
		{
			int count = ++gcActionList.RowCount;
			CustomAction action = (CustomAction)m_controller.ActionList[count-1];
			if (action.DevID != string.Empty)
			{
				gcActionList.CoveredRanges.Add(GridRangeInfo.Cells(count,1,count,2));
				AddStatic(count,1,action.DevID);
			}
            else
			{
				AddStatic(count,1,"Node "+action.Node.ToString());
				AddStatic(count,2,"Core "+action.Core.ToString());
			}
			
			AddStatic(count,3,action.Name);
			gcActionList.AddHDTGridObject(count, 4, action.GridObject);
			AddCombo(count);
			FormUtilities.ResizeAllColumns(gcActionList, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeSpaceEvenly);
		}

		private void buRun_Click(object sender, System.EventArgs e)
		{
			// Run is disabled for the whole synchronous run and re-enabled at the end.
			buRun.Enabled=false;
			bool needResume=false;
			
			// Polling is switched off during the script and switched back on only if it was on
			// before.
			if (HDTGlobals.HDTApplication.PollDBReadyButtonChecked)
			{
				needResume =true;
				HDTGlobals.HDTApplication.PollDBReadyButtonChecked = false;
			}

			UpdateControllerData();

			// Debug mode is entered on all targets only when DB-ready is not already asserted on
			// all of them.
			if (!JTagOperation.IsDBReadyAssertedAll())
			{
				JTagOperation.EnterHDTDebugModeAll();
			}

			// The handler is attached only for the length of RunScript, so DB-ready changes
			// outside a run do not open the polling window.
			JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);
			m_controller.RunScript();
			JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);

			lblProcess.Text = "Processing Completed";

			FormUtilities.ResizeAllColumns(gcActionList, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeSpaceEvenly);

			if (needResume)
			{
				HDTGlobals.HDTApplication.PollDBReadyButtonChecked = true;
			}

			buRun.Enabled=true;
		}

		/// <summary>
		/// When DB-ready reads low on all targets, a polling window without a cancel button is
		/// opened and started.
		/// </summary>
		private void OnDBReadyAssertedAll(DBReadyState state)
		{
			if (state == DBReadyState.ALL_LOW)
			{
				FrmPollingDBRdy frm = new FrmPollingDBRdy();
				frm.ShowCancel = false;
				frm.StartPolling();
			}
		}


		/// <summary>
		/// Copies grid text back into each action, reading row i + 1 for ActionList[i]; actions
		/// that have a GridObject are register rows.
		/// </summary>
		private void UpdateControllerData()
		{
			for (int i=0; i< m_controller.ActionList.Count; i++)
			{
				CustomAction action = (CustomAction)m_controller.ActionList[i];
				if (action.GridObject != null)
				{
					// An empty column 5 maps to enum value 0; otherwise the name's position is
					// parsed as the enum value, e.g. the third name gives "2".
					if (gcActionList[i+1,5].Text == string.Empty)
						action.REGISTERACTION = (RegisterAction)Enum.Parse(typeof(RegisterAction), "0");
					else
						action.REGISTERACTION = (RegisterAction)Enum.Parse(typeof(RegisterAction),
							registerAction.IndexOf(gcActionList[i+1,5].Text).ToString());

					action.ActionValue = gcActionList[i+1,4].Text;
				}
				else
				{	
					if (action.GridAction == Action.EXIT_HDT || action.GridAction == Action.EXIT_RES || action.GridAction == Action.EXIT_RIP)
					{
						// Exit rows keep the hex text from column 5.
						action.ActionValue = gcActionList[i+1,5].Text;
					}
					else if (action.GridAction == Action.SINGLE_STEP)
					{
						//singlestep is meant for processors, so we need to get the core number
						action.ActionValue = gcActionList[i+1,4].Text+","+gcActionList[i+1,5].Text;//get core number for single step...
					}
				}
			}
		}


		#endregion
		
		#region menuitem event handlers
		
		private void miLoad_Click(object sender, System.EventArgs e)
		{
			LoadFormData();			
		}

		private void miSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}

		/// <summary>
		/// Grid row r is list index r - 1; the controller entry is moved first, then the grid row,
		/// so both orders stay the same.
		/// </summary>
		private void miMoveUp_Click(object sender, System.EventArgs e)
		{
			int r = gcActionList.CurrentCell.RowIndex;
			m_controller.MoveUp(r-1);
			gcActionList.Rows.MoveRange(r,1,r-1);
		}

		private void miMoveDown_Click(object sender, System.EventArgs e)
		{
			int r = gcActionList.CurrentCell.RowIndex;
			m_controller.MoveDown(r-1);
			gcActionList.Rows.MoveRange(r,1,r+1);
		}

		private void miDelete_Click(object sender, System.EventArgs e)
		{
			// The controller entry at r - 1 is removed for grid row r.
			int r = gcActionList.CurrentCell.RowIndex;
			m_controller.Delete(r-1);
			gcActionList.Rows.RemoveRange(r,r);
		}

		/// <summary>
		/// Shows the name from column 3; the grid is updated only if the controller accepts the new
		/// name, and IgnoreReadOnly lifts the static cell's lock for that one write.
		/// </summary>
		private void miRename_Click(object sender, System.EventArgs e)
		{
			int r = gcActionList.CurrentCell.RowIndex;
			FrmRename fm = new FrmRename(gcActionList[r,3].Text);
			DialogResult result = fm.ShowDialog(this);
			if (result == DialogResult.OK)
			{				
				string newName = fm.NewName;
				if (m_controller.Rename(r-1, newName))
				{
					gcActionList.IgnoreReadOnly=true;
					gcActionList[r,3].Text = newName;
					gcActionList.IgnoreReadOnly=false;

					FormUtilities.ResizeAllColumns(gcActionList, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeSpaceEvenly);
				}
			}
		}

		/// <summary>
		/// Without a current cell, only Load and Save As stay enabled; the first row cannot move up
		/// and the last row cannot move down.
		/// </summary>
		private void ctxCustomAction_Popup(object sender, System.EventArgs e)
		{
			if (gcActionList.CurrentCell == null || ! gcActionList.CurrentCell.HasCurrentCell)
			{
				miMoveDown.Enabled=false;
				miMoveUp.Enabled=false;
				miDelete.Enabled = false;
				miRename.Enabled = false;
				return;
			}
			
			if (gcActionList.CurrentCell.RowIndex == 1)
				miMoveUp.Enabled=false;
			else miMoveUp.Enabled = true; 

			if (gcActionList.CurrentCell.RowIndex == gcActionList.RowCount)
				miMoveDown.Enabled=false;
			else miMoveDown.Enabled=true;

			miDelete.Enabled = true;
			miRename.Enabled = true;
		}

		#endregion

		#region FrmCustomAction events

		/// <summary>
		/// Refresh repaints at once, since the synchronous RunScript call in buRun_Click keeps the
		/// message loop from painting.
		/// </summary>
		private void m_controller_OnActionProcess(int CurrentAction, int TotalAction)
		{
			lblProcess.Text = "Processing " +CurrentAction + " of " + TotalAction;
			lblProcess.Refresh();
		}
		
		#endregion

		#region Populate combo event handlers

		/// <summary>
		/// Acts only on a cell tagged "CoreCombo": it refills the core list for the node and
		/// rebuilds the combo with the first core selected.
		/// </summary>
		private void PopulateCoreCombo(int row, int col, string node)
		{
			if (gcActionList[row,col].CellType == GridCellTypeName.ComboBox &&
				node !=string.Empty &&
				gcActionList[row,col].Tag is string &&
				(gcActionList[row,col].Tag as string ) == "CoreCombo" &&
				gcActionList[row,col].ChoiceList != null)
			{
				// Repopulate the cores in the combobox.
				PopulateCore(node);
				AddComboCore(row,col,0);
				
				FormUtilities.ResizeGridControl(gcActionList);
			}			
		}

		/// <summary>
		/// Parses the node index from text such as "Node 2" via Substring(5) and lists that node's
		/// cores; "All Nodes" gives just "All Cores", and empty text leaves the list as it is.
		/// </summary>
		private void PopulateCore(string node)
		{
			if (node != string.Empty)
			{
				if (node != "All Nodes")
				{
					int n = int.Parse(node.Substring(5));
					cores.Clear();
					for (int i=0; i < platform[n].Cores.Count; i++)
					{
						cores.Add("Core "+i.ToString());
					}
				}
                else
				{
					cores.Clear();
					cores.Add("All Cores");
				}
			}
		}

		/// <summary>
		/// When a node drop-down closes with a choice, the edit is ended right away so the core
		/// list refresh does not wait for the user to leave the cell.
		/// </summary>
		private void gcActionList_CurrentCellCloseDropDown(object sender, Syncfusion.Windows.Forms.PopupClosedEventArgs e)
		{
			if (e.PopupCloseType == Syncfusion.Windows.Forms.PopupCloseType.Done)
			{
				int row = gcActionList.CurrentCell.RowIndex;
				int col = gcActionList.CurrentCell.ColIndex;
				
				if (gcActionList[row,col].Tag is string
					&& ((string)gcActionList[row,col].Tag)== "NodeCombo")
				{
					gcActionList.CurrentCell.EndEdit();
				}
			}
		}

		/// <summary>
		/// After a node cell is edited, the core combo is taken to be the next column to the right.
		/// </summary>
		private void gcActionList_CurrentCellEditingComplete(object sender, EventArgs e)
		{
			int row = gcActionList.CurrentCell.RowIndex;
			int col = gcActionList.CurrentCell.ColIndex;
			if (gcActionList[row,col].Tag is string
				&& ((string)gcActionList[row,col].Tag)== "NodeCombo")
			{
				// update the cores in the core combo box.
				PopulateCoreCombo(row,col+1,gcActionList[row,col].Text);
			}
		}
		#endregion

		#region ISaveToText Members
		/// <summary>
		/// Writes the feature name, a blank line, then every grid row with each cell's text
		/// followed by three spaces.
		/// </summary>
		public void SaveToText(StreamWriter streamWriter)
		{
			streamWriter.WriteLine(m_featureName);
			streamWriter.WriteLine();

			for (int i = 1; i <= gcActionList.RowCount; i++)
			{
				string row = "";
				for (int j = 1; j <= gcActionList.ColCount; j++)
				{
					row = row + gcActionList[i,j].Text + "   ";
				}
				streamWriter.WriteLine(row);
			}

			streamWriter.Flush();
		}
		#endregion

		private void FrmCustomAction_Closed(object sender, System.EventArgs e)
		{
			// Removes the handlers added in the constructor, then disposes the controller, which
			// this form treats as its own.
			m_controller.OnActionProcess -= new ActionChangeEventHandler(m_controller_OnActionProcess);
			
			gcActionList.CurrentCellCloseDropDown-=new Syncfusion.Windows.Forms.PopupClosedEventHandler(gcActionList_CurrentCellCloseDropDown);
			gcActionList.CurrentCellEditingComplete-=new EventHandler(gcActionList_CurrentCellEditingComplete);
			m_controller.Dispose();
		}

		#region class CustomActionFormData
		/// <summary>
		/// Holds the feature name and form name plus the ControllerData that the FormData getter
		/// sets; the first constructor casts to FrmCustomAction, so any other form type throws
		/// InvalidCastException, and the second is the serialization constructor used when loading.
		/// </summary>
		[Serializable()]
		public class CustomActionFormData: FormDataObject
		{
			public CustomActionFormData(System.Windows.Forms.Form f) : base(((FrmCustomAction)f).m_featureName, f.Name)
			{
			}

			public CustomActionFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{			
			}
		}
		#endregion
	}
}
