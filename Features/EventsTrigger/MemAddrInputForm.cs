/*
 * Wraps a MemoryAddressInput control in a modal OK/Cancel dialog. The caller builds the form,
 * primes the control through one of the Init overloads or ChangeCore, and shows the form. After
 * OK, the caller reads MemInputs, which is pulled from the control on every access rather than
 * stored by the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.EventsTrigger
{
	/// <summary>
	/// Summary description for MemAddrInputForm.
	/// </summary>
	public class MemAddrInputForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private LANLETRA.HDT.HDTLib.MemoryAddressInput memoryAddressInput;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MemAddrInputForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The byte count is set after InitializeComponent because the control only exists once
		/// that call has run.
		/// </summary>
		public MemAddrInputForm(uint numBytes)
		{
			InitializeComponent();
			memoryAddressInput.NumOfBytes =numBytes;
		}

		public void Init(Core core){memoryAddressInput.Init(core,false);}
		public void Init(MemoryInputs inputs) {memoryAddressInput.Init(inputs,false);}
		/// <summary>
		/// Each read asks the control again, so the value reflects whatever is entered at that
		/// moment.
		/// </summary>
		public MemoryInputs MemInputs
		{get{ return memoryAddressInput.GetMemInputs(false);}}
		public void ChangeCore(Core core){memoryAddressInput.ChangeCore(core);}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.memoryAddressInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(376, 72);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(464, 72);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// memoryAddressInput
			// 
			this.memoryAddressInput.core = null;
			this.memoryAddressInput.Location = new System.Drawing.Point(0, 8);
			this.memoryAddressInput.Name = "memoryAddressInput";
			this.memoryAddressInput.Size = new System.Drawing.Size(538, 60);
			this.memoryAddressInput.TabIndex = 3;
			// 
			// MemAddrInputForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(544, 101);
			this.Controls.Add(this.memoryAddressInput);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Name = "MemAddrInputForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Memory Address";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
