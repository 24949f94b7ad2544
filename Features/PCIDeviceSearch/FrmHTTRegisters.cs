using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;

using Syncfusion.Grid;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.HDTLib;


namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	/// <summary>
	/// Summary description for FrmHTTRegisters.
	/// </summary>
	public class FrmHTTRegisters : FrmPCIRegisters, IFeatureForEventsTrigger, ISaveToPerl, ISaveToText
	{
		#region Constructors
		/// <summary>
		/// view for the HT Trace feature
		/// </summary>
		/// <param name="featureName">Name of the feature that registers this form.</param>
		/// <param name="controller">Controller object to do business functions</param>
		public FrmHTTRegisters(string featureName, HTTRegisterController controller)
			: base(featureName,controller)//call the default constructor
        {
			m_controller = controller;
			this.m_featureName = featureName;
            this.gcExtraGrid = new HDTGridControl();//the extra grid will be determined by parsing all registers
			this.statusLabel = new System.Windows.Forms.Label();
			this.panelExtra = new System.Windows.Forms.Panel();
			this.containerPanel = new System.Windows.Forms.Panel();
			this.InitializeHTTForm();
		}
		#endregion

		#region Init

		/// <summary>
		/// Initializes properties specific to HTT grid tab.
		/// </summary>
		private void InitializeHTTForm()
		{
			this.lblDeviceName.Visible = false;

			this.SetupMenuItems();
			//the feature controller remains visible for HTT so that the user will
			//know what node and core they are viewing
			this.SetupStartStopButtons();
			this.SetupFeatureController();

			this.SetupExtraGrid();
            
			//the panelMain gets all the space it needs.  The panelExtra which has the extraGrid sits below it
			gridBagLayout1.SetConstraints(panelMain, new GridBagConstraints(0, 1, 1, 1, 1.0, 1.0, AnchorTypes.North, FillType.Both, new Insets(0, 0, 0, 0), 0, 0, false));
			gridBagLayout1.SetMinimumSize(panelMain, new Size(0, 0));
			gridBagLayout1.SetPreferredSize(panelMain, new Size(0, 0));
            gridBagLayout1.SetConstraints(panelExtra, new GridBagConstraints(0, 2, 1, 1, 1.0, 1.0, AnchorTypes.North, FillType.Both, new Insets(0, 0, 0, 0), 0, 0, false));
            gridBagLayout1.SetMinimumSize(panelExtra, new Size(0, 0));
            gridBagLayout1.SetPreferredSize(panelExtra, new Size(0, 0));

			//create a container panel so that all controls are listed in a specific order.
			//---------------------------------------
			// gcPCIRegister (main grid)
			//---------------------------------------
			// panelExtra
			//   - gcExtraGrid (multi bits - multi cell)
			//---------------------------------------
			// FeatureController
			//   - start,stop buttons
			//   - read,writeChanges,writeAll buttons
			//   - node and core data entry
			//---------------------------------------
            this.gridBagLayout1.ContainerControl = containerPanel;
            this.containerPanel.Controls.Add(panelMain);
            this.containerPanel.Controls.Add(panelExtra);
            this.containerPanel.Dock = DockStyle.Fill;
            // Removing and re-adding moves the feature controller panel after containerPanel in
            // Controls. WinForms docks later controls first, so the Fill-docked container gets the
            // remaining space.
            this.Controls.Remove(panelFeatureControllerPCIRegister);
			this.Controls.Add(containerPanel);
			this.Controls.Add(panelFeatureControllerPCIRegister);

			//make the main grid display more registers by default - it has low priority in the layout manager.
			GridBagConstraints gBC = gridBagLayout1.GetConstraints(panelMain);
			// The weights are 6.0 for the main panel and 1.0 for panelExtra, so spare height is
			// split 6:7 to 1:7. For example, 70 spare pixels become 60 and 10.
			gBC.WeightY = 6.0;
			gridBagLayout1.SetConstraints(panelMain, gBC);

			if (LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
			{
				SetExtraGridBagWeight();
			}

			AddOnDataChanged();
		}

		private void SetExtraGridBagWeight()
		{
			//cause the extra grid to only display a single row
			GridBagConstraints gBC = gridBagLayout1.GetConstraints(panelExtra);
			gBC.WeightY = 1.0;
			gridBagLayout1.SetConstraints(panelExtra, gBC);
		}
		/// <summary>
		/// make extra grid only show values after they are located in the register data
		/// </summary>
		private void SetupExtraGrid()
		{
			// Internal builds get a one-row, three-column NC grid. Other builds get only a status
			// label in the same panel.
			if (LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
			{
				//  NC Register support
				this.gcExtraGrid.RowCount = 1;
				this.gcExtraGrid.ColCount = 3;
				this.gcExtraGrid.Name = "gcExtraGrid";
				this.gcExtraGrid.DefaultGridBorderStyle = GridBorderStyle.ThickRecessed;
				this.gcExtraGrid.DisplayType = DataDisplayType.DISP_NORMAL;
				this.gcExtraGrid.Properties.RowHeaders = false;
				this.gcExtraGrid.Properties.ColHeaders = true;
				this.gcExtraGrid.Properties.BackgroundColor = SystemColors.ControlLight;
				this.gcExtraGrid.TabIndex = 8;


				// Row 0 holds the headers. Row 1 is filled in AddObjectsToGrid.
				this.gcExtraGrid[0, 1].Text = "NB_CFG";
				this.gcExtraGrid[0, 2].Text = "NB_CFG";
				this.gcExtraGrid[0, 3].Text = "Transaction Control";

				this.gcExtraGrid.Visible = true;
				//these statements effectivly locate the size and scrollbars for the panel
				FormUtilities.ResizeGridControl(this.gcExtraGrid);

				this.panelExtra.AutoScroll = true;
				// The panel is sized to the grid after the grid is resized. AutoScroll covers any
				// overflow.
				this.panelExtra.Height = this.gcExtraGrid.Height;
				//associated properties to set the correct location of the grid control

				this.panelExtra.Dock = DockStyle.Bottom;
				//end properties

				this.panelExtra.Controls.Add(gcExtraGrid);
				//end NC support
			}
			else
			{
				//register writes are not supported, put text in the extra panel to tell the user so
				statusLabel.Text = "No NC Links exist for this HT Node. Writing to registers is disabled.";
				statusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
				statusLabel.Dock = DockStyle.Fill;
				statusLabel.Visible = true;
				this.panelExtra.Controls.Add(statusLabel);
			}
		}
		/// <summary>
		/// Setup menu items specific to monitor tab.
		/// </summary>
		private void SetupMenuItems()
		{
			//make "Save As..." visible.
			menuItem_SaveAs.Enabled = true;

			menuItem_SetPointers = new MenuItem();
			menuItem_SetPointers.Index = 0;
			menuItem_SetPointers.Text = "Set Address Pointer To Base";
			menuItem_SetPointers.Click += new EventHandler(this.SetPointersToBase);
			this.ctxtPCIRegisters.MenuItems.Add(menuItem_SetPointers);

			menuItem_ViewAddressPointer = new MenuItem();
			menuItem_ViewAddressPointer.Index = 1;
			menuItem_ViewAddressPointer.Text = "View Address Pointer...";
			menuItem_ViewAddressPointer.Click += new EventHandler(this.ViewAddressPointer);
			this.ctxtPCIRegisters.MenuItems.Add(menuItem_ViewAddressPointer);
		}
        private void SetupStartStopButtons()
		{
			this.stopButton = new Button();
			this.stopButton.Name = "stopButton";
			this.stopButton.Text = "Stop Now";
			this.stopButton.Click += new EventHandler(this.stopButton_Click);
			this.panelFeatureControllerPCIRegister.Controls.Add(this.stopButton);

			this.startButton = new Button();
			this.startButton.Name = "startButton";
			this.startButton.Text = "Start Now";
			this.startButton.Click += new EventHandler(this.startButton_Click);
			this.panelFeatureControllerPCIRegister.Controls.Add(this.startButton);

			//make the buttons dock in the bottom left corner of this window
			startButton.Dock = DockStyle.Left;
			stopButton.Dock = DockStyle.Left;

        }
		private void SetupFeatureController()
		{
            // assign delegates
			fcPCIRegister.SelectedNodeCoreChanged += new HDTFeatureController.HDTFeatureControllerDelegate(fcPCIRegister_SelectedNodeCoreChanged);
			fcPCIRegister.AllNodesSelected += new HDTFeatureController.HDTFeatureControllerDelegate(fcPCIRegister_AllNodesSelected);
			fcPCIRegister.AllNodesWriteAllClick += new HDTFeatureController.HDTFeatureControllerDelegate(fcPCIRegister_AllNodesWriteAllClick);
			fcPCIRegister.AllNodesWriteClick += new HDTFeatureController.HDTFeatureControllerDelegate(fcPCIRegister_AllNodesWriteClick);


			// Bus and function are fixed values. Their controls are removed below, so the user can
			// only choose the node.
			this.cmbBus.Text = HTTraceUtilities.HTTRACE_BUS.ToString();
			this.cmbFunction.Text = HTTraceUtilities.HTTRACE_FUNCTION.ToString();


            //remove the bus device and function controls from the FeatureController
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.cmbBus);
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.cmbDevice);
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.cmbFunction);
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.lblBus);
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.lblDevice);
			this.panelFeatureControllerPCIRegister.Controls.Remove(this.lblFunction);

			fcPCIRegister.NodePrefix = HTTraceUtilities.HTNODE_STRING;
			fcPCIRegister.NodesVisible = true;
			fcPCIRegister.ButtonsVisible = true;

			// The node/core selector is first built from the running platform. Loading form data
			// rebuilds it from the saved core count.
			fcPCIRegister.InitializeNodeCore(LANLETRA.HDT.Functions.PCB.Platform.Current.CoresPerNode);

			//the fable has the combo boxes for node core to be at the bottom with the read, write changed, write all buttons.
            fcPCIRegister.Dock = DockStyle.Fill;
		}
		#endregion

		/// <summary>
		/// methods used to resolve the extraGrid after all registers are parsed
		/// </summary>
		private void AddOnDataChanged()
		{
			HDTGridObject hdtGridObject = null;
			// Every node's objects are subscribed once here, so switching nodes later needs no new
			// subscriptions.
			for (int iNode = 0; iNode < m_controller.info.view.Length; iNode++)
			{
				//[nodeNumber][0 for main, 1 for extra grids][icount]
				for (int i = 0; i < m_controller.info.view[iNode][0].Length; i++)
				{
					// Index 0 of the second level is the main grid list.
					m_controller.info.view[iNode][0][i].OnDataChanged += new HDTGridObject.DataChangedDelegate(this.FrmPCIRegisters_OnDataChanged);
				}

				//add extra grid objects to the panel
				if (LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
				{
					for (int i = 0; i < m_controller.info.extraBits[iNode].Length; i++)
					{
						hdtGridObject = m_controller.info.extraBits[iNode][i];
						// Extra entries can be null. Those are skipped here and hidden as columns
						// in AddObjectsToGrid.
						if (hdtGridObject != null)
						{
							hdtGridObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(this.FrmPCIRegisters_OnDataChanged);
						}
					}
				}
			}
		}

        /// <summary>
        /// add the multi register objects to the column 1 - main grid
        /// </summary>
        private void AddObjectsToGrid()
        {
			m_rowIndex = 0;
			HDTGridObject gridObject;
            // The loop bound comes from node 0 but the objects come from the selected node, so
            // every node's main list must be at least as long as node 0's.
            for (int i = 0; i < m_controller.info.view[0][0].Length; i++)
            {
				gridObject = m_controller.info.view[this.fcPCIRegister.GetSelectedNode()][0][i];
				// Any dirty object turns Write Changes on. Nothing here turns it off.
				if (gridObject.DataState == VALUE_STATUS.DIRTY) fcPCIRegister.WriteChangeEnabled = true;
                this.m_controller_PCIRegisterFound(gridObject as HDTGridTextBoxObject, false);
            }

			if (LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
			{
				//  NC register support
				//add extra grid objects to the panel
				for (int i = 0; i < m_controller.info.extraBits[0].Length; i++)
				{
					HDTGridObject hdtGridObject = m_controller.info.extraBits[this.fcPCIRegister.GetSelectedNode()][i];
					if (hdtGridObject != null)
					{
                        if(hdtGridObject.DataState == VALUE_STATUS.DIRTY) fcPCIRegister.WriteChangeEnabled = true;
						this.gcExtraGrid.AddHDTGridObject(1, i + 1, hdtGridObject);
					}
					else
					{
						// A null entry hides its column. For example, a null at extraBits[node][1]
						// hides column 2 ("NB_CFG").
						this.gcExtraGrid.HideCols[i + 1] = true;
					}
				}
                //end NC register support
            }
			ResizeGrid();
        }
        /// <summary>
        /// make the columns fit the data
        /// </summary>
		private void ResizeGrid()
		{
			//resize the columns so that all data is visible
			FormUtilities.ResizeAllColumns(this.gcPCIRegister, GridResizeToFitOptions.ResizeHeadersAndData);
			FormUtilities.ResizeAllColumns(this.gcExtraGrid, GridResizeToFitOptions.ResizeHeadersAndData);
		}
        /// <summary>
        /// select node / core event processing.  Make the gui show only the info for the selected node/core
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fcPCIRegister_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
            // The device number is the node number plus 24, so node 0 shows device "24" and node 2
            // shows "26". The combo stays set even though it was removed from the panel.
            cmbDevice.Text = (fcPCIRegister.GetSelectedNode() + 24).ToString();

			// The grid is filled with the selected node's objects before the register list is set
			// and before any read, so a read lands in cells that are already bound.
			AddObjectsToGrid();
			//read the data for the selected node - does not write out to the grid itself
			m_controller.SetRegisterList(fcPCIRegister.GetSelectedNode());
			// In reader mode the grid keeps its current view state, such as read-only.
			if (!m_controller.ReaderMode) this.gcPCIRegister.SetViewState(HDTGridState.NORMAL);

            //do not auto read until form data is loaded
			if (notLoading)
			{
				fcPCIRegister.ReadClickAction();
			}

			// Internal builds never call EnableWrites, so their write, start and stop controls are
			// not limited per node here.
			if (LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE != BUILD_PRIVILEGE.INTERNAL)
			{
				//determine if write access to the register is allowed
				EnableWrites((int)e.currentNode);
			}
			// This re-enables the item that selecting all nodes disables.
			menuItem_ViewAddressPointer.Enabled = true;
		}
		/// <summary>
        /// Determines the HTTRACE_ADDRESS_POINTER register for the node being selected, resolves that
        /// register's address to a physical address and searches the chain of devices (DAISY) that the
        /// register is found on to determine if any offsets found in the HTTRACE_ADDRESS_POINTER will
        /// cause this PCIRegisters form to write to an invalid register.
		/// </summary>
        /// <param name="node"></param>
		private void EnableWrites(int node)
		{
			enableWrites = HTTraceUtilities.EnableWriteAccess(node);
			fcPCIRegister.WriteAllEnabled = enableWrites;
            // This can only turn Write Changes off. It never turns it on when nothing is dirty.
            if(fcPCIRegister.WriteChangeEnabled) fcPCIRegister.WriteChangeEnabled = enableWrites;
			this.startButton.Enabled = enableWrites;
			this.stopButton.Enabled = enableWrites;
			this.menuItem_SetPointers.Enabled = enableWrites;
            
			// When writes are allowed, the status label panel is hidden. Otherwise it is shown,
			// holding its 1.0 layout weight.
			if (enableWrites)
			{
				this.panelExtra.Visible = false;
			}
			else
			{
				this.panelExtra.Visible = true;
				SetExtraGridBagWeight();
			}
		}
		override protected void FrmPCIRegisters_OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			// In non-internal builds with writes disabled, data-changed events are not passed to
			// the base handler.
			if (LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL || enableWrites)
			{
				base.FrmPCIRegisters_OnDataChanged(gridObject, e);
			}
		}
		override protected void fcPCIRegister_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			bool proceedWithRead = true;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				// A non-zero dirty count asks the user first. If they decline, nothing is read and
				// the unsent edits stay.
				if (m_controller.RegisterDirty(e.currentNode) > 0)
				{
					proceedWithRead = FormUtilities.VerifyRefresh(fcPCIRegister);
				}
				if (proceedWithRead)
				{
					//broadcast the read
                    m_controller.Read();
                    // After a read, nothing is pending, so Write Changes is switched off until an
                    // object becomes dirty again.
                    fcPCIRegister.WriteChangeEnabled = false;
					ResizeGrid();
				}
			}
			catch (Exception ex)
			{
				// Failures are only logged, not rethrown. The finally block still restores the
				// cursor.
				Logger.log.Error(ex.Message);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		override protected void fcPCIRegister_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			//broadcast the writes
			m_controller.WriteChanges(this.ResetTraceControl);
		}
		override protected void fcPCIRegister_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			//broadcast the writes
			m_controller.WriteAll(this.ResetTraceControl);
		}
		/// <summary>
		/// write all processing
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void fcPCIRegister_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteToAllNodesCores(e.currentNode, this.ResetTraceControl);
            // The writes have been sent, so no change is pending.
            fcPCIRegister.WriteChangeEnabled = false;
		}
		/// <summary>
		/// write changes processing
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void fcPCIRegister_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteChangesToAllNodesCores(e.currentNode, this.ResetTraceControl);
            // The writes have been sent, so no change is pending.
            fcPCIRegister.WriteChangeEnabled = false;
		}
		/// <summary>
		/// when all nodes are selected, it's not known what to read so the most reasonable use of the feature is
		/// to make all objects in the grid read only.  Read, ReadChange, will not execute because these only broadcast
		/// to the selected node/core.  WriteAll is disabled too since the address pointer is shared and if implemented
		/// it would write to the wrong register.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void fcPCIRegister_AllNodesSelected(object sender, HDTFeatureControllerArgs e)
		{
			// Once this is set, it stays until a single node is selected in a build that is not in
			// reader mode.
			gcPCIRegister.SetViewState(HDTGridState.READONLY);
			menuItem_ViewAddressPointer.Enabled = false;
		}
		private void SetPointersToBase(object sender, EventArgs e)
		{
			m_controller.SetPointersToBase(this.fcPCIRegister.GetSelectedNode(), this.fcPCIRegister.AllNodesOrCoresSelected);
		}
		private void ViewAddressPointer(object sender, EventArgs e)
		{
			HDTGridTextBoxObject addressCache = null;
			HDTGridTextBoxObject addressPointer = null;
			int node = this.fcPCIRegister.GetSelectedNode();
			// Both objects are filled in by the controller through the ref parameters.
			m_controller.GetAddrPtrObjects(ref addressCache, ref addressPointer, node);
			FrmAddressPointer fap = new FrmAddressPointer(addressPointer, addressCache);
			fap.ShowDialog();
		}
		/// <summary>
		/// start trace
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void startButton_Click(object sender, System.EventArgs e)
		{
			//start the trace
			m_controller.StartNow(this.fcPCIRegister.GetSelectedNode(), this.fcPCIRegister.AllNodesOrCoresSelected);
		}
		/// <summary>
		/// stop trace
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void stopButton_Click(object sender, System.EventArgs e)
		{
			//stop the trace
			m_controller.StopNow(this.fcPCIRegister.GetSelectedNode(), this.fcPCIRegister.AllNodesOrCoresSelected);
		}


        public bool ResetTraceControl
        {
            // The setting is stored per feature name. Each write call gets the value current at
            // that moment.
            get { return LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetBool(m_featureName, "Reset Trace Control before writing"); }
            set
            { LANLETRA.HDT.Functions.HDTProperties.PropertyPage.SetBool(m_featureName, "Reset Trace Control before writing", value); }
        }

		#region Save & Load Form
		/// <summary>
		/// save/load form
		/// //call base classes ( other trees nodes ) as needed
		/// repeat parent classes as needed
		/// </summary>
		public override FormDataObject FormData
		{
			get
			{
				// A new data object is built on every get.
				HTTRegistersFormData form = new HTTRegistersFormData(this);
				//get all the required data to save
				form.ControllerData = this.m_controller.ControllerData;
				return form;
			}
			set
			{
				// A value of any other type is ignored without notice.
				if (value is HTTRegistersFormData)
				{
					//do not auto read when form data is loaded, and the node / cores are set
					this.notLoading = false;

					//assign the data to be loaded
					m_controller.ControllerData = ((value as HTTRegistersFormData).ControllerData as HTTRegisterController.HTTRegisterControllerData);
					// The cores per node come from the loaded controller data, not the current
					// platform, so this must follow the ControllerData assignment.
					this.fcPCIRegister.InitializeNodeCore(this.m_controller.CoresPerNode);

					this.ResizeGrid();

					// Data loaded in reader mode cannot be written, so the pointer, write and
					// start/stop controls are disabled.
					bool enableButtons = !this.m_controller.ReaderMode;

					this.menuItem_SetPointers.Enabled = enableButtons;

					// Only internal builds change the buttons here. Other builds leave them to
					// EnableWrites on the next node selection.
					if (LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
					{
						this.fcPCIRegister.ButtonsEnabled = enableButtons;
						this.startButton.Enabled = enableButtons;
						this.stopButton.Enabled = enableButtons;
					}

					//allow read behavior in the event handlers
					this.notLoading = true;
				}

			}
		}
		/// <summary>
		/// load an .httrs file
		/// </summary>
		override public void LoadFormData()
		{
			FormUtilities utilities = new FormUtilities("HTTraceRegisters.httrs");
			object formObject = utilities.LoadDataFile("HTT Registers file (*.httrs)|*.httrs");
			// LoadDataFile returns null when nothing is loaded. The form is then left unchanged.
			if (formObject != null && formObject is HTTRegistersFormData)
				FormData = formObject as HTTRegistersFormData;
		}

		/// <summary>
		/// save the .httrs file with the current information content
		/// </summary>
		override public void SaveFormAs()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "HTT Registers file (*.httrs)|*.httrs|Text File (*.txt)|*.txt";
			if (LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
				sfd.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl|Perl Write All File (*.pl)|*.pl";
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				try
				{
					FileStream fs = new FileStream(sfd.FileName, FileMode.Create, FileAccess.Write);
					StreamWriter sw = new StreamWriter(fs);
					sw.BaseStream.Seek(0, SeekOrigin.End);
					// FilterIndex is 1-based. Indices 3 to 5 exist only in internal builds, where
					// the Perl filters are appended.
					if (sfd.FilterIndex == 1)
					{
						BinaryFormatter bFormatter = new BinaryFormatter();
						// The binary form data is written to fs directly, not through sw.
						bFormatter.Serialize(fs, this.FormData);
					}
					else if (sfd.FilterIndex == 2)
					{ SaveToText(sw); }
					else if (sfd.FilterIndex == 3)
					{ m_controller.PerlCodeRefresh(sw, this.NodeNumber); }
					else if (sfd.FilterIndex == 4)
					{
						//write the changes to the file
                        m_controller.PerlCodeWriteChanged(sw, this.NodeNumber);
					}
					else if (sfd.FilterIndex == 5)
					{
						m_controller.PerlCodeWriteAnyway(sw, this.NodeNumber);
					}
					// Flushing before closing fs pushes the buffered text to the file. Closing the
					// stream alone would drop it.
					sw.Flush();
					fs.Close();
				}
				catch (Exception err) { Logger.log.Error(err.Message); MessageBox.Show("The file could not be saved: " + err.Message, "Save Error"); }
			}
		}
		#endregion

		/// <summary>
		/// event handler for the form closed event, call the controllers dispose method
		/// </summary>
		override protected void FrmPCIRegisters_Closed(object sender, EventArgs e)
		{
			base.FrmPCIRegisters_Closed(sender, e);
			// The base close handler runs first, then the controller is disposed, so the base
			// handler can still use it.
			this.m_controller.Dispose();
		}

		public void DisableControls()
		{
			// The first three context menu items keep their state. Only items from index 3 on are
			// disabled.
			for (int i = 3; i < this.ContextMenu.MenuItems.Count; i++)
			{
				this.ContextMenu.MenuItems[i].Enabled = false;
			}
			// The start and stop buttons are hidden, not just disabled.
			this.startButton.Visible = false;
			this.stopButton.Visible = false;
		}

		//ISaveToPerl
		public void SaveToPerlWriteAll(System.IO.StreamWriter streamWriter)
		{
			m_controller.PerlCodeWriteAnyway(streamWriter);
		}

		//ISaveToText
		public void SaveToText(StreamWriter streamWriter)
		{
			streamWriter.WriteLine();
			streamWriter.WriteLine("HyperTransport™ Technology " + this.m_featureName);
			streamWriter.WriteLine();
			m_controller.SaveAllToTextFile(streamWriter, HDTFeatureController.GetSelectedNode());
		}

		/// <summary>
		/// storage class for .httrs file contents
		/// </summary>
		[Serializable]
		public class HTTRegistersFormData : FormDataObject
		{
			///FormDataObject
			public HTTRegistersFormData(System.Windows.Forms.Form f)
				: base((f as FrmHTTRegisters).m_featureName, f.Name) { }
			///FormDataObject
            public HTTRegistersFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }
            
		}

		#region Forms Gen
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Button startButton;
		private System.Windows.Forms.Button stopButton;
		private MenuItem menuItem_SetPointers;
		private MenuItem menuItem_ViewAddressPointer;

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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			//
			// FrmHTTRegisters
			//
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "FrmHTTRegisters";

		}
		#endregion
		private Label statusLabel;
		private HDTGridControl gcExtraGrid;
		private Panel panelExtra;
		private Panel containerPanel;
		private HTTRegisterController m_controller;
		private bool enableWrites = true;//don't know registers yet, assume write privilege until told to disable it. This is a saftey measure incase the registers are not parsed correctly and the user is allowed to write to the register
		/// <summary>
		/// during form load, do not attempt reads, once the form is loaded attempt reads
		/// </summary>
		private bool notLoading = true;
		private System.ComponentModel.Container components = null;
        #endregion

    }

}
