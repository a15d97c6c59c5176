/*
 * Runs at most one tutorial at a time. Init subscribes to startup, round and completion events,
 * and each of these makes UpdateTutorials start the first tutorial in StaticData's list that is
 * incomplete and can start. SetupTutorial activates the first step. OnEvent then advances whenever
 * the current step has finished activating and accepts an event, passing a target object forward,
 * and it completes the tutorial after the last step.
 */
using DalleNia.Events;
using DalleNia.UI;
using System;
using System.Collections;
using System.Linq;
using Announcements;
using UnityCommon.Singleton;
using UnityEngine;
using RentaLia.BI;
using RentaLia.Client;
using RentaLia.EventStream;
using RentaLia.Events;
using RentaLia.Extensions;
using DalleNia;
using Object = UnityEngine.Object;

namespace DalleNia.Tutorial {
	public class TutorialManager : SingletonBehaviour<TutorialManager> {
		public static string TUTORIAL_TAG = "Turorials";

		private TutorialData CurrentTutorial = null;
		/// <summary>
		/// Index into CurrentTutorial.steps of the active step; it has meaning only while
		/// CurrentTutorial is set.
		/// </summary>
		private int CurrentTutorialStep = 0;

		/// <summary>
		/// When this is false, Init subscribes nothing, CanStart fails, and the initial tutorial
		/// counts as done.
		/// </summary>
		public static bool TutorialsEnabled = true;

		private void Start() {
			DontDestroyOnLoad(gameObject);
		}

		public void Init() {
			if(TutorialsEnabled) {
                SingletonBehaviour<EventManager>.Instance.Subscribe<RoundPlayingEvent>(UpdateTutorials);
                SingletonBehaviour<EventManager>.Instance.Subscribe<StartupCompleteEvent>(UpdateTutorials);
                SingletonBehaviour<EventManager>.Instance.Subscribe<TutorialCompletedEvent>(UpdateTutorials);
                SingletonBehaviour<EventManager>.Instance.Subscribe<EventBase>(OnEvent);

				foreach(var tutorial in SingletonScriptableObjectWithPath<StaticData>.Instance.allTutorials.tutorials) {
					tutorial.Setup(AccountManager.Current);
				}
			}
		}

		public bool TutorialActive () { return CurrentTutorial != null; }
        public bool HasInitialTutorialBeenCompleted () {
            return !TutorialsEnabled || AccountManager.Current.HasTutorialCompleted(SingletonScriptableObjectWithPath<StaticData>.Instance.allTutorials.firstTutorial.ID);
        }

		/// <summary>
		/// OnEvent stays subscribed, but with CurrentTutorial cleared it ignores events until a
		/// tutorial is set up again.
		/// </summary>
		public void StopTutorials () {
			SingletonBehaviour<EventManager>.Instance.Unsubscribe<RoundPlayingEvent>(UpdateTutorials);
			SingletonBehaviour<EventManager>.Instance.Unsubscribe<StartupCompleteEvent>(UpdateTutorials);
			SingletonBehaviour<EventManager>.Instance.Unsubscribe<TutorialCompletedEvent>(UpdateTutorials);
			CurrentTutorial = null;
			SingletonBehaviour<TouchBlocker>.Instance.ClearHighlightObjects();
			SingletonBehaviour<UIManager>.Instance.dialogManager.CloseDialogs();
		}

        public void UpdateTutorials(EventBase e = null)
        {
            // Does nothing while a tutorial runs. Otherwise it starts the first tutorial, in list
            // order, that is incomplete and can start.
            if (!CurrentTutorial)
            {
                foreach (var tutorial in SingletonScriptableObjectWithPath<StaticData>.Instance.allTutorials.tutorials)
                {
                    if (!tutorial.isCompleted() && tutorial.CanStart())
                    {
                        SetupTutorial(tutorial);
                        break;
                    }
                }
            }
        }

        public void SetupTutorial(TutorialData tutorial, bool force = false)
        {
            // force skips both checks, so a completed tutorial can be replayed or a running one
            // replaced.
            if (!force)
            {
                if (CurrentTutorial != null && !CurrentTutorial.isCompleted()) {
                    return;
                }

                if (tutorial.isCompleted())
                {
                    return;
                }
            }

			SingletonBehaviour<UIManager>.Instance.enableTutorialCamera (true);

			CurrentTutorial = tutorial;
			CurrentTutorial.Start();

			CurrentTutorialStep = 0;

			// A tutorial with no steps is completed at once, without sending start or step events.
			if(CurrentTutorial.steps.Count == 0) {
				CurrentTutorial = null;
				tutorial.SetCompleted();
				return;
			}

			TutorialStep step = CurrentTutorial.steps[CurrentTutorialStep];
			if(CurrentTutorial.gameObjectTarget != null) {
				step.gameObjectTarget = CurrentTutorial.gameObjectTarget;
			}
			step.activate();
			SingletonBehaviour<EventManager>.Instance.Send(new TutorialStartedEvent(tutorial));
			SingletonBehaviour<EventManager>.Instance.Send(new TutorialStepEvent());
		}

