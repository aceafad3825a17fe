// Stand-in for UnityEngine.GameObject: component list, activation (Awake/OnEnable/OnDisable), lookups, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;

        internal readonly List<Component> ComponentList = new List<Component>();
        readonly RectTransform m_Transform;
        bool m_ActiveSelf = true;

        // A scene object: LoadScene roots, their placeholders and clones of those (see SceneBuilder).
        internal bool IsPlaceholder;
        // Root of a prefab asset (Resources.Load<GameObject>): never live, never gets messages.
        internal bool IsAssetRoot;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every GameObject here carries a RectTransform, where Unity gives a new GameObject a
            // plain Transform.
            m_Transform = (RectTransform)CreateComponent(typeof(RectTransform));
            EngineLoop.Register(this);
            foreach (var t in components ?? Type.EmptyTypes) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in the project's
        /// tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;

        // Inside a prefab asset nothing is active; otherwise active when it and all its parents are.
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parent)
                {
                    var go = t.gameObject;
                    if (!go.m_ActiveSelf || go.IsAssetRoot) return false;
                }
                return !m_Destroyed;
            }
        }

        internal bool IsInAsset
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parent)
                    if (t.gameObject.IsAssetRoot) return true;
                return false;
            }
        }

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            EngineLoop.RefreshActivation(this);
        }

        // ---- components --------------------------------------------------------------------

        // Makes the component object and attaches it, with no messages.
        internal Component CreateComponent(Type type)
        {
            var prev = s_Constructing;
            s_Constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, nonPublic: true); }
            finally { s_Constructing = prev; }
            c.m_GameObject = this;
            ComponentList.Add(c);
            EngineLoop.RegisterComponent(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add " + componentType.FullName + " to " + name);
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && !rt.IsAbstract && GetComponent(rt) == null) AddComponent(rt);
            var c = CreateComponent(componentType);
            if (IsPlaceholder) SceneBuilder.FillPlaceholders(c);
            EngineLoop.OnComponentAdded(c);
            return c;
        }

        Component Find(Type type)
        {
            foreach (var c in ComponentList)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        // On a placeholder (a scene object) a missing concrete component is added, as the authored object had it.
        Component FindOrAdd(Type type)
        {
            var c = Find(type);
            if (c == null && IsPlaceholder && !m_Destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
                c = AddComponent(type);
            return c;
        }

        /// <summary>
        /// Unity's GetComponent returns null for a missing component; here a placeholder gets one
        /// added through FindOrAdd.
        /// </summary>
        public T GetComponent<T>() => (T)(object)FindOrAdd(typeof(T));

        public Component GetComponent(Type type) => FindOrAdd(type);

        public T[] GetComponents<T>() => ComponentList.Where(c => !c.m_Destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var go in SelfAndDescendants(includeInactive))
            {
                var c = go.Find(type);
                if (c != null) return c;
            }
            if (IsPlaceholder && (includeInactive || activeInHierarchy)) return FindOrAdd(type);
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => SelfAndDescendants(includeInactive).SelectMany(go => go.ComponentList.Where(c => !c.m_Destroyed).OfType<T>()).ToArray();

        // Depth first, the object itself first; inactive branches are skipped unless asked for.
        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in m_Transform.Children.ToArray())
                foreach (var go in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return go;
        }

        // ---- messages ----------------------------------------------------------------------

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in ComponentList.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    received |= Messages.SendWithValue(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// An undefined tag simply yields null here; Unity throws a UnityException for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => EngineLoop.AllObjects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }
}
