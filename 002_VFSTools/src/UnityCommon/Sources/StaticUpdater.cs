/*
 * Runs registered static callbacks once per frame from a single scene-persistent component created
 * on first use. Add creates that component lazily through Instance, Update invokes the callbacks
 * in registration order, and Remove drops the first entry holding the given delegate. Outside play
 * mode Instance stays null, so Add and Remove do nothing.
 */
using UnityCommon.Util.std;
using UnityEngine;
using System.Collections.Generic;

namespace UnityCommon.Util
{
    public class StaticUpdater : MonoBehaviour
    {
        public delegate void StaticUpdate();

        private static StaticUpdater instance_;

        /// <summary>
        /// Name and callback pairs; the name is stored, but only the callback is used to invoke and
        /// remove entries.
        /// </summary>
        private List<pair<string, StaticUpdate>> updaters_ = new List<pair<string, StaticUpdate>>();

        private static StaticUpdater Instance
        {
            get
            {
                // Before creating a new object, Cleanup destroys any leftover StaticUpdater
                // objects. Any exception thrown during creation is swallowed and leaves instance_
                // null.
                if (instance_ == null && Application.isPlaying)
                {
                    try
                    {
                        Cleanup();
                        var o = new GameObject("StaticUpdater");
                        instance_ = o.AddComponent<StaticUpdater>();
                        DontDestroyOnLoad(o);
                    }
                    catch
                    {
                    }
                }
                return instance_;
            }
        }

        private static void Cleanup()
        {
                var objects = FindObjectsOfType(typeof(StaticUpdater));
                StaticUpdater component;
                foreach (var o in objects)
                {
                    component = (StaticUpdater) o;
                    if (component != null)
                    {
                        Destroy(component.gameObject);
                    }
                }
        }

        private void OnApplicationQuit()
        {
            // On quit, destroys every StaticUpdater object, including this one.
            Cleanup();
        }

        private void Update()
        {
            // Count is read on every pass, so a callback added during the loop runs in the same
            // frame.
            for (var i = 0; i < updaters_.Count; i++)
            {
                updaters_[i].second.Invoke();
            }
        }

        public static void Add(string name, StaticUpdate su)
        {
            if (Instance != null)
                Instance.updaters_.Add(new pair<string, StaticUpdate>(name, su));
        }

        public static void Remove(StaticUpdate su)
        {
            if (Instance != null)
                for (var i = 0; i < Instance.updaters_.Count; i++)
                {
                    // Delegates compare equal when their target and method match, so a separately
                    // created but equal delegate also matches; only the first match is removed.
                    if (Instance.updaters_[i].second == su)
                    {
                        Instance.updaters_.RemoveAt(i);
                        return;
                    }
                }
        }
    }
}
