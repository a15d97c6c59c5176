/*
 * Pops the popup with the given state name, then releases the step and advances at once unless it
 * waits.
 */
using DalleNia.UI;
using UnityCommon.Singleton;
using UnityEngine;

namespace DalleNia.Tutorial {
    public class PopPopupStep : TutorialStep {

        [SerializeField]
        public string popupStateName;

		protected override void Activate() {
			SingletonBehaviour<PopupManager>.Instance.PopPopup(popupStateName);

			activating = false;

			if(!wait) {
				SingletonBehaviour<EventManager>.Instance.Send(new GenericTutorialEvent());
			}
		}
	}
}
