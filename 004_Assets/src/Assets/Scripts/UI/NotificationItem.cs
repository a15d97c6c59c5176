/*
 * Remembers a notification's on/off state and writes it to the Animator's "on" bool. OnEnable
 * writes it again each time the object becomes active, so the state survives deactivation. The
 * Animator is fetched lazily, so Blink and Off work even before OnEnable has run.
 */
using UnityEngine;

namespace DalleNia.UI {
    public class NotificationItem : MonoBehaviour {
        private Animator anim;
        public bool Enabled { get; private set; }

        private Animator Animator {
            get {
                if (anim == null) {
                    anim = GetComponent<Animator>();
                }
                return anim;
            }
        }

        private void OnEnable() {
            if (Enabled) {
                Blink();
            } else {
                Off();
            }
        }

        public void Blink() {
            Enabled = true;
            Animator.SetBool("on", Enabled);
        }

        public void Off() {
            Enabled = false;
            Animator.SetBool("on", Enabled);
        }

    }
}
