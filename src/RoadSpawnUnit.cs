using UnityEngine;

/// <summary>
/// Puts pooled road walkers on the road made of this object's children, each at a random point
/// of it, up to maxCount at a time.
/// </summary>
public class RoadSpawnUnit : BaseSpawnUnit
{
    public int maxCount;
    [ReadOnly]
    public Transform[] roadPositions;
    private int currentCount;

    public override bool TrySpawnItem(GameObject prefab, ObjectPool pool, ElementSpawnManager manager)
    {
        // Like StandingItemRevive it always returns true, so the manager moves on.
        if (currentCount >= maxCount || prefab == null)
        {
            return true;
        }
        GameObject obj = pool.GetFreeObject(prefab);
        if (obj == null)
        {
            return true;
        }

        obj.transform.SetParent(LevelItemManager.Instance.transform);
        var info = obj.GetComponent<RevivableItemInfo>();
        info.roadPositions = roadPositions;
        info.owner = this;
        info.theNextRoadPointIndex = Random.Range(0, roadPositions.Length);
        info.InitInstance();
        currentCount++;
        return true;
    }

    public override void FreeItem()
    {
        currentCount--;
    }

    public override void GetPositions()
    {
        roadPositions = new Transform[transform.childCount];
        int i = 0;
        foreach (Transform child in transform)
        {
            roadPositions[i] = child;
            i++;
        }
    }
}
