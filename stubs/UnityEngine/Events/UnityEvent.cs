// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent listener lists, invoked for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();

        // Like Unity: the call list is taken before invoking, listeners whose target object was destroyed are skipped.
        protected IEnumerable<T> Calls<T>() where T : Delegate
        {
            foreach (var d in listeners.ToArray())
                if (d != null && !(d.Target is UnityEngine.Object o && o == null)) yield return (T)d;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var c in Calls<UnityAction>()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in Calls<UnityAction<T0>>()) c(arg0); }
    }
}
