// Stand-in for UnityEngine.UI.VertexHelper (uGUI): keeps the vertices a graphic builds.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public readonly List<Vector3> positions = new List<Vector3>();

        public int currentVertCount => positions.Count;

        public void Clear() { positions.Clear(); }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) { positions.Add(position); }

        public void AddTriangle(int idx0, int idx1, int idx2) { }
    }
}
