using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.Memory
{
    /// <remarks>
    /// For Address Type INDEX, Segment is a default Segment value, SegmentOffset is a default SegmentOffset value, both values read from the target before request send.
    /// SegmentRegister and SgmentOffsetRegister will add as new members.
    /// For Address Type LOGICAL, Segment is a value to be specified by the Memory Request,  SegmentOffset is a value to be specified by the Memory Request (based on the Segment base).
    /// For Address Type LINEAR,  SegmentOffset is a value to be specified by the Memory Request (based on 64 bit linear address),
    /// SegmentRegister, SgmentOffsetRegister and Segment are not used for LINEAR type.
    /// For Address Type PHYSICAL, SegmentOffset is a value to be specified by the Memory Request (based on 64 bit physical address),
    /// SegmentRegister, SgmentOffsetRegister and Segment are not used for PHYSICAL type.
    /// </remarks>
    [Serializable]
    public class MemoryInputs : ISerializable
    {
        /// <summary>Represents a compute complex in the system.</summary>
        public Core Core;
        /// <summary>The Segment to be used for the input memory address.</summary>
        public ulong Segment ;
        /// <summary>The SegmentOffset to be used for the input memory address.</summary>
        public ulong SegmentOffset ;
        /// <summary>The AddressType to be used for memory access.</summary>
        public ADDRESS_TYPE AddressType = ADDRESS_TYPE.LINEAR;
        /// <summary>The offset address start used in memory dump.</summary>
        public ulong StartAddrOffset ;
        /// <summary>The Number of Bytes need to be read or write to/from target</summary>
        public uint NumBytes ;
        /// <summary>The SegmentRegister object reference to read the Segment value before memory access.</summary>
        public Register SegmentRegister ;
        /// <summary>The SegmentOffsetRegister object reference to read the SegmentOffset value before memory access.</summary>
        public Register SegmentOffsetRegister ;
        /// <summary>
        /// Cleared by the PhysTypeValue setter and set again by SetCSRip, SetIndexRegisters and
        /// deserialization, so an explicit value holds until one of those runs.
        /// </summary>
        private bool m_autoPhysType = true;
        private ulong m_physTypeValue = 0x240; // EDC read set: DramType=0.L3, Wb, Dec, Unc, Pref
                                               // EDC write set : DramType= 0.Dram, Wb, Dec, Unc, ! Pref

        /// <summary>   Default constructor.    </summary>
        public MemoryInputs()
            : base()
        {
            // Falls back to node 0, core 0 of the current platform, so a platform with at least
            // one core must exist before this runs.
            this.Core = PCB.Platform.Current[0, 0];
        }
        /// <summary>   Constructor.    </summary>
        /// <param name="core">     The core index.     </param>
        public MemoryInputs(Core core)
            : base()
        {
            this.Core = core;
        }

        /// <summary>   Gets or sets THE PHYS Type value. </summary>
        /// <value> The phys type value.    </value>
        public ulong PhysTypeValue { get { return m_physTypeValue; } set { m_physTypeValue = value ; m_autoPhysType = false;} }

        /// <summary>   Gets or sets a value indicating whether the automatic phys type.</summary>
        /// <value> true if automatic phys type, false if not.  </value>
        public bool AutoPhysType { get { return m_autoPhysType; } }

        /// <summary>   Refreshes this   </summary>
        /// <returns>   true if it succeeds, false if it fails. </returns>
        public bool Refresh()
        {
            bool ret = true;
            // Only INDEX with both registers bound reads the target; every other address type
            // returns true without touching hardware.
            if (AddressType == ADDRESS_TYPE.INDEX && SegmentRegister != null && SegmentOffsetRegister != null)
            {
                // Stays false if either register read fails, and Segment and SegmentOffset then
                // keep their previous values.
                ret = false;
                if (SegmentRegister.ReadTarget() && SegmentOffsetRegister.ReadTarget())
                {
                    Segment = SegmentRegister.Value;
                    SegmentOffset = SegmentOffsetRegister.Value;
                    // The dump offset is added after the register value, so with RIP at 0x1000 and
                    // StartAddrOffset 0x20 the SegmentOffset becomes 0x1020.
                    SegmentOffset += StartAddrOffset;
                    ret = true;
                }
            }
            
            return ret;
        }

        /// <summary>   Gets the linear address.    </summary>
        /// <returns>   The linear address. </returns>
        public ulong GetLinearAddress()
        {
            // PHYSICAL has no linear form here, so that type yields 0.
            ulong linearAddr = 0;
            if (AddressType == ADDRESS_TYPE.LINEAR)
            {
                linearAddr = SegmentOffset;
            }
            else if (AddressType == ADDRESS_TYPE.LOGICAL || AddressType == ADDRESS_TYPE.INDEX)
            {
                linearAddr = this.Core.OpMode.GetLinearAddress(Segment, SegmentOffset);
            }
            return linearAddr;
        }

        /// <summary>   Gets a linear and phys.    </summary>
        /// <param name="linearAddr">       [in,out] The linear address.    </param>
        /// <param name="physicalAddr">     [in,out] The physical address.  </param>
        /// <returns>   true if it succeeds, false if it fails. </returns>
        public bool GetLinearAndPhys(out ulong linearAddr ,out ulong physicalAddr)
        {         
            linearAddr = 0;
            // UInt64.MaxValue marks a failed translation and is what the return value tests.
            physicalAddr = UInt64.MaxValue;
            if (AddressType == ADDRESS_TYPE.PHYSICAL)
            {
                physicalAddr = SegmentOffset;
            }
            else if(AddressType == ADDRESS_TYPE.LINEAR)
            {
                linearAddr = SegmentOffset;
                physicalAddr = this.Core.OpMode.GetPhysicalAddress(linearAddr);
            }
            else  //logical or index address
            {    
                linearAddr = this.Core.OpMode.GetLinearAddress(Segment, SegmentOffset);
                physicalAddr = this.Core.OpMode.GetPhysicalAddress(linearAddr);
            }    
            // A physical address equal to UInt64.MaxValue is indistinguishable from a failed
            // translation and reports false.
            return (physicalAddr!= UInt64.MaxValue)?(true):(false);
        }

        /// <summary>   Sets a CSRip.    </summary>
        public void SetCSRip()
        {
            AddressType = ADDRESS_TYPE.INDEX;
            // Register IDs are passed exactly as they stand; RegByID resolves them against this
            // core's register array.
            SegmentRegister = this.Core.RegisterArray.RegByID("200000000E1");// CS
            SegmentOffsetRegister = this.Core.RegisterArray.RegByID("10000000009");// RIP
            m_autoPhysType = true;
        }
        /// <summary>   Sets the index registers.    </summary>
        public void SetIndexRegisters(string segmentId, string offsetId)
        {
            AddressType = ADDRESS_TYPE.INDEX;
            SegmentRegister = this.Core.RegisterArray.RegByID(segmentId);
            SegmentOffsetRegister = this.Core.RegisterArray.RegByID(offsetId);
            m_autoPhysType = true;
        }

        /// <summary>Initializes a new instance of the LANLETRA.HDT.Functions.Memory.MemoryInputs class.</summary>
        /// <param name="info">A SerializationInfo to process.</param>
        /// <param name="context">A StreamingContext to process.</param>
        public MemoryInputs(SerializationInfo info, StreamingContext context)
        {
            // Defaults are set first so that every field has a value before the stream is read.
            Segment = 0;
            SegmentOffset = 0;
            AddressType = ADDRESS_TYPE.LINEAR;
            m_autoPhysType = true;
            m_physTypeValue = 0x240;
            StartAddrOffset = 0;
            NumBytes = 0;
            SegmentRegister = null;
            SegmentOffsetRegister = null;
            Segment = (ulong)info.GetValue("MemoryInputs_Segment", typeof(UInt64));
            SegmentOffset = (ulong)info.GetValue("MemoryInputs_SegmentOffset", typeof(UInt64));
            // The type is written as the enum but read as Int32 and cast back, so the enum values
            // must not be renumbered.
            AddressType = (ADDRESS_TYPE)info.GetValue("MemoryInputs_AddressType", typeof(Int32));
            m_autoPhysType = (bool)info.GetValue("MemoryInputs_AutoPhysType", typeof(Boolean));
            m_physTypeValue = (ulong)info.GetValue("MemoryInputs_PhysTypeValue", typeof(UInt64));
            StartAddrOffset = (ulong)info.GetValue("MemoryInputs_StartAddrOffset", typeof(UInt64));
            NumBytes = (uint)info.GetValue("MemoryInputs_NumBytes", typeof(UInt32));
            int nodeIndex = (int)info.GetValue("NodeIndex", typeof(Int32));
            int coreIndex = (int)info.GetValue("CoreIndex", typeof(Int32));
            PCB.Platform platform = PCB.Platform.Current;
            this.Core = platform[0, 0];
            // Saved indexes outside the current platform leave the core at node 0, core 0 instead
            // of failing.
            if (nodeIndex < platform.Count && coreIndex < platform[nodeIndex].Count)
            {
                this.Core = platform[nodeIndex, coreIndex];
            }
            SegmentRegister = null;
            SegmentOffsetRegister = null;
            // SegmentId and OffsetId are only written when both registers were bound, so either
            // read can throw here.
            if (AddressType == ADDRESS_TYPE.INDEX)
            {
                try
                {
                    string segmentId = (string)info.GetValue("SegmentId", typeof(String));
                    string offsetId = (string)info.GetValue("OffsetId", typeof(String));
                    SegmentRegister = this.Core.RegisterArray.RegByID(segmentId);
                    SegmentOffsetRegister = this.Core.RegisterArray.RegByID(offsetId);
                }
                catch (Exception)
                {
                    // When the register IDs cannot be restored, the saved Segment and
                    // SegmentOffset are used directly as a logical address.
                    AddressType = ADDRESS_TYPE.LOGICAL;
                }
            }
        }

        /// <summary>   Gets object data.    </summary>
        /// <param name="info">     The information.    </param>
        /// <param name="context">  The context.        </param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MemoryInputs_Segment", Segment);
            info.AddValue("MemoryInputs_SegmentOffset", SegmentOffset);
            info.AddValue("MemoryInputs_AddressType", AddressType);
            info.AddValue("MemoryInputs_AutoPhysType", m_autoPhysType);
            info.AddValue("MemoryInputs_PhysTypeValue", m_physTypeValue);
            info.AddValue("MemoryInputs_StartAddrOffset", StartAddrOffset);
            info.AddValue("MemoryInputs_NumBytes", NumBytes);
            info.AddValue("NodeIndex", this.Core.Node.NodeIndex);
            info.AddValue("CoreIndex", this.Core.CoreIndex);
            // Any condition added here must match the read side, which expects the IDs whenever
            // the type is INDEX.
            if (AddressType == ADDRESS_TYPE.INDEX && SegmentRegister != null && SegmentOffsetRegister != null)
            {
                info.AddValue("SegmentId", SegmentRegister.ID);
                info.AddValue("OffsetId", SegmentOffsetRegister.ID);
            }
        }
    }
}
