// Stand-in for UnityEngine.SceneManagement. The project has no scene files: the host and tests register a builder
// for each scene name (SceneManager.RegisterScene, in build order); loading a scene runs its builder, and the objects
// it makes belong to that scene; as in Unity, a name to load matches without regard to case. An unregistered name
// loads as an empty scene. Single mode first destroys the objects of the loaded scenes (but not those kept by
// DontDestroyOnLoad).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        internal Scene(int handle) { this.handle = handle; }

        SceneManager.Entry Entry { get { return SceneManager.EntryOf(handle); } }
        public string name { get { return Entry?.name; } }
        public int buildIndex { get { return Entry?.buildIndex ?? -1; } }
        public bool isLoaded { get { return Entry?.loaded ?? false; } }
        public bool IsValid() { return Entry != null; }
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return IsValid() ? PlayerLoop.Objects().Where(g => g.transform.parent == null && g.scene.handle == h).ToArray() : new GameObject[0];
        }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public bool Equals(Scene other) { return handle == other.handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal class Entry
        {
            public int handle, buildIndex;
            public string name;
            public bool loaded;
        }

        static readonly List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
        static readonly List<Entry> scenes = new List<Entry>();
        static readonly Entry kept = new Entry { handle = -1, buildIndex = -1, name = "DontDestroyOnLoad", loaded = true };
        static Entry active;
        static int nextHandle;
        static int? building;

        static SceneManager() { Reset(); }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        // Stand-in only: the scene of this name (a new one, or in place of an earlier builder) is built by build().
        public static void RegisterScene(string sceneName, Action build)
        {
            int i = builders.FindIndex(b => b.Key == sceneName);
            if (i >= 0) builders[i] = new KeyValuePair<string, Action>(sceneName, build);
            else builders.Add(new KeyValuePair<string, Action>(sceneName, build));
        }

        // A fresh player: one empty, untitled scene.
        internal static void Reset()
        {
            scenes.Clear();
            active = new Entry { handle = ++nextHandle, buildIndex = -1, name = "", loaded = true };
            scenes.Add(active);
            building = null;
        }

        internal static Entry EntryOf(int handle) { return handle == kept.handle ? kept : scenes.FirstOrDefault(s => s.handle == handle); }
        // The scene that a new GameObject joins: the one being built, else the active one.
        internal static int Target { get { return building ?? active.handle; } }

        public static Scene GetActiveScene() { return new Scene(active.handle); }
        public static bool SetActiveScene(Scene scene)
        {
            var e = scenes.FirstOrDefault(s => s.handle == scene.handle && s.loaded);
            if (e == null) throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            if (e == active) return true;
            var old = GetActiveScene();
            active = e;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneByName(string name)
        {
            return new Scene(scenes.FirstOrDefault(s => s.name == name)?.handle ?? 0);
        }

        // As in Unity, LoadScene completes at the start of the next frame.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { PlayerLoop.Post(() => Load(sceneName, mode)); }

        // Loads in a later frame, once allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Later(op => { if (!op.allowSceneActivation) return false; Load(sceneName, mode); return true; });
        }

        static AsyncOperation Later(Func<AsyncOperation, bool> step)
        {
            int frame = Time.frameCount;
            AsyncOperation op = null;
            op = new AsyncOperation(() => op != null && Time.frameCount > frame && step(op));
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            int index = builders.FindIndex(b => string.Equals(b.Key, sceneName, StringComparison.OrdinalIgnoreCase));
            var entry = new Entry { handle = ++nextHandle, name = index >= 0 ? builders[index].Key : sceneName, buildIndex = index };
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in scenes.ToList()) Unload(old);
            }
            scenes.Add(entry);
            var before = active;
            if (mode == LoadSceneMode.Single) active = entry;
            building = entry.handle;
            try { if (entry.buildIndex >= 0) builders[entry.buildIndex].Value?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = null; }
            entry.loaded = true;
            if (mode == LoadSceneMode.Single) Time.timeSinceLevelLoad = 0f;
            sceneLoaded?.Invoke(new Scene(entry.handle), mode);
            if (before != active) activeSceneChanged?.Invoke(new Scene(before.handle), new Scene(active.handle));
        }

        static void Unload(Entry e)
        {
            foreach (var go in new Scene(e.handle).GetRootGameObjects()) PlayerLoop.DestroyNow(go);
            e.loaded = false;
            scenes.Remove(e);
            sceneUnloaded?.Invoke(new Scene(e.handle));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var e = scenes.FirstOrDefault(s => s.handle == scene.handle);
            if (e == null || scenes.Count == 1) return null;
            return Later(op =>
            {
                if (!scenes.Contains(e)) return true;
                Unload(e);
                if (active == e) SetActiveScene(new Scene(scenes[0].handle));
                return true;
            });
        }
    }
}
