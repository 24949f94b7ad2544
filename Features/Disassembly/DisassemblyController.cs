/*
 * Restores the disassembly model from saved controller data. It either takes a saved MemoryDisasm
 * as is or rebuilds one from the bytes of a memory dump controller's first memory object. The dump
 * path disassembles at once with the code size of node 0, core 0 and switches the controller to
 * reader mode. The getter wraps the current model in a new data object on each call.
 */
using log4net;
using LANLETRA.HDT.HDTLib.Disassembly;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;

using LANLETRA.HDT.Functions.CacheArrays;

namespace LANLETRA.HDT.Features.Disassembly
{
    /// <summary>
    /// Disassembly Controller class
    /// </summary>
	public class DisassemblyController : DisassemblyGUIController, IHDTController
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public DisassemblyController()
		{
        }

        #region IHDTController Members

        /// <summary>
        /// Controller that keeps the data preserved across different reloading
        /// </summary>
        public ControllerData ControllerData
        {
            set
            {
                // Data of any other type is ignored, and the current model is kept.
                if (value is DisassemblyControllerData)
                {
                    DisassemblyControllerData data = value as DisassemblyControllerData;
                    // A null saved model leaves the current one in place.
                    if (data.MemDisasm != null)
                    {
                        m_memDisasm = data.MemDisasm;
                    }
                }
                else if (value is Features.MemoryDump.MDController.MDControllerData)
                {
                    Features.MemoryDump.MDController.MDControllerData data =
                        value as Features.MemoryDump.MDController.MDControllerData;
                    if (data.m_memObjsList != null)
                    {
                        // Only the first object of the first row is used, and the rest of the dump
                        // list is ignored.
                        SPBMemDisasmObj memObj = data.m_memObjsList[0][0];
                        byte[] byteArray = (byte[])(memObj.GetMemBytes().ToArray(typeof(byte)));
                        MemoryInputs memInputs = new MemoryInputs();
                        memInputs.AddressType = memObj.AddressType;
                        memInputs.Segment = memObj.Segment;
                        memInputs.SegmentOffset = memObj.StartAddress;
                        // The byte count comes from the bytes actually read, so the inputs match
                        // what AddMemBytes receives.
                        memInputs.NumBytes = (uint)byteArray.Length;
                        m_memDisasm = new MemoryDisasm(memInputs);
                        m_memDisasm.AddMemBytes(byteArray);
                        m_memDisasm.Disassemble(Platform.Current[0, 0].OpMode.CodeSize, DisasmMemRangeOption.NONE);
                        m_readerMode = true;
                    }
                }
            }
            get
            {
                DisassemblyControllerData controllerData = new DisassemblyControllerData(m_memDisasm);
                return controllerData;
            }
        }
        #endregion
    }
}
