/*
 * Avatar data row: ID, unlock type, unlock item and in-game asset name.
 */
namespace Gravity.ColorRoad
{
    public class AvatarData
    {
        public string ItemID;
        public UnlockType UnlockType;
        public string UnlockItemID;
        public string InGameAssetName;
    }
}
