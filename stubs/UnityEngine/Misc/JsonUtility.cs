// Stand-in for Unity (UnityEngine): JsonUtility on Newtonsoft.Json with Unity's field rules (public and [SerializeField] fields, no properties), and ISerializationCallbackReceiver. Unity is not on these machines; see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        private class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    var own = new List<MemberInfo>();
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                        if (marked && !f.IsInitOnly && !f.IsNotSerialized && !f.IsDefined(typeof(CompilerGeneratedAttribute), false) && IsSerializableType(f.FieldType))
                        {
                            own.Add(f);
                        }
                    }
                    members.InsertRange(0, own);
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = member.Name;
                property.Ignored = false;
                property.Readable = true;
                property.Writable = true;
                if (IsNullable(property.PropertyType))
                {
                    property.ValueProvider = new NoNullValueProvider(property.ValueProvider, property.PropertyType);
                }
                return property;
            }

            // Unity's serializer has no null for a serializable class, a list or an array: it writes an empty one
            // (down to its depth limit) and reads one back where the text has none.
            private static bool IsNullable(Type type)
            {
                return type != typeof(string) && !type.IsValueType && IsSerializableType(type);
            }

            private const int MaxDepth = 10;

            [ThreadStatic]
            private static int depth;

            internal static object Empty(Type type)
            {
                if (type.IsArray)
                {
                    return Array.CreateInstance(type.GetElementType(), 0);
                }
                bool ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                return ctor ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            }

            private class NoNullValueProvider : IValueProvider
            {
                private readonly IValueProvider inner;
                private readonly Type type;

                public NoNullValueProvider(IValueProvider inner, Type type)
                {
                    this.inner = inner;
                    this.type = type;
                }

                public object GetValue(object target)
                {
                    return inner.GetValue(target) ?? (depth < MaxDepth ? Empty(type) : null);
                }

                public void SetValue(object target, object value)
                {
                    inner.SetValue(target, value);
                }
            }

            private static void FillNulls(object o)
            {
                if (depth >= MaxDepth)
                {
                    return;
                }
                foreach (FieldInfo f in new UnityFieldResolver().GetSerializableMembers(o.GetType()).OfType<FieldInfo>())
                {
                    if (IsNullable(f.FieldType) && f.GetValue(o) == null)
                    {
                        object empty = Empty(f.FieldType);
                        depth++;
                        if (!f.FieldType.IsArray && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                        {
                            FillNulls(empty);
                        }
                        depth--;
                        f.SetValue(o, empty);
                    }
                }
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.CreatorParameters.Clear();
                contract.OverrideCreator = null;
                ConstructorInfo ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                contract.DefaultCreator = ctor != null || objectType.IsValueType
                    ? () => Activator.CreateInstance(objectType, true)
                    : () => RuntimeHelpers.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
                contract.OnSerializingCallbacks.Add((o, c) => depth++);
                contract.OnSerializedCallbacks.Add((o, c) => depth--);
                contract.OnDeserializingCallbacks.Add((o, c) => depth++);
                contract.OnDeserializedCallbacks.Insert(0, (o, c) =>
                {
                    depth--;
                    FillNulls(o);
                });
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            private static bool IsSerializableType(Type type)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                {
                    return true;
                }
                if (type.IsArray)
                {
                    return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType()) && !type.GetElementType().IsArray;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type element = type.GetGenericArguments()[0];
                    return IsSerializableType(element) && !element.IsArray && !(element.IsGenericType && element.GetGenericTypeDefinition() == typeof(List<>));
                }
                if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition)
                {
                    return false;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    return false;
                }
                if (type.Namespace == "System" || (type.Namespace ?? "").StartsWith("System."))
                {
                    return false;
                }
                return type.IsSerializable || type.Namespace == "UnityEngine";
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.Symbol
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            // Any object goes to Newtonsoft here; Unity first throws ArgumentException for an
            // engine object that is neither a MonoBehaviour nor a ScriptableObject.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            // The type and text go to Newtonsoft unchecked, so a top-level array, list or
            // primitive parses here; Unity throws ArgumentException for an abstract type, a type
            // derived from UnityEngine.Object, or JSON that is not an object.
            return JsonConvert.DeserializeObject(json, type, Settings);
        }
    }
}
