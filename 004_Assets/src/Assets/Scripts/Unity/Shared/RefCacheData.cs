using UnityEngine;

namespace DalleNia {
    public class RefCacheData<T> {
        public T data;
        public int hits;
        public int lastHit;

        public RefCacheData(T data) {
            this.data = data;
            lastHit = Time.frameCount;
        }
    }
}
