/*
 * Edits a hexadecimal value bit by bit in a three-row grid: row 1 labels each group of four
 * columns with its bit range, row 2 holds one hex digit per group, and row 3 holds one checkbox
 * per bit, with the most significant bit leftmost. An InitBitmap overload fills the checkboxes
 * from the input string and then calls ConvertChecksToFields to derive the hex row. After that,
 * edits flow both ways: changing a hex digit rewrites its four checkboxes, and changing checkboxes
 * rewrites the hex digits. Every change ends in DisplayValues, which shows GetAlteredValue in the
 * label. The static ShowBitmap runs the dialog modally and hands back GetAlteredValue as the new
 * string.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Drawing;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Base class for bitmap form
	/// </summary>
	/// <remarks>
	///     This dialog display bits in 1 bit wide fields.
	///     Display top down
	/// </remarks>
	public class HDTBitmapForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buOK;
		private System.Windows.Forms.Button buCancel;
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set by the two-argument InitBitmap from its rounded bit count and split value.
        /// </summary>
        int     MaxBits;
        ulong   valueUpper;
        ulong   valueLower;
        /// <summary>
        /// Row 0 and column 0 are the grid's own header row and column. In rows 1 and 2, each group
        /// of four bit columns is merged into one cell, which is addressed by the group's first
        /// column.
        /// </summary>
        protected HDTGridControl      hdtGridControl1;
        protected System.Windows.Forms.Label labelValue;

        public HDTBitmapForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lays the grid out for a fixed bit width; the two-argument InitBitmap rounds that width
        /// and drops value bits above it.
        /// </summary>
        public HDTBitmapForm(string StringValue, int maxBits)
        {
            InitializeComponent();
            InitBitmap(StringValue, maxBits);
        }

        /// <summary>
        /// Sizes the grid from the string, four checkbox columns per character. InitBitmap is
        /// virtual, so an override in a derived class would run here before that class's own
        /// constructor body.
        /// </summary>
        public HDTBitmapForm(string StringValue)
        {
            InitializeComponent();
            int maxBits = StringValue.Length;
            InitBitmap(StringValue);
        }

        //
        // Convert all the checkbx to hex values
        //

        protected void ConvertChecksToFields()
        {
            int value = 0;

            // Walks the columns in groups of four; either InitBitmap overload sets ColCount to a
            // multiple of four, so index + 3 stays inside the grid.
            for (int index = 1; index <= hdtGridControl1.ColCount; index += 4)
            {
                value = 0;
                for (int bit = index; bit < (index + 4); bit++)
                {
                    // Shifts left before adding so the group's first column ends up as bit 3:
                    // checks 1,0,1,1 give 1, 2, 5, 11, and the digit shown is B. Any text other
                    // than exactly "1", including a tri-state X, counts as 0.
                    value = value << 1;
                    if (hdtGridControl1[3,bit].Text == "1") value += 1;
                }

                // The x1 format gives one lowercase digit; it is uppercased to match the digits
                // GetAlteredValue builds.
                hdtGridControl1[2, index].Text = value.ToString("x1").ToUpper();
            }
            // DisplayValues is virtual, so a derived form decides how the label is refreshed after
            // each conversion.
            DisplayValues();
        }

        public virtual void InitBitmap(string StringValue)
        {
            int fromBit     = 0;
            int toBit       = 0;
            int spacerValue = 0;
            string spacerString = "";

            // Turns off the grid's header row and column so only rows 1 to 3 show.
            hdtGridControl1.Properties.ColHeaders = false;
            hdtGridControl1.Properties.RowHeaders = false;  
	    
            hdtGridControl1.ColCount = StringValue.Length * 4;
            for (int ndx = 1; ndx <= hdtGridControl1.ColCount; ndx++)
            {
                hdtGridControl1.ColWidths[ndx] = 15;
            }
            for (int ndx = 1; ndx <= hdtGridControl1.RowCount; ndx++)
            {
                hdtGridControl1.RowHeights[ndx] = 15;
            }

            // Row 3 is styled as checkboxes; the code below sets and reads their text as "1" or
            // "0".
            hdtGridControl1.RowStyles[3].CellType = "CheckBox";
            hdtGridControl1.RowStyles[3].CheckBoxOptions.FlatLook = false;
            //
            // Write the value
            int byteCount = 0;

            for (int ndx = 1; ndx <= hdtGridControl1.ColCount; ndx += 4)
            {
                // Each input character is one hex digit; a character that is not hex makes Convert
                // throw, which ShowBitmap catches. The digit's bit 3 goes to the group's first
                // column and bit 0 to its last.
                uint uiValue = Convert.ToUInt32(StringValue.Substring(byteCount, 1), 16);
                byteCount++;

                if ((uiValue & 0x8)  > 0)
                    hdtGridControl1[3, ndx].Text = "1";
                else
                    hdtGridControl1[3, ndx].Text = "0";

                if ((uiValue & 0x4)  > 0)
                    hdtGridControl1[3, ndx + 1].Text = "1";
                else
                    hdtGridControl1[3, ndx + 1].Text = "0";

                if ((uiValue & 0x2)  > 0)
                    hdtGridControl1[3, ndx + 2].Text = "1";
                else
                    hdtGridControl1[3, ndx + 2].Text = "0";

                if ((uiValue & 0x1) > 0)
                    hdtGridControl1[3, ndx + 3].Text = "1";
                else
                    hdtGridControl1[3, ndx + 3].Text = "0";
            }

            //
            // Display the Bit offsets
            for (int ndx = 1; ndx <= hdtGridControl1.ColCount; ndx += 4)
            {
                // Merges the group's four columns in rows 1 and 2 so one label and one hex digit
                // span them.
                hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(1, ndx, 1, ndx + 3));
                hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(2, ndx, 2, ndx + 3));
                hdtGridControl1[1, ndx].CellType = "Static";
                hdtGridControl1[2, ndx].HorizontalAlignment = GridHorizontalAlignment.Center;

                spacerValue = 7;
                // Labels count bits from the right: with 32 columns the first group reads 31 and
                // 28, the last 3 and 0.
                fromBit = hdtGridControl1.ColCount - ndx;
                toBit = fromBit - 3;

                // Pads each label to 7 characters between its two numbers: 31 and 28 get three
                // spaces, and 3 and 0 get five.
                spacerValue -= fromBit.ToString().Length;
                spacerValue -= toBit.ToString().Length;

                spacerString = "";
                for (int sx = 0; sx < spacerValue; sx++) spacerString += " ";

                hdtGridControl1[1, ndx].Text = fromBit + spacerString + toBit;
            }
            // Hex values
            ConvertChecksToFields();
            hdtGridControl1.BackColor = SystemColors.Control;
            hdtGridControl1.Properties.BackgroundColor = SystemColors.Control;
        }

        //
        // Will truncate to maxBits
        //
        public void InitBitmap(string StringValue, int maxBits)
        {
            ulong   upper;
            ulong   lower;

            // Splits the hex string into two 64-bit halves: the last 16 digits go to upper, which
            // holds the low-order bits, and any leading digits go to lower. For example, "1"
            // followed by 16 zeros gives upper 0 and lower 1.
            if (StringValue.Length > 16)
            {
                upper = Convert.ToUInt64(StringValue.Substring(StringValue.Length - 16, 16), 16);
                lower = Convert.ToUInt64(StringValue.Substring(0, StringValue.Length - 16), 16);
            }
            else
            {
                // A string of at most 16 digits fits entirely in upper.
                upper = Convert.ToUInt64(StringValue, 16);
                lower = 0;
            }
            //
            // Calculate the headers first
            int fromBit = 0;
            int toBit = 0;
            int spacerValue = 0;
            string spacerString = "";
            ulong compare;

            // Rounds a positive count up to a multiple of 8. For example, 12 becomes 16 and 8 stays 8.
            if (maxBits > 0) maxBits += (8 - maxBits%8) % 8;
            // Widths above 128 are clamped, and a negative width means the full 128 bits; zero
            // stays zero and leaves no columns.
            if (maxBits > 128) maxBits = 128;
            if (maxBits < 0) maxBits = 128;
            MaxBits = maxBits;
            valueLower = upper;
            valueUpper = lower;
            // Hides the header row and column, instead of switching headers off as the
            // one-argument overload does.
            hdtGridControl1.HideCols[0] = true;
            hdtGridControl1.HideRows[0] = true;
            
            hdtGridControl1.ColCount = maxBits;
            for (int ndx = 1; ndx <= hdtGridControl1.ColCount; ndx++)
            {
                hdtGridControl1.ColWidths[ndx] = 15;
            }
            for (int ndx = 1; ndx <= hdtGridControl1.RowCount; ndx++)
            {
                hdtGridControl1.RowHeights[ndx] = 15;
            }

            hdtGridControl1.RowStyles[3].CellType = "CheckBox";
            hdtGridControl1.RowStyles[3].CheckBoxOptions.FlatLook = false;
            //
            // Display the Bit offsets
            for (int ndx = 1; ndx <= maxBits; ndx += 4)
            {
                hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(1, ndx, 1, ndx + 3));
                hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(2, ndx, 2, ndx + 3));
                hdtGridControl1[1, ndx].CellType = "Static";
                hdtGridControl1[2, ndx].HorizontalAlignment = GridHorizontalAlignment.Center;

                spacerValue = 7;
                // Same bit-range labels as the other overload, but computed from maxBits: with 16
                // bits the first group reads 15 and 12.
                fromBit = maxBits - ndx;
                toBit = maxBits - ndx - 3;

                spacerValue -= fromBit.ToString().Length;
                spacerValue -= toBit.ToString().Length;

                spacerString = "";
                for (int sx = 0; sx < spacerValue; sx++) spacerString += " ";

                hdtGridControl1[1, ndx].Text = fromBit + spacerString + toBit;
            }

            //
            // Write the value
            int bitNdx = 1;
            // Columns to the left of the last 64 take their bits from lower, with the shift chosen
            // so column maxBits - 64 gets bit 0. With maxBits 72 and lower 1, columns 1 to 7 get 0
            // and column 8, labelled bit 64, gets 1. This loop does not run for 64 bits or fewer.
            for (; bitNdx <= maxBits - 64; bitNdx++)
            {
                compare = lower >> (maxBits - 64 - bitNdx);
                compare &= 0x01;
                hdtGridControl1[3, bitNdx].Text = compare.ToString();
            }
            // The remaining columns read upper from bit maxBits - bitNdx down to bit 0. Value bits
            // above maxBits are never shown, which is the truncation: "1FF" with 8 bits shows FF.
            for (; bitNdx <= maxBits; bitNdx++)
            {
                compare = upper >> (maxBits - bitNdx);
                compare &= 0x01;
                hdtGridControl1[3, bitNdx].Text = compare.ToString();
            }

            ConvertChecksToFields();
            hdtGridControl1.BackColor = SystemColors.Control;
            hdtGridControl1.Properties.BackgroundColor = SystemColors.Control;

        }
        //
        // Convert the 4 bits in each field to their offset in the checks
        //
        protected void ConvertFieldsToChecks()
        {
            ulong value;
            ulong compare;

            for (int index = 1; index <= hdtGridControl1.ColCount; index += 4)
            {
                // Reads the group's digit from row 2; text that is not hex makes Convert throw,
                // and nothing here catches it. Only bits 3 to 0 of the parsed value are copied, so
                // a digit text of "1F" sets all four checks.
                value = Convert.ToUInt64(hdtGridControl1[2, index].Text, 16);
                for (int ndx = 0; ndx < 4; ndx++)
                {
                    // ndx 0 takes bit 3 into the group's first column, the same order
                    // ConvertChecksToFields reads in.
                    compare = value >> (3 - ndx);
                    compare &= 0x0001;
                    if (compare == 0x0001)
                        hdtGridControl1[3, index+ndx].Text = "1";
                    else
                        hdtGridControl1[3, index+ndx].Text = "0";
                }
            }
            DisplayValues();

        }

        //
        // Convert the 4 bits in each field to their offset in the checks
        //
        protected void ConvertFieldToChecks(int field, string strVal)
        {
            ulong value;
            ulong compare;

            // The checkboxes written are field to field + 3; the validate handler passes the
            // current cell's column here.
            int index = field;
            // Parses strVal rather than the row 2 cell, so the checkboxes follow the text under
            // validation. Parsing happens before any write, so a bad string changes no checkbox.
            value = Convert.ToUInt64(strVal, 16);
            for (int ndx = 0; ndx < 4; ndx++)
            {
                compare = value >> (3 - ndx);
                compare &= 0x0001;
                if (compare == 0x0001)
                    hdtGridControl1[3, index+ndx].Text = "1";
                else
                    hdtGridControl1[3, index+ndx].Text = "0";
            }
            DisplayValues();
        }

		protected override void Dispose( bool disposing )
		{
			// Releases designer-created components only when called through Dispose, not from a
			// finalizer.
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HDTBitmapForm));
            this.buOK = new System.Windows.Forms.Button();
            this.buCancel = new System.Windows.Forms.Button();
            this.hdtGridControl1 = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.labelValue = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).BeginInit();
            this.SuspendLayout();
            // 
            // buOK
            // 
            this.buOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buOK.Location = new System.Drawing.Point(552, 88);
            this.buOK.Name = "buOK";
            this.buOK.TabIndex = 1;
            this.buOK.Text = "OK";
            this.buOK.Click += new System.EventHandler(this.buOK_Click);
            // 
            // buCancel
            // 
            this.buCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buCancel.Location = new System.Drawing.Point(640, 88);
            this.buCancel.Name = "buCancel";
            this.buCancel.TabIndex = 2;
            this.buCancel.Text = "Cancel";
            this.buCancel.Click += new System.EventHandler(this.buCancel_Click);
            // 
            // hdtGridControl1
            // 
            this.hdtGridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.hdtGridControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
            this.hdtGridControl1.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("hdtGridControl1.Data")));
            this.hdtGridControl1.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.VS2005;
            this.hdtGridControl1.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_128BIT;
            this.hdtGridControl1.Location = new System.Drawing.Point(8, 8);
            this.hdtGridControl1.Name = "hdtGridControl1";
            this.hdtGridControl1.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.hdtGridControl1.RowCount = 3;
            this.hdtGridControl1.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
            this.hdtGridControl1.ShowCurrentCellBorderBehavior = Syncfusion.Windows.Forms.Grid.GridShowCurrentCellBorder.GrayWhenLostFocus;
            this.hdtGridControl1.Size = new System.Drawing.Size(704, 64);
            this.hdtGridControl1.TabIndex = 3;
            this.hdtGridControl1.Text = "hdtGridControl1";
            this.hdtGridControl1.ThemesEnabled = true;
            this.hdtGridControl1.CurrentCellChanged += new System.EventHandler(this.hdtGridControl1_CurrentCellChanged);
            this.hdtGridControl1.CurrentCellValidateString += new Syncfusion.Windows.Forms.Grid.GridCurrentCellValidateStringEventHandler(this.hdtGridControl1_CurrentCellValidateString);
            // 
            // labelValue
            // 
            this.labelValue.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelValue.Location = new System.Drawing.Point(8, 88);
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new System.Drawing.Size(400, 45);
            this.labelValue.TabIndex = 4;
            // 
            // HDTBitmapForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(720, 118);
            this.Controls.Add(this.buCancel);
            this.Controls.Add(this.buOK);
            this.Controls.Add(this.labelValue);
            this.Controls.Add(this.hdtGridControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(1500, 152);
            this.MinimumSize = new System.Drawing.Size(0, 152);
            this.Name = "HDTBitmapForm";
            this.Text = "Bitmap Dialog";
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void hdtGridControl1_CurrentCellValidateString(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellValidateStringEventArgs e)
        {
            try
            {
                // Runs for every validated edit. The parse exceptions Convert can raise cancel the
                // validation instead of leaving the handler.
                ConvertFieldToChecks(hdtGridControl1.CurrentCell.ColIndex, e.Text);
            }
            catch (FormatException)
            {
                e.Cancel = true;
            }
            catch (ArgumentException)
            {
                e.Cancel = true;
            }
            catch (OverflowException)
            {
                e.Cancel = true;
            }
        }

        private void hdtGridControl1_CurrentCellChanged(object sender, System.EventArgs e)
        {
            // A change in row 2 pushes the digits into the checkboxes, and a change in row 3 pulls
            // the checkboxes back into digits, so the two rows stay in step whichever one was
            // edited.
            if (hdtGridControl1.CurrentCell.RowIndex == 2) ConvertFieldsToChecks();
            if (hdtGridControl1.CurrentCell.RowIndex == 3) ConvertChecksToFields();
            DisplayValues();
        }
        /// <summary>
        /// Get new bitmask value
        /// </summary>
        /// <returns></returns>
        protected virtual string GetAlteredValue()
        {
            int iVal = 0;
            string retStr = "";

            for (int ndx = 1; ndx <= hdtGridControl1.ColCount; ndx += 4)
            {
                // Rebuilds one digit per group with the first column as bit 3: checks 1,0,1,1 give
                // B. Convert.ToByte throws on text that is not a number, such as a tri-state X;
                // the derived form's override catches that case.
                iVal = Convert.ToByte(hdtGridControl1[3,ndx].Text) << 3;
                iVal |= Convert.ToByte(hdtGridControl1[3,ndx+1].Text) << 2;
                iVal |= Convert.ToByte(hdtGridControl1[3,ndx+2].Text) << 1;
                iVal |= Convert.ToByte(hdtGridControl1[3,ndx+3].Text);

                // The X format is uppercase, and the result has ColCount / 4 digits in all.
                retStr += iVal.ToString("X");
            }
            return retStr;
        }
        /// <summary>
        /// Click OK, dialog status to DialogResult.OK
        /// </summary>
        protected void buOK_Click(object sender, System.EventArgs e)
        {
            // ShowBitmap reads the altered value after ShowDialog returns.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void buCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        /// <summary>
        /// Show the bitmap form
        /// </summary>
        /// <param name="bitmapValue"></param>
        /// <returns></returns>
        public static DialogResult ShowBitmap(ref string bitmapValue)
        {
            try
            {
                // Uses the one-string constructor, so the dialog shows exactly four bits per input
                // digit.
                HDTBitmapForm frmBitmap = new HDTBitmapForm(bitmapValue);
                DialogResult res = frmBitmap.ShowDialog();
                // The altered value is read back whether the user chose OK or Cancel, so callers
                // must check the returned result before trusting it.
                bitmapValue = frmBitmap.GetAlteredValue();

                return res;
            }
            catch (Exception e)
            {
                // Any failure, such as a non-hex input digit, is written to the console;
                // bitmapValue is then replaced with a fixed literal and Cancel is returned.
                System.Console.WriteLine("Error:" + e.ToString());
                bitmapValue = "DEADBEEF";

                return DialogResult.Cancel;
            }
        }
        /// <summary>
        /// Override to display values
        /// </summary>
        public virtual void DisplayValues()
        {
            // Shows the current value with a 0x prefix; derived forms may override this to display
            // it differently.
            this.labelValue.Text = "0x" + this.GetAlteredValue();
        }
	}
}
