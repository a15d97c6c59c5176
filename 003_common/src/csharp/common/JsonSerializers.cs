/*
 * Newtonsoft.Json converters for dictionaries, epoch-based timestamps and millisecond durations.
 * The dictionary converter writes any generic dictionary as an object with two parallel arrays,
 * "keys" and "values", and rebuilds a Dictionary by pairing them by index. The epoch converters
 * each keep their own 1970 UTC epoch and expose static helpers that callers can use outside
 * serialization. On reading, the converters expect integer tokens and return null for a null
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace RentaLia.Server.JsonUtilities {

    /// <summary>
    /// Serializes C# dictionaries to JSON. Example converted output: { keys: ["cat", "dog"], values: [1, 2] }
    /// </summary>
    public class DictionaryJsonConverter : JsonConverter {
        
        public override bool CanConvert(Type objectType) {
            // Matches any type that implements IDictionary<,>, such as Dictionary<string,int> or a
            // class derived from it.
            return objectType.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IDictionary<,>));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            // The non-generic IDictionary view lets keys and values be enumerated as objects. A
            // dictionary's Keys and Values enumerate in matching order, and ReadJson relies on
            // that order to pair them again by index.
            var dictionary = (System.Collections.IDictionary) value;
            writer.WriteStartObject();
            writer.WritePropertyName("keys");
            writer.WriteStartArray();
            foreach (object key in dictionary.Keys) {
                serializer.Serialize(writer, key);
            }
            writer.WriteEndArray();
            writer.WritePropertyName("values");
            writer.WriteStartArray();
            foreach (object val in dictionary.Values) {
                serializer.Serialize(writer, val);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            // Walks up the base types until it finds generic arguments, so a class deriving from
            // Dictionary<string,int> yields string and int. The value returned is always a plain
            // Dictionary<,>, never the derived class.
            while (objectType.GetGenericArguments().Length == 0) {
                objectType = objectType.BaseType;
            }
            var keyType = objectType.GetGenericArguments()[0];
            var valueType = objectType.GetGenericArguments()[1];
            var dictionaryType = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
            var result = (System.Collections.IDictionary) Activator.CreateInstance(dictionaryType);
            // A JSON null produces an empty dictionary, not null.
            if (reader.TokenType != JsonToken.Null) {
                var keys = new List<object>();
                var values = new List<object>();
                // Each Read lands on the next property name. Once ReadArray has stopped on an
                // EndArray, the next token is either the other property name or EndObject, whose
                // Value is null and ends the loop.
                while (reader.Read() && reader.Value != null) {
                    var name = reader.Value.ToString();
                    if (name == "keys") {
                        // Steps onto the StartArray token so that ReadArray begins inside the
                        // array.
                        reader.Read();
                        keys = ReadArray(reader, serializer, keyType);
                    } else if (name == "values") {
                        reader.Read();
                        values = ReadArray(reader, serializer, valueType);
                    }
                }
                // Pairs entries by index, and any surplus on the longer list is dropped: keys
                // ["cat","dog"] with values [1] gives {cat: 1}. A repeated key makes Add throw.
                for (int i = 0; i < keys.Count && i < values.Count; i++) {
                    result.Add(keys[i], values[i]);
                }
            }
            return result;
        }

        private List<object> ReadArray(JsonReader reader, JsonSerializer serializer, Type objectType) {
            var results = new List<object>();
            // Each Read moves to the start of the next element, and Deserialize consumes the whole
            // element. StartArray tokens are passed over. The method returns at the matching
            // EndArray, or returns what it has collected if the input ends first.
            while (reader.Read()) {
                if (reader.TokenType == JsonToken.EndArray) {
                    return results;
                } else if (reader.TokenType != JsonToken.StartArray) {
                    results.Add(serializer.Deserialize(reader, objectType));
                }
            }
            return results;
        }
    }

    /// <summary>
    /// Expects an integer in milliseconds since Jan 1, 1970 UTC to use as the offset from the epoch, and converts it to a DateTime object in UTC
    /// </summary>
    public class MillisecondsToDateTimeConverter : DateTimeConverterBase {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime fromMilliseconds(long milliseconds) => epoch.AddMilliseconds(milliseconds);
        public static DateTime fromMilliseconds(JToken token) => fromMilliseconds(token.ToObject<long>());
        /// <summary>
        /// Convert.ToInt64 rounds the fractional milliseconds to the nearest whole number.
        /// </summary>
        public static long toMilliseconds(DateTime value) => Convert.ToInt64((value - epoch).TotalMilliseconds);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            // Writes an unquoted number: 1970-01-01T00:00:01Z becomes 1000.
            writer.WriteRawValue(toMilliseconds((DateTime) value).ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.Value == null) {
                return null;
            }
            // The cast requires the reader to have produced an Int64. A fractional token would
            // make the cast throw.
            return fromMilliseconds((long) reader.Value);
        }
    }

    /// <summary>
    /// Expects an integer in milliseconds and converts it to a TimeSpan of that length
    /// </summary>
    public class MillisecondsToTimeSpanConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(TimeSpan);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.Value == null) {
                return null;
            }
            // For example, 1500 becomes a TimeSpan of 1.5 seconds.
            return TimeSpan.FromMilliseconds((long) reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            // TotalMilliseconds is a double, so a span with fractional milliseconds is written
            // with decimals.
            writer.WriteRawValue(((TimeSpan) value).TotalMilliseconds.ToString());
        }
    }

    /// <summary>
    /// Expects an integer in seconds since Jan 1, 1970 UTC to use as the offset from the epoch, and converts it to a DateTime object in UTC
    /// </summary>
    public class SecondsToDateTimeConverter : DateTimeConverterBase {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime fromSeconds(long seconds) => epoch.AddSeconds(seconds);
        public static DateTime fromSeconds(JToken token) => fromSeconds(token.ToObject<long>());
        /// <summary>
        /// Sub-second parts are rounded to the nearest whole second.
        /// </summary>
        public static long toSeconds(DateTime value) => Convert.ToInt64((value - epoch).TotalSeconds);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            writer.WriteRawValue(toSeconds((DateTime) value).ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.Value == null) {
                return null;
            }
            // As with the millisecond version, the token must be read as an Int64.
            return fromSeconds((long) reader.Value);
        }
    }
}
