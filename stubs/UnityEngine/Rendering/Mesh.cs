// Stand-in for UnityEngine.Mesh / MeshFilter / CombineInstance / MeshTopology and UnityEngine.Rendering.IndexFormat (Unity engine): keeps the geometry it is given, real bounds, normals and combining; draws nothing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        List<Vector3> _vertices = new List<Vector3>(), _normals = new List<Vector3>();
        List<Vector4> _tangents = new List<Vector4>();
        List<Vector2> _uv = new List<Vector2>();
        List<Color> _colors = new List<Color>();
        List<int[]> _submeshes = new List<int[]>();
        List<MeshTopology> _topologies = new List<MeshTopology>();

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount => _vertices.Count;

        static List<T> Slice<T>(T[] a, int start, int length) => new List<T>(new System.ArraySegment<T>(a, start, length));

        public void SetVertices(List<Vector3> inVertices) { _vertices = new List<Vector3>(inVertices); }
        public void SetVertices(Vector3[] inVertices, int start, int length) { _vertices = Slice(inVertices, start, length); }
        public void SetNormals(List<Vector3> inNormals) { _normals = new List<Vector3>(inNormals); }
        public void SetNormals(Vector3[] inNormals, int start, int length) { _normals = Slice(inNormals, start, length); }
        public void SetTangents(List<Vector4> inTangents) { _tangents = new List<Vector4>(inTangents); }
        /// <summary>
        /// Only UV channel 0 is kept and calls for other channels are ignored, unlike Unity, which
        /// stores each channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) _uv = new List<Vector2>(uvs); }
        public void SetUVs(int channel, Vector2[] uvs, int start, int length) { if (channel == 0) _uv = Slice(uvs, start, length); }
        public void SetColors(List<Color> inColors) { _colors = new List<Color>(inColors); }
        public void SetColors(Color[] inColors) { _colors = new List<Color>(inColors); }
        public void SetColors(Color[] inColors, int start, int length) { _colors = Slice(inColors, start, length); }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(int[] triangles, int trianglesStart, int trianglesLength, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetIndices(Slice(triangles, trianglesStart, trianglesLength), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);

        /// <summary>
        /// A submesh index past the end grows the submesh list, padding it with empty triangle
        /// submeshes, and indices are not checked against the vertex count; Unity requires
        /// subMeshCount to cover the index and rejects out-of-range indices.
        /// </summary>
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            while (_submeshes.Count <= submesh) { _submeshes.Add(new int[0]); _topologies.Add(MeshTopology.Triangles); }
            var idx = indices.ToArray();
            for (int i = 0; i < idx.Length; i++) idx[i] += baseVertex;
            _submeshes[submesh] = idx;
            _topologies[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear()
        {
            _vertices.Clear(); _normals.Clear(); _tangents.Clear(); _uv.Clear(); _colors.Clear();
            _submeshes.Clear(); _topologies.Clear();
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Count == 0) { bounds = default; return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex gets the normalized sum of the (area-weighted) normals of the triangles using it.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Count];
            for (int s = 0; s < _submeshes.Count; s++)
            {
                if (_topologies[s] != MeshTopology.Triangles) continue;
                var t = _submeshes[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = _vertices[t[i]], b = _vertices[t[i + 1]], c = _vertices[t[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            }
            _normals = new List<Vector3>(n.Length);
            foreach (var v in n) _normals.Add(v.normalized);
        }

        // Merges every instance into one submesh, vertices moved by each instance's matrix.
        public void CombineMeshes(CombineInstance[] combine)
        {
            Clear();
            var tris = new List<int>();
            bool hasN = false, hasUv = false, hasC = false, hasT = false;
            foreach (var ci in combine)
                if (ci.mesh != null)
                {
                    hasN |= ci.mesh._normals.Count > 0; hasUv |= ci.mesh._uv.Count > 0;
                    hasC |= ci.mesh._colors.Count > 0; hasT |= ci.mesh._tangents.Count > 0;
                }
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                int baseV = _vertices.Count, count = m._vertices.Count;
                var mtx = ci.transform;
                for (int i = 0; i < count; i++)
                {
                    _vertices.Add(mtx.MultiplyPoint3x4(m._vertices[i]));
                    if (hasN) _normals.Add(i < m._normals.Count ? mtx.MultiplyVector(m._normals[i]).normalized : Vector3.zero);
                    if (hasUv) _uv.Add(i < m._uv.Count ? m._uv[i] : Vector2.zero);
                    if (hasC) _colors.Add(i < m._colors.Count ? m._colors[i] : Color.white);
                    if (hasT)
                    {
                        Vector4 t = i < m._tangents.Count ? m._tangents[i] : Vector4.zero;
                        Vector3 d = mtx.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
                        _tangents.Add(new Vector4(d.x, d.y, d.z, t.w));
                    }
                }
                // Every submesh of each instance goes in and is read as triangles, whatever its
                // topology; Unity, when merging, takes only the submesh named by the instance's
                // subMeshIndex.
                for (int s = 0; s < m._submeshes.Count; s++)
                    foreach (int idx in m._submeshes[s]) tris.Add(idx + baseV);
            }
            SetIndices(tris, MeshTopology.Triangles, 0);
        }

        /// <summary>
        /// Empty: Unity uploads the data to the GPU here and, when markNoLongerReadable is true,
        /// frees the CPU-side copy.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        internal Mesh Copy()
        {
            var m = new Mesh { indexFormat = indexFormat, bounds = bounds, name = name };
            m._vertices.AddRange(_vertices); m._normals.AddRange(_normals); m._tangents.AddRange(_tangents);
            m._uv.AddRange(_uv); m._colors.AddRange(_colors);
            foreach (var s in _submeshes) m._submeshes.Add((int[])s.Clone());
            m._topologies.AddRange(_topologies);
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;
        int _ownerId; // instance id of the filter whose `mesh` getter made _mesh its own copy (a clone copies the id, not the ownership)

        /// <summary>
        /// A filter with no mesh gets a new empty one here, where Unity's sharedMesh returns null.
        /// </summary>
        public Mesh sharedMesh { get => _mesh ??= new Mesh(); set { _mesh = value; _ownerId = 0; } }
        // Like Unity, reading `mesh` gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (_mesh == null) _mesh = new Mesh();
                else if (_ownerId != GetInstanceID()) _mesh = _mesh.Copy();
                _ownerId = GetInstanceID();
                return _mesh;
            }
            set { _mesh = value; _ownerId = GetInstanceID(); }
        }
    }
}
