using UnityEngine;

/// <summary>
/// An item of the level that holes eat: its level, its reward, and its fall into a hole.
/// </summary>
public class ItemInfo : MonoBehaviour, IItemsDataInfo
{
    public int itemLevel;
    public int rewardExp;
    public bool unlocked = true;

    internal bool isRevivable;
    internal float robotRequireSize;
    internal AdsorbedItem adsorbedItem;

    protected Rigidbody selfRig;
    internal bool isFalling;
    internal bool isDead;

    private int itemLayer = -1;

    public Vector3 TargetPosition
    {
        get
        {
            return transform.position;
        }
    }

    void Start()
    {
        OnStart();
    }

    /// <summary>
    /// Readies the item for play, also when it comes out of a pool again, and registers it with
    /// the level.
    /// </summary>
    public virtual void OnStart()
    {
        if (itemLayer < 0)
        {
            itemLayer = gameObject.layer;
        }
        else
        {
            SetLayer(itemLayer);
        }
        selfRig = GetComponent<Rigidbody>();
        adsorbedItem = GetComponent<AdsorbedItem>();
        isDead = false;
        isFalling = false;
        robotRequireSize = 0;
        LevelItemManager.Instance.RegisterElement(this);
    }

    public int GetItemLevel()
    {
        return itemLevel;
    }

    public int GetRewardExp()
    {
        return rewardExp;
    }

    public virtual void Kill()
    {
        isDead = true;
        LevelItemManager.Instance.UnregisterElement(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Puts the item on the given layer while it falls; an item already falling or dead refuses.
    /// </summary>
    public virtual bool StartFallDown(int layer)
    {
        if (isFalling || isDead)
        {
            return false;
        }
        isFalling = true;
        SetLayer(layer);
        return true;
    }

    public virtual void StopFallDown(int layer)
    {
        isFalling = false;
        SetLayer(layer);
    }

    public virtual bool GetItemIsHangUp()
    {
        return false;
    }

    private void SetLayer(int layer)
    {
        gameObject.layer = layer;
        foreach (var col in GetComponentsInChildren<Collider>())
        {
            col.gameObject.layer = layer;
        }
    }
}
