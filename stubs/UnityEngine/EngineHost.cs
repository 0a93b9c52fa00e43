// Part of the plain stand-in for the Unity engine, not a Unity API: the host-facing side that plays
// the engine's role (frame loop with a fixed simulated step, scene builders, prefabs, resources).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float Step = 1f / 30f;

        public static bool QuitRequested { get; internal set; }

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<(string scene, LoadSceneMode mode)> pendingLoads = new List<(string, LoadSceneMode)>();
        static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        static int building;
        static bool pendingRefresh;
        internal static string activeScene = "";

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        public static GameObject AsPrefab(GameObject go)
        {
            go.isPrefab = true;
            return go;
        }

        public static void RegisterResource(string path, Object asset) { Resources.assets[path] = asset; }

        public static void Frames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }

        public static void Wait(float seconds)
        {
            double end = Time.unscaled + seconds - Step * 0.5;
            while (Time.unscaled < end && !QuitRequested) Frame();
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.scaled += (double)Step * Time.timeScale;
            Time.unscaled += Step;

            ProcessSceneLoads();
            FlushPending();
            for (int pass = 0; pass < 10; pass++)
            {
                var toStart = Behaviours().Where(b => b.enableSent && !b.started).ToList();
                if (toStart.Count == 0) break;
                foreach (var b in toStart)
                    if (b.enableSent && !b.started && !b.destroyed)
                    {
                        b.started = true;
                        Messages.Send(b, "Start");
                    }
            }
            Broadcast("Update");
            RunInvokes();
            foreach (var r in routines.ToArray())
                if (r.Ready) r.Resume();
            Broadcast("LateUpdate");
            Physics.CheckTriggers();
            foreach (var r in routines.ToArray())
                if (!r.done && r.WaitsForEndOfFrame) r.Resume();
            routines.RemoveAll(r => r.done);
            foreach (var d in destroyQueue.ToArray())
                if (d.at <= Time.time)
                {
                    destroyQueue.Remove(d);
                    DestroyNow(d.obj);
                }
        }

        public static void Reset()
        {
            building = 0;
            pendingRefresh = false;
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            routines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            pendingLoads.Clear();
            pendingOps.Clear();
            activeScene = "";
            Resources.assets.Clear();
            Physics.Clear();
            Input.Clear();
            PlayerPrefs.Forget();
            AssetBundles.AssetBundleManager.Reset();
            Time.scaled = Time.unscaled = 0.0;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            QuitRequested = false;
            Random.InitState(0);
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        static bool InScene(GameObject go) { return !go.destroyed && !go.transform.root.gameObject.isPrefab; }

        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(InScene).ToList(); }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (var go in objects.ToArray())
                if (InScene(go))
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour b && !b.destroyed) yield return b;
        }

        static void Broadcast(string message)
        {
            foreach (var b in Behaviours().ToList())
                if (b.enableSent && b.started && !b.destroyed) Messages.Send(b, message);
        }

        internal static void Refresh(GameObject go)
        {
            if (go.destroyed || !InScene(go)) return;
            if (building > 0)
            {
                pendingRefresh = true;
                return;
            }
            RefreshTree(go.transform);
        }

        static void RefreshTree(Transform t)
        {
            RefreshNode(t.gameObject);
            foreach (var child in t.children.ToArray()) RefreshTree(child);
        }

        static void RefreshNode(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (var c in go.components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b == null || b.destroyed) continue;
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    Messages.Send(b, "Awake");
                }
                bool on = active && b.enabled && b.awoken && !b.destroyed && !go.destroyed;
                if (on && !b.enableSent)
                {
                    b.enableSent = true;
                    Messages.Send(b, "OnEnable");
                }
                else if (!on && b.enableSent)
                {
                    b.enableSent = false;
                    Messages.Send(b, "OnDisable");
                }
            }
        }

        static void FlushPending()
        {
            if (building > 0 || !pendingRefresh) return;
            pendingRefresh = false;
            foreach (var go in objects.ToArray())
                if (InScene(go)) RefreshNode(go);
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            routines.Add(co);
            co.Resume();
            return co;
        }

        internal static void StopRoutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var r in routines)
                if (r.owner == (object)owner && (routine == null || r.routine == routine)) r.Stop();
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay) { invokes.Add((target, method, Time.time + delay)); }

        static void CancelInvokes(MonoBehaviour target) { invokes.RemoveAll(i => i.target == (object)target); }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.at > Time.time || !invokes.Contains(i)) continue;
                invokes.Remove(i);
                if (i.target) Messages.Send(i.target, i.method);
            }
        }

        internal static void QueueDestroy(Object obj, float at) { destroyQueue.Add((obj, at)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) Teardown(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                Teardown(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Teardown(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.enableSent)
                {
                    b.enableSent = false;
                    Messages.Send(b, "OnDisable");
                }
                if (b.awoken) Messages.Send(b, "OnDestroy");
                StopRoutines(b, null);
                CancelInvokes(b);
            }
            c.destroyed = true;
        }

        internal static void RequestLoad(string name, LoadSceneMode mode) { pendingLoads.Add((name, mode)); }

        internal static void RequestLoadAsync(AsyncOperation op) { pendingOps.Add(op); }

        static void ProcessSceneLoads()
        {
            foreach (var load in pendingLoads.ToArray())
            {
                pendingLoads.Remove(load);
                LoadNow(load.scene, load.mode);
            }
            if (pendingOps.Count == 0) return;
            AsyncOperation op = pendingOps[0];
            if (op.progressValue < 0.9f)
                op.progressValue = Math.Min(0.9f, op.progressValue + 0.3f);
            else if (op.allowSceneActivation)
            {
                pendingOps.RemoveAt(0);
                LoadNow(op.sceneName, op.sceneMode);
                op.done = true;
            }
        }

        internal static bool HasScene(string name) { return scenes.ContainsKey(name); }

        static void LoadNow(string name, LoadSceneMode mode)
        {
            Debug.Log("Loading scene " + name + (mode == LoadSceneMode.Additive ? " (additive)" : ""));
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in objects.ToArray())
                    if (InScene(go) && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
                activeScene = name;
            }
            building++;
            try
            {
                scenes[name]();
            }
            finally
            {
                building--;
            }
            FlushPending();
        }
    }
}
