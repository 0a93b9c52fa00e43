// Plain stand-in for Unity's AssetBundle Manager sample (AssetBundles.AssetBundleLoadOperation): an
// enumerator a coroutine can wait on; it runs until IsDone.
using System.Collections;

namespace AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }

        public bool MoveNext() { return !IsDone(); }

        public void Reset() { }

        public abstract bool IsDone();
    }
}
