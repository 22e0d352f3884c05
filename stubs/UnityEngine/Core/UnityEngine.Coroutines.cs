// Stand-in for Unity (UnityEngine): coroutines, yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame, m_FixedMark;
        internal double m_ResumeAt;
        internal bool m_Done;
        internal List<Coroutine> m_Waiters;
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public partial class AsyncOperation : YieldInstruction
    {
        internal float m_Progress;
        internal bool m_Done;
        internal int m_Steps;
        internal bool m_IsLoad;
        internal Action m_Finish;

        public float progress => m_Progress;
        public bool isDone => m_Done;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            m_Progress = 1f;
            m_Done = true;
            try { completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    internal static class CoreCoroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();
        static int s_FixedCount;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine };
            c.m_Stack.Push(routine);
            s_Running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c) { if (c != null) Finish(c, false); }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in s_Running.ToArray()) if (c.m_Owner == owner && c.m_Routine == routine && !c.m_Done) Finish(c, false);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_Running.ToArray()) if (ReferenceEquals(c.m_Owner, owner) && !c.m_Done) Finish(c, false);
        }

        static void Finish(Coroutine c, bool resumeWaiters)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            s_Running.Remove(c);
            if (resumeWaiters && c.m_Waiters != null)
                foreach (var w in c.m_Waiters.ToArray()) if (!w.m_Done && w.m_Wait == c) Step(w);
        }

        // Runs the coroutine up to its next yield; a nested IEnumerator runs inside it.
        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.m_Owner); Finish(c, true); return; }
                if (c.m_Done) return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { Finish(c, true); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = y;
                c.m_WaitFrame = Time.frameCount;
                c.m_FixedMark = s_FixedCount;
                if (y is WaitForSeconds w) c.m_ResumeAt = Time.s_Time + w.m_Seconds;
                if (y is Coroutine inner && !inner.m_Done) (inner.m_Waiters ??= new List<Coroutine>()).Add(c);
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            var y = c.m_Wait;
            if (y is WaitForEndOfFrame || y is WaitForFixedUpdate || c.m_WaitFrame >= Time.frameCount) return false;
            switch (y)
            {
                case WaitForSeconds _: return Time.s_Time >= c.m_ResumeAt - 1e-5;
                case CustomYieldInstruction cy:
                    try { return !cy.keepWaiting; }
                    catch (Exception e) { Debug.LogException(e, c.m_Owner); Finish(c, true); return false; }
                case AsyncOperation op: return op.isDone;
                case Coroutine inner: return inner.m_Done;
                default: return true;
            }
        }

        internal static void RunFrame()
        {
            foreach (var c in s_Running.ToArray()) if (!c.m_Done && Ready(c)) Step(c);
        }

        internal static void RunEndOfFrame()
        {
            // Coroutines waiting on WaitForEndOfFrame resume here, right after LateUpdate with no
            // rendering step; in Unity they resume only after cameras and GUI have rendered the
            // frame.
            foreach (var c in s_Running.ToArray()) if (!c.m_Done && c.m_Wait is WaitForEndOfFrame) Step(c);
        }

        internal static void RunFixed()
        {
            s_FixedCount++;
            foreach (var c in s_Running.ToArray())
                if (!c.m_Done && c.m_Wait is WaitForFixedUpdate && c.m_FixedMark < s_FixedCount) Step(c);
        }
    }
}
