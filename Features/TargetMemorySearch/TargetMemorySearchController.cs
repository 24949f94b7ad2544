using System;
using System.Collections;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
using LANLETRA.HDT.Functions.Memory;

namespace LANLETRA.HDT.Features.TargetMemorySearch
{
	public enum SEARCHBY
	{
		OPCODE = 0,
		STRING = 1
	}

	public class TargetMemorySearchController : IHDTController
	{
		private ArrayList m_addrList;
		private uint m_bytesSearched;
		private bool m_useSPB;
		//The index of the array where the current byte-search to match started.
		private int m_indexOfSearchData;
		//The array of bytes to search.
		private byte[] m_searchData;
		//The new work increment used for the SPB in this class because the byte findings are
		//more sporadic than other classes that use SPB.
		private uint m_spbWorkIncrement = 4096;
		//The connection settings for HDTLib.
		private MemoryInputs m_memInputs;
		//When we read memory we may receive an error message.
		private String m_errorMsg = "";

		public TargetMemorySearchController()
		{
			m_addrList = new ArrayList();
			m_bytesSearched = 0;
			m_useSPB = false;
			m_indexOfSearchData = 0;
		}

		/// <summary>
		/// Returns the number of bytes searched for the last set ran.
		/// </summary>
		public uint BytesSearched
		{
			get{return m_bytesSearched;}
		}

		public ArrayList AddressList
		{
			get { return m_addrList; }
		}

		/// <summary>
		/// Tells this object to use SPB or not.
		/// Pass in true to use SPB (defaults at false).
		/// </summary>
		public bool UseSmartProgressBar
		{
			set{m_useSPB = value;}
		}

		/// <summary>
		/// Finds the location of the passed in string (converted to bytes) in memory.
		/// Start/End bytes are passed in via the MemoryInputs param.
		/// The results are stored in the AddressList property that is also a list for
		/// the last successful search.
		/// </summary>
		/// <param name="inputs">The Starting and Ending Addresses to Search</param>
		/// <param name="searchData">The text string to search for.</param>
		/// <returns>An error message if unsuccessful otherwise emtpy string.</returns>
		public String SearchMemory(MemoryInputs inputs, String searchData)
		{
			if(searchData == String.Empty)
			{
				return "No string data to search";
			}

			//Since this just does a byte for byte read out of the memory
			//converting the string to a byte array will do.
			char[] c = searchData.ToCharArray();
			byte[] b = new byte[c.Length];

			for(int i = 0; i < c.Length; i++)
			{
				// The cast keeps only the low byte of each UTF-16 char, so characters above U+00FF
				// do not round-trip to their original value.
				b[i] = (byte)c[i];
			}
			return SearchMemory(inputs, b);
		}
		
		/// <summary>
		/// Finds the location of the passed byte pattern in memory.
		/// Start/End bytes are passed in via the MemoryInputs param.
		/// The results are stored in the AddressList property that is also a list for
		/// the last successful search.
		/// </summary>
		/// <param name="inputs">The Starting and Ending Addresses to Search</param>
		/// <param name="searchData">The byte pattern to search for.</param>
		/// <returns>An error message if unsuccessful otherwise emtpy string.</returns>
		public String SearchMemory(MemoryInputs inputs, byte[] searchData)
		{
			m_addrList.Clear();
			
			//If the byte array comes in empty fail safe check
			if(searchData == null || searchData.Length <= 0)
			{
				return "No Data to search";
			}

			m_searchData = searchData;
			m_indexOfSearchData = 0;

			m_bytesSearched = 0;
			m_errorMsg = "";
			m_memInputs = inputs;

			//Search the memory in chunks.
			if(!m_useSPB)
			{
				// Without the progress bar the loop drives ReadMemChunk itself with the default
				// work increment from ProgressEventArgs.
				ProgressEventArgs e = new ProgressEventArgs((int)inputs.NumBytes);
				e.OverallCompletedWork = 0;

				while (e.OverallCompletedWork < e.TotalWork)
				{
					ReadMemChunk(e);
					// Adds the full increment even when the last chunk was shorter; the loop then
					// ends because completed work reaches or passes TotalWork.
					e.OverallCompletedWork += e.WorkIncrement;				
				}
			}
			else
			{
				// With the progress bar, chunks are 4096 bytes; for example 10000 bytes are read
				// as 4096, 4096 and 1808.
				SmartProgressController spc = new SmartProgressController(
					(int)inputs.NumBytes, (int)m_spbWorkIncrement,
					new WorkDelegate(ReadMemChunk), null);	
					
				spc.ProgressTitle = @"Searching Memory....";
				spc.StartProgress();
			}
			// Empty unless a read failed; addresses found before the failure remain in
			// AddressList.
			return m_errorMsg;
		}

