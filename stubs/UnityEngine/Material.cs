// Plain stand-in for the Unity engine (UnityEngine.Material): a named asset.
namespace UnityEngine
{
    public class Material : Object
    {
    }
}
