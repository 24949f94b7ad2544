#region Resharper settings
// ReSharper disable InconsistentNaming
#endregion
using System;
using System.Runtime.Serialization;
using System.Collections;

namespace LANLETRA.HDT.Functions.Memory
{
	#region MemoryData Object
	/// <summary>
	/// Description of MemoryData.
	/// </summary>
	[Serializable()]
	public class MemoryData : ISerializable
	{
		#region Private Members

		/// <summary>
		/// Data buffer
		/// </summary>
		private ArrayList m_data;

		/// <summary>
		/// List to track dirty data
		/// </summary>
		private ArrayList m_dirtyData;

		/// <summary>
		/// data list to keep track of recently updated data
		/// </summary>
		private ArrayList m_writtenData;

		/// <summary>
		/// dirty data start address
		/// </summary>
		private int m_dirtyRangeStart = -1;

		/// <summary>
		/// dirty data end address
		/// </summary>
		private int m_dirtyRangeEnd = -1;

		/// <summary>
		/// written data start address
		/// </summary>
		private int m_writtenRangeStart = -1;

		/// <summary>
		/// written data end address
		/// </summary>
		private int m_writtenRangeEnd = -1;

		#endregion

		#region Constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public MemoryData()
		{
			m_data = new ArrayList();
			m_dirtyData = new ArrayList();
			m_writtenData = new ArrayList();
		}

		#endregion

		#region Initialization Support

		/// <summary>
		/// Add data to the memory data buffer
		/// </summary>
		/// <param name="data"></param>
		internal void Add(byte[] data)
		{
			m_data.AddRange(data);
		}

		/// <summary>
		/// Prepend data into the memory data buffer
		/// This is used to prepend to an existing buffer. 
		/// This function clears the data buffer of dirty and recently written addresses
		/// as they will no longer be a proper pointer into the data buffer.
		/// </summary>
		/// <param name="data"></param>
		internal void Prepend(byte[] data)
		{
			// clear the dirty data array and data written array since the we will
			// be adjusting the indices.
			m_dirtyData.Clear();
			// Both lists are emptied before the shift loops below, so those loops never run; only
			// the contiguous ranges are shifted.
			m_writtenData.Clear();

			int dataLen = data.Length;

			// adjust dirty data offsets
			for (int i = 0; i < m_dirtyData.Count; i++)
			{
				m_dirtyData[i] = ((uint)m_dirtyData[i]) + (uint)dataLen;
			}

			// adjust written data indices
			for (int i = 0; i < m_writtenData.Count; i++)
			{
				m_writtenData[i] = ((uint)m_writtenData[i]) + (uint)dataLen;
			}

			// adjust indices for dirty and recently written data range
			if (m_dirtyRangeStart >= 0 && m_dirtyRangeEnd >= m_dirtyRangeStart)
			{
				m_dirtyRangeStart += dataLen;
				m_dirtyRangeEnd += dataLen;
			}
			if (m_writtenRangeStart >= 0 && m_writtenRangeEnd >= m_writtenRangeStart)
			{
				m_writtenRangeStart += dataLen;
				m_writtenRangeEnd += dataLen;
			}

			m_data.InsertRange(0, data);
		}

		/// <summary>
		/// Add Dirty data beyond the current buffer
		/// </summary>
		/// <param name="data"></param>
		internal void AddDirty(byte[] data)
		{
			if (data.Length > 0)
			{
				// Range start and end are buffer indices, end exclusive; e.g. 10 existing bytes
				// plus 4 new gives range 10 to 14.
				m_dirtyRangeStart = m_data.Count;
				m_data.AddRange(data);
				m_dirtyRangeEnd = m_data.Count;
			}
		}

