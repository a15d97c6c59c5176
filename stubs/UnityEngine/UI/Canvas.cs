// Stand-in for UnityEngine's UI module: Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility (2D math on the
// RectTransforms' rects; with no camera a screen point is a point of the world, as for an overlay canvas).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [field: SerializeField] public RenderMode renderMode { get; set; }
        [field: SerializeField] public Camera worldCamera { get; set; }
        [field: SerializeField] public float planeDistance { get; set; } = 100f;
        [field: SerializeField] public float scaleFactor { get; set; } = 1f;
        [field: SerializeField] public bool overrideSorting { get; set; }
        [field: SerializeField] public int sortingOrder { get; set; }
        public static void ForceUpdateCanvases() { }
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
