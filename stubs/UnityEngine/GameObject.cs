// Stand-in for Unity's engine: GameObject, Component and Behaviour (plain state, headless).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Components live in a plain list per GameObject, and lifecycle calls run at once: SetActive,
    /// AddComponent and the enabled setter call OnActivate or OnDeactivate down the hierarchy
    /// straight away. Behaviour and MonoBehaviour turn these calls into Awake, OnEnable and
    /// OnDisable. Any tag string is accepted here, while Unity throws when a tag is not defined in
    /// the project's tag list.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true, keep;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, true) { }
        internal GameObject(string name, bool rect, bool register)
        {
            this.name = name;
            tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            components.Add(tr);
            if (register) Engine.objects.Add(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && activeSelfField && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (!was && activeInHierarchy) Activate();
            else if (was && !activeInHierarchy) Deactivate();
        }

        // Awake/OnEnable (and the engine parts' own start) for everything that has just become active.
        internal void Activate()
        {
            foreach (var c in components.ToArray())
                if (activeInHierarchy && !c.destroyed) c.OnActivate();
            foreach (var child in tr.childList.ToArray())
                if (child.gameObject.activeInHierarchy) child.gameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (var c in components.ToArray())
                if (!c.destroyed) c.OnDeactivate();
            foreach (var child in tr.childList.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Deactivate();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform)) return tr is RectTransform r ? r : tr = tr.ToRect();
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = AddRaw(componentType);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
            if (activeInHierarchy) c.OnActivate();
            return c;
        }

        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components)
                if (!c.destroyed && c is T t) list.Add(t);
            foreach (var child in go.tr.childList)
                Collect(child.gameObject, includeInactive, list);
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>Calls the method (public or not) on every script of an active object, as Unity does.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed && Engine.Call(b, methodName, value, true)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        internal virtual void OnActivate() { }
        internal virtual void OnDeactivate() { }
        internal virtual void OnDestroyed() { }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        [NonSerialized] internal bool live; // OnEnable has run and OnDisable not yet

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (go == null || !go.activeInHierarchy) return;
                if (value && !live) Enable();
                else if (!value && live) Disable();
            }
        }

        internal override void OnActivate()
        {
            AwakeOnce();
            if (m_Enabled && !live && !destroyed && go.activeInHierarchy) Enable();
        }

        internal override void OnDeactivate() { if (live) Disable(); }
        internal virtual void AwakeOnce() { }
        internal virtual void Enable() => live = true;
        internal virtual void Disable() => live = false;
    }
}
