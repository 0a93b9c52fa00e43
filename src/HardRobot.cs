/*
 * Steers a hard-difficulty robot each frame through a priority chain in OnUpdate. While dead it
 * heads for the furthest target; otherwise it chases a locked hole, then a locked target, and only
 * with neither does it look for new ones. Locks end at absolute deadlines, changeTargetTimer for
 * targets and attackTimer for holes, each set to Time.time plus a random span from a Vector2
 * range, with x as minimum and y as maximum. FindClosestHole picks the nearest live hole within 20
 * units that is below this robot's level. A roll in OnStart decides whether the robot always picks
 * the closest target or mixes closest and furthest.
 */
using UnityEngine;

/// <summary>
/// 高难度机器人
/// 敌对单位会去通缉玩家
/// 可以吃掉游戏中的大部分物体
/// </summary>
public class HardRobot : BaseRobot
{
    /// <summary>
    /// 目标锁定范围
    /// </summary>
    public Vector2 targetLockRange;
    /// <summary>
    /// 锁定黑洞范围
    /// </summary>
    public Vector2 attackLockRange;
    /// <summary>
    /// 锁定玩家的范围
    /// </summary>
    public Vector2 lockPlayerRange;

    /// <summary>
    /// 当寻找目标时，锁定目标的指数分布值
    /// </summary>
    [Range(0,1)]
    public float closeTargetWeight;

    /// <summary>
    /// 袭击或是追击的权重
    /// </summary>
    [Range(0,1)]
    public float attackWeight;
    /// <summary>
    /// Absolute time after which a new hole may be searched for; while a hole is chased, it also
    /// ends that chase.
    /// </summary>
    float attackTimer;
    /// <summary>
    /// Set while fleeing from nearby holes toward the furthest target, so the flight is not
    /// restarted every frame.
    /// </summary>
    private bool runAway;

    /// <summary>
    /// When true, the robot picks the closest target; otherwise it picks between closest and
    /// furthest using closeTargetWeight.
    /// </summary>
    bool attackOver;

    private PlayerController targetHole;

    protected override void OnStart()
    {
        base.OnStart();
        // True with probability 1 - attackWeight. For example, attackWeight 0.3 makes about seven
        // in ten robots always go for the closest target.
        attackOver = UnityEngine.Random.Range(0, 1.0f) > attackWeight;
    }

