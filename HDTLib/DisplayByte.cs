/*
 * Holds one byte as hex text together with a VALUE_STATUS, and calls the OnDataChanged callback
 * after any setter changes them. The Value and StrValue setters always mark the byte DIRTY, while
 * SetValueState and the DataState setter store whatever state the caller passes. The target read
 * and write methods do nothing and return false. The two memory-backed subclasses replace the
 * value and state accessors so that they read a backing object instead of these fields.
 */
using System;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for DisplayByte.
	/// </summary>
	public class DisplayByte : ITargetValue, ISherlock
	{
		public delegate void DataChangedDelegate();
		/// <summary>
		/// Multicast: the grid objects subscribe with += and every setter invokes it after the
		/// fields are updated, so listeners read the new value.
		/// </summary>
		public DataChangedDelegate OnDataChanged;

		private VALUE_STATUS	m_dataState;
		private String			m_hexData;

		public DisplayByte() 
		{ 
			m_hexData = "";
			m_dataState = VALUE_STATUS.INITIAL;
		}

		public DisplayByte(String val) 
		{
			m_hexData = val;
			m_dataState = VALUE_STATUS.INITIAL;
		}

		public virtual VALUE_STATUS DataState
		{
			get
			{
				return m_dataState;
			}
			set
			{
				m_dataState = value;
				if(OnDataChanged != null)
				{
					OnDataChanged.Invoke();
				}
			}
		}

		public virtual ulong Value
		{
			get
			{
				// The text is hex, as StrValue and SetValueState store it; no text reads as 0.
				return String.IsNullOrEmpty(m_hexData) ? 0 : Convert.ToUInt64(m_hexData, 16);
			}
			set
			{
				m_dataState = VALUE_STATUS.DIRTY;
				// X2 pads to at least two digits: 5 becomes "05", but values above 0xFF give
				// longer text, e.g. 0x1FF becomes "1FF".
				m_hexData = value.ToString("X2");
				if(OnDataChanged != null)
				{
					OnDataChanged.Invoke();
				}
			}
		}

		/// <summary>
		/// Unlike the StrValue setter, the state comes from the caller, so a value can be stored as
		/// REFRESHED or WRITTEN rather than DIRTY.
		/// </summary>
		public void SetValueState(String hexData, VALUE_STATUS state)
		{
			m_hexData = hexData;
			m_dataState = state;
			if(OnDataChanged != null)
			{
				OnDataChanged.Invoke();
			}
		}

		public virtual String StrValue
		{
			get
			{
				return m_hexData;
			}
			set
			{
				m_dataState = VALUE_STATUS.DIRTY;
				m_hexData = value;
				if(OnDataChanged != null)
				{
					OnDataChanged.Invoke();
				}
			}
		}

		public REG_WARNING_CODE WarningCode
		{
			get
			{
				return REG_WARNING_CODE.ACCESS_OK;
			}
		}

		public int ValueSizeInBits
		{
			get
			{
				return 8;
			}
		}

		public ACCESS_RIGHT AccessRight
		{
			get
			{
				return ACCESS_RIGHT.READWRITE;
			}
		}

		public String Name
		{
			get
			{
				return "";
			}
		}

		public bool WriteTarget()
		{
			return false;
		}

		public bool ReadTarget()
		{
			return false;
		}

		public bool WriteReadTarget()
		{
			return false;
		}

		/// <summary>
		/// A null value means no difference; HDTGridMultiByteObject.XORData counts null as "00".
		/// </summary>
		public virtual String XORValue
		{
			get
			{
				return null;
			}
		}

	}
}
