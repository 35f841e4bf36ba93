// Stand-in for UnityEngine.Material / MaterialPropertyType (Unity engine): keeps the properties and keywords it is given and hands them back; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MaterialPropertyType { Float = 0, Int = 1, Vector = 2, Matrix = 3, Texture = 4 }

    public class Material : Object
    {
        Dictionary<string, object> _props = new Dictionary<string, object>();
        HashSet<string> _keywords = new HashSet<string>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            _props = new Dictionary<string, object>(source._props);
            _keywords = new HashSet<string>(source._keywords);
        }

        T Get<T>(string name, T fallback = default) => _props.TryGetValue(name, out var v) && v is T t ? t : fallback;

        public Color color { get => Get("_Color", Color.white); set => _props["_Color"] = value; }
        public Texture mainTexture { get => Get<Texture>("_MainTex"); set => _props["_MainTex"] = value; }
        /// <summary>
        /// Offset and scale are kept under keys of their own, so GetVector of the main texture's
        /// _ST vector does not see them, unlike Unity, which stores both in that one vector.
        /// </summary>
        public Vector2 mainTextureOffset { get => Get("_MainTex_ST_Offset", Vector2.zero); set => _props["_MainTex_ST_Offset"] = value; }
        public Vector2 mainTextureScale { get => Get("_MainTex_ST_Scale", Vector2.one); set => _props["_MainTex_ST_Scale"] = value; }

        public void SetColor(string name, Color value) => _props[name] = value;
        public void SetFloat(string name, float value) => _props[name] = value;
        public void SetInt(string name, int value) => _props[name] = value;
        public void SetVector(string name, Vector4 value) => _props[name] = value;
        public void SetMatrix(string name, Matrix4x4 value) => _props[name] = value;
        public void SetTexture(string name, Texture value) => _props[name] = value;

        public float GetFloat(string name) => _props.TryGetValue(name, out var v) && v is int i ? i : Get<float>(name);
        public int GetInt(string name) => _props.TryGetValue(name, out var v) && v is float f ? (int)f : Get<int>(name);
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);
        public Texture GetTexture(string name) => Get<Texture>(name);

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);

        /// <summary>
        /// Always true and nothing is bound; in Unity it activates the pass for rendering and can
        /// return false.
        /// </summary>
        public bool SetPass(int pass) => true;
    }
}
