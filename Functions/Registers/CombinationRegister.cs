using System;
using System.Collections;

namespace LANLETRA.HDT.Functions.Registers
{
    /// <summary>
    /// Presents an ordered list of registers as one wide register, with comboRegs[0] holding the
    /// most significant bits and the last element the least significant.
    /// </summary>
    [Serializable]
    internal class CombinationRegister : Register
    {
        private Register[] comboRegs;
        private int        m_batchElementCount = 0;

        public CombinationRegister(CombinationRegisterData regData, ArrayList comboRegisters, ulong cpuMask, bool hasSlave)
            : base(regData, cpuMask, hasSlave)
        {
            // Every element of comboRegisters must be a Register; the "as" cast yields null for
            // anything else, and the next line then throws.
            comboRegs = new Register[comboRegisters.Count];

            for (int i = 0; i < comboRegisters.Count; i++)
            {
                comboRegs[i] = comboRegisters[i] as Register;
                // Sums the children's batch counts, but BatchElementCount reports
                // comboRegs.Length, so this total is never returned.
                m_batchElementCount += comboRegs[i].BatchElementCount;
            }
        }

        internal override bool ExecuteRead()
        {
            // Every child is attempted even after a failure, and the combined status is marked
            // refreshed whether or not all reads succeeded.
            bool bRet = true;

            // Execute the reads in reverse order.
            for (int i = comboRegs.Length - 1; i >= 0; i--)
            {
                //To avoid locking all the registers due to one failure 
                if (!comboRegs[i].ExecuteRead())
                {
                    bRet = false;
                }
            }

            // Set unconditionally, so a partial read failure still shows as REFRESHED; only the
            // return value reports it.
            m_regStatus = VALUE_STATUS.REFRESHED;

            return bRet;
        }

        public override bool ExecuteWrite()
        {
            bool bRet = true;

            // Execute the writes in reverse order.
            for (int i = comboRegs.Length - 1; i >= 0; i--)
            {
                //To avoid locking all the registers due to one failure 
                if (!comboRegs[i].ExecuteWrite())
                {
                    bRet = false;
                }
            }

            // Set unconditionally, like the read path; the return value is the only sign that a
            // child write failed.
            m_regStatus = VALUE_STATUS.WRITTEN;

            return bRet;
        }

        /// <summary>
        /// Each child contributes exactly one element, so the list length equals comboRegs.Length
        /// and SetBatchElements expects the same count back.
        /// </summary>
        public override ArrayList GetBatchElements(byte operationType)
        {
            // always return in order of LSB to MSB register
            ArrayList elementList = new ArrayList();

            // in linux, the batch element was reversed.
            for (int i = comboRegs.Length - 1; i >= 0; i--)
            {
                // Uses the singular GetBatchElement, so a child needing more than one batch
                // element still adds only one here.
                elementList.Add(comboRegs[i].GetBatchElement(operationType));
            }
            return elementList;
        }

        public override void SetBatchElements(ArrayList be)
        {
            // Marked refreshed before the count check, so a mismatched list still leaves the state
            // REFRESHED without changing any child.
            m_regStatus = VALUE_STATUS.REFRESHED;

            // the batch element is always in order of highest to lowest register
            if (be.Count == comboRegs.Length)
            {
                // Element k came from comboRegs[Length-1-k], so child i takes the element at index
                // Length-1-i. With 3 registers, child 0 takes element 2.
                for (int i = 0; i < comboRegs.Length; i++)
                {
                    // in linux, the order was reversed because the Set/GetBatchElements was reversed
                    comboRegs[i].SetBatchElements(be.GetRange((comboRegs.Length - 1) - i, 1));
                }
            }
            else
            {
                // With a mismatched count no child is updated at all.
                Logger.log.Error("Attempting to write batch elements not equal to # of regs");
            }

        }

        /// <summary>
        /// One element per child, matching what GetBatchElements produces.
        /// </summary>
        public override int BatchElementCount
        {
            get
            {
                // we need the size of all the combo registers
                return comboRegs.Length;
            }
        }


