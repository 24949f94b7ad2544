namespace LANLETRA.HDT.Features.BTHBCodeFlow {
	/// <summary>
	/// Header values of a trace: why the trace stopped or branched, numbered as the trace entry tag
	/// that records each reason, so they compare with an entry's tag.
	/// </summary>
	public class TraceInfoHeader {
		public enum TRACE_STOP_BRANCHING_REASON : int {
			Breakpoint = 3,			// Instruction Breakpoint, Exceptions
			Exception = 4,			// INTR, NMI, INT, INTO, BOUND, or INT3
			InterruptPending = 6,	// System Management Interrupt
			DataBreakpoint = 11		// Data Breakpoints
		}
	}
}
