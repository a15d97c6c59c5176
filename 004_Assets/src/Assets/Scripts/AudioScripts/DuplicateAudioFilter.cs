using System.Collections.Generic;
using UnityEngine;

namespace DalleNia
{
    public class DuplicateAudioFilter : MonoBehaviour
    {
        const float MIN_REPEAT_TIME = 0.05f;

        static Dictionary<AudioClip, float> lastPlayed = new Dictionary<AudioClip, float>();

        public static bool TryPlayClip(AudioClip clip, AudioSource source)
        {
            if (clip == null || source == null)
            {
                return false;
            }
            float time;
            if (lastPlayed.TryGetValue(clip, out time) && Time.unscaledTime - time < MIN_REPEAT_TIME)
            {
                return false;
            }
            lastPlayed[clip] = Time.unscaledTime;
            return true;
        }

        public static void Clear()
        {
            lastPlayed.Clear();
        }

        void OnEnable()
        {
            AudioSource source = GetComponent<AudioSource>();
            if (source != null && source.playOnAwake && source.clip != null)
            {
                source.enabled = TryPlayClip(source.clip, source);
            }
        }
    }
}
