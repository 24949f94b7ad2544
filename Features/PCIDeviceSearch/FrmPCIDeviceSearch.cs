/*
 * Scans the PCI buses the user enters through a controller and lists each device found in a grid.
 * The constructor registers PCIDeviceUIEvent as the controller's per-device callback and
 * RefreshGui as its message pump. cmdRefresh_Click parses the bus text into a sorted list in
 * m_busList with no repeats, then calls GetPCIDeviceInfo. Each device that comes back becomes one
 * grid row, and its Space and Register buttons open other features using the row's hex bus, device
 * and function. Form data is saved to and loaded from binary .pcids files through the controller's
 * ControllerData, and the text save writes the feature name followed by the controller's own text
 * dump.
 */
namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    #region Using Directives...

    using System;
    using System.Collections;
    using System.Windows.Forms;
    using LANLETRA.HDT.Functions.PCIDevices;
    using System.ComponentModel;
    using LANLETRA.HDT.Functions;
    using System.IO;
    using System.Drawing;
    using LANLETRA.HDT.HDTLib;
    using LANLETRA.HDT.Functions.JTAG;
    using LANLETRA.HDT.Functions.HDTProperties;
    using Syncfusion.Windows.Forms.Grid;
    using log4net;
    #endregion Using Directives...

    /// <summary>
    /// Summary description for frmPCIDeviceSearch.
    /// </summary>
    public class FrmPCIDeviceSearch : System.Windows.Forms.Form, IHDTForm, IHDTPrintable, IHDTSaveable, ISaveToText
    {
        /// <summary>
        /// Serializable wrapper that carries the controller's data in .pcids files, which
        /// SaveFormAs writes and LoadFormData reads.
        /// </summary>
        [Serializable]
        public class PCIDevicesFormData : FormDataObject
        {
            /// <summary>
            /// The form passed in must be a FrmPCIDeviceSearch, because its feature name is read
            /// through an 'as' cast, and any other form type yields a null reference here.
            /// </summary>
            public PCIDevicesFormData(System.Windows.Forms.Form f)
                : base((f as FrmPCIDeviceSearch).m_featureName, f.Name)
            {

            }
            /// <summary>
            /// Deserialization constructor that BinaryFormatter calls when a saved .pcids file is
            /// read back.
            /// </summary>
            public PCIDevicesFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,
            context)
            {
            }
        }
        #region Local Variables...
        private System.Windows.Forms.Label lblBusesToScan;
        private System.Windows.Forms.Button cmdRefresh;
        private System.Windows.Forms.TextBox txtBusesToScan;
        private System.Windows.Forms.ContextMenu ctxtPCIDeviceSearch;
        private System.Windows.Forms.MenuItem menuItem_SaveAs;
        private System.Windows.Forms.MenuItem menuItem_Load;
        private System.Windows.Forms.CheckBox chkAppend;
        private System.Windows.Forms.Panel panelGridPCISearch;
        private System.Windows.Forms.GroupBox grpBoxPCISearch;
        private LANLETRA.HDT.HDTLib.HDTGridControl gcPCISearch;

        private System.ComponentModel.Container components = null;
        private string m_featureName;
        /// <summary>
        /// KeyDown sets this when the pressed key is not allowed in the bus list, and the KeyPress
        /// that follows reads it to swallow the character.
        /// </summary>
        private bool m_boolNonBusValues = false;
        /// <summary>
        /// Holds the bus numbers parsed from txtBusesToScan as boxed ints with no repeats; it is
        /// rebuilt on every Refresh and sorted before the scan.
        /// </summary>
        private System.Collections.ArrayList m_busList;

        /// <summary>
        /// Runs the scan and owns the data that is saved to file; the form only shows results that
        /// arrive through the two callbacks set in the constructor.
        /// </summary>
        PCIDeviceSearchController m_controller;
        #endregion Local Variables...

        #region Constructor / Destructor...
        /// <summary>
        /// Instantiate a PCIDeviceSearch form.
        /// </summary>
        /// <param name="featureName">Name of the feature shown by this form.</param>
        /// <param name="controller">Controller that performs the PCI device search.</param>
        public FrmPCIDeviceSearch(string featureName, PCIDeviceSearchController controller)
        {
            InitializeComponent();

            m_featureName = featureName;
            m_controller = controller;
            // The controller passes each device it finds to PCIDeviceUIEvent, which adds a grid
            // row for it.
            m_controller.CaptureDeviceFoundEvents(new PCIDeviceUIEventHandler(PCIDeviceUIEvent));
            // Lets the controller pump the message loop during a scan, so rows added mid-scan get
            // painted.
            m_controller.OnPCIRefreshGui = new PCIRefreshGui(RefreshGui);

            // Column 0 is the row-header column, so hiding it leaves columns 1 to 11 for device
            // data.
            gcPCISearch.Cols.Hidden[0] = true;
            FillHeaders();
            // The Space and Register columns are buttons (the grid data in the .resx holds no column styles).
            gcPCISearch.ColStyles[10].CellType = "PushButton";
            gcPCISearch.ColStyles[11].CellType = "PushButton";
            // Every Register button shows this text, while each Space button gets its own BCS or
            // ECS text in PCIDeviceUIEvent.
            gcPCISearch.ColStyles[11].Description = "Registers";

            // Resize all columns to fit its data.
            FormUtilities.ResizeAllColumns(gcPCISearch, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeCoveredCells);
            // Save as stays disabled until a Refresh has reached the controller call.
            menuItem_SaveAs.Enabled = false;

            m_busList = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Processes pending window messages so the form keeps repainting and responding while the
        /// controller is still scanning.
        /// </summary>
        private void RefreshGui()
        {
            Application.DoEvents();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Constructor / Destructor...

        #region Designer generated code...
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmPCIDeviceSearch));
            this.cmdRefresh = new System.Windows.Forms.Button();
            this.txtBusesToScan = new System.Windows.Forms.TextBox();
            this.lblBusesToScan = new System.Windows.Forms.Label();
            this.ctxtPCIDeviceSearch = new System.Windows.Forms.ContextMenu();
            this.menuItem_Load = new System.Windows.Forms.MenuItem();
            this.menuItem_SaveAs = new System.Windows.Forms.MenuItem();
            this.grpBoxPCISearch = new System.Windows.Forms.GroupBox();
            this.chkAppend = new System.Windows.Forms.CheckBox();
            this.panelGridPCISearch = new System.Windows.Forms.Panel();
            this.gcPCISearch = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.grpBoxPCISearch.SuspendLayout();
            this.panelGridPCISearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcPCISearch)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdRefresh
            // 
            this.cmdRefresh.Location = new System.Drawing.Point(184, 16);
            this.cmdRefresh.Name = "cmdRefresh";
            this.cmdRefresh.Size = new System.Drawing.Size(72, 24);
            this.cmdRefresh.TabIndex = 4;
            this.cmdRefresh.Text = "Refresh";
            this.cmdRefresh.Click += new System.EventHandler(this.cmdRefresh_Click);
            // 
            // txtBusesToScan
            // 
            this.txtBusesToScan.Location = new System.Drawing.Point(104, 18);
            this.txtBusesToScan.Name = "txtBusesToScan";
            this.txtBusesToScan.Size = new System.Drawing.Size(64, 20);
            this.txtBusesToScan.TabIndex = 6;
            this.txtBusesToScan.Text = "0-255";
            this.txtBusesToScan.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtBusesToScan_KeyDown);
            this.txtBusesToScan.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtBusesToScan_MouseDown);
            this.txtBusesToScan.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBusesToScan_KeyPress);
            // 
            // lblBusesToScan
            // 
            this.lblBusesToScan.Location = new System.Drawing.Point(16, 20);
            this.lblBusesToScan.Name = "lblBusesToScan";
            this.lblBusesToScan.Size = new System.Drawing.Size(80, 16);
            this.lblBusesToScan.TabIndex = 7;
            this.lblBusesToScan.Text = "Buses to Scan";
            // 
            // ctxtPCIDeviceSearch
            // 
            this.ctxtPCIDeviceSearch.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Load,
            this.menuItem_SaveAs});
            // 
            // menuItem_Load
            // 
            this.menuItem_Load.Index = 0;
            this.menuItem_Load.Text = "Load";
            this.menuItem_Load.Click += new System.EventHandler(this.menuItem_Load_Click);
            // 
            // menuItem_SaveAs
            // 
            this.menuItem_SaveAs.Index = 1;
            this.menuItem_SaveAs.Text = "Save as";
            this.menuItem_SaveAs.Click += new System.EventHandler(this.menuItem_SaveAs_Click);
            // 
            // grpBoxPCISearch
            // 
            this.grpBoxPCISearch.Controls.Add(this.chkAppend);
            this.grpBoxPCISearch.Controls.Add(this.txtBusesToScan);
            this.grpBoxPCISearch.Controls.Add(this.lblBusesToScan);
            this.grpBoxPCISearch.Controls.Add(this.cmdRefresh);
            this.grpBoxPCISearch.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpBoxPCISearch.Location = new System.Drawing.Point(0, 285);
            this.grpBoxPCISearch.Name = "grpBoxPCISearch";
            this.grpBoxPCISearch.Size = new System.Drawing.Size(704, 48);
            this.grpBoxPCISearch.TabIndex = 15;
            this.grpBoxPCISearch.TabStop = false;
            // 
            // chkAppend
            // 
            this.chkAppend.Location = new System.Drawing.Point(280, 20);
            this.chkAppend.Name = "chkAppend";
            this.chkAppend.Size = new System.Drawing.Size(104, 16);
            this.chkAppend.TabIndex = 8;
            this.chkAppend.Text = "Append To List";
            // 
            // panelGridPCISearch
            // 
            this.panelGridPCISearch.Controls.Add(this.gcPCISearch);
            this.panelGridPCISearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGridPCISearch.Location = new System.Drawing.Point(0, 0);
            this.panelGridPCISearch.Name = "panelGridPCISearch";
            this.panelGridPCISearch.Size = new System.Drawing.Size(704, 285);
            this.panelGridPCISearch.TabIndex = 16;
            // 
            // gcPCISearch
            // 
            this.gcPCISearch.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
            this.gcPCISearch.AllowDrop = true;
            this.gcPCISearch.ColCount = 11;
            this.gcPCISearch.ContextMenu = this.ctxtPCIDeviceSearch;
            this.gcPCISearch.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcPCISearch.Data")));
            this.gcPCISearch.DefaultColWidth = 90;
            this.gcPCISearch.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
            this.gcPCISearch.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcPCISearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcPCISearch.Location = new System.Drawing.Point(0, 0);
            this.gcPCISearch.Name = "gcPCISearch";
            this.gcPCISearch.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gcPCISearch.RowCount = 0;
            this.gcPCISearch.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
            this.gcPCISearch.Size = new System.Drawing.Size(704, 285);
            this.gcPCISearch.TabIndex = 6;
            this.gcPCISearch.Text = "hdtGridControl1";
            this.gcPCISearch.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gcPCISearch_CellButtonClicked);
            // 
            // FrmPCIDeviceSearch
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(704, 333);
            this.ContextMenu = this.ctxtPCIDeviceSearch;
            this.Controls.Add(this.panelGridPCISearch);
            this.Controls.Add(this.grpBoxPCISearch);
            this.ImeMode = System.Windows.Forms.ImeMode.On;
            this.Name = "FrmPCIDeviceSearch";
            this.Text = "PCI Device Search";
            this.grpBoxPCISearch.ResumeLayout(false);
            this.panelGridPCISearch.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcPCISearch)).EndInit();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// DeviceInList and the cell-button handler depend on this column layout, in particular on
        /// columns 6 to 8 holding bus, device and function in hex.
        /// </summary>
        private void FillHeaders()
        {
            gcPCISearch[0, 1].Text = "Vendor Name";
            gcPCISearch[0, 2].Text = "VID";
            gcPCISearch[0, 3].Text = "DID";
            gcPCISearch[0, 4].Text = "Rev";
            gcPCISearch[0, 5].Text = "Type";
            gcPCISearch[0, 6].Text = "Bus";
            gcPCISearch[0, 7].Text = "Dev";
            gcPCISearch[0, 8].Text = "Fun";
            gcPCISearch[0, 9].Text = "Description";
            gcPCISearch[0, 10].Text = "Space";
            gcPCISearch[0, 11].Text = "Register";            
        }

        #endregion Designer generated code...

        #region Methods...
        /// <summary>
        /// Adds every bus from start to end inclusive to m_busList, skipping any already present,
        /// and returns 0 on success or 1 for an invalid range. Example: {"3","5"} adds 3, 4 and 5.
        /// {"5","3"}, an empty side as in "7-", and a value outside 0 to MaxNumBuses-1 all return
        /// 1.
        /// </summary>
        private int GetBusNumbersFromRange(string[] hyphenSeparatedBusValues)
        {
            try
            {
                // Text with more than one hyphen, such as "1-2-3", splits into more than two parts
                // and is rejected.
                if (hyphenSeparatedBusValues.Length > 2)
                    return 1;

                if ((hyphenSeparatedBusValues[0].ToString().Equals("")) || (hyphenSeparatedBusValues[1].ToString().Equals("")))
                    return 1;

                if (((int.Parse(hyphenSeparatedBusValues[0].ToString())) < 0) || ((int.Parse(hyphenSeparatedBusValues[0].ToString())) >= PCIConstants.MaxNumBuses))
                    return 1;

                if (((int.Parse(hyphenSeparatedBusValues[1].ToString())) < 0) || ((int.Parse(hyphenSeparatedBusValues[1].ToString())) >= PCIConstants.MaxNumBuses))
                    return 1;

                int startBus = int.Parse(hyphenSeparatedBusValues[0].ToString());
                int endBus = int.Parse(hyphenSeparatedBusValues[1].ToString());
                                
                if (startBus > endBus)
                    return 1;

                // Buses are added only after every check has passed, so a rejected range leaves
                // m_busList unchanged.
                for (int ctr = startBus; ctr <= endBus; ctr++)
                {
                    if (!m_busList.Contains(ctr))
                       m_busList.Add(ctr);
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Non-numeric text makes int.Parse throw, and that case is logged and reported as
                // an invalid range.
                Logger.log.Error(ex.Message);
                return 1;
            }
        }
        #endregion Methods...

        #region Event handlers...
        /// <summary>
        /// Classifies each key before KeyPress sees it. Top-row and keypad digits (48-57 and
        /// 96-105), Backspace (8), Num Lock (144), keypad minus (109), comma (188) and minus (189)
        /// are allowed. Any key pressed with Shift or Control held is flagged.
        /// </summary>
        private void txtBusesToScan_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The flag is reset on every key, so a flag left from the previous key never blocks
            // this one.
            m_boolNonBusValues = false;
            if ((e.Shift) || (e.Control))
            {
                m_boolNonBusValues = true;
            }
            else
            {
                if (((e.KeyValue >= 48) && (e.KeyValue <= 57)) || ((e.KeyValue >= 96) && (e.KeyValue <= 105)) || (e.KeyValue == 8) || (e.KeyValue == 144) || (e.KeyValue == 109) || (e.KeyValue == 188) || (e.KeyValue == 189))
                {
                }
                else
                {
                    m_boolNonBusValues = true;
                }
            }
        }

        /// <summary>
        /// Marking the character handled stops the TextBox from inserting it.
        /// </summary>
        private void txtBusesToScan_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (m_boolNonBusValues)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A right-click sets the clipboard to an empty string, so a paste made right after brings
        /// in no text; typed keys are filtered separately by KeyDown and KeyPress.
        /// </summary>
        private void txtBusesToScan_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                Clipboard.SetDataObject("");
            }

        }

    #endregion Event handlers...

        #region Interface implementations...

        private string Filter
        {
            get
            {
                return ".PCIDS";
            }
        }

        /// <summary>
        /// The getter packages the controller's current data. The setter restores that data and
        /// resets the bus text to the full range, but adds no rows itself; LoadFormData clears the
        /// grid before it assigns.
        /// </summary>
        public FormDataObject FormData
        {
            get
            {
                // Each read builds a new object holding the feature name, the form name and the
                // controller's current data.
                PCIDevicesFormData formData = new PCIDevicesFormData(this);
                formData.ControllerData = m_controller.ControllerData;

                return formData;
            }
            set
            {
                // A value of any other type is ignored with no message.
                if (value is PCIDevicesFormData)
                {
                    m_controller.ControllerData = (value as PCIDevicesFormData).ControllerData;
                    txtBusesToScan.Text = "0-255";
                    FormUtilities.ResizeAllColumns(gcPCISearch, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.ResizeCoveredCells);
                }
            }
        }

        /// <summary>
        /// Prompts for a .pcids file through FormUtilities. The grid is cleared and the data
        /// applied only when the result is a PCIDevicesFormData; a null result or any other type
        /// leaves the form unchanged.
        /// </summary>
        public void LoadFormData()
        {
            FormUtilities FU = new FormUtilities("PCIDevices.pcids");
            object formData = FU.LoadDataFile("PCI Device Search file (*.pcids)|*.pcids");
            if (formData != null && (formData is PCIDevicesFormData))
            {
                gcPCISearch.RowCount = 0;
                FormData = formData as PCIDevicesFormData;
            }
            
        }

        public bool SaveEnabled()
        {
            return true;
        }

        public bool SaveAsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Save always goes through the Save As dialog, because no file name is kept between saves.
        /// </summary>
        public void SaveForm()
        {
            this.SaveFormAs();
        }

        /// <summary>
        /// Writes the binary form data when the first filter (.pcids) is chosen and the text dump
        /// when the second (.txt) is chosen. FilterIndex is 1-based and follows the order of the
        /// Filter string.
        /// </summary>
        public void SaveFormAs()
        {
            SaveFileDialog fileDialog = new SaveFileDialog();

            fileDialog.Filter = "PCI Device Search file (*.pcids)|*.pcids|Text File (*.txt)|*.txt";
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                //Open the file
                try 
                {
                    // FileMode.Create truncates an existing file, so the seek to the end below
                    // lands at position 0.
                    FileStream stream = new FileStream(fileDialog.FileName, FileMode.Create, FileAccess.Write);
                    StreamWriter streamWriter = new StreamWriter(stream);
                    streamWriter.BaseStream.Seek(0, SeekOrigin.End);
                    // The binary formatter writes straight to the FileStream rather than through
                    // the StreamWriter.
                    if (fileDialog.FilterIndex == 1)
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        f.Serialize(stream, FormData);
                    }
                    else if (fileDialog.FilterIndex == 2)
                    {
                        SaveToText(streamWriter);
                    }
                    // Only the text branch fills the StreamWriter's buffer, so this Flush must
                    // come before the stream is closed or that text would not reach the file.
                    streamWriter.Flush();
                    stream.Close();
                }
                catch (Exception ex)
                {
                    Logger.log.Error(ex.Message);
                    MessageBox.Show("The file could not be saved: " + ex.Message, "Save Error");
                }
                
            }
        }

        #endregion Interface implementations...

        /// <summary>
        /// Searches the grid row by row for the same vendor ID, device ID, bus, device and
        /// function. It compares against the same string formats PCIDeviceUIEvent writes, so for
        /// example bus 16 is stored and matched as "10".
        /// </summary>
        private bool DeviceInList(PCIDevice device)
        {
            bool inList = false;

            for (int ctr = 1; ctr <= gcPCISearch.RowCount; ctr++)
            {
                if (gcPCISearch[ctr, 2].Text == device.VendorID.ToString())
                {
                    if (gcPCISearch[ctr, 3].Text == device.DeviceID.ToString())
                    {
                        if (gcPCISearch[ctr, 6].Text == device.BusNumber.ToString("X"))
                        {
                            if (gcPCISearch[ctr, 7].Text == device.DeviceNumber.ToString("X"))
                            {
                                if (gcPCISearch[ctr, 8].Text == device.FunctionNumber.ToString("X"))
                                {
                                    inList = true;
                                    break;
                                }

                            }
                        }
                    }
                }
            }

            return inList;
        }

        /// <summary>
        /// The controller calls this once for each device it finds. In append mode a device already
        /// listed is skipped; otherwise a new row is always added, so within one scan nothing is
        /// checked for repeats.
        /// </summary>
        private void PCIDeviceUIEvent(PCIDevice device)
        {
            if ((chkAppend.Checked) && (DeviceInList(device)))
            {
                //  do not do anything
            }
            else
            {
                // Grid rows are 1-based with row 0 holding the headers, so the new RowCount is
                // also the index of the new row.
                gcPCISearch.RowCount = gcPCISearch.RowCount + 1;

                gcPCISearch[gcPCISearch.RowCount, 1].Text = device.VendorName;
                gcPCISearch[gcPCISearch.RowCount, 2].Text = device.VendorID.ToString();
                gcPCISearch[gcPCISearch.RowCount, 3].Text = device.DeviceID.ToString();
                gcPCISearch[gcPCISearch.RowCount, 4].Text = device.RevisionID.ToString();

                //this is kind of a special case where defines and PCI Codes don't compare so we do it manually.
                if (device.CapabilityID == (ulong)(PCIDevice.SpecialCapabilityID.PCI_X_CAP_ID))
                {
                    gcPCISearch[gcPCISearch.RowCount, 5].Text = "PCI-X";
                }
                else if (device.CapabilityID == (ulong)(PCIDevice.SpecialCapabilityID.PCI_EXPRESS_CAP_ID))
                {
                    gcPCISearch[gcPCISearch.RowCount, 5].Text = "PCIe";
                }
                else
                {
                    // Any device without the PCI-X or PCI Express capability ID is shown as plain
                    // PCI.
                    gcPCISearch[gcPCISearch.RowCount, 5].Text = "PCI";
                }

                // Bus, device and function are stored as hex text, and the cell-button handler
                // parses them back with base 16.
                gcPCISearch[gcPCISearch.RowCount, 6].Text = device.BusNumber.ToString("X");
                gcPCISearch[gcPCISearch.RowCount, 7].Text = device.DeviceNumber.ToString("X");
                gcPCISearch[gcPCISearch.RowCount, 8].Text = device.FunctionNumber.ToString("X");
                gcPCISearch[gcPCISearch.RowCount, 9].Text = device.DeviceName;

                // The button text records whether the device has extended (ECS) or basic (BCS)
                // config space, and the Space button handler reads it back.
                if (device.DeviceECS == false)
                {
                    gcPCISearch[gcPCISearch.RowCount, 10].Description = "BCS";
                }
                else
                {
                    gcPCISearch[gcPCISearch.RowCount, 10].Description = "ECS";
                }

                // The device object is kept on the Register cell, but the button handler reads the
                // row's text cells rather than this tag.
                gcPCISearch[gcPCISearch.RowCount, 11].Tag = device;


                // Only the new row is measured and columns never shrink, so widths set for earlier
                // rows are kept.
                gcPCISearch.ColWidths.ResizeToFit(GridRangeInfo.Row(gcPCISearch.RowCount), GridResizeToFitOptions.NoShrinkSize | GridResizeToFitOptions.ResizeCoveredCells);
            }
        }

        private void menuItem_SaveAs_Click(object sender, System.EventArgs e)
        {
            SaveFormAs();
        }

        private void menuItem_Load_Click(object sender, System.EventArgs e)
        {
            LoadFormData();
        }

        /// <summary>
        /// Clears the grid unless appending, checks the text and that every node is in HDT mode,
        /// then parses comma-separated entries, each a single bus or a start-end range. Example:
        /// "3,0-2,3" gives buses [0,1,2,3], which are passed to the controller with the IO Access
        /// Node from the property page.
        /// </summary>
        private void cmdRefresh_Click(object sender, System.EventArgs e)
        {
            try
            {
                // reset bus list
                m_busList = new System.Collections.ArrayList();

                // The grid is cleared before the input is checked, so invalid input still empties
                // it when not appending.
                if (!chkAppend.Checked)
                {
                    gcPCISearch.RowCount = 0;
                }

                if (txtBusesToScan.Text == "")
                {
                    MessageBox.Show("Buses to Scan cannot be empty");
                    return;
                }

                if (!JTagOperation.IsDBReadyAssertedAll())
                {
                    MessageBox.Show("All Node(s)/Core(s) must be in HDTMode", "Access Error");
                    return;
                }

                //Scan for each bus number between the start and stop values.
                String[] listOfFieldValues = txtBusesToScan.Text.Split(',');
                for (int ctr = 0; ctr < listOfFieldValues.Length; ctr++)
                {
                    // An empty entry, as in "1,,2" or a trailing comma, stops the whole scan.
                    if (listOfFieldValues[ctr].ToString().Equals(""))
                    {
                        MessageBox.Show("Invalid Bus");
                        return;
                    }

                    //Now see if its a range of bus numbers or an individual bus number
                    String[] hyphenSeparatedBusValues = listOfFieldValues[ctr].Split('-');
                    // An entry with one or more hyphens goes through range parsing; any other
                    // entry is read as a single bus.
                    if (hyphenSeparatedBusValues.Length > 1)
                    {
                        if (GetBusNumbersFromRange(hyphenSeparatedBusValues) == 1)
                        {
                            MessageBox.Show("Invalid Bus Range");
                            return;
                        }

                    }
                    else
                    {
                        // A single bus is checked against a fixed 0 to 255, while ranges are
                        // checked against PCIConstants.MaxNumBuses. Non-numeric text throws here
                        // and is only logged below.
                        if ((int.Parse(listOfFieldValues[ctr].ToString()) < 0) || (int.Parse(listOfFieldValues[ctr].ToString()) > 255))
                        {
                            MessageBox.Show("Bus Number can within 0 to 255");
                            return;
                        }

                        // Skips a bus that an earlier entry or range has already added.
                        if (!m_busList.Contains(int.Parse(listOfFieldValues[ctr])))
                        {
                            m_busList.Add(int.Parse(listOfFieldValues[ctr]));
                        }
                    }
                }

                // Sorting the boxed ints gives ascending order, and ToArray with typeof(Int32)
                // unboxes them into the int array the controller takes.
                m_busList.Sort();
                int[] busList = (int[])m_busList.ToArray(typeof(System.Int32));

                // This runs only after every entry is valid, because each invalid entry returns
                // before reaching it; results arrive through PCIDeviceUIEvent.
                m_controller.GetPCIDeviceInfo(busList, PropertyPage.GetNode("General", "IO Access Node"));
                menuItem_SaveAs.Enabled = true;
            }
            catch (Exception ex)
            {
                // Exceptions, including bad numbers, are logged without showing the user a
                // message.
                Logger.log.Error(ex.Message);
            }
        }

        public System.Drawing.Printing.PrintDocument GetPrintDocument()
        {
            return FormUtilities.GetPrintDocument(gcPCISearch, FeatureNames.PCIDeviceSearchForm);
        }

        /// <summary>
        /// Opens a related feature for the clicked row only when the form sits two parent levels
        /// below an IHDTApplication. The Register column (11) passes bus, device and function
        /// parsed from hex; the Space column (10) also passes "true" or "false" for ECS and the
        /// Description text. Example: bus "1A" is passed as 26.
        /// </summary>
        private void gcPCISearch_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
        {
            if (ParentForm.Parent.Parent is IHDTApplication)
            {
                string formName = "";
                ArrayList parameters = new ArrayList();
                if (e.ColIndex == 11)
                {
                    formName = FeatureNames.PCIRegistersForm;
                    parameters.Add(Convert.ToInt32(gcPCISearch[e.RowIndex, 6].Text, 16));
                    parameters.Add(Convert.ToInt32(gcPCISearch[e.RowIndex, 7].Text, 16));
                    parameters.Add(Convert.ToInt32(gcPCISearch[e.RowIndex, 8].Text, 16));
                }
                else if (e.ColIndex == 10)
                {
                    formName = FeatureNames.PCIConfigSpaceForm;
                    parameters.Add(Convert.ToInt32(gcPCISearch[e.RowIndex, 6].Text, 16));
                    parameters.Add(Convert.ToInt32(gcPCISearch[e.RowIndex, 7].Text, 16));
                    parameters.Add(Convert.ToInt32(gcPCISearch[e.RowIndex, 8].Text, 16));
                    if (gcPCISearch[e.RowIndex, 10].Description == "ECS")
                    {
                        parameters.Add("true");
                    }
                    else
                    {
                        parameters.Add("false");
                    }
                    parameters.Add(gcPCISearch[e.RowIndex, 9].Text);
                }

                HDTGlobals.HDTApplication.CreateFeature(formName, true, parameters);

            }
        }

        /// <summary>
        /// Offers each typed character to ProcessMnemonic first, and default dialog-character
        /// handling runs only if no control claims it.
        /// </summary>
        protected override bool ProcessDialogChar(char charCode)
        {
            if (this.ProcessMnemonic(charCode))
            {
                return true;
            }
            return base.ProcessDialogChar(charCode);
        }

        //HTB2.0.1 Begin - ISaveToText implementation functions
        public void SaveToText(StreamWriter streamWriter)
        {
            // A blank line, the feature name and another blank line form the section header that
            // comes before the controller's text dump.
            streamWriter.WriteLine();
            streamWriter.WriteLine(this.m_featureName);
            streamWriter.WriteLine();

            m_controller.SaveAllToTextFile(streamWriter);
        }
        //HTB2.0.1 End - ISaveToText implementation functions

    }
}
