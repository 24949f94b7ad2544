/*
 * Translates a hex address on the selected node and core, either linear to physical through the
 * controller's GetPhysicalAddress or physical to linear through GetLinearAddresses, and lists each
 * page table entry object the controller hands back as one grid row. Translate is the single path:
 * the Translate button, the Read button and InitializeForm all call it. It parses the input, asks
 * the controller, writes lblResult, records m_physicalAddress for the PhysicalAddress property,
 * then ShowRows binds the entries. Editing an entry turns Write Changes on, and a write or a new
 * translation turns it off again.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;

using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.AddressTranslator
{
	/// <summary>
	/// Address Translator window: linear to physical or physical to linear through the page tables
	/// of the selected core, with the page table entries shown and editable.
	/// </summary>
	public class FrmAddrTranslator : Form, IHDTForm, IHDTInitialize, IAddrTransForm, IHDTFeatureController
	{
		private AddrTranslatorController m_controller;
		private string m_featureName;
		/// <summary>
		/// ulong.MaxValue means no physical address is known: it is the value at start and after a
		/// failed linear to physical translation.
		/// </summary>
		private ulong m_physicalAddress = ulong.MaxValue;

		private Panel paInput;
		private ComboBox cbDirection;
		private Label lblAddress;
		private TextBox tbAddress;
		private Button buTranslate;
		private Label lblResult;
		private Label lblInfo;
		private HDTGridControl gcPageTables;
		private HDTFeatureController hdtFeatureController1;

		/// <summary>
		/// Session state is only the direction index and the raw address text; the deserializing
		/// constructor must read the same keys GetObjectData writes, or loading fails.
		/// </summary>
		[Serializable]
		public class AddrTranslatorFormData : FormDataObject
		{
			public int m_direction;
			public string m_address;

			/// <summary>
			/// Leaves both fields at their defaults; the FormData getter fills them after
			/// construction.
			/// </summary>
			public AddrTranslatorFormData(FrmAddrTranslator f) : base(f.m_featureName, f.Name)
			{
			}

			public AddrTranslatorFormData(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				m_direction = info.GetInt32("AddrTranslator_direction");
				m_address = info.GetString("AddrTranslator_address");
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				info.AddValue("AddrTranslator_direction", m_direction);
				info.AddValue("AddrTranslator_address", m_address);
			}
		}

		public FrmAddrTranslator(string featureName, AddrTranslatorController controller)
		{
			m_featureName = featureName;
			m_controller = controller;
			InitializeComponent();

			// Index 0 is linear to physical and index 1 physical to linear; Translate,
			// InitializeForm and FormData all rely on this order.
			cbDirection.Items.Add("Linear to Physical");
			cbDirection.Items.Add("Physical to Linear");
			cbDirection.SelectedIndex = 0;

			// Column 0 is hidden, so row 0 holds the headers of columns 1 to 6: ShowRows writes
			// columns 1 to 5 as read-only text and puts the editable entry object in column 6.
			gcPageTables.RowCount = 0;
			gcPageTables.ColCount = 6;
			gcPageTables.Cols.Hidden[0] = true;
			gcPageTables[0, 1].Text = "Linear Address";
			gcPageTables[0, 2].Text = "Table";
			gcPageTables[0, 3].Text = "Entry Address";
			gcPageTables[0, 4].Text = "Base";
			gcPageTables[0, 5].Text = "Offset";
			gcPageTables[0, 6].Text = "Entry";

			// Write All is hidden, Write Changes stays off until an entry is edited, and there is
			// no all nodes or all cores choice, so each translation uses exactly one core.
			hdtFeatureController1.WriteAllVisible = false;
			hdtFeatureController1.WriteChangeEnabled = false;
			hdtFeatureController1.ShowAllNodeAllCoreOption = false;
			hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);
		}

		private void InitializeComponent()
		{
			this.paInput = new Panel();
			this.cbDirection = new ComboBox();
			this.lblAddress = new Label();
			this.tbAddress = new TextBox();
			this.buTranslate = new Button();
			this.lblResult = new Label();
			this.lblInfo = new Label();
			this.gcPageTables = new HDTGridControl();
			this.hdtFeatureController1 = new HDTFeatureController();
			((System.ComponentModel.ISupportInitialize)(this.gcPageTables)).BeginInit();
			this.paInput.SuspendLayout();
			this.SuspendLayout();

			this.cbDirection.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbDirection.Location = new System.Drawing.Point(8, 8);
			this.cbDirection.Name = "cbDirection";
			this.cbDirection.Size = new System.Drawing.Size(150, 21);

			this.lblAddress.Location = new System.Drawing.Point(168, 11);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new System.Drawing.Size(50, 16);
			this.lblAddress.Text = "Address";

			this.tbAddress.Location = new System.Drawing.Point(220, 8);
			this.tbAddress.Name = "tbAddress";
			this.tbAddress.Size = new System.Drawing.Size(140, 20);

			this.buTranslate.Location = new System.Drawing.Point(368, 7);
			this.buTranslate.Name = "buTranslate";
			this.buTranslate.Size = new System.Drawing.Size(75, 23);
			this.buTranslate.Text = "Translate";
			this.buTranslate.Click += new EventHandler(this.buTranslate_Click);

			this.lblResult.Location = new System.Drawing.Point(8, 36);
			this.lblResult.Name = "lblResult";
			this.lblResult.Size = new System.Drawing.Size(600, 16);

			this.paInput.Controls.Add(this.cbDirection);
			this.paInput.Controls.Add(this.lblAddress);
			this.paInput.Controls.Add(this.tbAddress);
			this.paInput.Controls.Add(this.buTranslate);
			this.paInput.Controls.Add(this.lblResult);
			this.paInput.Dock = DockStyle.Top;
			this.paInput.Name = "paInput";
			this.paInput.Size = new System.Drawing.Size(640, 56);

			this.lblInfo.Dock = DockStyle.Top;
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(640, 0);

			this.gcPageTables.Dock = DockStyle.Fill;
			this.gcPageTables.Name = "gcPageTables";

			this.hdtFeatureController1.Dock = DockStyle.Bottom;
			this.hdtFeatureController1.Name = "hdtFeatureController1";
			this.hdtFeatureController1.Size = new System.Drawing.Size(640, 24);
			this.hdtFeatureController1.ReadClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
			this.hdtFeatureController1.WriteClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_WriteClick);

			this.AcceptButton = this.buTranslate;
			this.ClientSize = new System.Drawing.Size(640, 320);
			this.Controls.Add(this.gcPageTables);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.paInput);
			this.Controls.Add(this.hdtFeatureController1);
			this.Name = "FrmAddrTranslator";
			this.paInput.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcPageTables)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Translates the address in the input box on the selected node and core and lists the page
		/// table entries that the walk went through.
		/// </summary>
		public void Translate()
		{
			ulong address;
			try
			{
				// Empty text, text that is not hex, or more than 16 hex digits all throw; the
				// return leaves the grid and m_physicalAddress as they were.
				address = Convert.ToUInt64(tbAddress.Text.Trim(), 16);
			}
			catch (Exception)
			{
				lblResult.Text = "Enter the address in hex.";
				return;
			}
			int node = hdtFeatureController1.GetSelectedNode();
			int core = hdtFeatureController1.GetSelectedCore();
			ArrayList rows = new ArrayList();

			if (cbDirection.SelectedIndex == 0)
			{
				string errorMsg;
				ulong physical = m_controller.GetPhysicalAddress(node, core, address, out errorMsg);
				// A non-empty error string marks failure; null or "" counts as success.
				if (errorMsg != null && errorMsg.Length > 0)
				{
					m_physicalAddress = ulong.MaxValue;
					lblResult.Text = errorMsg;
				}
				else
				{
					m_physicalAddress = physical;
					lblResult.Text = "Linear " + address.ToString("X") + " = Physical " + physical.ToString("X");
				}
				// GridObjects is read after GetPhysicalAddress and listed whether or not it
				// failed, each paired with the typed linear address.
				foreach (PageTableGridObject obj in m_controller.GridObjects)
				{
					rows.Add(new object[] { address, obj });
				}
			}
			else
			{
				// The typed address is kept as the physical address even when no linear address
				// maps to it. Example label: "Physical 1000: 2 linear address(es) 400000 7FF000",
				// followed by the entry rows of each translation, grouped under their own linear
				// address.
				m_physicalAddress = address;
				ArrayList translations = m_controller.GetLinearAddresses(node, core, address);
				string text = "Physical " + address.ToString("X") + ": " + translations.Count + " linear address(es)";
				foreach (TranslationData td in translations)
				{
					text += " " + td.LinearAddress.ToString("X");
					foreach (PageTableGridObject obj in td.PageTables)
					{
						rows.Add(new object[] { td.LinearAddress, obj });
					}
				}
				lblResult.Text = text;
			}
			ShowRows(rows);
			// The rows were just reloaded, so Write Changes stays off until PageTableEntryChanged
			// sees a dirty entry.
			hdtFeatureController1.WriteChangeEnabled = false;
		}

		/// <summary>
		/// Each element is an object[] of a boxed ulong linear address and a PageTableGridObject.
		/// Element i goes to grid row i + 1 because row 0 holds the headers.
		/// </summary>
		private void ShowRows(ArrayList rows)
		{
			gcPageTables.BeginUpdate();
			gcPageTables.RowCount = rows.Count;
			for (int i = 0; i < rows.Count; i++)
			{
				int row = i + 1;
				ulong linear = (ulong)((object[])rows[i])[0];
				PageTableGridObject obj = (PageTableGridObject)((object[])rows[i])[1];
				string[] texts = { linear.ToString("X"), obj.Name, obj.EntryAddress.ToString("X"), obj.BaseAddress.ToString("X"), obj.Offset.ToString("X") };
				for (int col = 1; col <= texts.Length; col++)
				{
					gcPageTables[row, col].CellType = "Static";
					gcPageTables[row, col].ReadOnly = true;
					gcPageTables[row, col].Text = texts[col - 1];
				}
				gcPageTables.AddHDTGridObject(row, 6, obj);
				// Removing before adding keeps one handler on an object that is shown again;
				// removing a handler that is not attached does nothing.
				obj.OnDataChanged -= new HDTGridObject.DataChangedDelegate(PageTableEntryChanged);
				obj.OnDataChanged += new HDTGridObject.DataChangedDelegate(PageTableEntryChanged);
				obj.ReloadData();
			}
			gcPageTables.EndUpdate();
			FormUtilities.ResizeAllColumns(gcPageTables, Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions.IncludeHeaders);
			gcPageTables.Refresh();
		}

		private void PageTableEntryChanged(HDTGridObject gridObject, EventArgs e)
		{
			// Only the DIRTY state enables writing; other state changes leave the button as it is.
			if (gridObject.DataState == Functions.VALUE_STATUS.DIRTY)
			{
				hdtFeatureController1.WriteChangeEnabled = true;
			}
		}

		private void buTranslate_Click(object sender, EventArgs e)
		{
			Translate();
		}

		private void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			Translate();
		}

		private void hdtFeatureController1_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteChanges();
			hdtFeatureController1.WriteChangeEnabled = false;
		}

		#region IHDTInitialize Members

		/// <summary>
		/// Objects as the Disassembly window passes them: direction (0 = linear to physical),
		/// address, node, core. The address is translated at once.
		/// </summary>
		public void InitializeForm(ArrayList objects)
		{
			// With fewer than four objects the call is ignored. Elements 0 and 1 must be boxed
			// ulong and elements 2 and 3 boxed int, or the unboxing throws. Any nonzero direction
			// selects physical to linear.
			if (objects.Count >= 4)
			{
				cbDirection.SelectedIndex = ((ulong)objects[0] == 0) ? 0 : 1;
				tbAddress.Text = ((ulong)objects[1]).ToString("X");
				hdtFeatureController1.SetNodeCore((int)objects[2], (int)objects[3]);
				Translate();
			}
		}

		#endregion

		#region IAddrTransForm Members

		public void ProvideExtraInfo(string info)
		{
			lblInfo.Text = info;
			// Line count plus one, times the font height: "a\nb" gives 2 lines, so the label is 3
			// font heights tall; an empty string still gives 2.
			lblInfo.Height = (info.Split('\n').Length + 1) * lblInfo.Font.Height;
		}

		public ulong PhysicalAddress
		{
			get { return m_physicalAddress; }
		}

		#endregion

		#region IHDTForm Members

		/// <summary>
		/// Node and core are not saved. The setter ignores other data types and does not translate,
		/// so the grid stays empty until Translate or Read. A saved index outside 0 to 1 makes the
		/// ComboBox throw.
		/// </summary>
		public FormDataObject FormData
		{
			get
			{
				AddrTranslatorFormData data = new AddrTranslatorFormData(this);
				data.m_direction = cbDirection.SelectedIndex;
				data.m_address = tbAddress.Text;
				return data;
			}
			set
			{
				if (value is AddrTranslatorFormData)
				{
					AddrTranslatorFormData data = value as AddrTranslatorFormData;
					cbDirection.SelectedIndex = data.m_direction;
					tbAddress.Text = data.m_address;
				}
			}
		}

		#endregion

		#region IHDTFeatureController Members

		public HDTFeatureController HDTFeatureController
		{
			get { return hdtFeatureController1; }
		}

		#endregion
	}
}
