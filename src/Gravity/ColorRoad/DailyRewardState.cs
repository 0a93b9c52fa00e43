/*
 * Daily reward state; AlreadyClaimed is 1, so the default 0 has no name.
 */
namespace Gravity.ColorRoad
{
    public enum DailyRewardState
    {
        AlreadyClaimed = 1,
    }
}