		/// <summary>
		/// Removes data from either the top or bottom of the data
		/// </summary>
		/// <param name="offset">how much data to remove</param>
		/// <param name="fromTop">where to remove the data from</param>
		internal void Remove(int offset, bool fromTop)
		{
			// clear the dirty data array and data written array since the we will
			// be adjusting the indices.
			m_dirtyData.Clear();
			m_writtenData.Clear();

			// check the data region for dirty and recently written data
			// if we are chopping off the top, adjust region indices and possible remove the region
			// if no data is left
			if (fromTop)
			{
				// A range only survives a top cut when it starts at or after the cut; one starting
				// earlier is dropped entirely.
				if (m_dirtyRangeStart >= offset && m_dirtyRangeEnd >= m_dirtyRangeStart)
				{
					m_dirtyRangeStart -= offset;
					m_dirtyRangeEnd -= offset;
				}
				else
				{
					m_dirtyRangeStart = -1;
					m_dirtyRangeEnd = -1;
				}
				if (m_writtenRangeStart >= offset && m_writtenRangeEnd >= m_writtenRangeStart)
				{
					m_writtenRangeStart -= offset;
					m_writtenRangeEnd -= offset;
				}
				else
				{
					m_writtenRangeStart = -1;
					m_writtenRangeEnd = -1;
				}
				// Indices are adjusted before removal, e.g. cutting 8 bytes turns range 10..14
				// into 2..6.
				m_data.RemoveRange(0, offset);
			}
			else
			{
				// otherwise just reset the range indices and that will be the end of
				// what we are interested in knowing.
				if (m_dirtyRangeStart > offset)
				{
					m_dirtyRangeStart = -1;
					m_dirtyRangeEnd = -1;
				}
				else if (m_dirtyRangeStart >= 0 && m_dirtyRangeEnd > offset)
				{
					m_dirtyRangeEnd = offset;
				}
				if (m_writtenRangeStart > offset)
				{
					m_writtenRangeStart = -1;
					m_writtenRangeEnd = -1;
				}
				else if (m_writtenRangeStart >= 0 && m_writtenRangeEnd > offset)
				{
					m_writtenRangeEnd = offset;
				}
				m_data.RemoveRange(offset, m_data.Count - offset);
			}
		}

		#endregion

		#region Dirty Data Support

		/// <summary>
		/// Count of the number of Dirty data in the buffer
		/// </summary>
		public int DirtyCount
		{
			get
			{
				int count = 0;
				if (m_dirtyRangeStart >= 0)
				{
					// A range and the per-byte list are used alternatively; while a range exists,
					// the list is ignored.
					count = m_dirtyRangeEnd - m_dirtyRangeStart;
				}
				else
				{
					count = m_dirtyData.Count;
				}
				return count;
			}
		}

		/// <summary>
		/// The address for the first piece of Dirty Data in the buffer
		/// </summary>
		public uint GetDirtyOffset
		{
			get
			{
				uint returnOffset = 0;
				if (m_dirtyRangeStart >= 0)
				{
					returnOffset = (uint)m_dirtyRangeStart;
				}
				else if (m_dirtyData.Count > 0)
				{
					returnOffset = (uint)m_dirtyData[0];
				}
				return returnOffset;
			}
		}

