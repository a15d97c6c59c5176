/*
 * Caches loaded Unity assets by reference and hands them out as promises. A hit resolves at once
 * and records the current frame. A miss first evicts the entries unused for the most frames until
 * the count is within cacheMax. It then loads the asset, stores it if caching is enabled and runs
 * the Load hook. Subclasses fix the reference and asset types, and the audio cache uses the hooks
 * to load and unload clip data.
 */
using System.Collections.Generic;
using DLC;
using RSG;
using UnityEngine;

namespace DalleNia {
    public class RefCache<TRef, T> : Dictionary<TRef, RefCacheData<T>> where TRef : ObjectRef<T> where T : Object {
        private const int DEFAULT_MAX = 100;

        public int cacheMax = DEFAULT_MAX;
        public bool enabled = true;

        public IPromise<T> Get(TRef tref) {
            IPromise<T> result = null;
            RefCacheData<T> dat = null;
            if (TryGetValue(tref, out dat)) {
                dat.hits++;
                dat.lastHit = Time.frameCount;
                result = Promise<T>.Resolved(dat.data);
            } else {
                UpdateCache();

                // Eviction runs before the new entry is added, so the count can reach cacheMax + 1
                // until the next miss. Two misses for the same ref both load; only the first
                // result is stored, and Load runs for each.
                result = ClientUtils.LoadRef<T>(tref)
                    .Then((x) => {
                        if (enabled) {
                            DictionaryExtensions.AddIfNotPresent(this, tref, new RefCacheData<T>(x));
                        }

                        Load(x);
                        return x;
                    });
            }

            return result;
        }

        protected virtual void Load(T data) {

        }

        protected virtual void Unload(T data) {

        }

        private void UpdateCache() {
            while(Count > cacheMax) {
                TRef res_ref = GetOldest();
                RefCacheData<T> res = null;

                if(TryGetValue(res_ref, out res)) {
                    Unload(res.data);
                }
                Remove(res_ref);
            }
        }

        private TRef GetOldest() {
            TRef result = default(TRef);
            int diff = -1;

            foreach (KeyValuePair<TRef, RefCacheData<T>> kvp in this) {
                // Age is the number of frames since the last hit, floored at zero. The start value
                // of −1 and the strict comparison pick the first oldest entry met, and any entry
                // beats the empty result.
                var d = Mathf.Max(Time.frameCount - kvp.Value.lastHit, 0);

                if (d > diff) {
                    result = kvp.Key;
                    diff = d;
                }
            }

            return result;
        }

        public void ClearCache() {
            RefCacheData<T> res = null;
            foreach (KeyValuePair<TRef, RefCacheData<T>> kvp in this) {
                if (TryGetValue(kvp.Key, out res)) {
                    Unload(res.data);
                }
            }

            Clear();
        }
    }

    public class AudioClipCache : RefCache<AudioClipRef, AudioClip> {
        protected override void Load(AudioClip data) {
            data.LoadAudioData();
        }

        protected override void Unload(AudioClip data) {
            data.UnloadAudioData();
        }
    }

    public class TextureCache : RefCache<TextureRef, Texture> { }
    public class SpriteCache : RefCache<SpriteRef, Sprite> { }
    public class PrefabCache : RefCache<PrefabRef, GameObject> { }
    public class AnimationClipCache : RefCache<AnimationClipRef, AnimationClip> { }
    public class UnitFXCache : RefCache<PrefabRef, GameObject> { }
    public class MaterialCache : RefCache<MaterialRef, Material> { }
}
