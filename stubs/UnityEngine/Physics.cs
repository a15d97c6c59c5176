// Stand-in for Unity's physics: colliders keep their shapes, and Physics.Raycast / Physics2D.Raycast test a ray for
// real against the enabled colliders of active objects (boxes, spheres, 2D boxes), filtered by layer mask. A
// Rigidbody keeps its state and moves by its velocity (with gravity) once a frame; nothing else is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get { return o; } set { o = value; } }
        public Vector3 direction { get { return d; } set { d = value.normalized; } }
        public Vector3 GetPoint(float distance) { return o + d * distance; }
        public override string ToString() { return string.Format("Origin: {0}, Dir: {1}", o, d); }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public struct LayerMask
    {
        // The layers that the project uses (Unity's built-in ones and the game's own), by number.
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Level", "Units", "DropLayer", "TouchBlockerMaskLayer", "", "", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
        };

        int mask;
        public int value { get { return mask; } set { mask = value; } }
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { mask = intVal }; }
        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName ?? "") is int i && i >= 0 && layerName != "" ? i : -1; }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public Rigidbody() { PlayerLoop.stepped.Add(this); }
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public void MovePosition(Vector3 p) { transform.position = p; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float dt = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f;
            float m = mode == ForceMode.Force || mode == ForceMode.Impulse ? mass : 1f;
            velocity += force * (dt / m);
        }
        internal override void Step()
        {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            if (useGravity) velocity += Physics.gravity * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
        }
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        // The distance along the ray (in world units) and the normal where the ray first meets this shape.
        internal virtual bool Hit(Ray ray, out float distance, out Vector3 normal) { distance = 0f; normal = Vector3.zero; return false; }

        // Slab test of a world ray against a box (center, size) in the local space of a placed, turned and scaled frame.
        // As in Unity, a ray that starts inside the shape hits it at once in 2D (fromInside), and not at all in 3D.
        internal static bool HitBox(Ray ray, Vector3 position, Quaternion rotation, Vector3 scale, Vector3 center, Vector3 size, bool fromInside, out float distance, out Vector3 normal)
        {
            var inv = Quaternion.Inverse(rotation);
            Vector3 o = inv * (ray.origin - position), d = inv * ray.direction;
            o = new Vector3(o.x / scale.x, o.y / scale.y, o.z / scale.z) - center;
            d = new Vector3(d.x / scale.x, d.y / scale.y, d.z / scale.z);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            distance = 0f; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z, h = (i == 0 ? size.x : i == 1 ? size.y : size.z) / 2f;
                if (Mathf.Abs(di) < 1e-9f) { if (oi < -h || oi > h) return false; continue; }
                float t1 = (-h - oi) / di, t2 = (h - oi) / di;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                if (t1 > near) { near = t1; axis = i; }
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            if (near < 0f && !fromInside) return false;
            if (near < 0f) { normal = -ray.direction; return true; }
            var n = axis == 0 ? new Vector3(-Mathf.Sign(d.x), 0f, 0f) : axis == 1 ? new Vector3(0f, -Mathf.Sign(d.y), 0f) : new Vector3(0f, 0f, -Mathf.Sign(d.z));
            distance = Vector3.Distance(ray.origin, position + rotation * Vector3.Scale(scale, o + d * near + center));
            normal = (rotation * new Vector3(n.x / scale.x, n.y / scale.y, n.z / scale.z)).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size)); } }
        internal override bool Hit(Ray ray, out float distance, out Vector3 normal)
        {
            return HitBox(ray, transform.position, transform.rotation, transform.lossyScale, center, size, false, out distance, out normal);
        }
    }

    public class SphereCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        internal override bool Hit(Ray ray, out float distance, out Vector3 normal)
        {
            var c = transform.TransformPoint(center);
            var s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), disc = b * b - (Vector3.Dot(oc, oc) - r * r);
            distance = 0f; normal = Vector3.zero;
            if (disc < 0f) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f) return false;
            distance = t;
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1, IgnoreRaycastLayer = 4;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(ray, out RaycastHit _, maxDistance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = RaycastAll(ray, maxDistance, layerMask).FirstOrDefault();
            return hitInfo.collider != null;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }
        // Nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in PlayerLoop.Find(typeof(Collider), false))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Hit(ray, out float d, out Vector3 n) && d <= maxDistance) hits.Add(new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public class Collider2D : Behaviour
    {
        [field: SerializeField] public Vector2 offset { get; set; }
        [field: SerializeField] public bool isTrigger { get; set; }
        internal virtual bool Hit(Vector2 origin, Vector2 direction, out float distance, out Vector2 normal) { distance = 0f; normal = Vector2.zero; return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        [field: SerializeField] public Vector2 size { get; set; } = Vector2.one;
        // The box in the plane of the object, turned about z with it.
        internal override bool Hit(Vector2 origin, Vector2 direction, out float distance, out Vector2 normal)
        {
            var ray = new Ray(new Vector3(origin.x, origin.y, transform.position.z), new Vector3(direction.x, direction.y, 0f));
            var scale = transform.lossyScale;
            bool hit = Collider.HitBox(ray, transform.position, Quaternion.Euler(0f, 0f, transform.eulerAngles.z), new Vector3(scale.x, scale.y, 1f),
                offset, new Vector3(size.x, size.y, 1f), true, out distance, out Vector3 n);
            normal = n;
            return hit;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = default(RaycastHit2D);
            foreach (Collider2D c in PlayerLoop.Find(typeof(Collider2D), false))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Hit(origin, direction.normalized, out float d, out Vector2 n) && d <= distance && (best.collider == null || d < best.distance))
                {
                    best = new RaycastHit2D { point = origin + direction.normalized * d, normal = n, distance = d, fraction = float.IsInfinity(distance) ? 0f : d / distance, collider = c };
                }
            }
            return best;
        }
    }
}
