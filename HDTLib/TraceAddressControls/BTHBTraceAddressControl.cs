/*
 * Binds the trace address grid to one core's base, limit, pointer and control registers, and turns
 * the chosen start and stop addresses into trace entries. SetCore must run first so SetRegisters
 * can look the registers up. CreateTraceEntries then rereads them from the target and passes their
 * values, with the grid's addresses and types, to BTHBUtilities. UpdateAddressFields writes the
 * span of a returned entry list back into the grid.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.BTHB;

namespace LANLETRA.HDT.HDTLib.TraceAddressControls
{
	/// <summary>
	/// Summary description for BTHBTraceAddressControl.
	/// </summary>
	public class BTHBTraceAddressControl : TraceAddressControl
	{
		private LANLETRA.HDT.Functions.Registers.Register m_controlReg;

		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Set by CreateTraceEntries when a register read reports DBRDY_LOW, or by BTHBUtilities
		/// through its ref argument; read back through ErrorMsg.
		/// </summary>
		private string m_errorMsg = null;


		public BTHBTraceAddressControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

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
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		public string ErrorMsg
		{
			get
			{
				return m_errorMsg;
			}
		}


		protected override void SetRegisters()
		{
			m_regBase = m_core.RegisterArray.RegByID( "300C0011007" );
			m_regLimit = m_core.RegisterArray.RegByID( "300C0011009" );
			m_regPointer = m_core.RegisterArray.RegByID( "300C0011008" );
			m_controlReg = m_core.RegisterArray.RegByID( "300C0011010" );

			// Refreshes the grid so any address row tied to a register shows this core's values.
			UpdateRegisterValues();
		}

		public ulong BaseAddress
		{
			get
			{
				if( m_regBase != null )
				{
					m_regBase.ReadTarget();
					return m_regBase.Value;
				}
				else
				{
					// MaxValue signals that the base register was not found on this core.
					return ulong.MaxValue;
				}
			}
		}

		bool ReadRegister( LANLETRA.HDT.Functions.Registers.Register register, ref string errorMsg )
		{
			bool success = false;

			if( register.ReadTarget() )
			{
				success = true;
			}
			else
			{
				// DBRDY_LOW gets its own message and every other read failure shares a generic
				// one; errorMsg is left untouched on success.
				if( register.WarningCode == LANLETRA.HDT.Functions.REG_WARNING_CODE.DBRDY_LOW )
				{
					errorMsg = "The target is not in HDT mode!";
				}
				else
				{
					errorMsg = "Unable to read registers!";
				}
			}

			return success;
		}

		public bool SetupTraceAddresses( ref string errorMsg )
		{
			bool success = false;

			// The && chain stops at the first failed read, so errorMsg names only that failure and
			// later registers are not read.
			if( ReadRegister( m_regBase, ref errorMsg ) &&
				ReadRegister( m_regLimit, ref errorMsg ) &&
				ReadRegister( m_regPointer, ref errorMsg ) &&
				ReadRegister( m_controlReg, ref errorMsg ) )
			{
				success = true;
			}

			return success;
		}

		public Core Core
		{
			get
			{
				return m_core;
			}
		}

		/// <summary>
		/// Unlike BaseAddress, these return the last value read without touching the target.
		/// </summary>
		public ulong BaseAddress2
		{
			get
			{
				return m_regBase.Value;
			}
		}

		public ulong PointerAddress
		{
			get
			{
				return m_regPointer.Value;
			}
		}

		public ulong LimitAddress
		{
			get
			{
				return m_regLimit.Value;
			}
		}


		public ArrayList CreateTraceEntries( ref ArrayList regLoadEntryIndexes )
		{
			// A read failure aborts only when the warning is DBRDY_LOW; any other failure falls
			// through and continues with whatever Value then holds.
			if( m_regBase.ReadTarget() == false && m_regBase.WarningCode == LANLETRA.HDT.Functions.REG_WARNING_CODE.DBRDY_LOW )
			{
				m_errorMsg = "The target is not in HDT mode!";
				return new ArrayList();
			}

			if( m_regLimit.ReadTarget() == false && m_regLimit.WarningCode == LANLETRA.HDT.Functions.REG_WARNING_CODE.DBRDY_LOW )
			{
				m_errorMsg = "The target is not in HDT mode!";
				return new ArrayList();
			}

			if( m_regPointer.ReadTarget() == false && m_regPointer.WarningCode == LANLETRA.HDT.Functions.REG_WARNING_CODE.DBRDY_LOW )
			{
				m_errorMsg = "The target is not in HDT mode!";
				return new ArrayList();
			}

			LANLETRA.HDT.Functions.Registers.Register controlReg = m_core.RegisterArray.RegByID( "300C0011010" );
			if( controlReg.ReadTarget() == false && controlReg.WarningCode == LANLETRA.HDT.Functions.REG_WARNING_CODE.DBRDY_LOW )
			{
				m_errorMsg = "The target is not in HDT mode!";
				return new ArrayList();
			}

			BTHBUtilities btHBUtilities = new BTHBUtilities();
			return btHBUtilities.CreateTraceEntries( m_core, StartAddress, StopAddress,
				StartAddressType, StopAddressType, m_regBase.Value, m_regPointer.Value, m_regLimit.Value, true, ref regLoadEntryIndexes, ref m_errorMsg );
		}

		/// <summary>
		/// Overload for callers that do not need the index list; it is created here and then
		/// discarded.
		/// </summary>
		public ArrayList CreateTraceEntries()
		{
			ArrayList regLoadEntries = new ArrayList();
			return CreateTraceEntries( ref regLoadEntries );
		}


		public void UpdateAddressFields( ArrayList entryList )
		{
			if( entryList == null || entryList.Count < 1 )
			{
				return;
			}

			// The address rows are rewritten only when the stop type is not one of the two
			// number-of-entries choices.
			if( StopAddressType != TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS &&
				StopAddressType != TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS )
			{
				// Start is the first entry's offset plus base. Stop is the last entry's offset
				// plus its NumLines times NUM_BYTES_PER_ENTRY, plus base: with base B, a last
				// offset of 0x200 and 3 lines, stop = B + 0x200 + 3 × NUM_BYTES_PER_ENTRY.
				// BaseAddress rereads the target on each use here.
				StartAddress = ( entryList[0] as BTHBTraceEntry ).OffsetFromBase + BaseAddress;
				StopAddress = ( entryList[entryList.Count - 1] as BTHBTraceEntry ).OffsetFromBase +
					( ulong )( ( ( entryList[entryList.Count - 1] as BTHBTraceEntry ).NumLines ) * BTHBTraceEntry.NUM_BYTES_PER_ENTRY )
					+ BaseAddress;
			}
		}
	}
}
