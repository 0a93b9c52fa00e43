// Stand-in for the reward-video ad network of the mobile build: it always has a video, and Show
// answers Finished after logging. A test may set RewardVideoAvailable or ShowResult.
using System;
using Gravity.ColorRoad;
using UnityEngine;

public class AdvertisementManager
{
    public bool RewardVideoAvailable = true;
    public AdsResult ShowResult = AdsResult.Finished;

    public static AdvertisementManager Instance
    {
        get { return Nested.instance; }
    }

    private class Nested
    {
        internal static readonly AdvertisementManager instance = new AdvertisementManager();
    }

    public bool IsRewardVideoAvailable(string adSceneID)
    {
        return RewardVideoAvailable;
    }

    public void Show(string adSceneID, AdsType adsType, Action<AdsResult> onDone)
    {
        AdsResult result = RewardVideoAvailable ? ShowResult : AdsResult.Failed;
        Debug.Log("Ads shown: " + adSceneID + " " + adsType + " -> " + result);
        if (onDone != null)
            onDone(result);
    }
}
