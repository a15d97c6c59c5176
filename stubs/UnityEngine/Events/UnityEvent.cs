// Stand-in for UnityEngine.Events: the UnityAction delegates and UnityEvent with the listeners added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // Listeners are not serialized: a copy made by Instantiate starts without them, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate call) { if (call != null) listeners.Add(call); }
        protected void Remove(Delegate call) { listeners.RemoveAll(d => d.Equals(call)); }
        public void RemoveAllListeners() { listeners.Clear(); }

        // Every listener in the order added; one that is added or removed during the call takes effect next time.
        protected void Each<T>(Action<T> call) where T : Delegate
        {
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
        public void Invoke(T0 arg0) { Each<UnityAction<T0>>(a => a(arg0)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { Each<UnityAction<T0, T1>>(a => a(arg0, arg1)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { Each<UnityAction<T0, T1, T2>>(a => a(arg0, arg1, arg2)); }
    }
}
