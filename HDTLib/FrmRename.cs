/*
 * Modal rename dialog that shows the current name read-only next to an editable copy and, after
 * OK, offers the entered text through NewName. OK is refused while the new name is empty.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for Rename.
	/// </summary>
    public class FrmRename : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblOldName;
        private System.Windows.Forms.Label lblNewName;
        private System.Windows.Forms.TextBox txtOldName;
        private System.Windows.Forms.TextBox txtNewName;
        private System.Windows.Forms.Button butOK;
        private System.Windows.Forms.Button butCancel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FrmRename(string oldName)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The new name starts as the old one and is fully selected, so typing replaces it and
            // OK without edits returns the same name.
            txtOldName.Text = oldName;
            txtNewName.Text = oldName;
            txtNewName.SelectAll();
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
            this.lblOldName = new System.Windows.Forms.Label();
            this.txtOldName = new System.Windows.Forms.TextBox();
            this.txtNewName = new System.Windows.Forms.TextBox();
            this.lblNewName = new System.Windows.Forms.Label();
            this.butOK = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblOldName
            // 
            this.lblOldName.Location = new System.Drawing.Point(32, 32);
            this.lblOldName.Name = "lblOldName";
            this.lblOldName.Size = new System.Drawing.Size(64, 23);
            this.lblOldName.TabIndex = 0;
            this.lblOldName.Text = "Old Name:";
            this.lblOldName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtOldName
            // 
            this.txtOldName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtOldName.Enabled = false;
            this.txtOldName.Location = new System.Drawing.Point(144, 32);
            this.txtOldName.Name = "txtOldName";
            this.txtOldName.Size = new System.Drawing.Size(160, 20);
            this.txtOldName.TabIndex = 1;
            this.txtOldName.Text = "";
            // 
            // txtNewName
            // 
            this.txtNewName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtNewName.Location = new System.Drawing.Point(144, 64);
            this.txtNewName.Name = "txtNewName";
            this.txtNewName.Size = new System.Drawing.Size(160, 20);
            this.txtNewName.TabIndex = 3;
            this.txtNewName.Text = "";
            // 
            // lblNewName
            // 
            this.lblNewName.Location = new System.Drawing.Point(32, 64);
            this.lblNewName.Name = "lblNewName";
            this.lblNewName.Size = new System.Drawing.Size(97, 23);
            this.lblNewName.TabIndex = 2;
            this.lblNewName.Text = "Enter New Name:";
            this.lblNewName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // butOK
            // 
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(80, 112);
            this.butOK.Name = "butOK";
            this.butOK.TabIndex = 4;
            this.butOK.Text = "OK";
            this.butOK.Click += new System.EventHandler(this.butOK_Click);
            // 
            // butCancel
            // 
            this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butCancel.Location = new System.Drawing.Point(176, 112);
            this.butCancel.Name = "butCancel";
            this.butCancel.TabIndex = 5;
            this.butCancel.Text = "Cancel";
            // 
            // FrmRename
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.butCancel;
            this.ClientSize = new System.Drawing.Size(322, 149);
            this.Controls.Add(this.butCancel);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.txtNewName);
            this.Controls.Add(this.txtOldName);
            this.Controls.Add(this.lblNewName);
            this.Controls.Add(this.lblOldName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmRename";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rename Feature";
            this.ResumeLayout(false);

        }
        #endregion

        private void butOK_Click(object sender, System.EventArgs e)
        {
            if (txtNewName.Text == "")
            {
                MessageBox.Show(this, "Empty name not allowed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Setting None overrides the button's OK result so the dialog stays open for
                // correction; a name of only spaces is not empty and passes.
                DialogResult = DialogResult.None;
            }
            else
                DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Read by the caller after ShowDialog; it is the raw text with no trimming.
        /// </summary>
        public string NewName
        {
            get
            {
                return txtNewName.Text;
            }
        }
    }
}
