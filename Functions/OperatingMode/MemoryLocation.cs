/*
 * Holds one target memory value, such as a page-table entry, with its address and bit-field
 * breakdown, and moves it to and from the target over JTagLib. It is filled either from a
 * PageTable or by copying another MemoryLocation. In both cases it builds its own RegisterField
 * list bound to itself, so GetBitsValue and SetBitsValue act on its cached m_data. Edits through
 * Value, StrValue or fields stay local until WriteTarget sends m_data back, and ReadTarget
 * replaces the cached value with the target's bytes.
 */
using System;
using System.Collections;
using log4net;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;


namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class MemoryLocation : ITargetValueWithSubFields, ITargetValue
	{
		private UInt64				m_baseAddress;
		private UInt64				m_offset;
		private string				m_name;
		private UInt64				m_address;
		private UInt32				m_bytes;
		private UInt64				m_data;
		private UInt64				m_coreMask;
		private ArrayList			m_subFields;
		private VALUE_STATUS		m_state;

		/// <summary>
		/// Takes the entry already read into the page table, so the object starts REFRESHED without
		/// another target access; each TableEntryField becomes a RegisterField on this object.
		/// </summary>
		public MemoryLocation ( UInt64 coreMask, PageTable pageTable )
		{
			m_coreMask = coreMask;
			m_name = pageTable.Name;
			m_baseAddress = pageTable.BaseAddress;
			m_offset = pageTable.Offset;
			m_address = pageTable.EntryAddress;
			m_data = pageTable.TableEntry;
			m_bytes = pageTable.TableEntrySize;
			m_subFields = new ArrayList ( );
			foreach ( TableEntryField entryField in pageTable.EntryFields )
			{
				m_subFields.Add ( new RegisterField ( this, entryField.Name, entryField.Description, entryField.StartBit, entryField.EndBit ) );
			}
			m_state = VALUE_STATUS.REFRESHED;
		}

		internal MemoryLocation ( UInt64 coreMask, MemoryLocation entryData )
		{
			m_coreMask = coreMask;
			m_name = entryData.Name;
			m_baseAddress = entryData.BaseAddress;
			m_offset = entryData.Offset;
			m_address = entryData.Address;
			m_data = entryData.Value;
			// The byte count is rebuilt from the bit size; for example, a 64-bit source gives 8
			// bytes.
			m_bytes = (UInt32) entryData.ValueSizeInBits / 8;
			// The copy gets its own sub-fields, so field edits change this object's m_data.
			m_subFields = new ArrayList ( );
			foreach ( RegisterField field in entryData.DisplayableFields )
			{
				m_subFields.Add ( new RegisterField ( this, field.Name, field.Description, field.StartBit, field.EndBit ) );
			}
			m_state = entryData.DataState;
		}

		public UInt64 BaseAddress
		{
			get { return m_baseAddress; }
			set { m_baseAddress = value; }
		}
		public UInt64 Offset
		{
			get { return m_offset; }
			set { m_offset = value; }
		}
		public UInt64 Address
		{
			get { return m_address; }
			set { m_address = value; }
		}

		public ArrayList DisplayableFields
		{
			get { return m_subFields; }
		}

		/// <summary>
		/// Reads the given config register and writes 0x240 into it only when it holds another
		/// value; returns false if the read or the needed write fails.
		/// </summary>
		public static bool PrepareForMemoryAccess ( Core core )
		{
			Register hdtcfg = core.RegisterArray.RegByID( "2000000001C" );
			bool success = true;
			success = hdtcfg.ReadTarget ( );
			if ( success && (UInt64) 0x240 != hdtcfg.Value )
			{
				hdtcfg.Value = 0x240;
				success = hdtcfg.WriteTarget ( );
			}
			return success;
		}

		public bool ReadTarget ( )
		{
			try
			{
				byte[] block = new byte[m_bytes];
				// m_bytes sets both the buffer size and the transfer size, and the whole block is
				// packed into one UInt64.
				JTagLib.Current.HDT_ReadBlock ( m_coreMask, 4, m_address, m_bytes, block );
				m_data = HDTUtilities.ConvertByteArrayToUlong ( block );
				m_state = VALUE_STATUS.REFRESHED;
				return true;
			}
			catch ( Exception )
			{
				Console.WriteLine ( "Fail to access JTagLib." );
			}

			// Returns false when the read failed; the previous value is kept.
			return false;
		}

		public bool WriteTarget ( )
		{
			try
			{
				byte[] block = HDTUtilities.ConvertUlongToByteArray ( m_data );
				JTagLib.Current.HDT_WriteBlock ( m_coreMask, 4, m_address, m_bytes, block );
				m_state = VALUE_STATUS.WRITTEN;
				return true;
			}
			catch ( Exception )
			{
				Console.WriteLine ( "Fail to access JTagLib." );
			}
			// Returns false when the write failed; DataState becomes WRITTEN only on
			// success.
			return false;
		}

		public bool WriteReadTarget ( )
		{
			return false;
		}
		public Int32 ValueSizeInBits
		{
			get { return (Int32) m_bytes * 8; }
		}

		public UInt64 GetBitsValue ( int startBit, int endBit )
		{
			return HDTUtilities.GetBitsValue ( m_data, startBit, endBit );
		}
		/// <summary>
		/// Changes only the cached value and returns it; the target is untouched until WriteTarget.
		/// </summary>
		public UInt64 SetBitsValue ( int startBit, int endBit, UInt64 bitsValue )
		{
			HDTUtilities.SetBitsValue ( ref m_data, startBit, endBit, bitsValue );
			return m_data;
		}
		public string StrValue
		{
			// Upper-case hex without padding; for example, 0x1f gives "1F".
			get { return m_data.ToString ( "X" ); }
			set
			{
				// Accepts 1 to 16 characters, the most hex digits a UInt64 holds. Other lengths
				// are ignored, and a bad parse is only logged, so the old value stays. For
				// example, "1F" sets 0x1F.
				if ( 0 < value.Length && 17 > value.Length )
				{
					try { m_data = Convert.ToUInt64 ( value, 16 ); }
					catch ( Exception ) { Logger.log.Error( "Unable to convert hex string " + value + " to hex" ); }
				}
			}
		}
		public UInt64 Value
		{
			get { return m_data; }
			set { m_data = value; }
		}
		public ACCESS_RIGHT AccessRight
		{
			get { return ACCESS_RIGHT.READWRITE; }
		}

		public VALUE_STATUS DataState
		{
			get { return m_state; }
		}
		public string Name
		{
			get { return m_name; }
		}
		public REG_WARNING_CODE WarningCode
		{
			get { return REG_WARNING_CODE.ACCESS_OK; }
		}
	}
}
