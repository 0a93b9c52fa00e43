/*
 * Result codes declared with Success first, so Success has value zero.
 */
namespace Gravity.ColorRoad
{
    public enum InventoryResult
    {
        Success,
        InvalidItemID,
        AlreadyBought,
        InvalidItemType,
        NotEnoughGold,
        InvalidPayment,
    }
}
