// Stand-in for UnityEngine.JsonUtility: Unity's JSON rules (public fields and [SerializeField] fields of serializable
// types, no properties, no dictionaries, Unity objects as {"instanceID":n}), written and read with Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContract(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (obj.GetType().IsPrimitive || obj is string || obj is IEnumerable) throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            return JsonConvert.SerializeObject(obj, obj.GetType(), prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = Activator.CreateInstance(type, true);
            JsonConvert.PopulateObject(json, target, settings);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return SerializedCopy.Fields(objectType).Where(f => !typeof(IDictionary).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                var item = p.PropertyType.IsArray ? p.PropertyType.GetElementType() : p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(p.PropertyType)) p.Converter = new ObjectReference();
                else if (item != null && typeof(Object).IsAssignableFrom(item)) p.ItemConverter = new ObjectReference();
                return p;
            }
            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.IsPrimitive || objectType.IsEnum || objectType.Namespace == "System" || Nullable.GetUnderlyingType(objectType) != null
                    || typeof(IEnumerable).IsAssignableFrom(objectType) && !typeof(Object).IsAssignableFrom(objectType)) return base.CreateContract(objectType);
                return CreateObjectContract(objectType);
            }
        }

        // A reference to a Unity object inside the serialized one: its instance id.
        class ObjectReference : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var id = Newtonsoft.Json.Linq.JObject.Load(reader)["instanceID"]?.ToObject<int>() ?? 0;
                return id == 0 ? null : Resources.FindObjectsOfTypeAll(objectType).FirstOrDefault(o => o.GetInstanceID() == id);
            }
        }
    }
}
