namespace Gravity.ColorRoad
{
    /// <summary>
    /// Which ad scene and ad type a place in the game shows.
    /// </summary>
    public class AdvertisementItem
    {
        public AdCategory Category;
        public string AdSceneID;
        public AdsType ItemAdsType;
    }
}
