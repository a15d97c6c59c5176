// Stand-in for UnityEngine.Resources and TextAsset: assets by path from a registry that the host and tests fill
// (Resources.Register) and from the player's Resources folder (Application.dataPath/Resources): text files load as
// TextAsset, PNG/JPEG files as Texture2D or Sprite, a JSON file as the ScriptableObject asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
        internal TextAsset(byte[] data) { this.data = data; }
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> registry = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] images = { ".png", ".jpg", ".jpeg" };

        // Puts an asset at a path of the Resources folder (the name given, without extension), as the build would.
        public static void Register(string path, Object asset)
        {
            if (!registry.TryGetValue(Key(path), out var list)) registry[Key(path)] = list = new List<Object>();
            if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(Key(path));
            list.Add(asset);
        }

        static string Key(string path) { return path.Replace('\\', '/').Trim('/'); }
        static string Folder { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registry.TryGetValue(Key(path), out var list))
            {
                var found = list.FirstOrDefault(a => a && systemTypeInstance.IsInstanceOfType(a));
                if (found != null) return found;
            }
            string dir = Path.Combine(Folder, Path.GetDirectoryName(Key(path)) ?? "");
            if (!Directory.Exists(dir)) return null;
            foreach (var file in Directory.GetFiles(dir, Path.GetFileName(Key(path)) + ".*").OrderBy(f => f))
            {
                var asset = FromFile(file, systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }

        static Object FromFile(string file, Type type)
        {
            string key = file + "|" + type.FullName;
            if (loaded.TryGetValue(key, out var cached) && cached) return cached;
            Object asset = null;
            bool image = images.Contains(Path.GetExtension(file).ToLowerInvariant());
            if (image && (type == typeof(Object) || type.IsAssignableFrom(typeof(Texture2D))))
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                asset = texture;
            }
            else if (image && type == typeof(Sprite))
            {
                var texture = (Texture2D)FromFile(file, typeof(Texture2D));
                asset = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                ScriptableObject.Loaded(so);
                asset = so;
            }
            else if (!image && type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(File.ReadAllBytes(file));
            if (asset == null) return null;
            asset.name = Path.GetFileNameWithoutExtension(file);
            return loaded[key] = asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = Key(path);
            var found = registry.Where(e => prefix == "" || e.Key.Equals(prefix, StringComparison.OrdinalIgnoreCase) || e.Key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                .SelectMany(e => e.Value).Where(a => a && systemTypeInstance.IsInstanceOfType(a)).ToList();
            string dir = Path.Combine(Folder, prefix);
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f))
                {
                    var asset = FromFile(file, systemTypeInstance);
                    if (asset != null) found.Add(asset);
                }
            }
            return found.ToArray();
        }

        // Every object of the type: also inactive ones and loaded assets.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return PlayerLoop.Find(type, true).Concat(registry.Values.SelectMany(l => l)).Concat(loaded.Values)
                .Where(a => a && type.IsInstanceOfType(a)).Distinct().ToArray();
        }

        // Forgets the loaded assets that were destroyed; registered assets stay.
        public static AsyncOperation UnloadUnusedAssets()
        {
            foreach (var key in loaded.Where(e => !e.Value).Select(e => e.Key).ToList()) loaded.Remove(key);
            GC.Collect();
            return new AsyncOperation(() => true);
        }
    }
}
