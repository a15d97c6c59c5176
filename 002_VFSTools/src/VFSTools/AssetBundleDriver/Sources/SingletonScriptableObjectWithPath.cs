/*
 * Holds one shared instance per closed type T, because each generic instantiation has its own
 * static field; the getter returns only what the setter stored.
 */
using UnityEngine;

public class SingletonScriptableObjectWithPath<T> : ScriptableObject where T : ScriptableObject, IScriptablePath {
    protected static T instance_;

    public static T Instance {
        get {
            if (SingletonScriptableObjectWithPath<T>.instance_ == null) {
            }

            return SingletonScriptableObjectWithPath<T>.instance_;
        }
        set { SingletonScriptableObjectWithPath<T>.instance_ = value; }
    }
}
