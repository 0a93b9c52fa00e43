// Stand-in for the Android SDK bridge of the mobile build (banner and interstitial ads): logs each call.
using UnityEngine;

namespace Gravity.Platform.Android
{
    public class WBServiceProvider
    {
        public static WBServiceProvider Instance
        {
            get { return Nested.instance; }
        }

        private class Nested
        {
            internal static readonly WBServiceProvider instance = new WBServiceProvider();
        }

        public void OpenAds(string adSceneID)
        {
            Debug.Log("Ads opened: " + adSceneID);
        }

        public void CloseAds(string adSceneID)
        {
            Debug.Log("Ads closed: " + adSceneID);
        }
    }
}
