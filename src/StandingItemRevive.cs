/*
 * Spawn unit that places pooled items at its child transforms, one item per free slot, with at
 * most maxCount alive at a time. The first TrySpawnItem call that gets past the checks fills up to
 * maxCount items at once. Later calls add one item, but only once timeInterval has passed since a
 * full spawner lost an item. Each spawned item carries a StandingReviveItemInfo, which reports
 * back through FreeItem and clears its slot in isTakenOver when killed. revivePositions is filled
 * by GetPositions and has to be set before the first spawn.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class StandingItemRevive : BaseSpawnUnit
{
    public float timeInterval;
    [FormerlySerializedAs("maxCountOfHuman")]
    public int maxCount;
    public float rotationY = 0;
    public bool isRandomDirection;
    [ReadOnly]
    public Transform[] revivePositions;
    private float bornTimer;
    private int currentCount = 0;
    internal bool[] isTakenOver;
    private bool initialized = false;

    public override bool TrySpawnItem(GameObject prefab, ObjectPool pool, ElementSpawnManager manager)
    {
        if (currentCount >= maxCount)
        {
            return true;
        }

        if (Time.time - bornTimer < timeInterval && initialized)
        {
            return true;
        }

        if (prefab == null)
        {
            return true;
        }

        if (!initialized)
        {
            initialized = true;
            for (int i = 0; i < maxCount; i++)
            {
                CreateItem(prefab, pool);
                // Each extra item asks the manager for its next prefab, and the fill stops early
                // when none is left.
                prefab = manager.GetCurrentPrefab();
                if(prefab == null)
                {
                    break;
                }
            }
        }
        else
        {
            CreateItem(prefab, pool);
        }
        return true;
    }

    public override void FreeItem()
    {
        // The cooldown starts only when a full spawner loses an item: with maxCount 3 and
        // timeInterval 5, a kill at time 10 lets the next item spawn from time 15.
        if (currentCount == maxCount)
        {
            bornTimer = Time.time;
        }
        currentCount--;
    }

    public override void GetPositions()
    {
        revivePositions = new Transform[transform.childCount];
        int i = 0;
        foreach (Transform child in transform)
        {
            revivePositions[i] = child;
            i++;
        }
    }
    
    private bool CreateItem(GameObject prefab, ObjectPool pool)
    {
        if (isTakenOver == null)
        {
            isTakenOver = new bool[revivePositions.Length];
        }

        int takenIndex = 0;
        // takenIndex ends at the first free slot, scanning from the start. If every slot is taken,
        // nothing spawns.
        foreach (var flag in isTakenOver)
        {
            if (flag)
            {
                takenIndex++;
            }
            else
            {
                break;
            }
        }

        if (takenIndex == isTakenOver.Length)
        {
            return true;
        }


        Vector3 reviveVec = revivePositions[takenIndex].position;
        
        GameObject obj = pool.GetFreeObject(prefab);

        if(obj == null)
        {
            return true;
        }

        isTakenOver[takenIndex] = true;

        obj.transform.SetParent(LevelItemManager.Instance.transform);
        obj.transform.position = reviveVec;
        obj.transform.rotation = isRandomDirection ? 
            Quaternion.Euler(new Vector3(0, Random.Range(0f, 360f), 0)) : 
            Quaternion.Euler(new Vector3(0, rotationY, 0));
        var info = obj.GetComponent<StandingReviveItemInfo>();
        info.standingItemRevive = this;
        info.takenIndex = takenIndex;
        info.InitInstance();
        currentCount++;

        if(!BaseRobot.InRobotRange(obj.transform.position))
        {
            info.robotRequireSize = 100;
        }

        return true;
    }
}
