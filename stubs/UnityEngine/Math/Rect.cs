// Stand-in for UnityEngine.Rect / RectInt / RectOffset (Unity engine): real geometry, only the members the game calls.
using System;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        float _x, _y, _w, _h;
        public Rect(float x, float y, float width, float height) { _x = x; _y = y; _w = width; _h = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        public float x { get => _x; set => _x = value; }
        public float y { get => _y; set => _y = value; }
        public float width { get => _w; set => _w = value; }
        public float height { get => _h; set => _h = value; }
        public Vector2 size { get => new Vector2(_w, _h); set { _w = value.x; _h = value.y; } }
        public Vector2 min => new Vector2(xMin, yMin);
        public float xMin { get => _x; set { float xm = xMax; _x = value; _w = xm - _x; } }
        public float yMin { get => _y; set { float ym = yMax; _y = value; _h = ym - _y; } }
        public float xMax { get => _w + _x; set => _w = value - _x; }
        public float yMax { get => _h + _y; set => _h = value - _y; }

        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public bool Contains(Vector3 p) => Contains((Vector2)p);
        public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;

        public bool Equals(Rect o) => _x == o._x && _y == o._y && _w == o._w && _h == o._h;
        public override bool Equals(object o) => o is Rect r && Equals(r);
        /// <summary>
        /// HashCode.Combine is seeded once per process, so this hash changes from run to run.
        /// Unity's Rect hash depends only on the four field values; the same holds for RectInt
        /// below.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(_x, _y, _w, _h);
        public override string ToString() => $"(x:{_x:F2}, y:{_y:F2}, width:{_w:F2}, height:{_h:F2})";
    }

    public struct RectInt : IEquatable<RectInt>
    {
        int _x, _y, _w, _h;
        public RectInt(int xMin, int yMin, int width, int height) { _x = xMin; _y = yMin; _w = width; _h = height; }

        public int x { get => _x; set => _x = value; }
        public int y { get => _y; set => _y = value; }
        public int width { get => _w; set => _w = value; }
        public int height { get => _h; set => _h = value; }
        public int xMin { get => Math.Min(_x, _x + _w); set { int xm = xMax; _x = value; _w = xm - _x; } }
        public int yMin { get => Math.Min(_y, _y + _h); set { int ym = yMax; _y = value; _h = ym - _y; } }
        public int xMax { get => Math.Max(_x, _x + _w); set => _w = value - _x; }
        public int yMax { get => Math.Max(_y, _y + _h); set => _h = value - _y; }
        public Vector2Int min { get => new Vector2Int(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        public Vector2Int max { get => new Vector2Int(xMax, yMax); set { xMax = value.x; yMax = value.y; } }

        public bool Contains(Vector2Int p) => p.x >= xMin && p.y >= yMin && p.x < xMax && p.y < yMax;

        public bool Equals(RectInt o) => _x == o._x && _y == o._y && _w == o._w && _h == o._h;
        public override bool Equals(object o) => o is RectInt r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(_x, _y, _w, _h);
        public override string ToString() => $"(x:{_x}, y:{_y}, width:{_w}, height:{_h})";
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
        public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
    }
}
