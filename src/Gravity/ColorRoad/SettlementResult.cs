/*
 * Settlement outcome codes: Success is zero, InvalidID one, Faild two.
 */
namespace Gravity.ColorRoad
{
    public enum SettlementResult
    {
        Success,
        InvalidID,
        Faild,
    }
}
