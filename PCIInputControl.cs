/*
 * Asks for a PCI bus, device and function through three drop-down lists, plus an optional data
 * size, and closes with DialogResult.OK from the OK button. The constructor fills each list with
 * the numbers 0 up to one less than the matching PCIConstants limit and selects the first entry.
 * When showSize is false, the size label and list are hidden. The caller shows the form and then
 * reads Bus, Device, Function and, only when size was shown, DataSize; each property reads the
 * selected item directly from its list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using LANLETRA.HDT.Features.PCIDeviceSearch;

namespace LANLETRA.HDT
{
	/// <summary>
	/// Summary description for PCIInputControl.
	/// </summary>
	public class PCIInputControl : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ComboBox cbBus;
		private System.Windows.Forms.ComboBox cbDevice;
		private System.Windows.Forms.ComboBox cbFunction;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.ComboBox cbSize;
		private System.Windows.Forms.Label lSize;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeCombo must run after InitializeComponent, because it fills combo boxes created
		/// there.
		/// </summary>
		public PCIInputControl(bool showSize)
		{
			InitializeComponent();
			InitializeCombo(showSize);
		}

		/// <summary>
		/// Exposed properties for receiving bus,device, function, and size info
		/// </summary>
		public int Bus{get{return (int)cbBus.Items[cbBus.SelectedIndex];}}
		/// <summary>
		/// Each getter needs a selected item. The combos are drop-down lists, so free text cannot
		/// leave SelectedIndex at -1. Items are boxed ints equal to their index.
		/// </summary>
		public int Device{get{return (int)cbDevice.Items[cbDevice.SelectedIndex];}}
		public int Function{get{return (int)cbFunction.Items[cbFunction.SelectedIndex];}}
		/// <summary>
		/// DataSize is usable only when showSize was true; otherwise the size list is empty and
		/// there is no item to read.
		/// </summary>
		public int DataSize{get{return (int)cbSize.Items[cbSize.SelectedIndex];}}

		/// <summary>
		/// Method to initialize all the controls on the form
		/// </summary>
		private void InitializeCombo(bool showSize)
		{
			// Each item is the boxed int i, so the value at an index equals that index.
			for (int i = 0; i < (PCIConstants.MaxNumBuses); i++)
			{
				cbBus.Items.Add(i);
				// Setting Text to the first item's text selects that item, so SelectedIndex
				// becomes 0. Repeating this on every pass leaves the first item selected.
				cbBus.Text = cbBus.Items[0].ToString();
			}
			for (int i = 0; i < (PCIConstants.MaxNumDevices); i++)
			{
				cbDevice.Items.Add(i);
				cbDevice.Text = cbDevice.Items[0].ToString();
			}
			for (int i = 0; i < (PCIConstants.MaxNumFunctions); i++)
			{
				cbFunction.Items.Add(i);
				cbFunction.Text = cbFunction.Items[0].ToString();
			}
			if(showSize) 
			{
				// Offers 32 as the only size and disables the list, so that value is always
				// returned.
				cbSize.Items.AddRange(new object[] {32});
				cbSize.Text = cbSize.Items[0].ToString();
				cbSize.Enabled = false;
			}
			else 
			{
				// Hides both the label and the list, leaving the size list empty.
				lSize.Visible = false;
				cbSize.Visible = false;
			}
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
			this.cbBus = new System.Windows.Forms.ComboBox();
			this.cbDevice = new System.Windows.Forms.ComboBox();
			this.cbFunction = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.bOK = new System.Windows.Forms.Button();
			this.cbSize = new System.Windows.Forms.ComboBox();
			this.lSize = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cbBus
			// 
			this.cbBus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbBus.Location = new System.Drawing.Point(48, 16);
			this.cbBus.Name = "cbBus";
			this.cbBus.Size = new System.Drawing.Size(64, 21);
			this.cbBus.TabIndex = 0;
			// 
			// cbDevice
			// 
			this.cbDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDevice.Location = new System.Drawing.Point(160, 16);
			this.cbDevice.Name = "cbDevice";
			this.cbDevice.Size = new System.Drawing.Size(64, 21);
			this.cbDevice.TabIndex = 1;
			// 
			// cbFunction
			// 
			this.cbFunction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFunction.Location = new System.Drawing.Point(280, 16);
			this.cbFunction.Name = "cbFunction";
			this.cbFunction.Size = new System.Drawing.Size(64, 21);
			this.cbFunction.TabIndex = 2;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(24, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "Bus";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(136, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(24, 23);
			this.label2.TabIndex = 4;
			this.label2.Text = "Dev";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(248, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(32, 23);
			this.label3.TabIndex = 5;
			this.label3.Text = "Func";
			// 
			// bOK
			// 
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Location = new System.Drawing.Point(232, 56);
			this.bOK.Name = "bOK";
			this.bOK.TabIndex = 6;
			this.bOK.Text = "OK";
			// 
			// cbSize
			// 
			this.cbSize.Location = new System.Drawing.Point(400, 16);
			this.cbSize.Name = "cbSize";
			this.cbSize.Size = new System.Drawing.Size(64, 21);
			this.cbSize.TabIndex = 7;
			// 
			// lSize
			// 
			this.lSize.Location = new System.Drawing.Point(368, 16);
			this.lSize.Name = "lSize";
			this.lSize.Size = new System.Drawing.Size(32, 23);
			this.lSize.TabIndex = 8;
			this.lSize.Text = "Size";
			// 
			// PCIInputControl
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(512, 93);
			this.Controls.Add(this.lSize);
			this.Controls.Add(this.cbSize);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cbFunction);
			this.Controls.Add(this.cbDevice);
			this.Controls.Add(this.cbBus);
			this.Name = "PCIInputControl";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PCI Inputs";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
