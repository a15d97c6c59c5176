/*
 * After startDelay seconds, raises or lowers the touch blocker under the key "dialog" with a black
 * fade at 0.6 alpha, then releases the step. Because activating stays true during the delay, the
 * manager ignores events until the blocker call has been made.
 */
using DalleNia.Events;
using UnityCommon.Singleton;
using UnityEngine;
using DG.Tweening;

namespace DalleNia.Tutorial {
    public class TouchBlockerUpStep : TutorialStep {

        [SerializeField]
        public float startDelay;

        [SerializeField]
        public bool enabled = true;

		protected override void Activate() {

            SingletonBehaviour<TutorialManager>.Instance.WaitForSecs(startDelay).Then(() => {
                SingletonBehaviour<TouchBlocker>.Instance.TouchScreen(enabled, "dialog", new TouchBlocker.FadeInfo(new Color(0.0f, 0.0f, 0.0f, 0.6f)));
                activating = false;

                if(!wait) {
                    SingletonBehaviour<EventManager>.Instance.Send(new GenericTutorialEvent());
                }
            });
		}

	    public override bool HandleEvent(EventBase e) {
	        if(wait) {
                // Without a waitForEvent, the step waits for TargetTouchBlockerUpEvent when
                // raising and TargetTouchBlockerDownEvent when lowering, matched by exact type.
                return waitForEvent == null 
                       && e.GetType().Equals(!enabled ? typeof(TargetTouchBlockerDownEvent) : typeof(TargetTouchBlockerUpEvent))
                        || waitForEvent != null && waitForEvent.HandleEvent(e);
            }
            return true;
	    }
	}
}
