/*
 * Holds a bit field of whole bytes, built from a hex string, with the least significant byte first
 * in m_data. Hex text goes in through Initialize, and reads back through HexValue. Fields of up to
 * 64 bits are read and written by inclusive bit index through GetBits and SetBits, where bit 0 is
 * the low bit of m_data[0]. Each public method splits its range into per-byte pieces and hands
 * them to the private byte-level GetBits and SetBits helpers. XORData and GetDontCareValue combine
 * two instances, and serialization keeps only the byte array.
 */
using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Functions.DataType
{
    [Serializable]
    public class HDTData : ISerializable
    {
        private byte[] m_data;

        public HDTData(string hexData)
        {
            // Each hex digit counts as 4 bits, so "ABC" asks for 12 bits, which rounds up to 2
            // bytes.
            Initialize(hexData, hexData.Length * 4);
        }

        public HDTData(string hexData, int bitSize)
        {
            Initialize(hexData, bitSize);
        }

        private void Initialize(string hexData, int bitSize)
        {
            // Rounds up to whole bytes, so BitSize is always a multiple of 8: a bitSize of 10
            // gives 2 bytes and a BitSize of 16.
            int numOfBytes = (bitSize + 8 - 1) / 8;
            m_data = new byte[numOfBytes];

            // Left-pads with zeros to two digits per byte. For example, "ABC" with 2 bytes becomes
            // "0ABC".
            if (hexData.Length < numOfBytes * 2)
            {
                string addZero = "";
                for (int i = 0; i < numOfBytes * 2 - hexData.Length; i++)
                {
                    addZero += "0";
                }

                hexData = addZero + hexData;
            }

            for (int i = 0; i < numOfBytes; i++)
            {
                // Byte i comes from the pair of characters counted from the right end, so "A00000"
                // gives m_data[0]=0x00 and m_data[2]=0xA0.
                m_data[i] = Convert.ToByte(hexData.Substring(numOfBytes * 2 - i * 2 - 2, 2), 16);
            }
        }

        /// <summary>
        /// Copies the array element by element, so the new instance never shares storage with its
        /// source.
        /// </summary>
        private HDTData(byte[] data)
        {
            m_data = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                m_data[i] = data[i];
            }
        }

        public string HexValue
        {
            get
            {
                string strVal = "";
                for (int i = m_data.Length - 1; i >= 0; i--)
                {
                    strVal += m_data[i].ToString("X2");
                }
                return strVal;
            }
        }

        public UInt64 Value
        {
            get { return GetBits(0, 63); }
            set { SetBits(value, 0, 63); }
        }

        public UInt64 GetBits(int startBit, int endBit)
        {
            UInt64 value = 0;
            // A range 64 or more bits wide is not read, and 0 comes back.
            if (endBit - startBit < 64)
            {
                if (endBit >= BitSize)
                {
                    endBit = BitSize - 1;
                }

                // Walks from the most significant byte down, shifting each piece in below the bits
                // already collected. For GetBits(4,11) on A00CD0, byte 1 gives 0xC, and byte 0
                // gives 0xD from bits 4..7, for a result of 0xCD = 205.
                for (int i = m_data.Length - 1; i >= 0; i--)
                {
                    if (endBit >= i * 8)
                    {
                        if (startBit > i * 8)
                        {
                            byte t = GetBits(m_data[i], (startBit - i * 8), (endBit - i * 8));
                            value = value << (endBit - startBit + 1);
                            value = value + t;
                            break;
                        }
                        else
                        {
                            byte t = GetBits(m_data[i], 0, (endBit - i * 8));
                            value = (value << 8) + t;
                            // The rest of the range now ends just below this byte, so the next
                            // lower byte is read from its top bit.
                            endBit = i * 8 - 1;
                        }
                    }
                }
            }
            return value;
        }

        public void SetBits(UInt64 bitsValue, int startBit, int endBit)
        {
            // count is the next bit of bitsValue to be placed. Bytes are filled from the lowest
            // one upward.
            int count = 0;
            for (int i = 0; i < m_data.Length; i++)
            {
                if (startBit < (i + 1) * 8)
                {
                    if (endBit < (i + 1) * 8)
                    {
                        byte t = GetBits(bitsValue, count, count + (endBit - startBit));
                        m_data[i] = SetBits(m_data[i], t, (startBit - i * 8), (endBit - i * 8));
                        break;
                    }
                    else
                    {
                        byte t = 0x00;
                        int next = count + 7;
                        if (count == 0)
                        {
                            // The first byte may start mid-byte, so it takes only enough bits to
                            // reach bit 7 of that byte. For SetBits(205,4,11), byte 0 gets the low
                            // nibble 0xD in bits 4..7, and byte 1 gets 0xC in bits 0..3.
                            next = (i + 1) * 8 - 1 - startBit;
                        }
                        t = GetBits(bitsValue, count, next);
                        m_data[i] = SetBits(m_data[i], t, (startBit - i * 8), (7));
                        count = next + 1;
                        startBit = (i + 1) * 8;
                    }
                }
            }
        }

        private byte GetBits(UInt64 val, int startBit, int endBit)
        {
            val = val >> startBit;

            byte c = 0xFF;

            // Builds a mask of (endBit-startBit+1) low ones. A width of 8 yields 0xFF after the
            // byte cast.
            c = (byte)(~(c << (endBit + 1 - startBit)));


            return (byte)((byte)val & c);

        }

        private byte SetBits(byte dest, byte bitsVal, int startBit, int endBit)
        {

            // b1 & b2 leaves ones only in bits startBit..endBit. Those bits are cleared in dest
            // and replaced by the low bits of bitsVal.
            byte b1 = (byte)(0xFF << startBit);
            byte b2 = (byte)(0xFF >> (8 - endBit - 1));

            b1 = (byte)(b1 & b2);

            dest = (byte)(dest & (~b1));
            bitsVal = (byte)((bitsVal << startBit) & b1);
            dest = (byte)(dest | bitsVal);

            return dest;
        }

        public static HDTData XORData(HDTData data1, HDTData data2)
        {
            int num = 0;
            HDTData bData = null;
            // The copy is taken from the longer operand, or from data2 when the lengths are equal.
            // Only the shared low bytes are XORed, so the longer one's extra high bytes pass
            // through unchanged.
            if (data1.m_data.Length > data2.m_data.Length)
            {
                num = data2.m_data.Length;
                bData = new HDTData(data1.m_data);
            }
            else
            {
                num = data1.m_data.Length;
                bData = new HDTData(data2.m_data);
            }

            for (int i = 0; i < num; i++)
            {
                bData.m_data[i] = (byte)(data1.m_data[i] ^ data2.m_data[i]);
            }
            return bData;
        }

        #region ISerializable Members
        /// <summary>
        /// Restores m_data from the same key that GetObjectData writes.
        /// </summary>
        public HDTData(SerializationInfo info, StreamingContext context)
        {
            m_data = (byte[])info.GetValue("HDTData_data", typeof(byte[]));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("HDTData_data", m_data);
        }
        #endregion

        public int BitSize
        {
            get { return m_data.Length * 8; }
        }

        [STAThread]
        static void MainTest()
        {
            // Each line prints the expected result as a label, followed by the computed value.
            Console.WriteLine("HH");

            HDTData c1 = new HDTData("A00000", 24);
            Console.WriteLine("A00000:" + c1.HexValue);
            c1.SetBits(205, 4, 11);
            Console.WriteLine("A00CD0:" + c1.HexValue);
            Console.WriteLine("205:" + c1.GetBits(4, 11));

            c1 = new HDTData("A00000000000000000000000", 48 * 2);
            c1.SetBits(2882382797, 19, 50);
            Console.WriteLine("A00000000000000ABCD00000:" + c1.HexValue);
            Console.WriteLine("205:" + c1.GetBits(19, 50).ToString("X"));
            Console.WriteLine("A00000:" + c1.HexValue);
        }

        public static string GetDontCareValue(HDTData value, HDTData mask, int startBit, int endBit)
        {
            string hexStValue = "";

            // Steps one nibble at a time from startBit up, and the last step may be narrower than
            // 4 bits. Each result is prepended, so the string reads most significant first.
            for (; startBit <= endBit; startBit += 4)
            {
                int end = startBit + 3;
                if (endBit < end) { end = endBit; }

                UInt64 t = mask.GetBits(startBit, end);
                // A fully set mask nibble (15 for width 4) gives "X". A clear mask gives the
                // value's hex digit, and a partly set mask gives "?".
                if (t == (UInt64)Math.Pow(2, end - startBit + 1) - 1)
                {
                    hexStValue = "X" + hexStValue;
                }
                else
                {
                    if (t == 0)
                    {
                        hexStValue = value.GetBits(startBit, end).ToString("X") + hexStValue;
                    }
                    else
                    {
                        hexStValue = "?" + hexStValue;
                    }
                }
            }

            return hexStValue;
        }
    }
}
