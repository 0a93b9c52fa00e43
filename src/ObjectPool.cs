using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps ready copies of each registered prefab. Taking and returning a copy is told to the
/// spawn manager, which keeps the list of prefabs that still have free copies.
/// </summary>
public class ObjectPool : MonoBehaviour, IObjectPool
{
    public ElementSpawnManager spawnManager;

    private Dictionary<GameObject, PrefabConfig> prefabConfigs = new Dictionary<GameObject, PrefabConfig>();
    private Dictionary<GameObject, PrefabConfig> instanceConfigs = new Dictionary<GameObject, PrefabConfig>();

    /// <summary>
    /// Makes preloadCount copies at once; with autoExpand more are made on demand, up to maxCount.
    /// </summary>
    public void RegisterPrefab(GameObject prefab, int preloadCount, bool autoExpand, int maxCount)
    {
        if (prefabConfigs.ContainsKey(prefab))
        {
            return;
        }
        PrefabConfig config = new PrefabConfig();
        config.prefab = prefab;
        config.autoExpand = autoExpand;
        config.maxCount = maxCount;
        config.freeQueue = new Queue<GameObject>();
        prefabConfigs.Add(prefab, config);

        for (int i = 0; i < preloadCount; i++)
        {
            config.freeQueue.Enqueue(CreateObject(config));
        }
    }

    /// <summary>
    /// Returns an active free copy of the prefab, or null when none is left.
    /// </summary>
    public GameObject GetFreeObject(GameObject prefab)
    {
        PrefabConfig config;
        if (!prefabConfigs.TryGetValue(prefab, out config))
        {
            return null;
        }
        if (config.freeQueue.Count == 0)
        {
            if (!config.autoExpand || config.count >= config.maxCount)
            {
                return null;
            }
            config.freeQueue.Enqueue(CreateObject(config));
        }

        GameObject obj = config.freeQueue.Dequeue();
        obj.SetActive(true);
        spawnManager.GetFreeObject(config);
        return obj;
    }

    public void SetFreeObject(GameObject obj)
    {
        PrefabConfig config;
        if (!instanceConfigs.TryGetValue(obj, out config))
        {
            return;
        }
        obj.SetActive(false);
        obj.transform.SetParent(transform);
        config.freeQueue.Enqueue(obj);
        spawnManager.SetFreeObject(config);
    }

    private GameObject CreateObject(PrefabConfig config)
    {
        GameObject obj = Instantiate(config.prefab);
        obj.SetActive(false);
        obj.transform.SetParent(transform);
        foreach (var pooled in obj.GetComponents<IPooledObject>())
        {
            pooled.Pool = this;
        }
        instanceConfigs.Add(obj, config);
        config.count++;
        return obj;
    }

    public class PrefabConfig
    {
        public GameObject prefab;
        public Queue<GameObject> freeQueue;
        public bool autoExpand;
        public int maxCount;
        internal int count;
    }
}
