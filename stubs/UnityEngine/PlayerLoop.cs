// Stand-in for the Unity player's main loop: it runs Awake, OnEnable, Start, Update, LateUpdate, OnDisable and
// OnDestroy, steps coroutines and Invoke timers, carries out Destroy, advances Time, and delivers on the main thread
// what other threads post (a native plug-in's messages to a GameObject by name).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        // The folder that holds Application's data, persistent and streaming-assets folders.
        public static string dataRoot = Path.Combine(Path.GetTempPath(), "unity-player");

        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> assets = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static readonly List<Component> stepped = new List<Component>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        static float fixedTime;
        static int mainThread = Thread.CurrentThread.ManagedThreadId;

        class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float at, repeat;
        }

        public static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == mainThread; } }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static List<GameObject> Objects() { return objects.Where(g => !g.destroyed).ToList(); }
        internal static void Track(AsyncOperation op) { lock (operations) operations.Add(op); }

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (var go in Objects().Where(g => includeInactive || g.activeInHierarchy))
            {
                if (type.IsInstanceOfType(go)) found.Add(go);
                else found.AddRange(go.GetComponents(type));
            }
            found.AddRange(assets.Where(a => !a.destroyed && type.IsInstanceOfType(a)));
            return found;
        }

        // Runs an action on the main thread at the start of the next frame; safe from any thread.
        public static void Post(Action action) { posted.Enqueue(action); }

        // What Unity's native UnitySendMessage does: the message reaches the named GameObject on the main loop.
        public static void SendMessage(string objectName, string methodName, string message)
        {
            Post(() =>
            {
                var go = GameObject.Find(objectName);
                if (go == null) Debug.LogError("SendMessage: object " + objectName + " not found!");
                else go.SendMessage(methodName, message);
            });
        }

        static MethodInfo Method(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            lock (methods)
            {
                if (!methods.TryGetValue(key, out MethodInfo found))
                {
                    for (var t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
                    {
                        found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
                            .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                    }
                    methods[key] = found;
                }
                return found;
            }
        }

        internal static object Call(Object target, string name, object arg)
        {
            var m = Method(target.GetType(), name);
            if (m == null) throw new MissingMethodException(target.GetType().Name, name);
            return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
        }

        // Sends a Unity message; an IEnumerator result is started as a coroutine; exceptions are logged.
        internal static bool Invoke(Object target, string name, object arg)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static void Awake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Invoke(c, "Awake", null);
            }
            if (c is Behaviour b && b.enabledSelf && !c.destroyed && c.gameObject.activeInHierarchy) Invoke(c, "OnEnable", null);
        }

        internal static void Deactivating(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var t in go.transform.Walk().Where(t => t.gameObject.activeInHierarchy).ToList())
            {
                foreach (var c in t.gameObject.components.ToList()) Disable(c);
            }
        }

        static void Disable(Component c)
        {
            if (c is Behaviour b && b.enabledSelf && b.awoken) Invoke(c, "OnDisable", null);
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        internal static void ScheduleDestroy(Object obj, float delay) { doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                Deactivating(go);
                foreach (var t in go.transform.Walk().Reverse().ToList())
                {
                    foreach (var c in t.gameObject.components.ToList()) Destroyed(c);
                    t.gameObject.OnDestroyed();
                }
                go.transform.SetParent(null, false);
            }
            else if (obj is Component c)
            {
                if (c is Transform) throw new InvalidOperationException("Destroying the transform component is not permitted.");
                if (c.gameObject.activeInHierarchy) Disable(c);
                Destroyed(c);
                c.gameObject.Detach(c);
            }
            else
            {
                Invoke(obj, "OnDisable", null);
                Invoke(obj, "OnDestroy", null);
                obj.OnDestroyed();
            }
            objects.RemoveAll(g => g.destroyed);
        }

        static void Destroyed(Component c)
        {
            if (c.awoken) Invoke(c, "OnDestroy", null);
            if (c is MonoBehaviour mb) CancelInvoke(mb, null);
            c.destroyed = true;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invocations.Add(new Invocation { target = target, method = method, at = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invocations.RemoveAll(i => i.target == target && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invocations.Any(i => i.target == target && (method == null || i.method == method));
        }

        static List<MonoBehaviour> Running()
        {
            return Objects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                .Where(b => b.enabledSelf && b.awoken && !b.destroyed).ToList();
        }

        static void Each(string message, List<MonoBehaviour> behaviours)
        {
            foreach (var b in behaviours)
            {
                if (b.isActiveAndEnabled && !b.destroyed) Invoke(b, message, null);
            }
        }

        // One frame of the player: dt seconds of unscaled time pass.
        public static void Frame(float dt = 1f / 60f)
        {
            mainThread = Thread.CurrentThread.ManagedThreadId;
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;

            Input.BeginFrame();
            while (posted.TryDequeue(out Action action))
            {
                try { action(); } catch (Exception e) { Debug.LogException(e); }
            }

            var behaviours = Running();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                if (b.isActiveAndEnabled) Invoke(b, "Start", null);
            }
            behaviours = behaviours.Where(b => b.started).ToList();
            for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime) Each("FixedUpdate", behaviours);
            Input.SendMouseEvents();
            Each("Update", behaviours);
            stepped.RemoveAll(c => c.destroyed);
            foreach (var c in stepped.ToList())
            {
                try { if (!c.destroyed && c.gameObject != null) c.Step(); } catch (Exception e) { Debug.LogException(e); }
            }

            foreach (var i in invocations.Where(i => i.at <= Time.time).ToList())
            {
                if (i.repeat >= 0f) i.at += Math.Max(i.repeat, 1e-4f); else invocations.Remove(i);
                if (!i.target.destroyed) Invoke(i.target, i.method, null);
            }
            StepCoroutines(false);
            List<AsyncOperation> ops;
            lock (operations) ops = operations.ToList();
            foreach (var op in ops)
            {
                if (op.Poll()) lock (operations) operations.Remove(op);
            }
            Each("LateUpdate", behaviours);
            StepCoroutines(true);

            foreach (var d in doomed.Where(d => d.Value <= Time.time).ToList())
            {
                doomed.Remove(d);
                DestroyNow(d.Key);
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var b in Objects().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.coroutines.Count > 0).ToList())
            {
                foreach (var co in b.coroutines.ToList())
                {
                    if (co.Ready(endOfFrame)) co.Step();
                }
            }
        }

        // Runs frames at the pace of the real clock until done() holds; false when timeoutSeconds pass first.
        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            var start = clock.Elapsed.TotalSeconds;
            var last = start;
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds - start > timeoutSeconds) return false;
                Thread.Sleep(1);
                var now = clock.Elapsed.TotalSeconds;
                Frame((float)(now - last));
                last = now;
            }
            return true;
        }

        // Destroys every object and forgets every timer and operation: a fresh player for the next test or run.
        public static void Reset()
        {
            foreach (var go in Objects().Where(g => g.transform.parent == null)) DestroyNow(go);
            foreach (var asset in assets.ToList()) DestroyNow(asset);
            assets.Clear();
            objects.Clear();
            doomed.Clear();
            invocations.Clear();
            lock (operations) operations.Clear();
            while (posted.TryDequeue(out Action _)) { }
            stepped.Clear();
            Input.Reset();
            SceneManagement.SceneManager.Reset();
        }
    }
}
