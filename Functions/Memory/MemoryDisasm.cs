#region Resharper settings
// ReSharper disable InconsistentNaming
#endregion

using System;
using System.Runtime.Serialization;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.WinSymbols;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
	/// <summary>
	/// Description of MemoryDisasm.
	/// </summary>
	[Serializable()]
	public class MemoryDisasm : MemoryAccess, ISerializable
	{
		#region Public Member Variables

		/// <summary>
		/// Disassembly delegate used by both MemoryDisasm
		/// and the indexed memory window to avoid high overhead
		/// of having two sets of disassemblers
		/// </summary>
		public static DISASM Disasm;

		#endregion
		#region Protected Member Variables

		/// <summary>
		/// List of disassembled instructions
		/// </summary>
		private ArrayList m_instructions;
		/// <summary>
		/// Present only when symbol info with a non-null object was supplied; ReadAndDisassemble
		/// dereferences it only when m_symbolInfo is set and enabled.
		/// </summary>
		private WinSymbolsController m_winSymCtrl;
		private WinSymbolSupportInfo m_symbolInfo;
		#endregion

		#region Constructors

		/// <summary>
		/// default constructor
		/// </summary>
		public MemoryDisasm()
			: base()
		{
			Initialize();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="inputs"></param>
		public MemoryDisasm(MemoryInputs inputs)
			: base(inputs)
		{
			Initialize();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="inputs"></param>
		/// <param name="symbolInfo"></param>
		public MemoryDisasm(MemoryInputs inputs, WinSymbolSupportInfo symbolInfo)
			: base(inputs)
		{
			// Must be assigned before Initialize, which reads m_symbolInfo to decide whether to
			// create the symbol controller.
			m_symbolInfo = symbolInfo;
			Initialize();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="core"></param>
		/// <param name="linearAddress"></param>
		public MemoryDisasm(Core core, ulong linearAddress)
			: base(core, linearAddress)
		{
			Initialize();
		}

		/// <summary>
		/// Initialize members
		/// </summary>
		void Initialize()
		{
			m_instructions = new ArrayList();
		// Disassembler integer to string conversion is very slow.
			// Save overhead by storing disassembler as a static member variable.
			if( Disasm == null )
			{
				// The disassembler is shared by every instance, so each decode first resets its D
				// bit and long mode from the instruction's code size.
				Disasm = new DISASM();
			}

			if (m_symbolInfo != null)
			{
				m_winSymCtrl = new WinSymbolsController(m_symbolInfo.SymbolPath);
			}
		}

		#endregion

		#region Public Member Functions

		/// <summary>
		/// Disassemble the current memory data and store the
		/// resulting instructions in the m_instructions list
		/// </summary>
		/// <param name="codeSize">code size used for disassembly</param>
		/// <param name="offset">offset into the memory</param>
		public void Disassemble(CODE_SIZE codeSize, int offset)
		{
			ulong startAddress = StartAddress;
			if ((m_addressType == ADDRESS_TYPE.LOGICAL) ||
				(m_addressType == ADDRESS_TYPE.INDEX))
			{
				// if data is in logical mode, build instruction
				// using the segment offset so that the data displayed
				// on the first line corresponds to the selected linear
				// address.

				startAddress = m_segmentOffset;
			}
			// Each step decodes from at most 16 bytes, the longest x86 instruction, so a buffer
			// tail shorter than that may yield a truncated instruction.
			while (offset < DataCount)
			{
				// produce instruction until complete
				// any instruction that is not completely disassembled is discarded
				InstructionData instr = BuildInstruction(startAddress, offset, GetMemBytes(offset, 16), codeSize);

				// instruction length will be zero if data is undefined
				if (instr.NumBytes < 1)
				{
					// A zero-length result would never advance the offset, so stopping here is
					// what keeps this loop from spinning forever.
					break;
				}

				// add the instruction to the list of disassembled instructions
				m_instructions.Add(instr);

				// update offset
				offset += instr.NumBytes;
			}

			// finished building instructions, make sure offset = DataCount
			if (offset != DataCount)
			{
				// Reached when undecodable data stops the loop early, or when the last instruction
				// overran the buffer end.
				Logger.log.Error(
					"Only able to Disassemble " + offset +
					" bytes out of " + DataCount + " total bytes");
			}
		}

		/// <summary>
		/// Produce a disassembled instruction from the memory data given an offset
		/// </summary>
		/// <param name="startAddress"></param>
		/// <param name="offset"></param>
		/// <param name="data"></param>
		/// <param name="codeSize"></param>
		/// <returns></returns>
		public InstructionData BuildInstruction(ulong startAddress, int offset, byte[] data,
			CODE_SIZE codeSize)
		{
			// Addresses passed to the disassembler are absolute, so relative targets print
			// correctly; e.g. start 0x1000 plus offset 5 decodes at 0x1005.
			startAddress += (ulong)offset;
			SetDisassembler_Dbit_LongMode(codeSize);
			// call c++ method to parse
			// return Mnemonic string which is combination of register names and op code
			String mnemonic = Disasm.Disassemble(data, startAddress);

			// mnemonic will be empty string if data is undefined
			if (mnemonic.Length == 0)
			{
				mnemonic = "???";
			}

			// get instruction size
			int length = Disasm.GetLength();
			// Clamped so an instruction cut off at the end of the buffer never claims bytes that
			// were not read.
			if (length > data.Length)
			{
				length = data.Length;
			}

			// get number of operands
			int numOperands = Disasm.GetNumOperands();

			// build an instruction object
			return new InstructionData(offset, mnemonic, length, numOperands, codeSize);
		}

		/// <summary>
		/// Discard the current list of instructions and re-disassemble using
		/// the given operating mode parameters
		/// </summary>
		/// <param name="instIndex">index of the first instruction to rebuild</param>
		/// <param name="codeSize">code size used for disassembly</param>
		public void ReDisassemble(int instIndex, CODE_SIZE codeSize)
		{
			if (instIndex < m_instructions.Count)
			{
				// rebuild instruction at the given line number
				InstructionData instr = (InstructionData)m_instructions[instIndex];
				// Offsets are stored relative to the data buffer, so this is the byte position
				// disassembly restarts from.
				int offset = (int)instr.Offset;

				// remove all saved instructions from the given line
				m_instructions.RemoveRange(instIndex, m_instructions.Count - instIndex);

				// get the offset for the next instruction
				Disassemble(codeSize, offset);
			}
		}

		/// <summary>
		/// Read data and disassemble it in the given code segment mode
		/// </summary>
		/// <param name="numBytes"></param>
		/// <param name="codeSize"></param>
		public bool ReadAndDisassemble(uint numBytes, CODE_SIZE codeSize)
		{
			bool moreData = false;

			// Start disassembly from last unfinished instruction offset
			// Doing this will leave the last bytes that were read when
			// the instruction buffer was flushed to the Target Disassembler.
			int startDisassembleOffset = DataCount;
			// The read asks for 16 extra bytes so an instruction starting just before this end
			// offset can still be decoded whole; those extra bytes are trimmed afterwards.
			int endDisassembleOffset = (int)(DataCount + numBytes);
			// Read from the starting disassembly offset
			if (ReadTarget((uint)numBytes + 16) == 0)
			{
				// The last instruction may have been shortened at the previous read's end; it is
				// dropped and decoded again from its start now that the bytes after it are read.
				if (m_instructions.Count > 0)
				{
					InstructionData last = (InstructionData)m_instructions[m_instructions.Count - 1];
					startDisassembleOffset = (int)last.Offset;
					m_instructions.RemoveAt(m_instructions.Count - 1);
				}
				int endIndex;
				if (m_instructions.Count < 1)
				{
					endIndex = 0;
				}
				else
				{
					// Remembered before disassembling so symbol lookup can start at the last
					// instruction from the previous read, not the whole list.
					endIndex = m_instructions.Count - 1;
				}
				// Disassemble the data read
				Disassemble(codeSize, (int)startDisassembleOffset);

				// get index of instruction at the disassemble end offset
				int index = GetInstrIndex((ulong)endDisassembleOffset);

				// Drops the 16 look-ahead bytes again, so DataCount becomes the end offset and the
				// next read continues there.
				RemoveData((uint)endDisassembleOffset, false);

				// if instruction not found, decrement disassemble end offset until we find one
				if (index == -1 && m_instructions.Count == 0)
				{
					index = 0;
				}
				else if (index == -1)
				{
					// No instruction begins exactly at the end offset, so step back byte by byte
					// to the instruction that straddles it; the first instruction is at offset 0
					// or later, so this stops once a start is reached.
					while (index == -1)
					{
						endDisassembleOffset--;
						index = GetInstrIndex((ulong)endDisassembleOffset);
					}

					// Adjust the instruction containing the offset by removing defunct instruction bytes
					InstructionData tmp = m_instructions[index] as InstructionData;
					// The straddling instruction is shortened to end at the trimmed buffer end,
					// e.g. offset 98 with 5 bytes and DataCount 100 becomes 2 bytes; the next read
					// decodes it again whole.
					tmp.NumBytes = DataCount - (int)tmp.Offset;
					// Keep the shortened instruction; only the ones after it are removed.
					index++;
				}

				// remove all instructions after the instruction containing the end disassemble offset
				m_instructions.RemoveRange(index, m_instructions.Count - index);

				moreData = true;

				if (m_symbolInfo != null && m_symbolInfo.Enabled)
				{
					m_winSymCtrl.GetInstructionSymbols(this, endIndex, m_instructions.Count - endIndex);
				}
			}

			// return status code
			return moreData;
		}

		/// <summary>
		/// Get the instruction index given an offset into the memory data
		/// </summary>
		/// <param name="offset"></param>
		/// <returns>index to instruction</returns>
		public int GetInstrIndex(ulong offset)
		{
			return GetInstrIndex(offset, 0, m_instructions.Count - 1);

		}

		/// <summary>
		/// Binary search relying on instruction offsets being strictly increasing in list order;
		/// returns -1 unless an instruction starts exactly at the offset.
		/// </summary>
		public int GetInstrIndex(ulong offset, int low, int high)
		{
			int result = -1;

			while (low <= high)
			{
				int mid = (low + high) / 2;
				InstructionData instr = (InstructionData)m_instructions[mid];
				if (offset == instr.Offset)
				{
					result = mid;
					break;
				}
				else if (offset < instr.Offset)
				{
					high = mid - 1;
				}
				else
				{
					low = mid + 1;
				}
			}
			return result;
		}

		#endregion

		#region Public Properties
		/// <summary>
		/// List of disassembled instructions
		/// </summary>
		public ArrayList Instructions
		{
			get { return m_instructions; }
		}

		public byte[] OpCodeBytes(InstructionData instr)
		{
			return GetMemBytes((int)instr.Offset, instr.NumBytes);
		}
		#endregion

		#region Protected Member Functions
		/// <summary>
		/// Set the disassembler D bit and long mode from the code size
		/// </summary>
		/// <param name="codeSize"></param>
		protected void SetDisassembler_Dbit_LongMode(CODE_SIZE codeSize)
		{
			
           if (codeSize == CODE_SIZE.CODESIZE_16)
		   {
			   // 16-bit: D bit clear and not long mode.
			   Disasm.SetDbit(false);
			   Disasm.SetLongMode(false);
		   }
			else if (codeSize==CODE_SIZE.CODESIZE_32)
		   {
           // 32-bit: D bit set; anything other than 16 or 32 is treated as 64-bit long mode.
           Disasm.SetDbit(true);
			Disasm.SetLongMode(false);
		   }
		   else
		   {
			   Disasm.SetDbit(false);
			   Disasm.SetLongMode(true);
		   }

		}

		/// <summary>
		/// Return the displacement, if any of the given instruction
		/// </summary>
		/// <param name="instr"></param>
		/// <param name="disp"></param>
		/// <returns></returns>
		public bool GetDisplacement(InstructionData instr, ref ulong disp)
		{
			SetDisassembler_Dbit_LongMode(instr.CodeSize);

			Disasm.Decode(OpCodeBytes(instr));
			return Disasm.GetDisplacement(ref disp);
		}

		/// <summary>
		/// Determine the instruction type of the given instruction
		/// 
		/// Instruction types
		///  COND_BRANCH - Conditional branch
		///  JMP_NEAR_REL - Jump (E9) or (EB) near (same segment) direct/displacement relative to next instruction
		///  JMP_FAR_DIR - Jump (EA) far (different segment) direct
		///  JMP_INDIR - Jump (FF) indirect
		///  CALL_NEAR_REL - Call (E8) near (same segment) direct/displacement relative to next instruction
		///  CALL_FAR_DIR - Call (9A) far (different code segment) direct
		///  CALL_INDIR - Call (FF) indirect
		///  RET - Return from procedure (C3) or (C2) or (CB) or (CA)
		///  SYSCALL - (0F 05)
		///  SYSRET - (0F 07)
		///  IRET - Return from interrupt (CF)
		///  LOOP - (E0) or (E1) or (E2)
		/// </summary>
		/// <param name="instr"></param>
		/// <returns></returns>
		public INSTRUCTION_TYPE InstructionType(InstructionData instr)
		{
			SetDisassembler_Dbit_LongMode(instr.CodeSize);

			Disasm.Decode(OpCodeBytes(instr));

			byte ops = Disasm.GetOpcode();
			byte opsModRegField = Disasm.GetModrmReg();
			bool isLongOpCode = Disasm.IsLongopcode();

			// Short Jcc and JCXZ are one-byte opcodes; near Jcc are 0F-prefixed, so the
			// long-opcode flag must match the range being tested.
			if ((!isLongOpCode &&
				(((ops >= InstructionData.JCC_SHORT_OPCODE_MIN) &&
				(ops <= InstructionData.JCC_SHORT_OPCODE_MAX)) ||
			// JCXZ - branch if ECX = 0
				 ops == InstructionData.JCXZ_OPCODE)) ||
				(isLongOpCode &&
				(ops >= InstructionData.JCC_NEAR_OPCODE_MIN) &&
				(ops <= InstructionData.JCC_NEAR_OPCODE_MAX)))
			{
				// conditional branch
				return INSTRUCTION_TYPE.COND_BRANCH;
			}
			else if (!isLongOpCode && 
				((ops == InstructionData.JMP_NEAR_REL_8_OPCODE) ||
				(ops == InstructionData.JMP_NEAR_REL_16_32_OPCODE)))
			{
				return INSTRUCTION_TYPE.JMP_NEAR_REL;
			}
			else if (isLongOpCode == false && ops == InstructionData.JMP_FAR_DIR_OPCODE)
			{
				return INSTRUCTION_TYPE.JMP_FAR_DIR;
			}
			else if (isLongOpCode == false && ops == InstructionData.JMP_INDIR_OPCODE)
			{
				// Opcode FF is shared by INC, DEC, CALL, JMP and PUSH; the ModRM reg field picks
				// the jump forms, otherwise it falls through to the call checks.
				if (opsModRegField == InstructionData.JMP_NEAR_MODRM_REG ||
					opsModRegField == InstructionData.JMP_FAR_MODRM_REG)
				{
					return INSTRUCTION_TYPE.JMP_INDIR;
				}
			}

			// A new if chain starts here so an FF instruction rejected as a jump can still be
			// classified as an indirect call.
			if (isLongOpCode == false && ops == InstructionData.CALL_NEAR_REL_OPCODE)
			{
				return INSTRUCTION_TYPE.CALL_NEAR_REL;
			}
			else if (isLongOpCode == false && ops == InstructionData.CALL_FAR_DIR_OPCODE)
			{
				return INSTRUCTION_TYPE.CALL_FAR_DIR;
			}
			else if (isLongOpCode == false && ops == InstructionData.CALL_INDIR_OPCODE)
			{
				if(opsModRegField == InstructionData.CALL_NEAR_MODRM_REG ||
					opsModRegField == InstructionData.CALL_FAR_MODRM_REG)
				{
					return INSTRUCTION_TYPE.CALL_INDIR;
				}
			}
			else if (isLongOpCode == false &&
				(ops == InstructionData.RET_NEAR_OPCODE ||
				ops == InstructionData.RET_NEAR_IMM_OPCODE ||
				ops == InstructionData.RET_FAR_OPCODE ||
				ops == InstructionData.RET_FAR_IMM_OPCODE))
			{
				return INSTRUCTION_TYPE.RET;
			}
			else if (isLongOpCode == true && ops == InstructionData.SYSCALL_OPCODE)
			{
				return INSTRUCTION_TYPE.SYSCALL;
			}
			else if (isLongOpCode == true && ops == InstructionData.SYSRET_OPCODE)
			{
				return INSTRUCTION_TYPE.SYSRET;
			}
			else if (isLongOpCode == false && ops == InstructionData.IRET_OPCODE)
			{
				return INSTRUCTION_TYPE.IRET;
			}
			else if (isLongOpCode == false &&
				(ops == InstructionData.LOOPNZ_LOOPNE_OPCODE ||
				ops == InstructionData.LOOPZ_LOOPE_OPCODE ||
				ops == InstructionData.LOOP_OPCODE))
			{
				return INSTRUCTION_TYPE.LOOP;
			}
			return INSTRUCTION_TYPE.OTHERS;
		}

		/// <summary>
		/// Calculates the effective address of memory, CS:EIP, relative to core
		/// </summary>
		/// <param name="core"></param>
		/// <param name="instr"></param>
		/// <param name="effectiveAddress"></param>
		/// <returns></returns>
		public bool CalculateEffectiveAddress(Core core, InstructionData instr, out ulong effectiveAddress)
		{
			ulong baseVal = 0;
			ulong indexVal = 0;
			// Stays MaxValue if no memory operand is found or decoding throws; the return value
			// tells callers whether it is valid.
			effectiveAddress = ulong.MaxValue;
			bool result = false;
			int offset = 0;

			try
			{
				SetDisassembler_Dbit_LongMode(instr.CodeSize);
				Disasm.Decode(OpCodeBytes(instr));
				offset = 0;
				while (offset < Disasm.GetNumOperands())
				{
					if (Disasm.GetOperandType(offset) == (int)OPERAND_TYPE.MEMORY)
					{
						ulong disp = ulong.MaxValue;
						// Set before the registers are read, so a failure partway through still
						// returns true with a partial address.
						result = true;
						if (Disasm.HasModrm())
						{
							if (Disasm.HasBase())
							{
								Register reg = core.RegisterArray.RegByID(Disasm.GetBaseRegister());
								if (reg != null)
								{
									reg.ReadTarget();
									baseVal = reg.Value;
								}
							}
							if (Disasm.HasIndex())
							{
								Register ndxreg = core.RegisterArray.RegByID(Disasm.GetIndexRegister());
								if (ndxreg != null)
								{
									ndxreg.ReadTarget();
									indexVal = ndxreg.Value;
								}
							}
							if (Disasm.HasSib())
							{
								int sibScale = Disasm.GetSibScale();
								if (sibScale > 0)
								{
									// The SIB scale field encodes a power of two: 0,1,2,3 give
									// factors 1,2,4,8.
									sibScale = (int)Math.Pow(2, sibScale);
								}
								else
								{
									sibScale = 1;
								}
								
								// base + index*scale + displacement, with ulong wraparound; e.g.
								// base 0x1000, index 4, scale 8, disp 0x10 gives 0x1030.
								effectiveAddress = baseVal + indexVal * (ulong)sibScale;
								if(Disasm.GetDisplacement(ref disp))
								{
									effectiveAddress += disp;
								}
							}
							else
							{
								effectiveAddress = baseVal + indexVal;
								if(Disasm.GetDisplacement(ref disp))
								{
									effectiveAddress += disp;
								}
							}
						}
						else
						{
							// Without ModRM the memory operand is taken either from a register the
							// disassembler reports or from an immediate absolute address.
							Register reg = core.RegisterArray.RegByID(Disasm.GetRegister(offset));
							if (reg != null)
							{
								reg.ReadTarget();
								effectiveAddress = reg.Value;
							}
							else
							{
								effectiveAddress = Disasm.GetImmediate();
							}
						}
					}
					// Every operand is examined, so with several memory operands the last one
					// decides the result.
					offset++;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		public bool IsOperandPCRelOrMemory(InstructionData instr, ref OPERAND_TYPE operType)
		{
			SetDisassembler_Dbit_LongMode(instr.CodeSize);
			Disasm.Decode(OpCodeBytes(instr));
			for (int i = 0; i < Disasm.GetNumOperands(); i++)
			{
				operType = (OPERAND_TYPE)Disasm.GetOperandType(i);
				if ( operType == OPERAND_TYPE.MEMORY || operType == OPERAND_TYPE.PCRELATIVE)
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region MemoryAccess Overrides

		/// <summary>
		/// Prepend MemoryDisasm data with given prependData
		/// </summary>
		/// <param name="prependData"></param>
		public void PrependData(MemoryDisasm prependData)
		{
			// The prepended block's end is computed from its last instruction, so both data and
			// instructions must be present.
			if(prependData.DataCount == 0 || prependData.m_instructions.Count == 0)
			{
				Logger.log.Error("Trying to Prepend Memory with no data or instructions");
				return;
			}
			base.PrependData(prependData);

			// update each instruction's offset with the amount of data being prepended
			ulong prependOffset = ((InstructionData)prependData.m_instructions[prependData.m_instructions.Count-1]).Offset +
								 (ulong)((InstructionData)prependData.m_instructions[prependData.m_instructions.Count - 1]).NumBytes;
			foreach(InstructionData instr in m_instructions)
			{
				instr.Offset += prependOffset;
			}

			// now insert the prepend instructions
			m_instructions.InsertRange(0, prependData.m_instructions);
		}

		/// <summary>
		/// Truncate the number of instructions to keep
		/// </summary>
		/// <param name="maxInstr">number of instructions to keep</param>
		/// <param name="fromTop">keep the instructions at the top</param>
		public void KeepMaxInstructions(int maxInstr, bool fromTop)
		{
			if (maxInstr > 0 && maxInstr < m_instructions.Count)
			{
				ulong removeOffset = 0;
				if (fromTop)
				{
					// Keep the first maxInstr instructions and cut the data where the first
					// removed instruction begins.
					removeOffset = ((InstructionData)m_instructions[maxInstr]).Offset;
					m_instructions.RemoveRange(maxInstr, m_instructions.Count - maxInstr);
				}
				else 
				{
					// Keeping the last maxInstr instructions cuts the data before the first kept
					// one, so the kept offsets are renumbered from zero below.
					removeOffset = ((InstructionData)m_instructions[m_instructions.Count - maxInstr]).Offset;
					m_instructions.RemoveRange(0, m_instructions.Count - maxInstr);

					// adjust instruction offset
					ulong newoffset = 0;
					foreach(InstructionData instr in m_instructions)
					{
						// Offsets are rebuilt from lengths, so they stay contiguous; e.g. lengths
						// 3,2 give offsets 0,3.
						instr.Offset = newoffset;
						newoffset += (ulong)instr.NumBytes;
					}
				}
				RemoveData((uint)removeOffset, !fromTop);

			}
		}

		#endregion

		#region Serialization

		/// <summary>
		/// serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public MemoryDisasm(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Only the instruction list is restored here; the symbol objects are not, so symbol
			// lookup stays off after deserialization.
			InstructionData[] instructions = (InstructionData[])info.GetValue("m_instructions", typeof(InstructionData[]));
			m_instructions = new ArrayList(instructions);
		}

		/// <summary>
		/// serialize MemoryDisasm
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("m_instructions", m_instructions.ToArray(typeof(InstructionData)));
		}
		#endregion
	}

	#region class InstructionData
	/// <summary>
	/// Instruction Data
	/// </summary>
	[Serializable()]
	public class InstructionData : ISerializable
	{
		#region Public Member Variables

		/// <summary>
		/// The longest legal x86 instruction is 15 bytes; 16 matches the read size used by
		/// Disassemble.
		/// </summary>
		public const int MAX_OPCODE_SIZE = 16;

		// call type opcodes
		public static int CALL_INDIR_OPCODE = 0xFF;

		// conditional branch opcode min and max ranges
		public static byte JCC_NEAR_OPCODE_MIN = 0x80;
		public static byte JCC_NEAR_OPCODE_MAX = 0x8F;
		public static byte JCC_SHORT_OPCODE_MIN = 0x70;
		public static byte JCC_SHORT_OPCODE_MAX = 0x7F;

		// jump type opcodes
		public static byte JMP_NEAR_REL_8_OPCODE = 0xEB;	// short form of E9
		public static byte JMP_NEAR_REL_16_32_OPCODE = 0xE9;
		public static byte JMP_FAR_DIR_OPCODE = 0xEA;	// jump to different code segment
		public static byte JMP_INDIR_OPCODE = 0xFF;

		public static byte CALL_NEAR_REL_OPCODE = 0xE8;	// call to same code segment
		public static byte CALL_FAR_DIR_OPCODE = 0x9A;	// call to different code segment
		/// <summary>
		/// ModRM reg values 2 and 3 with opcode FF are near and far indirect CALL.
		/// </summary>
		public static byte CALL_NEAR_MODRM_REG = 0x2;
		public static byte CALL_FAR_MODRM_REG = 0x3;

		// ret type opcodes
		public static byte RET_NEAR_OPCODE = 0xC3;
		public static byte RET_NEAR_IMM_OPCODE = 0xC2;
		public static byte RET_FAR_OPCODE = 0xCB;
		public static byte RET_FAR_IMM_OPCODE = 0xCA;

		// syscall/sysret instructions
		public static byte SYSCALL_OPCODE = 0x05;
		public static byte SYSRET_OPCODE  = 0x07;

		// iret
		public static byte IRET_OPCODE = 0xCF;

		// loop instruction opcode
		public static byte LOOPNZ_LOOPNE_OPCODE = 0xE0;
		public static byte LOOPZ_LOOPE_OPCODE = 0xE1;
		public static byte LOOP_OPCODE = 0xE2;
		// branch if ECX equals zero
		public static byte JCXZ_OPCODE = 0xE3;

		// Modrm Reg Fields (for jumps)
		public static byte JMP_NEAR_MODRM_REG = 0x04;
		public static byte JMP_FAR_MODRM_REG = 0x05;
		#endregion

		#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="mnemonic"></param>
		/// <param name="size"></param>
		/// <param name="numOperands"></param>
		/// <param name="codeSize"></param>
		public InstructionData(int offset, string mnemonic, int size,
			int numOperands, CODE_SIZE codeSize)
		{
			m_offset = offset;
			m_mnemonic = mnemonic;
			m_numOpCodeBytes = size;
			m_numOperands = numOperands;
			m_codeSize = codeSize;
		}

		public InstructionData(int offset, string mnemonic, int size,
			int numOperands, CODE_SIZE codeSize, bool isSymbolEntry)
		{
			m_offset = offset;
			m_mnemonic = mnemonic;
			m_numOpCodeBytes = size;
			m_numOperands = numOperands;
			m_codeSize = codeSize;
			m_isSymbolEntry = isSymbolEntry;
		}
		#endregion

		#region Properties

		public bool IsSymbolEntry
		{
			// Derived from the byte count, not m_isSymbolEntry: any zero-length instruction counts
			// as a symbol entry.
			get { return (m_numOpCodeBytes == 0); }
		}

		public ulong Offset
		{
			get { return (ulong)m_offset; }
			// Offsets are stored as int, so values above int.MaxValue do not survive the round
			// trip.
			set { m_offset = (int)value; }
		}
		public string Mnemonic
		{
			get { return m_mnemonic; }
		}

		public string MnemonicOp
		{
			get
			{
				// The mnemonic text is split at its first space into opcode name and operand text.
				int loc = m_mnemonic.IndexOf(" ", 0, m_mnemonic.Length);
				if (loc >= 0)
				{
					return m_mnemonic.Substring(0, loc);
				}
				return m_mnemonic;
			}
		}
		public string MnemonicCode
		{
			get
			{
				int loc = m_mnemonic.IndexOf(" ", 0, m_mnemonic.Length);
				if (loc >= 0)
				{
					return m_mnemonic.Substring(loc + 1);
				}
				return "";
			}
			set
			{
				int loc = m_mnemonic.IndexOf(" ", 0, m_mnemonic.Length);
				if (loc >= 0)
				{
					// Keeps the name and the space, replacing only the operand text; with no space
					// nothing changes.
					m_mnemonic = m_mnemonic.Substring(0, loc + 1);
					m_mnemonic += value;
				}
			}
		}
		public CODE_SIZE CodeSize
		{
			get { return m_codeSize; }
		}
		public int NumBytes
		{
			get { return m_numOpCodeBytes; }
			set { m_numOpCodeBytes = value; }
		}
		public int NumOperands
		{
			get { return m_numOperands; }
		}
		#endregion

		#region Private Variables
		private bool m_isSymbolEntry = false;            // A symbol entry will have zero opcodes
		private int m_numOpCodeBytes = 0;
		private string m_mnemonic;
		private int m_offset;
		private int m_numOperands;
		private CODE_SIZE m_codeSize;

		#endregion

		#region Serialization

		/// <summary>
		/// serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public InstructionData(SerializationInfo info, StreamingContext context)
		{
			m_numOpCodeBytes = (int)info.GetValue("InstructionData_numOpCodeBytes", typeof(int));
			m_mnemonic = (string)info.GetValue("InstructionData_mnemonic", typeof(string));
			m_offset = (int)info.GetValue("InstructionData_offset", typeof(int));
			m_numOperands = (int)info.GetValue("InstructionData_numOperands", typeof(int));
			// Written as the enum and read back as int; serialization converts between them.
			m_codeSize = (CODE_SIZE)info.GetValue("InstructionData_codeSize", typeof(int));

		}

		/// <summary>
		/// Serialize InstructionData
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("InstructionData_numOpCodeBytes", m_numOpCodeBytes);
			info.AddValue("InstructionData_mnemonic", m_mnemonic);
			info.AddValue("InstructionData_offset", m_offset);
			info.AddValue("InstructionData_numOperands", m_numOperands);
			info.AddValue("InstructionData_codeSize", m_codeSize);
		}
		#endregion
	}

	#endregion
}
