/*
 * Defines two shared string constants, "Target" and "User".
 */
namespace LANLETRA.HDT.Features.BTHBCodeFlow {
	public class BTHBCFConstants {
		public const string TARGET = "Target";
		public const string USER = "User";
	}
}
