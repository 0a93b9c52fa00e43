// Plain stand-in for the Unity engine (UnityEngine.UI.Image): no sprites here, so SetNativeSize
// keeps the current size.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        float fill = 1f;

        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }

        public void SetNativeSize() { SetVerticesDirty(); }
    }
}
