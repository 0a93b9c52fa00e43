/*
 * Adjusts a sorting order received from a parent SortingGroup and writes the result to its child
 * Renderers and its own Canvas, both cached at Awake.
 */
using UnityEngine;

public class SortingGroupModifier : MonoBehaviour 
{
    public ModifyType modifyType;
    public int value;

    public bool applyToRenderers = true;

    private Renderer[] renderers;

    private Canvas canvas;

    private void Awake()
    {
        if (applyToRenderers)
        {
            renderers = GetComponentsInChildren<Renderer>(true);
        }

        canvas = GetComponent<Canvas>();
    }

    /// <summary>
    /// Relative adds value to the base, so base 20 with value 5 gives 25; Override uses value
    /// alone. Renderers are skipped when none were collected at Awake.
    /// </summary>
    public void ApplySortingOrder(int baseValue)
    {
        int nextValue = 0;
        if (modifyType == ModifyType.Relative)
        {
            nextValue = baseValue + value;
        }
        else if (modifyType == ModifyType.Override)
        {
            nextValue = value;
        }

        if (applyToRenderers && renderers != null)
        {
            foreach (var renderer in renderers)
            {
                renderer.sortingOrder = nextValue;
            }
        }

        if (canvas != null)
        {
            canvas.sortingOrder = nextValue;
        }
    }

    public enum ModifyType
    {
        Relative,
        Override,
    }
}
