/*
 * Wraps one page table memory location as an editable text-box grid row and exposes its base
 * address, offset and entry address as display columns.
 */
using System;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.AddressTranslator
{
    public class PageTableGridObject : HDTGridTextBoxObject
    {
        private MemoryLocation m_pageTable;

        public PageTableGridObject(MemoryLocation pageTable)
            : base(pageTable)
        {
            // Keeps the same MemoryLocation that was handed to the base class, so the address
            // properties below read their values straight from it.
            m_pageTable = pageTable;
        }

        public UInt64 BaseAddress
        {
            get { return m_pageTable.BaseAddress; }
        }

        public UInt64 Offset
        {
            get { return m_pageTable.Offset; }
        }

        public UInt64 EntryAddress
        {
            get { return m_pageTable.Address; }
        }
    }
}
