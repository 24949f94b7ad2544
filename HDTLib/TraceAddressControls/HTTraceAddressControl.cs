/*
 * Configures the start and stop rows of a trace address grid for HT trace, either on one node or
 * on all nodes. It fills addresses from a node's trace buffer registers and greys out cells that
 * don't apply. SetRegisters finds the node's PCI device and caches its base/limit, pointer and
 * control registers. The HTNode setter, SetAddressDefaults and the cell-change handler all need
 * those registers loaded first. A combo choice in column 2 sets the address in column 1 of the
 * same row, and UpdateCellProperties then enables or greys cells. GetAddressRange turns the chosen
 * start and stop into a cache-line aligned start address and byte count, wrapping around the trace
 * buffer when allowed.
 */
using System;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.Functions.PCIDevices;
using System.Drawing;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib.TraceAddressControls
{
    public class HTTraceAddressControl : TraceAddressControl
    {
        /// <summary>
        /// Combo label for the trace cache buffer choice. It is added only to the start row's list,
        /// and when chosen it disables the stop row.
        /// </summary>
        private const string TRACE_CACHE_BUFFER = "TCB";
        /// <summary>
        /// Trace Control register of the current node. SetRegisters assigns it and
        /// SetAddressDefaults reads its TcbModeEn field; it stays null if the device was not found.
        /// </summary>
        private Register m_regControl = null;
        /// <summary>
        /// Set by SetAllNodes and cleared by the HTNode setter. While it is true, the start and
        /// stop combos lack their User Defined entry, so combo indices are shifted by one.
        /// </summary>
        private bool allNodes = false;
        /// <summary>
        /// Node whose PCI device and address pointer are read.
        /// </summary>
        protected int node = 0;
        private string m_sFeatureName = "";

        /// <summary>
        /// Value returned by StartAddressType. TRACE_CACHE_BUFFER is decided here from the combo
        /// text; other values are cast from the base property's result.
        /// </summary>
        public enum TRACE_ADDRESS_TYPE
        {
            USER_DEFINED = 0,
            TRACE_BUFFER_BASE = 1,
            TRACE_BUFFER_OFFSET = 2,
            TRACE_BUFFER_LIMIT = 3,
            TRACE_BUFFER_PLUS = 4,
            TRACE_BUFFER_MINUS = 5,
            TRACE_CACHE_BUFFER = 6,
            INVALID = -1,
        };


        public HTTraceAddressControl()
            : base()
        {
            // The +/- labels are removed by their old text before being renamed, because Remove
            // matches on the current string. Re-adding them puts them at the end of the stop row's
            // list.
            gridControl1[4, 2].ChoiceList.Remove(TRACE_BUFFER_PLUS);
            gridControl1[4, 2].ChoiceList.Remove(TRACE_BUFFER_MINUS);
            TRACE_BUFFER_PLUS = "Number of Bytes (+)";
            TRACE_BUFFER_MINUS = "Number of Bytes (-)";
            gridControl1[4, 2].ChoiceList.Add(TRACE_BUFFER_PLUS);
            gridControl1[4, 2].ChoiceList.Add(TRACE_BUFFER_MINUS);
            // The cache buffer choice goes only on the start row (row 2).
            gridControl1[2, 2].ChoiceList.Add(TRACE_CACHE_BUFFER);

        }

        public void SetAddressDefaults(int htNode)
        {
            // Setting the node reloads the registers through SetRegisters, so m_regControl is
            // current before it is read below.
            HTNode = htNode; // get it for that node

            bool useCacheBuffer = false;
            if (m_regControl != null)
            {
                m_regControl.ReadTarget();
                // A nonzero TcbModeEn selects the cache buffer as the start type, which leaves the
                // stop row as it is.
                useCacheBuffer = (m_regControl.GetRegisterField("TcbModeEn").Value != 0);
            }
            if (useCacheBuffer)
            {
                gridControl1.CurrentCell.MoveTo(2, 2);
                FormUtilities.SetComboBoxText(gridControl1, TRACE_CACHE_BUFFER);
            }
            else
            {
                gridControl1.CurrentCell.MoveTo(2, 2);
                // Otherwise the default is the buffer base as start, a "+" stop type, and the text
                // 100 in the stop count cell.
                FormUtilities.SetComboBoxText(gridControl1, TRACE_BUFFER_BASE);
                gridControl1.CurrentCell.MoveTo(4, 2);
                FormUtilities.SetComboBoxText(gridControl1, TRACE_BUFFER_PLUS);
                gridControl1.CurrentCell.MoveTo(4, 1);
                FormUtilities.SetComboBoxText(gridControl1, "100");
                gridControl1.CurrentCell.MoveTo(1, 1);
            }
        }

        /// <summary>
        /// Looks up this node's HT trace PCI device and caches its registers; base and limit are
        /// fields of one register, so both refer to it. If the device or its register list is
        /// missing, the previous registers are kept and UpdateRegisterValues still runs.
        /// </summary>
        protected override void SetRegisters()
        {
            // the start address of the trace buffer
            PCIDevice pciDev = HTTraceUtilities.GetPCIDeviceFromNode(HTTraceUtilities.HTTRACE_BUS, node,
                HTTraceUtilities.HTTRACE_FUNCTION);
            if ((pciDev != null) && (pciDev.PCIRegisterList != null))
            {
                m_regBase = pciDev.PCIRegisterList.RegisterByName("Trace Buffer Base/Limit Address");
                m_regLimit = m_regBase;
                m_regPointer = pciDev.PCIRegisterList.RegisterByName("Trace Buffer Address Pointer");
                m_regControl = pciDev.PCIRegisterList.RegisterByName("Trace Control");
            }

            UpdateRegisterValues();
        }

        /// <summary>
        /// Returns the named field as a 16-digit hex address. The field holds address bits 39:24,
        /// so it is shifted left 24, and the limit also gets its low 24 bits set so it names the
        /// last byte. For field 0x12, base gives 0000000012000000 and limit gives 0000000012FFFFFF.
        /// With no register it returns all zeros.
        /// </summary>
        protected string GetBaseLimit(string subfieldName)
        {
            RegisterField regField;
            ulong value = 0;
            if (m_regBase != null)
            {
                m_regBase.ReadTarget();
                regField = m_regBase.GetRegisterField(subfieldName);
                value = regField.Value << 24;
                if (subfieldName != null && subfieldName.Equals("TrcBufDramLimit[39:24]"))
                {
                    value |= 0xFFFFFFUL;
                }
            }
            return String.Format("{0:X16}", value);
        }

        /// <summary>
        /// Refreshes the pointer register, then gets this node's address pointer from
        /// HTTraceUtilities and formats it as 16 hex digits.
        /// </summary>
        private string GetAddressPointer()
        {
            m_regPointer.ReadTarget();
            ulong value = HTTraceUtilities.GetAddrPtr(this.node, false);
            return String.Format("{0:X16}", value);
        }

        /// <summary>
        /// Switches to single-node mode. User Defined is put back at index 0 of both combos if
        /// missing (SetAllNodes removes it), the registers are reloaded for the new node, and both
        /// rows are refreshed by UpdateCellProperties.
        /// </summary>
        public int HTNode
        {
            set
            {
                if (!gridControl1[2, 2].ChoiceList.Contains(USER_DEFINED))
                { 
                    gridControl1[2, 2].ChoiceList.Insert(0, USER_DEFINED);
                }

                if (!gridControl1[4, 2].ChoiceList.Contains(USER_DEFINED))
                {
                    gridControl1[4, 2].ChoiceList.Insert(0, USER_DEFINED);
                }
                node = value;
                allNodes = false;
                SetRegisters();
                gridControl1.CurrentCell.MoveTo(2, 2);
                UpdateCellProperties(2);
                UpdateCellProperties(4);
            }
        }

        /// <summary>
        /// Switches to all-nodes mode. It expects User Defined at index 0 of both lists, as the
        /// HTNode setter leaves them, and removes it. The start address is greyed, and so is the
        /// stop address unless the stop type is a +/- byte count.
        /// </summary>
        public void SetAllNodes()
        {
            allNodes = true;
            gridControl1[2, 2].ChoiceList.RemoveAt(0); // remove "User Defined"
            gridControl1[4, 2].ChoiceList.RemoveAt(0); // remove "User Defined"
            SetCellProps(gridControl1[2, 1], false);
            if (this.StopAddressType != LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS
                && this.StopAddressType != LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS)
            {
                SetCellProps(gridControl1[4, 1], false);
            }
        }

        public string StartTypeString
        {
            get
            {
                // Reads through the combo editor, so the start combo must be the current cell
                // first.
                gridControl1.CurrentCell.MoveTo(2, 2);
                return FormUtilities.GetComboBoxText(gridControl1);
            }
            set
            {
                // Setting the text alone does not update enablement. The cell is made current
                // because UpdateCellProperties reads the current combo.
                gridControl1[2, 2].Text = value;
                gridControl1.CurrentCell.MoveTo(2, 2);      
                UpdateCellProperties(2);
            }
        }

        public string StopTypeString
        {
            get
            {
                // Unlike StartTypeString, this reads the cell text directly without moving the
                // current cell.
                return gridControl1[4, 2].Text;
            }
            set
            {
                gridControl1[4, 2].Text = value;
                gridControl1.CurrentCell.MoveTo(4, 2);
                UpdateCellProperties(4);
            }
        }

        public string FeatureName
        {
            set { m_sFeatureName = value; }
        }

        /// <summary>
        /// When a start or stop type combo changes, refreshes that row's address. When the user
        /// moves to another column of those rows, register-based choices are demoted to User
        /// Defined.
        /// </summary>
        protected override void gridControl1_CurrentCellChanged(object sender, EventArgs e)
        {
            if (m_regBase == null || m_regPointer == null)
            {
                // the below event is thrown initially before the registers are loaded so need to
                // return until they are loaded
                return;
            }

            string addr;
            GridCurrentCell cell = gridControl1.CurrentCell;

            if (cell.ColIndex == 2)  //combobox, ie GridColIndex = CurrentCell.ColumnIndex
            {
                // if at start or stop row
                if (cell.RowIndex == 2 || cell.RowIndex == 4)
                {
                    // The indexes match the choice order: 0 user defined, 1 base, 2 pointer, 3
                    // limit. In all-nodes mode "User Defined" is removed, so the index is shifted by one.
                    int comboIndex = FormUtilities.GetComboBoxIndex(gridControl1);
                    if (allNodes)
                    {
                        comboIndex++;
                    }

                    if (comboIndex == 0)
                    {
                        // set the row combobox to user defined
                        gridControl1[cell.RowIndex, 2].Text = USER_DEFINED;
                    }

                    if (comboIndex == 1)
                    {
                        // trace buffer base
                        addr = GetBaseLimit("TrcBufDramBase[39:24]");
                        // Addresses are reformatted to fit the address cell's edit mask.
                        gridControl1[cell.RowIndex, 1].Text = HDTMaskEdit.MaskData(addr,
                            gridControl1[cell.RowIndex, 1].MaskEdit.Mask);
                    }
                    else if (comboIndex == 2)
                    {
                        // trace buffer address pointer
                        addr = GetAddressPointer();
                        gridControl1[cell.RowIndex, 1].Text = HDTMaskEdit.MaskData(addr,
                            gridControl1[cell.RowIndex, 1].MaskEdit.Mask);
                    }
                    else if (comboIndex == 3)
                    {
                        // trace buffer limit
                        addr = GetBaseLimit("TrcBufDramLimit[39:24]");
                        gridControl1[cell.RowIndex, 1].Text = HDTMaskEdit.MaskData(addr,
                            gridControl1[cell.RowIndex, 1].MaskEdit.Mask);
                    }

                    // Indices above 3, such as the +/- or cache buffer choices, write no address,
                    // but enablement is still refreshed.
                    UpdateCellProperties(cell.RowIndex);
                }
            }
            else // not a combobox cell
            {
                // if at start or stop row was previously a valid combo value but not changed, set it to
                // user defined.
                if (cell.RowIndex == 2 || cell.RowIndex == 4)
                {
                    // Only base, offset and limit are demoted; +/-, cache buffer and User Defined
                    // are kept.
                    if (gridControl1[cell.RowIndex, 2].Text == TRACE_BUFFER_BASE)
                    {
                        gridControl1[cell.RowIndex, 2].Text = USER_DEFINED;
                    }
                    else if (gridControl1[cell.RowIndex, 2].Text == TRACE_BUFFER_OFFSET)
                    {
                        gridControl1[cell.RowIndex, 2].Text = USER_DEFINED;
                    }
                    else if (gridControl1[cell.RowIndex, 2].Text == TRACE_BUFFER_LIMIT)
                    {
                        gridControl1[cell.RowIndex, 2].Text = USER_DEFINED;
                    }
                }
            }
        }


        /// <summary>
        /// Checks the start combo for the cache buffer label first; any other choice is cast from
        /// the base property's value. As a side effect the current cell moves to the start combo.
        /// </summary>
        public new TRACE_ADDRESS_TYPE StartAddressType
        {
            get
            {
                gridControl1.CurrentCell.MoveTo(2, 2);
                if (FormUtilities.GetComboBoxText(gridControl1) == TRACE_CACHE_BUFFER)
                {
                    return TRACE_ADDRESS_TYPE.TRACE_CACHE_BUFFER;
                }

                return (TRACE_ADDRESS_TYPE)base.StartAddressType;
            }
        }

        /// <summary>
        /// Enables or greys cells using the current cell's combo text, which should belong to the
        /// row just changed. The cache buffer greys the start address, stop address and stop combo.
        /// Single-node mode enables all four cells; all-nodes mode greys the start address and sets
        /// the stop address from the stop type.
        /// </summary>
        private void UpdateCellProperties(int row)
        {
            string text = FormUtilities.GetComboBoxText(gridControl1);
            if (text == TRACE_CACHE_BUFFER)
            {
                SetCellProps(gridControl1[2, 1], false);
                SetCellProps(gridControl1[4, 1], false);
                SetCellProps(gridControl1[4, 2], false);
            }
            else
            {
                if (allNodes)
                {
                    // combo is greyed out when the applyBtn is pressed, but not the entire row because the
                    // counter can be changed.
                    SetCellProps(gridControl1[2, 1], false);

                    // the stop gets special treatment because of the relationship+/-

                    bool bDisabled;
                    if (row == 2)
                    {
                        string stopType = gridControl1[4, 2].Text;
                        // A true value here enables the stop address cell, keeping a +/- byte
                        // count editable, as SetAllNodes does.
                        bDisabled = (stopType == TRACE_BUFFER_PLUS || stopType == TRACE_BUFFER_MINUS);
                    }
                    else
                    {
                        // For the stop row the current combo's index is used instead of the stop
                        // text.
                        int index = FormUtilities.GetComboBoxIndex(gridControl1);
                        bDisabled = (index == 3 || index == 4);
                    }

                    SetCellProps(gridControl1[4, 1], bDisabled);
                    // The stop combo stays enabled; the start combo is left as it is.
                    SetCellProps(gridControl1[4, 2], true);
                }
                else
                {
                    SetCellProps(gridControl1[2, 1], true);
                    SetCellProps(gridControl1[2, 2], true);
                    SetCellProps(gridControl1[4, 1], true);
                    SetCellProps(gridControl1[4, 2], true);
                }
            }
        }

        /// <summary>
        /// Greys and disables the cell when enabled is false, otherwise restores black text and
        /// enables it.
        /// </summary>
        private void SetCellProps(GridStyleInfo style, bool enabled)
        {
            if (enabled == true)
            {
                style.TextColor = Color.Black;
                style.Enabled = true;
            }
            else
            {
                style.TextColor = Color.LightGray;
                style.Enabled = false;
            }
        }

        /// <summary>
        /// Adjust the start address down to a cache line boundary.
        /// </summary>
        /// <param name="startAddress"></param>
        protected void AdjustDownToBoundary(ref ulong startAddress, ulong baseValue)
        {
            // Aligns relative to baseValue, not to absolute zero. If NumBytesPerCacheline were 64
            // with base 0x1000, start 0x1064 gives offset 0x64, remainder 0x24, and a start of
            // 0x1040.
            ulong deltaStart = startAddress - baseValue;
            // round down to a cache line bounday
            deltaStart -= (deltaStart % (ulong)HTTraceUtilities.NumBytesPerCacheline);
            startAddress = baseValue + deltaStart;
        }


        /// <summary>
        /// Adjust the stop address up to a cache line boundary 
        /// </summary>
        /// <param name="startAddress"></param>
        protected void AdjustUpToBoundary(ref ulong startAddress, ulong baseValue)
        {
            // Rounds the offset from baseValue up to the next line multiple and leaves aligned
            // offsets as they are. With 64-byte lines, offset 0x64 has remainder 0x24 and becomes
            // 0x80.
            ulong deltaStop = startAddress - baseValue;
            ulong remainder = deltaStop % (ulong)HTTraceUtilities.NumBytesPerCacheline;
            if (remainder > 0)
            {
                deltaStop += (ulong)HTTraceUtilities.NumBytesPerCacheline - remainder;
            }

            startAddress = baseValue + deltaStop;
        }

        /// <summary>
        /// Args canWrap indicates whether the range can wrap and so get the startAddress and numberOfBytes.
        /// </summary>
        /// <param name="startAddress"></param>
        /// <param name="numberOfBytes"></param>
        /// <returns></returns>
        public bool GetAddressRange(ref ulong startAddress, ref ulong numberOfBytes, bool canWrap)
        {
            // Returns false only when canWrap is false; otherwise it returns true. numberOfBytes
            // is written on the non-wrap path, for a range overlapping the buffer, or as 0 after
            // an exception. If start equals stop, or the range misses the buffer, it keeps its
            // incoming value.
            ulong stopAddress;
            bool needTwoTriggers = true;

            try
            {
                // Resolves absolute bounds. For +, StopAddress is a byte count after the start;
                // for -, it is a count before the start, and the entered start becomes the stop.
                if (StopAddressType == LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS)
                {
                    startAddress = this.StartAddress;
                    stopAddress = startAddress + this.StopAddress;
                }
                else if (StopAddressType == LANLETRA.HDT.HDTLib.TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
                {
                    startAddress = this.StartAddress - this.StopAddress;
                    stopAddress = this.StartAddress;
                }
                else
                {
                    startAddress = this.StartAddress;
                    stopAddress = this.StopAddress;
                }

                if (!canWrap)
                {
                    needTwoTriggers = false;
                    // Without wrapping, only the length is rounded up to whole lines from the
                    // start. With 64-byte lines, start 0x1000 and stop 0x1050 give 0x80 bytes.
                    AdjustUpToBoundary(ref stopAddress, startAddress);
                    numberOfBytes = stopAddress - startAddress;
                }
                else if (startAddress != stopAddress)
                {
                    //
                    // The start and stop address are supplied by the user
                    // and so can be on whatever alignment. The
                    // trigger addresses need to be multiple of cacheline,
                    // so round down for the start and round up for the end
                    // and this way they will never accidently cover too
                    // little.
                    //
                    ulong baseValue = Convert.ToUInt64(GetBaseLimit("TrcBufDramBase[39:24]"), 16);
                    ulong limitValue = Convert.ToUInt64(GetBaseLimit("TrcBufDramLimit[39:24]"), 16);
                    // Only a range overlapping base through limit is adjusted. Otherwise start and
                    // stop stay as resolved and numberOfBytes is not set.
                    if (stopAddress >= baseValue && startAddress <= limitValue)
                    {
                        //
                        // 1. A start address below the base wraps around to the top of the trace buffer.
                        //
                        if (startAddress < baseValue)
                        {
                            // Maps an address d bytes below base to d bytes below the top. With
                            // base 0x1000000 and limit 0x1FFFFFF, a start of 0xFFFFC0 becomes
                            // 0x1FFFFC0.
                            startAddress = limitValue - (baseValue - startAddress) + 1;
                        }

                        //
                        // 1.b A stop address above the limit wraps around to the bottom of the trace buffer.
                        //
                        if (stopAddress > limitValue)
                        {
                            // With the same buffer, stop 0x2000040 becomes 0x2000040 - 0x1FFFFFF +
                            // 0x1000000 = 0x1000041.
                            stopAddress = stopAddress - limitValue + baseValue;
                        }

                        if (stopAddress >= startAddress)
                        {
                            //
                            // 2. adjust start and stop to cache line boundaries
                            //
                            AdjustDownToBoundary(ref startAddress, baseValue);
                            AdjustUpToBoundary(ref stopAddress, baseValue);

                            numberOfBytes = stopAddress - startAddress;
                        }
                        else
                        {
                            //
                            // 3. the range wraps; adjust start and stop to cache line boundaries
                            //
                            AdjustDownToBoundary(ref startAddress, baseValue);
                            AdjustUpToBoundary(ref stopAddress, baseValue);

                            //
                            // calculate wrap across the buffer
                            //
                            numberOfBytes = ((limitValue - startAddress) + 1
                                + (stopAddress - baseValue));
                            // The count is the tail from start through limit plus the head from
                            // base to stop. Start 0x1FFFFC0 and stop 0x1000040 give 0x40 + 0x40 =
                            // 0x80. A start rounded to or past the limit is moved to base.
                            if (startAddress >= limitValue)
                            {
                                startAddress = baseValue;
                            }
                        }

                        //
                        // 4. if stop addr less than base, start and stop outside the tracing range
                        // and nothing has been traced
                        //
                    }
                }
            }
            catch
            {
                // Any exception reports zero bytes, and the return value is whatever
                // needTwoTriggers held at that point.
                numberOfBytes = 0;
            }

            return needTwoTriggers;
        }

    }
}
