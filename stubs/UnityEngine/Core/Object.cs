// Stand-in for UnityEngine.Object / ScriptableObject / HideFlags (Unity engine): names, "destroyed equals null", Instantiate (clones hierarchies), deferred Destroy, FindObjectOfType.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_nextId;
        int _id;
        internal string _name;
        internal bool _destroyed;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get => this is Component c ? c._go?._name : _name;
            set { if (this is Component c) c._go._name = value; else _name = value; }
        }

        /// <summary>
        /// Numbers an object the first time its ID is asked, counting up from 1 across all objects,
        /// whereas Unity gives each object its ID when it is created.
        /// </summary>
        public int GetInstanceID() => _id != 0 ? _id : (_id = ++s_nextId);
        public override int GetHashCode() => GetInstanceID();
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Unity's rule: a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            if (x is null) return y is null || y._destroyed;
            if (y is null) return x._destroyed;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => exists != null;

        // Deferred to the end of the frame, like Unity.
        public static void Destroy(Object obj) => EngineRuntime.QueueDestroy(obj);

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType(typeof(T)) as T;
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject root in SceneManager.AllRoots())
                foreach (GameObject go in root.Tree(true))
                {
                    if (type.IsInstanceOfType(go)) return go;
                    foreach (Component c in go._components)
                        if (type.IsInstanceOfType(c)) return c;
                }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Placeholders.Clone(original, null, true, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Placeholders.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Placeholders.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Placeholders.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Placeholders.Clone(original, parent, true, position, rotation);
    }

    public class ScriptableObject : Object { }
}
