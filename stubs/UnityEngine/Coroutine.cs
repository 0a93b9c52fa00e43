// Plain stand-in for the Unity engine (UnityEngine.Coroutine): a stack of nested enumerators and
// what the top one waits for; resumed by EngineHost.Frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitFor;
        float resumeAt;
        int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Stop() { done = true; stack.Clear(); }

        internal bool WaitsForEndOfFrame { get { return waitFor is WaitForEndOfFrame && OwnerActive; } }

        bool OwnerActive
        {
            get
            {
                if (!owner || !owner.gameObject.activeInHierarchy) Stop();
                return !done;
            }
        }

        internal bool Ready
        {
            get
            {
                if (done || lastFrame == Time.frameCount || waitFor is WaitForEndOfFrame || !OwnerActive) return false;
                if (waitFor is WaitForSeconds) return Time.time >= resumeAt;
                if (waitFor is Coroutine c) return c.done;
                if (waitFor is AsyncOperation op) return op.isDone;
                return true;
            }
        }

        internal void Resume()
        {
            lastFrame = Time.frameCount;
            waitFor = null;
            // Nested enumerators that finish at once continue in the same frame, up to a bound.
            for (int steps = 0; stack.Count > 0 && !done; steps++)
            {
                if (steps == 10000) return;
                IEnumerator e = stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (y is Coroutine c && c.done) continue;
                waitFor = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
        }
    }
}
