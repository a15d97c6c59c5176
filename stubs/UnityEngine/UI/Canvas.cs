// Stand-in for UnityEngine's UI module: Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility (2D math on the
// RectTransforms' rects; with no camera a screen point is a point of the world, as for an overlay canvas).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_PlaneDistance = 100f, m_ScaleFactor = 1f;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; Fit(); } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; Fit(); } }
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; Fit(); } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; Fit(); } }
        [field: SerializeField] public bool overrideSorting { get; set; }
        [field: SerializeField] public int sortingOrder { get; set; }
        public static void ForceUpdateCanvases() { }

        void Awake() { Fit(); }

        // A root canvas in screen space covers the screen: its rect is the screen's size over the scale factor, and one
        // unit of it spans scaleFactor pixels, on the screen itself (a screen point is a world point) or at
        // planeDistance before its camera. Done when it wakes, when these settings change and before a raycast.
        internal void Fit()
        {
            var rt = transform as RectTransform;
            if (rt == null || m_RenderMode == RenderMode.WorldSpace || rt.parent != null && rt.parent.GetComponentsInParent<Canvas>(true).Length > 0) return;
            float w = Screen.width, h = Screen.height, s = m_ScaleFactor <= 0f ? 1f : m_ScaleFactor;
            var cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            Vector3 center = new Vector3(w / 2f, h / 2f, 0f);
            float perPixel = 1f;
            if (cam != null)
            {
                center = cam.ScreenToWorldPoint(new Vector3(w / 2f, h / 2f, m_PlaneDistance));
                perPixel = (cam.ScreenToWorldPoint(new Vector3(w / 2f + 1f, h / 2f, m_PlaneDistance)) - center).magnitude;
            }
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / s, h / s);
            rt.rotation = cam != null ? cam.transform.rotation : Quaternion.identity;
            rt.localScale = Vector3.one * (s * perPixel);
            rt.position = center;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [field: SerializeField] public float alpha { get; set; } = 1f;
        [field: SerializeField] public bool interactable { get; set; } = true;
        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
        [field: SerializeField] public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        float alpha = 1f;
        Color color = Color.white;
        public float GetAlpha() { return alpha; }
        public void SetAlpha(float value) { alpha = value; }
        public Color GetColor() { return color; }
        public void SetColor(Color value) { color = value; }
    }

    public static class RectTransformUtility
    {
        // Where the ray through the screen point meets the rect's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, -100f), dir = Vector3.forward;
            if (cam != null)
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                dir = ray.direction;
            }
            var normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(dir, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            if (t < 0f) return false;
            worldPoint = origin + dir * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return rect != null && ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }
    }
}
