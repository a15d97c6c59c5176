/*
 * Shows the arena mission ladder and the streak scores for ArenaMenu. Init reads the account's
 * scores and schedule, then LoadMissions rebuilds one button per arena mission, marks which are
 * unlocked, counts completed missions into MissionIndex and picks the selected button. CheckScore
 * and UpdateScoreCo animate the shown streak score from the last seen value to the current one and
 * then save it. StartNewStreak runs the RestartArena command and plays a reset animation that
 * resolves its promise, while Update keeps the time-left label current.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using TMPro;

using UnityEngine;

using UnityCommon.Singleton;

using RentaLia.Client.Commands;

using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;

using DalleNia.Server;
using DalleNia.Shared;

using RSG;

namespace DalleNia.UI.Menus
{
	public class ArenaMissionListingMenu : MonoBehaviour
	{
		[SerializeField]
		private GameObject missionBtnPrefab;

		[SerializeField]
		private MissionStatic missionTemplate;

		[SerializeField]
		private TMP_Text currentStreakLabel;

		[SerializeField]
		private TMP_Text bestStreakLabel;

		[SerializeField]
		private TMP_Text timeLeftLabel;

		[SerializeField]
		private RectTransform missionsHolder;

		[SerializeField]
		private GameObject missionResetParticle;

		[SerializeField]
		private AudioClip missionResetSound;

		[SerializeField]
		private AudioClip scoreChangeSound;

		private MissionButton selectedMission;

		private MissionScheduleInstance scheduleInstance;

		//----

		private List<MissionButton> missionBtns = new List<MissionButton>();

		//----

		private int missionIndex;

		private int numTier;

		/// <summary>
		/// Score currently shown on the label; it is tweened toward currentStreakScore and saved as
		/// LastArenaScore when the tween finishes.
		/// </summary>
		private int lastCurrentStreakScore;

		private int currentStreakScore;

		private int bestStreakScore;

		private int lastBestArenaScore;

		private bool isNextMission = true;

		private bool completedAllMissions = true;

		//----

		public MissionButton SelectedMission
		{
			get { return selectedMission; }
		}

		public int MissionIndex
		{
			get { return missionIndex; }
		}

		public bool CompletedAllMissions
		{
			get { return completedAllMissions; }
		}

		//-----//-----//-----//-----//-----

		public void Init()
		{
			// Set to true before loading; LoadMissions clears it as soon as any mission has no
			// result.
			completedAllMissions = true;

			scheduleInstance = AccountManager.Current.ArenaSchedule;

			lastCurrentStreakScore = AccountManager.Current.LastArenaScore;
			currentStreakScore = AccountManager.Current.CurrentArenaScore;
			// The label starts from the last seen score so CheckScore can animate it up to the
			// current one.
			currentStreakLabel.text = new LocalizedString("LABEL_BP", ClientUtils.Format(lastCurrentStreakScore));
			
			lastBestArenaScore = AccountManager.Current.BestArenaScore;
			bestStreakLabel.text = new LocalizedString("LABEL_BP", ClientUtils.Format(lastBestArenaScore));

			LoadMissions();
		}

		//-----//-----//-----//-----//-----

		private void LoadMissions()
		{
			ClientUtils.DestroyChildren(missionsHolder.transform);

			missionBtns.Clear();

			missionIndex = 0;

			for(int i = 0; i < AccountManager.Current.arenaMissions.Count; i++)
			{
				ArenaMissionData arenaMissionData = AccountManager.Current.GetArenaMission(i);

				// A result of -1 means the mission is not finished; a mission is unlocked if it is
				// the first one or the mission before it has a result, so with missions 0 and 1
				// done, mission 2 is unlocked and mission 3 is locked.
				bool unlocked = (arenaMissionData.ID == 0 || (arenaMissionData.ID > 0 && AccountManager.Current.GetArenaMission(arenaMissionData.ID-1).result != -1));

				GameObject go = GameObject.Instantiate(missionBtnPrefab);
				go.transform.SetParent(missionsHolder.transform);
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;

				MissionButton missionBtn = go.GetComponent<MissionButton>();
				
				missionBtn.Init(missionTemplate, i+1, unlocked, unlocked && !isNextMission);
				missionBtn.OnMissionSelected += MissionSelected;

				if (arenaMissionData.result != -1)
				{
					missionBtn.SetArenaResult(arenaMissionData.result);
                }
				else
				{
					completedAllMissions = false;
				}

				// Once an unfinished mission is found, the selection follows the latest unlocked
				// button; with results [win, -1, -1], button 1 is selected and button 2 stays
				// locked.
				if(!completedAllMissions)
				{
					selectedMission = !unlocked ? selectedMission : missionBtn;
				}

				missionBtns.Add(missionBtn);

				if (arenaMissionData.result != -1)
				{
					// Counts finished missions, so with two finished it ends at 2, the index of
					// the next mission.
					missionIndex++;
				}
			}

			if (selectedMission != null)
			{
				selectedMission.Select(true);
			}
		}

		//-----//-----//-----//-----//-----

		private void Update()
		{
			if(scheduleInstance == null)
			{
				return;
			}

			if (scheduleInstance.isActive())
			{
				TimeSpan timeRemaining = scheduleInstance.timeRemaining();

				// One day or more shows days and hours, such as "2d 5h"; less shows "05:12:09".
				if(timeRemaining.Days >= 1)
				{
					timeLeftLabel.text = string.Format("{0:%d}d {1:%h}h", timeRemaining, timeRemaining);
				}
				else
				{
					timeLeftLabel.text = timeRemaining.ToString(@"hh\:mm\:ss");
				}
			}
			else
			{
				timeLeftLabel.text = "Expired";
			}
		}

		//-----//-----//-----//-----//-----

		public void MissionSelected(MissionButton selectedBtn)
		{
			// Only the other buttons are deselected; the clicked button's own highlight is left to
			// the button.
			foreach(MissionButton missionBtn in missionBtns)
			{
				if(missionBtn == selectedBtn)
				{
					selectedMission = selectedBtn;
				}
				else
				{
					missionBtn.Select(false);
				}
			}
		}

		//-----//-----//-----//-----//-----

		public IPromise StartNewStreak()
		{
			Promise promise = new Promise();

			// On failure the promise is rejected with a plain Exception; on success it resolves
			// only after the reset coroutine ends.
			ExecutionResult result = AccountManager.CommandQueue.Execute(new RestartArena());

			if(result.ValidationCode == ValidationCodes.SUCCESS)
			{
				StartCoroutine(ResetArenaMissionsCo(promise));
			}
			else
			{
				promise.Reject(new Exception());
			}

			return promise;
		}

		//-----//-----//-----//-----//-----

		public void CheckScore()
		{
			if(lastCurrentStreakScore != currentStreakScore)
			{
				StartCoroutine(UpdateScoreCo());
			}
		}

		private IEnumerator UpdateScoreCo()
		{
			SFXManager.Instance.PlayOneShot(scoreChangeSound);

			// Tweens the integer over 1 second and refreshes the label on each step; the best
			// label follows whenever the running value passes the best score.
			yield return DOTween.To(() => { return lastCurrentStreakScore; }, x => { lastCurrentStreakScore = x; }, currentStreakScore, 1f)
				.OnUpdate(() =>
				{
					currentStreakLabel.text = new LocalizedString("LABEL_BP", ClientUtils.Format(lastCurrentStreakScore));

					if (lastCurrentStreakScore > lastBestArenaScore)
					{
						lastBestArenaScore = lastCurrentStreakScore;
						bestStreakLabel.text = currentStreakLabel.text;
					}
				})
				.WaitForCompletion();

			// Saved after the tween, so the next Init starts at the current score and CheckScore
			// does not replay the animation.
			AccountManager.Current.LastArenaScore = currentStreakScore;
		}

		public IEnumerator ResetArenaMissionsCo(Promise promise)
		{
			// Touch is blocked under the key "ResetArena" and released with the same key at the
			// end.
			TouchBlocker.Instance.TouchScreen(true, "ResetArena");

			missionIndex = 0;

			completedAllMissions = false;

			currentStreakScore = AccountManager.Current.CurrentArenaScore;

			yield return StartCoroutine(UpdateScoreCo());

			for (int i = 0; i < missionBtns.Count; i++)
			{
				missionBtns[i].Select(false);
			}

			// Buttons reset from last to first, 0.25s apart, so five buttons take about 1.25s;
			// only button 0 is passed true.
			for (int i = missionBtns.Count-1; i >= 0; i--)
			{
				missionBtns[i].SetState(i == 0);

				GameObject particle = Instantiate(missionResetParticle, missionBtns[i].transform, false);
				particle.gameObject.AddComponent<ParticleDestroyer>();
				particle.gameObject.AddComponent<UIParticleSorter>();

				SFXManager.Instance.PlayOneShot(missionResetSound);

				if (i == 0)
				{
					selectedMission = missionBtns[i];
                }

				yield return new WaitForSeconds(0.25f);
			}

			selectedMission.Select(true);

			promise.Resolve();

			TouchBlocker.Instance.TouchScreen(false, "ResetArena");
		}
	}
}
