// Stand-in for iTween: MoveBy/ScaleTo/ValueTo driven by Hash arguments over the frame loop's time; named callbacks go through SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween
{
    /// <summary>
    /// Only five of iTween's ease types exist here; iTween also offers curves such as easeInCubic,
    /// spring or bounce.
    /// </summary>
    public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeOutExpo }

    static readonly List<iTween> s_Running = new List<iTween>();
    static readonly Action s_Update = UpdateAll;
    static int s_LastFrame;

    readonly GameObject target;
    readonly Hashtable args;
    readonly float time, delay;
    readonly EaseType ease;
    readonly bool ignoreTimeScale, isLocal;
    readonly Action startup;
    Action<float> apply;
    float elapsed;
    bool started;

    /// <summary>
    /// Only time, delay, easetype, ignoretimescale and islocal are read here, plus the callback
    /// names later; other iTween arguments such as speed, looptype or onstart are ignored.
    /// </summary>
    iTween(GameObject target, Hashtable args, Action startup)
    {
        this.target = target;
        this.args = args;
        this.startup = startup;
        time = ToFloat(Get(args, "time"), 1f);
        delay = ToFloat(Get(args, "delay"), 0f);
        ease = ParseEase(Get(args, "easetype"));
        ignoreTimeScale = Get(args, "ignoretimescale") is bool b && b;
        isLocal = Get(args, "islocal") is bool l && l;
    }

    /// <summary>Builds the argument table from name/value pairs; names are matched without regard to case.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        for (int i = 0; i < args.Length - 1; i += 2)
            table[args[i].ToString().ToLowerInvariant()] = args[i + 1];
        return table;
    }

    /// <summary>Moves by x/y/z (or "amount") in world space, or local space with "islocal".</summary>
    public static void MoveBy(GameObject target, Hashtable args)
    {
        if (target == null || args == null) return;
        iTween tw = null;
        tw = new iTween(target, args, () =>
        {
            Transform tr = target.transform;
            Vector3 from = tw.isLocal ? tr.localPosition : tr.position;
            Vector3 by = Get(args, "amount") is Vector3 amount ? amount
                : new Vector3(ToFloat(Get(args, "x"), 0f), ToFloat(Get(args, "y"), 0f), ToFloat(Get(args, "z"), 0f));
            Vector3 to = from + by;
            tw.apply = t =>
            {
                Vector3 p = Vector3.LerpUnclamped(from, to, t);
                if (tw.isLocal) tr.localPosition = p; else tr.position = p;
            };
        });
        tw.Begin();
    }

    /// <summary>Scales to "scale" (Vector3) or to x/y/z; the local scale is what changes either way.</summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        if (target == null || args == null) return;
        iTween tw = null;
        tw = new iTween(target, args, () =>
        {
            Transform tr = target.transform;
            Vector3 from = tr.localScale;
            Vector3 to = Get(args, "scale") is Vector3 s ? s
                : new Vector3(ToFloat(Get(args, "x"), from.x), ToFloat(Get(args, "y"), from.y), ToFloat(Get(args, "z"), from.z));
            tw.apply = t => tr.localScale = Vector3.LerpUnclamped(from, to, t);
        });
        tw.Begin();
    }

    /// <summary>Moves a number from "from" to "to"; each frame's value goes to "onupdate" on "onupdatetarget".</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        if (target == null || args == null) return;
        iTween tw = null;
        tw = new iTween(target, args, () =>
        {
            float from = ToFloat(Get(args, "from"), 0f);
            float to = ToFloat(Get(args, "to"), 0f);
            tw.apply = t =>
            {
                float v = from + (to - from) * t;
                string onUpdate = Get(args, "onupdate") as string;
                if (!string.IsNullOrEmpty(onUpdate))
                {
                    GameObject receiver = Get(args, "onupdatetarget") as GameObject ?? target;
                    if (receiver != null) receiver.SendMessage(onUpdate, v, SendMessageOptions.DontRequireReceiver);
                }
            };
        });
        tw.Begin();
    }

    void Begin()
    {
        if (Time.frameCount < s_LastFrame) s_Running.Clear();   // EngineLoop.Reset started a new run
        s_LastFrame = Time.frameCount;
        s_Running.Add(this);
        EngineLoop.RemoveUpdater(s_Update);
        EngineLoop.AddUpdater(s_Update);
    }

    /// <summary>Returns true when finished (or its object is gone).</summary>
    bool Step()
    {
        if (target == null) return true;
        if (!target.activeInHierarchy) return false;   // as a component on the object, it waits while inactive
        elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (elapsed < delay) return false;
        if (!started)
        {
            started = true;
            startup();
        }
        float t = time <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / time);
        apply(Evaluate(ease, t));
        if (t < 1f) return false;
        string onComplete = Get(args, "oncomplete") as string;
        if (!string.IsNullOrEmpty(onComplete))
        {
            GameObject receiver = Get(args, "oncompletetarget") as GameObject ?? target;
            receiver.SendMessage(onComplete, Get(args, "oncompleteparams"), SendMessageOptions.DontRequireReceiver);
        }
        return true;
    }

    static void UpdateAll()
    {
        s_LastFrame = Time.frameCount;
        Exception first = null;
        foreach (var tw in s_Running.ToArray())
        {
            bool done;
            try { done = tw.Step(); }
            catch (Exception e) { done = true; if (first == null) first = e; }
            if (done) s_Running.Remove(tw);
        }
        if (s_Running.Count == 0) EngineLoop.RemoveUpdater(s_Update);
        if (first != null) throw first;
    }

    static object Get(Hashtable args, string key) => args.ContainsKey(key) ? args[key] : null;

    static float ToFloat(object o, float fallback)
    {
        if (o == null) return fallback;
        try { return Convert.ToSingle(o, System.Globalization.CultureInfo.InvariantCulture); }
        catch (Exception) { return fallback; }
    }

    static EaseType ParseEase(object o)
    {
        if (o is EaseType e) return e;
        // A name of another iTween ease, such as easeInCubic, fails to parse here and falls back
        // to easeOutExpo, while iTween would run that curve.
        if (o is string s && Enum.TryParse(s, true, out EaseType parsed)) return parsed;
        return EaseType.easeOutExpo;   // iTween's default ease
    }

    static float Evaluate(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.linear: return t;
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return t * (2f - t);
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
            default: return t;
        }
    }
}
