using System;
using DLC;
using RSG;
using UnityEngine;

namespace DalleNia
{
    public static class ClientUtils
    {
        public static void DestroyChildren(this Transform parent)
        {
            foreach (Transform child in parent)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static string Format(this int value)
        {
            return Format((long)value);
        }

        public static string Format(this long value)
        {
            return value.ToString("N0");
        }

        public static void SetLayerRecursively(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in go.transform)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }

        public static IPromise<T> LoadRef<T>(ObjectRef<T> tref) where T : UnityEngine.Object
        {
            Promise<T> promise = new Promise<T>();
            var request = GlobalLookupManager.Instance.LoadObjectAsync(tref);
            request.ManagedWait(null, (r, result) =>
            {
                if (result != null)
                {
                    promise.Resolve(result);
                }
                else
                {
                    promise.Reject(new Exception(string.Format("Could not load {0} ({1})", r.guid, request.error)));
                }
            });
            return promise;
        }

        public static void ResolveMixerGroup(AudioSource source)
        {
            source.outputAudioMixerGroup = AudioManager.Instance.ResolveMixerGroup(source.outputAudioMixerGroup);
        }

        public static string GetVersionString()
        {
            return string.Format("{0} ({1})", Application.version, ClientVersion.Revision);
        }
    }
}
