using UnityEngine;

/// <summary>
/// A place that spawn managers fill with pooled items.
/// </summary>
public abstract class BaseSpawnUnit : MonoBehaviour
{
    /// <summary>
    /// Returns true when the manager may move on to the next unit.
    /// </summary>
    public abstract bool TrySpawnItem(GameObject prefab, ObjectPool pool, ElementSpawnManager manager);

    /// <summary>
    /// One of this unit's items has gone.
    /// </summary>
    public abstract void FreeItem();

    /// <summary>
    /// Collects the unit's positions from its children.
    /// </summary>
    public abstract void GetPositions();

    protected virtual void Awake()
    {
        GetPositions();
    }
}
