/*
 * Sends one raw command to a node's test access port through the JtagController and appends each
 * exchange to a read-only log. The constructor lists one entry per node of Platform.Current and
 * selects the first. On Execute, the typed hex data is packed into a byte buffer sized for the bit
 * count. That buffer goes to WriteData along with the command, the bit count and the data-only
 * flag. The input and the returned buffer are logged side by side, and any parse or probe error is
 * logged and shown in a message box.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.JtagFeature
{
	/// <summary>
	/// Raw TAP command window: node, command, data and bit count go to the node's test access port;
	/// the bits shifted back out are listed below, newest last.
	/// </summary>
	public class FrmJtag : Form, IHDTForm
	{
		private string m_featureName;
		private JtagController m_controller;
		private Panel paInput;
		private Label lblNode;
		private ComboBox cbNode;
		private Label lblCommand;
		private TextBox tbCommand;
		private Label lblData;
		private TextBox tbData;
		private Label lblBits;
		private TextBox tbBits;
		private CheckBox chkDataOnly;
		private Button buExecute;
		private TextBox tbResult;

		public FrmJtag(string featureName, JtagController controller)
		{
			InitializeComponent();
			m_featureName = featureName;
			m_controller = controller;
			for (int n = 0; n < Platform.Current.Count; n++)
				cbNode.Items.Add(n);
			cbNode.SelectedIndex = 0;
		}

		private void InitializeComponent()
		{
			this.paInput = new Panel();
			this.lblNode = new Label();
			this.cbNode = new ComboBox();
			this.lblCommand = new Label();
			this.tbCommand = new TextBox();
			this.lblData = new Label();
			this.tbData = new TextBox();
			this.lblBits = new Label();
			this.tbBits = new TextBox();
			this.chkDataOnly = new CheckBox();
			this.buExecute = new Button();
			this.tbResult = new TextBox();
			this.paInput.SuspendLayout();
			this.SuspendLayout();
			// 
			// paInput
			// 
			this.paInput.Controls.AddRange(new Control[] { this.lblNode, this.cbNode, this.lblCommand, this.tbCommand, this.lblData, this.tbData, this.lblBits, this.tbBits, this.chkDataOnly, this.buExecute });
			this.paInput.Dock = DockStyle.Top;
			this.paInput.Name = "paInput";
			this.paInput.Size = new Size(480, 60);
			// 
			// lblNode
			// 
			this.lblNode.Location = new Point(4, 8);
			this.lblNode.Size = new Size(36, 16);
			this.lblNode.Text = "Node";
			// 
			// cbNode
			// 
			this.cbNode.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbNode.Location = new Point(40, 4);
			this.cbNode.Name = "cbNode";
			this.cbNode.Size = new Size(48, 21);
			this.cbNode.TabIndex = 0;
			// 
			// lblCommand
			// 
			this.lblCommand.Location = new Point(96, 8);
			this.lblCommand.Size = new Size(84, 16);
			this.lblCommand.Text = "Command (hex)";
			// 
			// tbCommand
			// 
			this.tbCommand.Location = new Point(180, 4);
			this.tbCommand.MaxLength = 2;
			this.tbCommand.Name = "tbCommand";
			this.tbCommand.Size = new Size(32, 20);
			this.tbCommand.TabIndex = 1;
			// 
			// lblBits
			// 
			this.lblBits.Location = new Point(220, 8);
			this.lblBits.Size = new Size(28, 16);
			this.lblBits.Text = "Bits";
			// 
			// tbBits
			// 
			this.tbBits.Location = new Point(248, 4);
			this.tbBits.Name = "tbBits";
			this.tbBits.Size = new Size(48, 20);
			this.tbBits.TabIndex = 2;
			this.tbBits.Text = "32";
			// 
			// chkDataOnly
			// 
			this.chkDataOnly.Location = new Point(308, 4);
			this.chkDataOnly.Name = "chkDataOnly";
			this.chkDataOnly.Size = new Size(84, 20);
			this.chkDataOnly.TabIndex = 3;
			this.chkDataOnly.Text = "Data only";
			// 
			// lblData
			// 
			this.lblData.Location = new Point(4, 36);
			this.lblData.Size = new Size(64, 16);
			this.lblData.Text = "Data (hex)";
			// 
			// tbData
			// 
			this.tbData.Location = new Point(72, 32);
			this.tbData.Name = "tbData";
			this.tbData.Size = new Size(240, 20);
			this.tbData.TabIndex = 4;
			// 
			// buExecute
			// 
			this.buExecute.Location = new Point(320, 31);
			this.buExecute.Name = "buExecute";
			this.buExecute.Size = new Size(72, 22);
			this.buExecute.TabIndex = 5;
			this.buExecute.Text = "&Execute";
			this.buExecute.Click += new EventHandler(this.buExecute_Click);
			// 
			// tbResult
			// 
			this.tbResult.Dock = DockStyle.Fill;
			this.tbResult.Font = new Font("Courier New", 9F);
			this.tbResult.Multiline = true;
			this.tbResult.Name = "tbResult";
			this.tbResult.ReadOnly = true;
			this.tbResult.ScrollBars = ScrollBars.Vertical;
			this.tbResult.TabIndex = 6;
			// 
			// FrmJtag
			// 
			this.AcceptButton = this.buExecute;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(480, 300);
			this.Controls.Add(this.tbResult);
			this.Controls.Add(this.paInput);
			this.Name = "FrmJtag";
			this.Text = "JTAG";
			this.paInput.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The data text is a hex number; its low byte goes first into a buffer of whole bytes that
		/// holds the bit count. The buffer the probe hands back is shown the same way.
		/// </summary>
		private void buExecute_Click(object sender, EventArgs e)
		{
			try
			{
				byte command = Convert.ToByte(tbCommand.Text, 16);
				ulong bits = Convert.ToUInt64(tbBits.Text);
				// Rounds the bit count up to whole bytes: 32 bits give 4 bytes, 33 give 5, and 0
				// gives an empty buffer.
				byte[] data = new byte[(bits + 7) / 8];
				string hex = tbData.Text.Trim();
				// Hex digits are taken from the right, two at a time, so "12345" gives
				// data[0]=0x45, data[1]=0x23 and data[2]=0x01. Digits beyond the buffer are
				// dropped, and bytes left over stay zero.
				for (int i = 0; i < data.Length && hex.Length > 0; i++)
				{
					int take = Math.Min(2, hex.Length);
					data[i] = Convert.ToByte(hex.Substring(hex.Length - take), 16);
					hex = hex.Substring(0, hex.Length - take);
				}
				// The input text is captured here because data is replaced by the buffer WriteData
				// returns.
				string dataIn = ToHex(data);

				data = m_controller.WriteData(cbNode.SelectedIndex, command, data, bits, chkDataOnly.Checked);
				tbResult.AppendText(String.Format("Node {0}  Cmd {1:X2}  Bits {2}  In {3}  Out {4}", cbNode.SelectedIndex, command, bits, dataIn, ToHex(data)) + Environment.NewLine);
			}
			catch (Exception x)
			{
				Logger.log.Error(x.Message);
				MessageBox.Show(x.Message, m_featureName);
			}
		}

		private static string ToHex(byte[] data)
		{
			string text = "";
			// Walks from the highest byte down, so the text reads like the typed number:
			// {0x45,0x23,0x01} becomes "012345".
			for (int i = data.Length - 1; i >= 0; i--)
				text += data[i].ToString("X2");
			return text;
		}

		[Serializable]
		public class JtagFormData : FormDataObject
		{
			public JtagFormData(FrmJtag f) : base(f.m_featureName, f.Name)
			{
			}

			public JtagFormData(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}

		/// <summary>
		/// Only the feature and form names are saved, and setting the value restores nothing.
		/// </summary>
		public FormDataObject FormData
		{
			get { return new JtagFormData(this); }
			set { }
		}
	}
}
