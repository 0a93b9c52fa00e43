namespace Gravity.ColorRoad
{
    /// <summary>
    /// A scene asset shown in the collection screen.
    /// </summary>
    public class AssetsData
    {
        public string ItemID;
        public ItemType ItemType;
        public UnlockType UnlockType;
        public string UnlockItemID;
        public bool IsCanUnlock;
        public string AssetName;
        public string AssetInfo;
        public string IconName;
        public string BigImageName;
        public string ShadowImageName;
    }
}
