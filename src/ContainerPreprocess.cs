/*
 * Supplies pre-placed container children as view items and offers two inspector commands for
 * preparing them. SaveLevelNode collects the direct children of content that carry a DataContext
 * into items. GetViewItem hands them out from the front, moving each one to bindingItems.
 * ReplaceLevelNode swaps every collected child for a prefab copy with the same layout, then
 * collects the children again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Gravity.DataBinding;

public class ContainerPreprocess : MonoBehaviour
{
    public GameObject replacePrefab;
    public Transform content;
    public List<GameObject> items;
    public Vector3 itemLoclPosition = new Vector3(-7.0f, 0, 0);

    private List<GameObject> bindingItems = new List<GameObject>();
    public GameObject GetViewItem()
    {
        GameObject go = null;
        // Items come out in the order SaveLevelNode found them, which is sibling order. An empty
        // list logs an error and returns null.
        if(items.Count > 0)
        {
            go = items[0];
            items.Remove(go);
            bindingItems.Add(go);
        }else
        {
            Debug.LogError("Items count is empty.");
        }
        return go;
    }

    [ContextMenu("Save Level Node")]
    public void SaveLevelNode()
    {
        items.Clear();
        foreach (RectTransform rt in content)
        {
            if (rt.GetComponent<DataContext>() != null)
            {
                items.Add(rt.gameObject);
            }
        }
    }

   [ContextMenu("Replace Level Node")]
    public void ReplaceLevelNode()
    {
        List<GameObject> list = new List<GameObject>();
        list.AddRange(items);
        int index = 0;
        foreach(GameObject go in list)
        {
            RectTransform rt = go.transform as RectTransform;
            GameObject prefab = GameObject.Instantiate(replacePrefab);
            prefab.name = replacePrefab.name + index;
            RectTransform rtp = prefab.transform as RectTransform;
            // The copy is parented with its world position kept, and then each rect value is
            // copied over. The source's anchored layout therefore overrides the world position
            // that was set first.
            prefab.transform.SetParent(content);
            prefab.transform.position = go.transform.position;
            prefab.transform.localScale = go.transform.localScale;
            prefab.transform.localRotation = go.transform.localRotation;
            rtp.anchoredPosition = rt.anchoredPosition;
            rtp.anchoredPosition3D = rt.anchoredPosition3D;
            rtp.anchorMax = rt.anchorMax;
            rtp.anchorMin = rt.anchorMin;
            rtp.offsetMax = rt.offsetMax;
            rtp.offsetMin = rt.offsetMin;
            rtp.pivot = rt.pivot;
            rtp.sizeDelta = rt.sizeDelta;
            index++;
        }
        while(items.Count > 0)
        {
            GameObject go = items.First();
            items.Remove(go);
            // Objects are destroyed immediately so that SaveLevelNode below no longer finds them
            // among content's children.
            GameObject.DestroyImmediate(go);
        }

        SaveLevelNode();
    }
}
