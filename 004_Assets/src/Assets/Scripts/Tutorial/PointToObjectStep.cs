/*
 * Shows a tutorial finger pointing at a scene object found by its '>'-separated path, optionally
 * clearing earlier fingers first.
 */
using DalleNia.UI;
using UnityCommon.Singleton;
using UnityEngine;

namespace DalleNia.Tutorial {
    public class PointToObjectStep : TutorialStep {

        [SerializeField]
        public string gameObjectName;

        [SerializeField]
        public bool clearBefore;

        [SerializeField]
        public TutorialFinger.Mode pointMode;

		protected override void Activate() {
			if(clearBefore) {
				SingletonBehaviour<TouchBlocker>.Instance.clearFingers();
			}
			var data = new TutorialFinger.FingerData();
			data.enabled = true;
			data.mode = pointMode;
			// The path is resolved at activation, so the target must be active in the hierarchy at
			// this moment (see FindNestedGameObject).
			SingletonBehaviour<TouchBlocker>.Instance.pointToObject(TutorialManager.FindNestedGameObject(gameObjectName), data);

			activating = false;

			if(!wait) {
				SingletonBehaviour<EventManager>.Instance.Send(new GenericTutorialEvent());
			}
		}
	}
}
