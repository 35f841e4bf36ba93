// Stand-in for UnityEngine.RectTransform / RectTransformUtility (Unity engine): anchors, pivot, size and rect computed from the parent rect, plainly.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        static readonly Vector2 Half = new Vector2(0.5f, 0.5f);
        internal Vector2 _anchorMin = Half, _anchorMax = Half, _pivot = Half, _sizeDelta = new Vector2(100f, 100f), _anchoredPosition;

        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
        public Vector2 anchorMin { get => _anchorMin; set { _anchorMin = value; DimensionsChanged(); } }
        public Vector2 anchorMax { get => _anchorMax; set { _anchorMax = value; DimensionsChanged(); } }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set { if (value == _sizeDelta) return; _sizeDelta = value; DimensionsChanged(); }
        }

        public Rect rect
        {
            get
            {
                Vector2 s = _sizeDelta + ParentSize() * (_anchorMax - _anchorMin);
                return new Rect(-_pivot.x * s.x, -_pivot.y * s.y, s.x, s.y);
            }
        }

        public Vector2 offsetMax
        {
            get => _anchoredPosition + _sizeDelta * (Vector2.one - _pivot);
            set
            {
                Vector2 o = value - offsetMax;
                _sizeDelta = _sizeDelta + o;
                _anchoredPosition = _anchoredPosition + o * _pivot;
                DimensionsChanged();
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize(), sd = _sizeDelta;
            if (axis == Axis.Horizontal) sd.x = size - ps.x * (_anchorMax.x - _anchorMin.x);
            else sd.y = size - ps.y * (_anchorMax.y - _anchorMin.y);
            sizeDelta = sd;
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // No check on the array: a null array or one shorter than four throws here, whereas
            // Unity logs an error and returns without writing corners.
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        Vector2 ParentSize() => _parent is RectTransform p ? p.rect.size : Vector2.zero;

        // The point of the parent rect the anchors (weighted by the pivot) refer to.
        Vector2 AnchorReference()
        {
            if (!(_parent is RectTransform p)) return Vector2.zero;
            Rect r = p.rect;
            return r.min + r.size * (_anchorMin + (_anchorMax - _anchorMin) * _pivot);
        }

        internal override Vector3 LP
        {
            get { Vector2 v = AnchorReference() + _anchoredPosition; return new Vector3(v.x, v.y, _lp.z); }
            set { _anchoredPosition = new Vector2(value.x, value.y) - AnchorReference(); _lp.z = value.z; }
        }

        // Unity tells the UI components of a resized rect, and of the children stretched with it.
        void DimensionsChanged()
        {
            foreach (Component c in _go._components.ToArray())
                if (c is UIBehaviour u && u.isActiveAndEnabled) u.OnRectTransformDimensionsChange();
            foreach (Transform ch in _children.ToArray())
                if (ch is RectTransform r && (r._anchorMin.x != r._anchorMax.x || r._anchorMin.y != r._anchorMax.y)) r.DimensionsChanged();
        }
    }

    public static class RectTransformUtility
    {
        // UI is laid out in screen pixels (overlay canvases), so the screen point is taken in the rect's plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera is ignored and the answer is always true, whereas Unity, given a camera,
            // casts a ray from it to the rect's plane and returns false when that plane is missed.
            Vector3 l = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(l.x, l.y);
            return true;
        }
    }
}
