/*
 * Shows a disassembly of instruction cache contents for one node and core in a virtual grid that
 * asks for its rows through a buffer callback. A Read click has the controller fetch lines from
 * the target at the address typed into the address control. RefreshGrid then sizes the grid to the
 * controller's instruction list and hands it GetGridBuf, which builds cell styles on demand for
 * the visible rows only. Editing opcode bytes marks the data dirty and enables Write, which pushes
 * changes back through the controller. m_currentNode and m_currentCore pick which controller data
 * set every grid, save and step call uses. Form state can be saved to a binary .icd file and
 * loaded back, or exported as plain text in chunks driven by a progress controller.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Collections;

using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib.Caches;

using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Drawing;

namespace LANLETRA.HDT.Features.Disassembly
{
    /// <summary>
    /// The form keeps no disassembly data of its own: rows, start address, code sizes and target
    /// reads and writes all come from the ICacheDisasmController passed in, keyed by node and core.
    /// </summary>
    public class FrmICacheDisassembly : System.Windows.Forms.Form, IHDTForm, IHDTFeatureController, IHDTSaveable, ISaveToText, IHDTPrintable
    {
        /// <summary>
        /// Buffer size handed to the grid in RefreshGrid along with GetGridBuf, which fills
        /// whatever block of rows the grid requests.
        /// </summary>
        const int BufferDisplaySize = 75;

        #region Form Data

        /// <summary>
        /// Serializable snapshot of the form: the base holds the feature and form names plus
        /// controller data, and this adds the address input state and the opcode column toggle.
        /// </summary>
        [Serializable]
        public class ICDFormData : FormDataObject
        {
            /// <summary>
            /// Stored under the key "m_icacheAddrInputData", not the field name, so writer and
            /// reader must keep that key identical for existing .icd files to load.
            /// </summary>
            public CacheAddrControlData m_cacheAddrControlData;
            public bool m_displayOpcode;

            /// <summary>
            /// Used when saving; the other fields are filled in by the FormData getter after
            /// construction.
            /// </summary>
            public ICDFormData(System.Windows.Forms.Form f)
                : base(((FrmICacheDisassembly)f).m_featureName, f.Name)
            {
            }
            /// <summary>
            /// Deserialization constructor. Defaults are set first because GetValue throws on a
            /// missing key; once one key fails, reading stops and every field not yet read keeps
            /// these defaults, with the error only logged.
            /// </summary>
            public ICDFormData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                m_cacheAddrControlData = null;
                m_displayOpcode = true;
                try
                {
                    m_cacheAddrControlData = info.GetValue("m_icacheAddrInputData", typeof(CacheAddrControlData)) as CacheAddrControlData;
                    m_displayOpcode = (bool)info.GetValue("m_displayOpcode", typeof(bool));
                }
                catch (System.Exception ex)
                {
                    LANLETRA.HDT.Functions.Logger.log.Error(ex.Message);
                }
            }
            /// <summary>
            /// The address data is written only when present, while the opcode flag is always
            /// written.
            /// </summary>
            override public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
                if (m_cacheAddrControlData != null)
                {
                    info.AddValue("m_icacheAddrInputData", m_cacheAddrControlData);
                }
                info.AddValue("m_displayOpcode", m_displayOpcode);
            }
        }
        #endregion

        #region IHDTForm Members

        /// <summary>
        /// The getter builds a fresh snapshot on each read; the setter restores a loaded one.
        /// </summary>
        public FormDataObject FormData
        {
            get
            {
                // The base constructor casts the form to FrmICacheDisassembly to read its feature
                // name.
                ICDFormData data = new ICDFormData(this);
                data.ControllerData = m_controller.ControllerData;
                data.m_cacheAddrControlData = cacheAddressControl.GetControlData();
                data.m_displayOpcode = m_displayOpcode;

                return data;
            }
            set
            {
                if (value is ICDFormData)
                {
                    ICDFormData data = value as ICDFormData;

                    // setting the controller data. The interface to the derived controller
                    // should take care of setting the correct view state of the controller.
                    m_controller.ControllerData = data.ControllerData;

                    // Field and menu check are set together so the opcode column width in
                    // SetColWidth and the menu stay in step.
                    m_displayOpcode = data.m_displayOpcode;
                    m_miDisplayOpcode.Checked = m_displayOpcode;
                    cacheAddressControl.SetControlData(data.m_cacheAddrControlData);

                    // check to see if we are in reader mode
                    if (m_controller.ReaderMode)
                    {
                        // A reader-mode snapshot has no live target, so the grid is locked, the
                        // node/core selector is rebuilt from the saved cores-per-node count, and
                        // the read/write buttons are turned off.
                        gcICacheDisasm.SetViewState(HDTGridState.READONLY);
                        hdtFeatureController.InitializeNodeCore(m_controller.ControllerData.m_coresPerNode);
                        hdtFeatureController.ButtonsEnabled = false;
                    }
                    else
                    {
                        gcICacheDisasm.SetViewState(HDTGridState.NORMAL);
                        hdtFeatureController.WriteChangeEnabled = true;
                    }

                    // Redraws from the restored controller data for the currently selected node
                    // and core.
                    RefreshGrid();

                }
            }
        }

        #endregion

        #region IHDTFeatureController Members

        public HDTFeatureController HDTFeatureController
        {
            get
            {
                return hdtFeatureController;
            }
        }

        #endregion

        #region IHDTSaveable Members

        public bool SaveEnabled()
        {
            return true;
        }

        /// <summary>
        /// Filter indexes are 1-based: index 1 writes the whole FormData snapshot in binary .icd
        /// form, index 2 writes a readable text dump through SaveToText.
        /// </summary>
        public void SaveFormAs()
        {
            // bring up a save dialog
            System.Windows.Forms.SaveFileDialog fd = new System.Windows.Forms.SaveFileDialog();
            fd.Filter = "ICache Disassembly (*.icd)|*.icd|Text File (*.txt)|*.txt";

            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // FileMode.Create truncates an existing file, so a save always replaces the
                    // whole file.
                    FileStream fs = new FileStream(fd.FileName, FileMode.Create, FileAccess.Write);
                    StreamWriter streamWriter = new StreamWriter(fs);
                    streamWriter.BaseStream.Seek(0, SeekOrigin.Begin);

                    if (fd.FilterIndex == 1)
                    {
                        // Use a BinaryFormatter or SoapFormatter to serialize.
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryWriter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // The binary formatter writes straight to the FileStream, not through the
                        // StreamWriter; the later Flush then has nothing buffered for this branch.
                        binaryWriter.Serialize(fs, FormData);
                    }
                    // save to text file
                    else if (fd.FilterIndex == 2)
                    {
                        // save to text file
                        SaveToText(streamWriter);
                    }

                    streamWriter.Flush();
                    fs.Close();
                }
                catch (Exception ex)
                {
                    // Any I/O or serialization failure is reported in a message box instead of
                    // being thrown to the caller.
                    MessageBox.Show(ex.Message, "ICacheDisasm: Save Error");
                }
            }
        }

        public bool SaveAsEnabled()
        {
            return true;
        }

        /// <summary>
        /// No file name is remembered between saves, so Save always prompts just like Save As.
        /// </summary>
        public void SaveForm()
        {
            SaveFormAs();
        }

        /// <summary>
        /// Only binary .icd files can be loaded; a deserialized object of any other type is ignored
        /// and the form stays as it was.
        /// </summary>
        public void LoadFormData()
        {
            // bring up a open dialog
            System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
            fd.Filter = "ICache Disassembly (*.icd)|*.icd";

            object obj = null;
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                obj = FormUtilities.LoadFormData(fd.FileName);
                if (obj != null && obj is ICDFormData)
                {
                     // Going through the FormData setter applies the controller data, reader-mode
                     // state and a grid refresh in one step.
                     FormData = obj as ICDFormData;
                }
            }
        }
        #endregion

        #region ISaveToText Members

        /// <summary>
        /// Writes a header of feature name, node and core and the address summary, then hands the
        /// row dump to a progress controller that calls SaveToTextDelegate repeatedly with the
        /// writer passed through Tag.
        /// </summary>
        public void SaveToText(StreamWriter streamWriter)
        {
            streamWriter.WriteLine();
            streamWriter.WriteLine(m_featureName);
            streamWriter.WriteLine();
            streamWriter.WriteLine("Node : " + hdtFeatureController.GetSelectedNode() +
                ", Core : " + hdtFeatureController.GetSelectedCore());
            streamWriter.WriteLine();

            streamWriter.WriteLine(this.cacheAddressControl.GetDisplayString());

            // The total work is the grid's row count, so progress units match grid rows.
            LANLETRA.HDT.HDTLib.SmartProgressBar.SmartProgressController controller = new LANLETRA.HDT.HDTLib.SmartProgressBar.SmartProgressController(
                this.gcICacheDisasm.RowCount, 50,
                new LANLETRA.HDT.HDTLib.SmartProgressBar.WorkDelegate(this.SaveToTextDelegate),
                null);

            // setup the progress controller
            controller.Tag = streamWriter;

            controller.StartProgress();
        }

        /// <summary>
        /// Each callback writes one chunk of rows, from the completed count plus one up to but not
        /// including bottomRow, which is clamped to RowCount; for example 120 rows, 0 completed and
        /// an increment of 50 give rows 1 through 49.
        /// </summary>
        private void SaveToTextDelegate(LANLETRA.HDT.HDTLib.SmartProgressBar.ProgressEventArgs e)
        {
            // The final done or cancelled callback writes nothing.
            if (!(e.WorkIsDone || e.WorkIsCancelled))
            {
                int bottomRow;
                if (e.OverallCompletedWork + e.WorkIncrement > this.gcICacheDisasm.RowCount)
                {
                    bottomRow = this.gcICacheDisasm.RowCount;
                }
                else
                {
                    bottomRow = e.OverallCompletedWork + e.WorkIncrement;
                }
                StreamWriter streamWriter = e.Tag as StreamWriter;
                for (int row = e.OverallCompletedWork + 1; row < bottomRow; row++)
                {
                    string rowText = "";
                    // Starts at column 2, so the hidden column 0 and the breakpoint marker column
                    // 1 are left out; each cell is followed by four spaces.
                    for (int col = 2; col < this.gcICacheDisasm.ColCount; col++)
                    {
                        rowText += this.gcICacheDisasm[row, col].Text + "    ";
                    }
                    streamWriter.WriteLine(rowText);
                }
            }
        }

        #endregion

        #region IHDTPrintable

        /// <summary>
        /// Prints the address input grid followed by the disassembly grid, titled with the feature
        /// controller's description.
        /// </summary>
        public System.Drawing.Printing.PrintDocument GetPrintDocument()
        {
            ArrayList list = new ArrayList();
            list.Add(this.cacheAddressControl.GridCtrl);
            list.Add(this.gcICacheDisasm);

            return FormUtilities.GetPrintDocument(list, this.hdtFeatureController.Description);
        }

        #endregion

        #region Variables and Constructor
        private System.Windows.Forms.Panel paFeatureController;
        private CacheAddressControl cacheAddressControl;
        private System.Windows.Forms.Button buBreakPoint;

        private Panel paInput;
        private System.Windows.Forms.Panel paView;
        private HDTFeatureController hdtFeatureController;
        private HDTGridControl gcICacheDisasm;
        private string m_featureName;
        /// <summary>
        /// Source of every row, address and code size shown; all calls on it are keyed by
        /// m_currentNode and m_currentCore.
        /// </summary>
        private ICacheDisasmController m_controller;
        private ContextMenu ctxICDGrid;
        /// <summary>
        /// Node and core whose data is shown; updated by the node/core selector and used by reads,
        /// writes, stepping and the grid callback.
        /// </summary>
        private int m_currentNode;
        private int m_currentCore;
        private MenuItem m_miLoad;
        private MenuItem m_miSave;
        private MenuItem      m_miDisplayOpcode; 
        private MenuItem      m_miStepInto;
        /// <summary>
        /// Gives the current CS:RIP for the selected core; GetGridBuf reads it on each buffer fill
        /// to mark the current instruction, and it is rebuilt on each node/core change.
        /// </summary>
        private IndexAddressRegisters   m_indexAddrRegs;
        /// <summary>
        /// Mirrors the Display Opcode menu check; SetColWidth shows or collapses the opcode column
        /// from it.
        /// </summary>
        private bool        m_displayOpcode = true;        
        /// <summary>
        /// Kept in a field so every RefreshGrid passes the same delegate instance to SetBufferSize.
        /// </summary>
        private HDTGridControl.HDTGridBufferDelegate m_gridBufferDelegate = null;
        /// <summary>
        /// InitializeComponent must run before Init because Init adds controls to paInput and
        /// configures gcICacheDisasm; the starting node and core come from the property page's
        /// "Open with" settings.
        /// </summary>
        public FrmICacheDisassembly(string featureName, ICacheDisasmController controller)
        {
            m_featureName = featureName;
            m_controller = controller;

            InitializeComponent();

            Init();

            m_gridBufferDelegate = new HDTGridControl.HDTGridBufferDelegate(this.GetGridBuf);
          m_currentNode = PropertyPage.GetNode(this.m_featureName, "Open with Node");
          m_currentCore = PropertyPage.GetCore(this.m_featureName, "Open with Core");
          hdtFeatureController.SetNodeCore( m_currentNode, m_currentCore );

            InitContextMenu();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Adds the address input control and the breakpoint button to the input panel, then sets
        /// up the grid header and the node/core selector.
        /// </summary>
        private void Init()
        {
            cacheAddressControl = new CacheAddressControl();

            //
            // cacheAddressControl
            //
            this.cacheAddressControl.Location = new System.Drawing.Point(0, 0);
            this.cacheAddressControl.Name = "cacheAddressControl";
            this.cacheAddressControl.Size = new System.Drawing.Size(576, 56);
            this.cacheAddressControl.TabIndex = 1;

            this.buBreakPoint = new System.Windows.Forms.Button();
            this.buBreakPoint.Click += new System.EventHandler(this.buBreakPoint_Click);
            //
            // buBreakPoint
            //
            this.buBreakPoint.Location = new System.Drawing.Point(580, 0);
            this.buBreakPoint.Name = "buBreakPoint";
            this.buBreakPoint.Size = new System.Drawing.Size(95, 25);
            this.buBreakPoint.TabIndex = 2;
            this.buBreakPoint.Text = "Break Points";

            paInput.Controls.Add(cacheAddressControl);
            paInput.Controls.Add(buBreakPoint);            

            // Row 0 is the visible header and column 0 is hidden, so data lives in rows from 1 and
            // columns 1 to 6.
            gcICacheDisasm.Rows.Hidden[0] = false;
            gcICacheDisasm.Cols.Hidden[0] = true;
            gcICacheDisasm.RowCount = 1;
            gcICacheDisasm.ColCount = 6;
            gcICacheDisasm[0, 1].Text = "BP";
            gcICacheDisasm[0, 2].Text = "Address";
            gcICacheDisasm[0, 3].Text = "Opcodes";
            gcICacheDisasm[0, 4].Text = "Mnemonic";
            gcICacheDisasm[0, 5].Text = "Code";
            gcICacheDisasm[0, 6].Text = "Size";

            gcICacheDisasm.CurrentCellCloseDropDown += new Syncfusion.Windows.Forms.PopupClosedEventHandler(gcICacheDisasm_CurrentCellCloseDropDown);
            // The selector offers single node/core choices only, with Write All hidden and Write
            // Changes off until a byte is edited.
            hdtFeatureController.ShowAllNodeAllCoreOption = false;
            hdtFeatureController.WriteAllVisible          = false;
            hdtFeatureController.WriteChangeEnabled       = false;
            hdtFeatureController.InitializeNodeCore( Platform.Current.CoresPerNode );
        }

        /// <summary>
        /// One context menu is shared by the input panel, the grid and the form, so it appears
        /// wherever the user right-clicks; its Popup handler decides whether stepping is offered.
        /// </summary>
        private void InitContextMenu()
        {
            ctxICDGrid = new ContextMenu();
            ctxICDGrid.Popup += new EventHandler(ctxICDGrid_Popup);

            m_miLoad = new System.Windows.Forms.MenuItem( "Load" );
            m_miLoad.Shortcut       = Shortcut.CtrlO;
            m_miLoad.Click         += new System.EventHandler(m_miLoad_Click);

            m_miSave = new System.Windows.Forms.MenuItem( "Save As..." );
            m_miSave.Shortcut       = Shortcut.CtrlS;
            m_miSave.Click         += new System.EventHandler(m_miSave_Click);

            m_miDisplayOpcode = new System.Windows.Forms.MenuItem("Display Opcode");
            m_miDisplayOpcode.Shortcut = Shortcut.AltF3;
            m_miDisplayOpcode.Checked = m_displayOpcode;
            m_miDisplayOpcode.Click += new System.EventHandler(this.m_miDisplayOpcode_Click);
            
            m_miStepInto = new System.Windows.Forms.MenuItem("Step Into (Single Step)");
            m_miStepInto.Shortcut       = Shortcut.F8;
            m_miStepInto.Click         += new System.EventHandler(m_miStepInto_Click);


            ctxICDGrid.MenuItems.Add(m_miLoad);
            ctxICDGrid.MenuItems.Add(m_miSave);
            ctxICDGrid.MenuItems.Add(new MenuItem("-"));
            ctxICDGrid.MenuItems.Add(m_miDisplayOpcode);
            ctxICDGrid.MenuItems.Add(m_miStepInto);
            ctxICDGrid.MenuItems.Add(new MenuItem("-"));

            paInput.ContextMenu = ctxICDGrid;
            gcICacheDisasm.ContextMenu = ctxICDGrid;
            this.ContextMenu = ctxICDGrid;

        }

        /// <summary>
        /// The components container owns designer-created objects such as the icon image list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the grid panel fills the space left between the top input panel and the
        /// bottom feature controller panel, and imageIcons is loaded from resources to supply the
        /// current-instruction marker.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmICacheDisassembly));
            this.paFeatureController = new System.Windows.Forms.Panel();
            this.hdtFeatureController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.paInput = new System.Windows.Forms.Panel();
            this.gcICacheDisasm = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.paView = new System.Windows.Forms.Panel();
            this.imageIcons = new System.Windows.Forms.ImageList(this.components);
            this.paFeatureController.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcICacheDisasm)).BeginInit();
            this.paView.SuspendLayout();
            this.SuspendLayout();
            // 
            // paFeatureController
            // 
            this.paFeatureController.AutoScroll = true;
            this.paFeatureController.Controls.Add(this.hdtFeatureController);
            this.paFeatureController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.paFeatureController.Location = new System.Drawing.Point(0, 405);
            this.paFeatureController.Name = "paFeatureController";
            this.paFeatureController.Size = new System.Drawing.Size(752, 24);
            this.paFeatureController.TabIndex = 0;
            // 
            // hdtFeatureController
            // 
            this.hdtFeatureController.ButtonsEnabled = true;
            this.hdtFeatureController.ButtonsVisible = true;
            this.hdtFeatureController.CoresVisible = true;
            this.hdtFeatureController.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController.Location = new System.Drawing.Point(0, 0);
            this.hdtFeatureController.Name = "hdtFeatureController";
            this.hdtFeatureController.NodeCoreEnabled = true;
            this.hdtFeatureController.NodesVisible = true;
            this.hdtFeatureController.RefreshEnabled = true;
            this.hdtFeatureController.ShowAllNodeAllCoreOption = true;
            this.hdtFeatureController.Size = new System.Drawing.Size(752, 24);
            this.hdtFeatureController.TabIndex = 0;
            this.hdtFeatureController.WriteAllEnabled = true;
            this.hdtFeatureController.WriteAllVisible = true;
            this.hdtFeatureController.WriteChangeEnabled = true;
            this.hdtFeatureController.WriteChgVisible = true;
            this.hdtFeatureController.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.m_featureController_ReadClick);
            this.hdtFeatureController.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.m_featureController_WriteClick);
            this.hdtFeatureController.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.m_featureController_SelectedNodeCoreChanged);
            // 
            // paInput
            // 
            this.paInput.AutoScroll = true;
            this.paInput.Dock = System.Windows.Forms.DockStyle.Top;
            this.paInput.Location = new System.Drawing.Point(0, 0);
            this.paInput.Name = "paInput";
            this.paInput.Size = new System.Drawing.Size(752, 60);
            this.paInput.TabIndex = 1;
            // 
            // gcICacheDisasm
            // 
            this.gcICacheDisasm.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.gcICacheDisasm.AllowDrop = true;
            this.gcICacheDisasm.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
            this.gcICacheDisasm.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.gcICacheDisasm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcICacheDisasm.Location = new System.Drawing.Point(0, 0);
            this.gcICacheDisasm.Name = "gcICacheDisasm";
            this.gcICacheDisasm.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.gcICacheDisasm.Size = new System.Drawing.Size(752, 345);
            this.gcICacheDisasm.TabIndex = 1;
            // 
            // paView
            // 
            this.paView.Controls.Add(this.gcICacheDisasm);
            this.paView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.paView.Location = new System.Drawing.Point(0, 60);
            this.paView.Name = "paView";
            this.paView.Size = new System.Drawing.Size(752, 345);
            this.paView.TabIndex = 2;
            // 
            // imageIcons
            // 
            this.imageIcons.ImageSize = new System.Drawing.Size(22, 16);            
            this.imageIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageIcons.ImageStream")));
            this.imageIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // FrmICacheDisassembly
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(752, 429);
            this.Controls.Add(this.paView);
            this.Controls.Add(this.paInput);            
            this.Controls.Add(this.paFeatureController);
            this.Name = "FrmICacheDisassembly";
            this.Text = "FrmICacheDisassembly";
            this.Closed += new System.EventHandler(this.FrmICacheDisassembly_Closed);
            this.paFeatureController.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcICacheDisasm)).EndInit();
            this.paView.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Sets the row count to the number of instructions for the current node and core and
        /// re-registers the buffer callback so the grid rebuilds cells through GetGridBuf; toggling
        /// Visible forces a full repaint.
        /// </summary>
        private void RefreshGrid()
        {
            gcICacheDisasm.RowCount = m_controller.Data(m_currentNode, m_currentCore).Count;
            gcICacheDisasm.SetBufferSize(BufferDisplaySize, m_gridBufferDelegate);
            gcICacheDisasm.Refresh();
            gcICacheDisasm.Visible = false;
            gcICacheDisasm.Visible = true;
        }

        /// <summary>
        /// Fills the grid's buffer for rows TopRow+1 through BottomRow, capped at the instruction
        /// count. Grid row r shows instruction r-1 and goes into buffer row r-1-TopRow; with TopRow
        /// 10 the first row filled is grid row 11, instruction 10, buffer row 0.
        /// </summary>
        private void GetGridBuf( GridDataBuffer gridData )
        {
            ulong breakLinear, breakPhysical;
            // Read once per buffer fill, so the marker reflects the core's position at the time
            // the rows are drawn.
            ulong csripdata = m_indexAddrRegs.GetCSRip(ADDRESS_TYPE.LINEAR, true, out breakLinear, out breakPhysical); // Get current CSRip.

            for (int row = gridData.TopRow + 1; row <= gridData.BottomRow && row <= m_controller.Data(m_currentNode, m_currentCore).Count; row++)
            {
                InstructionNode disasmData = m_controller.Data( m_currentNode, m_currentCore )[row - 1] as InstructionNode;
                for (int col = 1; col <= gridData.Buffer.GetLength(1); col++)
                {
                    // Column widths are applied only while the first row of each fill is built, so
                    // each column gets its width once per buffer.
                    if (row == gridData.TopRow + 1)
                    {
                        SetColWidth(col);
                    }
                    GridStyleInfo gs = new GridStyleInfo();
                    gs.Borders.Bottom = new GridBorder(GridBorderStyle.Solid);
                    gs.Borders.Right = new GridBorder(GridBorderStyle.Solid);

                    if ( 1 == col )
                    {
                        gs.CellType = "Static";
                        gs.ImageList = imageIcons;
                        // The instruction's absolute address is the controller's start address
                        // plus the instruction offset; image 0 marks the row equal to the current
                        // CS:RIP and -1 shows no image.
                        if ( ( m_controller.StartAddress( m_currentNode, m_currentCore ) + disasmData.Offset ) == csripdata )
                        {
                           gs.ImageIndex = 0;
                        }
                        else
                        {
                            gs.ImageIndex = -1;
                        }
                    }
                    else if (2 == col)
                    {
                        HDTGridControl.SetCellProperties(gs, null);
                        ulong address = m_controller.StartAddress( m_currentNode, m_currentCore ) + disasmData.Offset;
                        // The address is formatted as hexadecimal, for example start 0x1000 plus
                        // offset 0x10 gives "1010", then passed through the 16-digit hex mask.
                        gs.CellValue = HDTMaskEdit.MaskData( Convert.ToString( ( long )address, 16 ), "HHHHHHHHHHHHHHHH" );
                        gs.ReadOnly  = true;
                        gs.BackColor = System.Drawing.Color.LightGray;
                    }
                    else if (3 == col)
                    {
                        ArrayList dispBytes = new ArrayList();
                        // Bytes are added from the last offset down to the first, so the cell
                        // lists them in reverse of memory order; each display byte points into the
                        // shared disassembly data at its own offset, which lets edits change that
                        // data in place.
                        for (long i=disasmData.OpCodeBytes.Length-1; i >= 0; i--)
                        {
                            dispBytes.Add(new ICacheDisplayByte(disasmData.DisasmDataObj, (uint)(disasmData.Offset + (uint)i)));
                        }
                        HDTGridMultiByteObject memObj = new HDTGridMultiByteObject(dispBytes, " ");
                        // An edit to any byte raises OnDataChanged, which turns on Write Changes
                        // when the object is dirty.
                        memObj.OnDataChanged += new HDTGridObject.DataChangedDelegate(gridMemObj_OnDataChanged);
                        HDTGridControl.SetCellProperties(gs, memObj);
                    }
                    else if (4 == col)
                    {
                        HDTGridControl.SetCellProperties(gs, null);
                        gs.CellValue = disasmData.MnemonicOp;
                        gs.ReadOnly  = true;
                        gs.BackColor = SystemColors.InactiveBorder;
                    }
                    else if (5 == col)
                    {
                        HDTGridControl.SetCellProperties(gs, null);
                        gs.CellValue = disasmData.MnemonicCode;
                        gs.ReadOnly  = true;
                        gs.BackColor = SystemColors.InactiveBorder;
                    }
                    else if (6 == col)
                    {
                        // Only sizes from the controller's list can be picked; closing the
                        // drop-down is handled by gcICacheDisasm_CurrentCellCloseDropDown.
                        gs.CellType     = "ComboBox";
                        gs.ChoiceList   = m_controller.GetCodeSizeList();
                        gs.ExclusiveChoiceList = true;
                        gs.CellValue    = ( ( int )disasmData.CodeSize ).ToString();
                    }
                    gs.HorizontalAlignment = GridHorizontalAlignment.Left;
                    // Buffer columns are zero-based, so grid column c is stored at index c-1.
                    gridData.Buffer[row - 1 - gridData.TopRow, col - 1] = gs;
                }
            }

        }

        /// <summary>
        /// Fixed pixel widths per column; column 0 and below is left untouched.
        /// </summary>
        private void SetColWidth(int col)
        {
            if (0 >= col)
                return;
            else if (1 == col)
            {
                gcICacheDisasm.ColWidths[col] = 22;
            }
            else if (2 == col)
            {
                int displaySize = 20; // this can be 16, 32, 64 for cache addresses
                // Twenty characters at 9 pixels each give 180 pixels for the address column.
                gcICacheDisasm.ColWidths[col] = displaySize * 9;
            }
            else if (3 == col)
            {
                if (true == this.m_displayOpcode)
                {
                    gcICacheDisasm.ColWidths[col] = 200;
                }
                else
                {
                    // A width of 0 hides the opcode column without removing it from the grid or
                    // the text export.
                    gcICacheDisasm.ColWidths[col] = 0;
                }
            }
            else if (4 == col)
            {
                gcICacheDisasm.ColWidths[col] = 70;
            }
            else if (5 == col)
            {
                gcICacheDisasm.ColWidths[col] = 180;
            }
            else if (6 == col)
            {
                gcICacheDisasm.ColWidths[col] = 40;
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Opens the breakpoints feature and points it at the node and core selected here, when
        /// that form exposes a feature controller.
        /// </summary>
        private void buBreakPoint_Click(object sender, System.EventArgs e)
        {
            // This opens the Breakpoint feature.
            Form featureForm = HDTGlobals.HDTApplication.CreateFeature(FeatureNames.BreakpointsForm, true);
            if (featureForm is IHDTFeatureController)
            {
                (featureForm as IHDTFeatureController).HDTFeatureController.SetNodeCore(hdtFeatureController.GetSelectedNode(), hdtFeatureController.GetSelectedCore());                
            }            
        }

        /// <summary>
        /// In reader mode the address control is not moved to a live core, but the index registers
        /// and the grid are rebuilt for the new selection in every case.
        /// </summary>
        private void m_featureController_SelectedNodeCoreChanged(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e)
        {
            m_currentNode = e.currentNode;
            m_currentCore = e.currentCore;
            if (false == m_controller.ReaderMode)
            {
                cacheAddressControl.ChangeCore(Platform.Current[m_currentNode, m_currentCore]);
            }
            m_indexAddrRegs = new IndexAddressRegisters( Platform.Current[m_currentNode, m_currentCore] );
            RefreshGrid();
        }

        /// <summary>
        /// Only runs when VerifyRefresh allows it; rows are cleared before the read so the grid
        /// never shows stale rows while the controller fetches.
        /// </summary>
        private void m_featureController_ReadClick(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e)
        {
            if (FormUtilities.VerifyRefresh(hdtFeatureController))
            {
                gcICacheDisasm.RowCount = 0;

                // The line count actually read is fed back to the address control, and the address
                // is recorded in hexadecimal.
                int numberOfLines = m_controller.ReadTarget(m_currentNode, m_currentCore, cacheAddressControl.PhysicalAddress, cacheAddressControl.NumberOfLineIndex);
                cacheAddressControl.UpdateNumberOfLines((ulong)numberOfLines);
                cacheAddressControl.AddPhysicalAddress(cacheAddressControl.PhysicalAddress.ToString("X"));

                RefreshGrid();
                // Freshly read data matches the target, so there is nothing to write yet.
                hdtFeatureController.WriteChangeEnabled = false;
            }
        }

        /// <summary>
        /// On failure Write Changes stays enabled so the write can be retried; on success the grid
        /// repaints and writing is turned off until the next edit.
        /// </summary>
        private void m_featureController_WriteClick(object sender, LANLETRA.HDT.HDTLib.HDTFeatureControllerArgs e)
        {
            if (false == m_controller.WriteTarget(m_currentNode, m_currentCore))
            {
                MessageBox.Show("Failed to write to Target", "ICache: Write Error");
            }
            else
            {
                gcICacheDisasm.Refresh();
                hdtFeatureController.WriteChangeEnabled = false;
            }
        }

        /// <summary>
        /// The grid row index minus 1 for the header gives the instruction index, and the combo
        /// text is parsed as a decimal integer into a CODE_SIZE value.
        /// </summary>
        private void gcICacheDisasm_CurrentCellCloseDropDown(object sender, Syncfusion.Windows.Forms.PopupClosedEventArgs e)
        {
            string sTxt = FormUtilities.GetComboBoxText( sender );
            m_controller.SetCodeSize( m_currentNode, m_currentCore, gcICacheDisasm.CurrentCell.RowIndex - 1, (CODE_SIZE)Convert.ToInt32(sTxt, 10) );
            // Redraws so every row reflects the controller's data after the size change.
            RefreshGrid();
        }
        #endregion

        /// <summary>
        /// Unhooks each handler added in InitializeComponent and Init; removing a new delegate
        /// instance works because delegates compare equal by target and method.
        /// </summary>
        private void FrmICacheDisassembly_Closed(object sender, System.EventArgs e)
        {
            // remove event handlers
            hdtFeatureController.ReadClick -= new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(m_featureController_ReadClick);
            hdtFeatureController.WriteClick -= new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(m_featureController_WriteClick);
            hdtFeatureController.SelectedNodeCoreChanged -= new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(m_featureController_SelectedNodeCoreChanged);
            gcICacheDisasm.CurrentCellCloseDropDown -= new Syncfusion.Windows.Forms.PopupClosedEventHandler(gcICacheDisasm_CurrentCellCloseDropDown);
        }

        private void m_miLoad_Click(object sender, System.EventArgs e)
        {
            LoadFormData();
        }

        private void m_miSave_Click(object sender, System.EventArgs e)
        {
            SaveFormAs();
        }
        
        /// <summary>
        /// Flips the menu check, copies it into m_displayOpcode, and then resizes only column 3
        /// without refreshing the grid.
        /// </summary>
        private void m_miDisplayOpcode_Click(object sender, System.EventArgs e)
        {
            m_miDisplayOpcode.Checked = !m_miDisplayOpcode.Checked;
            m_displayOpcode = m_miDisplayOpcode.Checked;
            // Set the opposite width of opcode column
            // e.g. if m_displayOpcode was true before pressing this button,
            // we want to close the column. 
            SetColWidth(3);
        }

        /// <summary>
        /// Single-steps the selected core through JTAG using its core mask, then refreshes so
        /// GetGridBuf reads the new CS:RIP and moves the marker.
        /// </summary>
        private void m_miStepInto_Click(object sender, System.EventArgs e)
        {
            JTagOperation.MiscFunction(Platform.Current[m_currentNode, m_currentCore].CoreMask, MISC_FUNCTION.SINGLE_STEP);
            RefreshGrid();
        }

        /// <summary>
        /// Stepping is offered only when the grid has more than one row and the form is not in
        /// reader mode, since it drives the live core.
        /// </summary>
        private void ctxICDGrid_Popup(object sender, System.EventArgs e)
        {
            // only when cache is not empty
            if (gcICacheDisasm.RowCount > 1 && (false == m_controller.ReaderMode))
            {
                m_miStepInto.Enabled = true;
            }
            else
            {
                m_miStepInto.Enabled = false;
            }
        }

        /// <summary>
        /// Any byte cell whose state becomes dirty enables Write Changes; clean changes leave the
        /// button as it is.
        /// </summary>
        private void gridMemObj_OnDataChanged(HDTGridObject gridObject, System.EventArgs e)
        {
            if (gridObject.DataState == VALUE_STATUS.DIRTY)
            {
                hdtFeatureController.WriteChangeEnabled = true;
            }
        }

        /// <summary>
        /// Image 0 of this list is the marker GetGridBuf puts in column 1 of the current
        /// instruction.
        /// </summary>
        private System.Windows.Forms.ImageList imageIcons;
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
    }
}
