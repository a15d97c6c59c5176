// Stand-in for UnityEngine.GameObject: a named node holding its components, active state, tag and layer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        internal int sceneHandle = SceneManagement.SceneManager.Target;
        bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(new Transform());
            PlayerLoop.Register(this);
            foreach (var type in components) AddComponent(type);
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            if (register) PlayerLoop.Register(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public SceneManagement.Scene scene { get { var root = transform.root.gameObject; return new SceneManagement.Scene(root.dontDestroyOnLoad ? -1 : root.sceneHandle); } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public bool CompareTag(string value) { return tag == value; }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            if (!value) PlayerLoop.Deactivating(this);
            active = value;
            if (!was && activeInHierarchy) Activate(true);
        }

        // Awake, then OnEnable, for every component of the active part of this hierarchy.
        internal void Activate(bool enable)
        {
            if (!activeInHierarchy) return;
            foreach (var go in transform.Walk().Select(t => t.gameObject).Where(g => g.activeInHierarchy).ToList())
            {
                foreach (var c in go.components.ToList()) PlayerLoop.Awake(c);
            }
        }

        void Attach(Component c)
        {
            c.attachedTo = this;
            if (c is Transform t)
            {
                if (transform != null)
                {
                    t.Replace(transform);
                    components[0] = t;
                    transform.destroyed = true;
                }
                else components.Insert(0, t);
                transform = t;
            }
            else components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            if (componentType.IsAbstract) throw new ArgumentException("Cannot add an abstract component: " + componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.name = name;
            Attach(c);
            if (activeInHierarchy) PlayerLoop.Awake(c);
            return c;
        }

        internal void Detach(Component c) { components.Remove(c); }

        internal GameObject CloneHierarchy(Dictionary<object, object> map)
        {
            var copy = new GameObject(name, true) { tag = tag, layer = layer, active = active };
            map[this] = copy;
            foreach (var c in components)
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.name = c.name;
                copy.Attach(cc);
                map[c] = cc;
                if (c is Behaviour b) ((Behaviour)cc).enabledSelf = b.enabledSelf;
            }
            copy.transform.CopyFrom(transform);
            foreach (var child in transform.children)
            {
                child.gameObject.CloneHierarchy(map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return transform.Walk().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents(type));
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in components.ToList())
            {
                received |= PlayerLoop.Invoke(c, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var t in transform.Walk().ToList()) t.gameObject.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                return PlayerLoop.Objects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy)
                    .Select(g => g.transform.Find(parts[1])).FirstOrDefault(t => t != null && t.gameObject.activeInHierarchy)?.gameObject;
            }
            return PlayerLoop.Objects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return PlayerLoop.Objects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            foreach (var c in components) c.destroyed = true;
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
