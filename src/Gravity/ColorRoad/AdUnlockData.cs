namespace Gravity.ColorRoad
{
    /// <summary>
    /// An item unlocked by watching an ad gives this many uses.
    /// </summary>
    public class AdUnlockData
    {
        public string ItemID;
        public int times;
    }
}
