// Stand-in for UnityEngine.Component / Behaviour / MonoBehaviour (Unity engine): forwarding to the GameObject, enabled state, coroutines; messages are sent by EngineRuntime.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal static GameObject s_pendingGo;   // the object a component is being created on (set around its constructor)
        internal GameObject _go;

        public Component() { _go = s_pendingGo; }

        public GameObject gameObject => _go;
        public Transform transform => _go?._transform;

        /// <summary>
        /// Unity returns null when no such component is attached, but this forwards to the stub
        /// GameObject, which adds a blank one on a placeholder object.
        /// </summary>
        public T GetComponent<T>() => _go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _go.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) EngineRuntime.Refresh(mb);
            }
        }

        public bool isActiveAndEnabled => _enabled && _go != null && _go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _onEnabled;
        internal MethodInfo[] _messages;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => routine.Stop();
    }
}
