using UnityEngine;

namespace DalleNia
{
    public class AudioMixerGroupResolver : MonoBehaviour
    {
        void Awake()
        {
            if (!AudioManager.Exists)
            {
                return;
            }
            foreach (AudioSource source in GetComponents<AudioSource>())
            {
                source.outputAudioMixerGroup = AudioManager.Instance.ResolveMixerGroup(source.outputAudioMixerGroup);
            }
        }
    }
}
