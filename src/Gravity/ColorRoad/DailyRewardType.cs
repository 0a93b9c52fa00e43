/*
 * Daily reward kind; Avatar is 1, leaving the default value 0 unnamed.
 */
namespace Gravity.ColorRoad
{
    public enum DailyRewardType
    {
        Avatar = 1,
    }
}
