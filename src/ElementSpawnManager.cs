/*
 * Drives item spawning from an ObjectPool. Prefabs from prefabConfigs are registered with the
 * pool. Each spawn draws a random prefab from the configs whose pool still has free objects and
 * asks a spawn unit to place it. SetFreeObject and GetFreeObject take pool configs and add or
 * remove entries of validPrefabContainer as free counts change. Normally RegisterPrefabInPool and
 * ScheduleSpawnItem run as coroutines: one registration per registerInterval, and one spawn
 * attempt per spawnInterval until stopSpawnTime. Solo mode registers synchronously and fills every
 * unit once, and with redirectManager set, prefab selection and these notifications are forwarded
 * to that manager.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;





/// <summary>
/// 元素生成管理器
/// 包括
/// 1、从物品池中随机选取预制体，依次在生成点创建物体。
/// 2、跟踪池中仍有空闲对象的预制体。
/// </summary>
public class ElementSpawnManager : MonoBehaviour
{

    /// <summary>
    /// 注册预制体间隔
    /// </summary>
    public float registerInterval;
    /// <summary>
    /// 创建物品间隔
    /// </summary>
    public float spawnInterval;
    /// <summary>
    /// Seconds ScheduleSpawnItem waits after its first unit rotation before the spawn loop starts.
    /// </summary>
    public float prepareTime;

    /// <summary>
    /// 单人模式
    /// </summary>
    public bool soloMode = false;
    /// <summary>
    /// 物品池
    /// </summary>
	public ObjectPool pool;
    /// <summary>
    /// 物品预制体个数配置数组
    /// </summary>
    public PrefabConfig[] prefabConfigs;
    /// <summary>
    /// 可用的物体
    /// </summary>
    [ReadOnly]
    public List<BaseSpawnUnit> spawnUnitsList;
    /// <summary>
    /// 可用物体的重定向管理器
    /// </summary>
    public ElementSpawnManager redirectManager;


    /// <summary>
    /// Entered as a duration in seconds, then turned into an absolute Time.time deadline in Start
    /// when not in solo mode. For example, 60 with Time.time at 2 becomes 62, after which the spawn
    /// loop ends.
    /// </summary>
    public float stopSpawnTime;



    /// <summary>
    /// Unit that receives the next spawn attempt. It stays the same across failed attempts and
    /// changes only after a successful spawn.
    /// </summary>
    private BaseSpawnUnit currentSpawnUnit;
    private WaitForSeconds intervalWait;
    private WaitForSeconds registerWait;


    /// <summary>
    /// Prefab chosen for the pending attempt. It stays selected through failed attempts and is
    /// cleared only after a successful spawn, so a new one is drawn only then.
    /// </summary>
    private GameObject currentSelectPrefab;
    /// <summary>
    /// 有效的物体配置
    /// </summary>
    private List<PrefabConfig> validPrefabContainer;
    /// <summary>
    /// 预制体配置容器
    /// </summary>
    private Dictionary<GameObject, PrefabConfig> configContainer;

    /// <summary>
    /// 当使用重定向时
    /// 不会用到任何的初始化
    /// 只会更新当前重定向的gameobject配置
    /// </summary>
    void Start()
    {

        // With a redirect, no containers are built here, and the prefab queries and free-object
        // notifications below forward to redirectManager.
        if (redirectManager == null)
        {
            validPrefabContainer = new List<PrefabConfig>();

            configContainer = new Dictionary<GameObject, PrefabConfig>();

            int index = 0;
            foreach (var item in prefabConfigs)
            {
                // guid is the config's index in prefabConfigs. PrefabConfig.Equals compares guids,
                // so validPrefabContainer.Remove matches by this index. Dictionary.Add throws if
                // two configs share the same prefab.
                item.guid = index;
                configContainer.Add(item.prefab, item);
                index++;
            }

            //分帧逐个注册
            if (!soloMode)
            {
                StartCoroutine(RegisterPrefabInPool());
            }
        }

        if (!soloMode)
        {
            stopSpawnTime = Time.time + stopSpawnTime;
            StartCoroutine(ScheduleSpawnItem());
        }
        else
        {
            if (redirectManager == null)
            {
                // Registers everything at once so that SpawnItems can give every unit a prefab in
                // the same frame.
                SyncRegisterPrefabInPool();
            }
            SpawnItems();
        }
    }

    private void SyncRegisterPrefabInPool()
    {

        foreach (var item in prefabConfigs)
        {
            pool.RegisterPrefab(item.prefab, item.maxCount, false, item.maxCount);
            validPrefabContainer.Add(item);
        }
    }

    /// <summary>
    /// Gives each unit, in list order, one attempt with a freshly drawn prefab whether or not
    /// earlier attempts succeeded. Stops at the first unit for which no prefab is available.
    /// </summary>
    void SpawnItems()
    {
        foreach (var item in spawnUnitsList)
        {
            UpdateCurrentPrefab();
            if (currentSelectPrefab == null)
            {
                break;
            }

            item.TrySpawnItem(currentSelectPrefab, pool, this);


        }
    }


    IEnumerator RegisterPrefabInPool()
    {
        registerWait = new WaitForSeconds(registerInterval);
        foreach (var item in prefabConfigs)
        {
            pool.RegisterPrefab(item.prefab, item.maxCount, false, item.maxCount);
            validPrefabContainer.Add(item);
            // One prefab per registerInterval, so a prefab becomes pickable only after its turn in
            // this loop.
            yield return registerWait;
        }
    }


    IEnumerator ScheduleSpawnItem()
    {
        intervalWait = new WaitForSeconds(spawnInterval);
        // Moves the first unit to the back, so units take turns in rotation. spawnUnitsList must
        // hold at least one unit or this index throws.
        currentSpawnUnit = spawnUnitsList[0];

        spawnUnitsList.RemoveAt(0);
        spawnUnitsList.Add(currentSpawnUnit);

        yield return new WaitForSeconds(prepareTime);

        while (Time.time <= stopSpawnTime)
        {
            yield return intervalWait;


            if (currentSelectPrefab == null)
            {
                UpdateCurrentPrefab();
            }
            if (currentSelectPrefab == null)
            {
                // No prefab with free objects yet, for example while registration is still
                // running; try again after the next interval.
                continue;
            }
            // On failure the same unit and prefab are retried next interval. On success the next
            // unit in rotation takes over and a new prefab will be drawn.
            if (currentSpawnUnit.TrySpawnItem(currentSelectPrefab, pool, this))
            {
                currentSelectPrefab = null;
                currentSpawnUnit = spawnUnitsList[0];
                spawnUnitsList.RemoveAt(0);
                spawnUnitsList.Add(currentSpawnUnit);
            }

        }

    }


    void UpdateCurrentPrefab()
    {
        if (redirectManager != null)
        {
            currentSelectPrefab = redirectManager.GetCurrentPrefab();
        }
        else
        {
            if (validPrefabContainer.Count == 0)
            {
                currentSelectPrefab = null;
                return;
            }

            // Uniform pick among the configs currently listed as having free pool objects.
            int index = UnityEngine.Random.Range(0, validPrefabContainer.Count);
            PrefabConfig config = validPrefabContainer[index];
            currentSelectPrefab = config.prefab;
        }
    }

    /// <summary>
    /// 从有效的物体配置中随机取一个预制体
    /// </summary>
    /// <returns></returns>
    public GameObject GetCurrentPrefab()
    {
        if (redirectManager != null)
        {
            return redirectManager.GetCurrentPrefab();
        }
        if (validPrefabContainer.Count == 0)
        {
            return null;
        }
        int index = UnityEngine.Random.Range(0, validPrefabContainer.Count);
        PrefabConfig config = validPrefabContainer[index];
        return config.prefab;
    }

    public void SetFreeObject(ObjectPool.PrefabConfig config)
    {
        if (redirectManager != null)
        {
            redirectManager.SetFreeObject(config);
            return;
        }


        PrefabConfig spawnConfig = null;
        //提前判断优化速度
        if (!configContainer.TryGetValue(config.prefab, out spawnConfig))
        {
            return;
        }
        // Adds the config only when exactly one free object is queued, so a config is re-added
        // once as it goes from none free to one free, rather than on every release.
        if (config.freeQueue.Count != 1)
        {
            return;
        }
        validPrefabContainer.Add(spawnConfig);
    }

    public void GetFreeObject(ObjectPool.PrefabConfig config)
    {
        if (redirectManager != null)
        {
            redirectManager.GetFreeObject(config);
            return;
        }

        PrefabConfig spawnConfig = null;
        //提前判断优化速度
        if (!configContainer.TryGetValue(config.prefab, out spawnConfig))
        {
            return;
        }
        // The config is dropped only once its free queue is empty, so the random pick no longer
        // offers that prefab.
        if (config.freeQueue.Count > 0)
        {
            return;
        }
        validPrefabContainer.Remove(spawnConfig);
    }


    [System.Serializable]
    public class PrefabConfig : IEquatable<PrefabConfig>
    {
        public int maxCount;
        public GameObject prefab;
        internal int guid;

        /// <summary>
        /// Equality rests on guid alone, the index assigned in Start.
        /// </summary>
        public bool Equals(PrefabConfig other)
        {
            return other.guid == this.guid;
        }
    }






}
