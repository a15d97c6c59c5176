// Stand-in for Unity's rendering classes: Shader, Material, MaterialPropertyBlock, the renderers, Light, Gradient
// and ColorUtility. They keep the state they are given (materials, properties, colours, positions) and draw nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!shaders.TryGetValue(name, out var s) || !s) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        }
        internal static string NameOf(int id) { lock (ids) return ids.FirstOrDefault(e => e.Value == id).Key ?? "#" + id; }
        // Unity's queues: Geometry, and Transparent for sprite and UI shaders.
        internal int queue { get { return name.StartsWith("Sprites/") || name.StartsWith("UI/") ? 3000 : 2000; } }
    }

    // Named shader properties, as a material or a property block holds them.
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal T Get<T>(string name, T fallback) { return values.TryGetValue(name, out object v) && v is T t ? t : fallback; }
        public void SetColor(int nameID, Color value) { values[Shader.NameOf(nameID)] = value; }
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();
        readonly HashSet<string> keywords = new HashSet<string>();
        int queue = -1;

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            foreach (var e in source.properties.values) properties.values[e.Key] = e.Value;
            queue = source.queue;
            keywords.UnionWith(source.keywords);
            name = source.name;
        }

        [field: SerializeField] public Shader shader { get; set; }
        public Color color { get { return properties.Get("_Color", Color.white); } set { properties.values["_Color"] = value; } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        // -1: the shader's queue.
        public int renderQueue { get { return queue >= 0 ? queue : shader != null ? shader.queue : 2000; } set { queue = value; } }

        public bool HasProperty(string name) { return properties.values.ContainsKey(name) || name == "_Color" || name == "_MainTex"; }
        public void SetFloat(string name, float value) { properties.values[name] = value; }
        public float GetFloat(string name) { return properties.Get(name, 0f); }
        public void SetTexture(string name, Texture value) { properties.values[name] = value; }
        public Texture GetTexture(string name) { return properties.Get<Texture>(name, null); }
        public void SetTextureScale(string name, Vector2 value) { properties.values[name + "_ST.scale"] = value; }
        public void SetTextureOffset(string name, Vector2 value) { properties.values[name + "_ST.offset"] = value; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] shared;
        bool[] owned;
        MaterialPropertyBlock block;

        internal virtual string DefaultShader { get { return "Standard"; } }
        Material[] Shared
        {
            get { return shared ?? (shared = new[] { new Material(Shader.Find(DefaultShader)) { name = "Default-Material" } }); }
        }

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public int sortingOrder { get; set; }

        public Material sharedMaterial { get { return Shared.FirstOrDefault(); } set { sharedMaterials = new[] { value }; } }
        public Material[] sharedMaterials { get { return (Material[])Shared.Clone(); } set { shared = (Material[])value.Clone(); owned = null; } }
        // Reading material(s) gives this renderer its own copies, as Unity does.
        public Material material { get { return materials.FirstOrDefault(); } set { sharedMaterials = new[] { value }; } }
        public Material[] materials
        {
            get
            {
                var m = Shared;
                if (owned == null || owned.Length != m.Length) owned = new bool[m.Length];
                for (int i = 0; i < m.Length; i++)
                {
                    if (!owned[i] && m[i] != null) { m[i] = new Material(m[i]) { name = m[i].name + " (Instance)" }; owned[i] = true; }
                }
                return (Material[])m.Clone();
            }
            set { sharedMaterials = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? null : new MaterialPropertyBlock();
            if (properties != null) foreach (var e in properties.values) block.values[e.Key] = e.Value;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Vector2? drawSize;
        internal override string DefaultShader { get { return "Sprites/Default"; } }
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
        // The sprite's size in world units unless a size was set.
        public Vector2 size
        {
            get { return drawSize ?? (sprite != null ? sprite.rect.size / sprite.pixelsPerUnit : Vector2.zero); }
            set { drawSize = value; }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] points = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, Math.Max(0, value)); } }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
    }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Light : Behaviour
    {
        [field: SerializeField] public LightShadows shadows { get; set; }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            this.alphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }
    }

    public static class ColorUtility
    {
        static readonly Dictionary<string, Color> names = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", Color.red }, { "cyan", Color.cyan }, { "blue", Color.blue }, { "darkblue", new Color(0f, 0f, 160f / 255f) },
            { "lightblue", new Color(173f / 255f, 216f / 255f, 230f / 255f) }, { "purple", new Color(128f / 255f, 0f, 128f / 255f) },
            { "yellow", new Color(1f, 1f, 0f) }, { "lime", Color.green }, { "fuchsia", Color.magenta }, { "white", Color.white },
            { "silver", new Color(192f / 255f, 192f / 255f, 192f / 255f) }, { "grey", new Color(128f / 255f, 128f / 255f, 128f / 255f) },
            { "black", Color.black }, { "orange", new Color(1f, 165f / 255f, 0f) }, { "brown", new Color(165f / 255f, 42f / 255f, 42f / 255f) },
            { "maroon", new Color(128f / 255f, 0f, 0f) }, { "green", new Color(0f, 128f / 255f, 0f) }, { "olive", new Color(128f / 255f, 128f / 255f, 0f) },
            { "navy", new Color(0f, 0f, 128f / 255f) }, { "teal", new Color(0f, 128f / 255f, 128f / 255f) }, { "aqua", Color.cyan }, { "magenta", Color.magenta },
        };

        // "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.black;
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#') return names.TryGetValue(htmlString, out color);
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
            if (hex.Length != 6 && hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            if (hex.Length == 6) v = v << 8 | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}
