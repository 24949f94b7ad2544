/*
 * Provides a WinForms user control, built on one three-row grid, for entering a memory address
 * together with its addressing mode, a byte count, a physical memory type and an optional display
 * size. The address cell holds either a bare offset or a segment:offset pair, and its hex masks
 * come from the register widths of the current CPU core. In the index modes the address is
 * computed instead from a chosen segment register and offset register plus a signed offset. The
 * grid's CurrentCellChanged event sends combo-box choices to HandleComboBoxSel, which reshapes
 * cells and masks, and then raises OnInputChanged with a new MemoryInputs snapshot. Init must run
 * with a non-null core before the masks, combos and display-size strings exist. Values move in and
 * out through MemoryInputs or the serializable MemAddrInputControlData.
 */
using Syncfusion.Windows.Forms.Grid;
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib
{
    #region MemoryAddressInput

    public class MemoryAddressInput : UserControl, IHDTCopyPaste
    {
        #region Constants

        private const string COLON_STR = ":";

        /// <summary>
        /// These are grid column numbers in the one-based grid. COL_ADDR_LABEL (1) is also used
        /// throughout as the row number, so COL_ADDR_LABEL + 1 means row 2 and COL_ADDR_LABEL + 2
        /// means row 3.
        /// </summary>
        private const int COL_ADDR_LABEL = 1;
        private const int COL_ADDR = 2;
        /// <summary>
        /// Column 5 is the first of a covered block spanning columns 5 to 7 in row 1, set up by
        /// Init.
        /// </summary>
        private const int COL_ADDR_TYPE_LABEL = 5;
        private const int COL_ADDR_TYPE = 8;

        private const int COL_SEGMENT_LABEL = 1;
        private const int COL_SEGMENT = 2;
        private const int COL_SEG_OFFSET_LABEL = 3;
        private const int COL_SEG_OFFSET = 4;
        /// <summary>
        /// In row 2, columns 5 and 6 are merged into the +/- button cell. Its Description text of
        /// "+" or "-" holds the sign applied to the index offset.
        /// </summary>
        private const int COL_PLUS_MINUS = 5;
        /// <summary>
        /// In row 2, columns 7 and 8 are merged into the index offset text box.
        /// </summary>
        private const int COL_OFFSET = 7;

        private const int COL_NUMBYTES_LABEL = 1;
        private const int COL_NUMBYTES = 2;
        private const int COL_PHYSTYPE_LABEL = 3;
        private const int COL_PHYSTYPE_VAL = 4;
        /// <summary>
        /// This combo holds the preset names. Picking one writes the matching hex value into the
        /// COL_PHYSTYPE_VAL cell, or writes Auto there.
        /// </summary>
        private const int COL_PHYSTYPE_COMBOBOX = 5;
        private const int COL_DISP_SIZE_LABEL = 6;
        private const int COL_DISP_SIZE = 8;

        private const int ROW_ADDR_TYPE = 1;

        private const int ROW_INDEX_ADDR = 2;

        private const int ROW_NUM_BYTES = 3;
        #endregion

        #region Member Var(s)

        /// <summary>
        /// The order matters. AddrType casts positions 0 to 2 straight to ADDRESS_TYPE, and every
        /// position from 3 on reports INDEX. The last three entries are presets that pick fixed
        /// register pairs in HandleComboBoxSel.
        /// </summary>
        private string[] m_AddrTypeStrList = {
            "Physical", "Linear", "Logical", "Index", "CS:rIP", "CS:LBR", "SS:RSP"
        };

        public event DisplaySizeChangeDelegate OnDisplaySizeChanged;
        
        /// <summary>
        /// This array runs parallel to m_displaySizeStrList. m_DisplaySizeIdx indexes both of them.
        /// </summary>
        private DataDisplayType[] m_DisplaySize = {
             DataDisplayType.DISP_8BIT,    DataDisplayType.DISP_16BIT, DataDisplayType.DISP_32BIT,
             DataDisplayType.DISP_64BIT,   DataDisplayType.DISP_80BIT, DataDisplayType.DISP_96BIT, DataDisplayType.DISP_128BIT
        };

        /// <summary>
        /// This list runs parallel to m_PhysTypeValList for positions 0 to 3. Position 4, Auto, has
        /// no value. The Auto text in the value cell is what marks auto mode, and it is what
        /// AutoPhysType and PhysTypeVal test.
        /// </summary>
        private string[] m_PhysTypeStrList = {
            "Cache DRAM",  "UnC DRAM",  "WrtBk DRAM", "PCI Bus Mem",  "Auto"
        };

        private ulong[] m_PhysTypeValList = {
            0x240, 0x040, 0x340, 0
        };

        /// <summary>
        /// The handler is kept in a field so HandleComboBoxSel can detach it and reattach the same
        /// delegate around a programmatic combo change.
        /// </summary>
        EventHandler m_currentCellChangedEvent   = null;

        /// <summary>
        /// CPU Core
        /// </summary>
        private LANLETRA.HDT.Functions.PCB.Core m_Core = null;
        /// <summary>
        /// This is rebuilt whenever the core changes. SegRegsList and OffsRegsList are the raw
        /// register arrays that the two index fields point into.
        /// </summary>
        private IndexAddressRegisters m_IndexAddrRegs;
        /// <summary>
        /// A value of -1 means no register has been chosen yet. HandleComboBoxSel replaces a
        /// negative value with the default pair 0/8 when an index mode is first selected.
        /// DisableIndexAddrFields leaves both indices as they are, so returning to Index restores
        /// the earlier pair.
        /// </summary>
        private int m_SegRegIdx = -1;
        private int m_OffsRegIdx = -1;
        /// <summary>
        /// This is set to true only at the end of a successful SetupIndexAddrFields and cleared by
        /// DisableIndexAddrFields. It gates SegReg, SegOffsetReg, ChangeCore's refresh and the
        /// switch to Logical when the address cell is entered.
        /// </summary>
        private bool m_IndexAddrType = false;
        private bool m_UseDisplaySize = false;
        private int m_DisplaySizeIdx = 0;

        /// <summary>
        /// These masks are empty until a core is assigned. UpdateAddrField compares the active mask
        /// with m_segMask + ":" + m_offsMask to decide whether a segment part is written.
        /// </summary>
        private string m_segMask = "";
        private string m_offsMask = "";

        /// <summary>
        /// This list is filled only by Init, so DisplaySize and SetupDisplaySizeField depend on
        /// Init having run first.
        /// </summary>
        private StringCollection m_displaySizeStrList = new StringCollection();
        protected HDTGridControl GridMemAddr;
        private System.ComponentModel.Container components = null;
        #endregion Member Var(s) Ends

        public event InputChangedDelegate OnInputChanged;
        public delegate void DisplaySizeChangeDelegate(MemoryAddressInput sender, DataDisplayType dispSize);
        public delegate void InputChangedDelegate(LANLETRA.HDT.Functions.Memory.MemoryInputs sender);

        #region Constructors

        public MemoryAddressInput()
        {
            InitializeComponent();
            // CurrentCellChanged is wired here, not in InitializeComponent, so that the stored
            // delegate is the exact instance that later gets detached and reattached.
            m_currentCellChangedEvent  = new EventHandler(GridMemAddr_CurrentCellChanged);
            GridMemAddr.CurrentCellChanged  += m_currentCellChangedEvent ;
        }
        #endregion Constructors

        #region Public Methods

        public LANLETRA.HDT.Functions.Memory.MemoryInputs GetMemInputs()
        {
            // With no argument, index addresses are always re-read before the snapshot is taken.
            return GetMemInputs(true);
        }

        public LANLETRA.HDT.Functions.Memory.MemoryInputs GetMemInputs(bool readFromTarget)
        {
            // In index mode the address cell is only a computed display. Refreshing it from the
            // current register values first means Segment and SegmentOffset in the snapshot match
            // the selected registers.
            if (readFromTarget && AddrType == LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.INDEX)
            {
                UpdateAddrField();
            }

            return MemInputs;
        }

        /// <summary>
        /// Each read builds a new MemoryInputs from the live grid text. The segment and offset
        /// getters return all ones when their part is empty, and SegReg/SegOffsetReg are null
        /// outside index mode.
        /// </summary>
        private LANLETRA.HDT.Functions.Memory.MemoryInputs MemInputs
        {
            get
            {
                LANLETRA.HDT.Functions.Memory.MemoryInputs memInputs = new LANLETRA.HDT.Functions.Memory.MemoryInputs();

                memInputs.Core = core;

                memInputs.AddressType = AddrType;
                memInputs.Segment = SegValue;
                memInputs.SegmentOffset = SegOffsetValue;
                memInputs.NumBytes = NumOfBytes;
                // When Auto is shown, PhysTypeValue is not assigned, so the object keeps its own
                // default.
                if (!AutoPhysType) memInputs.PhysTypeValue = PhysTypeVal;
                memInputs.StartAddrOffset = OffsetValue;

                memInputs.SegmentRegister = SegReg;
                memInputs.SegmentOffsetRegister = SegOffsetReg;

                return memInputs;
            }
        }

        /// <summary>
        /// The order matters. AddrType is set first so the address mask is in place before SegValue
        /// and SegOffsetValue rewrite the address cell, and AutoPhysType is set before PhysTypeVal
        /// so the value is formatted in the right mode. The registers are selected last, which
        /// re-applies INDEX with the looked-up indices.
        /// </summary>
        public void SetMemInputs(LANLETRA.HDT.Functions.Memory.MemoryInputs memInputs)
        {
            core = memInputs.Core;
            AddrType = memInputs.AddressType;
            SegValue = memInputs.Segment;
            SegOffsetValue = memInputs.SegmentOffset;
            NumOfBytes = memInputs.NumBytes;
            AutoPhysType = memInputs.AutoPhysType;
            PhysTypeVal = memInputs.PhysTypeValue;
            OffsetValue = memInputs.StartAddrOffset;

            if (memInputs.AddressType == LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.INDEX
                && memInputs.SegmentRegister != null
                && memInputs.SegmentOffsetRegister != null)
            {
                SelectIndexAddress(memInputs.SegmentRegister.ID, memInputs.SegmentOffsetRegister.ID);
            }
        }

        public IndexAddressRegisters IndexAddrRegs
        {
            get
            {
                return m_IndexAddrRegs;
            }
        }

        /// <summary>
        /// The address cell's ReadOnly flag stands for the enabled state of every input cell.
        /// </summary>
        public bool EnableInputs
        {
            get
            {
                return !GridMemAddr[COL_ADDR_LABEL, COL_ADDR].ReadOnly;
            }

            set
            {
                // The body runs only on a real change: enabling runs while the cell is read-only,
                // and disabling runs while it is editable. Text cells are toggled through
                // ReadOnly, while combos and the +/- button are toggled through Enabled. Disabled
                // cells get the Control color and enabled cells get white.
                if (value == GridMemAddr[COL_ADDR_LABEL, COL_ADDR].ReadOnly)
                {
                    bool isEnabled = value;
                    System.Drawing.Color backColor = System.Drawing.Color.White;
                    if (!isEnabled) backColor = System.Drawing.SystemColors.Control;

                    GridMemAddr[1, COL_ADDR_LABEL].BackColor  = backColor;
                    GridMemAddr[1, COL_ADDR      ].BackColor  = backColor;
                    GridMemAddr[1, COL_ADDR_TYPE_LABEL].BackColor = backColor;
                    GridMemAddr[1, COL_ADDR_TYPE      ].BackColor = backColor;
                    GridMemAddr[2, COL_SEGMENT_LABEL ].BackColor  = backColor;
                    GridMemAddr[2, COL_SEGMENT       ].BackColor  = backColor;
                    GridMemAddr[2, COL_SEG_OFFSET_LABEL].BackColor  = backColor;
                    GridMemAddr[2, COL_SEG_OFFSET       ].BackColor  = backColor;
                    GridMemAddr[2, COL_OFFSET        ].BackColor  = backColor;
                    GridMemAddr[3, COL_NUMBYTES_LABEL].BackColor  = backColor;
                    GridMemAddr[3, COL_NUMBYTES      ].BackColor  = backColor;
                    GridMemAddr[3, COL_PHYSTYPE_LABEL].BackColor  = backColor;
                    GridMemAddr[3, COL_PHYSTYPE_VAL  ].BackColor  = backColor;

                    GridMemAddr[1, COL_ADDR      ].ReadOnly  = !isEnabled;
                    GridMemAddr[1, COL_ADDR_TYPE ].Enabled  =  isEnabled;
                    GridMemAddr[2, COL_SEGMENT   ].Enabled  =  isEnabled;
                    GridMemAddr[2, COL_SEG_OFFSET].Enabled  =  isEnabled;
                    GridMemAddr[2, COL_PLUS_MINUS].Enabled  =  isEnabled;
                    GridMemAddr[2, COL_OFFSET    ].ReadOnly = !isEnabled;
                    GridMemAddr[3, COL_NUMBYTES  ].ReadOnly  = !isEnabled;
                    GridMemAddr[3, COL_PHYSTYPE_VAL].ReadOnly  = !isEnabled;
                    GridMemAddr[3, COL_PHYSTYPE_COMBOBOX].Enabled  =  isEnabled;
                }
            }
        }

        /// <summary>
        /// Any assignment, true or false, cuts the grid to its first two rows and hides the byte
        /// count, physical type and display size row. GetDisplayString adds that row's text only
        /// when RowCount is 3.
        /// </summary>
        public bool UseAddressOnly
        {
            set
            {
                GridMemAddr.RowCount = 2;
            }
        }

        public HDTGridControl GridCtrl
        {
            get
            {
                return GridMemAddr;
            }
        }

        public bool UseDisplaySize
        {
            get
            {
                return m_UseDisplaySize;
            }
            set
            {
                m_UseDisplaySize = value;
                // The field is reconfigured right away, so the display-size combo appears or is
                // blanked and disabled at once.
                SetupDisplaySizeField();
            }
        }

        public int RowCount
        {
            get
            {
                return GridMemAddr.RowCount;
            }
        }

        public LANLETRA.HDT.Functions.PCB.Core core
        {
            get
            {
                return m_Core;
            }
            set
            {
                // Assigning the same core again is a no-op. A new core gets a new register set,
                // and the two masks are sized from the bit width of the first segment register and
                // the first offset register.
                if (value != m_Core)
                {
                    m_Core = value;
                    m_IndexAddrRegs = new IndexAddressRegisters(m_Core);
                    m_segMask  = HDTMaskEdit.GetHexMask((m_IndexAddrRegs.SegRegsList[0]).ValueSizeInBits);
                    m_offsMask = HDTMaskEdit.GetHexMask((m_IndexAddrRegs.OffsRegsList[0]).ValueSizeInBits);
                }
            }
        }

        public LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE AddrType
        {
            get
            {
                int i;
                // The loop looks for the combo text in the type list. If nothing matches, i ends
                // at 7, so unrecognized text reports INDEX just as the preset names do.
                for (i = 0; i < m_AddrTypeStrList.Length; ++i)
                {
                    if (m_AddrTypeStrList[i] == GridMemAddr[COL_ADDR_LABEL, COL_ADDR_TYPE].Text) break;
                }

                if (i >= 3)
                    return LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.INDEX;
                else
                    return (LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE)i;
            }
            set
            {
                // Values past the end of the list are ignored. Otherwise the combo text is set and
                // the same reshaping runs as when a user picks that entry.
                if ((int)value < m_AddrTypeStrList.Length)
                {
                    GridMemAddr[1, COL_ADDR_TYPE].Text = m_AddrTypeStrList[(int)value];
                    HandleComboBoxSel(1, 8, (int)value);
                }
            }
        }

        public string AddrMask
        {
            get
            {
                return GridMemAddr[COL_ADDR_LABEL, COL_ADDR].MaskEdit.Mask;
            }
        }

        public string SegMask
        {
            get
            {
                return m_segMask;
            }
        }

        public string PhysAddrMask
        {
            get
            {
                return m_offsMask;
            }
        }

        /// <summary>
        /// Reading returns the hex part before the colon. When there is no colon it returns
        /// 0xFFFFFFFFFFFFFFFF. Writing rebuilds the whole address cell and keeps the current offset
        /// part.
        /// </summary>
        public ulong SegValue
        {
            get
            {
                return GetSegValue();
            }
            set
            {
                UpdateAddrField(value, SegOffsetValue, AddrMask);
            }
        }

        /// <summary>
        /// Reading returns the hex part after the colon, or the whole text when there is none. It
        /// returns all ones when that part is empty. Writing keeps the current segment part.
        /// </summary>
        public ulong SegOffsetValue
        {
            get
            {
                return GetSegOffsValue();
            }
            set
            {
                UpdateAddrField(SegValue, value, AddrMask);
            }
        }

        public ulong OffsetValue
        {
            get
            {
                // Outside index mode the offset cell is Static, so the value reads as 0 there even
                // if old text remains.
                if ((GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].CellType != "Static") && ("" != GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].Text))
                    return Convert.ToUInt64(GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].Text, 16);
                else
                    return 0;
            }

            set
            {
                // The cast to long keeps the hex digits, because Convert.ToString in base 16
                // prints a negative long in two's complement. For example, 0xFFFFFFFFFFFFFFFF
                // becomes -1 and then "ffffffffffffffff".
                GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].Text = HDTMaskEdit.MaskData(Convert.ToString((long)value, 16), GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].MaskEdit.Mask);
            }
        }

        public LANLETRA.HDT.Functions.Registers.Register SegReg
        {
            get
            {
                if (!m_IndexAddrType) return null;     // This value is undefined when not in INDEX type

                // m_SegRegIdx indexes the raw SegRegsList. A null slot gives a null result.
                if (m_SegRegIdx >= 0 && m_IndexAddrRegs.SegRegsList[m_SegRegIdx] != null)
                    return m_IndexAddrRegs.SegRegsList[m_SegRegIdx];
                else
                    return null;
            }
        }

        public LANLETRA.HDT.Functions.Registers.Register SegOffsetReg
        {
            get
            {
                if (!m_IndexAddrType) return null;     // This value is undefined when not in INDEX type

                if (m_OffsRegIdx >= 0 && m_IndexAddrRegs.OffsRegsList[m_OffsRegIdx] != null)
                    return m_IndexAddrRegs.OffsRegsList[m_OffsRegIdx];
                else
                    return null;
            }
        }

        public uint NumOfBytes
        {
            get
            {
                // The text is unmasked and then parsed as hex. For example, the default "200"
                // gives 512 bytes. Empty text gives 0.
                if (GridMemAddr[COL_ADDR_LABEL + 2, COL_NUMBYTES].Text.Length > 0)
                    return Convert.ToUInt32(HDTMaskEdit.UnmaskedData(GridMemAddr[COL_ADDR_LABEL + 2, COL_NUMBYTES].Text, GridMemAddr[COL_ADDR_LABEL + 2, COL_NUMBYTES].MaskEdit.Mask), 16);
                else
                    return 0;
            }
            set
            {
                GridMemAddr[COL_ADDR_LABEL + 2, COL_NUMBYTES].Text = HDTMaskEdit.MaskData(Convert.ToString((long)value, 16), GridMemAddr[COL_ADDR_LABEL + 2, COL_NUMBYTES].MaskEdit.Mask);
            }
        }

        public ulong PhysTypeVal
        {
            get
            {
                // Auto or empty text returns all ones, so callers can tell that no fixed value is
                // in effect.
                if (m_PhysTypeStrList[4] == GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].Text || (GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].Text.Length < 1))
                    return 0xFFFFFFFFFFFFFFFF;
                else
                    return Convert.ToUInt64(HDTMaskEdit.UnmaskedData(GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].Text, GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].MaskEdit.Mask), 16);
            }

            set
            {
                // The current auto state is kept. If Auto is showing, the value is dropped and the
                // cell keeps showing Auto.
                SetPhysTypeField(AutoPhysType, value);
            }
        }

        public bool AutoPhysType
        {
            get
            {
                if (m_PhysTypeStrList[4] == GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].Text)
                    return true;
                else
                    return false;
            }

            set
            {
                // The cell type is switched first, and then the value read from the cell is
                // written back in the new mode.
                SetupPhysTypeField(value);
                SetPhysTypeField(value, PhysTypeVal);
            }
        }

        public DataDisplayType DisplaySize
        {
            get
            {
                return m_DisplaySize[m_DisplaySizeIdx];
            }
            set
            {
                // When display size is not in use, assignments are ignored silently and no event
                // fires.
                if (!GridMemAddr[COL_ADDR_LABEL + 2, COL_DISP_SIZE].Enabled) return;

                int i;
                for (i = 0; i < m_DisplaySize.Length; ++i)
                {
                    if (m_DisplaySize[i] == value) break;
                }

                // A value not found in m_DisplaySize, or one arriving before Init has built the
                // strings, leaves the index unchanged. The event below still fires with the size
                // that is currently selected.
                if (i < m_DisplaySize.Length && i < m_displaySizeStrList.Count)
                {
                    GridMemAddr[COL_ADDR_LABEL + 2, COL_DISP_SIZE].Text = m_displaySizeStrList[i];
                    m_DisplaySizeIdx = i;
                }
                if (OnDisplaySizeChanged != null) OnDisplaySizeChanged(this, m_DisplaySize[m_DisplaySizeIdx]);
            }
        }

        public bool CSrIPSelected
        {
            get
            {
                // Indexes 0 and 8 are used here, the same pair the CS:rIP preset and DisplayCSRip
                // set.
                if (AddrType == LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.INDEX && m_SegRegIdx == 0 && m_OffsRegIdx == 8)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// A null core returns at once and sets up no grid cells, masks or strings. Every later
        /// member that uses them depends on a core being given here.
        /// </summary>
        public void Init(LANLETRA.HDT.Functions.PCB.Core core, bool useDisplaySize)
        {
            if (core == null) return;
            this.core = core;

            m_UseDisplaySize = useDisplaySize;

            for (int i = 0; i < m_DisplaySize.Length; ++i)
            {
                // The format "d" on an enum prints its underlying integer, so each label is that
                // number followed by " bits". DISP_32BIT, position 2, becomes the initial
                // selection.
                m_displaySizeStrList.Add(string.Format("{0:d}", m_DisplaySize[i]) + " bits");
                if (m_DisplaySize[i] == DataDisplayType.DISP_32BIT) m_DisplaySizeIdx = i;
            }

            GridMemAddr[COL_ADDR_LABEL, COL_ADDR_TYPE].CellType = "ComboBox";
            GridMemAddr[COL_ADDR_LABEL, COL_ADDR_TYPE].DataSource = m_AddrTypeStrList;
            GridMemAddr[COL_ADDR_LABEL, COL_ADDR_TYPE].Text = m_AddrTypeStrList[1];
            GridMemAddr[COL_ADDR_LABEL, COL_ADDR_TYPE].ExclusiveChoiceList = true;
            // The combo shows Linear, but selection 0 (Physical) takes the same Physical/Linear
            // branch. Both set the offset-only address mask and disable the index fields.
            HandleComboBoxSel(ROW_ADDR_TYPE, COL_ADDR_TYPE, 0);

            // These covered ranges merge cells: the address across columns 2-4 and the type label
            // across 5-7 in row 1, the +/- button across 5-6 and the offset across 7-8 in row 2,
            // and (further down) the display-size label across 6-7 in row 3.
            GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(ROW_ADDR_TYPE, COL_ADDR, ROW_ADDR_TYPE, 4));
            GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(ROW_ADDR_TYPE, 5, ROW_ADDR_TYPE, 7));
            GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(ROW_ADDR_TYPE+1, 5, ROW_ADDR_TYPE + 1, 6));
            GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(ROW_ADDR_TYPE+1, 7, ROW_ADDR_TYPE + 1, COL_ADDR_TYPE));

            GridMemAddr.AddHDTTextBox(3, COL_NUMBYTES);
            GridMemAddr[3, COL_NUMBYTES].MaskEdit.Mask = HDTMaskEdit.GetHexMask(32);
            // The byte count gets a 32-bit hex mask. Existing text from the designer data is
            // re-masked; otherwise the count starts at hex 200.
            if ("" == GridMemAddr[3, COL_NUMBYTES].Text)
                GridMemAddr[3, COL_NUMBYTES].Text = HDTMaskEdit.MaskData("200", GridMemAddr[3, COL_NUMBYTES].MaskEdit.Mask);
            else
                GridMemAddr[3, COL_NUMBYTES].Text = HDTMaskEdit.MaskData(GridMemAddr[3, COL_NUMBYTES].Text, GridMemAddr[3, COL_NUMBYTES].MaskEdit.Mask);

            SetupPhysTypeField(true);    // default is Auto
            SetPhysTypeField(true, 0);
            GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_COMBOBOX].CellType = "ComboBox";
            GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_COMBOBOX].DataSource = m_PhysTypeStrList;
            GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_COMBOBOX].ExclusiveChoiceList = true;

            GridMemAddr.Model.CoveredRanges.Add(GridRangeInfo.Cells(ROW_ADDR_TYPE+2, 6, ROW_ADDR_TYPE + 2, 7));
            SetupDisplaySizeField();
        }

        public void Init(LANLETRA.HDT.Functions.Memory.MemoryInputs inputs, bool useDisplaySize)
        {
            LANLETRA.HDT.Functions.PCB.Core core = inputs.Core;

            // Inputs with no core fall back to the first core of the current platform, so the
            // core-based Init below always receives a core.
            if (core == null) core = LANLETRA.HDT.Functions.PCB.Platform.Current[0, 0];

            Init(core, useDisplaySize);

            // This runs SetupDisplaySizeField again through the property setter, which the
            // core-based Init already did for the same flag.
            UseDisplaySize = useDisplaySize;

            GridMemAddr[COL_ADDR_LABEL, COL_ADDR_TYPE].Text = m_AddrTypeStrList[(int)inputs.AddressType];

            // Logical and Index both need the segment:offset mask. Index becomes fully active only
            // when both registers are given: SelectIndexAddress looks up their indices, and the
            // later SetupIndexAddrFields rebuilds the register combos.
            if (inputs.AddressType == LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LOGICAL ||
                inputs.AddressType == LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.INDEX)
            {
                ChangeAddrFieldMask(m_segMask + COLON_STR + m_offsMask);

                if (inputs.SegmentRegister != null && inputs.SegmentOffsetRegister != null)
                {
                    SelectIndexAddress(inputs.SegmentRegister.ID, inputs.SegmentOffsetRegister.ID);
                    GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].Text = HDTMaskEdit.MaskData(inputs.StartAddrOffset.ToString("X"), GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].MaskEdit.Mask);
                    SetupIndexAddrFields();
                }
                else
                {
                    GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].Text = HDTMaskEdit.MaskData(inputs.StartAddrOffset.ToString("X"), GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].MaskEdit.Mask);
                }
            }
            else
            {
                // Physical, Linear and the preset types reshape the grid as a user selection
                // would, and then the stored segment and offset are written into the address cell
                // under whatever mask that produced.
                HandleComboBoxSel(1, 8, (int)inputs.AddressType);
                UpdateAddrField(inputs.Segment, inputs.SegmentOffset, GridMemAddr[COL_ADDR_LABEL, COL_ADDR].MaskEdit.Mask);
            }
            GridMemAddr[COL_ADDR_LABEL + 2, COL_NUMBYTES].Text = HDTMaskEdit.MaskData(inputs.NumBytes.ToString("X"), GridMemAddr[COL_ADDR_LABEL + 2, COL_NUMBYTES].MaskEdit.Mask);
            SetPhysTypeField(inputs.AutoPhysType, inputs.PhysTypeValue);
        }

        public void ChangeCore(LANLETRA.HDT.Functions.PCB.Core core)
        {
            if (core != m_Core)
            {
                this.core = core;

                // The register indices are kept. In index mode the combos are rebuilt from the new
                // core's register lists at those same positions.
                if (m_IndexAddrType)     // In index then refresh the registers since they are CPU dependant
                    SetupIndexAddrFields();
            }
        }

        // Return a string consisting of the data that represents the control
        public string GetDisplayString()
        {
            // Address
            string info = "Addr:0x" + GridMemAddr[COL_ADDR_LABEL, COL_ADDR].Text + "(" + GridMemAddr[COL_ADDR_LABEL, COL_ADDR_TYPE].Text;

            // The preset types count here as well, because HandleComboBoxSel rewrites their combo
            // text to Index. For example, with a "-" sign and a 0x20 offset the text becomes
            // Addr:0x<addr>(Index=<segreg>:<offsreg>,-0x20) Bytes:0x200 PhysType:Auto.
            if (GridMemAddr[COL_ADDR_LABEL, COL_ADDR_TYPE].Text == "Index")
            {
                info += "=" + GridMemAddr[COL_ADDR_LABEL + 1, COL_SEGMENT].Text + ":" + GridMemAddr[COL_ADDR_LABEL + 1, COL_SEG_OFFSET].Text;

                if (GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].Text.Length > 0)
                {
                    ulong offsetVal = ulong.Parse(GridMemAddr[COL_ADDR_LABEL + 1, COL_OFFSET].Text, NumberStyles.HexNumber);
                    // A zero offset is left out of the text along with its sign.
                    if (offsetVal > 0)
                        info += "," + GridMemAddr[COL_ADDR_LABEL + 1, COL_PLUS_MINUS].Description + "0x" + offsetVal.ToString("X");
                }
            }

            info += ") ";

            // No. of bytes and Physical type
            if (GridMemAddr.RowCount == 3)
            {
                if (GridMemAddr[COL_ADDR_LABEL + 2, COL_NUMBYTES].Text.Length > 0)
                {
                    ulong nrBytes = ulong.Parse(GridMemAddr[COL_ADDR_LABEL + 2, COL_NUMBYTES].Text, NumberStyles.HexNumber);
                    info += "Bytes:0x" + nrBytes.ToString("X");
                }
                info += " PhysType:" + GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].Text;
            }

            return info;
        }

        #endregion Public Methods

        #region Private Support Methods

        /// <summary>
        /// In auto mode the value cell becomes Static so it cannot be edited. Otherwise it becomes
        /// a left-aligned masked text box with mask "HHH".
        /// </summary>
        protected void SetupPhysTypeField(bool autoPT)
        {
            if (autoPT)
            {
                GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].CellType = "Static";
                return;
            }

            GridMemAddr.AddHDTTextBox(COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL);
            GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].HorizontalAlignment = GridHorizontalAlignment.Left;
            GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].MaskEdit.Mask = "HHH";
        }

        /// <summary>
        /// The label and combo sit in row 3. When display size is not used, both cells are
        /// disabled, emptied and greyed, and the DisplaySize setter then refuses changes.
        /// </summary>
        protected void SetupDisplaySizeField()
        {
            if (m_UseDisplaySize)
            {
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE_LABEL].Enabled = true;
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].Enabled = true;
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE_LABEL].Text = "Display Size";
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].CellType = "ComboBox";
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].ChoiceList = m_displaySizeStrList;
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].Text = m_displaySizeStrList[m_DisplaySizeIdx];
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].ExclusiveChoiceList = true;

                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].CellAppearance = GridCellAppearance.Sunken;
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE_LABEL].BackColor = System.Drawing.SystemColors.Window;
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].BackColor = System.Drawing.SystemColors.Window;
            }
            else
            {
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE_LABEL].Enabled = false;
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].Enabled = false;
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].CellType = "Static";
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE_LABEL].Text = "";
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].Text = "";
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE_LABEL].BackColor = System.Drawing.SystemColors.InactiveBorder;
                GridMemAddr[ROW_ADDR_TYPE+2, COL_DISP_SIZE      ].BackColor = System.Drawing.SystemColors.InactiveBorder;

            }
        }

        private void SetPhysTypeField(bool autoPT, ulong physTypeVal)
        {
            if (autoPT)
            {
                GridMemAddr[3, COL_PHYSTYPE_VAL].Text = m_PhysTypeStrList[4];
                return;
            }
            // GridMemAddr[3, 4] is the same cell as [3, COL_PHYSTYPE_VAL]. The value is written
            // through the (long) cast, which keeps the hex digits as in OffsetValue.
            GridMemAddr[3, COL_PHYSTYPE_VAL].Text = HDTMaskEdit.MaskData(Convert.ToString((long)physTypeVal, 16), GridMemAddr[3, 4].MaskEdit.Mask);
        }

        private void SetupIndexAddrFields()
        {
            // Without registers or with either index still negative, the method returns early and
            // m_IndexAddrType is left as it was.
            if (m_IndexAddrRegs == null || m_IndexAddrRegs.SegRegsList == null || m_IndexAddrRegs.OffsRegsList == null
                || m_SegRegIdx < 0 || m_OffsRegIdx < 0 )
                return;
            int i;
            StringCollection segRegs = new StringCollection();
            StringCollection offsRegs = new StringCollection();

            // Null slots are skipped, so the combo lists are compacted. A combo position matches
            // the raw-list index in m_SegRegIdx or m_OffsRegIdx only when no null slot comes
            // before it, and an index beyond the compacted count throws from the StringCollection
            // indexer.
            for (i = 0; i < m_IndexAddrRegs.SegRegsList.Length ; ++i)
            {
                if (m_IndexAddrRegs.SegRegsList[i] != null) segRegs.Add(m_IndexAddrRegs.SegRegsList[i].Name);
            }

            for (i = 0; i < m_IndexAddrRegs.OffsRegsList.Length; ++i)
            {
                if (m_IndexAddrRegs.OffsRegsList[i] != null) offsRegs.Add(m_IndexAddrRegs.OffsRegsList[i].Name);
            }

            GridMemAddr[ROW_INDEX_ADDR, COL_SEGMENT  ].BackColor = System.Drawing.SystemColors.Window;
            GridMemAddr[ROW_INDEX_ADDR, COL_SEGMENT  ].CellType = "ComboBox";
            GridMemAddr[ROW_INDEX_ADDR, COL_SEGMENT  ].ChoiceList = segRegs;
            GridMemAddr[ROW_INDEX_ADDR, COL_SEGMENT  ].Text = segRegs[m_SegRegIdx];
            GridMemAddr[ROW_INDEX_ADDR, COL_SEGMENT  ].ExclusiveChoiceList = true;

            GridMemAddr[ROW_INDEX_ADDR, COL_SEG_OFFSET].BackColor = System.Drawing.SystemColors.Window;
            GridMemAddr[ROW_INDEX_ADDR, COL_SEG_OFFSET].CellType = "ComboBox";
            GridMemAddr[ROW_INDEX_ADDR, COL_SEG_OFFSET].ChoiceList = offsRegs;
            GridMemAddr[ROW_INDEX_ADDR, COL_SEG_OFFSET].Text = offsRegs[m_OffsRegIdx];
            GridMemAddr[ROW_INDEX_ADDR, COL_SEG_OFFSET].ExclusiveChoiceList = true;

            GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Enabled = true;

            GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].BackColor = System.Drawing.SystemColors.Window;
            GridMemAddr.AddHDTTextBox(ROW_INDEX_ADDR, COL_OFFSET);
            GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].MaskEdit.Mask = m_offsMask;

            // The address cell is cleared, because in index mode it is computed from the registers
            // by UpdateAddrField. The offset is seeded with a masked "0" only when it is empty, so
            // an offset written beforehand survives.
            GridMemAddr[COL_ADDR_LABEL, COL_ADDR].Text = "";
            if ("" == GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text)
                GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].Text = HDTMaskEdit.MaskData("0", GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].MaskEdit.Mask);
            m_IndexAddrType = true;
        }

        /// <summary>
        /// Each row-2 cell is turned into a greyed Static cell and the +/- button is disabled.
        /// Static also makes OffsetValue read as 0.
        /// </summary>
        private void DisableIndexAddrFields()
        {
            GridMemAddr[ROW_INDEX_ADDR, COL_SEGMENT  ].CellType = "Static";
            GridMemAddr[ROW_INDEX_ADDR, COL_SEGMENT  ].BackColor = System.Drawing.SystemColors.InactiveBorder;

            GridMemAddr[ROW_INDEX_ADDR, COL_SEG_OFFSET].CellType = "Static";
            GridMemAddr[ROW_INDEX_ADDR, COL_SEG_OFFSET].BackColor = System.Drawing.SystemColors.InactiveBorder;

            GridMemAddr[ROW_INDEX_ADDR, COL_PLUS_MINUS].Enabled = false;

            GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].CellType = "Static";
            GridMemAddr[ROW_INDEX_ADDR, COL_OFFSET].BackColor = System.Drawing.SystemColors.InactiveBorder;

            m_IndexAddrType = false;
        }

        /// <summary>
        /// This is a linear search by register name that skips null slots. It returns null when the
        /// name is not found, because index then equals the list length.
        /// </summary>
        private LANLETRA.HDT.Functions.Registers.Register GetSegReg(string RegName)
        {
            int index;
            for (index = 0; index < m_IndexAddrRegs.SegRegsList.Length; ++index)
            {
                if (m_IndexAddrRegs.SegRegsList[index] != null)
                {
                    if (m_IndexAddrRegs.SegRegsList[index].Name == RegName)
                        break;
                }
            }

            if (index < m_IndexAddrRegs.SegRegsList.Length)
                return m_IndexAddrRegs.SegRegsList[index];
            else
                return null;
        }

        private LANLETRA.HDT.Functions.Registers.Register GetSegOffsetReg(string RegName)
        {
            int index;
            for (index = 0; index < m_IndexAddrRegs.OffsRegsList.Length; ++index)
            {
                if (m_IndexAddrRegs.OffsRegsList[index] != null)
                {
                    if (m_IndexAddrRegs.OffsRegsList[index].Name == RegName)
                        break;
                }
            }

            if (index < m_IndexAddrRegs.OffsRegsList.Length)
                return m_IndexAddrRegs.OffsRegsList[index];
            else
                return null;
        }

        /// <summary>
        /// SelIdx is the chosen item's position. Row 1 column 8 is the address type, row 2 holds
        /// the register combos, and row 3 holds the physical-type and display-size combos.
        /// </summary>
        protected void HandleComboBoxSel(long Row, long Col, int SelIdx)
        {
            // Handle Combobox for addr. type
            if (ROW_ADDR_TYPE == Row && COL_ADDR_TYPE == Col)
            {
                // The address cell is reset to a plain text box before any mask change, so the new
                // mask starts from a fresh editor.
                GridMemAddr.AddHDTTextBox(COL_ADDR_LABEL, COL_ADDR);
                GridMemAddr[COL_ADDR_LABEL, COL_ADDR].BackColor = System.Drawing.SystemColors.Window;
                if (SelIdx <= (int)LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LINEAR)             // Physical or Linear
                {
                    ChangeAddrFieldMask(m_offsMask);
                    GridMemAddr[COL_ADDR_LABEL, COL_ADDR].Text = HDTMaskEdit.MaskData(GridMemAddr[COL_ADDR_LABEL, COL_ADDR].Text, GridMemAddr[COL_ADDR_LABEL, COL_ADDR].MaskEdit.Mask);
                    DisableIndexAddrFields();
                }
                else
                {
                    ChangeAddrFieldMask(m_segMask + COLON_STR + m_offsMask);
                    if ((int)LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.INDEX <= SelIdx)    // Index, CS:rIP, CS:LBR, or SS:RSP
                    {
                        // Default register positions apply only when none was chosen before. The
                        // preset cases below then override both indices, while plain Index keeps
                        // the earlier pair.
                        if (m_SegRegIdx < 0) m_SegRegIdx = 0;
                        if (m_OffsRegIdx < 0) m_OffsRegIdx = 8;
                        switch (SelIdx)
                        {
                            case (int)ADDR_TYPE.CS_RIP:
                                m_SegRegIdx = 0;
                                m_OffsRegIdx = 8;
                                break;
                            case (int)ADDR_TYPE.SS_RSP:
                                m_SegRegIdx = 5;
                                m_OffsRegIdx = 4;
                                break;
                            case (int)ADDR_TYPE.CS_LBR:
                                m_SegRegIdx = 0;
                                m_OffsRegIdx = 17;
                                break;
                        }
                        SetupIndexAddrFields();
                        // For the three presets, the combo text is replaced with Index while the
                        // CurrentCellChanged handler is detached, so this handler does not run
                        // again for the programmatic change. AddrType and GetDisplayString then
                        // see Index.
                        if ((int)LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.INDEX < SelIdx)
                        {
                            GridMemAddr.CurrentCellChanged -= m_currentCellChangedEvent;
                            FormUtilities.SetComboBoxText(GridMemAddr, m_AddrTypeStrList[(int)LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.INDEX]);
                            GridMemAddr.CurrentCellChanged += m_currentCellChangedEvent;
                        }
                    }
                    else
                    {
                        DisableIndexAddrFields();
                    }
                }
            }
            else if (ROW_INDEX_ADDR == Row)
            {
                // Any row-2 combo other than the segment column is taken as the offset register.
                if (COL_SEGMENT == Col)
                    m_SegRegIdx = SelIdx;
                else
                    m_OffsRegIdx = SelIdx;
            }
            // Handle combobox for physical type and display size
            else if ((ROW_ADDR_TYPE + 2) == Row)
            {
                if (COL_PHYSTYPE_COMBOBOX == Col)
                {
                    // Positions 0 to 3 write their preset hex value into an editable cell.
                    // Position 4, Auto, makes the cell Static and writes the Auto text that marks
                    // auto mode.
                    SetupPhysTypeField((4 == SelIdx));
                    if (4 > SelIdx)
                        GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].Text = HDTMaskEdit.MaskData(Convert.ToString((long)m_PhysTypeValList[SelIdx], 16), GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].MaskEdit.Mask);
                    else
                        GridMemAddr[COL_ADDR_LABEL + 2, COL_PHYSTYPE_VAL].Text = m_PhysTypeStrList[SelIdx];
                }
                else if (COL_DISP_SIZE == Col)
                {
                    // The display-size position is stored directly. DisplaySize then reads
                    // m_DisplaySize at that position for the event.
                    m_DisplaySizeIdx = SelIdx;
                    if (OnDisplaySizeChanged != null) OnDisplaySizeChanged(this, DisplaySize);
                }
            }
        }

        /// <summary>
        /// The current numbers are read under the old mask before the editor is replaced, with
        /// empty parts read as 0. They are then rewritten under the new mask. For example,
        /// switching "0010:00001000" to the offset-only mask keeps offset 0x1000 and drops segment
        /// 0x10.
        /// </summary>
        private void ChangeAddrFieldMask(string mask)
        {
            ulong segVal = 0;
            ulong offsVal = 0;
            GetSegOffsValues( ref segVal, ref offsVal);
            GridMemAddr.AddHDTTextBox(COL_ADDR_LABEL, COL_ADDR);        // change back to regular edit, do not mask at this point
            GridMemAddr[1, 2].MaskEdit.Mask = mask;
            UpdateAddrField(segVal, offsVal, mask);
        }

        private void UpdateAddrField()
        {
            // The address is computed only when both registers are chosen. Otherwise the address
            // cell is left alone.
            if (m_SegRegIdx < 0 || m_OffsRegIdx < 0) return ;

            // Evaluate value for address input control
            ulong segVal;
            ulong startAddress;
            bool bPlus = false;
            if ("+" == GridMemAddr[ROW_ADDR_TYPE + 1, COL_PLUS_MINUS].Description)
                bPlus = true;

            // GetIndexRegAddress combines the selected registers, the unsigned offset from
            // OffsetValue and the +/- sign into a segment value and a start address. These are
            // then formatted under whatever mask the address cell has.
            startAddress = m_IndexAddrRegs.GetIndexRegAddress(AddrType, m_SegRegIdx, m_OffsRegIdx, OffsetValue, bPlus, true, out segVal, out startAddress);
            UpdateAddrField(segVal, startAddress, GridMemAddr[1, 2].MaskEdit.Mask);
        }

        /// <summary>
        /// Only the register indices and the address cell change here. The type combo and the
        /// register combos keep showing their earlier choices.
        /// </summary>
        public void DisplayCSRip()
        {
            m_SegRegIdx = 0;
            m_OffsRegIdx = 8;
            UpdateAddrField();
        }

        public void DisplayCSLastBranch()
        {
            m_SegRegIdx = 0;
            m_OffsRegIdx = 17;
            UpdateAddrField();
        }

        private void UpdateAddrField(ulong segVal, ulong offsVal, string mask)
        {
            string segValStr = "";
            // A segment part is written only under the full segment:offset mask. Under the
            // offset-only mask segVal is ignored.
            if (m_segMask + COLON_STR + m_offsMask == mask)
            {
                segValStr = Convert.ToString((long)segVal, 16);
                segValStr = HDTMaskEdit.MaskData(segValStr, m_segMask);
            }

            string offsValStr = Convert.ToString((long)offsVal, 16);
            offsValStr = HDTMaskEdit.MaskData(offsValStr, m_offsMask);

            // The two masked pieces are joined with no separator, and the joined string is then
            // formatted with the full mask by HDTMaskEdit.MaskData.
            string addrStr = segValStr + offsValStr;
            GridMemAddr[1, 2].Text = HDTMaskEdit.MaskData(addrStr, mask);
        }

        private ulong GetSegValue()
        {
            string segVal = "";
            string offsVal = "";
            GetSegOffsStrs(ref segVal, ref offsVal);
            if ("" != segVal)
            {
                return Convert.ToUInt64(segVal, 16);
            }
            // All ones means the address has no segment part, unlike GetSegOffsValues, which
            // treats a missing part as 0.
            return 0xFFFFFFFFFFFFFFFF;
        }

        private ulong GetSegOffsValue()
        {
            string segVal = "";
            string offsVal = "";
            GetSegOffsStrs(ref segVal, ref offsVal);
            if ("" != offsVal)
            {
                return Convert.ToUInt64(offsVal, 16);
            }
            return 0xFFFFFFFFFFFFFFFF;
        }

        /// <summary>
        /// Empty parts become 0 rather than the all-ones value, so ChangeAddrFieldMask rewrites a
        /// missing segment as zero.
        /// </summary>
        private void GetSegOffsValues(ref ulong segVal, ref ulong offsVal)
        {
            string segStr = "";
            string offsStr = "";
            GetSegOffsStrs(ref segStr, ref offsStr);

            if ( "" != segStr )
            {
                segVal = Convert.ToUInt64(segStr, 16);
            }
            else
            {
                segVal = 0;
            }

            if ("" != offsStr)
            {
                offsVal = Convert.ToUInt64(offsStr, 16);
            }
            else
            {
                offsVal = 0;
            }
        }

        /// <summary>
        /// The text is split at the first colon. For example, "0010:00001000" gives "0010" and
        /// "00001000", while "00001000" gives an empty segment and the whole text as the offset.
        /// </summary>
        private void GetSegOffsStrs(ref string SegStr, ref string OffsStr)
        {
            string addrStr = GridMemAddr[COL_ADDR_LABEL, COL_ADDR].Text;

            // Parse out SegVal & Offset
            int colonIdx = addrStr.IndexOf(COLON_STR, 0, addrStr.Length);
            if (colonIdx < 0)
            {
                SegStr = "";
                OffsStr = addrStr;
            }
            else
            {
                SegStr = addrStr.Substring(0, colonIdx);
                OffsStr = addrStr.Substring(colonIdx + 1, addrStr.Length - (colonIdx + 1));
            }
        }

        #endregion Private Support Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid has 8 columns and 3 rows, and its widths, heights and initial cell contents
        /// come from the resource file. Cells activate on double-click. The button and double-click
        /// handlers are wired here, while CurrentCellChanged is wired in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MemoryAddressInput));
            this.GridMemAddr = new LANLETRA.HDT.HDTLib.HDTGridControl();
            ((System.ComponentModel.ISupportInitialize)(this.GridMemAddr)).BeginInit();
            this.SuspendLayout();
            // 
            // GridMemAddr
            // 
            this.GridMemAddr.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.GridMemAddr.AllowDrop = true;
            this.GridMemAddr.ColCount = 8;
            this.GridMemAddr.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("GridMemAddr.ColWidths")));
            this.GridMemAddr.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("GridMemAddr.Data")));
            this.GridMemAddr.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatBorder;
            this.GridMemAddr.DisplayType = DataDisplayType.DISP_128BIT;
            this.GridMemAddr.Location = new System.Drawing.Point(1, 1);
            this.GridMemAddr.Name = "GridMemAddr";
            this.GridMemAddr.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.GridMemAddr.Properties.ColHeaders = false;
            this.GridMemAddr.Properties.RowHeaders = false;
            this.GridMemAddr.RowCount = 3;
            this.GridMemAddr.RowHeights = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("GridMemAddr.RowHeights")));
            this.GridMemAddr.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left
            | System.Windows.Forms.MouseButtons.Middle)));
            this.GridMemAddr.Size = new System.Drawing.Size(553, 80);
            this.GridMemAddr.TabIndex = 0;
            this.GridMemAddr.Text = "hdtGridControl1";
            this.GridMemAddr.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.GridMemAddr_CellButtonClicked);
            this.GridMemAddr.DoubleClick += new System.EventHandler(this.GridMemAddr_DoubleClick);
            // 
            // MemoryAddressInput
            // 
            this.Controls.Add(this.GridMemAddr);
            this.Name = "MemoryAddressInput";
            this.Size = new System.Drawing.Size(538, 59);
            ((System.ComponentModel.ISupportInitialize)(this.GridMemAddr)).EndInit();
            this.ResumeLayout(false);

        }

        #region GridEvents

        private void GridMemAddr_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the physical-type value turns it into an editable masked box seeded
            // with the first preset value. Its text is then no longer Auto, so AutoPhysType reads
            // false afterwards.
            if ((ROW_ADDR_TYPE + 2) == GridMemAddr.CurrentCell.RowIndex && COL_PHYSTYPE_VAL == GridMemAddr.CurrentCell.ColIndex)
            {
                GridMemAddr.AddHDTTextBox(ROW_ADDR_TYPE + 2, COL_PHYSTYPE_VAL);
                GridMemAddr[ROW_ADDR_TYPE + 2, COL_PHYSTYPE_VAL].HorizontalAlignment = GridHorizontalAlignment.Left;
                GridMemAddr[ROW_ADDR_TYPE + 2, COL_PHYSTYPE_VAL].MaskEdit.Mask = "HHH";
                GridMemAddr[ROW_ADDR_TYPE + 2, COL_PHYSTYPE_VAL].Text = HDTMaskEdit.MaskData(Convert.ToString((long)m_PhysTypeValList[0], 16), GridMemAddr[ROW_ADDR_TYPE + 2, COL_PHYSTYPE_VAL].MaskEdit.Mask);
            }
        }

        // Cell was clicked within a row/col range that has a button in it
        // User can use this opportunity to change button operations
        private void GridMemAddr_CellButtonClicked(object sender, GridCellButtonClickedEventArgs e)
        {
            // The click is acted on only while the button is enabled, that is, in index mode. It
            // flips between "+" and "-" and leaves any other Description text unchanged.
            if (e.RowIndex == (ROW_ADDR_TYPE+1) && e.ColIndex == COL_PLUS_MINUS && GridMemAddr[ROW_ADDR_TYPE + 1, COL_PLUS_MINUS].Enabled)
            {
                if ("+" == GridMemAddr[ROW_ADDR_TYPE + 1, COL_PLUS_MINUS].Description)
                    GridMemAddr[ROW_ADDR_TYPE + 1, COL_PLUS_MINUS].Description = "-";
                else if ("-" == GridMemAddr[ROW_ADDR_TYPE + 1, COL_PLUS_MINUS].Description)
                    GridMemAddr[ROW_ADDR_TYPE + 1, COL_PLUS_MINUS].Description = "+";
            }
        }

        private void GridMemAddr_CurrentCellChanged(object sender, EventArgs e)
        {
            int Row = GridMemAddr.CurrentCell.RowIndex;
            int Col = GridMemAddr.CurrentCell.ColIndex;
            // A combo cell's new selection is applied through HandleComboBoxSel. Moving left and
            // then right by one cell ends on the same cell.
            if ("ComboBox" == GridMemAddr[Row, Col].CellType)
            {
                HandleComboBoxSel(Row, Col, FormUtilities.GetComboBoxIndex(sender));

                GridMemAddr.CurrentCell.MoveLeft(1);
                GridMemAddr.CurrentCell.MoveRight(1);
            }
            else if (1 == Row && COL_ADDR == Col && m_IndexAddrType)
            {
                // Entering the address cell while in index mode switches the type to Logical, so
                // the user types a segment:offset directly instead of using registers. An empty
                // cell is first given a masked "0".
                if (GridMemAddr[COL_ADDR_LABEL, COL_ADDR].Text == "")
                    GridMemAddr[COL_ADDR_LABEL, COL_ADDR].Text = HDTMaskEdit.MaskData("0", GridMemAddr[COL_ADDR_LABEL, COL_ADDR].MaskEdit.Mask);
                GridMemAddr[COL_ADDR_LABEL, COL_ADDR_TYPE].Text = m_AddrTypeStrList[(int)LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LOGICAL];
                HandleComboBoxSel(1, 8, (int)LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LOGICAL);
            }
            // Call back function
            if (OnInputChanged != null)
            {
                // Only cells that feed MemoryInputs raise OnInputChanged. The snapshot comes from
                // MemInputs, so index addresses are not refreshed from the registers at this
                // point.
                if ((1 == Row && COL_ADDR == Col)         // Addr
                    || (1 == Row && COL_ADDR_TYPE == Col)         // Addr Type
                    || (2 == Row && COL_SEGMENT == Col)         // Segment or Index Reg 0
                    || (2 == Row && COL_SEG_OFFSET == Col)         // Segment Offset or Index Reg 1
                    || (2 == Row && COL_PLUS_MINUS == Col)         // Plus/Minus
                    || (2 == Row && COL_OFFSET == Col)         // Address/Index offset
                    || (3 == Row && COL_NUMBYTES == Col)         // numbytes
                    || (3 == Row && COL_PHYSTYPE_VAL == Col)         // physical type input
                    || (3 == Row && COL_PHYSTYPE_COMBOBOX == Col)         // physical type combobox
                    )
                {

                    OnInputChanged(MemInputs);
                }
            }
        }

        /// <summary>
        /// This captures the raw register indices along with the derived values. Unset parts keep
        /// the getters' conventions, such as all ones for an absent segment or an Auto physical
        /// type.
        /// </summary>
        public MemAddrInputControlData GetControlData()
        {
            MemAddrInputControlData data = new MemAddrInputControlData();

            data.m_SegRegIdx = m_SegRegIdx;
            data.m_OffsRegIdx = m_OffsRegIdx;
            data.m_addrType = AddrType;
            data.m_autoPhysType = AutoPhysType;
            data.m_numOfBytes = NumOfBytes;
            data.m_physTypeValue = PhysTypeVal;
            data.m_segOffsetValue = SegOffsetValue;
            data.m_segValue = SegValue;
            data.m_useDisplaySize = UseDisplaySize;
            data.m_displaySize = DisplaySize;
            data.m_offsetValue = OffsetValue;

            return data;
        }

        public void SetControlData(MemAddrInputControlData controlData)
        {
            if (controlData != null)
            {
                // The order matters. The indices go first so the AddrType setter keeps them,
                // except where a preset overrides them. AutoPhysType comes before PhysTypeVal,
                // each address half is rewritten around the other, and UseDisplaySize comes before
                // DisplaySize because DisplaySize is ignored while its cell is disabled.
                m_SegRegIdx = controlData.m_SegRegIdx;
                m_OffsRegIdx = controlData.m_OffsRegIdx;
                AddrType = controlData.m_addrType;
                AutoPhysType = controlData.m_autoPhysType;
                NumOfBytes = controlData.m_numOfBytes;
                PhysTypeVal = controlData.m_physTypeValue;
                SegOffsetValue  = controlData.m_segOffsetValue;
                SegValue  = controlData.m_segValue;
                UseDisplaySize = controlData.m_useDisplaySize;
                DisplaySize = controlData.m_displaySize;
                OffsetValue = controlData.m_offsetValue;
            }
        }

        /// <summary>
        /// This is a plain bag of public fields marked Serializable, filled by GetControlData and
        /// applied by SetControlData. Its values follow the same sentinel rules as the control's
        /// getters.
        /// </summary>
        [Serializable]
        public class MemAddrInputControlData
        {
            public bool m_useDisplaySize;
            public DataDisplayType m_displaySize;
            public ulong m_segValue;
            public ulong m_segOffsetValue;
            public LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE m_addrType;
            public int m_SegRegIdx;
            public int m_OffsRegIdx;
            public ulong m_offsetValue;
            public uint m_numOfBytes;
            public bool m_autoPhysType;
            public ulong m_physTypeValue ;

            public MemAddrInputControlData()
            {
            }
        }
        #endregion GridEvents

        public void SelectIndexAddress(string segRegID, string offsetRegID)
        {
            // The two register IDs are turned into list indices. Setting AddrType to INDEX then
            // reshapes the grid, and because the indices are already set, the defaults are not
            // applied.
            m_IndexAddrRegs.GetRegsIdx(segRegID, offsetRegID, out m_SegRegIdx, out m_OffsRegIdx);
            AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.INDEX;
        }

        public void SelectIndexRegs(string segRegID, string offsetRegID)
        {
            // Only the indices are updated here. No cell is reshaped or refreshed until an index
            // type is applied or UpdateAddrField runs.
            m_IndexAddrRegs.GetRegsIdx(segRegID, offsetRegID, out m_SegRegIdx, out m_OffsRegIdx);
        }

        public void StartAddressBeforeCSrIP(int numBytes)
        {
            // The offset is written as bare hex before the registers are selected. For example,
            // 256 becomes "100". SetupIndexAddrFields then sees non-empty text and keeps it.
            string numBytesStr = Convert.ToString(numBytes, 16);
            GridMemAddr[ROW_ADDR_TYPE + 1, COL_PLUS_MINUS].Description = "-";
            GridMemAddr[ROW_ADDR_TYPE + 1, COL_OFFSET].Text = numBytesStr;
            SelectIndexAddress("200000000E1", "10000000009");
        }

        public void SetNumOfBytesMask(string mask)
        {
            // The existing byte-count text is re-masked under the new mask, so the cell stays
            // consistent with it.
            GridMemAddr[ROW_ADDR_TYPE + 2, COL_NUMBYTES].MaskEdit.Mask = mask;
            GridMemAddr[ROW_ADDR_TYPE + 2, COL_NUMBYTES].Text = HDTMaskEdit.MaskData(GridMemAddr[ROW_ADDR_TYPE + 2, COL_NUMBYTES].Text, GridMemAddr[ROW_ADDR_TYPE + 2, COL_NUMBYTES].MaskEdit.Mask);
        }

        #region IHDTCopyPaste Members

        public void HDTCopy()
        {
            // Copy and paste are passed straight to the grid.
            GridMemAddr.HDTCopy();
        }

        public void HDTPaste()
        {
            GridMemAddr.HDTPaste();
        }
        #endregion
    }
    #endregion Memory Address Input
}
