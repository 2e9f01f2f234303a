// Stand-in for the engine's JsonUtility: the public fields of [Serializable] classes and structs
// to and from JSON, the work done by Newtonsoft.Json. As in the engine, properties, dictionaries
// and non-serializable classes are left out, and a null object, list or string is written empty.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings mSettings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj)
        {
            return obj == null ? string.Empty : JsonConvert.SerializeObject(obj, mSettings);
        }

        public static T FromJson<T>(string json)
        {
            // This stub deserializes into any type, while Unity refuses types derived from
            // UnityEngine.Object, such as MonoBehaviour, which have to be filled with
            // FromJsonOverwrite instead.
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json, mSettings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, mSettings);
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<Type> chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                List<MemberInfo> members = new List<MemberInfo>();
                foreach (Type t in chain)
                {
                    // Only public fields are taken here, while Unity also writes private fields
                    // marked with SerializeField.
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serializable(f.FieldType))
                        {
                            members.Add(f);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                Type type = ((FieldInfo)member).FieldType;
                if (!type.IsValueType)
                {
                    p.ValueProvider = new EmptyForNull(p.ValueProvider, type);
                }
                return p;
            }
        }

        sealed class EmptyForNull : IValueProvider
        {
            readonly IValueProvider mInner;
            readonly Type mType;

            public EmptyForNull(IValueProvider inner, Type type)
            {
                mInner = inner;
                mType = type;
            }

            public object GetValue(object target)
            {
                object value = mInner.GetValue(target);
                if (value != null)
                {
                    return value;
                }
                if (mType == typeof(string))
                {
                    return string.Empty;
                }
                return mType.IsArray ? Array.CreateInstance(mType.GetElementType(), 0) : Activator.CreateInstance(mType);
            }

            public void SetValue(object target, object value)
            {
                mInner.SetValue(target, value);
            }
        }
    }
}
