/*
 * Represents one 32-bit dword of a PCI function's configuration space, located by bus, device,
 * function and a dword counter, and moves its cached value to and from the target through the JTAG
 * library. Offsets up to 0xFF use the CF8/CFC I/O port pair, with reads going through
 * PCIDeviceFactory.BusScan. Larger offsets are addressed in memory relative to the "PCIe Base
 * Address" property. DataState records whether the cached Value was last refreshed from the target
 * or written, and the ITargetValue members present the cell as a readable and writable 32-bit
 * value.
 */
using System;
using log4net;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.DB;

namespace LANLETRA.HDT.Functions.PCIDevices
{
    [Serializable]
    public class PCICell: ITargetValue
    {
        /// <summary>
        /// Not serialized, so a deserialized cell holds null here; ReadTarget recreates it before
        /// use.
        /// </summary>
        [NonSerialized]
        private PCIDeviceFactory m_objPCIDeviceFactory = new PCIDeviceFactory();

        private ulong m_offSet;
        public ulong OffSet
        {
            get { return m_offSet; }
        }

        private VALUE_STATUS m_valueStatus;

        private int m_busNumber;
        private int m_deviceNumber;
        private int m_functionNumber;
        private ulong m_cpuMask;
        private int m_counter;
        private int m_displaySize;
        private int m_step;

        public int Device
        {
            get { return m_deviceNumber; }
        }
        public int Function
        {
            get { return m_functionNumber; }
        }
        public int Bus
        {
            get { return m_busNumber; }
        }
        public int Size
        {
            get { return m_displaySize; }
        }

        /// <summary>
        /// The counter is a dword index, so the byte offset is counter times 4: counter 65 gives
        /// 0x104, which takes the extended path. The status starts as REFRESHED even though no read
        /// has taken place yet.
        /// </summary>
        public PCICell(int counter, ulong cpuMask, int busNumber, 
            int deviceNumber, int functionNumber, int displaySize)
        {
            m_displaySize = displaySize;
            m_step = m_displaySize / 8;
            m_counter = counter;
            m_offSet = (ulong)m_counter * 4;
            m_cpuMask = cpuMask;
            m_busNumber = busNumber;
            m_deviceNumber = deviceNumber;
            m_functionNumber = functionNumber;
            m_valueStatus = VALUE_STATUS.REFRESHED;
        }

        #region Fields
        /// <summary>
        /// Cached register contents. ReadTarget and the Value and StrValue setters fill it, and
        /// WriteTarget sends it.
        /// </summary>
        ulong m_value;
        #endregion

        #region Public method

        #region ReadTarget/WriteTarget
        public bool WriteTarget()
        {
            try
            {
                // Offsets 0x100 and above lie beyond the 256-byte legacy configuration space, so
                // they are reached through memory addresses instead of the I/O ports.
                if (OffSet > 0xff)
                {
                    // We are accessing extended PCI region
                    ulong pciBaseAddress = (ulong)  PropertyPage.GetInt("General", "PCIe Base Address");
                     // Calculation of PCIE addresses:
                    // Bits 27:20 = Bus Number
                    // Bits 19:15 = Device Number
                    // Bits 14:12 = Function Number
                    // Bits 1:0   = 0b00 (the two rightmost bits are always zero.)

                    ulong addressIns = pciBaseAddress & 0xFFFFFFFFF0000000;
                    ulong BusNumberIns = ((ulong)m_busNumber) << 20;
                    BusNumberIns = BusNumberIns & 0x0FF00000;
                    ulong DevNumberIns = ((ulong)m_deviceNumber) << 15;
                    DevNumberIns = DevNumberIns & 0x0000F8000;
                    ulong FunNumberIns = ((ulong)m_functionNumber) << 12;
                    FunNumberIns = FunNumberIns & 0x0000007000;
                    // The offset is already in bytes, so it is used unshifted. For example,
                    // offset 0x100 stays 0x100 after masking.
                    ulong OffSetIns = OffSet;
                    OffSetIns = OffSetIns & 0x000000000FFC;

                    // For a base of 0xE0000000 with bus 1, device 2, function 3 and offset 0x104,
                    // the parts are 0x100000, 0x10000, 0x3000 and 0x104, giving address
                    // 0xE0113104.
                    addressIns += BusNumberIns + DevNumberIns + FunNumberIns + OffSetIns;
                    JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_MEM, addressIns, 32, m_value);
                }
                else
                {
                    // We are accessing standard PCI config space region
                    ulong addressIns = 0x80000000;
                    addressIns |= ((ulong)m_busNumber) << 16;
                    addressIns |= ((ulong)m_deviceNumber) << 11;
                    addressIns |= ((ulong)m_functionNumber) << 8;
                    // Clearing bits 2 to 7 before the offset is OR-ed in leaves that field to the
                    // offset alone: bus 0, device 24, function 3 and offset 0x40 give 0x8000C340.
                    addressIns = addressIns & (0xFFFFFF03);
                    addressIns |= m_offSet;

                    // The address dword must reach port CF8 before the data is written to CFC,
                    // because CFC acts on the last address latched. Both go to this cell's CPU mask.
                    JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, addressIns);
                    JTagLib.Current.HDT_Write(m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32, m_value);
                    
                    m_valueStatus = VALUE_STATUS.WRITTEN;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false, and m_valueStatus keeps its earlier
                // value.
                Logger.log.Error(ex.Message);
                return false;
            }
            return true;
        }

