/*
 * Works out why the target entered debug and caches the answer as a BreakpointStatus. The single
 * instance is created on first access to Current, and its constructor subscribes to
 * JTagOperation's all-cores DBReady event. Reading BPStatus computes the status once and reuses it
 * until that event reports ALL_LOW or MIXED. Every such event, whatever its state, also restores
 * the original bytes under software breakpoints on each core whose DBReadyState is true.
 */
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BreakpointController
    {
        /******************************************************************/
        private static BreakpointController controller;
        /// <summary>
        /// Null means no cached status; BPStatus fills it on demand.
        /// </summary>
        private BreakpointStatus m_bpStatus;
        /******************************************************************/
        private BreakpointController()
        {
		    JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);
            m_bpStatus = null;
        }
        /******************************************************************/
        public static BreakpointController Current
        {
            get
            {
                if (controller == null) controller = new BreakpointController();
                return controller;
            }
        }
        /******************************************************************/
		private void OnDBReadyAssertedAll(DBReadyState state)
		{
            // Runs on every DBReady event, whatever the state, before the cache decision below.
            foreach (Node currentNode in Platform.Current.NodeList)
                foreach (Core currentCore in currentNode.Cores)
                    if (currentCore.DBReadyState)
                        BreakpointList.UnsetSWBreakpoints(currentCore);
            // Other states keep the cached status, so repeated BPStatus reads return the same
            // object.
            if (state==DBReadyState.ALL_LOW || state==DBReadyState.MIXED)
                m_bpStatus = null;
		}
        /******************************************************************/
        private BreakpointStatus UpdateBPStatus()
        {
            int nodeId = 0;
            BreakpointType bpType = new BPUnknown();
            if (JTagOperation.DBReqAsserted)
            {
                bpType = new BPDBReqAssert();
            }
            else if (JTagLib.Current.IsCPUResetDetected())
            {
                bpType = new BPCPUReset();
            }
            else if (JTagLib.Current.IsTriggerInDetected())
            {
                bpType = new BPTriggerIn();
            }
            else
            {
                // A negative result means no node reported DBReady; every node and core is then
                // scanned instead. In both branches the first non-null per-core status wins.
                nodeId = JTagLib.Current.GetFirstDBReadyNode();
                if (nodeId>=0)
                {
                    for (int coreId = 0; coreId < Platform.Current[nodeId].Count; coreId++)
                    {
                        BreakpointType bp = Platform.Current[nodeId,coreId].Breakpoints.BPStatus(Platform.Current[nodeId].Family,Platform.Current[nodeId].RevId);
                        if (bp!=null)
                            return new BreakpointStatus(nodeId,coreId,bp);
                    }   
                }
                else
                {
                    for (int nId=0; nId< Platform.Current.Count; nId++)
                    {
                        for (int cId=0;cId<Platform.Current[nId].Count;cId++)
                        {
                            BreakpointType bp = Platform.Current[nId,cId].Breakpoints.BPStatus(Platform.Current[nId].Family,Platform.Current[nId].RevId);
                            if (bp!=null)
                                return new BreakpointStatus(nId,cId,bp);
                        }
                    }
                }
            }
            // Reached when no core matched. A node id of -1 becomes 0, so no DBReady node and no
            // match yields BPUnknown at node 0, core 0; a DBReady node with no match keeps its id.
            if (nodeId < 0) nodeId = 0;
            return new BreakpointStatus(nodeId,0,bpType);
        }
        /******************************************************************/
        public BreakpointStatus BPStatus
        {
            get
            {
                if (m_bpStatus==null) 
                    m_bpStatus = UpdateBPStatus();
                return m_bpStatus;
            }
        }
        /******************************************************************/
    }
}
