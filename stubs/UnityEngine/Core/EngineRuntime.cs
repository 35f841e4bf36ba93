// Stand-in for the Unity player loop (Unity engine): sends the MonoBehaviour messages (by reflection), runs frames and coroutines, destroys at the end of the frame.
// Public API used by the Player: SetPaths, SetBuildScenes, RunFrame, QuitRequested, Shutdown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineRuntime
    {
        /// <summary>
        /// Unlike Unity, only these messages are ever sent; FixedUpdate, physics and other
        /// callbacks are never looked up.
        /// </summary>
        enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnRenderObject, OnGUI, OnDisable, OnDestroy, OnApplicationQuit }

        static readonly string[] MsgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();
        static readonly List<MonoBehaviour> s_live = new List<MonoBehaviour>();      // awoken, in order
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly List<MonoBehaviour> s_pending = new List<MonoBehaviour>();
        static int s_suspended;

        public static bool QuitRequested => Application.s_quitRequested;

        public static void SetPaths(string dataPath, string persistentDataPath, string streamingAssetsPath)
        {
            Application.s_dataPath = dataPath;
            Application.s_persistentDataPath = persistentDataPath;
            Application.s_streamingAssetsPath = streamingAssetsPath;
        }

        // Scene i of the build list: a root GameObject named `name` carrying `components` (loaded with SceneManager.LoadScene).
        public static void SetBuildScenes(IList<(string name, Type[] components)> scenes)
        {
            SceneManager.s_build = scenes;
            Application.s_quitRequested = false;
        }

        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            foreach (MonoBehaviour b in s_live.ToArray())
                if (!b._started && b.isActiveAndEnabled && !b._destroyed)
                {
                    b._started = true;
                    Call(b, Msg.Start);
                }
            Send(Msg.Update);
            Coroutine.ResumeAll(false);
            Send(Msg.LateUpdate);
            Send(Msg.OnRenderObject);

            var gui = s_live.FindAll(b => Messages(b)[(int)Msg.OnGUI] != null);
            if (gui.Count > 0)
            {
                var mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                // Unlike Unity, no Layout or mouse events reach OnGUI: only this frame's key
                // presses and releases, then one Repaint.
                foreach (KeyCode k in Input.GetKeysDownThisFrame()) SendGUI(gui, new Event { type = EventType.KeyDown, keyCode = k, mousePosition = mouse });
                foreach (KeyCode k in Input.GetKeysUpThisFrame()) SendGUI(gui, new Event { type = EventType.KeyUp, keyCode = k, mousePosition = mouse });
                SendGUI(gui, new Event { type = EventType.Repaint, mousePosition = mouse });
            }

            Coroutine.ResumeAll(true);
            ProcessDestroyQueue();
            Input.EndFrame();
        }

        // OnApplicationQuit to every live behaviour, then OnDisable / OnDestroy; the scenes are cleared.
        public static void Shutdown()
        {
            MonoBehaviour[] live = s_live.ToArray();
            foreach (MonoBehaviour b in live) if (!b._destroyed) Call(b, Msg.OnApplicationQuit);
            foreach (MonoBehaviour b in live)
                if (!b._destroyed && b._onEnabled) { b._onEnabled = false; Call(b, Msg.OnDisable); }
            foreach (MonoBehaviour b in live) if (!b._destroyed) Call(b, Msg.OnDestroy);
            foreach (GameObject root in SceneManager.AllRoots())
                foreach (GameObject go in root.Tree(false))
                {
                    go._destroyed = true;
                    foreach (Component c in go._components) c._destroyed = true;
                }
            Coroutine.Clear();
            s_live.Clear();
            s_destroyQueue.Clear();
            SceneManager.Clear();
        }

        // ---- messages -------------------------------------------------------------------------------

        static MethodInfo[] Messages(MonoBehaviour b)
        {
            if (b._messages != null) return b._messages;
            Type type = b.GetType();
            if (!s_messages.TryGetValue(type, out MethodInfo[] found))
            {
                found = new MethodInfo[MsgNames.Length];
                for (int i = 0; i < found.Length; i++)
                    for (Type t = type; t != typeof(MonoBehaviour) && found[i] == null; t = t.BaseType)
                        found[i] = t.GetMethod(MsgNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_messages[type] = found;
            }
            return b._messages = found;
        }

        // Like Unity, an exception in a message is logged and the game goes on.
        static void Call(MonoBehaviour b, Msg msg)
        {
            MethodInfo m = Messages(b)[(int)msg];
            if (m == null) return;
            try
            {
                object r = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
                // A message returning IEnumerator always starts a coroutine here; Unity allows
                // that for Start but rejects it for Awake, Update and the like.
                if (r is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Send(Msg msg)
        {
            foreach (MonoBehaviour b in s_live.ToArray())
                if (b._started && !b._destroyed && b.isActiveAndEnabled) Call(b, msg);
        }

        static void SendGUI(List<MonoBehaviour> gui, Event e)
        {
            Event.current = e;
            foreach (MonoBehaviour b in gui)
                if (b._started && !b._destroyed && b.isActiveAndEnabled) Call(b, Msg.OnGUI);
        }

        // Brings a behaviour's messages in line with its state: Awake once its object is active, OnEnable/OnDisable as
        // "active and enabled" changes; deactivation stops its coroutines. While suspended, behaviours wait in order.
        internal static void Refresh(MonoBehaviour b)
        {
            if (b._destroyed || b._go == null) return;
            if (s_suspended > 0)
            {
                if (!s_pending.Contains(b)) s_pending.Add(b);
                return;
            }
            bool active = b._go.activeInHierarchy;
            if (active && !b._awoken)
            {
                b._awoken = true;
                s_live.Add(b);
                Call(b, Msg.Awake);
                if (b._destroyed) return;
                active = b._go.activeInHierarchy;
            }
            bool on = active && b._enabled;
            if (on != b._onEnabled)
            {
                b._onEnabled = on;
                Call(b, on ? Msg.OnEnable : Msg.OnDisable);
            }
            if (!active && b._awoken) Coroutine.StopAll(b);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (GameObject g in go.Tree(false))
                foreach (Component c in g._components.ToArray())
                    if (c is MonoBehaviour b) Refresh(b);
        }

        internal static void Suspend() => s_suspended++;

        internal static void Resume()
        {
            if (--s_suspended > 0) return;
            while (s_pending.Count > 0)
            {
                MonoBehaviour[] list = s_pending.ToArray();
                s_pending.Clear();
                foreach (MonoBehaviour b in list) Refresh(b);
            }
        }

        // ---- destruction ----------------------------------------------------------------------------

        internal static void QueueDestroy(Object o)
        {
            if (o != null) s_destroyQueue.Add(o);
        }

        static void ProcessDestroyQueue()
        {
            while (s_destroyQueue.Count > 0)
            {
                Object[] batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            s_live.RemoveAll(b => b._destroyed);
        }

        static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed. Destroy the GameObject instead.");
                return;
            }
            if (o is GameObject go)
            {
                List<GameObject> tree = go.Tree(false);
                foreach (GameObject g in tree)
                    foreach (Component c in g._components.ToArray())
                        if (c is MonoBehaviour b) Disable(b);
                foreach (GameObject g in tree)
                    foreach (Component c in g._components.ToArray())
                        if (c is MonoBehaviour b && b._awoken && !b._destroyed) Call(b, Msg.OnDestroy);
                go._transform.Detach();
                foreach (GameObject g in tree)
                {
                    g._destroyed = true;
                    foreach (Component c in g._components) c._destroyed = true;
                }
                return;
            }
            if (o is Component comp)
            {
                if (comp is MonoBehaviour b)
                {
                    Disable(b);
                    if (b._awoken) Call(b, Msg.OnDestroy);
                }
                comp._go._components.Remove(comp);
            }
            o._destroyed = true;
        }

        static void Disable(MonoBehaviour b)
        {
            if (b._onEnabled) { b._onEnabled = false; Call(b, Msg.OnDisable); }
            Coroutine.StopAll(b);
        }
    }
}
