/*
 * Runs an AI opponent hole as a per-frame state machine in OnUpdate. Before the round starts it
 * only picks a target, after game over it idles, and while dead it wanders until deadTime has
 * passed and then revives. Without a target it wanders for noTargetTime and searches again;
 * otherwise it steers toward targetItem. Trigger handlers collect colliders passing Tag.CheckTag
 * against targetTags into itemsCollider. GetNewTarget prunes the lists, keeps items below
 * currentLevel and picks the nearest on the XZ plane, preferring holes. isNoTarget, isFollow and
 * three timers carry the state between frames, and all motion goes through Move at speedNow.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 敌人控制器
/// </summary>
public class EnemyController : PlayerController, IPositionMonitorTarget
{
    // 为NoTarget控制状态
    public bool isNoTarget;
    // 升级分数
    public int levelUpScore;
    // 场上范围
    public float leftEdge;
    public float rightEdge;
    public float topEdge;
    public float bottomEdge;
    // 初始化时间
    public float initTime;
    // 重新寻找目标时间 
    public float noTargetTime;
    // 搜索范围
    public SphereCollider searchRange;
    // 搜索范围半径
    public float searchRangeRadius;
    // 搜索间隔
    public float searchTime;
    /// <summary>
    /// InitFollowItem activates one random entry of each icon array, so each array needs at least
    /// one element.
    /// </summary>
    public GameObject[] iconBg;
    public GameObject[] iconStar;
    public Text enemyNameText;
    public Collider selfCollider;
    public Canvas canvas;

    // 搜索计时器
    private float searchTimer;
    // 是否跟随
    private bool isFollow;
    // 跟随计时器
    private float followTimer;
    // 初始化计时器
    private float initTimer;
    // 上一个搜索半径大小 
    private float previousSearchRangeRadius;
    // 敌人随机方向
    private Vector3 enemyRandomDirection;
    // 敌人追逐方向
    private Vector3 enemyFollowDirection;
    // 敌人方向
    private Vector3 enemyDirection;
    // 目标位置
    private Vector3 targetPosition;
    // 检测到的物品
    private List<Collider> itemsCollider;
    // 可食用物品
    private List<IItemsDataInfo> eatableTargets;
    // 黑洞目标
    private List<IHole> holeTargets;
    // 上一个位置
    private Vector3 previousPosition;
    // 当前速度
    private float speedNow;
    // 目标物品
    private IItemsDataInfo targetItem;
    // 随机运动方向计时器
    private float randomDirectionTimer;



    protected override void OnStart()
    {
        base.OnStart();
        itemsCollider = new List<Collider>();
        eatableTargets = new List<IItemsDataInfo>();
        holeTargets = new List<IHole>();

        // These assignments replace whatever the inspector holds for searchTime and noTargetTime.
        searchTime = 5f;
        searchTimer = 0f;
        isNoTarget = true;
        randomDirectionTimer = 0f;
        noTargetTime = 3f;
        deadTimer = 0f;
        // speedNow is the speed Move uses. It can drop to zero when an eatable item is touched
        // while a target is held.
        speedNow = moveSpeed;
        // Stored so UpdateSearchRange leaves the sphere at this starting radius.
        previousSearchRangeRadius = searchRange.radius;
        InitFollowItem();

        canvas.worldCamera = Camera.main;
    }

    protected override void OnUpdate()
    {
        // Before the round starts the enemy does not move but tries once per frame to pick a
        // target until one is found.
        if (!roundTimer.isStart)
        {
            if (targetItem == null)
            {
                GetNewTarget();
            }
            return;
        }

        if (roundTimer.isGameOver)
        {
            return;
        }

        if (isDead)
        {
            // While dead it wanders, drawing a new direction every deadTime seconds, with its
            // camera hidden until ItemRevive runs and the camera is shown again.
            MoveToRandomPosition(deadTime);
            deadTimer += Time.deltaTime;
            currentCamera.SetActive(false);
            if (deadTimer >= deadTime)
            {
                ItemRevive();
                currentCamera.SetActive(true);
            }

            // If the black hole picture is more than 20 units from the enemy, it is snapped back
            // to a fixed local offset under it.
            if (Vector3.Distance(transform.position, blackHolePic.transform.position) > 20)
            {
                blackHolePic.transform.localPosition = new Vector3(0f, 0.2f, 0f);
            }
            return;
        }

        if (isNoTarget)
        {
            // Restores full speed every frame, undoing a stop set by HanleTriggerEnterItemArea.
            speedNow = moveSpeed;
            MoveToRandomPosition(noTargetTime);
            return;
        }

        // A non-hole target clears isNoTarget but does not set isFollow, so it is chased here
        // until initTime has accumulated. Then every flag resets, and the next wander ends in a
        // new search.
        if (!isFollow)
        {
            MoveToUnrevivableItem();
            initTimer += Time.deltaTime;
            if (initTimer > initTime)
            {
                // 初始化所有标志位，重新寻找目标
                InitFlags();
            }
            return;
        }

        // A hole target in the follow branch is chased.
        if (targetItem is IHole)
        {
            MoveToBlackHole();
            return;
        }
        // Reached when isFollow is still set from an earlier hole target but targetItem is no
        // longer a hole.
        MoveToRevivableItem();

    }

    /// <summary>
    /// 响应触发器触碰事件。用来探测搜索范围内的物体
    /// </summary>
    public void HandleTriggerEnterSearchArea(Collider other)
    {
        // Adds only tagged colliders that are not listed yet. Nothing here removes colliders that
        // leave the area; destroyed ones are pruned in UpdatePositionsList.
        if (!(Tag.CheckTag(other, targetTags) && !itemsCollider.Contains(other)))
        {
            return;
        }
        itemsCollider.Add(other);
    }

    /// <summary>
    /// 处理物品触发区域碰撞，判定当前物体是否可吃。若可吃且已有目标，AI停下。
    /// </summary>
    public void HanleTriggerEnterItemArea(Collider other)
    {
        if (!other.CompareTag("Item"))
        {
            return;
        }
        IItemsDataInfo item = other.GetComponentInParent<IItemsDataInfo>();
        // Items above currentLevel, or without an IItemsDataInfo in their parents, are ignored.
        if (item == null || item.GetItemLevel() > currentLevel)
        {
            return;
        }

        // With a target, the enemy halts on the item (speed 0) until the isNoTarget branch
        // restores moveSpeed. Without a target it keeps full speed.
        if (!isNoTarget)
        {
            speedNow = 0;
            return;
        }
        speedNow = moveSpeed;
    }

    /// <summary>
    /// 处理物品区域碰撞离开。
    /// </summary>
    public void HanleTriggerExitItemArea(Collider other)
    {
    }

    public override void ItemDie()
    {
        base.ItemDie();
        // A zero timer makes the next wander start by drawing a fresh direction.
        randomDirectionTimer = 0;
    }


    // 运动方向
    private void Move(Vector3 direction)
    {
        // Facing turns only while at least 0.3 units from targetPosition, so it keeps its last
        // facing near the target. directionFlag faces opposite to the motion.
        if (Vector3.Distance(targetPosition, transform.position) >= 0.3f)
        {
            directionFlag.transform.forward = -direction;
        }

        transform.position += direction * speedNow * Time.deltaTime;
    }

    // 随机运动
    private void MoveToRandomPosition(float duration)
    {
        // 随机获取方向
        if (randomDirectionTimer == 0)
        {
            // randomDirectionTimer drives three phases: at zero a direction is drawn, below
            // duration the enemy moves along it, and at duration the timer resets and a new search
            // runs. With duration 3, the enemy walks one direction for about three seconds.
            GetRandomDirection();
            randomDirectionTimer += Time.deltaTime;
        }
        // 几帧内朝指定方向运动
        else if (randomDirectionTimer < duration)
        {
            Move(enemyRandomDirection);
            randomDirectionTimer += Time.deltaTime;
        }
        else if (randomDirectionTimer >= duration)
        {
            randomDirectionTimer = 0;
            UpdateSearchRange();
            GetNewTarget();
        }


    }

    // 向可复活目标移动
    private void MoveToRevivableItem()
    {
        if (targetItem == null)
        {
            // Falls back to wandering, and clears isFollow so the next target found decides the
            // mode again.
            isNoTarget = true;
            // 找不到目标，随机向前移动一段时间
            MoveToRandomPosition(3f);
            isFollow = false;
            followTimer = 0;
            return;
        }

        // followTimer runs a three-second chase. The first frame only starts the timer, then each
        // frame moves toward the target's current position. After three seconds isFollow drops,
        // handing control to the non-follow branch.
        if (followTimer == 0)
        {
            followTimer += Time.deltaTime;
        }
        else if (followTimer < 3f)
        {
            targetPosition = targetItem.TargetPosition;
            // The target height is replaced by the enemy's own, so the chase stays on the ground
            // plane.
            targetPosition.y = transform.position.y;
            enemyFollowDirection = (targetPosition - transform.position).normalized;

            Move(enemyFollowDirection);
            followTimer += Time.deltaTime;
        }
        else
        {
            followTimer = 0;
            isFollow = false;
        }
    }

    // 向不可复活目标移动
    private void MoveToUnrevivableItem()
    {
        if (targetItem == null)
        {
            isNoTarget = true;
            // 找不到目标，随机向前移动一段时间
            MoveToRandomPosition(3f);
            return;
        }
        targetPosition = targetItem.TargetPosition;
        targetPosition.y = transform.position.y;
        enemyDirection = (targetPosition - transform.position).normalized;
        Move(enemyDirection);
    }

    private void MoveToBlackHole()
    {
        if (followTimer == 0)
        {
            followTimer += Time.deltaTime;
        }
        else if (followTimer < 3f)
        {
            // A hole at or above this enemy's level can no longer be eaten, so the chase is
            // abandoned and wandering resumes.
            if (targetItem.GetItemLevel() >= currentLevel)
            {
                isNoTarget = true;
                followTimer = 0;
                isFollow = false;
                return;
            }

            targetPosition = targetItem.TargetPosition;
            targetPosition.y = transform.position.y;
            enemyFollowDirection = (targetPosition - transform.position).normalized;
            Move(enemyFollowDirection);
            followTimer += Time.deltaTime;
        }
        else if (followTimer >= 3f)
        {
            // After three seconds of chasing a hole, the target is chosen again.
            followTimer = 0;
            isFollow = false;
            GetNewTarget();
        }
    }

    // 朝着一个随机方向运动
    private void GetRandomDirection()
    {
        // Each axis is drawn from -1 to 1 and the sum is normalized, giving a direction on the XZ
        // plane.
        Vector3 x = UnityEngine.Random.Range(-1f, 1f) * Vector3.right;
        Vector3 z = UnityEngine.Random.Range(-1f, 1f) * Vector3.forward;
        enemyRandomDirection = (x + z).normalized;
    }

    // 更新检测到的物体位置列表
    private void UpdateLists()
    {
        UpdatePositionsList();
        UpdateEatableList();
    }

    /// <summary>
    /// 物品是否还处在碰撞体中
    /// </summary>
    private void UpdatePositionsList()
    {
        // Iterates backwards so RemoveAt does not skip the following element.
        for (var i = itemsCollider.Count - 1; i >= 0; i--)
        {
            if (itemsCollider[i] == null)
            {
                itemsCollider.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// 剔除被吃掉的物品
    /// </summary>
    private void UpdateEatableList()
    {
        for (var i = eatableTargets.Count - 1; i >= 0; i--)
        {
            if (eatableTargets[i] == null)
            {
                eatableTargets.RemoveAt(i);
                continue;
            }

            // Items that have grown to this enemy's level or beyond are no longer eatable.
            if (eatableTargets[i].GetItemLevel() >= currentLevel)
            {
                eatableTargets.RemoveAt(i);
                continue;
            }
        }
    }

    // 获得新目标
    private void GetNewTarget()
    {
        // Stale entries are pruned before new candidates are added and before the nearest one is
        // chosen.
        UpdateLists();
        GetEatableItem();
        GetNearestItem();
    }

    // 获得能吃掉的物品队列
    private void GetEatableItem()
    {
        foreach (var item in itemsCollider)
        {
            if (item == null)
            {
                continue;
            }

            IItemsDataInfo itemsDataInfo = item.GetComponentInParent<IItemsDataInfo>();
            // The current target is not added again, and GetNearestItem refuses to reselect it, so
            // a search always moves on to another item.
            if (itemsDataInfo == targetItem)
            {
                continue;
            }

            // An item gone back to its pool is inactive, so none is found for its collider.
            if (itemsDataInfo == null || itemsDataInfo.GetItemLevel() >= currentLevel)
            {
                continue;
            }

            // eatableTargets persists between searches, so existing entries are filtered out here.
            if (eatableTargets.Contains(itemsDataInfo))
            {
                continue;
            }

            eatableTargets.Add(itemsDataInfo);
        }

        // With no eatable items at all, the enemy returns to wandering from a fresh direction.
        if (eatableTargets.Count == 0)
        {
            isNoTarget = true;
            randomDirectionTimer = 0;
        }
    }

    // 最近的物品
    private void GetNearestItem()
    {
        if (eatableTargets.Count == 0)
        {
            return;
        }
        float minMagnitude = float.MaxValue;
        IItemsDataInfo nearestItem = null;

        // Holes among the eatable targets take priority. If any exists, only holes are compared,
        // even when an ordinary item is nearer.
        holeTargets.Clear();
        for (int i = 0; i < eatableTargets.Count; i++)
        {
            IHole hole = eatableTargets[i] as IHole;
            if (hole == null)
            {
                continue;
            }

            holeTargets.Add(hole);
        }

        if (holeTargets.Count != 0)
        {
            foreach (var item in holeTargets)
            {
                Vector3 position = item.TargetPosition;
                position.y = transform.position.y;
                // Squared distance on the XZ plane avoids a square root. Because of the <= test, a
                // later candidate at equal distance replaces an earlier one.
                float sqrMagnitude = Vector3.SqrMagnitude(position - transform.position);

                // The current target and dead holes are never chosen.
                if (sqrMagnitude <= minMagnitude && targetItem != item as IItemsDataInfo
                                                 && !item.IsDead)
                {
                    minMagnitude = sqrMagnitude;
                    nearestItem = item as IItemsDataInfo;
                }
            }
        }
        else
        {
            foreach (var item in eatableTargets)
            {
                Vector3 position = item.TargetPosition;
                position.y = transform.position.y;
                float sqrMagnitude = Vector3.SqrMagnitude(position - transform.position);

                if (sqrMagnitude <= minMagnitude && targetItem != item)
                {
                    minMagnitude = sqrMagnitude;
                    nearestItem = item;
                }
            }
        }

        // Reached when every candidate is the current target or a dead hole.
        if (nearestItem == null)
        {
            isNoTarget = true;
            randomDirectionTimer = 0;
            return;
        }

        isNoTarget = false;
        targetItem = nearestItem;
        // Only a hole switches into follow mode. For any other item, isFollow keeps its previous
        // value.
        if (!(targetItem is IHole))
        {
            return;
        }
        isFollow = true;
        followTimer = 0;
    }

    // 初始化
    private void InitFlags()
    {
        isNoTarget = true;
        randomDirectionTimer = 0;
        isFollow = false;
        followTimer = 0;
        initTimer = 0;
    }

    // 重置搜索范围
    private void UpdateSearchRange()
    {
        // The radius ends at the value stored in OnStart, since the second assignment overrides
        // the first.
        searchRange.radius = searchRangeRadius;
        searchRange.radius = previousSearchRangeRadius;
    }

    /// <summary>
    /// 初始化跟随物体
    /// </summary>
    private void InitFollowItem()
    {
        enemyNameText.text = playerName;
        iconStar[Random.Range(0, iconStar.Length)].SetActive(true);
        iconBg[Random.Range(0, iconBg.Length)].SetActive(true);
    }

    /// <summary>
    /// Reports this object to the position monitor as an Enemy.
    /// </summary>
    public PositionMonitorTargetType MonitorType
    {
        get
        {
            return PositionMonitorTargetType.Enemy;
        }
    }

    public void ChangeVisibleState(bool flag)
    {
    }
}
