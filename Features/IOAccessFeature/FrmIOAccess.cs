using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using LANLETRA.HDT.HDTLib;

using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.IOAccessFeature
{
	/// <summary>
	/// Form that represents the IO Access Feature.
	/// </summary>
	public class FrmIOAccess : Form, IHDTForm, IHDTSaveable, IHDTFeatureController, ISaveToText, IHDTPrintable 
	{
		private System.Windows.Forms.Panel panel1;
		private HDTGridControl gcIOHistory;
		private HDTGridControl gcInputValues;
		private HDTFeatureController portController;
		private HDTGridTextBoxObject m_gridObjectValue;
		private string m_featureName;
		private IOAccessController m_ioAccessController;
		private RadioButton rdAccess;
		private Panel panel2;
		private ContextMenu ctxIOAccess;
		private MenuItem miLoad;
		private Panel panel3;
		private MenuItem miClearHistory;
		private MenuItem miSaveAs;

		/// <summary>
		/// The container that keeps track of components
		/// </summary>
		private System.ComponentModel.Container components = null;

		[Serializable()]
		public class IOAccessFormDataObject : FormDataObject
		{
			public IOAccessFormDataObject(Form f) : base(((FrmIOAccess)f).m_featureName, f.Name)
			{
			}

			public IOAccessFormDataObject(SerializationInfo info, StreamingContext context) : base (info, context)
			{
			}
		}
	
		/// <summary>
		/// Constructor for the feature
		/// </summary>
		/// <param name="featureName">Feature Name</param>
		public FrmIOAccess(string featureName, IOAccessController c)
		{
			InitializeComponent();
			
			m_featureName = featureName;
			m_ioAccessController = c;
			FillHeaders();
			UpdateGridObjects();

            // Resize the history columns so everything fits in
            LANLETRA.HDT.HDTLib.FormUtilities.ResizeAllColumns(gcIOHistory, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);

			portController.NodesVisible = false;
			portController.CoresVisible = false;
			portController.WriteChgVisible = false;
			portController.RefreshEnabled = false;
			portController.WriteAllEnabled = false;
		}

		/// <summary>
		/// Dispose of the form components
		/// </summary>
		/// <param name="disposing">If currently disposing.</param>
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmIOAccess));
			this.gcIOHistory = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.ctxIOAccess = new System.Windows.Forms.ContextMenu();
			this.miLoad = new System.Windows.Forms.MenuItem();
			this.miSaveAs = new System.Windows.Forms.MenuItem();
			this.gcInputValues = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.rdAccess = new System.Windows.Forms.RadioButton();
			this.panel2 = new System.Windows.Forms.Panel();
			this.portController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.miClearHistory = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.gcIOHistory)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcInputValues)).BeginInit();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			this.gcIOHistory.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcIOHistory.AllowDrop = true;
			this.gcIOHistory.ColCount = 4;
			this.gcIOHistory.ContextMenu = this.ctxIOAccess;
			this.gcIOHistory.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcIOHistory.Data")));
			this.gcIOHistory.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcIOHistory.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_32BIT;
			this.gcIOHistory.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcIOHistory.Location = new System.Drawing.Point(0, 88);
			this.gcIOHistory.Name = "gcIOHistory";
			this.gcIOHistory.RowCount = 0;
			this.gcIOHistory.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcIOHistory.Size = new System.Drawing.Size(480, 221);
			this.gcIOHistory.TabIndex = 1;
			this.gcIOHistory.CellDoubleClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(this.gcIOHistory_CellDoubleClick);
			this.ctxIOAccess.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.miClearHistory,
																						this.miLoad,
																						this.miSaveAs});
			this.miLoad.Index = 1;
			this.miLoad.Text = "Load...";
			this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
			this.miSaveAs.Index = 2;
			this.miSaveAs.Text = "Save As...";
			this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
			this.gcInputValues.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcInputValues.AllowDrop = true;
			this.gcInputValues.ColCount = 2;
			this.gcInputValues.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcInputValues.Data")));
			this.gcInputValues.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcInputValues.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_32BIT;
			this.gcInputValues.Location = new System.Drawing.Point(8, 8);
			this.gcInputValues.Name = "gcInputValues";
			this.gcInputValues.Properties.ColHeaders = false;
			this.gcInputValues.Properties.RowHeaders = false;
			this.gcInputValues.RowCount = 4;
			this.gcInputValues.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcInputValues.Size = new System.Drawing.Size(248, 72);
			this.gcInputValues.TabIndex = 2;
			this.gcInputValues.CurrentCellChanged += new System.EventHandler(this.gcInputValues_CurrentCellChanged);
			this.gcInputValues.CurrentCellValidateString += new Syncfusion.Windows.Forms.Grid.GridCurrentCellValidateStringEventHandler(this.gcInputValues_CurrentCellValidateString);
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(480, 88);
			this.panel1.TabIndex = 2;
			this.panel3.Controls.Add(this.gcInputValues);
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(360, 80);
			this.panel3.TabIndex = 3;
			this.rdAccess.Location = new System.Drawing.Point(0, 0);
			this.rdAccess.Name = "rdAccess";
			this.rdAccess.TabIndex = 0;
			this.panel2.Controls.Add(this.portController);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 309);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(480, 32);
			this.panel2.TabIndex = 3;
			this.portController.ButtonsEnabled = true;
			this.portController.ButtonsVisible = true;
			this.portController.CoresVisible = true;
			this.portController.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.portController.Location = new System.Drawing.Point(0, 8);
			this.portController.Name = "portController";
			this.portController.NodeCoreEnabled = true;
			this.portController.NodesVisible = true;
			this.portController.RefreshEnabled = true;
			this.portController.ShowAllNodeAllCoreOption = true;
			this.portController.Size = new System.Drawing.Size(480, 24);
			this.portController.TabIndex = 4;
			this.portController.WriteAllEnabled = true;
			this.portController.WriteAllVisible = true;
			this.portController.WriteChangeEnabled = true;
			this.portController.WriteChgVisible = true;
			this.portController.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.portController_WriteAllClick);
			this.portController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.portController_ReadClick);
			this.miClearHistory.Index = 0;
			this.miClearHistory.Text = "Clear History";
			this.miClearHistory.Click += new System.EventHandler(this.miClearHistory_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 341);
			this.ContextMenu = this.ctxIOAccess;
			this.Controls.Add(this.gcIOHistory);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Name = "FrmIOAccess";
			this.Text = "FrmIOAccess";
			((System.ComponentModel.ISupportInitialize)(this.gcIOHistory)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcInputValues)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void FillHeaders()
		{
			gcIOHistory[0,1].Text = "R/W";
			gcIOHistory[0,2].Text = "Port";
			gcIOHistory[0,3].Text = "Access";
			gcIOHistory[0,4].Text = "Value";
		}

		private void UpdateGridObjects()
		{
		    gcInputValues.ColWidths[1] = 120;
			gcInputValues.ColStyles[1].Borders.Top    = new GridBorder(GridBorderStyle.Solid, Color.Black);
			gcInputValues.ColStyles[1].Borders.Left   = new GridBorder(GridBorderStyle.Solid, Color.Black);
			gcInputValues.ColStyles[1].Borders.Right  = new GridBorder(GridBorderStyle.Solid, Color.Black);
			gcInputValues.ColStyles[1].Borders.Bottom = new GridBorder(GridBorderStyle.Solid, Color.Black);
			gcInputValues[1,1].CellType = GridCellTypeName.Static;
			gcInputValues[1,1].BackColor = System.Drawing.SystemColors.Control;
			gcInputValues[1,1].Text = "Port (Hex)";
			gcInputValues[2,1].CellType = GridCellTypeName.Static;
			gcInputValues[2,1].BackColor = System.Drawing.SystemColors.Control;
			gcInputValues[2,1].Text = "Number of Ports (Hex)";
			gcInputValues[3,1].CellType = GridCellTypeName.Static;
			gcInputValues[3,1].BackColor = System.Drawing.SystemColors.Control;
			gcInputValues[3,1].Text = "Value (Hex)";
			gcInputValues[4,1].CellType = GridCellTypeName.Static;
			gcInputValues[4,1].BackColor = System.Drawing.SystemColors.Control;
			gcInputValues[4,1].Text = "Access Size";
		    gcInputValues.ColWidths[2] = 90;
			gcInputValues.ColStyles[2].Borders.Top    = new GridBorder(GridBorderStyle.Solid, Color.Black);
			gcInputValues.ColStyles[2].Borders.Left   = new GridBorder(GridBorderStyle.Solid, Color.Black);
			gcInputValues.ColStyles[2].Borders.Right  = new GridBorder(GridBorderStyle.Solid, Color.Black);
			gcInputValues.ColStyles[2].Borders.Bottom = new GridBorder(GridBorderStyle.Solid, Color.Black);
			gcInputValues.ColStyles[2].HorizontalAlignment = GridHorizontalAlignment.Left;
			HDTGridTextBoxObject p01 = new HDTGridTextBoxObject("HHHH");
			gcInputValues.AddHDTGridObject(1,2, p01);
			HDTGridTextBoxObject p02 = new HDTGridTextBoxObject("HH");
			p02.Data = "01";
			gcInputValues.AddHDTGridObject(2,2, p02);
			m_gridObjectValue = new HDTGridTextBoxObject("HH");
			gcInputValues.AddHDTGridObject(3,2,m_gridObjectValue);
			gcInputValues[4,2].CellType = GridCellTypeName.ComboBox;
			StringCollection sc = new StringCollection();
			sc.Add("8");
			sc.Add("16");
			sc.Add("32");
			gcInputValues[4,2].ChoiceList = sc;
			gcInputValues[4,2].CellValue = "8";
		}

		/// <summary>
		/// Gets or sets the form data used for saving and loading.
		/// </summary>
		public FormDataObject FormData
		{
			get
			{
				IOAccessFormDataObject frm = new IOAccessFormDataObject(this);
				frm.ControllerData = m_ioAccessController.ControllerData;

				return frm;
			}
			set
			{
				if (value is IOAccessFormDataObject)
				{
					// Reset the History per deserialized data
					gcIOHistory.RowCount = 0;

					m_ioAccessController.ControllerData = (value as IOAccessFormDataObject).ControllerData;

					RetrieveData();
				}
			}
		}

		private void RetrieveData()
		{
			UpdateHistory(m_ioAccessController.HistoryList);
		}

		/// <summary>
		/// Do not edit and remove this method.  Add processing
		/// to the SaveForm() method below instead.
		/// </summary>
		/// <returns>true</returns>
		public bool SaveEnabled()
		{
			return true;
		}

		#region Methods

		/// <summary>
		/// Provides standard save as behavior.
		/// </summary>
		public void SaveFormAs()
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			
			saveFileDialog.Filter = "IOAccess file (*.ioa)|*.ioa|Text File (*.txt)|*.txt";
			if(saveFileDialog.ShowDialog() == DialogResult.OK) 
			{
				try
				{   
					FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
					StreamWriter sw = new StreamWriter(fs);
					sw.BaseStream.Seek(0, SeekOrigin.End);
					switch (saveFileDialog.FilterIndex)
					{
						case 1:
							BinaryFormatter binFormatter = new BinaryFormatter();
							binFormatter.Serialize(fs, FormData);
							break;
						case 2:
							SaveToText(sw);
							break;
					}

					sw.Flush();
					fs.Close();	
				}
				catch (Exception exc)
				{
					MessageBox.Show(exc.Message, "Save Error");
				}
			}
		}

		/// <summary>
		/// Do not remove this method
		/// </summary>
		/// <returns>true</returns>
		public bool SaveAsEnabled()
		{
			return true;
		}

		/// <summary>
		/// Performs standard save behavior by showing the save as dialog.
		/// </summary>
		public void SaveForm()
		{
			SaveFormAs();
		}

		public void LoadFormData()
		{
			OpenFileDialog saveFileDialog = new OpenFileDialog();
			
			saveFileDialog.Filter = "IOAccess file (*.ioa)|*.ioa";
			Object o = null;

			if(saveFileDialog.ShowDialog() == DialogResult.OK) 
			{
				try
				{   
					FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Open);
					BinaryFormatter binFormatter = new BinaryFormatter();
					binFormatter.Binder = new FormDataBinder();
					try
					{
						o = binFormatter.Deserialize(fs);
					}
					catch(Exception)
					{
						o = null;
					}

					fs.Close();	

					portController.WriteAllEnabled = true;
					portController.ButtonsEnabled = true;
				}
				catch (IOException exc)
				{
					MessageBox.Show(exc.Message, "Save Error");
				}
			}

			if (o != null && o is IOAccessFormDataObject)
			{
				FormData = o as IOAccessFormDataObject;
			}
		}
		#endregion
		private void miLoad_Click(object sender, System.EventArgs e)
		{
			LoadFormData();
		}

		private void miSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}

		private void UpdateGridObjectMask(string access)
		{
			try
			{
				m_gridObjectValue.Mask = HDTMaskEdit.GetHexMask(Convert.ToInt32(access));
			}
			catch (Exception)
			{
				m_gridObjectValue.Mask = "HHHHHHHH";
			}

			gcInputValues.AddHDTGridObject(3,2,m_gridObjectValue);
		}

		private void gcInputValues_CurrentCellChanged(object sender, System.EventArgs e)
		{
			if (gcInputValues.CurrentCell.RowIndex == 4 && gcInputValues.CurrentCell.ColIndex == 2)
			{
				UpdateGridObjectMask(FormUtilities.GetComboBoxText(gcInputValues));				
			}
		}

		private void portController_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			string portAddress = "";
			portAddress = gcInputValues[1,2].Text;
			portAddress = portAddress.Trim();
			string numOfPorts = "";
			numOfPorts = gcInputValues[2,2].Text;
			numOfPorts = numOfPorts.Trim();
			if (portAddress == String.Empty) 
			{
				return;
			}

			if (numOfPorts == String.Empty)
			{
				return;
			}

			string errStr = "";
			ArrayList portData = m_ioAccessController.ReadPort(Convert.ToUInt64(portAddress, 16),
				Convert.ToInt32(gcInputValues[4,2].Text), Convert.ToInt32(numOfPorts, 16), ref errStr);
			UpdateHistory(portData);
			portController.WriteAllEnabled = true;
			if (errStr.Length > 0)
				MessageBox.Show(errStr, "Error");
		}

		private void portController_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			string portAddress = "";
			portAddress = gcInputValues[1,2].Text;
			portAddress = portAddress.Trim();
			if (portAddress == String.Empty)
			{
				return;
			}

			//numberPorts should always set to one, since write port only write single port each time
			gcInputValues[2,2].Text = "0001";

			string portVal = "";
			portVal = gcInputValues[3,2].Text;
			portVal = portVal.Trim();

			if (portVal == String.Empty)
			{
				return;
			}

			string errStr = "";
			IOPortData writeData = m_ioAccessController.WritePort(Convert.ToUInt64(portAddress, 16),
				Convert.ToUInt64(portVal, 16), Convert.ToInt32(gcInputValues[4,2].Text), ref errStr);

			if (errStr.Length == 0)
			{
				ArrayList portData = new ArrayList();
				portData.Add(writeData);			
				UpdateHistory(portData);
			}
			else
			{
				MessageBox.Show(errStr, "Error");
			}
		}

		private void UpdateHistory(ArrayList portData)
		{
			gcIOHistory.Rows.InsertRange(1, portData.Count);

			for (int i=1; i<=portData.Count; i++)
			{
				IOPortData portEntity = (IOPortData)portData[i-1];
				gcIOHistory[i,1].Text = portEntity.LastPortOperation;
				gcIOHistory[i,2].Text = portEntity.PortAddress.ToString("X");
				gcIOHistory[i,3].Text = portEntity.AccessSize.ToString();
				gcIOHistory[i,4].Text = portEntity.PortValue;
			}


			// Resize the history columns so everything fits in
			LANLETRA.HDT.HDTLib.FormUtilities.ResizeAllColumns(gcIOHistory, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders); 
		}

		private void gcIOHistory_CellDoubleClick(object sender, Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs e)
		{
			object data = m_ioAccessController.HistoryList[m_ioAccessController.HistoryList.Count-e.RowIndex];
			gcIOHistory.Selections.SelectRange(GridRangeInfo.Row(e.RowIndex), true);

			HDTGridTextBoxObject o = gcInputValues[1,2].Tag as HDTGridTextBoxObject;
			o.Data = gcIOHistory[e.RowIndex, 2].Text;
			gcInputValues[4,2].CellValue = gcIOHistory[e.RowIndex, 3].Text;
			m_gridObjectValue.Data = gcIOHistory[e.RowIndex, 4].Text.Replace(" ", "");
			UpdateGridObjectMask(gcIOHistory[e.RowIndex, 3].Text);
		}

		private void gcInputValues_CurrentCellValidateString(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellValidateStringEventArgs e)
		{
			//Make sure Number of Ports is not zero
			if (gcInputValues[2,2].Text.Trim() != String.Empty && Convert.ToInt32(gcInputValues[2,2].Text.Trim(), 16) == 0)
			{
				if (gcInputValues.CurrentCell.RowIndex == 2 && gcInputValues.CurrentCell.ColIndex == 2)
					gcInputValues.CurrentCell.Renderer.ControlText = "0001";
				else
					gcInputValues[2,2].Text = "0001";
			}
			//make sure address is not empty
			if (gcInputValues[1,2].Text != String.Empty)
			{
				portController.RefreshEnabled = true;
				//Value
				if (gcInputValues[3,2].Text != String.Empty)
				{
					portController.WriteAllEnabled = true;
				}
				else
				{
					portController.WriteAllEnabled = false;
				}
			}
			else
			{
				portController.RefreshEnabled = false;
				portController.WriteAllEnabled = false;
			}
		}

		/// <summary>
		/// This is needed so that ESC and ALT-S as hotkeys will work in Dialog boxes.
		/// Since inside the dialog, its not actually in a Form.
		/// </summary>
		protected override bool ProcessDialogChar(char charCode)
		{
			if (this.ProcessMnemonic(charCode))
				return true;

			return base.ProcessDialogChar(charCode);
		}

		#region IHDTForm Members

		public HDTFeatureController HDTFeatureController
		{
			get
			{
				return portController;
			}
		}

		#endregion

		#region SaveToText

		/// <summary>
		/// Saves the current Feature's information into a text file.
		/// </summary>
		public void SaveToText(StreamWriter streamWriter)
		{			
			streamWriter.WriteLine();
			streamWriter.WriteLine(m_featureName);
			streamWriter.WriteLine();

			m_ioAccessController.SaveTextfile(streamWriter);
		}

		/// <summary>
		/// Provides a PrintDocument that prints the History Grid.
		/// </summary>
		/// <returns>A PrintDocument.</returns>
		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			string title = "IO Access" + this.HDTFeatureController.Description;

			return LANLETRA.HDT.HDTLib.FormUtilities.GetPrintDocument(this.gcIOHistory, title);
		}

		#endregion

		private void miClearHistory_Click(object sender, System.EventArgs e)
		{
			gcIOHistory.RowCount = 0;
			m_ioAccessController.HistoryList.Clear();
		}
	}
}
