// Stand-in for UnityEngine.Resources (Unity engine): the art is missing, so Load answers a blank placeholder asset of the asked type (the same one for the same path).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_loaded.TryGetValue((path, systemTypeInstance), out Object o) && o != null) return o;
            o = Placeholders.CreateAsset(systemTypeInstance, path.Substring(path.LastIndexOf('/') + 1));
            s_loaded[(path, systemTypeInstance)] = o;
            return o;
        }

        public static T[] LoadAll<T>(string path) where T : Object => new T[0];

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}
