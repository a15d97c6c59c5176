using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.Audio;

namespace DalleNia
{
    public class AudioManager : SingletonBehaviour<AudioManager>
    {
        const string MUSIC_ENABLED_KEY = "MusicEnabled";
        const string SFX_ENABLED_KEY = "SFXEnabled";
        const float MUTED_VOLUME = -80f;

        public AudioMixer gameMixer;
        public AudioMixerGroup defaultGroup;

        public bool MusicEnabled
        {
            get { return PlayerPrefs.GetInt(MUSIC_ENABLED_KEY, 1) == 1; }
            set
            {
                PlayerPrefs.SetInt(MUSIC_ENABLED_KEY, value ? 1 : 0);
                ApplyVolumes();
            }
        }

        public bool SFXEnabled
        {
            get { return PlayerPrefs.GetInt(SFX_ENABLED_KEY, 1) == 1; }
            set
            {
                PlayerPrefs.SetInt(SFX_ENABLED_KEY, value ? 1 : 0);
                ApplyVolumes();
            }
        }

        void Start()
        {
            ApplyVolumes();
        }

        public AudioMixerGroup ResolveMixerGroup(AudioMixerGroup group)
        {
            return group != null ? group : defaultGroup;
        }

        void ApplyVolumes()
        {
            if (gameMixer != null)
            {
                gameMixer.SetFloat("MusicVolume", MusicEnabled ? 0f : MUTED_VOLUME);
                gameMixer.SetFloat("SFXVolume", SFXEnabled ? 0f : MUTED_VOLUME);
            }
        }
    }
}