		/// <summary>
		/// Return up to the requested number of bytes of contiguous dirty bytes.
		/// If no range of dirty bytes is available, start from the first dirty byte
		/// in the list and return all contiguous dirty bytes.
		/// </summary>
		/// <param name="numOfBytes"></param>
		/// <returns></returns>
		public byte[] GetDirtyData(int numOfBytes)
		{
			int totalAgg = 0;
			int startOffset = 0;
			int i;

			// if a range is defined, and the number of bytes requested is greater than
			// what the range has left, return up to the total range bytes.
			if (m_dirtyRangeStart >= 0)
			{
				if (numOfBytes > (m_dirtyRangeEnd - m_dirtyRangeStart))
				{
					totalAgg = m_dirtyRangeEnd - m_dirtyRangeStart;
				}
				else
				{
					totalAgg = numOfBytes;
				}
				startOffset = m_dirtyRangeStart;
			}
			else if (m_dirtyData.Count > 0)
			{
				// Without a range, the longest run of consecutive dirty indices from the first one
				// is returned, capped at numOfBytes.
				totalAgg = 1;

				// load the first dirty index into the start offset
				// this is the address to be returned to the using function
				startOffset = (int)(uint)(m_dirtyData[0]);


				// loop through the dirty data indices, aggregating the contiguous dirty
				// data - stopping either at the requested data number of bytes or if
				// the index sequence becomes non-contiguous.
				for (i = 1; (i < m_dirtyData.Count) && (totalAgg < numOfBytes); totalAgg++, i++)
				{
					// if the previous + 1 != next offset - break out... we've got our section
					if (((uint)m_dirtyData[i - 1]) + 1 != (uint)m_dirtyData[i])
					{
						break;
					}
				}
			}

			// we have a range count, go ahead and return the buffer
			byte[] dirty = new byte[0];
			if (totalAgg > 0)
			{
				// Dirty indices are uint boxed values; the int casts assume they fit in the buffer
				// size.
				dirty = (byte[])m_data.GetRange(startOffset, totalAgg).ToArray(typeof(byte));
			}
			return dirty;
		}

		/// <summary>
		/// Mark up to the given number of dirty bytes as written.
		/// </summary>
		public void SetWrittenData(int numOfBytes)
		{
			if (m_dirtyRangeStart >= 0)
			{
				// if this is the first time marking written bytes
				// then set the range start
				if (m_writtenRangeStart < 0)
				{
					m_writtenRangeStart = m_dirtyRangeStart;
				}

				if (numOfBytes > (m_dirtyRangeEnd - m_dirtyRangeStart))
				{
					numOfBytes = m_dirtyRangeEnd - m_dirtyRangeStart;
				}
				// Written bytes are consumed from the front of the range; e.g. range 10..14
				// writing 3 leaves dirty 13..14 and written start..13.
				m_dirtyRangeStart += numOfBytes;
				m_writtenRangeEnd = m_dirtyRangeStart;

				if (m_dirtyRangeStart >= m_dirtyRangeEnd)
				{
					// A fully written range is reset to -1 so DirtyCount falls back to the
					// per-byte list.
					m_dirtyRangeStart = -1;
					m_dirtyRangeEnd = -1;
				}
			}
			else if (m_dirtyData.Count > 0)
			{
				ArrayList tmp;

				if (numOfBytes > m_dirtyData.Count)
				{
					numOfBytes = m_dirtyData.Count;
				}
				// Here numOfBytes must not exceed the dirty list length or GetRange throws.
				tmp = m_dirtyData.GetRange(0, numOfBytes);

				m_writtenData.AddRange(tmp);

				m_dirtyData.RemoveRange(0, numOfBytes);
			}
		}

		/// <summary>
		/// Take any written data and put it back into the dirty
		/// memory buffer
		/// </summary>
		public void ResetWrittenToDirty()
		{
			// add back the dirty range data 
			if (m_writtenRangeStart >= 0)
			{
				m_dirtyRangeStart = m_writtenRangeStart;
				// The dirty range end is kept unless the range was fully written.
				if (m_dirtyRangeEnd < 0)
				{
					m_dirtyRangeEnd = m_writtenRangeEnd;
				}
			}
			m_writtenRangeStart = -1;
			m_writtenRangeEnd = -1;

			// add back the dirty data list
			m_dirtyData.AddRange(m_writtenData);
			m_writtenData.Clear();
		}

		#endregion

		#region Data Access

		/// <summary>
		/// Number of bytes in the data buffer
		/// </summary>
		public uint Count
		{
			get
			{
				return (uint)m_data.Count;
			}
		}

