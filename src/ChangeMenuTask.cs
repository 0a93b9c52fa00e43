/*
 * Task whose work is done by its owning controller, which sets done once the queued menu step has
 * been pushed.
 */
using UnityEngine;
using Gravity;

public class ChangeMenuTask : MonoBehaviour, ITask
{
    public ChangeMenuTaskController owner;
    float progress;
    internal bool done;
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
        owner.ExecuteAction(this);
    }
}
