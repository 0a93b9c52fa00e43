// Plain stand-in for the Unity engine (UnityEngine.AudioClip): a named asset, no samples.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
    }
}
