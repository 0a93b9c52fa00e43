namespace Gravity.ColorRoad
{
    /// <summary>
    /// The price of an item unlocked with currency.
    /// </summary>
    public class CurrencyUnlockData
    {
        public string ItemID;
        public CurrencyType CurrencyType;
        public int count;
    }
}
