/*
 * Pushes one sorting order onto a panel: to its child Renderers when applyToRenderers was set at
 * Awake, to its own Canvas, and to each child SortingGroupModifier. Components are gathered once
 * in Awake, including inactive children.
 */
using UnityEngine;

public class SortingGroup : MonoBehaviour
{
    private int currentSortingOrder;
    private Renderer[] renderers;
    private SortingGroupModifier[] modifiers;

    public bool applyToRenderers = true;

    private Canvas canvas;

    private void Awake()
    {
        if (applyToRenderers)
        {
            renderers = GetComponentsInChildren<Renderer>(true);
        }
        modifiers = GetComponentsInChildren<SortingGroupModifier>(true);

        canvas = GetComponent<Canvas>();
    }

    public void ApplySortingOrder(int newValue)
    {
        currentSortingOrder = newValue;

        if (applyToRenderers)
        {
            foreach (var renderer in renderers)
            {
                renderer.sortingOrder = newValue;
            }
        }

        if (canvas != null)
        {
            canvas.sortingOrder = newValue;
        }

        // Modifiers run after the renderers are set, so for a renderer under a modifier, the
        // modifier's value wins.
        foreach (var mod in modifiers)
        {
            mod.ApplySortingOrder(newValue);
        }
    }
}
