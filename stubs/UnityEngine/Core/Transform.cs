// Stand-in for UnityEngine.Transform / Space (Unity engine): real parent/children hierarchy and local/world position, rotation, scale math.
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _lp;
        internal Quaternion _lr = Quaternion.identity;
        internal Vector3 _ls = Vector3.one;

        // Local position; a RectTransform derives it from its anchors.
        internal virtual Vector3 LP { get => _lp; set => _lp = value; }

        public Vector3 localPosition { get => LP; set => LP = value; }
        public Vector3 localScale { get => _ls; set => _ls = value; }
        public Vector3 localEulerAngles { get => _lr.eulerAngles; set => _lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => _parent == null ? LP : _parent.TransformPoint(LP);
            set => LP = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _lr : _parent.rotation * _lr;
            set => _lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? _ls : Vector3.Scale(_parent.lossyScale, _ls);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value, Vector3.up); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = _lr * Vector3.Scale(_ls, p) + LP;
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(_lr) * ((_parent == null ? p : _parent.InverseTransformPoint(p)) - LP);
            return new Vector3(Div(v.x, _ls.x), Div(v.y, _ls.y), Div(v.z, _ls.z));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void Translate(Vector3 translation) => position += TransformDirection(translation);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) _lr = _lr * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) _lr = _lr * q;
            else rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ------------------------------------------------------------------------------

        public Transform parent { get => _parent; set => SetParent(value, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent || parent == this || (parent != null && parent.IsChildOf(this))) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool wasActive = _go.activeInHierarchy;
            SceneData scene = Root()._go._scene;
            Detach();
            if (parent != null) AttachTo(parent);
            else SceneManager.AddRoot(_go, scene);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
                _ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (wasActive != _go.activeInHierarchy) EngineRuntime.RefreshTree(_go);
        }

        internal void AttachTo(Transform parent)
        {
            _parent = parent;
            parent._children.Add(this);
        }

        internal void Detach()
        {
            if (_parent != null) _parent._children.Remove(this);
            else _go._scene?.roots.Remove(_go);
            _parent = null;
            _go._scene = null;
        }

        internal Transform Root()
        {
            Transform t = this;
            while (t._parent != null) t = t._parent;
            return t;
        }

        public int childCount => _children.Count;

        public Transform GetChild(int index)
        {
            // On a placeholder an index past the end adds a container per step, as NewChild builds
            // them, until the index exists, so the child answered is a container; on other objects
            // the list throws, and Unity throws for an out-of-range index.
            while (_go._placeholder && index >= _children.Count)
                Placeholders.NewChild(_go, "Child" + _children.Count);
            return _children[index];
        }

        // Path of child names separated by '/'; a placeholder makes the missing children.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t._children)
                    if (c._go._name == part) { next = c; break; }
                if (next == null && t._go._placeholder)     // made by an earlier Find: the same child again
                    foreach (Transform c in t._children)
                        if (c._go._name == part + " container" && c._children.Count > 0 && c._children[0]._go._name == part) { next = c._children[0]; break; }
                if (next == null)
                {
                    if (!t._go._placeholder) return null;
                    next = Placeholders.NewChild(t._go, part).transform;
                }
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == parent) return true;
            return false;
        }

        public int GetSiblingIndex() => _parent != null ? _parent._children.IndexOf(this) : _go._scene?.roots.IndexOf(_go) ?? 0;

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here, whereas Unity reorders root objects among their
            // scene's roots; SetAsLastSibling on a root therefore does nothing either.
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }
}
