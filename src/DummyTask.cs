/*
 * Placeholder task that waits duration seconds in stepNumber equal steps, raising progress after
 * each one.
 */
using System.Collections;
using UnityEngine;

public class DummyTask : MonoBehaviour, ITask {

    public int stepNumber;
    public float duration;
    float progress;
    bool done;

    public float Progress
    {
        get
        {
            return progress;
        }
    }

    public bool IsDone
    {
        get
        {
            return done;
        }
    }

    public void StartTask()
    {
        StartCoroutine(DoWork());
    }

    IEnumerator DoWork()
    {
        // With duration 2 and stepNumber 4, each wait is 0.5s and progress reads 0, 0.25, 0.5,
        // 0.75, then 1. With stepNumber 0 the loop is skipped and the task finishes at once.
        var stepTime = duration / stepNumber;
        for (var i = 0; i < stepNumber; ++i)
        {
            progress = (float)i / stepNumber;
            yield return new WaitForSeconds(stepTime);
        }
        progress = 1;
        done = true;
    }
}
