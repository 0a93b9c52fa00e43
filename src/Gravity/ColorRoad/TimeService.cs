/*
 * Runs delayed actions as Unity coroutines on one component that is found or created on demand and
 * survives scene loads. A caller builds the enumerator with CreateScheduledAction, then passes
 * that same object to StartTask and, to cancel, to StopTask.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// Runs scheduled actions as coroutines on one object that outlives scene loads.
    /// </summary>
    public class TimeService : MonoBehaviour
    {
        static TimeService instance;

        public static TimeService Instance
        {
            get
            {
                // Unity's overloaded bool test treats a destroyed component as missing, so a lost
                // instance is found again or rebuilt.
                if (!instance)
                {
                    instance = FindObjectOfType(typeof(TimeService)) as TimeService;
                    if (!instance)
                    {
                        var go = new GameObject("TimeService");
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<TimeService>();
                    }
                }
                return instance;
            }
        }

        public IEnumerator CreateScheduledAction(Action action, TimeSpan delay)
        {
            yield return new WaitForSeconds((float)delay.TotalSeconds);
            action();
        }

        public void StartTask(IEnumerator task)
        {
            StartCoroutine(task);
        }

        public void StopTask(IEnumerator task)
        {
            StopCoroutine(task);
        }
    }
}
