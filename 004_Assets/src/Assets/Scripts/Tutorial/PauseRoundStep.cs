/*
 * Sends a RoundPauseEvent carrying the paused flag, then releases the step without waiting for the
 * round to react.
 */
using DalleNia.Events;
using UnityCommon.Singleton;

namespace DalleNia.Tutorial {
    public class PauseRoundStep : TutorialStep {

        public bool paused;

        protected override void Activate() {

			SingletonBehaviour<EventManager>.Instance.Send(new RoundPauseEvent(paused));

			activating = false;

			if(!wait) {
				SingletonBehaviour<EventManager>.Instance.Send(new GenericTutorialEvent());
			}
		}
	}
}
