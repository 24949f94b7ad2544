namespace LANLETRA.HDT.Features.BTHBCodeFlow {
	/// <summary>
	/// Kinds of trace entries, numbered as the entry tag.
	/// </summary>
	public enum EntryType : int {
		ConditionalBranch = 1	// Conditional Branch Bit Map
	}
}
