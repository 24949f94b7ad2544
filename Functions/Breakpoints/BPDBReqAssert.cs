/*
 * Breakpoint type that BreakpointController reports first, ahead of every other check, whenever
 * JTagOperation.DBReqAsserted is true; it is placed at node 0, core 0.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
    public class BPDBReqAssert : BreakpointType
    {
        /******************************************************************/
        public BPDBReqAssert() : base("DBReq", BPTypeDescription)
        {}
        /******************************************************************/
        public static string BPTypeDescription = "DBReq Asserted";
        /******************************************************************/
    }
}
