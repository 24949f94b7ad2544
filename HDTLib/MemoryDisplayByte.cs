/*
 * Exposes one byte at a fixed offset of a MemoryAccess object as a DisplayByte. Value, StrValue,
 * DataState and XORValue are read from that object and writes go to it, so the inherited hex text
 * is not used. With no backing object it reads as 0xFF or "FF" in the REFRESHED state and ignores
 * writes.
 */
using System;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for MemoryDisplayByte.
	/// </summary>
	public class MemoryDisplayByte : DisplayByte
	{
		private MemoryAccess	m_memObj;
		//the offset to the byte within m_memObj
		private uint				m_offset;

		public MemoryDisplayByte(MemoryAccess memObj, uint offset) : base("") 
		{ 
			m_memObj = memObj;
			m_offset = offset;
		}

		public override VALUE_STATUS DataState
		{
			get
			{
				if(m_memObj == null)
				{
					return VALUE_STATUS.REFRESHED;
				}
				else
				{
					return m_memObj.GetDataState(m_offset);
				}
			}
		}

		public override ulong Value
		{
			get
			{
				if(m_memObj == null)
				{
					return (ulong)0xFF;
				}
				else
				{
					return (ulong)m_memObj.GetMemByte(m_offset);
				}
			}
			set
			{
				if(m_memObj != null)
				{
					// The byte cast keeps only the low 8 bits, so 0x1FF stores 0xFF.
					m_memObj.SetMemByte(m_offset, (byte)value);
					if(OnDataChanged != null)
					{
						OnDataChanged.Invoke();
					}
				}
			}
		}

		public override String StrValue
		{
			get
			{
				if(m_memObj == null)
				{
					return "FF";
				}
				else
				{
					return String.Format("{0:X2}", m_memObj.GetMemByte(m_offset));
				}
			}
			set
			{
				if(m_memObj != null)
				{
					// The text is parsed as hex; text above "FF" or non-hex text throws before
					// memory is written or listeners are called.
					m_memObj.SetMemByte(m_offset, Convert.ToByte(value, 16));
					if(OnDataChanged != null)
					{
						OnDataChanged.Invoke();
					}
				}
			}
		}

		public override String XORValue
		{
			get
			{
				String xorValue = null;
				if (m_memObj != null)
				{
					byte bXoreValue = m_memObj.GetXORByte(m_offset);
					// A zero mask byte returns null rather than "00", which matches the inherited
					// meaning of null as no difference.
					if (bXoreValue > 0)
					{
						xorValue = String.Format("{0:X2}", bXoreValue);
					}
				}

				return xorValue;
			}
		}
	}
}
