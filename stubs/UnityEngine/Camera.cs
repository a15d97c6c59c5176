// Stand-in for UnityEngine.Camera: the main camera (enabled, tagged MainCamera), its settings, and the real
// perspective and orthographic projection between world, viewport and screen (Screen's size) from its transform.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        [SerializeField] float? fixedAspect;

        public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public static Camera[] allCameras { get { return PlayerLoop.Find(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); } }
        public static int allCamerasCount { get { return allCameras.Length; } }

        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public bool orthographic { get; set; }
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        [field: SerializeField] public float farClipPlane { get; set; } = 1000f;
        [field: SerializeField] public float depth { get; set; }
        [field: SerializeField] public int cullingMask { get; set; } = -1;
        [field: SerializeField] public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        [field: SerializeField] public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [field: SerializeField] public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public float aspect { get { return fixedAspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); } set { fixedAspect = value; } }
        public void ResetAspect() { fixedAspect = null; }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; cullingMask = other.cullingMask;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; rect = other.rect; fixedAspect = other.fixedAspect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        // Half the extent of the view at one unit of depth (perspective) or in all (orthographic).
        Vector2 Half(float z)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * z;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = Half(local.z);
            return new Vector3((local.x / half.x + 1f) / 2f, (local.y / half.y + 1f) / 2f, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = Half(position.z);
            var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }

        // A ray from the near plane through the point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var dir = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, dir);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
