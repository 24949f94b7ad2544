using System;
using System.Collections;

using LANLETRA.HDT.Functions.Memory;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// Holds information on a VMCBRegister.
	/// </summary>
	public class VMCBRegister : ITargetValueWithSubFields
	{
		private ulong m_offset;
		private string m_name;
		private int m_bitSize;
		private ulong m_data;
		private ArrayList m_subFields;
		private VALUE_STATUS m_state;
		private string m_regID;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="regID">The register ID.</param>
		/// <param name="name">The register name.</param>
		/// <param name="offset">The memory location offset from the VMCB base address.</param>
		/// <param name="bitSize">The number of bits.</param>
		public VMCBRegister(string regID, string name, ulong offset, int bitSize)
		{
			m_regID = regID;
			m_name = name;
			m_offset = offset;
			m_bitSize = bitSize;
			// All ones marks a value not yet read from the target, alongside the INITIAL state.
			m_data = 0xFFFFFFFFFFFFFFFF;
			m_subFields = new ArrayList();
			m_state = VALUE_STATUS.INITIAL;
		}

		#region Register: ITargetValueWithSubFields
		/// <summary>
		/// The memory address offset from the base address.
		/// </summary>
		public ulong Address { get {return m_offset;} }
		/// <summary>
		/// The register ID.
		/// </summary>
		public string ID { get {return m_regID;} }
		/// <summary>
		/// Updates the data and state of this register.
		/// </summary>
		/// <param name="memObj">The memory object to read.</param>
		internal void UpdateRegister(MemoryAccess memObj)
		{
			// The offset is used as an index into the read window, so it must lie below the
			// 4096-byte window minus the field size.
			byte[] bytes = memObj.GetMemBytes((int)m_offset, m_bitSize/8);
			m_data = HDTUtilities.ConvertByteArrayToUlong(bytes);
			// State comes from the field's first byte only.
			UpdateState(memObj.GetDataState((uint)m_offset));
		}
		/// <summary>
		/// Updates the state of this register.
		/// </summary>
		/// <param name="newState">The new state.</param>
		internal void UpdateState(VALUE_STATUS newState)
		{
			m_state = newState;
		}

		/// <summary>
		/// Contains a list of subfields.
		/// </summary>
		public ArrayList DisplayableFields
		{
			get 
			{ 
				return m_subFields;
			}
		}

		/// <summary>
		/// Placeholder.  Not used.
		/// </summary>
		/// <returns>False.</returns>
		public bool ReadTarget() { return false; }
		/// <summary>
		/// Placeholder.  Not used.
		/// </summary>
		/// <returns>False</returns>
		public bool WriteTarget() { return false; }
		/// <summary>
		/// Placeholder.  Not used.
		/// </summary>
		/// <returns>False</returns>
		public bool WriteReadTarget() { return false; }
		/// <summary>
		/// The number of bits in this register.
		/// </summary>
		public int ValueSizeInBits { get { return m_bitSize; } }
		/// <summary>
		/// Retrieves the value of the bits within the range specified.
		/// </summary>
		/// <param name="startBit">Starting bit position.</param>
		/// <param name="endBit">Ending bit position.</param>
		/// <returns>The value of the specified bits.</returns>
		public ulong GetBitsValue(int startBit, int endBit)
		{
			return HDTUtilities.GetBitsValue(m_data, startBit, endBit);
		}
		/// <summary>
		/// Sets the value of the bits within the range specified.
		/// </summary>
		/// <param name="startBit">Starting bit position.</param>
		/// <param name="endBit">Ending bit position.</param>
		/// <param name="bitsValue">The value to write.</param>
		/// <returns>The new value of the target.</returns>
		public ulong SetBitsValue(int startBit, int endBit, ulong bitsValue)
		{
			// The change is local and does not set the dirty state.
			HDTUtilities.SetBitsValue(ref m_data, startBit, endBit, bitsValue);
			return m_data;
		}
		/// <summary>
		/// The value as a string.  When setting, this will set the dirty bit.
		/// </summary>
		public string StrValue
		{
			get 
			{ 
				return m_data.ToString("X");
			}
			set 
			{ 
				// More than 16 hex digits would overflow a ulong, so such text and empty text are
				// ignored without logging.
				if (value.Length > 0 && value.Length <= 16)
				{
					try
					{
						// Only a successful parse marks the register dirty; on failure the old
						// value and state remain.
						m_data = Convert.ToUInt64(value, 16);
						m_state = VALUE_STATUS.DIRTY;
					}
					catch (Exception)
					{
						Logger.log.Error("Unable to convert hex string " + value + " to hex");
					}
				}
			}
		}
		/// <summary>
		/// The value as an unsigned long.
		/// </summary>
		public ulong Value
		{
			get 
			{ 
				return m_data; 
			}
			set 
			{ 
				// Unlike StrValue, setting Value does not mark the register dirty, so WriteTarget
				// will not send it.
				m_data = value; 
			}
		}
		/// <summary>
		/// Read/write right.
		/// </summary>
		public ACCESS_RIGHT AccessRight { get { return ACCESS_RIGHT.READWRITE; } }
		/// <summary>
		/// The data state.
		/// </summary>
		public VALUE_STATUS DataState { get { return m_state; } }
		/// <summary>
		/// The register name.
		/// </summary>
		public string Name { get { return m_name; } }
		/// <summary>
		/// The warning code.
		/// </summary>
		public REG_WARNING_CODE WarningCode { get { return REG_WARNING_CODE.ACCESS_OK; } }
		#endregion		
	}
}
