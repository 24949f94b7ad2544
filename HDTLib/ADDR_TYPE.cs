/*
 * Enumerates address kinds; NUM_ITEMS is 7, the count of the kinds listed before it.
 */
namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// Defining Address types.
    /// </summary>
    public enum ADDR_TYPE
    {
        PHYSICAL = 0,
        LINEAR = 1,
        LOGICAL = 2,
        INDEX,

        CS_RIP,
        CS_LBR,
        SS_RSP,

        NUM_ITEMS
    } 
}
