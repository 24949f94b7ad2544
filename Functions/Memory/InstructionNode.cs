/*
 * Decodes a single machine instruction from a data object's bytes and answers questions about it:
 * its text, length, addresses, control-flow kind, operands and the memory address it refers to.
 * The constructor reads up to MAX_OPCODE_SIZE bytes at the offset and passes them to Create, which
 * stores the mnemonic text and returns the decoded length. Later queries fetch the bytes again
 * through OpCodeBytes and decode them a second time in the one static decoder that all nodes
 * share. That is why every query sets the decoder's mode from m_codeSize before decoding. Only the
 * offset, mnemonic, length and code size are serialized.
 */
using System;
using System.Runtime.Serialization;
using log4net;
using LANLETRA.HDT.Functions.Registers;


namespace LANLETRA.HDT.Functions.Memory
{
    /// <summary>
    /// A single disassembled instruction.
    /// </summary>
    [Serializable]
    public class InstructionNode : ISerializable
    {
        /// <summary>
        /// Position of the instruction's first byte, counted from the data object's start; every
        /// address property adds it to a base.
        /// </summary>
        protected uint              m_offset;
        protected string            m_mnemonic;
        /// <summary>
        /// Stays at its default until Create runs, so a node built past the end of the data keeps
        /// the default code size.
        /// </summary>
        protected CODE_SIZE         m_codeSize;
        protected DisasmDataObj     m_disasmDataObj;

        /// <summary>
        /// Instruction length in bytes, as returned by Create; it stays 0 when the constructor
        /// returns early, so OpCodeBytes then asks for zero bytes.
        /// </summary>
        protected int       m_numOpCodeBytes = 0;

        /// <summary>
        /// Number of bytes read ahead before decoding, because the instruction's length is not
        /// known until it has been decoded.
        /// </summary>
        public static uint MAX_OPCODE_SIZE = 16;
        private static byte JCC_NEAR_OPCODE_MIN = 0x80;
        private static byte JCC_NEAR_OPCODE_MAX = 0x8F;
        private static byte JCC_SHORT_OPCODE_MIN = 0x70;
        private static byte JCC_SHORT_OPCODE_MAX = 0x7F;
        private static byte JMP_NEAR_REL_8_OPCODE  = 0xEB;
        private static byte JMP_NEAR_REL_16_32_OPCODE  = 0xE9;
        private static byte JMP_FAR_DIR_OPCODE = 0xEA;
        private static byte JMP_INDIR_OPCODE = 0xFF;
        private static byte CALL_NEAR_REL_OPCODE = 0xE8;
        private static byte CALL_FAR_DIR_OPCODE = 0x9A;
        private static int  CALL_INDIR_OPCODE = 0xFF;
        private static byte RET_NEAR_OPCODE = 0xC3;
        private static byte RET_NEAR_IMM_OPCODE = 0xC2;
        private static byte RET_FAR_OPCODE = 0xCB;
        private static byte RET_FAR_IMM_OPCODE = 0xCA;
        private static byte SYSCALL_OPCODE = 0x05;
        private static byte SYSRET_OPCODE  = 0x07;
        private static byte IRET_OPCODE  = 0xCF;
        private static byte LOOPNZ_LOOPNE_OPCODE = 0xE0;
        private static byte LOOPZ_LOOPE_OPCODE = 0xE1;
        private static byte LOOP_OPCODE = 0xE2;
        private static byte JCXZ_OPCODE = 0xE3;
        /// <summary>
        /// The ModRM reg values below tell apart the instructions that share the 0xFF opcode byte;
        /// InstructionType uses them only when the opcode is JMP_INDIR_OPCODE or CALL_INDIR_OPCODE.
        /// </summary>
        private static byte JMP_NEAR_MODRM_REG = 0x4;
        private static byte JMP_FAR_MODRM_REG = 0x5;
        private static byte CALL_NEAR_MODRM_REG = 0x2;
        private static byte CALL_FAR_MODRM_REG = 0x3;

        /// <summary>
        /// A single decoder for every node, so its mode and decoded state belong to whichever call
        /// used it last; each query must set the mode and decode before it reads any result.
        /// </summary>
        static DISASM m_disasm = new DISASM();
        
