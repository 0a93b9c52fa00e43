/*
 * Downloads the server config JSON from the CDN and parses it. On success it replaces
 * MasterServer.Instance.currentConfig, which the patch check reads. Any download, empty-body or
 * parse failure is only logged and leaves the existing config in place. The task always finishes
 * with progress 1.
 */
using System.Collections;
using UnityEngine;
using Gravity;
using System.Reflection;

public class DownloadConfigTask : MonoBehaviour, ITask {

    static readonly ILogger logger = new UnityLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    float progress;
    bool done;

    public string configUri = "config/serverConfig.json";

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
        StartCoroutine(DoWork());
    }
    
    IEnumerator DoWork()
    {
        var url = string.Format("{0}/{1}", MasterServer.Instance.cdnUrl, configUri);
        logger.Info("Download config from {0}", url);
        var download = new WWW(url);
        yield return download;
        // Stays null on every failure path, which is how the later check knows whether to replace
        // the current config.
        MasterServer.Config config = null;
        if (string.IsNullOrEmpty(download.error))
        {
            var s = download.text;
            if (string.IsNullOrEmpty(s))
            {
                logger.Warn("Invalid config.");
            }
            else
            {
                try
                {
                    config = JsonExtension.FromJson<MasterServer.Config>(s);
                }
                catch (System.Exception)
                {
                    logger.Error("Invalid config.");
                }
            }
        }
        else
        {
            logger.Warn("Failed to download config.");
        }
        // The WWW object is released before the result is applied, whether or not the download
        // succeeded.
        download.Dispose();
        if (config != null)
        {
            logger.Info("Download config success. config={0}", config.ToJson());
            MasterServer.Instance.currentConfig = config;
        }
        progress = 1;
        done = true;
    }
}
