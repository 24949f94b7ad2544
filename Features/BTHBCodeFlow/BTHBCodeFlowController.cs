/*
 * Rebuilds a linear instruction listing from a list of trace entries by disassembling target
 * memory between the addresses each entry records. PreAnalyzeSetup binds the entry list and
 * register-load indices and clears earlier results. AnalyzeTraceEntry is then called once per
 * entry index: it applies register loads, sets the core's operating mode from the entry's history
 * bits, and steps through instructions with GetNextInstruction and GetInstruction, appending them
 * to m_instrsList. State carried between those calls includes m_nextInstr, m_SU, m_start, the
 * loop-tracking fields and a cached memory window. Row accessors read the finished list with
 * 1-based rows, and ControllerData saves and restores both lists through BTHBCFControllerData.
 */
using System;
using System.Collections;
using System.Diagnostics;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.BTHB;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.BTHBCodeFlow
{
	using BTHBTraceEntry = LANLETRA.HDT.Functions.BTHB.BTHBTraceEntry; // the namespace Features.BTHBTraceEntry hides the class

	public class BTHBCodeFlowController : IHDTController
    {
        #region Fields

        /// <summary>
        /// Size of each memory window read in GetInstruction; a new window of this many bytes is
        /// fetched whenever the next instruction's opcode bytes would reach past the current
        /// window's end.
        /// </summary>
        private const uint DEFAULT_NUM_BYTES = 80;

        /// <summary>
        /// Trace entries as BTHBTraceEntry objects, indexed by entry index; PreAnalyzeSetup and the
        /// ControllerData setter replace the reference rather than copying the contents.
        /// </summary>
        private ArrayList m_bthbEntriesList;
        /// <summary>
        /// Decoded instructions in display order; every row accessor maps row N to element N-1.
        /// </summary>
        private ArrayList m_instrsList;

        /// <summary>
        /// Register objects bound by SetCore; RunRegLoadEntries overwrites their Value before each
        /// entry is analyzed.
        /// </summary>
        private Register m_CR3Reg;
        private Register m_GDTRReg;
        private Register m_LDTRReg;
        private Register m_IDTRReg;

        private Core m_core;

        /// <summary>
        /// Number of times the current taken-branch target has been reached again; while above
        /// zero, GetNextInstruction replays stored instructions instead of disassembling.
        /// </summary>
        private int m_loopCount;
        /// <summary>
        /// Offset and selector of the last taken conditional-branch or LOOP target, used to spot a
        /// repeat of the same target.
        /// </summary>
        private UInt64 m_loopSegOffset;
        private UInt64 m_loopSel;
        /// <summary>
        /// Index in m_instrsList where a detected loop body begins; replay returns instructions
        /// starting from here.
        /// </summary>
        private int m_startLoopInstrIdx;
        private int m_endLoopInstrIdx;
        /// <summary>
        /// Position inside the stored loop body while it is being replayed; -1 when no replay is in
        /// progress.
        /// </summary>
        private int m_loopCurrInstrIdx;
        /// <summary>
        /// Stays true until the first entry whose tag is not 1, so leading tag-1 entries are
        /// skipped.
        /// </summary>
        private bool m_start;
        /// <summary>
        /// Instruction the next step starts from; it survives across AnalyzeTraceEntry calls so the
        /// walk for one entry continues where the previous entry stopped.
        /// </summary>
        private BTHBInstructionNode m_nextInstr;

        /// <summary>
        /// Mode bits last applied to the core, packed by GetHistoryFields; also copied into every
        /// new memory window so it decodes in that mode.
        /// </summary>
        private uint m_historyFields;

        /// <summary>
        /// Base register values from PreAnalyzeSetup, restored at the start of every
        /// RunRegLoadEntries call before any load entries are applied.
        /// </summary>
        private ulong m_CR3Val;
        private ulong m_GDTRVal;
        private ulong m_LDTRVal;

        /// <summary>
        /// Boxed int indices into m_bthbEntriesList of the register-load entries.
        /// </summary>
        private ArrayList m_regLoadIndexList;

        /// <summary>
        /// SU field of the last entry analyzed; a value above zero makes the next entry start
        /// afresh at its own address instead of continuing the walk.
        /// </summary>
        private uint m_SU;

        /// <summary>
        /// Checked on every step of the inner walk in AnalyzeTraceEntry, so setting it stops the
        /// walk after the current instruction.
        /// </summary>
        private bool m_cancel;

        private BTHBCodeFlowMemObj m_memObj;

        /// <summary>
        /// Raised once per instruction step inside AnalyzeTraceEntry's inner loop.
        /// </summary>
        public event DoEventsHandler AppDoEvents;

        #endregion

        #region Constructors

        public BTHBCodeFlowController()
        {
            // Lists are allocated here so NumInstructions and the row accessors return safely
            // before any analysis; the register fields stay null until SetCore.
            m_bthbEntriesList = new ArrayList();
            m_instrsList = new ArrayList();

            m_startLoopInstrIdx = -1;
            m_endLoopInstrIdx = -1;
            m_loopCurrInstrIdx = -1;
            m_nextInstr = null;
            m_start = true;

            m_historyFields = 0;

            m_cancel = false;
            m_memObj = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Write-only; PreAnalyzeSetup does not reset it, so a cancelled run stays cancelled until
        /// the caller sets it back to false.
        /// </summary>
        public bool CancelAnalyze
        {
            set
            {
                m_cancel = value;
            }
        }

        /// <summary>
        /// Rows passed to the accessors below run from 1 to this count.
        /// </summary>
        public int NumInstructions
        {
            get
            {
                return m_instrsList.Count;
            }
        }


        public Register CR3Reg
        {
            get
            {
                return m_CR3Reg;
            }
        }

        public Register GDTRReg
        {
            get
            {
                return m_GDTRReg;
            }
        }

        public Register LDTRReg
        {
            get
            {
                return m_LDTRReg;
            }
        }

        #endregion

        #region IHDTController

        /// <summary>
        /// Delegates to the core bound by SetCore, so SetCore must run first.
        /// </summary>
        public void ResetOpMode()
        {
            m_core.OpMode.ResetOpMode();
        }

        public bool hasSlave(int node)
        {
            return Platform.Current[node].HasSlave;
        }

        /// <summary>
        /// Binds the core and looks up the four registers by ID; this must happen before
        /// PreAnalyzeSetup, which reads the IDTR register's target value.
        /// </summary>
        public void SetCore(int node, int core)
        {
            m_core = Platform.Current[node, core];
            m_CR3Reg = (Register)m_core.RegisterArray.RegByID("2000000010A");
            m_GDTRReg = (Register)m_core.RegisterArray.RegByID("200000000AA");
            m_LDTRReg = (Register)m_core.RegisterArray.RegByID("200000000AB");
            m_IDTRReg = (Register)m_core.RegisterArray.RegByID("200000000AC");
        }

        #endregion

        #region Analyze

        /// <summary>
        /// Returns the instruction at selector:segOffset, or null when memory can't be read. The
        /// cached window is reused only when the selector matches, segOffset is at or after its
        /// start, and segOffset plus MAX_OPCODE_SIZE stays below its end; for a window starting at
        /// 0x1000 with 80 bytes (end 0x1050), the last reusable offset is 0x1050 minus
        /// MAX_OPCODE_SIZE minus 1. Otherwise a new 80-byte window is created starting at
        /// segOffset.
        /// </summary>
        protected BTHBInstructionNode GetInstruction(UInt64 selector, UInt64 segOffset)
        {
            BTHBInstructionNode instr = null;
            if ((m_memObj == null) ||
                (selector != m_memObj.Segment) || (segOffset < m_memObj.StartAddress) ||
                (segOffset + InstructionNode.MAX_OPCODE_SIZE >= (m_memObj.StartAddress + m_memObj.NumOfBytes)))
            {
                // memory object does not contain the current memory to disassemble, re-create one.
                m_memObj = new BTHBCodeFlowMemObj();
                m_memObj.HistoryFields = this.m_historyFields;
                // Memory-type registers are set up only for the first instruction of an analysis
                // run, when the list is still empty.
                if (m_instrsList.Count < 1)
                {
                    m_memObj.SetupMemTypeRegs = true;
                }
                else
                {
                    m_memObj.SetupMemTypeRegs = false;
                }
                // A failed Create returns null, which the callers treat as the end of the walk.
                if (m_memObj.Create(m_core, selector, segOffset, ADDRESS_TYPE.LOGICAL, DEFAULT_NUM_BYTES, true, 0, 0))
                {
                    m_memObj.ReadTarget();
                }
                else
                {
                    return instr;
                }
            }
            // Offset relative to the window start; it fits in a uint because the window holds at
            // most 80 bytes.
            uint dataOffset = (uint)(segOffset - m_memObj.StartAddress);

            byte[] opcodes = m_memObj.GetMemBytes(dataOffset, InstructionNode.MAX_OPCODE_SIZE);

            // A short read returns null even when the instruction itself would be shorter than
            // MAX_OPCODE_SIZE.
            if ((opcodes == null) || (opcodes.Length < InstructionNode.MAX_OPCODE_SIZE))
            {
                return instr;
            }

            ushort pageSize = 0;
            ushort physAddrLen = 0;
            m_memObj.GetPageInfo(out pageSize, out physAddrLen);
            string memType = m_memObj.GetMemType(dataOffset);

            instr = new BTHBInstructionNode(
                opcodes,
                (uint)selector,
                segOffset,
                m_memObj.core.OpMode.CodeSize,
                m_memObj.PhysicalAddress(dataOffset),
                pageSize,
                physAddrLen,
                memType);

            // XOR bytes are read only when the core's node has a slave; otherwise XorBytes is left
            // as the node sets it.
            if (hasSlave((int)m_memObj.core.Node.NodeIndex))
            {
                instr.XorBytes = m_memObj.GetXORBytes(dataOffset, (uint)instr.OpCodesSize);
            }

            return instr;
        }

        /// <summary>
        /// Computes the instruction after currInstr for entry currEntryIdx. selFieldVal and
        /// addrFieldVal are the address the caller took from the entry. Sets doneWithThisEntry once
        /// that address has been reached and tells the caller through addToList whether currInstr
        /// itself is to be appended. Returning null ends the current walk; returning a stored node
        /// from m_instrsList means a loop body is being replayed.
        /// </summary>
        public BTHBInstructionNode GetNextInstruction(
            BTHBInstructionNode currInstr, int currEntryIdx,
            bool condBranchTaken, uint selFieldVal, ulong addrFieldVal,
            ref bool doneWithThisEntry, ref bool addToList)
        {
            // When currInstr is null, addToList keeps its earlier value; the caller never appends
            // a null instruction, so this has no effect.
            doneWithThisEntry = false;
            if (currInstr == null)
            {
                return null;
            }
            addToList = true;
            ulong addrVal = 0;
            ulong segVal = 0;

            string mnemonic = currInstr.Mnemonic;
            if (mnemonic == null)
            {
                return null;
            }
            segVal = currInstr.Segment;
            // Fall-through address, used unless a branch case below replaces it.
            addrVal = currInstr.SegmentOffset + (ulong)currInstr.OpCodesSize;
            ulong nextAddrVal = addrVal;

            // A mnemonic containing '?' is an undecodable instruction: decoding continues right
            // after its bytes, skipping the tag, branch and loop handling.
            if (mnemonic.IndexOf("?", 0, mnemonic.Length) >= 0)
            {
                currInstr.EntryIndex = currEntryIdx;
                BTHBInstructionNode unknwonInstr = GetInstruction(segVal, nextAddrVal);
                if (unknwonInstr != null)
                {
                    unknwonInstr.EntryIndex = currEntryIdx;
                }
                return unknwonInstr;
            }

            int entryTag = (int)(m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).Tag;

            // For tag 0 the entry's own address ends the trace; currInstr is returned as its own
            // successor, so it is appended now and also becomes m_nextInstr for the next entry.
            if ((entryTag == 0) && (selFieldVal == currInstr.Segment) && (addrFieldVal == currInstr.SegmentOffset))
            {
                // end of full trace
                addToList = true;
                doneWithThisEntry = true;
                currInstr.DisplayEntryOffset = true;
                currInstr.EntryIndex = currEntryIdx;
                return currInstr;
            }

            // For two-line entries, reaching the first-line address redirects the walk to the
            // second line's selector and address; execution continues below so the tag and type
            // checks still apply to currInstr.
            if (((m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).NumLines > 1) &&
                (selFieldVal == currInstr.Segment) && (addrFieldVal == currInstr.SegmentOffset))
            {
                // We have already got the first element, so we need to get the second line
                segVal = (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).SecondLineSelector;
                nextAddrVal = (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).SecondLineAddress;
                currInstr.DisplayEntryOffset = true;
                currInstr.EntryIndex = currEntryIdx;
                doneWithThisEntry = true;
            }

            bool entryHandled = false;

            // Tags 4 and 6 at the recorded address drop currInstr from the listing and skip the
            // instruction-type handling.
            if ((entryTag == 4) || (entryTag == 6))
            {
                if ((selFieldVal == currInstr.Segment) && (addrFieldVal == currInstr.SegmentOffset))
                {
                    // Only number of instructions between execution begins and exeucotion ends
                    // will be saved to the BTHB trace file
                    addToList = false;
                    entryHandled = true;
                }
            }

            // Tags 3 and 11 at the recorded address keep currInstr and likewise skip the
            // instruction-type handling.
            if ((entryTag == 3) || (entryTag == 11))
            {
                if ((selFieldVal == currInstr.Segment) && (addrFieldVal == currInstr.SegmentOffset))
                {
                    // context id change should be added regardless
                    // stop adding instructions.
                    addToList = true;
                    entryHandled = true;
                }
            }

            if (!entryHandled)
            {
                INSTRUCTION_TYPE insType = currInstr.InstructionType();
                switch (insType)
                {
                    // For conditional branches and LOOP, the next address is the displacement
                    // target only when condBranchTaken is set. Any tag other than 1 ends the entry
                    // here; tag 1 supplies one taken flag per call, so the walk goes on.
                    case INSTRUCTION_TYPE.COND_BRANCH:
                    case INSTRUCTION_TYPE.LOOP:
                        // update next PC
                        if (condBranchTaken)
                        {
                            nextAddrVal = addrVal + currInstr.GetJumpDisplacement();
                        }
                        segVal = currInstr.Segment;
                        currInstr.DisplayEntryOffset = true;
                        currInstr.BranchTaken = condBranchTaken;
                        currInstr.EntryIndex = currEntryIdx;
                        if (entryTag != 1)	// conditional branch
                        {
                            // We are done with this entry
                            return null;
                        }
                        break;
                    // Far direct jumps and calls, RET and IRET take their target from the entry's
                    // recorded selector and address. Only tags 2 and 5 continue decoding at that
                    // target; every other tag ends the walk.
                    case INSTRUCTION_TYPE.CALL_FAR_DIR:
                    case INSTRUCTION_TYPE.JMP_FAR_DIR:
                    case INSTRUCTION_TYPE.RET:
                    case INSTRUCTION_TYPE.IRET:
                        // next PC is the target of the indirect branch
                        nextAddrVal = addrFieldVal;
                        segVal = selFieldVal;
                        currInstr.DisplayEntryOffset = true;
                        currInstr.EntryIndex = currEntryIdx;
                        doneWithThisEntry = true;
                        if ((entryTag == 2) ||	// Branch to Branch
                            (entryTag == 5))		//	Interrupt
                        {
                            break;
                        }
                        else
                        {
                            // other entries don't need any more instructions
                            return null;
                        }
                    // Near relative jumps and calls always follow their displacement, since they
                    // carry no taken flag.
                    case INSTRUCTION_TYPE.JMP_NEAR_REL:
                    case INSTRUCTION_TYPE.CALL_NEAR_REL:
                        nextAddrVal = addrVal + currInstr.GetJumpDisplacement();
                        UpdateEntryOffsetDisplay(currInstr, currEntryIdx, entryTag, ref doneWithThisEntry);
                        break;
                    default:
                        UpdateEntryOffsetDisplay(currInstr, currEntryIdx, entryTag, ref doneWithThisEntry);
                        break;
                }
                // Clearing the stored loop target for any tag other than 1 means a repeat can only
                // be matched across consecutive tag-1 branch steps.
                if (entryTag != 1)
                {
                    m_loopSegOffset = 0;
                    m_loopSel = 0;

                }
                // A taken conditional branch or a LOOP whose target matches the stored one is a
                // repeat. For example, the first taken branch to 8:0x400 stores that target, sets
                // the count to 0, and marks the body start at Count+1, just past where the branch
                // will be appended. The next time 8:0x400 is reached, the count becomes 1 and the
                // branch is still appended. From a count of 2 onward the branch is not appended,
                // and the walk always resumes from the stored body start.
                if ((((insType == INSTRUCTION_TYPE.COND_BRANCH) && (condBranchTaken == true)) ||
                    (insType == INSTRUCTION_TYPE.LOOP)))
                {
                    if ((nextAddrVal == m_loopSegOffset) && (segVal == m_loopSel))
                    {
                        m_loopCount++;
                        currInstr.LoopCount = m_loopCount;
                        if (m_loopCount < 2)
                        {
                            m_endLoopInstrIdx = m_instrsList.Count;
                        }
                        if (m_loopCount > 1)
                        {
                            addToList = false;
                        }
                        m_loopCurrInstrIdx = m_startLoopInstrIdx;
                        return (m_instrsList[m_startLoopInstrIdx] as BTHBInstructionNode);
                    }
                    else
                    {
                        m_loopCount = 0;
                        m_loopSegOffset = nextAddrVal;
                        m_loopSel = segVal;
                        m_loopCurrInstrIdx = -1;
                        m_startLoopInstrIdx = m_instrsList.Count + 1;
                        m_endLoopInstrIdx = m_startLoopInstrIdx;
                    }
                }
                else if (m_loopCount > 0)
                {
                    addToList = false;
                    if ((m_loopCurrInstrIdx + 1 < m_instrsList.Count) &&
                        (currInstr.Segment == (m_instrsList[m_loopCurrInstrIdx] as BTHBInstructionNode).Segment) &&
                        (currInstr.SegmentOffset == (m_instrsList[m_loopCurrInstrIdx] as BTHBInstructionNode).SegmentOffset))
                    {
                        m_loopCurrInstrIdx++;
                        return (m_instrsList[m_loopCurrInstrIdx] as BTHBInstructionNode);
                    }
                    else
                    {
                        m_loopCount = 0;
                        m_loopSegOffset = 0;
                        m_loopSel = 0;
                        m_loopCurrInstrIdx = -1;
                    }
                }
            }

            // Applying the entry's mode before fetching the target means the target is decoded in
            // the entry's mode, not in the mode that was in effect before the branch.
            if ((segVal == selFieldVal) && (nextAddrVal == addrFieldVal))
            {
                // we have executed to the virtual address/branch target as indicated by by the 
                // current entry. We need to get the next entry and update the operation mode and SU 
                // before we go on to the next entry. Previously BTHB did this after we used up all instructions before
                // this branch target. This may casue inaccurate disassembly.
                UpdateOpModeHistoryFields(m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry);
            }
            BTHBInstructionNode instr = GetInstruction(segVal, nextAddrVal);
            if (instr != null)
            {
                instr.EntryIndex = currEntryIdx;
            }
            // Marks the instruction at a two-line entry's second-line address so the entry offset
            // is shown on its row.
            if ((instr != null) &&
                ((m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).NumLines > 1) &&
                (segVal == (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).SecondLineSelector) &&
                (nextAddrVal == (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).SecondLineAddress))
            {
                instr.DisplayEntryOffset = true;
            }
            return instr;
        }

        /// <summary>
        /// Acts only on instructions not yet tied to an entry or not yet marked. For tags 2, 5 and
        /// 7, an instruction sitting at the entry's first-line address is marked to show the entry
        /// offset and ends the entry; any other instruction is unmarked. Either way, it is tied to
        /// currEntryIdx.
        /// </summary>
        protected void UpdateEntryOffsetDisplay(BTHBInstructionNode currInstr, int currEntryIdx, int entryTag, ref bool doneWithThisEntry)
        {
            if ((currInstr.EntryIndex == int.MaxValue) ||	// never been set before
                (currInstr.DisplayEntryOffset == false))	// meaning already been set
            {
                UInt16 firstLineSelector = (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).FirstLineSelector;
                UInt64 firstLineAddress = (m_bthbEntriesList[currEntryIdx] as BTHBTraceEntry).FirstLineAddress;
                if (((entryTag == 2) || (entryTag == 5) || (entryTag == 7)) &&
                    (currInstr.Segment == firstLineSelector) && (currInstr.SegmentOffset == firstLineAddress))
                {
                    currInstr.DisplayEntryOffset = true;
                    doneWithThisEntry = true;
                }
                else
                {
                    currInstr.DisplayEntryOffset = false;
                }
                currInstr.EntryIndex = currEntryIdx;
            }
        }

        /// <summary>
        /// Pushes an entry's mode bits to the core. The first update of a run is forced; later ones
        /// are sent only when the bits differ from m_historyFields, which is updated in every case.
        /// </summary>
        protected void UpdateOpModeHistoryFields(BTHBTraceEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            uint newModeFields = GetHistoryFields(entry);

            //
            // pass force == true 
            //
            // first time, so force it to update even if  mode is the same as
            // core mode. There is possbility core mode is wrong.
            if (m_instrsList.Count < 1)
            {
                m_core.OpMode.SetOpMode(newModeFields, true);
            }
            else if (newModeFields != m_historyFields)
            {
                m_core.OpMode.SetOpMode(newModeFields, false); // simply pass a bool flag.
            }

            m_historyFields = newModeFields;
        }

        /// <summary>
        /// Adds the instructions covered by one entry to m_instrsList. Returns false only when the
        /// walk ends with no instruction in hand; skipped entry types and leading tag-1 entries
        /// return true without decoding anything.
        /// </summary>
        public bool AnalyzeTraceEntry(int entryIdx)
        {
            BTHBTraceEntry entry = m_bthbEntriesList[entryIdx] as BTHBTraceEntry;

            // Tag = 8 -> Reg load record, tag >= 12 -> Reserved for future records generated by h/w
            if ((entry.Tag == 8) || 
                (entry.Tag == 9) || 
                (entry.Tag == 10) || 
                (entry.Tag >= 12))
            {
                return true;
            }

            ulong addrVal = 0;
            ulong segVal = 0;
            BTHBInstructionNode instr = null;
            bool entryCondBranchTaken = false;
            bool handleSU = false;
            bool foo = false;
            bool currEntryDone = false;
            int iterations = 1;
            bool addToList = true;

            // get the instruction to start with.
            instr = m_nextInstr;

            // record the value of the condBranchTaken flag.
            entryCondBranchTaken = false;

            // Number of instructions between execution begins and execution ends are the only 
            // ones that NEED to be stored. Other ones aren't necessary to store.
            // (Remember that BTHB is not really a code tracing tool)
            currEntryDone = false;

            BTHBTraceEntry firstLineEntry = m_bthbEntriesList[entryIdx] as BTHBTraceEntry;
          
            // Register values are set up before any instruction of this entry is fetched, so
            // address translation during the walk uses them.
            RunRegLoadEntries(entryIdx);

            // Tag-1 entries that come before any other entry are ignored, because there is no
            // starting instruction for their taken flags to act on yet.
            if ((m_start == true) && 
                (entry.Tag == 1))
            {
                return true;
            }
            m_start = false;
            // Required for Intelli Trace.
            // Execution of instructions after interrupt
            if ((m_SU < 1) && (entryIdx > 0))
            {
                // When the previous entry had SU 0, its mode bits are applied instead of this
                // entry's, unless it was a tag 1 or tag 8 entry.
                if (
                    (m_bthbEntriesList[entryIdx - 1] as BTHBTraceEntry).Tag != 1 &&
                    (m_bthbEntriesList[entryIdx - 1] as BTHBTraceEntry).Tag != 8)
                {
                    UpdateOpModeHistoryFields(m_bthbEntriesList[entryIdx - 1] as BTHBTraceEntry);
                }
            }
            else
            {
                UpdateOpModeHistoryFields(m_bthbEntriesList[entryIdx] as BTHBTraceEntry);
            }

            // start at the instruction pointed by the Tranfer To Address
            addrVal = firstLineEntry.FirstLineAddress;
            segVal = firstLineEntry.FirstLineSelector;

            // after interrupts just load the target address
            if (m_SU > 0)
            {
                // There are cases where a conditional branch causes an
                // indirect access that are not recorded using the fields of the 
                // conditional branch, instead two lines/words are recorded.
                // Since we are only disassembling, simply use the second line.
                //    0x49 0xC89A60001CF :49 - Trace to Trace WBITC - WB 1 - CC 1 - TVM 0x10 - PL 0x49 - Debug0 0x0 - SU 0
                //	  0xFE 0x80000BA:                      FE - Control 0 - TT 11 - TR 1 - TC 1 - PL 0x20 - Debug1 0x0

                //    This is NOT an interrupt, but receives a similar line including the SU field.
                //    0x49 0xC89A60001C0 :49 - Trace to Trace WBITC - WB 1 - CC 1 - TVM 0x10 - PL 0x49 - Debug0 0x0 - SU 1
                //	  0x49 0x1FC00240801 :                      49 - Control 0 - TT 10 - TR 1 - TC 1 - PL 0x49 - Debug1 0x1

                // The first line contains an address of 0x1FC00240801, we need to disassemble the next line (0x1FC00240800).
                if (firstLineEntry.NumLines > 1)
                {
                    // Starting afresh: the first instruction is fetched but not appended here. It
                    // becomes m_nextInstr, and LoopCount -1 marks it as a new trace start for
                    // IsNewTraceStart.
                    instr = GetInstruction(firstLineEntry.SecondLineSelector, firstLineEntry.SecondLineAddress);
                }
                else
                {
                    instr = GetInstruction(segVal, addrVal);
                }

                if (instr != null)
                {
                    instr.LoopCount = -1;
                    instr.EntryIndex = entryIdx;
                }
                m_nextInstr = instr;
            }
            else
            {
                if (entry.Tag == 1)
                {
                    foo = false;
                    handleSU = true;
                    // A tag-1 entry's address field is read as 32 taken flags, one per bit, lowest
                    // first. Every bit up to and including the first set bit is skipped. For low
                    // bits 0110, bits 0 and 1 are skipped, bit 2 walks with the branch taken, bit
                    // 3 walks with it not taken, and so on through bit 31.
                    iterations = 32;
                }
                else
                {
                    handleSU = false;
                }

                for (int i = 0; i < iterations; i++)
                {
                    if ((entry.Tag == 1))
                    {
                        entryCondBranchTaken = (((addrVal >> i) & 0x1) != 0);
                        if (!foo)
                        {
                            if (entryCondBranchTaken == true)
                            {
                                foo = true;
                                continue;
                            }
                        }
                    }
                    if (!handleSU || foo) // normal tracing
                    {
                        // Each step appends the current instruction (when allowed) and moves
                        // m_nextInstr one ahead. The walk stops on cancel, a null instruction, a
                        // finished entry, or a conditional branch or LOOP, which waits for the
                        // next taken flag.
                        do
                        {
                            if (AppDoEvents != null)
                            {
                                AppDoEvents();
                            }
                            //
                            // Important point: Always get the instruction from the firt case
                            // since next instruction has to point to this instruction
                            //
                            instr = m_nextInstr;
                            m_nextInstr = GetNextInstruction(instr, entryIdx, entryCondBranchTaken, (uint)segVal, addrVal,
                                                                ref currEntryDone, ref addToList);
                            if ((addToList == true) && (instr != null))
                            {
                                m_instrsList.Add(instr);
                            }
                        }
                        while ((m_cancel == false) && (instr != null) && (currEntryDone != true) &&
                               (instr.InstructionType() != INSTRUCTION_TYPE.COND_BRANCH) &&
                               (instr.InstructionType() != INSTRUCTION_TYPE.LOOP));
                    }
                }
            }

            // m_nextInstr is required by the entry type we just processed, but there is no
            // entry in the trace file
            if (instr == null)
            {
                return false;
            }

            // Saved only after this entry is processed, so it decides how the following entry
            // starts.
            m_SU = entry.SU;
            //Writing the last instruction of the list. That isn't going to be added by the above loop
            // means of keeping the next instruction from being added
            if (m_nextInstr != null &&
                entryIdx == m_bthbEntriesList.Count - 1)
            {
                m_instrsList.Add(m_nextInstr);
            }

            return true;
        }

        /// <summary>
        /// Resets CR3, GDTR and LDTR to their base values, then scans the register-load entries
        /// whose index is above currEntryIdx and within the entry list. For each register, only the
        /// first matching load in list order is applied; later loads of that register are skipped
        /// by the loaded flags. An entry whose type matches none of the four encodings changes
        /// nothing, and IDTR has no base value to restore.
        /// </summary>
        public void RunRegLoadEntries(int currEntryIdx)
        {
            bool cr3Loaded = false;
            bool gdtrLoaded = false;
            bool ldtrLoaded = false;
            bool idtrLoaded = false;
            m_CR3Reg.Value = m_CR3Val;
            m_GDTRReg.Value = m_GDTRVal;
            m_LDTRReg.Value = m_LDTRVal;
            int i;
            for (i = 0; i < m_regLoadIndexList.Count; i++)
            {
                if ((m_regLoadIndexList[i] != null) &&
                    (currEntryIdx < (int)m_regLoadIndexList[i]) &&
                    ((int)m_regLoadIndexList[i] < m_bthbEntriesList.Count))
                {
                    if (!cr3Loaded || ((m_bthbEntriesList[(int)m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField != BTHBTraceEntry.CR3_REG_ENCODING))
                    {
                        if (!gdtrLoaded || ((m_bthbEntriesList[(int)m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField != BTHBTraceEntry.GDTR_REG_ENCODING))
                        {
                            if (!ldtrLoaded || ((m_bthbEntriesList[(int)m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField != BTHBTraceEntry.LDTR_REG_ENCODING))
                            {
                                if (!idtrLoaded || ((m_bthbEntriesList[(int)m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField != BTHBTraceEntry.IDTR_REG_ENCODING))
                                {
                                    {
                                        byte type = (byte)(m_bthbEntriesList[(int)m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineNotUsedField;
                                        ushort selector = (m_bthbEntriesList[(int)m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineSelector;
                                        ulong linearAddress = (m_bthbEntriesList[(int)m_regLoadIndexList[i]] as BTHBTraceEntry).FirstLineAddress;

                                        if (type == (int)BTHBTraceEntry.CR3_REG_ENCODING)
                                        {
                                            m_CR3Reg.Value = linearAddress;
                                            cr3Loaded = true;
                                        }
                                        else if (type == (int)BTHBTraceEntry.GDTR_REG_ENCODING)
                                        {
                                            m_GDTRReg.Value = linearAddress;
                                            gdtrLoaded = true;
                                        }
                                        else if (type == (int)BTHBTraceEntry.LDTR_REG_ENCODING)
                                        {
                                            m_LDTRReg.Value = linearAddress;
                                            ldtrLoaded = true;
                                        }
                                        else if (type == (int)BTHBTraceEntry.IDTR_REG_ENCODING)
                                        {
                                            m_IDTRReg.Value = linearAddress;
                                            idtrLoaded = true;
                                        }
                                    }

                                }

                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Must run before any AnalyzeTraceEntry call: it binds the entry and register load lists,
        /// clears earlier results and loop tracking, and sets m_SU to 1 so the first analyzed entry starts from its
        /// own address.
        /// </summary>
        public void PreAnalyzeSetup(ArrayList entryList, ArrayList regLoadIndexList, UInt64 CR3Val, ulong GDTRVal, ulong LDTRVal)
        {
            m_bthbEntriesList = entryList;
            // m_nextInstr, m_historyFields and the cached memory window are not cleared here. The
            // first analyzed entry takes the fresh-start path and replaces m_nextInstr, and its
            // mode update is forced because the list is empty.
            m_instrsList.Clear();
            m_loopCount = 0;
            m_loopSegOffset = 0;
            m_loopSel = 0;
            m_startLoopInstrIdx = -1;
            m_endLoopInstrIdx = -1;
            m_loopCurrInstrIdx = -1;

            m_CR3Val = CR3Val;
            m_GDTRVal = GDTRVal;
            m_LDTRVal = LDTRVal;

            // read the target once for ALL instructions but only if it is a IHD
            m_IDTRReg.ReadTarget();

            m_regLoadIndexList = regLoadIndexList;

            m_start = true;
            m_SU = 1;
        }

        #endregion

        #region Access Instruction Info

        /// <summary>
        /// Casting to uint turns negative indices into huge values, so row 0 (index -1 becomes
        /// 0xFFFFFFFF) fails the same bounds test as a row past the end.
        /// </summary>
        protected bool IsValidInstrIndex(int index)
        {
            if ((m_instrsList == null) || ((uint)index >= m_instrsList.Count))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// True only for instructions given LoopCount -1 when analysis started afresh at an entry's
        /// address.
        /// </summary>
        public bool IsNewTraceStart(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }
            return ((m_instrsList[row - 1] as BTHBInstructionNode).LoopCount < 0);
        }

        /// <summary>
        /// Selector and offset are each masked to hex fields, concatenated, then masked once more
        /// into selector:offset form.
        /// </summary>
        public string GetAddrStr(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }
            string selStr = HDTMaskEdit.MaskData(Convert.ToString((long)(m_instrsList[row - 1] as BTHBInstructionNode).Segment, 16), "HHHH");
            string offsetStr = HDTMaskEdit.MaskData(Convert.ToString((long)(m_instrsList[row - 1] as BTHBInstructionNode).SegmentOffset, 16),
                "HHHHHHHHHHHHHHHH");
            string addrStr = selStr + offsetStr;

            return HDTMaskEdit.MaskData(addrStr, "HHHH:HHHHHHHHHHHHHHHH");
        }

        /// <summary>
        /// int.MaxValue marks an invalid row.
        /// </summary>
        public int GetCodeSize(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return int.MaxValue;
            }
            return (int)(m_instrsList[row - 1] as BTHBInstructionNode).CodeSize;
        }

        /// <summary>
        /// Two uppercase hex digits per opcode byte with no separators; bytes 0x55 0x8B give
        /// "558B".
        /// </summary>
        public string GetHexDataStr(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }

            string hexData = "";
            byte[] ops = (m_instrsList[row - 1] as BTHBInstructionNode).OpCodeBytes;
            for (int i = 0; i < ops.Length; i++)
            {
                hexData += string.Format("{0:X2}", ops[i]);
            }

            return hexData;
        }

        /// <summary>
        /// Returns the XOR bytes as hex, or null when every digit is '0'; the flag is set once a
        /// nonzero digit is found. Bytes 0x00 0x10 give "0010", while 0x00 0x00 gives null.
        /// </summary>
        public string GetXorValue(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }

            string xorData = null;
            byte[] ops = (m_instrsList[row - 1] as BTHBInstructionNode).XorBytes;
            int i;
            string opsStr;
            for (i = 0; i < ops.Length; i++)
            {
                opsStr = string.Format("{0:X2}", ops[i]);
                if (opsStr == null)
                {
                    opsStr = "00";
                }
                xorData += opsStr;
            }

            bool isAllZero = false;
            foreach (char c in xorData.ToCharArray())
            {
                if (c != '0')
                {
                    isAllZero = true;
                    break;
                }
            }
            if (!isAllZero)
            {
                xorData = null;
            }

            return xorData;
        }

        public string GetMnemonicCodeStr(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }
            return (m_instrsList[row - 1] as BTHBInstructionNode).MnemonicCode;
        }


        public string GetMnemonicOpStr(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }
            return (m_instrsList[row - 1] as BTHBInstructionNode).MnemonicOp;
        }

        /// <summary>
        /// Fills the row's display flag, branch-taken flag and the tag of the entry it belongs to;
        /// the out values are left untouched when the row is invalid.
        /// </summary>
        public bool GetEntryInfoAtRow(int row, ref bool displayEntryOffset, ref bool branchTaken, ref int entryTag)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            displayEntryOffset = (m_instrsList[row - 1] as BTHBInstructionNode).DisplayEntryOffset;
            entryTag = (int)(m_bthbEntriesList[(m_instrsList[row - 1] as BTHBInstructionNode).EntryIndex] as BTHBTraceEntry).Tag;
            branchTaken = (m_instrsList[row - 1] as BTHBInstructionNode).BranchTaken;

            return true;
        }

        /// <summary>
        /// One "HH" group per opcode byte, space separated; three bytes give "HH HH HH".
        /// </summary>
        public string GetOpcodeMask(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }

            string mask = "";
            for (int i = 0; i < (m_instrsList[row - 1] as BTHBInstructionNode).OpCodesSize; i++)
            {
                mask += "HH ";
            }
            mask = mask.Trim();
            return mask;
        }

        /// <summary>
        /// Entry offset of the row's entry as eight uppercase hex digits.
        /// </summary>
        public string GetEntryOffsetStr(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }

            ulong offsetFromBase = (m_bthbEntriesList[(m_instrsList[row - 1] as BTHBInstructionNode).EntryIndex] as BTHBTraceEntry).OffsetFromBase;
            return string.Format("{0:X8}", offsetFromBase);
        }

        public bool DisplayEntryOffset(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return false;
            }

            return (m_instrsList[row - 1] as BTHBInstructionNode).DisplayEntryOffset;
        }

        /// <summary>
        /// Returns 0 for an invalid row; -1 marks a trace start and positive values count loop
        /// repeats.
        /// </summary>
        public int LoopCount(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return 0;
            }
            return (m_instrsList[row - 1] as BTHBInstructionNode).LoopCount;
        }

        #endregion

        #region Access Addr Page Info

        /// <summary>
        /// Packs the entry's mode fields into the bit layout passed to SetOpMode: LMA bit 4, L bit
        /// 5, SM bit 7, VM bit 8, D bit 9, PE bit 10, PG bit 11. PG=1, PE=1, L=1 gives 0x800 |
        /// 0x400 | 0x20 = 0xC20.
        /// </summary>
        protected uint GetHistoryFields(BTHBTraceEntry entry)
        {
            uint fields = 0;

            fields |= (entry.PG << 11);
            fields |= (entry.PE << 10);
            fields |= (entry.VM << 8);
            fields |= (entry.D << 9);
            fields |= (entry.L << 5);
            fields |= (entry.LMA << 4);
            fields |= (entry.SM << 7);

            return fields;
        }

        /// <summary>
        /// Builds multi-line status text for a row. The page-size line appears only when pageSize
        /// is above zero, and its separator only when a memory type follows. The entry's mode
        /// fields are appended at the end.
        /// </summary>
        public string GetAddrPageInfo(int row)
        {
            if (!IsValidInstrIndex(row - 1))
            {
                return "";
            }

            ulong addr = (m_instrsList[row - 1] as BTHBInstructionNode).PhysicalAddress;
            UInt16 pageSize = (m_instrsList[row - 1] as BTHBInstructionNode).PageSize;
            UInt16 physAddrLen = (m_instrsList[row - 1] as BTHBInstructionNode).PhysAddrLen;
            string memType = (m_instrsList[row - 1] as BTHBInstructionNode).MemType;

            string strTmp = "Cursor Addr = " + GetAddrStr(row);
            strTmp += (" = " + String.Format("{0:X8}", addr) + " (Phys)\n");
            if (pageSize > 0)
            {
                strTmp += "Phys Addr Len = " + physAddrLen + " bits,  Page Size = " + pageSize + " KB (dec)";
                if (memType.Length > 0)
                {
                    strTmp += ",  ";
                }
            }
            strTmp += memType;

            BTHBTraceEntry currEntry = m_bthbEntriesList[(m_instrsList[row - 1] as BTHBInstructionNode).EntryIndex] as BTHBTraceEntry;

            strTmp += (String.Format(
                "\nPG = {0:d},  PE = {1:d},  D = {2:d},  VM = {3:d},  SM = {4:d},  SU = {5:d},  L = {6:d},  LMA = {7:d},  REX = {8:d}",
                currEntry.PG,
                currEntry.PE,
                currEntry.D,
                currEntry.VM,
                currEntry.SM,
                currEntry.SU,
                currEntry.L,
                currEntry.LMA,
                currEntry.REX));


            return strTmp;
        }

        #endregion

        #region Controller Data

        /// <summary>
        /// The getter hands out the same list references, so later analysis changes what a saved
        /// ControllerData object sees.
        /// </summary>
        public virtual ControllerData ControllerData
        {
            get
            {
                BTHBCFControllerData cData = new BTHBCFControllerData();
                cData.m_bthbEntriesList = m_bthbEntriesList;
                cData.m_instrsList = m_instrsList;
                return cData;
            }
            set
            {
                // Values of any other type are ignored and leave the current lists in place.
                if (value is BTHBCFControllerData)
                {
                    BTHBCFControllerData cData = value as BTHBCFControllerData;
                    m_bthbEntriesList = cData.m_bthbEntriesList;
                    m_instrsList = cData.m_instrsList;
                    // this could happen for old projects (project backwards compatible).
                    if (cData.m_memObjsList != null)
                    {
                        for (int i = 0; i < m_instrsList.Count; i++)
                        {
                            // In data holding a memory-object list, each instruction's Segment
                            // indexes that list; indices past its end get no data object but still
                            // go through ConvertDataForCompatibility.
                            int index = (int)(m_instrsList[i] as BTHBInstructionNode).Segment;
                            if (index < cData.m_memObjsList.Count)
                            {
                                (m_instrsList[i] as BTHBInstructionNode).DisasmDataObj = cData.m_memObjsList[index] as DisasmDataObj;
                            }
                            (m_instrsList[i] as BTHBInstructionNode).ConvertDataForCompatibility();
                        }
                    }
                }
            }
        }

        #endregion
    }

    #region Instruction Controller Data Class

    /// <summary>
    /// Holds the entry and instruction lists for project save and load through ISerializable-style
    /// custom serialization.
    /// </summary>
    [Serializable]
    public class BTHBCFControllerData : ControllerData
    {
        public ArrayList m_bthbEntriesList;
        public ArrayList m_memObjsList;
        public ArrayList m_instrsList;

        public BTHBCFControllerData()
            : base()
        {
        }

        /// <summary>
        /// SerializationInfo.GetValue throws when a name is absent, so a missing memory-object list
        /// becomes null and a missing instruction list stays null.
        /// </summary>
        public BTHBCFControllerData // for (de)serialization
            (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            m_bthbEntriesList = info.GetValue("m_bthbEntriesList", typeof(ArrayList)) as ArrayList;
            // m_memObjsList is only for normal controller data
            try
            {
                m_memObjsList = info.GetValue("m_memObjsList", typeof(ArrayList)) as ArrayList;
            }
            catch
            {
                m_memObjsList = null;
            }
            // memory object list can be empty now.
            try
            {
                m_instrsList = info.GetValue("m_instrsList", typeof(ArrayList)) as ArrayList;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the two lists are written, so data saved here reloads with m_memObjsList null and
        /// skips the compatibility conversion.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("m_bthbEntriesList", m_bthbEntriesList);
            info.AddValue("m_instrsList", m_instrsList);
        }

        /// <summary>
        /// True only for another BTHBCFControllerData that the base comparison accepts; the lists
        /// themselves are not compared.
        /// </summary>
        public override bool Equals(ControllerData cData)
        {
            bool result = false;
            if (((cData is BTHBCFControllerData)) && (base.Equals(cData)))
            {
                result = true;
            }
            return result;
        }

    }
    #endregion
}
