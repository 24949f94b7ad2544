using LANLETRA.HDT.HDTLib.Disassembly;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Features.BIOSDebugger
{
    public class DisasmViewController : DisassemblyGUIController
    {
        //(!) The first instructions at the TOP of the bucket are removed due to the inaccuracy of disassembly around area where code length changed i.e. 16-bit to 32-bit and vice versa
        public static uint NUM_INSTRS_THROW_AWAY = 5;
        /// <summary>
        /// Size of one window in instructions; byte reads are this count times the maximum opcode
        /// size, so a window never runs short of bytes.
        /// </summary>
        public static int NUM_INSTRS_READ = 100;

        public DisasmViewController()
        {
        }

        /// <summary>
        /// Returns true only when the cached disassembly did not contain CS:RIP and a new window
        /// had to be built; csripIndex is then NUM_INSTRS_READ.
        /// </summary>
        public bool GenerateInstructions(out ulong csripAddress, out int csripIndex)
        {
            bool needToDisasm = false;
            MemoryInputs memInput;

            memInput = new MemoryInputs(m_core);
            memInput.SetCSRip();
            memInput.Refresh();

            csripAddress = memInput.GetLinearAddress();

            // A negative index means CS:RIP is not on an instruction boundary in the current
            // window, so the window is rebuilt around it.
            csripIndex = m_memDisasm.GetInstrIndex(csripAddress - m_memDisasm.StartAddress);

            if (csripIndex < 0)
            {
                needToDisasm = true;                
                uint instrBufferSize;
                MemoryDisasm disasm;
                
                instrBufferSize = (uint)NUM_INSTRS_READ * InstructionNode.MAX_OPCODE_SIZE;
                m_memDisasm = new MemoryDisasm(memInput);
                if (m_memDisasm.ReadAndDisassemble(instrBufferSize, m_core.OpMode.CodeSize))
                {
                    // Keep the first NUM_INSTRS_READ instructions starting at CS:RIP; these form
                    // the lower half of the view.
                    m_memDisasm.KeepMaxInstructions(NUM_INSTRS_READ, true);

                    //(!) Added 5 instructions read at the TOP of the bucket to avoid inaccuracy of disassembly 
                    instrBufferSize = (uint)(NUM_INSTRS_READ + NUM_INSTRS_THROW_AWAY) * InstructionNode.MAX_OPCODE_SIZE;
                    // Step back by (100 + 5) * MAX_OPCODE_SIZE bytes so that, after dropping the
                    // leading instructions, up to NUM_INSTRS_READ of them still precede CS:RIP.
                    memInput.SegmentOffset -= instrBufferSize;
                    disasm = new MemoryDisasm(memInput);
                    if (disasm.ReadAndDisassemble(instrBufferSize, m_core.OpMode.CodeSize))
                    {
                        // Keep the last NUM_INSTRS_READ instructions, the ones closest to CS:RIP,
                        // and drop the earlier, less reliable ones.
                        disasm.KeepMaxInstructions(NUM_INSTRS_READ, false);
                        m_memDisasm.PrependData(disasm);
                        // After prepending, CS:RIP sits just after the NUM_INSTRS_READ prepended
                        // instructions.
                        csripIndex = NUM_INSTRS_READ;
                    }
                }
            }

            // If either read fails, the window may be left without the backward half while the
            // method still returns true.
            return needToDisasm;
        }

        /// <summary>
        /// Scrolls up by prepending one window read before the current start; returns the new index
        /// of the former top, or 0 if the read fails.
        /// </summary>
        public int MoveUp()
        {
            int topIndex = 0;

            m_memDisasm.KeepMaxInstructions(NUM_INSTRS_READ, true);

            //(!) Added 5 instructions read at the TOP of the bucket to avoid inaccuracy of disassembly 
            MemoryInputs memInput = m_memDisasm.GetInputs();
            uint instrBufferSize = (uint)(NUM_INSTRS_READ + NUM_INSTRS_THROW_AWAY) * InstructionNode.MAX_OPCODE_SIZE;
            memInput.SegmentOffset -= instrBufferSize;
            MemoryDisasm disasm = new MemoryDisasm(memInput);
            if (disasm.ReadAndDisassemble(instrBufferSize, m_core.OpMode.CodeSize))
            {
                m_memDisasm.KeepMaxInstructions(NUM_INSTRS_READ, true);
                disasm.KeepMaxInstructions(NUM_INSTRS_READ, false);
                m_memDisasm.PrependData(disasm);
                topIndex = NUM_INSTRS_READ;
            }

            return topIndex;
        }

        /// <summary>
        /// Scrolls down by disassembling further and trimming to a 2 * NUM_INSTRS_READ window;
        /// returns 0 when the read fails.
        /// </summary>
        public int MoveDown()
        {
            int newTopIndex = 0;

            uint instrBufferSize = InstructionNode.MAX_OPCODE_SIZE * (uint)NUM_INSTRS_READ;
            if (m_memDisasm.ReadAndDisassemble(instrBufferSize, m_core.OpMode.CodeSize))
            {
                // Trim in two steps: first limit the total to three windows from one end, then to
                // two from the other, so the view stays bounded at 200 instructions.
                m_memDisasm.KeepMaxInstructions(NUM_INSTRS_READ * 3, true);
                m_memDisasm.KeepMaxInstructions(NUM_INSTRS_READ * 2, false);
                newTopIndex = NUM_INSTRS_READ;
            }
            return newTopIndex;
        }

        /// <summary>
        /// Returns false only when CS:RIP lies inside the visible range but on no instruction
        /// start, meaning the displayed decoding no longer matches and must be redone.
        /// </summary>
        public bool VerifyCSRIP(ulong csripAddr, int topIndex, int botIndex)
        {
            ulong offset = csripAddr - m_memDisasm.StartAddress;
            bool pass = true;

            //Check to see if CSRIP is within the current instruction set, 
            //if so verify to see if they see an exact instruction match.
            //This is to keep a smooth transition of CSRIP on the disassembly when single stepping
            if (((InstructionData)m_memDisasm.Instructions[topIndex]).Offset <= offset && ((InstructionData)m_memDisasm.Instructions[botIndex]).Offset >= offset)
            {
                if (m_memDisasm.GetInstrIndex(offset, topIndex, botIndex) < 0)
                {
                    pass = false;
                }
            }

            return pass;
        }
    }
}
