/*
 * Dialog that lists the subfields of a grid value as rows of name, start bit, end bit and an
 * editable value. ShowSubfields is the only way in. It builds the form around a copy of the given
 * HDTGridTextBoxObject and fills the grid. It shows the dialog only when there is at least one
 * row, and returns the copy's Data when OK was pressed and the copy is DIRTY. Each value cell's
 * object is built from its subfield and the copy, so the caller's own object is never handed to
 * the grid.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for FrmRegFields.
	/// </summary>
	public class FrmRegFields : System.Windows.Forms.Form
	{
	    private System.Windows.Forms.Button buCancel;
	    private System.Windows.Forms.Button buOK;
	    private HDTGridControl gcRegFields;
	    private System.Windows.Forms.Panel paRegFields;
		private HDTGridTextBoxObject m_gridObject;
	    private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="gridObject">The grid object whose subfields are shown</param>
		private FrmRegFields(HDTGridTextBoxObject gridObject)
		{
			InitializeComponent();
			gcRegFields = new HDTGridControl();
			paRegFields.Controls.Add(gcRegFields);
			gcRegFields.ColCount = 4;
			gcRegFields.Dock = DockStyle.Fill;
			// Column 0 is the row header column and is hidden; row 0 carries the captions, so data
			// rows start at 1.
			gcRegFields.HideCols[0] = true;
			gcRegFields[0,1].Text = "Name";
			gcRegFields[0,2].Text = "Start Bit";
			gcRegFields[0,3].Text = "End Bit";
			gcRegFields[0,4].Text = "Value";

			Text = gridObject.Name + " Subfields";

			// Working on a copy lets Cancel discard changes; the caller sees them only through the
			// return value of ShowSubfields.
			m_gridObject = gridObject.Copy() as HDTGridTextBoxObject;
			FillSubFields();
		}

	    /// <summary>
	    /// Clean up any resources being used.
	    /// </summary>
	    protected override void Dispose( bool disposing )
	    {
	        if( disposing )
	        {
	            if (components != null) 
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
		    this.buOK = new System.Windows.Forms.Button();
		    this.buCancel = new System.Windows.Forms.Button();
		    this.paRegFields = new System.Windows.Forms.Panel();
		    this.SuspendLayout();
		    // 
		    // buOK
		    // 
		    this.buOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		    this.buOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		    this.buOK.Location = new System.Drawing.Point(254, 326);
		    this.buOK.Name = "buOK";
		    this.buOK.Size = new System.Drawing.Size(80, 22);
		    this.buOK.TabIndex = 1;
		    this.buOK.Text = "OK";
		    // 
		    // buCancel
		    // 
		    this.buCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		    this.buCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		    this.buCancel.Location = new System.Drawing.Point(343, 326);
		    this.buCancel.Name = "buCancel";
		    this.buCancel.Size = new System.Drawing.Size(80, 22);
		    this.buCancel.TabIndex = 2;
		    this.buCancel.Text = "Cancel";
		    // 
		    // paRegFields
		    // 
		    this.paRegFields.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
		    this.paRegFields.Location = new System.Drawing.Point(0, 0);
		    this.paRegFields.Name = "paRegFields";
		    this.paRegFields.Size = new System.Drawing.Size(428, 322);
		    this.paRegFields.TabIndex = 3;
		    // 
		    // FrmRegFields
		    // 
		    this.AcceptButton = this.buOK;
		    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		    this.CancelButton = this.buCancel;
		    this.ClientSize = new System.Drawing.Size(428, 349);
		    this.Controls.AddRange(new System.Windows.Forms.Control[] {
		        this.paRegFields,
		        this.buCancel,
		        this.buOK});
		    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
		    this.MaximizeBox = false;
		    this.Name = "FrmRegFields";
		    this.ShowInTaskbar = false;
		    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		    this.Text = "Register Fields";
		    this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Puts the individual fields of the whole register in the grid
		/// On the "Read" row, the individual fields of the register are
		/// put in the grid</summary>
		private void FillSubFields()
		{
			// Clearing first means a value without displayable subfields leaves zero rows, which
			// ShowSubfields takes as nothing to show.
			gcRegFields.RowCount = 0;
			if(m_gridObject.TargetData is ITargetValueWithSubFields 
				&& ((ITargetValueWithSubFields)m_gridObject.TargetData).DisplayableFields.Count > 0)
			{
				ITargetValueWithSubFields writeSubfields = m_gridObject.TargetData as ITargetValueWithSubFields;
				gcRegFields.RowCount = writeSubfields.DisplayableFields.Count;
				// Field i goes to row i+1 because row 0 holds the captions; for three fields, rows
				// 1 to 3 are filled.
				for(int i=0;i<gcRegFields.RowCount;i++)
				{
					ISubField subField = writeSubfields.DisplayableFields[i] as ISubField;
					gcRegFields[i+1,1].Text = subField.Name;
					gcRegFields[i+1,1].BackColor = BackColor = SystemColors.Control;
					gcRegFields[i+1,1].Enabled = false;
					gcRegFields[i+1,1].ReadOnly = true;
					gcRegFields[i+1,2].Text = subField.StartBit.ToString();
					gcRegFields[i+1,2].BackColor = BackColor = SystemColors.Control;
					gcRegFields[i+1,2].HorizontalAlignment = GridHorizontalAlignment.Center;
					gcRegFields[i+1,2].Enabled = false;
					gcRegFields[i+1,2].ReadOnly = true;
					gcRegFields[i+1,3].Text = subField.EndBit.ToString();
					gcRegFields[i+1,3].BackColor = BackColor = SystemColors.Control;
					gcRegFields[i+1,3].HorizontalAlignment = GridHorizontalAlignment.Center;
					gcRegFields[i+1,3].Enabled = false;
					gcRegFields[i+1,3].ReadOnly = true;

					HDTGridObject temp;
					// The editor follows the field: a 1-bit field gets a check box, a field with
					// listed values a combo box, anything else a text box.
					if(subField.ValueSizeInBits == 1)
					{
						temp = new HDTGridCheckBoxObject(subField, m_gridObject);
					}
					else if ( subField.FieldValues.Count > 0 )
					{
						temp = new HDTGridComboBoxObject(subField, m_gridObject);
					}
					else
					{
						temp = new HDTGridTextBoxObject(subField, m_gridObject);
					}

					gcRegFields.AddHDTGridObject(i+1,4,temp);
					temp.FieldData = m_gridObject;
				}

				gcRegFields.ColWidths[1] = 150;
				gcRegFields.ColWidths[2] = 40;
				gcRegFields.ColWidths[3] = 35;
				gcRegFields.ColWidths[4] = 150;
				// Row heights are fitted to the content of columns 1 to 4 once the widths are
				// fixed.
				gcRegFields.RowHeights.ResizeToFit(GridRangeInfo.Cols(1, 4));
			}
		}

		/// <summary>
		/// This function calls to display a view of the subfields of a 
		/// special function; writeable, special function, and compound function
		/// </summary>
		/// <param name="gridObject">the CellObject associated with the cell involked the dialog form</param>
		/// <returns>The modified data, or null</returns>
		public static string ShowSubfields(HDTGridTextBoxObject gridObject)
		{
			FrmRegFields dialog = new FrmRegFields(gridObject);
			// With no rows the dialog is never shown and null is returned.
			if(dialog.gcRegFields.RowCount > 0)
			{
				if(dialog.ShowDialog() == DialogResult.OK)
				{
					// OK without a change also yields null, so null means cancelled, nothing to
					// show, or unchanged.
					if(dialog.m_gridObject.DataState == VALUE_STATUS.DIRTY)
						return dialog.m_gridObject.Data;
				}
			}
			return null;
		}
	}
}
