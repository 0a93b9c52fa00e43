using System.Collections.Generic;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// The rewards of one sign-in day. Type is Avatar on days that give an avatar.
    /// </summary>
    public class DailyRewardData
    {
        public int Day;
        public DailyRewardType Type;
        public List<RewardItemData> Rewards;
    }
}
