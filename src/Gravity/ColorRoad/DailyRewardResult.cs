/*
 * Outcome of claiming a daily reward: success, already claimed, or avatar already gained.
 */
namespace Gravity.ColorRoad
{
    public enum DailyRewardResult
    {
        Success,
        AlreadyClaimed,
        AlreadyGainedAvatar,
    }
}
