/*
 * Gathers one core's fixed-range MTRRs, variable-range base and mask pairs, and PAT register into
 * a single refreshable set. Refresh reads them from the target only when the set is marked dirty.
 * Around those reads it turns on the MtrrFixDramModEn field of a separately held system
 * configuration register, then writes it back as 0 if it was not already 1. The memory-map classes
 * read the cached Value of these registers after that refresh.
 */
using System;
using System.Collections.Generic;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    public class MTRRRegisters : MemoryRegisters
    {
        public Register[] MTRRFix04K = new Register[8];
        public Register MTRRFix64K00;
        public Register[] MTRRFix16K = new Register[2];
        public Register[] MTRRPhysBase = new Register[8];
        public Register[] MTRRPhysMask = new Register[8];
        public Register PATMSR;

        /// <summary>
        /// Read and written by Refresh but kept out of m_registers, so the bulk read never includes
        /// it.
        /// </summary>
        private Register m_sysCfg;

        public MTRRRegisters(Core core) : base(core)
        {
            var registerArray = core.RegisterArray;

            m_sysCfg = registerArray.RegByID("300C0010010");
            PATMSR = registerArray.RegByID("30000000277");
            MTRRFix64K00 = registerArray.RegByID("30000000250");
            MTRRFix04K[0] = registerArray.RegByID("30000000268");
            MTRRFix04K[1] = registerArray.RegByID("30000000269");
            MTRRFix04K[2] = registerArray.RegByID("3000000026A");
            MTRRFix04K[3] = registerArray.RegByID("3000000026B");
            MTRRFix04K[4] = registerArray.RegByID("3000000026C");
            MTRRFix04K[5] = registerArray.RegByID("3000000026D");
            MTRRFix04K[6] = registerArray.RegByID("3000000026E");
            MTRRFix04K[7] = registerArray.RegByID("3000000026F");
            MTRRPhysBase[0] = registerArray.RegByID("30000000200");
            MTRRPhysBase[1] = registerArray.RegByID("30000000202");
            MTRRPhysBase[2] = registerArray.RegByID("30000000204");
            MTRRPhysBase[3] = registerArray.RegByID("30000000206");
            MTRRPhysBase[4] = registerArray.RegByID("30000000208");
            MTRRPhysBase[5] = registerArray.RegByID("3000000020A");
            MTRRPhysBase[6] = registerArray.RegByID("3000000020C");
            MTRRPhysBase[7] = registerArray.RegByID("3000000020E");
            MTRRPhysMask[0] = registerArray.RegByID("30000000201");
            MTRRPhysMask[1] = registerArray.RegByID("30000000203");
            MTRRPhysMask[2] = registerArray.RegByID("30000000205");
            MTRRPhysMask[3] = registerArray.RegByID("30000000207");
            MTRRPhysMask[4] = registerArray.RegByID("30000000209");
            MTRRPhysMask[5] = registerArray.RegByID("3000000020B");
            MTRRPhysMask[6] = registerArray.RegByID("3000000020D");
            MTRRPhysMask[7] = registerArray.RegByID("3000000020F");
            MTRRFix16K[0] = registerArray.RegByID("30000000258");
            MTRRFix16K[1] = registerArray.RegByID("30000000259");

            // The list order is eight 4K, two 16K, the 64K, eight bases, eight masks and PAT, 28
            // registers in all, and Refresh reads them in this order.
            m_registers.AddRange(MTRRFix04K);
            m_registers.AddRange(MTRRFix16K);
            m_registers.Add(MTRRFix64K00);
            m_registers.AddRange(MTRRPhysBase);
            m_registers.AddRange(MTRRPhysMask);
            m_registers.Add(PATMSR);

            Initialize();
        }

        public override bool Refresh()
        {
            // A set that is already refreshed returns true without touching the target.
            if (m_state != VALUE_STATUS.DIRTY) return true;

            if (!m_sysCfg.ReadTarget())
            {
                return false;
            }
            // The current value is kept so it can be restored once the reads are done.
            var currentModState = m_sysCfg.GetFieldValue("MtrrFixDramModEn");
            m_sysCfg.SetFieldValue("MtrrFixDramModEn", 1);
            if (!m_sysCfg.WriteDirty())
            {
                return false;
            }

            foreach (Register reg in m_registers)
            {
                // Any failed read returns false at once; m_state stays dirty, so the next call
                // reads everything again.
                if (!reg.ReadTarget())
                {
                    return false;
                }
            }
            // The field is left set only if it was 1 before the call; any other earlier value is
            // written back as 0.
            if (currentModState != 1)
            {
                m_sysCfg.SetFieldValue("MtrrFixDramModEn", 0);
                if (!m_sysCfg.WriteDirty())
                {
                    return false;
                }
            }

            m_state = VALUE_STATUS.REFRESHED;
            return true;
        }
    }
}
