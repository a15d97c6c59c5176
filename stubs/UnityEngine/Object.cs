// Stand-in for UnityEngine.Object: identity, names, Instantiate (a serialized copy), Destroy and the object lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        readonly int id = System.Threading.Interlocked.Increment(ref nextId);
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return id; }
        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static implicit operator bool(Object o) { return !Dead(o); }
        public static bool operator ==(Object a, Object b) { return Dead(a) && Dead(b) || ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, position, rotation);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, position, rotation);
        }
        public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, false, position, rotation);
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                SerializedCopy.CopyFields(original, copy, SerializedCopy.NewMap(original, copy));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = SerializedCopy.NewMap(null, null);
            GameObject clone = source.CloneHierarchy(map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component c) SerializedCopy.CopyFields(c, (Component)pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            clone.Activate(false);
            return original is GameObject ? clone : (Object)map[original];
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!Dead(obj)) PlayerLoop.ScheduleDestroy(obj, t);
        }
        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj, float t = 0f) { Destroy(obj, t); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { PlayerLoop.DestroyNow(obj); }
        internal virtual void OnDestroyed() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return PlayerLoop.Find(type, false).ToArray(); }
    }

    // Unity's serialized copy: the fields Unity serializes are copied deeply, references to objects of the copied
    // hierarchy point at their copies, other Unity objects are shared; the other fields keep their initial values.
    static class SerializedCopy
    {
        public static Dictionary<object, object> NewMap(object from, object to)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (from != null) map[from] = to;
            return map;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface;
        }

        public static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !IsSerializable(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
                }
            }
        }

        public static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            (from as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map));
            (to as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Object && !map.ContainsKey(value)) return value;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Array array)
            {
                var result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(Copy(array.GetValue(i), map), i);
                return result;
            }
            if (value is IList list)
            {
                var result = (IList)Activator.CreateInstance(type);
                foreach (var item in list) result.Add(Copy(item, map));
                return result;
            }
            object copy = Activator.CreateInstance(type, true);
            if (!type.IsValueType) map[value] = copy;
            CopyFields(value, copy, map);
            if (value is IDictionary dict && copy is IDictionary result2 && result2.Count == 0)
            {
                foreach (DictionaryEntry e in dict) result2[Copy(e.Key, map)] = Copy(e.Value, map);
            }
            return copy;
        }
    }
}
