/*
 * Holds one tutorial's steps and the conditions under which it may start, and tracks those
 * conditions at runtime through EventManager subscriptions. Setup records which prerequisite
 * tutorials and missions the player still lacks. Completion events shrink those lists, and once
 * both are empty the trigger events are tracked, each counted once. When everything is met, the
 * tutorial asks TutorialManager to re-evaluate, and CanStart gives the final answer, which
 * includes the player's level.
 */
using DalleNia.Events;
using DalleNia.Server;
using DalleNia.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityCommon.Singleton;
using UnityEngine;
using Sirenix.OdinInspector;

namespace DalleNia.Tutorial {
	
	[CreateStaticDataMenu]
	[HideMonoScript]
	public class TutorialData : DLC.DLCAsset {

		public int ID;

		[BoxGroup("Tutorial Requirements")]
		[InfoBox("Prerequistes", InfoMessageType.Info)]
		public int minimumLevel;

		[BoxGroup("Tutorial Requirements")]
		public List<TutorialData> doneTutorials;

		[BoxGroup("Tutorial Requirements")]
		public List<MissionStatic> doneMissions;

		[BoxGroup("Tutorial Requirements")]
		[InfoBox("Triggers", InfoMessageType.Info)]
		public List<TutorialEventData> eventTriggers;

		[BoxGroup("Other Settings")]
		[SerializeField]
		public bool neverMarkAsComplete = false;

		/// <summary>
		/// Stays null until SetupPrerequisteChecks runs with a non-empty doneTutorials;
		/// PrerequistesMet reads its Count in that case, so setup must happen first.
		/// </summary>
		[NonSerialized]
		private List<TutorialData> remainingTutorials = null;
		[NonSerialized]
		private bool canRemoveTutorialCompletedEventListener = false;

		[NonSerialized]
		private List<MissionStatic> remainingMissions = null;
		[NonSerialized]
		private bool canRemoveMissionEventListener = false;

		/// <summary>
		/// A copy of eventTriggers made when trigger tracking starts. While it is null, tracking
		/// has not started, and CanStart treats the triggers as not met.
		/// </summary>
		[NonSerialized]
		private List<TutorialEventData> remainingEvents = null;
		[NonSerialized]
		private bool canRemoveEventBaseListener = false;
		[NonSerialized]
		private bool onEventLock = false;

		/// <summary>
		/// In-memory completion flag used instead of the player's record when neverMarkAsComplete
		/// is set. It is NonSerialized, so it is not stored with the asset.
		/// </summary>
		[NonSerialized]
		[HideInEditorMode]
		public bool completedThisSession = false;

		[NonSerialized]
		private PlayerConfig player;

		[NonSerialized]
		[HideInEditorMode]
		public GameObject gameObjectTarget = null;

		[InlineEditor(InlineEditorModes.GUIOnly)]
		public List<TutorialStep> steps;

		/// <summary>
		/// Must run before the other runtime methods, since they read player. A tutorial that is
		/// already completed gets no subscriptions.
		/// </summary>
		public void Setup(PlayerConfig p) {
			player = p;

			if(!isCompleted()) {
				SetupPrerequisteChecks();
				if(PrerequistesMet()) {
					SetupTriggerChecks();
				}
			}
		}


		/// <summary>
		/// Null entries are skipped, and only prerequisites the player has not completed are kept.
		/// A listener is subscribed only if something remains.
		/// </summary>
		private void SetupPrerequisteChecks() {
			//TUTORIALS
			if(doneTutorials != null && doneTutorials.Count > 0) {
				remainingTutorials = new List<TutorialData>();

				foreach(var tutorial in doneTutorials) {
                    if (tutorial != null)
                    {
                        if (!player.HasTutorialCompleted(tutorial.ID))
                        {
                            remainingTutorials.Add(tutorial);
                        }
                    }
				}

				if(remainingTutorials.Count > 0) {
					SingletonBehaviour<EventManager>.Instance.Subscribe<TutorialCompletedEvent>(onTutorialComplete);
				}
			}

			//MISSIONS
			if(doneMissions != null && doneMissions.Count > 0) {
				remainingMissions = new List<MissionStatic>();

				foreach(var mission in doneMissions) {
                    if (mission != null)
                    {
                        if (!player.HasMissionCompleted(mission))
                        {
                            remainingMissions.Add(mission);
                        }
                    }
				}

				if(remainingMissions.Count > 0) {
					SingletonBehaviour<EventManager>.Instance.Subscribe<MissionCompleteEvent>(onMissionComplete);
				}
			}
		}

		/// <summary>
		/// With no triggers the tutorial may be ready right away, so the manager is asked to
		/// re-evaluate instead of waiting for an event.
		/// </summary>
		private void SetupTriggerChecks() {
			//EVENTS
			if(eventTriggers != null && eventTriggers.Count > 0) {
				remainingEvents = new List<TutorialEventData>(eventTriggers);
				
				SingletonBehaviour<EventManager>.Instance.Subscribe<EventBase>(onEvent);
            } else {
				SingletonBehaviour<TutorialManager>.Instance.UpdateTutorials();
			}
		}