        /// <summary>
        /// Constructor
        /// </summary>
        public InstructionNode ()
        {
        }

        /// <summary>
        /// If the offset is at or past NumOfBytes, or no bytes come back, the node keeps no
        /// mnemonic and a length of 0; the data object and offset are still stored.
        /// </summary>
        public InstructionNode (DisasmDataObj disasmDataObj, uint offset, CODE_SIZE codeSize)
        {
            m_disasmDataObj = disasmDataObj;
            m_offset        = offset; 

            //get the codebytes
            if (offset >= disasmDataObj.NumOfBytes)
                return;

            // The decoder gets the instruction's absolute address, so it can render relative
            // targets as addresses; for example, StartAddress 0x1000 and offset 0x20 give 0x1020.
            ulong rip = disasmDataObj.StartAddress + offset;
            byte[] codeBytes = disasmDataObj.GetMemBytes (offset, MAX_OPCODE_SIZE);
            if (null == codeBytes)
                return;

            m_numOpCodeBytes = Create (codeBytes, rip, codeSize);
        }
		
		/// <summary>
		/// for getting segmented virtual address in reference to source core 
		/// in case of memnode, it will get actual segment
        /// otherwise it returns 0xFFFFFFFF
	    /// </summary>
        public virtual UInt64 Segment
        {
            get
            {
                // Only MemDisasmObj data objects carry a segment; for any other kind the getter
                // returns the 0xFFFFFFFF marker.
                if (m_disasmDataObj is MemDisasmObj)
                    return (m_disasmDataObj as MemDisasmObj).Segment;

                return 0xFFFFFFFF;
            }
        }

        public virtual UInt64 SegmentOffset
        {
            get
            {
                // Always uses StartAddress, even for a MemDisasmObj, so for such objects it can
                // differ from LinearAddress, which uses StartLinearAddress.
                return (m_disasmDataObj.StartAddress + m_offset);
            }
        }

        /// <summary>
        /// DisasmDataObj
        /// </summary>
        public DisasmDataObj DisasmDataObj
        {
            get
            {
                return m_disasmDataObj;
            }
            set
            {
                m_disasmDataObj = value;
            }
        }

        /// <summary>
        /// Offset - relative to the source memory start
        /// </summary>
        public uint Offset
        {
            get
            {
                return m_offset;
            }
        }

        /// <summary>
        /// LinearAddress
        /// In case of mem, it returns start linear address + offset
        /// Otherwise it returns start address + offset
        /// </summary>
        public UInt64 LinearAddress
        {
            get
            {
                // For example, a StartLinearAddress of 0x2000 and an offset of 0x10 give 0x2010.
                if (m_disasmDataObj is MemDisasmObj)
                    return (m_disasmDataObj as MemDisasmObj).StartLinearAddress + m_offset;
                
                return (m_disasmDataObj.StartAddress + m_offset);
            }
        }

        public virtual UInt64 PhysicalAddress
        {
            get
            {
                // The data object turns the offset into a physical address, so the result depends
                // on that object's own mapping.
                return (m_disasmDataObj.PhysicalAddress(m_offset));
            }
        }

        /// <summary>
        /// Returns the length in bytes of the instruction
        /// </summary>
          public virtual int OpCodesSize
        {
            get
            {
                return (int) m_numOpCodeBytes;
            }
        }

        public virtual string Mnemonic
        {
            get
            {
                return (string)m_mnemonic;
            }
        }

        public virtual byte[] OpCodeBytes
        {
            get
            {
                // The bytes are not cached: each access reads them from the data object again, and
                // the decoding queries depend on this.
                return m_disasmDataObj.GetMemBytes (m_offset, (uint)m_numOpCodeBytes);
            }
        }

          
        /// <summary>
        /// MnemonicOp - first token in Mnemonic
        /// </summary>
        public string MnemonicOp
        {
            get
            {
                // The mnemonic is split at the first space; for "mov eax, ebx" the result is
                // "mov", and a mnemonic with no space comes back whole.
                int indx = m_mnemonic.IndexOf (" ", 0, (m_mnemonic.Length) );
                if (indx >= 0)
                    return (m_mnemonic.Substring (0, indx));

                return (m_mnemonic);
            }
        }

