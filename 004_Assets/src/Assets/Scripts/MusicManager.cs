/*
 * Persistent singleton that crossfades background music. Two MusicSource pairs take turns, so a
 * new track fades in on one while the old one fades out on the other, and a separate one-shot
 * source temporarily pauses and resumes the current track. A MusicSource with a loop point loops
 * by alternately scheduling its two AudioSources on the DSP clock, each jumping back to loopTime.
 * Without a loop point, it relies on AudioSource looping or reports completion. Update forwards
 * each frame to every source so each can schedule its next loop segment or detect the end of its
 * clip.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityCommon.Singleton;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DalleNia
{
    
    public class MusicManager : SingletonBehaviour<MusicManager>
    {
        
        /// <summary>
        /// Cloned under this object for each AudioSource that the music sources use.
        /// </summary>
        [SerializeField] private AudioSource audioSourceTemplate;
        
        public MusicClip CurrentClip { get; private set; }
        
        [Serializable]
        public class MusicClip
        {
            /// <summary>
            /// loopTime 0 means the whole clip loops natively; a positive loopTime makes later
            /// passes restart there, and startTime offsets only the first pass.
            /// </summary>
            public MusicClip(AudioClip clip, bool loop = true)
            {
                Clip = clip;
                this.loop = loop;
            }
                
            public AudioClip Clip { get; private set; }
            public float loopTime;
            public float startTime;
            public bool loop = true;
            public float fadeTime = 1f;

            public double Duration
            {
                // Length in seconds computed from samples, e.g. 441000 samples at 44100 Hz gives
                // 10.0; kept as a double to match the DSP clock used for scheduling.
                get { return (double)Clip.samples / Clip.frequency; }
            }

            /// <summary>
            /// Lets a plain AudioClip be passed to Play with default settings; a null clip stays
            /// null, so Play(null) acts as a stop.
            /// </summary>
            public static implicit operator MusicClip(AudioClip value)
            {
                if (value == null) return null;

                return new MusicClip(value);
            }
        }
        
        public class MusicSource
        {
            /// <summary>
            /// Raised from Update when a clip without a loop point reaches its length or its time
            /// jumps backwards.
            /// </summary>
            public event Action OnComplete;

            public AudioSource AudioSource { get; private set; }
            public AudioSource LoopSource { get; private set; }
            public MusicClip CurrentClip { get; private set; }
            
            public float Time
            {
                get { return AudioSource.time; }
            }
            
            public bool Paused { get; private set; }

            public MusicSource(AudioSource source, AudioSource loopSource = null)
            {
                AudioSource = source;
                LoopSource = loopSource;
                // Volume starts at zero so that FadeIn ramps it up.
                source.volume = 0;
            }

            private float lastTime;
            /// <summary>
            /// DSP time at which the next loop segment starts; numLoops counts scheduled segments,
            /// and its parity picks the AudioSource.
            /// </summary>
            private double dspLoopTime;
            private double dspPauseTime;
            private int numLoops;
            
            public void Update()
            {
                if (AudioSource == null || CurrentClip == null || Paused) return;
                if (CurrentClip.loop && CurrentClip.loopTime > 0)
                {
                    // if we are about to loop/end
                    if (AudioSettings.dspTime >= dspLoopTime - 1)
                    {
                        numLoops++;
                        ScheduleLoop();
                    }
                }
                else if (Time >= CurrentClip.Clip.length || Time < lastTime)
                {
                    // the clip is finished
                    OnComplete?.Invoke();
                }
                lastTime = Time;
            }

            public void SetClip(MusicClip clip)
            {
                CurrentClip = clip;

                AudioSource.clip = clip.Clip;
                if (LoopSource != null) LoopSource.clip = clip.Clip;
                // Native looping only when there is no loop point; loop points are handled by
                // scheduling.
                AudioSource.loop = clip.loop && clip.loopTime == 0;
                if (LoopSource != null) LoopSource.loop = AudioSource.loop;
            }
            
            /// <summary>
            /// With a 60 s clip, startTime 0 and loopTime 10, the first segment plays on
            /// AudioSource from 0 with its boundary at T+60. At T+59 LoopSource is scheduled from
            /// 10 at T+60, and the next boundary becomes T+110.
            /// </summary>
            private void ScheduleLoop()
            {
                var source = numLoops % 2 == 1 ? LoopSource : AudioSource;
                var loopTime = numLoops == 0 ? CurrentClip.startTime : CurrentClip.loopTime;
                source.time = loopTime;
                source.PlayScheduled(dspLoopTime);
                dspLoopTime += CurrentClip.Duration - loopTime;
            }

            public void Play()
            {
                Paused = false;
                dspLoopTime = 0;
                numLoops = 0;
                lastTime = 0;
                if (CurrentClip.loop && CurrentClip.loopTime > 0)
                {
                    // schedule loop
                    dspLoopTime = AudioSettings.dspTime + 0.2;
                    ScheduleLoop();
                }
                else
                {
                    // loop entire clip
                    AudioSource.Play();
                    // Time is set after Play to begin at startTime, and lastTime records it so
                    // Update's wrap check compares from there.
                    AudioSource.time = CurrentClip.startTime;
                    lastTime = AudioSource.time;
                }
            }
            
            public void Stop()
            {
                AudioSource.Stop();
                AudioSource.clip = null;
                if (LoopSource != null)
                {
                    LoopSource.Stop();
                    LoopSource.clip = null;
                }
            }
            
            public void Pause()
            {
                Paused = true;
                dspPauseTime = AudioSettings.dspTime;
                AudioSource.Pause();
                if (LoopSource != null) LoopSource.Pause();
            }
            
            public void UnPause()
            {
                Paused = false;
                // Pushes the next boundary back by the pause length so scheduled loops stay in
                // step with the paused audio.
                dspLoopTime += AudioSettings.dspTime - dspPauseTime;
                dspPauseTime = 0;
                AudioSource.UnPause();
                if (LoopSource != null) LoopSource.UnPause();
            }

            public Tweener FadeIn(bool autoPlay = true, float fadeTime = -1)
            {
                // Kill(false) drops an in-flight fade without running its callbacks, so an
                // auto-stop pending from an earlier FadeOut does not fire.
                if (currentTween != null) currentTween.Kill(false);
                if (autoPlay) Play();
                
                // A fadeTime of -1 selects the clip's own fadeTime; LoopSource copies the primary
                // volume on each tween step.
                currentTween = AudioSource.DOFade(1, fadeTime == -1 ? CurrentClip.fadeTime : fadeTime);
                if (LoopSource != null)
                {
                    currentTween.OnUpdate(() =>
                    {
                        LoopSource.volume = AudioSource.volume;
                    });
                }
                
                return currentTween;
            }

            public Tweener FadeOut(bool autoStop = true, float fadeTime = -1)
            {
                currentTween = AudioSource.DOFade(0, fadeTime == -1 ? CurrentClip.fadeTime : fadeTime);
                if (LoopSource != null)
                {
                    currentTween.OnUpdate(() =>
                    {
                        LoopSource.volume = AudioSource.volume;
                    });
                }
                // Stops both AudioSources and clears their clips once the fade finishes.
                if (autoStop) currentTween.OnComplete(() => { Stop(); });
                
                return currentTween;
            }

            private Tweener currentTween;

            public void Destroy()
            {
                OnComplete = null;
                if (currentTween != null)
                {
                    currentTween.Kill(false);
                    currentTween = null;
                }
            }
        }


        public MusicSource CurrentMusicSource
        {
            get { return activeSource; }
        }
        
        private MusicSource oneShotSource;
        private MusicSource activeSource;
        private List<MusicSource> musicSources =  new List<MusicSource>();

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            
            // Creates two double-source sources for alternating tracks, then the single-source
            // one-shot; all are in musicSources so that Update reaches each of them.
            for (int i = 0; i < 2; i += 1)
            {
                musicSources.Add(new MusicSource(CreateNewAudioSource(), CreateNewAudioSource()));
            }

            oneShotSource = new MusicSource(CreateNewAudioSource());
            musicSources.Add(oneShotSource);
        }

        private AudioSource CreateNewAudioSource()
        {
            var source = Instantiate(audioSourceTemplate, transform);
            return source;
        }

        private void Update()
        {
            foreach (var source in musicSources)
            {
                source.Update();
            }
        }

        /// <summary>
        /// Requesting the clip already on the active source returns null and changes nothing.
        /// Otherwise the old track fades out over the new clip's fadeTime, or its own when clip is
        /// null, and the next free source fades the new clip in.
        /// </summary>
        public MusicSource Play(MusicClip clip)
        {
            var previousSource = activeSource;
            if (previousSource != null && clip != null && previousSource.CurrentClip != null &&
                previousSource.CurrentClip.Clip == clip.Clip)
            {
                return null;
            }
        
            if (previousSource != null)
            {
                if (clip != null)
                    previousSource.FadeOut(true, clip.fadeTime);
                else previousSource.FadeOut(true, -1);
            }

            if (clip != null)
            {
                activeSource = GetNextMusicSource();
                activeSource.SetClip(clip);
                activeSource.FadeIn(true);
                return activeSource;
            }
            else
            {
                activeSource = null;
                return null;
            }
        }
        
        /// <summary>
        /// Forces the passed clip to non-looping. The current track fades out and is paused rather
        /// than stopped, so it resumes where it left off. The completion handler unsubscribes
        /// itself, so it runs once: it stops the one-shot and fades the previous track back in over
        /// fadeBackTime. activeSource is unchanged throughout.
        /// </summary>
        public void PlayOneShot(MusicClip clip, float fadeBackTime = 1f)
        {
            clip.loop = false;
            var previousSource = activeSource;
            if (previousSource != null)
            {
                previousSource.FadeOut(false, clip.fadeTime).OnComplete(() =>
                {
                    previousSource.Pause();
                });
            }
            
            Action onComplete = null;
            onComplete = () =>
            {
                oneShotSource.OnComplete -= onComplete;
                oneShotSource.Stop();
                if (previousSource != null)
                {
                    previousSource.UnPause();
                    previousSource.FadeIn(false, fadeBackTime);
                }
            };

            oneShotSource.OnComplete += onComplete;
            oneShotSource.SetClip(clip);
            oneShotSource.FadeIn();
        }

        /// <summary>
        /// Stops at once with no fade; does nothing if no track is active.
        /// </summary>
        public void Stop()
        {
            var previousSource = activeSource;
            if (previousSource == null || previousSource.CurrentClip == null)
            {
                return;
            }
            
            previousSource.Stop();
            activeSource = null;
        }

        /// <summary>
        /// Round-robin over musicSources that skips the one-shot entry; with the order built in
        /// Awake, it alternates indices 0, 1, 0, 1.
        /// </summary>
        private MusicSource GetNextMusicSource()
        {
            var source = musicSources[nextSourceIdx];
            nextSourceIdx += 1;
            if (nextSourceIdx >= musicSources.Count) nextSourceIdx = 0;

            if (source == oneShotSource) return GetNextMusicSource();
            
            return source;
        }

        protected override void OnDestroy()
        {
            foreach (var source in musicSources)
            {
                source.Destroy();
            }
            base.OnDestroy();
        }

        private int nextSourceIdx;
    }
}
