/*
 * Renders a masked grid text box cell, handling keystrokes, deletions, clipboard operations and
 * cell exit itself. Each handler finds the cell's style, takes an HDTGridTextBoxObject from its
 * Tag when there is one, and uses the style's mask or, when that is empty, the Tag's mask.
 * HDTMaskEdit strips the mask before an edit and puts it back afterwards. The edited value then
 * goes into the Tag object through ChangeData or Data, the object's DataState picks the text
 * color, and the style's Text is copied from the text box. Cutting is turned off.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using Syncfusion.Windows.Forms.Grid;

#endregion

namespace LANLETRA.HDT.HDTLib {
    public class HDTViewCellRenderer : GridTextBoxCellRenderer {
        public HDTViewCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

        /// <summary>
        /// Backspace and Delete are handled here. While editing, one unmasked character next to the
        /// caret is removed; otherwise the whole cell is reset to an empty masked value. Both keys
        /// are marked handled even when nothing changed, so the base class never applies its own
        /// deletion.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete) {
                GridCurrentCell currentCell = Grid.CurrentCell;
                GridStyleInfo cell = Grid.Model[currentCell.RowIndex, currentCell.ColIndex];
                HDTGridTextBoxObject cellInfo = null;
                if (cell.Tag != null && cell.Tag is HDTGridTextBoxObject) cellInfo = cell.Tag as HDTGridTextBoxObject;

                if (!cell.ReadOnly && cell.CellModel is HDTViewCell) {
                    if (cellInfo == null || cellInfo.AccessPriv != ACCESS_RIGHT.READONLY) {
                        string mask = cell.MaskEdit.Mask;
                        // The Tag's mask is used only when the style has no mask of its own.
                        if (mask == null || mask.Length == 0) if (cellInfo != null) mask = cellInfo.Mask;
                        if (mask != null && mask.Length > 0) {
                            int position = TextBox.SelectionStart;
                            // Position is passed by ref and afterwards indexes the unmasked text,
                            // so it counts unmasked characters from here on.
                            string unmaskTxt = HDTMaskEdit.UnmaskPartialData(TextBox.Text, mask, ref position);
                            // Backspace at the start or Delete at the end changes nothing;
                            // while editing, Delete compares against the unmasked text,
                            // otherwise against the displayed text.
                            if (e.KeyCode == Keys.Back && position > 0 || e.KeyCode == Keys.Delete && position < (currentCell.IsEditing ? unmaskTxt.Length : TextBox.TextLength)) {
                                if (currentCell.IsEditing == true) {
                                    // Backspace removes the character before the caret, so the
                                    // index steps back first; Delete removes the character at the
                                    // caret. Example: unmasked "ABCD" with position 2 and
                                    // Backspace gives position 1 and "ACD".
                                    if (e.KeyCode == Keys.Back) position--;
                                    unmaskTxt = unmaskTxt.Substring(0, position) + unmaskTxt.Substring(position + 1, unmaskTxt.Length - position - 1);
                                    // Masking again moves position back to a place in the masked
                                    // text, so the caret set below stays on the edit point.
                                    TextBox.Text = HDTMaskEdit.MaskPartialData(unmaskTxt, mask, ref position);
                                } else {
                                    TextBox.Text = HDTMaskEdit.MaskData("", mask);
                                    position = 0;
                                }

                                TextBox.SelectionStart = position;

                                if (cellInfo != null) {
                                    // The Tag object receives the unmasked value in the grid's
                                    // display type, which lets it update DataState and the text
                                    // color.
                                    cellInfo.ChangeData(HDTMaskEdit.UnmaskedDisplayType(TextBox.Text, mask, (Grid as HDTGridControl).DisplayType), position);
                                    cell.TextColor = HDTColor.GetTextColor(cellInfo.DataState);
                                }

                                cell.Text = TextBox.Text;
                                ValidateString(cell.Text);
                            }
                        }
                    }
                }

                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Typed characters are checked against the mask at the caret. Control characters, input
        /// into a full box and characters the mask rejects are swallowed. An accepted character is
        /// inserted into the masked text and pushed into the Tag object.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e) {
            GridCurrentCell currentCell = Grid.CurrentCell;
            GridStyleInfo cell = Grid.Model[currentCell.RowIndex, currentCell.ColIndex];
            HDTGridTextBoxObject cellInfo = null;
            if (cell.Tag != null && cell.Tag is HDTGridTextBoxObject) cellInfo = cell.Tag as HDTGridTextBoxObject;

            if (!cell.ReadOnly && cell.CellModel is HDTViewCell && (cellInfo == null || cellInfo.AccessPriv != ACCESS_RIGHT.READONLY)) {
                string mask = cell.MaskEdit.Mask;
                if (mask == null || mask.Length == 0) if (cellInfo != null) mask = cellInfo.Mask;

                if (char.IsControl(e.KeyChar)) {
                    e.Handled = true;
                } else if (TextBox.SelectionStart == TextBox.MaxLength && TextBox.SelectionStart != 0) {
                    // Check if we've reached maximum length
                    e.Handled = true;
                } else {
                    char c = e.KeyChar;
                    int curPos = TextBox.SelectionStart;
                    // The raw caret index is mapped to a mask position, which decides both
                    // uppercasing and validation.
                    int validPos = HDTMaskEdit.GetValidPosition(TextBox.Text.Length, curPos, mask);
                    if (mask != null && validPos < mask.Length) {
                        if (mask.Substring(validPos, 1) == "H") c = char.ToUpper(c);
                    }

                    if (HDTMaskEdit.ValidInput(c, validPos, mask)) {
                        // The first keystroke at the start of a cell that is not being edited
                        // replaces the old content instead of inserting into it.
                        if (currentCell.IsEditing == false && curPos == 0) {
                            TextBox.Text = "";
                            TextBox.SelectionStart = 0;
                        }

                        TextBox.Text = HDTMaskEdit.AddToMaskedData(TextBox.Text, mask, c, ref curPos);
                        TextBox.SelectionStart = curPos;

                        if (cellInfo != null) {
                            // UnmaskedPosition gives the unmasked caret index after the insert;
                            // subtracting one points at the character just typed.
                            cellInfo.ChangeData(HDTMaskEdit.UnmaskedDisplayType(TextBox.Text, mask, (Grid as HDTGridControl).DisplayType), HDTMaskEdit.UnmaskedPosition(mask, curPos) - 1);
                            cell.TextColor = HDTColor.GetTextColor(cellInfo.DataState);
                            // Once the data is dirty, a cell painted in the difference color goes
                            // back to a white background.
                            if (cellInfo.DataState == VALUE_STATUS.DIRTY && cell.BackColor == HDTColor.DifferenceColor) cell.BackColor = Color.White;
                        }

                        cell.Text = TextBox.Text;
                        e.Handled = true;

                        ValidateString(cell.Text);

                        // When the caret reaches the end of the mask, focus moves to the next cell
                        // on the right.
                        if (TextBox.SelectionStart == mask.Length) CurrentCell.MoveRight();
                    } else {
                        e.Handled = true;
                    }
                }
            } else {
                e.Handled = true;
            }

            base.OnKeyPress(e);
        }

        /// <summary>
        /// When the cell loses focus, its text is unmasked and masked again so that a partly typed
        /// value is shown in full mask form. This is skipped while the Tag object is still in its
        /// INITIAL state, and the text is written only if it actually changes.
        /// </summary>
        protected override void OnDeactived(int rowIndex, int colIndex) {
            GridStyleInfo cell = Grid.Model[rowIndex, colIndex];
            if (cell.CellModel is HDTViewCell) {
                HDTGridTextBoxObject cellInfo = null;
                if (cell.Tag != null && cell.Tag is HDTGridTextBoxObject) cellInfo = cell.Tag as HDTGridTextBoxObject;

                string mask = cell.MaskEdit.Mask;
                if (mask == null || mask.Length == 0) if (cellInfo != null) mask = cellInfo.Mask;

                if (mask != null && (mask.Length > 0 || TextBox.Text.Length != mask.Length)) {
                    if (cellInfo == null || cellInfo.DataState != VALUE_STATUS.INITIAL) {
                        // Pos exists only to fill the ref parameter; the reformat always starts
                        // from the beginning.
                        int pos = 0;
                        string txt = HDTMaskEdit.UnmaskPartialData(TextBox.Text, mask, ref pos);
                        txt = HDTMaskEdit.MaskData(txt, mask);
                        if (TextBox.Text != txt) {
                            TextBox.Text = txt;
                            cell.Text = TextBox.Text;
                        }
                    }
                }
            }
            base.OnDeactived(rowIndex, colIndex);
        }

        /// <summary>
        /// Clipboard text is uppercased and filtered to the characters that HDTMaskEdit accepts for
        /// mask "H". The paste counts as done only if something remains. A writable HDTViewCell
        /// with no usable text returns false without falling back to the base paste.
        /// </summary>
        public override bool Paste() {
            bool result = false;
            GridCurrentCell currentCell = Grid.CurrentCell;
            GridStyleInfo cell = Grid.Model[currentCell.RowIndex, currentCell.ColIndex];
            if (!cell.ReadOnly && cell.CellModel is HDTViewCell) {
                string text = "";
                if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text)) {
                    text = Clipboard.GetDataObject().GetData(DataFormats.Text).ToString();
                    text = text.ToUpper();

                    char[] data = text.ToCharArray();
                    text = "";
                    for (int i = 0; i < data.Length; i++) if (HDTMaskEdit.ValidInput(data[i], 0, "H")) text += data[i];

                    result = text.Length > 0;
                }

                if (result) Paste(cell, text, (Grid as HDTGridControl).DisplayType);
            } else
                result = base.Paste();

            return result;
        }

        /// <summary>
        /// A Tag object's mask replaces the style's mask. A read-only Tag gives an empty mask,
        /// which matches neither branch, so the cell is left unchanged.
        /// </summary>
        public static void Paste(GridStyleInfo cell, string data, DataDisplayType displayType) {
            string mask = cell.MaskEdit.Mask;
            HDTGridTextBoxObject cellInfo = null;
            if (cell.Tag is HDTGridTextBoxObject) {
                cellInfo = cell.Tag as HDTGridTextBoxObject;
                if (cellInfo.AccessPriv == ACCESS_RIGHT.READONLY)
                    mask = "";
                else
                    mask = cellInfo.Mask;
            }

            // For "H" masks with a Tag object, the unmasked data is stored and the display text is
            // built for the display type; without a Tag, the text is only masked.
            if (mask.IndexOf('H') != -1) {
                if (cellInfo != null) {
                    data = HDTMaskEdit.UnmaskedData(data, mask);
                    cellInfo.Data = data;
                    cell.Text = HDTMaskEdit.GetDisplayData(data, displayType, mask);
                    cell.TextColor = HDTColor.GetTextColor(cellInfo.DataState);
                } else {
                    cell.Text = HDTMaskEdit.MaskData(data, mask);
                }
            } else if (mask == "B") {
                // Only the last character is read, as a hex digit, and its lowest bit becomes "0"
                // or "1". Example: "3F" gives F = 15, which is odd, so the result is "1".
                int num = Convert.ToInt32(data.Substring(data.Length - 1), 16);
                data = "0";
                if ((num & 1) == 1) data = "1";
                cell.Text = data;
                if (cellInfo != null) {
                    cellInfo.Data = data;
                    cell.TextColor = HDTColor.GetTextColor(cellInfo.DataState);
                }
            }
        }

        /// <summary>
        /// Copies the stored unmasked Tag data, or else the text box with its mask removed. The
        /// base copy runs only when neither is available.
        /// </summary>
        public override bool Copy() {
            bool result = false;
            GridCurrentCell currentCell = Grid.CurrentCell;
            GridStyleInfo cell = Grid.Model[currentCell.RowIndex, currentCell.ColIndex];

            if (cell.CellModel is HDTViewCell) {
                string text = null;
                if (cell.Tag is HDTGridTextBoxObject)
                    text = (cell.Tag as HDTGridTextBoxObject).Data;
                else if (cell.MaskEdit.Mask != null && cell.MaskEdit.Mask.Length > 0)
                    text = HDTMaskEdit.UnmaskedData(TextBox.Text, cell.MaskEdit.Mask);
                if (text != null) {
                    Clipboard.SetDataObject(text);
                    result = true;
                }
            }

            if (!result) result = base.Copy();

            return result;
        }

        /// <summary>
        /// Cutting is never offered for this cell type.
        /// </summary>
        public override bool CanCut() {
            return false;
        }
    }
}