		/// <summary>
		/// Get a byte from the buffer at the given offset
		/// </summary>
		/// <param name="offset"></param>
		/// <returns></returns>
		public byte GetByte(uint offset)
		{
			// Offsets past the buffer read as 0xFF.
			byte returnByte = 0xff;
			if (offset < m_data.Count)
			{
				returnByte = (byte)m_data[(int)offset];
			}
			return returnByte;
		}

		/// <summary>
		/// Get an array of bytes from the current buffer
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public byte[] GetBytes(int offset, int count)
		{
			byte[] data = new byte[0];  // empty data buffer
			if (offset < m_data.Count)
			{
				// don't get more than what is there
				if (offset + count > m_data.Count)
				{
					count = m_data.Count - offset;
				}
				// data returned new buffer from subset of the Data ArrayList
				data = (byte[])m_data.GetRange(offset, count).ToArray(typeof(byte));
			}
			return data;
		}

		/// <summary>
		/// Set a byte at given offset
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="memByte"></param>
		public void SetByte(uint offset, byte memByte)
		{
			// make sure offset is valid
			if (offset < m_data.Count)
			{
				// replace byte at the given offset
				m_data[(int)offset] = memByte;

				// remove previous written data
				if (m_writtenData.Contains(offset))
				{
					// Offsets are boxed uint; Contains and Remove match by value, so the uint type
					// must be kept.
					m_writtenData.Remove(offset);
				}
				if (!m_dirtyData.Contains(offset))
				{
					// add to dirty address list
					m_dirtyData.Add(offset);
					// Kept sorted so GetDirtyData can find contiguous runs by comparing
					// neighbours.
					m_dirtyData.Sort();
				}
			}
		}
		#endregion

		#region Property Accessors

		/// <summary>
		/// Set the state of the entire data buffer.
		/// This can be a blind "set it dirty" here. 
		/// </summary>
		public VALUE_STATUS SetState
		{
			set
			{
				if (value == VALUE_STATUS.DIRTY)
				{
					m_writtenData.Clear();
					m_dirtyData.Clear();
					m_writtenRangeStart = -1;
					m_writtenRangeEnd = -1;

					if (m_data.Count > 0)
					{
						m_dirtyRangeStart = 0;
						m_dirtyRangeEnd = m_data.Count;
					}
					else
					{
						m_dirtyRangeStart = -1;
						m_dirtyRangeEnd = -1;
					}
				}
			}
		}

		public VALUE_STATUS GetDataState(uint offset)
		{
			VALUE_STATUS returnStatus = VALUE_STATUS.REFRESHED;
                 // With no range, start and end are -1 and the uint offset is never below -1 as
                 // compared, so only the list decides.
                 if( m_dirtyData.Contains(offset) ||
                     (m_dirtyRangeStart <= offset && offset < m_dirtyRangeEnd )
                   )
			{
				returnStatus = VALUE_STATUS.DIRTY;
			}
                 else if( m_writtenData.Contains(offset) ||
                          (m_writtenRangeStart <= offset && offset < m_writtenRangeEnd)
                        )
			{
				returnStatus = VALUE_STATUS.WRITTEN;
			}
			
			return returnStatus;
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public MemoryData(SerializationInfo info, StreamingContext context)
		{
			byte[] data = (byte[])info.GetValue("MemoryData_data", typeof(byte[]));
			m_data = new ArrayList(data);

				// all data read during deserialization is marked dirty
			m_dirtyData = new ArrayList();
			m_writtenData = new ArrayList();
			// After restoring, the whole buffer is marked dirty as one range.
			m_dirtyRangeStart = 0;
			m_dirtyRangeEnd = m_data.Count;
			m_writtenRangeStart = -1;
			m_writtenRangeEnd = -1;
		}

		/// <summary>
		/// Serialize MemoryData
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			byte[] data = (byte[])m_data.ToArray(typeof(byte));
			info.AddValue("MemoryData_data", data);
		}
		#endregion
	}
	#endregion
}
