// Stand-in for UnityEngine.Renderer / MeshRenderer / LineRenderer / TrailRenderer / Collider / BoxCollider / Animator (Unity engine): keep the state they are given; nothing is drawn, simulated or animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material _material;
        int _ownerId; // instance id of the renderer whose `material` getter made _material its own copy (a clone copies the id, not the ownership)

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => _material ??= new Material(); set { _material = value; _ownerId = 0; } }
        // Like Unity, reading `material` gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (_material == null) _material = new Material();
                else if (_ownerId != GetInstanceID()) _material = new Material(_material);
                _ownerId = GetInstanceID();
                return _material;
            }
            set { _material = value; _ownerId = GetInstanceID(); }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] _positions = { Vector3.zero, Vector3.forward };    // as Unity makes it

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, value); }
        public Vector3 GetPosition(int index) => _positions[index];
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < _positions.Length; i++) _positions[i] = positions[i]; }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        public float speed { get; set; } = 1f;
        public void SetBool(string name, bool value) => _bools[name] = value;
    }
}
