using System;
using System.Collections;

namespace LANLETRA.HDT.Functions
{
    /// <summary>
    /// HDT Utilities is a static class for the purpose of sharing function among
    /// features and applications of HDT.
    /// </summary>
    public class HDTUtilities
    {
        #region Utilities
        /// <summary>
        /// Write a variable to an array at the bit position of a bit count
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="startBit"></param>
        /// <param name="endBit"></param>
        /// <param name="BitsValue"></param>
        /// <returns></returns>
        public static bool SetBitsValue(ref byte Value, int startBit, int endBit, byte BitsValue)
        {
            if (8 <= startBit || 8 <= endBit)
                return false;
            if (startBit > endBit)
                return false;

            // Zero out the field as it may have residue bits
            // Shift the value of new bits to the orresponding position
            byte junk = BitsValue;
            byte mask = 0xff;
            mask <<= (8 - (endBit + 1));
            mask = (byte)(mask >> ((8 - (endBit + 1)) + startBit)); // Note the number of bits to be shifted in mask
            mask = (byte)(mask << (startBit));
            // Shifting left first drops the BitsValue bits wider than the field. For example, a
            // field of 3 bits with BitsValue 0xFF stores only 0b111.
            junk = (byte)(junk << (8 - ((endBit - startBit) + 1)));
            junk = (byte)(junk >> (8 - (endBit + 1)));


            // The field is cleared before the new bits are ORed in, so the old field bits do not
            // leak into the result.
            Value = (byte)((byte)(Value & ~mask));
            Value = (byte)(Value | junk);

            return true;
        }

        /// <summary>
        /// Write a variable to an array at the bit position of a bit count
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="startBit"></param>
        /// <param name="endBit"></param>
        /// <param name="BitsValue"></param>
        /// <returns></returns>
        public static bool SetBitsValue(ref ulong Value, int startBit, int endBit, ulong BitsValue)
        {
            if (64 <= startBit || 64 <= endBit)
                return false;
            if (startBit > endBit)
                return false;

            // Zero out the field as it may have residue bits
            // Shift the value of new bits to the orresponding position
            ulong junk = BitsValue;
            ulong mask = 0xFFFFFFFFFFFFFFFF;
            mask <<= (64 - (endBit + 1));
            mask = mask >> ((64 - (endBit + 1)) + startBit); // Note the number of bits to be shifted in mask
            mask = mask << (startBit);
            junk = junk << (64 - ((endBit - startBit) + 1));
            junk = junk >> (64 - (endBit + 1));


            Value = Value & ~mask;
            Value = Value | junk;

            return true;
        }

        /// <summary>
        /// This walks from bit 0 and writes each run of set bits in mask, starting at begin, with
        /// the source bits at the same positions.
        /// </summary>
        public static void SetBitsValue(ref ulong destination, ulong source, ulong mask)
        {
            int begin = 0;
            int end = 0;
            while (begin < 64)
            {
                // When bit begin of the mask is clear, end stays at begin, so the call below gets
                // endBit = begin - 1 and returns false; in effect the bit is skipped.
                while (end < 64 && ((mask >> end) & 1) > 0)
                    end++;
                SetBitsValue(ref destination, begin, end - 1, source >> begin);
                end += 1;
                begin = end;
            }
        }

        /// <summary>
        /// The range is inclusive. A 64-bit field, 0 to 63, uses a mask of all ones.
        /// </summary>
        public static ulong GetBits(ulong val, int startBit, int endBit)
        {
            int width = endBit - startBit + 1;
            return (val >> startBit) & (width >= 64 ? 0xFFFFFFFFFFFFFFFF : ((1UL << width) - 1));
        }

        public static byte GetBit(ulong val, int bit)
        {
            return (byte)GetBits(val, bit, bit);
        }

        /// <summary>
        /// The single-bit case returns the bit still in place, not shifted down to bit 0. For
        /// example, bit 3 of 0x08 returns 8. Unlike GetBits, an inverted range returns all ones,
        /// and bits above 63 are clamped to 63.
        /// </summary>
        public static ulong GetBitsValue(ulong Value, int startBit, int endBit)
        {
            ulong cleanings = Value;
            ulong single = 1;

            if (startBit != endBit)
            {
                if (startBit > endBit)
                    return 0xffffffffffffffff;

                if (64 <= endBit)
                    endBit = 63;
                if (64 <= startBit)
                    startBit = 63;

                cleanings <<= (64 - endBit - 1);
                cleanings >>= ((64 - endBit - 1) + startBit);
                return cleanings;
            }
            else
            {
                single <<= startBit;
                cleanings &= single;
                return cleanings;
            }
        }


