using System;
using DLC;

namespace DalleNia
{
    [Serializable]
    public class SceneRef : ObjectRefBase
    {
        public string sceneName;
    }
}
