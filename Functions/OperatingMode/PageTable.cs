/*
 * One level of a page walk. The bit ranges given at construction locate the table base within an
 * entry or register value, the index within a linear address, and the entry size. GetTableEntry
 * reads the single entry chosen by a linear address. GetAllEntries reads the whole table in one
 * block and keeps only present entries for the reverse search in PageTranslation. Both first check
 * the entry address against the top-of-memory registers and then read target memory through
 * JTagLib. The public fields keep the values of the latest read, so an instance shows the state of
 * the last walk through it.
 */
#region

using System;
using System.Collections;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;

#endregion


namespace LANLETRA.HDT.Functions.OperatingMode
{
    public abstract class PageTable
    {
        #region
        protected const string PageDirTable = "Page Directory Table";
        /// <summary>
        /// These four values are overwritten by every GetTableEntry or GetAllEntries call and
        /// exposed through the properties below.
        /// </summary>
        public ulong m_baseAddress = 0;
        public ulong m_offset = 0;
        public ulong m_entryAddress = 0;
        public ulong m_tableEntry = 0;
        #endregion
        protected const string PageTableName = "Page Table";
        protected const string PhysPage = "Physical Page";
        protected const string PageDirPointerTable = "Page Directory Pointer Table";
        protected const string PageMapLevel4 = "Page-Map Level-4 Table";
        protected string m_pageTableName;
        private int m_virtualStartBit;
        private int m_virtualEndBit;
        private int m_baseStartBit;
        protected int m_baseEndBit;
        private int m_shiftBits;
        /// <summary>
        /// The entry count is 2^(virtualEndBit - virtualStartBit + 1), and m_entrySize is
        /// 2^shiftBits bytes: 2 gives 4-byte entries, 3 gives 8 and 0 gives 1.
        /// </summary>
        private uint m_tableSize;
        private uint m_entrySize;
        protected ArrayList m_entryFields;
        /// <summary>
        /// These registers are looked up again on each read and are used only by TestValidAddress.
        /// </summary>
        private Register m_top_mem;
        private Register m_top_mem2;
        private Register m_sys_cfg;

        public PageTable(string name, int baseStartBit, int baseEndBit, int virtualStartBit, int virtualEndBit, int shiftBits)
        {
            m_pageTableName = name;
            m_virtualStartBit = virtualStartBit;
            m_virtualEndBit = virtualEndBit;
            m_baseStartBit = baseStartBit;
            m_baseEndBit = baseEndBit;
            m_shiftBits = shiftBits;
            // A range whose end is not above its start leaves m_tableSize at zero, as NoPage's 0-0
            // range does.
            if (virtualEndBit > virtualStartBit)
            {
                m_tableSize = (uint)Math.Pow(2, virtualEndBit - virtualStartBit + 1);
            }
            m_entrySize = (uint) Math.Pow(2, shiftBits);
            m_entryFields = new ArrayList();
        }

        #region Public Methods

        /// <summary>
        /// address is a previous entry or cr3Reg's value, from which GetBase takes this table's
        /// base; virtualAddress supplies the index. For a physical page, base | offset is already
        /// the result, so nothing is read. For example, a 4-Kbyte page with base 0x12345000 and
        /// linear low bits 0xABC gives 0x12345ABC.
        /// </summary>
        public ulong GetTableEntry(Core core, ulong address, ulong virtualAddress)
        {
            m_baseAddress = GetBase(address);
            m_offset = GetOffset(virtualAddress);
            m_entryAddress = GetEntryAddress(m_baseAddress, m_offset);
            m_top_mem = core.RegisterArray.RegByID("300C001001A");
            m_top_mem2 = core.RegisterArray.RegByID("300C001001D");
            m_sys_cfg = core.RegisterArray.RegByID("300C0010010");

            if (this is PhysicalPage)
            {
                m_tableEntry = m_entryAddress;
            }
            else
            {
                try
                {
                    // An out-of-range entry address raises PageTableException before any memory
                    // access, and it is not caught here.
                    if (!this.TestValidAddress(m_entryAddress))
                    {
                        throw new PageTableException("Address out of range. 0x" + m_entryAddress.ToString("X") +
                                                    " is beyond top memory");
                    }

                    // Eight bytes hold either entry size. With 4-byte entries only the first four
                    // are requested and the rest stay zero.
                    Byte[] buffer = new Byte[8];
                    MemoryLocation.PrepareForMemoryAccess(core);
                    JTagLib.Current.HDT_ReadBlock(core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, m_entryAddress, TableEntrySize, buffer);
                    m_tableEntry = HDTUtilities.ConvertByteArrayToUlong(buffer);
                }
                catch (JTagLibException exception)
                {
                    // A JTagLib failure is logged and rethrown as a PageTableException that names
                    // the entry address.
                    Logger.log.Error(exception);
                    throw new PageTableException("Unable to read table entry at 0x" + m_entryAddress.ToString("X"));
                }
            }
            return m_tableEntry;
        }

