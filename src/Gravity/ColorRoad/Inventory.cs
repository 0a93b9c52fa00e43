namespace Gravity.ColorRoad
{
    /// <summary>
    /// The inventory record the local service keeps and saves.
    /// </summary>
    public class Inventory : InventoryMessage
    {
        /// <summary>
        /// Adds an unlocked item with the given uses, or adds the uses to an item already held.
        /// </summary>
        public void AddUnlockItem(string itemID, int times)
        {
            UnlockItem item;
            if (UnlockItems.TryGetValue(itemID, out item))
            {
                item.UnlockRemainTimes += times;
                return;
            }

            UnlockItems.Add(itemID, new UnlockItem
            {
                ItemID = itemID,
                IsUnlock = true,
                IsNew = true,
                UnlockRemainTimes = times
            });
        }
    }
}
