/*
 * Wraps one 12-byte branch-trace record and decodes it: the high nibble of byte 11 selects the
 * entry tag, bytes 0–7 hold a logical address, bytes 8–9 hold a selector, and the low bits of
 * bytes 10 and 11 carry mode bits that the properties read directly. Alongside the raw bytes it
 * keeps an address, a timestamp and twelve boolean states. Write and the BinaryReader constructor
 * persist these as a fixed 30-byte record, with the booleans packed into one ushort in matching
 * bit order. MarkDifferences compares an entry with the one before it to set the change flags and
 * alternate the background shade.
 */
using System;
using System.IO;

namespace LANLETRA.HDT.Functions.BTHB
{
    public class BTHBEntry
    {
        /// <summary>
        /// Size of the raw record in bytes; the array must reach index 11 because the tag is read
        /// from byte 11.
        /// </summary>
        public const int EntrySize = 12;
        public const byte IDTR_REG_ENCODING = 0; 
        public const byte GDTR_REG_ENCODING = 1;
        public const byte LDTR_REG_ENCODING = 2;
        public const byte CR3_REG_ENCODING = 3;
        /// <summary>
        /// The first two constructors keep the array passed in rather than a copy, so Data hands
        /// back that same array.
        /// </summary>
        private byte[] m_data;
        private ulong m_address;
        private ulong m_timestamp;
        private bool m_entryHigh;
        private bool m_needDataHigh;
        /// <summary>
        /// Makes Timestamp set-once. The reader constructor does not restore this flag, so one
        /// later set can still replace a timestamp read from a stream.
        /// </summary>
        private bool m_setTimestamp;
        private BTHB_ENTRY_TAG m_tag;
        /// <summary>
        /// Alternating shade, inverted from the previous entry by MarkDifferences; the Flag fields
        /// below record which mode bits changed from that entry.
        /// </summary>
        public bool BGDark = false;
        public bool FlagPG = false;
        public bool FlagPE = false;
        public bool FlagD = false;
        public bool FlagVM = false;
        public bool FlagSM = false;
        public bool FlagSU = false;
        public bool FlagL = false;
        public bool FlagLMA = false;
        public bool FlagREX = false;

        /// <summary>
        /// The tag is the top four bits of byte 11; e.g. byte 11 = 0x3A gives tag value 3. The four
        /// tags tested below are the only ones that set NeedDataHigh.
        /// </summary>
        public BTHBEntry(byte[] data, ulong address)
        {
            m_data = data;
            m_address = address;
            m_entryHigh = false;
            m_setTimestamp = false;
            m_needDataHigh = false;

            m_tag = (BTHB_ENTRY_TAG)(m_data[11] >> 4);

            if (m_tag == BTHB_ENTRY_TAG.INSTBRKPT_EXP || 
                m_tag == BTHB_ENTRY_TAG.INTERRUPT || 
                m_tag == BTHB_ENTRY_TAG.SYS_INTERRUPT || 
                m_tag == BTHB_ENTRY_TAG.DATABRKPT)
            {
                m_needDataHigh = true;
            }
        }

        /// <summary>
        /// The tag is not decoded here, so it stays at the enum's default value, and the address is
        /// 0.
        /// </summary>
        public BTHBEntry(byte[] data, bool entryHigh)
        {
            m_data = data;
            m_address = 0;
            m_entryHigh = entryHigh;
            m_needDataHigh = false;
        }

        /// <summary>
        /// Reads the form produced by Write: 12 raw bytes, then the address, the timestamp and a
        /// ushort of flags. Unpacking starts at bit 0 with REX, then LMA, L, SU, SM, VM, D, PE, PG,
        /// BGDark, NeedDataHigh, and ends with EntryHigh at bit 11.
        /// </summary>
        public BTHBEntry(BinaryReader br)
        {      
            //read the byte[] of an individual BTHBEntry
            m_data = br.ReadBytes(BTHBEntry.EntrySize);
            //read the address of the individual BTHBEntry
            m_address = br.ReadUInt64();
            //read the timestamp of the individual BTHBEntry
            m_timestamp = br.ReadUInt64();
            //read all the boolean flags into this ushort
            //going right to left read them into the appropriate variables 
            //that were read in with the previous statements 
            ushort flags = br.ReadUInt16();
            FlagREX = (flags & 1) > 0;
            flags >>= 1;
            FlagLMA = (flags & 1) > 0;
            flags >>= 1;
            FlagL = (flags & 1) > 0;
            flags >>= 1;
            FlagSU = (flags & 1) > 0;
            flags >>= 1;
            FlagSM = (flags & 1) > 0;
            flags >>= 1;
            FlagVM = (flags & 1) > 0;
            flags >>= 1;
            FlagD = (flags & 1) > 0;
            flags >>= 1;
            FlagPE = (flags & 1) > 0;
            flags >>= 1;
            FlagPG = (flags & 1) > 0;
            flags >>= 1;
            BGDark = (flags & 1) > 0;
            flags >>= 1;
            m_needDataHigh = (flags & 1) > 0;
            flags >>= 1;
            m_entryHigh = (flags & 1) > 0;
            // The tag is not stored in the stream; it is decoded again from the raw bytes.
            m_tag = (BTHB_ENTRY_TAG)(m_data[11] >> 4);
        }

