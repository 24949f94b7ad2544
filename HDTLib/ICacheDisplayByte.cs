/*
 * Exposes one byte at a fixed offset of a DisasmDataObj as a DisplayByte, reading and writing
 * through that object instead of the inherited hex text. With no backing object it reads as 0xFF
 * or "FF" in the REFRESHED state and ignores writes. XORValue is inherited, so it always reports
 * no difference.
 */
using System;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for ICacheDisplayByte.
	/// </summary>
	public class ICacheDisplayByte : DisplayByte
	{
		private DisasmDataObj m_memObj;
		//the offset to the byte within m_memObj
		private uint m_offset;

		public ICacheDisplayByte(DisasmDataObj memObj, uint offset) : base("") 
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
					// The state is asked for a one-byte range starting at m_offset.
					return m_memObj.GetDataState(m_offset, 1);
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
					// The text is parsed as hex; text above "FF" or non-hex text throws from
					// Convert.ToByte before memory is written or listeners are called.
					m_memObj.SetMemByte(m_offset, Convert.ToByte(value, 16));
					if(OnDataChanged != null)
					{
						OnDataChanged.Invoke();
					}
				}
			}
		}
	}
}
