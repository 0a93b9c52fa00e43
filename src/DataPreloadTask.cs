/*
 * Loads each configured data file as a TextAsset from AssetBundles, one after another, and hands
 * it to DataManager.PreLoad together with its named type. An item that cannot be loaded is logged
 * and a quit prompt is opened, but the loop goes on. The task still ends with progress 1 and done
 * set.
 */
using Gravity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DataPreloadTask : MonoBehaviour, ITask
{
    [System.Serializable]
    public class DataItem
    {
        public string path;
        public string typeName;
    }

    public string messageBoxName;
    public List<DataItem> dataList;
    float progress;
    bool done;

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
            return done;
        }
    }

    public void StartTask()
    {
        StartCoroutine(PreLoadData());
    }

    void OnAssetBundleFailed(DataItem item)
    {
        Debug.LogErrorFormat("Failed to load data {0}", item.path);
        MessageBoxManager.MessageBoxArgs args = new MessageBoxManager.MessageBoxArgs();
        args.titleText = "数据错误";
        args.messageText = "游戏资源读取错误！";
        args.yesText = "确定";
        args.resultCallback = OnMessageBox;
        MessageBoxManager.Instance.Open(messageBoxName, args);
    }

    void OnMessageBox(MessageBoxResult result)
    {
        if (result == MessageBoxResult.Yes)
        {
            Application.Quit();
        }
        MessageBoxManager.Instance.Close(messageBoxName, true);
    }

    /// <summary>
    /// A frame is yielded between items. Progress is set from the index before it is incremented,
    /// so with 4 items it reads 0, 0.25, 0.5, 0.75 and then 1 once the loop ends.
    /// </summary>
    IEnumerator PreLoadData()
    {
        for (int i = 0; i < dataList.Count; ++i)
        {
            var item = dataList[i];
            yield return StartCoroutine(LoadFromAssetBundle(item));
            progress = (float)i / dataList.Count;
            yield return null;
        }
        progress = 1;
        done = true;
    }

    IEnumerator LoadFromAssetBundle(DataItem item)
    {
        // With path "Items/Weapon.json" the bundle name is "data/items" (lowercased directory) and
        // the asset name is "Weapon.json".
        var assetPath = string.Format("{0}/{1}", "Data", item.path);
        var t = Type.GetType(item.typeName);
        var bundleName = Path.GetDirectoryName(assetPath).ToLower();
        var assetName = Path.GetFileName(assetPath);
        var loadRequest = AssetBundles.AssetBundleManager.LoadAssetAsync(bundleName, assetName, typeof(TextAsset));
        // A null request means the bundle manager could not start the load, so the failure prompt
        // opens without waiting.
        if (loadRequest == null)
        {
            OnAssetBundleFailed(item);
        }
        else
        {
            yield return StartCoroutine(loadRequest);
            var asset = loadRequest.GetAsset<TextAsset>();
            if (asset == null)
            {
                OnAssetBundleFailed(item);
            }
            else
            {
                DataManager.Instance.PreLoad(item.path, t, asset);
            }
        }
    }
}