        /// <summary>
        /// Shifts left after each flag, so EntryHigh, written first, ends at bit 11 and REX at bit
        /// 0, the exact order the reader constructor unpacks; changing only one side breaks the
        /// round trip. E.g. with only EntryHigh and REX set the ushort is 0x801.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            //all of the data that must be written out is included here
            bw.Write(m_data);
            bw.Write(m_address);
            bw.Write(m_timestamp);
            ushort flags = 0;
            //all the boolean variables are set to ushort
            //set from left to right go back and forth between setting a bull and left shifting
            if (m_entryHigh) flags++;
            flags <<= 1;
            if (m_needDataHigh) flags++;
            flags <<= 1;
            if (BGDark) flags++;
            flags <<= 1;
            if (FlagPG) flags++;
            flags <<= 1;
            if (FlagPE) flags++;
            flags <<= 1;
            if (FlagD) flags++;
            flags <<= 1;
            if (FlagVM) flags++;
            flags <<= 1;
            if (FlagSM) flags++;
            flags <<= 1;
            if (FlagSU) flags++;
            flags <<= 1;
            if (FlagL) flags++;
            flags <<= 1;
            if (FlagLMA) flags++;
            flags <<= 1;
            if (FlagREX) flags++;
            bw.Write(flags);
        }

        /// <summary>
        /// Serialized record size: 12 data bytes + 8 address bytes + 8 timestamp bytes + 2 flag
        /// bytes = 30.
        /// </summary>
        public static int Size
        {
            get
            {
                return EntrySize + 18;
            }
        }

        public ulong Address
        {
            get
            {
                return m_address;
            }
        }

        public bool EntryHigh
        {
            get
            {
                return m_entryHigh;
            }
        }

        public byte[] Data
        {
            get
            {
                return m_data;
            }
        }

        public bool NeedDataHigh
        {
            get
            {
                return m_needDataHigh;
            }
        }

        /// <summary>
        /// Sets a change flag when the matching bit of byte 10 or 11 differs from prevEntry, using
        /// the same positions as the REX through PG getters. Flags are only set here, never
        /// cleared, so a flag already true stays true. E.g. a previous byte 10 of 0x08 and a
        /// current byte 10 of 0x00 sets FlagREX.
        /// </summary>
        public void MarkDifferences(BTHBEntry prevEntry)
        {
            BGDark = !prevEntry.BGDark;
            byte[] prevData = prevEntry.Data;
            if ((m_data[10] & 0x8) != (prevData[10] & 0x8)) FlagREX = true;
            if ((m_data[10] & 0x10) != (prevData[10] & 0x10)) FlagLMA = true;
            if ((m_data[10] & 0x20) != (prevData[10] & 0x20)) FlagL = true;
            if ((m_data[10] & 0x40) != (prevData[10] & 0x40)) FlagSU = true;
            if ((m_data[10] & 0x80) != (prevData[10] & 0x80)) FlagSM = true;

            if ((m_data[11] & 0x1) != (prevData[11] & 0x1)) FlagVM = true;
            if ((m_data[11] & 0x2) != (prevData[11] & 0x2)) FlagD = true;
            if ((m_data[11] & 0x4) != (prevData[11] & 0x4)) FlagPE = true;
            if ((m_data[11] & 0x8) != (prevData[11] & 0x8)) FlagPG = true;
        }

        public BTHB_ENTRY_TAG Tag
        {
            get { return m_tag; }
        }

