/*
 * Provides the grid in which a user picks trace start and stop addresses. Rows 2 and 4 each hold a
 * 16-digit hex address in column 1 and a source choice in column 2. Choosing a register-based
 * source fills the address from the target's base, pointer or limit register, and moving into the
 * address column resets such a choice to User Defined. Subclasses supply the registers in
 * SetRegisters, which SetCore calls after picking the core, and callers read the results through
 * the address and type properties.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.HDTLib.TraceAddressControls
{
	/// <summary>
	/// Summary description for TraceAddressControl.
	/// </summary>
	public abstract class TraceAddressControl : UserControl, IHDTCopyPaste
	{
		protected HDTGridControl gridControl1;
		protected LANLETRA.HDT.Functions.PCB.Core m_core;
		protected LANLETRA.HDT.Functions.Registers.Register m_regBase;
		protected LANLETRA.HDT.Functions.Registers.Register m_regLimit;
		protected LANLETRA.HDT.Functions.Registers.Register m_regPointer;
		private System.ComponentModel.Container components = null;

		public TraceAddressControl()
		{
			InitializeComponent();

			// Both address cells take exactly 16 hex digits, enough for a full 64-bit address, and
			// start at zero.
			HDTGridControl.SetCellProperties(gridControl1[2,1], null);
			gridControl1[2,1].MaskEdit.Mask = "HHHHHHHHHHHHHHHH";
			gridControl1[2,1].Text = "0000000000000000";

			HDTGridControl.SetCellProperties(gridControl1[4,1], null);
			gridControl1[4,1].MaskEdit.Mask = "HHHHHHHHHHHHHHHH";
			gridControl1[4,1].Text = "0000000000000000";

			gridControl1.ColWidths.ResizeToFit(GridRangeInfo.Col(1), GridResizeToFitOptions.None);

			gridControl1[2,2].ChoiceList = new System.Collections.Specialized.StringCollection();
			gridControl1[2,2].ChoiceList.Add(USER_DEFINED);
			gridControl1[2,2].ChoiceList.Add(TRACE_BUFFER_BASE);
			gridControl1[2,2].ChoiceList.Add(TRACE_BUFFER_OFFSET);
			gridControl1[2,2].ChoiceList.Add(TRACE_BUFFER_LIMIT);
			gridControl1[2,2].DropDownStyle = GridDropDownStyle.Exclusive;
			gridControl1[2,2].Text = USER_DEFINED;

			gridControl1[4,2].ChoiceList = new System.Collections.Specialized.StringCollection();
			gridControl1[4,2].ChoiceList.Add(USER_DEFINED);
			gridControl1[4,2].ChoiceList.Add(TRACE_BUFFER_BASE);
			gridControl1[4,2].ChoiceList.Add(TRACE_BUFFER_OFFSET);
			gridControl1[4,2].ChoiceList.Add(TRACE_BUFFER_LIMIT);
			// Only the stop row offers the two number-of-entries choices; the start row has just
			// the first four.
			gridControl1[4,2].ChoiceList.Add(TRACE_BUFFER_PLUS);
			gridControl1[4,2].ChoiceList.Add(TRACE_BUFFER_MINUS);
			gridControl1[4,2].DropDownStyle = GridDropDownStyle.Exclusive;
			gridControl1[4,2].Text = USER_DEFINED;
		}

		#region IHDTCopyPaste Members

		public void Copy()
		{
			gridControl1.CutPaste.Copy();
		}

		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager( typeof( TraceAddressControl ) );
			this.gridControl1 = new HDTGridControl();
			( (System.ComponentModel.ISupportInitialize)( this.gridControl1 ) ).BeginInit();
			this.SuspendLayout();
			// 
			// gridControl1
			// 
			this.gridControl1.ColCount = 2;
			this.gridControl1.ColWidths = ( (Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)( resources.GetObject( "gridControl1.ColWidths" ) ) );
			this.gridControl1.Data = ( (Syncfusion.Windows.Forms.Grid.GridData)( resources.GetObject( "gridControl1.Data" ) ) );
			this.gridControl1.Location = new System.Drawing.Point( 0, 0 );
			this.gridControl1.Name = "gridControl1";
			this.gridControl1.Properties.ColHeaders = false;
			this.gridControl1.Properties.RowHeaders = false;
			this.gridControl1.RowCount = 4;
			this.gridControl1.Size = new System.Drawing.Size( 285, 88 );
			this.gridControl1.TabIndex = 1;
			this.gridControl1.Text = "gridControl1";
			this.gridControl1.CurrentCellChanged += new System.EventHandler( this.gridControl1_CurrentCellChanged );
			// 
			// TraceAddressControl
			// 
			this.Controls.Add( this.gridControl1 );
			this.Name = "TraceAddressControl";
			this.Size = new System.Drawing.Size( 264, 72 );
			( (System.ComponentModel.ISupportInitialize)( this.gridControl1 ) ).EndInit();
			this.ResumeLayout( false );

		}
		#endregion

		/// <summary>
		/// Called by SetCore once m_core is set; an override must assign m_regBase, m_regLimit and
		/// m_regPointer, or the grid handler does nothing.
		/// </summary>
		protected abstract void SetRegisters();

		/// <summary>
		/// These strings are both the displayed choices and the keys that the type properties and
		/// the handler compare against, so changing one text changes what the grid matches.
		/// </summary>
		static protected string USER_DEFINED = "User Defined";
		static protected string TRACE_BUFFER_BASE = "Trace Buffer Base";
		static protected string TRACE_BUFFER_OFFSET = "Trace Buffer Offset";
		static protected string TRACE_BUFFER_LIMIT = "Trace Buffer Limit";
		static protected string TRACE_BUFFER_PLUS = "Number of Entries (+)";
		static protected string TRACE_BUFFER_MINUS = "Number of Entries (-)";

		public void SetCore( int node, int core )
		{
			// Make sure that core is of datatype pcb.Core.  For some reason, RegisterControl treats core as an T object.
			m_core = Platform.Current[node, core];

			SetRegisters();
		}

		protected void UpdateRegisterValues()
		{
			// Makes sure that all values in the grid are accurate.  Synchronize.
			gridControl1.CurrentCell.MoveTo( 2, 2 );
			this.gridControl1_CurrentCellChanged( this, null );	// The function here doesn't actually use the params.

			gridControl1.CurrentCell.MoveTo( 4, 2 );
			this.gridControl1_CurrentCellChanged( this, null );	// The function here doesn't actually use the params.

		}

		protected virtual void gridControl1_CurrentCellChanged( object sender, EventArgs e )
		{
			// Returns early until a subclass has set all three registers, for example on cell
			// changes before SetCore.
			if( m_regBase == null || m_regLimit == null || m_regPointer == null )
			{
				return;
			}

			// When one of the comboboxes is set to a new entry, we should find the address accordingly and change the address row.
			GridCurrentCell curCell = gridControl1.CurrentCell;

			if( curCell.ColIndex == 2 )
			{
				if( curCell.RowIndex == 2 || curCell.RowIndex == 4 )
				{
					// Only selections 1, 2 and 3 change the address; any other selection leaves
					// the typed address as it is.
					int comboBoxSelection = FormUtilities.GetComboBoxIndex( gridControl1 );

					if( comboBoxSelection == 1 )	// Base register value
					{
						m_regBase.ReadTarget();
						gridControl1[curCell.RowIndex, 1].Text = HDTMaskEdit.MaskData( m_regBase.StrValue, gridControl1[curCell.RowIndex, 1].MaskEdit.Mask );
					}
					else if( comboBoxSelection == 2 )	// Base + Pointer register value
					{
						m_regBase.ReadTarget();
						m_regPointer.ReadTarget();
						// The offset adds the pointer to the base and formats the sum as 16 hex
						// digits, so base 0x1000 and pointer 0x20 give 0000000000001020 before
						// masking.
						gridControl1[curCell.RowIndex, 1].Text = HDTMaskEdit.MaskData( ( m_regBase.Value + m_regPointer.Value ).ToString( "X16" ), gridControl1[curCell.RowIndex, 1].MaskEdit.Mask );
					}
					else if( comboBoxSelection == 3 )	// Limit register value
					{
						m_regLimit.ReadTarget();
						gridControl1[curCell.RowIndex, 1].Text = HDTMaskEdit.MaskData( m_regLimit.StrValue, gridControl1[curCell.RowIndex, 1].MaskEdit.Mask );
					}
					// If User defined, do not change any values.
				}
			}
			else	// We changed the address directly, we should set the comboBoxes to User Defined.
			{
				// This runs when the address cell of row 2 or 4 becomes current, before any edit.
				// Base, offset and limit choices become User Defined, while User Defined and the
				// number-of-entries choices stay as they are.
				if( curCell.RowIndex == 2 || curCell.RowIndex == 4 )
				{
					if( gridControl1[curCell.RowIndex, 2].Text == TRACE_BUFFER_BASE )
					{
						gridControl1[curCell.RowIndex, 2].Text = USER_DEFINED;
					}
					else if( gridControl1[curCell.RowIndex, 2].Text == TRACE_BUFFER_OFFSET )
					{
						gridControl1[curCell.RowIndex, 2].Text = USER_DEFINED;
					}
					else if( gridControl1[curCell.RowIndex, 2].Text == TRACE_BUFFER_LIMIT )
					{
						gridControl1[curCell.RowIndex, 2].Text = USER_DEFINED;
					}
				}
			}
		}

		public ulong StartAddress
		{
			get
			{
				ulong start = 0;

				try
				{
					// Any parse failure, such as empty text, a non-hex digit or more than 64 bits,
					// is swallowed and yields 0.
					start = Convert.ToUInt64( gridControl1[2,1].Text, 16 );	// Hex
				}
				catch
				{
				}

				return start;
			}
			set
			{
				// X16 pads to 16 uppercase hex digits to match the cell mask, so 0x1A becomes
				// 000000000000001A.
				gridControl1[2,1].Text = value.ToString( "X16" );
			}
		}

		public ulong StopAddress
		{
			get
			{
				ulong stop = 0;

				try
				{
					stop = Convert.ToUInt64( gridControl1[4,1].Text, 16 );	// Hex
				}
				catch
				{
				}

				return stop;
			}
			set
			{
				gridControl1[4,1].Text = value.ToString( "X16" );
			}
		}

		public TRACE_ADDRESS_TYPE StopAddressType
		{
			get
			{
				// The cell text is compared with the choice strings; INVALID is returned only for
				// text matching none of them.
				if( gridControl1[4,2].Text == USER_DEFINED )
				{
					return TRACE_ADDRESS_TYPE.USER_DEFINED;
				}
				else if( gridControl1[4,2].Text == TRACE_BUFFER_BASE )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_BASE;
				}
				else if( gridControl1[4,2].Text == TRACE_BUFFER_OFFSET )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_OFFSET;
				}
				else if( gridControl1[4,2].Text == TRACE_BUFFER_LIMIT )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_LIMIT;
				}
				else if( gridControl1[4,2].Text == TRACE_BUFFER_PLUS )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS;
				}
				else if( gridControl1[4,2].Text == TRACE_BUFFER_MINUS )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS;
				}

				// Shouldn't reach this code
				return TRACE_ADDRESS_TYPE.INVALID;
			}
			set
			{
				// Only USER_DEFINED is applied; any other value is ignored and the cell keeps its
				// current choice.
				if( value == TRACE_ADDRESS_TYPE.USER_DEFINED )
				{
					gridControl1[4,2].Text = USER_DEFINED;
				}
			}
		}

		public TRACE_ADDRESS_TYPE StartAddressType
		{
			get
			{
				if( gridControl1[2,2].Text == USER_DEFINED )
				{
					return TRACE_ADDRESS_TYPE.USER_DEFINED;
				}
				else if( gridControl1[2,2].Text == TRACE_BUFFER_BASE )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_BASE;
				}
				else if( gridControl1[2,2].Text == TRACE_BUFFER_OFFSET )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_OFFSET;
				}
				else if( gridControl1[2,2].Text == TRACE_BUFFER_LIMIT )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_LIMIT;
				}
				else if( gridControl1[2,2].Text == TRACE_BUFFER_PLUS )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS;
				}
				else if( gridControl1[2,2].Text == TRACE_BUFFER_MINUS )
				{
					return TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS;
				}

				// Shouldn't reach this code
				return TRACE_ADDRESS_TYPE.INVALID;
			}
			set
			{
				if( value == TRACE_ADDRESS_TYPE.USER_DEFINED )
				{
					gridControl1[2,2].Text = USER_DEFINED;
				}
			}
		}

		#region IHDTCopyPaste Members

		/// <summary>
		/// Copy and paste go to the grid's own HDT handlers, whereas Copy above uses the grid's
		/// CutPaste model.
		/// </summary>
		public void HDTCopy()
		{
			gridControl1.HDTCopy();
		}

		public void HDTPaste()
		{
			gridControl1.HDTPaste();
		}

		#endregion
	}
}
