// Stand-in for the RSG promise that Proyecto26's RestClient returns: Then/Catch, settled once on the frame loop.
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise
    {
        IPromise Catch(Action<Exception> onRejected);
    }

    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise Catch(Action<Exception> onRejected);
    }

    /// <summary>Resolved or rejected once; handlers added later still run (at once).</summary>
    public sealed class Promise<T> : IPromise<T>
    {
        enum State { Pending, Resolved, Rejected }
        State state;
        T value;
        Exception error;
        readonly List<Action> waiting = new List<Action>();

        /// <summary>
        /// A second Resolve or Reject is ignored here, whereas the RSG promise throws when it is
        /// settled twice.
        /// </summary>
        public void Resolve(T v) { if (state != State.Pending) return; state = State.Resolved; value = v; Flush(); }
        public void Reject(Exception e) { if (state != State.Pending) return; state = State.Rejected; error = e; Flush(); }

        void Flush() { var list = waiting.ToArray(); waiting.Clear(); foreach (var a in list) a(); }

        void When(Action a) { if (state == State.Pending) waiting.Add(a); else a(); }

        public IPromise Then(Action<T> onResolved)
        {
            var next = new Promise();
            When(() =>
            {
                // A rejection passes down the chain to a later Catch; if none is added it is
                // dropped silently, whereas RSG raises its static UnhandledException event.
                if (state == State.Rejected) { next.Reject(error); return; }
                try { onResolved?.Invoke(value); next.Resolve(); }
                catch (Exception e) { next.Reject(e); }
            });
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            When(() =>
            {
                if (state == State.Resolved) { next.Resolve(); return; }
                try { onRejected?.Invoke(error); next.Resolve(); }
                catch (Exception e) { next.Reject(e); }
            });
            return next;
        }
    }

    public sealed class Promise : IPromise
    {
        enum State { Pending, Resolved, Rejected }
        State state;
        Exception error;
        readonly List<Action> waiting = new List<Action>();

        public void Resolve() { if (state != State.Pending) return; state = State.Resolved; Flush(); }
        public void Reject(Exception e) { if (state != State.Pending) return; state = State.Rejected; error = e; Flush(); }

        void Flush() { var list = waiting.ToArray(); waiting.Clear(); foreach (var a in list) a(); }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            Action run = () =>
            {
                if (state == State.Resolved) { next.Resolve(); return; }
                try { onRejected?.Invoke(error); next.Resolve(); }
                catch (Exception e) { next.Reject(e); }
            };
            if (state == State.Pending) waiting.Add(run); else run();
            return next;
        }
    }
}
