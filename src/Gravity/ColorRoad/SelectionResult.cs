/*
 * Selection outcome codes: Success is zero and InvalidID is one.
 */
namespace Gravity.ColorRoad
{
    public enum SelectionResult
    {
        Success,
        InvalidID,
    }
}
