using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityCommon.Util
{
    [Serializable]
    public class UDictionary<K, V> : IDictionary<K, V>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<K> keys = new List<K>();
        [SerializeField] private List<V> values = new List<V>();
        [NonSerialized] private Dictionary<K, V> dictionary = new Dictionary<K, V>();

        public V this[K key] { get { return dictionary[key]; } set { dictionary[key] = value; } }
        public ICollection<K> Keys { get { return dictionary.Keys; } }
        public ICollection<V> Values { get { return dictionary.Values; } }
        public int Count { get { return dictionary.Count; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(K key, V value) { dictionary.Add(key, value); }
        public bool ContainsKey(K key) { return dictionary.ContainsKey(key); }
        public bool Remove(K key) { return dictionary.Remove(key); }
        public bool TryGetValue(K key, out V value) { return dictionary.TryGetValue(key, out value); }
        public void Clear() { dictionary.Clear(); }

        public void Add(KeyValuePair<K, V> item) { ((ICollection<KeyValuePair<K, V>>)dictionary).Add(item); }
        public bool Contains(KeyValuePair<K, V> item) { return ((ICollection<KeyValuePair<K, V>>)dictionary).Contains(item); }
        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex) { ((ICollection<KeyValuePair<K, V>>)dictionary).CopyTo(array, arrayIndex); }
        public bool Remove(KeyValuePair<K, V> item) { return ((ICollection<KeyValuePair<K, V>>)dictionary).Remove(item); }
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() { return dictionary.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return dictionary.GetEnumerator(); }

        public void OnBeforeSerialize()
        {
            keys.Clear();
            values.Clear();
            foreach (var pair in dictionary)
            {
                keys.Add(pair.Key);
                values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            dictionary = new Dictionary<K, V>();
            for (int i = 0; i < Math.Min(keys.Count, values.Count); i++)
            {
                dictionary[keys[i]] = values[i];
            }
        }
    }
}
