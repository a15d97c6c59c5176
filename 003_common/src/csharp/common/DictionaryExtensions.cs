/*
 * IDictionary extensions that look up a key and then do one of three things: insert a fallback
 * value on a miss, recompute the value and store it back, or return a fallback without changing
 * the dictionary.
 */
using System.Collections.Generic;

namespace System.Collections.Generic {

    public static class DictionaryExtensions {

        /// <summary>
        /// Adds to the dictionary if the key is not already present
        /// </summary>
        public static void AddIfNotPresent<U, T>(this IDictionary<U, T> dictionary, U key, T value) {
            if (!dictionary.ContainsKey(key)) {
                dictionary.Add(key, value);
            }
        }

        public static T GetOrCreateDefault<U, T>(this IDictionary<U, T> dict, U key) {
            T value;
            // Unlike GetOrDefault, a missing key is stored with default(T), which is null for
            // reference types, so later lookups find the key.
            if (!dict.TryGetValue(key, out value)) {
                value = default(T);
                dict.Add(key, value);
            }
            return value;
        }

        public static T GetOrCreateNew<U, T>(this IDictionary<U, T> dict, U key) where T : new() {
            T value;
            if (!dict.TryGetValue(key, out value)) {
                value = new T();
                dict.Add(key, value);
            }
            return value;
        }

        public static T GetOrInsert<U, T>(this IDictionary<U, T> dict, U key, T defaultValue) {
            T value;
            if (!dict.TryGetValue(key, out value)) {
                value = defaultValue;
                dict.Add(key, value);
            }
            return value;
        }

        public static T Compute<U, T>(this IDictionary<U, T> dict, U key, Func<U,T,T> computer) {
            T value;
            if (!dict.TryGetValue(key, out value)) {
                value = default(T);
            }
            // The computer always runs. For a missing key it receives default(T), for example 0
            // for int. Its result is written back through the indexer, so a counter goes from 0 to
            // 1 on the first call.
            value = computer(key, value);
            dict[key] = value;
            return value;
        }
        
        public static T GetOrDefault<U, T>(this IDictionary<U, T> dict, U key, T defaultValue) {
            T value;
            // Nothing is inserted on this path, so a miss leaves the dictionary unchanged.
            if (!dict.TryGetValue(key, out value)) {
                return defaultValue;
            }
            return value;
        }

        public static T GetOrDefault<U, T>(this IDictionary<U, T> dict, U key) {
            return dict.GetOrDefault(key, default(T));
        }
    }
}