		void OnEvent(EventBase e) {

			// The manager's own step notifications are ignored so they cannot advance steps.
			if(e is TutorialStepEvent) return;

			if(CurrentTutorial) {
				TutorialStep step = CurrentTutorial.steps[CurrentTutorialStep];
				// Events that arrive while the step is still activating are dropped, not queued.
				if(!step.activating && step.HandleEvent(e)) {

					//Tutorial Step Analytics
					Metrics.LogTutorialEventWithPlayerInfo(CurrentTutorial.name.ToUpper(), CurrentTutorialStep);

				    CurrentTutorialStep++;
				    // Example with 3 steps: accepting step 2 raises the index to 3 and ends the
				    // tutorial. CurrentTutorial is cleared before SetCompleted, so the completion
				    // event it sends can let UpdateTutorials start another tutorial.
				    if(CurrentTutorialStep >= CurrentTutorial.steps.Count) {
                        var tut = CurrentTutorial;
                        CurrentTutorial = null;
				        SingletonBehaviour<EventManager>.Instance.Send(new TutorialStepEvent());

                        SingletonBehaviour<UIManager>.Instance.enableTutorialCamera(false);
                        SingletonBehaviour<TouchBlocker>.Instance.ClearHighlightObjects();
                        SingletonBehaviour<UIManager>.Instance.dialogManager.CloseDialogs();
                        tut.SetCompleted();
				    }

					else {
						TutorialStep nextStep = CurrentTutorial.steps[CurrentTutorialStep];

						// The next step's target is, in order of preference: the intent event's
						// object, the finished step's target, then the tutorial's target.
						if(typeof(GameObjectIntentEventBase).IsAssignableFrom(e.GetType())) {
                            var gte = e as GameObjectIntentEventBase;
                            nextStep.gameObjectTarget = gte.gameObjectIntent;
						} else if(step.gameObjectTarget != null) {
							nextStep.gameObjectTarget = step.gameObjectTarget;
						} else if(CurrentTutorial.gameObjectTarget != null) {
							nextStep.gameObjectTarget = CurrentTutorial.gameObjectTarget;
						}

						step = nextStep;
						step.activate();
					    
					    SingletonBehaviour<EventManager>.Instance.Send(new TutorialStepEvent());
				    }
				}
			}
		}

		public RSG.IPromise WaitForSecs(float secs) {
			var promise = new RSG.Promise();
			StartCoroutine(WaitForSecsCo(secs, promise));
			return promise;
		}

		private IEnumerator WaitForSecsCo(float secs, RSG.Promise promise) {
			// Negative delays are clamped to zero.
			yield return new WaitForSeconds(Mathf.Max(secs, 0.0f));
			promise.Resolve();
		}

		/// <summary>
		/// Resolves a '&gt;'-separated path one segment at a time, taking the first active object
		/// with that name at each level. Example: "Canvas&gt;Panel&gt;Button" finds an active
		/// Canvas anywhere, then Panel under Canvas, then Button under Panel. If any segment is
		/// missing, it returns null.
		/// </summary>
		public static GameObject FindNestedGameObject(string name, GameObject parent = null) {
			var namesplit = name.Split(new[] { '>' }, 2);

			GameObject found;
			if(parent == null) {
				found = Resources.FindObjectsOfTypeAll<GameObject>().Where(obj => obj != null && obj.activeInHierarchy && obj.name == namesplit[0]).FirstOrDefault();
			} else {
				// GetComponentsInChildren also returns the parent's own Transform and skips
				// inactive children, so a segment can match the parent itself.
				var match = parent.GetComponentsInChildren<Transform>().Where(obj => obj != null && obj.gameObject != null && obj.gameObject.activeInHierarchy && obj.name == namesplit[0]).FirstOrDefault();
				found = match != null ? match.gameObject : null;
			}

			if(found != null) {
				if(namesplit.Length > 1) {
					var subname = namesplit[1];
					return FindNestedGameObject(subname, found);
				}

				return found;
			}

			return null;
		}
	}
}
