using UnityEngine;
using UnityEngine.UI;

// for auto list layout the panel with some empty rect transform. 
// use it with vertical layout component.
public class NonDrawingGraphic : Graphic
{
    /// <summary>
    /// Nothing is drawn, so dirty marks are ignored and no mesh or material rebuilds are queued.
    /// </summary>
    public override void SetMaterialDirty() { return; }
    public override void SetVerticesDirty() { return; }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // The empty mesh leaves a RectTransform that layout groups can size while nothing shows.
        vh.Clear();
    }
}
