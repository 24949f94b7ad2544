/*
 * Reads a circular hardware trace buffer from target memory, or from supplied byte lists, and
 * splits it into 12-byte records. It stores them as BTHBEntry records in a file, after a 28-byte
 * header holding the version, base, limit and first-entry offset; UseExisting can reopen such a
 * file later. Each public ReadTraceEntries overload resets state and recreates the file through
 * Initialize, then feeds raw bytes through ReadByteData, either directly or chunk by chunk via
 * ReadDelegate. It then flushes pending groups and caches the first and last entry addresses.
 * m_startAddress, m_tempEntries and m_firstEntries carry state between these steps, and Save must
 * be called to write a changed first-entry offset back to the header.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.BTHB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib.SmartProgressBar;
 
namespace LANLETRA.HDT.HDTLib
{
	public class BTHBEntries
	{
		/// <summary>
		/// Header is version (8) + base (8) + limit (8) + first-entry offset (4) bytes, as written
		/// by Initialize and Save.
		/// </summary>
		private const int BTHBHeaderSize = 28;
		/// <summary>
		/// 65532 is a multiple of the 12-byte record size (5461 records), so a full chunk ends on a
		/// record boundary.
		/// </summary>
		private const int ReadChunkSize = 65532;	// 65532 = 2^16-4 bytes
		private const int EntryDataSize = 12;
		private enum BTHBVersions : ulong
		{
			HDT63 = 0xC0310000FB508801
		}
		private ulong		m_version;
		private FileStream	m_stream;
		private BinaryReader m_br;
		private BinaryWriter m_bw;
		/// <summary>
		/// Number of records from m_firstEntry to the end of the file, including DataHigh and TSC
		/// records.
		/// </summary>
		private int			m_totalEntries;
		/// <summary>
		/// Counts only records that neither need DataHigh nor are TSC; compared against
		/// m_maxEntries to stop reading.
		/// </summary>
		private ulong		m_bthbEntries;
		/// <summary>
		/// Byte offset of the first visible record; SetEntryCount moves it forward to hide older
		/// records.
		/// </summary>
		private int			m_firstEntry;
		private ulong		m_startAddress;
		private ulong		m_stopAddress;
		private ulong		m_baseAddress;
		private ulong		m_limitAddress;
		private string		m_filename;
		private ArrayList	m_regLoadEntries;
		private bool		m_useSPB;
		private ulong		m_physType;
		private ulong		m_maxEntries;
		private Core        m_core;
		/// <summary>
		/// Pending group: a head record, optionally its DataHigh record, written when the next
		/// non-TSC record arrives.
		/// </summary>
		private ArrayList	m_tempEntries;
		/// <summary>
		/// Leading same-tag records that need DataHigh, held before anything is written so
		/// WriteFirstDblEntries can pair them.
		/// </summary>
		private ArrayList	m_firstEntries;

		/// <summary>
		/// Only stores the name; the file is created by Initialize on each trace read, or supplied
		/// through UseExisting.
		/// </summary>
		public BTHBEntries(string filename)
		{
			m_filename = filename;
			m_useSPB = true;
			m_regLoadEntries = null;
		}

		private void Initialize(string fileName)
		{
			m_version = (ulong)BTHBVersions.HDT63;
			m_totalEntries = 0;
			m_firstEntry = 0;
			m_startAddress = 0;
			m_stopAddress = 0;
			m_baseAddress = 0;
			m_limitAddress = 0;
			// Close releases any previous stream, and FileMode.Create truncates an existing file,
			// so each read starts a new trace file.
			Close();
			m_stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
			m_bw = new BinaryWriter(m_stream);
			m_br = new BinaryReader(m_stream);
			m_stream.Seek(0, SeekOrigin.Begin);
			m_bw.Write(m_version);
			m_bw.Write(m_baseAddress);
			m_bw.Write(m_limitAddress);
			m_firstEntry = BTHBHeaderSize;
			m_bw.Write(m_firstEntry);
		}

		/// <summary>
		/// Rewrites the header in place; needed after SetEntryCount, which changes m_firstEntry
		/// only in memory.
		/// </summary>
		public void Save()
		{
			m_stream.Seek(0, SeekOrigin.Begin);
			m_bw.Write(m_version);
			m_bw.Write(m_baseAddress);
			m_bw.Write(m_limitAddress);
			m_bw.Write(m_firstEntry);
			m_bw.Flush();
		}

		/// <summary>
		/// Accepts the stream only if its first eight bytes match the expected version; otherwise
		/// rewinds it and leaves current state untouched. On success this object owns fs, so Close
		/// will close it. The record count comes from the file length, e.g. first entry 28 and
		/// length 28 + 10*Size gives 10.
		/// </summary>
		public bool UseExisting(FileStream fs)
		{
			bool ret = false;
			fs.Seek(0, SeekOrigin.Begin);
			BinaryReader br = new BinaryReader(fs);
			ulong version = br.ReadUInt64();
			if (version != (ulong)BTHBVersions.HDT63) //wrong plugin version
			{
				ret = false;
				fs.Seek(0, SeekOrigin.Begin); //reset seek location
			}
			else
			{
				ret = true;
				Close();
				m_stream = fs;
				m_bw = new BinaryWriter(m_stream);
				m_br = br;
				m_version = version;
				m_baseAddress = m_br.ReadUInt64();
				m_limitAddress = m_br.ReadUInt64();
				m_firstEntry = m_br.ReadInt32();
				m_totalEntries = (int)(m_stream.Length - m_firstEntry) / BTHBEntry.Size;
				if (m_totalEntries > 0)
				{
					m_startAddress = GetEntry(0).Address;
					// Stop is one record past the last entry's address.
					m_stopAddress = GetEntry(m_totalEntries - 1).Address + EntryDataSize;
				}
			}
			return ret;
		}

		public void Close()
		{
			if (m_stream != null)
			{
				m_stream.Close();
				m_stream = null;
			}
		}

		public bool UseSPB
		{
			set
			{
				m_useSPB = value;
			}
		}

		public string FileName
		{
			get
			{
				return m_filename;
			}
		}

		public int Count
		{
			get
			{
				return m_totalEntries;
			}
		}

		public ulong EntryCount
		{
			get
			{
				return m_bthbEntries;
			}
		}

		/// <summary>
		/// Addresses outside [base, limit) yield 0, the same as the base address itself.
		/// </summary>
		public ulong OffsetFromBase(ulong address)
		{
			ulong offset = 0;
			if (address >= m_baseAddress && address < m_limitAddress)
				offset = address - m_baseAddress;
			return offset;
		}

		/// <summary>
		/// Offset in circular read order starting at m_startAddress: addresses below the start come
		/// after the start..limit tail. E.g. base 0, start 60, limit 120: address 72 gives 12,
		/// while address 12 gives 12 + 60 = 72.
		/// </summary>
		public ulong OffsetFromStart(ulong address)
		{
			ulong offset = 0;
			if (address >= m_baseAddress && address < m_startAddress)
				offset = (address - m_baseAddress) + (m_limitAddress - m_startAddress);
			else if (address >= m_startAddress && address < m_limitAddress)
				offset = address - m_startAddress;
			return offset;
		}

		/// <summary>
		/// Seeks the shared stream, so it also moves the write position; here it is only called
		/// once writing is complete. Returns null when index is at or past Count.
		/// </summary>
		public BTHBEntry GetEntry(int index)
		{
			BTHBEntry entry = null;
			if (index < m_totalEntries)
			{
				m_stream.Seek(m_firstEntry + (BTHBEntry.Size * index), SeekOrigin.Begin);
				entry = new BTHBEntry(m_br);
			}
			return entry;
		}
		
		public ulong StartAddress
		{
			get
			{
				return m_startAddress;
			}
		}

		public ulong StopAddress
		{
			get
			{
				return m_stopAddress;
			}
		}
				
		/// <summary>
		/// When non-null, collects record indices for REG_LOAD groups; cleared at the start of each
		/// hardware read and re-based by SetEntryCount.
		/// </summary>
		public ArrayList RegLoadEntries
		{
			get
			{
				return m_regLoadEntries;
			}
			set
			{
				m_regLoadEntries = value;
			}
		}

		/// <summary>
		/// pointerAddr is an offset from base. TRACE_BUFFER_PLUS treats stopAddr as a maximum entry
		/// count ending at the pointer, and TRACE_BUFFER_MINUS treats it as a count of entries to
		/// keep before startAddr. Any other type treats it as an address. Returns whether any
		/// record was stored.
		/// </summary>
		public bool ReadTraceEntries(Core core, ulong startAddr, ulong stopAddr, TraceAddressControls.TRACE_ADDRESS_TYPE stopType, ulong baseAddr, ulong pointerAddr, ulong limitAddr)
		{
			m_bthbEntries = 0;
			m_maxEntries = ulong.MaxValue;
			pointerAddr += baseAddr;
			// Makes limit exclusive for the range checks below.
			limitAddr += 1;
			ulong tempValue = 0;

			// Get the Physical transaction type from MsgBusDevFunCfg
			Register devFunC1Cfg = core.RegisterArray.RegByID("300C0011010"); // Get the Dram/MMIO and Routing info
			// The physical access type for the memory reads comes from two fields of the register
			// fetched above.
			ulong type = MemoryMapping.GetPhysTypeValue((byte)devFunC1Cfg.GetFieldValue("Memory Type Descriptor"),
				(MemoryMapping.MEMORY_BUS)(int)devFunC1Cfg.GetFieldValue("Message Goes to DRAM"));

			#region Calculate the Trace Start and Stop addresses if necessary
			// Fill in Start and Stop addresses if not specified
			if (startAddr < baseAddr || startAddr >= limitAddr)
			{
				startAddr = baseAddr;
			}
			if (stopType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS)
			{
				m_maxEntries = stopAddr;
				stopAddr = pointerAddr;
			}
			else if (stopType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
			{
				tempValue = stopAddr;
				if (startAddr == baseAddr)
				{
					startAddr = limitAddr;
				}
				stopAddr = startAddr;
				// Steps back 36 bytes per requested entry, e.g. start 360, base 0, count 5 gives
				// start 180 with stop 360. If the step runs below base, the remainder is taken
				// back from limit, or the start moves to the pointer when that test fails.
				ulong offset = tempValue * 36;
				// first check if read crosses base address
				if (offset <= startAddr - baseAddr)
				{
					startAddr -= offset;
				}
				else
				{
					offset -= (startAddr - baseAddr);
					if ((limitAddr - stopAddr) > offset) // next check crosses pointer - needs to start at limit address
					{
						startAddr = limitAddr - offset;
					}
					else // reads up to pointer address
					{
						startAddr = pointerAddr;
					}
				}
			}
			else if (stopAddr <= baseAddr || stopAddr > limitAddr)
			{
				// An out-of-range stop address falls back to the exclusive limit.
				stopAddr = limitAddr;
			}
			#endregion
			
			// fix start and stop to cross pointer address correctly
			if (startAddr < pointerAddr &&  stopAddr > pointerAddr)
			{
				// A forward range that would pass the pointer is cut at the pointer.
				stopAddr = pointerAddr;
			}
			else if (startAddr > stopAddr)
			{
				// When start > stop and both lie on the same side of the pointer, the wrapped read
				// would cross it, so stop moves to the pointer.
				if ((startAddr > pointerAddr && stopAddr > pointerAddr) || (startAddr < pointerAddr && stopAddr < pointerAddr))
				{
					stopAddr = pointerAddr;
				}
			}
			
			// modify the start and stop addresses to adhere to double msr intervals
			if ((stopAddr - baseAddr) % EntryDataSize > 0)
			{
				// Rounds stop up to the next record boundary counted from base, e.g. base 0, stop
				// 100 gives 108.
				stopAddr += (EntryDataSize - ((stopAddr - baseAddr) % EntryDataSize));
			}
			// For a forward range, start is rounded down to a record boundary from base. For a
			// wrapped range, limit - start is made a multiple of 12 instead, e.g. limit 1000,
			// start 995 gives 988.
			if (startAddr < stopAddr)
			{
				startAddr -= (startAddr - baseAddr) % EntryDataSize;
			}
			else if ((limitAddr - startAddr) % EntryDataSize > 0)
			{
				startAddr -= (EntryDataSize - ((limitAddr - startAddr) % EntryDataSize));
			}

			ulong numOfBytes = 0;
			if (stopAddr > startAddr)
				numOfBytes = stopAddr - startAddr;
			else
			{
				// Bit 29 decides whether a wrapped read also covers base..stop. E.g. base 0, limit
				// 1200, start 1100, stop 120: clear gives 120 + 100 = 220 bytes, set gives only
				// the 100 bytes up to limit.
				bool receivedNullReg = (devFunC1Cfg.Value & 0x20000000) == 0;
				if (receivedNullReg)
					numOfBytes = stopAddr - baseAddr + limitAddr - startAddr;
				else
					numOfBytes = limitAddr - startAddr;
			}
				
			if (m_regLoadEntries != null)
				m_regLoadEntries.Clear();

			Initialize(m_filename);
			m_tempEntries = new ArrayList();
			m_firstEntries = new ArrayList();
			ReadTraceEntries(core, startAddr, baseAddr, limitAddr, numOfBytes, type);
			// Flushes leading pairs still held, then the pending group, unless the entry limit is
			// reached or the group is a lone head still waiting for its DataHigh record.
			WriteFirstDblEntries(m_firstEntries);
			if (m_maxEntries > m_bthbEntries && m_tempEntries.Count > 0)
			{
				if (m_tempEntries.Count != 1 || !((BTHBEntry)m_tempEntries[0]).NeedDataHigh)
				{
					foreach (BTHBEntry entry in m_tempEntries)
					{
						WriteEntry(entry);
					}
				}
			}

			if (stopType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
				SetEntryCount(tempValue);

			if (m_totalEntries > 0)
			{
				m_startAddress = GetEntry(0).Address;
				m_stopAddress = GetEntry(m_totalEntries -1).Address + EntryDataSize;
			}
			return m_totalEntries > 0;
		}

		/// <summary>
		/// Single-buffer form: the second list is empty, so only data is parsed.
		/// </summary>
		public void ReadTraceEntries(ulong address, ArrayList data)
		{
			ArrayList second = new ArrayList();
			ReadTraceEntries(address, data, address, second);
		}
		/// <summary>
		/// Used for Reading SPB Trace
		/// </summary>
		public void ReadTraceEntries(ulong address1, ArrayList data1, ulong address2, ArrayList data2)
		{
			Initialize(m_filename);
			m_startAddress = address1;
			// Base 0 and limit ulong.MaxValue give the header and the offset helpers one unbounded
			// range.
			m_baseAddress = 0;
			m_limitAddress = ulong.MaxValue;
			m_bthbEntries = 0;
			m_maxEntries = ulong.MaxValue;
			m_tempEntries = new ArrayList();
			m_firstEntries = new ArrayList();
			ReadByteData(data1);
			// Pending group and pair state carry over, so a group started at the end of data1 is
			// completed from data2; only the record addresses restart at address2.
			m_startAddress = address2;
			ReadByteData(data2);
			WriteFirstDblEntries(m_firstEntries);
			if (m_maxEntries > m_bthbEntries && m_tempEntries.Count > 0)
			{
				if (m_tempEntries.Count != 1 || !((BTHBEntry)m_tempEntries[0]).NeedDataHigh)
				{
					foreach (BTHBEntry entry in m_tempEntries)
					{
						WriteEntry(entry);
					}
				}
			}
			if (m_totalEntries > 0)
			{
				m_startAddress = GetEntry(0).Address;
				m_stopAddress = GetEntry(m_totalEntries - 1).Address + EntryDataSize;
			}
		}

		/// <summary>
		/// Stores the read parameters in fields for ReadDelegate. When UseSPB is true, the progress
		/// controller drives ReadDelegate in chunks of up to ReadChunkSize; otherwise an equivalent
		/// loop does.
		/// </summary>
		private void ReadTraceEntries(Core core, ulong startAddress, ulong baseAddress, ulong limitAddress, ulong numOfBytes, ulong physType)
		{
			m_core = core;
			m_startAddress = startAddress;
			m_baseAddress = baseAddress;
			m_limitAddress = limitAddress;
			m_physType = physType;

			if (m_useSPB)
			{
				SmartProgressController smartProgressController = new SmartProgressController((int)numOfBytes,
					ReadChunkSize, new WorkDelegate(ReadDelegate), null);
				smartProgressController.ProgressTitle = "Creating trace entries...";
				smartProgressController.StartProgress();
			}
			else
			{
				ProgressEventArgs progArgs = new ProgressEventArgs((int)numOfBytes);
				// Stops when all bytes are covered, the entry limit is hit (WorkIsDone) or a
				// memory read fails (WorkIsCancelled).
				while ((progArgs.OverallCompletedWork < progArgs.TotalWork) &&
					(!progArgs.WorkIsDone) && (!progArgs.WorkIsCancelled))
				{
					ReadDelegate(progArgs);
					progArgs.OverallCompletedWork += progArgs.WorkIncrement;
				}
			}
		}

		/// <summary>
		/// Reads one chunk at m_startAddress. ReadByteData advances m_startAddress per record, so
		/// the next call continues after it, wrapping to base at limit. The chunk is the least of
		/// ReadChunkSize, the remaining work and the bytes left before limit.
		/// </summary>
		private void ReadDelegate(ProgressEventArgs e)
		{
			if (m_startAddress >= m_limitAddress)
				m_startAddress = m_baseAddress;

			ulong bytesWanted = (ulong)ReadChunkSize;
			if (bytesWanted > (ulong)e.RemainingWork)
				bytesWanted = (ulong)e.RemainingWork;

			if (m_startAddress + bytesWanted > m_limitAddress)
				bytesWanted = m_limitAddress - m_startAddress;

			MemoryAccess memData = new MemoryAccess(m_core, m_startAddress, m_physType);
			MEM_WARNING_CODE returnCode = memData.ReadTarget((uint)bytesWanted);
			if (returnCode == MEM_WARNING_CODE.ACCESS_OK)
			{
				ArrayList l = new ArrayList(memData.GetMemBytes());
				ReadByteData(l);
			}
			else
			{
				e.WorkIsCancelled = true;
			}
			if (m_maxEntries == m_bthbEntries)
			{
				e.WorkIsDone = true;
			}
			// Counted as done work even when the read failed or stopped at the entry limit.
			e.WorkIncrement = (int)bytesWanted;
		}

		/// <summary>
		/// A group is a head record, plus its DataHigh record when it needs one, plus any following
		/// TSC records, which set the head's timestamp. The group is written when the next non-TSC
		/// record arrives; that record is first marked against the old head and then starts the
		/// next group.
		/// </summary>
		private void ReadByteData(ArrayList data)
		{
			for (int j = 0; j < data.Count && m_maxEntries > m_bthbEntries; j += EntryDataSize, m_startAddress += EntryDataSize)
			{
				byte[] entryData = (byte[])data.GetRange(j, EntryDataSize).ToArray(typeof(byte));
				if (m_tempEntries.Count == 0)												//if the tempEntries is empty, so we just put something
				{
					BTHBEntry entry = new BTHBEntry(entryData, m_startAddress);				
					// A TSC record with nothing pending starts no group; it is written only if
					// nothing has been written yet, otherwise it is dropped.
					if (entry.Tag != BTHB_ENTRY_TAG.TSC || m_firstEntries.Count > 0)	//if entry is just tag 10 => trash, it's just an entry in the trace buffer	(only gets written once in one pass)
					{
						// Before any record is written, consecutive same-tag records needing
						// DataHigh are held in m_firstEntries for pairing.
						if (m_totalEntries == 0 && entry.NeedDataHigh)							//if we have just started writing entries => something that needs to read DataHigh
						{
							if (m_firstEntries.Count == 0 || ((BTHBEntry)m_firstEntries[0]).Tag == entry.Tag)
							{
								m_firstEntries.Add(entry);
								continue;
							}
						}
						if (m_firstEntries.Count > 0)
						{
							BTHBEntry prevEntry = WriteFirstDblEntries(m_firstEntries);
							if (prevEntry != null)
								entry.MarkDifferences(prevEntry);								//very important function, marks all entries that change that instance of the trace buffer
						}
						m_tempEntries.Add(entry);
					}
					else if (m_totalEntries == 0)
					{
						WriteEntry(entry);
					}
				}
				else if (m_tempEntries.Count == 1				//if it are 1 entry, and the first of the tempEntries needs DataHigh
					&& ((BTHBEntry)m_tempEntries[0]).NeedDataHigh)
				{
					// Second record of a group whose head needs DataHigh; it is stored as that
					// head's DataHigh record without an address.
					m_tempEntries.Add(new BTHBEntry(entryData, true));
				}
				else
				{
					BTHBEntry entry = new BTHBEntry(entryData, m_startAddress);
					if (entry.Tag == BTHB_ENTRY_TAG.TSC)
					{
						//if it gets reached, the temp entries are already full, => set the timestamp correctly on first entry, and then write
						((BTHBEntry)m_tempEntries[0]).Timestamp = BitConverter.ToUInt64(entry.Data, 0);
					}
					else
					{
						entry.MarkDifferences((BTHBEntry)m_tempEntries[0]);
						if (m_regLoadEntries != null && ((BTHBEntry)m_tempEntries[0]).Tag == BTHB_ENTRY_TAG.REG_LOAD)
						{
							// The index is taken before the group is written, so it refers to the
							// last record already in the file.
							m_regLoadEntries.Add(m_totalEntries - 1);
						}
						foreach (BTHBEntry item in m_tempEntries)
						{
							WriteEntry(item);
						}
						//write all the entries in the tempEntries and then clear, and add the current entry to the first spot of the tempEntries
						m_tempEntries.Clear();
						m_tempEntries.Add(entry);
					}
				}
			}
		}


		/// <summary>
		/// Writes the held records as (single, DataHigh) pairs; an odd count drops the oldest so
		/// pairing stays aligned, e.g. 5 records drop the first and write 1-2 and 3-4. Each next
		/// single is marked against the previous one. The last single is returned when its pair is
		/// reached, so the following entry can be marked against it.
		/// </summary>
		private BTHBEntry WriteFirstDblEntries(ArrayList entries)
		{
			BTHBEntry prevEntry = null;
			if (entries.Count % 2 > 0)
			{
				entries.RemoveAt(0);
			}
			for (int j = 0; j < entries.Count && m_maxEntries > m_bthbEntries; j += 2)
			{
				//write the single, then write the DataHigh
				WriteEntry((BTHBEntry)entries[j]);
				BTHBEntry entryHigh = new BTHBEntry(((BTHBEntry)entries[j + 1]).Data, true);
				WriteEntry(entryHigh);
				if (j + 2 < entries.Count)
				{
					((BTHBEntry)entries[j + 2]).MarkDifferences((BTHBEntry)entries[j]);
				}
				else
				{
					prevEntry = (BTHBEntry)entries[j];
				}
			}
			entries.Clear();
			return prevEntry;
		}

		/// <summary>
		/// Every record adds to Count, but only records that neither need DataHigh nor are TSC add
		/// to EntryCount. Returns whether more counted entries are allowed.
		/// </summary>
		private bool WriteEntry(BTHBEntry entry)
		{
			if (!entry.NeedDataHigh && entry.Tag != BTHB_ENTRY_TAG.TSC)	//if it's either not just a entry (singles that always exist,
																				//and are needed for DataHigh) or a tag 10 entry
				m_bthbEntries++;
			entry.Write(m_bw);
			m_totalEntries++;
			return m_maxEntries > m_bthbEntries;
		}

		/// <summary>
		/// Walks back from the last record, counting non-EntryHigh records until count is reached,
		/// then hides all earlier records. E.g. Count 10 and count 2, with record 8 EntryHigh:
		/// records 9 and 7 are counted, giving index 7 and a new Count of 3. If too few records
		/// exist, nothing changes.
		/// </summary>
		private void SetEntryCount(ulong count)
		{
			ulong orgCount = count;
			int index = m_totalEntries - 1;
			while (index >= 0 && count > 0)
			{
				if (!GetEntry(index).EntryHigh)
				{
					count--;
				}
				if (count == 0)
				{
					break;
				}
				index--;
			}
			if (count == 0)
			{
				m_firstEntry = BTHBHeaderSize + (index * BTHBEntry.Size);
				m_totalEntries = (int)(m_stream.Length - m_firstEntry) / BTHBEntry.Size;
				m_bthbEntries = orgCount;
				if (m_regLoadEntries != null)
				{
					for (int i = m_regLoadEntries.Count - 1; i >= 0; i--)
					{
						// Re-bases stored indices on the new first record; values below -1 fall
						// before it and are removed.
						int shifted = (int)m_regLoadEntries[i] - index;
						if (shifted < -1)
							m_regLoadEntries.RemoveAt(i);
						else
							m_regLoadEntries[i] = shifted;
					}
				}
			}
		}
	}
}
