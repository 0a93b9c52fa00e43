// Plain stand-in for the Unity engine (UnityEngine.LayerMask) with a fixed layer table: Unity's
// built-in layers plus the game's "Wall" (8).
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Wall" };

        public static int NameToLayer(string layerName) { return System.Array.IndexOf(names, layerName); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
