/*
 * Translates linear addresses in a paged mode and searches in reverse for the linear addresses
 * that map to a physical address. Subclasses fill m_pageTables in walk order, starting at cr3Reg's
 * table and ending with a page directory. The constructor supplies the large page used when the
 * directory entry has PS set, and the page table and 4-Kbyte page used when PS is clear.
 * GetPhysicalAddress records the PS-dependent tail of each walk in m_pageTablesPS, which
 * PageTables and PhysPage then report. The reverse search is driven by the caller:
 * PrepareForPhysToLinSearch reads the top table, GetTableEntries expands one level at a time, and
 * GetValidEntries matches the final pages. A caller-supplied Hashtable caches each table already
 * read, keyed by its base.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.OperatingMode
{
	public class PageTranslation
	{
        /// <summary>
        /// m_physPage is used for directory entries with PS set. m_pageTablePS0 and m_physPagePS0
        /// are the page table and page used when PS is clear.
        /// </summary>
        protected PhysicalPage m_physPage = null;
        protected PageTable m_pageTablePS0 = null;
        protected PhysicalPage m_physPagePS0 = null;
        /// <summary>
        /// Bit 0 marks an entry present, and PS_FLAG (bit 7) marks a directory entry that maps a
        /// large page.
        /// </summary>
        private const ulong PRESENT = 0x1;
        internal const ulong PS_FLAG = 0x80;
        private string m_name;

        /// <summary>
        /// m_pageTables holds the levels before the PS decision, filled by subclasses.
        /// m_pageTablesPS holds the levels after it and is rebuilt by each GetPhysicalAddress call.
        /// </summary>
        protected ArrayList m_pageTables;
        private ArrayList m_pageTablesPS;

        public PageTranslation(PhysicalPage physPage, PageTable pageTablePS0, PhysicalPage physPagePS0, string name)
        {
            m_pageTables = new ArrayList();
            m_pageTablesPS = new ArrayList();
            m_physPage = physPage;
            m_pageTablePS0 = pageTablePS0;
            m_physPagePS0 = physPagePS0;
            m_name = name;
        }

        #region Public Properties

        public string Name
        {
            get { return m_name; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the physical address, or all ones when a register access or JTagLib call fails.
        /// A PageTableException for a level that is not present, or for an out-of-range read, is
        /// not caught and reaches the caller.
        /// </summary>
        public virtual ulong GetPhysicalAddress(Core core, ulong virtualAddress)
        {
            ulong entryAddress = 0xFFFFFFFFFFFFFFFF;
            try
            {
                // physTypeReg is read and rewritten to 0x240 if it holds another value. The walk
                // continues only if both the read and the write succeed.
                Register physTypeReg = core.RegisterArray.RegByID("2000000001C");                
                bool funcReturn = true;
                
                funcReturn = physTypeReg.ReadTarget();
                
                if (funcReturn)
                {
                    if (0x240 != physTypeReg.Value)
                    {
                        physTypeReg.Value = 0x240;
                        funcReturn = physTypeReg.WriteTarget();
                    }
                }

                if ((funcReturn) && (m_pageTables.Count > 0))
                {
                    Register cr3Reg = core.RegisterArray.RegByID("2000000010A");
                    if (!cr3Reg.ReadTarget())
                    {
                        return entryAddress;
                    }
                    // The first table takes its base from this value through its own GetBase.
                    ulong tableBase = cr3Reg.Value;

                    ulong entryNext = (m_pageTables[0] as PageTable).GetTableEntry(core, tableBase, virtualAddress);

                    // Each entry returned becomes the value from which the next level takes its
                    // base. For example, in long mode the level-4 entry gives the pointer-table
                    // base, and that entry gives the directory base.
                    for (int i = 1; i < m_pageTables.Count; ++i)
                    {
                        // The previous entry's present bit is checked before the next level is
                        // read, and the exception names the level that could not be reached.
                        if ((entryNext & PRESENT) == 0x00)
                        {
                            throw new PageTableException(
                                string.Format("{0} is not Present\nfor Linear Address = {1:X8}h.",
                                              (m_pageTables[i] as PageTable).Name, virtualAddress));
                        }

                        entryNext = (m_pageTables[i] as PageTable).GetTableEntry(core, entryNext, virtualAddress);
                    }
                    (m_pageTables[m_pageTables.Count-1] as PageDirectoryTable).SetPSBit((entryNext & PS_FLAG) != 0);

                    m_pageTablesPS.Clear();
                    // In PAE mode, PS clear leads to the 4-Kbyte page table and then the 4-Kbyte
                    // page. PS set leads only to the 2-Mbyte page, whose GetTableEntry returns the
                    // base | linear bits 0-20.
                    if ((entryNext & PS_FLAG) == 0)
                    {
                        m_pageTablesPS.Add(m_pageTablePS0);
                        m_pageTablesPS.Add(m_physPagePS0);
                    }
                    else
                    {
                        m_pageTablesPS.Add(m_physPage);
                    }

                    foreach (PageTable pageTable in m_pageTablesPS)
                    {
                        if ((entryNext & PRESENT) == 0)
                        {
                            throw new PageTableException(
                                string.Format("{0} is not Present\nfor Linear Address = {1:X8}h.",
                                              pageTable.Name, virtualAddress));
                        }
                        // For the physical page, GetTableEntry computes its result instead of
                        // reading memory, so the final entryNext is the physical address.
                        entryNext = pageTable.GetTableEntry(core, entryNext, virtualAddress);
                    }
                    entryAddress = entryNext;
                }
                else
                {
                    // This is reached when the physTypeReg access failed or m_pageTables is empty.
                    System.Console.WriteLine("Fail to access PHYS_TYPE register.");
                }
            }
            catch (JTagLibException)
            {
                // A JTagLib failure is reported on the console, and the all-ones value is
                // returned.
                System.Console.WriteLine("Fail to access JTagLib.");
            }
            return entryAddress;
        }

        /// <summary>
        /// Joins both lists, so before any walk only the levels before the PS decision appear.
        /// </summary>
        public virtual ArrayList PageTables
        {
            get
            {
                ArrayList pageTables = new ArrayList();
                pageTables.AddRange(m_pageTables);
                pageTables.AddRange(m_pageTablesPS);
                return pageTables;
            }
        }
        #endregion

        #region Public Properties

        public virtual bool IsPagedMode
        {
            get { return true; }
        }

        /// <summary>
        /// Gives the last level of the latest walk, which is a physical page in both PS branches. A
        /// new NoPage is returned when no walk has recorded levels.
        /// </summary>
        public virtual PhysicalPage PhysPage
        {
            get
            {
                PhysicalPage newPage = new NoPage();
                if (m_pageTablesPS.Count > 0)
                {
                    newPage = m_pageTablesPS[m_pageTablesPS.Count - 1] as PhysicalPage;
                }
                return newPage;
            }
        }
        #endregion

        /// <summary>
        /// Does the same physTypeReg setup as GetPhysicalAddress. It then reads all present entries
        /// of the top table from cr3Reg's value, with linear address 0 and no parent, and appends
        /// them to entries as one TableEntryData. It returns the number of walk levels for the
        /// caller to iterate with GetTableEntries, or 0 when the setup or the cr3Reg read fails.
        /// </summary>
        public int PrepareForPhysToLinSearch(Core core, ArrayList entries)
        {
            int numPages = 0;
            Register physTypeReg = core.RegisterArray.RegByID("2000000001C");
            bool funcReturn = true;

            funcReturn = physTypeReg.ReadTarget();

            if (funcReturn)
            {
                if (0x240 != physTypeReg.Value)
                {
                    physTypeReg.Value = 0x240;
                    funcReturn = physTypeReg.WriteTarget();
                }
            }


            if ((funcReturn) && (m_pageTables.Count > 0))
            {
              
                Register cr3Reg = core.RegisterArray.RegByID("2000000010A");
                if (!cr3Reg.ReadTarget())
                {
                    return numPages;
                }
                ulong tableBase = cr3Reg.Value;

                PageTable firstPageTable = (m_pageTables[0] as PageTable);
                entries.Add(new TableEntryData(firstPageTable, firstPageTable.GetAllEntries(core, tableBase, 0, null)));
                numPages = m_pageTables.Count;
            }
            return numPages;
        }

        /// <summary>
        /// Expands one entry of the previous level into the table at pageIndex. The first entry
        /// that points at a given base reads that table and caches it in ht. Later entries with the
        /// same base copy the cached entries with their own linear address and parent, so a shared
        /// table is read only once. An empty list is returned when pageIndex is past the last
        /// level.
        /// </summary>
        public ArrayList GetTableEntries(Core core, int pageIndex, EntryData entry, Hashtable ht)
        {
            ArrayList newEntries = new ArrayList();

            if ((pageIndex) < m_pageTables.Count)
            {
                PageTable pageTable = (m_pageTables[pageIndex] as PageTable);
                ulong base1 = pageTable.GetBase(entry.Value);
                if (!ht.Contains(base1))
                {
                    TableEntryData te = new TableEntryData(pageTable, 
                        pageTable.GetAllEntries(core, entry.Value, entry.LinearAddress, entry));
                    newEntries.Add(te);
                    ht.Add(base1, te);
                }
                else
                {
                    TableEntryData teArray = (TableEntryData)ht[base1];
                    TableEntryData te = new TableEntryData(pageTable,
                        pageTable.CopyEntries(teArray.Entries, entry.LinearAddress, entry));
                    newEntries.Add(te);
                }
            }
            return newEntries;
        }

        /// <summary>
        /// Takes a final directory entry and returns a TranslationData for each page reached from
        /// it that contains physicalAddress. With PS clear, the 4-Kbyte page table it points to is
        /// expanded, using the same cache in ht, and the page of each present entry is tested. With
        /// PS set, the large page itself is tested.
        /// </summary>
        public ArrayList GetValidEntries(Core core, EntryData entry, ulong physicalAddress,
                                          Hashtable ht)
        {
            ArrayList matchedEntries = new ArrayList();
            if ((entry.Value & PS_FLAG) == 0)
            {
                ulong base1 = m_pageTablePS0.GetBase(entry.Value);
                TableEntryData teData;
                if (!ht.Contains(base1))
                {
                    teData = new TableEntryData(m_pageTablePS0, 
                        m_pageTablePS0.GetAllEntries(core, entry.Value, entry.LinearAddress, entry));
                    ht.Add(base1, teData);
                }
                else
                {
                    TableEntryData teArray = (TableEntryData)ht[base1];
                    teData = new TableEntryData(m_pageTablePS0, m_pageTablePS0.CopyEntries(teArray.Entries, entry.LinearAddress, entry));
                }

                foreach (EntryData entry1 in teData.Entries)
                {
                    ulong physAddress = m_physPagePS0.GetBase(entry1.Value);
                    // A page matches when physicalAddress lies in [base, base + page size). For
                    // example, a 4-Kbyte page at 0x5000 and physical address 0x5123 give offset
                    // 0x123.
                    if ((physicalAddress >= physAddress) &&
                         (physicalAddress < physAddress + m_physPagePS0.TableSize))
                    {
                        // OR places the page offset into low bits that are still zero: the search
                        // starts from linear address 0 and only index bits have been written.
                        ulong linear = entry1.LinearAddress | m_physPagePS0.GetOffset(physicalAddress);
                        EntryData ed = new EntryData(m_physPagePS0, linear, entry1);
                        ed.BaseAddress = physAddress;
                        ed.Offset = m_physPagePS0.GetOffset(physicalAddress);
                        ed.Address = ed.BaseAddress + ed.Offset;
                        matchedEntries.Add(new TranslationData(core.CoreMask, ed));
                    }
                }
            }
            else
            {
                // The same range test is applied with the large page's size, which is 2^21 bytes
                // for a 2-Mbyte page.
                ulong physAddress = m_physPage.GetBase(entry.Value);
                if ((physicalAddress >= physAddress) &&
                     (physicalAddress < physAddress + m_physPage.TableSize))
                {
                    ulong linear = entry.LinearAddress | m_physPage.GetOffset(physicalAddress);
                    EntryData ed = new EntryData(m_physPage, linear, entry);
                    ed.BaseAddress = physAddress;
                    ed.Offset = m_physPage.GetOffset(physicalAddress);
                    ed.Address = ed.BaseAddress + ed.Offset;
                    matchedEntries.Add(new TranslationData(core.CoreMask, ed));
                }
            }
            return matchedEntries;
        }

        /// <summary>
        /// Performs the whole reverse search in one call, combining the steps of the three methods
        /// above. Level by level it expands every present entry with one cache per level, then
        /// tests each final page against physicalAddress.
        /// </summary>
        public ArrayList GetLinearAddressesDELETED(Core core, ulong physicalAddress)
        {
            ArrayList tableEntries = new ArrayList();
            ArrayList validEntries = new ArrayList();

            Register physTypeReg = core.RegisterArray.RegByID("2000000001C");
            bool funcReturn = true;

            funcReturn = physTypeReg.ReadTarget();

            if (funcReturn)
            {
                if (0x240 != physTypeReg.Value)
                {
                    physTypeReg.Value = 0x240;
                    funcReturn = physTypeReg.WriteTarget();
                }
            }

            if ((funcReturn) && (m_pageTables.Count > 0))
            {
                Register cr3Reg = core.RegisterArray.RegByID("2000000010A");
                cr3Reg.ReadTarget();
                ulong tableBase = cr3Reg.Value;

               
                #region Gathering Table Entries from all Page Tables

                // arrayPageTables[i] collects the TableEntryData read at level i. Level 0 comes
                // from cr3Reg's value.
                ArrayList[] arrayPageTables = new ArrayList[m_pageTables.Count];

                arrayPageTables[0] = new ArrayList();
                arrayPageTables[0].Add(new TableEntryData((m_pageTables[0] as PageTable), 
                    (m_pageTables[0] as PageTable).GetAllEntries(core, tableBase, 0, null)));

                for (int iPage = 1; iPage < m_pageTables.Count; ++iPage)
                {
                    arrayPageTables[iPage] = new ArrayList();

                    PageTable pageTable = (m_pageTables[iPage] as PageTable);
                    Hashtable ht = new Hashtable();
                    foreach (TableEntryData teData in arrayPageTables[iPage - 1])
                    {
                        foreach (EntryData entry in teData.Entries)
                        {
                            ulong base1 = pageTable.GetBase(entry.Value);
                            if (!ht.Contains(base1))
                            {
                                TableEntryData te = new TableEntryData(pageTable, 
                                    pageTable.GetAllEntries(core, entry.Value, entry.LinearAddress, entry));
                                arrayPageTables[iPage].Add(te);
                                ht.Add(base1, te);
                            }
                            else
                            {
                                TableEntryData teArray = (TableEntryData)ht[base1];
                                TableEntryData te = new TableEntryData(pageTable,
                                    pageTable.CopyEntries(teArray.Entries, entry.LinearAddress, entry));
                                arrayPageTables[iPage].Add(te);
                            }
                        }
                    }
                }
                #endregion
               
                #region Searching the Last Page Table

                foreach (TableEntryData teData in arrayPageTables[arrayPageTables.Length - 1])
                {
                    // This cache is created anew for each table of the last level, so page tables
                    // are shared only among entries of the same directory.
                    Hashtable ht = new Hashtable();

                    foreach (EntryData entry in teData.Entries)
                    {
                        if ((entry.Value & PS_FLAG) == 0)
                        {
                            ulong base1 = m_pageTablePS0.GetBase(entry.Value);
                            TableEntryData teData1;
                            if (!ht.Contains(base1))
                            {
                                teData1 = new TableEntryData(m_pageTablePS0,
                                    m_pageTablePS0.GetAllEntries(core, entry.Value, entry.LinearAddress, entry));
                                ht.Add(base1, teData1);
                            }
                            else
                            {
                                TableEntryData teArray = (TableEntryData)ht[base1];
                                teData1 = new TableEntryData(m_pageTablePS0, m_pageTablePS0.CopyEntries(teArray.Entries, entry.LinearAddress, entry));
                            }

                            foreach (EntryData entry1 in teData1.Entries)
                            {
                                ulong physAddress = m_physPagePS0.GetBase(entry1.Value);
                                if ((physicalAddress >= physAddress) &&
                                     (physicalAddress < physAddress + m_physPagePS0.TableSize))
                                {
                                    ulong linear = entry1.LinearAddress | m_physPagePS0.GetOffset(physicalAddress);
                                    EntryData ed = new EntryData(m_physPagePS0, linear, entry1);
                                    ed.BaseAddress = physAddress;
                                    ed.Offset = m_physPagePS0.GetOffset(physicalAddress);
                                    ed.Address = ed.BaseAddress + ed.Offset;
                                    validEntries.Add(new TranslationData(core.CoreMask, ed));
                                }
                            }
                        }
                        else
                        {
                            ulong physAddress = m_physPage.GetBase(entry.Value);
                            if ((physicalAddress >= physAddress) &&
                                 (physicalAddress < physAddress + m_physPage.TableSize))
                            {
                                ulong linear = entry.LinearAddress | m_physPage.GetOffset(physicalAddress);
                                EntryData ed = new EntryData(m_physPage, linear, entry);
                                ed.BaseAddress = physAddress;
                                ed.Offset = m_physPage.GetOffset(physicalAddress);
                                ed.Address = ed.BaseAddress + ed.Offset;
                                validEntries.Add(new TranslationData(core.CoreMask, ed));
                            }
                        }
                    }
                }
                #endregion
                
            }
            return validEntries;
        }
	}
}
