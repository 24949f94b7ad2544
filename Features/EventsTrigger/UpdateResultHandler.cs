/*
 * Declares a callback type that receives a row index and an expression object.
 */
namespace LANLETRA.HDT.Features.EventsTrigger
{
    public delegate void UpdateResultHandler(int row, object IfExprn);
}
