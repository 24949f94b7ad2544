/*
 * Loads cache diagnostics from a chosen folder onto target cores, writes eight 64-bit argument
 * values into target registers, then runs the target and services its requests through a console.
 * Run and Continue resume and reset every CPU over JTAG and start a 1 ms timer with a TimerDialog;
 * when the timer sees DB ready on all CPUs, DBRdyAssertedAll reads the mailbox registers and acts
 * on a return code. Depending on that code it ends the run, shows output, downloads a file,
 * resumes, or waits for console input. Console input is finished in tbConsole_KeyPress, which
 * writes a result back and resumes. The button text, m_DiagRunning, m_firstRun and the saved input
 * request fields carry state between these steps, and Load must succeed before Run is enabled.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Resources;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Features.CacheDiagnosticLoader
{
	/// <summary>
	/// Summary description for CacheDiagnosticLoaderForm.
	/// </summary>
	public class CacheDiagnosticLoaderForm : System.Windows.Forms.Form, LANLETRA.HDT.HDTLib.IHDTForm, LANLETRA.HDT.HDTLib.IHDTFeatureController
	{
		private System.Windows.Forms.Label label2;
		private LANLETRA.HDT.HDTLib.HDTFeatureController hdtFeatureController1;
		private CacheDiagnosticLoaderController m_Controller;
		private string featureName;
		private System.Windows.Forms.TextBox tbDiagPath;
		private System.Windows.Forms.Button buDiag;
		private System.Windows.Forms.RichTextBox tbConsole;
		private Syncfusion.Windows.Forms.Grid.GridControl gridControl1;
		private Syncfusion.Windows.Forms.Grid.GridControl GridArgs;
		private System.Windows.Forms.Button buLoad;
		public System.Windows.Forms.Button buRun;
		/// <summary>
		/// True from Run or Continue until completion, an error, Cancel or BreakIntoHDT; the
		/// DB-ready handlers do nothing while it is false.
		/// </summary>
		private bool m_DiagRunning = false;
		/// <summary>
		/// Progress dialog shown while the target runs; the timer tick calls UpdateTime on it, so
		/// it must exist whenever the timer is running.
		/// </summary>
		private TimerDialog m_timerDlg;
		/// <summary>
		/// Set by a successful load so the first resume skips the step that increments register
		/// 10000000009; every resume clears it.
		/// </summary>
		private bool m_firstRun = true;
		private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Console text length when a 0x80000 input request arrived; the Enter handler takes the
		/// typed text from here to the end.
		/// </summary>
		private int inputStart = 0;
		/// <summary>
		/// startAddress, numBytes, inputNode and inputCore are saved by a 0x80000 request and used
		/// later in tbConsole_KeyPress, after the target is no longer being polled.
		/// </summary>
		private ulong startAddress = 0;
		private ulong numBytes = 0;
		private int inputNode = 0;
		private int inputCore = 0;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem miListHeader;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;

		private System.ComponentModel.Container components = null;

		public CacheDiagnosticLoaderForm(string featureName, CacheDiagnosticLoaderController c)
		{
			InitializeComponent();
			this.featureName = featureName;
			this.m_Controller = c;
			// Run stays disabled until buLoad_Click loads a diagnostic folder.
			this.buRun.Enabled = false;
			
			// Sizes the node/core selector to the platform's cores per node, then preselects the
			// node and core stored under this feature's "Open with Node" and "Open with Core"
			// properties.
			hdtFeatureController1.InitializeNodeCore(LANLETRA.HDT.Functions.PCB.Platform.Current.CoresPerNode);
			this.hdtFeatureController1.SetNodeCore(LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetNode(this.featureName, "Open with Node"), LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetCore(this.featureName, "Open with Core"));
			
			// The argument grid is built here rather than in InitializeComponent: eight rows, "Arg
			// 1" to "Arg 8", each a 16-character mask edit cell starting at sixteen zeros.
			GridArgs = new Syncfusion.Windows.Forms.Grid.GridControl();
			GridArgs.RowCount = 8;
			GridArgs.ColCount = 1;
			GridArgs.ThemesEnabled = false;
			GridArgs.CausesValidation = false;
			GridArgs.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.None;
			GridArgs.CellDoubleClick += new Syncfusion.Windows.Forms.Grid.GridCellClickEventHandler(GridArgs_CellDoubleClick);
			GridArgs[0, 1].Text = "Value";
			for(int i = 1; i <= 8; i++)
			{
				GridArgs[i, 0].Text = "Arg " + i;
				GridArgs[i, 1].CellType = "MaskEdit";
				GridArgs[i, 1].MaskEdit.Mask = "XXXXXXXXXXXXXXXX";
				GridArgs[i, 1].Text = "0000000000000000";
				GridArgs[i, 1].Font.Facename = "Courier New";
				GridArgs[i, 1].Font.Size = 9;
			}

			// Embeds GridArgs as the dropdown of cell (1,1) in gridControl1, so the arguments are
			// edited in a popup from the single "Diagnostic Arguments" cell.
			DropDownGridCellModel model2 = new DropDownGridCellModel(gridControl1.Model);
			model2.EmbeddedGrid = GridArgs;
			gridControl1.CellModels.Add("GridADropCell", model2);
			gridControl1.ShowCurrentCellBorderBehavior = (Syncfusion.Windows.Forms.Grid.GridShowCurrentCellBorder)4;
			gridControl1.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.SetCurrent;

			// Sizes the embedded grid to its header column plus value column.
			GridArgs.Width = GridArgs.ColWidths[0] + GridArgs.ColWidths[1];

			gridControl1[1, 1].Text = "Diagnostic Arguments";
			gridControl1[1, 1].CellType = "GridADropCell";
			FormUtilities.ResizeAllColumns(GridArgs, (Syncfusion.Windows.Forms.Grid.GridResizeToFitOptions)4);
			this.gridControl1.CurrentCellShowingDropDown += new Syncfusion.Windows.Forms.Grid.GridCurrentCellShowingDropDownEventHandler(this.gridControl1_CurrentCellShowingDropDown);
			this.gridControl1.CurrentCellCloseDropDown += new Syncfusion.Windows.Forms.PopupClosedEventHandler(this.gridControl1_CurrentCellCloseDropDown);
			GridArgs.CurrentCellChanged += new EventHandler(GridArgs_CurrentCellChanged);
			hdtFeatureController1.ShowAllNodeAllCoreOption = false;
			// The Interval is in milliseconds, so the tick handler polls for DB ready about every
			// 1 ms while the timer runs.
			this.timer.Tick += new EventHandler(TimerEventProcessor2);
			this.timer.Interval = 1;
			tbConsole.Text = Environment.NewLine;
			tbConsole.ReadOnly = true;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CacheDiagnosticLoaderForm));
			this.tbDiagPath = new System.Windows.Forms.TextBox();
			this.tbConsole = new System.Windows.Forms.RichTextBox();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.miListHeader = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.buLoad = new System.Windows.Forms.Button();
			this.buDiag = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.gridControl1 = new Syncfusion.Windows.Forms.Grid.GridControl();
			this.buRun = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
			this.SuspendLayout();
			// 
			// tbDiagPath
			// 
			this.tbDiagPath.Location = new System.Drawing.Point(96, 8);
			this.tbDiagPath.Name = "tbDiagPath";
			this.tbDiagPath.Size = new System.Drawing.Size(248, 20);
			this.tbDiagPath.TabIndex = 11;
			this.tbDiagPath.Text = "";
			// 
			// tbConsole
			// 
			this.tbConsole.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbConsole.ContextMenu = this.contextMenu1;
			this.tbConsole.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbConsole.Location = new System.Drawing.Point(8, 56);
			this.tbConsole.Name = "tbConsole";
			this.tbConsole.ReadOnly = true;
			this.tbConsole.Size = new System.Drawing.Size(552, 312);
			this.tbConsole.TabIndex = 10;
			this.tbConsole.Text = "";
			this.tbConsole.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbConsole_KeyDown);
			this.tbConsole.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbConsole_KeyPress);
			this.tbConsole.SelectionChanged += new System.EventHandler(this.tbConsole_SelectionChanged);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.miListHeader,
																						 this.menuItem1,
																						 this.menuItem2});
			// 
			// miListHeader
			// 
			this.miListHeader.Index = 0;
			this.miListHeader.Text = "List Header On Load";
			this.miListHeader.Click += new System.EventHandler(this.miListHeader_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "Copy";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.Text = "Select All";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// buLoad
			// 
			this.buLoad.Location = new System.Drawing.Point(432, 8);
			this.buLoad.Name = "buLoad";
			this.buLoad.Size = new System.Drawing.Size(128, 20);
			this.buLoad.TabIndex = 13;
			this.buLoad.Text = "Load Diagnostic";
			this.buLoad.Click += new System.EventHandler(this.buLoad_Click);
			// 
			// buDiag
			// 
			this.buDiag.Location = new System.Drawing.Point(352, 8);
			this.buDiag.Name = "buDiag";
			this.buDiag.Size = new System.Drawing.Size(72, 20);
			this.buDiag.TabIndex = 12;
			this.buDiag.Text = "Browse...";
			this.buDiag.Click += new System.EventHandler(this.buDiag_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 23);
			this.label2.TabIndex = 17;
			this.label2.Text = "Diagnostic Path:";
			// 
			// hdtFeatureController1
			// 
			this.hdtFeatureController1.ButtonsEnabled = true;
			this.hdtFeatureController1.ButtonsVisible = false;
			this.hdtFeatureController1.CoresVisible = true;
			this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hdtFeatureController1.Location = new System.Drawing.Point(0, 377);
			this.hdtFeatureController1.Name = "hdtFeatureController1";
			this.hdtFeatureController1.NodeCoreEnabled = true;
			this.hdtFeatureController1.NodesVisible = true;
			this.hdtFeatureController1.RefreshEnabled = true;
			this.hdtFeatureController1.ShowAllNodeAllCoreOption = false;
			this.hdtFeatureController1.Size = new System.Drawing.Size(568, 21);
			this.hdtFeatureController1.TabIndex = 18;
			this.hdtFeatureController1.WriteAllEnabled = true;
			this.hdtFeatureController1.WriteAllVisible = false;
			this.hdtFeatureController1.WriteChangeEnabled = true;
			this.hdtFeatureController1.WriteChgVisible = false;
			// 
			// gridControl1
			// 
			this.gridControl1.ColCount = 1;
			this.gridControl1.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("gridControl1.ColWidths")));
			this.gridControl1.Location = new System.Drawing.Point(8, 32);
			this.gridControl1.Name = "gridControl1";
			this.gridControl1.Properties.ColHeaders = false;
			this.gridControl1.Properties.RowHeaders = false;
			this.gridControl1.RowCount = 1;
			this.gridControl1.Size = new System.Drawing.Size(152, 16);
			this.gridControl1.TabIndex = 19;
			this.gridControl1.Text = "gridControl1";
			// 
			// buRun
			// 
			this.buRun.Location = new System.Drawing.Point(432, 32);
			this.buRun.Name = "buRun";
			this.buRun.Size = new System.Drawing.Size(128, 20);
			this.buRun.TabIndex = 20;
			this.buRun.Text = "Run Diagnostic";
			this.buRun.Click += new System.EventHandler(this.buExecute_Click);
			// 
			// CacheDiagnosticLoaderForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(568, 398);
			this.ContextMenu = this.contextMenu1;
			this.Controls.Add(this.buRun);
			this.Controls.Add(this.gridControl1);
			this.Controls.Add(this.hdtFeatureController1);
			this.Controls.Add(this.tbDiagPath);
			this.Controls.Add(this.tbConsole);
			this.Controls.Add(this.buLoad);
			this.Controls.Add(this.buDiag);
			this.Controls.Add(this.label2);
			this.Name = "CacheDiagnosticLoaderForm";
			this.ShowInTaskbar = false;
			this.Text = "CacheDiagnosticLoaderForm";
			this.Closed += new System.EventHandler(this.CacheDiagnosticLoaderForm_Closed);
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Fills the path box from a folder browser; cancelling leaves the current path unchanged.
		/// </summary>
		private void buDiag_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				this.tbDiagPath.Text = dlg.SelectedPath;
			}
		}
		
		/// <summary>
		/// The button's text acts as its state: "Run Diagnostic" and "Continue Diagnostic" start a
		/// resume, and "Cancel Diagnostic" stops polling. Any other text does nothing.
		/// </summary>
		private void buExecute_Click(object sender, System.EventArgs e)
		{
			if(this.buRun.Text == "Run Diagnostic" || this.buRun.Text == "Continue Diagnostic")
			{
				this.m_DiagRunning = true;
				ResumeTargetExecution();
			}
			else if(this.buRun.Text == "Cancel Diagnostic")
			{
				// Cancel only stops polling and closes the dialog; it makes no JTAG call, so the
				// target is left as it is.
				this.m_DiagRunning = false;
				this.timer.Stop();
				this.m_timerDlg.Close();
				this.buRun.Text = "Continue Diagnostic";
				Application.DoEvents();
			}
		}
		
		/// <summary>
		/// Writes each argument to a register by ID and then writes and reads it back. When
		/// cdlVersion is "1.7" this is done on every core of every node, otherwise only on the
		/// selected node and core. buLoad_Click passes grid row 1 as the first parameter, so Arg 1
		/// goes to ID 10000000007 and Arg 8 to ID 10000000000.
		/// </summary>
		private void SetDiagnosticArguments(ulong edi, ulong esi, ulong ebp, ulong esp, ulong ebx, 
             ulong edx, ulong ecx, ulong eax)
		{
		    if(this.m_Controller.cdlVersion == "1.7")
			{
		     for(int node = 0; node < Platform.Current.NodeList.Count; node++)
			 	for(int core = 0; core < (Platform.Current.NodeList[node] as Node).Cores.Count; core++)
				{
					Register d_eax = Platform.Current[node, core].RegisterArray.RegByID("10000000000");
		  			Register d_ebx = Platform.Current[node, core].RegisterArray.RegByID("10000000003");
		    		Register d_ecx = Platform.Current[node, core].RegisterArray.RegByID("10000000001");
		    		Register d_edx = Platform.Current[node, core].RegisterArray.RegByID("10000000002");
		    		Register d_esp = Platform.Current[node, core].RegisterArray.RegByID("10000000004");
		    		Register d_ebp = Platform.Current[node, core].RegisterArray.RegByID("10000000005");
		    		Register d_esi = Platform.Current[node, core].RegisterArray.RegByID("10000000006");
		    		Register d_edi = Platform.Current[node, core].RegisterArray.RegByID("10000000007");
		    
		    		d_eax.Value = eax;
		    		d_ebx.Value = ebx;
		    		d_ecx.Value = ecx;
		    		d_edx.Value = edx;
		    		d_esp.Value = esp;
		    		d_ebp.Value = ebp;
		    		d_esi.Value = esi;
		    		d_edi.Value = edi;
		    
		    		d_eax.WriteReadTarget();
		    		d_ebx.WriteReadTarget();
		    		d_ecx.WriteReadTarget();
		    		d_edx.WriteReadTarget();
		    		d_esp.WriteReadTarget();
		    		d_ebp.WriteReadTarget();
		    		d_esi.WriteReadTarget();
		    		d_edi.WriteReadTarget();
	   	    	}
	   	   	}
			else
			{
		    	Register d_eax = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000000");
		  		Register d_ebx = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000003");
		    	Register d_ecx = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000001");
		    	Register d_edx = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000002");
		    	Register d_esp = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000004");
		    	Register d_ebp = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000005");
		    	Register d_esi = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000006");
		    	Register d_edi = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000007");
		    
		    	d_eax.Value = eax;
		    	d_ebx.Value = ebx;
		    	d_ecx.Value = ecx;
		    	d_edx.Value = edx;
		    	d_esp.Value = esp;
		    	d_ebp.Value = ebp;
		    	d_esi.Value = esi;
		    	d_edi.Value = edi;
		    
		    	d_eax.WriteReadTarget();
		    	d_ebx.WriteReadTarget();
		    	d_ecx.WriteReadTarget();
		    	d_edx.WriteReadTarget();
		    	d_esp.WriteReadTarget();
		    	d_ebp.WriteReadTarget();
		    	d_esi.WriteReadTarget();
		    	d_edi.WriteReadTarget();
			}
		}
		
		/// <summary>
		/// Appends the loaded file's header fields to the console; CRC and Type print as eight
		/// lowercase hex digits, for example 255 as 000000ff.
		/// </summary>
		private void PrintDiagInfo(string filename, CacheDiagnostic cd)
		{
			this.tbConsole.Text += "=-=-=-=-=-=-=-=-=-=-=-=-=-" + Environment.NewLine;
			this.tbConsole.Text += "File Name: " + filename + Environment.NewLine;
			this.tbConsole.Text += "tag: " + cd.FileTag + Environment.NewLine;
			this.tbConsole.Text += "size: " + cd.FileSize + Environment.NewLine;
			this.tbConsole.Text += "crce: " + cd.CRC.ToString("x8") + Environment.NewLine;
			this.tbConsole.Text += "min cache size: " + cd.MinCacheSize + Environment.NewLine;
			this.tbConsole.Text += "version: " + cd.Version + Environment.NewLine;
			this.tbConsole.Text += "type: " + cd.Type.ToString("x8") + Environment.NewLine;
			this.tbConsole.Text += "   |- isb: " + cd.ISB + Environment.NewLine;
			this.tbConsole.Text += "   |- bfb: " + cd.BFB + Environment.NewLine;
			this.tbConsole.Text += "   |- idb: " + cd.IDB + Environment.NewLine;
			this.tbConsole.Text += "   |- w: " + cd.W + Environment.NewLine;
			this.tbConsole.Text += "   |- smc: " + cd.SMC + Environment.NewLine;
			this.tbConsole.Text += "   |- wb: " + cd.WB + Environment.NewLine;
			this.tbConsole.Text += "   |- IxD: " + cd.IxD + Environment.NewLine;
			this.tbConsole.Text += "   |- d " + cd.D + Environment.NewLine;
			this.tbConsole.Text += "   |- s " + cd.S + Environment.NewLine;
			this.tbConsole.Text += "   |- scsb " + cd.SCSB + Environment.NewLine;
			this.tbConsole.Text += "   |- sipb " + cd.SIPB + Environment.NewLine;
			this.tbConsole.Text += "   |- wbl2 " + cd.WBL2 + Environment.NewLine;
			this.tbConsole.Text += "Overlay ID: " + cd.OverlayID + Environment.NewLine;
			this.tbConsole.Text += "Start Addr: " + cd.StartAddr + Environment.NewLine;
			this.tbConsole.Text += "Diagnostic Version: " + this.m_Controller.cdlVersion + Environment.NewLine;
			this.tbConsole.Text += "=-=-=-=-=-=-=-=-=-=-=-=-=-" + Environment.NewLine;

			// Focusing the console, placing the caret after the last character and scrolling to it
			// keeps the newest output in view; the same three calls follow each console append in
			// this form.
			this.tbConsole.Select();
			this.tbConsole.Select(this.tbConsole.Text.Length, 0);
			this.tbConsole.ScrollToCaret();
		}

		/// <summary>
		/// Prepares and restarts the target, then starts polling. Every path that continues a run
		/// after a load, a Run click or a serviced request comes through here.
		/// </summary>
		private void ResumeTargetExecution()
		{
			int x = 0;
			if(this.m_DiagRunning == true)
			{
				this.buRun.Text = "Cancel Diagnostic";
			}
			// On a resume after the first, register 10000000009 on the selected core is read,
			// increased by one and written back, for example 0x1000 becomes 0x1001. The first
			// resume after a load skips this.
			if(this.m_firstRun == false)
			{
				Register returnAddr = Platform.Current[this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore()].RegisterArray.RegByID("10000000009");
				returnAddr.ReadTarget();
				returnAddr.Value += 1;
				returnAddr.WriteReadTarget();
			}
			this.m_firstRun = false;
			if(this.m_timerDlg != null)
			{
				this.m_timerDlg.Visible = false;
				Console.WriteLine("Close 1");
				//parent of HDTForm
				this.Parent.Parent.Parent.BringToFront();
				Application.DoEvents();
			}

			// The timer is stopped before the old dialog is closed so no tick calls UpdateTime on
			// a closed dialog.
			this.timer.Stop();

			//Close the current dialog and open a new one.
			while(this.m_timerDlg != null)
			{
				this.m_timerDlg.Close();
				this.m_timerDlg = null;
				Console.WriteLine("setting to null: " + x++);
			}
			// The new dialog is created before timer.Start because the tick handler uses
			// m_timerDlg at once.
			this.m_timerDlg = new TimerDialog(this);
			
			//Reset Target and start OS.
			JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_RESET);
			timer.Start();

			//now display dialog
			this.m_timerDlg.Show();
		}
				
		/// <summary>
		/// Runs from the timer tick after DB ready asserts. It finds which core raised a request,
		/// reads that core's mailbox registers and acts on the return code in register 10000000000.
		/// Each branch either ends the run, waits for console input, or resumes.
		/// </summary>
		private void DBRdyAssertedAll()
		{
			//This method can't run while another event is
			//still running, because it will fail every time.
			//Therefore actions are taken based on whether
			//diagnostic is running and the Native UI still exists.
			if(this.m_DiagRunning == true && this.tbConsole != null)
			{
		 	// Only node 0, core 0 is checked for DB ready before any mailbox is read.
		 	if(Platform.Current[0, 0].DBReadyState == true)
			{
				int node = 0, core = 0;
				Register MailboxA;
				Register MailboxD;
				bool flag = false;
				
				if(this.m_Controller.cdlVersion == "1.7")
				{
				// This scan stops at the first match in node-then-core order, so only that core is
				// cleared on this pass. If nothing matches node and core stay 0, and
				// the reads below and the error message use node 0, core 0.
				for(int n = 0; n < Platform.Current.NodeList.Count && !flag; n++)
			 	for(int c = 0; c < (Platform.Current.NodeList[n] as Node).Cores.Count && !flag; c++)
				{
					MailboxA = Platform.Current[n, c].RegisterArray.RegByID("10000000001");
		  			MailboxD = Platform.Current[n, c].RegisterArray.RegByID("20000000002"); 
		  			MailboxA.ReadTarget();
		  			MailboxD.ReadTarget();
		  			// A core matches when register 10000000001 equals 0x64EE95 and register
		  			// 20000000002 has every bit of 0x9C4A0000 set. Clearing bits 20 to 31 removes
		  			// bit 31 among others, so the value written back fails that mask test on a
		  			// later scan.
		  			if((MailboxA.Value == 0x64EE95) &&  ((MailboxD.Value & 0x9C4A0000) == 0x9C4A0000))
		  			{
		  				node = n; core = c; flag = true;
		  				MailboxD.SetBitsValue(20, 31, 0x0);   
          				MailboxD.WriteTarget();
		  			}
				}
				}
				else
				{
				// For versions other than "1.7", only the selected node and core is checked, and
				// only register 10000000001 is compared, with no mask test.
				node = this.hdtFeatureController1.GetSelectedNode();
				core = this.hdtFeatureController1.GetSelectedCore();
				MailboxA = Platform.Current[node, core].RegisterArray.RegByID("10000000001");
		  			MailboxA.ReadTarget();
				if(MailboxA.Value == 0x64EE95)
					flag = true;
				}
					
		    	// These reads use the matched core, or node 0, core 0 when nothing matched. The
		    	// values are returned by the switch or shown in the error text.
		    	Register returnValue = Platform.Current[node, core].RegisterArray.RegByID("10000000000");
		  		Register returnAddr = Platform.Current[node, core].RegisterArray.RegByID("10000000003");
		    	MailboxA = Platform.Current[node, core].RegisterArray.RegByID("10000000001");
		    	Register MailboxB = Platform.Current[node, core].RegisterArray.RegByID("10000000002");
		    	Register cbosrcaddr0 = Platform.Current[node, core].RegisterArray.RegByID("10000000006");

		    	returnValue.ReadTarget();
		    	returnAddr.ReadTarget();
		    	MailboxA.ReadTarget();
		    	MailboxB.ReadTarget();
		  		cbosrcaddr0.ReadTarget();

		if(flag == true) //9C4A
				{	


				// Only an exact value of register 10000000000 selects a case; any other value
				// resumes the target without output.
				switch (returnValue.Value)
				{
					// This ends the run and moves the node/core selector to the reporting core.
					// Later steps that use the selected core, such as the return-address step in
					// ResumeTargetExecution, then act on
					// it.
					case 0x20000: //Output String
						this.tbConsole.Text += "Return Value: " + returnAddr.StrValue + Environment.NewLine;
						this.tbConsole.Text += "Diagnostic Complete (Node " + node + ", Core " + core + ")." + Environment.NewLine + Environment.NewLine;

						this.tbConsole.Select();
						this.tbConsole.Select(this.tbConsole.Text.Length, 0);
						this.tbConsole.ScrollToCaret();

						this.buRun.Text = "Continue Diagnostic";
						this.m_DiagRunning = false;
						HDTFeatureController.SetNodeCore(node, core);
						break;
					// Opens the console for typing and saves the request's address (register
					// 10000000006), byte count (register 10000000002) and core. No resume happens
					// here; polling stays stopped until Enter is pressed in tbConsole_KeyPress.
					case 0x80000: //Read from HDT Console
						this.tbConsole.ReadOnly = false;

						this.tbConsole.Select();
						this.tbConsole.Select(this.tbConsole.Text.Length, 0);
						this.tbConsole.ScrollToCaret();
						this.inputStart = this.tbConsole.Text.Length;

						startAddress = cbosrcaddr0.Value;
						numBytes = MailboxB.Value;
						inputNode = node;
						inputCore = core;
						break;
					case 0x1FFFF: //Write
						// The controller turns the given bytes into text on every write request,
						// but the text is appended only when register 10000000003 reads 0; the
						// target is resumed either way.
						string myString = this.m_Controller.WriteBytesFromAddress(cbosrcaddr0.Value, MailboxB.Value, node, core);
						if(returnAddr.Value == 0)
						{
							this.tbConsole.Text += myString;

							this.tbConsole.Select();
							this.tbConsole.Select(this.tbConsole.Text.Length, 0);
							this.tbConsole.ScrollToCaret();
						}
						Application.DoEvents();
						ResumeTargetExecution();
						break;
					case 0x340000: //Download
						// The value of register 10000000003 is cast to int and passed to
						// FileDownload, then the target resumes.
						this.m_Controller.FileDownload((int)returnAddr.Value, node, core);
						ResumeTargetExecution();
						break;
					default: //Don't know return code
						Application.DoEvents();
						ResumeTargetExecution();
						break;
				}
			}
			else
			{
				// With no matching core the run ends, and the error shows register 10000000001 as
				// it was just read.
				this.m_DiagRunning = false;
				this.tbConsole.Text += "Error: Invalid Return Code(0x" + MailboxA.StrValue + ")";
				this.tbConsole.Text += Environment.NewLine;
				this.tbConsole.Text += Environment.NewLine;

				this.tbConsole.Select();
				this.buRun.Text = "Continue Diagnostic";
				this.tbConsole.Select(this.tbConsole.Text.Length, 0);
				this.tbConsole.ScrollToCaret();
			}
			}
			}
		}

		/// <summary>
		/// Takes a DBReadyState argument that the body does not read. Otherwise it follows the same
		/// steps as DBRdyAssertedAll, including resuming or ending the run by return code.
		/// </summary>
		private void jtagLib_DBReadyAssertedAll(DBReadyState state)
		{
			//This method can't run while another event is
			//still running, because it will fail every time.
			//Therefore actions are taken based on whether
			//diagnostic is running and the Native UI still exists.
			if(this.m_DiagRunning == true && this.tbConsole != null)
			{
		 	if(Platform.Current[0, 0].DBReadyState == true)
			{
				int node = 0, core = 0;
				Register MailboxA;
				Register MailboxD;
				bool flag = false;
				
				if(this.m_Controller.cdlVersion == "1.7")
				{
				// The nested scan exits by the two flag checks after a match instead of by loop
				// conditions, so the first match in node-then-core order is the only core cleared.
				for(int n = 0; n < Platform.Current.NodeList.Count; n++)
				{
			 	for(int c = 0; c < (Platform.Current.NodeList[n] as Node).Cores.Count; c++)
				{
					MailboxA = Platform.Current[n, c].RegisterArray.RegByID("10000000001");
		  			MailboxD = Platform.Current[n, c].RegisterArray.RegByID("20000000002"); 
		  			MailboxA.ReadTarget();
		  			MailboxD.ReadTarget();
		  			if((MailboxA.Value == 0x64EE95) &&  ((MailboxD.Value & 0x9C4A0000) == 0x9C4A0000))
		  			{
		  				node = n; core = c; flag = true;
		  				MailboxD.SetBitsValue(20, 31, 0x0);   
          				MailboxD.WriteTarget();
		  			}
					if(flag == true)
					{
						break;
					}
				}
					if(flag == true)
					{
						break;
					}
				}
				}
				else
				{
				node = this.hdtFeatureController1.GetSelectedNode();
				core = this.hdtFeatureController1.GetSelectedCore();
				MailboxA = Platform.Current[node, core].RegisterArray.RegByID("10000000001");
		  			MailboxA.ReadTarget();
				if(MailboxA.Value == 0x64EE95)
					flag = true;
				}
					
		    	Register returnValue = Platform.Current[node, core].RegisterArray.RegByID("10000000000");
		  		Register returnAddr = Platform.Current[node, core].RegisterArray.RegByID("10000000003");
		    	MailboxA = Platform.Current[node, core].RegisterArray.RegByID("10000000001");
		    	Register MailboxB = Platform.Current[node, core].RegisterArray.RegByID("10000000002");
		    	Register cbosrcaddr0 = Platform.Current[node, core].RegisterArray.RegByID("10000000006");

		    	returnValue.ReadTarget();
		    	returnAddr.ReadTarget();
		    	MailboxA.ReadTarget();
		    	MailboxB.ReadTarget();
		  		cbosrcaddr0.ReadTarget();

		if(flag == true) //9C4A
				{	


				// Same dispatch as DBRdyAssertedAll. The 0x20000 case also moves the node/core
				// selector to the reporting core, and later resumes then act on that core.
				switch (returnValue.Value)
				{
					case 0x20000: //Output String
						this.tbConsole.Text += "Return Value: " + returnAddr.StrValue + Environment.NewLine;
						this.tbConsole.Text += "Diagnostic Complete (Node " + node + ", Core " + core + ")." + Environment.NewLine + Environment.NewLine;

						this.tbConsole.Select();
						this.tbConsole.Select(this.tbConsole.Text.Length, 0);
						this.tbConsole.ScrollToCaret();

						this.buRun.Text = "Continue Diagnostic";
						this.m_DiagRunning = false;
						HDTFeatureController.SetNodeCore(node, core);
						break;
					case 0x80000: //Read from HDT Console
						this.tbConsole.ReadOnly = false;

						this.tbConsole.Select();
						this.tbConsole.Select(this.tbConsole.Text.Length, 0);
						this.tbConsole.ScrollToCaret();
						this.inputStart = this.tbConsole.Text.Length;

						startAddress = cbosrcaddr0.Value;
						numBytes = MailboxB.Value;
						inputNode = node;
						inputCore = core;
						break;
					case 0x1FFFF: //Write
						string myString = this.m_Controller.WriteBytesFromAddress(cbosrcaddr0.Value, MailboxB.Value, node, core);
						if(returnAddr.Value == 0)
						{
							this.tbConsole.Text += myString;

							this.tbConsole.Select();
							this.tbConsole.Select(this.tbConsole.Text.Length, 0);
							this.tbConsole.ScrollToCaret();
						}
						Application.DoEvents();
						ResumeTargetExecution();
						break;
					case 0x340000: //Download
						this.m_Controller.FileDownload((int)returnAddr.Value, node, core);
						ResumeTargetExecution();
						break;
					default: //Don't know return code
						Application.DoEvents();
						ResumeTargetExecution();
						break;
				}
			}
			else
			{
				this.m_DiagRunning = false;
				this.tbConsole.Text += "Error: Invalid Return Code(0x" + MailboxA.StrValue + ")";
				this.tbConsole.Text += Environment.NewLine;
				this.tbConsole.Text += Environment.NewLine;

				this.tbConsole.Select();
				this.buRun.Text = "Continue Diagnostic";
				this.tbConsole.Select(this.tbConsole.Text.Length, 0);
				this.tbConsole.ScrollToCaret();
			}
			}
			}
		}

		#region IHDTForm Members

		/// <summary>
		/// A new FormDataObject holding the feature name and the form's Name is built on each get;
		/// assignments are ignored.
		/// </summary>
		public FormDataObject FormData
		{
			get 
			{
				FormDataObject FormData = new FormDataObject(this.featureName, this.Name);
				return FormData; 
			}
			set{}
		}
		#endregion

		private void gridControl1_CurrentCellShowingDropDown(object sender, Syncfusion.Windows.Forms.Grid.GridCurrentCellShowingDropDownEventArgs e)
		{
			// Makes the popup fit the argument grid's two columns and nine rows, with 20 pixels
			// extra each way.
			e.Size = new System.Drawing.Size(this.GridArgs.ColWidths.GetTotal(0, 1) + 20, this.GridArgs.RowHeights.GetTotal(0, 8) + 20);
		}

		/// <summary>
		/// Loads every diagnostic in the chosen folder onto the selected core, reports what was
		/// loaded, and writes the grid arguments into target registers.
		/// </summary>
		private void buLoad_Click(object sender, System.EventArgs e)
		{
			// cdlVersion is reset to "1.6" before loading. The value it holds once
			// LoadDiagnosticPath returns decides whether later register work covers all cores or
			// only the selected one.
			this.m_Controller.cdlVersion = "1.6";
			if(this.tbDiagPath.Text.Length > 0 && Directory.Exists(this.tbDiagPath.Text))
			{
				ArrayList diagsLoaded = CacheDiagnostic.LoadDiagnosticPath(this.tbDiagPath.Text, this.tbConsole, 
					this.m_Controller, this.hdtFeatureController1.GetSelectedNode(), this.hdtFeatureController1.GetSelectedCore());
				this.tbConsole.Text += "Diagnostic Loaded: " + Environment.NewLine + "(" + tbDiagPath.Text + ")" + Environment.NewLine;
				this.tbConsole.Text += "Nodes/Cores Loaded [Node, Core]: " + Environment.NewLine;

				for(int i = 0; i < diagsLoaded.Count; i++)
				{
					// One line per loaded diagnostic: its overlay ID in uppercase hex, for example
					// 26 as 1A, followed by its loaded node/core strings.
					this.tbConsole.Text += "Overlay ID: " + (diagsLoaded[i] as CacheDiagnostic).OverlayID.ToString("X") + "  ";
					foreach(string myString in (diagsLoaded[i] as CacheDiagnostic).NodesCoresLoaded)
					{
						this.tbConsole.Text += myString;
					}
					this.tbConsole.Text += Environment.NewLine;
				}
				this.tbConsole.Text += Environment.NewLine;
				if(this.miListHeader.Checked)
				{
					foreach(CacheDiagnostic cd in diagsLoaded)
					{
						PrintDiagInfo(cd.Path, cd);
					}
				}
				// Each cell is parsed as base-16. Convert.ToUInt64 throws FormatException on
				// non-hex text, and the arguments are all parsed before any register is written.
				SetDiagnosticArguments(Convert.ToUInt64(GridArgs[1, 1].Text, 16), Convert.ToUInt64(GridArgs[2, 1].Text, 16), 
				Convert.ToUInt64(GridArgs[3, 1].Text, 16), Convert.ToUInt64(GridArgs[4, 1].Text, 16), 
				Convert.ToUInt64(GridArgs[5, 1].Text, 16), Convert.ToUInt64(GridArgs[6, 1].Text, 16), 
				Convert.ToUInt64(GridArgs[7, 1].Text, 16), Convert.ToUInt64(GridArgs[8, 1].Text, 16));this.tbConsole.Text += "Arguments: " + 
					GridArgs[1, 1].Text + ", " + GridArgs[2, 1].Text + ", " + GridArgs[3, 1].Text + ", " + 
					GridArgs[4, 1].Text + ", " + GridArgs[5, 1].Text + ", " + GridArgs[6, 1].Text + ", " + 
					GridArgs[7, 1].Text + ", " + GridArgs[8, 1].Text + Environment.NewLine;

				this.tbConsole.Select();
				this.tbConsole.Select(this.tbConsole.Text.Length, 0);
				this.tbConsole.ScrollToCaret();
				// A new load restarts the sequence: the label is back to Run, and the next resume
				// skips the register 10000000009 increment.
				this.buRun.Text = "Run Diagnostic";
				m_firstRun = true;
				this.buRun.Enabled = true;
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("A vaild folder must be selected before Diagnostic can be loaded.");
			}
		}

		/// <summary>
		/// An emptied cell is refilled with "0" so that buLoad_Click's base-16 parse has digits to
		/// read.
		/// </summary>
		private void GridArgs_CurrentCellChanged(object sender, System.EventArgs e)
		{
			Syncfusion.Windows.Forms.Grid.GridCurrentCell currentCell = this.GridArgs.CurrentCell;
			Syncfusion.Windows.Forms.Grid.GridMaskEditCellRenderer renderer = currentCell.Renderer as Syncfusion.Windows.Forms.Grid.GridMaskEditCellRenderer;
			if(renderer.ControlText.Length == 0)
			{
				renderer.ControlText = "0";
			}
		}

		private void GridArgs_CellDoubleClick(object sender, Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs e)
		{
			this.GridArgs.CurrentCell.BeginEdit(true);
		}

		/// <summary>
		/// Ends any edit in progress when the popup closes, so the typed value is in the cell text
		/// that buLoad_Click reads.
		/// </summary>
		private void gridControl1_CurrentCellCloseDropDown(object sender, Syncfusion.Windows.Forms.PopupClosedEventArgs e)
		{
			this.GridArgs.CurrentCell.EndEdit();
		}

		/// <summary>
		/// The flag is cleared first, so when the timer next sees DB ready, DBRdyAssertedAll
		/// returns without acting and no resume follows.
		/// </summary>
		public void BreakIntoHDT()
		{
			m_DiagRunning = false;
			JTagOperation.EnterHDTDebugModeAll();
		}
		/// <summary>
		/// Each tick updates the dialog's time. The timer is stopped as soon as DB ready asserts on
		/// all CPUs, so the dispatch, which can pump messages with DoEvents and resume, never runs
		/// for a second tick at once.
		/// </summary>
		private void TimerEventProcessor2(object myObject, EventArgs myEventArgs)
		{
			this.m_timerDlg.UpdateTime();
			if(JTagOperation.IsDBReadyAssertedAll() == true)
			{
				//If DB Ready has asserted, we can stop the timer.
				this.timer.Stop();
				Console.WriteLine("Close 3");
				this.m_timerDlg.Close();
				DBRdyAssertedAll();
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Toggles whether buLoad_Click also prints each loaded file's header.
		/// </summary>
		private void miListHeader_Click(object sender, System.EventArgs e)
		{
			this.miListHeader.Checked = !this.miListHeader.Checked;
		}

		/// <summary>
		/// Active only while a 0x80000 input request has made the console editable; it moves the
		/// caret to the end so typed text goes to the end of the console.
		/// </summary>
		private void tbConsole_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(this.tbConsole.ReadOnly == false)
			{
				int textLength = this.tbConsole.Text.Length;
				int numLines = this.tbConsole.Lines.Length;
				int lastLineLength = tbConsole.Lines[numLines-1].Length;
				tbConsole.Select(this.tbConsole.Text.Length, 0);
				if(e.KeyCode == Keys.Return)
				{
					tbConsole.Select(textLength, 0);
				}
				else if(e.KeyCode == Keys.ControlKey)
				{
					//Allow Ctrl+C; Ctrl+V.
				}
				else if(e.KeyCode == Keys.Home)
				{
					// Places the caret one character after the start of the last line; with 100
					// characters and a 10-character last line it lands at 91.
					tbConsole.Select(textLength - lastLineLength + 1, 0);
					e.Handled = true;
				}
				else
				{
					// The caret was moved to the end above, so cursorPos equals textLength here.
					// Left and Back are then suppressed only when the last line is empty.
					int cursorPos = this.tbConsole.SelectionStart;
					int curLine = tbConsole.GetLineFromCharIndex(cursorPos);
					
					if(curLine < numLines - 1)
					{
						tbConsole.Select(textLength, 0);
					}
					else if(e.KeyCode == Keys.Left || e.KeyCode == Keys.Back)
					{
						if(cursorPos - (textLength - lastLineLength) <= 0)
						{
							e.Handled = true;
						}
					}
					else
					{
						if(cursorPos - (textLength - lastLineLength) == 0)
						{
							tbConsole.Select(textLength, 0);
						}
					}
				}
			}
		}

		private void tbConsole_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Moving the caret to the end before every key press makes typed characters append
			// rather than insert.
			this.tbConsole.Select(this.tbConsole.Text.Length, 0);
			if(this.tbConsole.ReadOnly == false && e.KeyChar == '\r')
			{
				// Takes everything typed since inputStart; Select clamps the oversized length to
				// the end of the text. The last character, if any, is dropped before buffering.
				tbConsole.Select(inputStart, tbConsole.Text.Length);
				string selText = tbConsole.SelectedText;
				tbConsole.Select(tbConsole.Text.Length, 0);
				if(selText.Length > 0)
					selText = selText.Remove(selText.Length-1, 1);
				// The typed text is handed to the controller before ReadBytesFromAddress is called
				// with the address, byte count and core saved by the 0x80000 request.
				this.m_Controller.LoadInputByteBuffer(selText);

				ulong addr = this.m_Controller.ReadBytesFromAddress(this.startAddress, 
					this.numBytes, this.inputNode, 
					this.inputCore);

				// The value from ReadBytesFromAddress goes back through the register with ID
				// 10000000002, the one read as mailbox B for numBytes, on the core that raised
				// the request. The console is made read-only again before the resume so later keys are
				// not taken as input.
				Register input = Platform.Current[this.inputNode, 
					this.inputCore].RegisterArray.RegByID("10000000002");
				input.Value = addr;
				input.WriteReadTarget();
					
				tbConsole.ReadOnly = true;
				ResumeTargetExecution();
			}
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			this.tbConsole.Copy();
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			this.tbConsole.SelectAll();
		}

		private void tbConsole_SelectionChanged(object sender, System.EventArgs e)
		{
		}


		#region IHDTFeatureController Members
		/// <summary>
		/// Mnemonics are tried first; a handled one returns true, and anything else falls through
		/// to the base handling.
		/// </summary>
		protected override bool ProcessDialogChar(char charCode)
		{
			if (ProcessMnemonic(charCode))
				return true;
			
			return base.ProcessDialogChar (charCode);
		}
		
		/// <summary>
		/// Stopping and disposing the timer keeps ticks from polling the target or touching the
		/// dialog after the form closes.
		/// </summary>
		private void CacheDiagnosticLoaderForm_Closed(object sender, System.EventArgs e)
		{
			this.timer.Stop();
			this.timer.Dispose();
		}
		/// <summary>
		/// Inside this class, HDTFeatureController.SetNodeCore resolves to this property, so the
		/// dispatch's 0x20000 case moves this form's own selector.
		/// </summary>
		public HDTFeatureController HDTFeatureController
		{
			get
			{
				return this.hdtFeatureController1;
			}
		}
		#endregion
	}
}
