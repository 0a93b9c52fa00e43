/*
 * Keeps one InventoryMessage, which Deserialize fills from a network buffer, and
 * UnlockItemDictionary returns that message's UnlockItems. Each constructor call replaces the
 * static Instance, so Instance is null until one is built and afterwards refers to the last one
 * made.
 */
using Gravity.DataBinding;
using Lidgren.Network;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// The client's copy of the inventory the game service pushes.
    /// </summary>
    public class BagManager
    {
        private static BagManager instance;

        public static BagManager Instance
        {
            get { return instance; }
        }

        private readonly InventoryMessage inventoryMsg = new InventoryMessage();

        public BagManager()
        {
            instance = this;
        }

        public InventoryMessage InventoryMsg
        {
            get { return inventoryMsg; }
        }

        public ObservableDictionary<string, UnlockItem> UnlockItemDictionary
        {
            get { return inventoryMsg.UnlockItems; }
        }

        public void Deserialize(NetBuffer buffer)
        {
            inventoryMsg.Deserialize(buffer);
        }
    }
}
