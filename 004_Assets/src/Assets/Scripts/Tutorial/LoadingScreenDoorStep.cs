/*
 * Opens or closes the loading-screen door under the key "tutorial". When waiting, the step
 * advances only on the matching door event.
 */
using DalleNia.Events;
using DalleNia.UI;
using UnityEngine;
using UnityCommon.Singleton;

namespace DalleNia.Tutorial {
    public class LoadingScreenDoorStep : TutorialStep {

        [SerializeField]
        public bool open = true;

		protected override void Activate() {

			if(open) {
				SingletonBehaviour<LoadingScreen>.Instance.OpenDoor("tutorial");
			} else {
				SingletonBehaviour<LoadingScreen>.Instance.CloseDoor("tutorial");
			}

			activating = false;

			if(!wait) {
				SingletonBehaviour<EventManager>.Instance.Send(new GenericTutorialEvent());
			}
		}

		public override bool HandleEvent(EventBase e) {
		    if(wait) {
			    // The event type must equal LoadingScreenDoorEvent exactly, so subclasses do not
			    // count, and its open flag must match this step's. An assigned waitForEvent
			    // replaces this check.
			    return waitForEvent == null && e.GetType().Equals(typeof(LoadingScreenDoorEvent)) && (e as LoadingScreenDoorEvent).open.Equals(open)
                || waitForEvent != null && waitForEvent.HandleEvent(e);
		    }
            return true;
		}
	}
}
