/*
 * Marks the referenced tutorial as completed, which may differ from the running one, then releases
 * the step and advances at once unless it waits.
 */
using DalleNia.Events;
using UnityCommon.Singleton;
using UnityEngine;

namespace DalleNia.Tutorial {
    public class MarkTutorialCompleteStep : TutorialStep {

        [SerializeField]
        public TutorialData tutorial;

		protected override void Activate() {
			tutorial.SetCompleted();

			activating = false;
            
			if(!wait) {
				SingletonBehaviour<EventManager>.Instance.Send(new GenericTutorialEvent());
			}
		}
	}
}
