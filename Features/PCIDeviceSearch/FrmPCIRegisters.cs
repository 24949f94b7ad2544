/*
 * Shows the PCI configuration registers of one bus/device/function selection in a grid, reads them
 * through a PCIRegisterController, and lets the user write changed or all registers back. A read
 * calls the controller's GetRegisters, and the PCIRegisterFound handler fills one grid row per
 * register it is given, counting rows in m_rowIndex. The caller then trims the grid to that count
 * and resets the counter. Init subscribes to change notifications on the controller's data items
 * so Write Change turns on once a value becomes dirty. The form can be saved as a serialized
 * form-data file, as text, or, in internal builds, as Perl scripts; it can be reloaded from a file
 * and refreshed on JTAG single-step or debug-ready changes, and those static subscriptions are
 * removed and the controller disposed when the form closes.
 */
using System;
using System.Drawing;
using System.Collections;
using HDTFunctions = LANLETRA.HDT.Functions;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Tools;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    /// <summary>
    /// Acts as a host-facing feature form: the implemented interfaces expose printing, saving,
    /// loading, initialization with an address and access to the feature controller.
    /// </summary>
    public class FrmPCIRegisters : Form, IHDTForm, IHDTPrintable, IHDTSaveable, IHDTInitialize, IHDTFeatureController, ISaveToText
    {
        protected ComboBox cmbBus;
        protected ComboBox cmbDevice;
        protected ComboBox cmbFunction;
        protected Label lblBus;
        protected Label lblDevice;
        protected Label lblFunction;

        protected ContextMenu ctxtPCIRegisters;
        protected MenuItem menuItem_SaveAs;
        private MenuItem menuItem_Load;

        protected Panel panelFeatureControllerPCIRegister;
        protected HDTFeatureController fcPCIRegister;
        protected HDTGridControl gcPCIRegister;

        /// <summary>
        /// Row number of the last grid row filled during the current read. Row 0 is the header, so
        /// the first register lands in row 1. It is reset to 0 before a read and again after the
        /// grid is trimmed to it.
        /// </summary>
        protected int m_rowIndex = 0;

        protected PCIRegisterController m_controller;
        protected string m_featureName;

        private Panel panelDeviceLabel;
        protected Label lblDeviceName;
        protected Panel panelMain;
        protected GridBagLayout gridBagLayout1;

        private IContainer components;

        public FrmPCIRegisters(string featureName, PCIRegisterController controller)
        {
            InitializeComponent();
            m_featureName = featureName;
            m_controller = controller;

            // The combos must be filled before the Text assignments below, because these combos
            // use the DropDownList style and their text is chosen from the existing items.
            InitializeCombo();

            //Add handler to update the UI with each PCI Register that is found
            m_controller.PCIRegisterFound += new PCIRegisterEventHandler(m_controller_PCIRegisterFound);

            // initialize combo boxes
            cmbBus.Text = "0";
            cmbDevice.Text = "0";
            cmbFunction.Text = "0";
            // Column 0 is the grid's row-header column; only columns 1 to 3 (name, offset, value)
            // are shown.
            gcPCIRegister.Cols.Hidden[0] = true;
            FillHeaders();
            FormUtilities.ResizeAllColumns(gcPCIRegister, GridResizeToFitOptions.NoShrinkSize);

            //Disable menu
            menuItem_SaveAs.Enabled = false;

            //Disables Write Change and Write All
            fcPCIRegister.WriteAllEnabled = false;
            // Both write buttons start disabled: Write All is enabled by the found handler when it
            // sees a writable register, and Write Change is enabled by the data-changed handler.
            fcPCIRegister.WriteChangeEnabled = false; 

            // These are static events, so they keep this form reachable until the Closed handler
            // removes the same handlers.
            HDTFunctions.JTAG.JTagLib.Current.OnSingleStep += new HDTFunctions.JTAG.JTagLib.JTagDelegate(OnSingleStep);
            HDTFunctions.JTAG.JTagOperation.OnDBReadyAssertedAll += new HDTFunctions.JTAG.JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
        }

        #region interface IHDTForm

        /// <summary>
        /// Initialize form with Bus, Dev, Func
        /// </summary>
        /// <param name="objects"></param>
        public virtual void InitializeForm(ArrayList objects)
        {
            // Expects exactly three items in bus, device, function order, for example {0, 24, 3}.
            // Any other count is ignored without a message, and a value that does not convert to
            // an int is only logged.
            try
            {
                // set UI
                if (objects.Count == 3)
                {
                    cmbBus.Text = objects[0].ToString();
                    cmbDevice.Text = objects[1].ToString();
                    cmbFunction.Text = objects[2].ToString();
                    FillHeaders();
                    // The node comes from the property page on each call; bus, device and function
                    // are parsed from the combo texts just set.
                    m_controller.GetRegisters(NodeNumber, Convert.ToInt32(cmbBus.Text), Convert.ToInt32(cmbDevice.Text), Convert.ToInt32(cmbFunction.Text));
                    // Must run after GetRegisters so the data-changed handlers attach to the data
                    // items that this read produced.
                    Init();
                    lblDeviceName.Text = m_controller.DeviceName;

                    gcPCIRegister.Cols.Hidden[0] = true;
            
                    //Enables SaveAs menu
                    menuItem_SaveAs.Enabled = true;
                
                    // resize columns based on text size	
                    FormUtilities.ResizeAllColumns(gcPCIRegister, GridResizeToFitOptions.NoShrinkSize);				
                }
            }
            catch (Exception e)  
            {
                Functions.Logger.log.Error("Invalid parameters initializing FrmPCIRegisters");
                Functions.Logger.log.Error(e);
            }
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the three-column, zero-row register grid, docks the Bus/Dev/Func combos beside
        /// the feature controller at the bottom, and wires the controller's Read, Write and Write
        /// All events to the handlers in this form. The same context menu is shared by the grid and
        /// the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmPCIRegisters));
            this.ctxtPCIRegisters = new System.Windows.Forms.ContextMenu();
            this.menuItem_Load = new System.Windows.Forms.MenuItem();
            this.menuItem_SaveAs = new System.Windows.Forms.MenuItem();
            this.cmbBus = new System.Windows.Forms.ComboBox();
            this.cmbDevice = new System.Windows.Forms.ComboBox();
            this.cmbFunction = new System.Windows.Forms.ComboBox();
            this.panelFeatureControllerPCIRegister = new System.Windows.Forms.Panel();
            this.fcPCIRegister = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.lblFunction = new System.Windows.Forms.Label();
            this.lblDevice = new System.Windows.Forms.Label();
            this.lblBus = new System.Windows.Forms.Label();
            this.gcPCIRegister = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.panelDeviceLabel = new System.Windows.Forms.Panel();
            this.lblDeviceName = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.gridBagLayout1 = new Syncfusion.Windows.Forms.Tools.GridBagLayout(this.components);
            this.panelFeatureControllerPCIRegister.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcPCIRegister)).BeginInit();
            this.panelDeviceLabel.SuspendLayout();
            this.panelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).BeginInit();
            this.SuspendLayout();
            // 
            // ctxtPCIRegisters
            // 
            this.ctxtPCIRegisters.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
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
            this.menuItem_SaveAs.Text = "SaveAs";
            this.menuItem_SaveAs.Click += new System.EventHandler(this.menuItem_SaveAs_Click);
            // 
            // cmbBus
            // 
            this.cmbBus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBus.Location = new System.Drawing.Point(240, 0);
            this.cmbBus.Name = "cmbBus";
            this.cmbBus.Size = new System.Drawing.Size(56, 21);
            this.cmbBus.TabIndex = 1;
            // 
            // cmbDevice
            // 
            this.cmbDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDevice.Location = new System.Drawing.Point(328, 0);
            this.cmbDevice.Name = "cmbDevice";
            this.cmbDevice.Size = new System.Drawing.Size(56, 21);
            this.cmbDevice.TabIndex = 2;
            // 
            // cmbFunction
            // 
            this.cmbFunction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFunction.Location = new System.Drawing.Point(416, 0);
            this.cmbFunction.Name = "cmbFunction";
            this.cmbFunction.Size = new System.Drawing.Size(56, 21);
            this.cmbFunction.TabIndex = 3;
            // 
            // panelFeatureControllerPCIRegister
            // 
            this.panelFeatureControllerPCIRegister.Controls.Add(this.fcPCIRegister);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.cmbFunction);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.lblFunction);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.lblDevice);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.lblBus);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.cmbBus);
            this.panelFeatureControllerPCIRegister.Controls.Add(this.cmbDevice);
            this.panelFeatureControllerPCIRegister.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFeatureControllerPCIRegister.Location = new System.Drawing.Point(0, 487);
            this.panelFeatureControllerPCIRegister.Name = "panelFeatureControllerPCIRegister";
            this.panelFeatureControllerPCIRegister.Size = new System.Drawing.Size(954, 24);
            this.panelFeatureControllerPCIRegister.TabIndex = 4;
            // 
            // fcPCIRegister
            // 
            this.fcPCIRegister.ButtonsEnabled = true;
            this.fcPCIRegister.ButtonsVisible = true;
            this.fcPCIRegister.CoresVisible = false;
            this.fcPCIRegister.Dock = System.Windows.Forms.DockStyle.Left;
            this.fcPCIRegister.Location = new System.Drawing.Point(0, 0);
            this.fcPCIRegister.Name = "fcPCIRegister";
            this.fcPCIRegister.NodeCoreEnabled = true;
            this.fcPCIRegister.NodesVisible = false;
            this.fcPCIRegister.RefreshEnabled = true;
            this.fcPCIRegister.ShowAllNodeAllCoreOption = true;
            this.fcPCIRegister.Size = new System.Drawing.Size(192, 24);
            this.fcPCIRegister.TabIndex = 14;
            this.fcPCIRegister.WriteAllEnabled = true;
            this.fcPCIRegister.WriteAllVisible = true;
            this.fcPCIRegister.WriteChangeEnabled = true;
            this.fcPCIRegister.WriteChgVisible = true;
            this.fcPCIRegister.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcPCIRegister_WriteAllClick);
            this.fcPCIRegister.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcPCIRegister_ReadClick);
            this.fcPCIRegister.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.fcPCIRegister_WriteClick);
            // 
            // lblFunction
            // 
            this.lblFunction.Location = new System.Drawing.Point(384, 5);
            this.lblFunction.Name = "lblFunction";
            this.lblFunction.Size = new System.Drawing.Size(32, 16);
            this.lblFunction.TabIndex = 6;
            this.lblFunction.Text = "Func";
            // 
            // lblDevice
            // 
            this.lblDevice.Location = new System.Drawing.Point(304, 5);
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Size = new System.Drawing.Size(24, 16);
            this.lblDevice.TabIndex = 5;
            this.lblDevice.Text = "Dev";
            // 
            // lblBus
            // 
            this.lblBus.Location = new System.Drawing.Point(216, 5);
            this.lblBus.Name = "lblBus";
            this.lblBus.Size = new System.Drawing.Size(24, 16);
            this.lblBus.TabIndex = 4;
            this.lblBus.Text = "Bus";
            // 
            // gcPCIRegister
            // 
            this.gcPCIRegister.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.gcPCIRegister.ColCount = 3;
            this.gcPCIRegister.ContextMenu = this.ctxtPCIRegisters;
            this.gcPCIRegister.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcPCIRegister.Data")));
            this.gcPCIRegister.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.DoubleFlat;
            this.gcPCIRegister.DisplayType = ((LANLETRA.HDT.HDTLib.DataDisplayType)(System.Convert.ToByte(128)));
            this.gcPCIRegister.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcPCIRegister.Location = new System.Drawing.Point(0, 24);
            this.gcPCIRegister.Name = "gcPCIRegister";
            this.gcPCIRegister.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gcPCIRegister.RowCount = 0;
            this.gcPCIRegister.Size = new System.Drawing.Size(954, 463);
            this.gcPCIRegister.TabIndex = 7;
            // 
            // panelDeviceLabel
            // 
            this.panelDeviceLabel.Controls.Add(this.lblDeviceName);
            this.panelDeviceLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDeviceLabel.Location = new System.Drawing.Point(0, 0);
            this.panelDeviceLabel.Name = "panelDeviceLabel";
            this.panelDeviceLabel.Size = new System.Drawing.Size(954, 24);
            this.panelDeviceLabel.TabIndex = 9;
            // 
            // lblDeviceName
            // 
            this.lblDeviceName.AutoSize = true;
            this.lblDeviceName.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDeviceName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblDeviceName.Location = new System.Drawing.Point(0, 0);
            this.lblDeviceName.Name = "lblDeviceName";
            this.lblDeviceName.Size = new System.Drawing.Size(92, 16);
            this.lblDeviceName.TabIndex = 7;
            this.lblDeviceName.Text = "Unknown Device";
            this.lblDeviceName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.gcPCIRegister);
            this.panelMain.Controls.Add(this.panelDeviceLabel);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(954, 487);
            this.panelMain.TabIndex = 8;
            // 
            // FrmPCIRegisters
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(954, 511);
            this.ContextMenu = this.ctxtPCIRegisters;
            this.Closed += new System.EventHandler(this.FrmPCIRegisters_Closed);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panelFeatureControllerPCIRegister);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FrmPCIRegisters";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PCI Config Registers";
            this.panelFeatureControllerPCIRegister.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcPCIRegister)).EndInit();
            this.panelDeviceLabel.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridBagLayout1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion Windows Form Designer generated code

        /// <summary>
        /// Does nothing when the controller has no info. Otherwise it subscribes to every item in
        /// view[0][0], the list it treats as holding all register data items.
        /// </summary>
        protected void Init()
        {

            if (m_controller.info != null)
            {
                // Hookup the OnDataChanged event for every data item to determin if WriteChange should be enabled or not
                for (int i = 0; i < m_controller.info.view[0][0].Length; i++)
                {
                    ((HDTGridObject)m_controller.info.view[0][0][i]).OnDataChanged += new HDTGridObject.DataChangedDelegate(FrmPCIRegisters_OnDataChanged);
                }
                // Write Change is turned off here because nothing has been edited yet after a
                // fresh read.
                fcPCIRegister.WriteChangeEnabled = false;
            }
        }

        /// <summary>
        /// Each combo holds the ints 0 to Max-1 from PCIConstants, so the only choices are in-range
        /// addresses.
        /// </summary>
        private void InitializeCombo()
        {
            for (int i = 0; i < PCIConstants.MaxNumBuses; i++)
            {
                cmbBus.Items.Add(i);
            }
            for (int i = 0; i < PCIConstants.MaxNumDevices; i++)
            {
                cmbDevice.Items.Add(i);
            }
            for (int i = 0; i < PCIConstants.MaxNumFunctions; i++)
            {
                cmbFunction.Items.Add(i);
            }
        }


        /// <summary>
        /// Writes the header texts into row 0 for columns 1 to 3 and sets ColCount back to three
        /// columns.
        /// </summary>
        private void FillHeaders()
        {
            gcPCIRegister.ColCount = 3;
            gcPCIRegister[0, 1].Text = "Register";
            gcPCIRegister[0, 2].Text = "Offset";
            gcPCIRegister[0, 3].Text = "Value";
        }

        /// <summary>
        /// Holds all the memory information for this form
        /// </summary>
        [Serializable()]
        public class PCIRegistersFormData : FormDataObject
        {
            /// <summary>
            /// The argument must be a FrmPCIRegisters; for any other form, the `as` cast yields
            /// null and reading m_featureName throws NullReferenceException.
            /// </summary>
            public PCIRegistersFormData(Form f)
                : base((f as FrmPCIRegisters).m_featureName, f.Name)
            {
            }

            /// <summary>
            /// Deserialization constructor, needed by BinaryFormatter when a .pcir file is loaded.
            /// </summary>
            public PCIRegistersFormData(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// Reading returns a new snapshot that carries the feature name, the form name and the
        /// controller's current data. Writing applies only a PCIRegistersFormData; any other value
        /// is ignored.
        /// </summary>
        public virtual FormDataObject FormData
        {
            get
            {
                PCIRegistersFormData fd = new PCIRegistersFormData(this);
                fd.ControllerData = m_controller.ControllerData;
                return fd;
            }

            set
            {
                if (value is PCIRegistersFormData)
                {
                    m_controller.ControllerData = ((value as PCIRegistersFormData).ControllerData) as PCIRegisterControllerData;
           
                    // In reader mode the grid becomes read-only and the buttons and address combos
                    // are disabled, so the loaded values can be viewed but not sent to a target.
                    if (m_controller.ReaderMode)
                    {
                        gcPCIRegister.SetViewState(HDTGridState.READONLY);
                        fcPCIRegister.ButtonsEnabled = false;
                        cmbBus.Enabled = false;
                        cmbDevice.Enabled = false;
                        cmbFunction.Enabled = false;
                    }
                    else
                    {
                        // Outside reader mode, loaded values differ from the target, so Write
                        // Change is enabled to let them be written.
                        fcPCIRegister.WriteChangeEnabled = true;
                    }

                    // The combos show the address stored in the loaded data instead of the one
                    // last selected.
                    cmbBus.Text = m_controller.info.busNumber.ToString();
                    cmbDevice.Text = m_controller.info.deviceNumber.ToString();
                    cmbFunction.Text = m_controller.info.functionNumber.ToString();
                    lblDeviceName.Text = m_controller.DeviceName;

                    // resize columns based on text size
                    FormUtilities.ResizeAllColumns(gcPCIRegister, GridResizeToFitOptions.NoShrinkSize);
                }
            }
        }

        #region IHDTPrintable Members

        public System.Drawing.Printing.PrintDocument GetPrintDocument()
        {
            return LANLETRA.HDT.HDTLib.FormUtilities.GetPrintDocument(gcPCIRegister, LANLETRA.HDT.Functions.FeatureNames.PCIRegistersForm + HDTFeatureController.Description);
        }

        #endregion

        #region IHDTSaveable Members

        public bool SaveEnabled()
        {
            return true;
        }

        /// <summary>
        /// FilterIndex is 1-based and counts filter pairs. In an internal build there are five
        /// entries, so index 3 writes a Perl refresh script. Other builds list only two, so indices
        /// 3 to 5 cannot be chosen.
        /// </summary>
        public virtual void SaveFormAs()
        {
            // show the save as file dialog menu
            SaveFileDialog FileSaveAsMenu = new SaveFileDialog();

            FileSaveAsMenu.Filter = "PCI Registers file (*.pcir)|*.pcir|Text File (*.txt)|*.txt";
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
            {
                FileSaveAsMenu.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl|Perl Write All File (*.pl)|*.pl";
            }

            // if the user chose to save a file
            if (FileSaveAsMenu.ShowDialog() == DialogResult.OK)
            {
                // create the file
                try
                {
                    // FileMode.Create truncates any existing file, so the Seek to the end that
                    // follows stays at position 0.
                    FileStream fs = new FileStream(FileSaveAsMenu.FileName, FileMode.Create, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fs);
                    sw.BaseStream.Seek(0, SeekOrigin.End);

                    // serialize the contents of the cache to the file
                    if (FileSaveAsMenu.FilterIndex == 1)    // save as pcir file
                    {
                        // The binary form is written straight to the FileStream and not through
                        // sw; the other branches write text through sw.
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Serialize(fs, FormData);
                    }
                    else if (FileSaveAsMenu.FilterIndex == 2) // save as text file
                    {
                        SaveToText(sw);
                    }
                    else if (FileSaveAsMenu.FilterIndex == 3) // save perl code
                    {
                        m_controller.PerlCodeRefresh(sw, NodeNumber);
                    }
                    else if (FileSaveAsMenu.FilterIndex == 4) // save perl code
                    {
                        m_controller.PerlCodeWriteChanged(sw, NodeNumber);
                    }
                    else if (FileSaveAsMenu.FilterIndex == 5) // save perl code
                    {
                        m_controller.PerlCodeWriteAnyway(sw, NodeNumber);
                    }

                    // sw buffers its text, and only fs is closed, so this Flush is what puts text
                    // and Perl output into the file.
                    sw.Flush();
                    fs.Close();
                }
                catch (Exception e)
                {
                    Functions.Logger.log.Error(e.Message);
                    MessageBox.Show("The file could not be saved: " + e.Message, "Save Error");
                }
            }
        }



        #endregion
        #region IHDTLoadable Members

        public bool SaveAsEnabled()
        {
            return true;
        }

        public void SaveForm()
        {
        }

        /// <summary>
        /// Only a PCIRegistersFormData result is applied; a null or any other object leaves the
        /// form unchanged.
        /// </summary>
        public virtual void LoadFormData()
        {
            FormUtilities futils = new FormUtilities("PCIDevices.pcirs");

            // load any data from file
            Object obj = futils.LoadDataFile("PCI Registers file (*.pcir)|*.pcir");

            if (obj != null && obj is PCIRegistersFormData)
            {
                FormData = obj as PCIRegistersFormData;
                // Trims the grid to the rows counted since the last reset, then clears the counter
                // for the next read.
                gcPCIRegister.RowCount = m_rowIndex;
                m_rowIndex = 0;
            }
        }
        #endregion

        #region PCIRegister Event Handlers

        /// <summary>
        /// Reads the registers of the selected device.  Each register found is added as a row
        /// through the PCIRegisterFound event.
        /// </summary>
        protected virtual void fcPCIRegister_ReadClick(object sender, HDTFeatureControllerArgs e)
        {
            // Set the cursor to a wait cursor.
            this.Cursor = Cursors.WaitCursor;

            // if it is not ok, don't refresh
            if (FormUtilities.VerifyRefresh(fcPCIRegister))
            {
                // Restart numbering so this read overwrites rows from row 1 onward instead of
                // appending after the previous device's rows.
                m_rowIndex = 0;
                try
                {
                    // Cleared before reading so Write All reflects only this device; the found
                    // handler turns it back on when it sees a writable register.
                    fcPCIRegister.WriteAllEnabled = false;
                    m_controller.GetRegisters(NodeNumber, Convert.ToInt32(cmbBus.Text), Convert.ToInt32(cmbDevice.Text), Convert.ToInt32(cmbFunction.Text));
                    Init();
                    lblDeviceName.Text = m_controller.DeviceName;

                    // resize columns based on text size
                    FormUtilities.ResizeAllColumns(gcPCIRegister, GridResizeToFitOptions.NoShrinkSize);

                    // For example, if the grid held 40 rows from an earlier device and this read
                    // filled 12, RowCount becomes 12 and the stale rows 13 to 40 are dropped.
                    gcPCIRegister.RowCount = m_rowIndex;
                    m_rowIndex = 0;

                    //Enables Save/SaveAs  menu
                    menuItem_SaveAs.Enabled = true;




                }
                catch (Exception exception)
                {
                    // Errors are only logged. The grid may be left partly filled, and the cursor
                    // is still restored below.
                    Functions.Logger.log.Error(exception.Message);
                }
            }

            // change cursor back to the original
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Adds a register row to the gridControl.  Doesn't use view rows.
        /// </summary>
        /// <param name="gridObject"></param>
        /// <param name="readTarget"></param>
        protected void m_controller_PCIRegisterFound(HDTGridTextBoxObject gridObject, bool readTarget)
        {
            // Existing rows are reused and the grid grows by one row only when the counter passes
            // RowCount, so repeated reads do not keep adding rows.
            try
            {
                m_rowIndex++;
                if (m_rowIndex > gcPCIRegister.RowCount)
                {
                    gcPCIRegister.RowCount++;
                }
                gcPCIRegister[m_rowIndex, 1].Text = gridObject.Name;
                gcPCIRegister[m_rowIndex, 2].Text = gridObject.Address;
                gcPCIRegister.AddHDTGridObject(m_rowIndex, 3, gridObject);

                // Read if it's none and if it's a debugger read and target read.
                if (gridObject.DataState == VALUE_STATUS.INITIAL)
                {
                    // Reads from the target only when the object has no value yet (INITIAL) and
                    // the caller asked for a target read; other objects keep their current value.
                    if (readTarget)
                    {
                        gridObject.ReadTarget();
                    }
                }

                // if there's at least one writable register, allow the write all button
                if (gridObject.AccessPriv == Functions.ACCESS_RIGHT.READWRITE || gridObject.AccessPriv == Functions.ACCESS_RIGHT.WRITEONLY)
                {
                    // Once enabled, Write All stays on until the next read clears it.
                    if (!fcPCIRegister.WriteAllEnabled)
                    {
                        fcPCIRegister.WriteAllEnabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                Functions.Logger.log.Error(e.Message);
            }
        }


        /// <summary>
        /// Write out the changes of any registers that have been updated.
        /// </summary>
        protected virtual void fcPCIRegister_WriteClick(object sender, HDTFeatureControllerArgs e)
        {
            // Write Change is turned off before writing; a later edit that makes an object DIRTY
            // turns it back on through the data-changed handler.
            fcPCIRegister.WriteChangeEnabled = false;
            m_controller.WriteChanges();
        }

        /// <summary>
        /// Only the change to DIRTY enables Write Change; other states never disable it here.
        /// </summary>
        protected virtual void FrmPCIRegisters_OnDataChanged(HDTGridObject gridObject, EventArgs e)
        {
            if (gridObject.DataState == VALUE_STATUS.DIRTY)
            {
                fcPCIRegister.WriteChangeEnabled = true;
            }
        }

        /// <summary>
        /// Attempts to write out all registers.
        /// </summary>
        protected virtual void fcPCIRegister_WriteAllClick(object sender, HDTFeatureControllerArgs e)
        {
            fcPCIRegister.WriteChangeEnabled = false;
            m_controller.WriteAll();
        }

        #endregion PCIRegister Controller Event Handlers
        #region menuItem Event Handlers

        private void menuItem_SaveAs_Click(object sender, System.EventArgs e)
        {
            SaveFormAs();
        }

        private void menuItem_Load_Click(object sender, System.EventArgs e)
        {
            LoadFormData();
        }
        #endregion menuItem Event Handlers

        /// <summary>
        /// The property is read on every step, so changing it applies at once. A refresh runs only
        /// while the controller's Refresh button is enabled.
        /// </summary>
        private void OnSingleStep(object sender,HDTFunctions.JTAG.JTagArgs e)
        {
            if( HDTFunctions.HDTProperties.PropertyPage.GetBool(m_featureName, "Refresh sync with Single Step")  && fcPCIRegister.RefreshEnabled)
            {
                fcPCIRegister.ReadClickAction();
            }
        }
        /// <summary>
        /// ALL_HIGH triggers a refresh when "Refresh sync with HDT On" is set, and ALL_LOW triggers
        /// one when "Refresh sync with HDT Off" is set. Any other state does nothing.
        /// </summary>
        private void OnDBReadyChanged(HDTFunctions.JTAG.DBReadyState state)
        {
            if( fcPCIRegister.RefreshEnabled )
            {
                bool enabledOff = HDTFunctions.HDTProperties.PropertyPage.GetBool(m_featureName, "Refresh sync with HDT On");
                bool enabledOn = HDTFunctions.HDTProperties.PropertyPage.GetBool(m_featureName, "Refresh sync with HDT Off");

                if( ((state == HDTFunctions.JTAG.DBReadyState.ALL_HIGH) && enabledOff) ||
                    ((state == HDTFunctions.JTAG.DBReadyState.ALL_LOW) && enabledOn) )
                {
                    fcPCIRegister.ReadClickAction();
                }  
            }      
        }
        /// <summary>
        /// Read from the property page on every access, so a changed "IO Access Node" takes effect
        /// on the next read or save.
        /// </summary>
        public int NodeNumber
        {
            get
            {
                return LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetNode("General", "IO Access Node");
            }
        }

        /// <summary>
        /// Lets a mnemonic character be handled before the base dialog processing.
        /// </summary>
        protected override bool ProcessDialogChar(char charCode)
        {
            if (ProcessMnemonic(charCode))
            {
                return true;
            }
            return base.ProcessDialogChar(charCode);
        }

        #region IHDTForm Members

        public HDTFeatureController HDTFeatureController
        {
            get
            {
                return fcPCIRegister;
            }
        }

        #endregion
        /// <summary>
        /// Removing the handlers with new delegate instances works because delegates compare equal
        /// when they have the same target and method. The controller is disposed here, so the form
        /// must not read again after closing.
        /// </summary>
        protected virtual void FrmPCIRegisters_Closed(object sender, EventArgs e)
        {
            HDTFunctions.JTAG.JTagLib.Current.OnSingleStep -=new HDTFunctions.JTAG.JTagLib.JTagDelegate(OnSingleStep);
            HDTFunctions.JTAG.JTagOperation.OnDBReadyAssertedAll -= new HDTFunctions.JTAG.JTagOperation.JTagOperationDelegate(OnDBReadyChanged);

            m_controller.Dispose();
        }

        #region ISaveToText Members

        /// <summary>
        /// Writes a blank line, the feature name and another blank line as a header, then lets the
        /// controller append the register contents.
        /// </summary>
        public void SaveToText(StreamWriter streamWriter)
        {
            streamWriter.WriteLine();
            streamWriter.WriteLine(m_featureName);
            streamWriter.WriteLine();

            m_controller.SaveAllToTextFile(streamWriter);
        }
        #endregion
    }
}