		/// <summary>
		/// Match state lives in m_indexOfSearchData between calls, so a pattern split across two
		/// chunks is still found; it is reset only per search, not per chunk.
		/// </summary>
		private bool Search(MemoryAccess memObj)
		{
			byte[] data = memObj.GetMemBytes();

			for(int i = 0; i < data.Length; i++)
			{
				//Ok if we the current byte does not equal the byte in the data
				//we need to search for, either we just lost the full match, or
				//we haven't found the starting point yet.
				if(data[i] != m_searchData[m_indexOfSearchData])
				{
					//If the index is not zero we have already found the beginning byte
					//to match in the target data, in other words this is the second full
					//set to find that has failed - do not add to list, because we already
					//know this full match has failed.
					// we do need to fall back the index though.
					while(m_indexOfSearchData != 0 && data[i] != m_searchData[m_indexOfSearchData])
					{
						// After a mismatch the index falls back to the longest earlier part of
						// the broken match that is also a start of the pattern, then the same
						// byte is retried.
						m_indexOfSearchData = FallbackIndex(m_indexOfSearchData);
					}
				}
			
				//If we do match we need to set the index if not already done and check
				//to see if we have walked the entire data set to look for (ie the index
				//of the data to search is the same as the array of bytes to search).	
				if(data[i] == m_searchData[m_indexOfSearchData])
				{
					//Once this block is successfully reached we know we have a positive
					//match on the string.
					if(m_indexOfSearchData == m_searchData.Length - 1)
					{
						// i - m_indexOfSearchData is the start of the match within this chunk; for
						// a match begun in an earlier chunk it is negative. Example: pattern
						// length 4, match ending at i = 1 gives -2.
						m_addrList.Add(memObj.GetAddressString(
							i - m_indexOfSearchData, false));					
						
						//The index of the found item no longer has to match now that it has
						//been reached, we need to search for the next time also.
						m_indexOfSearchData = 0;

					}
						//We didn't reach the end point, keep iterating and setting the index.
					else
					{											
						++m_indexOfSearchData;
					}					
				}
			}
			
			return true;
		}

		/// <summary>
		/// Length of the longest proper suffix of the first matched pattern bytes that is also
		/// a prefix of the pattern.
		/// </summary>
		private int FallbackIndex(int matched)
		{
			for(int len = matched - 1; len > 0; len--)
			{
				bool ok = true;
				for(int j = 0; j < len && ok; j++)
				{
					ok = m_searchData[j] == m_searchData[matched - len + j];
				}
				if(ok)
				{
					return len;
				}
			}
			return 0;
		}

		#region IHDTController Members

		public ControllerData ControllerData
		{
			get
			{
				// A new, empty data object is returned on every get; this controller keeps no
				// state here.
				TargetMemorySearchControllerData tmscd = 
					new TargetMemorySearchControllerData();

				return tmscd;
			}
			set
			{
				//Don't do anything here because TargetMemorySearch state
				//takes care of that.
			}
		}

		#endregion

		private void ReadMemChunk(ProgressEventArgs e)
		{
			//********************  Search the target memory   **************************//
			

			//The default case will be the full read up to the end address so we don't go
			//past the address for the search (pretty much just the last chunk but needed
			//when we change segments)).
			int workIncrement = e.WorkIncrement;
			// Clamps the last chunk so the read never goes past the end address.
			if (workIncrement > e.RemainingWork) 
			{
				workIncrement = e.RemainingWork;
			}

			MemoryAccess memObj = new MemoryAccess(m_memInputs);
			MEM_WARNING_CODE res = 
				memObj.ReadTarget((uint)workIncrement);
			
			//False if read memory failed,  return the error message, stop searching
			if(res != MEM_WARNING_CODE.ACCESS_OK)
			{
				m_errorMsg = memObj.ErrorMessage;
				// Cancelling stops further chunks, so m_bytesSearched counts only chunks read
				// successfully.
				e.WorkIsCancelled = true;
				return;
			}
			
			//OK let's start searching but only the amount actually read
			Search(memObj);

			// Increment the bytes searched and the segment address for the
			// next read (needed for segment +1 - using segment,offset).
			m_bytesSearched += (uint)workIncrement;
			//workIncrement is int and cast to ulong to avoid compiler error.
			m_memInputs.SegmentOffset += (ulong)workIncrement;
		}
	}
}
