// Stand-in for DOTween (DG.Tweening) tweens and sequences: values move over the frame loop's time (Time.deltaTime), callbacks run when done.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, InQuad, OutQuad, OutCubic, InOutQuart, InBack, OutBack }

    /// <summary>A running animation. Started on the frame loop; a zero-length tween applies at once.</summary>
    public abstract class Tween
    {
        internal object target;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;              // -1: forever
        internal bool isRelative;
        internal TweenCallback onComplete;
        internal bool started, killed, inSequence, appliedAtOnce;
        internal float elapsed;              // top-level: time since start over all loops
        internal int currentLoop;
        internal bool childDone;             // as a sequence child: finished in the current loop

        internal abstract float Duration { get; }
        internal abstract void Startup();
        /// <summary>Sets the state at <paramref name="time"/> (0..Duration) of one loop.</summary>
        internal abstract void ApplyAt(float time);
        internal virtual void RewindLoop() { }
        /// <summary>Puts back the value read at start.</summary>
        internal virtual void Restore() { }

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        /// <summary>Sends the tween to its end (an endless loop ends too), calls OnComplete and kills it.</summary>
        public void Complete()
        {
            if (killed) return;
            if (!started) { started = true; Startup(); }
            ApplyAt(Duration);
            killed = true;
            TweenManager.Remove(this);
            onComplete?.Invoke();
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) { Complete(); return; }
            killed = true;
            TweenManager.Remove(this);
        }

        /// <summary>Advances a top-level tween by dt; returns true when it has finished.</summary>
        internal bool Advance(float dt)
        {
            if (!started) { started = true; Startup(); }
            float d = Duration;
            elapsed += dt;
            if (d <= 0f) { ApplyAt(0f); return true; }
            int loopsDone = (int)Math.Floor(elapsed / d);
            if (loops >= 0 && loopsDone >= Math.Max(1, loops)) { ApplyAt(d); return true; }
            if (loopsDone > currentLoop)
            {
                ApplyAt(d);
                RewindLoop();
                currentLoop = loopsDone;
            }
            ApplyAt(elapsed - loopsDone * d);
            return false;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutQuart:
                    if (t < 0.5f) return 8f * t * t * t * t;
                    { float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                default: return t;
            }
        }
    }

    /// <summary>A tween from a value read at start to an end value.</summary>
    public abstract class Tweener : Tween { }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        readonly float duration;
        T startValue, endValue;
        readonly T givenEnd;

        internal ValueTweener(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.givenEnd = endValue;
            this.duration = Math.Max(0f, duration);
            this.lerp = lerp;
            this.add = add;
        }

        internal override float Duration => duration;

        internal override void Startup()
        {
            startValue = getter();
            endValue = isRelative ? add(startValue, givenEnd) : givenEnd;
        }

        internal override void Restore() => setter(startValue);

        internal override void ApplyAt(float time)
        {
            float t = duration <= 0f ? 1f : Mathf.Clamp01(time / duration);
            setter(lerp(startValue, endValue, Evaluate(ease, t)));
        }
    }

    /// <summary>A group of tweens placed on one timeline.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
        float lastStart;

        internal Sequence() { }

        internal override float Duration
        {
            get
            {
                float d = 0f;
                foreach (var it in items) d = Math.Max(d, it.Key + ChildLength(it.Value));
                return d;
            }
        }

        static float ChildLength(Tween t) => t.Duration * Math.Max(1, t.loops);

        public Sequence Append(Tween t) => Add(Duration, t);
        public Sequence Join(Tween t) => Add(lastStart, t);
        public Sequence Insert(float atPosition, Tween t) => Add(Math.Max(0f, atPosition), t);

        Sequence Add(float at, Tween t)
        {
            if (t == null || t.killed || t.inSequence) return this;
            TweenManager.Remove(t);
            if (t.appliedAtOnce)
            {
                // It was applied at creation; as a part of this sequence it waits for its turn.
                t.Restore();
                t.appliedAtOnce = false;
                t.started = false;
            }
            t.inSequence = true;
            lastStart = at;
            items.Add(new KeyValuePair<float, Tween>(at, t));
            return this;
        }

        internal override void Startup()
        {
            if (isRelative)
                foreach (var it in items) it.Value.isRelative = true;
        }

        internal override void ApplyAt(float time)
        {
            foreach (var it in items)
            {
                Tween child = it.Value;
                if (child.childDone || child.killed || time < it.Key) continue;
                if (child.TargetGone) { child.childDone = true; continue; }
                if (!child.started) { child.started = true; child.Startup(); }
                float local = time - it.Key;
                float length = ChildLength(child);
                if (local >= length)
                {
                    child.ApplyAt(child.Duration);
                    child.childDone = true;
                    try { child.onComplete?.Invoke(); }
                    catch (Exception e) { TweenManager.Report(e); }
                }
                else
                {
                    float d = child.Duration;
                    child.ApplyAt(d > 0f ? local % d : d);
                }
            }
        }

        internal override void RewindLoop()
        {
            foreach (var it in items)
            {
                it.Value.childDone = false;
                it.Value.RewindLoop();
            }
        }
    }

    /// <summary>Runs every top-level tween on the frame loop through one EngineLoop updater.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static readonly Action s_Update = Update;
        static int s_LastFrame;

        internal static IReadOnlyList<Tween> Active => s_Tweens;

        internal static T Add<T>(T tween) where T : Tween
        {
            CheckEngineReset();
            s_Tweens.Add(tween);
            // Re-registered each time: EngineLoop.Reset drops every updater.
            EngineLoop.RemoveUpdater(s_Update);
            EngineLoop.AddUpdater(s_Update);
            if (tween.Duration <= 0f && !(tween is Sequence))
            {
                // A zero-length tween takes its end value now; OnComplete follows on the next frame.
                tween.started = true;
                tween.Startup();
                tween.ApplyAt(0f);
                tween.appliedAtOnce = true;
            }
            return tween;
        }

        internal static void Remove(Tween tween) => s_Tweens.Remove(tween);

        internal static void KillAll() { foreach (var t in s_Tweens.ToArray()) t.killed = true; s_Tweens.Clear(); }

        // After EngineLoop.Reset the frame count starts again from 0: tweens of the old run are dropped.
        static void CheckEngineReset()
        {
            if (Time.frameCount < s_LastFrame) KillAll();
            s_LastFrame = Time.frameCount;
        }

        static Exception s_Reported;

        /// <summary>An error of a game callback run inside a sequence: thrown again at the end of the tween update.</summary>
        internal static void Report(Exception e) { if (s_Reported == null) s_Reported = e; }

        static void Update()
        {
            CheckEngineReset();
            Exception first = null;
            float dt = Time.deltaTime;
            foreach (var t in s_Tweens.ToArray())
            {
                if (t.killed) continue;
                if (t.TargetGone) { t.Kill(); continue; }
                bool done;
                try { done = t.Advance(dt); }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose target went away is dropped with a warning.
                    Debug.LogWarning("DOTween: tween killed after an error while updating: " + e.Message);
                    t.Kill();
                    continue;
                }
                if (!done) continue;
                t.killed = true;
                Remove(t);
                try { t.onComplete?.Invoke(); }
                catch (Exception e) { if (first == null) first = e; }
            }
            if (s_Tweens.Count == 0) EngineLoop.RemoveUpdater(s_Update);
            if (first == null) first = s_Reported;
            s_Reported = null;
            if (first != null) throw first;
        }
    }
}
