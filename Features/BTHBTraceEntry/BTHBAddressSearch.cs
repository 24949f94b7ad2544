using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.BTHBTraceEntry
{
	/// <summary>
	/// Search dialog of the trace entry view: asks for a logical address and moves the view to the
	/// next entry holding it, each Find Next going on from the current row.
	/// </summary>
	public class BTHBAddressSearch : Form
	{
		private TraceEntryFrm m_traceEntryFrm;
		private Label laAddress;
		private TextBox tbAddress;
		private Button buFindNext;
		private Button buClose;

		/// <summary>
		/// Shows the search dialog for the given trace entry view.
		/// </summary>
		public static void FindAddress(TraceEntryFrm traceEntryFrm)
		{
			BTHBAddressSearch search = new BTHBAddressSearch(traceEntryFrm);
			search.ShowDialog(traceEntryFrm);
			search.Dispose();
		}

		private BTHBAddressSearch(TraceEntryFrm traceEntryFrm)
		{
			m_traceEntryFrm = traceEntryFrm;

			this.laAddress = new Label();
			this.laAddress.Text = "Logical Address (hex):";
			this.laAddress.Location = new Point(8, 12);
			this.laAddress.Size = new Size(120, 16);

			this.tbAddress = new TextBox();
			this.tbAddress.Location = new Point(128, 8);
			this.tbAddress.Size = new Size(136, 20);
			this.tbAddress.MaxLength = 16;
			this.tbAddress.CharacterCasing = CharacterCasing.Upper;

			this.buFindNext = new Button();
			this.buFindNext.Text = "Find Next";
			this.buFindNext.Location = new Point(108, 40);
			this.buFindNext.Click += new EventHandler(buFindNext_Click);

			this.buClose = new Button();
			this.buClose.Text = "Close";
			this.buClose.Location = new Point(189, 40);
			this.buClose.DialogResult = DialogResult.Cancel;

			this.Controls.Add(this.laAddress);
			this.Controls.Add(this.tbAddress);
			this.Controls.Add(this.buFindNext);
			this.Controls.Add(this.buClose);
			this.AcceptButton = this.buFindNext;
			this.CancelButton = this.buClose;
			this.ClientSize = new Size(272, 72);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Search Address";
		}

		private void buFindNext_Click(object sender, EventArgs e)
		{
			ulong address;
			try
			{
				address = Convert.ToUInt64(tbAddress.Text.Trim(), 16);
			}
			catch
			{
				MessageBox.Show("Enter the address as a hexadecimal number.", "Search Address");
				return;
			}
			m_traceEntryFrm.FindLogicalAddress(address);
		}
	}
}
