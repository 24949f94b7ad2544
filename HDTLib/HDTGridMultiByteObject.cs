/*
 * Presents several DisplayByte objects as one hex field in a grid cell, with list element 0 as the
 * least significant byte. Each byte's OnDataChanged is wired to OnTargetChanged, which refreshes
 * the view and reports a data change. Data joins the bytes into one string, and its setter splits
 * text back from the right. ChangeData either re-splits partial edits or rewrites only the byte
 * under the cursor. DataState and XORData combine the per-byte states and difference masks.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions;
namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Summary description for HDTGridMultiByteObject.
	/// </summary>
	public class HDTGridMultiByteObject : HDTGridTextBoxObject
	{
		/// <summary>
		/// One "HH" per byte, joined by the separator (three bytes with ":" give "HH:HH:HH"), or
		/// "A" for the single-byte character view that ChangeData branches on.
		/// </summary>
		private String					m_viewMask;
		private ArrayList     			m_displayBytes;

		//initialize the object with an array of MemoryDisplayBytes and a separator to be
		//used between the members of the array when displayed on the screen
		public HDTGridMultiByteObject(ArrayList displayBytes) : base((ITargetValue)displayBytes[0])
		{
			Initialize(displayBytes, "");
		}

		public HDTGridMultiByteObject(ArrayList displayBytes, String separator) : base((ITargetValue)displayBytes[0])
		{
			Initialize(displayBytes, separator);
		}

		private void Initialize(ArrayList displayBytes, String separator) 
		{
			m_displayBytes = displayBytes;
			
			m_viewMask = "";
			// foreach casts every element to DisplayByte, so the list must hold only DisplayByte
			// objects or an InvalidCastException is thrown.
			foreach(DisplayByte mDisplayByte in m_displayBytes)
			{
				mDisplayByte.OnDataChanged += new DisplayByte.DataChangedDelegate(OnTargetChanged);
				if(m_viewMask.Length > 0)
				{
					m_viewMask += separator;
				}
				m_viewMask += "HH";
			}

		}
		public HDTGridMultiByteObject(MemoryDisplayByte targetValue) : base((ITargetValue)targetValue)
		{
			targetValue.OnDataChanged += new DisplayByte.DataChangedDelegate(OnTargetChanged);

			m_displayBytes = new ArrayList();
			m_displayBytes.Add(targetValue);
			// The "A" mask makes ChangeData treat one typed character as the byte's character
			// code.
			m_viewMask = "A";
		}

		public void OnTargetChanged()
		{
			RefreshView();
			DataChanged();
		}

		public override void Reset()
		{
			foreach(DisplayByte mDisplayByte in m_displayBytes)
			{
				// Unhooking each byte before writing it stops every StrValue write from refreshing
				// the view; a single OnTargetChanged follows the loop.
				mDisplayByte.OnDataChanged -= new DisplayByte.DataChangedDelegate(OnTargetChanged);
				mDisplayByte.StrValue = "00";
				mDisplayByte.OnDataChanged += new DisplayByte.DataChangedDelegate(OnTargetChanged);
			}

			OnTargetChanged();
		}

		/// <summary>
		/// In the "A" view, one character sets the byte to its character code ("A" gives 0x41), and
		/// any other length is ignored. Longer text with the cursor away from the end changes
		/// nothing.
		/// </summary>
		internal override void ChangeData(String data, int position)
		{
			if(m_viewMask.Equals("A"))
			{
				//there is only one byte in this view
				if(data.Length == 1)
				{
					((DisplayByte)m_displayBytes[0]).Value = Convert.ToByte(data.ToCharArray()[0]);
					return;
				}
			}
			else
			{
				//if length is shorter than the number of bytes then the number has been altered so
				//retype into the end of the array
				if(data.Length < m_displayBytes.Count*2 || data.Length == position+1)
				{
					// Short text, or an edit at the last character, is re-split from the right,
					// and byte 0 is always written so at least one notification fires. With three
					// bytes and "ABC": byte 0 gets "BC", byte 1 gets "A", byte 2 gets "00".
					for(int i = 0; i < m_displayBytes.Count; i++)
					{
						if(data.Length > i*2)
						{
							int dataPos = data.Length-1-i*2;
							
							if(data.Length > i*2+1)
							{
								//don't waste processing time by setting DisplayBytes for no reason
								if(((DisplayByte)m_displayBytes[i]).StrValue != data.Substring(dataPos-1, 2) || i == 0)
								{
									((DisplayByte)m_displayBytes[i]).StrValue = data.Substring(dataPos-1, 2);
								}
							}
							else
							{
								//don't waste processing time by setting DisplayBytes for no reason
								if(((DisplayByte)m_displayBytes[i]).StrValue != data.Substring(dataPos, 1) || i == 0)
								{
									((DisplayByte)m_displayBytes[i]).StrValue = data.Substring(dataPos, 1);
								}
							}
						}
						else
						{
							((DisplayByte)m_displayBytes[i]).StrValue = "00";
						}
					}
					return;
				}
				else if(data.Length == m_displayBytes.Count*2)
				{
					//is a ChangeAtCursor operation
					if(position%2 > 0)
					{
						position--;
					}
					// Full-length text rewrites only the cursor's byte; with 4 bytes and position
					// 5, position becomes 4 and idx = 3-2 = 1, so byte 1 gets characters 4 and 5.
					int idx = m_displayBytes.Count-1-(position/2);
					((DisplayByte)m_displayBytes[idx]).StrValue = data.Substring(position, 2);
				}
			}
		}
		
		public override VALUE_STATUS DataState
		{
			get
			{
				// DIRTY on any byte wins at once; otherwise any WRITTEN gives WRITTEN. INITIAL
				// bytes and an empty list report REFRESHED.
				VALUE_STATUS state = VALUE_STATUS.REFRESHED;
				foreach(DisplayByte byteObj in m_displayBytes)
				{
					if(byteObj.DataState == VALUE_STATUS.DIRTY)
					{
						state = VALUE_STATUS.DIRTY;
						break;
					}
					else if(byteObj.DataState == VALUE_STATUS.WRITTEN)
					{
						state = VALUE_STATUS.WRITTEN;
					}
				}
				return state;
			}
			set
			{
				// The state is derived from the bytes, so setting it is refused and only logged.
				Logger.log.Error((object)"Cannot Set state on HDTGridMultiByteObject");
			}
		}

		public override String Data
		{
			get
			{
				String dataString = "";
				foreach(DisplayByte byteObj in m_displayBytes)
				{
					// Prepending puts element 0 last: bytes "34" then "12" give "1234".
					dataString = byteObj.StrValue + dataString;
				}
				
				return dataString;
			}
			set
			{
				// A leading zero aligns the pairs from the right: "ABC" becomes "0ABC", so byte 0
				// gets "BC", byte 1 gets "0A" and any later bytes get "00". Digits beyond Count
				// bytes on the left are dropped.
				if(value.Length%2 == 1)
				{
					value = "0"+value;
				}
				for(int i = 0; i < m_displayBytes.Count; i++)
				{
					//pad with 0s if there are not enough bytes
					if(value.Length >= ((i*2)+2) )
					{
						((DisplayByte)m_displayBytes[i]).StrValue = value.Substring(value.Length - ((i*2)+2), 2);
					}
					else
					{
						((DisplayByte)m_displayBytes[i]).StrValue = "00";
					}
				}

				RefreshView();
			}
		}

		public override String Mask
		{
			get
			{
				return m_viewMask;
			}
		}

		public override String XORData
		{
			get
			{
				String xorData = "";
				String thisXORValue;
				foreach(DisplayByte mByte in m_displayBytes)
				{
					thisXORValue = mByte.XORValue;
					// A null per-byte mask counts as no difference.
					if(thisXORValue == null ) 
					{
						thisXORValue = "00"; 
					}
					xorData = thisXORValue + xorData;
				}

				Boolean isValid = false;
				foreach (char c in xorData.ToCharArray())
				{
					if (c != '0')
					{
						isValid = true;
						break;
					}
				}
				// An all-zero mask, or one from an empty list, becomes null, so null means no byte
				// differs.
				if (!isValid)
				{
					xorData = null;
				}

				return xorData;
			}
		}
	}
}
