/*
 * Searches target memory on a chosen node and core for either a hex opcode pattern or a text
 * string. It lists each matching address and opens a disassembly or memory dump view at the match
 * the user picks. The Read button of the feature controller bar drives the search: the opcode cell
 * is turned into little-endian bytes or the string cell is taken as is, both are passed with the
 * address inputs to TargetMemorySearchController, and the controller's AddressList is then shown
 * in a buffered result grid. The opcode cell's mask groups hex digits by the display size chosen
 * in MemAddrInput, and changing that size regroups the digits already typed so the same bytes are
 * kept. m_searchBy and m_dispType are the shared state, set by the radio buttons and the display
 * size handler.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Resources;
using System.Runtime.Serialization;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.TargetMemorySearch
{
	public class FrmTargetMemorySearch : Form, IHDTForm, IHDTFeatureController, IHDTPrintable
	{
		#region Constants
		/// <summary>
		/// Caps the input length of both search cells, and sets how many "XX" byte slots SetMask
		/// builds for the opcode cell.
		/// </summary>
		private const int MaxLengthOfSearchData = 250;
		/// <summary>
		/// Passed to SetBufferSize in RefreshGrid together with GetGridBuf, which fills the result
		/// rows on demand.
		/// </summary>
		private const int BufferDisplaySize = 75;
		/// <summary>
		/// Win32 key-down message code, checked so that Delete acts only on the key-down message of
		/// a press.
		/// </summary>
		private const int WM_KEYDOWN = 0x0100;
		#endregion

		#region Internal Class Members
		protected HDTFeatureController hdtFeatureController1;
		protected MemoryAddressInput MemAddrInput;
		protected HDTGridControl gcSearchResult;
		protected HDTGridControl gcSearchData;
		private Label lblSearchResult;
		private Label lblSearchData;
		/// <summary>
		/// Created in the constructor and never placed on the form; it only serves as the shared
		/// parent of the two radio buttons inside gcSearchData.
		/// </summary>
		private GroupBox grpBox;

		private string m_featureName;
		private TargetMemorySearchController m_controller;

		/// <summary>
		/// Selects which cell of gcSearchData is searched; RadioButton_Click sets it and
		/// hdtFeatureController1_ReadClick reads it.
		/// </summary>
		private SEARCHBY m_searchBy;
		protected int m_currentNode;
		protected int m_currentCore;
		/// <summary>
		/// Group width last applied to the opcode mask; SetDataInOpcodeField compares a new width
		/// against it to decide whether the digits must be regrouped.
		/// </summary>
		private DataDisplayType m_dispType;
		private Panel panel1;
		private GroupBox groupBox1;
		private RadioButton radMemDump;
		private RadioButton radDisassem;
		#endregion

		#region Public Class Members
		/// <summary>
		/// Holds only the feature name and form name for the base class; the FormData setter reads
		/// ControllerData back from it.
		/// </summary>
		[Serializable]
		public class TargetMemorySearchFormDataObject : FormDataObject
		{
			public TargetMemorySearchFormDataObject(Form f):base(FeatureNames.TargetMemorySearchForm, f.Name)
			{}

			public TargetMemorySearchFormDataObject(SerializationInfo info, StreamingContext context):base(info, context)
			{}
		}

		/// <summary>
		/// Callback that fills the visible result rows from the controller's AddressList; Init
		/// builds it once.
		/// </summary>
		protected HDTGridControl.HDTGridBufferDelegate gridBufDelegate;
		#endregion

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmTargetMemorySearch(string featureName, TargetMemorySearchController c)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must exist before Init runs, because Init adds the grid's radio buttons to it.
			grpBox = new GroupBox();

			m_currentNode = 0;
			m_currentCore = 0;
			// Defaults are set before Init because Init calls SetMask(m_dispType) and shows the
			// opcode button as checked.
			m_searchBy = SEARCHBY.OPCODE;
			m_dispType = DataDisplayType.DISP_32BIT;

			Init(featureName, c);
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmTargetMemorySearch));
			this.MemAddrInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
			this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.lblSearchResult = new System.Windows.Forms.Label();
			this.gcSearchResult = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.gcSearchData = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.lblSearchData = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radDisassem = new System.Windows.Forms.RadioButton();
			this.radMemDump = new System.Windows.Forms.RadioButton();
			((System.ComponentModel.ISupportInitialize)(this.gcSearchResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcSearchData)).BeginInit();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// MemAddrInput
			// 
			this.MemAddrInput.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.PHYSICAL;
			this.MemAddrInput.AutoPhysType = false;
			this.MemAddrInput.core = null;
			this.MemAddrInput.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_8BIT;
			this.MemAddrInput.Dock = System.Windows.Forms.DockStyle.Left;
			this.MemAddrInput.EnableInputs = true;
			this.MemAddrInput.Location = new System.Drawing.Point(0, 0);
			this.MemAddrInput.Name = "MemAddrInput";
			this.MemAddrInput.Size = new System.Drawing.Size(536, 64);
			this.MemAddrInput.TabIndex = 0;
			this.MemAddrInput.UseDisplaySize = false;
			// 
			// hdtFeatureController1
			// 
			this.hdtFeatureController1.ButtonsEnabled = true;
			this.hdtFeatureController1.ButtonsVisible = true;
			this.hdtFeatureController1.CoresVisible = true;
			this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hdtFeatureController1.Location = new System.Drawing.Point(0, 389);
			this.hdtFeatureController1.Name = "hdtFeatureController1";
			this.hdtFeatureController1.NodeCoreEnabled = true;
			this.hdtFeatureController1.NodesVisible = true;
			this.hdtFeatureController1.RefreshEnabled = true;
			this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
			this.hdtFeatureController1.Size = new System.Drawing.Size(680, 24);
			this.hdtFeatureController1.TabIndex = 5;
			this.hdtFeatureController1.WriteAllEnabled = true;
			this.hdtFeatureController1.WriteAllVisible = true;
			this.hdtFeatureController1.WriteChangeEnabled = true;
			this.hdtFeatureController1.WriteChgVisible = true;
			this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
			this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
			// 
			// lblSearchResult
			// 
			this.lblSearchResult.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblSearchResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSearchResult.Location = new System.Drawing.Point(0, 149);
			this.lblSearchResult.Name = "lblSearchResult";
			this.lblSearchResult.Size = new System.Drawing.Size(680, 24);
			this.lblSearchResult.TabIndex = 3;
			this.lblSearchResult.Text = "Search Result";
			this.lblSearchResult.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// gcSearchResult
			// 
			this.gcSearchResult.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.DblClickOnCell;
			this.gcSearchResult.AllowDrop = true;
			this.gcSearchResult.ColCount = 2;
			this.gcSearchResult.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcSearchResult.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_128BIT;
			this.gcSearchResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcSearchResult.Location = new System.Drawing.Point(0, 173);
			this.gcSearchResult.Name = "gcSearchResult";
			this.gcSearchResult.RowCount = 0;
			this.gcSearchResult.SelectCellsMouseButtonsMask = System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle;
			this.gcSearchResult.Size = new System.Drawing.Size(680, 216);
			this.gcSearchResult.TabIndex = 4;
			this.gcSearchResult.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.gcSearchResult_CellButtonClicked);
			// 
			// gcSearchData
			// 
			this.gcSearchData.ColCount = 2;
			this.gcSearchData.Data = ((Syncfusion.Windows.Forms.Grid.GridData)(resources.GetObject("gcSearchData.Data")));
			this.gcSearchData.DefaultColWidth = 100;
			this.gcSearchData.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.gcSearchData.Dock = System.Windows.Forms.DockStyle.Top;
			this.gcSearchData.Location = new System.Drawing.Point(0, 88);
			this.gcSearchData.Name = "gcSearchData";
			this.gcSearchData.RowCount = 2;
			this.gcSearchData.Size = new System.Drawing.Size(680, 61);
			this.gcSearchData.TabIndex = 0;
			// 
			// lblSearchData
			// 
			this.lblSearchData.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblSearchData.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSearchData.Location = new System.Drawing.Point(0, 64);
			this.lblSearchData.Name = "lblSearchData";
			this.lblSearchData.Size = new System.Drawing.Size(680, 24);
			this.lblSearchData.TabIndex = 1;
			this.lblSearchData.Text = "Search Data";
			this.lblSearchData.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.MemAddrInput);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(680, 64);
			this.panel1.TabIndex = 6;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radDisassem);
			this.groupBox1.Controls.Add(this.radMemDump);
			this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox1.Location = new System.Drawing.Point(546, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(131, 58);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Open Feature";
			// 
			// radDisassem
			// 
			this.radDisassem.Checked = true;
			this.radDisassem.Location = new System.Drawing.Point(16, 17);
			this.radDisassem.Name = "radDisassem";
			this.radDisassem.Size = new System.Drawing.Size(104, 18);
			this.radDisassem.TabIndex = 1;
			this.radDisassem.TabStop = true;
			this.radDisassem.Text = "Disassembly";
			this.radDisassem.CheckedChanged += new System.EventHandler(this.radDisassem_CheckedChanged);
			// 
			// radMemDump
			// 
			this.radMemDump.Location = new System.Drawing.Point(16, 35);
			this.radMemDump.Name = "radMemDump";
			this.radMemDump.Size = new System.Drawing.Size(104, 16);
			this.radMemDump.TabIndex = 0;
			this.radMemDump.Text = "Memory Dump";
			// 
			// FrmTargetMemorySearch
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(680, 413);
			this.Controls.Add(this.gcSearchResult);
			this.Controls.Add(this.lblSearchResult);
			this.Controls.Add(this.gcSearchData);
			this.Controls.Add(this.lblSearchData);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.hdtFeatureController1);
			this.Name = "FrmTargetMemorySearch";
			this.Text = "FrmTargetMemorySearch";
			((System.ComponentModel.ISupportInitialize)(this.gcSearchResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcSearchData)).EndInit();
			this.panel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Initialize
		/// <summary>
		/// When the controller is null or of another type, the method returns before any field or
		/// control is set up.
		/// </summary>
		private void Init(string featureName, IHDTController controller)
		{
			// add check for controller type
			if (controller == null || !(controller is TargetMemorySearchController))
				return;

			m_featureName = featureName;
			m_controller = (TargetMemorySearchController) controller;
			m_controller.UseSmartProgressBar = true;

			hdtFeatureController1.WriteAllVisible = false;
			hdtFeatureController1.WriteChgVisible = false;
			hdtFeatureController1.ShowAllNodeAllCoreOption = false;
			hdtFeatureController1.InitializeNodeCore(Platform.Current.CoresPerNode);
			hdtFeatureController1.SetNodeCore(PropertyPage.GetNode(m_featureName, "Open with Node"), PropertyPage.GetCore(m_featureName, "Open with Core"));
			
			// Binds the address input to the node and core selected on the line above, so
			// SetNodeCore has to run first.
			MemAddrInput.Init(Platform.Current[hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore()], true);
			MemAddrInput.OnDisplaySizeChanged += new MemoryAddressInput.DisplaySizeChangeDelegate(this.MemAddrInput_OnDisplaySizeChanged);

			MemAddrInput.SetNumOfBytesMask("HHHHHH");

			gridBufDelegate = new HDTGridControl.HDTGridBufferDelegate(GetGridBuf);
			
			gcSearchResult.Cols.Hidden[0] = true;
			FillSearchResultGrid();


			// Hides the header row and column, leaving a two-by-two input area: row 1 is opcode
			// and row 2 is string, column 1 holds the radio button and column 2 the input.
			gcSearchData.Rows.Hidden[0] = true;
			gcSearchData.Cols.Hidden[0] = true;

			gcSearchData.RowCount = 2;
			gcSearchData.ColCount = 2;
			
			gcSearchData.ColWidths[1] = 110;
			gcSearchData.ColWidths[2] = 450;
			
			// Add a radiobutton onto grid cell
			RadioButton radioButton= new RadioButton();
			radioButton.Text = "Opcode (in Hex)";
			radioButton.Checked = true;
			radioButton.Click += new EventHandler(RadioButton_Click);
			gcSearchData[1,1].CellType = "Control";
			gcSearchData[1,1].Control = radioButton;

			RadioButton radioButton2= new RadioButton();
			radioButton2.Text = "String";
			radioButton2.Checked = false;
			radioButton2.Click += new EventHandler(RadioButton_Click);
			gcSearchData[2,1].CellType = "Control";
			gcSearchData[2,1].Control = radioButton2;

			//Add the radiobuttons onto group box control
			grpBox.Controls.Add(radioButton);
			grpBox.Controls.Add(radioButton2);

			// Add mask edit control
			gcSearchData[1,2].CellType = "MaskEdit";
			// Null prompt characters leave unfilled mask positions blank.
			gcSearchData[1,2].MaskEdit.PassivePromptCharacter = '\0';
			gcSearchData[1,2].MaskEdit.PromptCharacter = '\0';
			gcSearchData[1,2].MaxLength = MaxLengthOfSearchData;
			// Applies the opcode mask for the starting width; the cell is still empty, so nothing
			// is regrouped.
			SetMask(this.m_dispType);

			gcSearchData[2,2].CellType = "MaskEdit";
			gcSearchData[2,2].MaxLength = MaxLengthOfSearchData;

			//Regester the GotFocus event for the radiobutton cell
			this.gcSearchData.CurrentCellControlGotFocus += new System.Windows.Forms.ControlEventHandler(this.gcSearchData_CurrentCellControlGotFocus);
			this.gcSearchData.CellDoubleClick += new GridCellClickEventHandler(this.gcSearchData_CellDoubleClick);

			// register to allow del key to be used to remove data from mask edit box
			this.gcSearchData.CurrentCellControlKeyMessage += new GridCurrentCellControlKeyMessageEventHandler(this.gcSearchData_CurrentCellControlKeyMessage);
			this.gcSearchData.ClipboardPaste += new GridCutPasteEventHandler(this.gcSearchData_ClipboardPaste);
		}

		/// <summary>
		/// Rewrites the column headers; the title of column 2 follows whichever open-feature radio
		/// button is checked.
		/// </summary>
		private void FillSearchResultGrid()
		{
			gcSearchResult[0,1].Text = "Address";

			if (radDisassem.Checked)
				gcSearchResult[0,2].Text = "Disassembly";
			else
				gcSearchResult[0, 2].Text = "Memory Dump";


			// resize grid columns
			gcSearchResult.ColWidths.ResizeToFit(GridRangeInfo.Row(1), GridResizeToFitOptions.NoVisible);
		}
		#endregion
        
		#region Form Data
		public FormDataObject FormData
		{
			get      
			{
                // Each read builds a new object.
                return new TargetMemorySearchFormDataObject(this);
			}  

			set    
			{
                // A value of any other type is ignored.
                if (value is TargetMemorySearchFormDataObject)
                {
                    TargetMemorySearchFormDataObject data = value as TargetMemorySearchFormDataObject;
                    m_controller.ControllerData = data.ControllerData;
                  
                }
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// SetMask must run before m_dispType is updated, because SetDataInOpcodeField compares the
		/// new size with the old one; in the other order it would always see them equal and skip
		/// regrouping.
		/// </summary>
		private void MemAddrInput_OnDisplaySizeChanged(MemoryAddressInput sender, DataDisplayType dispSize)
		{
			this.SetMask(dispSize);			
			this.m_dispType = dispSize;
		}

		/// <summary>
		/// Builds 250 "XX" slots with a space after every (int)dispSize/8 slots; for a cast value
		/// of 32 each group is "XXXXXXXX ". The typed text is saved first because resetting the
		/// value and mask would lose it.
		/// </summary>
		private void SetMask(DataDisplayType dispSize)
		{
			// get existing opcode data
			string data = gcSearchData[1,2].Text;

			string tmpMask = string.Empty;
			for(int i=1; i <= FrmTargetMemorySearch.MaxLengthOfSearchData; i++)
			{
				tmpMask += "XX";
				if(i%((int)dispSize/8) == 0)
				{
					tmpMask += " ";
				}
			}

			// Reset control value
			gcSearchData[1,2].CellValue = "";
			gcSearchData[1,2].MaskEdit.Mask = tmpMask;
			
			// replace exsiting opcode data with the new maskvalue
			SetDataInOpcodeField(data, dispSize);
		}

		/// <summary>
		/// Cuts each token into (int)dispSize/4-digit chunks taken from the right. At width 8,
		/// "AABBCCDD" becomes "DD CC BB AA ", so the least significant chunk comes first.
		/// </summary>
		private string ModifyData(string[] datas, DataDisplayType dispSize)
		{
			string retStr = string.Empty;
			int actualLength = (int)dispSize/4;

			foreach(string data in datas)
			{
				string tmp = data;

				// get the actual display
				int i = tmp.Length;
				while(i > 0)
				{
					// A leftover shorter than a full chunk is appended as is; at width 8, "ABC"
					// gives "BC A ".
					if(tmp.Length < actualLength)
					{
						retStr += tmp + " ";
					}
					else
					{
						retStr += tmp.Substring(i-actualLength,actualLength) + " ";
						tmp = tmp.Remove(i-actualLength, actualLength);
					}

					i-=actualLength;
				}
			}

			return retStr;
		}

		/// <summary>
		/// Regroups typed digits for a new width. For example, "AABBCCDD" typed at width 32 and
		/// moved to width 16 first becomes bytes "DD CC BB AA " and then groups "CCDD AABB ",
		/// keeping the same little-endian bytes.
		/// </summary>
		private void SetDataInOpcodeField(string data, DataDisplayType dispSize)
		{
			if(data == string.Empty)
				return;

			data = data.Trim();
			string[] tmpStr = data.Split(' ');

			if(tmpStr == null || tmpStr.Length <= 0)
				return;

			string masterString = string.Empty;

			// if displaySize is the same as before, no need to process data
			if(dispSize == this.m_dispType)
			{
				masterString = data;
			}
			else
			{
				string tmp = ModifyData(tmpStr, DataDisplayType.DISP_8BIT);

				if(tmp == string.Empty)
					return;

				// Character length of one new group in the byte list: at width 32 it is 8+4-1 =
				// 11, the length of "DD CC BB AA".
				int offset = (int)dispSize/4 + (int)dispSize/8 - 1;
				for(int i=0; i<=tmp.Length; i+=(offset+1))
				{
					// For the last group: if more bytes follow, offset shrinks to the remaining
					// length; otherwise the final lone byte is appended on its own.
					if(i+offset >= tmp.Length)
					{
						if(tmp.IndexOf(' ',i) != -1)
						{
							offset = tmp.Length - i;
						}
						else
						{
							masterString += tmp.Substring(i) + " ";
							break;
						}
					}
					
					string data2 = tmp.Substring(i, offset);
					string[] str = data2.Split(' ');

					// reverse display
					for(int j=str.Length-1; j>=0; j--)
					{
						masterString += str[j];
					}

					masterString += " ";
				}
			}

			gcSearchData[1,2].CellValue = masterString;
		}
		#endregion

		#region Search
		private void RadioButton_Click(object sender, System.EventArgs e)
		{
			RadioButton rb = sender as RadioButton;
			// Both grid radio buttons share this handler, and the button is told apart by its
			// text.
			if(rb.Checked == true)
			{
				if(rb.Text == "Opcode (in Hex)")
				{
					m_searchBy = SEARCHBY.OPCODE;
				}
				else if(rb.Text == "String")
				{
					m_searchBy = SEARCHBY.STRING;
				}
			}

			gcSearchData.Refresh();
		}

		private void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
			FillSearchResultGrid();
			string errMsg = "";
			if(m_searchBy == SEARCHBY.OPCODE)
			{
				errMsg = m_controller.SearchMemory(MemAddrInput.GetMemInputs(), GetOpcodeData());
			}
			else
			{
				errMsg = m_controller.SearchMemory(MemAddrInput.GetMemInputs(), GetStringData());
			}
			// Shows in the address input how many bytes the controller actually searched.
			MemAddrInput.NumOfBytes = m_controller.BytesSearched;
			RefreshGrid();

			if(errMsg.Length > 0)
			{
				MessageBox.Show(this, errMsg, "Target Memory Search Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Turns the opcode text into bytes in memory order: each token is read from right to left
		/// in digit pairs, so "AABBCCDD" yields DD CC BB AA. An odd-length token such as "ABC" is
		/// padded to "0ABC" and yields BC 0A.
		/// </summary>
		private byte[] GetOpcodeData()
		{
			string data = string.Empty;
			data = gcSearchData[1,2].Text;

			// An empty cell gives null, which is passed on to SearchMemory.
			if(data == string.Empty)
				return null;

			data = data.Trim();
			string[] tmpStr = data.Split(' ');

			if(tmpStr == null || tmpStr.Length <= 0)
				return null;

			ArrayList bytesList = new ArrayList();
			foreach(string s in tmpStr)
			{
				string s1 = s;

				// if string length is not even add 0 to the beginning
				if(s1.Length%2 != 0)
				{
					s1 = s1.Insert(0,"0");
				}

				for(int i=s1.Length; i>0; i-=2)
				{
					string s2 = s1.Substring(i-2,2);
					byte b = byte.Parse(s2, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.HexNumber);
					bytesList.Add(b);
				}				
			}

			byte[] ret = (byte[])bytesList.ToArray(typeof(byte));
			return ret;
		}

		private string GetStringData()
		{
			string data = string.Empty;
			data = gcSearchData[2,2].Text;
			return data;
		}

		/// <summary>
		/// Sets the row count from AddressList, then resets the buffer so GetGridBuf refills the
		/// visible rows.
		/// </summary>
		private void RefreshGrid()
		{
			gcSearchResult.RowCount = m_controller.AddressList.Count;

			gcSearchResult.SetBufferSize(BufferDisplaySize, gridBufDelegate);
			gcSearchResult.Refresh();

			gcSearchResult.ColWidths.ResizeToFit(GridRangeInfo.Row(1), GridResizeToFitOptions.NoVisible);
		}

		private void GetGridBuf(GridDataBuffer gridData)
		{
			ArrayList tmpAddrList = m_controller.AddressList;
			// Rows are bounded by both the buffer window and the list length; buffer rows are
			// indexed relative to TopRow.
			for(int r = gridData.TopRow; ((r < gridData.BottomRow) && (r < tmpAddrList.Count)); r++)
			{
				for(int c = 0; c < gridData.Buffer.GetLength(1); c++)
				{
					GridStyleInfo cell = new GridStyleInfo();

					// Buffer column 0 holds the masked, read-only address, and the other columns
					// hold a "Show" button.
					if (c==0)
					{
						cell.Borders.Bottom= new GridBorder(GridBorderStyle.Solid);
						cell.Borders.Right= new GridBorder(GridBorderStyle.Solid);
						
						HDTGridControl.SetCellProperties(cell, null);
						cell.MaskEdit.Mask = MemAddrInput.AddrMask;
						cell.CellValue = tmpAddrList[r] as string;
						cell.BackColor = Color.LightGray;
						cell.ReadOnly = true;
					}
					else
					{
						cell.CellType = "PushButton";
						cell.Description = "Show";
					}

					gridData.Buffer[r-gridData.TopRow,c] = cell;
				}
			}
		}

		/// <summary>
		/// Rebinds the address input to the new core; the search reads MemAddrInput only when Read
		/// is clicked.
		/// </summary>
		private void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			m_currentNode = hdtFeatureController1.GetSelectedNode();
			m_currentCore = hdtFeatureController1.GetSelectedCore();

			MemAddrInput.ChangeCore(Platform.Current[m_currentNode, m_currentCore]);
		}

		#endregion

		#region Grid Stuff

		private void gcSearchResult_CellButtonClicked(object sender, GridCellButtonClickedEventArgs e)
		{
			// call IHDTApplication CreateFeature passing in radiobutton checked feature as featurename
            // and pass memoryaddressinput + disasembled address as arguments must be ArrayList
			if(ParentForm.Parent.Parent is IHDTApplication)
			{
				ArrayList args = new ArrayList();
				string featureName = string.Empty;

				// The feature to open follows the radio buttons at the time of the click.
				if(radDisassem.Checked)
				{
					featureName = FeatureNames.DisassemblyForm;
				}
				else
				{
					featureName = FeatureNames.MemoryDumpForm;
				}

				// initialize open memory dump/disassmebly with memory address of this feature
                MemoryAddressInput.MemAddrInputControlData controlData = MemAddrInput.GetControlData();

				// modify control data value with value from search result
				// at specified cell
				string data = gcSearchResult[e.RowIndex,e.ColIndex-1].CellValue as string;
				// The address is read from the cell to the left of the clicked button. With a
				// colon, the part after it is parsed as hex.
				int idx = data.IndexOf(":",0);
				if(idx != -1)
				{
					// physical, set segment offset and offset
					string tmpStr = data.Substring(idx+1, data.Length-idx-1);
					// store current value of seg offset in offset
					ulong val = ulong.Parse(tmpStr, NumberStyles.AllowHexSpecifier | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite);
					// Example: with an old segment offset of 0x1000 and "…:1234" in the cell, the
					// offset becomes 0x234 and the segment offset becomes 0x1234.
					controlData.m_offsetValue = val - controlData.m_segOffsetValue;
					controlData.m_segOffsetValue = val;
				}
				else
				{
					// virtual, assign offset value
					controlData.m_segOffsetValue = ulong.Parse(data, NumberStyles.AllowHexSpecifier | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite); // address
				}

				// CreateFeature takes its arguments as an ArrayList holding the adjusted address
				// control data.
				args.Add(controlData);
				
                // add new feature
				(HDTGlobals.HDTApplication as IHDTApplication).CreateFeature(featureName, true, args);                
			}

		}

		#endregion

		#region IHDTForm
		public HDTFeatureController HDTFeatureController
		{
			get { return hdtFeatureController1; }	
		}
		#endregion
		
		#region Alt+Key Stuff

		/// <summary>
		/// Tries the form's mnemonics first, so a character can trigger a control's access key
		/// before the default handling runs.
		/// </summary>
		protected override bool ProcessDialogChar(char charCode)
		{
			if(this.ProcessMnemonic(charCode))
				return true;
			return base.ProcessDialogChar(charCode);
		}
		#endregion

		/// <summary>
		/// Fires for both buttons, because checking Memory Dump unchecks Disassembly.
		/// </summary>
		private void radDisassem_CheckedChanged(object sender, System.EventArgs e)
		{
			FillSearchResultGrid();
		}

		/// <summary>
		/// Disables every menu item whose text is "Paste" in the menu being shown.
		/// </summary>
		private void SearchResultGrid_ContextMenuPopup(object sender, System.EventArgs e)
		{
			// customize context menu on mask edit control
			if(sender is ContextMenu)
			{
				ContextMenu contextMenu = sender as ContextMenu;
				foreach(MenuItem menu in contextMenu.MenuItems)
				{
					if(menu.Text == "Paste")
					{
						menu.Enabled = false;
					}
				}
			}
		}

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			// Prints the result grid, titled with the feature name followed by the controller
			// description.
			PrintDocument retVal  = FormUtilities.GetPrintDocument(
				gcSearchResult, FeatureNames.TargetMemorySearchForm + HDTFeatureController.Description);
			return retVal;
		}

        /// <summary>
        /// Gives every masked edit box in the grid one shared empty menu, so right-clicking opens
        /// no paste or edit items.
        /// </summary>
        private void gcSearchData_CurrentCellControlGotFocus(object sender, System.Windows.Forms.ControlEventArgs e)
        {
            System.Windows.Forms.ContextMenu m = new ContextMenu();

            Control.ControlCollection controlCol = gcSearchData.Controls;
            // set the empty context menu into each mask edit control
            foreach (System.Windows.Forms.Control control in controlCol)
            {
                if (control is GridMaskedEditBox)
                {
                    control.ContextMenu = m;
                }
            }
        }

        private void gcSearchData_CellDoubleClick(object sender, GridCellClickEventArgs e)
        {
            this.gcSearchData.CurrentCell.BeginEdit();
        }


        private void gcSearchData_CurrentCellControlKeyMessage(object sender, GridCurrentCellControlKeyMessageEventArgs e)
        {
            Message m = e.Msg; ;
            // Masking with KeyCode strips the modifier bits from the key value.
            Keys keyEvent = (Keys)(int)m.WParam & Keys.KeyCode;
            m = e.Msg;
            // if delete key is pressed (KeyDown), access edit control and delete character at insertion point
            // the delete implemenation here is not all inclusive, we assume that all input is going to be at 
            // the insertion point and nothing is selected
            if ((m.Msg == WM_KEYDOWN) && (keyEvent == Keys.Delete))
            {
                GridMaskedEditBox maskEditControl = e.Control as GridMaskedEditBox;

                // Removes the character at the caret and keeps the caret in place: "AB12" with the
                // caret at 1 becomes "A12". At the end of the text the key is left to the default
                // handling.
                if ((maskEditControl != null) && (maskEditControl.SelectionStart < maskEditControl.TextLength))
                {
                    int deletePoint = maskEditControl.SelectionStart;
                    string text = maskEditControl.Text;
                    text = text.Substring(0, deletePoint) + text.Substring(deletePoint + 1, text.Length - deletePoint - 1);
                    maskEditControl.Text = text;
                    maskEditControl.SelectionStart = deletePoint;

                    // Marking the message handled keeps the grid from applying Delete a second
                    // time.
                    e.Handled = true;
                    e.Result = true;
                }
            }
        }


        private void gcSearchData_ClipboardPaste(object sender, GridCutPasteEventArgs e)
        {
            int row = this.gcSearchData.CurrentCell.RowIndex;
            int col = this.gcSearchData.CurrentCell.ColIndex;
            string mask = this.gcSearchData[row, col].MaskEdit.Mask;

            // customize the paste command
            if (Clipboard.GetDataObject().GetDataPresent(System.Windows.Forms.DataFormats.Text))
            {

                string pasteBuffer = Clipboard.GetDataObject().GetData(DataFormats.Text).ToString();
                pasteBuffer = pasteBuffer.Replace("\t", "");
                pasteBuffer = pasteBuffer.Replace("\r", "");
                pasteBuffer = pasteBuffer.Replace("\n", "");

                // A cell with no mask, such as the string cell, takes the pasted text unchanged
                // once tabs and line breaks are removed.
                if (mask == "")
                {
                    gcSearchData[row, col].Text = pasteBuffer;
                }
                else
                {
                    // Cuts the mask to the paste length, so pasting "AABB" uses only the first
                    // four mask characters to format the text.
                    mask = mask.Substring(0, Math.Min(pasteBuffer.Length, mask.Length));
                    gcSearchData[row, col].Text = HDTMaskEdit.GetDisplayData(pasteBuffer, this.MemAddrInput.DisplaySize, mask);
                }
            }
            // Set on every path, even when the clipboard holds no text, so the grid's own paste
            // never runs.
            e.Handled = true;
        }
    }
}
