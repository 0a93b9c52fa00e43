/*
 * Applies a highlight material to every renderer under the object and reference-counts requests,
 * so overlapping callers share one highlight. Init, run from the context menu, records the
 * renderers and builds arrays of specialMaterial that match each renderer's slot count. When the
 * last request ends, the originals return. The exception is a SetLockedItemMaterial on the same
 * object whose isUnlock is set: that component gets its substitute materials reapplied instead.
 */
using System;
using UnityEngine;

public class SetMaterial : MonoBehaviour
{
    public Material specialMaterial;
    public MaterialConfig[] configs;
    [HideInInspector]
    public Material[] specialMaterials;

    /// <summary>
    /// Counts true calls not yet matched by a false call; materials change only when the count goes
    /// from 0 to 1 or falls back to 0.
    /// </summary>
    private int currentTrueFlags;

    public void SetSpecialMaterial(bool flag)
    {
        // Example: the calls true, true, false leave the count at 1 with the special materials
        // still on; a second false brings it to 0 and restores the materials.
        if (flag)
        {
            if (currentTrueFlags > 0)
            {
                currentTrueFlags++;
                return;
            }
            else
            {
                currentTrueFlags++;
            }
        }
        else
        {
            currentTrueFlags--;
            if (currentTrueFlags > 0)
            {
                return;
            }
        }

        if (flag)
        {
            for (int i = 0; i < configs.Length; i++)
            {
                configs[i].meshRenderer.sharedMaterials = configs[i].specialMaterials;
            }
        }
        else
        {
            SetLockedItemMaterial lockedMat = gameObject.GetComponent<SetLockedItemMaterial>();
            if(lockedMat == null || !lockedMat.isUnlock)
            {
                for (int i = 0; i < configs.Length; i++)
                {
                    configs[i].meshRenderer.sharedMaterials = configs[i].originalMaterial;
                }
            }
            else
            {
                if (lockedMat.isUnlock)
                {
                    lockedMat.SetLockedMaterial(true);
                }
            }
        }
    }

    [ContextMenu("Init")]
    public void Init()
    {
        // Rebuilds configs from scratch, so Init should run while the original materials are
        // showing.
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        configs = new MaterialConfig[renderers.Length];
        for (int i = 0; i < renderers.Length; i++)
        {
            configs[i] = new MaterialConfig();
            configs[i].meshRenderer = renderers[i];
            configs[i].originalMaterial = renderers[i].sharedMaterials;

            // Same as in SetLockedItemMaterial: each renderer keeps a special array of its own
            // slot count.
            specialMaterials = new Material[configs[i].originalMaterial.Length];
            for (int j = 0; j < specialMaterials.Length; j++)
            {
                specialMaterials[j] = specialMaterial;
            }
            configs[i].specialMaterials = specialMaterials;
        }
    }

    [Serializable]
    public class MaterialConfig
    {
        public Renderer meshRenderer;
        public Material[] originalMaterial;
        public Material[] specialMaterials;
    }
}