        public string MnemonicCode
        {
            get
            {
                // The text after the first space; for "mov eax, ebx" it is "eax, ebx", and for a
                // mnemonic with no space it is the empty string.
                int indx = m_mnemonic.IndexOf (" ", 0, (m_mnemonic.Length) );
                if (indx >= 0)
                    return (m_mnemonic.Substring (indx + 1, m_mnemonic.Length - (indx + 1)));

                return "";
            }
        }

        /// <summary>
        /// CodeSize
        /// </summary>
        public CODE_SIZE CodeSize
        {
            get
            {
                return m_codeSize;
            }
            set
            {
                m_codeSize = value;
            }
        }

        /// <summary>
        /// Returns the number of Operands in the instruction
        /// </summary>
        public int NumOperands
        {
            get
            {
                // The decoder is shared, so this node's bytes are decoded again first.
                SetDisassembler_Dbit_LongMode (this.m_codeSize);
                m_disasm.Decode (this.OpCodeBytes);
                return (m_disasm.GetNumOperands ());
            }
        }

        /// <summary>
        /// Create() - Returns the size of instruction
        /// </summary>
        /// <param name="data"></param>
        /// <param name="rip"></param>
        /// <param name="codeSize"></param>
        protected int Create (byte[] data, UInt64 rip, CODE_SIZE codeSize) 
        {
            if (null == data)
                return 0;

            // Sets the decoder's mode, disassembles the bytes at rip into text, and records the
            // code size. An empty result is stored as "???", so the mnemonic is never empty after
            // this call. The length the decoder reports becomes the instruction size.
            string strDisasm = "";
            SetDisassembler_Dbit_LongMode (codeSize);
            strDisasm = m_disasm.Disassemble (data, rip);
            m_codeSize = codeSize;

            if (strDisasm.ToString().Length > 0)
            {
                m_mnemonic        = strDisasm.ToString();
            }
            else
            {
                m_mnemonic        = "???";
            }
            // The length refers to the bytes just decoded, so this must come right after
            // Disassemble, before any other use of the shared decoder.
            return m_disasm.GetLength (); //also means OpCodesSize
        }

        protected void SetDisassembler_Dbit_LongMode (CODE_SIZE codeSize)
        {
            // CODESIZE_16 clears both flags, and CODESIZE_32 sets only the D bit. Every other
            // value, including any code size added later, selects long mode.
            if (codeSize == CODE_SIZE.CODESIZE_16)
            {
                m_disasm.SetDbit(false);
                m_disasm.SetLongMode(false);
            }
            else if (codeSize == CODE_SIZE.CODESIZE_32)
            {
                m_disasm.SetDbit(true);
                m_disasm.SetLongMode(false);                
            }
            else
            {
                m_disasm.SetDbit(false);
                m_disasm.SetLongMode(true);
            }
        }