        /// <summary>
        /// Reads every entry of the table whose base comes from address, in one block of entry
        /// count times entry size bytes. linearAddress carries the index bits already chosen by
        /// earlier levels, and each present entry writes its own index into this table's bits.
        /// Physical pages return an empty list.
        /// </summary>
        internal ArrayList GetAllEntries(Core core, ulong address, ulong linearAddress, EntryData prevEntry)
        {
            ArrayList entries = new ArrayList();

            m_baseAddress = GetBase(address);
            uint totalBytes = m_tableSize * m_entrySize;
            // Offset zero gives the address of the table's first entry.
            ulong entryAddress = GetEntryAddress(m_baseAddress, 0);
            m_top_mem = core.RegisterArray.RegByID("300C001001A");
            m_top_mem2 = core.RegisterArray.RegByID("300C001001D");
            m_sys_cfg = core.RegisterArray.RegByID("300C0010010");

            if (!(this is PhysicalPage))
            {
                try
                {
                    if (!this.TestValidAddress(entryAddress))
                    {
                        throw new PageTableException("Address out of range. 0x" + entryAddress.ToString("X") +
                                                    " is beyond top memory");
                    }
                    Byte[] buffer = new Byte[totalBytes];
                    JTagLib.Current.HDT_ReadBlock(core.CoreMask, JTagLibWrapper.ADDRTYPE_MEM, entryAddress, totalBytes, buffer);
                    uint index = 0;
                    while (index < totalBytes)
                    {
                        Byte[] dataBytes = new Byte[m_entrySize];
                        for (int i = 0; i < m_entrySize; i++)
                        {
                            dataBytes[i] = buffer[index + i];
                        }
                        m_tableEntry = HDTUtilities.ConvertByteArrayToUlong(dataBytes);
                        // Only entries with bit 0 set are kept.
                        if ((m_tableEntry & 0x01) > 0)
                        {
                            // These members are updated for each kept entry before an EntryData is
                            // built from this table.
                            m_entryAddress = entryAddress + index;
                            m_offset = index / m_entrySize;
                            // For example, in a non-PAE page directory the entry at byte 8 has
                            // index 2, so linear bits 22-31 become 2, which is 0x00800000.
                            HDTUtilities.SetBitsValue(ref linearAddress, m_virtualStartBit, m_virtualEndBit, m_offset);
                            // Bit 7 of a directory entry selects which field layout applies to it.
                            if (this is PageDirectoryTable)
                            {
                                (this as PageDirectoryTable).SetPSBit((m_tableEntry & 0x80) != 0);
                            }
                            entries.Add(new EntryData(this, linearAddress, prevEntry));
                        }
                        index = index + m_entrySize;
                    }
                }
                catch (JTagLibException exception)
                {
                    // A JTagLib failure is logged and not rethrown, so the entries collected so
                    // far are returned. A PageTableException from the range check still reaches
                    // the caller.
                    Logger.log.Error(exception);
                }
            }

            return entries;
        }

        /// <summary>
        /// An address up to m_top_mem's value passes. Above that, it passes only if m_sys_cfg has a
        /// nonzero field named MtrrTom2En and the address is at most m_top_mem2's value. The
        /// registers' current Values are used, and no read is made here.
        /// </summary>
        private bool TestValidAddress(ulong address)
        {
            bool TomEnabled = false;

            if ((address >= 0) && (address <= m_top_mem.Value))
            {
                return true;
            }

            /*
             * SYS_CFG = MSR3 0010
             * Top_MEM = MSR3 001A 
             * Top_MEM2 = MSR3 001D
             */
            foreach (RegisterField field in m_sys_cfg.RegisterFields)
            {
                if ((field.Name == "MtrrTom2En") &&
                     (field.Value > 0x0UL))
                {
                    TomEnabled = true;
                }
            }

            if ((TomEnabled) &&
                (address >= 0) &&
                (address <= m_top_mem2.Value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reuses entries already read from a shared table without reading memory. Each entry keeps
        /// its offset but gets a linear address built from this caller's linearAddress and a new
        /// parent entry.
        /// </summary>
        internal ArrayList CopyEntries(ArrayList entries, ulong linearAddress, EntryData prevEntry)
        {
            ArrayList data = new ArrayList();
            foreach (EntryData entry in entries)
            {
                HDTUtilities.SetBitsValue(ref linearAddress, m_virtualStartBit, m_virtualEndBit, entry.Offset);
                data.Add(new EntryData(entry, linearAddress, prevEntry));
            }
            return data;
        }

        private ulong GetEntryAddress(ulong baseAddress, ulong offset)
        {
            // OR works as addition because the base is zero below baseStartBit. For example, base
            // 0x1000, offset 3 and shift 3 give 0x1018.
            return baseAddress | (offset << m_shiftBits);
        }

        /// <summary>
        /// Extracts the base field and shifts it back into place. This is virtual so that
        /// PT4MNonPAE_PhysPage can reassemble a split base.
        /// </summary>
        public virtual ulong GetBase(ulong address)
        {
            return (HDTUtilities.GetBitsValue(address, m_baseStartBit, m_baseEndBit) << m_baseStartBit);
        }

        /// <summary>
        /// Returns the index right-aligned. For example, bits 12-20 of 0x00403000 give 3.
        /// </summary>
        public ulong GetOffset(ulong linearAddress)
        {
            return HDTUtilities.GetBitsValue(linearAddress, m_virtualStartBit, m_virtualEndBit);
        }
        #endregion

        #region Public Properties

        public string Name
        {
            get { return m_pageTableName; }
        }

        public ulong BaseAddress
        {
            get { return m_baseAddress; }
        }

        public ulong Offset
        {
            get { return m_offset; }
        }

        public ulong EntryAddress
        {
            get { return m_entryAddress; }
        }

        public ulong TableEntry
        {
            get { return m_tableEntry; }
        }

        public ulong TableSize
        {
            get { return m_tableSize; }
        }

        public uint TableEntrySize
        {
            get { return m_entrySize; }
        }

        public ArrayList EntryFields
        {
            get { return m_entryFields; }
        }

        public uint PageSizeInKB
        {
            get { return m_tableSize / 1024; }
        }
        #endregion
    }
}
