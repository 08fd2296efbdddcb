// Stand-in for the engine's JsonUtility (UnityEngine), handed on to Newtonsoft.Json with the engine's rules:
// public and [SerializeField] fields only (no properties, [NonSerialized] skipped, Newtonsoft attributes ignored),
// enums as numbers, nested [Serializable] classes, lists/arrays, engine structs as their fields; fields missing
// from the text keep their defaults; a null string/list is written as ""/[].
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        sealed class FieldsOnlyResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract contract = base.CreateContract(objectType);
                contract.Converter = null;
                return contract;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.Converter = null;
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var props = new List<JsonProperty>();
                foreach (FieldInfo f in SceneFill.SerializedFields(type))
                {
                    if (!Serializable(f.FieldType) || typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    props.Add(new JsonProperty
                    {
                        PropertyName = f.Name,
                        UnderlyingName = f.Name,
                        PropertyType = f.FieldType,
                        DeclaringType = f.DeclaringType,
                        ValueProvider = new FieldValueProvider(f),
                        Readable = true,
                        Writable = true,
                        ObjectCreationHandling = ObjectCreationHandling.Replace
                    });
                }
                return props;
            }
        }

        sealed class FieldValueProvider : IValueProvider
        {
            readonly FieldInfo field;

            public FieldValueProvider(FieldInfo field)
            {
                this.field = field;
            }

            public void SetValue(object target, object value) => field.SetValue(target, value);

            public object GetValue(object target)
            {
                object v = field.GetValue(target);
                if (v != null)
                {
                    return v;
                }
                Type t = field.FieldType;
                if (t == typeof(string))
                {
                    return "";
                }
                if (t.IsArray)
                {
                    return Array.CreateInstance(t.GetElementType(), 0);
                }
                if (typeof(IList).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                {
                    return Activator.CreateInstance(t);
                }
                if (SceneFill.IsSerializableClass(t) && Array.TrueForAll(SceneFill.SerializedFields(t), x => x.FieldType != t))
                {
                    return Activator.CreateInstance(t, true);
                }
                return null;
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            if (t.IsValueType && t.Namespace == "UnityEngine")
            {
                return true;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
                && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnlyResolver { IgnoreSerializableInterface = true },
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            FloatFormatHandling = FloatFormatHandling.Symbol,
            TypeNameHandling = TypeNameHandling.None,
            Converters = new List<JsonConverter>(),
            MaxDepth = 64
        };

        static readonly JsonSerializer serializer = JsonSerializer.Create(settings);

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                serializer.Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            try
            {
                return WithNestedObjects(JsonConvert.DeserializeObject(json, type, settings), 0);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        // The engine has no null for a nested [Serializable] class field: one missing from the text is a new object, also
        // in the objects of a list or array.
        static object WithNestedObjects(object value, int depth)
        {
            if (value == null || depth > 7)
            {
                return value;
            }
            foreach (FieldInfo f in SceneFill.SerializedFields(value.GetType()))
            {
                if (SceneFill.IsSerializableClass(f.FieldType) && f.FieldType != value.GetType())
                {
                    f.SetValue(value, WithNestedObjects(f.GetValue(value) ?? Activator.CreateInstance(f.FieldType, true), depth + 1));
                }
                else if (f.GetValue(value) is IList list && SceneFill.IsSerializableClass(f.FieldType.IsArray ? f.FieldType.GetElementType()
                    : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : typeof(object)))
                {
                    foreach (object item in list)
                    {
                        WithNestedObjects(item, depth + 1);
                    }
                }
            }
            return value;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            try
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}
