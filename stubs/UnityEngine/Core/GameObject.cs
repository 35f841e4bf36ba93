// Stand-in for UnityEngine.GameObject (Unity engine): real hierarchy, activation with OnEnable/OnDisable, components; a placeholder answers GetComponent<T> with a blank T.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal Transform _transform;
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _placeholder;   // stands for missing scene/prefab content: missing components and children are made on demand
        internal bool _asset;         // a prefab asset (Resources): never live, only cloned
        internal SceneData _scene;    // for root objects

        public GameObject(string name) : this(name, false) { SceneManager.AddRoot(this, null); }

        internal GameObject(string name, bool rect)
        {
            _name = name;
            _transform = (Transform)AttachNew(rect ? typeof(RectTransform) : typeof(Transform));
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy
            => !_destroyed && _activeSelf && (_transform._parent != null ? _transform._parent._go.activeInHierarchy : !_asset);

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            _activeSelf = value;
            EngineRuntime.RefreshTree(this);
        }

        // Scene objects the scenes would hold are missing: a name not found stands for such an object, and a placeholder is made.
        public static GameObject Find(string name)
        {
            foreach (GameObject root in SceneManager.AllRoots())
                foreach (GameObject go in root.Tree(true))
                    if (go._name == name) return go;
            var ph = new GameObject(name, true) { _placeholder = true };
            SceneManager.AddRoot(ph, SceneManager.s_placeholders);
            return ph;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => AddComponentInternal(componentType, false, 0);

        public T GetComponent<T>() => Get(typeof(T), true) is T c ? c : default;
        public bool TryGetComponent<T>(out T component) { component = Get(typeof(T), false) is T c ? c : default; return component != null; }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in _components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (GameObject go in Tree(!includeInactive))
                foreach (Component c in go._components)
                    if (c is T t) return t;
            return _placeholder ? GetComponent<T>() : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (GameObject go in Tree(!includeInactive))
                foreach (Component c in go._components)
                    if (c is T t) list.Add(t);
            return list.ToArray();
        }

        // ---- internals -------------------------------------------------------------------------------

        internal Component Get(Type type, bool onDemand)
        {
            foreach (Component c in _components)
                if (type.IsInstanceOfType(c)) return c;
            if (!onDemand || !_placeholder || _destroyed || type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) return null;
            return AddComponentInternal(type, true, 1);
        }

        // This object and its descendants, parents first; activeOnly skips inactive objects and their subtrees.
        internal List<GameObject> Tree(bool activeOnly)
        {
            var list = new List<GameObject>();
            if (!activeOnly || activeInHierarchy) Collect(list, activeOnly);
            return list;
        }

        void Collect(List<GameObject> list, bool activeOnly)
        {
            list.Add(this);
            foreach (Transform child in _transform._children)
                if (!activeOnly || child._go._activeSelf) child._go.Collect(list, activeOnly);
        }

        // Creates a component on this object without any engine message; its constructor may already use gameObject.
        internal Component AttachNew(Type type)
        {
            GameObject prev = Component.s_pendingGo;
            Component.s_pendingGo = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Component.s_pendingGo = prev; }
            c._go = this;
            _components.Add(c);
            return c;
        }

        // AddComponent: required components first, UI components get a RectTransform, scene-wired fields filled
        // (fill), then Awake/OnEnable if the object is active - after the fields' own placeholders are made.
        internal Component AddComponentInternal(Type type, bool fill, int depth)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) EnsureRect();
                return _transform;
            }
            EngineRuntime.Suspend();
            try
            {
                foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                    if (rc.m_Type0 != null && Get(rc.m_Type0, false) == null) AddComponentInternal(rc.m_Type0, fill, depth);
                Component c = AttachNew(type);
                if (c is UIBehaviour || c is Canvas || c is CanvasGroup) EnsureRect();
                if (fill) Placeholders.Fill(c, depth);
                if (c is MonoBehaviour mb) EngineRuntime.Refresh(mb);
                return c;
            }
            finally { EngineRuntime.Resume(); }
        }

        // Unity swaps the Transform for a RectTransform when a UI component is added.
        internal void EnsureRect()
        {
            if (_transform is RectTransform) return;
            Transform old = _transform;
            var rt = (RectTransform)AttachNew(typeof(RectTransform));
            _components.RemoveAt(_components.Count - 1);
            _components[0] = rt;
            _transform = rt;
            rt._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            rt._children.AddRange(old._children);
            foreach (Transform ch in rt._children) ch._parent = rt;
            rt._lr = old._lr;
            rt._ls = old._ls;
            rt.LP = old._lp;
            old._destroyed = true;
        }
    }
}
