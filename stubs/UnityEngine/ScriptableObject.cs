// Stand-in for UnityEngine.ScriptableObject: a data asset; CreateInstance runs Awake and OnEnable as Unity does.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { PlayerLoop.assets.Add(this); }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Loaded(so);
            return so;
        }

        // What Unity does when an asset is created or loaded.
        internal static void Loaded(ScriptableObject so)
        {
            PlayerLoop.Invoke(so, "Awake", null);
            PlayerLoop.Invoke(so, "OnEnable", null);
        }

        public void SetDirty() { }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
