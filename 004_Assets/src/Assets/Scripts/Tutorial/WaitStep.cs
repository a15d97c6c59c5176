/*
 * Waits either a fixed time or for an event, chosen by the wait flag.
 */
using DalleNia.Events;
using UnityCommon.Singleton;
using UnityEngine;
using Sirenix.OdinInspector;

namespace DalleNia.Tutorial {
	public class WaitStep : TutorialStep {

		[ShowIf("ModeIsByTime", true)]
		public float delay;

		private bool waitingForTime = false;

		protected override void Activate() {

		    // With wait false, the step is released after delay seconds and then sends an event to
		    // advance. Until then, HandleEvent refuses because waitingForTime is true.
		    if (!wait) {
                waitingForTime = true;
                SingletonBehaviour<TutorialManager>.Instance.WaitForSecs(delay).Then(() => {
                    waitingForTime = false;
                    activating = false;

                    SingletonBehaviour<EventManager>.Instance.Send(new GenericTutorialEvent());
                }).Done();
            } else {
                // With wait true, the step is released at once and advances on waitForEvent, or on
                // any event if none is set.
                activating = false;
            }
        }

		public override bool HandleEvent(EventBase e) {
		    if(!wait) {
		        return !waitingForTime;
		    }
		    return waitForEvent == null || waitForEvent != null && waitForEvent.HandleEvent(e);
		}
	}
}