        public override VALUE_STATUS DataState
        {
            get { return m_regStatus; }
        }

        #region Perl

        public override string GetPerlCodeRefresh()
        {
            string strRetVal = "";

            // Iterate registers LSB->MSB
            for (int i = comboRegs.Length - 1; i >= 0; i--)
            {
                strRetVal += comboRegs[i].GetPerlCodeRefresh() + Environment.NewLine;
            }

            return strRetVal;
        }

        public override string GetPerlCodeWrite(string hexString)
        {
            string strRetVal = "";
            // make sure that we're not going to become too short for Perl write_msr w/RW mask
            hexString = hexString.PadLeft(ValueSizeInBits / 4, '0');
            // idx counts hex characters already consumed from the right end of hexString.
            int idx = 0;
            try
            {
                // Iterate LSB->MSB
                for (int i = comboRegs.Length - 1; i >= 0; i--)
                {
                    // Grab only enough string as necessary to write the next register
                    int regChars = comboRegs[i].ValueSizeInBits / 4;
                    // Takes regChars digits ending idx characters from the right. For children of
                    // 32 and 64 bits with "0123456789ABCDEF01234567", the 64-bit child gets
                    // "89ABCDEF01234567" and the 32-bit child gets "01234567".
                    string tmpVal = hexString.Substring(hexString.Length - idx - regChars, regChars);
                    strRetVal += comboRegs[i].GetPerlCodeWrite(tmpVal) + Environment.NewLine;
                    idx += comboRegs[i].ValueSizeInBits / 4;
                }
            }
            catch
            {
                // Any failure, such as a child width that leaves too few characters, discards all
                // lines already built and returns an empty script.
                return "";
            }

            return strRetVal;
        }

        #endregion

        #region Members

        // walk the combo registers from lsb->msb to get the bit value
        public override ulong GetBitsValue(int startBit, int endBit)
        {
            // bitPos is where the next child's bits land in the result; startBit and endBit are
            // rebased to each child as the walk moves toward the MSB.
            int bitPos = 0;
            ulong bitVal = 0;
            for (int i = comboRegs.Length - 1; i >= 0; i--)
            {
                // handle the special case where the endBit falls in the current register
                if (endBit < comboRegs[i].ValueSizeInBits)
                {
                    // Example: children of 32 bits (MSB) and 32 bits (LSB), bits 28..35. The LSB
                    // child gives bits 28..31 at bitPos 0, bitPos becomes 4, and the range rebases
                    // to 0..3 in the MSB child, which is shifted left by 4.
                    bitVal += comboRegs[i].GetBitsValue(startBit, endBit) << bitPos;
                    return bitVal;
                }

                // since we're going from right to left, we need to move the end bit accordingly
                endBit -= comboRegs[i].ValueSizeInBits;

                // handle the case where the Start Bit falls in this register
                if (startBit < comboRegs[i].ValueSizeInBits)
                {
                    // get what bits we can in this register, and adjust the Start bit relative to the next register.
                    bitVal += comboRegs[i].GetBitsValue(startBit, (comboRegs[i].ValueSizeInBits - 1)) << bitPos;
                    // since we're concatentating bits to the following register, we need to adjust where the new registers are placed
                    bitPos += comboRegs[i].ValueSizeInBits - startBit;
                    // since we have no specified the start bit for the combo register, move it back to the beginning of the following register
                    startBit = 0;
                }
                else
                {
                    // The range starts above this child; skip its width entirely.
                    startBit -= comboRegs[i].ValueSizeInBits;
                }
            }
            // Reached only when endBit exceeds the total width of all children.
            Logger.log.Error("Unable to access the bits in the ComboRegs");
            return 0;
        }

