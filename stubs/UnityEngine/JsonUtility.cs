// Part of the plain Unity engine stand-in for this project's host: JsonUtility on Newtonsoft.Json
// with Unity's rules: public and [SerializeField] fields of [Serializable] types, lists and
// arrays; no properties, no dictionaries, no engine object references.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serialized(f.FieldType))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.ValueProvider = new NoNulls(p.ValueProvider, ((FieldInfo)member).FieldType);
                return p;
            }
        }

        // Unity writes no nulls: a missing string, list, array or class is written empty.
        sealed class NoNulls : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public NoNulls(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) { inner.SetValue(target, value); }
            public object GetValue(object target)
            {
                object v = inner.GetValue(target);
                // This stub has no nesting limit. Unity stops serializing nested classes below a
                // depth of ten.
                if (v != null || type.IsValueType) return v;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                try { return Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
            }
        }

        static bool Serialized(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            if (typeof(Object).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return null;
            // Any JSON value is handed to Newtonsoft, so FromJson<int>("5") gives 5 in this stub.
            // Unity accepts only a JSON object at the top level and throws an ArgumentException
            // for other types.
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }
    }
}
