/*
 * Ad formats: banner, interstitial and rewarded video.
 */
namespace Gravity.ColorRoad
{
    public enum AdsType
    {
        Banner,
        Interstitial,
        RewardVideo,
    }
}
