/*
 * Reads and writes an I/O APIC register through a memory-mapped select/window pair: the register
 * index (Address) is written to IORegSel, then the data moves at IORegSel + 0x10. Init builds the
 * bit-field layout when the object is constructed. ExecuteRead and ExecuteWrite make the live
 * accesses through JTagLib. The two Perl methods emit the same select-then-window sequence as
 * script text instead of running it. IORegSel must be set before any access, because every method
 * reads it.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.Functions.Registers
{
    /// <summary>
    /// An I/O APIC register reached indirectly: its index (Address) is written to IORegSel, then
    /// data moves through the window at IORegSel + 0x10.
    /// </summary>
    [Serializable]
    public class IOAPICRegister : Register
    {
        /// <summary>
        /// Offset of the data window from the select register; for example, IORegSel 0x1000 gives a
        /// window at 0x1010.
        /// </summary>
        private const ulong AddOffset = 0x10;

        /// <summary>
        /// Starts at 0 until the IORegSel setter is called, so accesses made before that go to
        /// address 0 and 0x10.
        /// </summary>
        private ulong m_ioRegSel;
        public ulong IORegSel
        {
            get { return m_ioRegSel; }
            set { m_ioRegSel = value; }
        }

        public IOAPICRegister(RegisterData regData, ulong cpuMask)
            : base(regData, cpuMask, false)
        {
            Init();
        }

        private void Init()
        {
            ArrayList regFields = new ArrayList();
            // FieldRec(start, end) gives the bit range; fields at 12 and 14 are built with a first
            // argument of 1 where the others use 0.
            regFields.Add(new FieldRec(0, "Interrupt Vector", 0, 7, 30));
            regFields.Add(new FieldRec(0, "Delivery Mode", 8, 10, 30));
            regFields.Add(new FieldRec(0, "Destination Mode", 11, 11, 30));
            regFields.Add(new FieldRec(1, "Delivery Status", 12, 12, 30));
            regFields.Add(new FieldRec(0, "Interupt Input Pin Polarity", 13, 13, 30));
            regFields.Add(new FieldRec(1, "Remote IRR", 14, 14, 30));
            regFields.Add(new FieldRec(0, "Trigger Mode", 15, 15, 30));
            regFields.Add(new FieldRec(0, "Interupt Mask", 16, 16, 30));
            regFields.Add(new FieldRec(0, "Destination Field", 56, 63, 30));

            AddRegFields(regFields);
        }


        internal override bool ExecuteRead()
        {
            try
            {
                ulong addr = m_ioRegSel + AddOffset;
                // The select must be written before the data window is touched; reversing these
                // calls reaches whatever index was selected before.
                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_MEM, m_ioRegSel, 32, Address);
                // Only 32 bits are read, so Destination Field (bits 56..63) is never filled by
                // this read.
                Value = JTagLib.Current.HDT_Read(m_cpuMask, JTagLibWrapper.ADDRTYPE_MEM, addr, 32);
            }
            catch (Exception)
            {
                // OR-ing keeps any earlier warning bits; the exception itself is discarded, and
                // the caller sees only false and this flag.
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                return false;
            }

            return true;
        }

        public override bool ExecuteWrite()
        {
            // A plain ulong addition, so an IORegSel within 0x10 of the top of the range wraps
            // around silently.
            ulong addr = m_ioRegSel + AddOffset;

            try
            {
                // Selects before writing data, in the same order as ExecuteRead; the value in
                // Value goes to whichever index was last selected.
                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_MEM, m_ioRegSel, 32, Address);
                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_MEM, addr, 32, Value);
            }
            catch (Exception)
            {
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                return false;
            }

            return true;
        }

        #region Perl

        public override string GetPerlCodeRefresh()
        {
            string strRetVal = "";
            // When the register is not readable, an empty string is returned and no script lines
            // are produced.
            if (ReadAccess())
            {
                strRetVal += "# Begin reading " + Name + Environment.NewLine;
                ulong addr = m_ioRegSel + AddOffset;
                // value_hi and value_lo are computed but never emitted; the script reads into
                // $val_hi and $val_lo instead.
                ulong value_hi = Value >> 32;
                ulong value_lo = Value & 0xffffffff;
                strRetVal += "$val_hi=0; $val_lo=0; $retStatus=0;" + Environment.NewLine;
                // Emits the select step, with IORegSel as the low address word and Address as the
                // low data word; both high words are 0.
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, m_ioRegSel, 32, 0, Address);
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::read_msr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}, \\${4};" +
                		Environment.NewLine, 0, addr, 32, "val_hi", "val_lo");
                strRetVal += "# End reading " + Name + Environment.NewLine;
            }
            return strRetVal;
        }

        public override string GetPerlCodeWrite(string hexString)
        {
            string strRetVal = "";
            // Padding to 16 digits lets both fixed 8-character substrings succeed. For example,
            // "1F" becomes "000000000000001F", giving value_hi 0 and value_lo 0x1F. Input longer
            // than 16 digits is split at the wrong place.
            hexString = hexString.PadLeft(16, '0');
            if (WriteAccess())
            {
                strRetVal += "# Begin writing " + Name + Environment.NewLine;

                ulong addr = m_ioRegSel + AddOffset;
                ulong value_hi = Convert.ToUInt64(hexString.Substring(0, 8), 16);
                ulong value_lo = Convert.ToUInt64(hexString.Substring(8, 8), 16);
                strRetVal += "$retStatus=0;" + Environment.NewLine;
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, m_ioRegSel, 32, 0, Address);
                // The script writes the parsed hexString, not the object's current Value, which is
                // what ExecuteWrite sends.
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, addr, 32, value_hi, value_lo);
                strRetVal += "# End writing " + Name + Environment.NewLine;
            }
            return strRetVal;
        }

        #endregion
    }
}
