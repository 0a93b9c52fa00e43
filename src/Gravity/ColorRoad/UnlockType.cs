/*
 * Names three ways of unlocking, None, Currency and Ad; default None.
 */
namespace Gravity.ColorRoad
{
    public enum UnlockType
    {
        None,
        Currency,
        Ad,
    }
}