		void onEvent(EventBase e) {
			// Returns early once Start has run, so a started tutorial stops tracking triggers. The
			// lock blocks re-entry while an event is still being processed.
			if(onEventLock || canRemoveEventBaseListener) {
				return;
			}
			onEventLock = true;

			// Every trigger is tested, but remainingEvents makes each one count once. Example with
			// triggers A and B: an event matching A removes A, a repeat of A changes nothing, and
			// a match on B empties the list.
			foreach(var eData in eventTriggers) {
                if (eData == null) continue;
				if(eData.HandleEvent(e)) {
					if(remainingEvents.Contains(eData)) {
						remainingEvents.Remove(eData);
						// A later intent trigger overwrites the stored object.
						if(typeof(GameObjectIntentEventBase).IsAssignableFrom(e.GetType())) {
                            var gte = e as GameObjectIntentEventBase;
                            gameObjectTarget = gte.gameObjectIntent;
                        }
					}
				}
			}

			if(remainingEvents.Count == 0 && player.ClientLevel >= minimumLevel) {
				SingletonBehaviour<TutorialManager>.Instance.UpdateTutorials();
			}
			onEventLock = false;
		}

		void onTutorialComplete(TutorialCompletedEvent e) {
			if(canRemoveTutorialCompletedEventListener) {
				return;
			}
			if(remainingTutorials.Contains(e.tutorial)) {
				remainingTutorials.Remove(e.tutorial);
			}
			// Once the last prerequisite tutorial is done, trigger tracking starts and this
			// handler stops reacting.
			if(PrerequistesMet()) {
				SetupTriggerChecks();
				canRemoveTutorialCompletedEventListener = true;
			}
		}

		void onMissionComplete(MissionCompleteEvent e) {
			if(canRemoveMissionEventListener) {
				return;
			}
			
			// Removal is by the mission's gameData ID, not by reference, so every entry sharing
			// that ID is dropped.
			remainingMissions = remainingMissions.Where(x => x.gameData.ID != e.mission.gameData.ID).ToList();
			if(PrerequistesMet()) {
				SetupTriggerChecks();
				canRemoveMissionEventListener = true;
			}
		}

		/// <summary>
		/// Unsubscribes a handler only when its flag is set and its list is empty. It runs at the
		/// start of each CanStart call.
		/// </summary>
		void listenerCleanup() {
			if(canRemoveTutorialCompletedEventListener && remainingTutorials != null && remainingTutorials.Count == 0) {
				SingletonBehaviour<EventManager>.Instance.Unsubscribe<TutorialCompletedEvent>(onTutorialComplete);
			}
			if(canRemoveMissionEventListener && remainingMissions != null && remainingMissions.Count == 0) {
				SingletonBehaviour<EventManager>.Instance.Unsubscribe<MissionCompleteEvent>(onMissionComplete);
			}
			if(canRemoveEventBaseListener && remainingEvents != null && remainingEvents.Count == 0 && player.ClientLevel >= minimumLevel) {
				SingletonBehaviour<EventManager>.Instance.Unsubscribe<EventBase>(onEvent);
			}
		}

		public bool PrerequistesMet() {
			var met = true;
			met &= (doneTutorials == null || doneTutorials.Count == 0 || remainingTutorials.Count == 0);
			met &= (doneMissions == null || doneMissions.Count == 0 || remainingMissions.Count == 0);
			return met;
		}
		

		/// <summary>
		/// A tutorial with triggers cannot start until its prerequisites were met and every trigger
		/// was seen.
		/// </summary>
		public bool CanStart() {
		    if (!TutorialManager.TutorialsEnabled) return false;
		    
			listenerCleanup();
			
			var met = PrerequistesMet();
			met &= (eventTriggers == null || eventTriggers.Count == 0 || (remainingEvents != null && remainingEvents.Count == 0));
			
			met &= (player.ClientLevel >= minimumLevel);

			return met;
		}

		/// <summary>
		/// Called by TutorialManager when the tutorial begins. From then on the handlers return
		/// early, and listenerCleanup may remove them.
		/// </summary>
		public void Start() {
			canRemoveTutorialCompletedEventListener = true;
			canRemoveMissionEventListener = true;
			canRemoveEventBaseListener = true;
		}

		public bool isCompleted() {
			if(neverMarkAsComplete) {
				return completedThisSession;
			} else {
				return player.HasTutorialCompleted(ID);
			}
		}

		/// <summary>
		/// The completed event is sent in both branches, so the manager and tutorials that depend
		/// on this one react even when only the session flag changes.
		/// </summary>
		public void SetCompleted() {

			if(neverMarkAsComplete) {
				completedThisSession = true;
			} else {
				AccountManager.CommandQueue.Execute(new TutorialCompleteCommand((DateTime)PlayerTime.Now, ID), false, false, false);
			}

			SingletonBehaviour<EventManager>.Instance.Send(new TutorialCompletedEvent(this));
		}
	}
}
