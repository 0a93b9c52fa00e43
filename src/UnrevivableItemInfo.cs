/*
 * Level item that can hold other items hung from it. When it starts falling, it releases each hung
 * item to gravity and clears that item's hang-up flag; when it stops falling, it makes them
 * kinematic again. OnStart applies locked materials when the item is not unlocked.
 */
using UnityEngine;

/// <summary>
/// 不可复活的物件
/// </summary>
public class UnrevivableItemInfo : ItemInfo
{
    public UnrevivableItemInfo[] hangItem = null;

    public bool isHangUp = false;

    public override void OnStart()
    {
        base.OnStart();
        if (!unlocked)
        {
            SetLockedItemMaterial lockedMat = GetComponent<SetLockedItemMaterial>();
            if (lockedMat)
            {
                lockedMat.SetLockedMaterial(true);
            }
        }
    }

    public override bool StartFallDown(int layer)
    {
        // Hung items are released before the item's own fall begins.
        HangItemsFallDown();
        return base.StartFallDown(layer);
    }

    public override void StopFallDown(int layer)
    {
        base.StopFallDown(layer);
        if (hangItem.Length > 0)
        {
            HangItemsStopFallDown();
        }
    }

    public void HangItemsFallDown()
    {
        foreach (var item in hangItem)
        {
            if (item == null)
            {
                continue;
            }

            Rigidbody rig = item.GetComponent<Rigidbody>();
            rig.isKinematic = false;
            rig.useGravity = true;
            item.isHangUp = false;
        }
    }

    /// <summary>
    /// Stopping the fall does not set isHangUp back, so a released item keeps reporting false from
    /// GetItemIsHangUp.
    /// </summary>
    public void HangItemsStopFallDown()
    {
        foreach (var item in hangItem)
        {
            if (item == null)
            {
                continue;
            }

            Rigidbody rig = item.GetComponent<Rigidbody>();
            rig.isKinematic = true;
            rig.useGravity = false;
        }
    }

    public override bool GetItemIsHangUp()
    {
        return isHangUp;
    }
}
