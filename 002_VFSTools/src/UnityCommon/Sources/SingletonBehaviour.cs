using UnityEngine;

namespace UnityCommon.Singleton
{
    public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance_;

        public static T Instance
        {
            get
            {
                if (!Exists)
                {
                    var o = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(o);
                    instance_ = o.AddComponent<T>();
                }
                return instance_;
            }
        }

        public static bool Exists
        {
            get
            {
                if (instance_ == null)
                {
                    instance_ = FindObjectOfType<T>();
                }
                return instance_ != null;
            }
        }

        protected virtual void OnDestroy()
        {
            if (instance_ == this)
            {
                instance_ = null;
            }
        }
    }
}
