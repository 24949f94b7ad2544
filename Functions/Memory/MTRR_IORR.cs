/*
 * Reads and holds the MTRR and PAT registers for MTRR- and IORR-based mappings. On first use it
 * appends the 28 MTRR and PAT register IDs to the static list shared with MemoryMapping, reads
 * them, and copies them by position into inherited fields before the base setup runs. Type and bus
 * queries all go through the address-based hook, which here only reports success.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public abstract class MTRR_IORR : MemoryMapping
    {
        public MTRR_IORR() { }
        public MTRR_IORR(SerializationInfo info, StreamingContext context) : base(info, context) { } 
        public override bool Initialize(Core core, ulong memAddr, uint offsetNextMemType)
        {
            // read pat and MTRR registers only once
            if (m_regsList.Count <= (int)MEM_MAP_REGS.PAT_MSR)
            {
                m_regsList.AddRange((ICollection)core.GetRegisterList(m_MTRRRegIds));
                if (!RefreshRegs(core, m_regsList, (int)MEM_MAP_REGS.PAT_MSR))
                    return false;
            }
            // Positions follow MEM_MAP_REGS from PAT_MSR (12): fixed 64K at 13, fixed 4K at 14–21,
            // bases at 22–29, masks at 30–37 and fixed 16K at 38–39.
            int regsIndx = (int)MEM_MAP_REGS.PAT_MSR;
            // get PAT
            m_RegPAT_MSR = (Register)m_regsList[regsIndx++];
            // get fixed 64k mtrr
            m_RegMTRRfix64K00 = (Register)m_regsList[regsIndx++];
            // get fixed 4k mtrr
            for (int i = 0; i < 8; ++i)
            {
                m_RegsMTRRfix04K[i] = (Register)m_regsList[regsIndx++];
            }
            // get variable
            for (int i = 0; i < 8; ++i)
            {
                m_RegsMTRRphysBase[i] = (Register)m_regsList[regsIndx++];
            }
            for (int i = 0; i < 8; ++i)
            {
                m_RegsMTRRphysMask[i] = (Register)m_regsList[regsIndx++];
            }
            // get fixed 16k
            m_RegsMTRRfix16K[0] = (Register)m_regsList[regsIndx++];
            m_RegsMTRRfix16K[1] = (Register)m_regsList[regsIndx++];
            bool bRet = base.Initialize(core, memAddr, offsetNextMemType);
            m_memAddr = memAddr;
            // Replaces the passed offset with the gap to the next 4 KB boundary: 0x12345 gives
            // 0x1000 - 0x345 = 0xCBB, so NextMemTypeAddr becomes 0x13000.
            m_nextMemTypeOffset = (uint)(FIXEDMTRR04K_INV - ((ulong)m_memAddr % (ulong)FIXEDMTRR04K_INV));
            if (bRet)
                bRet = SetMemoryTypeBus(memAddr);
            return bRet;
        }
        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.BASIC_MTRR_IORR;
        }
        protected virtual bool SetMemoryTypeBus()
        {
            if (m_RegSYSCFG_MSR == null)
                return false;
            m_memBus = IOBUS_ENCODE;
            if (m_RegSYSCFG_MSR.GetFieldValue("MtrrVarDramEn") > 0)
                m_memBus = DRAMBUS_ENCODE;
            return true;
        }
        protected virtual bool SetMemoryTypeBus(ulong MemAddr)
        {
            return true;
        }
        protected override bool SetMemoryType(bool bCodeFetch)
        {
            return SetMemoryTypeBus(m_memAddr);
        }
        protected override bool SetMemoryBus(bool bReading, bool bCodeFetch)
        {
            return SetMemoryTypeBus(m_memAddr);
        }
        public override ulong GetValuePHYS_TYPE(bool bReading, bool bCodeFetch, bool bUpdate)
        {
            // Without bUpdate the cached type and bus are encoded as they are; otherwise they are
            // recomputed first, and a failed recompute gives ulong.MaxValue.
            if (!bUpdate)
                return GetPhysTypeValue(bReading);
            if (SetMemoryTypeBus(m_memAddr))
                return GetPhysTypeValue(bReading);

            return ulong.MaxValue;
        }

    }//MTRR_IORR Base
} // LANLETRA.HDT.Functions.Memory
