
namespace LANLETRA.HDT.Functions.PCB
{
	public enum HISTORY_BITFIELD
	{
		/// <summary>
		/// Values are bit positions, from 11 down to 3, not masks.
		/// </summary>
		PG = 11,
		PE = 10,
		D = 9,
		VM = 8,
		SM = 7,
		SU = 6,
		L = 5,
		LMA = 4,
		REX = 3
	}

    #region  enum PROCESSOR_DIE_ID

    /// <summary>
    /// enum for the processor die id
    /// </summary>
    public enum PROCESSOR_DIE_ID
    {
        INVALID = -1,
        JACKHAMMER = 0,
        SLEDGEHAMMER = 1,
        CLAWHAMMER = 2,
        DRILLHAMMER = 3,
        K7SLOT = 4,
        K7SOCKETA = 5,
        /// <summary>
        /// NUM_ITEMS is the count of real ids and must stay last.
        /// </summary>
        NUM_ITEMS = 6
    }

    #endregion

    #region  enum PlatformStatus

    /// <summary>
    /// enum for the platform status
    /// </summary>
    public enum PlatformStatus
    {
        COMMUNICATION_ERROR = 0,
        TARGET_ERROR = 1,
        UNKNOWN_CPU = 2,
        INVALID_K7 = 3,
        /// <summary>
        /// SUCCESS is 4, not 0, so a zero status means a communication error.
        /// </summary>
        SUCCESS = 4
    }

    #endregion

}
