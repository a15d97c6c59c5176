// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout), Gizmos and Font: they keep the state they are given and
// draw nothing.
namespace UnityEngine
{
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
