using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.TargetMemorySearch
{
	/// <summary>
	/// Controller data of the Target Memory Search. The controller keeps no state of its own,
	/// so only the base data is saved.
	/// </summary>
	[Serializable]
	public class TargetMemorySearchControllerData : ControllerData
	{
		public TargetMemorySearchControllerData() : base()
		{
		}

		public TargetMemorySearchControllerData(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
