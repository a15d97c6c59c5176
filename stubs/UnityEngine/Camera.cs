// Stand-in for UnityEngine.Camera: the main camera (enabled, tagged MainCamera), its settings, and the real
// perspective and orthographic projection between world and screen (Screen's size) from its transform.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        const float nearClipPlane = 0.3f;

        public static Camera main
        {
            get { return PlayerLoop.Find(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled && c.CompareTag("MainCamera")).OrderBy(c => c.depth).FirstOrDefault(); }
        }

        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public bool orthographic { get; set; }
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;
        [field: SerializeField] public float depth { get; set; }
        [field: SerializeField] public int cullingMask { get; set; } = -1;
        [field: SerializeField] public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            depth = other.depth; cullingMask = other.cullingMask; clearFlags = other.clearFlags;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        // Half the extent of the view at depth z (perspective) or at any depth (orthographic).
        Vector2 Half(float z)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * z;
            return new Vector2(h * pixelWidth / pixelHeight, h);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = Half(local.z);
            return new Vector3((local.x / half.x + 1f) / 2f * pixelWidth, (local.y / half.y + 1f) / 2f * pixelHeight, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var half = Half(position.z);
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * half.x, (position.y / pixelHeight * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }
        // A ray from the near plane through the point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.forward : near - transform.position);
        }
    }
}
