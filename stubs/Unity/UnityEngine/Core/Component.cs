// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: forwarding to the GameObject, enabled, Invoke and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        // Lifecycle state kept by the engine loop.
        internal bool m_Awoken, m_EnableCalled, m_Started, m_StartQueued;

        /// <summary>
        /// Outside GameObject.CreateComponent the field read here is null, so a component made with
        /// new has no GameObject, and GetComponent or SendMessage on it throws; Unity instead warns
        /// that a MonoBehaviour must not be created with new.
        /// </summary>
        public Component() { m_GameObject = GameObject.s_Constructing; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
        internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                EngineLoop.RefreshEnabled(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {

        // ---- Invoke ------------------------------------------------------------------------

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        /// <summary>
        /// A repeat rate of 0 here keeps firing about once per frame, because RunInvokes clamps it
        /// to 0.0001 seconds, and a negative rate fires only once; Unity calls a zero rate once and
        /// throws a UnityException for any other rate at or below 0.00001.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);

        // ---- coroutines --------------------------------------------------------------------

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);

        public static void print(object message) => Debug.Log(message);
    }

    // Finds the game's message methods by name, any visibility, along the class hierarchy.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        // A method with the given number of parameters (0 or 1), the most derived first.
        internal static MethodInfo Find(Type type, string name, int paramCount, object value = null)
        {
            var key = (type, name, paramCount);
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out var cached) && (paramCount == 0 || cached == null || Accepts(cached, value)))
                    return cached;
            }
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length != paramCount) continue;
                    if (paramCount == 1 && !Accepts(m, value)) continue;
                    found = m;
                    break;
                }
                if (found != null) break;
            }
            lock (s_Cache) s_Cache[key] = found;
            return found;
        }

        static bool Accepts(MethodInfo m, object value)
        {
            var pt = m.GetParameters()[0].ParameterType;
            return value == null || pt.IsInstanceOfType(value);
        }

        // Calls an engine message (Awake, Update, ...) if the component's class has it; errors are logged.
        internal static bool Send(Component target, string name)
        {
            var m = Find(target.GetType(), name, 0);
            if (m == null) return false;
            var result = Call(target, m, null);
            if (result is IEnumerator routine && target is MonoBehaviour mb && name == "Start")
                EngineLoop.StartCoroutine(mb, routine, name);
            return true;
        }

        internal static bool SendWithValue(MonoBehaviour target, string name, object value)
        {
            var m1 = Find(target.GetType(), name, 1, value);
            if (m1 != null)
            {
                var pt = m1.GetParameters()[0].ParameterType;
                object arg = value;
                if (arg == null && pt.IsValueType) arg = Activator.CreateInstance(pt);
                Call(target, m1, new[] { arg });
                return true;
            }
            var m0 = Find(target.GetType(), name, 0);
            if (m0 != null) { Call(target, m0, null); return true; }
            return false;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { EngineLoop.ReportException(e.InnerException ?? e); }
            return null;
        }
    }
}
