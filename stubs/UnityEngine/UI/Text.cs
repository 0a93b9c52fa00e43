// Plain stand-in for the Unity engine (UnityEngine.UI.Text): the text as state.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}
