/*
 * Holds a one-row grid with two masked hex inputs, the physical address of the first cache line
 * and the number of lines, and reads them back as numbers. Text is masked when written to a cell
 * and unmasked when read, and an empty field gives 0. A list of earlier addresses is kept without
 * duplicates. GetControlData and SetControlData copy the two values and that list to and from a
 * serializable CacheAddrControlData.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.Disassembly
{
    /// <summary>
    /// Input of the ICache disassembly: the physical address of the first cache line to read,
    /// kept with the addresses read before, and the number of lines (cache indexes)
    /// read from it.
    /// </summary>
    public class CacheAddressControl : UserControl
    {
        #region Constants

        /// <summary>
        /// Row 1 holds all four cells, in columns 1 to 4, which matches RowCount 1 and ColCount 4
        /// in InitializeComponent.
        /// </summary>
        private const int ROW_INPUT = 1;
        private const int COL_ADDR_LABEL = 1;
        private const int COL_ADDR = 2;
        private const int COL_LINES_LABEL = 3;
        private const int COL_LINES = 4;

        #endregion

        #region Member Var(s)

        /// <summary>
        /// Each mask is used both to mask text written to its cell and to unmask it when read, so
        /// the two must stay the same.
        /// </summary>
        private string m_addrMask = HDTMaskEdit.GetHexMask(64);
        private string m_linesMask = HDTMaskEdit.GetHexMask(16);

        /// <summary>
        /// Addresses read before, latest first
        /// </summary>
        private StringCollection m_addressList = new StringCollection();

        /// <summary>
        /// CPU core whose cache lines the address is looked up in
        /// </summary>
        private Core m_core = null;

        protected HDTGridControl GridCacheAddr;
        private System.ComponentModel.Container components = null;

        #endregion

        #region Constructors

        public CacheAddressControl()
        {
            InitializeComponent();

            GridCacheAddr[ROW_INPUT, COL_ADDR_LABEL].CellType = "Static";
            GridCacheAddr[ROW_INPUT, COL_ADDR_LABEL].Text = "Physical Address";

            GridCacheAddr.AddHDTTextBox(ROW_INPUT, COL_ADDR);
            GridCacheAddr[ROW_INPUT, COL_ADDR].MaskEdit.Mask = m_addrMask;
            // The default address is 0, masked to fit the 64-bit field.
            GridCacheAddr[ROW_INPUT, COL_ADDR].Text = HDTMaskEdit.MaskData("0", m_addrMask);

            GridCacheAddr[ROW_INPUT, COL_LINES_LABEL].CellType = "Static";
            GridCacheAddr[ROW_INPUT, COL_LINES_LABEL].Text = "Number of Lines";

            GridCacheAddr.AddHDTTextBox(ROW_INPUT, COL_LINES);
            GridCacheAddr[ROW_INPUT, COL_LINES].MaskEdit.Mask = m_linesMask;
            // The default is hex 8, that is eight lines.
            GridCacheAddr[ROW_INPUT, COL_LINES].Text = HDTMaskEdit.MaskData("8", m_linesMask);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Physical address of the first cache line; an empty field gives 0
        /// </summary>
        public ulong PhysicalAddress
        {
            get
            {
                // Only this getter trims the text before unmasking. Base-16 parsing turns FF into
                // 255.
                string addr = HDTMaskEdit.UnmaskedData(GridCacheAddr[ROW_INPUT, COL_ADDR].Text.Trim(), m_addrMask);
                if (addr.Length > 0)
                    return Convert.ToUInt64(addr, 16);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Number of cache lines (indexes) to read from the physical address on
        /// </summary>
        public ulong NumberOfLineIndex
        {
            get
            {
                // Also read as hex, so a field showing 10 means sixteen lines.
                string lines = HDTMaskEdit.UnmaskedData(GridCacheAddr[ROW_INPUT, COL_LINES].Text, m_linesMask);
                if (lines.Length > 0)
                    return Convert.ToUInt64(lines, 16);
                else
                    return 0;
            }
        }

        public HDTGridControl GridCtrl
        {
            get
            {
                return GridCacheAddr;
            }
        }

        /// <summary>
        /// Shows the number of lines actually read
        /// </summary>
        public void UpdateNumberOfLines(ulong numberOfLines)
        {
            // Written back in hex, so 16 lines shows as 10.
            GridCacheAddr[ROW_INPUT, COL_LINES].Text = HDTMaskEdit.MaskData(numberOfLines.ToString("X"), m_linesMask);
        }

        /// <summary>
        /// Puts a hex address at the top of the addresses read before, unless it is in them already
        /// </summary>
        public void AddPhysicalAddress(string address)
        {
            // Masking first makes the stored text match the form the address cell uses. The
            // Contains check is case-sensitive, and an address already in the list stays where it
            // is instead of moving to the top.
            string addr = HDTMaskEdit.MaskData(address, m_addrMask);
            if (!m_addressList.Contains(addr))
                m_addressList.Insert(0, addr);
        }

        public void ChangeCore(Core core)
        {
            m_core = core;
        }

        public CacheAddrControlData GetControlData()
        {
            CacheAddrControlData data = new CacheAddrControlData();

            data.m_physicalAddress = PhysicalAddress;
            data.m_numberOfLines = NumberOfLineIndex;
            // The strings go into a new array, so the saved data does not share the live
            // collection.
            data.m_addressList = new string[m_addressList.Count];
            m_addressList.CopyTo(data.m_addressList, 0);

            return data;
        }

        public void SetControlData(CacheAddrControlData controlData)
        {
            if (controlData != null)
            {
                // The list is replaced, not merged; a null saved list leaves it empty.
                m_addressList.Clear();
                if (controlData.m_addressList != null)
                    m_addressList.AddRange(controlData.m_addressList);
                GridCacheAddr[ROW_INPUT, COL_ADDR].Text = HDTMaskEdit.MaskData(controlData.m_physicalAddress.ToString("X"), m_addrMask);
                UpdateNumberOfLines(controlData.m_numberOfLines);
            }
        }

        // Return a string consisting of the data that represents the control
        public string GetDisplayString()
        {
            // Both values are in hex, so address 4096 with 8 lines gives Addr:0x1000(Physical)
            // Lines:0x8.
            return "Addr:0x" + PhysicalAddress.ToString("X") + "(Physical) Lines:0x" + NumberOfLineIndex.ToString("X");
        }

        #endregion Public Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.GridCacheAddr = new LANLETRA.HDT.HDTLib.HDTGridControl();
            ((System.ComponentModel.ISupportInitialize)(this.GridCacheAddr)).BeginInit();
            this.SuspendLayout();
            // 
            // GridCacheAddr
            // 
            this.GridCacheAddr.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.GridCacheAddr.ColCount = 4;
            this.GridCacheAddr.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatBorder;
            this.GridCacheAddr.Location = new System.Drawing.Point(1, 1);
            this.GridCacheAddr.Name = "GridCacheAddr";
            this.GridCacheAddr.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.GridCacheAddr.Properties.ColHeaders = false;
            this.GridCacheAddr.Properties.RowHeaders = false;
            this.GridCacheAddr.RowCount = 1;
            this.GridCacheAddr.ColWidths[COL_ADDR_LABEL] = 110;
            this.GridCacheAddr.ColWidths[COL_ADDR] = 160;
            this.GridCacheAddr.ColWidths[COL_LINES_LABEL] = 110;
            this.GridCacheAddr.ColWidths[COL_LINES] = 60;
            this.GridCacheAddr.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left
            | System.Windows.Forms.MouseButtons.Middle)));
            this.GridCacheAddr.Size = new System.Drawing.Size(553, 24);
            this.GridCacheAddr.TabIndex = 0;
            // 
            // CacheAddressControl
            // 
            this.Controls.Add(this.GridCacheAddr);
            this.Name = "CacheAddressControl";
            this.Size = new System.Drawing.Size(576, 56);
            ((System.ComponentModel.ISupportInitialize)(this.GridCacheAddr)).EndInit();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Saved state of a CacheAddressControl
    /// </summary>
    [Serializable]
    public class CacheAddrControlData
    {
        /// <summary>
        /// These are raw numbers, not masked text; SetControlData masks them again when it puts
        /// them back in the cells.
        /// </summary>
        public ulong m_physicalAddress;
        public ulong m_numberOfLines;
        public string[] m_addressList;

        public CacheAddrControlData()
        {
        }
    }
}
