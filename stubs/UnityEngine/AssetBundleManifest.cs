// Plain stand-in for the Unity engine (UnityEngine.AssetBundleManifest): the list of bundle names.
namespace UnityEngine
{
    public class AssetBundleManifest : Object
    {
        readonly string[] bundles;

        internal AssetBundleManifest(string[] bundles) { this.bundles = bundles; }

        public string[] GetAllAssetBundles() { return (string[])bundles.Clone(); }
    }
}
