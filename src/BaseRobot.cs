using UnityEngine;

/// <summary>
/// The base of the AI holes that pick their own targets among the level's items and holes.
/// Robots stay inside the map edge.
/// </summary>
public class BaseRobot : PlayerController
{
    protected const float MapEdge = 142f;

    /// <summary>
    /// A hole that could eat this robot and is nearer than this makes it flee.
    /// </summary>
    public float holeAlertRange;

    protected Transform target;
    protected Transform farTarget;
    protected float changeTargetTimer;

    private Transform closeTarget;

    public static bool InRobotRange(Vector3 pos)
    {
        return Mathf.Abs(pos.x) <= MapEdge && Mathf.Abs(pos.z) <= MapEdge;
    }

    /// <summary>
    /// Counts down a dead robot's wait and revives it after deadTime.
    /// </summary>
    protected void UpdateWaitTimer()
    {
        if (!isDead)
        {
            return;
        }
        deadTimer += Time.deltaTime;
        if (deadTimer >= deadTime)
        {
            ItemRevive();
        }
    }

    /// <summary>
    /// The nearest item this robot can eat that no other robot holds as its close target.
    /// </summary>
    protected Transform FindClosestTarget()
    {
        closeTarget = FindTarget(true);
        return closeTarget;
    }

    protected Transform FindFurthestTarget()
    {
        return FindTarget(false);
    }

    protected void ReleaseCloseTarget()
    {
        closeTarget = null;
    }

    /// <summary>
    /// True when a living hole that could eat this robot is within holeAlertRange.
    /// </summary>
    protected bool AreHoleAround()
    {
        foreach (var hole in LevelItemManager.Instance.holesContainer)
        {
            if (hole == null || hole == this || hole.IsDead)
            {
                continue;
            }
            // The player eats as if at least level 3, as in OnTriggerStay.
            int level = hole.isPlayer ? Mathf.Max(hole.GetItemLevel(), 3) : hole.GetItemLevel();
            if (level > currentLevel &&
                (hole.transform.position - transform.position).sqrMagnitude <= holeAlertRange * holeAlertRange)
            {
                return true;
            }
        }
        return false;
    }

    protected void SetDirection(Vector3 dir)
    {
        if (dir.sqrMagnitude > 0)
        {
            directionFlag.transform.forward = -dir;
        }
    }

    /// <summary>
    /// Keeps pos inside the map edge; returns true when it had to be moved.
    /// </summary>
    protected bool ClampEdge(ref Vector3 pos)
    {
        float x = Mathf.Clamp(pos.x, -MapEdge, MapEdge);
        float z = Mathf.Clamp(pos.z, -MapEdge, MapEdge);
        bool clamped = x != pos.x || z != pos.z;
        pos.x = x;
        pos.z = z;
        return clamped;
    }

    private Transform FindTarget(bool closest)
    {
        Transform found = null;
        float best = closest ? float.MaxValue : -1f;
        foreach (var item in LevelItemManager.Instance.elementsContainer)
        {
            if (item == null || item.isDead || item.isFalling || !item.unlocked ||
                !item.gameObject.activeInHierarchy || item.GetItemLevel() > currentLevel ||
                item.robotRequireSize > holeSize)
            {
                continue;
            }
            if (closest && IsCloseTargetOfOther(item.transform))
            {
                continue;
            }
            float distance = (item.transform.position - transform.position).sqrMagnitude;
            if (closest ? distance < best : distance > best)
            {
                best = distance;
                found = item.transform;
            }
        }
        return found;
    }

    private bool IsCloseTargetOfOther(Transform item)
    {
        foreach (var hole in LevelItemManager.Instance.holesContainer)
        {
            BaseRobot robot = hole as BaseRobot;
            if (robot != null && robot != this && robot.closeTarget == item)
            {
                return true;
            }
        }
        return false;
    }
}
