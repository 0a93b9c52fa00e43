/*
 * Non-player hole that wanders the arena. It keeps a random horizontal heading for a random time
 * between moveDuration.x and moveDuration.y, reverses at the square boundary, and destroys itself
 * when lifeTime runs out. Its level, scale and hole size start from startLevel through GameDataSet
 * and grow through ExpUp. OnStart registers it with EnemyPositionMonitor, and it is removed on
 * death or destruction. Movement waits until the game menu reports ready.
 */
using UnityEngine;
using Gravity.ColorRoad;

public class Tornado : PlayerController, IPositionMonitorTarget
{
    internal int startLevel;
    public Vector2 moveDuration;
    public float tornadoSpeed;
    public float lifeTime;

    private float timer;
    private float currentDuration;
    private Vector3 currentDirection;

    protected override void InitilizeLevelInfo()
    {
        currentLevel = startLevel;
        isPlayer = false;
        holeItemData = GameDataSet.Instance.GetHoleData(currentLevel, levelMode);
        transform.localScale = holeItemData.HoleScale * Vector3.one;
        holeSize = originalHoleSize * holeItemData.HoleScale;
        moveSpeed = tornadoSpeed;
        currentDuration = Random.Range(moveDuration.x, moveDuration.y);
        // A random horizontal direction, normalised after y is zeroed so every heading moves at
        // the same speed.
        currentDirection = Random.onUnitSphere;
        currentDirection.y = 0;
        currentDirection = currentDirection.normalized;

        playerName = "龙卷风";
    }

    protected override void OnStart()
    {
        EnemyPositionMonitor.Instance.AddTarget(this);
    }

    protected override void OnUpdate()
    {
        if (!GameMenuViewModel.Instance.IsReady)
        {
            return;
        }

        timer += Time.deltaTime;

        lifeTime -= Time.deltaTime;
        // Destroy takes effect at the end of the frame, so this frame's movement still runs.
        if(lifeTime < 0)
        {
            Destroy(gameObject);
        }

        transform.position += currentDirection * moveSpeed * Time.deltaTime;
        var curPos = transform.position;
        // Leaving the ±142 square on x or z flips the heading and restarts the duration timer. For
        // example, moving +x past 142 turns the heading to −x.
        if (Mathf.Abs(curPos.x) > 142 || Mathf.Abs(curPos.z) > 142)
        {
            currentDirection = -currentDirection;
            timer = 0;
            return;
        }

        if (timer > currentDuration)
        {
            timer = 0;
            currentDuration = Random.Range(moveDuration.x, moveDuration.y);
            currentDirection = Random.onUnitSphere;
            currentDirection.y = 0;
            currentDirection = currentDirection.normalized;
        }
    }

    public void OnDestroy()
    {
        if (EnemyPositionMonitor.Instance != null)
        {
            EnemyPositionMonitor.Instance.RemoveTarget(this);
        }
    }
    public override void ItemDie()
    {
        foreach (var col in colliderComponentsInThisObject)
        {
            col.enabled = false;
        }

        transform.localScale = Vector3.zero;

        isDead = true;
        deadTimer = 0;

        holeLocked = false;

        EnemyPositionMonitor.Instance.RemoveTarget(this);
    }

    public override void ExpUp(int exp)
    {
        int nextLevel = currentLevel + 1;
        HoleItemData nextLevelData = GameDataSet.Instance.GetHoleData(nextLevel, levelMode);
        // At the last level that has data, experience stops accumulating.
        if (nextLevelData == null)
        {
            return;
        }
        blackHoleCurrentExp += exp;

        // Experience is cumulative and is compared with the current level's ExpData; at most one
        // level is gained per call. With ExpData 100, 90 exp plus 20 gives 110, which levels up,
        // and levelInitExp becomes 100.
        if(blackHoleCurrentExp >= holeItemData.ExpData)
        {
            currentLevel++;
            transform.localScale = Vector3.one * nextLevelData.HoleScale;
            holeSize = originalHoleSize * nextLevelData.HoleScale;
            moveSpeed = nextLevelData.MoveSpeed;
            levelInitExp = holeItemData.ExpData;
            holeItemData = nextLevelData;
        }
    }

    public void ChangeVisibleState(bool flag)
    {
        
    }

    public PositionMonitorTargetType MonitorType
    {
        get
        {
            return PositionMonitorTargetType.Tornado;
        }
    }
}
