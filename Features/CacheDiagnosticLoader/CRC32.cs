using System;

namespace LANLETRA.HDT.Features.CacheDiagnosticLoader
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of a diagnostic payload. Init builds the
    /// lookup table; Crc32 returns the checksum as four little-endian bytes.
    /// </summary>
    public class CRC32
    {
        private static uint[] m_table;

        public static void Init()
        {
            m_table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 1) != 0)
                    {
                        crc = (crc >> 1) ^ 0xEDB88320;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
                m_table[i] = crc;
            }
        }

        public static byte[] Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = (crc >> 8) ^ m_table[(crc ^ b) & 0xFF];
            }
            return BitConverter.GetBytes(crc ^ 0xFFFFFFFF);
        }
    }
}
