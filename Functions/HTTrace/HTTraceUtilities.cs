/*
 * Helpers for HyperTransport tracing on each node, reached as PCI device node + 24 on bus 0. The
 * trace buffer registers are read from function 2, the link type registers from function 0, and
 * the northbridge array used to dump the trace control block from function 3. A trace byte address
 * is split across two registers: the address pointer holds the address shifted right by 6, and
 * bits 16–17 of Trace Control hold address bits 38–39. SetAddressPointerToBase,
 * GetAddrPtrFromValues and GetAddrPtrRegValues convert between the two forms. Link types are
 * cached in a shared static table that GetNCLinkTotal and EnableWriteAccess query and that
 * PortTypes clears.
 */
using System;
using System.Collections;

using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.HTTrace
{
	public class HTTraceUtilities
	{
		public enum LDT_PORT_TYPE {COHERENT, NON_COHERENT, NOT_INITIALIZED, INVALID};
		/// <summary>
		/// Link type per node and per link (NUM_LDT_PORTS links). It stays null until
		/// BuildNCLinkList runs, and the PortTypes setter resets it to null.
		/// </summary>
		protected static LDT_PORT_TYPE[][] m_LDTPortType = null;
		const int NUM_LDT_PORTS = 3;
		/// <summary>
		/// A base field value is scaled by 2^24 to give a byte address, matching the [39:24] range
		/// in its field name.
		/// </summary>
		static int BASE_SHIFT = 24;
		/// <summary>
		/// The address pointer counts 64-byte units (2^6 = NumBytesPerCacheline), so byte addresses
		/// shift right by 6.
		/// </summary>
		static int PTR_SHIFT = 6;
		/// <summary>
		/// Selects Trace Control bits 16–17, which carry address bits 38–39 (TRACECTRL_SHIFT) moved
		/// down to bit 16 (TRACECTRL_ADR_PTR_SHIFT).
		/// </summary>
		static uint CTRL_MASK = 0x30000;
		static int TRACECTRL_SHIFT = 38;
		static int TRACECTRL_ADR_PTR_SHIFT = 16;
		public static int NumBytesPerCacheline = 64;
		public static int NumBytesPerPacket = 8;
		
		public static int CONFIG_FUNCTION = 0;
		public static int MEMORY_MAP_FUNCTION = 1;
		public static int HTTRACE_FUNCTION = 2;
		public static int MISC_FUNCTION = 3;
		public static int HTTRACE_BUS = 0;
		/// <summary>
		/// Node n is PCI device n + FIRST_HT_DEVICE.
		/// </summary>
		public static int FIRST_HT_DEVICE = 24;
		public static string HTNODE_STRING = "HyperTransport™ Node";
    public HTTraceUtilities()
    {
    }

		/// <summary>
		/// Computes base-pointer values for every node in Platform.Current without writing them to
		/// hardware. Both arrays need at least that many entries, and entries for nodes with no
		/// device found keep their prior values.
		/// </summary>
		public static void SetAllAddressPtrToBase(ref ulong[] controlVal, ref ulong[] addrVal )
		{
			for(int i = 0; i < Platform.Current.Count; i++)
			{
				SetAddressPointerToBase(i + FIRST_HT_DEVICE, ref controlVal[i], ref addrVal[i]);
			}
		}

		/// <summary>
		/// Reads the node's buffer base and Trace Control. controlVal receives the control value
		/// with bits 16–17 replaced by base bits 38–39, and addrVal receives the base in 64-byte
		/// units. Example: base field 0xC000 gives 0xC0_0000_0000, so bits 16–17 become 3 (0x30000)
		/// and addrVal is 0x3_0000_0000. If the device is missing, both outputs are left untouched.
		/// </summary>
		public static void SetAddressPointerToBase(int htDevice, ref ulong controlVal, ref ulong addrVal)
		{
			ulong tempBase;
			PCIDevice dev = GetPCIDevice(HTTRACE_BUS, htDevice, HTTRACE_FUNCTION);
			if(dev != null)
			{						
				PCIRegister regBase = dev.PCIRegisterList.RegisterByName("Trace Buffer Base/Limit Address") as PCIRegister;
				PCIRegister regCtrl = dev.PCIRegisterList.RegisterByName("Trace Control") as PCIRegister;
				Register regPtr = (Register)dev.PCIRegisterList.RegisterByName("Trace Buffer Address Pointer");

				regBase.ReadTarget();
				tempBase = regBase.GetFieldValue("TrcBufDramBase[39:24]") << BASE_SHIFT;
				
				regCtrl.ReadTarget();
				controlVal = regCtrl.Value & ~CTRL_MASK;
				controlVal = controlVal | (tempBase >> TRACECTRL_SHIFT << TRACECTRL_ADR_PTR_SHIFT);

				addrVal = (tempBase >> PTR_SHIFT);
			}
		}

		/// <summary>
		/// Applies the same split to caller-supplied base and control values, with no hardware
		/// access.
		/// </summary>
		public static void SetAddressPointerToBase(ulong initBaseVal, ulong initControlVal, ref ulong controlVal, ref ulong addrVal)
		{			
			ulong tempBase = initBaseVal << BASE_SHIFT;
			controlVal = initControlVal & ~CTRL_MASK;
			controlVal = controlVal | (tempBase >> TRACECTRL_SHIFT << TRACECTRL_ADR_PTR_SHIFT);
			addrVal = (tempBase >> PTR_SHIFT);
		}

		/// <summary>
		/// Rebuilds a byte address from the node's pointer register, adding bits 38–39 from Trace
		/// Control only when tCtrl is true. It returns 0 when no device matches, and if several
		/// match, the last one read wins.
		/// </summary>
		public static ulong GetAddrPtr(int htNode, bool tCtrl)
		{
			ulong adrPtr = 0UL;
			// get the list of devices
			ArrayList alist = Platform.Current.GetAllHTDevices(0);

			// Iterate through the list to find the pci device matching the current registers
			PCIRegister reg1, reg2;
			int HTDev = htNode + FIRST_HT_DEVICE;
			foreach(PCIDevice device in alist)
			{
				if(device.DeviceNumber == HTDev 
					&& device.BusNumber == HTTRACE_BUS 
					&& device.FunctionNumber == HTTRACE_FUNCTION)
				{
					reg1 = device.PCIRegisterList.RegisterByName("Trace Buffer Address Pointer") as PCIRegister;
					reg1.ReadTarget();

					if(tCtrl)
					{
						reg2 = device.PCIRegisterList.RegisterByName("Trace Control") as PCIRegister;
						reg2.ReadTarget();
						adrPtr = GetAddrPtrFromValues(reg1.Value, reg2.Value);
					}
					else
					{
						adrPtr = GetAddrPtrFromValues(reg1.Value, 0);
					}
				}
			}

			return adrPtr;
		}

		/// <summary>
		/// Reverses the split: the pointer shifted left by 6, plus Trace Control bits 16–17 moved
		/// to 38–39. Example: pointer 0x100_0000 with control 0x20000 gives 0x4000_0000 |
		/// 0x80_0000_0000 = 0x80_4000_0000.
		/// </summary>
		public static ulong GetAddrPtrFromValues(ulong addrPtr, ulong tCtrl)
		{
			ulong adrPtr = addrPtr << PTR_SHIFT;
			ulong tCtrlVal = (tCtrl & CTRL_MASK) >> TRACECTRL_ADR_PTR_SHIFT;
			tCtrlVal <<= TRACECTRL_SHIFT;
			adrPtr |= tCtrlVal;

		return adrPtr;
		}

		/// <summary>
		/// Splits a byte address into register values. The pointer is cast to 32 bits, and tCtrl
		/// keeps its incoming bits except 16–17, which receive address bits 38–39, so callers pass
		/// the current Trace Control value in.
		/// </summary>
		public static void GetAddrPtrRegValues(ulong physicalAddrPtr, ref uint addrPtr, ref uint tCtrl)
		{
			addrPtr = (uint)(physicalAddrPtr >> PTR_SHIFT);

			tCtrl = tCtrl & ~CTRL_MASK;
			tCtrl = tCtrl | (uint)((physicalAddrPtr >> TRACECTRL_SHIFT << TRACECTRL_ADR_PTR_SHIFT));
		}

		/// <summary>
		/// Returns the first device matching bus, device and function, or null if none does.
		/// </summary>
		private static PCIDevice GetPCIDevice(int bus, int dev, int func)
		{
			// get the list of devices
			ArrayList alist = Platform.Current.GetAllHTDevices(0);

			// Iterate through the list to find the pci device matching the current registers
			foreach(PCIDevice device in alist)
			{
				if(device.DeviceNumber == dev 
					&& device.BusNumber == bus 
					&& device.FunctionNumber == func)
				{
					return device;
				}
			}
			return null;;
		}

		public static PCIDevice GetPCIDeviceFromNode(int bus, int node, int func)
		{
			int currentDevice = node + FIRST_HT_DEVICE;
			return GetPCIDevice(bus, currentDevice, func);
		}

		/// <summary>
		/// Dumps a node's trace control block through the northbridge array: each of 64 indices
		/// from 0xA0000000 is written to the address register, then the data register is read.
		/// Pairs are joined with the odd index as the high dword, giving 32 64-bit values emitted
		/// in BitConverter byte order as 256 bytes. It returns all zeros if the device is absent
		/// and null if any access throws.
		/// </summary>
		public static byte[] ReadTCB(int node)
		{
			ulong[] data64 = new ulong[64];			
			uint tcbOffset = 0xA0000000;

			int j = 0;
			int k = 0;
			
			byte[] data8 = new byte[256];

			try
			{
			int HTDev = node + FIRST_HT_DEVICE;
			PCIDevice dev = GetPCIDevice(HTTRACE_BUS, HTDev, MISC_FUNCTION);

			if(dev != null)
			{
				PCIRegister reg1 = dev.PCIRegisterList.RegisterByName("Northbridge Array Address") as PCIRegister;
				PCIRegister reg2 = dev.PCIRegisterList.RegisterByName("Northbridge Array Data") as PCIRegister;
				
				// read some registers
				for(int i = 0; i < 64; i++)
				{
					reg1.Value = (ulong)tcbOffset + (ulong)i;
					reg1.WriteTarget();
					reg2.ReadTarget();
					data64[i] = reg2.Value;
				}
				
				// consolodate 64 reads to 32 reads and output as byte values
				for(int i = 0; i < 4; i++)
				{
					for(int l = 0; l < 8; l++)
					{
						// i and l walk the 32 even indices 0 to 62; for example, i = 1 and l = 3
						// gives j = 22, joining entries 22 and 23.
						j = (16*i)+ (2*l);
						ulong val = ((data64[j+1] << 32) | (data64[j]));
						byte[] b = BitConverter.GetBytes(val);
						
						foreach(byte b1 in b)
						{
							data8[k] = b1;
							k++;
						}
					}
				}
			}
			}
			catch
			{
				return null;
			}

			return data8;
		}
		
		/// <summary>
		/// A null register gives INVALID, and InitComplete is tested before NC, so an uninitialized
		/// link is never reported as non-coherent.
		/// </summary>
		protected static LDT_PORT_TYPE GetLinkType(PCIRegister reg)
		{
			if(reg != null)
			{
				if(reg.GetRegisterField("InitComplete").Value == 0)
				{
					return LDT_PORT_TYPE.NOT_INITIALIZED;
				}
				else if(reg.GetRegisterField("NC").Value == 1)
				{
					return LDT_PORT_TYPE.NON_COHERENT;
				}
				else
				{
					return LDT_PORT_TYPE.COHERENT;
				}
			}
			
			return LDT_PORT_TYPE.INVALID;
		}

		/// <summary>
		/// Allocates the table once, sized from Platform.Current.Count at that moment, then rereads
		/// the LDT n Type registers of every node on each call. A node whose device is missing
		/// keeps its old entries, which on first build are COHERENT, the enum's zero value.
		/// </summary>
		protected static LDT_PORT_TYPE[][] BuildNCLinkList()
		{
			PCIRegister reg;
			PCIDevice dev;

			if(m_LDTPortType == null )
			{
				m_LDTPortType = new LDT_PORT_TYPE[Platform.Current.Count][];
				for(int i = 0; i < m_LDTPortType.Length; i++ )
				{
					m_LDTPortType[i] = new LDT_PORT_TYPE[NUM_LDT_PORTS];
				}
			}

			for(int i = 0; i < Platform.Current.Count; i++ )
			{
				dev = GetPCIDevice(HTTRACE_BUS, i + FIRST_HT_DEVICE, CONFIG_FUNCTION);
				if(dev != null)
				{
					for(int j = 0; j < m_LDTPortType[i].Length; j++)
					{
						reg = dev.PCIRegisterList.RegisterByName("LDT " + j + " Type") as PCIRegister;
						reg.ReadTarget();
						m_LDTPortType[i][j] = GetLinkType(reg);
					}
				}
			}

			return m_LDTPortType;
		}
		public static LDT_PORT_TYPE[][] PortTypes
		{
			get {return m_LDTPortType;}
			// The assigned value is ignored; any assignment just clears the cache so it is rebuilt
			// on next use.
			set {m_LDTPortType = null;}
		}
		/// <summary>
		/// Returns a bitmask with bit i set when link i is non-coherent; for example, links 0 and 2
		/// give 1 + 4 = 5. The table is built only if absent, and any exception, such as an
		/// out-of-range node, yields 0.
		/// </summary>
		public static byte GetNCLinkTotal(int htNode)
		{
			byte nodeNumbers = 0;
			try
			{
				if(m_LDTPortType == null)
				{
					BuildNCLinkList();
				}

				for(int i = 0; i < m_LDTPortType[htNode].Length; i++ )
				{
					if(m_LDTPortType[htNode][i] == LDT_PORT_TYPE.NON_COHERENT)
					{
						nodeNumbers += (byte)(Math.Pow(2, i));
					}
				}
			}
			catch
			{
				nodeNumbers = 0;
			}

			return nodeNumbers;
		}

		/// <summary>
		/// An in-range index asks about that node alone. An index equal to the node count means all
		/// nodes and returns true if any has a non-coherent link. Any other index returns false.
		/// </summary>
		public static bool EnableWriteAccess(int htNode)
		{
			if(htNode >= 0 && htNode < Platform.Current.Count)
			{
				return (GetNCLinkTotal(htNode) > 0);
			}
			else if(htNode == Platform.Current.Count)
			{
				for(int i = 0; i < htNode; i++ )
				{
					if(GetNCLinkTotal(i) > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns two lists, each holding a register followed by its fields: the first from the
		/// node's register array, the second from the LDT Transaction Control PCI register. If the
		/// config device is missing, both slots stay null.
		/// </summary>
		public static ArrayList[] GetDisableObjects(int htNode)
		{
			Register reg;
			
			ArrayList[] disableReg = new ArrayList[2];

			PCIDevice dev = GetPCIDevice(HTTRACE_BUS, htNode + FIRST_HT_DEVICE, CONFIG_FUNCTION);

			if(dev != null)
			{
				disableReg[0] = new ArrayList();
				reg = Platform.Current[htNode, 0].RegisterArray.RegByID("300C001101F");
				disableReg[0].Add(reg);
				disableReg[0].Add(reg.GetRegisterField("Disable MCT-SRI Bypass"));
				disableReg[0].Add(reg.GetRegisterField("Disable SRI-MCT Bypass"));

				disableReg[1] = new ArrayList();
				reg = (Register)dev.PCIRegisterList.RegisterByName("LDT Transaction Control");
				disableReg[1].Add(reg);
				disableReg[1].Add(reg.GetRegisterField("SeqIdSrcNodeEn"));
			}
			return disableReg;
		}

		public static void StartNow(ArrayList startRegisters)
		{
			foreach(Register reg in startRegisters)
			{
				reg.SetFieldValue("StrtNow", 1);
				reg.WriteReadTarget();
			}
		}

		/// <summary>
		/// Every StopNow bit is written and read back before any FlushTcb bit is set.
		/// </summary>
		public static void StopNow(ArrayList stopRegisters, ArrayList controlRegisters)
		{			
			foreach(Register reg in stopRegisters)
			{
				reg.SetFieldValue("StopNow", 1);
				reg.WriteReadTarget();
			}

			foreach(Register reg in controlRegisters)
			{
				reg.SetFieldValue("FlushTcb", 1);
				reg.WriteReadTarget();
			}
		}
	}
}
