/*
 * Provides a form that copies binary data between host files and a target's memory or caches, and
 * loads microcode patches. The combo box picks the operation. Its change handler shows the inputs
 * that operation needs, and Execute reads the same index to dispatch to MemoryController,
 * ICacheData, DCacheData, L2CacheData or the feature controller. The node/core selector is shared
 * state: it rebinds the address input and supplies the node and core for the cache and patch
 * writes. The selection handler must fill the grid's address cell before Execute parses it as hex.
 */
#region Using Directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Caches;
using LANLETRA.HDT.HDTLib.Memory;

using Syncfusion.Windows.Forms.Grid;

#endregion

namespace LANLETRA.HDT.Features.BinaryFileDownload
{
	/// <summary>
	/// This class handles the 'Binary File Loader' window
	/// </summary>
	public class FrmBinaryFileDownload : System.Windows.Forms.Form, IHDTForm, IHDTFeatureController
	{
		/// <summary>
		/// Its index picks the operation. Non-privileged builds list one entry fewer, so both
		/// handlers remap the index to the privileged numbering.
		/// </summary>
		private System.Windows.Forms.ComboBox comboBoxBFD;
		/// <summary>
		/// Used only by the cache modes, indexed [row, column]. Column 1 holds labels and column 2
		/// holds values: row 1 is the address, row 2 is the bytes written, and row 3 is the L2
		/// size.
		/// </summary>
		private HDTGridControl hdtGridControl1;
		private System.Windows.Forms.Button buExecute;
		private System.Windows.Forms.Button buSelectFile;
		private System.Windows.Forms.TextBox tbFilePath;
		/// <summary>
		/// Supplies the address and byte count for the dump, copy and microcode modes, through
		/// GetMemInputs.
		/// </summary>
		private BFDMemoryInputControl memoryAddressInput1;
		private System.Windows.Forms.Label label1;

		#region Fields

