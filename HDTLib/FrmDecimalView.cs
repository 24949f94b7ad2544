/*
 * Shows a decimal value as text in a read-only, right-aligned box with a single Close button.
 * Callers pass the text in through SetDecimalValue. On load, focus moves to Close and the caret
 * goes to the end of the text. Close is both the accept and cancel button, so Enter or Escape
 * presses it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for FrmDecimalView.
	/// </summary>
	/// 
    public class FrmDecimalView : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox tbDecimalValue;
        private System.Windows.Forms.Button buClose;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FrmDecimalView()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }

        /// <summary>
        /// Takes the value already formatted as a string and does no parsing.
        /// </summary>
        public void SetDecimalValue(string decVal)
        {
            tbDecimalValue.Text = decVal;
            buClose.Focus();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbDecimalValue = new System.Windows.Forms.TextBox();
            this.buClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbDecimalValue
            // 
            this.tbDecimalValue.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.tbDecimalValue.Location = new System.Drawing.Point(8, 16);
            this.tbDecimalValue.Name = "tbDecimalValue";
            this.tbDecimalValue.ReadOnly = true;
            this.tbDecimalValue.Size = new System.Drawing.Size(306, 20);
            this.tbDecimalValue.TabIndex = 0;
            this.tbDecimalValue.Text = "";
            this.tbDecimalValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // buClose
            // 
            this.buClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buClose.Location = new System.Drawing.Point(239, 43);
            this.buClose.Name = "buClose";
            this.buClose.Size = new System.Drawing.Size(75, 20);
            this.buClose.TabIndex = 1;
            this.buClose.Text = "Close";
            // 
            // FrmDecimalView
            // 
            this.AcceptButton = this.buClose;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buClose;
            this.ClientSize = new System.Drawing.Size(332, 68);
            this.Controls.Add(this.tbDecimalValue);
            this.Controls.Add(this.buClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FrmDecimalView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Decimal Value";
            this.Load += new System.EventHandler(this.FrmDecimalView_Load);
            this.ResumeLayout(false);

        }
        #endregion

        private void FrmDecimalView_Load(object sender, EventArgs e)
        {
            buClose.Focus();
            // A zero-length selection at the end of the text puts the caret there instead of
            // selecting the whole value.
            tbDecimalValue.Select(tbDecimalValue.Text.Length, 0);
        }
    }
}
