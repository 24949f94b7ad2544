/*
 * Shows a block of target memory as a hex-and-character grid, with an address-input panel above
 * it, and passes reads, fills and binary loads to a MemoryGUIController. Init must run before the
 * grid is used: it stores the controller, wires grid and input events, and lays out the columns.
 * SetMemDataGridColNum computes the column layout fields from the display size and column count.
 * SetColWidths, the on-demand buffer callback GetGridBuf, the offset lookup and the cell-wrap
 * handlers then use those fields. Editing a cell, filling or loading locks the address inputs and
 * the node/core selection, and ReadTarget unlocks them; m_dataAccess sets the access privilege
 * given to each cell object built afterward.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Memory;
using Syncfusion;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.HDTLib.Memory
{
	/// <summary>
	/// Summary description for MemoryGUIControl.
	/// </summary>
	public class MemoryGUIControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Node and core last chosen through UpdateDataOnNodeCoreChanged.
		/// </summary>
		protected int m_currentNode;
		protected int m_currentCore;
		protected MemoryGUIController m_controller;
		/// <summary>
		/// Callback that fills grid rows on demand; it is created in Init and attached in
		/// RefreshGrid only when there are rows.
		/// </summary>
		protected HDTGridControl.HDTGridBufferDelegate gridBufDelegate;

		protected System.Windows.Forms.Panel paInput;
		protected System.Windows.Forms.Panel paView;
		protected System.Windows.Forms.Button buFillMem_BP;
		protected System.Windows.Forms.Label lblNumColumns;
		protected System.Windows.Forms.NumericUpDown ctrlNumColumns;
		protected HDTGridControl GridAutoTrack; 
		protected System.Windows.Forms.ImageList imageBPIcons;
		protected System.Windows.Forms.ContextMenu contextMenu1;
		private MemoryAddressInput MemAddrInput;
		protected HDTGridControl GridMemData;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Backing delegate for OnGridMemDataChanged; MemObjectDataChanged raises it, and so does a
		/// completed fill.
		/// </summary>
		private HDTGridObject.DataChangedDelegate m_gridMemDataChanged;
		/// <summary>
		/// MethodImplOptions.Synchronized makes add and remove lock on this control instance, so
		/// concurrent subscriptions don't lose handlers.
		/// </summary>
		public event HDTGridObject.DataChangedDelegate OnGridMemDataChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m_gridMemDataChanged += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m_gridMemDataChanged -= value; }
		}

		/// <summary>
		/// Raised with the page info for the activated cell's offset, or with an empty string after
		/// a read.
		/// </summary>
		private GridCellActivated m_gridCellActivated;
		public event GridCellActivated OnGridCellActivated
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m_gridCellActivated += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m_gridCellActivated -= value; }
		}

		/// <summary>
		/// Grid column indices set by SetMemDataGridColNum: hex object cells span 3 to
		/// m_objRightCol and a margin follows. Char cells span m_codeLeftCol to m_codeRightCol,
		/// then comes m_rightMarginCol, which is also the column count.
		/// </summary>
		int m_rightMarginCol;
		int m_objRightCol;
		/// <summary>
		/// m_codeObjSize is the byte count of one hex cell: the display size's integer value
		/// divided by 8.
		/// </summary>
		int m_codeLeftCol, m_codeRightCol, m_codeObjSize;
		private bool m_showPhysicalAddr;

		private bool m_ShowGridline = true;
		/// <summary>
		/// Access privilege given to each cell object GetGridBuf builds; it is INVALID after a
		/// read, fill or load, and READONLY once the inputs change while data is shown.
		/// </summary>
		private ACCESS_RIGHT m_dataAccess = ACCESS_RIGHT.INVALID;

		/// <summary>
		/// Optional; when set, its node/core selection is disabled and re-enabled together with the
		/// address inputs.
		/// </summary>
		private HDTFeatureController m_ncController = null;


		public MemoryGUIControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Show physical address
			m_showPhysicalAddr = false;
		}

		/// <summary>
		/// Order matters: the controller must be stored before MemAddrInput.Init and
		/// ReformatMemDataGrid, since ReformatMemDataGrid does nothing while m_controller is null.
		/// checkOpMode is handed to the controller as is.
		/// </summary>
		public virtual void Init(MemoryGUIController controller, int node, int core, bool checkOpMode)
		{
			m_controller = controller;
			m_controller.CheckOpMode = checkOpMode;

			// Setup the display grid
			GridMemData.ShowDisplaySize(false);
			// Row 0 and column 0 are hidden and the counts start at zero, so no rows appear until
			// RefreshGrid sets the counts from the read data.
			GridMemData.Rows.Hidden[0] = true;
			GridMemData.Cols.Hidden[0] = true;
			GridMemData.RowCount = 0;
			GridMemData.ColCount = 0;
			// Created here but not attached; RefreshGrid hands it to the grid.
			gridBufDelegate = new HDTGridControl.HDTGridBufferDelegate(GetGridBuf);
			GridMemData.CurrentCellActivated += new EventHandler(GridMemData_CurrentCellActivated);
			GridMemData.CurrentCellKeyPress += new KeyPressEventHandler(GridMemData_CurrentCellKeyPress);
			GridMemData.CurrentCellMoved += new GridCurrentCellMovedEventHandler(GridMemData_CurrentCellMoved);
			GridMemData.CurrentCellChanged += new EventHandler(GridMemData_CurrentCellChanged);

			
			lblNumColumns.Visible=true;
			ctrlNumColumns.Visible = true;

			// Binds the input panel to the core object for the given node and core.
			MemAddrInput.Init(m_controller.GetCore(node, core), true);
			MemAddrInput.OnDisplaySizeChanged +=new MemoryAddressInput.DisplaySizeChangeDelegate(AddressInputDisplaySizeChanged);

			this.buFillMem_BP.Click += new System.EventHandler(this.buFillMem_BP_Click);
			this.ctrlNumColumns.ValueChanged +=new EventHandler(ctrlNumColumns_ValueChanged);
			MemAddrInput.OnInputChanged +=new MemoryAddressInput.InputChangedDelegate(MemAddrInputChanged);

			ReformatMemDataGrid();
		}

		#region Public properties
		/// <summary>
		/// Set/Unset the node and core access object, in case one is required
		/// </summary>
		public HDTFeatureController NodeCoreController
		{
			set
			{
				m_ncController = value;
			}
		}

		/// <summary>
		/// Show physical address in the grid instead of segment:offset
		/// </summary>
		public bool ShowPhysicalAddr
		{
			set
			{
				m_showPhysicalAddr = value;
			}
		}
		#endregion


		/// <summary>
		/// Set the widths of the columns
		/// </summary>
		private void SetColWidths()
		{
			// Grid column 1 holds the buffer's first cell and is collapsed to zero width.
			GridMemData.ColWidths[1] = 0;  // ignore

			// Width of address column
			int addrCharWidth=0;
			if (m_showPhysicalAddr)
			{
				// The address string at offset 0 gives the character count for the whole column.
				addrCharWidth = m_controller.GetPhysAddrStr(0).Length;
			}
			else
			{
				addrCharWidth = m_controller.GetAddrStr(0).Length;
			}
			// Pixels per character shrink as the string grows: fewer than 5 characters get 12
			// each, 5 to 9 get 10, and longer strings get 9. A 9-character address gives 90
			// pixels; a 12-character one gives 108.
			if (addrCharWidth < 5)
			{
				addrCharWidth *= 12;
			}
			else if (addrCharWidth < 10)
			{
				addrCharWidth *= 10;
			}
			else
			{
				addrCharWidth *= 9;
			}
			GridMemData.ColWidths[2] = addrCharWidth;

			// Width of hex display
			int hexDispWidth = m_codeObjSize*2;
			if(hexDispWidth < 5)
			{
				hexDispWidth *= 12;
			}
			else if (hexDispWidth < 10)
			{
				hexDispWidth *= 10;
			}
			else
			{
				hexDispWidth *= 9;
			}
			for(int col=3; col<=m_objRightCol; col++)
			{
				GridMemData.ColWidths[col] = hexDispWidth;
			}

			// Narrow gap between the hex cells and the char cells.
			GridMemData.ColWidths[m_objRightCol+1] = 5; // margin

			// Width of char display
			for(int col=m_codeLeftCol; col<=m_codeRightCol; col++)
			{
				GridMemData.ColWidths[col] = 15;
			}
			GridMemData.ColWidths[m_rightMarginCol] = 5;
		}

		/// <summary>
		/// Call this function to refresh the grid
		/// </summary>
		public virtual void RefreshGrid()
		{
			// The buffer callback is detached before RowCount and ColCount change and reattached
			// afterward.
			GridMemData.SetBufferSize(50,null);
			GridMemData.RowCount = GetNumRows();
			GridMemData.ColCount = GetNumCols();
			// Only use buffer delegate when there is at least a row
			if(GridMemData.RowCount > 0)
				GridMemData.SetBufferSize(50,gridBufDelegate);

			GridMemData.Refresh();
		}

		#region Grid data buffer delegate
		/// <summary>
		/// Builds a fresh style for one cell: all borders are removed when gridlines are off,
		/// otherwise only a solid bottom border is set.
		/// </summary>
		private GridStyleInfo GetCell()
		{
			GridStyleInfo style = new GridStyleInfo();

			if(!m_ShowGridline)
			{
				style.Borders.Top     = new GridBorder(GridBorderStyle.None);
				style.Borders.Left    = new GridBorder(GridBorderStyle.None);
				style.Borders.Right   = new GridBorder(GridBorderStyle.None);
				style.Borders.Bottom  = new GridBorder(GridBorderStyle.None);
			}
			else
			{
				style.Borders.Bottom = new GridBorder(GridBorderStyle.Solid);
			}

			return style;
		}

		/// <summary>
		/// Fills each buffered row. Buffer column k is grid column k+1, which is why hex and char
		/// cells are written at c-1. Column widths are reset on every call, because the layout can
		/// change between calls.
		/// </summary>
		protected virtual void GetGridBuf(GridDataBuffer gridData)
		{
			// Update column widths
			SetColWidths();

			// Offset of the first byte in the first buffered row; for example, TopRow 2 at 24
			// bytes per row gives 48.
			int curAddrOffset = gridData.TopRow * NumBytesPerRow;
			for(int i=0; i<gridData.Buffer.GetLength(0); i++)
			{
				gridData.Buffer[i,0] = GetCell();

				// get address string
				gridData.Buffer[i,1] = GetCell();
				HDTGridControl.SetCellProperties(gridData.Buffer[i,1],null);
				gridData.Buffer[i,1].Borders.Right = new GridBorder(GridBorderStyle.Solid);
				// Address cells reuse the input panel's mask and are read-only on a grey
				// background.
				gridData.Buffer[i,1].MaskEdit.Mask = MemAddrInput.AddrMask;
				if (m_showPhysicalAddr)
				{
					gridData.Buffer[i,1].CellValue = m_controller.GetPhysAddrStr(curAddrOffset);
				}
				else
				{
					gridData.Buffer[i,1].CellValue = m_controller.GetAddrStr(curAddrOffset);
				}
				gridData.Buffer[i,1].ReadOnly = true;
				gridData.Buffer[i,1].BackColor = Color.LightGray;

				// Buffer index m_objRightCol is grid column m_objRightCol+1, the grey margin after
				// the hex cells.
				gridData.Buffer[i,m_objRightCol] = GetCell();
				gridData.Buffer[i,m_objRightCol].BackColor = Color.LightGray;
				gridData.Buffer[i,m_objRightCol].Borders.Right = new GridBorder(GridBorderStyle.None);

				// Collects the bytes shown in this row's hex cells, so the char cells show those
				// same byte objects.
				ArrayList dataForChars = new ArrayList();

				// Grab hex bytes
				for(int c=3; c<=m_objRightCol; c++)
				{
					gridData.Buffer[i, c-1] = GetCell();

					// When no bytes come back, the cell is made static and holds no object. The
					// offset still advances by one object size, so the cells after it stay
					// aligned.
					ArrayList dispBytes = m_controller.GetDisplayBytes(curAddrOffset, m_codeObjSize);
					if(dispBytes.Count > 0)
					{
						HDTGridMultiByteObject gridObj = new HDTGridMultiByteObject(dispBytes);
						gridObj.AccessPriv = m_dataAccess;
						gridObj.OnDataChanged += new HDTGridObject.DataChangedDelegate(MemObjectDataChanged);
						HDTGridControl.SetCellProperties(gridData.Buffer[i, c-1],gridObj);
						gridData.Buffer[i,c-1].HorizontalAlignment = GridHorizontalAlignment.Left;
						dataForChars.AddRange(dispBytes);
					}
					else
					{
						gridData.Buffer[i,c-1].CellType = "Static";
					}

					// Update for next set of gridObject bytes
					curAddrOffset += m_codeObjSize;
				}

				// Grab chars
				int charIndex=0;
				// Each char cell takes the next display byte from dataForChars in order; once
				// those run out, for example in a short last row, the remaining cells become
				// static.
				for(int c=m_codeLeftCol; c<=m_codeRightCol; c++)
				{
					gridData.Buffer[i,c-1] = GetCell();
					gridData.Buffer[i,c-1].Borders.Right = new GridBorder(GridBorderStyle.None);

					if(charIndex < dataForChars.Count)
					{
						HDTGridMultiByteObject gridObj = new HDTGridMultiByteObject((MemoryDisplayByte)dataForChars[charIndex]);
						gridObj.AccessPriv = m_dataAccess;
						gridObj.OnDataChanged += new HDTGridObject.DataChangedDelegate(MemObjectDataChanged);
						HDTGridControl.SetCellProperties(gridData.Buffer[i, c-1], gridObj);
						charIndex++;
					}
					else
					{
						gridData.Buffer[i,c-1].CellType = "Static";
					}
				}

				// Grey right-margin cell at grid column m_rightMarginCol.
				gridData.Buffer[i,m_rightMarginCol-1] = GetCell();
				gridData.Buffer[i,m_rightMarginCol-1].BackColor = Color.LightGray;
			}
		}
		#endregion

		private void SetupContextMenu()
		{
		}

		public void ReformatMemDataGrid()
		{
			// Bytes per row is the object size times the spinner's column count; a display size
			// value of 32 with 6 columns gives 4 * 6 = 24 bytes.
			int numBytesPerRow = ((int)MemAddrInput.DisplaySize/8) * (int)ctrlNumColumns.Value;

			// Does nothing until Init has stored a controller.
			if(m_controller != null)
			{
				// Setup number of columns in grid 
				SetMemDataGridColNum(MemAddrInput.DisplaySize,numBytesPerRow);
				RefreshGrid();
			}
		}
	
		/// <summary>
		/// Records the selection and moves the input panel to that core; it neither rereads memory
		/// nor refreshes the grid.
		/// </summary>
		public virtual void UpdateDataOnNodeCoreChanged(int selectedNode, int selectedCore)
		{
			m_currentNode = selectedNode;
			m_currentCore = selectedCore;

			MemAddrInput.ChangeCore(m_controller.GetCore(m_currentNode,m_currentCore));
		}

		/// <summary>
		/// Clears the activated-cell info, then copies the read byte count into the input panel and
		/// reformats. With no bytes it only refreshes, which leaves zero rows.
		/// </summary>
		public virtual void UpdateThingsAfterRead()
		{
			// Force updating the address input and data count after read
			if(m_controller != null)
			{
				if(m_gridCellActivated != null)
					m_gridCellActivated(GridMemData,"");

				if (m_controller.MemNumBytes > 0)
				{
					MemAddrInput.NumOfBytes = m_controller.MemNumBytes;
				}
				else
				{
					RefreshGrid();

					return;
				}

				ReformatMemDataGrid();
			}
		}

		/// <summary>
		/// Reader mode disables the inputs, the fill button and the column spinner, and puts the
		/// grid in its read-only view state.
		/// </summary>
		public virtual void SetReaderMode(bool readerMode)
		{
			MemAddrInput.Enabled = !readerMode;
			buFillMem_BP.Enabled = !readerMode;
			ctrlNumColumns.Enabled = !readerMode;
			if(readerMode)
			{
				GridMemData.SetViewState(HDTGridState.READONLY);
			}
			else
			{
				GridMemData.SetViewState(HDTGridState.NORMAL);
			}
		}

		public string GetMemoryInputsDisplayString()
		{
			return MemAddrInput.GetDisplayString();
		}

		/// <summary>
		/// Read-only property accessor for the displaying grid
		/// </summary>
		public HDTGridControl DisplayGrid
		{
			get
			{
				return GridMemData;
			}
		}

		#region Text Save
		/// <summary>
		/// Save the contents of the display grid to the specified stream
		/// </summary>
		public void SaveToTextFile(StreamWriter streamWriter)
		{
			// The controller writes the text using the current column count and display size, the
			// same values that shape the grid.
			m_controller.SaveToText(streamWriter, (int)ctrlNumColumns.Value, (int)MemAddrInput.DisplaySize);
		}
		#endregion

		/// <summary>
		/// Select the address from the given segment and offset registers
		/// </summary>
		public virtual void SetInputSelection(string segmentRegID, string offsetRegID, uint numBytes)
		{
			// Register-based selection sets the address type to LINEAR after choosing the
			// registers.
			MemAddrInput.SelectIndexAddress(segmentRegID, offsetRegID);
			MemAddrInput.NumOfBytes = numBytes;
			MemAddrInput.AddrType = ADDRESS_TYPE.LINEAR;
		}

		/// <summary>
		/// Select the given physical or linear address
		/// </summary>
		public virtual void SetInputSelection(ADDRESS_TYPE addrType, ulong phys_lin_addr, uint numBytes)
		{
			// The value goes to SegOffsetValue whichever address type is given.
			MemAddrInput.SegOffsetValue = phys_lin_addr;
			MemAddrInput.NumOfBytes = numBytes;
			MemAddrInput.AddrType = addrType;
		}

		#region Override ContextMenu Property
		/// <summary>
		/// Setting routes the menu to the input panel and the grid and keeps it in contextMenu1;
		/// the getter reads the base property, which this setter leaves alone.
		/// </summary>
		public override ContextMenu ContextMenu
		{
			get{return base.ContextMenu;}
			set
			{
				paInput.ContextMenu = value;
				contextMenu1 = value;
				GridMemData.ContextMenu = contextMenu1;
			}
		}
		#endregion

		#region Public Input Interface Functions
		/// <summary>
		/// Get/Set the control data 
		/// (note that set will not refresh the grid)
		/// </summary>
		public virtual MemoryAddressInput.MemAddrInputControlData MemAddrInputControlData
		{
			get
			{
				return MemAddrInput.GetControlData();
			}
			set
			{
				MemAddrInput.SetControlData(value);
			}
		}

		/// <summary>
		/// Return the address inputs
		/// </summary>
		public MemoryInputs GetMemoryInputs()
		{
			return MemAddrInput.GetMemInputs(false);
		}

		/// <summary>
		/// Set the address inputs
		/// </summary>
		/// <param name="inputs"></param>
		public void SetMemoryInputs(MemoryInputs inputs)
		{
			MemAddrInput.SetMemInputs(inputs);
		}
        
		/// <summary>
		/// Get the address type corresponding to the current selection
		/// </summary>
		public virtual ADDRESS_TYPE InputAddressType
		{
			get
			{
				return MemAddrInput.AddrType;
			}
		}

		/// <summary>
		/// Set the current display size (forget the union display size)
		/// </summary>
		public virtual DataDisplayType DisplaySize
		{
			set
			{
				// UseDisplaySize is forced on around the assignment and then set back to its
				// earlier value.
				bool lastUnion = MemAddrInput.UseDisplaySize;
				MemAddrInput.UseDisplaySize = true;
				MemAddrInput.DisplaySize = value;
				MemAddrInput.UseDisplaySize = lastUnion;
			}
		}

		/// <summary>
		/// Get/Set the current top row record number
		/// </summary>
		public int GridTopRow
		{
			get
			{
				return GridMemData.TopRowIndex;
			}
			set
			{
				GridMemData.TopRowIndex = value;
			}
		}

		/// <summary>
		/// Get the current last visible row count
		/// </summary>
		public int GridLastVisibleRow
		{
			get
			{
				return GridMemData.ViewLayout.LastVisibleRow;
			}
		}
		#endregion

		/// <summary>
		/// Show/hide the input portion of the control
		/// </summary>
		public bool ShowMemAddressInput
		{
			get
			{
				return paInput.Visible;
			}
			set
			{
				paInput.Visible = value;

				// When shown, the input panel sits at the top with the view 2 pixels below it;
				// when hidden, the view moves to the top.
				if (paInput.Visible)
				{
					paInput.Location = new System.Drawing.Point(0,0);
					paView.Location = new System.Drawing.Point(0, paInput.Size.Height+2);
				}
				else
				{
					paView.Location = new System.Drawing.Point(0, 0);
				}
			}
		}

		/// <summary>
		/// Show gridline
		/// </summary>
		public bool ShowGridLine
		{
			set
			{
				// The refresh is needed because GetCell reads the flag only when cells are
				// rebuilt.
				m_ShowGridline = value;
				RefreshGrid();
			}
		}

		/// <summary>
		/// Sets/Unsets visibility on multiple display buttons
		/// </summary>
		public virtual bool ButtonsVisible
		{
			set
			{
				buFillMem_BP.Visible = value;
				lblNumColumns.Visible = value;
				ctrlNumColumns.Visible = value;
			}
		}

		/// <summary>
		/// Use display size or use free format
		/// </summary>
		public bool UseDisplaySize
		{
			set
			{
				MemAddrInput.UseDisplaySize = value;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Removing a newly built delegate works because delegates with the same target and
			// method compare equal.
			MemAddrInput.OnDisplaySizeChanged -= new MemoryAddressInput.DisplaySizeChangeDelegate(AddressInputDisplaySizeChanged);

			this.buFillMem_BP.Click -= new System.EventHandler(this.buFillMem_BP_Click);
			this.ctrlNumColumns.ValueChanged -= new EventHandler(ctrlNumColumns_ValueChanged);


			GridMemData.CurrentCellActivated -= new EventHandler(GridMemData_CurrentCellActivated);
			GridMemData.CurrentCellKeyPress -= new KeyPressEventHandler(GridMemData_CurrentCellKeyPress);
			GridMemData.CurrentCellMoved -= new GridCurrentCellMovedEventHandler(GridMemData_CurrentCellMoved);
			GridMemData.CurrentCellChanged -= new EventHandler(GridMemData_CurrentCellChanged);

			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MemoryGUIControl));
			this.paInput = new System.Windows.Forms.Panel();
			this.MemAddrInput = new LANLETRA.HDT.HDTLib.MemoryAddressInput();
			this.ctrlNumColumns = new System.Windows.Forms.NumericUpDown();
			this.lblNumColumns = new System.Windows.Forms.Label();
			this.buFillMem_BP = new System.Windows.Forms.Button();
			this.paView = new System.Windows.Forms.Panel();
			this.GridMemData = new LANLETRA.HDT.HDTLib.HDTGridControl();
			this.imageBPIcons = new System.Windows.Forms.ImageList(this.components);
			this.paInput.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ctrlNumColumns)).BeginInit();
			this.paView.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.GridMemData)).BeginInit();
			this.SuspendLayout();
			// 
			// paInput
			// 
			this.paInput.Controls.Add(this.MemAddrInput);
			this.paInput.Controls.Add(this.ctrlNumColumns);
			this.paInput.Controls.Add(this.lblNumColumns);
			this.paInput.Controls.Add(this.buFillMem_BP);
			this.paInput.Dock = System.Windows.Forms.DockStyle.Top;
			this.paInput.Location = new System.Drawing.Point(0, 0);
			this.paInput.Name = "paInput";
			this.paInput.Size = new System.Drawing.Size(824, 64);
			this.paInput.TabIndex = 3;
			// 
			// MemAddrInput
			// 
			this.MemAddrInput.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LINEAR;
			this.MemAddrInput.AutoPhysType = false;
			this.MemAddrInput.core = null;
			this.MemAddrInput.DisplaySize = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_8BIT;
			this.MemAddrInput.EnableInputs = true;
			this.MemAddrInput.Location = new System.Drawing.Point(1, 1);
			this.MemAddrInput.Name = "MemAddrInput";
			this.MemAddrInput.Size = new System.Drawing.Size(538, 59);
			this.MemAddrInput.TabIndex = 7;
			this.MemAddrInput.UseDisplaySize = false;
			// 
			// ctrlNumColumns
			// 
			this.ctrlNumColumns.Location = new System.Drawing.Point(616, 42);
			this.ctrlNumColumns.Minimum = new System.Decimal(new int[] {
																		   1,
																		   0,
																		   0,
																		   0});
			this.ctrlNumColumns.Name = "ctrlNumColumns";
			this.ctrlNumColumns.Size = new System.Drawing.Size(42, 20);
			this.ctrlNumColumns.TabIndex = 6;
			this.ctrlNumColumns.Value = new System.Decimal(new int[] {
																		 6,
																		 0,
																		 0,
																		 0});
			// 
			// lblNumColumns
			// 
			this.lblNumColumns.Location = new System.Drawing.Point(544, 46);
			this.lblNumColumns.Name = "lblNumColumns";
			this.lblNumColumns.Size = new System.Drawing.Size(80, 16);
			this.lblNumColumns.TabIndex = 5;
			this.lblNumColumns.Text = "Num Columns";
			// 
			// buFillMem_BP
			// 
			this.buFillMem_BP.Location = new System.Drawing.Point(560, 1);
			this.buFillMem_BP.Name = "buFillMem_BP";
			this.buFillMem_BP.Size = new System.Drawing.Size(95, 25);
			this.buFillMem_BP.TabIndex = 2;
			this.buFillMem_BP.Text = "Fill Memory";
			// 
			// paView
			// 
			this.paView.Controls.Add(this.GridMemData);
			this.paView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.paView.Location = new System.Drawing.Point(0, 64);
			this.paView.Name = "paView";
			this.paView.Size = new System.Drawing.Size(824, 448);
			this.paView.TabIndex = 4;
			// 
			// GridMemData
			// 
			this.GridMemData.ActivateCurrentCellBehavior = Syncfusion.Windows.Forms.Grid.GridCellActivateAction.ClickOnCell;
			this.GridMemData.AllowDrop = true;
			this.GridMemData.DefaultGridBorderStyle = Syncfusion.Windows.Forms.Grid.GridBorderStyle.Solid;
			this.GridMemData.DisplayType = LANLETRA.HDT.HDTLib.DataDisplayType.DISP_NORMAL;
			this.GridMemData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GridMemData.Location = new System.Drawing.Point(0, 0);
			this.GridMemData.Name = "GridMemData";
			this.GridMemData.RowCount = 50;
			this.GridMemData.SelectCellsMouseButtonsMask = ((System.Windows.Forms.MouseButtons)((System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Middle)));
			this.GridMemData.Size = new System.Drawing.Size(824, 448);
			this.GridMemData.TabIndex = 3;
			// 
			// imageBPIcons
			// 
			this.imageBPIcons.ImageSize = new System.Drawing.Size(20, 20);
			this.imageBPIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageBPIcons.ImageStream")));
			this.imageBPIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// MemoryGUIControl
			// 
			this.Controls.Add(this.paView);
			this.Controls.Add(this.paInput);
			this.Name = "MemoryGUIControl";
			this.Size = new System.Drawing.Size(824, 512);
			this.paInput.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ctrlNumColumns)).EndInit();
			this.paView.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.GridMemData)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Picks the smallest column count that fits MinCodeBytesWidth bytes, rounding up: 6 bytes
		/// at a display size value of 32 gives 48 / 32 = 1, remainder 16, so 2 columns. Setting the
		/// spinner raises ValueChanged, which reformats the grid only when the value differs.
		/// NumericUpDown throws if the value falls outside its range, whose minimum is 1.
		/// </summary>
		private void AddressInputDisplaySizeChanged(MemoryAddressInput sender, DataDisplayType dispSize)
		{
			int numCodeBytes = m_controller.MinCodeBytesWidth;
			int numColumns = (numCodeBytes*8) / (int)MemAddrInput.DisplaySize;
			if ((numCodeBytes*8) % (int)MemAddrInput.DisplaySize > 0)
			{
				numColumns++;
			}
			ctrlNumColumns.Value = numColumns;
		}

		/// <summary>
		/// The first dirty edit made while inputs are enabled locks the address inputs and the
		/// node/core selection; later edits only forward the event.
		/// </summary>
		protected void MemObjectDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			if (gridObject.DataState == VALUE_STATUS.DIRTY &&
				MemAddrInput.EnableInputs)
			{
				MemAddrInput.EnableInputs = false;
				if (m_ncController != null)
				{
					m_ncController.NodeCoreEnabled = false;
				}
			}

			// Notify the subscribers
			if(m_gridMemDataChanged != null)
				m_gridMemDataChanged(gridObject, e);
		}

        /// <summary>
        /// Reports the address page info for the byte under the current cell.
        /// </summary>
        protected virtual void GridMemData_CurrentCellActivated(object sender, EventArgs e)
        {
			if(m_gridCellActivated != null)
				m_gridCellActivated(GridMemData, m_controller.GetAddrPageInfo((uint)GetOffsetAtCurrentCell()));

			SetupContextMenu();
        }

		/// <summary>
		/// Returns when the current cell's renderer is not a text box. A cell on the margin after
		/// the hex block jumps to the first hex column of the next row; a cell on the right margin
		/// jumps to the first char column of the next row.
		/// </summary>
		protected virtual void GridMemData_CurrentCellKeyPress(object sender, KeyPressEventArgs e)
		{
			// Get the textbox renderer
			GridTextBoxCellRenderer renderer=null;
			if(GridMemData.CurrentCell.Renderer is GridTextBoxCellRenderer)
				renderer = (GridTextBoxCellRenderer)GridMemData.CurrentCell.Renderer;
			if(renderer == null)
				return;

			int curPos = renderer.TextBox.SelectionStart;
			if(GridMemData.CurrentCell.ColIndex == m_objRightCol+1)
			{
				// Move to the next HDTGridMultiByteObject cell
				GridMemData.CurrentCell.MoveTo(GridMemData.CurrentCell.RowIndex+1,3);
			}
			else if(GridMemData.CurrentCell.ColIndex == m_codeRightCol+1)
			{
				// Move to the next HDTGridMultiByteObject cell
				GridMemData.CurrentCell.MoveTo(GridMemData.CurrentCell.RowIndex+1,m_codeLeftCol);
			}
		}

		/// <summary>
		/// Same wrap rule as the key-press handler, applied whenever the current cell moves.
		/// </summary>
		protected virtual void GridMemData_CurrentCellMoved(object sender, GridCurrentCellMovedEventArgs e)
		{
			if(GridMemData.CurrentCell.ColIndex == m_objRightCol+1)
			{
				// Move to the next HDTGridMultiByteObject cell
				GridMemData.CurrentCell.MoveTo(GridMemData.CurrentCell.RowIndex+1,3);
			}
			else if(GridMemData.CurrentCell.ColIndex == m_codeRightCol+1)
			{
				// Move to the next HDTGridMultiByteObject cell
				GridMemData.CurrentCell.MoveTo(GridMemData.CurrentCell.RowIndex+1,m_codeLeftCol);
			}
		}

		protected virtual void GridMemData_CurrentCellChanged(object sender, EventArgs e)
		{
			SetupContextMenu();
		}

		/// <summary>
		/// The dialog gets the display size. On OK the controller fills memory at the input range
		/// with the entered string, the inputs lock, and the grid is rebuilt with INVALID access.
		/// </summary>
		protected virtual void buFillMem_BP_Click(object sender, System.EventArgs e)
		{
			FillResetMemForm dlg = new FillResetMemForm((int)MemAddrInput.DisplaySize);

			// Show child form
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				m_controller.FillResetMemory(MemAddrInput.GetMemInputs(), dlg.StrValue);
				MemAddrInput.EnableInputs = false;
				if (m_ncController != null)
				{
					m_ncController.NodeCoreEnabled = false;
				}

				m_dataAccess = ACCESS_RIGHT.INVALID;

				RefreshGrid();

				if(m_gridMemDataChanged != null)
				{
					// Subscribers are notified through a new text-box object whose data has been
					// changed, since the fill has no grid cell of its own.
					HDTGridTextBoxObject obj = new HDTGridTextBoxObject("B");
					obj.ChangeData("1",1);
					m_gridMemDataChanged(obj, new System.EventArgs());
				}
			}
		}

		private void ctrlNumColumns_ValueChanged(object sender, EventArgs e)
		{
			ReformatMemDataGrid();
		}

		/// <summary>
		/// Once data is shown, the first input change switches new cells to READONLY and refreshes;
		/// further changes do nothing until a read, fill or load resets the access to INVALID.
		/// </summary>
		private void MemAddrInputChanged(MemoryInputs sender)
		{
			if (m_controller.MemNumBytes > 0 && m_dataAccess != ACCESS_RIGHT.READONLY)
			{
				m_dataAccess = ACCESS_RIGHT.READONLY;
				RefreshGrid();
			}
		}

		/// <summary>
		/// Unlocks the inputs and node/core selection and resets the access before reading; returns
		/// the controller's result.
		/// </summary>
		public bool ReadTarget()
		{
			MemAddrInput.EnableInputs = true;
			if (m_ncController != null)
			{
				m_ncController.NodeCoreEnabled = true;
			}

			m_dataAccess = ACCESS_RIGHT.INVALID;

			return m_controller.ReadTarget(MemAddrInput.GetMemInputs());
		}

		/// <summary>
		/// Loads the file bytes at the input range, copies the loaded count into the input panel
		/// and locks the inputs; the grid is not refreshed here.
		/// </summary>
		public void LoadBinaryData(FileStream fs)
		{
			m_controller.LoadBinaryData(MemAddrInput.GetMemInputs(), fs);
			MemAddrInput.NumOfBytes = m_controller.MemNumBytes;
			MemAddrInput.EnableInputs = false;
			if (m_ncController != null)
			{
				m_ncController.NodeCoreEnabled = false;
			}

			m_dataAccess = ACCESS_RIGHT.INVALID;
		}

		/// <summary>
		/// Setup the display grid to accommodate numBytesPerRow
		/// </summary>
		private void SetMemDataGridColNum(DataDisplayType displaySize, int numBytesPerRow)
		{
			// Calc the number of grid columns that are required to display the data
			m_codeObjSize = (int)displaySize/8;
			// Display size values below 8 give zero-byte objects; the method then returns and
			// keeps the previous layout.
			if(m_codeObjSize < 1)
				return;

			// Columns in multibyte gridObjects
			m_objRightCol = 3 + numBytesPerRow/m_codeObjSize - 1;
			if(numBytesPerRow % m_codeObjSize > 0)
				m_objRightCol++;

			// Columns for chars
			m_codeLeftCol = m_objRightCol + 2;
			m_codeRightCol = m_codeLeftCol + numBytesPerRow - 1;

			// Column for right margin
			m_rightMarginCol = m_codeRightCol+1;
		}

		/// <summary>
		/// Return the offset at the current cell
		/// </summary>
		/// <returns></returns>
		private int GetOffsetAtCurrentCell()
		{
			// Rows are counted from 1 here. With 24 bytes per row and 4-byte objects, row 3 column
			// 5 gives 2 * 24 + 2 * 4 = 56 and char column 12 gives 48 + 2 = 50; any other column
			// gives the row start.
			int curRow = GridMemData.CurrentCell.RowIndex;
			int curCol = GridMemData.CurrentCell.ColIndex;

			// Data offset at the start of the current row
			int offset = (curRow-1)*NumBytesPerRow;

			// Is the current cell in the multibyte gridObject columns?
			if(curCol >= 3 && curCol <= m_objRightCol)
			{
				offset += (curCol-3)*m_codeObjSize;
			}
			// is the current cell in the char columns?
			else if(curCol >= m_codeLeftCol && curCol <= m_codeRightCol)
			{
				offset += (curCol-m_codeLeftCol);
			}

			return offset;
		}

		/// <summary>
		/// Return the number of rows that are required to show all the data
		/// </summary>
		/// <returns></returns>
		private int GetNumRows()
		{
			int rowBytes = NumBytesPerRow;
			// Rounds up so a partial last row is shown: 100 bytes at 24 per row gives 123 / 24 = 5
			// rows, and zero bytes give zero rows.
			int numRows = (int)((m_controller.MemNumBytes + rowBytes-1)/rowBytes);

			return numRows;
		}

		/// <summary>
		/// Return the number of cols that are required to show all the data
		/// </summary>
		/// <returns></returns>
		private int GetNumCols()
		{
			// The last used grid column, which is the right margin.
			return m_rightMarginCol;
		}

		/// <summary>
		/// Bytes per row equals the number of char columns, one per byte; before any layout both
		/// ends are 0, which gives 1.
		/// </summary>
		private int NumBytesPerRow
		{
			get
			{
				return m_codeRightCol-m_codeLeftCol+1;
			}
		}
	}
}
