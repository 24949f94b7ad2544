/*
 * Annotates disassembled target instructions with Windows symbols. GetInstructionSymbols works
 * back from the last instruction and asks GetModuleContainAddr for the loaded PE module holding
 * each address. That method checks a cached module list; on a miss, CreateModuleObj scans target
 * memory backward for an MZ/PE header and reads the PDB file name from the CodeView debug entry.
 * GetSymbol loads that PDB into a single WinSymbolEngine, reloading only when the module's PDB
 * changes. A header line is inserted wherever the enclosing symbol name changes, and
 * GetOperandSymbol rewrites address operands as symbol names. The module list is static, shared by
 * every instance, and is emptied when JTagOperation raises OnDBReadyAssertedAll.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.WinSymbols
{
    // Get symbols from disassembled code and from addresses
    public class WinSymbolsController
    {
        /// <summary>
        /// Byte offsets and sizes of fields in the PE optional header, counted from its start. The
        /// debug data directory entry sits 16 bytes further in for PE32+ (160) than for PE32 (144),
        /// and the magic number tells the two formats apart.
        /// </summary>
        private struct OptionalHeader
        {
            public static byte MAGIC_NUM_OFFSET = 0;
            public static byte MAGIC_NUM_SIZE = 2;
            public static byte IMAGE_SIZE_OFFSET = 56;
            public static byte IMAGE_SIZE_SIZE = 4;
            public static byte DEBUG_DATA_DIR_PE32_OFFSET = 144;
            public static byte DEBUG_DATA_DIR_PE32P_OFFSET = 160;
            public static byte DEBUG_DATA_DIR_SIZE = 8;

            public static byte BASE_OF_CODE_OFFSET = 20;
            public static byte BASE_OF_CODE_SIZE = 4;
            public static byte SIZE_OF_CODE_OFFSET = 4;
            public static byte SIZE_OF_CODE_SIZE = 4;

            public static ushort PE32 = 0x010b;
            public static ushort PE32P = 0x020b;
        }

        /// <summary>
        /// Offsets inside one debug directory entry: the type is at 12, then the 4-byte size of the
        /// raw data at 16 and its 4-byte address at 20, read together as 8 bytes.
        /// </summary>
        private struct DebugSection
        {
            public static byte DEBUG_TYPE_OFFSET = 12;
            public static byte DEBUG_TYPE_SIZE = 4;
            public static byte RAW_DATA_SIZE_ADDR_OFFSET = 16;
            public static byte RAW_DATA_SIZE_ADDR_SIZE = 8;
        }

        private enum DebugType : int
        {
            IMAGE_DEBUG_TYPE_UNKNOWN        = 0,
            IMAGE_DEBUG_TYPE_COFF           = 1,
            IMAGE_DEBUG_TYPE_CODEVIEW       = 2,
        }

        /// <summary>
        /// One symbol engine serves every module, and it holds only the PDB named by
        /// m_symEngPdbFile.
        /// </summary>
        private WinSymbolEngine m_symEng;
        /// <summary>
        /// Name of the last symbol a header line was inserted for. It is kept across calls, so a
        /// range that continues inside the same function gets no second header.
        /// </summary>
        private string m_subroutineSymbol;
        private string m_symEngPdbFile;
        private string m_pdbSearchPath;
        /// <summary>
        /// Index into m_modulesList of the module that matched last; it is tried first on the next
        /// lookup, and -1 means none.
        /// </summary>
        private int m_curModIdx;
        /// <summary>
        /// Index of the known module whose end is highest while still below the searched address,
        /// or -1 once a containing module has been found or when none lies below. CreateModuleObj uses it to stop its
        /// backward scan.
        /// </summary>
        private int m_closestModIdx;

        private static ushort DOS_SIG = 0x5a4d;  // "MZ"
        private static byte DOS_SIG_SIZE = sizeof(ushort);
        /// <summary>
        /// Offset within the DOS header of the 4-byte field that holds the PE signature's offset
        /// from the image start.
        /// </summary>
        private static byte PE_SIG_RVA_RVA = 60;
        private static byte PE_SIG_RVA_SIZE = 4;
        private static uint PE_SIG = 0x00004550; // "PE\0\0"
        private static byte PE_SIG_SIZE = 4;
        /// <summary>
        /// The optional header starts right after the 4-byte PE signature and this 20-byte COFF
        /// header.
        /// </summary>
        private static byte COFF_HEADER_SIZE = 20;
        private static ushort PAGE_ALIGN = (ushort)0x1000;
        /// <summary>
        /// Caps the backward header scan at 8 MiB, which is 2048 pages of 4 KiB.
        /// </summary>
        private static uint MAX_IMAGE_SIZE = (uint)(8 * 1024 * 1024); // Limit to 8 MBs

        /// <summary>
        /// Static, so modules found by one controller are seen by all. m_curModIdx and
        /// m_closestModIdx are per instance but index into this shared list.
        /// </summary>
        private static ArrayList m_modulesList = new ArrayList();

        private string m_errorMsg;
        public string ErrorMessage { get { return m_errorMsg; } }

        /// <summary>
        /// Unlike the other constructor, this one leaves m_pdbSearchPath null. Each instance
        /// subscribes to the static OnDBReadyAssertedAll event, which then keeps a reference to it.
        /// </summary>
        public WinSymbolsController()
        {
            m_symEng = new WinSymbolEngine();
            m_subroutineSymbol = "";
            m_symEngPdbFile = "";
            m_curModIdx = -1;

            JTagOperation.OnDBReadyAssertedAll += this.JTagOperation_OnDBReadyAssertedAll;
        }

        public WinSymbolsController(string pdbSearchPath)
        {
            // Search path passed to the symbol engine when a module's PDB file has to be located.
            m_pdbSearchPath = pdbSearchPath;
            m_symEng = new WinSymbolEngine();
            m_subroutineSymbol = "";
            m_symEngPdbFile = "";
            m_curModIdx = -1;

            JTagOperation.OnDBReadyAssertedAll += this.JTagOperation_OnDBReadyAssertedAll;
        }
       
        /// <summary>
        /// Returns true when the range is empty or every address falls in a module. Returns false
        /// at the first address with no module, and ErrorMessage usually says why. A failed symbol
        /// lookup does not fail the call. Works backward: each pass takes the module of the last
        /// unprocessed instruction, annotates the run of instructions in that module, and moves the
        /// end back to where that run begins.
        /// </summary>
        public bool GetInstructionSymbols(MemoryDisasm memObj, int startInstrIdx, int numInstrs)
        {
            m_errorMsg = ""; // Reset error message

            // Range of disassembled code to get symbols
            ArrayList instrList = memObj.Instructions.GetRange(startInstrIdx, numInstrs);
            // GetRange returns a view over memObj.Instructions, not a copy, so the header lines
            // inserted below go into the disassembly's own list. It throws if the requested range
            // exceeds that list.
            if (instrList.Count < 1)
            {
                return true;
            }

            int instrIdx;
            int endIdx = instrList.Count;

            Core core = memObj.GetInputs().Core;


            ModuleInfo mod = null;
            m_closestModIdx = 0;
            // endIdx is one past the last instruction still to process. Each pass lowers it, and
            // the loop ends when it reaches 0.
            while (endIdx > 0)
            {
                // Get module of the end address
                instrIdx = endIdx - 1;
                UInt64 endLinAddr = memObj.StartAddress + (uint)(instrList[instrIdx] as InstructionData).Offset;
                mod = GetModuleContainAddr(core, endLinAddr);
                if (mod != null)
                {
                    // Get start index of disassembled code
                    if (memObj.StartAddress + (uint)(instrList[0] as InstructionData).Offset >= mod.BaseAddress && 
                        memObj.StartAddress + (uint)(instrList[0] as InstructionData).Offset <= mod.EndAddress)
                    {
                        // The first instruction is already in this module, so this pass finishes
                        // the whole range.
                        endIdx = 0;
                    }
                    else
                    {
                        // Otherwise the first instruction inside the module becomes the new end,
                        // and the instructions before it go to the next pass. Example: with
                        // instructions 0-5 where the module holds 2-5, endIdx becomes 2 and the
                        // next pass starts from instruction 1.
                        for (int i = 0; i <= instrIdx; i++)
                        {
                            if (memObj.StartAddress + (uint)(instrList[i] as InstructionData).Offset >= mod.BaseAddress && 
                                memObj.StartAddress + (uint)(instrList[i] as InstructionData).Offset <= mod.EndAddress)
                            {
                                endIdx = i;
                                break;
                            }
                        }
                    }

                    // Annotates indices endIdx through instrIdx. An instruction whose symbol
                    // lookup returns null is left unchanged.
                    for (int i = endIdx; i <= instrIdx; i++)
                    {
                        WinSymbolEngine.SYMBOL sym;

                        InstructionData instr = instrList[i] as InstructionData;
                        sym = GetSymbol(core, mod, 
                                memObj.StartAddress + (uint)instr.Offset);
                        if (sym != null)
                        {
                            // A header line is inserted only when the symbol name differs from the
                            // last one seen, marking where a new function starts.
                            if (sym.Name != m_subroutineSymbol)
                            {
                                m_subroutineSymbol = sym.Name;
                                // The header reuses the instruction's offset and code size. Its
                                // label uses the PDB name minus its last four characters, the .pdb
                                // extension that CreateModuleObj keeps.
                                instrList.Insert(i, new InstructionData((int)instr.Offset, 
                                    sym.SymbolString(mod.PdbFileName.Substring(0, mod.PdbFileName.Length-4)), 
                                    0, 0, instr.CodeSize));
                                // The inserted header pushed the current instruction to i+1, so
                                // stepping i skips past it, and instrIdx grows so the run still
                                // ends on the same instruction. Indices below endIdx do not move,
                                // so later passes stay valid.
                                i++;
                                instrIdx++;
                            }

                            // Only instructions that resolved to a symbol get their operands
                            // rewritten.
                            GetOperandSymbol(memObj, instr);
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the symbol covering linAddr, looked up by its offset from the module base, or
        /// null when the PDB cannot be found or loaded. The PDB path is found once and stored on
        /// the module. The engine is reinitialized only when the module's PDB differs from the
        /// loaded one, so alternating between modules reloads the engine each time.
        /// </summary>
        private WinSymbolEngine.SYMBOL GetSymbol(Core core, ModuleInfo mod, UInt64 linAddr)
        {
            if (mod.PdbFileFullPath.Length < 1 || m_symEngPdbFile != mod.PdbFileFullPath)
            {
                if (mod.PdbFileFullPath.Length < 1)
                {
                    mod.PdbFileFullPath = m_symEng.FindPdbFullPath(mod.PdbFileName, m_pdbSearchPath);
                    if (mod.PdbFileFullPath.Length < 1)
                    {
                        m_errorMsg = "Failed to get symbols: could not find the symbol file " +
                            m_pdbSearchPath + "\\" + mod.PdbFileName + "\nMake sure your symbol file path is correct.";
                        return null;
                    }
                }

                if (m_symEng.Initialize(mod.PdbFileFullPath, mod.BaseAddress, mod.ModuleSize) == true)
                {
                    m_symEngPdbFile = mod.PdbFileFullPath;
                }
                else
                {
                    return null;
                }
            }

            return m_symEng.GetSymbolFromAddress((UInt32)(linAddr - mod.BaseAddress));
        }

        /// <summary>
        /// For a PC-relative or memory operand that has a displacement, computes the target address
        /// and finds its hex text in the mnemonic. That text is replaced with the symbol string
        /// followed by the original text in parentheses. Returns with the instruction unchanged
        /// when any step fails to match.
        /// </summary>
        private void GetOperandSymbol(MemoryDisasm memObj, InstructionData instr)
        {
            WinSymbolEngine.SYMBOL sym;

            UInt64 disp = 0;
            OPERAND_TYPE opType = OPERAND_TYPE.NONE;
            if (memObj.IsOperandPCRelOrMemory(instr, ref opType) && memObj.GetDisplacement(instr, ref disp))
            {
                // Calculate effective address
                UInt64 effLinAddr;
                if (opType == OPERAND_TYPE.PCRELATIVE)
                {
                    // A PC-relative target is counted from the end of the instruction. Example:
                    // start 0x1000, offset 0x10, a 5-byte instruction and displacement 0x20 give
                    // 0x1000 + 0x10 + 5 + 0x20 = 0x1035.
                    effLinAddr = memObj.StartAddress + instr.Offset + (uint)instr.NumBytes + disp;
                }
                else
                {
                    memObj.CalculateEffectiveAddress(memObj.GetInputs().Core, instr, out effLinAddr);
                }
                if (instr.CodeSize == CODE_SIZE.CODESIZE_32)
                {
                    // Keeps only the low 32 bits, so an address computed in 32-bit code wraps at 4
                    // GiB.
                    effLinAddr = effLinAddr & 0xffffffff;
                }

                // Find index of the address string in the instruction mnemonic
                string effLinAddrHexStr = String.Format("{0:x}", effLinAddr);
                string mnemonicCode = instr.MnemonicCode;
                // {0:x} gives lowercase hex without leading zeros, so a match needs the mnemonic
                // to show the address in that same form.
                int idx = mnemonicCode.IndexOf(effLinAddrHexStr, 0);
                if (idx < 0)
                {
                    return;
                }
                // A loc_ prefix right before the number is taken in too, so the prefix is replaced
                // along with the number.
                if (idx >= 4 && mnemonicCode.Substring(idx - 4, 4) == "loc_")
                {
                    idx -= 4;
                }

                // Get module address
                ModuleInfo mod = GetModuleContainAddr(memObj.GetInputs().Core, effLinAddr);
                if (mod != null)
                {
                    // Get symbol and update mnemonic code
                    sym = GetSymbol(memObj.GetInputs().Core, mod, effLinAddr);
                    if (sym == null)
                    {
                        return;
                    }
                    // The replaced text runs from idx through the first 'h' after it. Neither hex
                    // digits nor the loc_ prefix contain an 'h', so this is the end of the address
                    // text.
                    int endIdx = instr.MnemonicCode.IndexOf("h", idx);
                    if (endIdx < 0)
                    {
                        return;
                    }
                    effLinAddrHexStr = "";
                    if (endIdx >= 0)
                    {
                        effLinAddrHexStr = mnemonicCode.Substring(idx, endIdx - idx + 1);
                    }
                    // Removing and inserting at the same idx puts the symbol text exactly where
                    // the address was.
                    mnemonicCode = instr.MnemonicCode.Remove(idx, endIdx - idx + 1);
                    mnemonicCode = mnemonicCode.Insert(idx, sym.SymbolString(
                            mod.PdbFileName.Substring(0, mod.PdbFileName.Length-4)) + " (" + effLinAddrHexStr + ")");
                    instr.MnemonicCode = mnemonicCode;
                }
            }
        }

        /// <summary>
        /// Finds the module holding linAddr: first the module that matched last, then by a linear
        /// scan of the shared list, and otherwise by building one from target memory.
        /// </summary>
        private ModuleInfo GetModuleContainAddr(Core core, UInt64 linAddr)
        {
            ModuleInfo mod = null;
            m_closestModIdx = -1;

            // Check module list
            if (m_curModIdx >= 0 && m_curModIdx < m_modulesList.Count &&
                    linAddr >= (m_modulesList[m_curModIdx] as ModuleInfo).BaseAddress &&
                    linAddr <= (m_modulesList[m_curModIdx] as ModuleInfo).EndAddress)
            {
                m_closestModIdx = -1;
                return (m_modulesList[m_curModIdx] as ModuleInfo);
            }
            // On a cache miss the list is rescanned from the start. m_curModIdx ends at the
            // matching index, or at the list count when nothing matches, unless CreateModuleObj
            // then sets it.
            m_curModIdx = 0;
            while (m_curModIdx < m_modulesList.Count)
            {
                mod = (m_modulesList[m_curModIdx] as ModuleInfo);
                if (linAddr >= mod.BaseAddress && linAddr <= mod.EndAddress)
                {
                    m_closestModIdx = -1;
                    return mod;
                }
                // Tracks the nearest module lying wholly below linAddr. The first such module is the
                // starting candidate.
                if (linAddr > mod.EndAddress && (m_closestModIdx < 0 || mod.EndAddress > (m_modulesList[m_closestModIdx] as ModuleInfo).EndAddress))
                {
                    m_closestModIdx = m_curModIdx;
                }
                m_curModIdx++;
            }

            // Create module info
            mod = CreateModuleObj(core, linAddr);
            return mod;
        }

        /// <summary>
        /// Walks back one 4 KiB page at a time from the page holding linearAddress, looking for an
        /// MZ header whose PE signature matches. It then checks that the address lies inside that
        /// image and reads the first debug directory entry. If that entry is CodeView, the PDB name
        /// is taken from its data and a new module is appended to the shared list and made current.
        /// Most failed reads or checks set ErrorMessage and return null.
        /// </summary>
        private ModuleInfo CreateModuleObj(Core core, UInt64 linearAddress)
        {
            // Find module address
            UInt32 sig = 0;
            UInt32 numBlocks = MAX_IMAGE_SIZE / PAGE_ALIGN;
            UInt32 peSigRVA = 0;
            MemoryAccess memIO;
            String pdbFile = "";
            UInt32 imageSize;
            String helpMsg = "\nMake sure you are booting Windows or in Windows.";

            // Optimize startAddr
            UInt64 startAddr = (linearAddress & (~((UInt64)(PAGE_ALIGN-1)))) + PAGE_ALIGN;
            // startAddr starts one page above the page base, so the first decrement lands on the
            // page holding the address: 0x401234 gives 0x402000, and 0x401000 is checked first.
            // numBlocks starts at 2048, which bounds the scan to 2048 pages.
            do
            {
                startAddr -= PAGE_ALIGN;
                numBlocks--;
                
                // Read MZ signature to confirm start of module PE header
                memIO = new MemoryAccess(core, startAddr);
                int dataLen = (int)memIO.ReadTarget(DOS_SIG_SIZE);

                // A non-zero return from ReadTarget counts as a failed read here and for every
                // read below, and one unreadable page ends the whole search.
                if (dataLen != 0)
                {
                    m_errorMsg = "Failed to get symbols: could not read memory for DOS signature." + helpMsg;
                    return null;
                }
                if (BitConverter.ToUInt16(memIO.GetMemBytes(), 0) == DOS_SIG)
                {
                    // Read NT signature (PE\0\0) to confirm module PE header
                    memIO = new MemoryAccess(core, startAddr + PE_SIG_RVA_RVA);
                    dataLen = (int)memIO.ReadTarget(PE_SIG_RVA_SIZE);

                    if (dataLen != 0)
                    {
                        m_errorMsg = "Failed to get symbols: could not read memory for PE signature relative virtual address" + helpMsg;
                        return null;
                    }
                    // The 4-byte value at offset 60 is the PE signature's offset from the
                    // candidate image start.
                    peSigRVA = BitConverter.ToUInt32(memIO.GetMemBytes(), 0);
                    memIO = new MemoryAccess(core, startAddr + peSigRVA);
                    dataLen = (int)memIO.ReadTarget(PE_SIG_SIZE);

                    if (dataLen != 0)
                    {
                        m_errorMsg = "Failed to get symbols: could not read memory for PE signature" + helpMsg;
                        return null;
                    }
                    sig = BitConverter.ToUInt32(memIO.GetMemBytes(), 0);
                }

                // Check module list again, just in case the startAddr has been updated.
                if (m_closestModIdx >= 0 && m_closestModIdx < m_modulesList.Count &&
                    startAddr >= (m_modulesList[m_closestModIdx] as ModuleInfo).BaseAddress &&
                    startAddr < (m_modulesList[m_closestModIdx] as ModuleInfo).EndAddress)
                {
                    // The scan has walked into the nearest known module below the address, so no
                    // unknown image start lies between that module and the address. If the address
                    // is past that module's end, it belongs to no module.
                    if (linearAddress > (m_modulesList[m_closestModIdx] as ModuleInfo).EndAddress)
                    {
                        m_curModIdx = -1;
                        m_errorMsg = "Failed to get symbols: could not find the module" + helpMsg;
                        return null;
                    }
                    m_curModIdx = m_closestModIdx;
                    return (m_modulesList[m_closestModIdx] as ModuleInfo);
                }
            } while (sig != PE_SIG && numBlocks > 0);

            // Reached when 2048 pages were checked without finding a matching PE signature.
            if (sig != PE_SIG)
            {
                m_errorMsg = "Failed to get symbols: could not find the module" + helpMsg;
                return null;
            }

            // Get PE optional header
            peSigRVA += (UInt32)(PE_SIG_SIZE + COFF_HEADER_SIZE);
            // The optional header follows the 4-byte PE signature and the 20-byte COFF header.
            // With the signature at offset 0xF0, the optional header starts at 0xF0 + 24 = 0x108
            // from the image start.
            UInt64 optHeaderAddr = startAddr + peSigRVA;

            // Read the magic number (PE32 or PE32+)
            memIO = new MemoryAccess(core, optHeaderAddr + OptionalHeader.MAGIC_NUM_OFFSET);
            if (memIO.ReadTarget(OptionalHeader.MAGIC_NUM_SIZE) != 0)
            {
                m_errorMsg = "Failed to get symbols: could not read memory for the magic number";
                return null;
            }
            UInt16 opHeaderMagicNum = BitConverter.ToUInt16(memIO.GetMemBytes(), 0);

            // Get image size
            memIO = new MemoryAccess(core, optHeaderAddr + OptionalHeader.IMAGE_SIZE_OFFSET);
            if (memIO.ReadTarget(OptionalHeader.IMAGE_SIZE_SIZE) != 0)
            {
                return null;
            }
            imageSize = BitConverter.ToUInt32(memIO.GetMemBytes(), 0);
            // SizeOfImage bounds the module. An address at or past its end means the header found
            // belongs to a module lower in memory.
            if (linearAddress >= startAddr + imageSize)
            {
                m_errorMsg = "Failed to get symbols: could not find the module" + helpMsg;
                return null;
            }

            // Get relative virtual address of the debug data directory
            UInt32 debugDataDirOffset = 0;
            if (opHeaderMagicNum == OptionalHeader.PE32)
            {
                debugDataDirOffset = OptionalHeader.DEBUG_DATA_DIR_PE32_OFFSET;
            }
            else if (opHeaderMagicNum == OptionalHeader.PE32P)
            {
                debugDataDirOffset = OptionalHeader.DEBUG_DATA_DIR_PE32P_OFFSET;
            }
            else
            {
                m_errorMsg = "Failed to get symbols: the module is not PE32 or PE32+";
                return null;
            }
            memIO = new MemoryAccess(core, optHeaderAddr + debugDataDirOffset);
            if (memIO.ReadTarget(OptionalHeader.DEBUG_DATA_DIR_SIZE) != 0)
            {
                m_errorMsg = "Failed to get symbols: could not read memory for the Debug Data Directory";
                return null;
            }
            // Only the first 4 of the 8 bytes read, the directory's address, are used, and that
            // address is taken as an offset from the image start.
            UInt32 debugDataDirAddr = BitConverter.ToUInt32(memIO.GetMemBytes(), 0);

            // Find the pdb file name
            UInt64 debugDataDirLinAddr = startAddr + debugDataDirAddr;
            
            // Read debug type to confirm the debug info is CODEVIEW
            memIO = new MemoryAccess(core, debugDataDirLinAddr + DebugSection.DEBUG_TYPE_OFFSET);
            if (memIO.ReadTarget(DebugSection.DEBUG_TYPE_SIZE) != 0)
            {
                m_errorMsg = "Failed to get symbols: could not read memory for the debug type";
                return null;
            }
            // Only the first debug directory entry is examined. If it is not CodeView, pdbFile
            // stays empty and the method fails below.
            if (BitConverter.ToUInt32(memIO.GetMemBytes(), 0) == (UInt32)DebugType.IMAGE_DEBUG_TYPE_CODEVIEW)
            {
                memIO = new MemoryAccess(core, debugDataDirLinAddr + DebugSection.RAW_DATA_SIZE_ADDR_OFFSET);
                if (memIO.ReadTarget(DebugSection.RAW_DATA_SIZE_ADDR_SIZE) != 0)
                {
                    m_errorMsg = "Failed to get symbols: could not read memory for the raw data address and size";
                    return null;
                }
                UInt32 rawDataSize = BitConverter.ToUInt32(memIO.GetMemBytes(), 0);
                UInt32 rawDataAddr = BitConverter.ToUInt32(memIO.GetMemBytes(), 4);

                memIO = new MemoryAccess(core, startAddr + rawDataAddr);
                if (memIO.ReadTarget(rawDataSize) != 0)
                {
                    m_errorMsg = "Failed to get symbols: could not read memory for the pdb file name";
                    return null;
                }
                pdbFile = Encoding.ASCII.GetString(memIO.GetMemBytes());

                // The name is the text ending at the last .pdb and starting after the last NUL
                // byte before it; with no NUL before it, the name is dropped. Example: a NUL at
                // index 1 and .pdb at 3 give Substring(2, 5), the name plus its .pdb extension.
                int pdbPos = pdbFile.LastIndexOf(".pdb", pdbFile.Length - 1, pdbFile.Length);
                if (pdbPos >= 0)
                {
                    int endPos = pdbFile.LastIndexOf((char)0, pdbPos, pdbPos + 1);
                    if (endPos >= 0)
                    {
                        pdbFile = pdbFile.Substring(endPos + 1, pdbPos - endPos + 3);
                    }
                    else
                    {
                        pdbFile = "";
                    }
                }
                else
                {
                    pdbFile = "";
                }
            }
            if (pdbFile.Length > 0)
            {
                // Modules are appended in the order they are found, not sorted by address.
                m_modulesList.Add(new ModuleInfo(startAddr, imageSize, pdbFile));
                m_curModIdx = m_modulesList.Count - 1;
                return (m_modulesList[m_curModIdx] as ModuleInfo);
            }

            m_errorMsg = "Failed to get symbols: could not find the pdb file name from the module";

            return null;
        }

        /// <summary>
        /// Drops every cached module for all instances, because the list is static. Later lookups
        /// rebuild the list from target memory.
        /// </summary>
        private void JTagOperation_OnDBReadyAssertedAll(DBReadyState state)
        {
            m_modulesList.Clear();
            m_curModIdx = -1;
        }
    }   
}
