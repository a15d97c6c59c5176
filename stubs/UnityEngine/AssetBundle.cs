// Stand-in for UnityEngine.AssetBundle, AssetBundleRequest, AssetBundleManifest, Hash128 and Caching. A bundle is a zip
// archive of a folder of data files, each file's path in the folder being its asset path ("Assets/x.asset"): a .png or
// .jpg file is a Texture2D with a Sprite of the whole image; a JSON file {"type": …} describes a GameObject prefab or an
// object of the named type with its serialized fields; any other file is a TextAsset. README.md gives the format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object[]> loaded = new Dictionary<string, Object[]>(StringComparer.OrdinalIgnoreCase);
        JsonSerializer serializer, fullInspectorSerializer;
        GameObject prefabs;
        Transform root;

        // The bundle in the bytes of a zip archive; null when they are not one.
        internal static AssetBundle Read(string name, byte[] data)
        {
            var bundle = new AssetBundle { name = name };
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data ?? new byte[0])))
                {
                    foreach (var entry in zip.Entries.Where(e => e.Name != ""))
                    {
                        var bytes = new MemoryStream();
                        using (var s = entry.Open()) s.CopyTo(bytes);
                        bundle.files[entry.FullName.Replace('\\', '/')] = bytes.ToArray();
                    }
                }
            }
            catch (InvalidDataException) { return null; }
            return bundle;
        }

        // An asset by its path, or by its file name without the extension.
        string Find(string name)
        {
            if (files.ContainsKey(name)) return name;
            return files.Keys.FirstOrDefault(k => Path.GetFileNameWithoutExtension(k).Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public bool Contains(string name) { return Find(name) != null; }
        public Object LoadAsset(string name, Type type) { return Load(name).FirstOrDefault(type.IsInstanceOfType); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(Load(name).Where(type.IsInstanceOfType).Take(1).ToArray()); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object { return new AssetBundleRequest(Load(name).Where(o => o is T).ToArray()); }

        // The bundle's data is let go; with true, the objects loaded from it are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var o in loaded.Values.SelectMany(x => x)) DestroyImmediate(o);
                if (prefabs != null) DestroyImmediate(prefabs);
            }
            loaded.Clear();
            files.Clear();
            DestroyImmediate(this);
        }

        Object[] Load(string name)
        {
            string path = Find(name);
            if (path == null) return new Object[0];
            if (!loaded.TryGetValue(path, out Object[] objects)) loaded[path] = objects = Make(path);
            return objects;
        }

        Object[] Make(string path)
        {
            byte[] data = files[path];
            string title = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
            {
                var texture = new Texture2D(2, 2) { name = title };
                texture.LoadImage(data);
                return new Object[] { texture, Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) };
            }
            JObject description = null;
            try { description = JObject.Parse(Encoding.UTF8.GetString(data)); } catch (JsonException) { }
            var typeName = (string)description?["type"];
            var type = TypeOf(typeName);
            if (type == null)
            {
                if (typeName != null) Debug.LogError("AssetBundle " + name + ": " + path + " names an unknown type " + typeName);
                return new Object[] { new TextAsset(data) { name = title } };
            }
            if (type == typeof(GameObject))
            {
                if (prefabs == null)
                {
                    prefabs = new GameObject(name, false);
                    prefabs.AddComponent(typeof(Transform));
                    prefabs.SetActive(false);
                }
                var fields = new List<(Component, JToken)>();
                var go = Build(description, prefabs.transform, title, fields);
                var objects = loaded[path] = new Object[] { go }.Concat(go.GetComponents<Component>()).ToArray();
                var outer = root;
                root = go.transform;
                foreach (var (component, f) in fields) Populate(component, f);
                root = outer;
                var none = fields.SelectMany(x => ((x.Item2 as JObject)?.Properties().Where(p => p.Value.Type == JTokenType.Null) ?? Enumerable.Empty<JProperty>())
                    .Select(p => (x.Item1, p.Name))).ToList(); // a reference the data gives as null stays empty ("None"), with no blank child
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Fill(mb, mb.gameObject, 0, none);
                foreach (var (component, field) in none) SerializedCopy.Fields(component.GetType()).FirstOrDefault(x => x.Name == field)?.SetValue(component, null);
                return objects;
            }
            if (type == typeof(Audio.AudioMixer))
            {
                var mixer = (Audio.AudioMixer)Create(type, description, title, path);
                return new Object[] { mixer }.Concat((description["groups"] ?? new JArray()).Select(g => (Object)mixer.AddGroup((string)g)))
                    .Concat((description["snapshots"] ?? new JArray()).Select(n => (Object)mixer.AddSnapshot((string)n))).ToArray();
            }
            return new[] { Create(type, description, title, path) };
        }

        // An object of the type with its fields; kept under its path first, so that objects referring to each other load.
        Object Create(Type type, JObject description, string title, string path)
        {
            var obj = (Object)Activator.CreateInstance(type, true);
            obj.name = (string)description["name"] ?? title;
            if (path != null) loaded[path] = new[] { obj };
            Populate(obj, description["fields"]);
            Fill(obj, null, 0);
            if (obj is ScriptableObject so) ScriptableObject.Loaded(so);
            return obj;
        }

        static Type TypeOf(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (types)
            {
                if (!types.TryGetValue(name, out Type type))
                {
                    var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
                    {
                        try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                    }).Where(t => typeof(Object).IsAssignableFrom(t)).ToList();
                    types[name] = type = all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name);
                }
                return type;
            }
        }

        // A prefab: outside the scene, under the bundle's inactive holder, so nothing in it wakes before it is instantiated.
        // Its fields are read once the whole prefab stands, so that they may refer to its parts ({"child": "a/b"}).
        GameObject Build(JObject d, Transform parent, string title, List<(Component, JToken)> fields)
        {
            var go = new GameObject((string)d["name"] ?? title, false);
            if (d["layer"] != null) go.layer = LayerMask.NameToLayer((string)d["layer"]);
            go.AddComponent(typeof(Transform));
            go.transform.SetParent(parent, false);
            var listed = new List<Component>();
            foreach (JObject c in d["components"] ?? new JArray())
            {
                var type = TypeOf((string)c["type"]);
                if (type == null) { Debug.LogError("AssetBundle " + name + ": unknown component type " + c["type"]); continue; }
                // one that a [RequireComponent] of an earlier component added is the same component
                var component = type.IsInstanceOfType(go.transform) ? go.transform : go.GetComponents(type).FirstOrDefault(x => !listed.Contains(x)) ?? go.AddComponent(type);
                listed.Add(component);
                fields.Add((component, c["fields"]));
                if (component is Behaviour b && c["enabled"] != null) b.enabled = (bool)c["enabled"];
            }
            foreach (JObject child in d["children"] ?? new JArray()) Build(child, go.transform, "GameObject", fields);
            if (d["active"] != null && !(bool)d["active"]) go.SetActive(false);
            return go;
        }

        void Populate(object target, JToken fields)
        {
            bool fullInspector = target is FullInspector.BaseScriptableObject;
            ref JsonSerializer s = ref fullInspector ? ref fullInspectorSerializer : ref serializer;
            s ??= JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new Contract(this, fullInspector),
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            });
            if (fields is JObject) using (var reader = fields.CreateReader()) s.Populate(reader, target);
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        // What Unity's deserialization gives the fields that the data leaves out: empty strings, arrays and lists, new
        // serializable objects; in a prefab, a reference to a GameObject or component gets the child named after the
        // field, or a blank child made for it (with a RectTransform under one) when the field's type is not abstract.
        static void Fill(object target, GameObject owner, int depth, List<(Component, string)> none = null)
        {
            if (depth > 6) return;
            foreach (var f in SerializedCopy.Fields(target.GetType()))
            {
                if (none != null && none.Contains(((Component)target, f.Name))) continue;
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) value = owner == null ? null : Child(owner, f.Name, t, depth);
                    else if (!typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        value = Activator.CreateInstance(t, true);
                        Fill(value, owner, depth + 1);
                    }
                    f.SetValue(target, value);
                }
                else if (value is IList list && !(value is Object))
                {
                    foreach (var item in list) if (item != null && !(item is Object) && item.GetType().IsClass && !(item is string)) Fill(item, owner, depth + 1);
                }
                else if (t.IsClass && !(value is Object) && !(value is string) && !(value is IEnumerable)) Fill(value, owner, depth + 1);
            }
        }

        static Object Child(GameObject owner, string field, Type type, int depth)
        {
            var child = owner.transform.Find(field);
            if (child == null && type.IsAbstract) return null;
            if (child == null)
            {
                var go = new GameObject(field, false);
                go.AddComponent(typeof(Transform));
                if (owner.transform is RectTransform) go.AddComponent(typeof(RectTransform));
                go.transform.SetParent(owner.transform, false);
                child = go.transform;
            }
            if (type == typeof(GameObject)) return child.gameObject;
            var c = child.GetComponent(type);
            if (c == null && !type.IsAbstract)
            {
                c = child.gameObject.AddComponent(type);
                if (c is MonoBehaviour) Fill(c, child.gameObject, depth + 1);
            }
            return c;
        }

        // Unity's serialized fields by their names (a serialized auto-property by its name), read from JSON; under a
        // Full Inspector asset its serializer's (Json.NET's) members and names: public fields and auto-properties of any
        // class, and [SerializeField] ones. A Unity object is {"asset": "<path of an asset of this bundle>"}, or a
        // sub-asset described in place ({"type": …, "fields": …}); in a prefab, one of its parts is {"child": "<path from
        // its root>"}, with "component": "<type>" where the field's type does not tell which (a UnityEvent's target).
        class Contract : DefaultContractResolver
        {
            readonly AssetBundle bundle;
            readonly bool fullInspector;
            public Contract(AssetBundle bundle, bool fullInspector) { this.bundle = bundle; this.fullInspector = fullInspector; }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = SerializedCopy.Fields(objectType).Cast<MemberInfo>().ToList();
                if (!fullInspector) return fields;
                var members = base.GetSerializableMembers(objectType);
                return members.Concat(fields.Where(f => !members.Any(m => m.Name == f.Name || f.Name == "<" + m.Name + ">k__BackingField"))).ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo) p.Readable = p.Writable = true;
                if (!fullInspector) { p.PropertyName = member.Name; p.Ignored = false; }
                if (member.Name.EndsWith(">k__BackingField")) p.PropertyName = member.Name.Substring(1, member.Name.IndexOf('>') - 1);
                var t = p.PropertyType;
                var item = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(t)) p.Converter = new Reference(bundle);
                else if (item != null && typeof(Object).IsAssignableFrom(item)) p.ItemConverter = new Reference(bundle);
                return p;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (typeof(Object).IsAssignableFrom(objectType)) { var o = CreateObjectContract(objectType); o.Converter = new Reference(bundle); return o; }
                if (!objectType.IsPrimitive && !objectType.IsEnum && objectType.Namespace != "System"
                    && !typeof(IEnumerable).IsAssignableFrom(objectType) && Nullable.GetUnderlyingType(objectType) == null) return CreateObjectContract(objectType);
                var contract = base.CreateContract(objectType);
                if (contract is JsonDictionaryContract d && typeof(Object).IsAssignableFrom(d.DictionaryValueType)) d.ItemConverter = new Reference(bundle);
                return contract;
            }
        }

        class Reference : JsonConverter
        {
            readonly AssetBundle bundle;
            public Reference(AssetBundle bundle) { this.bundle = bundle; }
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override bool CanWrite { get { return false; } }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader) as JObject;
                var type = TypeOf((string)token?["type"]);
                if (type != null && objectType.IsAssignableFrom(type)) return bundle.Create(type, token, type.Name, null);
                var child = (string)token?["child"];
                var part = child == null || bundle.root == null ? null : child == "" ? bundle.root : bundle.root.Find(child);
                if (part != null) return objectType == typeof(GameObject) ? part.gameObject : part.GetComponent(TypeOf((string)token["component"]) ?? objectType);
                var path = (string)token?["asset"];
                return path == null ? null : bundle.LoadAsset(path, objectType);
            }
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets) : base(() => true) { allAssets = assets; }
        public Object asset { get { return allAssets.FirstOrDefault(); } }
        public Object[] allAssets { get; }
    }

    // The bundles of a build, with the hash of each and the bundles each depends on.
    public class AssetBundleManifest : Object
    {
        [SerializeField] List<Bundle> bundles = new List<Bundle>();

        [Serializable]
        internal class Bundle
        {
            public string name;
            public string hash;
            public string[] dependencies;
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            var bundle = bundles.Find(b => b.name == assetBundleName);
            return bundle == null ? default(Hash128) : Hash128.Parse(bundle.hash);
        }

        public string[] GetAllDependencies(string assetBundleName)
        {
            var result = new List<string>();
            var todo = new Queue<string>(new[] { assetBundleName });
            while (todo.Count > 0)
            {
                var next = todo.Dequeue();
                var bundle = bundles.Find(b => b.name == next);
                foreach (var dep in bundle?.dependencies ?? new string[0])
                {
                    if (dep != assetBundleName && !result.Contains(dep)) { result.Add(dep); todo.Enqueue(dep); }
                }
            }
            return result.ToArray();
        }
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly uint u0, u1, u2, u3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { u0 = u32_0; u1 = u32_1; u2 = u32_2; u3 = u32_3; }

        public bool isValid { get { return (u0 | u1 | u2 | u3) != 0; } }

        // Up to 32 hex digits; anything else gives the invalid (zero) hash.
        public static Hash128 Parse(string hashString)
        {
            var hex = (hashString ?? "").PadLeft(32, '0');
            if (hex.Length != 32 || !hex.All(Uri.IsHexDigit)) return default(Hash128);
            Func<int, uint> part = i => uint.Parse(hex.Substring(i * 8, 8), NumberStyles.HexNumber);
            return new Hash128(part(0), part(1), part(2), part(3));
        }

        public override string ToString() { return u0.ToString("x8") + u1.ToString("x8") + u2.ToString("x8") + u3.ToString("x8"); }
        public bool Equals(Hash128 other) { return u0 == other.u0 && u1 == other.u1 && u2 == other.u2 && u3 == other.u3; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return HashCode.Combine(u0, u1, u2, u3); }
    }

    // Bundles fetched with a hash or version are kept in a folder of Application.temporaryCachePath, by name and hash.
    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static bool IsVersionCached(string url, Hash128 hash) { return hash.isValid && File.Exists(CachePath(url, hash)); }
        internal static string CachePath(string url, Hash128 hash)
        {
            return Path.Combine(Application.temporaryCachePath, "UnityCache", Path.GetFileName(url.Split('?')[0]), hash.ToString());
        }
    }
}
