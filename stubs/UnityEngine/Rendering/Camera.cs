// Stand-in for UnityEngine.Camera / Light / LightShadows / RenderSettings / GL (Unity engine): the camera's projections are computed for real from its transform and field of view; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)Screen.width / Screen.height;

        static readonly List<Camera> s_all = new List<Camera>();
        public Camera() { s_all.Add(this); }

        // Unity's main camera is the one tagged MainCamera; tags don't exist here, so it is the active, enabled camera
        // on a GameObject named "Main Camera" (Unity's name for it). The scenes are not written: if there is none,
        // GameObject.Find makes that object as a placeholder, which answers GetComponent<Camera> with a blank camera.
        public static Camera main
        {
            get
            {
                s_all.RemoveAll(c => c == null);
                foreach (Camera c in s_all)
                    if (c.isActiveAndEnabled && c.name == "Main Camera") return c;
                return GameObject.Find("Main Camera").GetComponent<Camera>();
            }
        }

        // Camera-local coordinates: x right, y up, z along the view direction (world units).
        Vector3 ToLocal(Vector3 p)
        {
            Transform t = transform;
            Vector3 d = p - t.position;
            return new Vector3(Vector3.Dot(d, t.right), Vector3.Dot(d, t.up), Vector3.Dot(d, t.forward));
        }
        Vector3 ToWorld(Vector3 l) { Transform t = transform; return t.position + t.right * l.x + t.up * l.y + t.forward * l.z; }
        float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = ToLocal(position);
            float h = TanHalfFov * l.z, w = h * aspect;
            return new Vector3(0.5f + 0.5f * l.x / w, 0.5f + 0.5f * l.y / h, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        Vector3 ViewportToWorld(Vector3 position)
        {
            float h = TanHalfFov * position.z, w = h * aspect;
            return ToWorld(new Vector3((position.x * 2f - 1f) * w, (position.y * 2f - 1f) * h, position.z));
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
            => ViewportToWorld(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        // The ray starts on the near plane and points away from the camera's position.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }
    }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Light : Behaviour
    {
        public LightShadows shadows { get; set; }
    }

    public sealed class RenderSettings : Object
    {
        public static bool fog { get; set; }
        public static Material skybox { get; set; } = new Material(); // the scene's skybox: blank
    }

    public sealed class GL
    {
        public const int TRIANGLES = 4;
        public const int QUADS = 7;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void LoadOrtho() { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
    }
}
