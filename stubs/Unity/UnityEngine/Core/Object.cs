// Stand-in for UnityEngine.Object: instance ids, names, deferred Destroy, Instantiate and the "destroyed equals null" rule.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int s_NextId;
        int m_InstanceId;
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DontDestroyOnLoad;

        public Object() { m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId); }

        // Objects made without running a constructor (blank assets) get their id here.
        internal void EnsureId()
        {
            if (m_InstanceId == 0) m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);
            if (m_Name == null) m_Name = "";
        }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? "";

        public HideFlags hideFlags { get; set; }

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override int GetHashCode() => m_InstanceId;

        public override bool Equals(object other)
        {
            if (other == null) return m_Destroyed;
            return ReferenceEquals(this, other);
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- destruction -------------------------------------------------------------------

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored here, while Unity refuses to destroy an asset unless it
        /// is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        /// <summary>
        /// Any live object is marked here, child or root, while Unity applies this only to root
        /// GameObjects and their components and logs a warning otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsNull(target)) target.m_DontDestroyOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in EngineLoop.AllObjects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.ComponentList)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) found.Add(c);
            }
            return found.ToArray();
        }

        // ---- instantiation -----------------------------------------------------------------

        public static T Instantiate<T>(T original) where T : Object => (T)SceneBuilder.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)SceneBuilder.Clone(original, parent, worldPositionStays, null, null);

        public static Object Instantiate(Object original) => SceneBuilder.Clone(original, null, false, null, null);

        // Shallow copy used when cloning assets (sprites, textures, materials).
        internal Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);
            copy.m_Destroyed = false;
            return copy;
        }
    }
}
