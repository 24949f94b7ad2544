/*
 * Reads and writes a register indirectly through PCI configuration space, using I/O port 0xCF8 to
 * select a config register and 0xCFC to move its 32-bit data, for the target chosen by m_cpuMask.
 * Each access uses the config register at offset 0x98 to carry the index (Address) and the one at
 * 0x9C to carry the data, and the success result is bit 31 of the value read back from 0x98. The
 * Perl methods emit most of the same port sequence as script text instead of performing it.
 */
using System;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Registers
{
    [Serializable]
    public class DctRegister : Register
    {
        /// <summary>
        /// Added to 24 to form the value placed at bit 11 of every config address this class
        /// builds; set once in the constructor.
        /// </summary>
        private int m_nodeIndex;

        public DctRegister(RegisterData regData, int nodeIndex, ulong cpuMask)
            : base(regData, cpuMask, false)
        {
            m_nodeIndex = nodeIndex;
        }

        public override bool ExecuteWrite()
        {
            bool bRetVal = false;

            try
            {
                // For node 0 this is 24 << 11 = 0xC000, which in the standard 0xCF8 layout falls
                // in the device field (bits 15:11) as device 24.
                ulong bus = (ulong)(24 + m_nodeIndex) << 11;
                // The index written for a write has bit 30 set; the read path writes Address
                // without it.
                ulong index = Address | 0x40000000;
                ulong pciAddr;

            	// Bit 31 enables the config cycle and 0x200 selects function 2; the mask clears
            	// offset bits 7:2 before 0x9C is OR-ed in. With node 0 the result is 0x8000C29C,
            	// and 0x8000C298 for offset 0x98.
            	pciAddr = 0x80000000 | bus | 0x200;
            	pciAddr &= 0xFFFFFF03;
            	pciAddr |= 0x9C;

                // The data goes to 0x9C before the index goes to 0x98, so the index write is the
                // last step of the update.
                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, pciAddr);
                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32, Value);

                pciAddr = (uint)(0x80000000 | bus | 0x200);
            	pciAddr &= 0xFFFFFF03;
            	pciAddr |= 0x98;

                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, pciAddr);
                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32, index);

                // Reading 0x98 back gives the status word that decides the result.
                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, pciAddr);
                ulong dctCtrl = JTagLib.Current.HDT_Read(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32);

                // False when bit 31 is clear, but no warning code is set in that case.
                if ((dctCtrl & 0x80000000) > 0)
                    bRetVal = true;
                else
                    bRetVal = false;
            }
            catch (Exception ex)
            {
                // Any exception from the port calls is logged, OR-ed into m_warningCode as
                // ACCESS_ERROR so earlier flags stay, and reported as false.
                Logger.log.Error(ex.Message, ex);
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                return false;
            }

            return bRetVal;
        }

        internal override bool ExecuteRead()
        {
            bool bRetVal = false;

            try
            {
                ulong bus = (ulong)(24 + m_nodeIndex) << 11;

                ulong pciAddr;

            	pciAddr = 0x80000000 | bus | 0x200;
            	pciAddr &= 0xFFFFFF03;
            	pciAddr |= 0x98;

                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, pciAddr);
                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32, Address);

                pciAddr = 0x80000000 | bus | 0x200;
            	pciAddr &= 0xFFFFFF03;
            	pciAddr |= 0x98;

                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, pciAddr);
                ulong dctCtrl = JTagLib.Current.HDT_Read(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32);

            	pciAddr = 0x80000000 | bus | 0x200;
            	pciAddr &= 0xFFFFFF03;
            	pciAddr |= 0x9C;

                JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, pciAddr);
                // Value is stored from the data register even when the status bit is clear; only
                // the return value tells the caller.
                Value = JTagLib.Current.HDT_Read(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32);

                if ((dctCtrl & 0x80000000) > 0)
                    bRetVal = true;
                else
                    bRetVal = false;
            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message, ex);
                m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                return false;
            }
            
            return bRetVal;
        }

        #region Perl

        public override string GetPerlCodeWrite(string hexString)
        {
            string strRetVal = "";
            // Padding to 16 hex digits lets the first and last 8 characters split into 32-bit
            // halves, so "1234" gives value_hi 0 and value_lo 0x1234. A non-hex character makes
            // Convert.ToUInt64 throw.
            hexString = hexString.PadLeft(16, '0');
            // Nothing is emitted when the register is not writable, so the result can be empty.
            if (WriteAccess())
            {
                strRetVal += "# Begin writing " + Name + Environment.NewLine;
                ulong bus = (ulong)(24 + m_nodeIndex) << 11;
                ulong shadowIndex = Address | 0x40000000;
                ulong pciAddr;

            	pciAddr = 0x80000000 | bus | 0x200;
            	pciAddr &= 0xFFFFFF03;
            	pciAddr |= 0x9C;

                ulong value_hi = Convert.ToUInt64(hexString.Substring(0, 8), 16);
                ulong value_lo = Convert.ToUInt64(hexString.Substring(8, 8), 16);

                strRetVal += "$retStatus=0;" + Environment.NewLine;
                // The lines follow ExecuteWrite's order: select 0x9C, write the data halves,
                // select 0x98, then write the index with bit 30 set. The 0xCF8 lines pass
                // ValueSizeInBits as the width while the 0xCFC lines pass 32.
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_io32 0x0, 0xCF8, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, 0, ValueSizeInBits, 0, pciAddr);
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_io32 0x0, 0xCFC, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, 0, 32, value_hi, value_lo);

                pciAddr = 0x80000000 | bus | 0x200;
            	pciAddr &= 0xFFFFFF03;
            	pciAddr |= 0x98;

                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_io32 0x0, 0xCF8, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, 0, ValueSizeInBits, 0, pciAddr);
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_io32 0x0, 0xCFC, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, 0, 32, value_hi, shadowIndex);
                strRetVal += "# End writing " + Name + Environment.NewLine;
            }
            return strRetVal;
        }

        public override string GetPerlCodeRefresh()
        {
            string strRetVal = "";
            // Emits ExecuteRead's sequence without the status read: index Address to 0x98, select
            // 0x9C, and read the data into $val_hi and $val_lo, which the escaped \$ passes as
            // Perl references.
            if (ReadAccess())
            {
                strRetVal += "# Begin writing " + Name + Environment.NewLine;
                ulong bus = (ulong)(24 + m_nodeIndex) << 11;
                ulong shadowIndex = Address;
                ulong pciAddr;

            	pciAddr = 0x80000000 | bus | 0x200;
            	pciAddr &= 0xFFFFFF03;
            	pciAddr |= 0x98;

                strRetVal += "$val_hi=0; $val_lo=0; $retStatus=0;" + Environment.NewLine;
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_io32 0x0, 0xCF8, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, 0, ValueSizeInBits, 0, pciAddr);
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_io32 0x0, 0xCFC, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, 0, 32, 0, shadowIndex);

            	pciAddr = 0x80000000 | bus | 0x200;
            	pciAddr &= 0xFFFFFF03;
            	pciAddr |= 0x9C;

                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::write_io32 0x0, 0xCF8, {2}, 0x{3:x8}, 0x{4:x8};" +
                		Environment.NewLine, 0, 0, ValueSizeInBits, 0, pciAddr);
                strRetVal +=
                	string.Format(
                		"$retStatus = hdtPerl::read_io32 0x0, 0xCFC, {2}, \\${3}, \\${4};" + Environment.NewLine,
                		0, 0, 32, "val_hi", "val_lo");
                strRetVal += "# End writing " + Name + Environment.NewLine;
            }
            return strRetVal;
        }

        #endregion
    }
}
