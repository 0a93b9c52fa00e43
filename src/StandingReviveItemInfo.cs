/*
 * Item spawned by StandingItemRevive. The spawner links it and calls InitInstance, which runs the
 * base start-up, sets its animator's Speed to 0 and applies locked materials when the item is not
 * unlocked. Kill returns its slot to the spawner and the object to the pool.
 */
using UnityEngine;

public class StandingReviveItemInfo : ItemInfo, IAnimatedItem, IPooledObject
{
    private Animator standingItemAnimator;
    internal StandingItemRevive standingItemRevive;
    internal int takenIndex;

    public Animator CurrentAnimator
    {
        get
        {
            return standingItemAnimator;
        }
    }

    public IObjectPool Pool { get; set; }

    /// <summary>
    /// Left empty so the base start-up runs from InitInstance instead, after the spawner has set
    /// the links.
    /// </summary>
    public override void OnStart()
    {

    }

    public override void Kill()
    {
        standingItemRevive.FreeItem();
        standingItemRevive.isTakenOver[takenIndex] = false;

        isDead = true;
        LevelItemManager.Instance.UnregisterElement(this);
        Pool.SetFreeObject(gameObject);
    }

    public void InitInstance()
    {
        base.OnStart();
        standingItemAnimator = gameObject.GetComponentInChildren<Animator>();
        if (standingItemAnimator != null)
        {
            standingItemAnimator.SetInteger("Speed", 0);
        }

        if (!unlocked)
        {
            SetLockedItemMaterial lockedMat = GetComponent<SetLockedItemMaterial>();
            if(lockedMat)
            {
                lockedMat.SetLockedMaterial(true);
            }
        }
    }
}
