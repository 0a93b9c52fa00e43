// Plain stand-in for the Unity engine (UnityEngine.UI.HorizontalOrVerticalLayoutGroup): no layout pass.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
    }
}
