/*
 * Base for tutorial steps. TutorialManager calls activate, then advances once activating is false
 * and HandleEvent accepts an event.
 */
using System;
using DalleNia.Events;
using UnityEngine;
using Sirenix.OdinInspector;

namespace DalleNia.Tutorial {
    [HideMonoScript]
    public abstract class TutorialStep : ScriptableObject {

        /// <summary>
        /// Reset to true by activate; subclasses set it false when their work is done.
        /// </summary>
        [HideInEditorMode]
        public bool activating { get; protected set; } = true;

		[ShowIf("wait", true)]
		[InfoBox("$WaitForEventWarning", "ShowWaitForEventWarning")]
		public TutorialEventData waitForEvent;
		public bool wait = true;

		[NonSerialized]
		[HideInEditorMode]
		public GameObject gameObjectTarget = null;

		/// <summary>
		/// When wait is false, or when no waitForEvent is set, any event is accepted.
		/// </summary>
		public virtual bool HandleEvent(EventBase e) {
		    if(wait) {
			    return waitForEvent == null || waitForEvent.HandleEvent(e);
		    }
			return true;
		}

		public void activate() {
			activating = true;
			Activate();
		}

		protected virtual void Activate() {}
	}
}
