/*
 * Runs one action repeatedly on a single background thread, once per DoWork signal. Start creates
 * the events and the thread, Proc waits for a run or quit signal, and Stop makes the loop exit.
 * Because runEvent resets itself on release, several DoWork calls made while the action is running
 * collapse into one further run.
 */
using UnityEngine;
using System;
using System.Threading;

namespace Gravity.ColorRoad
{
    public class WorkerThread
    {
        private ManualResetEvent quitEvent;
        private AutoResetEvent runEvent;
        private Thread workThread;

        private Action action;

        private bool enableDebug;

        public WorkerThread(Action action)
        {
            this.action = action;
        }

        /// <summary>
        /// Stop and DoWork use the events created here, so Start must run first.
        /// </summary>
        public void Start()
        {
            if (enableDebug) Debug.Log("Start BackgroundWorker");

            quitEvent = new ManualResetEvent(false);
            runEvent = new AutoResetEvent(false);

            workThread = new Thread(this.Proc);
            workThread.Name = "Worker";
            // A background thread does not keep the process alive.
            workThread.IsBackground = true;
            workThread.Start();
        }

        public void Stop()
        {
            if (enableDebug) Debug.Log("Stop BackgroundWorker");

            // Does not wait for the thread; a running action finishes first, and the event stays
            // set so the loop exits on its next wake.
            quitEvent.Set();
        }

        public void DoWork()
        {
            runEvent.Set();
        }

        private void Proc()
        {
            if (enableDebug) Debug.Log("Begin Proc");

            WaitHandle[] handleList = new WaitHandle[]
            {
                runEvent,
                quitEvent
            };

            while (true)
            {
                WaitHandle.WaitAny(handleList);

                // WaitAny reports the lowest signalled index, runEvent, when both are set, so quit
                // is checked explicitly to win.
                if (quitEvent.WaitOne(0))
                    break;

                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop keeps serving later DoWork calls.
                    Debug.LogError(ex);
                }
            }

            if (enableDebug) Debug.Log("End Proc");
        }
    }
}
