using System;
using System.Windows.Forms;

using LANLETRA.HDT.Functions.HTTrace;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
	/// <summary>
	/// Shows the physical address that the HT trace buffer address pointer of a node points at.
	/// The pointer register counts 64-byte cachelines, and Trace Control bits 17:16 hold address
	/// bits 39:38.
	/// </summary>
	public class FrmAddressPointer : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblAddress;
		private System.Windows.Forms.TextBox tbAddress;
		private System.Windows.Forms.Button buOK;

		/// <summary>
		/// Constructor. Values the grid has not read yet are read from the target first.
		/// </summary>
		/// <param name="traceControl">Trace Control register of the node</param>
		/// <param name="addressPointer">Trace Buffer Address Pointer register of the node</param>
		public FrmAddressPointer(HDTGridTextBoxObject traceControl, HDTGridTextBoxObject addressPointer)
		{
			InitializeComponent();

			if (addressPointer.Data == "")
				addressPointer.ReadTarget();
			if (traceControl.Data == "")
				traceControl.ReadTarget();
			ulong address = HTTraceUtilities.GetAddrPtrFromValues(Convert.ToUInt64(addressPointer.Data, 16),
				Convert.ToUInt64(traceControl.Data, 16));
			this.tbAddress.Text = "0x" + address.ToString("X10");
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblAddress = new System.Windows.Forms.Label();
			this.tbAddress = new System.Windows.Forms.TextBox();
			this.buOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblAddress
			// 
			this.lblAddress.Location = new System.Drawing.Point(8, 16);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new System.Drawing.Size(112, 20);
			this.lblAddress.TabIndex = 0;
			this.lblAddress.Text = "Physical Address:";
			// 
			// tbAddress
			// 
			this.tbAddress.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbAddress.Location = new System.Drawing.Point(120, 14);
			this.tbAddress.Name = "tbAddress";
			this.tbAddress.ReadOnly = true;
			this.tbAddress.Size = new System.Drawing.Size(152, 20);
			this.tbAddress.TabIndex = 1;
			// 
			// buOK
			// 
			this.buOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buOK.Location = new System.Drawing.Point(104, 48);
			this.buOK.Name = "buOK";
			this.buOK.TabIndex = 2;
			this.buOK.Text = "OK";
			// 
			// FrmAddressPointer
			// 
			this.AcceptButton = this.buOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buOK;
			this.ClientSize = new System.Drawing.Size(284, 82);
			this.Controls.Add(this.buOK);
			this.Controls.Add(this.tbAddress);
			this.Controls.Add(this.lblAddress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmAddressPointer";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Address Pointer";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
