/*
 * Represents one decoded instruction that keeps its own copy of the opcode bytes and address data
 * rather than reading them from a memory object. The main constructor runs the inherited Create
 * and keeps only the byte count it returns. Two flags share the m_attributes byte. Deserialization
 * tolerates missing keys, and ConvertDataForCompatibility fills the copied fields from the
 * inherited m_disasmDataObj and then drops that reference.
 */
using System;
using LANLETRA.HDT.Functions; // for: HDTUtilities
using LANLETRA.HDT.Functions.Memory; // for: CODE_SIZE
using System.Collections.Generic; // for: List<>
using System.Collections.ObjectModel; // for: ObservableCollection<>
using System.Windows.Forms; // for ToolTip
using System.Drawing; // for Color
using Syncfusion.Windows.Forms.Grid; // for GridTableCellStyleInfo
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Features.BTHBCodeFlow {
	[Serializable]
	public class BTHBInstructionNode : InstructionNode {
		private byte[] m_data;
		private uint m_segment;
		private ulong m_rip;
		private ulong m_physAddr;
		/// <summary>
		/// Bit flags: bit 0 is DisplayEntryOffset and bit 1 is BranchTaken, as numbered in
		/// ATTR_BIT.
		/// </summary>
		private byte m_attributes;
		private int m_entryIdx;
		private int m_loopCount;
		/// <summary>
		/// The constructor that takes data never sets this, so it stays null until XorBytes,
		/// deserialization or ConvertDataForCompatibility fills it.
		/// </summary>
		private byte[] m_xorBytes;
		private ushort m_pageSize;
		private ushort m_physAddrLen;
		private string m_memType;
		public enum ATTR_BIT:int {
			DISPLAY_ENTRY_OFFSET = 0, BRANCH_TAKEN = 1
		}
		public BTHBInstructionNode() {
		}
		public BTHBInstructionNode(byte[] data, uint segment, ulong rip, CODE_SIZE codeSize, ulong physAddr, ushort pageSize, ushort physAddrLen,
				string memType) {
			m_attributes = 0;
			m_loopCount = 0;
			// The entry index starts at int.MaxValue rather than 0 until a caller assigns
			// EntryIndex.
			m_entryIdx = int.MaxValue;
			m_segment = segment;
			m_rip = rip;
			// Create returns the opcode byte count, and only that many leading bytes of data are
			// kept: a 15-byte buffer with a count of 3 gives a 3-byte m_data.
			m_numOpCodeBytes = Create(data, rip, codeSize);
			m_data = new byte[m_numOpCodeBytes];
			Array.Copy(data, 0, m_data, 0, m_numOpCodeBytes);
			m_physAddr = physAddr;
			m_pageSize = pageSize;
			m_physAddrLen = physAddrLen;
			m_memType = memType;
		}
		/// <summary>
		/// A missing key among the first three throws, but every key read after them is optional.
		/// </summary>
		public BTHBInstructionNode(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context) {
			m_attributes = (byte)info.GetValue("m_attributes", typeof(byte));
			m_entryIdx = (int)info.GetValue("m_entryIdx", typeof(int));
			m_loopCount = (int)info.GetValue("m_loopCount", typeof(int));

			// If m_memObjIdx is present, it seeds m_segment; if it is absent, the exception is
			// swallowed and m_segment stays 0.
			try {
				int memIdx = (int)info.GetValue("m_memObjIdx", typeof(int));
				m_segment = (uint)memIdx;
			}
			catch {
			}
			// get it from new Serialize Ver.
			try {
				// If present, m_segment overwrites the value taken from m_memObjIdx. The first
				// missing key ends the block, so that field and every later one keep their
				// defaults.
				m_segment = (uint)info.GetValue("m_segment", typeof(uint));
				m_rip = (ulong)info.GetValue("m_rip", typeof(ulong));
				m_physAddr = (ulong)info.GetValue("m_physAddr", typeof(ulong));
				m_pageSize = (ushort)info.GetValue("m_pageSize", typeof(ushort));
				m_physAddrLen = (ushort)info.GetValue("m_physAddrLen", typeof(ushort));
				m_memType = (string)info.GetValue("m_memType", typeof(string));
				m_data = info.GetValue("m_data", typeof(byte[])) as byte[];
				m_xorBytes = info.GetValue("m_xorBytes", typeof(byte[])) as byte[];
			}
			catch {
			}
		}
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("m_attributes", m_attributes);
			info.AddValue("m_entryIdx", m_entryIdx);
			info.AddValue("m_loopCount", m_loopCount);
			info.AddValue("m_segment", m_segment);
			info.AddValue("m_rip", m_rip);
			info.AddValue("m_physAddr", m_physAddr);
			info.AddValue("m_pageSize", m_pageSize);
			info.AddValue("m_physAddrLen", m_physAddrLen);
			info.AddValue("m_memType", m_memType);
			info.AddValue("m_data", m_data);
			info.AddValue("m_xorBytes", m_xorBytes);
		}
		public byte[] XorBytes {
			get { return m_xorBytes; }
			set { m_xorBytes = value; }
		}
		// attributes packed as bits
		public bool DisplayEntryOffset {
			// Both bounds get the same ATTR_BIT index, so each flag is addressed by a single bit
			// position.
			get { return HDTUtilities.GetBitsValue(m_attributes, (int)ATTR_BIT.DISPLAY_ENTRY_OFFSET, (int)ATTR_BIT.DISPLAY_ENTRY_OFFSET) != 0; }
			set {
				if(value == true)
					HDTUtilities.SetBitsValue(ref m_attributes, (int)ATTR_BIT.DISPLAY_ENTRY_OFFSET, (int)ATTR_BIT.DISPLAY_ENTRY_OFFSET, (byte)1);
				else
					HDTUtilities.SetBitsValue(ref m_attributes, (int)ATTR_BIT.DISPLAY_ENTRY_OFFSET, (int)ATTR_BIT.DISPLAY_ENTRY_OFFSET, (byte)0);
			}
		}
		public bool BranchTaken {
			get { return HDTUtilities.GetBitsValue(m_attributes, (int)ATTR_BIT.BRANCH_TAKEN, (int)ATTR_BIT.BRANCH_TAKEN) != 0; }
			set {
				if(value == true)
					HDTUtilities.SetBitsValue(ref m_attributes, (int)ATTR_BIT.BRANCH_TAKEN, (int)ATTR_BIT.BRANCH_TAKEN, (byte)1);
				else
					HDTUtilities.SetBitsValue(ref m_attributes, (int)ATTR_BIT.BRANCH_TAKEN, (int)ATTR_BIT.BRANCH_TAKEN, (byte)0);
			}
		}
		public int EntryIndex {
			get { return m_entryIdx; }
			set { m_entryIdx = value; }
		}
		public int LoopCount {
			get { return m_loopCount; }
			set { m_loopCount = value; }
		}
		public ushort PageSize {
			get { return m_pageSize; }
		}
		public ushort PhysAddrLen {
			get { return m_physAddrLen; }
		}
		public string MemType {
			get { return m_memType; }
		}
		/// <summary>
		/// These overrides answer from the copied fields rather than from a memory object.
		/// </summary>
		public override ulong Segment { get { return (ulong)m_segment; } }
		public override ulong SegmentOffset { get { return (ulong)m_rip; } }
		public override ulong PhysicalAddress { get { return (ulong)m_physAddr; } }
		public override int OpCodesSize { get { return m_data.Length; } }
		public override string Mnemonic { get { return m_mnemonic; } }
		public override byte[] OpCodeBytes { get { return m_data; } }
		// this method should be called only after serialization, in order to work correctly
		public void ConvertDataForCompatibility() {
			// If m_disasmDataObj is null or not a BTHBCodeFlowMemObj, the first call throws
			// NullReferenceException before any field changes.
			ushort pageSize = 0, physAddrLen = 0;
			(m_disasmDataObj as BTHBCodeFlowMemObj).GetPageInfo(out pageSize, out physAddrLen);
			m_segment = (uint)((BTHBCodeFlowMemObj)m_disasmDataObj).Segment;
			// The RIP is the object's start address plus this node's offset: a start of 0x1000 and
			// an m_offset of 0x10 give 0x1010.
			m_rip = ((BTHBCodeFlowMemObj)m_disasmDataObj).StartAddress + (ulong)m_offset;
			m_physAddr = ((BTHBCodeFlowMemObj)m_disasmDataObj).PhysicalAddress(m_offset);
			m_pageSize = pageSize;
			m_physAddrLen = physAddrLen;
			m_memType = (m_disasmDataObj as BTHBCodeFlowMemObj).GetMemType(m_offset);
			m_data = ((BTHBCodeFlowMemObj)m_disasmDataObj).GetMemBytes(m_offset, (uint)m_numOpCodeBytes);
			m_xorBytes = (m_disasmDataObj as BTHBCodeFlowMemObj).GetXORBytes(m_offset, (uint)m_numOpCodeBytes);
			// The node now holds its own data, and a second call throws because m_disasmDataObj is
			// null.
			m_disasmDataObj = null;
		}
	}
}
