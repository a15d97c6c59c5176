using System.Collections.Generic;
using UnityEngine;

namespace UnityCommon.Util
{
    public abstract class RuntimeResourceHelper_Basic
    {
        public abstract IEnumerable<Object> GetSearches();

        public abstract IEnumerable<Object> GetSource(Object searchFor, IEnumerable<Object> searchIn);

        protected IEnumerable<T> GetSearches<T>() where T : Object
        {
            return Object.FindObjectsOfType<T>();
        }
    }
}
