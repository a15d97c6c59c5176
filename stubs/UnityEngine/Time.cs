// Stand-in for UnityEngine.Time: the clock that the stand-in PlayerLoop advances frame by frame.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float realtimeSinceStartup { get { return (float)PlayerLoop.clock.Elapsed.TotalSeconds; } }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; internal set; }
    }
}
