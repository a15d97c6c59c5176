// Stand-in for Unity's audio: AudioClip, AudioSource, AudioListener and AudioSettings. Nothing is heard: a source keeps
// its settings and follows its playback position on the DSP clock, which runs with the player's unscaled time.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] int m_Samples, m_Channels = 1, m_Frequency = 44100;

        AudioClip() { }

        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } internal set { m_Samples = (int)Math.Round(value * m_Frequency); } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
        }

        // A clip's samples are held in memory from the start, so loading and unloading them always succeed.
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }
    }

    public static class AudioSettings
    {
        public static double dspTime { get { return Time.unscaledTime; } }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f, m_Pitch = 1f;
        public bool loop, playOnAwake = true, bypassReverbZones;
        public AudioMixerGroup outputAudioMixerGroup;

        // The source reaches position startPos at DSP time startDsp and moves on at its pitch; pausedAt < 0 unless paused.
        bool playing;
        float startPos;
        double startDsp, pausedAt = -1;
        // The one-shots still sounding, with the DSP time at which each ends.
        internal readonly List<KeyValuePair<AudioClip, double>> oneShots = new List<KeyValuePair<AudioClip, double>>();

        double Now { get { return pausedAt >= 0 ? pausedAt : AudioSettings.dspTime; } }
        float Length { get { return m_Clip == null ? 0f : m_Clip.length; } }
        float Raw { get { return startPos + (float)Math.Max(0, Now - startDsp) * m_Pitch; } }

        // A clip that is not looping stops at its end and its position returns to the start.
        void Sync()
        {
            if (playing && (m_Clip == null || !loop && Raw >= Length)) { playing = false; startPos = 0f; }
            oneShots.RemoveAll(s => s.Value <= Now);
        }

        void Rebase(float position)
        {
            startPos = Mathf.Clamp(position, 0f, Length);
            if (playing) startDsp = Math.Max(startDsp, Now);
        }

        public AudioClip clip
        {
            get { return m_Clip; }
            set { if (value != m_Clip) Stop(); m_Clip = value; }
        }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch
        {
            get { return m_Pitch; }
            set { Sync(); if (playing) Rebase(time); m_Pitch = value; }
        }
        public float time
        {
            get { Sync(); return !playing ? startPos : loop && Length > 0f ? Raw % Length : Raw; }
            set { Sync(); Rebase(value); }
        }
        public bool isPlaying { get { Sync(); return pausedAt < 0 && (playing || oneShots.Count > 0); } }

        public void Play() { PlayScheduled(AudioSettings.dspTime); }
        public void PlayDelayed(float delay) { PlayScheduled(AudioSettings.dspTime + delay); }
        public void PlayScheduled(double time)
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            Sync();
            if (pausedAt >= 0) { UnPause(); return; }
            if (m_Clip == null) return;
            if (playing) startPos = 0f;
            playing = true;
            startDsp = Math.Max(time, AudioSettings.dspTime);
        }
        public void Stop()
        {
            playing = false;
            startPos = 0f;
            pausedAt = -1;
            oneShots.Clear();
        }
        public void Pause() { if (pausedAt < 0) pausedAt = AudioSettings.dspTime; }
        public void UnPause()
        {
            if (pausedAt < 0) return;
            double paused = AudioSettings.dspTime - pausedAt;
            startDsp += paused;
            for (int i = 0; i < oneShots.Count; i++) oneShots[i] = new KeyValuePair<AudioClip, double>(oneShots[i].Key, oneShots[i].Value + paused);
            pausedAt = -1;
        }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            Sync();
            oneShots.Add(new KeyValuePair<AudioClip, double>(clip, AudioSettings.dspTime + clip.length / Math.Max(Math.Abs(m_Pitch), 1e-3f)));
        }

        void OnEnable() { if (playOnAwake && m_Clip != null) Play(); }
        void OnDisable() { Stop(); }
    }
}
