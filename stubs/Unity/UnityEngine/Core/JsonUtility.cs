// Stand-in for UnityEngine.JsonUtility: Newtonsoft.Json held to Unity's serializer rules (which fields take part, what is never null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        // Fields only: public or [SerializeField], not static/readonly/[NonSerialized], of a type Unity can serialize.
        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
                => SerializedFields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.Ignored = false;
                p.PropertyName = member.Name;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                c.MemberSerialization = MemberSerialization.Fields;
                return c;
            }
        }

        static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
            // A value of the wrong shape is skipped, as Unity's reader skips it.
            Error = (sender, args) => args.ErrorContext.Handled = true,
        });

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType)
                    chain.Insert(0, t);
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (SceneBuilder.IsSerialized(f) && IsSupportedType(f.FieldType)) list.Add(f);
                return s_Fields[type] = list.ToArray();
            }
        }

        // Primitives, enums, strings, [Serializable] classes and structs, one-level arrays and List<> of these.
        static bool IsSupportedType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSupportedElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSupportedElement(t.GetGenericArguments()[0]);
            return IsSupportedElement(t);
        }

        static bool IsSupportedElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t == typeof(object) || t == typeof(decimal) || Nullable.GetUnderlyingType(t) != null) return false;
            // Fields that refer to UnityEngine.Object types are left out of the JSON here, unlike
            // Unity, which writes each one as an object holding its instance id.
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            if (t.IsValueType) return t.IsSerializable && !t.IsGenericType;
            return IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && t.IsSerializable && !t.IsGenericTypeDefinition
               && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
               && !typeof(IDictionary).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // Null or blank JSON gives a default value here, while Unity throws an
            // ArgumentException saying the document is empty.
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, nonPublic: true);
            return Overwrite(json, obj);
        }

        static object Overwrite(string json, object target)
        {
            JToken token;
            try { token = JToken.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (!(token is JObject jo)) throw new ArgumentException("JSON must represent an object type.");
            Prune(jo, target.GetType(), 0);
            object boxed = target;
            using (var reader = jo.CreateReader()) s_Serializer.Populate(reader, boxed);
            FillNulls(boxed, 0);
            return boxed;
        }

        // Unity matches keys by exact name; Newtonsoft would also take a key differing in case, so such keys are dropped first.
        static void Prune(JObject jo, Type type, int depth)
        {
            if (depth > MaxDepth) return;
            var fields = SerializedFields(type).ToDictionary(f => f.Name, StringComparer.Ordinal);
            foreach (var p in jo.Properties().ToArray())
            {
                if (!fields.TryGetValue(p.Name, out var f)) { p.Remove(); continue; }
                var ft = f.FieldType;
                var et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (et != null && p.Value is JArray arr)
                {
                    foreach (var item in arr) if (item is JObject io) Prune(io, et, depth + 1);
                }
                else if (et == null && p.Value is JObject o) Prune(o, ft, depth + 1);
            }
        }

        // After reading, Unity leaves no serializable class, array or list field null.
        static void FillNulls(object obj, int depth)
        {
            if (obj == null || depth > MaxDepth) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string)) continue;
                var v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (depth < MaxDepth) v = Activator.CreateInstance(ft, nonPublic: true);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (v is IList list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var e = list[i];
                        var et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                        if (e == null && et != typeof(string) && depth < MaxDepth)
                        {
                            e = Activator.CreateInstance(et, nonPublic: true);
                            list[i] = e;
                        }
                        if (e != null && !et.IsPrimitive && !et.IsEnum && et != typeof(string)) FillNulls(e, depth + 1);
                    }
                }
                else if (ft.IsValueType)
                {
                    FillNulls(v, depth + 1);
                    f.SetValue(obj, v);
                }
                else FillNulls(v, depth + 1);
            }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var token = ToToken(obj, obj.GetType(), 0);
            return token.ToString(prettyPrint ? Formatting.Indented : Formatting.None);
        }

        static JToken ToToken(object v, Type type, int depth)
        {
            if (type == typeof(string)) return new JValue((string)v ?? "");
            if (type.IsEnum) return new JValue(Convert.ToInt64(v));
            if (type.IsPrimitive) return new JValue(v);
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var arr = new JArray();
                if (v is IList list) foreach (var e in list) arr.Add(ToToken(e, et, depth + 1));
                return arr;
            }
            var o = new JObject();
            if (depth > MaxDepth) return o;
            if (v == null)
            {
                try { v = Activator.CreateInstance(type, nonPublic: true); }
                catch { return o; }
            }
            foreach (var f in SerializedFields(v.GetType()))
                o[f.Name] = ToToken(f.GetValue(v), f.FieldType, depth + 1);
            return o;
        }
    }
}