        public bool ReadTarget()
        {
            try
            {
                ulong buffer = 0;

                if (OffSet > 0xff)
                {
                    // We are accessing extended PCI region
                    ulong pciBaseAddress = (ulong)PropertyPage.GetInt("General", "PCIe Base Address");
                    // Calculation of PCIE addresses:
                    // Bits 27:20 = Bus Number
                    // Bits 19:15 = Device Number
                    // Bits 14:12 = Function Number
                    // Bits 1:0   = 0b00 (the two rightmost bits are always zero.)

                    ulong addressIns = pciBaseAddress & 0xFFFFFFFFF0000000;
                    ulong BusNumberIns = ((ulong)m_busNumber) << 20;
                    BusNumberIns = BusNumberIns & 0x0FF00000; 
                    ulong DevNumberIns = ((ulong)m_deviceNumber) << 15;
                    DevNumberIns = DevNumberIns & 0x0000F8000;
                    ulong FunNumberIns = ((ulong)m_functionNumber) << 12;
                    FunNumberIns = FunNumberIns & 0x0000007000;
                    ulong OffSetIns = OffSet;
                    OffSetIns = OffSetIns & 0x000000000FFC; 

                    addressIns += BusNumberIns + DevNumberIns + FunNumberIns + OffSetIns;
                    buffer = JTagLib.Current.HDT_Read(m_cpuMask, JTagLibWrapper.ADDRTYPE_MEM, addressIns, 32);
                }
                else
                {
                    // We are accessing standard PCI config space region
                    if (m_objPCIDeviceFactory == null)
                    {
                        m_objPCIDeviceFactory = new PCIDeviceFactory();
                    }
                    // buffer is passed by reference and receives the dword read at m_offSet
                    // through the config ports.
                    m_objPCIDeviceFactory.BusScan(m_cpuMask, m_busNumber, m_deviceNumber, m_functionNumber, true, m_offSet, ref buffer);
                }

                // Reached only when the read did not throw, so a failed read leaves the cached
                // value and status as they were.
                this.m_value = buffer;
                this.m_valueStatus = VALUE_STATUS.REFRESHED;

            }
            catch (Exception ex)
            {
                Logger.log.Error(ex.Message);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Writes m_value and then reads it back, so Value shows what the target holds after the
        /// write. The call returns true whatever the two steps return.
        /// </summary>
        public bool ExecuteWriteRead()
        {
            WriteTarget();
            ReadTarget();

            return true;
        }
        #endregion ReadTarget/WriteReadTarget

        #region State

        public VALUE_STATUS DataState
        {
            get { return m_valueStatus; }
            set { m_valueStatus = value; }
        }


        #endregion State

        #region Value
        public ulong Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
        #endregion Value

        #region implement ITargetValue

        public REG_WARNING_CODE WarningCode
        {
            get
            {
                return REG_WARNING_CODE.ACCESS_OK;
            }
        }

        public string Name
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Always false here; ExecuteWriteRead performs this cell's write followed by a read.
        /// </summary>
        public bool WriteReadTarget()
        {
            return false; 
        }

        /// <summary>
        /// Hex text without a prefix in both directions: 0x1A2B reads as "1a2b", and setting "1a2b"
        /// stores 6699.
        /// </summary>
        public string StrValue
        {
            get
            {
                return Convert.ToString((long)m_value, 16);
            }
            set
            {
                 m_value = (ulong)Convert.ToUInt64(value,16);
            }
        }

        /// <summary>
        /// Fixed at 32 whatever Size holds, matching the 32-bit accesses used for reads and writes.
        /// </summary>
        public int ValueSizeInBits
        {
            get{return 32;}
        }

        public ACCESS_RIGHT AccessRight
        {
            get
            {
                return ACCESS_RIGHT.READWRITE;
            }
        }

        #endregion implement ITargetValualue

        #endregion Public method

        /// <param name="offset">offset to the desired byte in the value</param> 
        /// <returns>value of the desired byte</returns> 
        public string HexByteAt(int offset)
        {
            // Offset 0 is the lowest byte: for 0x12345678, offset 1 shifts by 8 bits and yields
            // "56".
            ulong byteValue = ((m_value >> (offset* 8)) & 0xFF);
            string byteValueStr = String.Format("{0:X2}", byteValue);
            return byteValueStr;
        }
    }
}
