// Stand-in for Unity's scene loading and Instantiate: builds the scene from root types, fills null serialized references with placeholders, clones objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SceneBuilder
    {
        const int ArrayPlaceholders = 10;
        const int MaxDepth = 12;

        // The components LoadScene put at the roots: a field of exactly such a type refers to this one instance.
        static readonly List<Component> s_Roots = new List<Component>();

        internal static void ClearRoots() => s_Roots.Clear();

        internal static GameObject LoadScene(Type[] roots, Action<GameObject> authored)
        {
            GameObject scene;
            var made = new List<Component>();
            EngineLoop.Suspend();
            try
            {
                scene = NewPlaceholder("Scene", null);
                var rt = (RectTransform)scene.transform;
                rt.sizeDelta = new Vector2(Screen.width, Screen.height);
                foreach (var type in roots)
                {
                    var go = NewPlaceholder(type.Name, scene.transform);
                    go.IsPlaceholder = false; // filled below, after every root exists
                    var c = go.AddComponent(type);
                    go.IsPlaceholder = true;
                    if (c != null) { made.Add(c); s_Roots.Add(c); }
                }
                foreach (var c in made) FillPlaceholders(c);
                authored?.Invoke(scene);
            }
            finally { EngineLoop.Resume(); }
            AwakeChildrenFirst(scene);
            return scene;
        }

        // A loaded scene wakes every object it holds, so a child is awake before its screen hides itself in Awake.
        static void AwakeChildrenFirst(GameObject go)
        {
            foreach (var child in go.transform.Children.ToArray()) AwakeChildrenFirst(child.gameObject);
            EngineLoop.RefreshActivation(go);
        }

        static GameObject NewPlaceholder(string name, Transform parent)
        {
            var go = new GameObject(name) { IsPlaceholder = true };
            ((RectTransform)go.transform).Stretch();
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        // A prefab asset for Resources.Load<GameObject>: a placeholder that never runs until instantiated.
        internal static GameObject NewPrefabAsset(string name)
        {
            var go = new GameObject(name) { IsPlaceholder = true, IsAssetRoot = true };
            ((RectTransform)go.transform).Stretch();
            return go;
        }

        static int Depth(GameObject go)
        {
            int d = 0;
            for (var t = go.transform; t != null; t = t.parent) d++;
            return d;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
        {
            for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !f.IsDefined(typeof(CompilerGeneratedAttribute), false)
               && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        // Fills every null serialized field of a scene component, as an authored scene would hold them.
        internal static void FillPlaceholders(Component c)
        {
            var owner = c.gameObject;
            if (Depth(owner) > MaxDepth) return;
            foreach (var f in SerializedFields(c.GetType(), typeof(MonoBehaviour)))
            {
                if (f.GetValue(c) != null) continue;
                var v = MakeValue(f.FieldType, f.Name, owner, 0);
                if (v != null) f.SetValue(c, v);
            }
        }

        static object MakeValue(Type type, string name, GameObject owner, int depth)
        {
            if (type == typeof(string)) return "";
            // A null GameObject field gets a new child placeholder named after the field, whereas
            // Unity keeps an unassigned reference null.
            if (type == typeof(GameObject)) return NewPlaceholder(name, owner.transform);
            // Unity keeps an unassigned component reference null; here the field instead gets the
            // root of exactly this type, else a same-type component on an ancestor, else a new
            // child placeholder carrying one.
            if (typeof(Component).IsAssignableFrom(type)) return MakeComponent(type, name, owner);
            // Any other engine object field gets a blank asset from CreateBlankAsset, whereas
            // Unity keeps the unassigned reference null.
            if (typeof(Object).IsAssignableFrom(type)) return CreateBlankAsset(type, name);
            if (type.IsArray)
            {
                var et = type.GetElementType();
                bool engine = typeof(Object).IsAssignableFrom(et);
                // A one-dimensional array of engine objects gets ten elements, each filled by this
                // method, whereas Unity gives an array that was never authored no elements; every
                // other array is left empty here.
                var arr = Array.CreateInstance(et, engine && type.GetArrayRank() == 1 ? ArrayPlaceholders : 0);
                for (int i = 0; i < arr.Length; i++) arr.SetValue(MakeValue(et, name + "[" + i + "]", owner, depth + 1), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (IsSerializableClass(type) && depth < 7)
            {
                object o;
                try { o = Activator.CreateInstance(type, nonPublic: true); }
                catch { return null; }
                foreach (var f in SerializedFields(type, null))
                    if (f.GetValue(o) == null)
                    {
                        var v = MakeValue(f.FieldType, f.Name, owner, depth + 1);
                        if (v != null) f.SetValue(o, v);
                    }
                return o;
            }
            return null;
        }

        internal static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && SerializableInChain(t) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
               && t != typeof(string) && !t.IsArray && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        static object MakeComponent(Type type, string name, GameObject owner)
        {
            if (type.IsAbstract || type.IsInterface) return null;
            var root = s_Roots.FirstOrDefault(r => !r.m_Destroyed && r.GetType() == type);
            if (root != null) return root;
            if (!typeof(Transform).IsAssignableFrom(type))
                for (var t = owner.transform.parent; t != null; t = t.parent)
                {
                    var up = t.gameObject.ComponentList.FirstOrDefault(x => !x.m_Destroyed && x.GetType() == type);
                    if (up != null) return up;
                }
            if (Depth(owner) >= MaxDepth) return null;
            var child = NewPlaceholder(name, owner.transform);
            return typeof(Transform).IsAssignableFrom(type) ? child.transform : child.AddComponent(type);
        }

        // A blank asset (sprite, texture, material, clip, font...) for a placeholder field.
        internal static Object CreateBlankAsset(Type type, string name)
        {
            Object o = null;
            try
            {
                if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(4, 4);
                else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
                else if (type == typeof(TextAsset)) o = new TextAsset("");
                else if (!type.IsAbstract)
                {
                    var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (ctor != null) o = (Object)ctor.Invoke(null);
                    else
                    {
                        o = (Object)RuntimeHelpers.GetUninitializedObject(type);
                        o.EnsureId();
                    }
                }
            }
            catch (Exception e) { Debug.LogWarning("Placeholder asset " + type.Name + " for " + name + " not made: " + e.Message); return null; }
            if (o != null) o.name = name;
            return o;
        }

        // ---- Instantiate -----------------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            EngineLoop.Suspend();
            try
            {
                clone = CloneTree(srcGo, map);
                clone.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally { EngineLoop.Resume(); }
            EngineLoop.RefreshActivation(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { IsPlaceholder = src.IsPlaceholder, tag = src.tag, layer = src.layer };
            map[src] = go;
            var st = (RectTransform)src.transform; var dt = (RectTransform)go.transform;
            map[st] = dt;
            dt.CopyLayoutFrom(st);
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            if (!src.activeSelf) go.SetActive(false);
            foreach (var c in src.ComponentList)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = go.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
                map[c] = nc;
            }
            foreach (var child in src.transform.Children.ToArray())
            {
                if (child.gameObject.m_Destroyed) continue;
                var cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(dt, false);
            }
            return go;
        }

        // Game scripts copy their serialized fields; engine components (UI and the like) copy all their state.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Namespace != null && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine.", StringComparison.Ordinal));
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsInitOnly && !engineType) continue;
                    if (!engineType && !IsSerialized(f)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue; // runtime listeners are not copied
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return null;
                case Array a when typeof(Delegate).IsAssignableFrom(a.GetType().GetElementType()):
                    return Array.CreateInstance(a.GetType().GetElementType(), 0);
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length && a.Rank == 1; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    return na;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    if (typeof(Delegate).IsAssignableFrom(v.GetType().GetGenericArguments()[0])) return nl;
                    foreach (var e in list) nl.Add(CopyValue(e, map, depth + 1));
                    return nl;
            }
            var type = v.GetType();
            if (type.IsClass && SerializableInChain(type) && depth < 7)
            {
                var copy = MemberwiseCopy(v);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsStatic && !f.FieldType.IsValueType) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }

        // [Serializable] is not inherited; a subclass of a serializable engine class (e.g. a UnityEvent) counts too.
        static bool SerializableInChain(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                if (t.IsSerializable && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal)) return true;
            return false;
        }

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseCopy(object v) => s_MemberwiseClone.Invoke(v, null);
    }
}
