using System;

namespace DLC
{
    [Serializable]
    public class ObjectRef<T> : ObjectRefBase where T : UnityEngine.Object
    {
    }
}
