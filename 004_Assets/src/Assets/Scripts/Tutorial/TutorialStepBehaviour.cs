/*
 * Invokes onActivate immediately, or after a coroutine delay when the delay is positive. A zero or
 * negative delay invokes it immediately.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;

namespace DalleNia.Tutorial {
	public class TutorialStepBehaviour : MonoBehaviour {

	    public UnityEvent onActivate;

		[ShowInInspector]
		public void Activate() {
			Activate(0);
		}

		public void Activate(float delay) {
			if(delay > 0) {
				StartCoroutine(DelayedActivate(delay));
			} else {
				onActivate.Invoke();
			}
		}

		IEnumerator DelayedActivate(float delay) {
			yield return new WaitForSeconds(delay);
			onActivate.Invoke();
		}

	}
}
