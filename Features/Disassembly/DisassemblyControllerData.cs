/*
 * Carries the disassembly model across reloads. Saving writes only the model, under one key.
 * Loading first looks for a memory-object list key, and only when that lookup throws does it read
 * the model key, so a loaded object holds either the list or the model.
 */
using System;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.Disassembly
{
    [Serializable]
    public class DisassemblyControllerData: ControllerData
    {
        public MemoryDisasm MemDisasm;

        /// <summary>
        /// The Memory Disasm object used
        /// </summary>
        public DisassemblyControllerData(MemoryDisasm disasm)
        {
            MemDisasm = disasm;
        }

        /// <summary>
        /// Deserialization - Constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public DisassemblyControllerData(SerializationInfo info, StreamingContext context)
        {
            // The list is set before the lookup, so it stays null when the key is missing and the
            // model is read instead.
            m_memObjsList = null;
            try
            {
                m_memObjsList = info.GetValue("m_memObjsList", typeof(SPBMemDisasmObj[][])) as SPBMemDisasmObj[][];
            }
            catch (Exception)
            {
                MemDisasm = (MemoryDisasm)info.GetValue("DisassemblyControllerData_MemDisasm", typeof(MemoryDisasm));
            }
        }

        public SPBMemDisasmObj[][] m_memObjsList;

        /// <summary>
        /// Overridden - Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The list is never written, so data saved here reloads through the fallback path.
            info.AddValue("DisassemblyControllerData_MemDisasm", MemDisasm);
        }
    }
}
