using System;
using System.Drawing;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Features.BTHBTraceEntry
{
	/// <summary>
	/// Dialog that sets the full-colour coding of the trace entry view: one colour per entry tag.
	/// OK writes the chosen colours into the caller's array and into the property page.
	/// </summary>
	public class ColorSettings : Form
	{
		/// <summary>
		/// Property names of the tag colours, indexed by tag, as the trace entry view reads them.
		/// </summary>
		private static readonly string[] TagNames = new string[]
		{
			"Trace Start",
			"Conditional Branch Bitmap",
			"JMP, CALL, RET, SYSCALL, or SYSRET",
			"Instruction Breakpoint, Exceptions",
			"INTR, NMI, INT, INTO, BOUND, or INT3",
			"IRET",
			"System Management Interrupt",
			"RSM",
			"Register Load",
			"User Supplied Trace Message",
			"Time Stamp Counter (63:00)",
			"Data Breakpoints",
			"Reserved",
			"Reserved",
			"Reserved",
			"Reserved"
		};

		private Color[] m_colors;
		private Button[] m_colorButtons;
		private Button buOK;
		private Button buCancel;

		public ColorSettings()
		{
			this.Text = "Color Settings";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;

			this.buOK = new Button();
			this.buOK.Text = "OK";
			this.buOK.Click += new EventHandler(buOK_Click);
			this.buCancel = new Button();
			this.buCancel.Text = "Cancel";
			this.buCancel.DialogResult = DialogResult.Cancel;
			this.Controls.Add(this.buOK);
			this.Controls.Add(this.buCancel);
			this.AcceptButton = this.buOK;
			this.CancelButton = this.buCancel;
		}

		/// <summary>
		/// Shows one row per tag with its current colour; the array is changed only on OK.
		/// </summary>
		public void Init(ref Color[] colors)
		{
			m_colors = colors;
			m_colorButtons = new Button[colors.Length];
			int y = 8;
			for (int i = 0; i < colors.Length; i++)
			{
				Label label = new Label();
				label.Text = i.ToString("X") + " " + TagNames[i];
				label.Location = new Point(8, y + 4);
				label.Size = new Size(240, 16);
				this.Controls.Add(label);

				m_colorButtons[i] = new Button();
				m_colorButtons[i].BackColor = colors[i];
				m_colorButtons[i].FlatStyle = FlatStyle.Flat;
				m_colorButtons[i].Location = new Point(256, y);
				m_colorButtons[i].Size = new Size(48, 22);
				m_colorButtons[i].Click += new EventHandler(colorButton_Click);
				this.Controls.Add(m_colorButtons[i]);
				y += 26;
			}
			this.buOK.Location = new Point(148, y + 8);
			this.buCancel.Location = new Point(229, y + 8);
			this.ClientSize = new Size(312, y + 40);
		}

		private void colorButton_Click(object sender, EventArgs e)
		{
			Button button = sender as Button;
			ColorDialog colorDialog = new ColorDialog();
			colorDialog.Color = button.BackColor;
			if (colorDialog.ShowDialog(this) == DialogResult.OK)
			{
				button.BackColor = colorDialog.Color;
			}
		}

		private void buOK_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < m_colors.Length; i++)
			{
				m_colors[i] = m_colorButtons[i].BackColor;
				PropertyPage.SetColor(FeatureNames.BTHBDataViewerForm, TagNames[i], m_colors[i]);
			}
			this.DialogResult = DialogResult.OK;
		}
	}
}
