/*
 * Modal dialog with a one-cell grid where the user types the value used to fill or reset memory.
 * Init builds a hex edit mask from the bit width and starts the cell at zero. The buttons close
 * the dialog through their DialogResult, after which StrValue returns the cell text unmasked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.HDTLib.Memory
{
	/// <summary>
	/// Dialog asking for the value used to fill or reset memory.
	/// </summary>
	public class FillResetMemForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
        private HDTGridControl gridValue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Constructor with the fill reset value size in bits
        /// </summary>
        /// <param name="valueSizeInBits"></param>
        public FillResetMemForm(int valueSizeInBits)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            Init(valueSizeInBits);
		}
        public string StrValue
        {
            get
            {
                // Depends on Init having set the mask; the text is unmasked with that same mask.
                return HDTMaskEdit.UnmaskedData(gridValue[1, 1].Text, gridValue[1, 1].MaskEdit.Mask);
            }
        }
        /// <summary>
        /// Init dialog with size
        /// </summary>
        /// <param name="valueSizeInBits"></param>
        protected void Init(int valueSizeInBits)
        {
            // Row 0 is the header row, so this text is the caption above the single value cell.
            gridValue[0, 1].Text = "Value to fill/reset this memory";
            gridValue[1, 1].CellType = "HDTViewCell";
            string iMask = HDTMaskEdit.GetHexMask(valueSizeInBits);
            for (int ndx = 4; ndx < iMask.Length; ndx += 4)
            {
               iMask.Insert(ndx, "_");
            }
            gridValue[1, 1].MaskEdit.Mask = iMask;
            // Starts the cell at zero, formatted through the mask.
            gridValue[1, 1].Text = HDTMaskEdit.MaskData("0", iMask);

        }
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FillResetMemForm));
            this.gridValue = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridValue)).BeginInit();
            this.SuspendLayout();
            // 
            // gridValue
            // 
            this.gridValue.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
            this.gridValue.ColCount = 1;
            this.gridValue.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridValue.ColWidths")));
            this.gridValue.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.VS2005;
            this.gridValue.Location = new System.Drawing.Point(8, 8);
            this.gridValue.Name = "gridValue";
            this.gridValue.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gridValue.Properties.RowHeaders = false;
            this.gridValue.RowCount = 1;
            this.gridValue.RowHeights = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridValue.RowHeights")));
            this.gridValue.Size = new System.Drawing.Size(288, 40);
            this.gridValue.TabIndex = 0;
            this.gridValue.Text = "hdtGridControl1";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(24, 56);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(64, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(96, 56);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(64, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            // 
            // FillResetMemForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(304, 85);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.gridValue);
            this.Name = "FillResetMemForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Fill/Reset Memory";
            ((System.ComponentModel.ISupportInitialize)(this.gridValue)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