        /// <summary>
        /// Maps the tag to a fixed label; any tag not listed gives an empty string.
        /// </summary>
        public string Comment
        {
            get
            {
                string comment = "";
                if (m_tag == BTHB_ENTRY_TAG.TRACE_START) comment = "Trace Start";
                else if (m_tag == BTHB_ENTRY_TAG.BIT_MAP) comment = "Conditional Branch Bit Map";
                else if (m_tag == BTHB_ENTRY_TAG.UNCOND_BRANCH) comment = "JMP, CALL, RET, SYSCALL, or SYSRET";
                else if (m_tag == BTHB_ENTRY_TAG.INSTBRKPT_EXP) comment = "Instruction Breakpoint, Exceptions";
                else if (m_tag == BTHB_ENTRY_TAG.INTERRUPT) comment = "INTR, NMI, INT, INTO, BOUND, or INT3";
                else if (m_tag == BTHB_ENTRY_TAG.IRET) comment = "IRET";
                else if (m_tag == BTHB_ENTRY_TAG.SYS_INTERRUPT) comment = "System Management Interrupt";
                else if (m_tag == BTHB_ENTRY_TAG.RSM) comment = "RSM";
                else if (m_tag == BTHB_ENTRY_TAG.REG_LOAD) comment = "Register Load";                
                else if (m_tag == BTHB_ENTRY_TAG.USER_LABEL) comment = "User Supplied Trace Message";
                else if (m_tag == BTHB_ENTRY_TAG.TSC) comment = "Time Stamp Counter (63:00)";
                else if (m_tag == BTHB_ENTRY_TAG.DATABRKPT) comment = "Data Breakpoints";
                else if (m_tag == BTHB_ENTRY_TAG.RESERVED_1) comment = "Reserved";
                else if (m_tag == BTHB_ENTRY_TAG.RESERVED_2) comment = "Reserved";
                else if (m_tag == BTHB_ENTRY_TAG.RESERVED_3) comment = "Reserved";
                else if (m_tag == BTHB_ENTRY_TAG.RESERVED_4) comment = "Reserved";
                else comment = "";

                return comment;
            }
        }

        /// <summary>
        /// Only the first set after construction takes effect; every later set is ignored.
        /// </summary>
        public ulong Timestamp
        {
            get
            {
                return m_timestamp;
            }
            set
            {
                if(!m_setTimestamp)
                {
                    m_timestamp = value;
                    m_setTimestamp = true;
                }
            }
        }

        public ulong LogicalAddress
        {
            get
            {
                // Bytes 0–7 as one 64-bit value, in the machine byte order that BitConverter uses.
                return BitConverter.ToUInt64(m_data, 0); 
            }
        }

        public UInt16 Selector
        { 
            get 
            {
                // Selector in little-endian order from bytes 8 and 9; e.g. byte 8 = 0x10 and byte
                // 9 = 0x02 gives 0x0210.
                UInt16 selector = (UInt16)((m_data[9] << 8) + m_data[8]);                
                return selector; 
            } 
        }

        public byte NotUsed
        {
            get
            {
                // Low three bits of byte 10. Bits 3–7 of byte 10 are REX, LMA, L, SU and SM, and
                // the low nibble of byte 11, under the tag nibble, holds VM, D, PE and PG.
                return (byte)(m_data[10] & 0x7);
            }
        }
        public int PG
        {
            get 
            {
                return HDTUtilities.GetBit(m_data[11], 3); 
            }
        }

        public byte PE
        {
            get
            {
                return HDTUtilities.GetBit(m_data[11], 2);
            }
        }

        public int D 
        {
            get
            {
                return HDTUtilities.GetBit(m_data[11], 1);
            }
        }
        public int VM
        {
            get
            {
                return HDTUtilities.GetBit(m_data[11], 0);
            }
        }
        public int SM
        {
            get
            {
                return HDTUtilities.GetBit(m_data[10], 7);
            }
        }
        public int SU
        {
            get
            {
                return HDTUtilities.GetBit(m_data[10], 6);
            }
        }
        public int L
        {
            get
            {
                return HDTUtilities.GetBit(m_data[10], 5);
            }
        }
        public int LMA
        {
            get
            {
                return HDTUtilities.GetBit(m_data[10], 4);
            }
        }
        public int REX
        {
            get
            {
                return HDTUtilities.GetBit(m_data[10], 3);
            }
        }

        /// <summary>
        /// Overlaps the bits that NotUsed, REX through SM, and VM also decode.
        /// </summary>
        public int InterruptVector
        {
            get
            {
                // Bit 0 of byte 11 is bit 8 above byte 10, e.g. byte 10 = 0x0E with that bit set
                // gives 0x10E, so the result ranges 0 to 0x1FF.
                return ((m_data[11] & 0x1) << 8) + m_data[10];
            }
        }
    }
}
