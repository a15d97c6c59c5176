// Stand-in for Unity's physics: colliders keep their shapes, and Physics.Raycast / Physics2D.Raycast test a ray for
// real against the enabled box colliders of active objects, filtered by layer mask. A Rigidbody keeps the state it is
// given; nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get { return o; } }
        public Vector3 direction { get { return d; } }
        internal Vector3 GetPoint(float distance) { return o + d * distance; }
    }

    public struct RaycastHit
    {
        internal Collider collider;
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct RaycastHit2D
    {
        internal Collider2D collider;
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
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

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName ?? "") is int i && i >= 0 && layerName != "" ? i : -1; }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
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
        internal override bool Hit(Ray ray, out float distance, out Vector3 normal)
        {
            return HitBox(ray, transform.position, transform.rotation, transform.lossyScale, center, size, false, out distance, out normal);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        // The nearest hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in PlayerLoop.Find(typeof(Collider), false))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Hit(ray, out float d, out Vector3 n) && d <= maxDistance) hits.Add(new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c });
            }
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }
    }

    public class Collider2D : Behaviour
    {
        [field: SerializeField] public Vector2 offset { get; set; }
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
        const int DefaultRaycastLayers = -5;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = default(RaycastHit2D);
            foreach (Collider2D c in PlayerLoop.Find(typeof(Collider2D), false))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Hit(origin, direction.normalized, out float d, out Vector2 n) && d <= distance && (best.collider == null || d < best.distance))
                {
                    best = new RaycastHit2D { point = origin + direction.normalized * d, normal = n, distance = d, collider = c };
                }
            }
            return best;
        }
    }
}
