using System.Collections.Generic;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// The rewards granted by a claim, as the daily-reward table lists them.
    /// </summary>
    public class RewardReplyMessage
    {
        public List<RewardItemData> Rewards;
    }
}
