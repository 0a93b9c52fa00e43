// Plain stand-in for Unity's AssetBundle Manager sample (AssetBundles.AssetBundleLoadManifestOperation):
// reads the manifest file and hands it to the manager; a missing file leaves the manifest null.
using System.IO;
using System.Linq;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperation
    {
        internal AssetBundleLoadManifestOperation() : base(null, AssetBundleManager.ManifestFileName) { }

        protected override Object Load()
        {
            string path = AssetBundleManager.SourcePath(AssetBundleManager.ManifestFileName);
            if (!File.Exists(path))
            {
                AssetBundleManager.Log(AssetBundleManager.LogType.Error, "Failed to load the manifest " + path);
                return null;
            }
            var manifest = new AssetBundleManifest(File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray()) { name = "AssetBundleManifest" };
            AssetBundleManager.AssetBundleManifestObject = manifest;
            return manifest;
        }
    }
}
