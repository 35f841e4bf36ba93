// Stand-in for UnityEngine.Input (Unity engine): keys, mouse position/buttons/wheel as the Player feeds them (SetKey, SetMousePosition, ..., EndFrame).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly List<KeyCode> _down = new List<KeyCode>(), _up = new List<KeyCode>();
        static Vector3 _mousePosition, _mouseDelta;
        static Vector2 _scroll;

        public static Vector3 mousePosition => _mousePosition;
        public static Vector2 mouseScrollDelta => _scroll;
        public static bool anyKeyDown => _down.Count > 0;

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// Any other name gives 0 here, Horizontal and Vertical included; Unity reads keys for the
        /// axes set up in its Input Manager and throws ArgumentException for a name that isn't set
        /// up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Mouse X" => _mouseDelta.x * 0.1f,
            "Mouse Y" => _mouseDelta.y * 0.1f,
            "Mouse ScrollWheel" => _scroll.y * 0.1f,
            _ => 0f
        };

        // Feeding API, used by the Player and the runtime.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && _held.Add(key)) _down.Add(key);
            else if (!down && _held.Remove(key)) _up.Add(key);
        }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetMousePosition(Vector3 screenPos) { _mouseDelta += screenPos - _mousePosition; _mousePosition = screenPos; }
        public static void AddScroll(Vector2 delta) { _scroll += delta; }
        public static IEnumerable<KeyCode> GetKeysDownThisFrame() => _down.ToArray();
        public static IEnumerable<KeyCode> GetKeysUpThisFrame() => _up.ToArray();
        public static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            _scroll = Vector2.zero;
            _mouseDelta = Vector3.zero;
        }
    }
}
