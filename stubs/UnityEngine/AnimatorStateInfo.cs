// Plain stand-in for the Unity engine (UnityEngine.AnimatorStateInfo).
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly string tag;

        internal AnimatorStateInfo(string tag) { this.tag = tag; }

        public bool IsTag(string tag) { return this.tag == tag; }
    }
}
