// Stand-in for UnityEngine.Input: keys, mouse buttons, the pointer and touches, all backed by state that the host or
// a test sets (SetKey, SetMouseButton, mousePosition, SetTouches). A change shows from the next frame on: GetKeyDown
// and GetKeyUp hold for that one frame. Nothing is pressed by default. A press of the left mouse button sends
// OnMouseDown to the collider under the pointer, as the player does.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> pending = new List<KeyValuePair<KeyCode, bool>>();
        static Touch[] current = new Touch[0], next;

        public static void SetKey(KeyCode key, bool pressed) { lock (pending) pending.Add(new KeyValuePair<KeyCode, bool>(key, pressed)); }
        public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
        public static void SetTouches(params Touch[] touches) { lock (pending) next = touches ?? new Touch[0]; }

        // At the start of each frame: the changes made since the last one take effect.
        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            lock (pending)
            {
                foreach (var p in pending)
                {
                    if (p.Value && held.Add(p.Key)) down.Add(p.Key);
                    if (!p.Value && held.Remove(p.Key)) up.Add(p.Key);
                }
                pending.Clear();
                if (next != null) { current = next; next = null; }
            }
        }
        internal static void Reset()
        {
            lock (pending) { pending.Clear(); next = null; }
            held.Clear(); down.Clear(); up.Clear();
            current = new Touch[0];
            mousePosition = Vector3.zero;
        }

        // Before Update: OnMouseDown to the object of the collider that a ray from Camera.main through the pointer meets first.
        internal static void SendMouseEvents()
        {
            var camera = Camera.main;
            if (!GetMouseButtonDown(0) || camera == null) return;
            if (Physics.Raycast(camera.ScreenPointToRay(mousePosition), out RaycastHit hit, float.PositiveInfinity, camera.cullingMask & Physics.DefaultRaycastLayers))
                hit.transform.gameObject.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static Touch[] touches { get { return current.ToArray(); } }
    }
}
