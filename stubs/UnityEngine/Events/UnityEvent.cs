// Stand-in for UnityEngine.Events: the UnityAction delegates and UnityEvent with the persistent calls that the scene or
// prefab data joins (serialized, so Instantiate copies them) and the listeners added at run time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // A call joined in the data: the target's method by name, given the fixed argument when there is one (a value, or
    // a Unity object), else the event's own arguments when the method takes them, else none.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;
        public Object objectArgument;

        internal void Invoke(object[] args)
        {
            if (target == null || string.IsNullOrEmpty(method)) return;
            var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == method).ToList();
            bool fixedArgument = objectArgument != null || !string.IsNullOrEmpty(argument);
            var call = fixedArgument ? methods.FirstOrDefault(m => m.GetParameters().Length == 1)
                : methods.FirstOrDefault(m => m.GetParameters().Length == args.Length && m.GetParameters().Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
                  ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (call == null)
            {
                Debug.LogError("UnityEvent: " + target.GetType().Name + " has no method " + method + " to call");
                return;
            }
            try
            {
                if (call.GetParameters().Length == 0) call.Invoke(target, null);
                else if (!fixedArgument) call.Invoke(target, args);
                else call.Invoke(target, new[] { objectArgument != null ? objectArgument : Value(call.GetParameters()[0].ParameterType) });
            }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        object Value(Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, argument);
            return Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
        }
    }

    // The persistent calls are serialized with the event, so a copy made by Instantiate keeps them; the listeners added
    // in code are not, so the copy starts without them, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> calls = new List<PersistentCall>();
        [NonSerialized] readonly List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate call) { if (call != null) listeners.Add(call); }
        protected void Remove(Delegate call) { listeners.RemoveAll(d => d.Equals(call)); }
        public void RemoveAllListeners() { listeners.Clear(); }

        // What a scene's data joins (the host builds its scenes in code): the target's method, with a fixed argument or none.
        public void AddPersistentCall(Object target, string method, object argument = null)
        {
            calls.Add(new PersistentCall { target = target, method = method, objectArgument = argument as Object,
                argument = argument is Object ? null : Convert.ToString(argument, CultureInfo.InvariantCulture) });
        }

        // The persistent calls, then every listener in the order added; one that is added or removed during the call takes
        // effect next time.
        protected void Each<T>(Action<T> call, params object[] args) where T : Delegate
        {
            foreach (var c in calls.ToArray()) c.Invoke(args);
            foreach (var d in listeners.ToArray()) call((T)d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { Each<UnityAction>(a => a()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { Each<UnityAction<T0>>(a => a(arg0), arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { Each<UnityAction<T0, T1>>(a => a(arg0, arg1), arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { Each<UnityAction<T0, T1, T2>>(a => a(arg0, arg1, arg2), arg0, arg1, arg2); }
    }
}
