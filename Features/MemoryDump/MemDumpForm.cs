/*
 * Shows a memory grid for the selected node and core, reads it from the target, writes edited
 * cells back, and saves or loads the dump. The constructor links the grid and the node/core button
 * bar to the MDController, and subscribes to property-page and JTAG events that can trigger a
 * read. Those subscriptions are removed on Closed and again in Dispose. A read disables Write
 * Changes until the grid reports a dirty cell, and a write disables it again. The save dialog's
 * filter index picks the file format. A load either applies serialized MemDumpFormData, which
 * carries the memory inputs and the controller's buffer, or reads a raw buffer into the grid.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Memory;
using static LANLETRA.HDT.HDTLib.MemoryAddressInput;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.HDTProperties;

using System.IO;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.MemoryDump
{
    /// <summary>
    /// The numbers match the 1-based FilterIndex of the save and load dialogs: 1 is the full .md
    /// file, 2 the .bin buffer, 3 text, and 4 and 5 the two Perl scripts.
    /// </summary>
    public enum FILE_FILTER_INDEX { NONE = -1, BINARY_ALL = 1, BINARY_BUFFER_ONLY, TEXT, PERL_REFRESH, PERL_WRITE_CHANGES };

	/// <summary>
	/// Memory dump form.
	/// </summary>
	public class MemDumpForm : System.Windows.Forms.Form, IHDTForm, IHDTPrintable, IHDTSaveable, IHDTInitialize, IHDTFeatureController, ISaveToText
	{
        /// <summary>
        /// Stays false until the first read or restore; while it is false, a read resets the grid
        /// to the controller's default display size, and afterwards the user's chosen size is kept.
        /// </summary>
        protected bool m_refresh = false;
        private MDController m_controller;

        //------------------------------Private/Protected Members-----------------------------
        protected String m_featureName;//properties object for saving
        /// <summary>
        /// Holds the last path chosen in Save As; SaveForm still opens the dialog rather than
        /// reusing it.
        /// </summary>
        protected String m_fileName = "";

        //--------------------------------------Constructors----------------------------------
        //Only valid constructor is one with a model and string describing the table type
        public MemDumpForm(String featureName, IHDTController controller)
        {
            // The controller must be an MDController, or this cast throws.
            m_controller = (MDController)controller;

            //required for Windows Form Designer support
            m_featureName = featureName;
            // This must come before any use of m_memGUIControl, because it creates that control.
            InitializeComponent();

            //SET UP COMPONENTS
            //This is where you can add controls that are not from a UI file or override the defaults
            this.m_memGUIControl.Init(m_controller, 0, 0, false);
            m_memGUIControl.OnGridMemDataChanged += new HDTGridObject.DataChangedDelegate(m_memGUIControl_OnGridMemDataChanged);
            m_memGUIControl.OnGridCellActivated += new GridCellActivated(m_memGUIControl_OnGridCellActivated);
            this.m_memGUIControl.NodeCoreController = this.hdtFeatureController1;

            // Later changes to this property reach the grid through OnPropertyChanged.
            this.m_memGUIControl.ShowPhysicalAddr = PropertyPage.GetBool(this.m_featureName, "Always Show Physical Address");

            // Initialize a FeatureController
            this.hdtFeatureController1.WriteAllVisible = false;
            this.hdtFeatureController1.WriteChangeEnabled = false;
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = false;
            //by default refreshEnabled is true and Node Core are visible
            this.hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);

            // These are events on shared objects, so they keep the form referenced until removed.
            // A new delegate for the same method and target removes the earlier one.
            PropertyPage.OnPropertyChanged += new PropertyPage.PropertyChangedDelegate(this.OnPropertyChanged);
            JTagLib.Current.OnSingleStep += new JTagLib.JTagDelegate(this.jtagLib_OnSingleStep);
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(this.JTagOperation_OnDBReadyAssertedAll);

        }

        //--------------------In/Out Functions (IO) Helper Functions/methods--------------
        protected override void Dispose(bool disposing)
        {
            // Removing a delegate that was already removed on Closed does nothing, so running both
            // paths does no harm.
            if (disposing)
            {
                // Released here too, for a form disposed without being closed.
                PropertyPage.OnPropertyChanged -= new PropertyPage.PropertyChangedDelegate(this.OnPropertyChanged);
                JTagLib.Current.OnSingleStep -= new JTagLib.JTagDelegate(this.jtagLib_OnSingleStep);
                JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(this.JTagOperation_OnDBReadyAssertedAll);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// General File Save Routine
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="filterIdx"></param>
        protected void PerformSave(string fileName, int filterIdx)
        {
            FileStream fileStream = null;
            try
            {
                // FileMode.Create empties an existing file before anything is written.
                fileStream = new FileStream(fileName, FileMode.Create);
                StreamWriter sWriter = new StreamWriter(fileStream);
                sWriter.BaseStream.Seek(0, SeekOrigin.End);
                if (filterIdx == (int)FILE_FILTER_INDEX.BINARY_ALL)     // Save full parameter data
                {
                    BinaryFormatter fmt = new BinaryFormatter();
                    // The form data is serialized straight onto the file stream, not through the
                    // text writer.
                    fmt.Serialize(fileStream, this.FormData);
                }
                else if (filterIdx == (int)FILE_FILTER_INDEX.BINARY_BUFFER_ONLY) // Save only the buffer(s) for restore/display
                {
                    this.m_controller.SaveBinaryData(fileStream);
                }
                else if (filterIdx == (int)FILE_FILTER_INDEX.TEXT)       // Save the display
                {
                    this.SaveToText(sWriter);
                }
                else if (filterIdx == (int)FILE_FILTER_INDEX.PERL_REFRESH)        // Save the perl script
                {
                    this.m_controller.SavePerlCodeRefresh(sWriter);
                }
                else if (filterIdx == (int)FILE_FILTER_INDEX.PERL_WRITE_CHANGES)        // Save the perl script
                {
                    this.m_controller.SavePerlCodeWriteChanges(sWriter);
                }
                // The StreamWriter buffers its text, and only the FileStream is closed below, so
                // without this flush the text and Perl output could be lost.
                sWriter.Flush();

            }
            catch (Exception e)
            {
                // Any failure, including an unknown filter index, ends in a message box and is not
                // rethrown.
                MessageBox.Show(e.Message, "Save Error");
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Indicates if save is enabled.
        /// </summary>
        /// <returns></returns>
        public Boolean SaveEnabled()
        {
            return true;
        }

        /// <summary>
        /// Indicates if save as is enabled.
        /// </summary>
        /// <returns></returns>
        public Boolean SaveAsEnabled()
        {
            return true;
        }

        //save as and save are defined virtually to allow sub-classing
        /// <summary>
        /// General Save As
        /// </summary>
        public virtual void SaveFormAs()
        {
            SaveFileDialog sd = new SaveFileDialog();
            // The order of these entries sets the FilterIndex that PerformSave matches against
            // FILE_FILTER_INDEX, so reordering them changes which format is written.
            sd.Filter = "Memory Dump file - all (*.md)|*.md|Memory Dump file - buffer only (*.bin)|*.bin";
            sd.Filter += "|Text File (*.txt)|*.txt";
            // Indices 4 and 5 can only be chosen in internal builds.
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
			{
				sd.Filter += "|Perl Refresh File (*.pl)|*.pl";
				sd.Filter += "|Perl Write Changes File (*.pl)|*.pl";
			}
            if (sd.ShowDialog() == DialogResult.OK)
            {
                m_fileName = sd.FileName;
                this.PerformSave(m_fileName, sd.FilterIndex);
            }
        }

        /// <summary>
        /// General Save
        /// </summary>
        public virtual void SaveForm()
        {
            // Every save goes through the dialog, so there is no silent overwrite of m_fileName.
            this.SaveFormAs();
        }

        public void LoadFormData()
        {
            FileStream fileStream = null;
            int idx = -1;
            try
            {
                //Load Form Data
                String dataFile = FormUtilities.LoadOpenFileDlg("Memory Dump file - all (*.md)|*.md|Memory Dump file - buffer only (*.bin)|*.bin|All Files(*.*)|*.*", "", ref idx);
                // An empty path ends the load with no change.
                if (dataFile.Length < 1) return;
                // Only the first filter loads full form data. Index 2 (.bin) and index 3 (All
                // Files) both read the file as a raw buffer.
                if (idx == (int)FILE_FILTER_INDEX.BINARY_ALL)
                {
                    this.FormData = FormUtilities.LoadFormData(dataFile) as MemDumpFormData;
                    // This lines the controller up with the node and core selected in the bar
                    // after the form data is applied.
                    this.m_controller.SetNodeCore(hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore());
                }
                else
                {
                    // A missing file throws here; that error is an IOException, so the catch below
                    // shows it.
                    fileStream = new FileStream(dataFile, FileMode.Open);
                    this.m_memGUIControl.LoadBinaryData(fileStream);
                    // If I'm doing a read, then I don't want to enable save but if I just restored, I have to enable save
                    if (m_controller.ReaderMode)
                    {
                        this.m_memGUIControl.SetReaderMode(true);
                        this.hdtFeatureController1.ButtonsEnabled = false;
                    }
                    else
                    {
                        this.m_refresh = true;
                        this.m_memGUIControl.SetReaderMode(false);
                        this.hdtFeatureController1.WriteChangeEnabled = true;
                    }
                    // The grid is reformatted for the new buffer before it is redrawn.
                    this.m_memGUIControl.ReformatMemDataGrid();
                    this.m_memGUIControl.RefreshGrid();
                }

            }
            catch (IOException e)
            {
                // Only IOException is caught here; other failures pass to the caller.
                MessageBox.Show(e.Message, "Memory Dump: Load Error");
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// The same context menu, with Ctrl+O for Load and Ctrl+S for Save As, is attached to both
        /// the form and the grid. Several button-bar settings made here are replaced in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MemDumpForm));
            this.m_memGUIControl = new LANLETRA.HDT.HDTLib.Memory.MemoryGUIControl();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItemLoad = new System.Windows.Forms.MenuItem();
            this.menuItemSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblAddrPageInfo = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_memGUIControl
            // 
            this.m_memGUIControl.ContextMenu = this.contextMenu1;
            this.m_memGUIControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_memGUIControl.GridTopRow = 1;
            this.m_memGUIControl.Location = new System.Drawing.Point(0, 0);
            this.m_memGUIControl.Name = "m_memGUIControl";
            this.m_memGUIControl.ShowMemAddressInput = true;
            this.m_memGUIControl.Size = new System.Drawing.Size(736, 389);
            this.m_memGUIControl.TabIndex = 1;
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemLoad,
            this.menuItemSaveAs,
            this.menuItem3});
            // 
            // menuItemLoad
            // 
            this.menuItemLoad.Index = 0;
            this.menuItemLoad.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuItemLoad.Text = "Load";
            this.menuItemLoad.Click += new System.EventHandler(this.menuItemLoad_Click);
            // 
            // menuItemSaveAs
            // 
            this.menuItemSaveAs.Index = 1;
            this.menuItemSaveAs.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.menuItemSaveAs.Text = "Save As...";
            this.menuItemSaveAs.Click += new System.EventHandler(this.menuItemSaveAs_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.Text = "-";
            // 
            // hdtFeatureController1
            // 
            this.hdtFeatureController1.ButtonsEnabled = true;
            this.hdtFeatureController1.ButtonsVisible = true;
            this.hdtFeatureController1.CoresVisible = true;
            this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController1.Location = new System.Drawing.Point(0, 48);
            this.hdtFeatureController1.Name = "hdtFeatureController1";
            this.hdtFeatureController1.NodeCoreEnabled = true;
            this.hdtFeatureController1.NodesVisible = true;
            this.hdtFeatureController1.RefreshEnabled = true;
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
            this.hdtFeatureController1.Size = new System.Drawing.Size(736, 24);
            this.hdtFeatureController1.TabIndex = 0;
            this.hdtFeatureController1.WriteAllEnabled = true;
            this.hdtFeatureController1.WriteAllVisible = true;
            this.hdtFeatureController1.WriteChangeEnabled = true;
            this.hdtFeatureController1.WriteChgVisible = true;
            this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
            this.hdtFeatureController1.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_WriteClick);
            this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblAddrPageInfo);
            this.panel1.Controls.Add(this.hdtFeatureController1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 389);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(736, 72);
            this.panel1.TabIndex = 2;
            // 
            // lblAddrPageInfo
            // 
            this.lblAddrPageInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblAddrPageInfo.Location = new System.Drawing.Point(0, 16);
            this.lblAddrPageInfo.Name = "lblAddrPageInfo";
            this.lblAddrPageInfo.Size = new System.Drawing.Size(736, 32);
            this.lblAddrPageInfo.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.m_memGUIControl);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(736, 389);
            this.panel2.TabIndex = 3;
            // 
            // MemDumpForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(736, 461);
            this.ContextMenu = this.contextMenu1;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Name = "MemDumpForm";
            this.Text = "Memory Dump";
            this.Closed += new System.EventHandler(this.MemDumpForm_Closed);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public System.Drawing.Printing.PrintDocument GetPrintDocument()
        {
            // The printed header is the feature name and the bar's description on one line,
            // followed by the memory input summary.
            String header = this.m_featureName + HDTFeatureController.Description;
            header += System.Environment.NewLine + this.m_memGUIControl.GetMemoryInputsDisplayString();
            // The grid must be a Syncfusion GridControl for this cast to succeed.
            return FormUtilities.GetPrintDocument((Syncfusion.Windows.Forms.Grid.GridControl)m_memGUIControl.DisplayGrid, header);
        }


        protected virtual void jtagLib_OnSingleStep(object sender, JTagArgs e)
        {
            // With this property on, each single step runs the same read as the Read button.
            if (PropertyPage.GetBool(m_featureName, "Refresh sync with Single Step"))
            {
                this.hdtFeatureController1.ReadClickAction();
            }
        }

        protected virtual void JTagOperation_OnDBReadyAssertedAll(DBReadyState state)
        {
            // All DBReady lines high counts as HDT on and all low as HDT off; any other state
            // never triggers a read.
            if ((PropertyPage.GetBool(m_featureName, "Refresh sync with HDT On") && state == DBReadyState.ALL_HIGH) || (PropertyPage.GetBool(m_featureName, "Refresh sync with HDT Off") && state == DBReadyState.ALL_LOW))
            {
                this.hdtFeatureController1.ReadClickAction();
            }
        }


        protected virtual void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
        {
            bool ok = true;
            // When VerifyRefresh fails, nothing is read and the button state is unchanged.
            if (FormUtilities.VerifyRefresh(this.hdtFeatureController1) == true)
            {
                ok &= this.m_memGUIControl.ReadTarget() ;
                if (!ok)
                {
                    // A failed read shows the controller's error, but the display update below
                    // still runs.
                    MessageBox.Show(this.m_controller.ErrorMessage);
                }
                if (!this.m_refresh)
                {
                    this.m_memGUIControl.DisplaySize = this.m_controller.DefaultDisplaySize;
                }
                this.m_memGUIControl.UpdateThingsAfterRead();
                // After a read the grid matches the target, so there is nothing to write until an
                // edit marks a cell dirty.
                this.hdtFeatureController1.WriteChangeEnabled = false;
                this.m_refresh = true;
            }
        }

        protected virtual void hdtFeatureController1_WriteClick(object sender, HDTFeatureControllerArgs e)
        {
            // Write Changes stays disabled after this until the grid next reports a dirty cell.
            m_controller.WriteChangesToTarget();
            this.m_memGUIControl.RefreshGrid();
            this.hdtFeatureController1.WriteChangeEnabled = false;            
        }

        protected virtual void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
        {
            // The grid switches its data first, then the controller takes the new node and core,
            // and only then is the grid redrawn.
            this.m_memGUIControl.UpdateDataOnNodeCoreChanged(e.currentNode, e.currentCore);
            this.m_controller.SetNodeCore(e.currentNode, e.currentCore);
            this.m_memGUIControl.RefreshGrid();
        }


        private void menuItemLoad_Click(object sender, System.EventArgs e)
        {
            this.LoadFormData();
        }

        private void menuItemSaveAs_Click(object sender, System.EventArgs e)
        {
            SaveFormAs();
        }

        /// <summary>
        /// MemDump form data object used for save/load.
        /// </summary>
        [Serializable]
        public class MemDumpFormData : FormDataObject
        {
            public MemoryInputs MemInputs;
            public MemAddrInputControlData m_memAddrInputData;
            public MDController.MDControllerData m_MDControllerData;

            /// <summary>
            /// MemDump form data
            /// </summary>
            /// <param name="f"></param>
            public MemDumpFormData(Form f) : base((f as MemDumpForm).m_featureName, f.Name)
            {
            }

            public MemDumpFormData(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // This class's GetObjectData does not add this key, so the value is null unless
                // the data carries it.
                try
                {
                    m_memAddrInputData = info.GetValue("m_memAddrInputData", 
                        typeof(MemAddrInputControlData)) as MemAddrInputControlData;
                }
                catch (Exception )
                {
                    m_memAddrInputData = null;
                }
                try
                {
                    MemInputs =
                        (MemoryInputs)info.GetValue("MemDumpForm_MemInputs", typeof(MemoryInputs));
                }
                catch (Exception )
                {
                    MemInputs = null;
                }
                // Unlike the two fields above, this read is not guarded, so data without this key
                // fails the whole deserialization.
                m_MDControllerData = info.GetValue("m_MDControllerData", typeof(MDController.MDControllerData)) as MDController.MDControllerData;
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("MemDumpForm_MemInputs", MemInputs);
                info.AddValue("m_MDControllerData", m_MDControllerData);
            }
        }

        public virtual FormDataObject FormData
        {
            get 
            {
                // A new object is built on each get from the grid's current inputs and the
                // controller's current buffer.
                MemDumpFormData mdfd = new MemDumpFormData(this);
                mdfd.MemInputs = this.m_memGUIControl.GetMemoryInputs();
                mdfd.m_MDControllerData = (MDController.MDControllerData)m_controller.ControllerData;
                return mdfd;
            }
            set
            {
                SetFormData(value as Object);
                // Outside reader mode the restored buffer counts as already read: m_refresh keeps
                // the display size on the next read, and Write Changes is enabled so the buffer
                // can be written back.
                if (m_controller.ReaderMode)
                {
                    this.m_memGUIControl.SetReaderMode(true);
                    this.hdtFeatureController1.ButtonsEnabled = false;
                }
                else
                {
                    this.m_refresh = true;
                    this.m_memGUIControl.SetReaderMode(false);
                    this.hdtFeatureController1.WriteChangeEnabled = true;
                }
                this.m_memGUIControl.ReformatMemDataGrid();
            }
        }

        /// <summary>
        /// Applies the MemDump form data object used for save/load.
        /// </summary>
        /// <param name="mdfd"></param>
        private void SetFormData(Object mdfd)
        {
            if (mdfd is MemDumpFormData)
            {
                MemDumpFormData mfd = mdfd as MemDumpFormData;
                // Address input data wins over MemInputs; MemInputs is used only when the address
                // data is null.
                if (mfd.m_memAddrInputData != null)
                {
                    this.m_memGUIControl.MemAddrInputControlData = mfd.m_memAddrInputData;
                }
                else if (mfd.MemInputs != null)
                {
                    this.m_memGUIControl.SetMemoryInputs(mfd.MemInputs);
                }

                // This runs even when the saved controller data is null, and in that case the
                // controller keeps its buffer.
                this.m_controller.ControllerData = mfd.m_MDControllerData;
            }
        }


        /// <summary>
        /// Set dialog based on input interface object created and sent from FeatureFromStarter
        /// </summary>
        /// <param name="objects"></param>
        public void InitializeForm(ArrayList objects)
        {
            // Only the first element is looked at, and only when it is address input data;
            // anything else is ignored.
            if (objects == null || objects.Count <= 0)
            {
                return;
            }
            if (objects[0] is MemAddrInputControlData) //as FormDataObject is only abstract class
            {
                MemAddrInputControlData ctrlData = objects[0] as MemAddrInputControlData;
                this.m_memGUIControl.MemAddrInputControlData = ctrlData;
            }

        }

        protected override bool ProcessDialogChar(char charCode)
        {
            // Mnemonics are handled before the default dialog-key processing.
            if (this.ProcessMnemonic(charCode))
                return true;

            return base.ProcessDialogChar(charCode);
        }

        private void MemDumpForm_Closed(object sender, System.EventArgs e)
        {
            PropertyPage.OnPropertyChanged -= new PropertyPage.PropertyChangedDelegate(this.OnPropertyChanged);
            JTagLib.Current.OnSingleStep -= new JTagLib.JTagDelegate(this.jtagLib_OnSingleStep);
            JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(this.JTagOperation_OnDBReadyAssertedAll);
            m_memGUIControl.OnGridMemDataChanged -= new HDTGridObject.DataChangedDelegate(m_memGUIControl_OnGridMemDataChanged);
            m_memGUIControl.OnGridCellActivated -= new GridCellActivated(m_memGUIControl_OnGridCellActivated);
            // The grid control is disposed here, after its events are removed, so it is not reused
            // after the form closes.
            m_memGUIControl.Dispose();
        }

        public HDTFeatureController HDTFeatureController
        {
            get
            {
                return this.hdtFeatureController1;
            }
        }

        public void SaveToText(StreamWriter streamWriter)
        {
            //Performs the job of indenting separators
            streamWriter.WriteLine();
            // For node 0 and core 1, the output is a blank line, the feature name, a blank line,
            // "Node : 0, Core : 1", another blank line, and then the grid text.
            streamWriter.WriteLine(this.m_featureName);
            streamWriter.WriteLine();
            streamWriter.WriteLine("Node : " + this.hdtFeatureController1.GetSelectedNode() + ", Core : " + this.hdtFeatureController1.GetSelectedCore());
            streamWriter.WriteLine();
            this.m_memGUIControl.SaveToTextFile(streamWriter);
        }

        private void m_memGUIControl_OnGridMemDataChanged(HDTGridObject gridObject, EventArgs e)
        {
            // Only a dirty cell turns Write Changes on; other data states leave it as it is.
            if (gridObject.DataState == VALUE_STATUS.DIRTY)
            {
                this.hdtFeatureController1.WriteChangeEnabled = true;
            }
        }

        private void m_memGUIControl_OnGridCellActivated(HDTGridControl sender, String currCellInfo)
        {
            // The label shows the text the grid sends for the newly activated cell.
            this.lblAddrPageInfo.Text = currCellInfo;
        }

        private void OnPropertyChanged(PropertyPageArgs e)
        {
            // Other property changes are ignored; this one is read again through the property page
            // rather than taken from the event.
            if (e.Property.Name == "Always Show Physical Address")
            {
                this.m_memGUIControl.ShowPhysicalAddr = PropertyPage.GetBool(this.m_featureName, "Always Show Physical Address");
            }
        }

        #region Protected Members
        private System.Windows.Forms.MenuItem menuItemLoad;
        private System.Windows.Forms.MenuItem menuItemSaveAs;
        private System.Windows.Forms.MenuItem menuItem3;

        #region Private Members
		protected LANLETRA.HDT.HDTLib.HDTFeatureController hdtFeatureController1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
		private HDTLib.Memory.MemoryGUIControl m_memGUIControl;
        private System.Windows.Forms.Label lblAddrPageInfo;
        protected System.Windows.Forms.ContextMenu contextMenu1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected bool m_readerMode = false;

		#endregion

        #endregion
    }
}