        public INSTRUCTION_TYPE InstructionType()
        {
            // The checks run in order and the first match wins. Each one tests the long-opcode
            // flag, because the same byte value stands for a different instruction in the long
            // table. For example, 0x05 counts as SYSCALL only when the long flag is set.
            SetDisassembler_Dbit_LongMode(this.m_codeSize);
            m_disasm.Decode(this.OpCodeBytes);

            byte opcode = m_disasm.GetOpcode();     // 1st byte
            byte modrmReg = m_disasm.GetModrmReg(); // for opcode = FF, it tells us
            // the actual instruction with REG bits of ModRM bytes
            
            bool isLongOpcode = m_disasm.IsLongopcode();


            // Short conditional jumps, JCXZ_OPCODE and the long-table near conditional jumps are
            // all classed as COND_BRANCH.
            if( false == isLongOpcode && ( (opcode >= JCC_SHORT_OPCODE_MIN) && (opcode <= JCC_SHORT_OPCODE_MAX) 
                    || (JCXZ_OPCODE == opcode) )
                || ( true == isLongOpcode && (opcode >= JCC_NEAR_OPCODE_MIN) && (opcode <= JCC_NEAR_OPCODE_MAX) ) )
                return INSTRUCTION_TYPE.COND_BRANCH;

            if(false == isLongOpcode && ( (JMP_NEAR_REL_8_OPCODE == opcode) || (JMP_NEAR_REL_16_32_OPCODE == opcode) ) )
                return INSTRUCTION_TYPE.JMP_NEAR_REL;

            if (false == isLongOpcode && JMP_FAR_DIR_OPCODE == opcode)
                return INSTRUCTION_TYPE.JMP_FAR_DIR;

            // A 0xFF opcode with ModRM reg 4 or 5 is classed as a jump. With reg 2 or 3 the check
            // below classes it as a call, and any other reg value falls through to OTHERS.
            if(false == isLongOpcode && JMP_INDIR_OPCODE == opcode && 
               (JMP_NEAR_MODRM_REG == modrmReg || JMP_FAR_MODRM_REG == modrmReg) )
                return INSTRUCTION_TYPE.JMP_INDIR;

            if(false == isLongOpcode && CALL_NEAR_REL_OPCODE == opcode)
                return INSTRUCTION_TYPE.CALL_NEAR_REL;

            if(false == isLongOpcode && CALL_FAR_DIR_OPCODE == opcode)
                return INSTRUCTION_TYPE.CALL_FAR_DIR;

            if(false == isLongOpcode && CALL_INDIR_OPCODE == opcode &&
                (CALL_NEAR_MODRM_REG == modrmReg || CALL_FAR_MODRM_REG == modrmReg) )
                return INSTRUCTION_TYPE.CALL_INDIR;

            if(false == isLongOpcode && (RET_NEAR_OPCODE == opcode ||
                    RET_NEAR_IMM_OPCODE == opcode || RET_FAR_OPCODE == opcode ||
                    RET_FAR_IMM_OPCODE == opcode ) )
                return INSTRUCTION_TYPE.RET;

            if(true == isLongOpcode && SYSCALL_OPCODE == opcode)
                return INSTRUCTION_TYPE.SYSCALL;

            if(true == isLongOpcode && SYSRET_OPCODE == opcode )
                return INSTRUCTION_TYPE.SYSRET;

            if(false == isLongOpcode && IRET_OPCODE == opcode)
                return INSTRUCTION_TYPE.IRET;

            // JCXZ_OPCODE does not reach this test, because the conditional-branch check above has
            // already returned for it.
            if(false == isLongOpcode && (LOOPNZ_LOOPNE_OPCODE == opcode || LOOPZ_LOOPE_OPCODE == opcode ||
                LOOP_OPCODE == opcode) ) // they jump when ECX not 0, loop instructions
                return INSTRUCTION_TYPE.LOOP;
            
            return INSTRUCTION_TYPE.OTHERS;
        }

        public UInt64 GetJumpDisplacement ()
        {
            // The result of GetDisplacement is ignored, so an instruction with no displacement
            // returns whatever the decoder leaves in the value, which starts at 0.
            SetDisassembler_Dbit_LongMode (this.m_codeSize);
            m_disasm.Decode (this.OpCodeBytes);
            UInt64 displacement = 0;
            m_disasm.GetDisplacement (ref displacement);

            return (displacement);
        }

        public OPERAND_TYPE GetOperandType(int operand)
        {
            // Like NumOperands, this decodes this node's bytes again in the shared decoder.
            SetDisassembler_Dbit_LongMode(this.m_codeSize);
            m_disasm.Decode(this.OpCodeBytes);
            return ((OPERAND_TYPE)m_disasm.GetOperandType(operand));
        }

