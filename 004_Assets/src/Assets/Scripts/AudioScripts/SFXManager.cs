/*
 * Plays one-shot and delayed sound effects through AudioSource components on a GameObject that
 * survives scene loads. GetAudioSource picks the source for each call: a group resolved by
 * AudioManager gets its own source, created on first use, and no group falls back to a round-robin
 * pool of the sources present at Awake. The AudioClipRef overload loads the clip from the FX cache
 * asynchronously and then takes the AudioClip path.
 */
using UnityEngine;
using System.Collections.Generic;
using DLC;
using RentaLia.EventSystem;
using RentaLia;
using RSG;
using UnityCommon.Singleton;
using UnityEngine.Audio;

namespace DalleNia
{
    public class SFXManager : SingletonBehaviour<SFXManager>
    {
        /// <summary>
        /// Collected once in Awake; the round robin needs at least one AudioSource on this
        /// GameObject.
        /// </summary>
        private AudioSource[] sources;
        private int nextSource;

        private Dictionary<AudioMixerGroup, AudioSource> mixerGroupSources;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            sources = GetComponents<AudioSource>();
            mixerGroupSources = new Dictionary<AudioMixerGroup, AudioSource>();
        }

        public void PlayOneShot(AudioClipRef clipRef, AudioMixerGroup group = null)
        {
            // SFXEnabled is read before the clip loads, so turning it off afterwards does not stop
            // a pending play.
            if (clipRef != null && clipRef.isNotNull() && AudioManager.Instance.SFXEnabled)
            {
                DalleNiaCaching.fxAudioClips.Get(clipRef).Then(sfx =>
                {
                    PlayOneShot(sfx, group);
                });
            }
        }

        public void PlayOneShot(AudioClip clip, AudioMixerGroup group = null)
        {
            AudioSource source = GetAudioSource(group);
            // Sources are shared between calls, so loop, pitch and volume are reset before each
            // play.
            source.loop = false;
            source.pitch = 1f;
            source.volume = 1f;

            source.PlayOneShot(clip);
        }

        public void PlayDelayed(AudioClip clip, float delay, AudioMixerGroup group = null)
        {
            AudioSource source = GetAudioSource(group);
            source.clip = clip;
            source.loop = false;
            source.pitch = 1f;
            source.volume = 1f;

            source.PlayDelayed(delay);
        }

        private AudioSource GetAudioSource(AudioMixerGroup group = null)
        {
            // Use the default mixer group
            group = AudioManager.Instance.ResolveMixerGroup(group);

            // If there is no target mixer group, use the next source and don't worry abot having multiple instances for different mixer groups.
            if (group == null)
            {
                return GetNextAudioSource();
            }

            if (!mixerGroupSources.ContainsKey(group))
            {
                var audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.outputAudioMixerGroup = group;
                audioSource.bypassReverbZones = true;
                mixerGroupSources.Add(group, audioSource);
            }

            return mixerGroupSources[group];
        }

        private AudioSource GetNextAudioSource()
        {
            // With three sources the indices run 0, 1, 2, then wrap back to 0.
            AudioSource source = sources[nextSource];

            if (++nextSource >= sources.Length)
            {
                nextSource = 0;
            }

            return source;
        }
    }
}
