// Plain stand-in for the Unity engine (UnityEngine.AudioListener).
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
