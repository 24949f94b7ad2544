/*
 * Hosts hardware data objects in a Syncfusion grid. Each cell's Tag holds an HDTGridObject whose
 * state sets the cell's text, colors and read-only flag. The grid runs in one of two modes.
 * Objects are either placed directly into cells with AddHDTGridObject, or a buffer callback is
 * installed with SetBufferSize and OnQueryCellInfo fills cells on demand from two display buffers
 * plus one off-screen buffer. m_displayType and m_viewState are shared by every refresh path, so
 * changing either is followed by a full redraw. A context menu, clipboard paste and drag and drop
 * route edits through HDTMaskEdit and HDTViewCellRenderer, and a menu handed in from outside is
 * merged with the grid's own items on the next focus.
 */
using System;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using System.Collections;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.HDTLib
{	
	/// <summary>
	/// Implements IHDTCopyPaste through HDTCopy and HDTPaste, which the context menu and Ctrl+C
	/// also call.
	/// </summary>
	public class HDTGridControl : GridControl, IHDTCopyPaste
	{
		/// <summary>
		/// Fills a GridDataBuffer whose TopRow the grid has already set. It is called from
		/// OnQueryCellInfo whenever a buffer must be reloaded.
		/// </summary>
		public delegate void HDTGridBufferDelegate( GridDataBuffer gridData );
        /// <summary>
        /// Raised by the DisplayType setter in place of its own column resizing, so a subscriber
        /// takes over sizing.
        /// </summary>
        public delegate void DisplayTypeChanged( HDTGridControl sender );
        /// <summary>
        /// When subscribed, the Find menu item raises this instead of opening the built-in
        /// FrmGridFind dialog.
        /// </summary>
        public delegate void HDTFindDelegate();

        /// <summary>
        /// The drag methods below use this same format name as a literal, so the two must match for
        /// drops to be accepted.
        /// </summary>
        public const string HDTGridDragData = "HDTGridControlDragData";

        /// <summary>
        /// Private and set only by SetBufferSize. A non-null value switches the control into
        /// virtual mode for refresh, column sizing, menu options and cell queries.
        /// </summary>
        event HDTGridBufferDelegate GetHDTGridBuffer;
        public event DisplayTypeChanged OnDisplayTypeChanged;
        public event HDTFindDelegate HDTFind;

        /// <summary>
        /// Menu passed to the ContextMenu setter. It waits here until OnControlGotFocus installs it
        /// with the grid's own items inserted at its top, and is then cleared.
        /// </summary>
        ContextMenu m_mergeContextMenu;
        /// <summary>
        /// The grid's own menu, installed in the constructor and used until a merge menu replaces
        /// it.
        /// </summary>
        ContextMenu m_contextMenu;
        MenuItem miBinDisplay;
        MenuItem miDisplayType;
        MenuItem miCopy;
        MenuItem miPaste;
        MenuItem miCopyPasteSep;
        MenuItem miResetZero;
        MenuItem miResetAllZero;
        MenuItem miResetSep;
        MenuItem mi8Bit;
        MenuItem mi16Bit;
        MenuItem mi32Bit;
        MenuItem mi64Bit;
        MenuItem mi80Bit;
        MenuItem mi128Bit;
        MenuItem miDecimal;
        MenuItem miRegFields;
        MenuItem miSeparator;
        MenuItem miDisplayTypeSep;
        MenuItem miFind;
        MenuItem miRefreshRegister;

        /// <summary>
        /// Cell coloring and read-only behavior depend on this state. READONLY is never left once
        /// entered, because SetViewState refuses to change it and NotApplicableState only moves
        /// between NORMAL and NOT_APPLICABLE.
        /// </summary>
        HDTGridState m_viewState;
        /// <summary>
        /// Format used to render text-box data. DISP_NORMAL shows the data through its own mask,
        /// and any other value converts it with HDTMaskEdit.GetDisplayData.
        /// </summary>
        DataDisplayType m_displayType;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// gridDataBuffer1 and gridDataBuffer2 take turns covering the visible rows in virtual
        /// mode, so scrolling can reload one while the other stays valid.
        /// </summary>
        GridDataBuffer gridDataBuffer1;
        GridDataBuffer gridDataBuffer2;
        /// <summary>
        /// Serves queries for rows that are neither visible nor held by either display buffer.
        /// </summary>
        GridDataBuffer nonDisplayBuffer;
        /// <summary>
        /// Grid rows up to and including this index bypass the buffers and are answered by the base
        /// grid.
        /// </summary>
        int m_firstRow = 0;

        /// <summary>
        /// Checked when the menu pops up. ShowDisplaySize sets it and controls whether the Display
        /// Type submenu appears.
        /// </summary>
        bool m_showDisplaySize;
        /// <summary>
        /// Checked when the menu pops up. ShowBinDisplay sets it and controls whether View
        /// Bitmap... appears.
        /// </summary>
        bool m_showBinDisplay;

        /// <summary>
        /// Registers the custom cell models, builds every menu item, and starts in NORMAL view
        /// state with DISP_NORMAL display.
        /// </summary>
        public HDTGridControl()
		{
			InitializeComponent();
            this.AllowDrop = true;

            // These names must be registered before any cell's CellType is set to
            // HDTViewCell.StaticName or the check box and combo box static names used below.
            CellModels.Add( "HDTViewCell", new LANLETRA.HDT.HDTLib.HDTViewCell(Model) );
            CellModels.Add( "HDTCheckBox", new HDTGridCheckBox(Model) );
            CellModels.Add( "HDTComboBox", new HDTGridComboBox(Model) );

            miBinDisplay = new MenuItem( "View Bitmap...", new EventHandler(miBinDisplay_Click) );
            miCopy = new MenuItem( "Copy", new EventHandler(miCopy_Click) );
            miPaste = new MenuItem( "Paste", new EventHandler(miPaste_Click) );
            miCopyPasteSep = new MenuItem( "-");
            miResetZero = new MenuItem( "Reset current cell to Zero", new EventHandler(miResetZero_Click) );
            miResetAllZero = new MenuItem( "Reset all cells to Zero", new EventHandler(miResetAllZero_Click) );
            miResetSep = new MenuItem( "-");
            // All six hex items and the decimal item share miDisplayType_Click, which tells them
            // apart by comparing the sender.
            mi8Bit = new MenuItem( "Hex 8 Bit", new EventHandler(miDisplayType_Click) );
            mi16Bit = new MenuItem( "Hex 16 Bit", new EventHandler(miDisplayType_Click) );
            mi32Bit = new MenuItem( "Hex 32 Bit", new EventHandler(miDisplayType_Click) );
            mi64Bit = new MenuItem( "Hex 64 Bit", new EventHandler(miDisplayType_Click) );
            mi80Bit = new MenuItem( "Hex 80 Bit", new EventHandler(miDisplayType_Click) );
            mi128Bit = new MenuItem( "Hex 128 Bit", new EventHandler(miDisplayType_Click) );
            miDisplayTypeSep = new MenuItem( "-");
            miDecimal = new MenuItem( "View Decimal Value...", new EventHandler(miDisplayType_Click) );
            miRegFields = new MenuItem( "Subfields...", new EventHandler(miRegFields_Click) );
            miSeparator = new MenuItem( "-");
            miRefreshRegister = new MenuItem( "Refresh Register", new EventHandler(miRefreshRegister_Click) );
            miFind = new MenuItem( "Find...", new EventHandler(miFind_Click) );
            miDecimal.Enabled = true;
            MenuItem[] temp = { mi8Bit, mi16Bit, mi32Bit, mi64Bit, mi80Bit, mi128Bit, miDisplayTypeSep, miDecimal };
            miDisplayType = new MenuItem( "Display Type", temp );  // note: GetMerged will complain if the MenuItem name is too long
            m_viewState = HDTGridState.NORMAL;

            this.Properties.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			m_displayType = DataDisplayType.DISP_NORMAL;
			this.DefaultGridBorderStyle = GridBorderStyle.Cell;
            this.ActivateCurrentCellBehavior = GridCellActivateAction.DblClickOnCell;
			// This second assignment is the background color that stays in effect.
			this.Properties.BackgroundColor = System.Drawing.SystemColors.Control;

            m_mergeContextMenu = null;

			m_contextMenu = new ContextMenu();
			m_contextMenu.MenuItems.Add( miCopy );
			m_contextMenu.MenuItems.Add( miPaste );
			m_contextMenu.MenuItems.Add( miFind );
			m_contextMenu.MenuItems.Add( miCopyPasteSep );
			m_contextMenu.MenuItems.Add( miResetZero );
			m_contextMenu.MenuItems.Add( miResetAllZero );
			m_contextMenu.MenuItems.Add( miRefreshRegister );
			m_contextMenu.MenuItems.Add( miResetSep );
			m_contextMenu.MenuItems.Add( miDisplayType );
			m_contextMenu.MenuItems.Add( miBinDisplay );
			m_contextMenu.MenuItems.Add( miRegFields );
			m_contextMenu.MenuItems.Add( miSeparator );
            // Assigned through base because this class's ContextMenu setter only stores a menu for
            // later merging and never installs it.
            base.ContextMenu = m_contextMenu;
			// Visibility of each item is decided when the menu opens, based on the current cell.
			base.ContextMenu.Popup += new EventHandler(HDTContextMenu_Popup);

            m_showDisplaySize = true;
            m_showBinDisplay = true;
            miDecimal.Visible = true;
			// Clears the right button from the selection mask, so a right-click opens the menu
			// without selecting cells.
			SelectCellsMouseButtonsMask = SelectCellsMouseButtonsMask & (~System.Windows.Forms.MouseButtons.Right);
            SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
			this.IgnoreReadOnly  = true;

            // Clipboard pastes are routed to HDTGridControl_ClipboardPaste, which writes cell by
            // cell through HDTViewCellRenderer.
            this.ClipboardPaste += new GridCutPasteEventHandler(HDTGridControl_ClipboardPaste);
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
			// Disposes whichever menu is currently installed, which may be a merged menu, on both
			// the disposing and finalizer paths.
			base.ContextMenu.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        void InitializeComponent()
        {
 			System.Resources.ResourceManager resources = new System.Resources.ResourceManager( typeof(HDTGridControl) );
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
        #endregion

        /// <summary>
        /// Binds dataObject to a cell. It records the row, column and owning grid on the object,
        /// chooses the cell type from the object's runtime type, and fills the cell immediately.
        /// Indices are accepted up to RowCount and ColCount inclusive.
        /// </summary>
        public void AddHDTGridObject( int rowIndex, int colIndex, HDTGridObject dataObject )
        {
            if ( rowIndex <= RowCount && colIndex <= ColCount )
            {
                dataObject.RowIndex = rowIndex;
                dataObject.ColIndex = colIndex;
                dataObject.Grid = this;
                // An object of any other HDTGridObject type gets no cell type or Tag here, and the
                // refresh below then skips it because the Tag check fails.
                if ( dataObject is HDTGridTextBoxObject )
                {
                    SetCellProperties( this[rowIndex, colIndex], dataObject as HDTGridTextBoxObject );
                }
                else if ( dataObject is HDTGridCheckBoxObject )
                {
                    AddHDTCheckBox( this[rowIndex, colIndex], dataObject as HDTGridCheckBoxObject );
                }
                else if ( dataObject is HDTGridComboBoxObject )
                {
                    AddHDTComboBox( this[rowIndex, colIndex], dataObject as HDTGridComboBoxObject );
                }
                else if ( dataObject is HDTGridMultiByteObject )
                {
                    SetCellProperties( this[rowIndex, colIndex], dataObject as HDTGridMultiByteObject );
                }

                // Goes through the public overload, which checks that the cell's Tag is this very
                // object before drawing it.
                RefreshHDTGridObject( dataObject );
            }
            else
            {
                // Out-of-range positions are only reported on the console. Nothing is thrown and
                // the object keeps its previous indices.
                System.Console.WriteLine( "ERROR: Attempting to add outside grid boundaries" );
            }
        }

		/// <summary>
		/// Turns a cell into an HDTViewCell that carries dataObject, then applies the shared
		/// centered Courier New 10pt look.
		/// </summary>
		public static void SetCellProperties( GridStyleInfo cell, HDTGridObject dataObject )
		{
			cell.CellType = HDTViewCell.StaticName;
			cell.Tag = dataObject;
			SetCellProperties( cell );
 		}

        public static void SetCellProperties( GridStyleInfo cell )
        {
			cell.HorizontalAlignment = GridHorizontalAlignment.Center;
			cell.Font.Facename = "courier new";
            cell.Font.Size = 10f;
        }

        /// <summary>
        /// Leaves the cell's Tag null, so every refresh path, which requires an HDTGridObject Tag,
        /// leaves this cell alone.
        /// </summary>
        public void AddHDTTextBox( int rowIndex, int colIndex )
        {
            if ( rowIndex <= RowCount && colIndex <= ColCount )
            {
                GridStyleInfo cell = this[rowIndex, colIndex];
                SetCellProperties( cell, null );
            }
        }

		/// <summary>
		/// Check box cells show the object's Description beside the box and are left-aligned.
		/// </summary>
		private void AddHDTCheckBox( GridStyleInfo cell, HDTGridCheckBoxObject dataObject )
		{
			cell.CellType = HDTGridCheckBox.StaticName;
			cell.Tag = dataObject;
			cell.Description = dataObject.Description;
			cell.CheckBoxOptions.FlatLook = false;
			cell.HorizontalAlignment = GridHorizontalAlignment.Left;
		}

		/// <summary>
		/// The choice list comes from the object's Descriptions and is exclusive, so only listed
		/// entries can be chosen.
		/// </summary>
		private void AddHDTComboBox( GridStyleInfo cell, HDTGridComboBoxObject dataObject )
		{
			cell.CellType = HDTGridComboBox.StaticName;
			cell.Tag = dataObject;
			cell.ChoiceList = dataObject.Descriptions;
			cell.Themed = true;
			cell.ExclusiveChoiceList = true;
			cell.HorizontalAlignment = GridHorizontalAlignment.Right;
		}

		/// <summary>
		/// For QueryCellInfo handlers: styles the queried e.Style instead of a stored cell. Unlike
		/// AddHDTGridObject, it does not set the object's RowIndex, ColIndex or Grid. Multi-byte
		/// objects are tested first here.
		/// </summary>
		public void AddHDTViewObject( GridQueryCellInfoEventArgs e, HDTGridObject dataObject )
		{
			if ( e.RowIndex <= RowCount && e.ColIndex <= ColCount )
			{
				if ( dataObject is HDTGridMultiByteObject )
				{
					SetCellProperties( e.Style, dataObject as HDTGridMultiByteObject );
				}
				else if ( dataObject is HDTGridTextBoxObject )
				{
					SetCellProperties( e.Style, dataObject as HDTGridTextBoxObject );
				}

                RefreshHDTGridObject( e.Style );
			}
		}

		/// <summary>
		/// Setting a value first ends any edit, then redraws every cell in the new format. If
		/// nobody handles OnDisplayTypeChanged, it resizes columns itself.
		/// </summary>
		public DataDisplayType DisplayType
        {
			get	{  return m_displayType;  }
			set 
			{ 
                m_displayType = value;
                // cursor may exist over an HDTMaskEdit, so end current edit first
                CurrentCell.EndEdit();

				RefreshHDTView();

                if ( OnDisplayTypeChanged == null )
                {
                    if ( GetHDTGridBuffer == null )
                    {
                        // Column 0 (the row headers) is included.
                        for ( int i=0; i <= ColCount; i++ )
                        {
                            // search for first double cell for resize
                            for ( int r=0; r<RowCount && r<15; r++ )
                            {
                                if ( this[r,i].Tag is HDTGridTextBoxObject )
                                {
                                    ColWidths.ResizeToFit( GridRangeInfo.Col( i ),
                                        GridResizeToFitOptions.IncludeHeaders );
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // In virtual mode only the top visible row's cell is measured, because the
                        // other rows exist only when they are queried.
                        for ( int i=0; i <= ColCount; i++ )
                        {
                            ColWidths.ResizeToFit( GridRangeInfo.Cell( TopRowIndex, i ),
                                GridResizeToFitOptions.IncludeHeaders );
                        }
                    }
                }
                else
                {
                    OnDisplayTypeChanged( this );
                }
            }
        }

        public void SetBufferSize( int rows, HDTGridBufferDelegate d )
        {
            SetBufferSize( rows, d, 0 );
        }

        /// <summary>
        /// Call this after ColCount is final, since all three buffers are sized with the current
        /// column count and rows rows each. Assigning d switches on virtual mode. Rows above
        /// firstRow are left to the base grid.
        /// </summary>
        public void SetBufferSize( int rows, HDTGridBufferDelegate d, int firstRow )
        {
            m_firstRow = firstRow;
            gridDataBuffer1 = new GridDataBuffer( rows, ColCount, firstRow );
            gridDataBuffer2 = new GridDataBuffer( rows, ColCount, firstRow );
            nonDisplayBuffer = new GridDataBuffer( rows, ColCount, firstRow );
            GetHDTGridBuffer = d;
        }

		/// <summary>
		/// A change is ignored while the state is READONLY or when newState equals the current
		/// state. Any other change redraws all cells with the new state colors.
		/// </summary>
		public void SetViewState( HDTGridState newState )
		{
            if ( m_viewState != HDTGridState.READONLY && m_viewState != newState )
            {
                m_viewState = newState;
                RefreshHDTView();
            }
        }

        /// <summary>
        /// Write-only. true moves NORMAL to NOT_APPLICABLE and false moves it back. Any other
        /// state, such as READONLY, ignores the value.
        /// </summary>
        public bool NotApplicableState
        {
            set
            {
                if ( (m_viewState == HDTGridState.NORMAL && value) ||
                    (m_viewState == HDTGridState.NOT_APPLICABLE && !value) )
                {
                    if ( value )
                    {
                        m_viewState = HDTGridState.NOT_APPLICABLE;
                    }
                    else
                    {
                        m_viewState = HDTGridState.NORMAL;
                    }

                    RefreshHDTView();
                }
            }
        }

		/// <summary>
		/// In virtual mode a plain Refresh is enough because OnQueryCellInfo restyles each cell as
		/// it is drawn. Otherwise every stored cell, headers included, that has an HDTGridObject
		/// Tag is restyled in place.
		/// </summary>
		public void RefreshHDTView()
		{
            if ( GetHDTGridBuffer != null )
            {
                this.Refresh();
            }
            else
            {
                for ( int row = 0; row <= RowCount; ++row )
                {
                    for ( int col = 0; col <= ColCount; ++col )
                    {
                        if ( this[row, col].Tag is HDTGridObject )
                        {
                            RefreshHDTGridObject( this[row, col] );
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Restyles the object's cell only while that cell still holds this exact object. An object
        /// whose cell has since been given another Tag is skipped silently.
        /// </summary>
        public void RefreshHDTGridObject( HDTGridObject dataObject )
        {
            if ( dataObject.RowIndex <= RowCount && dataObject.ColIndex <= ColCount &&
                this[dataObject.RowIndex, dataObject.ColIndex].Tag == dataObject )
            {
                RefreshHDTGridObject( this[dataObject.RowIndex, dataObject.ColIndex] );
            }
        }

		/// <summary>
		/// Writes a cell's text according to its object type, then applies the shared state colors
		/// through RefreshGridObject.
		/// </summary>
		private void RefreshHDTGridObject( GridStyleInfo cell )
		{
			if ( cell.Tag is HDTGridTextBoxObject )
			{
				HDTGridTextBoxObject dataObject = cell.Tag as HDTGridTextBoxObject;
				// A mask already on the cell takes precedence over the object's own mask.
				string mask = cell.MaskEdit.Mask;
				if ( mask == null || mask.Length == 0 )
					mask = dataObject.Mask;

				// Values never read yet show blank.
				if ( dataObject.DataState == VALUE_STATUS.INITIAL )
				{
					cell.Text = "";
				}
				else if (dataObject.AccessPriv == ACCESS_RIGHT.WRITEONLY &&
						 dataObject.Data.Length == 0)
				{
					cell.Text = "";
				}
				else
				{
					if ( m_displayType == DataDisplayType.DISP_NORMAL )
					{
						cell.Text = HDTMaskEdit.MaskData( dataObject.Data, mask );
					}
					else // convert data to view type
					{
						// The cell's edit mask is replaced with one converted to the display type,
						// so typing matches the shown format. Once set, this converted mask is the
						// one picked up at the top of this method on later refreshes.
						cell.MaskEdit.Mask = HDTMaskEdit.GetDisplayData( dataObject.Mask, m_displayType, dataObject.Mask );
						cell.Text = HDTMaskEdit.GetDisplayData( dataObject.Data, m_displayType, dataObject.Mask );
					}
				}
			}
			else if ( cell.Tag is HDTGridCheckBoxObject )
			{
				HDTGridCheckBoxObject dataObject = cell.Tag as HDTGridCheckBoxObject;
				cell.Text = dataObject.Data;
				cell.Description = dataObject.Description;
				cell.TextColor = HDTColor.GetTextColor( dataObject.DataState );
			}
			else if ( cell.Tag is HDTGridComboBoxObject )
			{
				HDTGridComboBoxObject dataObject = cell.Tag as HDTGridComboBoxObject;
				cell.Text = dataObject.ComboBoxText;
				cell.TextColor = HDTColor.GetTextColor(dataObject.DataState);
			}
            RefreshGridObject(cell);
        }

        /// <summary>
        /// Applies colors in a fixed order where later rules overwrite earlier ones. The order is
        /// editable or read-only background, then difference color, then view-state color, then
        /// error color. For example, a cell with XORData and an ACCESS_ERROR warning ends up with
        /// the error color.
        /// </summary>
        public void RefreshGridObject( GridStyleInfo cell )
        {
			if ( cell.Tag is HDTGridObject )
			{
				HDTGridObject dataObject = cell.Tag as HDTGridObject;

                // Re-enabled on every refresh, so a disabled cell does not stay disabled across
                // redraws.
                cell.Enabled = true;
				cell.TextColor = HDTColor.GetTextColor( dataObject.DataState );

                if ( dataObject.AccessPriv == ACCESS_RIGHT.READONLY || cell.ReadOnly )
                {
                    cell.BackColor = System.Drawing.SystemColors.Control;
                }
                else
                {
                    cell.BackColor = this.BackColor;
                }

                // XORData marks a difference from a compared value. The difference color is
                // skipped while the user's own edit is pending (DIRTY).
                if ( dataObject.XORData != null && dataObject.DataState != VALUE_STATUS.DIRTY )
                {
                    cell.BackColor = HDTColor.DifferenceColor;
                }

                if ( m_viewState != HDTGridState.NORMAL )
                {
                    cell.BackColor = HDTColor.ViewStateColor(m_viewState);
                }

                if ( m_viewState == HDTGridState.READONLY )
                {
                    // READONLY state locks the cell. Nothing in this method clears ReadOnly again.
                    cell.ReadOnly = true;
                }

                // Warning codes are bit flags, so each flag is tested with a mask instead of
                // equality.
                if ( (dataObject.WarningCode & LANLETRA.HDT.Functions.REG_WARNING_CODE.ACCESS_ERROR) > 0 ||
                  (dataObject.WarningCode & LANLETRA.HDT.Functions.REG_WARNING_CODE.DBRDY_LOW) > 0 )
                {
                    cell.BackColor = HDTColor.GetErrorColor( true );
                }

                // Write-only access violations blank the text after all other styling.
                if ( (dataObject.WarningCode & LANLETRA.HDT.Functions.REG_WARNING_CODE.INVALID_ACCESS_WO) > 0 )
                {
                    cell.Text = "";
                }
            }
        }

        public void RefreshHDTViewObject( int row, int col )
        {
            if ( this[row, col].Tag is HDTGridObject )
            {
                RefreshHDTGridObject( this[row,col] );
            }
        }

        /// <summary>
        /// Writes data into an editable text-box view cell. The data is masked with the object's
        /// mask, passed to ChangeData, and then shown converted to the current DisplayType.
        /// Read-only and other cell kinds are ignored.
        /// </summary>
        public void UpdateHDTCell( int rowIndex, int colIndex, string data )
		{
			GridStyleInfo cell = Model[rowIndex, colIndex];
			if ( !cell.ReadOnly && (cell.CellModel is HDTViewCell) && cell.Tag is HDTGridTextBoxObject )
			{
				HDTGridTextBoxObject dataObject = cell.Tag as HDTGridTextBoxObject;

				data = HDTMaskEdit.MaskData( data, dataObject.Mask );

                dataObject.ChangeData( data, 0 );
				cell.Text  = HDTMaskEdit.GetDisplayData( data, DisplayType, dataObject.Mask );
				cell.TextColor = HDTColor.GetTextColor( dataObject.DataState );
			}
		}

		/// <summary>
		/// Finishes a pending menu merge. The stored menu becomes the active one, and the grid's
		/// twelve items are inserted at positions 0 to 11 ahead of its existing items. The Popup
		/// handler is hooked, and the pending reference is cleared so the merge runs once per
		/// assignment.
		/// </summary>
		protected override void OnControlGotFocus()
		{
			if ( m_mergeContextMenu != null )
			{
				base.ContextMenu = m_mergeContextMenu;

				base.ContextMenu.MenuItems.Add( 0, miCopy );
				base.ContextMenu.MenuItems.Add( 1, miPaste );
				base.ContextMenu.MenuItems.Add( 2, miFind );
				base.ContextMenu.MenuItems.Add( 3, miCopyPasteSep );
				base.ContextMenu.MenuItems.Add( 4, miResetZero );
				base.ContextMenu.MenuItems.Add( 5, miResetAllZero );
				base.ContextMenu.MenuItems.Add( 6, miRefreshRegister );
				base.ContextMenu.MenuItems.Add( 7, miResetSep );
                base.ContextMenu.MenuItems.Add( 8, miDisplayType );
                base.ContextMenu.MenuItems.Add( 9, miBinDisplay );
                base.ContextMenu.MenuItems.Add( 10, miRegFields );
                base.ContextMenu.MenuItems.Add( 11, miSeparator );
				base.ContextMenu.Popup += new EventHandler(HDTContextMenu_Popup);

				m_mergeContextMenu = null;
			}

			base.OnControlGotFocus();
		}

        /// <summary>
        /// The getter returns the installed menu. The setter only schedules a merge, so a menu
        /// assigned while the grid already has focus is not used until focus returns.
        /// </summary>
        public override System.Windows.Forms.ContextMenu ContextMenu
        {
            get
            {
                return base.ContextMenu;
            }

            set
            {
                m_mergeContextMenu = value;
            }
        }

        /// <summary>
        /// Starts with every grid item hidden, then reveals items that fit the current cell. Merged
        /// items from the outer menu are not touched. Nothing is revealed when the menu opens over
        /// another control.
        /// </summary>
        private void HDTContextMenu_Popup(object sender, System.EventArgs e)
        {
			miDisplayType.Visible = false;
			miBinDisplay.Visible = false;
			miRegFields.Visible = false;
			miCopy.Visible = false;
			miPaste.Visible = false;
			miCopyPasteSep.Visible = false;
			miResetZero.Visible = false;
			miResetAllZero.Visible = false;
			miResetSep.Visible = false;
            miSeparator.Visible = false;
            miFind.Visible = false;
			miRefreshRegister.Visible = false;

			if ( sender is ContextMenu && Model.CurrentCellInfo != null )
			{
                if ( ((ContextMenu)sender).SourceControl == this )
                {
					miCopy.Visible = true;
					miPaste.Visible = true;
					// Paste stays visible but disabled unless the current cell is one of the
					// editable mask-style types below.
					miPaste.Enabled = false;
					miCopyPasteSep.Visible = true;
                    miFind.Visible = true;

                    // Paste is offered for view cells and for the two named mask cell types. The
                    // remaining items require an HDTGridTextBoxObject Tag.
                    if ( this[CurrentCell.RowIndex, CurrentCell.ColIndex].CellType == HDTViewCell.StaticName ||
                            this[CurrentCell.RowIndex, CurrentCell.ColIndex].CellType == "HTPAValueMask" ||
                            this[CurrentCell.RowIndex, CurrentCell.ColIndex].CellType == "MaskEdit")
                    {
                        if ( this[CurrentCell.RowIndex, CurrentCell.ColIndex].ReadOnly )
                        {
                            miPaste.Enabled = false;
                        }
                        else
                        {
                            miPaste.Enabled = true;
                        }

                        if ( this[CurrentCell.RowIndex,CurrentCell.ColIndex].Tag is HDTGridTextBoxObject )
                        {
                            HDTGridTextBoxObject dataObject = this[CurrentCell.RowIndex,CurrentCell.ColIndex].Tag as HDTGridTextBoxObject;

                            // Subfields appear only when the target exposes at least one
                            // displayable field and the value has been read at least once, meaning
                            // it is not INITIAL.
                            if ( dataObject.TargetData != null && (dataObject.TargetData is ITargetValueWithSubFields) &&
                                (dataObject.TargetData as ITargetValueWithSubFields).DisplayableFields.Count > 0 &&
                                dataObject.DataState != VALUE_STATUS.INITIAL )
                            {
                                miRegFields.Visible = true;
                            }

                            if ( m_showBinDisplay )
                            {
                                miBinDisplay.Visible = true;
                            }

                            if ( !this[CurrentCell.RowIndex,CurrentCell.ColIndex].ReadOnly )
                            {
                                miResetZero.Visible = true;

                                // Reset all is offered only in non-virtual mode, where the grid's
                                // cells hold every object.
                                if ( GetHDTGridBuffer == null )
                                {
                                    miResetAllZero.Visible = true;
                                }

                                miResetSep.Visible = true;
                            }

                            if ( m_showDisplaySize )
                            {
                                miDisplayType.Visible = true;
                            }

                            if ( dataObject.TargetData != null &&
                                dataObject.TargetData is Register )
                            {
                                miRefreshRegister.Visible = true;
                            }
                            
                            miSeparator.Visible = true;
                        }
                    }
                }
			}
		}

        #region IHDTCopyAndPaste Members

        /// <summary>
        /// Copies the selection with its row and column headers, then sets the flags back to None,
        /// matching the value set in OnCreateControl.
        /// </summary>
        public void HDTCopy()
        {
			CutPaste.ClipboardFlags = ClipboardCopyFlags.Selection | ClipboardCopyFlags.Content | 
                ClipboardCopyFlags.RowHeaders | ClipboardCopyFlags.ColHeaders;
			CutPaste.Copy();
			CutPaste.ClipboardFlags = ClipboardCopyFlags.None;

        }

        private void miCopy_Click(object sender, EventArgs e)
        {
            HDTCopy();
        }

        /// <summary>
        /// Pasting goes through the grid's cut-paste model. The ClipboardPaste handler hooked in
        /// the constructor does the cell-by-cell work.
        /// </summary>
        public void HDTPaste()
        {
			CutPaste.Paste();
        }

        private void miPaste_Click(object sender, EventArgs e)
        {
            HDTPaste();
        }

        #endregion

        /// <summary>
        /// An HDTFind subscriber replaces the built-in modal FrmGridFind dialog, which is given
        /// this grid.
        /// </summary>
        private void miFind_Click(object sender, EventArgs e)
        {
            if ( HDTFind != null )
            {
                HDTFind();
            }
            else
            {
                FrmGridFind frmGridFind = new FrmGridFind( this );
                frmGridFind.ShowDialog();
            }
        }

        /// <summary>
        /// Only text-box objects can be reset. The cell is not redrawn here.
        /// </summary>
        private void miResetZero_Click(object sender, EventArgs e)
        {
            if ( this[CurrentCell.RowIndex,CurrentCell.ColIndex].Tag is HDTGridTextBoxObject )
            {
                (this[CurrentCell.RowIndex, CurrentCell.ColIndex].Tag as HDTGridTextBoxObject).Reset();
            }
        }
 
        /// <summary>
        /// Starts at 1 to skip the header row and header column.
        /// </summary>
        private void miResetAllZero_Click(object sender, EventArgs e)
        {
            for ( int row = 1; row <= RowCount; ++row )
            {
                for ( int col = 1; col <= ColCount; ++col )
                {
                    if ( this[row, col].Tag is HDTGridTextBoxObject )
                    {
                        (this[row, col].Tag as HDTGridTextBoxObject).Reset();
                    }
                }
            }

        }

        /// <summary>
        /// Opens a bitmap editor for the current text-box value and writes the result back when the
        /// user confirms.
        /// </summary>
        private void miBinDisplay_Click(object sender, EventArgs e)
        {
            GridStyleInfo cell = this[CurrentCell.RowIndex, CurrentCell.ColIndex];
            if ( cell.Tag is HDTGridTextBoxObject )
            {
                HDTGridTextBoxObject dataObject = cell.Tag as HDTGridTextBoxObject;
                string origData = dataObject.Data;
                string data = origData;
                bool isWord = false;    // 16 bit data is stored byte-swapped
                // A mask that contains both H and a space marks data stored as byte-swapped words,
                // so two-character groups are reversed before display. For example, A1B2C3D4
                // becomes D4C3B2A1. Pairs are taken two characters at a time, so the data is
                // expected to have even length.
                if ( dataObject.Mask.IndexOf("H") >= 0 && dataObject.Mask.IndexOf(" ") >= 0 )
                {
                    data = "";
                    for ( int i=0; i<origData.Length; i+=2 )
                    {
                        data = origData.Substring(i,2) + data;
                    }
                    isWord = true;
                }

                data = HDTMaskEdit.MaskData( data, dataObject.Mask );
                // Spaces left by the mask are removed before the bitmap sees the data. The test
                // requires a space after the first character.
                if ( data.IndexOf(' ') > 0 )
                {
                    data = data.Replace(" ", "");
                }

                // A freshly read value that has difference data opens the difference bitmap, so
                // changed bits can be shown. Otherwise the plain bitmap is used.
                if ( dataObject.XORData != null && dataObject.DataState == VALUE_STATUS.REFRESHED )
                {
                    if ( HDTDiffBitmapForm.ShowDiffBitmap( ref data, dataObject.XORData ) == DialogResult.OK )
                    {
                        // The edited string is swapped back to stored byte order with the same
                        // pair reversal, then uppercased before it is assigned.
                        if ( isWord )
                        {
                            string swapped = "";
                            for ( int i=0; i<data.Length; i+=2 )
                            {
                                swapped = data.Substring(i,2) + swapped;
                            }
                        
                            dataObject.Data = swapped.ToUpper();
                        }
                        else
                        {
                            dataObject.Data = data.ToUpper();
                        }
                    }
                }
                else
                {
                    if ( HDTBitmapForm.ShowBitmap( ref data ) == DialogResult.OK )
                    {
                        if ( isWord )
                        {
                            string swapped = "";
                            for ( int i=0; i<data.Length; i+=2 )
                            {
                                swapped = data.Substring(i,2) + swapped;
                            }
                        
                            dataObject.Data = swapped.ToUpper();
                        }
                        else
                        {
                            dataObject.Data = data.ToUpper();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Hex items change DisplayType and then update the check marks and sibling grids. The
        /// decimal item only opens a dialog and returns early, leaving the check marks and
        /// DisplayType as they were.
        /// </summary>
        private void miDisplayType_Click(object sender, EventArgs e)
        {
			if ( sender == mi8Bit )
			{
				DisplayType = DataDisplayType.DISP_8BIT;
			}
			else if ( sender == mi16Bit )
			{
				DisplayType = DataDisplayType.DISP_16BIT;
			}
			else if ( sender == mi32Bit )
			{
				DisplayType = DataDisplayType.DISP_32BIT;
			}
			else if ( sender == mi64Bit )
			{
				DisplayType = DataDisplayType.DISP_64BIT;
			}
            else if ( sender == mi80Bit )
            {
                DisplayType = DataDisplayType.DISP_80BIT;
            }
            else if ( sender == mi128Bit )
            {
                DisplayType = DataDisplayType.DISP_128BIT;
            }
            else if ( sender == miDecimal )
            {
                // The raw data is parsed as a 128-bit unsigned value. Any exception, such as data
                // that does not parse, is swallowed, so no dialog appears.
                try
                {
                    GridStyleInfo cell = this[CurrentCell.RowIndex, CurrentCell.ColIndex];
                    if ( cell.Tag is HDTGridTextBoxObject )
                    {
                        HDTGridTextBoxObject dataObject = cell.Tag as HDTGridTextBoxObject;
                        string data = dataObject.Data;

                        FrmDecimalView decView = new FrmDecimalView();
                        LANLETRA.HDT.Functions.DataType.UInt128 val128 = new LANLETRA.HDT.Functions.DataType.UInt128(data);
                        decView.SetDecimalValue(val128.ToString());
                        decView.ShowDialog();
                    }
                }
                catch ( Exception )
                {
                }

                return;
            }

            // Clears every check mark, then checks only the chosen item.
            mi8Bit.Checked  = false;
            mi16Bit.Checked = false;
            mi32Bit.Checked = false;
            mi64Bit.Checked = false;
            mi80Bit.Checked = false;
            mi128Bit.Checked = false;
            miDecimal.Checked = false;

            ((MenuItem)sender).Checked = true;

			// set all HDTGridControls on current tab page to this display type ...
			foreach ( Control ctrl in Parent.Controls )
			{
				if ( ctrl is HDTGridControl && ctrl != this )
				{
					(ctrl as HDTGridControl).DisplayType = DisplayType;
				}
			}
        }

        /// <summary>
        /// Shows the subfield editor when the target has displayable subfields. A null result
        /// leaves the object's data unchanged.
        /// </summary>
        private void miRegFields_Click(object sender, EventArgs e)
        {
            if ( this[CurrentCell.RowIndex,CurrentCell.ColIndex].Tag is HDTGridTextBoxObject )
            {
                HDTGridTextBoxObject dataObject = this[CurrentCell.RowIndex,CurrentCell.ColIndex].Tag as HDTGridTextBoxObject;
                if ( dataObject.TargetData is ITargetValueWithSubFields &&
                    (dataObject.TargetData as ITargetValueWithSubFields).DisplayableFields.Count > 0 )
                {
                    string data = FrmRegFields.ShowSubfields(dataObject);
                    if ( data != null )
                    {
                        dataObject.Data = data;
                    }
                }
            }
        }

		/// <summary>
		/// Invalidates all three buffers so the next redraw fetches fresh rows through the
		/// callback. Testing gridDataBuffer1 covers all three, because SetBufferSize creates them
		/// together.
		/// </summary>
		public void RefreshVirtualGrid()
		{
            if ( gridDataBuffer1 != null )
            {
                gridDataBuffer1.Invalidate();
                gridDataBuffer2.Invalidate();
                nonDisplayBuffer.Invalidate();
            }
            this.Refresh();
		}

        /// <summary>
        /// Virtual mode handles data rows below m_firstRow and columns after 0. Headers, fixed rows
        /// and non-virtual mode fall through to the base grid.
        /// </summary>
        protected override void OnQueryCellInfo(GridQueryCellInfoEventArgs e)
        {
            if ( GetHDTGridBuffer != null && e.RowIndex > m_firstRow && e.ColIndex > 0 )
            {
                #region VIRTUAL - if callback set, implement required functionality to fill queried cell or have cells dynamically

                try
                {
                    // Grid rows are 1-based and buffer rows 0-based. For example, grid row 10 is
                    // buffer row 9, and topRow and bottomRow give the visible range in buffer
                    // rows.
                    int drow = e.RowIndex - 1;
                    int topRow = TopRowIndex - 1;
                    int bottomRow = ViewLayout.LastVisibleRow -1;
                    // A row that is visible or already buffered uses the two display buffers. Any
                    // other row is served from nonDisplayBuffer.
                    if ( (topRow <= drow && drow <= bottomRow) ||
                        gridDataBuffer1.IsValid(drow) || gridDataBuffer2.IsValid(drow) )
                    {
                        // check buffers to see if virtual cell is already in place
                        GridDataBuffer buffer = null;
                        if ( gridDataBuffer1.IsValid( drow ) )
                        {
                            buffer = gridDataBuffer1;
                        }
                        else if ( gridDataBuffer2.IsValid( drow ) )
                        {
                            buffer = gridDataBuffer2;
                        }
                        else
                        {
                            // Buffer 1 misses the visible range while buffer 2 covers one end of
                            // it, so buffer 1 is reloaded beside buffer 2. It goes one span above
                            // buffer 2 when drow lies before it, and otherwise starts at buffer
                            // 2's BottomRow. For example, buffer 2 at TopRow 100 and BottomRow 150
                            // with drow 95 gives a new TopRow of 50.
                            if ( !gridDataBuffer1.IsValid(topRow) && !gridDataBuffer1.IsValid(bottomRow) && 
                                (gridDataBuffer2.IsValid(topRow) || gridDataBuffer2.IsValid(bottomRow)) )
                            {
                                // if drow is before buffer, move buffer to before view
                                if ( drow < gridDataBuffer2.TopRow )
                                {
                                    gridDataBuffer1.TopRow = gridDataBuffer2.TopRow - (gridDataBuffer2.BottomRow - gridDataBuffer2.TopRow);
                                }
                                else
                                {
                                    gridDataBuffer1.TopRow = gridDataBuffer2.BottomRow;
                                }

                                GetHDTGridBuffer( gridDataBuffer1 );
                                buffer = gridDataBuffer1;
                            }
                            else if ( !gridDataBuffer2.IsValid(topRow) && !gridDataBuffer2.IsValid(bottomRow) && 
                                (gridDataBuffer1.IsValid(topRow) || gridDataBuffer1.IsValid(bottomRow)) )
                            {
                                // if drow is before buffer, move buffer to before view
                                if ( drow < gridDataBuffer1.TopRow )
                                {
                                    gridDataBuffer2.TopRow = gridDataBuffer1.TopRow - (gridDataBuffer1.BottomRow - gridDataBuffer1.TopRow);
                                }
                                else
                                {
                                    gridDataBuffer2.TopRow = gridDataBuffer1.BottomRow;
                                }

                                GetHDTGridBuffer( gridDataBuffer2 );
                                buffer = gridDataBuffer2;
                            }
                            else if ( !gridDataBuffer1.IsValid(topRow) && !gridDataBuffer1.IsValid(bottomRow) )
                            {
                                gridDataBuffer1.TopRow = topRow;
                                GetHDTGridBuffer( gridDataBuffer1 );
                                buffer = gridDataBuffer1;
                            }
                            else if ( !gridDataBuffer2.IsValid(topRow) && !gridDataBuffer2.IsValid(bottomRow) )
                            {
                                gridDataBuffer2.TopRow = topRow;
                                GetHDTGridBuffer( gridDataBuffer2 );
                                buffer = gridDataBuffer2;
                            }
                        }

                        // set cell if buffer is valid
                        if ( buffer != null )
                        {
                            // Buffer data is addressed with 0-based row and column, hence the
                            // minus one on each.
                            GridStyleInfo cell = buffer.Data( e.RowIndex-1, e.ColIndex-1 );
                            if ( cell != null )
                            {
                                e.Style.Text = cell.Text;
                                // The object is retargeted to the cell being drawn and to this
                                // grid. The index-based refresh and edit methods then find it at
                                // its current virtual position.
                                if ( cell.Tag is HDTGridObject )
                                { 
                                    (cell.Tag as HDTGridObject).RowIndex = e.RowIndex;
                                    (cell.Tag as HDTGridObject).ColIndex = e.ColIndex;
                                    (cell.Tag as HDTGridObject).Grid = this;
                                }
                                e.Style.Tag = cell.Tag;
                                e.Style.ReadOnly = cell.ReadOnly;
                                e.Style.BackColor  = cell.BackColor;
                                e.Style.CellType = cell.CellType;
                                e.Style.TextColor = cell.TextColor;
                                e.Style.Borders.Bottom = cell.Borders.Bottom;
                                e.Style.Borders.Right = cell.Borders.Right;
                                e.Style.Borders.Left = cell.Borders.Left;
                                e.Style.Borders.Top = cell.Borders.Top;

                                e.Style.Font = cell.Font;
                                e.Style.ChoiceList = cell.ChoiceList;
                                e.Style.ExclusiveChoiceList = cell.ExclusiveChoiceList;

                                e.Style.HorizontalAlignment = cell.HorizontalAlignment;
                                e.Style.VerticalAlignment = cell.VerticalAlignment;
                                e.Style.Description = cell.Description;
                                e.Style.ImageList = cell.ImageList;
                                e.Style.ImageIndex = cell.ImageIndex;

                                // Restyles with the current display type and view state,
                                // overriding the buffered text and colors where they apply.
                                RefreshHDTGridObject( e.Style );
                            }
                        }
                    }
                    else
                    {
                        // virtual cell isn't already in place, start from macthing cell and go forwards
                        if ( !nonDisplayBuffer.IsValid( drow ) )
                        {
                            // Reloads the off-screen buffer starting at the queried row, so
                            // following rows are likely to hit the same load.
                            nonDisplayBuffer.TopRow = drow;
                            GetHDTGridBuffer( nonDisplayBuffer );
                        }
                        
                        // Unlike the display-buffer path, borders and choice lists are not copied,
                        // and the object is not retargeted to this cell.
                        GridStyleInfo cell = nonDisplayBuffer.Data( e.RowIndex-1, e.ColIndex-1 );
                        if ( cell != null )
                        {
                            e.Style.Text = cell.Text;
                            e.Style.ReadOnly = cell.ReadOnly;
                            e.Style.BackColor  = cell.BackColor;
                            e.Style.CellType = cell.CellType;
                            e.Style.TextColor = cell.TextColor;
                            e.Style.Font = cell.Font;

                            e.Style.HorizontalAlignment = cell.HorizontalAlignment;
                            e.Style.VerticalAlignment = cell.VerticalAlignment;
                            e.Style.Description = cell.Description;
                            e.Style.ImageList = cell.ImageList;
                            e.Style.ImageIndex = cell.ImageIndex;

                            if ( cell.Tag is HDTGridObject )
					        { 
						        e.Style.Tag = cell.Tag;
						        RefreshHDTGridObject( e.Style );
					        }
                        }
                    }
                }
                catch ( Exception f )
                {
                    // Any failure while filling a cell is logged and leaves the cell as the base
                    // style.
                    Logger.log.Error(f);
                }
                #endregion
            }
            else
            {
                base.OnQueryCellInfo (e);
            }
        }

        public void ShowDisplaySize( bool show )
        {
            m_showDisplaySize = show;
        }

        public void ShowBinDisplay( bool show )
        {
            m_showBinDisplay = show;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl ();

            // need to set this after control is created, so it doesn't trigger a cut & paste change for all controls
            CutPaste.ClipboardFlags = ClipboardCopyFlags.None;
        }

        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            // Ctrl+C is handled on key release with the grid's header-including copy. The event
            // then still goes to the base handler.
            if ( e.KeyValue == System.Convert.ToInt32('C') || e.KeyValue == System.Convert.ToInt32('c') )
            {
                if ( e.Control )
                {
                    HDTCopy();
                    e.Handled = true;
                }
            }

            base.OnKeyUp (e);
        }

        /// <summary>
        /// Searches cell by cell from the position after (findRow, findCol), moving along rows and
        /// wrapping at the row ends. Down goes toward RowCount and up goes toward row 0. Returns
        /// true after selecting and moving to the first match.
        /// </summary>
        public bool FindNextInGrid( FrmGridFind findDlg, int findRow, int findCol )
        {
            string searchString = findDlg.SearchString;
            string boxText = searchString.ToUpper();

            bool matchCase = findDlg.MatchCase;
            bool searchDown = findDlg.SearchDown;
            bool found = false;

            // if start not set and searching up, start at Bottom Right
            if ( !searchDown && findRow == 0 && findCol == 0 )
            {
                findRow = RowCount;
                findCol = ColCount + 1;
            }

            int endRow = -1;
            if ( searchDown )
            {
                endRow = RowCount + 1;
            }

            while ( findRow != endRow && !found )
            {
                // Keeps the dialog responsive during long searches, so its cancel flag can be set
                // between cells.
                System.Windows.Forms.Application.DoEvents();
                if ( findDlg.FindCancelled )
                    break;

                // advance to next cell
                if ( searchDown )
                {
                    if ( findCol == ColCount )
                    {
                        findCol = 0;
                        ++findRow;
                    }
                    else
                    {
                        ++findCol;
                    }
                }
                else // search up
                {
                    if ( findCol == 0 )
                    {
                        findCol = ColCount;
                        --findRow;
                    }
                    else
                    {
                        --findCol;
                    }
                }

                // Hidden rows and columns are skipped.
                if ( !HideCols[findCol] && !HideRows[findRow] )
                {
                    string thisCell = "";
                    // Check boxes are matched on their description, and all other cells on their
                    // text.
                    if ( this[findRow, findCol].Tag is HDTGridCheckBoxObject )
                    {
                        thisCell = this[findRow, findCol].Description;
                    }
                    else
                    {
                        thisCell = this[findRow, findCol].Text;
                    }

                    if ( thisCell.Length >= searchString.Length )
                    {
                        // A case-insensitive search compares both strings uppercased. A
                        // case-sensitive search uses the ordinal-free IndexOf on the original
                        // text.
                        if ( (matchCase && thisCell.IndexOf(searchString) > -1) ||
                            (!matchCase && thisCell.ToUpper().IndexOf(boxText) > -1) )
                        {
                            found = true;
                        }
                    }
                }
            }

            if ( found )
            {
                ScrollCellInView( findRow, findCol );
                Selections.Clear();
                // Depending on the dialog, the match highlights only the cell or the whole row.
                if ( findDlg.HighlightCell )
                {
                    Selections.Add( GridRangeInfo.Cell( findRow, findCol ) );
                }
                else
                {
                    Selections.Add( GridRangeInfo.Row( findRow ) );
                }

                CurrentCell.MoveTo( findRow, findCol );
            }

            return found;
        }

		/// <summary>
		/// Pressing on a selection edge (drag cursor) starts a move drag. The selection is packaged
		/// as a list of 2D arrays, one per selected range. Each entry holds the cell's
		/// HDTGridObject Tag, or its text when there is none. For example, rows 2 to 4 by columns 3
		/// to 5 give a 3x3 array.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
            if ( Cursor == GridCursors.DragSelectionCursor )
            {
                ArrayList selectedDataList = new ArrayList();

                GridRangeInfoList rangeList = new GridRangeInfoList();
                Selections.GetSelectedRanges( out rangeList, true );
                foreach ( GridRangeInfo rng in rangeList )
                {
                    object[,] selectedData = new Object[rng.Bottom-rng.Top+1, rng.Right-rng.Left+1];

                    for ( int row=0; row < selectedData.GetLength(0); row++ )
                    {
                        for ( int col=0; col< selectedData.GetLength(1); col++ )
                        {
                            if ( this[row+rng.Top, col+rng.Left].Tag is HDTGridObject )
                            {
                                selectedData[row,col] = this[row+rng.Top, col+rng.Left].Tag;
                            }
                            else
                            {
                                selectedData[row,col] = this[row+rng.Top, col+rng.Left].Text;
                            }
                        }
                    }

                    selectedDataList.Add( selectedData );
                }

                DataObject data = new DataObject();
                data.SetData( "HDTGridControlDragData", selectedDataList );

                // DoDragDrop blocks until the drop completes or is cancelled. Only then does the
                // base mouse-down handler run.
                DoDragDrop( data, System.Windows.Forms.DragDropEffects.Move );
            }

			base.OnMouseDown (e);
		}

		/// <summary>
		/// Only this grid's own drag format is accepted.
		/// </summary>
		protected override void OnDragEnter(System.Windows.Forms.DragEventArgs e)
		{
            if ( e.Data.GetDataPresent("HDTGridControlDragData") )
            {
                e.Effect = System.Windows.Forms.DragDropEffects.Move;
            }
            else
            {
                e.Effect = System.Windows.Forms.DragDropEffects.None;
            }
		}

		protected override void OnDragOver(System.Windows.Forms.DragEventArgs e)
		{
            if ( e.Data.GetDataPresent("HDTGridControlDragData") )
            {
                e.Effect = System.Windows.Forms.DragDropEffects.Move;
            }
            else
            {
                e.Effect = System.Windows.Forms.DragDropEffects.None;
            }
        }

		/// <summary>
		/// Pastes dragged ranges starting at the drop cell. Each range restarts at the drop column
		/// and is stacked below the previous one, and anything past the grid edges is dropped. Only
		/// editable view cells receive data.
		/// </summary>
		protected override void OnDragDrop(System.Windows.Forms.DragEventArgs e)
		{
            if ( e.Data.GetDataPresent("HDTGridControlDragData") )
            {
                System.Collections.ArrayList selData = (System.Collections.ArrayList)e.Data.GetData( "HDTGridControlDragData" );

                System.Drawing.Point point = PointToClient( new System.Drawing.Point(e.X, e.Y) );

                int row = 0;
                int col = 0;
                PointToRowCol( point, out row, out col );
                // A drop outside any cell is handed to the base handler unchanged.
                if ( row == -1 || col == -1 )
                {
                    base.OnDragDrop (e);
                    return;
                }

                BeginUpdate();

                foreach ( object[,] data in selData )
                {
                    for ( int r=0; r < data.GetLength(0); r++ )
                    {
                        for ( int c=0; c< data.GetLength(1); c++ )
                        {
                            if ( row+r <= RowCount && col+c <= ColCount )
                            {
                                GridStyleInfo cell = Model[row+r, col+c];
                                if ( !cell.ReadOnly && (cell.CellModel is HDTViewCell) )
                                {
                                    string pasteData = "";
                                    // Objects contribute their raw Data and plain cells their
                                    // text.
                                    if ( data[r,c] is HDTGridObject )
                                    {
                                        pasteData = (data[r,c] as HDTGridObject).Data;
                                    }
                                    else
                                    {
                                        pasteData = data[r,c] as string;
                                    }

                                    pasteData = pasteData.ToUpper();

                                    // strip invalid hex characters from string (supports external clipboard)
                                    char[] pdChars = pasteData.ToCharArray();
                                    pasteData = "";
                                    // Characters that HDTMaskEdit.ValidInput rejects for mask "H"
                                    // are dropped. Values that end up empty leave the target cell
                                    // unchanged.
                                    for ( int i=0; i<pdChars.Length; i++ )
                                    {
                                        if ( HDTMaskEdit.ValidInput( pdChars[i], 0, "H" ) )
                                        {
                                            pasteData += pdChars[i];
                                        }
                                    }

                                    if ( pasteData.Length > 0 )
                                    {
                                        // The renderer applies the value according to the current
                                        // display type, so it is read in the format the user sees.
                                        HDTViewCellRenderer.Paste( cell, pasteData, DisplayType );
                                    }
                                }
                            }
                        }
                    }
                    // The next range goes directly below this one.
                    row += data.GetLength(0);
                }

                EndUpdate();
                Refresh();

                e.Effect = System.Windows.Forms.DragDropEffects.Move;
            }
		}

		/// <summary>
		/// Pastes clipboard text as a grid of values anchored at the current cell. Rows are split
		/// on newline and columns on tab or carriage return. For example, "12\t34\r\n56\t78\r\n"
		/// yields rows ["12\t34\r","56\t78\r",""] and columns ["12","34",""]. The trailing empty
		/// entries are dropped, leaving a 2x2 block.
		/// </summary>
		private void HDTGridControl_ClipboardPaste( object sender, Syncfusion.Windows.Forms.Grid.GridCutPasteEventArgs e)
		{
            System.Windows.Forms.DataObject dataObj = (System.Windows.Forms.DataObject)System.Windows.Forms.Clipboard.GetDataObject();
			string[] rows = null;
			int numRows = 0;
			int numCols = 0;

			int startRow = CurrentCell.RowIndex;
			int startCol = CurrentCell.ColIndex;

			if ( dataObj.GetDataPresent( System.Windows.Forms.DataFormats.Text ) )
			{
				string rawData = (string)dataObj.GetData( System.Windows.Forms.DataFormats.Text );
				rows = rawData.Split('\n');

				numRows = rows.GetLength(0);
				if ( numRows > 0 && rows[numRows-1].Length == 0 )
				{
					numRows--;
				}
				
				BeginUpdate();
				// Rows and columns that fall past RowCount or ColCount are ignored instead of
				// wrapping.
				for ( int i=0; i<numRows && startRow+i <= RowCount; i++ )
				{
					string row = rows[i];
					string[] cols = row.Split('\t','\r');

					numCols = cols.GetLength(0);
					if ( numCols > 0 && cols[numCols-1].Length == 0 )
					{
						numCols--;
					}

					for ( int j=0; j<numCols && startCol + j <= ColCount; j++ )
					{
						GridStyleInfo cell = Model[startRow+i, startCol+j];
						// Read-only cells and non-view cells are skipped but still take up their
						// position. An empty field between tabs likewise leaves its cell
						// unchanged.
						if ( !cell.ReadOnly && (cell.CellModel is HDTViewCell) )
						{
							string currData = cols[j];

							currData = currData.ToUpper(); // only paste hex to uppercase

							// strip invalid hex characters from string (supports external clipboard)
							char[] cdChars = currData.ToCharArray();
							currData = "";
							for ( int k=0; k<cdChars.Length; k++ )
							{
								if ( HDTMaskEdit.ValidInput( cdChars[k], 0, "H" ) )
								{
									currData += cdChars[k];
								}
							}

							if ( currData.Length > 0 )
							{
								HDTViewCellRenderer.Paste( cell, currData, DisplayType );
							}
						}					
					}
				}
				// The event is marked handled only when the clipboard had text. Other clipboard
				// contents leave it unhandled.
				e.Handled = true;

				EndUpdate();
				Refresh();
			}
		}

        /// <summary>
        /// Asks the current text-box object to read its value from the target again.
        /// </summary>
        private void miRefreshRegister_Click(object sender, EventArgs e)
        {
            if ( this[CurrentCell.RowIndex,CurrentCell.ColIndex].Tag is HDTGridTextBoxObject )
            {
                (this[CurrentCell.RowIndex, CurrentCell.ColIndex].Tag as HDTGridTextBoxObject).ReadTarget();
            }
        }
 	}
}
