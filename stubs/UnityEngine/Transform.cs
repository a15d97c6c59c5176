// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy (parent, children, sibling order) and the
// local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        // Serialized as in the scene or prefab data (a prefab's part stands where its data puts it).
        [field: SerializeField] public Vector3 localPosition { get; set; }
        [field: SerializeField] public Quaternion localRotation { get; set; } = Quaternion.identity;
        [field: SerializeField] public Vector3 localScale { get; set; } = Vector3.one;

        internal void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            if (this is RectTransform r && other is RectTransform o)
            {
                r.anchorMin = o.anchorMin; r.anchorMax = o.anchorMax; r.pivot = o.pivot; r.sizeDelta = o.sizeDelta;
            }
        }

        // Takes the place of another transform of the same GameObject (AddComponent<RectTransform>).
        internal void Replace(Transform other)
        {
            CopyFrom(other);
            parentTransform = other.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(other)] = this;
            foreach (var child in other.children) { child.parentTransform = this; children.Add(child); }
        }

        internal IEnumerable<Transform> Walk()
        {
            yield return this;
            foreach (var child in children.ToList())
            {
                foreach (var t in child.Walk()) yield return t;
            }
        }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
        public bool IsChildOf(Transform other) { for (var t = this; t != null; t = t.parentTransform) if (t == other) return true; return false; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            if (p != null && p.IsChildOf(this)) throw new InvalidOperationException("Cannot make a transform a child of itself.");
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasActive = gameObject == null || gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (gameObject != null && !wasActive && gameObject.activeInHierarchy) gameObject.Activate(true);
        }
        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void DetachChildren() { foreach (var child in children.ToList()) child.SetParent(null, true); }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) { return Find(n); }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public bool hasChanged { get; set; }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        [field: SerializeField] public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        [field: SerializeField] public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        [field: SerializeField] public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        [field: SerializeField] public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }

        // The size along an axis: sizeDelta plus the anchors' share of the parent's size.
        float Size(int axis)
        {
            float parentSize = parent is RectTransform p ? (axis == 0 ? p.rect.width : p.rect.height) : 0f;
            return sizeDelta[axis] + (anchorMax[axis] - anchorMin[axis]) * parentSize;
        }
        public Rect rect { get { float w = Size(0), h = Size(1); return new Rect(-pivot.x * w, -pivot.y * h, w, h); } }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            float parentSize = parent is RectTransform p ? (axis == 0 ? p.rect.width : p.rect.height) : 0f;
            var s = sizeDelta;
            s[(int)axis] = size - (anchorMax[(int)axis] - anchorMin[(int)axis]) * parentSize;
            sizeDelta = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 min = anchorMin, max = anchorMax, s = sizeDelta, p = anchoredPosition;
            min[axis] = max[axis] = end ? 1f : 0f;
            s[axis] = size;
            p[axis] = end ? -inset - size * (1f - pivot[axis]) : inset + size * pivot[axis];
            anchorMin = min; anchorMax = max; sizeDelta = s; anchoredPosition = p;
        }

        public void GetWorldCorners(Vector3[] corners) { GetCorners(corners, true); }
        public void GetLocalCorners(Vector3[] corners) { GetCorners(corners, false); }
        void GetCorners(Vector3[] corners, bool world)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
            if (world) for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