        /// <summary>
        /// Returns whether any operand is a memory operand. Each memory operand overwrites
        /// effectiveAddr, so the last one decides the result. If no address is worked out,
        /// effectiveAddr keeps the all-ones value. Register values come from the data object's core
        /// through ReadTarget.
        /// </summary>
        public bool CalculateEffectiveAddress(out UInt64 effectiveAddr)
        {
            UInt64 baseRegValue = 0;
            UInt64 indexRegValue = 0;
            effectiveAddr = 0xffffffffffffffff;
            bool isMem = false;

            int i = 0;
            try
            {
                
                SetDisassembler_Dbit_LongMode(this.m_codeSize);
                m_disasm.Decode(this.OpCodeBytes);

                // An exception anywhere in this loop is caught below, and the method returns
                // whatever isMem and effectiveAddr held at that moment.
                for (i = 0; i < m_disasm.GetNumOperands(); i++)
                {
                    if (m_disasm.GetOperandType(i) == (int)OPERAND_TYPE.MEMORY) //check if the operatand is mem type
                    {
                        UInt64 displacement = 0;
                        isMem = true;

                        if (m_disasm.HasModrm())
                        {
                            // A missing base or index register, or an ID that RegByID cannot
                            // resolve, adds 0 to the sum.
                            if (m_disasm.HasBase())
                            {
                                Register baseReg = m_disasmDataObj.core.RegisterArray.RegByID(m_disasm.GetBaseRegister());
                                if (null != baseReg)
                                {
                                    baseReg.ReadTarget();
                                    baseRegValue = baseReg.Value;
                                }
                            }
                            if (m_disasm.HasIndex())
                            {
                                Register indexReg = m_disasmDataObj.core.RegisterArray.RegByID(m_disasm.GetIndexRegister());
                                if (null != indexReg)
                                {
                                    indexReg.ReadTarget();
                                    indexRegValue = indexReg.Value;
                                }
                            }
                            if (m_disasm.HasSib())
                            {
                                // The SIB scale field is a power of two, so 2 becomes 4. For
                                // example, base 0x1000, index 3, scale field 2 and displacement 8
                                // give 0x1000 + 12 + 8 = 0x1014.
                                int scale = m_disasm.GetSibScale();
                                if (scale > 0)
                                {
                                    scale = (int)Math.Pow(2, scale);
                                }
                                else
                                {
                                    scale = 1;
                                }

                                effectiveAddr = baseRegValue + (indexRegValue * (UInt64)scale);
                                if (m_disasm.GetDisplacement(ref displacement))
                                {
                                    effectiveAddr += displacement;
                                }

                            }
                            else
                            {
                                // Without a SIB byte there is no scaling, so the address is base
                                // plus index plus any displacement.
                                effectiveAddr = baseRegValue + indexRegValue;
                                if (m_disasm.GetDisplacement(ref displacement))
                                {
                                    effectiveAddr += displacement;
                                }
                            }
                        }
                        else
                        {
                            // With no ModRM byte the operand is addressed either through a
                            // register the decoder names for it or by an immediate value. That
                            // immediate becomes the address when the register ID resolves to
                            // nothing.
                            Register reg = m_disasmDataObj.core.RegisterArray.RegByID(m_disasm.GetRegister(i));
                            if (null != reg)
                            {
                                reg.ReadTarget();
                                effectiveAddr = reg.Value;
                            }
                            else
                            {
                                effectiveAddr = m_disasm.GetImmediate();
                            }
                        }
                        
                    }
                }

            }
            catch (Exception)
            {
            }


            return isMem;
        }


        #region ISerializable members

        /// <summary>
        /// The data object is not restored, so a deserialized node needs DisasmDataObj assigned
        /// before any member that reads bytes or addresses is used.
        /// </summary>
        public InstructionNode ( SerializationInfo info, StreamingContext context )
        {
            m_offset = (UInt32)info.GetValue ("m_offset", typeof(UInt32) );
            m_mnemonic = (string)info.GetValue ("m_mnemonic", typeof(string) );
            m_numOpCodeBytes = (int)info.GetValue ("m_numOpCodeBytes", typeof(int) );
            m_codeSize = (CODE_SIZE)info.GetValue ("m_codeSize", typeof(CODE_SIZE) );
        }

        /// <summary>
        /// The field names written here must match the keys read by the deserializing constructor.
        /// </summary>
        public virtual void GetObjectData ( SerializationInfo info, StreamingContext context )
        {
            info.AddValue("m_offset", m_offset);
            info.AddValue("m_mnemonic", m_mnemonic);
            info.AddValue("m_numOpCodeBytes", m_numOpCodeBytes);
            info.AddValue("m_codeSize", m_codeSize);
        }
        #endregion
    }
}
