// Stand-in for UnityEngine.UI.Graphic / MaskableGraphic (uGUI): colour, material, canvas; dirtying the vertices rebuilds the mesh through OnPopulateMesh.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material ??= new Material(); set { m_Material = value; SetMaterialDirty(); } } // never null, as Unity falls back on a default material
        public RectTransform rectTransform => transform as RectTransform;

        // The nearest enabled Canvas up the hierarchy.
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetMaterialDirty() { }

        // Unity rebuilds dirty graphics before rendering; here the rebuild runs at once, for active graphics only.
        public virtual void SetVerticesDirty()
        {
            if (!IsActive()) return;
            OnPopulateMesh(new VertexHelper());
        }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected internal override void OnRectTransformDimensionsChange() { base.OnRectTransformDimensionsChange(); SetVerticesDirty(); }

        // Default mesh: one quad over the rect, in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var rt = rectTransform;
            if (rt == null) return;
            Rect r = rt.rect;
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class MaskableGraphic : Graphic { }
}
