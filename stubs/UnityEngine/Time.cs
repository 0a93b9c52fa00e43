// Plain stand-in for the Unity engine (UnityEngine.Time): simulated time advanced by EngineHost.Frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double scaled, unscaled;

        public static float timeScale { get; set; } = 1f;
        public static float time { get { return (float)scaled; } }
        public static float unscaledTime { get { return (float)unscaled; } }
        /// <summary>
        /// This is simulated time, not the wall clock Unity reads.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaled; } }
        public static float deltaTime { get { return EngineHost.Step * timeScale; } }
        public static float unscaledDeltaTime { get { return EngineHost.Step; } }
        internal static int frameCount;
    }
}
