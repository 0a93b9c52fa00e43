namespace Gravity.ColorRoad
{
    /// <summary>
    /// Reward for finishing a round at rank ItemID.
    /// </summary>
    public class GameRewardData
    {
        public int ItemID;
        public int ExperienceReward;
        public int CurrencyReward;
    }
}
