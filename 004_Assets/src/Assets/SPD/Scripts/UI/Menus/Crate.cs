/*
 * Switches a crate model between idle and open by firing the matching animator trigger. When both
 * an AudioSource and the clip exist, it also plays a looping idle sound or a one-shot open sound.
 * The AudioSource is fetched in Start, so SetState calls made before Start play the animation but
 * no sound. PlayParticleFX plays the particle system and its children at most once per instance.
 */
using UnityEngine;

namespace DalleNia.UI.Menus {
    public class Crate : MonoBehaviour {
        #region Public Enums
        public enum State {
            IDLE,
            OPEN
        }

        #endregion

        #region Serialized Member Variables
        [SerializeField]
        private Animator anim;

        public AudioClip idleSFX;
        public AudioClip openSFX;

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Latch for PlayParticleFX. Nothing resets it, so every later call does nothing.
        /// </summary>
        private bool playedParticleOnce;

        private AudioSource audioSource;

        [SerializeField] private ParticleSystem particleSystem;

        #endregion

        #region Public Properties
        public AudioSource Audio {
            get { return audioSource; }
        }

        /// <summary>
        /// Changes only through SetState, which stores the new value before acting on it.
        /// </summary>
        public State state {
            get; private set;
        }
        #endregion

        #region Unity Methods
        private void Start() {
            audioSource = GetComponent<AudioSource>();
        }
        #endregion

        #region Other Methods
        public void SetState(State newState) {
            state = newState;

            switch (state) {
                case State.IDLE:
                    anim.SetTrigger("idle");

                    if(audioSource != null && idleSFX != null) {
                        audioSource.clip = idleSFX;
                        audioSource.loop = true;
                        audioSource.Play();
                    }
                    break;
                case State.OPEN:
                    anim.SetTrigger("open");
                    if(audioSource != null && openSFX != null) {
                        audioSource.clip = openSFX;
                        audioSource.loop = false;
                        audioSource.Play();
                    }
                    break;
            }
        }

        public void PlayParticleFX() {
            if (!playedParticleOnce) {
                particleSystem.Play(true);
                playedParticleOnce = true;
            }
        }
        #endregion
    }
}
