/*
 * Shows the configuration space of one PCI bus/device/function as a grid of editable cells and
 * writes edits back through PCIConfigSpaceController. The controller holds the cells, the device
 * name and the extended-space flag. The form picks the address and cell width, asks the controller
 * to read with GetConfigSpace, and then rebuilds the grid in ShowConfigSpace. Edited cells raise
 * OnDataChanged, which enables Wr Chgs. Form data carries the controller's data for binary save
 * and load, and a text export is also offered.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	/// <summary>
	/// PCI Configuration Space view: the configuration space of one bus/device/function, 16 bytes a
	/// row, grouped 8, 16, 32 or 64 bits a cell; cells are edited in the grid and written back.
	/// </summary>
	public class FrmPCIConfigSpace : Form, IHDTForm, IHDTInitialize, IHDTSaveable, IHDTPrintable, ISaveToText
	{
		private ComboBox cmbBus;
		private ComboBox cmbDevice;
		private ComboBox cmbFunction;
		private ComboBox cmbSize;
		private Label lblBus;
		private Label lblDevice;
		private Label lblFunction;
		private Label lblSize;
		private Label lblDeviceName;
		private Panel panelControls;
		private HDTFeatureController fcConfigSpace;
		private HDTGridControl gcConfigSpace;
		private ContextMenu ctxtConfigSpace;
		private MenuItem menuItem_Load;
		private MenuItem menuItem_SaveAs;

		private PCIConfigSpaceController m_controller;
		private string m_featureName;

		public FrmPCIConfigSpace(string featureName, PCIConfigSpaceController controller)
		{
			InitializeComponent();
			m_featureName = featureName;
			m_controller = controller;

			for (int i = 0; i < PCIConstants.MaxNumBuses; i++)
				cmbBus.Items.Add(i);
			for (int i = 0; i < PCIConstants.MaxNumDevices; i++)
				cmbDevice.Items.Add(i);
			for (int i = 0; i < PCIConstants.MaxNumFunctions; i++)
				cmbFunction.Items.Add(i);
			cmbSize.Items.AddRange(new object[] { "8", "16", "32", "64" });
			cmbBus.SelectedIndex = 0;
			cmbDevice.SelectedIndex = 0;
			cmbFunction.SelectedIndex = 0;
			// Index 2 is "32", so the first layout has four cells a row.
			cmbSize.SelectedIndex = 2;
			// The handler is attached after the initial selections, so setting SelectedIndex above
			// does not trigger it; the first layout comes from the explicit call below.
			cmbSize.SelectedIndexChanged += new EventHandler(cmbSize_SelectedIndexChanged);
			ShowConfigSpace();
		}

		/// <summary>
		/// From PCI Device Search: bus, device, function, "true"/"false" for the extended space and
		/// the device name.
		/// </summary>
		public void InitializeForm(ArrayList objects)
		{
			// Any other item count is ignored. objects[3] goes through Convert.ToBoolean, so the
			// strings "true" and "false" are accepted.
			if (objects.Count == 5)
			{
				cmbBus.Text = objects[0].ToString();
				cmbDevice.Text = objects[1].ToString();
				cmbFunction.Text = objects[2].ToString();
				m_controller.GetConfigSpace(Convert.ToInt32(cmbBus.Text), Convert.ToInt32(cmbDevice.Text), Convert.ToInt32(cmbFunction.Text),
					Convert.ToInt32(cmbSize.Text), Convert.ToBoolean(objects[3]), objects[4].ToString());
				ShowConfigSpace();
			}
		}

		/// <summary>
		/// Lays the controller's cells out in the grid, 16 bytes a row, rows headed by their offset.
		/// </summary>
		private void ShowConfigSpace()
		{
			int size = Convert.ToInt32(cmbSize.Text);
			// A row is 128 bits (16 bytes): 8-bit cells give 16 columns, 32-bit cells give 4 and
			// 64-bit cells give 2.
			int perRow = 128 / size;
			ArrayList cells = m_controller.GetHDTMultiBytes(cmbSize.Text);

			// Clearing the rows before setting the new column and row counts drops the previous
			// layout before the new cells are placed.
			gcConfigSpace.RowCount = 0;
			gcConfigSpace.ColCount = perRow;
			// Rounds up so a partial last row still appears: 256 bytes at 32 bits is 64 cells,
			// which gives 16 rows.
			gcConfigSpace.RowCount = (cells.Count + perRow - 1) / perRow;
			for (int col = 1; col <= perRow; col++)
				gcConfigSpace[0, col].Text = ((col - 1) * size / 8).ToString("X");
			for (int row = 1; row <= gcConfigSpace.RowCount; row++)
				gcConfigSpace[row, 0].Text = ((row - 1) * 16).ToString("X3");
			for (int i = 0; i < cells.Count; i++)
			{
				HDTGridObject cell = (HDTGridObject)cells[i];
				cell.OnDataChanged += new HDTGridObject.DataChangedDelegate(Cell_OnDataChanged);
				// Cell i goes to row i/perRow+1 and column i%perRow+1; at 32 bits, cell 5 lands in
				// row 2, column 2, which is offset 0x14.
				gcConfigSpace.AddHDTGridObject(i / perRow + 1, i % perRow + 1, cell);
			}
			lblDeviceName.Text = m_controller.DeviceName;
			// Wr Chgs stays enabled when the controller still holds dirty cells, so edits made
			// before a width change can still be written.
			fcConfigSpace.WriteChangeEnabled = m_controller.DirtyCells() > 0;
			fcConfigSpace.WriteAllEnabled = cells.Count > 0;
			FormUtilities.ResizeAllColumns(gcConfigSpace, GridResizeToFitOptions.IncludeHeaders);
		}

		private void Cell_OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			if (gridObject.DataState == VALUE_STATUS.DIRTY)
				fcConfigSpace.WriteChangeEnabled = true;
		}

		private void fcConfigSpace_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			if (FormUtilities.VerifyRefresh(fcConfigSpace))
			{
				int bus = Convert.ToInt32(cmbBus.Text), device = Convert.ToInt32(cmbDevice.Text), function = Convert.ToInt32(cmbFunction.Text);
				// CheckECS runs first, so the m_controller.ECS value passed on the next line
				// belongs to this bus/device/function.
				m_controller.CheckECS(bus, device, function);
				m_controller.GetConfigSpace(bus, device, function, Convert.ToInt32(cmbSize.Text), m_controller.ECS, m_controller.DeviceName);
				ShowConfigSpace();
			}
		}

		private void fcConfigSpace_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteChanges();
			fcConfigSpace.WriteChangeEnabled = false;
		}

		private void fcConfigSpace_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteAll();
			fcConfigSpace.WriteChangeEnabled = false;
		}

		private void cmbSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Until the controller has display data, changing the width does nothing.
			if (m_controller.PCIDispType.Count > 0)
				ShowConfigSpace();
		}

		#region IHDTForm

		[Serializable]
		public class PCIConfigSpaceFormData : FormDataObject
		{
			public PCIConfigSpaceFormData(Form f)
				: base((f as FrmPCIConfigSpace).m_featureName, f.Name)
			{
			}

			public PCIConfigSpaceFormData(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}
		}

		public FormDataObject FormData
		{
			get
			{
				PCIConfigSpaceFormData fd = new PCIConfigSpaceFormData(this);
				fd.ControllerData = m_controller.ControllerData;
				return fd;
			}
			set
			{
				if (value is PCIConfigSpaceFormData)
				{
					// The controller takes the loaded data even when it is null. The address and
					// width combos are copied only when a display size was saved.
					PCIConfigControllerData data = value.ControllerData as PCIConfigControllerData;
					m_controller.ControllerData = data;
					if (data != null && data.displaySize > 0)
					{
						cmbBus.Text = data.busNumber.ToString();
						cmbDevice.Text = data.deviceNumber.ToString();
						cmbFunction.Text = data.functionNumber.ToString();
						cmbSize.Text = data.displaySize.ToString();
					}
					ShowConfigSpace();
					// Reader mode locks the grid, the buttons and the address combos, but the
					// width combo stays usable.
					if (m_controller.ReaderMode)
					{
						gcConfigSpace.SetViewState(HDTGridState.READONLY);
						fcConfigSpace.ButtonsEnabled = false;
						cmbBus.Enabled = false;
						cmbDevice.Enabled = false;
						cmbFunction.Enabled = false;
					}
				}
			}
		}
		#endregion

		#region IHDTSaveable, IHDTPrintable, ISaveToText

		public bool SaveEnabled()
		{
			return true;
		}

		public bool SaveAsEnabled()
		{
			return true;
		}

		public void SaveForm()
		{
			SaveFormAs();
		}

		public void SaveFormAs()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = FileExtensions.PCIConfigSpace + "|Text File (*.txt)|*.txt";
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				try
				{
					FileStream fs = new FileStream(sfd.FileName, FileMode.Create, FileAccess.Write);
					StreamWriter sw = new StreamWriter(fs);
					// FilterIndex is 1-based. Index 1 is the config-space file, written by
					// BinaryFormatter straight to the stream. Index 2 is text written through the
					// StreamWriter, which is flushed before the stream is closed.
					if (sfd.FilterIndex == 1)
						new BinaryFormatter().Serialize(fs, FormData);
					else
						SaveToText(sw);
					sw.Flush();
					fs.Close();
				}
				catch (Exception ex)
				{
					Logger.log.Error(ex.Message);
					MessageBox.Show("The file could not be saved: " + ex.Message, "Save Error");
				}
			}
		}

		public void LoadFormData()
		{
			// Only PCIConfigSpaceFormData is applied; any other loaded object is ignored.
			object formData = new FormUtilities("PCIConfigSpace.pcics").LoadDataFile(FileExtensions.PCIConfigSpace);
			if (formData is PCIConfigSpaceFormData)
				FormData = formData as PCIConfigSpaceFormData;
		}

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			return FormUtilities.GetPrintDocument(gcConfigSpace, FeatureNames.PCIConfigSpaceForm);
		}

		public void SaveToText(StreamWriter streamWriter)
		{
			streamWriter.WriteLine();
			streamWriter.WriteLine(m_featureName);
			streamWriter.WriteLine();
			m_controller.SaveAllToTextFile(streamWriter);
		}

		private void menuItem_Load_Click(object sender, EventArgs e)
		{
			LoadFormData();
		}

		private void menuItem_SaveAs_Click(object sender, EventArgs e)
		{
			SaveFormAs();
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.ctxtConfigSpace = new System.Windows.Forms.ContextMenu();
			this.menuItem_Load = new System.Windows.Forms.MenuItem();
			this.menuItem_SaveAs = new System.Windows.Forms.MenuItem();
			this.cmbBus = new System.Windows.Forms.ComboBox();
			this.cmbDevice = new System.Windows.Forms.ComboBox();
			this.cmbFunction = new System.Windows.Forms.ComboBox();
			this.cmbSize = new System.Windows.Forms.ComboBox();
			this.lblBus = new System.Windows.Forms.Label();
			this.lblDevice = new System.Windows.Forms.Label();
			this.lblFunction = new System.Windows.Forms.Label();
			this.lblSize = new System.Windows.Forms.Label();
			this.lblDeviceName = new System.Windows.Forms.Label();
			this.panelControls = new System.Windows.Forms.Panel();
			this.fcConfigSpace = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.gcConfigSpace = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.panelControls.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcConfigSpace)).BeginInit();
			this.SuspendLayout();
			// 
			// ctxtConfigSpace
			// 
			this.ctxtConfigSpace.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem_Load,
				this.menuItem_SaveAs});
			this.menuItem_Load.Index = 0;
			this.menuItem_Load.Text = "Load";
			this.menuItem_Load.Click += new System.EventHandler(this.menuItem_Load_Click);
			this.menuItem_SaveAs.Index = 1;
			this.menuItem_SaveAs.Text = "Save as";
			this.menuItem_SaveAs.Click += new System.EventHandler(this.menuItem_SaveAs_Click);
			// 
			// fcConfigSpace
			// 
			this.fcConfigSpace.ButtonsEnabled = true;
			this.fcConfigSpace.ButtonsVisible = true;
			this.fcConfigSpace.CoresVisible = false;
			this.fcConfigSpace.NodesVisible = false;
			this.fcConfigSpace.Dock = System.Windows.Forms.DockStyle.Left;
			this.fcConfigSpace.Name = "fcConfigSpace";
			this.fcConfigSpace.Size = new System.Drawing.Size(192, 24);
			this.fcConfigSpace.TabIndex = 0;
			this.fcConfigSpace.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcConfigSpace_ReadClick);
			this.fcConfigSpace.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcConfigSpace_WriteClick);
			this.fcConfigSpace.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcConfigSpace_WriteAllClick);
			// 
			// bus, device, function, size
			// 
			this.lblBus.Location = new System.Drawing.Point(200, 5);
			this.lblBus.Size = new System.Drawing.Size(26, 16);
			this.lblBus.Text = "Bus";
			this.cmbBus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbBus.Location = new System.Drawing.Point(226, 1);
			this.cmbBus.Name = "cmbBus";
			this.cmbBus.Size = new System.Drawing.Size(50, 21);
			this.cmbBus.TabIndex = 1;
			this.lblDevice.Location = new System.Drawing.Point(282, 5);
			this.lblDevice.Size = new System.Drawing.Size(26, 16);
			this.lblDevice.Text = "Dev";
			this.cmbDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDevice.Location = new System.Drawing.Point(308, 1);
			this.cmbDevice.Name = "cmbDevice";
			this.cmbDevice.Size = new System.Drawing.Size(50, 21);
			this.cmbDevice.TabIndex = 2;
			this.lblFunction.Location = new System.Drawing.Point(364, 5);
			this.lblFunction.Size = new System.Drawing.Size(32, 16);
			this.lblFunction.Text = "Func";
			this.cmbFunction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFunction.Location = new System.Drawing.Point(396, 1);
			this.cmbFunction.Name = "cmbFunction";
			this.cmbFunction.Size = new System.Drawing.Size(44, 21);
			this.cmbFunction.TabIndex = 3;
			this.lblSize.Location = new System.Drawing.Point(446, 5);
			this.lblSize.Size = new System.Drawing.Size(30, 16);
			this.lblSize.Text = "Bits";
			this.cmbSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSize.Location = new System.Drawing.Point(476, 1);
			this.cmbSize.Name = "cmbSize";
			this.cmbSize.Size = new System.Drawing.Size(44, 21);
			this.cmbSize.TabIndex = 4;
			// 
			// panelControls
			// 
			this.panelControls.Controls.Add(this.cmbSize);
			this.panelControls.Controls.Add(this.lblSize);
			this.panelControls.Controls.Add(this.cmbFunction);
			this.panelControls.Controls.Add(this.lblFunction);
			this.panelControls.Controls.Add(this.cmbDevice);
			this.panelControls.Controls.Add(this.lblDevice);
			this.panelControls.Controls.Add(this.cmbBus);
			this.panelControls.Controls.Add(this.lblBus);
			this.panelControls.Controls.Add(this.fcConfigSpace);
			this.panelControls.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelControls.Name = "panelControls";
			this.panelControls.Size = new System.Drawing.Size(700, 24);
			this.panelControls.TabIndex = 1;
			// 
			// lblDeviceName
			// 
			this.lblDeviceName.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblDeviceName.Name = "lblDeviceName";
			this.lblDeviceName.Size = new System.Drawing.Size(700, 20);
			this.lblDeviceName.Text = "Unknown Device";
			this.lblDeviceName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// gcConfigSpace
			// 
			this.gcConfigSpace.ColCount = 0;
			this.gcConfigSpace.ContextMenu = this.ctxtConfigSpace;
			this.gcConfigSpace.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcConfigSpace.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcConfigSpace.Name = "gcConfigSpace";
			this.gcConfigSpace.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.gcConfigSpace.RowCount = 0;
			this.gcConfigSpace.TabIndex = 0;
			// 
			// FrmPCIConfigSpace
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(700, 420);
			this.ContextMenu = this.ctxtConfigSpace;
			this.Controls.Add(this.gcConfigSpace);
			this.Controls.Add(this.lblDeviceName);
			this.Controls.Add(this.panelControls);
			this.Name = "FrmPCIConfigSpace";
			this.Text = "PCI Configuration Space";
			this.panelControls.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcConfigSpace)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
