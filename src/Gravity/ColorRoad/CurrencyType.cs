/*
 * Currencies a price can be in: Coin or CNY.
 */
namespace Gravity.ColorRoad
{
    public enum CurrencyType
    {
        Coin,
        CNY,
    }
}
