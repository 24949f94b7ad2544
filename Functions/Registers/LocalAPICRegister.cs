/*
 * Reads and writes a register at a memory-type address formed from its own Address plus a base
 * taken from another register, m_apicBase, masked to a 4 KiB boundary. Before each access it sets
 * a second helper register, m_physAddr, to 0 and writes it to the target. Both helpers are looked
 * up by fixed IDs in the constructor. If either is missing, the execute methods do nothing and
 * return false. The Perl methods emit the same two steps as script text.
 */
using System;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Registers
{
    [Serializable]
    public class LocalAPICRegister : Register
    {
        private Register m_physAddr;
        private Register m_apicBase;

        /// <summary>
        /// RegByID results are stored as they are; a missing ID leaves the field null, which the
        /// execute methods check.
        /// </summary>
        public LocalAPICRegister(RegisterData regData, RegisterList regList, ulong cpuMask)
            : base(regData, cpuMask, false)
        {
            // Note: We know what the register ids are because we are Processor family specific.
            m_physAddr = regList.RegByID("2000000001C");
            m_apicBase = regList.RegByID("3000000001B");
        }

        internal override bool ExecuteRead()
        {
            if ((m_physAddr != null) && (m_apicBase != null))
            {
                // Apply our constant to get the actual LAPIC address.
                m_physAddr.Value = 0;
                // The helper's zero value is written to the target before the address is computed
                // and the read is issued.
                m_physAddr.WriteTarget();
                // Clearing the low 12 bits of the base and adding Address gives the access
                // address; base 0x12345ABC with Address 0x30 gives 0x12345030. The base register's
                // current Value is used without reading it here first.
                ulong finalOffset = Address + (m_apicBase.Value & 0xfffff000);

                try
                {
                    // Execute the Read.
                    Value = JTagLib.Current.HDT_Read(m_cpuMask, JTagLibWrapper.ADDRTYPE_MEM, finalOffset,
                                                     (byte)ValueSizeInBits);
                }
                catch (Exception)
                {
                    // A failed memory access ORs ACCESS_ERROR into m_warningCode and returns
                    // false; unlike DctRegister, nothing is logged.
                    m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                    return false;
                }

                return true;
            }

            // A null helper returns false without setting any warning code.
            return false;
        }

        public override bool ExecuteWrite()
        {
            if ((m_physAddr != null) && (m_apicBase != null))
            {
                // Apply our constant to get the actual LAPIC address.
                m_physAddr.Value = 0;
                m_physAddr.WriteTarget();
                ulong finalOffset = Address + (m_apicBase.Value & 0xfffff000);

                try
                {
                    // The width passed is ValueSizeInBits cast to a byte, as in the read.
                    JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_MEM, finalOffset,
                        (byte)ValueSizeInBits, Value);
                }
                catch (Exception)
                {
                    m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                    return false;
                }

                return true;
            }

            return false;
        }

        #region Perl

        public override string GetPerlCodeRefresh()
        {
            string strRetVal = "";
            // Unlike the execute methods, this does not check the helpers for null. The script
            // first writes zeros to m_physAddr's address, split into high and low 32 bits, then
            // reads the computed address into $val_hi and $val_lo. The offset uses m_apicBase's
            // Value at the time the text is generated.
            if (ReadAccess())
            {
                strRetVal += "# Begin writing " + m_physAddr.Name + Environment.NewLine;
                ulong hi = m_physAddr.Address >> 32;
                ulong lo = m_physAddr.Address & 0xffffffff;
                strRetVal += "$retStatus=0;" + Environment.NewLine;
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, hi, lo, m_physAddr.ValueSizeInBits, 0, 0);
                strRetVal += "# End writing " + m_physAddr.Name + Environment.NewLine;
                strRetVal += "# Begin reading " + Name + Environment.NewLine;
                ulong finalOffset = Address + (m_apicBase.Value & 0xfffff000);
                hi = finalOffset >> 32;
                lo = finalOffset & 0xffffffff;
                strRetVal += "$val_hi=0; $val_lo=0; $retStatus=0;" + Environment.NewLine;
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::read_msr32 0x{0:x8}, 0x{1:x8}, {2}, \\${3}, \\${4};" +
                		Environment.NewLine, hi, lo, ValueSizeInBits, "val_hi", "val_lo");
                strRetVal += "# End reading " + Name + Environment.NewLine;
            }
            return strRetVal;
        }

        public override string GetPerlCodeWrite(string hexString)
        {
            string strRetVal = "";
            // Padding to 16 hex digits splits the value into two 32-bit halves, so "ABC" gives
            // value_hi 0 and value_lo 0xABC.
            hexString = hexString.PadLeft(16, '0');
            if (WriteAccess())
            {
                strRetVal += "# Begin writing " + m_physAddr.Name + Environment.NewLine;
                ulong hi = m_physAddr.Address >> 32;
                ulong lo = m_physAddr.Address & 0xffffffff;
                strRetVal += "$retStatus=0;" + Environment.NewLine;
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, hi, lo, m_physAddr.ValueSizeInBits, 0, 0);
                strRetVal += "# End writing " + m_physAddr.Name + Environment.NewLine;

                strRetVal += "# Begin writing " + Name + Environment.NewLine;
                ulong finalOffset = Address + (m_apicBase.Value & 0xfffff000);
                hi = finalOffset >> 32;
                lo = finalOffset & 0xffffffff;
                ulong value_hi = Convert.ToUInt64(hexString.Substring(0, 8), 16);
                ulong value_lo = Convert.ToUInt64(hexString.Substring(8, 8), 16);
                strRetVal += "$retStatus=0;" + Environment.NewLine;
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_msr32 0x{0:x8}, 0x{1:x8}, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, hi, lo, ValueSizeInBits, value_hi, value_lo);
                strRetVal += "# End writing " + Name + Environment.NewLine;
            }
            return strRetVal;
        }

        #endregion
    }
}
