/*
 * Reads trace entries for a chosen node and core through a TraceEntryController and shows them in
 * an HDTGridControl whose rows are filled on demand. The constructor lays out three frozen header
 * rows, loads one color per tag from the property page, and shows the time stamp column only when
 * a register field is set. The Load handler creates a unique temporary .bthbte file and hands it
 * to SetupController, and this must happen before any read, load or save. A Read click sets up the
 * trace addresses, reads the entries and calls RefreshGrid, which resizes the grid and reinstalls
 * GetGridBuf as the buffer delegate so the grid pulls its visible rows from the controller.
 * Filter, color and offset choices change controller or form state and then refill the grid the
 * same way, Save As and Load move data between the temporary file and user files, and Closing
 * closes and deletes the temporary file.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.TraceAddressControls;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.BTHB;
using log4net;


namespace LANLETRA.HDT.Features.BTHBTraceEntry
{
    /// <summary>
    /// Summary description for TraceEntryFrm.
    /// </summary>
    public class TraceEntryFrm : Form,	IHDTForm, IHDTPrintable, IHDTSaveable, IHDTFeatureController, ISaveToText
    {
        /// <summary>
        /// Number of frozen header rows above the first entry row. Every conversion in this form
        /// between a grid row and an entry index adds or subtracts it, so changing the header
        /// layout means changing this value too.
        /// </summary>
        private const int HeaderRows = 3;

        /// <summary>
        /// Main grid, 16 columns wide. Rows below the headers are not stored in the grid; they are
        /// fetched through gridBufDelegate whenever SetBufferSize is called.
        /// </summary>
        private HDTGridControl hdtGridControl1;
        /// <summary>
        /// Wraps GetGridBuf. It is created once in the constructor and passed again on every
        /// SetBufferSize call.
        /// </summary>
        protected HDTGridControl.HDTGridBufferDelegate gridBufDelegate;
        
        /// <summary>
        /// Bottom bar with the node/core selectors and the Read button; its ReadClick and
        /// SelectedNodeCoreChanged events drive reading and core selection.
        /// </summary>
        HDTFeatureController hdtFeatureController1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button buApplyFilter;
        private System.Windows.Forms.Button buRemoveFilter;
        /// <summary>
        /// Context menu shared by the grid and the form. Its Popup handler enables Save As and View
        /// Bitmap only when entries exist.
        /// </summary>
        private System.Windows.Forms.ContextMenu cmPopUp;

        /// <summary>
        /// Array of colors for the trace entry tags.
        /// </summary>
        private System.Drawing.Color[] m_TraceColorArray;
        private System.Windows.Forms.MenuItem miColor;
        private System.Windows.Forms.MenuItem miColorOff;
        private System.Windows.Forms.MenuItem miColorGray;
        private System.Windows.Forms.MenuItem miColorFull;
        private System.Windows.Forms.GroupBox gbFilters;
        /// <summary>
        /// Small filter grid whose cell [2, 1] holds the hex selector value read by
        /// buApplyFilter_Click.
        /// </summary>
        private GridControl gridSelectorFilter;
        private MenuItem miLoad;
        private MenuItem menuItem2;
        private MenuItem miShowTSC;

        /// <summary>
        /// Chooses how CreateCell shades each entry row: no back color, light gray for entries
        /// flagged BGDark, or one color per tag.
        /// </summary>
        private enum COLOR_SETTING
        {
            OFF = 0,
            GRAY,
            FULL
        }

        /// <summary>
        /// Values start at 1 so they match the grid's column numbers, for example OFFSET = 1 and
        /// COMMENT = 16. The buffer filled in GetGridBuf is zero-based, so a buffer column is one
        /// less than the grid column.
        /// </summary>
        private enum COLUMN
        {
            OFFSET = 1,
            TIME_STAMP,
            TAG,
            PG,
            PE,
            D,
            VM,
            SM,
            SU, 
            L,
            LMA,
            REX,
            NOT_USED,
            SELECTOR,
            ADDRESS,
            COMMENT
        }
        /// <summary>
        /// Current shading mode. The constructor sets it to GRAY, which matches the Gray Scale item
        /// the designer marks as checked.
        /// </summary>
        private COLOR_SETTING m_ColorSetting;
        private MenuItem mifromBase;
        private MenuItem miFromStart;
        private MenuItem miOffset;
        /// <summary>
        /// Supplies the core, start, stop, base, pointer and limit addresses used by a read. The
        /// read writes back the actual start and stop values it found.
        /// </summary>
        private BTHBTraceAddressControl bthbTraceAddressControl1;
        private MenuItem menuItem3;
        private MenuItem menuItem6;
        private MenuItem menuItem5;
        private MenuItem miSaveAs;
        private MenuItem miBitmap;

        /// <summary>
        /// this form's feature name
        /// </summary>
        string featureName;

        /// <summary>
        /// Serializable snapshot of the form, keyed by feature name and form name. LoadFormData
        /// also accepts a deserialized instance of this type and rebuilds entries from the memory
        /// objects in its ControllerData.
        /// </summary>
        [Serializable]
        public class TraceEntryFormData : FormDataObject
        {
            /// <summary>
            /// The form passed in must be a TraceEntryFrm. For any other form, the as-cast gives
            /// null and reading featureName throws before the base constructor runs.
            /// </summary>
            public TraceEntryFormData(Form f) 
                : base((f as TraceEntryFrm).featureName, f.Name)
            {
            }

            /// <summary>
            /// Deserialization constructor used by BinaryFormatter; all state is restored by the
            /// base class.
            /// </summary>
            public TraceEntryFormData(System.Runtime.Serialization.SerializationInfo info,
                                              System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            /// <summary>
            /// Adds no fields of its own, so only the base class data is written.
            /// </summary>
            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                                                        System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
            }
        }

        /// <summary>
        /// Holds the entries, the filter state and the backing file. It is set in the constructor,
        /// prepared in the Load handler and disposed in Dispose.
        /// </summary>
        TraceEntryController m_controller;

        private System.ComponentModel.Container components = null;

        #region Constructor and Destructor 
        /// <summary>
        /// Receives the feature name used in saved data and text output, and the controller that
        /// owns the trace data.
        /// </summary>
        public TraceEntryFrm(string featureName, TraceEntryController controller)
        {
            // InitializeComponent must run first: it sets ColCount to 16 and adds the covered
            // ranges that merge header cells, such as rows 1 to 3 of columns 1 and 2 and row 2
            // columns 7 to 13. The styling below is applied to cells inside those merges.
            InitializeComponent();
            
            // Row1
            hdtGridControl1[1, 3].Text = "95:92";
            // Row 1 labels columns 3 to 16 with the bit ranges of an entry, from 95:92 for the tag
            // down to 63:00 for the logical address. Columns 1 and 2 are not touched here.
            hdtGridControl1[1, 3].CellType = "Header";
            hdtGridControl1[1, 3].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 3].BaseStyle = "Column Header";
            hdtGridControl1[1, 3].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 4].Text = "91";
            hdtGridControl1[1, 4].CellType = "Header";
            hdtGridControl1[1, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 4].BaseStyle = "Column Header";
            hdtGridControl1[1, 4].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 5].Text = "90";
            hdtGridControl1[1, 5].CellType = "Header";
            hdtGridControl1[1, 5].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 5].BaseStyle = "Column Header";
            hdtGridControl1[1, 5].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 6].Text = "89";
            hdtGridControl1[1, 6].CellType = "Header";
            hdtGridControl1[1, 6].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 6].BaseStyle = "Column Header";
            hdtGridControl1[1, 6].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 7].Text = "88";
            hdtGridControl1[1, 7].CellType = "Header";
            hdtGridControl1[1, 7].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 7].BaseStyle = "Column Header";
            hdtGridControl1[1, 7].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 8].Text = "87";
            hdtGridControl1[1, 8].CellType = "Header";
            hdtGridControl1[1, 8].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 8].BaseStyle = "Column Header";
            hdtGridControl1[1, 8].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 9].Text = "86";
            hdtGridControl1[1, 9].CellType = "Header";
            hdtGridControl1[1, 9].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 9].BaseStyle = "Column Header";
            hdtGridControl1[1, 9].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 10].Text = "85";
            hdtGridControl1[1, 10].CellType = "Header";
            hdtGridControl1[1, 10].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 10].BaseStyle = "Column Header";
            hdtGridControl1[1, 10].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 11].Text = "84";
            hdtGridControl1[1, 11].CellType = "Header";
            hdtGridControl1[1, 11].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 11].BaseStyle = "Column Header";
            hdtGridControl1[1, 11].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 12].Text = "83";
            hdtGridControl1[1, 12].CellType = "Header";
            hdtGridControl1[1, 12].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 12].BaseStyle = "Column Header";
            hdtGridControl1[1, 12].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 13].Text = "82:80";
            hdtGridControl1[1, 13].CellType = "Header";
            hdtGridControl1[1, 13].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 13].BaseStyle = "Column Header";
            hdtGridControl1[1, 13].VerticalAlignment = GridVerticalAlignment.Middle;
            
            hdtGridControl1[1, 14].Text = "79:64";
            hdtGridControl1[1, 14].CellType = "Header";
            hdtGridControl1[1, 14].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 14].BaseStyle = "Column Header";
            hdtGridControl1[1, 14].VerticalAlignment = GridVerticalAlignment.Middle;
            
            hdtGridControl1[1, 15].Text = "63:00";
            hdtGridControl1[1, 15].CellType = "Header";
            hdtGridControl1[1, 15].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 15].BaseStyle = "Column Header";
            hdtGridControl1[1, 15].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[1, 16].Text = "Comments";
            hdtGridControl1[1, 16].CellType = "Header";
            hdtGridControl1[1, 16].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[1, 16].BaseStyle = "Column Header";
            hdtGridControl1[1, 16].VerticalAlignment = GridVerticalAlignment.Middle;
            
            // Row2
            hdtGridControl1[2, 3].Text = "Tag";
            hdtGridControl1[2, 3].CellType = "Header";
            hdtGridControl1[2, 3].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 3].BaseStyle = "Column Header";
            hdtGridControl1[2, 3].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[2, 4].Text = "PG";
            hdtGridControl1[2, 4].CellType = "Header";
            hdtGridControl1[2, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 4].BaseStyle = "Column Header";
            hdtGridControl1[2, 4].VerticalAlignment = GridVerticalAlignment.Middle;
            
            hdtGridControl1[2, 5].Text = "PE";
            hdtGridControl1[2, 5].CellType = "Header";
            hdtGridControl1[2, 5].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 5].BaseStyle = "Column Header";
            hdtGridControl1[2, 5].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[2, 6].Text = "D";
            hdtGridControl1[2, 6].CellType = "Header";
            hdtGridControl1[2, 6].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 6].BaseStyle = "Column Header";
            hdtGridControl1[2, 6].VerticalAlignment = GridVerticalAlignment.Middle;
            
            hdtGridControl1[2, 7].Text = "Interrupt Vector";
            hdtGridControl1[2, 7].CellType = "Header";
            hdtGridControl1[2, 7].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 7].BaseStyle = "Column Header";
            hdtGridControl1[2, 7].VerticalAlignment = GridVerticalAlignment.Middle;

            // Cells 8 to 13 of row 2 lie inside the covered range that starts at column 7, so they
            // get styling but no text; the merged cell shows the Interrupt Vector label from
            // column 7.
            hdtGridControl1[2, 8].CellType = "Header";
            hdtGridControl1[2, 8].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 8].BaseStyle = "Column Header";
            hdtGridControl1[2, 8].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[2, 9].CellType = "Header";
            hdtGridControl1[2, 9].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 9].BaseStyle = "Column Header";
            hdtGridControl1[2, 9].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[2, 10].CellType = "Header";
            hdtGridControl1[2, 10].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 10].BaseStyle = "Column Header";
            hdtGridControl1[2, 10].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[2, 11].CellType = "Header";
            hdtGridControl1[2, 11].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 11].BaseStyle = "Column Header";
            hdtGridControl1[2, 11].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[2, 12].CellType = "Header";
            hdtGridControl1[2, 12].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 12].BaseStyle = "Column Header";
            hdtGridControl1[2, 12].VerticalAlignment = GridVerticalAlignment.Middle;

            // Row 2, column 13 is also inside the Interrupt Vector merge; its empty text keeps the
            // merged label unchanged.
            hdtGridControl1[2, 13].Text = "";
            hdtGridControl1[2, 13].CellType = "Header";
            hdtGridControl1[2, 13].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 13].BaseStyle = "Column Header";
            hdtGridControl1[2, 13].VerticalAlignment = GridVerticalAlignment.Middle;
            
            hdtGridControl1[2, 14].Text = "Selector";
            hdtGridControl1[2, 14].CellType = "Header";
            hdtGridControl1[2, 14].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 14].BaseStyle = "Column Header";
            hdtGridControl1[2, 14].VerticalAlignment = GridVerticalAlignment.Middle;
            
            hdtGridControl1[2, 15].Text = "Logical Address";
            hdtGridControl1[2, 15].CellType = "Header";
            hdtGridControl1[2, 15].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 15].BaseStyle = "Column Header";
            hdtGridControl1[2, 15].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[2, 16].CellType = "Header";
            hdtGridControl1[2, 16].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[2, 16].BaseStyle = "Column Header";
            hdtGridControl1[2, 16].VerticalAlignment = GridVerticalAlignment.Middle;
 
            // Row 3
            hdtGridControl1[3, 3].Text = "";
            hdtGridControl1[3, 3].CellType = "Header";
            hdtGridControl1[3, 3].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 3].BaseStyle = "Column Header";
            hdtGridControl1[3, 3].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[3, 4].Text = "";
            hdtGridControl1[3, 4].CellType = "Header";
            hdtGridControl1[3, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 4].BaseStyle = "Column Header";
            hdtGridControl1[3, 4].VerticalAlignment = GridVerticalAlignment.Middle;
            
            hdtGridControl1[3, 5].Text = "";
            hdtGridControl1[3, 5].CellType = "Header";
            hdtGridControl1[3, 5].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 5].BaseStyle = "Column Header";
            hdtGridControl1[3, 5].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[3, 6].Text = "";
            hdtGridControl1[3, 6].CellType = "Header";
            hdtGridControl1[3, 6].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 6].BaseStyle = "Column Header";
            hdtGridControl1[3, 6].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[3, 7].Text = "VM";
            hdtGridControl1[3, 7].CellType = "Header";
            hdtGridControl1[3, 7].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 7].BaseStyle = "Column Header";
            hdtGridControl1[3, 7].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[3, 8].Text = "SM";
            hdtGridControl1[3, 8].CellType = "Header";
            hdtGridControl1[3, 8].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 8].BaseStyle = "Column Header";
            hdtGridControl1[3, 8].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[3, 9].Text = "SU";
            hdtGridControl1[3, 9].CellType = "Header";
            hdtGridControl1[3, 9].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 9].BaseStyle = "Column Header";
            hdtGridControl1[3, 9].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[3, 10].Text = "L";
            hdtGridControl1[3, 10].CellType = "Header";
            hdtGridControl1[3, 10].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 10].BaseStyle = "Column Header";
            hdtGridControl1[3, 10].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[3, 11].Text = "LMA";
            hdtGridControl1[3, 11].CellType = "Header";
            hdtGridControl1[3, 11].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 11].BaseStyle = "Column Header";
            hdtGridControl1[3, 11].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[3, 12].Text = "REX";
            hdtGridControl1[3, 12].CellType = "Header";
            hdtGridControl1[3, 12].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 12].BaseStyle = "Column Header";
            hdtGridControl1[3, 12].VerticalAlignment = GridVerticalAlignment.Middle;

            hdtGridControl1[3, 13].Text = "Not Used";
            hdtGridControl1[3, 13].CellType = "Header";
            hdtGridControl1[3, 13].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 13].BaseStyle = "Column Header";
            hdtGridControl1[3, 13].VerticalAlignment = GridVerticalAlignment.Middle;
            
            // Row 3 of columns 14, 15 and 16 is covered by merges that start on row 2 or row 1. It
            // gets only styling, so those header labels show through.
            hdtGridControl1[3, 14].CellType = "Header";
            hdtGridControl1[3, 14].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 14].BaseStyle = "Column Header";
            hdtGridControl1[3, 14].VerticalAlignment = GridVerticalAlignment.Middle;
            hdtGridControl1[3, 15].CellType = "Header";
            hdtGridControl1[3, 15].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 15].BaseStyle = "Column Header";
            hdtGridControl1[3, 15].VerticalAlignment = GridVerticalAlignment.Middle;
            hdtGridControl1[3, 16].CellType = "Header";
            hdtGridControl1[3, 16].HorizontalAlignment = GridHorizontalAlignment.Center;
            hdtGridControl1[3, 16].BaseStyle = "Column Header";
            hdtGridControl1[3, 16].VerticalAlignment = GridVerticalAlignment.Middle;

            // Freezing the header rows keeps them visible while scrolling. Setting RowCount to the
            // header count leaves no entry rows until a read or a load calls RefreshGrid.
            hdtGridControl1.Rows.FrozenCount = HeaderRows;
            hdtGridControl1.RowCount = HeaderRows;

            // RowCount is still 3 here, so this loop makes only the 3 x 16 header cells read-only.
            // Entry cells are made read-only in CreateCell instead.
            for (int col = 1; col <= hdtGridControl1.ColCount; col++)
            {
                for (int row = 1; row <= hdtGridControl1.RowCount; row++)
                {
                    hdtGridControl1[row, col].ReadOnly = true;
                }
            }

            // Kept for TraceEntryFormData and for the first line that SaveToText writes.
            this.featureName = featureName;
            // Show the node and core controls 
            hdtFeatureController1.NodesVisible = true;
            hdtFeatureController1.CoresVisible = true;
            // The designer turned on the all-node/all-core option and the write buttons; these
            // lines turn them off, which leaves node/core selection and reading.
            hdtFeatureController1.ShowAllNodeAllCoreOption = false;
            hdtFeatureController1.WriteAllVisible = false;
            hdtFeatureController1.WriteChgVisible = false;
            // Fill node/core setup 
            hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);

            // Fits every column to its content, including merged header cells. The fixed widths
            // set next then override the offset, time stamp, address and comments columns.
            FormUtilities.ResizeAllColumns(this.hdtGridControl1, GridResizeToFitOptions.ResizeCoveredCells);
            
            // Set the size for the offset column 
            hdtGridControl1.ColWidths[1] = 115;
            
            // Set the time stamp column size
            hdtGridControl1.ColWidths[2] = 115;

            // Set the address column size 
            hdtGridControl1.ColWidths[15] = 115;

            // Set the comments column size 
            hdtGridControl1.ColWidths[16] = 245;

            // Make Offset column frozen
            hdtGridControl1.Cols.FrozenCount = 1;

            // The same delegate instance is reused by RefreshGrid and by every menu handler that
            // refills the grid.
            gridBufDelegate = new HDTGridControl.HDTGridBufferDelegate(this.GetGridBuf);
            // Starts the address control on node 0, core 0. SelectedNodeCoreChanged keeps it in
            // step when the user changes the selection.
            bthbTraceAddressControl1.SetCore(0, 0);

            // Stored for later use. The controller gets its backing file only in
            // TraceEntryFrm_Load, so it is not ready until the form has loaded.
            m_controller = controller;

                // Sixteen colors, one for each 4-bit tag value 0 to F. CreateCell indexes this
                // array with the entry's tag.
                m_TraceColorArray = new System.Drawing.Color[16];

                // Restores the node and core saved under the viewer's property page keys.
                this.hdtFeatureController1.SetNodeCore(
                    PropertyPage.GetNode(FeatureNames.BTHBDataViewerForm, "Open with Node"),
                    PropertyPage.GetCore(FeatureNames.BTHBDataViewerForm, "Open with Core"));

            // The order follows the filter list items 0 to F. For example, index 10 (tag A) takes
            // the "Time Stamp Counter (63:00)" color. The four reserved slots all read the same
            // key.
            m_TraceColorArray[0] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Trace Start");
            m_TraceColorArray[1] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Conditional Branch Bitmap");
            m_TraceColorArray[2] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "JMP, CALL, RET, SYSCALL, or SYSRET");
            m_TraceColorArray[3] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Instruction Breakpoint, Exceptions");
            m_TraceColorArray[4] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "INTR, NMI, INT, INTO, BOUND, or INT3");
            m_TraceColorArray[5] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "IRET");
            m_TraceColorArray[6] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "System Management Interrupt");
            m_TraceColorArray[7] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "RSM");
            m_TraceColorArray[8] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Register Load");
            m_TraceColorArray[9] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "User Supplied Trace Message");
            m_TraceColorArray[10] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Time Stamp Counter (63:00)");
            m_TraceColorArray[11] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Data Breakpoints");
            m_TraceColorArray[12] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Reserved");
            m_TraceColorArray[13] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Reserved");
            m_TraceColorArray[14] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Reserved");
            m_TraceColorArray[15] = PropertyPage.GetColor(FeatureNames.BTHBDataViewerForm, "Reserved");

            // Because miShowTSC starts unchecked, calling its click handler checks it and shows
            // column 2. The register test below sets the column and the check mark again in both
            // branches, so the register decides the final state.
            if (PropertyPage.GetBool(FeatureNames.BTHBDataViewerForm, "Show TSC Column"))
            {
                this.miShowTSC_Click(this.miShowTSC, new EventArgs());    
            }

            // Reads the register with this ID on the selected node and core, and refreshes its
            // value with ReadTarget before the field is checked. Any value above zero for Enable
            // Time Stamp shows the time stamp column.
            Register reg = Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("300C0011010");
            reg.ReadTarget();
            if ( reg.GetRegisterField( "Enable Time Stamp" ).Value > 0 )
            {
                this.hdtGridControl1.HideCols[ 2 ] = false;
                this.miShowTSC.Checked = true;
            }
            else
            {
                this.hdtGridControl1.HideCols[ 2 ] = true;
                this.miShowTSC.Checked = false;
            }

            // Gray is the starting mode and matches the Gray Scale item checked in the designer.
            m_ColorSetting = COLOR_SETTING.GRAY;

            // Only the item's visibility is set here; the popup handler decides whether it is
            // enabled.
            this.miBitmap.Visible = true;

        }
        #endregion


        #region Close and Dispose functions
        /// <summary>
        /// Disposes the controller once and sets it to null, so a second Dispose call skips it. The
        /// backing file has already been closed and deleted by the Closing handler.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (m_controller != null)
                {
                    m_controller.Dispose();
                    m_controller = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
			}
			base.Dispose( disposing );
		}

		#endregion

        #region Variables
        /// <summary>
        /// Row count passed to SetBufferSize every time the grid is refilled.
        /// </summary>
        private int m_buffSize = 50;
        #endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TraceEntryFrm));
            Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo1 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
            this.hdtGridControl1 = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.cmPopUp = new System.Windows.Forms.ContextMenu();
            this.miLoad = new System.Windows.Forms.MenuItem();
            this.miSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.miBitmap = new System.Windows.Forms.MenuItem();
            this.miColor = new System.Windows.Forms.MenuItem();
            this.miColorOff = new System.Windows.Forms.MenuItem();
            this.miColorGray = new System.Windows.Forms.MenuItem();
            this.miColorFull = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.miShowTSC = new System.Windows.Forms.MenuItem();
            this.miOffset = new System.Windows.Forms.MenuItem();
            this.mifromBase = new System.Windows.Forms.MenuItem();
            this.miFromStart = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bthbTraceAddressControl1 = new LANLETRA.HDT.HDTLib.TraceAddressControls.BTHBTraceAddressControl();
            this.gbFilters = new System.Windows.Forms.GroupBox();
            this.gridSelectorFilter = new Syncfusion.Windows.Forms.Grid.GridControl();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.buApplyFilter = new System.Windows.Forms.Button();
            this.buRemoveFilter = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).BeginInit();
            this.panel1.SuspendLayout();
            this.gbFilters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSelectorFilter)).BeginInit();
            this.SuspendLayout();
            // 
            // hdtGridControl1
            // 
            this.hdtGridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.hdtGridControl1.AllowDrop = true;
            this.hdtGridControl1.ColCount = 16;
            this.hdtGridControl1.ContextMenu = this.cmPopUp;
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 14, 3, 14));
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(1, 1, 3, 1));
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(1, 2, 3, 2));
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(1, 16, 3, 16));
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 15, 3, 15));
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 7, 2, 13));
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 3, 3, 3));
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 4, 3, 4));
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 5, 3, 5));
            this.hdtGridControl1.CoveredRanges.Add(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(2, 6, 3, 6));
            this.hdtGridControl1.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("hdtGridControl1.Data")));
            this.hdtGridControl1.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatTrim;
            this.hdtGridControl1.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.hdtGridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hdtGridControl1.Font = new System.Drawing.Font("Courier New", 8F);
            this.hdtGridControl1.Location = new System.Drawing.Point(0, 0);
            this.hdtGridControl1.Name = "hdtGridControl1";
            this.hdtGridControl1.Properties.ColHeaders = false;
            this.hdtGridControl1.Properties.RowHeaders = false;
            this.hdtGridControl1.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.hdtGridControl1.Size = new System.Drawing.Size(912, 443);
            this.hdtGridControl1.TabIndex = 0;
            gridStyleInfo1.Font.Bold = false;
            gridStyleInfo1.Font.Facename = "Courier New";
            gridStyleInfo1.Font.Italic = false;
            gridStyleInfo1.Font.Size = 8F;
            gridStyleInfo1.Font.Strikeout = false;
            gridStyleInfo1.Font.Underline = false;
            gridStyleInfo1.Font.Unit = System.Drawing.GraphicsUnit.Point;
            this.hdtGridControl1.TableStyle = gridStyleInfo1;
            this.hdtGridControl1.TopRowChanged += new Syncfusion.Windows.Forms.Grid.GridRowColIndexChangedEventHandler(this.hdtGridControl1_TopRowChanged);
            // 
            // cmPopUp
            // 
            this.cmPopUp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miLoad,
            this.miSaveAs,
            this.menuItem5,
            this.miBitmap,
            this.miColor,
            this.menuItem2,
            this.miShowTSC,
            this.miOffset,
            this.menuItem3,
            this.menuItem6});
            this.cmPopUp.Popup += new System.EventHandler(this.cmPopUp_Popup);
            // 
            // miLoad
            // 
            this.miLoad.Index = 0;
            this.miLoad.Text = "Load";
            this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
            // 
            // miSaveAs
            // 
            this.miSaveAs.Enabled = false;
            this.miSaveAs.Index = 1;
            this.miSaveAs.Text = "Save As...";
            this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 2;
            this.menuItem5.Text = "-";
            // 
            // miBitmap
            // 
            this.miBitmap.Index = 3;
            this.miBitmap.Text = "View Bitmap...";
            this.miBitmap.Click += new System.EventHandler(this.miBitmap_Click);
            // 
            // miColor
            // 
            this.miColor.Index = 4;
            this.miColor.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miColorOff,
            this.miColorGray,
            this.miColorFull});
            this.miColor.MenuItems.Add("Custom Colors...", new System.EventHandler(this.miCustomColors_Click));
            this.miColor.Text = "Color Coding";
            // 
            // miColorOff
            // 
            this.miColorOff.Index = 0;
            this.miColorOff.Text = "Off";
            this.miColorOff.Click += new System.EventHandler(this.miColorOff_Click);
            // 
            // miColorGray
            // 
            this.miColorGray.Checked = true;
            this.miColorGray.Index = 1;
            this.miColorGray.Text = "Gray Scale";
            this.miColorGray.Click += new System.EventHandler(this.miColorGray_Click);
            // 
            // miColorFull
            // 
            this.miColorFull.Index = 2;
            this.miColorFull.Text = "Full Color";
            this.miColorFull.Click += new System.EventHandler(this.miColorFull_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 5;
            this.menuItem2.Text = "-";
            // 
            // miShowTSC
            // 
            this.miShowTSC.Index = 6;
            this.miShowTSC.Text = "Show TSC Column";
            this.miShowTSC.Click += new System.EventHandler(this.miShowTSC_Click);
            // 
            // miOffset
            // 
            this.miOffset.Enabled = false;
            this.miOffset.Index = 7;
            this.miOffset.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mifromBase,
            this.miFromStart});
            this.miOffset.Text = "Offset";
            // 
            // mifromBase
            // 
            this.mifromBase.Checked = true;
            this.mifromBase.Index = 0;
            this.mifromBase.Text = "from Trace Buffer Base";
            this.mifromBase.Click += new System.EventHandler(this.mifromBase_Click);
            // 
            // miFromStart
            // 
            this.miFromStart.Index = 1;
            this.miFromStart.Text = "from Requested Start Address";
            this.miFromStart.Click += new System.EventHandler(this.miFromStart_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 8;
            this.menuItem3.Text = "-";
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 9;
            this.menuItem6.Text = "Search Address...";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // hdtFeatureController1
            // 
            this.hdtFeatureController1.ButtonsEnabled = true;
            this.hdtFeatureController1.ButtonsVisible = true;
            this.hdtFeatureController1.CoresVisible = true;
            this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController1.Location = new System.Drawing.Point(0, 112);
            this.hdtFeatureController1.Name = "hdtFeatureController1";
            this.hdtFeatureController1.NodeCoreEnabled = true;
            this.hdtFeatureController1.NodesVisible = true;
            this.hdtFeatureController1.RefreshEnabled = true;
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
            this.hdtFeatureController1.Size = new System.Drawing.Size(912, 24);
            this.hdtFeatureController1.TabIndex = 1;
            this.hdtFeatureController1.WriteAllEnabled = true;
            this.hdtFeatureController1.WriteAllVisible = true;
            this.hdtFeatureController1.WriteChangeEnabled = true;
            this.hdtFeatureController1.WriteChgVisible = true;
            this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
            this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter1.Location = new System.Drawing.Point(0, 443);
            this.splitter1.Name = "splitter1";
            this.splitter1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.splitter1.Size = new System.Drawing.Size(912, 3);
            this.splitter1.TabIndex = 2;
            this.splitter1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.bthbTraceAddressControl1);
            this.panel1.Controls.Add(this.gbFilters);
            this.panel1.Controls.Add(this.hdtFeatureController1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 446);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(912, 136);
            this.panel1.TabIndex = 3;
            // 
            // bthbTraceAddressControl1
            // 
            this.bthbTraceAddressControl1.Location = new System.Drawing.Point(8, 8);
            this.bthbTraceAddressControl1.Name = "bthbTraceAddressControl1";
            this.bthbTraceAddressControl1.Size = new System.Drawing.Size(280, 72);
            this.bthbTraceAddressControl1.StartAddressType = LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.USER_DEFINED;
            this.bthbTraceAddressControl1.StopAddressType = LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.USER_DEFINED;
            this.bthbTraceAddressControl1.TabIndex = 6;
            // 
            // gbFilters
            // 
            this.gbFilters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.gbFilters.Controls.Add(this.gridSelectorFilter);
            this.gbFilters.Controls.Add(this.listBox1);
            this.gbFilters.Controls.Add(this.buApplyFilter);
            this.gbFilters.Controls.Add(this.buRemoveFilter);
            this.gbFilters.Location = new System.Drawing.Point(312, 0);
            this.gbFilters.Name = "gbFilters";
            this.gbFilters.Size = new System.Drawing.Size(360, 112);
            this.gbFilters.TabIndex = 5;
            this.gbFilters.TabStop = false;
            this.gbFilters.Text = "Filters";
            // 
            // gridSelectorFilter
            // 
            this.gridSelectorFilter.ColCount = 1;
            this.gridSelectorFilter.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gridSelectorFilter.Data")));
            this.gridSelectorFilter.Location = new System.Drawing.Point(248, 16);
            this.gridSelectorFilter.Name = "gridSelectorFilter";
            this.gridSelectorFilter.Properties.ColHeaders = false;
            this.gridSelectorFilter.Properties.RowHeaders = false;
            this.gridSelectorFilter.RowCount = 2;
            this.gridSelectorFilter.Size = new System.Drawing.Size(80, 40);
            this.gridSelectorFilter.TabIndex = 5;
            this.gridSelectorFilter.Text = "gridControl2";
            // 
            // listBox1
            // 
            this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.listBox1.Items.AddRange(new object[] {
            "0 Trace Start",
            "1 Conditional Branch Bitmap",
            "2 JMP, CALL, RET, SYSCALL, or SYSRET",
            "3 Instruction Breakpoint, Exceptions",
            "4 INTR, NMI, INT, INTO, BOUND, or INT3",
            "5 IRET",
            "6 System Management Interrupt",
            "7 RSM",
            "8 Register Load",
            "9 User Supplied Trace Message",
            "A Time Stamp Counter (63:00)",
            "B Data Breakpoints",
            "C Reserved",
            "D Reserved",
            "E Reserved",
            "F Reserved",
            "Trace Suspend Only",
            "No Interrupt/SMI sequence"});
            this.listBox1.Location = new System.Drawing.Point(8, 16);
            this.listBox1.Name = "listBox1";
            this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBox1.Size = new System.Drawing.Size(232, 82);
            this.listBox1.TabIndex = 2;
            // 
            // buApplyFilter
            // 
            this.buApplyFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buApplyFilter.Location = new System.Drawing.Point(248, 60);
            this.buApplyFilter.Name = "buApplyFilter";
            this.buApplyFilter.TabIndex = 3;
            this.buApplyFilter.Text = "Apply Filter";
            this.buApplyFilter.Click += new System.EventHandler(this.buApplyFilter_Click);
            // 
            // buRemoveFilter
            // 
            this.buRemoveFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buRemoveFilter.Enabled = false;
            this.buRemoveFilter.Location = new System.Drawing.Point(248, 85);
            this.buRemoveFilter.Name = "buRemoveFilter";
            this.buRemoveFilter.Size = new System.Drawing.Size(88, 23);
            this.buRemoveFilter.TabIndex = 4;
            this.buRemoveFilter.Text = "Remove Filter";
            this.buRemoveFilter.Click += new System.EventHandler(this.buRemoveFilter_Click);
            // 
            // TraceEntryFrm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(912, 582);
            this.ContextMenu = this.cmPopUp;
            this.Controls.Add(this.hdtGridControl1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel1);
            this.Name = "TraceEntryFrm";
            this.Text = "TraceEntryFrm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.TraceEntryFrm_Closing);
            this.Load += new System.EventHandler(this.TraceEntryFrm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.gbFilters.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridSelectorFilter)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Builds the centered, read-only style used for every cell of an entry row. In FULL mode
        /// the back color is the tag's slot in m_TraceColorArray, so tag 5 uses the IRET color;
        /// this requires the tag's value to be 0 to 15. GRAY mode sets light gray only for entries
        /// marked BGDark, and OFF leaves the back color unset.
        /// </summary>
        private GridStyleInfo CreateCell(BTHBEntry entry)
        {
            GridStyleInfo gridInfo = new GridStyleInfo();
            gridInfo.HorizontalAlignment = GridHorizontalAlignment.Center;
            gridInfo.VerticalAlignment = GridVerticalAlignment.Middle;

            if (m_ColorSetting == COLOR_SETTING.FULL)
            {
                gridInfo.BackColor = this.m_TraceColorArray[(int)entry.Tag];
            }
            else if (m_ColorSetting == COLOR_SETTING.GRAY)
            {
                if (entry.BGDark)
                {
                    gridInfo.BackColor = Color.LightGray;
                }
            }
            gridInfo.ReadOnly = true;
            return gridInfo;
        }

        /// <summary>
        /// Called by the grid through gridBufDelegate to fill a block of visible rows. Grid rows
        /// are converted to entry indexes by subtracting HeaderRows. For example, TopRow 4 and
        /// BottomRow 54 give entries 1 to 50 in buffer rows 0 to 49. The loop stops early once it
        /// reaches the controller's EntryCount, so a short or filtered list leaves the rest of the
        /// block unfilled. Buffer column x is grid column x + 1.
        /// </summary>
        public void GetGridBuf(GridDataBuffer gridData)
        {
            int startEntry = gridData.TopRow - HeaderRows;
            int endEntry = gridData.BottomRow - HeaderRows;
            // Writes the requested entry range to the console on each fetch.
            Console.WriteLine("Getting rows:" + startEntry + ":" + endEntry);

            for (int i = 0; i < endEntry - startEntry && (i + startEntry) < m_controller.EntryCount; i++)
            {
                BTHBEntry entry = m_controller.GetEntry(startEntry + i);
                int curRow = gridData.TopRow + i;
                // An EntryHigh entry is styled with the preceding entry, so both rows of a
                // two-part record get the same shading and color.
                if (entry.EntryHigh)
                {
                    BTHBEntry entry2 = m_controller.GetEntry(startEntry + i - 1);
                    for (int x = 0; x < gridData.Buffer.GetLength(1); x++)
                    {
                        gridData.Buffer[i, x] = CreateCell(entry2);
                    }
                    // Merges the offset, time stamp, tag and comment columns (grid columns 1, 2, 3
                    // and 16) of this grid row with the row below it. The ranges are added on
                    // every fetch of these rows.
                    hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(curRow, 1, curRow + 1, 1));
                    hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(curRow, 2, curRow + 1, 2));
                    hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(curRow, 3, curRow + 1, 3));
                    hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(curRow, 16, curRow + 1, 16));
                    
                    // For IRET and RSM, grid columns 4 to 13 of the following row become one cell.
                    // For INTERRUPT and SYS_INTERRUPT, columns 4 to 6 and 7 to 13 are merged
                    // separately.
                    if (entry2.Tag == BTHB_ENTRY_TAG.IRET || entry2.Tag == BTHB_ENTRY_TAG.RSM)
                    {
                        hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(curRow + 1, 4, curRow + 1, 13));
                    }
                    else if (entry2.Tag == BTHB_ENTRY_TAG.INTERRUPT || entry2.Tag == BTHB_ENTRY_TAG.SYS_INTERRUPT)
                    {
                        // After these merges, the vector is written to buffer column 6 (grid
                        // column 7, under Interrupt Vector) as three hex digits; for example, 0x0E
                        // becomes "00E".
                        hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(curRow + 1, 4, curRow + 1, 6));
                        hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(curRow + 1, 7, curRow + 1, 13));
                        gridData.Buffer[i, 6].Text = entry.InterruptVector.ToString("X3");
                    }
                    
                    // Buffer columns 14 and 13 are grid columns 15 and 14: the logical address is
                    // shown as 16 hex digits and the selector as 4.
                    gridData.Buffer[i, 14].Text = entry.LogicalAddress.ToString("X16");
                    gridData.Buffer[i, 13].Text = entry.Selector.ToString("X4");
                }
                else
                {
                    // Single-row entries are styled from their own tag and BGDark flag.
                    for (int x = 0; x < gridData.Buffer.GetLength(1); x++)
                    {
                        gridData.Buffer[i, x] = CreateCell(entry);
                    }

                    // A TSC entry merges grid columns 4 to 14 of the following row. A tag above
                    // 0xB, one of the reserved values C to F, merges columns 4 to 15.
                    if (entry.Tag == BTHB_ENTRY_TAG.TSC)
                    {
                        // Merging cells, starting from PG
                        hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(curRow + 1, 4, curRow + 1, 14));
                    }
                    else if ((int)entry.Tag > 0xB)
                    {
                        // Merging cells, starting from PG
                        hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(curRow + 1, 4, curRow + 1, 15));
                    }
                    
                    // The Offset submenu chooses the reference point; both choices are shown as 16
                    // hex digits. miOffset stays disabled until a read succeeds.
                    if (miFromStart.Checked)
                    {
                        gridData.Buffer[i, 0].Text = m_controller.BTHBEntries.OffsetFromStart(entry.Address).ToString("X16");
                    }
                    else
                    {
                        gridData.Buffer[i, 0].Text = m_controller.BTHBEntries.OffsetFromBase(entry.Address).ToString("X16");
                    }
                    // The tag is cast to byte and shown as one hex digit; for example, tag 10
                    // shows "A".
                    gridData.Buffer[i, 1].Text = entry.Timestamp.ToString("X16"); ;
                    gridData.Buffer[i, 2].Text = ((byte)entry.Tag).ToString("X1");
                    gridData.Buffer[i, 15].Text = entry.Comment;
                    // The field columns are filled only for tags 0 to 0xB. Reserved tags show only
                    // offset, time stamp, tag and comment, plus the Not Used value if the tag is
                    // REG_LOAD.
                    if ((int)entry.Tag <= 0xB)
                    {
                        gridData.Buffer[i, 14].Text = entry.LogicalAddress.ToString("X16");
                        // Bitmap and TSC entries leave the selector cell blank but still show the
                        // logical address.
                        if (entry.Tag != BTHB_ENTRY_TAG.BIT_MAP && entry.Tag != BTHB_ENTRY_TAG.TSC)
                        {
                            gridData.Buffer[i, 13].Text = (entry.Selector).ToString("X4");
                        }
                        // Each mode bit from REX down to PE (buffer columns 11 to 4, grid columns
                        // 12 to 5) shows its value. The cell turns yellow when the matching Flag
                        // property is true, overriding the row shading.
                        gridData.Buffer[i, 11].Text = entry.REX.ToString();
                        if (entry.FlagREX)
                        {
                            gridData.Buffer[i, 11].BackColor = Color.Yellow;
                        }
                        gridData.Buffer[i, 10].Text = (entry.LMA).ToString();
                        if (entry.FlagLMA)
                        {
                            gridData.Buffer[i, 10].BackColor = Color.Yellow;
                        }
                        gridData.Buffer[i, 9].Text = (entry.L).ToString();
                        if (entry.FlagL)
                        {
                            gridData.Buffer[i, 9].BackColor = Color.Yellow;
                        }
                        gridData.Buffer[i, 8].Text = (entry.SU).ToString();
                        if (entry.FlagSU)
                        {
                            gridData.Buffer[i, 8].BackColor = Color.Yellow;
                        }
                        gridData.Buffer[i, 7].Text = (entry.SM).ToString();
                        if (entry.FlagSM)
                        {
                            gridData.Buffer[i, 7].BackColor = Color.Yellow;
                        }
                        gridData.Buffer[i, 6].Text = (entry.VM).ToString();
                        if (entry.FlagVM)
                        {
                            gridData.Buffer[i, 6].BackColor = Color.Yellow;
                        }
                        gridData.Buffer[i, 5].Text = (entry.D).ToString();
                        if (entry.FlagD)
                        {
                            gridData.Buffer[i, 5].BackColor = Color.Yellow;
                        }
                        gridData.Buffer[i, 4].Text = (entry.PE).ToString();
                        if (entry.FlagPE)
                        {
                            gridData.Buffer[i, 4].BackColor = Color.Yellow;
                        }
                        // PG is skipped for TSC entries, matching the merge that starts at the PG
                        // column for that tag.
                        if (entry.Tag != BTHB_ENTRY_TAG.TSC)
                        {
                            gridData.Buffer[i, 3].Text = (entry.PG).ToString();
                            if (entry.FlagPG)
                            {
                                gridData.Buffer[i, 3].BackColor = Color.Yellow;
                            }
                        }
                    }
                    // Only register-load entries show the Not Used field, in hex without padding,
                    // in buffer column 12 (grid column 13).
                    if (entry.Tag == BTHB_ENTRY_TAG.REG_LOAD)
                    {
                        gridData.Buffer[i, 12].Text = entry.NotUsed.ToString("X");
                    }
                }
            }
        }

        /// <summary>
        /// Handles Read. SetupTraceAddresses validates the address control and may fill errorMsg.
        /// The read uses the control's core and addresses. Any failure, whether in setup or because
        /// the read finds no entries, ends in one message box.
        /// </summary>
        private void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
        {
            
            // Stays false unless the read returns true, which makes the error box below the only
            // failure path.
            bool readSuccess = false;
            string errorMsg = "";
            
            BTHBTraceAddressControl traceAddressControl = this.bthbTraceAddressControl1;

            BTHBEntries bthbEntries = m_controller.BTHBEntries;

            // When setup fails, errorMsg holds whatever text SetupTraceAddresses put there,
            // possibly still the empty string.
            if (traceAddressControl.SetupTraceAddresses(ref errorMsg))
            {
                
                
                if (bthbEntries.ReadTraceEntries(traceAddressControl.Core, traceAddressControl.StartAddress,
                                traceAddressControl.StopAddress, traceAddressControl.StopAddressType, traceAddressControl.BaseAddress2, traceAddressControl.PointerAddress, traceAddressControl.LimitAddress))
                {
                    // A new read always starts unfiltered, so the Remove Filter button is
                    // disabled. The Offset menu becomes usable now that entries with addresses
                    // exist.
                    m_controller.RemoveFilter();
                    RefreshGrid();
                    this.buRemoveFilter.Enabled = false;
                    this.miOffset.Enabled = true;

                    readSuccess = true;

                    // Update Trace Address Controls
                    if (traceAddressControl.StartAddress != bthbEntries.StartAddress)
                    {
                        // The control now shows the start address the read actually used, and its
                        // type becomes USER_DEFINED so later reads use that value.
                        traceAddressControl.StartAddress = bthbEntries.StartAddress;
                        traceAddressControl.StartAddressType = TRACE_ADDRESS_TYPE.USER_DEFINED;
                    }

                    // With a stop type relative to the trace buffer, StopAddress is set to the
                    // number of entries read rather than an address. Any other stop type gets the
                    // actual stop address and becomes USER_DEFINED.
                    if (traceAddressControl.StopAddressType == TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS ||
                        traceAddressControl.StopAddressType == TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
                    {
                        traceAddressControl.StopAddress = bthbEntries.EntryCount;
                    }
                    else if (traceAddressControl.StopAddress != bthbEntries.StopAddress)
                    {
                        traceAddressControl.StopAddress = bthbEntries.StopAddress;
                        traceAddressControl.StopAddressType = TRACE_ADDRESS_TYPE.USER_DEFINED;
                    }
                }
                else
                {
                    // Reached only when setup succeeded but ReadTraceEntries returned false.
                    errorMsg = "No trace entries found. Set up the BTHB buffer using BTHB Control register and try again.";
                }

            }
            
            // Both failure paths end here. A failed setup may show an empty message.
            if (!readSuccess)
            {
                MessageBox.Show(errorMsg, "Error", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Builds a filter from the list box and the selector grid and hands it to the controller.
        /// List items 0 to Count-3 map by index to tag values, so selecting "5 IRET" adds
        /// (BTHB_ENTRY_TAG)5.
        /// </summary>
        private void buApplyFilter_Click(object sender, EventArgs e)
        {
            // The second-to-last list item is not a tag; its selection is passed as negate.
            bool negate = listBox1.GetSelected(listBox1.Items.Count - 2);

            System.Collections.ArrayList tagList = new System.Collections.ArrayList();
            bool filterSelector = false;
            int selector = 0;
            bool useMask = false;
            // The last list item is not a tag either; its selection is passed as useMask.
            if (listBox1.GetSelected(listBox1.Items.Count - 1))
            {
                useMask = true;
            }
            // Stops two short of Count so that the two option items are never added as tags.
            for (int i = 0; i < listBox1.Items.Count - 2; i++)
            {
                if (listBox1.GetSelected(i))
                {
                    tagList.Add((BTHB_ENTRY_TAG)i);
                }
            }

            // Spaces are removed and the rest is parsed as hex; for example, "00 1B" becomes
            // "001B", which is 27.
            if (gridSelectorFilter[2, 1].Text.Length > 0)
            {
                string toplus = gridSelectorFilter[2, 1].Text.Replace(" ", "");
                try
                {
                    selector = Convert.ToInt32(toplus, 16);
                    filterSelector = true;
                }
                catch
                {
                    // On any parse failure the cell is cleared and filterSelector stays false, so
                    // no selector filter is applied.
                    gridSelectorFilter[2, 1].Text = "";
                }
            }

            // The filter is applied even when no tag is selected and no selector was parsed; the
            // controller decides what that yields.
            m_controller.FilterEntries(tagList, negate, filterSelector, selector, useMask);
            RefreshGrid();

            // Enabled only after a filter is applied; reading, loading or removing the filter
            // disables it again.
            this.buRemoveFilter.Enabled = true;
        }

        /// <summary>
        /// Restores the controller's full entry list and rebuilds the grid rows to match.
        /// </summary>
        private void buRemoveFilter_Click(object sender, EventArgs e)
        {
            m_controller.RemoveFilter();
            RefreshGrid();
            this.buRemoveFilter.Enabled = false;

        }


        /// <summary>
        /// Sizes the grid to the header rows plus one row per entry in the controller's current,
        /// possibly filtered, list; for example, 120 entries give RowCount 123. SetBufferSize then
        /// makes the grid fetch its visible rows again through GetGridBuf.
        /// </summary>
        private void RefreshGrid()
        {
            hdtGridControl1.RowCount = 3;
            // Temporarily set to 3, so list of colors, such as grey, will initialize the list.
            hdtGridControl1.RowCount = 3 + m_controller.EntryCount;
            // HeaderRows tells the grid how many top rows are not part of the fetched data.
            hdtGridControl1.SetBufferSize(m_buffSize, gridBufDelegate, HeaderRows);
            this.hdtGridControl1.Refresh();
        }


        /// <summary>
        /// The three color items act as one choice: the clicked item is checked and the other two
        /// are cleared. The grid is refilled so that CreateCell applies the new mode to every
        /// visible row.
        /// </summary>
        private void miColorOff_Click(object sender, EventArgs e)
        {
            miColorOff.Checked = true;
            miColorGray.Checked = false;
            miColorFull.Checked = false;
            m_ColorSetting = COLOR_SETTING.OFF;
            hdtGridControl1.SetBufferSize(m_buffSize, gridBufDelegate, HeaderRows);
            this.hdtGridControl1.Refresh();
        }

        private void miColorGray_Click(object sender, EventArgs e)
        {
            miColorOff.Checked = false;
            miColorGray.Checked = true;
            miColorFull.Checked = false;
            m_ColorSetting = COLOR_SETTING.GRAY;
            hdtGridControl1.SetBufferSize(m_buffSize, gridBufDelegate, HeaderRows);
            this.hdtGridControl1.Refresh();

        }

        /// <summary>
        /// Full color also reloads the sixteen colors before refilling. These keys are read under
        /// the feature name string "BTHB Data Viewer".
        /// </summary>
        private void miColorFull_Click(object sender, EventArgs e)
        {
            this.miColorOff.Checked = false;
            this.miColorGray.Checked = false;
            this.miColorFull.Checked = true;
            this.m_ColorSetting = COLOR_SETTING.FULL;

            // Get the color settings again so user changes to the color coding are picked up.
            m_TraceColorArray[0] = PropertyPage.GetColor("BTHB Data Viewer", "Trace Start");
            m_TraceColorArray[1] = PropertyPage.GetColor("BTHB Data Viewer", "Conditional Branch Bitmap");
            m_TraceColorArray[2] = PropertyPage.GetColor("BTHB Data Viewer", "JMP, CALL, RET, SYSCALL, or SYSRET");
            m_TraceColorArray[3] = PropertyPage.GetColor("BTHB Data Viewer", "Instruction Breakpoint, Exceptions");
            m_TraceColorArray[4] = PropertyPage.GetColor("BTHB Data Viewer", "INTR, NMI, INT, INTO, BOUND, or INT3");
            m_TraceColorArray[5] = PropertyPage.GetColor("BTHB Data Viewer", "IRET");
            m_TraceColorArray[6] = PropertyPage.GetColor("BTHB Data Viewer", "System Management Interrupt");
            m_TraceColorArray[7] = PropertyPage.GetColor("BTHB Data Viewer", "RSM");
            m_TraceColorArray[8] = PropertyPage.GetColor("BTHB Data Viewer", "Register Load");
            m_TraceColorArray[9] = PropertyPage.GetColor("BTHB Data Viewer", "User Supplied Trace Message");
            m_TraceColorArray[10] = PropertyPage.GetColor("BTHB Data Viewer", "Time Stamp Counter (63:00)");
            m_TraceColorArray[11] = PropertyPage.GetColor("BTHB Data Viewer", "Data Breakpoints");
            m_TraceColorArray[12] = PropertyPage.GetColor("BTHB Data Viewer", "Reserved");
            m_TraceColorArray[13] = PropertyPage.GetColor("BTHB Data Viewer", "Reserved");
            m_TraceColorArray[14] = PropertyPage.GetColor("BTHB Data Viewer", "Reserved");
            m_TraceColorArray[15] = PropertyPage.GetColor("BTHB Data Viewer", "Reserved");

            hdtGridControl1.SetBufferSize(m_buffSize, gridBufDelegate, HeaderRows);
            this.hdtGridControl1.Refresh();
        }

        /// <summary>
        /// Copies the grid's current selection through the grid's CutPaste support.
        /// </summary>
        private void miCopy_Click(object sender, EventArgs e)
        {
            this.hdtGridControl1.CutPaste.Copy();
        }

        /// <summary>
        /// ColorSettings receives the color array by reference, so edits made in the dialog land in
        /// m_TraceColorArray. The rows are repainted only on OK. Choosing Full Color later reloads
        /// the array from the property page.
        /// </summary>
        private void miCustomColors_Click(object sender, EventArgs e)
        {
            ColorSettings colorSettings = new ColorSettings();
            colorSettings.Init(ref this.m_TraceColorArray);
            if (colorSettings.ShowDialog() == DialogResult.OK)
            {
                // Just to be safe, the user may have changed the color settings without specifically clicking the
                // "Full" option from the context menu. 

                hdtGridControl1.SetBufferSize(m_buffSize, gridBufDelegate, HeaderRows);
                this.hdtGridControl1.Refresh();
            }

        }


        /// <summary>
        /// Plain Save is never offered; only Save As is.
        /// </summary>
        public bool SaveEnabled()
        {
            return false;
        }

        /// <summary>
        /// Offers two formats. The first copies the controller's backing file after SaveFile has
        /// written it; the second writes a readable text dump through SaveToText. Any exception
        /// from either path is shown as a Save Error message.
        /// </summary>
        public void SaveFormAs()
        {
            SaveFileDialog sf = new SaveFileDialog();
            sf.Filter = "BTHB Data Viewer file (*.bthbte)|*.bthbte|Text File (*.txt)|*.txt";
            if (sf.ShowDialog() == DialogResult.OK )
            {
                try
                {
                    // FilterIndex is 1-based and follows the order of the Filter string: 1 is
                    // .bthbte and 2 is .txt.
                    if (sf.FilterIndex == 2)
                    {
                        FileStream fs = new FileStream(sf.FileName, FileMode.Create, FileAccess.Write);
                        StreamWriter sw = new StreamWriter(fs);
                        this.SaveToText(sw);
                        sw.Close();
                    }
                    else if (sf.FilterIndex == 1)
                    {
                        // SaveFile must run before the copy so the backing file is current.
                        m_controller.SaveFile();
                        System.IO.File.Copy(m_controller.BTHBEntries.FileName, sf.FileName, true);
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, "Save Error");
                }
            }            
        }

        /// <summary>
        /// Writes a short heading (feature name, then the selected node and core) and leaves the
        /// entry rows to the controller. The current offset choice is passed so the text matches
        /// the grid.
        /// </summary>
        public void SaveToText(StreamWriter streamWriter)
        {
            // Intro 
            streamWriter.WriteLine();
            streamWriter.WriteLine(this.featureName);
            streamWriter.WriteLine();
            streamWriter.WriteLine("Node: " + hdtFeatureController1.GetSelectedNode() + ", Core: " + hdtFeatureController1.GetSelectedCore());
            streamWriter.WriteLine();

            // miFromStart.Checked picks offsets from the requested start address rather than from
            // the buffer base.
            m_controller.SaveToText(streamWriter, this.miFromStart.Checked);
        }

        /// <summary>
        /// Save As is possible only when the controller holds at least one entry.
        /// </summary>
        public bool SaveAsEnabled()
        {
            return (m_controller.BTHBEntries.Count > 0);
        }

        /// <summary>
        /// Does nothing, which matches SaveEnabled returning false.
        /// </summary>
        public void SaveForm()
        {
        }

        /// <summary>
        /// Loads a .bthbte file in one of two formats. If UseExisting accepts the stream as an
        /// entry file, that file replaces the temporary backing file. Otherwise the file is
        /// deserialized as TraceEntryFormData, the entries are rebuilt from its memory images, and
        /// the chosen file is overwritten in the entry format. Both paths drop any filter and
        /// refill the grid. m_filename must already be set by the Load handler.
        /// </summary>
        public void LoadFormData()
        {
            OpenFileDialog od = new OpenFileDialog();
            od.Filter = "BTHB Data Viewer file (*.bthbte)|*.bthbte";


            if (od.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.Cursor = Cursors.WaitCursor;

                try
                {
                    // The file is opened for read and write; only IOException is caught around
                    // this block.
                    FileStream fs = new FileStream(od.FileName, FileMode.Open, FileAccess.ReadWrite);
                    // This would mean this is an existing file.
                    if (m_controller.BTHBEntries.UseExisting(fs))
                    {
                        // The temporary file now holds the loaded data, so a later Save As copies
                        // it instead of stale content.
                        System.IO.File.Copy(od.FileName, m_filename, true); // Save As copies this file
                        m_controller.RemoveFilter();
                        RefreshGrid();
                    }
                    else
                    {
                        // FormDataBinder controls how type names in the stream are resolved during
                        // deserialization.
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        formatter.Binder = new FormDataBinder();
                        object data = null;
                        try
                        {
                            // A stream that fails to deserialize is logged and treated as null,
                            // which leads to the "Invalid File type." message.
                            data = formatter.Deserialize(fs);
                            fs.Close();
                        }
                        catch (Exception exc)
                        {
                            Logger.log.Error(exc);
                            data = null;
                        }
                        // Only a TraceEntryFormData is accepted; any other serialized object
                        // counts as an invalid file.
                        if (data != null && data is TraceEntryFormData)
                        {
                            TraceEntryFormData tData = data as TraceEntryFormData;
                            LANLETRA.HDT.Functions.Memory.MemDisasmObj memObjHigh = (tData.ControllerData as TraceEntryControllerData).m_memObjHigh;

                            // The high memory image is always used. The low image is optional, and
                            // a second range of bytes is read only when it is present.
                            if ((tData.ControllerData as TraceEntryControllerData).m_memObjLow != null)
                            {
                                LANLETRA.HDT.Functions.Memory.MemDisasmObj memObjLow = (tData.ControllerData as TraceEntryControllerData).m_memObjLow;

                                m_controller.BTHBEntries.ReadTraceEntries(memObjHigh.StartLinearAddress, memObjHigh.GetMemBytes(),
                                    memObjLow.StartLinearAddress, memObjLow.GetMemBytes());

                            }
                            else
                            {
                                m_controller.BTHBEntries.ReadTraceEntries(memObjHigh.StartLinearAddress, memObjHigh.GetMemBytes());
                            }

                            // After the rebuild, the grid shows the full unfiltered list.
                            m_controller.RemoveFilter();
                            RefreshGrid();
                            // The controller writes its backing file, and that file is copied over
                            // the one just opened, converting it to the entry format for later
                            // loads.
                            m_controller.SaveFile();
                            System.IO.File.Copy(m_controller.BTHBEntries.FileName, od.FileName, true);
                        }
                        else
                        {
                            // Reached when deserialization fails or yields a different type.
                            MessageBox.Show("Invalid File type.", "Load error");
                        }
                        fs.Close();

                    }
                }
                catch (System.IO.IOException exc)
                {
                    MessageBox.Show(exc.Message, "Load Error");
                }

                // Restored after a successful load or an IOException; an exception of any other
                // type leaves this method before this line.
                this.Cursor = Cursors.Default;
            }

        }

        /// <summary>
        /// The getter builds a fresh snapshot holding only the feature and form names. The setter
        /// accepts a value but applies nothing from it.
        /// </summary>
        public FormDataObject FormData
        {
            get
            {
                TraceEntryFormData formData = new TraceEntryFormData(this);
                return formData;
            }
            set
            {
                if (value != null)
                {
                }
            }
        }

        /// <summary>
		///  Returns a document block for printing.
		/// </summary>
		/// <returns>Document block containing the text for printing.</returns>
		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
            // Prints the grid under the title "BTHB Trace Entry" followed by the feature
            // controller's description.
            return FormUtilities.GetPrintDocument(this.hdtGridControl1, "BTHB Trace Entry" + HDTFeatureController.Description);    
		}

        // while printing, suppress the 0th column used for row header labels
        private void hdtGridControl1_QueryColWidth(object sender, GridRowColSizeEventArgs e)
        {
            // Only while printing, column 0 is given width zero and the event is marked handled so
            // the grid keeps that size.
            if (this.hdtGridControl1.PrintingMode)
            {
                if (e.Index == 0) // leftmost col
                {
                    e.Size = 0;
                    e.Handled = true;
                }
            }
        }

        // while printing, suppress the row headers
        private void hdtGridControl1_QueryRowHeight(object sender, GridRowColSizeEventArgs e)
        {
            // Same rule for rows: only while printing, row 0 gets height zero.
            if (this.hdtGridControl1.PrintingMode)
            {
                if (e.Index == 0) // topmost row
                {
                    e.Size = 0;
                    e.Handled = true;
                }
            }
        }

        private void miSaveAs_Click(object sender, EventArgs e)
        {
            this.SaveFormAs();
        }

        /// <summary>
        /// Runs each time the menu opens, so these items follow the current entry count rather than
        /// the state at construction.
        /// </summary>
        private void cmPopUp_Popup(object sender, EventArgs e)
        {
            this.miSaveAs.Enabled = m_controller.BTHBEntries.Count > 0;
            this.miBitmap.Enabled = m_controller.BTHBEntries.Count > 0;
        }

        private void miLoad_Click(object sender, EventArgs e)
        {
            LoadFormData();
        }

        /// <summary>
        /// Keeps the address control pointed at the node and core chosen in the feature controller,
        /// so the next Read targets them.
        /// </summary>
        private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
        {
            this.bthbTraceAddressControl1.SetCore(e.currentNode, e.currentCore);
        }

        /// <summary>
        /// Flips the check mark and the visibility of grid column 2 together, so the two always
        /// agree.
        /// </summary>
        private void miShowTSC_Click(object sender, EventArgs e)
        {
            if (!this.miShowTSC.Checked)
            {
                this.miShowTSC.Checked = true;
                this.hdtGridControl1.HideCols[2] = false;
            }
            else
            {
                this.miShowTSC.Checked = false;
                this.hdtGridControl1.HideCols[2] = true;
            }
        }

        /// <summary>
        /// Switches offsets back to the buffer base; the grid is refilled so GetGridBuf recomputes
        /// column 1.
        /// </summary>
        private void mifromBase_Click(object sender, EventArgs e)
        {
            this.mifromBase.Checked = true;
            this.miFromStart.Checked = false;
            hdtGridControl1.SetBufferSize(m_buffSize, gridBufDelegate, HeaderRows);
            this.hdtGridControl1.Refresh();
        }

        /// <summary>
        /// Switches offsets to the requested start address and refills the grid for the same
        /// reason.
        /// </summary>
        private void miFromStart_Click(object sender, EventArgs e)
        {
            this.mifromBase.Checked = false;
            this.miFromStart.Checked = true;
            hdtGridControl1.SetBufferSize(m_buffSize, gridBufDelegate, HeaderRows);
            this.hdtGridControl1.Refresh();
        }

        /// <summary>
        /// Hands this form to BTHBAddressSearch.FindAddress.
        /// </summary>
        private void menuItem6_Click(object sender, EventArgs e)
        {
            BTHBAddressSearch.FindAddress(this);
        }

        /// <summary>
        /// Searches forward from the current row for an entry with the given logical address, then
        /// moves to it, scrolls it into view and selects its whole row.
        /// </summary>
        public void FindLogicalAddress(ulong address)
        {
            // Converts the current grid row to the index the controller search expects; for
            // example, grid row 10 becomes 6.
            int curRow = hdtGridControl1.CurrentCell.RowIndex - HeaderRows - 1;
            int nextRow = this.m_controller.FindLogicalAddress(curRow, address);
            // Only a result greater than the starting index counts as found. Any other value shows
            // "Address Not Found!".
            if (nextRow > curRow)
            {
                // Converts the index back to a grid row by the reverse offset; for example, 6
                // becomes row 10.
                nextRow = nextRow + TraceEntryFrm.HeaderRows + 1;
                hdtGridControl1.CurrentCell.MoveTo(nextRow, hdtGridControl1.CurrentCell.ColIndex);
                hdtGridControl1.ScrollCellInView(nextRow, 1);
                hdtGridControl1.Selections.Clear();
                hdtGridControl1.Selections.Add(GridRangeInfo.Row(nextRow));

            }
            else
            {
                MessageBox.Show("Address Not Found!", "Find Results", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Mnemonic keys are tried first. A match consumes the character; otherwise normal dialog
        /// handling runs.
        /// </summary>
        protected override bool ProcessDialogChar(char charCode)
        {
            // If we're the top-level form or control, we need to do the mnemonic handling
            if (ProcessMnemonic(charCode))
            {
                return true;
            }
            return base.ProcessDialogChar(charCode);
        }

        /// <summary>
        /// Runs only when entry rows exist below the headers.
        /// </summary>
        private void hdtGridControl1_TopRowChanged(object sender, GridRowColIndexChangedEventArgs e)
        {
            // Need to refresh if the top row scrolls off, so that the entire big cell is refreshed.
            if (hdtGridControl1.RowCount > HeaderRows)
            {
                // Looks up any merged range that contains column 1 of the new top row.
                GridRangeInfo range = this.hdtGridControl1.CoveredRanges.FindRange(
                    hdtGridControl1.TopRowIndex, 1);

                // A full refresh happens only when a merge begins exactly on the top row, such as
                // the first row of a two-row entry. Other scrolls skip it.
                if (range != GridRangeInfo.Empty && range.Top == hdtGridControl1.TopRowIndex)
                {
                    this.hdtGridControl1.Refresh();
                }
            }
        }

        /// <summary>
        /// Opens a bitmap view of the current cell's text.
        /// </summary>
        private void miBitmap_Click(object sender, EventArgs e)
        {
            string str = this.hdtGridControl1[this.hdtGridControl1.CurrentCell.RowIndex,
                this.hdtGridControl1.CurrentCell.ColIndex].Text;
            
            string diffStr = "";
            // see if we clicked on a diff value.
            if (this.hdtGridControl1[this.hdtGridControl1.CurrentCell.RowIndex, 
                this.hdtGridControl1.CurrentCell.ColIndex].Tag != null)
            {
                // If the cell's Tag holds a string, a diff bitmap is shown with both the text and
                // that string, and the plain view is skipped.
                diffStr = (this.hdtGridControl1[this.hdtGridControl1.CurrentCell.RowIndex,
                this.hdtGridControl1.CurrentCell.ColIndex].Tag as string);
                HDTLib.HDTDiffBitmapForm.ShowDiffBitmap(ref str, diffStr);
                return;
            }
            
            // Cells without a Tag get the plain bitmap view; the text is passed by reference.
            HDTLib.HDTBitmapForm.ShowBitmap(ref str);
        }

        /// <summary>
        /// Creates the backing file name and prepares the controller with it. This must run before
        /// any read, load or save, because those all go through the controller's file or
        /// m_filename.
        /// </summary>
        private void TraceEntryFrm_Load(object sender, EventArgs e)
        {
            // Joins the startup folder's Temp subfolder, a new GUID, the form's Name and
            // ".bthbte", so each form instance gets its own file.
            this.m_filename = Application.StartupPath + @"\Temp\" + Guid.NewGuid().ToString() + this.Name + ".bthbte";
            m_controller.SetupController(m_filename, true); 
        }

        /// <summary>
        /// Null until the Load handler runs. LoadFormData copies into this file, and Closing
        /// deletes it.
        /// </summary>
        string m_filename = null;
        /// <summary>
        /// Releases and removes the backing file as the form closes. A failure is only logged and
        /// does not cancel closing.
        /// </summary>
        private void TraceEntryFrm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try {
                // The controller closes the file first so that the delete can succeed.
                m_controller.CloseFile();
                System.IO.File.Delete(m_filename);
            } catch (Exception exc)
            {
                // Any failure to close or delete is logged with the file name; the temporary file
                // may then remain on disk.
                Logger.log.Error("Cannot delete file " + m_filename, exc);
            }
        }
    
        /// <summary>
        /// Exposes the embedded feature controller bar to code that works with this form through
        /// its interfaces.
        /// </summary>
        public HDTFeatureController HDTFeatureController
        {
            get { return hdtFeatureController1; }
        }
    
    }
}
