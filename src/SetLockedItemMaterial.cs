/*
 * Switches every renderer under the object between its recorded materials and a single substitute
 * material. Init, run from the component's context menu, records each renderer and builds its
 * substitute array. SetLockedMaterial then assigns one set or the other, so it depends on configs
 * having been filled by Init. isUnlock keeps the last flag passed, with true meaning the
 * substitute is applied, and SetMaterial reads it.
 */
using System;
using UnityEngine;

public class SetLockedItemMaterial : MonoBehaviour
{
    public Material specialMaterial;
    public MaterialConfig[] configs;
    [HideInInspector]
    public Material[] specialMaterials;
    public bool isUnlock = false;

    public void SetLockedMaterial(bool flag)
    {
        isUnlock = flag;
        if (flag)
        {
            for (int i = 0; i < configs.Length; i++)
            {
                configs[i].meshRenderer.sharedMaterials = configs[i].specialMaterials;
            }
        }
        else
        {
            for (int i = 0; i < configs.Length; i++)
            {
                configs[i].meshRenderer.sharedMaterials = configs[i].originalMaterial;
            }
        }
    }

    [ContextMenu("Init")]
    public void Init()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        // Run Init while the renderers show their original materials, because whatever they hold
        // at that moment is recorded as the original.
        configs = new MaterialConfig[renderers.Length];
        for (int i = 0; i < renderers.Length; i++)
        {
            configs[i] = new MaterialConfig();
            configs[i].meshRenderer = renderers[i];
            configs[i].originalMaterial = renderers[i].sharedMaterials;

            // Rebuilt for each renderer with its own slot count, and kept in its config.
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
