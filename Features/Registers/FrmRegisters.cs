/*
 * Presents a RegisterController's register groups (up to three) in one grid for the node and core
 * chosen in the feature controller bar, and routes reads and writes through that controller.
 * FillGrid rebuilds the whole grid from each group's view, either as name/value rows or as a table
 * with row and column headers. The cells are the controller's own HDTGridTextBoxObject boxes, and
 * their edits enable Wr Chgs through OnDataChanged. An IOApicRegisterController is handled
 * specially: it gets a base address box, is always displayed from node 0 and core 0, and has its
 * grid rebuilt after every read. Form data carries the controller data for binary save and load,
 * and text and Perl exports go through the controller too.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.Registers
{
	/// <summary>
	/// The window of every register feature (CPU, MSR, Local APIC, IO APIC, ...): the controller's
	/// register groups for the selected node and core in one grid, a list as name/value rows and a
	/// table under its row and column headers. Refresh reads the target, Wr Chgs and Wr All write
	/// it; a register's fields open from its cell with "Subfields...".
	/// </summary>
	public class FrmRegisters : Form, IHDTForm, IHDTFeatureController, IHDTSaveable, IHDTPrintable, ISaveToText, ISaveToPerl, IFeatureForEventsTrigger
	{
		private string m_featureName;
		private RegisterController m_controller;
		private HDTGridControl gcRegisters;
		private HDTFeatureController fcRegisters;
		private Panel paBase;
		private Label lblBase;
		private TextBox tbBase;
		private int m_node = 0;
		private int m_core = 0;

		public FrmRegisters(string featureName, RegisterController controller)
		{
			InitializeComponent();
			m_featureName = featureName;
			m_controller = controller;
			// The controller is initialised before FillGrid reads its groups.
			m_controller.Init(featureName);

			// Only the IO APIC registers sit at an address the user gives.
			IOApicRegisterController ioApic = m_controller as IOApicRegisterController;
			paBase.Visible = ioApic != null;
			if (ioApic != null)
				tbBase.Text = ioApic.BaseAddress.ToString("X");

			fcRegisters.InitializeNodeCore(Platform.Current.CoresPerNode);
			FillGrid();
		}

		protected override void Dispose(bool disposing)
		{
			// The form owns the controller and disposes it along with itself.
			if (disposing)
				m_controller.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.gcRegisters = new HDTGridControl();
			this.fcRegisters = new HDTFeatureController();
			this.paBase = new Panel();
			this.lblBase = new Label();
			this.tbBase = new TextBox();
			this.paBase.SuspendLayout();
			this.SuspendLayout();
			// 
			// gcRegisters
			// 
			this.gcRegisters.Dock = DockStyle.Fill;
			this.gcRegisters.Name = "gcRegisters";
			this.gcRegisters.Properties.ColHeaders = false;
			this.gcRegisters.Properties.RowHeaders = false;
			this.gcRegisters.RowCount = 0;
			this.gcRegisters.ColCount = 2;
			this.gcRegisters.TabIndex = 0;
			// 
			// fcRegisters
			// 
			this.fcRegisters.Dock = DockStyle.Bottom;
			this.fcRegisters.Name = "fcRegisters";
			this.fcRegisters.Size = new Size(416, 24);
			this.fcRegisters.TabIndex = 1;
			this.fcRegisters.WriteChangeEnabled = false;
			this.fcRegisters.ReadClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcRegisters_ReadClick);
			this.fcRegisters.WriteClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcRegisters_WriteClick);
			this.fcRegisters.WriteAllClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcRegisters_WriteAllClick);
			this.fcRegisters.AllCoresWriteClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcRegisters_AllCoresWriteClick);
			this.fcRegisters.AllNodesWriteClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcRegisters_AllNodesWriteClick);
			this.fcRegisters.AllCoresWriteAllClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcRegisters_AllCoresWriteAllClick);
			this.fcRegisters.AllNodesWriteAllClick += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcRegisters_AllNodesWriteAllClick);
			this.fcRegisters.SelectedNodeCoreChanged += new HDTFeatureController.HDTFeatureControllerDelegate(this.fcRegisters_SelectedNodeCoreChanged);
			// 
			// paBase
			// 
			this.paBase.Controls.Add(this.tbBase);
			this.paBase.Controls.Add(this.lblBase);
			this.paBase.Dock = DockStyle.Top;
			this.paBase.Name = "paBase";
			this.paBase.Size = new Size(416, 26);
			// 
			// lblBase
			// 
			this.lblBase.Location = new Point(4, 6);
			this.lblBase.Name = "lblBase";
			this.lblBase.Size = new Size(80, 16);
			this.lblBase.Text = "Base Address";
			// 
			// tbBase
			// 
			this.tbBase.Location = new Point(88, 3);
			this.tbBase.Name = "tbBase";
			this.tbBase.Size = new Size(120, 20);
			// 
			// FrmRegisters
			// 
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(480, 420);
			this.Controls.Add(this.gcRegisters);
			this.Controls.Add(this.paBase);
			this.Controls.Add(this.fcRegisters);
			this.Name = "FrmRegisters";
			this.Text = "Registers";
			this.paBase.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Puts the groups of the selected node and core in the grid. The IO APIC controller keeps
		/// one platform-wide view, with its redirection table in blocks of ten (the entry, then its
		/// fields) for the entries its last read found.
		/// </summary>
		private void FillGrid()
		{
			IOApicRegisterController ioApic = m_controller as IOApicRegisterController;
			// The IO APIC view is always taken from node 0, core 0, whatever the bar selects.
			int n = ioApic != null ? 0 : m_node;
			int c = ioApic != null ? 0 : m_core;
			RegisterGroupsInfo[] groups = { m_controller.groupsInfo1, m_controller.groupsInfo2, m_controller.groupsInfo3 };

			// Lists need two columns (name and value). A normal table needs one more column than
			// its headers because of the row-header column. The IO APIC headers already include
			// the name column, so 12 headers give 12 columns.
			int cols = 2;
			foreach (RegisterGroupsInfo g in groups)
			{
				if (g != null && g.type == REG_VIEW_TYPE.VIEW_TABLE)
					cols = Math.Max(cols, ioApic != null ? g.colHeaders.Length : g.colHeaders.Length + 1);
			}

			gcRegisters.BeginUpdate();
			gcRegisters.RowCount = 0;
			gcRegisters.ColCount = cols;
			int row = 0;
			foreach (RegisterGroupsInfo g in groups)
			{
				if (g == null)
					continue;
				// The view is indexed by node, then core.
				HDTGridTextBoxObject[] view = g.view[n][c];
				// A blank row separates each group from the one before it.
				if (row > 0)
					NewRow(ref row);
				AddStatic(NewRow(ref row), 1, g.name, true);

				if (g.type == REG_VIEW_TYPE.VIEW_LIST)
				{
					foreach (HDTGridTextBoxObject box in view)
					{
						NewRow(ref row);
						// A null box still takes a blank row, so the list keeps its spacing.
						if (box != null)
						{
							AddStatic(row, 1, box.Name, false);
							AddBox(row, 2, box);
						}
					}
				}
				else if (ioApic != null)
				{
					NewRow(ref row);
					for (int i = 0; i < g.colHeaders.Length; i++)
						AddStatic(row, i + 1, g.colHeaders[i], true);
					// Entries stop at TotalRows and at the end of the view: with a view of 240
					// boxes, at most 24 entries are shown.
					for (int entry = 0; entry < ioApic.TotalRows && entry * 10 < view.Length; entry++)
					{
						// Entry k keeps its head box at view[k*10] and its fields at view[k*10+1]
						// to view[k*10+9]. In the grid, column 1 holds the name, column 2 the
						// address, column 3 the value and column f+3 field f.
						HDTGridTextBoxObject head = view[entry * 10];
						NewRow(ref row);
						// A missing head leaves its row blank and skips the entry's fields.
						if (head == null)
							continue;
						AddStatic(row, 1, head.Name, false);
						AddStatic(row, 2, head.Address, false);
						AddBox(row, 3, head);
						// Field f goes to column f+3, so f+2 < cols keeps it inside the grid: with
						// 8 columns, only fields 1 to 5 are shown.
						for (int f = 1; f < 10 && f + 2 < cols; f++)
						{
							if (view[entry * 10 + f] != null)
								AddBox(row, f + 3, view[entry * 10 + f]);
						}
					}
				}
				else
				{
					// A table's view runs down each column in turn: the box at row r, column k is
					// view[k * rows + r].
					int rows = g.rowHeaders.Length;
					NewRow(ref row);
					for (int k = 0; k < g.colHeaders.Length; k++)
						AddStatic(row, k + 2, g.colHeaders[k], true);
					for (int r = 0; r < rows; r++)
					{
						NewRow(ref row);
						AddStatic(row, 1, g.rowHeaders[r], true);
						for (int k = 0; k < g.colHeaders.Length; k++)
						{
							// With 3 row headers, the box at column k=1, row r=2 is view[1*3+2] =
							// view[5].
							int i = k * rows + r;
							if (i < view.Length && view[i] != null)
								AddBox(row, k + 2, view[i]);
						}
					}
				}
			}
			gcRegisters.EndUpdate();
			ResizeColumns();
		}

		/// <summary>
		/// Fits the columns to their text, and each value column at least to its widest mask, so
		/// that values not yet read keep their room.
		/// </summary>
		private void ResizeColumns()
		{
			// Columns are first fitted to their text and then only widened, never narrowed.
			gcRegisters.ColWidths.ResizeToFit(GridRangeInfo.Cols(1, gcRegisters.ColCount));
			for (int row = 1; row <= gcRegisters.RowCount; row++)
			{
				for (int col = 1; col <= gcRegisters.ColCount; col++)
				{
					HDTGridTextBoxObject box = gcRegisters[row, col].Tag as HDTGridTextBoxObject;
					if (box != null)
						gcRegisters.ColWidths[col] = Math.Max(gcRegisters.ColWidths[col], box.Mask.Length * 9 + 8);
				}
			}
			gcRegisters.Refresh();
		}

		private int NewRow(ref int row)
		{
			// The row number is advanced and the grid grown to include it. Every cell is then set
			// to blank static text, so cells not filled later stay static.
			gcRegisters.RowCount = ++row;
			for (int col = 1; col <= gcRegisters.ColCount; col++)
				AddStatic(row, col, "", false);
			return row;
		}

		private void AddStatic(int row, int col, string text, bool bold)
		{
			gcRegisters[row, col].CellType = "Static";
			gcRegisters[row, col].BackColor = SystemColors.Control;
			gcRegisters[row, col].Font.Bold = bold;
			gcRegisters[row, col].Text = text;
		}

		private void AddBox(int row, int col, HDTGridTextBoxObject box)
		{
			// Removing the handler before adding it keeps one handler per box, since FillGrid runs
			// again on each node/core change with the same boxes.
			box.OnDataChanged -= new HDTGridObject.DataChangedDelegate(OnDataChanged);
			box.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged);
			gcRegisters.AddHDTGridObject(row, col, box);
		}

		private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			// Only a dirty state enables Wr Chgs; other changes leave it as it is.
			if (gridObject.DataState == VALUE_STATUS.DIRTY)
				fcRegisters.WriteChangeEnabled = true;
		}

		#region Feature controller
		private void fcRegisters_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			m_node = e.currentNode;
			m_core = e.currentCore;
			FillGrid();
		}

		private void fcRegisters_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			if (FormUtilities.VerifyRefresh(fcRegisters))
			{
				try
				{
					IOApicRegisterController ioApic = m_controller as IOApicRegisterController;
					if (ioApic != null)
						ioApic.SetBaseAddress(Convert.ToUInt64(tbBase.Text, 16), m_node, m_core);
					m_controller.Read(m_node, m_core);
					// The IO APIC table grows to the entry count the read found.
					if (ioApic != null)
						FillGrid();
					else
						ResizeColumns();
					// After a read no edits are pending.
					fcRegisters.WriteChangeEnabled = false;
				}
				catch (Exception x)
				{
					Logger.log.Error(x.Message);
					MessageBox.Show(x.Message, m_featureName);
				}
			}
		}

		private void fcRegisters_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			fcRegisters.WriteChangeEnabled = false;
			// The node and core come from the event arguments, not from m_node and m_core.
			m_controller.Write(e.currentNode, e.currentCore);
		}

		private void fcRegisters_WriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			fcRegisters.WriteChangeEnabled = false;
			m_controller.WriteAll(e.currentNode, e.currentCore);
		}

		private void fcRegisters_AllCoresWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			fcRegisters.WriteChangeEnabled = false;
			m_controller.WriteCores(e.currentNode, e.currentCore);
		}

		private void fcRegisters_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
		{
			fcRegisters.WriteChangeEnabled = false;
			m_controller.WriteNodes(e.currentNode, e.currentCore);
		}

		private void fcRegisters_AllCoresWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			fcRegisters.WriteChangeEnabled = false;
			m_controller.WriteAllCores(e.currentNode, e.currentCore);
		}

		private void fcRegisters_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
		{
			fcRegisters.WriteChangeEnabled = false;
			m_controller.WriteAllNodes(e.currentNode, e.currentCore);
		}

		public HDTFeatureController HDTFeatureController
		{
			get { return fcRegisters; }
		}
		#endregion

		#region Form data
		[Serializable]
		public class RegistersFormData : FormDataObject
		{
			public RegistersFormData(FrmRegisters f) : base(f.m_featureName, f.Name)
			{
			}

			public RegistersFormData(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}

		public FormDataObject FormData
		{
			get
			{
				RegistersFormData fd = new RegistersFormData(this);
				fd.ControllerData = m_controller.ControllerData;
				return fd;
			}
			set
			{
				if (value is RegistersFormData)
				{
					// ReaderMode and CoresPerNode are checked only after the controller has taken
					// the loaded data.
					m_controller.ControllerData = value.ControllerData;
					if (m_controller.ReaderMode)
					{
						gcRegisters.SetViewState(HDTGridState.READONLY);
						fcRegisters.ButtonsEnabled = false;
						// The node/core selector is rebuilt with the controller's cores-per-node
						// count instead of the platform's.
						fcRegisters.InitializeNodeCore(m_controller.CoresPerNode);
					}
					IOApicRegisterController ioApic = m_controller as IOApicRegisterController;
					if (ioApic != null)
						tbBase.Text = ioApic.BaseAddress.ToString("X");
					FillGrid();
				}
			}
		}
		#endregion

		#region Save, load, print
		public bool SaveEnabled()
		{
			return true;
		}

		public bool SaveAsEnabled()
		{
			return true;
		}

		public void SaveForm()
		{
			SaveFormAs();
		}

		public void SaveFormAs()
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = m_controller.Filter + "|Text File (*.txt)|*.txt";
			// The three Perl choices exist only on internal builds; they are filter indices 3 to 5
			// in the switch below.
			if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
			{
				dialog.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl|Perl Write All File (*.pl)|*.pl";
			}
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				FileStream fs = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write);
				StreamWriter sw = new StreamWriter(fs);
				// FilterIndex is 1-based: 1 is the binary feature file, 2 is text, and 3 to 5 are
				// Perl refresh, write-changes and write-all.
				switch (dialog.FilterIndex)
				{
					case 1:
						// The binary form data is written straight to the stream; the other
						// choices go through the StreamWriter, which is flushed before the stream
						// is closed.
						new BinaryFormatter().Serialize(fs, FormData);
						break;
					case 2:
						m_controller.SaveRegisterToText(sw, m_node, m_core, true);
						break;
					case 3:
						m_controller.PerlCodeRefresh(m_node, m_core, sw);
						break;
					case 4:
						m_controller.PerlCodeWriteChanged(m_node, m_core, sw);
						break;
					case 5:
						m_controller.PerlCodeWriteAnyway(m_node, m_core, sw);
						break;
				}
				sw.Flush();
				fs.Close();
			}
		}

		public void LoadFormData()
		{
			// Loading uses the same file filter as saving, and only RegistersFormData is applied.
			object data = new FormUtilities(m_featureName).LoadDataFile(m_controller.Filter);
			if (data is RegistersFormData)
				FormData = data as RegistersFormData;
		}

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			// The print title is the feature name followed by the controller bar's Description.
			return FormUtilities.GetPrintDocument(gcRegisters, m_featureName + fcRegisters.Description);
		}

		public void SaveToText(StreamWriter streamWriter)
		{
			streamWriter.WriteLine(m_featureName);
			m_controller.SaveRegisterToText(streamWriter, m_node, m_core, true);
		}

		public void SaveToPerlWriteAll(StreamWriter streamWriter)
		{
			// This is the same code the "Perl Write All" save choice produces.
			m_controller.PerlCodeWriteAnyway(m_node, m_core, streamWriter);
		}

		/// <summary>
		/// The Event Analyzer already turns off the node/core choice and the write buttons; the
		/// register cells stay editable, since their values are what it saves.
		/// </summary>
		public void DisableControls()
		{
		}
		#endregion
	}
}
