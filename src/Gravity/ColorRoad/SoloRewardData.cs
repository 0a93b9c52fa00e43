/*
 * One row of SoloRewardData.json, which GameDataSet loads into soloRewardDataList.
 */
namespace Gravity.ColorRoad
{
    public class SoloRewardData
    {
        public int ItemID;
        public float Progress;
        public int ExperienceReward;
        public int CurrencyReward;
    }
}
