/*
 * Runs a pooled item that walks a loop of road points, can fall under physics, and returns to its
 * spawner and pool when killed. The spawner sets roadPositions, theNextRoadPointIndex and owner
 * before InitInstance places it at the previous point. Update then moves it toward the next point
 * each frame and sets the animator speed once.
 */
using Gravity.ColorRoad;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled walker that loops along roadPositions and goes back to its pool when eaten.
/// </summary>
public class RevivableItemInfo : ItemInfo, IAnimatedItem, IPooledObject
{
    public IObjectPool Pool { get; set; }

    public float moveSpeed;
    public bool isFaster;
    public bool isCar;

    public Animator humanAnimator;
    public Animator CurrentAnimator
    {
        get
        {
            return humanAnimator;
        }
    }

    //运动路径上的下一个路标编号
    internal int theNextRoadPointIndex;

    //所属于的生成单元
    internal BaseSpawnUnit owner;

    //小人跑动路径
    internal Transform[] roadPositions;

    List<Collider> colliders;

    float startHeight;

    bool initAnimator;

    /// <summary>
    /// Empty; the base setup is run from InitInstance instead.
    /// </summary>
    public override void OnStart()
    {
    }

    private void Update()
    {
        Move();

        // Speed is set once the animator is initialized: 2 for faster walkers, 1 otherwise.
        if (!initAnimator && humanAnimator != null && humanAnimator.isInitialized)
        {
            humanAnimator.SetInteger("Speed", isFaster ? 2 : 1);
            initAnimator = true;
        }
    }

    public void InitInstance()
    {
        //设置基类初始信息
        base.OnStart();
        isRevivable = true;

        // The walker starts at the waypoint before its target, wrapping around: with index 0 it
        // starts at the last point.
        transform.LookAt(roadPositions[theNextRoadPointIndex]);
        if (theNextRoadPointIndex - 1 < 0)
        {
            transform.position = roadPositions[roadPositions.Length - 1].position;
        }
        else
        {
            transform.position = roadPositions[theNextRoadPointIndex - 1].position;
        }

        if (!unlocked)
        {
            SetLockedItemMaterial script = gameObject.GetComponent<SetLockedItemMaterial>();
            if (script != null)
            {
                script.SetLockedMaterial(true);
            }
        }

        //设置所有的碰撞器为触发闯入模式
        colliders = new List<Collider>();
        GetComponentsInChildren<Collider>(colliders);
        // Triggers with a kinematic, gravity-free body let Move drive the transform directly.
        foreach (var child in colliders)
        {
            child.isTrigger = true;
        }
        selfRig.isKinematic = true;
        selfRig.useGravity = false;

        // Move eases the height back to this value.
        startHeight = transform.position.y;
    }


    /// <summary>
    /// Order: unregister, free the spawner slot, then hand the object back to the pool.
    /// </summary>
    public override void Kill()
    {
        isDead = true;

        //Remove item from level item manager
        LevelItemManager.Instance.UnregisterElement(this, null);

        //Remove Item from map
        owner.FreeItem();

        //pool
        Pool.SetFreeObject(this.gameObject);
    }

    public override bool StartFallDown(int layer)
    {
        bool res = base.StartFallDown(layer);

        if (!res)
        {
            return false;
        }
        // Only when the base accepts the fall do colliders become solid and the body turn dynamic
        // under gravity.
        foreach (var child in colliders)
        {
            child.isTrigger = false;
        }
        selfRig.isKinematic = false;
        selfRig.useGravity = true;
        return res;
    }

    public override void StopFallDown(int layer)
    {
        base.StopFallDown(layer);

        // Restores walking mode through each collider's attachedRigidbody.
        foreach (var col in colliders)
        {
            col.attachedRigidbody.isKinematic = true;
            col.attachedRigidbody.useGravity = false;
            col.isTrigger = true;
        }
    }

    public void Move()
    {
        // No walking while falling.
        if (isFalling)
        {
            return;
        }
        var tempPos = roadPositions[theNextRoadPointIndex].position;
        tempPos.y = transform.position.y;

        var targetDir = (tempPos - transform.position);
        var movement = transform.position + Vector3.Normalize(targetDir) * moveSpeed * Time.deltaTime;

        transform.LookAt(tempPos);
        // Arrival means within about 0.39 units (0.15 squared distance). The walker snaps to the
        // point, and the index wraps to 0 after the last one.
        if (targetDir.sqrMagnitude < 0.15f)
        {
            movement = tempPos;

            theNextRoadPointIndex++;
            if (theNextRoadPointIndex >= roadPositions.Length)
            {
                theNextRoadPointIndex = 0;
            }
        }

        // y eases toward startHeight at a rate of deltaTime × 10, about one sixth of the gap per
        // frame at 60 fps.
        movement.y = Mathf.Lerp(movement.y, startHeight, Time.deltaTime * 10);

        transform.position = movement;
    }
}
