// Stand-in for Unity's rendering classes: Shader, Material, MaterialPropertyBlock, the renderers, Light, Bounds,
// Gradient and ColorUtility. They keep the state they are given (materials, properties, colours, positions) and
// draw nothing.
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
        [field: SerializeField] public int renderQueue { get; set; } = 2000;
        public bool isSupported { get { return true; } }
    }

    // Named shader properties, as a material or a property block holds them.
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        T Get<T>(string name, T fallback) { return values.TryGetValue(name, out object v) && v is T t ? t : fallback; }

        public bool isEmpty { get { return values.Count == 0; } }
        public void Clear() { values.Clear(); }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOf(nameID), value); }
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOf(nameID), value); }
        public void SetInt(string name, int value) { values[name] = (float)value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOf(nameID), value); }
        public Color GetColor(string name) { return Get(name, default(Color)); }
        public Color GetColor(int nameID) { return GetColor(Shader.NameOf(nameID)); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public float GetFloat(int nameID) { return GetFloat(Shader.NameOf(nameID)); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public Vector4 GetVector(string name) { return Get(name, default(Vector4)); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        int queue = -1;

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
            name = source.name;
        }

        [field: SerializeField] public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public int renderQueue { get { return queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; } set { queue = value; } }
        public string[] shaderKeywords { get { return keywords.ToArray(); } set { keywords.Clear(); keywords.UnionWith(value); } }
        public int passCount { get { return 1; } }

        public bool HasProperty(string name) { return properties.values.ContainsKey(name) || name == "_Color" || name == "_MainTex"; }
        public bool HasProperty(int nameID) { return HasProperty(Shader.NameOf(nameID)); }
        public void SetColor(string name, Color value) { properties.SetColor(name, value); }
        public void SetColor(int nameID, Color value) { properties.SetColor(nameID, value); }
        public Color GetColor(string name) { return properties.values.ContainsKey(name) ? properties.GetColor(name) : name == "_Color" ? Color.white : default(Color); }
        public Color GetColor(int nameID) { return GetColor(Shader.NameOf(nameID)); }
        public void SetFloat(string name, float value) { properties.SetFloat(name, value); }
        public void SetFloat(int nameID, float value) { properties.SetFloat(nameID, value); }
        public float GetFloat(string name) { return properties.GetFloat(name); }
        public float GetFloat(int nameID) { return properties.GetFloat(nameID); }
        public void SetInt(string name, int value) { properties.SetInt(name, value); }
        public void SetInt(int nameID, int value) { SetInt(Shader.NameOf(nameID), value); }
        public int GetInt(string name) { return properties.GetInt(name); }
        public void SetVector(string name, Vector4 value) { properties.SetVector(name, value); }
        public Vector4 GetVector(string name) { return properties.GetVector(name); }
        public void SetTexture(string name, Texture value) { properties.SetTexture(name, value); }
        public void SetTexture(int nameID, Texture value) { properties.SetTexture(nameID, value); }
        public Texture GetTexture(string name) { return properties.GetTexture(name); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOf(nameID)); }
        public void SetTextureScale(string name, Vector2 value) { properties.values[name + "_ST.scale"] = value; }
        public Vector2 GetTextureScale(string name) { return properties.values.TryGetValue(name + "_ST.scale", out object v) ? (Vector2)v : Vector2.one; }
        public void SetTextureOffset(string name, Vector2 value) { properties.values[name + "_ST.offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return properties.values.TryGetValue(name + "_ST.offset", out object v) ? (Vector2)v : Vector2.zero; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        public void SetOverrideTag(string tag, string value) { tags[tag] = value; }
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") { return tags.TryGetValue(tag, out var v) ? v : defaultValue; }
        public void CopyPropertiesFromMaterial(Material mat)
        {
            properties.values.Clear();
            foreach (var e in mat.properties.values) properties.values[e.Key] = e.Value;
            keywords.Clear(); keywords.UnionWith(mat.keywords);
            tags.Clear(); foreach (var e in mat.tags) tags[e.Key] = e.Value;
            queue = mat.queue;
        }
    }


    public class Renderer : Component
    {
        [SerializeField] Material[] shared;
        bool[] owned;
        MaterialPropertyBlock block;

        internal virtual string DefaultShader { get { return "Standard"; } }
        Material[] Shared
        {
            get
            {
                if (shared == null) { shared = new[] { new Material(Shader.Find(DefaultShader)) { name = "Default-Material" } }; owned = new bool[1]; }
                return shared;
            }
        }

        [field: SerializeField] public bool enabled { get; set; } = true;
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        [field: SerializeField] public int sortingOrder { get; set; }
        [field: SerializeField] public string sortingLayerName { get; set; } = "Default";
        [field: SerializeField] public int sortingLayerID { get; set; }
        [field: SerializeField] public bool receiveShadows { get; set; } = true;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(transform.lossyScale, LocalSize)); } }
        internal virtual Vector3 LocalSize { get { return Vector3.one; } }

        public Material sharedMaterial { get { return Shared.FirstOrDefault(); } set { sharedMaterials = new[] { value }; } }
        public Material[] sharedMaterials
        {
            get { return (Material[])Shared.Clone(); }
            set { shared = (Material[])value.Clone(); owned = new bool[shared.Length]; }
        }
        // Reading material(s) gives this renderer its own copies, as Unity does.
        public Material material { get { return materials.FirstOrDefault(); } set { sharedMaterial = value; } }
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
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (block != null) foreach (var e in block.values) dest.values[e.Key] = e.Value;
        }
        public bool HasPropertyBlock() { return block != null; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        [field: SerializeField] public Transform rootBone { get; set; }
        [field: SerializeField] public Transform[] bones { get; set; } = new Transform[0];
        [field: SerializeField] public bool updateWhenOffscreen { get; set; }
        public float GetBlendShapeWeight(int index) { return weights.TryGetValue(index, out float w) ? w : 0f; }
        public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }
    }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Vector2? drawSize;
        internal override string DefaultShader { get { return "Sprites/Default"; } }
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public bool flipX { get; set; }
        [field: SerializeField] public bool flipY { get; set; }
        [field: SerializeField] public SpriteDrawMode drawMode { get; set; }
        public Vector2 size
        {
            get { return drawSize ?? (sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero); }
            set { drawSize = value; }
        }
        internal override Vector3 LocalSize { get { return size; } }
    }

    public sealed class TrailRenderer : Renderer
    {
        [field: SerializeField] public float time { get; set; } = 5f;
        [field: SerializeField] public bool emitting { get; set; } = true;
        [field: SerializeField] public float startWidth { get; set; } = 1f;
        [field: SerializeField] public float endWidth { get; set; } = 1f;
        [field: SerializeField] public float widthMultiplier { get; set; } = 1f;
        [field: SerializeField] public Color startColor { get; set; } = Color.white;
        [field: SerializeField] public Color endColor { get; set; } = Color.white;
        [field: SerializeField] public bool autodestruct { get; set; }
        public int positionCount { get { return 0; } }
        public void Clear() { }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] points = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, Math.Max(0, value)); } }
        [Obsolete("Use positionCount instead")] public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, points.Length); Array.Copy(points, positions, n); return n; }
        [field: SerializeField] public bool useWorldSpace { get; set; } = true;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public float startWidth { get; set; } = 1f;
        [field: SerializeField] public float endWidth { get; set; } = 1f;
        [field: SerializeField] public float widthMultiplier { get; set; } = 1f;
        [field: SerializeField] public Color startColor { get; set; } = Color.white;
        [field: SerializeField] public Color endColor { get; set; } = Color.white;
        public override Bounds bounds
        {
            get
            {
                if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(World(points[0]), Vector3.zero);
                foreach (var p in points) b.Encapsulate(World(p));
                return b;
            }
        }
        Vector3 World(Vector3 p) { return useWorldSpace ? p : transform.TransformPoint(p); }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Light : Behaviour
    {
        [field: SerializeField] public LightType type { get; set; } = LightType.Point;
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public float range { get; set; } = 10f;
        [field: SerializeField] public float spotAngle { get; set; } = 30f;
        [field: SerializeField] public LightShadows shadows { get; set; }
        [field: SerializeField] public float shadowStrength { get; set; } = 1f;
        [field: SerializeField] public int cullingMask { get; set; } = -1;
    }

    [Serializable]
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
        public void Encapsulate(Bounds bounds) { Encapsulate(bounds.min); Encapsulate(bounds.max); }
        public bool Contains(Vector3 p) { return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z; }
        public bool Intersects(Bounds b) { return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z; }
        public override string ToString() { return string.Format("Center: {0}, Extents: {1}", center, extents); }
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
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            this.alphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        public Color Evaluate(float time)
        {
            var c = Blend(colorKeys.Select(k => new KeyValuePair<float, Color>(k.time, k.color)).ToArray(), time);
            var a = Blend(alphaKeys.Select(k => new KeyValuePair<float, Color>(k.time, new Color(k.alpha, 0f, 0f))).ToArray(), time);
            return new Color(c.r, c.g, c.b, a.r);
        }

        static Color Blend(KeyValuePair<float, Color>[] keys, float t)
        {
            if (keys.Length == 0) return Color.white;
            if (t <= keys[0].Key) return keys[0].Value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= keys[i].Key) return Color.Lerp(keys[i - 1].Value, keys[i].Value, (t - keys[i - 1].Key) / Mathf.Max(1e-6f, keys[i].Key - keys[i - 1].Key));
            }
            return keys[keys.Length - 1].Value;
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
        public static string ToHtmlStringRGB(Color color) { Color32 c = color; return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b); }
        public static string ToHtmlStringRGBA(Color color) { Color32 c = color; return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a); }
    }
}
