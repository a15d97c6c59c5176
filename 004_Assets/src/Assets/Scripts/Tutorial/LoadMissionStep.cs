/*
 * Loads a mission scene as a tutorial step. After an optional delay, and once the UI has stopped
 * transitioning, it points the current account at the mission chain and mission and sets the
 * mission up. It then loads player abilities and the mission's level scene, and finally releases
 * the step.
 */
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.UI;
using System.Collections;
using UnityCommon.Singleton;
using UnityEngine;

namespace DalleNia.Tutorial {
    public class LoadMissionStep : TutorialStep {

        [SerializeField]
        public MissionChainStatic missionChain;

        [SerializeField]
        public MissionStatic mission;

        public float delay = 0;

		protected override void Activate() {

			SingletonBehaviour<TutorialManager>.Instance.WaitForSecs(delay).Then(() => WaitForTransitioning())
			    .Then(() => {
					// When no chain is assigned, a new chain of type TUTORIAL is created, so the
					// account has a current chain before SetupMission runs.
					if(missionChain == null) {
						var temp = new MissionChainData();
						temp.type = MissionChainData.MissionType.TUTORIAL;
						AccountManager.Current.CurrentMissionChain = temp;
					} else {
						AccountManager.Current.CurrentMissionChain = missionChain.gameData;
					}
			        
			        // The mission must be assigned, because its gameData and viewData are read
			        // below.
			        AccountManager.Current.CurrentMission = mission;
					AccountManager.Current.SetupMission(mission.gameData, false);
					AccountManager.Current.LoadPlayerAbilities();
				    SingletonBehaviour<UIManager>.Instance.LoadScene(mission.viewData.level.scene.sceneName);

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
		/// Polls every 0.1 seconds and resolves the promise only after Transitioning is false.
		/// </summary>
		private IEnumerator WaitForTransitioningCo(RSG.Promise promise) {
			while(SingletonBehaviour<UIManager>.Instance.Transitioning) {
				yield return new WaitForSeconds(0.1f);
			}
			promise.Resolve();
		}
	}
}