        /// <summary>
        /// Inputs a byte array and converts it to a ulong val.  There is no max byte array
        /// limit, so extra bytes will be dropped.  Assumption is read order is MSB ->LSB.
        /// </summary>
        /// <param name="dataBytes"></param>
        /// <returns></returns>
        public static ulong ConvertByteArrayToUlong(byte[] dataBytes)
        {
            // A null array gives all ones. Only the first 8 bytes are used, and byte 0 becomes the
            // least significant byte.
            if (dataBytes == null)
                return 0xffffffffffffffff;

            ulong ret = 0;
            ulong val;
            int currBit = 0;
            foreach (byte data in dataBytes)
            {
                val = (ulong)data;
                ret += (val << (currBit++ * 8));
                if (8 == currBit)
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Converts a ulong value to a byte array.  Assumption for read order is MSB ->LSB.
        /// </summary>
        /// <param name="dataVal"></param>
        /// <returns></returns>
        public static byte[] ConvertUlongToByteArray(ulong dataVal)
        {
            // The output is always 8 bytes with the least significant byte first, which is the
            // inverse of ConvertByteArrayToUlong.
            byte[] dataArray = new byte[8];
            for (int i = 0; i < dataArray.Length; i++)
            {
                dataArray[i] = (byte)(dataVal >> (i * 8));
            }
            return dataArray;
        }


        /// <summary>
        /// converts an array of bytes into a string where they are converted to upper case and
        /// each byte is printed in the network byte ordering (smallest value on the right).  The result is that
        /// the smallest number is on the right side and is in little endian.  Therefore the number is easy to read
        /// from a debugging perspective.
        /// </summary>
        /// <param name="dataBytes"></param>
        /// <returns></returns>
        public static String ConvertByteArrayToString(byte[] dataBytes)
        {
            String data = "";

            if (dataBytes == null)
                return data;

            // This walks from the last byte, so the most significant byte is printed first. For
            // example, {0x34, 0x12} gives "1234".
            for (int i = dataBytes.Length - 1; i >= 0; i--)
            {
                data += String.Format("{0:X2}", dataBytes[i]);
            }
            return data;
        }


        /// <summary>
        /// Convert a string of hex in the format 0x012345 to a byte array.  This format is targeted toward the 
        /// little endian format.
        /// </summary>
        /// <param name="strValueInHex"></param>
        /// <returns></returns>
        public static byte[] ConvertStringToByteArray(String strValueInHex)
        {
            int dataSize = strValueInHex.Length / 2;
            if ((strValueInHex.Length % 2) > 0)
                dataSize += 1;

            if (dataSize < 1)
                return null;

            byte[] ret = new byte[dataSize];
            for (int i = 0; i < ret.Length; i++)
            {
                // Get the indexes in strValueInHex.
                int chars = strValueInHex.Length - 1 - ((i * 2) + 1);
                int count = 2;
                if (chars < 0)
                {
                    chars = 0;
                    count = 1;
                }

                ret[i] = Convert.ToByte(strValueInHex.Substring(chars, count), 16);
            }
            return ret;
        }

        /// <summary>
        /// Public function to create an array from a byte array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="byteSize"></param>
        /// <returns></returns>
        public static ArrayList CreateArrayList(byte[] data, int byteSize)
        {
            if (null == data)
                return null;
            ArrayList theArray = new ArrayList();
            // Each group of byteSize bytes becomes one little-endian ulong boxed in the list. A
            // short final group is zero-filled at the top, and byteSize has to be greater than 0
            // or the loop never ends.
            for (int end = 0; end < data.Length; end += byteSize)
            {
                ulong val = 0;
                for (int begin = 0; begin < byteSize && end + begin < data.Length; begin++)
                {
                    val += ((ulong)data[end + begin]) << (8 * begin);
                }
                theArray.Add(val);
            }
            return theArray;
        }

        #endregion
    }
}
