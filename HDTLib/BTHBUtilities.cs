/*
 * Reads a hardware trace buffer from target memory and turns its fixed-size raw records into a
 * list of trace entries. The public CreateTraceEntries first asks CreateBTHBMemObjs to turn the
 * requested start and stop, together with the buffer base, write pointer and limit, into one or
 * two memory regions. It then reads those regions and walks them with BuildTraceEntries, either in
 * one loop or block by block under a progress dialog. After building, each time stamp record is
 * folded into the entry before it, line numbers are renumbered and flag changes between
 * neighbouring entries are marked. The walk keeps its position in instance fields (current region,
 * offset in it, offset across both regions), so the building methods rely on the protected
 * CreateTraceEntries having set them first.
 */
using System;
using System.Drawing;
using System.Collections;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.BTHB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.HDTLib
{
    public class BTHBUtilities
    {
        /// <summary>
        /// The built entries; this list is returned on both success and failure paths, and
        /// SetTimeStampsAndMarkDifferences replaces it with the list that has the time stamp
        /// records removed.
        /// </summary>
        ArrayList m_traceEntryList = new ArrayList();
        /// <summary>
        /// The regions to walk: the first region at index 0, and the wrapped-around region or null
        /// at index 1. BuildTraceEntries reads the second slot, so it must exist, and the whole
        /// list is passed to each entry's constructor.
        /// </summary>
        ArrayList m_memObjList;
        /// <summary>
        /// Indexes into the entry list of tag 8 entries. The list stays in ascending order because
        /// it is filled as entries are appended or by a forward scan.
        /// </summary>
        ArrayList m_regLoadEntryIndexList;
        /// <summary>
        /// The region currently being read; it becomes null once reading has run off the last
        /// region, which ends the walk.
        /// </summary>
        MemDisasmObj m_memObj;
        /// <summary>
        /// m_memObjOffset is the byte offset of the next record within the current region.
        /// m_dataOffs is the start of the last record read, counted across both regions as if they
        /// were one run.
        /// </summary>
        int m_memObjOffset, m_dataOffs;
        /// <summary>
        /// The buffer's base and limit, both inclusive, used to turn a region offset back into an
        /// offset from the base.
        /// </summary>
        ulong m_baseAddr, m_limitAddr;

        /// <summary>
        /// A block of 50 records; a BuildTraceEntries pass stops after reading the record that
        /// starts on a multiple of this size.
        /// </summary>
        int NUM_BYTES_PER_BLOCK = BTHBTraceEntry.NUM_BYTES_PER_ENTRY * 50;//Define the Num Bytes per Block
        /// <summary>
        /// Above this many bytes, when the progress bar is requested, building runs block by block
        /// under the progress controller instead of in a single loop.
        /// </summary>
        int NUM_BYTES_THRESHOLD = 65535; //Define the Num Bytes Threshold

        //###NBTD-BTHB_Enhancements###
        public ArrayList TraceEntryList
        {
            get
            {
                return (m_traceEntryList);
            }
        }//TraceEntryList

        //###NBTD-BTHB_Enhancements###
        protected bool CreateBTHBMemObjs(Core core, ulong inputStartAddress, ulong inputStopAddress, TraceAddressControls.TRACE_ADDRESS_TYPE startAddrType, TraceAddressControls.TRACE_ADDRESS_TYPE stopAddrType, ulong baseValue, ulong pointerValue, ulong limitValue, ref ArrayList memObjs, ref string errorMsg)
        {
            // Works in byte offsets from the base. It clamps the start and stop, turns a relative
            // stop (a count of entries forward or backward) into an offset, stops short of the
            // write pointer and rounds to record boundaries. It then adds one region when the
            // range does not wrap, or two when it wraps past the limit (the second only if the
            // circular buffer is enabled). It returns false with errorMsg set on bad input or a
            // failed region; a region already created stays in memObjs.
            if(core == null) return (false);
            // This register is used twice: its fields give the memory bus type, and its raw value
            // gives the circular buffer bit tested further down.
            Register bthbMemTypeReg = core.RegisterArray.RegByID("300C0011010");//BTHB_MEM_CTL_REG0
            ulong memBusType = 0;
            if(bthbMemTypeReg == null) return(false);

            ulong start_addr = inputStartAddress;
            ulong stop_addr = inputStopAddress;
            bool rc = true;

            try
            {
                //If Start or Stop are outside the base and limit, set them to the base or limit, as the case may be
                //Note:  In the case of Plus#, don't do anything, as the start and stop are offsets, and not addresses.  Stop will be limited
                //  elsewhere to make sure it's not greater than the number of entries.
                if(start_addr < baseValue)
                {
                    start_addr = baseValue;
                }
                else if(start_addr > limitValue)
                {
                    start_addr = limitValue;
                }
                // For the plus and minus types the stop is a count of entries, not an address, so
                // it is not clamped here.
                if(stopAddrType != TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS && stopAddrType != TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
                {
                    if(stop_addr < baseValue)
                    {
                        stop_addr = baseValue;
                    }
                    else if(stop_addr > limitValue)
                    {
                        stop_addr = limitValue;
                    }
                }
                // An absolute stop equal to the base is read as "up to the limit", so a stop at
                // the base reads to the end of the buffer.
                if(stopAddrType != TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS && stopAddrType != TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS && stop_addr == baseValue)
                {
                    stop_addr = limitValue;
                }
                // A start at the limit, when not going backwards, starts over at the base; going
                // backwards from the base starts at the limit instead, so the range turns around
                // the end of the buffer.
                if(start_addr == limitValue && stopAddrType != TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
                {
                    //The entered start address is the value in the limit register, and backwards wasn't checked
                    start_addr = baseValue;
                }
                else if(start_addr == baseValue && stopAddrType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
                {
                    //The entered start address is the value in the base register, and backwards was checked
                    start_addr = limitValue;
                }

                //Get the Memory Bus Type from the BTHB_MEM_CTL_REG0 register
                //Actually get the Physical Type, as we need one that accounts for Message Goes To DRAM
                memBusType = MemoryMapping.GetPhysTypeValue((byte)bthbMemTypeReg.GetFieldValue("Memory Type Descriptor"), (MemoryMapping.MEMORY_BUS)bthbMemTypeReg.GetFieldValue("Message Goes to DRAM"));

                ulong base_addr = baseValue;

                // First, check to see if the addresses are outside of the base/limit range.
                if(start_addr < base_addr)
                {
                    start_addr = base_addr;
                }

                //Get bit difference
                uint diff_base_start = (uint)(start_addr - base_addr);

                if(stopAddrType != TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS && stopAddrType != TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
                {
                    if(stop_addr < base_addr)
                    {
                        stop_addr = base_addr; //Point to entry 1
                    }
                    if(stop_addr > limitValue)
                    {
                        stop_addr = limitValue;
                    }
                }

                //Get bit difference
                uint diff_base_stop = (uint)(stop_addr - base_addr);

                // The pointer value is used as it stands, as an offset from the base and not as an
                // address.
                uint diff_base_pointer = (uint)pointerValue;

                // Size of the buffer in bytes; the limit is inclusive, so a base of 0x1000 and a
                // limit of 0x1FFF give 0x1000.
                uint diff_base_range = (uint)(limitValue - base_addr + 1);

                //Check to see if the circular buffer is enabled (bit 29 of the control reg BTHB_TRACE_CONFIGURE)
                ulong bthbTraceConfigureRegValue = bthbMemTypeReg.Value;
                // A set bit means the circular buffer is off; only a clear bit allows reading to
                // wrap from the end back to the base.
                bool circularBufferEnabled = ((bthbTraceConfigureRegValue & 0x20000000) > 0) ? false : true;
                uint numBytesPerBTHBEntry = (uint)BTHBTraceEntry.NUM_BYTES_PER_ENTRY;

                // Forward count: room for two records is allowed per entry so that two-part
                // entries fit, and the list is cut to the exact count after building. For example,
                // a start offset of 0x100, a record size E and a count of 4 give a stop of 0x100 +
                // 8E.
                if(stopAddrType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS)
                {
                    diff_base_stop = diff_base_start + (numBytesPerBTHBEntry + numBytesPerBTHBEntry) * (uint)stop_addr;

                    // Reading must not run past the write pointer, so if the pointer lies between
                    // start and stop, the stop is pulled back to it. Otherwise, a stop past the
                    // end of the buffer wraps by the buffer size.
                    if(diff_base_start < diff_base_pointer && diff_base_stop > diff_base_pointer)
                    {
                        diff_base_stop = diff_base_pointer;
                    }
                    else if(diff_base_start > diff_base_pointer && diff_base_stop >= diff_base_range)
                    {
                        diff_base_stop -= diff_base_range;
                    }
                }
                else if(stopAddrType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS)
                {
                    // Backward count: the start offset becomes the stop, and the start moves back
                    // by two records per entry; a start of 0 has nothing before it and is
                    // rejected.
                    if(diff_base_start == 0)
                    {
                        errorMsg = "Invalid Parameters:  Start Address and Stop Address must be within the bounds of the Trace Buffer Base Register value and the Trace Buffer Limit Register value";
                        return(false);
                    }
                    diff_base_stop = diff_base_start;
                    // This is uint arithmetic, so moving back further than the start wraps to a
                    // large value, which the next test sees as start above stop.
                    diff_base_start -= (numBytesPerBTHBEntry + numBytesPerBTHBEntry) * (uint)stop_addr;

                    // In the wrapped case with wrapping enabled, the start lands that far before
                    // the end of the buffer; without wrapping, reading begins at the base.
                    if(diff_base_stop < diff_base_pointer && diff_base_start > diff_base_stop)
                    {
                        if(circularBufferEnabled)
                        {
                            // The part before the base is taken from the buffer end: the wrapped
                            // start plus the range gives range minus the deficit.
                            diff_base_start += diff_base_range;
                        }
                        else
                        {
                            diff_base_start = 0;
                        }
                    }
                    else if(diff_base_stop > diff_base_pointer && (diff_base_start < diff_base_pointer || diff_base_start > diff_base_stop))
                    {
                        // When the range would cross the write pointer going backwards, reading
                        // starts at the pointer instead.
                        diff_base_start = diff_base_pointer;
                    }
                }
                else if(diff_base_stop > diff_base_start && diff_base_start + numBytesPerBTHBEntry <= diff_base_stop)
                {
                    // For an absolute range of at least one record, the stop is pulled back to the
                    // write pointer when the pointer lies strictly between start and stop.
                    if((((diff_base_start > diff_base_stop) && (diff_base_start < diff_base_pointer || diff_base_stop > diff_base_pointer))
                        || ((diff_base_start < diff_base_pointer) && (diff_base_stop > diff_base_pointer))
                        )
                        )
                    {
                        diff_base_stop = diff_base_pointer;
                    }
                }

                //Round off so that we get the correct byte boundry, which should be on an even 32 byte boundary
                diff_base_start -= diff_base_start % numBytesPerBTHBEntry;
                // Both offsets are rounded down to a record boundary; for example, with 16-byte
                // records an offset of 37 becomes 32.
                diff_base_stop -= diff_base_stop % numBytesPerBTHBEntry;

                if(diff_base_stop == diff_base_start && diff_base_start == baseValue)
                {
                    errorMsg = "The trace buffer has not been set up or the trace has not been enabled.";
                    return(false);
                }

                // A stop at or before the start means the range wraps past the limit. The first
                // region runs from the start to the end of the buffer and, with wrapping, a second
                // runs from the base up to the stop. For a base of 0x1000, a limit of 0x1FFF, a
                // start offset of 0xC00 and a stop offset of 0x400, the regions are 0x400 bytes at
                // 0x1C00 and 0x400 bytes at 0x1000.
                if(diff_base_stop <= diff_base_start)
                {
                    if(circularBufferEnabled)
                    {
                        SPBMemDisasmObj top_half_obj = new SPBMemDisasmObj();
                        rc = top_half_obj.Create(core, 0, base_addr + diff_base_start, 0, diff_base_range - diff_base_start, false, memBusType, 0);
                        if(rc)
                        {
                            memObjs.Add(top_half_obj);

                            SPBMemDisasmObj bottom_half_obj = new SPBMemDisasmObj();
                            rc = bottom_half_obj.Create(core, 0, base_addr, 0, diff_base_stop, false, memBusType, 0); //Only go until stop
                            if(rc)
                            {
                                memObjs.Add(bottom_half_obj);
                            }
                            else
                            {
                                errorMsg = bottom_half_obj.ErrorMessage;
                            }
                        }
                        else
                        {
                            errorMsg = top_half_obj.ErrorMessage;
                        }
                    }
                    else
                    {
                        // Without wrapping, only the part from the start up to the end of the
                        // buffer is read.
                        SPBMemDisasmObj top_half_obj = new SPBMemDisasmObj();
                        rc = top_half_obj.Create(core, 0, base_addr + diff_base_start, 0, diff_base_range - diff_base_start, false, memBusType, 0);
                        if(rc)
                        {
                            memObjs.Add(top_half_obj);
                        }
                        else
                        {
                            errorMsg = top_half_obj.ErrorMessage;
                        }
                    }
                }
                else if(diff_base_stop > diff_base_start)
                {
                    // One region covers the range from the start up to, but not including, the
                    // stop offset.
                    SPBMemDisasmObj full_obj = new SPBMemDisasmObj();
                    rc = full_obj.Create(core, 0, base_addr + diff_base_start, 0, diff_base_stop - diff_base_start, false, memBusType, 0);
                    if(rc)
                    {
                        memObjs.Add(full_obj);
                    }
                    else
                    {
                        errorMsg = full_obj.ErrorMessage;
                    }
                }

                return(rc);
            }
            catch(Exception ex)
            {
                // Exceptions from register access or region creation are reported through errorMsg
                // rather than thrown.
                errorMsg = ex.Message;
                return(false);
            }
        }//CreateBTHBMemObj
        
        /// <summary>
        /// Builds the trace entries for the requested range and returns the instance's entry list;
        /// on failure, errorMsg is set and the list is returned as it stands. regLoadEntryIndexes
        /// receives the indexes of tag 8 entries, adjusted to match any entries cut off at the
        /// front.
        /// </summary>
        public ArrayList CreateTraceEntries(
            Core core, ulong startAddr, ulong stopAddr, TraceAddressControls.TRACE_ADDRESS_TYPE startAddrType, TraceAddressControls.TRACE_ADDRESS_TYPE stopAddrType, 
            ulong baseAddr, ulong pointerValue, ulong limitAddr, bool useSPB, 
            ref ArrayList regLoadEntryIndexes, ref string errorMsg)
        {
            ArrayList memObjs = new ArrayList();

            // These fields are set before the region list is filled; CreateBTHBMemObjs adds to
            // this same list object, so m_memObjList sees the regions.
            m_memObjList = memObjs;
            m_baseAddr = baseAddr;
            m_limitAddr = limitAddr;
            m_regLoadEntryIndexList = regLoadEntryIndexes;

            bool rc = CreateBTHBMemObjs(core, startAddr, stopAddr, startAddrType, stopAddrType, baseAddr, pointerValue, limitAddr, ref memObjs, ref errorMsg);
            if (!rc)
            {
                return(m_traceEntryList);
            }

            for (int i = 0; i < memObjs.Count; i++)
            {
                // Each region reads its bytes from the target here, and the walk later takes
                // records from these buffers.
                if (memObjs[i] is SPBMemDisasmObj)
                {
                    (memObjs[i] as SPBMemDisasmObj).UseSPB = useSPB;
                    (memObjs[i] as SPBMemDisasmObj).ReadTarget();
                }
            }

            // The walk reads index 1 unconditionally, so a single region is padded with null to
            // mean "no second region".
            if (memObjs.Count < 2)
            {
                memObjs.Add(null);
            }
            BTHBUtilities bthb_utils = new BTHBUtilities();
            // This call resets the walk to the start of the first region and appends the built
            // entries to m_traceEntryList.
            rc = CreateTraceEntries(memObjs, useSPB, ref regLoadEntryIndexes);
            if (!rc)
            {
                errorMsg = "Failed to get trace entries";
                return (m_traceEntryList);
            }

            // Forward count: only the first stopAddr entries are kept, since the range was sized
            // for two records per entry.
            if (stopAddrType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_PLUS && (ulong)m_traceEntryList.Count > stopAddr)
            {
                m_traceEntryList.RemoveRange((int)stopAddr, (m_traceEntryList.Count - (int)stopAddr));
            }
            else if (stopAddrType == TraceAddressControls.TRACE_ADDRESS_TYPE.TRACE_BUFFER_MINUS && (ulong)m_traceEntryList.Count > stopAddr)
            {
                // Backward count: only the last stopAddr entries are kept, and count is the number
                // removed from the front. For example, 10 entries with a count of 4 remove 6.
                int count = m_traceEntryList.Count - (int)stopAddr;

                m_traceEntryList.RemoveRange(0, (m_traceEntryList.Count - (int)stopAddr));
                ResetLineNumbers(ref m_traceEntryList);
                int counter = 0;

                // Indexes below count pointed at removed entries. Since the list is ascending,
                // they all sit at its front and are dropped together, while the rest shift down by
                // count; for example, [2, 7, 9] with a count of 6 becomes [1, 3].
                for (int i = 0; i < regLoadEntryIndexes.Count; i++)
                {
                    if ((int)regLoadEntryIndexes[i] < count)
                    {
                        counter++;
                    }
                    else
                    {
                        regLoadEntryIndexes[i] = (int)regLoadEntryIndexes[i] - count;
                    }
                }
                regLoadEntryIndexes.RemoveRange(0, counter);
            }

            return (m_traceEntryList);
        }//CreateTraceEntries

        /// <summary>
        /// Walks the regions from the start of the first one and appends entries; memObjs must have
        /// at least two slots, and the second may be null. Returns false when the first slot is not
        /// a region or a build pass fails. When the first region holds no read buffer, nothing is
        /// built and true is returned.
        /// </summary>
        protected bool CreateTraceEntries(ArrayList memObjs, bool useSPB, ref ArrayList regLoadEntryIndexes)
        {
            if (memObjs == null || memObjs.Count < 1 || !(memObjs[0] is MemDisasmObj))
            {
                return (false);
            }

            m_memObjList = memObjs;
            m_regLoadEntryIndexList = regLoadEntryIndexes;
            m_memObjOffset = 0;
            m_memObj = m_memObjList[0] as MemDisasmObj;
            bool rc = true;

            uint totalNumBytes = (uint)(m_memObjList[0] as MemDisasmObj).NumOfBytes;
            if (m_memObjList[1] != null)
            {
                totalNumBytes += (uint)(m_memObjList[1] as MemDisasmObj).NumOfBytes;
            }
            // The total is rounded down to whole records; for example, 0x405 bytes with 16-byte
            // records give 0x400.
            totalNumBytes = totalNumBytes - (uint)(totalNumBytes % BTHBTraceEntry.NUM_BYTES_PER_ENTRY);
            if (useSPB && totalNumBytes > (ulong)NUM_BYTES_THRESHOLD)
            {
                // On this path the passes and the final time stamp step are run by
                // BuildTraceEntriesDelegate, once per block the controller hands out.
                SmartProgressBar.SmartProgressController SPC = new SmartProgressBar.SmartProgressController((int)totalNumBytes, NUM_BYTES_PER_BLOCK, BuildTraceEntriesDelegate, null);
                SPC.ProgressTitle = "Creating trace entries...";
                SPC.StartProgress();
            }
            else if ((m_memObjList[0] as MemDisasmObj).MemoryBufferCount > 0)
            {
                //Brute force out the rest
                while(m_memObj != null && (m_traceEntryList.Count < 1 || (((m_traceEntryList[m_traceEntryList.Count - 1] as BTHBTraceEntry).DataOffset) + ((m_traceEntryList[m_traceEntryList.Count - 1] as BTHBTraceEntry).NumLines) * (BTHBTraceEntry.NUM_BYTES_PER_ENTRY)) < totalNumBytes))
                {
                    // Passes repeat until the last entry's end reaches the total, taken as its
                    // data offset plus its line count times the record size. The loop also ends
                    // when reading runs off the last region or a pass fails.
                    rc = BuildTraceEntries();
                    if (!rc)
                    {
                        break;
                    }
                }
                // Time stamps and difference flags are applied once, after the last pass.
                SetTimeStampsAndMarkDifferences();
            }

            return (rc);
        }//CreateTraceEntries

        /// <summary>
        /// Each progress callback runs one pass of up to a block, and a failed pass marks the work
        /// as done. When at most one block of work remains, time stamps and difference flags are
        /// applied.
        /// </summary>
        protected void BuildTraceEntriesDelegate(SmartProgressBar.ProgressEventArgs e)
        {
            if (!e.WorkIsCancelled && !e.WorkIsDone)
            {
                if (!BuildTraceEntries())
                {
                    e.WorkIsDone = true;
                }
            }

            if (e.RemainingWork <= NUM_BYTES_PER_BLOCK)
            {
                SetTimeStampsAndMarkDifferences();
            }
        }
        /// <summary>
        /// Reads records from the current position until the start of the last record read lands on
        /// a block boundary, or reading runs off the regions. Returns false when bytes cannot be
        /// read or anything throws; entries added before that stay in the list.
        /// </summary>
        protected bool BuildTraceEntries()
        {
            try
            {
                byte[] entryLow, entryHigh;

                // The first entry is numbered 3; later passes continue after the last entry, which
                // takes one line, or two for a two-part entry.
                int line_num = 3;
                ulong memory_offs = 0;

                bool is16Bytes = true;

                if (m_traceEntryList.Count > 0)
                {
                    line_num = (m_traceEntryList[m_traceEntryList.Count - 1] as BTHBTraceEntry).LineNumber + (m_traceEntryList[m_traceEntryList.Count - 1] as BTHBTraceEntry).NumLines;
                }
                // is16Bytes lets a pass read its first record even when the offset left by the
                // previous pass sits on a block boundary; afterwards, the loop goes on while the
                // offset is 0 or off a boundary. With 50 records per block, the first pass reads
                // the records starting at 0 through 50 records in, and the next pass continues
                // through 100 records in.
                while (m_memObj != null && ((m_dataOffs == 0) || is16Bytes && (m_dataOffs % NUM_BYTES_PER_BLOCK) == 0 || (m_dataOffs % NUM_BYTES_PER_BLOCK) != 0))
                {
                    is16Bytes = false;
                    entryLow = null;
                    entryHigh = null;

                    entryLow = m_memObj.GetMemBytes((uint)m_memObjOffset, (uint)BTHBTraceEntry.NUM_BYTES_PER_ENTRY);
                    if (entryLow == null)
                    {
                        return false;
                    }

                    // The tag is the high four bits of byte 11 of the first record.
                    int tag = entryLow[11];
                    tag >>= 4;
                    // This is the record's offset from the base in target memory; past the limit
                    // it wraps back by the buffer size.
                    memory_offs = (ulong)m_memObjOffset + ((m_memObj as MemDisasmObj).StartAddress - m_baseAddr);
                    if ((memory_offs + m_baseAddr) > m_limitAddr)
                    {
                        memory_offs -= (m_limitAddr - m_baseAddr) + 1;
                    }

                    //Record the data offset of entry
                    if (m_memObj == (m_memObjList[0] as MemDisasmObj))
                    {
                        // Records in the second region are counted after all of the first; for
                        // example, offset 0x20 in the second region after a 0x400-byte first
                        // region gives 0x420.
                        m_dataOffs = (int)m_memObjOffset;
                    }
                    else
                    {
                        m_dataOffs = (int)m_memObjOffset + (int)((m_memObjList[0] as MemDisasmObj) as MemDisasmObj).NumOfBytes;
                    }

                    m_memObjOffset += BTHBTraceEntry.NUM_BYTES_PER_ENTRY;
                    // Tags 3, 4, 6 and 11 take a second record; if the first record ended its
                    // region, the second comes from the start of the next region.
                    if (tag == 3 || tag == 4 || tag == 6 || tag == 11)
                    {
                        // need to extend x bytes
                        if (m_memObjOffset >= (m_memObj as MemDisasmObj).NumOfBytes)
                        {
                            if (m_memObjList.Count > 1 && m_memObjList[1] != null && m_memObj != m_memObjList[1])
                            {
                                m_memObjOffset = 0;
                                m_memObj = (m_memObjList[1] as MemDisasmObj);
                            }
                            else
                            {
                                // A two-part entry cut off at the end of the last region stops the
                                // loop and the reading, and that entry is not added.
                                m_memObj = null;
                                break;
                            }
                        }

                        // The second record is only checked and skipped here; the entry itself
                        // receives the region list and the combined offset of its first record.
                        entryHigh = m_memObj.GetMemBytes((uint)m_memObjOffset, (uint)BTHBTraceEntry.NUM_BYTES_PER_ENTRY);
                        if (entryHigh == null)
                        {
                            return false;
                        }

                        m_memObjOffset += BTHBTraceEntry.NUM_BYTES_PER_ENTRY;
                    }

                    m_traceEntryList.Add(new BTHBTraceEntry(tag, m_memObjList, m_dataOffs, memory_offs, line_num));
                    if (tag == 3 || tag == 4 || tag == 6 || tag == 11)
                    {
                        // Two-part entries take two line numbers, matching the numbering in
                        // SetTimeStamps and ResetLineNumbers.
                        line_num += 2;
                    }
                    else
                    {
                        line_num++;
                    }

                    // Tag 8 indexes recorded here are rebuilt after the time stamp records are
                    // folded in.
                    if (m_regLoadEntryIndexList != null && tag == 8)
                    {
                        m_regLoadEntryIndexList.Add(m_traceEntryList.Count - 1);
                    }

                    // need to go to next file; after the last one there is none, so the loop
                    // ends there as it does after a single region
                    if (m_memObjOffset >= (m_memObj as MemDisasmObj).NumOfBytes && m_memObjList.Count > 1)
                    {
                        m_memObjOffset = 0;
                        m_memObj = (m_memObj != m_memObjList[1]) ? (m_memObjList[1] as MemDisasmObj) : null;
                    }
                }
            }
            catch
            {
                // Any exception ends the pass as a failure.
                return (false);
            }

            return (true);
        }//BuildTraceEntries

        /// <summary>
        /// Sets the Time Stamps and marks the differences between the Current and Previous Entries
        /// </summary>
        protected void SetTimeStampsAndMarkDifferences()
        {
            //Set trace timestamps
            m_traceEntryList = SetTimeStamps(m_traceEntryList);

            // The time stamp entries taken out shift the entries after them, so the register
            // loads are indexed again in the list that is kept.
            if (m_regLoadEntryIndexList != null)
            {
                m_regLoadEntryIndexList.Clear();
                for (int i = 0; i < m_traceEntryList.Count; i++)
                {
                    if ((m_traceEntryList[i] as BTHBTraceEntry).Tag == 8)
                    {
                        m_regLoadEntryIndexList.Add(i);
                    }
                }
            }

            //Mark differences
            for (int i = 1; i < m_traceEntryList.Count; i++)
            {
                // Each entry is compared with the one just before it in the list that no longer
                // holds time stamp records.
                BTHBTraceEntry curr_entry = (m_traceEntryList[i] as BTHBTraceEntry);
                BTHBTraceEntry prev_entry = (m_traceEntryList[i - 1] as BTHBTraceEntry);
                MarkTraceDifferences(ref curr_entry, ref prev_entry);
            }
        }//SetTimestampsAndMarkDifferences

        /// <summary>
        /// Sets a flag on the current entry for each of nine mode bits that differs from the
        /// previous entry: bits 3 to 7 of byte 10 and bits 0 to 3 of byte 11 of the first record.
        /// Flags are only set here and never cleared, so an entry already flagged stays flagged.
        /// Returns false only when either entry is null.
        /// </summary>
        public static bool MarkTraceDifferences(ref BTHBTraceEntry currEntry, ref BTHBTraceEntry prevEntry)
        {
            if (prevEntry == null || currEntry == null)
            {
                return (false);
            }
            byte[] currEntryLow = currEntry.EntryLow;
            byte[] prevEntryLow = prevEntry.EntryLow;

            //Mark differences!
            //REX
            int curr_rex = (currEntryLow[10] & 0x08);
            int prev_rex = (prevEntryLow[10] & 0x08);
            if (curr_rex != prev_rex)
            {
                currEntry.flagREX = true;
            }

            //LMA
            int curr_lma = (currEntryLow[10] & 0x010);
            int prev_lma = (prevEntryLow[10] & 0x010);
            if (curr_lma != prev_lma)
            {
                currEntry.flagLMA = true;
            }

            //L
            int curr_l = (currEntryLow[10] & 0x020);
            int prev_l = (prevEntryLow[10] & 0x020);
            if (curr_l != prev_l)
            {
                currEntry.flagL = true;
            }

            //SU
            int curr_su = (currEntryLow[10] & 0x040);
            int prev_su = (prevEntryLow[10] & 0x040);
            if (curr_su != prev_su)
            {
                currEntry.flagSU = true;
            }
            //SM
            int curr_sm = (currEntryLow[10] & 0x080);
            int prev_sm = (prevEntryLow[10] & 0x080);
            if (curr_sm != prev_sm)
            {
                currEntry.flagSM = true;
            }

            //VM
            int curr_vm = (currEntryLow[11] & 0x01);
            int prev_vm = (prevEntryLow[11] & 0x01);
            if (curr_vm != prev_vm)
            {
                currEntry.flagVM = true;
            }

            //D
            int curr_d = (currEntryLow[11] & 0x02);
            int prev_d = (prevEntryLow[11] & 0x02);
            if (curr_d != prev_d)
            {
                currEntry.flagD = true;
            }

            //PE
            int curr_pe = (currEntryLow[11] & 0x04);
            int prev_pe = (prevEntryLow[11] & 0x04);
            if (curr_pe != prev_pe)
            {
                currEntry.flagPE = true;
            }

            //PG
            int curr_pg = (currEntryLow[11] & 0x08);
            int prev_pg = (prevEntryLow[11] & 0x08);
            if (curr_pg != prev_pg)
            {
                currEntry.flagPG = true;
            }
            return (true);
        }

        /// <summary>
        /// Returns a new list in which each tag 10 record is removed, and its first 8 bytes, read
        /// little-endian, become the time stamp of the entry before it. Kept entries are renumbered
        /// from the first entry's line number, and lists of fewer than two entries are returned
        /// unchanged. The entry at index 0 is never taken as a time stamp.
        /// </summary>
        public static ArrayList SetTimeStamps(ArrayList traceEntries)
        {
            if (traceEntries.Count < 2)
            {
                return traceEntries;
            }

            ArrayList ReturnList = new ArrayList();
            int start_line = (traceEntries[0] as BTHBTraceEntry).LineNumber;
            for (int i = 1; i < traceEntries.Count; i++)
            {
                BTHBTraceEntry curr_entry = (traceEntries[i] as BTHBTraceEntry);
                BTHBTraceEntry prev_entry = (traceEntries[i - 1] as BTHBTraceEntry);
                byte[] entryLow = curr_entry.EntryLow;

                if (curr_entry.Tag == 10)
                {
                    ulong timestamp = 0;
                    // For example, the bytes 10 27 00 00 00 00 00 00 (hex) give 0x2710, which is
                    // 10000.
                    timestamp = (ulong)entryLow[0] + ((ulong)entryLow[1] << 8) + ((ulong)entryLow[2] << 16) + ((ulong)entryLow[3] << 24) + ((ulong)entryLow[4] << 32) + ((ulong)entryLow[5] << 40) + ((ulong)entryLow[6] << 48) + ((ulong)entryLow[7] << 56);
                    prev_entry.TimeStampExists = true;
                    prev_entry.TimeStamp = timestamp;
                    // This skips the time stamp record, so it is neither added nor used as the
                    // next previous entry; for example, [A, T, B] gives [A, B] with A stamped.
                    i++;
                }

                prev_entry.LineNumber = start_line;
                start_line++;
                if (prev_entry.Tag == 3 || prev_entry.Tag == 4 || prev_entry.Tag == 6 || prev_entry.Tag == 11)
                {
                    start_line++;
                }

                ReturnList.Add(prev_entry);
                // The last input entry is never a previous entry in the loop, so it is added here
                // as it stands, keeping its line number; when the last input entry is a time stamp
                // record, this test does not hold and it is dropped.
                if (i == (traceEntries.Count - 1))
                {
                    ReturnList.Add(traceEntries[i]);
                }
            }
            return ReturnList;
        }

        public static void ResetLineNumbers(ref ArrayList traceEntries)
        {
            int start_line = 2;
            for (int i = 0; i < traceEntries.Count; i++)
            {
                (traceEntries[i] as BTHBTraceEntry).LineNumber = start_line;
                start_line++;
                if ((traceEntries[i] as BTHBTraceEntry).Tag == 3 || (traceEntries[i] as BTHBTraceEntry).Tag == 4 || (traceEntries[i] as BTHBTraceEntry).Tag == 6 || (traceEntries[i] as BTHBTraceEntry).Tag == 11)
                {
                    start_line++;
                }
            }
        }

    }//BTHBUtilities
}
