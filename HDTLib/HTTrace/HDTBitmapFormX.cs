/*
 * Bitmap dialog whose input may contain the digit X for bits that are not known. When tri-state
 * display is on, each X becomes four checkboxes in their third state, and GetAlteredValue turns
 * any group it cannot read as numbers back into X. The constructor is private, so the static
 * ShowBitmap is the only way in. It builds the form through the base's parameterless constructor,
 * so the flag is already set when the overridden InitBitmap runs.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Drawing;
using System.Drawing;

namespace LANLETRA.HDT.HDTLib.HTTrace
{
    public class HDTBitmapFormX : HDTBitmapForm
    {
        /// <summary>
        /// When false, X digits and unreadable checkbox groups are both treated as 0.
        /// </summary>
        public bool m_showTriState = false;

        private HDTBitmapFormX(string stringValue, bool showTriState)
            : base()
        {
            // Set before the bitmap is built, so an X digit is shown as X.
            m_showTriState = showTriState;
            InitBitmap(stringValue);
        }

        /// <summary>
        /// Same flow as the base ShowBitmap: the altered value is read back whichever button was
        /// pressed, and any exception yields a fixed literal and Cancel.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowBitmap(ref string bitmapValue, bool showTriState)
        {
            try
            {
                HDTBitmapFormX frmBitmap = new HDTBitmapFormX(bitmapValue, showTriState);
                DialogResult res = frmBitmap.ShowDialog();
                bitmapValue = frmBitmap.GetAlteredValue();

                return res;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error:" + e.ToString());
                bitmapValue = "DEADBEEF";

                return DialogResult.Cancel;
            }
        }

        public override void InitBitmap(string stringValue)
        {
            int fromBit = 0;
            int toBit = 0;
            int spacerValue = 0;
            string spacerString = "";

            hdtGridControl1.Properties.ColHeaders = false;
            hdtGridControl1.Properties.RowHeaders = false;

            hdtGridControl1.ColCount = stringValue.Length * 4;
            for (int ndx = 1; ndx <= hdtGridControl1.ColCount; ndx++)
            {
                hdtGridControl1.ColWidths[ndx] = 15;
            }
            for (int ndx = 1; ndx <= hdtGridControl1.RowCount; ndx++)
            {
                hdtGridControl1.RowHeights[ndx] = 15;
            }

            hdtGridControl1.RowStyles[3].CellType = "CheckBox";
            // Lets row 3 checkboxes take a third state only when tri-state display is requested.
            hdtGridControl1.RowStyles[3].TriState = m_showTriState;
            hdtGridControl1.RowStyles[3].CheckBoxOptions.FlatLook = false;
            //
            // Write the value
            int byteCount = 0;

            for (int ndx = 1; ndx <= hdtGridControl1.ColCount; ndx += 4)
            {
                string strValue = stringValue.Substring(byteCount, 1);
                uint uiValue = 0;
                try
                {
                    // A character that is not a hex digit parses as 0 instead of throwing. Only an
                    // exact uppercase X can become X; a lowercase x or any other character gives
                    // four zeros.
                    uiValue = Convert.ToUInt32(strValue, 16);
                }
                catch
                {
                    uiValue = 0;
                }
                byteCount++;

                // An X parses as 0, so none of its bits tests as set, and with tri-state all four
                // columns get X: "1X" shows 0001XXXX.
                if ((uiValue & 0x8) > 0)
                    hdtGridControl1[3, ndx].Text = "1";
                else if (m_showTriState && strValue == "X")
                    hdtGridControl1[3, ndx].Text = "X";
                else
                    hdtGridControl1[3, ndx].Text = "0";

                if ((uiValue & 0x4) > 0)
                    hdtGridControl1[3, ndx + 1].Text = "1";
                else if (m_showTriState && strValue == "X")
                    hdtGridControl1[3, ndx + 1].Text = "X";
                else
                    hdtGridControl1[3, ndx + 1].Text = "0";

                if ((uiValue & 0x2) > 0)
                    hdtGridControl1[3, ndx + 2].Text = "1";
                else if (m_showTriState && strValue == "X")
                    hdtGridControl1[3, ndx + 2].Text = "X";
                else
                    hdtGridControl1[3, ndx + 2].Text = "0";

                if ((uiValue & 0x1) > 0)
                    hdtGridControl1[3, ndx + 3].Text = "1";
                else if (m_showTriState && strValue == "X")
                    hdtGridControl1[3, ndx + 3].Text = "X";
                else
                    hdtGridControl1[3, ndx + 3].Text = "0";
            }

            //
            // Display the Bit offsets
            for (int ndx = 1; ndx <= hdtGridControl1.ColCount; ndx += 4)
            {
                hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(1, ndx, 1, ndx + 3));
                hdtGridControl1.CoveredRanges.Add(GridRangeInfo.Cells(2, ndx, 2, ndx + 3));
                hdtGridControl1[1, ndx].CellType = "Static";
                hdtGridControl1[2, ndx].HorizontalAlignment = GridHorizontalAlignment.Center;

                spacerValue = 7;
                // Labels and covered ranges are built the same way as in the base class.
                fromBit = hdtGridControl1.ColCount - ndx;
                toBit = fromBit - 3;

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

        /// <summary>
        /// Get new bitmask value
        /// </summary>
        /// <returns></returns>
        protected override string GetAlteredValue()
        {
            int iVal = 0;
            string retStr = "";

            for (int ndx = 1; ndx <= hdtGridControl1.ColCount; ndx += 4)
            {
                try
                {
                    // A check holding X makes Convert.ToByte throw, and the catch replaces the
                    // whole group's digit: with tri-state the checks X,1,0,0 give X, otherwise 0.
                    // The grid's hex row still shows 0 for such a group, because
                    // ConvertChecksToFields counts only "1" as set.
                    iVal = Convert.ToByte(hdtGridControl1[3, ndx].Text) << 3;
                    iVal |= Convert.ToByte(hdtGridControl1[3, ndx + 1].Text) << 2;
                    iVal |= Convert.ToByte(hdtGridControl1[3, ndx + 2].Text) << 1;
                    iVal |= Convert.ToByte(hdtGridControl1[3, ndx + 3].Text);

                    retStr += iVal.ToString("X");
                }
                catch
                {
                    if (m_showTriState)
                        retStr += "X";
                    else
                        retStr += "0";
                }
            }
            return retStr;
        }
    }
}
