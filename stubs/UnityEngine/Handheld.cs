// Plain stand-in for the Unity engine (UnityEngine.Handheld): vibration is logged.
namespace UnityEngine
{
    public static class Handheld
    {
        public static void Vibrate() { Debug.Log("Handheld.Vibrate"); }
    }
}
