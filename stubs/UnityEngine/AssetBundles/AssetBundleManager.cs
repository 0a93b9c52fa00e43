// Plain stand-in for Unity's AssetBundle Manager sample (AssetBundles.AssetBundleManager): a bundle is
// a folder under the source URL and the manifest is the file AssetBundles.manifest there, one bundle
// name a line.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleManager
    {
        public enum LogMode { All, JustErrors };
        internal enum LogType { Info, Warning, Error };

        internal const string ManifestFileName = "AssetBundles.manifest";

        public static LogMode logMode { get; set; } = LogMode.All;

        internal static string BaseDownloadingURL = "";

        public static AssetBundleManifest AssetBundleManifestObject { get; set; }

        internal static void Log(LogType logType, string text)
        {
            if (logType == LogType.Error) Debug.LogError("[AssetBundleManager] " + text);
            else if (logMode == LogMode.All) Debug.Log("[AssetBundleManager] " + text);
        }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            if (!absolutePath.EndsWith("/")) absolutePath += "/";
            BaseDownloadingURL = absolutePath;
        }

        public static void SetDevelopmentAssetBundleServer()
        {
            var urlFile = Resources.Load<TextAsset>("AssetBundleServerURL");
            string url = urlFile != null ? urlFile.text.Trim() : null;
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogError("Development Server URL could not be found.");
                return;
            }
            SetSourceAssetBundleURL(url);
        }

        public static AssetBundleLoadManifestOperation Initialize()
        {
            Log(LogType.Info, "Initialize from " + BaseDownloadingURL);
            return new AssetBundleLoadManifestOperation();
        }

        public static void Reset()
        {
            AssetBundleManifestObject = null;
            BaseDownloadingURL = "";
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            Log(LogType.Info, "Loading " + assetName + " from " + assetBundleName + " bundle");
            return new AssetBundleLoadAssetOperation(assetBundleName, assetName);
        }

        internal static string SourcePath(string relative)
        {
            string root = BaseDownloadingURL;
            if (root.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) root = Uri.UnescapeDataString(root.Substring("file://".Length));
            return Path.Combine(root, relative);
        }

        internal static string BundleFolder(string bundleName)
        {
            if (AssetBundleManifestObject == null)
            {
                Log(LogType.Error, "Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                return null;
            }
            string folder = SourcePath(bundleName);
            if (!AssetBundleManifestObject.GetAllAssetBundles().Contains(bundleName) || !Directory.Exists(folder))
            {
                Log(LogType.Error, "Failed to load the bundle " + bundleName + " from " + folder);
                return null;
            }
            return folder;
        }
    }
}
