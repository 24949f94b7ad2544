/*
 * Models a PCI configuration register addressed by bus, device and function, and reaches it on the
 * target in two ways. Offsets up to 255 use the legacy I/O ports: the address dword is written to
 * 0xCF8, then the data is read or written at 0xCFC. Offsets above 255 become a memory address
 * under the "PCIe Base Address" property and take one 32-bit memory access. GetPerlCodeWrite and
 * GetPerlCodeRefresh emit the port-based sequence as Perl text and do not touch the target.
 */
using System;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Functions.Registers {
    [Serializable]
    public class PCIRegister : Register {
        /// <summary>
        /// Static, so each construction through the bus/device/function constructors overwrites it
        /// for every instance; the access methods here use the inherited per-instance m_cpuMask
        /// instead.
        /// </summary>
        public static ulong m_CpuMask = 1;
        private int m_bus;
        private int m_device;
        private int m_function;

 
        /// <summary>
        /// Leaves bus, device and function at 0, so accesses from such an instance go to bus 0,
        /// device 0, function 0.
        /// </summary>
        public PCIRegister(RegisterData regData, ulong cpuMask, Boolean hasSlave) : base(regData, cpuMask, hasSlave) {            
        }

		public PCIRegister(RegisterData regData, ulong cpuMask, int busNumber, int deviceNumber, int functionNumber) : base(regData, cpuMask, false) {
            m_CpuMask = cpuMask;
			m_bus = busNumber;
			m_device = deviceNumber;
			m_function = functionNumber;
		}


        public PCIRegister(RegisterData regData, ulong cpuMask, int busNumber, int deviceNumber, int functionNumber, int revKey) : base(regData, cpuMask, false) {
            m_CpuMask = cpuMask;
            m_bus = busNumber;
            m_device = deviceNumber;
            m_function = functionNumber;
        }



        public int Device { get { return m_device; } }

        public int Function { get { return m_function; } }

        public int Bus { get { return m_bus; } }


        /// <summary>
        /// Returns an empty string, with INVALID_ACCESS_RO flagged through WriteAccess, when the
        /// register is not writable.
        /// </summary>
        public override string GetPerlCodeWrite(String hexString) {
            //this function translates the code so that it can be used in a perl file

            String tempCode = "";
            hexString = hexString.PadLeft(16, '0');
            if (WriteAccess()) {
                tempCode = tempCode + "# Begin writing " + this.Name + Environment.NewLine;
                // Bit 31 enables the access, the bus goes to bits 16-23, the device to bits 11-15
                // and the function to bits 8-10. For bus 1, device 2, function 3 and Address 0x40
                // this gives 0x80011340.
                ulong writeValue = 1UL << 31; // set enable bit
                writeValue |= Convert.ToUInt64(this.m_bus) << 16;
                writeValue |= Convert.ToUInt64(this.m_device) << 11;
                writeValue |= Convert.ToUInt64(this.m_function) << 8;
                // Clears bits 2-7 and everything above bit 31, so the register offset OR'd in next
                // fills the low byte.
                writeValue &= 0x00000000FFFFFF03;
                writeValue |= this.Address;


                // The first eight hex digits of the padded string fill {3} and the last eight fill
                // {4}; "1234" becomes 0x00000000 and 0x00001234.
                ulong lowWord = Convert.ToUInt64(hexString.Substring(0, 8), 16);
                ulong highWord = Convert.ToUInt64(hexString.Substring(8, 8), 16);
                object[] para;
                tempCode = tempCode + "$retStatus=0;" + Environment.NewLine;

                para = new object[5] { 
                                                    0,
                                                    0,
                                                    this.ValueSizeInBits,
                                                    0, 
                                                    writeValue
                                                   };
                tempCode += string.Format("$retStatus = hdtPerl::write_io32 0x0, 0xCF8, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine, para);


                para = new object[5] { 
                                                    0,
                                                    0,
                                                    this.ValueSizeInBits,
                                                    lowWord, 
                                                    highWord
                                                   };
                // The data port is offset by the low two address bits, so Address 0x42 writes
                // through port 0xCFE.
                tempCode += string.Format("$retStatus = hdtPerl::write_io32 0x0, 0x" + (0xCFC + (this.Address & 3)).ToString("X") + ", {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine, para);

                tempCode = tempCode + "# End writing " + this.Name + Environment.NewLine;
            }
            return tempCode;
        }

        /// <summary>
        /// ReadAccess adds INVALID_ACCESS_WO when the register is not readable, and the result is
        /// then an empty string.
        /// </summary>
        public override String GetPerlCodeRefresh() {
            //this function translates the code so that it can be used in a perl file
            String tempCode = "";
            if (ReadAccess()) {
                tempCode = tempCode + "# Begin reading " + this.Name + Environment.NewLine;
                ulong writeValue = 1UL << 31; // set enable bit
                writeValue |= Convert.ToUInt64(this.m_bus) << 16;
                writeValue |= Convert.ToUInt64(this.m_device) << 11;
                writeValue |= Convert.ToUInt64(this.m_function) << 8;
                writeValue &= 0x00000000FFFFFF03;
                writeValue |= this.Address;

                object[] para;
                String registerVarName;
               
                // The Perl variable names are the register name with spaces removed; they are
                // declared and zeroed first so the read below can fill them.
                registerVarName = Name.Replace(" ", "");

                tempCode = tempCode + "$" + registerVarName + "_hi=0; $" + registerVarName + "_lo=0; $retStatus=0;" + Environment.NewLine;
                para = new object[5] { 
                                                    0,
                                                    0,
                                                    this.ValueSizeInBits,
                                                    0, 
                                                    writeValue
                                                   };
                tempCode += string.Format("$retStatus = hdtPerl::write_io32 0x0, 0xCF8, {2}, 0x{3:x8}, 0x{4:x8};" + Environment.NewLine, para);


                para = new object[5] { 
                                                    0,
                                                    0,
                                                    this.ValueSizeInBits,
                                                    (Name.Replace(" ","")) + "_hi",
                                                    (Name.Replace(" ", "")) + "_lo"
                                                   };
                // The last two arguments are references to the _hi and _lo variables; the x8
                // format has no effect on these string arguments.
                tempCode += string.Format("$retStatus = hdtPerl::read_io32 0x0, 0xCFC, {2}, \\${3:x8}, \\${4:x8};" + Environment.NewLine, para);

                tempCode = tempCode + "# End reading " + this.Name + Environment.NewLine;

            }
            return tempCode;
        }

		internal override Boolean ExecuteRead(){
			try {           
                ulong regValue = 0;
                #region PCIe Configuration Space Access
                // Offsets 0-255 fit the legacy configuration space, and larger ones take the
                // memory-mapped path.
                if( this.Address > 255) {
                    //use PCIe config space below 4k at Base Address
                    ulong tAddress = PropertyPage.GetInt("General", "PCIe Base Address");

                    // Only bits 28 and up of the base survive; the bus lands in bits 20-27, the
                    // device in 15-19 and the function in 12-14. With base 0xE0000000, bus 1,
                    // device 2, function 3 and Address 0x104 the memory address is 0xE0113104.
                    ulong tMask = tAddress & 0xFFFFFFFFF0000000;
                    ulong tbus = Convert.ToUInt64(this.m_bus) <<20;
                    tbus &= (ulong)0xFF00000;
                    ulong tdev = Convert.ToUInt64(this.m_device) <<15;
                    tdev &= (ulong)0xF8000;
                    ulong tfunc = Convert.ToUInt64(this.m_function) <<12;
                    tfunc &= (ulong)0x7000;
                    // Address is a byte offset, and the 0xFFC mask keeps its dword-aligned part
                    // within the 4K space. For example, Address 0x104 stays 0x104.
                    ulong taddr = this.Address;
                    taddr &= (ulong)0xFFC;
                    tAddress = tMask + tbus + tdev + tfunc + taddr;

                    // Address type 4 with a 32-bit size reads the whole dword at the computed
                    // memory address.
                    regValue = JTagLib.Current.HDT_Read(this.m_cpuMask, (byte)4, (ulong)tAddress, (byte)32);
                    #endregion
                } else {
                    #region PCI Configuration Space Access
                    regValue = 1UL << 31; 
                    regValue |= Convert.ToUInt64(this.m_bus) << 16;
                    regValue |= Convert.ToUInt64(this.m_device) << 11;
                    regValue |= Convert.ToUInt64(this.m_function) << 8;
                    regValue &= 0x00000000FFFFFF03;
                    regValue |= this.Address;

                    // The address write to 0xCF8 must come before the data access on 0xCFC. Both
                    // use this register's own CPU mask.
                    JTagLib.Current.HDT_Write(this.m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, regValue);
                    regValue = JTagLib.Current.HDT_Read(this.m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC, 32);
                    #endregion
                }

                // Only the low 32 bits of the read are kept. ToString("X") on a negative int gives
                // its two's-complement digits, so a value like 0x80000000 survives the hex round
                // trip unsigned.
                int tmpVal = (int)regValue;
				// Address modulo 32 is used as a byte count for the shift below. For a 16-bit
				// register at Address 0x42 it is 2, so a read of 0x12345678 is shifted 16 bits and
				// masked to 0x1234.
				int bitOffset = (int)this.Address % 32; 
				
				String valueString = "";
				// A 32-bit register keeps the whole dword; sizes other than 32, 24, 16 and 8 leave
				// the string empty.
				if( this.ValueSizeInBits == 32 ) {
					valueString = tmpVal.ToString("X");
				}else if( this.ValueSizeInBits == 24 ) {
					if( bitOffset == 0 ){ 
					    tmpVal &= 0x00FFFFFF; 
					}else {
						tmpVal >>= bitOffset * 8;
						tmpVal &= 0x00FFFFFF;
					}
					valueString = ((Int32)tmpVal ).ToString("X");
				}else if( this.ValueSizeInBits == 16 ) {
					if( bitOffset == 0 ){ 
						tmpVal &= 0x0000FFFF; 
					}else {
						tmpVal >>= bitOffset * 8;
						tmpVal &= 0x0000FFFF;
					}
					valueString = ((Int32)tmpVal).ToString("X");
				}else if( this.ValueSizeInBits == 8 ) {
					if( bitOffset == 0 ){ 
						tmpVal &= 0x000000FF; 
					}else {
						tmpVal >>= bitOffset * 8;
						tmpVal &= 0x000000FF;
					}
					valueString = ((Int32)tmpVal).ToString("X");
				}
				// Assigning through Value marks the register DIRTY when the number changed;
				// ReadTarget replaces that with REFRESHED after a successful read.
				this.Value = Convert.ToUInt64(valueString, 16);
			}catch(System.Exception){
				this.m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
				return false;
			}
			return true;
		}

        public override Boolean ExecuteWrite() {
                try {
                    // A read-only register is skipped entirely and the method still returns true.
                    if (this.AccessRight != ACCESS_RIGHT.READONLY) {
                        #region PCIe Configuration Space Access
                        if( this.Address > 255) {
                            //use PCIe config space below 4k at Base Address
                            ulong tAddress = PropertyPage.GetInt("General", "PCIe Base Address");

                            ulong tMask = tAddress & 0xFFFFFFFFF0000000;
                            ulong tbus = Convert.ToUInt64(this.m_bus) <<20;
                            tbus &= (ulong)0xFF00000;
                            ulong tdev = Convert.ToUInt64(this.m_device) <<15;
                            tdev &= (ulong)0xF8000;
                            ulong tfunc = Convert.ToUInt64(this.m_function) <<12;
                            tfunc &= (ulong)0x7000;
                            ulong taddr = this.Address;
                            taddr &= (ulong)0xFFC;
                            tAddress = tMask + tbus + tdev + tfunc + taddr;

                            // The 64-bit Value is passed with a 32-bit size to the computed memory
                            // address.
                            JTagLib.Current.HDT_Write(this.m_cpuMask, JTagLibWrapper.ADDRTYPE_MEM, tAddress, 32, this.Value);
                            #endregion
                        } else {
                            #region PCI Configuration Space Access
                            // Same address dword as in the read path: enable bit, bus, device and
                            // function, then the register offset in the low byte.
                            ulong writeValue = 1UL << 31; 
                            writeValue |= Convert.ToUInt64(this.m_bus) << 16;
                            writeValue |= Convert.ToUInt64(this.m_device) << 11;
                            writeValue |= Convert.ToUInt64(this.m_function) << 8;
                            writeValue &= 0x00000000FFFFFF03;
                            writeValue |= this.Address;

                            // A register narrower than a dword is written at its own byte of the data
                            // port, so the neighbouring fields are left as they are.
                            JTagLib.Current.HDT_Write(this.m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCF8, 32, writeValue);
                            JTagLib.Current.HDT_Write(this.m_cpuMask, JTagLibWrapper.ADDRTYPE_IO, 0xCFC + (this.Address & 3), (byte)this.ValueSizeInBits, this.Value);
                            #endregion
                        }
                    }
                } catch (System.Exception) {
                    // As in the read path, errors are folded into ACCESS_ERROR and reported by a
                    // false return.
                    this.m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
                    return false;
                }
                return true;
        }
    }
}
