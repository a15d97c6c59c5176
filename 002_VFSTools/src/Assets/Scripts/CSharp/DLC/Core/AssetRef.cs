using System;

namespace DLC
{
    [Serializable]
    public class AssetRef<T> : ObjectRef<T> where T : UnityEngine.Object
    {
        public string name;
    }
}
