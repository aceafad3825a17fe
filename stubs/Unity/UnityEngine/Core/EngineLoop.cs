// Stand-in for Unity's player loop: the frame loop the player and tests drive (lifecycle messages, Invoke, coroutines, destroys).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Name;
            public MethodInfo Method;
            public float Due;
            public float Repeat;
            public bool Cancelled;
        }

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Component> s_Updatables = new List<Component>();
        static readonly List<Component> s_StartQueue = new List<Component>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Action> s_Updaters = new List<Action>();
        static readonly List<(Object obj, float due)> s_PendingDestroys = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> s_Posts = new ConcurrentQueue<Action>();
        static readonly List<Exception> s_Exceptions = new List<Exception>();
        static int s_Suspended;
        static GameObject s_Dragged;

        /// <summary>Every live GameObject (scene and created; not prefab assets, not destroyed).</summary>
        public static IEnumerable<GameObject> AllObjects => s_Objects.Where(g => !g.m_Destroyed && !g.IsInAsset).ToArray();

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Exceptions thrown by game code inside messages, Invoke, coroutines, posts and updaters (each is also logged).</summary>
        public static IReadOnlyList<Exception> Exceptions { get { lock (s_Exceptions) return s_Exceptions.ToArray(); } }

        /// <summary>Destroys everything now and clears invokes, coroutines, updaters, posts, keys and time.</summary>
        public static void Reset()
        {
            // Objects made by OnDisable/OnDestroy code while tearing down go in a further pass.
            for (int pass = 0; pass < 5; pass++)
            {
                var roots = s_Objects.Where(g => !g.m_Destroyed && g.transform.parent == null).ToArray();
                if (roots.Length == 0) break;
                foreach (var go in roots) DestroyNow(go);
            }
            s_Objects.Clear();
            s_Updatables.Clear();
            s_StartQueue.Clear();
            s_Invokes.Clear();
            foreach (var c in s_Coroutines.ToArray()) c.Finished = true;
            s_Coroutines.Clear();
            s_Updaters.Clear();
            s_PendingDestroys.Clear();
            while (s_Posts.TryDequeue(out _)) { }
            lock (s_Exceptions) s_Exceptions.Clear();
            s_Suspended = 0;
            QuitRequested = false;
            Time.ResetClock();
            Input.ResetKeys();
            s_Dragged = null;
            Resources.ClearCache();
            PlayerPrefs.ClearCache();
            SceneBuilder.ClearRoots();
        }

        /// <summary>One root GameObject "Scene"; each type is added on its own child named after it, in order, with placeholders filled.</summary>
        public static GameObject LoadScene(params Type[] roots) => SceneBuilder.LoadScene(roots, null);

        // As above; `authored` adds what the scene file holds beyond the roots' fields (labels), before any Awake runs.
        public static GameObject LoadScene(Action<GameObject> authored, params Type[] roots) => SceneBuilder.LoadScene(roots, authored);

        /// <summary>Runs one frame.</summary>
        public static void Step(float deltaTime)
        {
            // The frame's own messages are Start, Update, LateUpdate and OnMouseDrag to the object
            // given to MovePointer; unlike Unity, no FixedUpdate, physics or rendering step runs,
            // no OnMouseDown or OnMouseUp is sent, and the drag target needs no collider.
            Time.Advance(deltaTime);
            Input.BeginFrame();

            int posts = s_Posts.Count;
            for (int i = 0; i < posts && s_Posts.TryDequeue(out var post); i++) Run(post);

            RunStarts();

            // The pointer held down on an object drags it: OnMouseDrag every frame, before Update.
            if (s_Dragged != null)
                foreach (var c in s_Dragged.ComponentList.ToArray())
                    if (c is MonoBehaviour && IsLive(c)) Messages.Send(c, "OnMouseDrag");

            foreach (var c in s_Updatables.ToArray())
                if (c.m_Started && IsLive(c)) Messages.Send(c, "Update");

            RunInvokes();

            foreach (var co in s_Coroutines.ToArray())
                if (!co.Finished && co.IsReady()) co.Advance();
            s_Coroutines.RemoveAll(c => c.Finished);

            foreach (var u in s_Updaters.ToArray()) Run(u);

            foreach (var c in s_Updatables.ToArray())
                if (c.m_Started && IsLive(c)) Messages.Send(c, "LateUpdate");

            RunDestroys();
            foreach (var co in s_Coroutines.ToArray())
                if (!co.Finished && co.Wait == Coroutine.WaitKind.EndOfFrame) co.Advance();
            s_Coroutines.RemoveAll(c => c.Finished);
            RunDestroys();

            s_Updatables.RemoveAll(c => c.m_Destroyed);
            Input.EndFrame();
        }

        public static void AddUpdater(Action updater) { if (updater != null) s_Updaters.Add(updater); }

        public static void RemoveUpdater(Action updater) => s_Updaters.Remove(updater);

        /// <summary>Thread-safe: the action runs on the frame loop at the next Step.</summary>
        public static void Post(Action action) { if (action != null) s_Posts.Enqueue(action); }

        /// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) => Input.QueueKey(key);

        /// <summary>Moves the pointer (Input.mousePosition) to a screen position, held down on `pressedOn` (which gets OnMouseDrag every frame) or, when null, released.</summary>
        public static void MovePointer(Vector3 screenPosition, GameObject pressedOn) { Input.mousePosition = screenPosition; s_Dragged = pressedOn; }

        static void Broadcast(string message, object value)
        {
            foreach (var go in AllObjects)
                foreach (var c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        if (value == null) Messages.Send(mb, message);
                        else Messages.SendWithValue(mb, message, value);
                    }
        }

        // ---- internals used by the engine types ---------------------------------------------

        internal static void ReportException(Exception e)
        {
            lock (s_Exceptions) s_Exceptions.Add(e);
            Debug.LogException(e);
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) { ReportException(e); }
        }

        static bool IsLive(Component c) => !c.m_Destroyed && (c is Behaviour b ? b.isActiveAndEnabled : c.gameObject.activeInHierarchy);

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static void RegisterComponent(Component c)
        {
            var t = c.GetType();
            if (Messages.Find(t, "Update", 0) != null || Messages.Find(t, "LateUpdate", 0) != null) s_Updatables.Add(c);
        }

        // Lifecycle is held while a scene or a clone is being put together.
        internal static void Suspend() => s_Suspended++;
        internal static void Resume() => s_Suspended--;

        internal static void OnComponentAdded(Component c)
        {
            if (s_Suspended > 0) return;
            if (c.gameObject.activeInHierarchy) ActivateComponent(c);
        }

        // Called after activeSelf or the parent changed: brings every object below to its new state.
        internal static void RefreshActivation(GameObject go)
        {
            if (s_Suspended > 0 || go.m_Destroyed) return;
            if (go.activeInHierarchy)
            {
                foreach (var c in go.ComponentList.ToArray())
                {
                    if (!go.activeInHierarchy) return;
                    ActivateComponent(c);
                }
                if (!go.activeInHierarchy) return;
            }
            else Deactivate(go);
            foreach (var child in go.transform.Children.ToArray())
                if (child.parent == go.transform) RefreshActivation(child.gameObject);
        }

        static void ActivateComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Messages.Send(c, "Awake");
                if (c.m_Destroyed || !c.gameObject.activeInHierarchy) return;
            }
            if (c is Behaviour b && b.enabled && !b.m_EnableCalled)
            {
                b.m_EnableCalled = true;
                Messages.Send(b, "OnEnable");
                if (!b.m_Started && !b.m_StartQueued) { b.m_StartQueued = true; s_StartQueue.Add(b); }
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.ComponentList.ToArray())
            {
                if (c.m_EnableCalled)
                {
                    c.m_EnableCalled = false;
                    Messages.Send(c, "OnDisable");
                }
                if (c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
            }
        }

        internal static void RefreshEnabled(Behaviour b)
        {
            if (s_Suspended > 0 || b.m_Destroyed) return;
            if (b.enabled)
            {
                if (b.m_Awoken && b.gameObject.activeInHierarchy) ActivateComponent(b);
            }
            else if (b.m_EnableCalled)
            {
                b.m_EnableCalled = false;
                Messages.Send(b, "OnDisable");
            }
        }

        static void RunStarts()
        {
            var queue = s_StartQueue.ToArray();
            s_StartQueue.Clear();
            foreach (var c in queue)
            {
                c.m_StartQueued = false;
                if (c.m_Started || c.m_Destroyed) continue;
                if (!IsLive(c)) continue;
                c.m_Started = true;
                Messages.Send(c, "Start");
            }
        }

        // ---- Invoke ----------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour target, string name, float delay, float repeat)
        {
            var m = name == null ? null : Messages.Find(target.GetType(), name, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeEntry { Target = target, Name = name, Method = m, Due = Time.time + Math.Max(0f, delay), Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour target, string name)
        {
            foreach (var e in s_Invokes)
                if (ReferenceEquals(e.Target, target) && (name == null || e.Name == name)) e.Cancelled = true;
            s_Invokes.RemoveAll(e => e.Cancelled);
        }

        // Due invokes fire even while their object is inactive or the script disabled.
        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.Cancelled) continue;
                if (e.Target.m_Destroyed) { e.Cancelled = true; continue; }
                if (e.Due > Time.time) continue;
                if (e.Repeat >= 0f) e.Due += Math.Max(e.Repeat, 0.0001f);
                else e.Cancelled = true;
                Messages.Call(e.Target, e.Method, null);
            }
            s_Invokes.RemoveAll(e => e.Cancelled);
        }

        // ---- coroutines --------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            s_Coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in s_Coroutines.ToArray())
                if (!co.Finished && ReferenceEquals(co.Owner, owner) && which(co)) co.Stop();
        }

        // ---- destroy -----------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (s_PendingDestroys.Any(p => ReferenceEquals(p.obj, obj))) return;
            s_PendingDestroys.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        static void RunDestroys()
        {
            var due = s_PendingDestroys.Where(p => p.due <= Time.time).ToArray();
            s_PendingDestroys.RemoveAll(p => p.due <= Time.time);
            foreach (var p in due) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    var all = go.SelfAndDescendants(true).ToArray();
                    foreach (var g in all) Deactivate(g);
                    foreach (var g in all)
                        foreach (var c in g.ComponentList.ToArray()) DestroyComponent(c, false);
                    go.transform.DetachForDestroy();
                    foreach (var g in all) { g.m_Destroyed = true; s_Objects.Remove(g); }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component comp:
                    DestroyComponent(comp, true);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c, bool alone)
        {
            if (c.m_Destroyed) return;
            if (c.m_EnableCalled)
            {
                c.m_EnableCalled = false;
                Messages.Send(c, "OnDisable");
            }
            if (c.m_Awoken) Messages.Send(c, "OnDestroy");
            if (c is MonoBehaviour mb)
            {
                CancelInvokes(mb, null);
                StopCoroutines(mb, _ => true);
            }
            c.m_Destroyed = true;
            if (alone) c.gameObject.ComponentList.Remove(c);
        }
    }
}
