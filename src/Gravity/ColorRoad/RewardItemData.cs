/*
 * One reward entry of the kind RewardReplyMessage lists: item type, amount and ID.
 */
namespace Gravity.ColorRoad
{
    public class RewardItemData
    {
        public ItemType ItemType;
        public int Amount;
        public string ItemID;
    }
}