    //目标锁定范围时间内可以找其他目标
    protected override void OnUpdate()
    {
        UpdateWaitTimer();

        if (isDead)
        {
            // A dead robot drops its normal target and moves toward farTarget instead.
            target = null;
        }

        if (isDead)
        {
            if (farTarget == null)
            {
                farTarget = FindFurthestTarget();


                if (farTarget != null)
                {
                    // For example, targetLockRange (2, 5) keeps the same far target for 2 to 5
                    // seconds.
                    changeTargetTimer = Time.time + UnityEngine.Random.Range(targetLockRange.x, targetLockRange.y);
                }
            }
            if (farTarget)
            {
                Vector3 back = Vector3.MoveTowards(transform.position, farTarget.position, Time.deltaTime * moveSpeed);
                Vector3 pos = transform.position;
                back.y = pos.y;
                SetDirection(back - pos);
                // The position is held within ±MapEdge on x and z.
                back.x = Mathf.Clamp(back.x, -MapEdge, MapEdge);
                back.z = Mathf.Clamp(back.z, -MapEdge, MapEdge);
                transform.position = back;
                // A negative difference means the deadline has passed; an inactive target also
                // ends the lock.
                if (changeTargetTimer - Time.time < 0 || !farTarget.gameObject.activeInHierarchy)
                {
                    farTarget = null;
                }
            }
            return;
        }
        //跟踪黑洞
        if (targetHole != null)
        {
            //有可能因为不定因素去世
            if (targetHole.IsDead)
            {
                targetHole = null;
                //需要短间隔寻找目标
                attackTimer = Time.time + UnityEngine.Random.Range(attackLockRange.x, attackLockRange.y);
                return;
            }
            //正常情况靠近后吞食黑洞
            if (targetHole.GetItemLevel() < currentLevel)
            {
                Vector3 newTarget = Vector3.MoveTowards(transform.position, targetHole.transform.position, Time.deltaTime * moveSpeed);
                Vector3 pos = transform.position;
                newTarget.y = pos.y;
                SetDirection(newTarget - pos);

                // ClampEdge adjusts newTarget by reference. Its result, like an expired
                // attackTimer, ends the chase below.
                bool clampEdge = ClampEdge(ref newTarget);

                if (clampEdge || attackTimer - Time.time < 0)
                {
                    // A player hole sets a lockPlayerRange pause before the next hole search;
                    // other holes set a targetLockRange pause.
                    if (targetHole.isPlayer)
                    {
                        attackTimer = Time.time + UnityEngine.Random.Range(lockPlayerRange.x, lockPlayerRange.y);
                    }
                    else
                    {
                        attackTimer = Time.time + UnityEngine.Random.Range(targetLockRange.x, targetLockRange.y);

                    }
                    targetHole = null;
                }
                // The robot still moves this frame even when the chase has just ended.
                transform.position = newTarget;
                return;
            }
            //不能吃黑洞，需要迅速寻找目标
            else
            {
                targetHole = null;
                attackTimer = Time.time + UnityEngine.Random.Range(targetLockRange.x, targetLockRange.y);
                return;
            }
        }

        if (target != null)
        {


            Vector3 newTarget = Vector3.MoveTowards(transform.position, target.position, Time.deltaTime * moveSpeed);
            Vector3 pos = transform.position;
            newTarget.y = pos.y;
            SetDirection(newTarget - pos);

            bool clampEdge = ClampEdge(ref newTarget);

            // The lock ends at the map edge, when changeTargetTimer passes, or when the target
            // object is inactive. Any flight ends with it.
            if (clampEdge || changeTargetTimer - Time.time < 0 || !target.gameObject.activeInHierarchy)
            {
                target = null;
                ReleaseCloseTarget();

                if (runAway)
                {
                    runAway = false;
                }

            }
            transform.position = newTarget;

            // After moving, nearby holes start a flight toward the furthest target, at most once
            // per flight because of runAway.
            if (AreHoleAround() && !runAway)
            {
                target = FindFurthestTarget();
                if (target != null)
                {
                    changeTargetTimer = Time.time + UnityEngine.Random.Range(targetLockRange.x, targetLockRange.y);
                    runAway = true;
                }
            }
            return;
        }

        //找不到东西
        if (attackTimer - Time.time < 0)
        {
            // Holes are searched for only after attackTimer has expired.
            targetHole = FindClosestHole();
        }

        //附近找到洞
        if (targetHole != null)
        {

            // For a hole that is not a robot, an ordinary target nearer than the hole is
            // preferred.
            if (!(targetHole is BaseRobot))
            {
                Transform t = FindClosestTarget();
            
                if (t)
                {
                    Vector3 delta = t.position - transform.position;
                    //比到洞的长度少，那么需要优先锁定目标。
                    if (delta.sqrMagnitude < (targetHole.transform.position - transform.position).sqrMagnitude)
                    {
                        targetHole = null;
                        target = t;
                    }
                }
              
            }

            //不是一拥而上锁定玩家
            attackTimer = Time.time + UnityEngine.Random.Range(lockPlayerRange.x, lockPlayerRange.y);
            // The attackTimer set just above also serves as the deadline for chasing the chosen
            // hole in the branch above.
            return;
        }

        if (attackOver)
        {

            target = FindClosestTarget();

            if (target != null)
            {
                //锁定目标随机锁定一段时间
                changeTargetTimer = Time.time + UnityEngine.Random.Range(targetLockRange.x, targetLockRange.y);
            }

            return;



        }
        else
        {
            //相对更加正常的追随游戏场景，降低锁定目标的过程
            float t = UnityEngine.Random.Range(0, 1f);
            // For example, closeTargetWeight 0.7 picks the closest target about 70% of the time
            // and the furthest otherwise.
            if (t < closeTargetWeight)
            {

                target = FindClosestTarget();

                if (target != null)
                {
                    //锁定目标随机锁定一段时间
                    changeTargetTimer = Time.time + UnityEngine.Random.Range(targetLockRange.x, targetLockRange.y);
                }
            }
            else
            {
                target = FindFurthestTarget();

                if (target != null)
                {
                    //锁定目标随机锁定一段时间
                    changeTargetTimer = Time.time + UnityEngine.Random.Range(targetLockRange.x, targetLockRange.y);
                }
            }
        }
    }

    /// <summary>
    /// A linear scan over LevelItemManager.Instance.holesContainer using squared distances; returns
    /// null when no hole qualifies.
    /// </summary>
    PlayerController FindClosestHole()
    {
        var targets = LevelItemManager.Instance.holesContainer;
        PlayerController holeTarget = null;
        float closestDistance = Mathf.Infinity;
        foreach (var item in targets)
        {
            if (item == null)
            {
                continue;
            }


            if (item == this)
            {
                continue;
            }

            if (item.GetItemLevel() >= currentLevel)
            {
                continue;
            }
            if (item.IsDead)
            {
                continue;
            }

            float currentDistance = (item.transform.position - transform.position).sqrMagnitude;

            // Runs before the range test; on a tie, the earlier hole is kept.
            if (currentDistance >= closestDistance)
            {
                continue;
            }


            // 400 is 20 squared, so holes more than 20 units away are ignored.
            if (currentDistance > 20.0f * 20.0f)
            {
                continue;
            }

            closestDistance = currentDistance;
            holeTarget = item;
        }

        return holeTarget;
    }



}
