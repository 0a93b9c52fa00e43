/*
 * Each frame, provided EnableMonitor was set true and a player exists, it tells every registered
 * target whether it lies within viewRange of the player. Targets join through AddTarget, which
 * ignores duplicates, and leave through RemoveTarget. Instance follows the same pattern as the
 * other singletons: set in Awake, cleared in OnDisable and looked up when empty.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// While enabled, tells each monitored target whether it lies within viewRange of the player's
/// hole, so targets out of view can be pointed at from the screen edge.
/// </summary>
public class EnemyPositionMonitor : MonoBehaviour
{
    public float viewRange;

    private bool enableMonitor;

    private List<IPositionMonitorTarget> targets = new List<IPositionMonitorTarget>();

    private static EnemyPositionMonitor instance;

    public static EnemyPositionMonitor Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(EnemyPositionMonitor)) as EnemyPositionMonitor;
            }
            return instance;
        }
    }

    public bool EnableMonitor
    {
        set
        {
            enableMonitor = value;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDisable()
    {
        instance = null;
    }

    void Update()
    {
        if (!enableMonitor || ScoreViewModel.Instance.player == null)
        {
            return;
        }
        Vector3 center = ScoreViewModel.Instance.player.transform.position;
        foreach (var target in targets)
        {
            // Every target must be a Component, or this cast throws InvalidCastException.
            Vector3 position = ((Component)target).transform.position;
            // Comparing squared lengths avoids a square root. With viewRange 10 and a target 8
            // away, 64 ≤ 100, so it is in view.
            target.ChangeVisibleState((position - center).sqrMagnitude <= viewRange * viewRange);
        }
    }

    public void AddTarget(IPositionMonitorTarget target)
    {
        if (!targets.Contains(target))
        {
            targets.Add(target);
        }
    }

    public void RemoveTarget(IPositionMonitorTarget target)
    {
        targets.Remove(target);
    }
}
