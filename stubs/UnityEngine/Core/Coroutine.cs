// Stand-in for UnityEngine.Coroutine / YieldInstruction / WaitForSeconds / WaitForEndOfFrame / AsyncOperation (Unity engine): real coroutines resumed by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Everything loads at once here, so an operation is always done.
    public class AsyncOperation : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { NextFrame, Seconds, EndOfFrame, Coroutine }

        static readonly List<Coroutine> s_all = new List<Coroutine>();

        MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        Wait _wait;
        int _frame;
        float _until;
        Coroutine _waitFor;
        List<Coroutine> _waiters;
        internal bool _done;

        // Runs the routine at once up to its first yield, like Unity.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { _owner = owner };
            c._stack.Push(routine);
            s_all.Add(c);
            c.Step();
            return c;
        }

        void Step()
        {
            while (!_done)
            {
                if (_stack.Count == 0) { Finish(); return; }
                IEnumerator top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (_done) return;
                if (!more) { _stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: _wait = Wait.Seconds; _until = Time.time + w._seconds; _frame = Time.frameCount; return;
                    case WaitForEndOfFrame _: _wait = Wait.EndOfFrame; return;
                    case Coroutine co:
                        if (co._done) continue;
                        _wait = Wait.Coroutine;
                        _waitFor = co;
                        (co._waiters ??= new List<Coroutine>()).Add(this);
                        return;
                    case IEnumerator nested: _stack.Push(nested); continue;
                    // Unity resumes after an AsyncOperation only once the operation completes, but
                    // this branch resumes on the next frame.
                    default: _wait = Wait.NextFrame; _frame = Time.frameCount; return;   // null, AsyncOperation, anything else
                }
            }
        }

        void Finish()
        {
            Stop();
            if (_waiters == null) return;
            foreach (Coroutine w in _waiters)
                if (!w._done && w._waitFor == this) { w._waitFor = null; w.Step(); }
        }

        internal void Stop()
        {
            _done = true;
            _stack.Clear();
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_all)
                if (c._owner == owner) c.Stop();
        }

        // Called by the frame loop after Update (endOfFrame false) and at the end of the frame (true).
        internal static void ResumeAll(bool endOfFrame)
        {
            foreach (Coroutine c in s_all.ToArray())
            {
                if (c._done) continue;
                if (c._owner == null || !c._owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
                bool due = endOfFrame
                    ? c._wait == Wait.EndOfFrame
                    : (c._wait == Wait.NextFrame || (c._wait == Wait.Seconds && Time.time >= c._until)) && c._frame < Time.frameCount;
                if (due) c.Step();
            }
            s_all.RemoveAll(c => c._done);
        }

        internal static void Clear() { foreach (Coroutine c in s_all) c.Stop(); s_all.Clear(); }
    }
}
