/*
 * Picks type and bus for SMM-controlled regions. SMMBase flags the object as in SMM when the
 * debug-status field says so, then ASEG and TSEG read their own SMM mask fields through shared
 * helpers. Each region's close bit (ACL or TCL) decides whether data accesses are typed like code
 * fetches and whether SMM code and data split between DRAM and IO.
 */
using System;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    [Serializable]
    public class SMMBase : MemoryMapping
    {
        public SMMBase() { }
        public SMMBase(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override bool Initialize(Core core, ulong memAddr, uint offsetNextMemType)
        {
            bool bRet = base.Initialize(core, memAddr, offsetNextMemType);
            if (!bRet || m_RegDebug_Status_MSR == null)
                return false;
            // Only ever sets the flag; otherwise m_SMM keeps its earlier value, 0 for a new
            // object.
            if (m_RegDebug_Status_MSR.GetFieldValue("Sys Manage Mode Active") > 0)
            {
                SetSMMStatus(true);
            }
            return bRet;
        }
        /// <summary>
        /// Outside SMM the type follows AMI: set gives WC (1) and clear gives UC (0). Inside SMM
        /// the previous encoding is kept.
        /// </summary>
        protected override bool SetMemoryType(bool bCodeFetch)
        {
            bool bCacheable = m_RegSMM_MASK_MSR.GetFieldValue("AMI") > 0;
            if (!GetSMMStatus())
            {
                m_memTypeEncoding = (byte)(bCacheable ? 1 : 0);
            }

            return true;
        }

        /// <summary>
        /// An overload rather than an override, taking the close bit first. Outside SMM the bus is
        /// IO. Inside SMM it is DRAM unless the close bit is set, and then code fetches go to DRAM
        /// and data to IO.
        /// </summary>
        protected virtual bool SetMemoryBus(bool bATCloseBit, bool bReading, bool bCodeFetch)
        {
            m_memBus = DRAMBUS_ENCODE;
            if (!GetSMMStatus())
            {
                m_memBus = IOBUS_ENCODE;
           }
            else if (bATCloseBit)
            {
                if (bCodeFetch)
                    m_memBus = DRAMBUS_ENCODE;
                else
                    m_memBus = IOBUS_ENCODE;
            }
            return true;
        }

        /// <summary>
        /// In SMM a code fetch takes the type straight from MemTypeFieldId; otherwise the
        /// AMTypeFieldId flag picks WC or UC. Returns false only when the mask register is missing.
        /// </summary>
        protected virtual bool SetMemoryType(string AMTypeFieldId, string MemTypeFieldId, bool bCodeFetch)
        {
            if (m_RegSMM_MASK_MSR == null)
                return false;
            if (bCodeFetch && GetSMMStatus())
            {
                m_memTypeEncoding = (byte)m_RegSMM_MASK_MSR.GetFieldValue(MemTypeFieldId);
            }
            else
            {
                if (m_RegSMM_MASK_MSR.GetFieldValue(AMTypeFieldId) > 0)
                {
                    m_memTypeEncoding = 1;// wc
                }
                else
                    m_memTypeEncoding = 0; //uc
            }
            return true;
        }
    }//SMMBase

    [Serializable]
    public class SMM_ASEG : SMMBase
    {
        public SMM_ASEG()
            : base() { }
        public SMM_ASEG(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// With ACL clear every access counts as a code fetch, so inside SMM the type comes from
        /// the named field.
        /// </summary>
        protected override bool SetMemoryType(bool bCodeFetch)
        {
            if (m_RegSMM_MASK_MSR.GetFieldValue("ACL") < 0x1)
            {
                bCodeFetch = true;
            }
            return base.SetMemoryType("AMI", "LANLETRA", bCodeFetch);
        }
        protected override bool SetMemoryBus(bool bReading, bool bCodeFetch)
        {
            return base.SetMemoryBus((m_RegSMM_MASK_MSR.GetFieldValue("ACL") > 0), bReading, bCodeFetch);
        }

        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.ASEG;
        }
    } // SMM_ASEG

    [Serializable]
    public class SMM_TSEG : SMMBase
    {
        public SMM_TSEG() : base() { }
        public SMM_TSEG(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Same scheme as ASEG, using TCL, TMI and TMD.
        /// </summary>
        protected override bool SetMemoryType(bool bCodeFetch)
        {
            if (m_RegSMM_MASK_MSR.GetFieldValue("TCL") < 0x1)
            {
                bCodeFetch = true;
            }
            return base.SetMemoryType("TMI", "TMD", bCodeFetch);
        }
        protected override bool SetMemoryBus(bool bReading, bool bCodeFetch)
        {
            return base.SetMemoryBus((m_RegSMM_MASK_MSR.GetFieldValue("TCL") > 0), bReading, bCodeFetch);
        }
        public override byte GetMemoryMapType()
        {
            return (byte)MEMORYMAP_TYPE.TSEG;
        }

    } // SMM_TSEG
 } // LANLETRA.HDT.Functions.Memory
