/*
 * Pushes a configured sequence of menu states, one per task start, spacing them on a shared
 * timeline. Awake turns the per-action durations into cumulative times. Each ChangeMenuTask calls
 * ExecuteAction, which either finishes at once when every action has run or starts a coroutine.
 * That coroutine waits until the previous action's cumulative time is reached, pushes the next
 * state, advances stepIndex and marks the calling task done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gravity;

public class ChangeMenuTaskController : MonoBehaviour
{
    [System.Serializable]
    public class Action
    {
        public float duration;
        public string menuStateName;
        internal float time;
    }

    public bool enableDebug;
    public List<Action> actions;
    Action lastAction;
    ChangeMenuTask currentTask;
    int stepIndex;
    bool updateTimer;
    Timer timer;

    /// <summary>
    /// Stores running totals, so durations 1, 2, 3 give times 1, 3, 6.
    /// </summary>
    void Awake()
    {
        var t = 0f;
        actions.ForEach(a => 
        {
            t += a.duration;
            a.time = t;
        });
    }

    void Update()
    {
        if (updateTimer)
        {
            timer.Update();
        }
    }

    /// <summary>
    /// Once all actions have been consumed, later calls just report the task done.
    /// </summary>
    public void ExecuteAction(ChangeMenuTask task)
    {
        updateTimer = true;
        currentTask = task;
        currentTask.done = false;
        if (stepIndex >= actions.Count)
        {
            if (enableDebug)
            {
                Debug.LogFormat("All done");
            }
            currentTask.done = true;
            return;
        }
        StartCoroutine(ExecuteAction());
    }

    IEnumerator ExecuteAction()
    {
        // Waits only for the remaining part of the previous action's slot: a cumulative time of 3
        // with 1.2 elapsed waits 1.8s.
        if (lastAction != null && !timer.Exceed(lastAction.time))
        {
            var ts = lastAction.time - timer.Elapsed;
            if (enableDebug)
            {
                Debug.LogFormat("Wait for last action for {0}s", ts);
            }
            yield return new WaitForSeconds(ts);
        }
        if (enableDebug)
        {
            Debug.LogFormat("Execute action step {0}, t={1}", stepIndex, timer.Elapsed);    
        }
        var action = actions[stepIndex];
        ScreenManagerEx.Instance.PushState(action.menuStateName);
        lastAction = action;
        ++stepIndex;
        currentTask.done = true;
        currentTask = null;
    }
}
