// Plain stand-in for the Unity engine (UnityEngine.GameObject): components, active state, tag and layer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Tags and layers are stored as given: any string is a valid tag and any int a valid layer,
    /// while Unity rejects tags its tag manager does not define and keeps layers within 0 to 31.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool dontDestroyOnLoad;
        internal bool isPrefab;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            EngineHost.Register(this);
            AttachComponent(new Transform(), false);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfFlag) return false;
                return true;
            }
        }

        public string tag { get { return tagName; } set { tagName = value; } }

        public int layer { get; set; }

        /// <summary>
        /// An undefined tag simply compares false here; Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) { return tagName == tag; }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            EngineHost.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (componentType == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                rect.TakeOver(transform);
                return rect;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component, true);
            return component;
        }

        internal void AttachComponent(Component component, bool refresh)
        {
            component.owner = this;
            components.Add(component);
            if (refresh) EngineHost.Refresh(this);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(this, list);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(transform, list, includeInactive, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(transform, list, includeInactive, false);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            CollectInChildren(transform, results, false, false);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var list = new List<T>();
                Collect(t.gameObject, list);
                if (list.Count > 0) return list[0];
            }
            return default(T);
        }

        static void Collect<T>(GameObject go, List<T> list)
        {
            foreach (var c in go.components)
                if (c is T match && !c.destroyed) list.Add(match);
        }

        static bool CollectInChildren<T>(Transform t, List<T> list, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return false;
            Collect(t.gameObject, list);
            if (firstOnly && list.Count > 0) return true;
            foreach (var child in t.children.ToArray())
                if (CollectInChildren(child, list, includeInactive, firstOnly)) return true;
            return false;
        }
    }
}
