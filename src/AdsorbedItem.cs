using System;
using UnityEngine;

/// <summary>
/// The part of an item that lets a hole pull it in: it slides to the hole's centre and sinks
/// for fallTime seconds, then the hole is told it has eaten the item.
/// </summary>
public class AdsorbedItem : MonoBehaviour
{
    public float fallTime = 0.5f;
    public float fallDepth = 2f;

    private ItemInfo item;
    private PlayerController hole;
    private Action<GameObject> onEaten;
    private float fallTimer;
    private float startHeight;

    /// <summary>
    /// Refuses when the item is taken, dead, locked, still hanging or above the hole's level.
    /// </summary>
    public bool DoAdsorbe(PlayerController hole, Action<GameObject> onEaten)
    {
        if (item == null)
        {
            item = GetComponent<ItemInfo>();
        }
        if (!ReferenceEquals(this.hole, null) || item.isDead || !item.unlocked || item.GetItemIsHangUp() ||
            item.GetItemLevel() > hole.GetItemLevel())
        {
            return false;
        }
        if (!item.StartFallDown(hole.targetLayer))
        {
            return false;
        }
        this.hole = hole;
        this.onEaten = onEaten;
        fallTimer = 0;
        startHeight = transform.position.y;
        return true;
    }

    void Update()
    {
        if (ReferenceEquals(hole, null))
        {
            return;
        }

        // A hole that died or went away lets the item go back where it stood.
        if (!hole || hole.IsDead)
        {
            item.StopFallDown(hole.defaultLayer);
            transform.position = new Vector3(transform.position.x, startHeight, transform.position.z);
            hole = null;
            return;
        }

        fallTimer += Time.deltaTime;
        Vector3 pos = Vector3.Lerp(transform.position, hole.transform.position, Mathf.Min(1f, Time.deltaTime / Mathf.Max(fallTime - fallTimer, Time.deltaTime)));
        pos.y = startHeight - fallDepth * Mathf.Min(1f, fallTimer / fallTime);
        transform.position = pos;

        if (fallTimer >= fallTime)
        {
            Action<GameObject> callback = onEaten;
            hole = null;
            onEaten = null;
            callback(gameObject);
        }
    }
}
