// Stand-in for UnityEngine yield instructions and Coroutine: the coroutine steps on EngineLoop's frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Unity's own rule: a custom instruction is an enumerator that keeps the coroutine waiting while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind { None, NextFrame, Seconds, EndOfFrame, Other }

        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly string MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal WaitKind Wait;
        internal int WaitFrame;
        internal float WaitUntilTime;
        internal Coroutine WaitOn;
        internal bool Finished;
        internal readonly List<Coroutine> Waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            Owner = owner; Root = root; MethodName = methodName;
            m_Stack.Push(root);
        }

        internal bool IsReady()
        {
            switch (Wait)
            {
                case WaitKind.NextFrame: return Time.frameCount > WaitFrame;
                case WaitKind.Seconds: return Time.frameCount > WaitFrame && Time.time >= WaitUntilTime;
                case WaitKind.Other: return WaitOn == null || WaitOn.Finished;
                default: return false;
            }
        }

        internal void Stop()
        {
            if (Finished) return;
            Finished = true;
            m_Stack.Clear();
            foreach (var w in Waiters.ToArray()) if (!w.Finished) w.Advance();
            Waiters.Clear();
        }

        // Runs the coroutine until its next yield, nested enumerators first.
        internal void Advance()
        {
            Wait = WaitKind.None;
            WaitOn = null;
            while (!Finished)
            {
                if (Owner == null || Owner.gameObject == null || !Owner.gameObject.activeInHierarchy) { Stop(); return; }
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { EngineLoop.ReportException(e); Stop(); return; }
                if (Finished) return; // stopped from inside its own step
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var current = top.Current;
                switch (current)
                {
                    case null:
                        Wait = WaitKind.NextFrame; WaitFrame = Time.frameCount; return;
                    case WaitForSeconds ws:
                        Wait = WaitKind.Seconds; WaitFrame = Time.frameCount; WaitUntilTime = Time.time + ws.m_Seconds; return;
                    // This resumes in the same Step, after LateUpdate and the due destroys, since
                    // nothing is rendered here; Unity resumes it after the frame has been
                    // rendered.
                    case WaitForEndOfFrame _:
                        Wait = WaitKind.EndOfFrame; return;
                    case Coroutine c:
                        if (c.Finished) continue;
                        Wait = WaitKind.Other; WaitOn = c; c.Waiters.Add(this); return;
                    case IEnumerator nested:
                        m_Stack.Push(nested); continue;
                    default:
                        Wait = WaitKind.NextFrame; WaitFrame = Time.frameCount; return;
                }
            }
        }
    }
}