        // walk the combo registers from lsb->msb to set the bit value
        public override ulong SetBitsValue(int startBit, int endBit, ulong bitsValue)
        {
            // Mirrors GetBitsValue: bitsValue is shifted right by bitPos so each child receives
            // its own slice starting at bit 0.
            int bitPos = 0;
            // Marked dirty before the walk, so even an out-of-range request that changes nothing
            // leaves the state DIRTY.
            m_regStatus = VALUE_STATUS.DIRTY;
            for (int i = comboRegs.Length - 1; i >= 0; i--)
            {
                // handle the special case where the endBit falls in the current register
                if (endBit < comboRegs[i].ValueSizeInBits)
                {
                    // Returns only the value reported by the child holding endBit, not a combined
                    // result.
                    return comboRegs[i].SetBitsValue(startBit, endBit, bitsValue >> bitPos);
                }

                // since we're going from right to left, we need to move the end bit accordingly
                endBit -= comboRegs[i].ValueSizeInBits;

                // handle the case where the Start Bit falls in this register
                if (startBit < comboRegs[i].ValueSizeInBits)
                {
                    // get what bits we can in this register, and adjust the Start bit relative to the next register.
                    comboRegs[i].SetBitsValue(startBit, (comboRegs[i].ValueSizeInBits - 1), bitsValue >> bitPos);
                    // since we're concatentating bits to the following register, we need to adjust where the new registers are placed
                    bitPos += comboRegs[i].ValueSizeInBits - startBit;
                    // since we have no specified the start bit for the combo register, move it back to the beginning of the following register
                    startBit = 0;
                }
                else
                {
                    startBit -= comboRegs[i].ValueSizeInBits;
                }
            }
            // Reached only when endBit exceeds the total width of all children; children below it
            // may already have been changed.
            Logger.log.Error("Unable to access the bits in the ComboRegs");
            return 0;
        }

        // Return the value of the combo register as a ulong.  This will truncate the MSBits of the combo register if the value
        // is too large to fit in the variable.
        public override ulong Value
        {
            get
            {
                // Keeps only the last 16 hex digits, so a combination wider than 64 bits loses its
                // high bits in this conversion.
                string strVal = StrValue;
                if (strVal.Length > 16)
                {
                    strVal = strVal.Substring(strVal.Length - 16);
                }
                return Convert.ToUInt64(strVal, 16);
            }
            set
            {
                // "X" formatting has no leading zeros; the StrValue setter pads the result back to
                // full width.
                StrValue = value.ToString("X");
            }
        }

        public override string StrValue
        {
            get
            {
                string strRetVal = "";
                // combining the registers with String.Format ensures the width and leading zeroes for each individual register value
                foreach (Register reg in comboRegs)
                {
                    // Each child is zero-padded to its own width so the concatenation lines up by
                    // position. A 32-bit child holding 0x1A contributes "0000001A".
                    strRetVal +=
                        string.Format("{0:X" + reg.ValueSizeInBits / 4 + "}", reg.Value);
                }
                return strRetVal;
            }
            set
            {
                // A value longer than the full width is not truncated, so children read the
                // leftmost characters and the extra low digits are ignored.
                string strVal = value.PadLeft(ValueSizeInBits / 4, '0');
                int startIdx = 0;
                // break the string value up into the size of its component registers
                foreach (Register reg in comboRegs)
                {
                    // Children are filled MSB-first, in the same order StrValue get concatenates
                    // them.
                    reg.StrValue = strVal.Substring(startIdx, reg.ValueSizeInBits / 4);
                    startIdx += reg.ValueSizeInBits / 4;
                }

                m_regStatus = VALUE_STATUS.DIRTY;
            }
        }

        public override string XORValue
        {
            get
            {
                // combining the registers with String.Format ensures the width and leading zeroes for each individual register value
                bool hasXOR = false;
                string strRetVal = "";
                foreach (Register reg in comboRegs)
                {
                    // A child without an XOR value contributes zeros of its width so later
                    // children keep their positions.
                    if (reg.XORValue != null)
                    {
                        hasXOR = true;
                        strRetVal += reg.XORValue;
                    }
                    else
                    {
                        strRetVal += string.Format("{0:X" + reg.ValueSizeInBits / 4 + "}", 0);
                    }
                }
                if (!hasXOR)
                {
                    // null, not a string of zeros, means no child has an XOR value.
                    strRetVal = null;
                }
                return strRetVal;
            }
        }

        #endregion
    }
}
