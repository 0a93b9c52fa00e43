/*
 * Sets up the AssetBundle manager from either the patch server or the bundles shipped in
 * StreamingAssets. The local copy is chosen when the device is offline, or when the server config
 * has the patch server disabled or does not list currentPatchVersion. Otherwise the versioned
 * folder on the CDN is tried first. If that fails, the manager is reset and the local bundles are
 * tried instead. Success requires a loaded manifest and sets IsDone. A failed local load opens a
 * message box and leaves the task unfinished.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class CheckPatchTask : MonoBehaviour, ITask {

    public int currentPatchVersion = 100; // for test. must be the same as patch bundle's version
    public string bundleUri;
    public string messageBoxName;
    public bool enableDebug;

    float progress;
    bool isDone;
    /// <summary>
    /// Written by InitializeManager after each attempt and read right after it, so it always
    /// reflects the most recent source.
    /// </summary>
    bool successFlag;

    public float Progress
    {
        get
        {
            return progress;
        }
    }

    public bool IsDone
    {
        get
        {
            return isDone;
        }
    }

    public void StartTask()
    {
        StartCoroutine(Initialize());
    }

    IEnumerator Initialize()
    {
        AssetBundles.AssetBundleManager.logMode = AssetBundles.AssetBundleManager.LogMode.JustErrors;
        string localUrl = string.Format("{0}/AssetBundles/", Application.streamingAssetsPath);
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            localUrl = string.Format("file://{0}", localUrl);
        }
        bool useLocalAssetbundle = false;
        var config = MasterServer.Instance.currentConfig;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            useLocalAssetbundle = true;
        }
        else
        {
            if (config.enablePatchServer && config.patchVersions.Contains(currentPatchVersion))
            {
                useLocalAssetbundle = false;
            }
            else
            {
                useLocalAssetbundle = true;
            }
        }
        if (useLocalAssetbundle)
        {
            yield return StartCoroutine(InitializeManager(localUrl));
        }
        else
        {
            // With bundleUri "bundles" and version 100 this gives "<cdnUrl>/bundles/v100/".
            string patchUrl = string.Format("{0}/{1}/v{2}/", MasterServer.Instance.cdnUrl, bundleUri, currentPatchVersion);
            yield return StartCoroutine(InitializeManager(patchUrl));
        }
        if (successFlag)
        {
            OnAssetBundleSuccess();
        }
        else
        {
            if (useLocalAssetbundle)
            {
                OnLocalAssetBundleFailed();
            }
            else
            {
                // download from server failed, load local file instead.
                if (enableDebug)
                {
                    Debug.Log("Failed to download server AssetBundles, use local instead.");
                }
                // Clears the state left by the failed remote attempt before the manager is pointed
                // at the local URL.
                AssetBundles.AssetBundleManager.Reset();
                yield return StartCoroutine(InitializeManager(localUrl));
                if (successFlag)
                {
                    OnAssetBundleSuccess();
                }
                else
                {
                    // There is nothing left to fall back to, so the coroutine ends with isDone
                    // still false and the message box takes over.
                    OnLocalAssetBundleFailed();
                    yield break;
                }
            }
        }
    }

    void OnLocalAssetBundleFailed()
    {
        if (enableDebug)
        {
            Debug.LogFormat("Failed to load local AssetBundle.");
        }
        MessageBoxManager.MessageBoxArgs args = new MessageBoxManager.MessageBoxArgs();
        args.titleText = "数据错误";
        args.messageText = "游戏资源错误\n请重新安装游戏！";
        args.yesText = "确定";
        args.resultCallback = OnMessageBox;
        MessageBoxManager.Instance.Open(messageBoxName, args);
    }

    void OnAssetBundleSuccess()
    {
        if (enableDebug)
        {
            Debug.LogFormat("AssetBundle initialized.");
        }
        isDone = true;
        progress = 1;
    }

    /// <summary>
    /// A Yes answer quits the application, and the box is closed in either case.
    /// </summary>
    void OnMessageBox(MessageBoxResult result)
    {
        if (result == MessageBoxResult.Yes)
        {
            Application.Quit();
        }
        MessageBoxManager.Instance.Close(messageBoxName, true);
    }

    IEnumerator InitializeManager(string url)
    {
        // A null URL selects development-mode loading rather than a bundle URL.
        if (url == null)
        {
            if (enableDebug)
            {
                Debug.LogFormat("Initialize Manager with development mode.");
            }
            AssetBundles.AssetBundleManager.SetDevelopmentAssetBundleServer();
        }
        else
        {
            if (enableDebug)
            {
                Debug.LogFormat("Initialize Manager. url={0}", url);
            }
            AssetBundles.AssetBundleManager.SetSourceAssetBundleURL(url);
        }
        var request = AssetBundles.AssetBundleManager.Initialize();
        if (request != null)
            yield return StartCoroutine(request);
        // The manifest object being present is the only test of success, whether or not Initialize
        // returned a request to wait on.
        successFlag = AssetBundles.AssetBundleManager.AssetBundleManifestObject != null;
    }

}
