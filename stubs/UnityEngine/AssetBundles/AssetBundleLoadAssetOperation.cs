// Plain stand-in for Unity's AssetBundle Manager sample (AssetBundles.AssetBundleLoadAssetOperation):
// an asset of a folder bundle, loaded as a TextAsset; GetAsset is null when loading failed.
using System.IO;
using System.Linq;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        readonly string bundleName, assetName;
        bool done;
        Object asset;

        internal AssetBundleLoadAssetOperation(string bundleName, string assetName)
        {
            this.bundleName = bundleName;
            this.assetName = assetName;
        }

        public override bool IsDone()
        {
            if (!done)
            {
                done = true;
                asset = Load();
            }
            return true;
        }

        protected virtual Object Load()
        {
            string folder = AssetBundleManager.BundleFolder(bundleName);
            if (folder == null) return null;
            string path = Path.Combine(folder, assetName);
            if (!File.Exists(path))
                path = Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileName(f), assetName, System.StringComparison.OrdinalIgnoreCase));
            if (path == null)
            {
                AssetBundleManager.Log(AssetBundleManager.LogType.Error, "There is no asset with name \"" + assetName + "\" in " + bundleName);
                return null;
            }
            return new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(path) };
        }

        public T GetAsset<T>() where T : Object
        {
            IsDone();
            return asset as T;
        }
    }
}
