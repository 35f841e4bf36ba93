// Stand-in for Unity's scene/prefab serialization (Unity engine): blank placeholders for what a scene would have wired, and Instantiate's cloning with its field copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Placeholders
    {
        const int MaxDepth = 6, WiredArrayLength = 4;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Stubs = typeof(Object).Assembly, CoreLib = typeof(object).Assembly;

        static bool IsGame(Type t) => t.Assembly != Stubs && t.Assembly != CoreLib;

        // What Unity serializes of a game class: public or [SerializeField] fields, not readonly, not [NonSerialized].
        static bool IsSerialized(FieldInfo f)
            => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        internal static Object Blank(Type type)
        {
            var o = (Object)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type));
            return o;
        }

        // Resources.Load: a prefab asset (never live) - a placeholder GameObject, or one carrying just the asked component
        // (so that root scans of a scene don't find made-up components on its clones) - or a blank asset of the asked type.
        internal static Object CreateAsset(Type type, string name)
        {
            if (type.IsAbstract) return null;
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                Object o = Blank(type);
                o._name = name;
                return o;
            }
            var go = new GameObject(name, true) { _placeholder = type == typeof(GameObject), _asset = true };
            return type == typeof(GameObject) ? go : go.AddComponentInternal(type, true, 1);
        }

        // Each wired object sits in a container of its own under its owner, as in a scene (code that clears the siblings
        // of a template object then clears nothing else).
        internal static GameObject NewChild(GameObject owner, string name)
        {
            var holder = new GameObject(name + " container", true) { _placeholder = true };
            holder._transform.AttachTo(owner._transform);
            var go = new GameObject(name, true) { _placeholder = true };
            go._transform.AttachTo(holder._transform);
            return go;
        }

        // Fills the fields a scene would have wired (declared by game classes), before the component's Awake.
        internal static void Fill(Component c, int depth) => FillFields(c, c.GetType(), c._go, depth);

        static void FillFields(object target, Type type, GameObject owner, int depth)
        {
            if (!(target is Component))     // a panel class's widgets sit under its root object (its first GameObject field), as in a scene
            {
                FieldInfo root = null;
                for (Type t = type; t != null && IsGame(t); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Fields))
                        if (f.FieldType == typeof(GameObject) && IsSerialized(f)) { root = f; break; }
                if (root != null)
                {
                    owner = (GameObject)root.GetValue(target) ?? NewChild(owner, root.Name);
                    root.SetValue(target, owner);
                }
            }
            for (Type t = type; t != null && IsGame(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!IsSerialized(f)) continue;
                    object v = f.GetValue(target);
                    if (v == null) v = Make(f.FieldType, f.Name, owner, depth);
                    else if (IsGame(f.FieldType) && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && depth < MaxDepth)
                        FillFields(v, f.FieldType, owner, depth + 1);   // boxed struct (set back below) or instance made by the field's initialiser
                    else continue;
                    if (v != null) f.SetValue(target, v);
                }
        }

        static object Make(Type ft, string name, GameObject owner, int depth)
        {
            if (ft == typeof(GameObject)) return NewChild(owner, name);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract || depth >= MaxDepth) return null;
                GameObject child = NewChild(owner, name);
                if (typeof(Transform).IsAssignableFrom(ft)) return child._transform;
                Component made = child.AddComponentInternal(ft, true, depth + 1);
                if (made is UI.ToggleGroup group)   // a scene holds a group's toggles as its children: a few blank ones (the code indexes them)
                    for (int i = 0; i < WiredArrayLength; i++)
                    {
                        var toggle = new GameObject(name + i, true) { _placeholder = true };
                        toggle._transform.AttachTo(child._transform);
                        ((UI.Toggle)toggle.AddComponentInternal(typeof(UI.Toggle), true, depth + 1)).group = group;
                    }
                return made;
            }
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract) return null;
                Object o = Blank(ft);
                o._name = name;
                return o;
            }
            if (ft.IsArray)     // arrays of scene references hold a few blank ones (the code indexes them), other arrays stay empty
            {
                Type et = ft.GetElementType();
                Array a = Array.CreateInstance(et, typeof(Object).IsAssignableFrom(et) && !et.IsAbstract ? WiredArrayLength : 0);
                for (int i = 0; i < a.Length; i++) a.SetValue(Make(et, name + i, owner, depth), i);
                return a;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))  // lists likewise
            {
                var list = (IList)Activator.CreateInstance(ft);
                Type et = ft.GetGenericArguments()[0];
                if (typeof(Object).IsAssignableFrom(et) && !et.IsAbstract)
                    for (int i = 0; i < WiredArrayLength; i++) list.Add(Make(et, name + i, owner, depth));
                return list;
            }
            if (!ft.IsClass || ft.IsAbstract || typeof(Delegate).IsAssignableFrom(ft)) return null;
            if (IsGame(ft) && ft.IsDefined(typeof(SerializableAttribute), false))
            {
                if (depth >= MaxDepth || ft.GetConstructor(Type.EmptyTypes) == null) return null;
                object o = Activator.CreateInstance(ft);
                FillFields(o, ft, owner, depth + 1);
                return o;
            }
            // Unity's own serializable classes (UnityEvent, AnimationCurve, Gradient...) are never null in a loaded scene.
            if (ft.Assembly != Stubs || ft.Namespace == null || !ft.Namespace.StartsWith("UnityEngine")) return null;
            if (ft.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(ft);
            foreach (ConstructorInfo c in ft.GetConstructors())   // e.g. AnimationCurve(params Keyframe[] keys)
            {
                ParameterInfo[] ps = c.GetParameters();
                if (ps.Length == 1 && ps[0].IsDefined(typeof(ParamArrayAttribute), false))
                    return c.Invoke(new object[] { Array.CreateInstance(ps[0].ParameterType.GetElementType(), 0) });
            }
            return null;
        }

        // ---- Instantiate ----------------------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?._go;
            if (src == null)
            {
                Object o = Blank(original.GetType());
                CopyFields(original, o, null);
                o._name = original._name + "(Clone)";
                o.hideFlags = original.hideFlags;
                return o;
            }

            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(src, map);
            root._name = src._name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);

            // Built inactive, placed, then activated: Awake/OnEnable run on the whole clone, parents first.
            bool active = root._activeSelf;
            root._activeSelf = false;
            Transform rt = root._transform;
            Vector3 wp = src._transform.position;
            Quaternion wr = src._transform.rotation;
            if (parent != null) rt.AttachTo(parent);
            else SceneManager.AddRoot(root, null);
            if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
            else if (parent == null || worldPositionStays) { rt.position = wp; rt.rotation = wr; }
            root.SetActive(active);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            Transform st = src._transform;
            var go = new GameObject(src._name, st is RectTransform) { _activeSelf = src._activeSelf, _placeholder = src._placeholder, hideFlags = src.hideFlags };
            Transform t = go._transform;
            map[src] = go;
            map[st] = t;
            t._lp = st._lp;
            t._lr = st._lr;
            t._ls = st._ls;
            if (st is RectTransform sr && t is RectTransform r)
            {
                r._anchorMin = sr._anchorMin; r._anchorMax = sr._anchorMax; r._pivot = sr._pivot;
                r._sizeDelta = sr._sizeDelta; r._anchoredPosition = sr._anchoredPosition;
            }
            foreach (Component c in src._components)
                if (!(c is Transform)) map[c] = go.AttachNew(c.GetType());
            foreach (Transform child in st._children)
                CloneTree(child._go, map)._transform.AttachTo(t);
            return go;
        }

        // Like Unity's serialization round trip: game classes copy their serialized fields, the stand-ins all their state;
        // references into the cloned hierarchy point to the clones; events and delegates are not carried over.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst)._enabled = sb._enabled;
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) continue;
                bool all = t.Assembly == Stubs;
                if (!all && !IsGame(t)) continue;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!all && !IsSerialized(f)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
            if (v is Array a)
            {
                var n = (Array)a.Clone();
                Type et = t.GetElementType();
                if (!et.IsValueType || IsGame(et))
                    for (int i = 0; i < n.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) n.Add(CopyValue(x, map, depth + 1));
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var n = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v) n[e.Key] = CopyValue(e.Value, map, depth + 1);
                return n;
            }
            if (IsGame(t) && t.IsDefined(typeof(SerializableAttribute), false))
            {
                object n = t.IsValueType || t.GetConstructor(Type.EmptyTypes) == null ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t);
                for (Type bt = t; bt != null && IsGame(bt); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(Fields))
                        if (IsSerialized(f)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }
    }
}
