/*
 * Loads a fixed set of segment registers and offset registers from a core by ID. It then turns a
 * segment/offset pair, chosen by positions in those two lists, into a linear or physical address
 * through the core's operating mode, or returns the offset alone. GetRegsIdx converts register IDs
 * into those positions, and the public constants name fixed positions. GetRegisterValues is static
 * and looks registers up by ID in the core's register array without using the lists. Failure is
 * signalled with UInt64.MaxValue in the outputs or a false return.
 */
using System;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;

using LANLETRA.HDT.Functions.Memory;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// object holding segment and offset registers
    /// </summary>
    public class IndexAddressRegisters
    {
        /// <summary>
        /// GetRegsIdx returns positions in this array and GetIndexRegAddress uses such positions to
        /// index m_SegRegsList, so the lookups assume both keep the same order.
        /// </summary>
        private static string[] m_SegRegsIdList = new string[6] { 
            "200000000E1" , "200000000E3", "200000000E0", 
            "200000000E4", "200000000E5", "200000000E2"};
        private static string[] m_OffsRegsIdList = new string[21] {
            "10000000000" , "10000000003" , "10000000001", "10000000002", "10000000004", "10000000005", 
                "10000000006", "10000000007" , "10000000009", "1000000000B", "1000000000C", "1000000000D", 
                "1000000000E" , "1000000000F" , "10000000010" , "10000000011", "10000000012",
            "300000001DC" , "300000001DB",
            "300000001DE", "300000001DD"};
            

        /// <summary>
        /// CSSel is a position in the segment list; CSRip (8) and LastBranchToIP (17) are positions
        /// in the 21-entry offset list, so reordering that array changes what they select.
        /// </summary>
        public const int CSSel = 0;
        public const int CSRip = 8;
        public const int LastBranchToIP = 17;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="core">core object</param>
        public IndexAddressRegisters(Core core)
        {
            m_SegRegsList = core.GetRegisterList(m_SegRegsIdList);
            m_OffsRegsList = core.GetRegisterList(m_OffsRegsIdList);

            m_Core = core;
        }

        public Register[] SegRegsList { get { return m_SegRegsList; } }
        public Register[] OffsRegsList { get { return m_OffsRegsList; } }

        public ulong GetCSRip(ADDRESS_TYPE addrType, bool refresh,
                                    out ulong segment, out ulong offset)
        {
            return GetIndexRegAddress(addrType, CSSel, CSRip, 0, true, refresh,
                                                out segment, out offset);
        }
        public ulong GetIndexRegAddress(ADDRESS_TYPE addrType,
                                        int segRegIdx, int offsRegIdx,
                                        ulong offset, bool plus, bool refresh,
                                        out ulong segVal, out ulong segOffsVal)
        {
            // Outputs start at UInt64.MaxValue, so a failed read returns MaxValue and leaves
            // unread outputs at it: if only the offset read fails, segVal holds the segment value
            // while segOffsVal stays MaxValue.
            segVal = UInt64.MaxValue;
            segOffsVal = UInt64.MaxValue;

            ulong address = UInt64.MaxValue;
            
            Register segReg = m_SegRegsList[segRegIdx];
            // With refresh false the cached register Value is used and no target read happens.
            if (refresh)
            {
                if (!segReg.ReadTarget()) return address;
            }
            segVal = segReg.Value;

            Register segOffsReg = m_OffsRegsList[offsRegIdx];
            if (refresh)
            {
                if (!segOffsReg.ReadTarget()) return address;
            }
            segOffsVal = segOffsReg.Value;

            // plus chooses add or subtract before translation, e.g. offset register 0x1000 with
            // offset 0x10 gives 0x1010, or 0x0FF0 when plus is false.
            if (plus)
            {
                segOffsVal = segOffsVal + offset;
            }
            else
            {
                segOffsVal = segOffsVal - offset;
            }

            if (addrType == ADDRESS_TYPE.LINEAR)
            {
                address = m_Core.OpMode.GetLinearAddress(segVal, segOffsVal);
            }
            else if (addrType == ADDRESS_TYPE.PHYSICAL)
            {
                address = m_Core.OpMode.GetPhysicalAddress(segVal, segOffsVal);
            }
            else
            {
                // Any type other than LINEAR or PHYSICAL yields the adjusted offset with no
                // segment applied.
                address = segOffsVal;
            }

            return address;
        }

        public void GetRegsIdx(string segRegID, string offsetRegID,
                                out int segRegIdx, out int offsRegIdx)
        {
            // Each index stays -1 when its ID is absent from the list; the first match wins.
            segRegIdx = -1;
            offsRegIdx = -1;
            for (int i = 0; i < m_SegRegsIdList.Length; i++)
            {
                if (segRegID == m_SegRegsIdList[i])
                {
                    segRegIdx = i;
                    break;
                }
            }

            for (int i = 0; i < m_OffsRegsIdList.Length; i++)
            {
                if (offsetRegID == m_OffsRegsIdList[i])
                {
                    offsRegIdx = i;
                    break;
                }
            }
        }

        public static bool GetRegisterValues(Core core, 
                                        string segRegId, string offsRegId,
                                        bool refreshRegs,
                                        out ulong segRegVal, out ulong offsRegVal)
        {
            segRegVal = UInt64.MaxValue;
            offsRegVal = UInt64.MaxValue;

            Register segReg = core.RegisterArray.RegByID(segRegId);
            Register offsReg = core.RegisterArray.RegByID(offsRegId);
            // The segment register is checked and read first, so a missing or unreadable segment
            // returns false without touching the offset register; with refreshRegs false only the
            // null checks apply.
            if ((segReg == null) || 
                (refreshRegs && !segReg.ReadTarget()))
            {
                return false;
            }
            else if ((offsReg == null) || 
                (refreshRegs && !offsReg.ReadTarget()))
            {
                return false;
            }
            else
            {
                segRegVal = segReg.Value;
                offsRegVal = offsReg.Value;
            }

            return true;
        }

        private Register[] m_SegRegsList = null;
        private Register[] m_OffsRegsList = null;
        private Core m_Core;


    }
}
