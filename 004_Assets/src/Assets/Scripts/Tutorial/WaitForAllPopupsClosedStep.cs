/*
 * Advances on any event seen while no popup is active, ignoring wait and waitForEvent. Activation
 * sends an event itself so the check runs at once.
 */
using DalleNia.Events;
using DalleNia.UI;
using UnityCommon.Singleton;

namespace DalleNia.Tutorial {
    public class WaitForAllPopupsClosedStep : TutorialStep {

		protected override void Activate() {

			activating = false;
			
			SingletonBehaviour<EventManager>.Instance.Send(new GenericTutorialEvent());
		}

		public override bool HandleEvent(EventBase e) {
		    return SingletonBehaviour<PopupManager>.Instance.NumActive == 0;
		}
	}
}
