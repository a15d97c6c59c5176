/*
 * Loads a named scene once an optional delay has passed and the UI is no longer transitioning,
 * then releases the step. When the step does not wait, it sends a GenericTutorialEvent itself so
 * the manager moves on, because the base HandleEvent accepts any event in that case.
 */
using DalleNia.UI;
using System.Collections;
using UnityCommon.Singleton;
using UnityEngine;

namespace DalleNia.Tutorial {
    public class LoadSceneStep : TutorialStep {

        [SerializeField]
        public string sceneName;

        public float delay = 0;

		protected override void Activate() {

			SingletonBehaviour<TutorialManager>.Instance.WaitForSecs(delay).Then(() => WaitForTransitioning()).Then(() => {
                    SingletonBehaviour<UIManager>.Instance.LoadScene(sceneName);

                    activating = false;

                    if(!wait) {
	                    SingletonBehaviour<EventManager>.Instance.Send(new GenericTutorialEvent());
                    }
                }).Done();
		}

		private RSG.IPromise WaitForTransitioning() {
		    var promise = new RSG.Promise();
		    SingletonBehaviour<TutorialManager>.Instance.StartCoroutine(WaitForTransitioningCo(promise));
            return promise;
        }

		/// <summary>
		/// Polls every 0.1 seconds rather than every frame.
		/// </summary>
		private IEnumerator WaitForTransitioningCo(RSG.Promise promise) {
		    while(SingletonBehaviour<UIManager>.Instance.Transitioning) {
			    yield return new WaitForSeconds(0.1f);
		    }
            promise.Resolve();
        }
	}
}
