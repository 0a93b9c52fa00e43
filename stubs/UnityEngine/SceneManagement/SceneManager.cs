// Plain stand-in for the Unity engine (UnityEngine.SceneManagement.SceneManager): scenes are the
// builders registered with EngineHost.RegisterScene; loads happen in EngineHost.Frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (Check(sceneName)) EngineHost.RequestLoad(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Check(sceneName)) return null;
            var op = new AsyncOperation { sceneName = sceneName, sceneMode = mode };
            EngineHost.RequestLoadAsync(op);
            return op;
        }

        /// <summary>
        /// The returned Scene carries only a name, while Unity's also gives build index, path and
        /// load state.
        /// </summary>
        public static Scene GetActiveScene() { return new Scene(EngineHost.activeScene); }

        static bool Check(string sceneName)
        {
            if (EngineHost.HasScene(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            return false;
        }
    }
}
