// Stand-in for Full Inspector's BaseScriptableObject: the ScriptableObject base of assets that Full Inspector edits.
namespace FullInspector
{
    public class BaseScriptableObject : UnityEngine.ScriptableObject, UnityEngine.ISerializationCallbackReceiver
    {
        public virtual void OnBeforeSerialize() { }
        public virtual void OnAfterDeserialize() { }
    }
}
