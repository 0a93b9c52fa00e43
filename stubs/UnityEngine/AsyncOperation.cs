// Plain stand-in for the Unity engine (UnityEngine.AsyncOperation): progressed by EngineHost.Frame.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float progressValue;
        internal string sceneName;
        internal SceneManagement.LoadSceneMode sceneMode;

        public bool isDone { get { return done; } }

        public float progress { get { return done ? 1f : progressValue; } }

        public bool allowSceneActivation { get; set; } = true;
    }
}
