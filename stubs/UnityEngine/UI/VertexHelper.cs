// Plain stand-in for the Unity engine (UnityEngine.UI.VertexHelper): holds no mesh.
namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public void Clear() { }
    }
}
