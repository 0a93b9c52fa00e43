// Plain stand-in for the Unity engine (UnityEngine.SceneManagement.Scene): a scene by name.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }
    }
}
