// Stand-in for Code Stage's Advanced FPS Counter: the counter in the scene (it draws nothing); Dispose removes it.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
    public class AFPSCounter : MonoBehaviour
    {
        public static AFPSCounter Instance { get; private set; }

        void Awake() { if (Instance == null) Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        public static void Dispose() { if (Instance != null) Destroy(Instance); }
    }
}
