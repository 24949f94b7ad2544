/*
 * Holds a PCI register view's state for saving: the grid text box objects, register list, bus,
 * device and function numbers, device name and per-node core counts. GetObjectData writes them
 * under string keys that the deserialization constructor reads back in matching form, and data
 * loaded without the optional controller keys is put into reader mode.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.Features.PCIDeviceSearch
{
    [Serializable]
    public class PCIRegisterControllerData : ControllerData
    {
        public HDTGridTextBoxObject[][][] view;
        public ArrayList registerList;
        public int busNumber;
        public int deviceNumber;
        public int functionNumber;
        public string devicename;
        public int[] coresPerNode;

        /// <summary>
        /// Only this constructor starts with an empty register list; the deserialization
        /// constructor leaves registerList null when its try block fails before reaching it.
        /// </summary>
        public PCIRegisterControllerData() : base()
        {
            registerList = new ArrayList();
        }

        public PCIRegisterControllerData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // These keys are read outside the try, so a stream lacking any of them throws instead
            // of falling back to reader mode.
            view = (HDTGridTextBoxObject[][][])info.GetValue("view",
                typeof(HDTGridTextBoxObject[][][]));
            busNumber = (int)info.GetValue("busNumber", typeof(int));
            deviceNumber = (int)info.GetValue("deviceNumber", typeof(int));
            functionNumber = (int)info.GetValue("functionNumber", typeof(int));
            devicename = (string)info.GetValue("devicename", typeof(string));
            coresPerNode = (int[])info.GetValue("coresPerNode", typeof(int[]));

            m_readerMode = false;
            // A missing revision key, core count key or register list is logged and sets reader
            // mode; keys after the first missing one are not read.
            try
            {
                m_revKeys = (int[])info.GetValue("Controller_m_revKeys", 
                    typeof(int[]));
                m_coresPerNode = (int[])info.GetValue("Controller_m_coresPerNode", 
                    typeof(int[]));
                registerList = (ArrayList)info.GetValue("registerList", typeof(ArrayList));
            }
            catch (Exception exc)
            {
                Logger.log.Error("PCIRegisterControllerData", exc);
                m_readerMode = true;
            }
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("view", view);
            info.AddValue("busNumber", busNumber);
            info.AddValue("deviceNumber", deviceNumber);
            info.AddValue("functionNumber", functionNumber);
            info.AddValue("devicename", devicename);
            info.AddValue("coresPerNode", coresPerNode);
            info.AddValue("registerList", registerList);
        }

    }
}
