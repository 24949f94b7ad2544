/*
 * Models one bit range of a register and converts between whole-register and field values. Each
 * field keeps its start and end bits and a mask derived from them; live reads and writes of Value
 * go to the owning container's GetBitsValue and SetBitsValue, while GetFieldHexValue and
 * GetRegisterHexValue do the same extraction and insertion on hex strings without touching the
 * container. Fields never touch the target themselves, so the container holds the value, data
 * state and warning code.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.Functions.Registers
{
	//*******************************************************************************
	/// <summary>
	/// A subfield of a <see cref="Register"/>.
	/// </summary>
	//*******************************************************************************

	[Serializable()]
	public class RegisterField : ISubField, ITargetValue
	{
		/// <summary>
		/// Every Value, DataState and WarningCode access goes through this container, so it must be
		/// set before any of them is used.
		/// </summary>
		private ITargetValueWithSubFields m_register;

		private ulong m_dataMask;
		private int m_valueSize;
		private int m_StartBit;
		private int m_EndBit;
		private ACCESS_RIGHT m_accessRight;
		private string m_fieldName;
		private string m_description;
		private BUILD_PRIVILEGE m_buildPrivilege;
		private ArrayList m_fieldValues;

		public RegisterField(FieldRec rec, Register reg)
		{
			// we are keeping track of the register to which this field belongs  
			m_register = reg;
			m_fieldName = rec.Name;
			m_description = rec.Description;
			m_StartBit = rec.StartBit;
			m_EndBit = rec.EndBit;

			// The mask is the AND of ones shifted left by StartBit and ones shifted right by 63
			// minus EndBit; for bits 4 to 7 that is 0x...FFF0 and 0xFF, giving 0xF0.
			m_dataMask = 0xFFFFFFFFFFFFFFFF;
			m_dataMask <<= rec.StartBit;
			ulong tmp = m_dataMask;
			m_dataMask = 0xFFFFFFFFFFFFFFFF;
			m_dataMask >>= 64 - rec.EndBit - 1;
			m_dataMask &= tmp;
			m_valueSize = 0;
			m_buildPrivilege = (BUILD_PRIVILEGE)rec.BuildPrivilege;
			// When EndBit is below StartBit the size stays zero, which also gives the hex patterns
			// a zero minimum width.
			if (rec.EndBit >= rec.StartBit)
			{
				m_valueSize = rec.EndBit - rec.StartBit + 1;
			}

			m_accessRight = (ACCESS_RIGHT)rec.AccessRight;
			// A field of a read-only register is always read-only, whatever the field record says.
			if (reg.AccessRight == ACCESS_RIGHT.READONLY)
			{
				// downgrade to readonly
				if (m_accessRight != ACCESS_RIGHT.READONLY)
				{
					m_accessRight = ACCESS_RIGHT.READONLY;
				}
			}
			// Import all defined field values
			m_fieldValues = new System.Collections.ArrayList();
			foreach(FieldValuesRec par in rec.FieldValues)
			{
				m_fieldValues.Add(par);
			}
		}

		/// <summary>
		/// Builds a field with no database record: it is public, read-write and has no defined
		/// field values, and the container may be any ITargetValueWithSubFields rather than a
		/// Register.
		/// </summary>
		public RegisterField(ITargetValueWithSubFields subFieldContainer, string name, string description, int startBit, int endBit)
		{
			m_register = subFieldContainer;
			m_fieldName = name;
			m_description = description;
			m_StartBit = startBit;
			m_EndBit = endBit;

			m_dataMask = 0xFFFFFFFFFFFFFFFF;
			m_dataMask <<= startBit;
			ulong tmp = m_dataMask;
			m_dataMask = 0xFFFFFFFFFFFFFFFF;
			m_dataMask >>= 64 - endBit - 1;
			m_dataMask &= tmp;
			m_valueSize = 0;
			m_buildPrivilege = BUILD_PRIVILEGE.PUBLIC;
			if (endBit >= startBit)
			{
				m_valueSize = endBit - startBit + 1;
			}

			m_accessRight = ACCESS_RIGHT.READWRITE;

			// Import all defined field values
			m_fieldValues = new System.Collections.ArrayList();
		}

		public ulong Value 
		{
			get
			{
			
				return m_register.GetBitsValue (m_StartBit, m_EndBit);
			}
			set 
			{
				m_register.SetBitsValue (m_StartBit, m_EndBit, value);
			}
		}
		public string StrValue 
		{
			get
			{
				// Digit count rounds the bit width up to whole hex digits, so a 5-bit field prints
				// at least two digits.
				string pattern = "{0:X" + ((ValueSizeInBits + 3) / 4) + "}";
				return string.Format(pattern, Value);
			}
			set
			{
				// Input longer than 16 hex digits keeps only its last 16, the low-order part that
				// fits in a ulong.
				if (value.Length > 16)
				{
					Value = Convert.ToUInt64(value.Substring(value.Length-16), 16);
				}
				else
				{
					Value = Convert.ToUInt64(value, 16);
				}
			}
		}
		/// <summary>
		/// An empty string is read as zero, and a string that fails to parse is logged and also
		/// treated as zero; for register "1234" and bits 4 to 7 the result is 0x30 shifted down,
		/// "3".
		/// </summary>
		public string GetFieldHexValue(string regHexValue)
		{
			ulong regValue = 0;
			try
			{ 
				if (regHexValue.Length == 0)
				{
					regHexValue = "0";
				}
				regValue = Convert.ToUInt64(regHexValue, 16);
			}
			catch(Exception)
			{
				Logger.log.Error("Error converting HEX:" + regHexValue + " to ulong");
			}
			ulong fieldValue = regValue & m_dataMask;
			fieldValue >>= m_StartBit;
			string pattern = "{0:X" + ((ValueSizeInBits + 3) / 4) + "}";
			return string.Format(pattern, fieldValue);
		}
		/// <summary>
		/// Unlike GetFieldHexValue this has no catch, so bad hex throws; for register "1234", field
		/// "A" and bits 4 to 7, 0xA0 replaces 0x30 to give "12A4", with field bits beyond the width
		/// dropped by the mask.
		/// </summary>
		public string GetRegisterHexValue(string regHexValue, string fieldHexValue)
		{
			ulong regValue = 0;
			ulong fieldValue = 0;
			if (regHexValue != null  &&  ! regHexValue.Equals(""))
			{
				regValue = Convert.ToUInt64(regHexValue, 16);
			}
			if (fieldHexValue != null  &&  ! fieldHexValue.Equals(""))
			{
				fieldValue = Convert.ToUInt64(fieldHexValue, 16);
			}
			fieldValue <<= m_StartBit;
			fieldValue &= m_dataMask;
			regValue &= ~m_dataMask;
			regValue |= fieldValue;
			string pattern = "{0:X" + ((ValueSizeInBits + 3) / 4) + "}";
			return string.Format(pattern, regValue);
		}
		public ITargetValueWithSubFields Register 
		{ 
			get
			{
				return m_register;
			}
		}
		public bool ReadTarget() 
		{ 
			// Not valid for fields
			return false;
		}
		public bool WriteTarget() 
		{ 
			// Not valid for fields
			return false;
		}
		public bool WriteReadTarget() 
		{ 
			// Not valid for fields 
			return false;
		}
		public int ValueSizeInBits 
		{ 
			get
			{
				return m_valueSize;
			}
		}
		public ACCESS_RIGHT AccessRight 
		{ 
			get
			{
				return m_accessRight;
			}
		}
		public VALUE_STATUS DataState 
		{ 
			get
			{
				return m_register.DataState;
			}
		}
		public REG_WARNING_CODE WarningCode 
		{ 
			get
			{
				return m_register.WarningCode;
			}
		}
		public string Name 
		{ 
			get 
			{
				return m_fieldName;
			}
		}
		public string Description 
		{ 
			get 
			{
				return m_description;
			}
		}
		public int StartBit 
		{ 
			get
			{
				return m_StartBit;
			}
		}
		public int EndBit 
		{ 
			get
			{
				return m_EndBit;
			}
		}
		public ulong DataMask 
		{ 
			get
			{
				return m_dataMask;
			}
		}
		public BUILD_PRIVILEGE BuildPrivilege
		{
			get 
			{
				return m_buildPrivilege;
			}
		}
		public ArrayList FieldValues
		{
			get
			{
				return m_fieldValues;
			}
		}
	} 
}
