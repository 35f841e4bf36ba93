// Stand-in for UnityEngine.UI.VertexHelper (uGUI): keeps the vertices and triangles a graphic builds.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        public readonly List<Vector3> positions = new List<Vector3>();
        public readonly List<Color32> colors = new List<Color32>();
        public readonly List<Vector4> uv0s = new List<Vector4>();
        public readonly List<int> indices = new List<int>();

        public int currentVertCount => positions.Count;

        public void Clear() { positions.Clear(); colors.Clear(); uv0s.Clear(); indices.Clear(); }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            positions.Add(position);
            colors.Add(color);
            uv0s.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }

        public void Dispose() { }
    }
}