		/// <summary>
		/// Supplied by the caller and used only to apply microcode patches in Execute.
		/// </summary>
		private BinaryFileDownloadController controller;
        /// <summary>
        /// Node/core selector docked at the bottom. Its own buttons are hidden in the constructor,
        /// so Execute is the only action.
        /// </summary>
        private HDTFeatureController hdtFeatureController1;
        /// <summary>
        /// Only this button's Checked state is read, and it is passed as the best-fit flag. Force
        /// Download is checked by default, so the flag is false unless the user picks Best Fit.
        /// </summary>
        private RadioButton rbBestFit;
        private RadioButton rbForceDownload;
        private GroupBox gbDownload;
        /// <summary>
        /// Shown only in L2 mode, and passed only to the L2 write.
        /// </summary>
        private CheckBox cbDirtyStateBits;
        /// <summary>
        /// Shown only in microcode mode. When checked, Execute patches every core of every node in
        /// the platform's node list.
        /// </summary>
        private CheckBox cbPatchAllNodeCore;
		/// <summary>
		/// InitializeComponent never assigns this, so it stays null and Dispose skips it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public FrmBinaryFileDownload(string featurename, BinaryFileDownloadController controller)
		{
			// The address input is first bound to node 0, core 0. It is rebound whenever the
			// node/core selection changes.
			InitializeComponent();

            this.memoryAddressInput1.Init(Platform.Current[0, 0], false);

			// Setting the index from -1 to 0 raises SelectedIndexChanged, so the handler already
			// runs here and puts the form into dump mode.
			this.comboBoxBFD.SelectedIndex = 0;
            this.cbPatchAllNodeCore.Visible = false;

			this.controller = controller;

            // The selector's write and refresh buttons are hidden, which leaves Execute as the
            // form's single action.
            this.hdtFeatureController1.ButtonsVisible = false;
            this.hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);
            // Only one node/core can be picked here. Patching every core is done through the
            // checkbox instead.
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = false;
            // The starting node and core come from the feature's stored "Open with Node" and "Open
            // with Core" properties.
            this.hdtFeatureController1.SetNodeCore(LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetNode(featurename, "Open with Node"),LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetCore(featurename, "Open with Core"));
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmBinaryFileDownload));
            Syncfusion.Windows.Forms.Grid.GridStyleInfo gridStyleInfo1 = new Syncfusion.Windows.Forms.Grid.GridStyleInfo();
            this.comboBoxBFD = new System.Windows.Forms.ComboBox();
            this.hdtGridControl1 = new LANLETRA.HDT.HDTLib.HDTGridControl();
            this.buExecute = new System.Windows.Forms.Button();
            this.buSelectFile = new System.Windows.Forms.Button();
            this.tbFilePath = new System.Windows.Forms.TextBox();
            this.memoryAddressInput1 = new BFDMemoryInputControl();
            this.label1 = new System.Windows.Forms.Label();
            this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
            this.rbBestFit = new System.Windows.Forms.RadioButton();
            this.rbForceDownload = new System.Windows.Forms.RadioButton();
            this.gbDownload = new System.Windows.Forms.GroupBox();
            this.cbDirtyStateBits = new System.Windows.Forms.CheckBox();
            this.cbPatchAllNodeCore = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).BeginInit();
            this.gbDownload.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBoxBFD
            // 
            this.comboBoxBFD.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            if (LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE == LANLETRA.HDT.Functions.BUILD_PRIVILEGE.INTERNAL)
            {
                this.comboBoxBFD.Items.AddRange(new object[] {
            "Dump target memory to host binary file",
            "Copy host binary file to target memory",
            "Copy host binary file to ICache",
            "Copy host binary file to DCache",
            "Copy host binary file to L2Cache",
            "Load Microcode File"});
            }
            else
            {
                this.comboBoxBFD.Items.AddRange(new object[] {
            "Dump target memory to host binary file",
            "Copy host binary file to target memory",
            "Copy host binary file to ICache",
            "Copy host binary file to DCache",
            "Load Microcode File"});
            }
            this.comboBoxBFD.Location = new System.Drawing.Point(40, 16);
            this.comboBoxBFD.Name = "comboBoxBFD";
            this.comboBoxBFD.Size = new System.Drawing.Size(215, 21);
            this.comboBoxBFD.TabIndex = 0;
            this.comboBoxBFD.SelectedIndexChanged += new System.EventHandler(this.comboBoxBFD_SelectedIndexChanged);
            // 
            // hdtGridControl1
            // 
            this.hdtGridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.SelectAll;
            this.hdtGridControl1.AllowDrop = true;
            this.hdtGridControl1.ColCount = 2;
            this.hdtGridControl1.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("hdtGridControl1.ColWidths")));
            this.hdtGridControl1.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("hdtGridControl1.Data")));
            this.hdtGridControl1.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.FlatTrackBar;
            this.hdtGridControl1.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.hdtGridControl1.Font = new System.Drawing.Font("Courier New", 9F);
            this.hdtGridControl1.Location = new System.Drawing.Point(40, 48);
            this.hdtGridControl1.Name = "hdtGridControl1";
            this.hdtGridControl1.Properties.ColHeaders = false;
            this.hdtGridControl1.Properties.RowHeaders = false;
            this.hdtGridControl1.RowCount = 6;
            this.hdtGridControl1.SelectCellsMouseButtonsMask = (System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle);
            this.hdtGridControl1.Size = new System.Drawing.Size(352, 120);
            this.hdtGridControl1.TabIndex = 0;
            gridStyleInfo1.Font.Bold = false;
            gridStyleInfo1.Font.Facename = "Courier New";
            gridStyleInfo1.Font.Italic = false;
            gridStyleInfo1.Font.Size = 9F;
            gridStyleInfo1.Font.Strikeout = false;
            gridStyleInfo1.Font.Underline = false;
            gridStyleInfo1.Font.Unit = System.Drawing.GraphicsUnit.Point;
            this.hdtGridControl1.TableStyle = gridStyleInfo1;
            this.hdtGridControl1.Visible = false;
            // 
            // buExecute
            // 
            this.buExecute.Enabled = false;
            this.buExecute.Location = new System.Drawing.Point(40, 184);
            this.buExecute.Name = "buExecute";
            this.buExecute.TabIndex = 1;
            this.buExecute.Text = "Execute";
            this.buExecute.Click += new System.EventHandler(this.buExecute_Click);
            // 
            // buSelectFile
            // 
            this.buSelectFile.Location = new System.Drawing.Point(432, 152);
            this.buSelectFile.Name = "buSelectFile";
            this.buSelectFile.Size = new System.Drawing.Size(88, 23);
            this.buSelectFile.TabIndex = 2;
            this.buSelectFile.Text = "Browse...";
            this.buSelectFile.Click += new System.EventHandler(this.buSelectFile_Click);
            // 
            // tbFilePath
            // 
            this.tbFilePath.Location = new System.Drawing.Point(144, 152);
            this.tbFilePath.Name = "tbFilePath";
            this.tbFilePath.Size = new System.Drawing.Size(288, 20);
            this.tbFilePath.TabIndex = 3;
            this.tbFilePath.Text = "";
            this.tbFilePath.TextChanged += new System.EventHandler(this.tbFilePath_TextChanged);
            // 
            // memoryAddressInput1
            // 
            this.memoryAddressInput1.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.NUM_ITEMS;
            this.memoryAddressInput1.AutoPhysType = false;
            this.memoryAddressInput1.core = null;
            this.memoryAddressInput1.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
            this.memoryAddressInput1.Location = new System.Drawing.Point(40, 48);
            this.memoryAddressInput1.Name = "memoryAddressInput1";
            this.memoryAddressInput1.Size = new System.Drawing.Size(538, 59);
            this.memoryAddressInput1.TabIndex = 4;
            this.memoryAddressInput1.UseDisplaySize = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(40, 152);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(109, 23);
            this.label1.TabIndex = 10;
            this.label1.Text = "Full Path File Name:";
            // 
            // hdtFeatureController1
            // 
            this.hdtFeatureController1.ButtonsEnabled = true;
            this.hdtFeatureController1.ButtonsVisible = true;
            this.hdtFeatureController1.CoresVisible = true;
            this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdtFeatureController1.Location = new System.Drawing.Point(0, 302);
            this.hdtFeatureController1.Name = "hdtFeatureController1";
            this.hdtFeatureController1.NodeCoreEnabled = true;
            this.hdtFeatureController1.NodesVisible = true;
            this.hdtFeatureController1.RefreshEnabled = true;
            this.hdtFeatureController1.ShowAllNodeAllCoreOption = false;
            this.hdtFeatureController1.Size = new System.Drawing.Size(704, 24);
            this.hdtFeatureController1.TabIndex = 11;
            this.hdtFeatureController1.WriteAllEnabled = true;
            this.hdtFeatureController1.WriteAllVisible = true;
            this.hdtFeatureController1.WriteChangeEnabled = true;
            this.hdtFeatureController1.WriteChgVisible = true;
            this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
            // 
            // rbBestFit
            // 
            this.rbBestFit.Location = new System.Drawing.Point(8, 40);
            this.rbBestFit.Name = "rbBestFit";
            this.rbBestFit.TabIndex = 12;
            this.rbBestFit.Text = "Best Fit";
            // 
            // rbForceDownload
            // 
            this.rbForceDownload.Checked = true;
            this.rbForceDownload.Location = new System.Drawing.Point(8, 16);
            this.rbForceDownload.Name = "rbForceDownload";
            this.rbForceDownload.Size = new System.Drawing.Size(112, 24);
            this.rbForceDownload.TabIndex = 13;
            this.rbForceDownload.TabStop = true;
            this.rbForceDownload.Text = "Force Download";
            // 
            // gbDownload
            // 
            this.gbDownload.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                     this.rbBestFit,
                                                                                     this.rbForceDownload});
            this.gbDownload.Location = new System.Drawing.Point(392, 40);
            this.gbDownload.Name = "gbDownload";
            this.gbDownload.Size = new System.Drawing.Size(128, 72);
            this.gbDownload.TabIndex = 14;
            this.gbDownload.TabStop = false;
            this.gbDownload.Visible = false;
            // 
            // cbDirtyStateBits
            // 
            this.cbDirtyStateBits.Location = new System.Drawing.Point(392, 112);
            this.cbDirtyStateBits.Name = "cbDirtyStateBits";
            this.cbDirtyStateBits.Size = new System.Drawing.Size(128, 24);
            this.cbDirtyStateBits.TabIndex = 15;
            this.cbDirtyStateBits.Text = "Set Dirty State Bits";
            // 
            // cbPatchAllNodeCore
            // 
            this.cbPatchAllNodeCore.Location = new System.Drawing.Point(40, 120);
            this.cbPatchAllNodeCore.Name = "cbPatchAllNodeCore";
            this.cbPatchAllNodeCore.Size = new System.Drawing.Size(192, 24);
            this.cbPatchAllNodeCore.TabIndex = 16;
            this.cbPatchAllNodeCore.Text = "Load Patch Into All Nodes/Cores";
            // 
            // FrmBinaryFileDownload
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(704, 326);
            this.Controls.Add(this.cbPatchAllNodeCore);
            this.Controls.Add(this.tbFilePath);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buSelectFile);
            this.Controls.Add(this.buExecute);
            this.Controls.Add(this.cbDirtyStateBits);
            this.Controls.Add(this.gbDownload);
            this.Controls.Add(this.hdtGridControl1);
            this.Controls.Add(this.hdtFeatureController1);
            this.Controls.Add(this.memoryAddressInput1);
            this.Controls.Add(this.comboBoxBFD);
            this.Name = "FrmBinaryFileDownload";
            this.Text = "FrmBinaryFileDownload";
            ((System.ComponentModel.ISupportInitialize)(this.hdtGridControl1)).EndInit();
            this.gbDownload.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		#region IHDTForm Members

		/// <summary>
		/// Provides the method for which form elements on the 
		/// interface can be initialized with proper data.
		/// </summary>
		public void LoadFormData()
		{
		}

		/// <summary>
		/// Provides form data to storage for future reference.
		/// </summary>
		public HDTLib.FormDataObject FormData
		{
			get
			{
				// A new object is built on every get, and the setter ignores its value, so nothing
				// is restored from stored data.
				HDTLib.FormDataObject fDO = new HDTLib.FormDataObject("Binary File Loader", this.Name);
				return fDO;
			}
			set
			{
			}
		}

        #region ISaveable Members

		public bool SaveEnabled()
		{
			return true;
		}

		public bool SaveAsEnabled()
		{
			return true;
		}

		public void SaveFormAs()
		{
			
		}

		public void SaveForm()
		{
		}

		#endregion

		#endregion

		#region Code for FrmBinaryFileDownload

		/// <summary>
		/// Exposes the same selector whose node and core the cache writes and the patch read.
		/// </summary>
		public HDTFeatureController HDTFeatureController { get { return this.hdtFeatureController1; } }

		#endregion

		private void buSelectFile_Click(object sender, System.EventArgs e)
		{
			// Index 0 writes a host file, so it needs a save dialog. Every other mode reads an
			// existing file.
			if(comboBoxBFD.SelectedIndex == 0)
			{
				SaveFileDialog openDialog = new SaveFileDialog();
				openDialog.Filter = "Binary File (*.bin)|*.bin|All Files|*.*";
				// If the dialog is cancelled, the current path is kept.
				if(openDialog.ShowDialog() == DialogResult.OK)
				{
					// Setting Text raises TextChanged, which enables Execute for a non-empty name.
					tbFilePath.Text = openDialog.FileName;
				}
			}
			else
			{
				OpenFileDialog openDialog = new OpenFileDialog();
				openDialog.Filter = "Binary File (*.bin)|*.bin|All Files|*.*";
				if(openDialog.ShowDialog() == DialogResult.OK)
				{
					tbFilePath.Text = openDialog.FileName;
				}
			}
		}

		private void comboBoxBFD_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Optional controls are hidden first, and each branch re-shows only the ones it uses.
			this.gbDownload.Visible = false;
            this.cbDirtyStateBits.Visible = false;
            this.cbPatchAllNodeCore.Visible = false;
			// The sender is the combo box itself, because only that control is wired to this
			// handler.
			int selectedIndex = ((ComboBox)sender).SelectedIndex;
			// Non-privileged builds omit the L2Cache entry, so their index 4 is "Load Microcode
			// File". It is remapped to 5 so the cases below use the privileged numbering. The
			// inner if binds to this condition, so privileged builds keep 4 as L2Cache.
			if(LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE != LANLETRA.HDT.Functions.BUILD_PRIVILEGE.INTERNAL)
			if(4==selectedIndex)
				selectedIndex = 5;
			if(0==selectedIndex)
			{
				this.hdtGridControl1.Visible = false;
				this.memoryAddressInput1.Visible = true;
				// Dump mode leaves both the address type and the byte count editable, so the user
				// sets how much to read.
				this.memoryAddressInput1.SetStaticAddressTypePhysical(false);
				this.memoryAddressInput1.SetStaticNumBytes(false);
			}
			else if(1==selectedIndex)
			{
				this.hdtGridControl1.Visible = false;
				this.memoryAddressInput1.Visible = true;
				this.memoryAddressInput1.SetStaticAddressTypePhysical(false);
				// For a copy to memory, the byte count is fixed and the address type stays
				// selectable.
				this.memoryAddressInput1.SetStaticNumBytes(true);
			}
			else if( (2==selectedIndex)||
				     (3==selectedIndex)||
						(4==selectedIndex)
					)
			{
				this.hdtGridControl1.Visible = true;
				this.memoryAddressInput1.Visible = false;
				// Reset to two rows so the L2 size row from an earlier L2 selection disappears
				// when switching to I- or DCache.
				this.hdtGridControl1.RowCount = 2;
				// Row 1 and row 2 labels are rewritten on every cache selection. The address cell
				// is reset to zero each time, so an address typed earlier is lost.
				this.hdtGridControl1[1,1].CellType = "Header";
				this.hdtGridControl1[1,1].Text = "Physical Address";
				this.hdtGridControl1[1,1].BaseStyle = "Row Header";
				this.hdtGridControl1[2,1].CellType = "Header";
				this.hdtGridControl1[2,1].Text = "Bytes Written";
				this.hdtGridControl1[2,1].BaseStyle = "Row Header";
				this.hdtGridControl1[1,2].CellType = "MaskEdit";
				this.hdtGridControl1[1,2].MaskEdit.Mask = "XXXXXXXXXXXXXXXX";
				// Sixteen hex digits hold a full 64-bit address. Execute parses the text base 16,
				// e.g. "0000000000001000" becomes 4096.
				this.hdtGridControl1[1,2].Text = "0000000000000000";
				// The address cell enters edit mode only on a double-click.
				this.hdtGridControl1.ActivateCurrentCellBehavior = GridCellActivateAction.DblClickOnCell;
				// Read-only cell that Execute fills with the hex byte count after a cache write.
				this.hdtGridControl1[2,2].CellType = "Static";
				this.hdtGridControl1[2,2].BackColor = System.Drawing.SystemColors.Control;
				// Only DCache (3) and L2 (4) show the download-mode group. The ICache write takes
				// no best-fit flag.
				if(3<=selectedIndex)
				{
					this.gbDownload.Visible = true;
				}
				if(4==selectedIndex)
				{
					// The third row is added only for L2. The RowCount = 2 reset above removes it
					// again for the other caches.
					this.hdtGridControl1.RowCount = 3;
					this.hdtGridControl1[3,1].CellType = "Header";
					this.hdtGridControl1[3,1].Text = "L2 Cache Size";
					this.hdtGridControl1[3,1].BaseStyle = "Row Header";
					this.hdtGridControl1[3,2].CellType = "Static";
					this.hdtGridControl1[3,2].BackColor = System.Drawing.SystemColors.Control;
					try
					{
						// If the lookup throws, the empty catch leaves the size cell blank instead
						// of failing the selection change.
						this.hdtGridControl1[3,2].Text = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].DieCoreOn.L2CacheSizeInKB.ToString();
					}
					catch
					{}
					// Execute reads this checkbox only in the L2 case.
					this.cbDirtyStateBits.Visible = true;
			    }
			}
			else if(5==selectedIndex)
			{
				this.hdtGridControl1.Visible = false;
                this.cbPatchAllNodeCore.Visible = true;
				this.memoryAddressInput1.Visible = true;
				this.memoryAddressInput1.SetStaticAddressTypePhysical(false);
				// Microcode mode shows the address input with a fixed byte count. Execute also
				// fixes the physical address type before writing.
				this.memoryAddressInput1.SetStaticNumBytes(true);				
			}
		}

		private void buExecute_Click(object sender, System.EventArgs e)
		{
			int selectedIndex = comboBoxBFD.SelectedIndex;
			// Same remap as in the selection handler. Without it, a non-privileged microcode
			// request would run the L2 case.
			if(LANLETRA.HDT.Functions.Build.ACCESS_PRIVILEGE != LANLETRA.HDT.Functions.BUILD_PRIVILEGE.INTERNAL)
			if(4==selectedIndex)
				selectedIndex = 5;
			// One buffer is declared for all cases. The cache and microcode cases size it to the
			// whole file length.
			byte[] fileData;
			switch(selectedIndex) 
			{
				case 0:
				    try 
					{
					    // FileMode.Create truncates an existing file before the dump is written.
					    FileStream file = new FileStream(tbFilePath.Text, FileMode.Create);					    
						// The read streams the dumped bytes straight into the open file.
						MemoryAccess ma = MemoryController.Read(this.memoryAddressInput1.GetMemInputs(), file);						
						// The field is updated with the byte count the read actually returned.
						this.memoryAddressInput1.NumOfBytes = (uint)(ma.DataCount);
						file.Flush();
						file.Close();
					}
					catch 
					{
						MessageBox.Show(tbFilePath.Text + " is an invalid file path");
					}
					break;
				case 1:
					try 
					{
						// FileMode.Open throws FileNotFoundException for a missing file, which the
						// first catch below reports.
						FileStream file = new FileStream(tbFilePath.Text, FileMode.Open);
						MemoryAccess ma = MemoryController.Write(this.memoryAddressInput1.GetMemInputs(), file);
						this.memoryAddressInput1.NumOfBytes = (uint)(ma.DataCount);
						file.Flush();
						file.Close();
					}
					catch( System.IO.FileNotFoundException )
					{
						MessageBox.Show( tbFilePath.Text + " is an invalid file path" );
					}
					catch( System.Exception exc )
					{
						MessageBox.Show( "An Error Has Occurred: " + exc.ToString() );
					}
					break;
				case 2:
					try 
					{
						FileStream file = new FileStream(tbFilePath.Text, FileMode.Open);					
						// The buffer is sized to the whole file, and the length is cast to int for
						// Read.
						fileData = new byte[file.Length];
						file.Read(fileData,0,(int)file.Length);
						file.Close();
						// The address text is parsed base 16. Text that is not hex throws
						// FormatException, which the general catch reports together with the
						// exception text.
						int numBytesWritten=ICacheData.WriteBlock(fileData,Convert.ToUInt64(this.hdtGridControl1[1,2].Text,16),
                            this.hdtFeatureController1.GetSelectedNode(),
                            this.hdtFeatureController1.GetSelectedCore());
						// The count is shown in hex, e.g. 4096 bytes displays as "0x1000".
						this.hdtGridControl1[2,2].Text = "0x" + numBytesWritten.ToString("X");
					}
					catch( System.IO.FileNotFoundException )
					{
						MessageBox.Show( tbFilePath.Text + " is an invalid file path" );
					}
					catch( System.Exception exc )
					{
						MessageBox.Show( "An Error Has Occurred: " + exc.ToString() );
					}
					break;
				case 3:
					try 
					{
						FileStream file = new FileStream(tbFilePath.Text, FileMode.Open);					
						fileData = new byte[file.Length];
						file.Read(fileData,0,(int)file.Length);
						file.Close();
						// Unlike the ICache write, this call also passes the best-fit flag.
						int numBytesWritten=DCacheData.WriteBlock(fileData,Convert.ToUInt64(this.hdtGridControl1[1,2].Text,16),
                            this.hdtFeatureController1.GetSelectedNode(),
                            this.hdtFeatureController1.GetSelectedCore(), this.rbBestFit.Checked);
						this.hdtGridControl1[2,2].Text = "0x" + numBytesWritten.ToString("X");
					}
					catch( System.IO.FileNotFoundException )
					{
						MessageBox.Show( tbFilePath.Text + " is an invalid file path" );
					}
					catch( System.Exception exc )
					{
						MessageBox.Show( "An Error Has Occurred: " + exc.ToString() );
					}
					break;
				case 4:
					// This checks only node 0's revision key, and rejects the request before the
					// file is opened.
					if(LANLETRA.HDT.Functions.PCB.Platform.Current[0].RevKey<80000)
					{	
						MessageBox.Show("L2 Download is unavailable for K7 Processors");
						break;
					}
					try 
					{
						FileStream file = new FileStream(tbFilePath.Text, FileMode.Open);					
						fileData = new byte[file.Length];
						file.Read(fileData,0,(int)file.Length);
						file.Close();
						// L2 also takes the dirty-state flag. The address parsing and the hex
						// display of the byte count match the other cache cases.
						int numBytesWritten=L2CacheData.WriteBlock(fileData,Convert.ToUInt64(this.hdtGridControl1[1,2].Text,16),
                            this.hdtFeatureController1.GetSelectedNode(),
                            this.hdtFeatureController1.GetSelectedCore(), this.rbBestFit.Checked, this.cbDirtyStateBits.Checked);
						this.hdtGridControl1[2,2].Text = "0x" + numBytesWritten.ToString("X");
					}
					catch( System.IO.FileNotFoundException )
					{
						MessageBox.Show( tbFilePath.Text + " is an invalid file path" );
					}
					catch( System.Exception exc )
					{
						MessageBox.Show( "An Error Has Occurred: " + exc.ToString() );
					}
					break;
				case 5:
					try 
					{
						// Both static settings are applied before GetMemInputs, so the inputs for
						// the microcode write reflect them.
						this.memoryAddressInput1.SetStaticAddressTypePhysical(true);
						this.memoryAddressInput1.SetStaticNumBytes(true);
						FileStream file = new FileStream(tbFilePath.Text, FileMode.Open);	
						// The microcode image is first written into target memory. The returned
						// access supplies the start address that each patch call uses.
						MemoryAccess ma=MemoryController.Write(this.memoryAddressInput1.GetMemInputs(), file);
						this.memoryAddressInput1.NumOfBytes = (uint)(ma.DataCount);
						// Write has already consumed the stream. Rewinding lets the whole file be
						// read again as the patch image.
						file.Seek( 0, System.IO.SeekOrigin.Begin );
						fileData = new byte[file.Length];
						file.Read(fileData,0,fileData.Length);
						file.Close();
						
						try
						{
                            if (this.cbPatchAllNodeCore.Checked)
                            {
                                // The try encloses both loops, so the first core that throws stops
                                // patching of all remaining cores. Only one error message is
                                // shown.
                                for (int node = 0; node < Platform.Current.NodeList.Count; node++)
                                {
                                    // The core count is read per node from the node list, so nodes
                                    // with different core counts are each covered completely.
                                    for (int core = 0; core < ((Node)Platform.Current.NodeList[node]).Cores.Count; core++)
                                    {
                                        // The start address comes from the preceding memory write,
                                        // not from the address field directly.
                                        controller.DoMicrocodePatch(fileData, ma.StartAddress, node, core);
                                    }
                                }
                            }
                            else
                            {
                                // Without the all-cores option, only the node and core chosen in
                                // the selector are patched.
                                controller.DoMicrocodePatch(fileData, ma.StartAddress, 
                                    this.hdtFeatureController1.GetSelectedNode(), 
                                    this.hdtFeatureController1.GetSelectedCore());
                            }
						}
						catch
						{
							// This message is specific to the patch step. File and memory-write
							// errors fall through to the outer handlers.
							MessageBox.Show( "An error has occurred patching the Microcode.  Verify that the target is connected and in HDT mode.",	"Microcode Patch Error");
						}
					}
					catch( System.IO.FileNotFoundException )
					{
						MessageBox.Show( tbFilePath.Text + " is an invalid file path" );
					}
					catch( System.Exception exc )
					{
						MessageBox.Show( "An Error Has Occurred: " + exc.ToString() );
					}
					break;
				// Reached only if the remapped index falls outside 0 to 5.
				default:
					// With both remaps in place, the indexes the combo box offers all map to a
					// case from 0 to 5.
					MessageBox.Show( "Unsupported selection" );
					break;
		    }
		}

		private void tbFilePath_TextChanged(object sender, System.EventArgs e)
		{
			// Only an empty path is blocked here. Whether the file exists is found out when
			// Execute opens it.
			if(this.tbFilePath.Text.Length > 0)
			{
				this.buExecute.Enabled = true;
			}
			else
			{
				this.buExecute.Enabled = false;
			}
		}

		/// <summary>
		/// Raised by the selector whenever the user picks another node or core.
		/// </summary>
		private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			// The address input follows the selected node/core so that later reads and writes
			// target it.
			memoryAddressInput1.Init(Platform.Current[e.currentNode, e.currentCore], false);
		}
	}
}
