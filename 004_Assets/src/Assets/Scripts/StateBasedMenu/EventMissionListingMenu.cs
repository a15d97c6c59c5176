/*
 * Builds one event tab's mission list and its progress header. Init stops any running animation,
 * stores the tab and calls UpdateMissionList. UpdateMissionList reads the account's saved event
 * info, draws either daily key progress toward a locked crate or a character-event point bar with
 * four reward markers, then recreates one MissionButton per mission and selects one.
 * UpdateEventProgress later animates the header from the cached lastNumKeys or lastPoints to the
 * current value, stores it back, and may push a rewards popup. MissionSelected writes the chosen
 * mission into AccountManager and notifies listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RentaLia.Client.Commands;
using Localization;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using DalleNia.Tutorial;
using DalleNia.Tooltips;
using DalleNia.UI.Popups.States;
using DalleNia.Shared;
using TMPro;

namespace DalleNia.UI.Menus
{
	public class EventMissionListingMenu : MonoBehaviour
	{

		public event Action<MissionButton> OnMissionSelected;
		[SerializeField]
		private GameObject missionButtonPrefab;
		[SerializeField]
		private GameObject eventRewardTemplate;
		[SerializeField]
		private TMP_Text descriptionLabel;
		[SerializeField]
		private TMP_Text crateNameLabel;
		[SerializeField]
		private TMP_Text dailyProgressLabel;
		[SerializeField]
		private TMP_Text eventProgressAmountLabel;
		[SerializeField]
		private Transform missionHolder;
		[SerializeField]
		private Transform eventRewardHolder;
		[SerializeField]
		private GameObject eventProgressObj;
		[SerializeField]
		private GameObject dailyProgressObj;
		[SerializeField]
		private GameObject crateDetailsObj;
		[SerializeField]
		private GameObject openCrateButton;
		[SerializeField]
		private Image eventProgressFill;
		[SerializeField]
		private Image crateProgressFill;
		[SerializeField]
		private Image crateIcon;

		/// <summary>
		/// Last reward marker flagged during layout; the rewards popup's collect callback hides it.
		/// </summary>
		private EventReward currentEventReward;
		public MissionButton SelectedMission => this.selectedMission;
		private MissionButton selectedMission;
		private EventMissionTab selectedTab;
		private Shared.EventInfoData selectedEvent;
		private CrateStatic lockedCrate;
		[SerializeField]
		private AudioClip eventProgressBarSfx;
		/// <summary>
		/// Rebuilt on every UpdateMissionList; MissionSelected walks it to deselect the other
		/// buttons.
		/// </summary>
		private List<MissionButton> missionBtns = new List<MissionButton>();
		private List<EventReward> characterEventRewards = new List<EventReward>();
		private TemplateHelper templateHelper;

		private void Awake()
		{
			this.templateHelper = new TemplateHelper(this.transform);
			this.templateHelper.Register(this.eventRewardTemplate);
			// Exactly four marker slots are built once and reused, which matches the offset of 4
			// used to pick the second block of reward entries.
			for (int i = 0; i < 4; i++)
			{
				EventReward reward = this.templateHelper.Instantiate(this.eventRewardTemplate, this.eventRewardHolder).GetComponent<EventReward>();
				this.characterEventRewards.Add(reward);
			}
		}

		public void Init(Shared.EventInfoData eventData, EventMissionTab tab)
		{
			// Stops a progress animation that may still be running from a previous tab before the
			// state it reads is replaced.
			this.StopAllCoroutines();
			this.selectedEvent = eventData;
			this.selectedTab = tab;
			this.UpdateMissionList(tab);
		}

		private void UpdateMissionList(EventMissionTab tab)
		{
			bool isDailymissionList = tab.eventStatic.gameData.type == Shared.MissionChainData.MissionType.DAILY_MISSIONS;
			bool isCharacterEvent = tab.eventStatic.gameData.type == Shared.MissionChainData.MissionType.CHARACTER_EVENT;
			this.lockedCrate = null;
			// The event parameter of Init is overwritten here; the account's stored info for this
			// event ID wins, and null means the player has no saved progress for it.
			this.selectedEvent = AccountManager.Current.eventMissionInfo.ContainsKey(tab.eventStatic.gameData.ID) ? AccountManager.Current.eventMissionInfo[tab.eventStatic.gameData.ID] : null;
			this.descriptionLabel.text = tab.EventDesc;
			this.dailyProgressObj.SetActive(isDailymissionList);
			this.eventProgressObj.SetActive(isCharacterEvent);
			if (isDailymissionList)
			{
				// Prefers the cached key count so the later animation can run from the old value
				// to the current one; a cached 0 falls back to the live count. Storing it back
				// keeps the starting point stable across repeated Init calls.
				int numKeys = (this.selectedEvent != null && this.selectedEvent.lastNumKeys != 0) ? this.selectedEvent.lastNumKeys : AccountManager.Current.KeyCount();
				if (this.selectedEvent != null) this.selectedEvent.lastNumKeys = numKeys;
				this.lockedCrate = SingletonScriptableObjectWithPath<StaticData>.Instance.allCrates.Get(GameConstants.lockedCrates[AccountManager.Current.lockedCrateIndex]);
				// For example, 3 keys against 10 required gives 0.3, so crate details show; 10 or
				// more gives at least 1, so the open button shows instead.
				var percent = (float)numKeys/(float)lockedCrate.NumKeysRequired;
				this.crateDetailsObj.SetActive(percent < 1f);
				this.openCrateButton.SetActive(percent >= 1f);
				if(this.dailyProgressObj.activeSelf)
				{
					this.crateNameLabel.text = this.lockedCrate.viewData.name.Localize_Get();
					this.crateIcon.sprite = this.lockedCrate.viewData.icon;
					this.crateProgressFill.fillAmount = percent;
					this.dailyProgressLabel.text = $"{numKeys}/{this.lockedCrate.NumKeysRequired}";
				}
			}
			else if(isCharacterEvent)
			{
				int multiplier = 0;
				this.eventProgressFill.fillAmount = 0f;
				this.eventProgressAmountLabel.text = "0";
				if (this.selectedEvent != null)
				{
					// Keeps the cached lastPoints as the animation start unless points is 0 or
					// lastPoints holds -1, in which case it resets to the current points.
					this.selectedEvent.lastPoints = (this.selectedEvent.points != 0 && this.selectedEvent.lastPoints != -1) ? this.selectedEvent.lastPoints : this.selectedEvent.points;
					// multiplier counts completed point cycles and the fill shows the remainder.
					// For example, with a maximum of 100 and 250 points, multiplier is 2 and the
					// fill is 0.5.
					multiplier = (int)this.selectedEvent.lastPoints / GameConstants.CHARACTER_EVENT_MAX_POINTS;
					this.eventProgressFill.fillAmount = (float)(this.selectedEvent.lastPoints - GameConstants.CHARACTER_EVENT_MAX_POINTS * multiplier) / GameConstants.CHARACTER_EVENT_MAX_POINTS;
					this.eventProgressAmountLabel.text = this.selectedEvent.lastPoints.ToString();
				}
				var rewardsDict = tab.eventStatic.gameData.rewards;
				// Reward entries 0–3 belong to the first cycle; from the second cycle on, entries
				// 4 onward are laid out instead.
				int index = (multiplier > 0) ? 4 : 0;
				foreach (var reward in this.characterEventRewards)
				{
					reward.gameObject.SetActive(rewardsDict.Count > index);
					if (rewardsDict.Count > index)
					{
						var rewardPair = rewardsDict.ElementAtOrDefault(index);
						// From the third cycle on, thresholds are shifted by whole cycles: with a
						// maximum of 100, multiplier 3 and a key of 150, the marker reads 350.
						int points = (multiplier < 2) ? rewardPair.Key : rewardPair.Key + GameConstants.CHARACTER_EVENT_MAX_POINTS * (multiplier - 1);
						var crate = rewardPair.Value.FirstOrDefault();
						DalleNia.Tooltips.DalleNiaTooltip.AddTooltip(reward.gameObject, crate.GetToolTipText());
						var isRewardCollected = true;
						if (this.selectedEvent != null)
						{
							// The flag is true when the threshold is at or above the current
							// points, or when this crate is the pending loot set. With no saved
							// event it stays true.
							isRewardCollected = points >= this.selectedEvent.points || (this.selectedEvent.lootSetId == crate.ID && this.selectedEvent.rewardsToCollect); 
						}
						reward.Init(points, crate.viewData.icon, isRewardCollected);
						// Places the marker along the bar at its threshold's share of the current
						// cycle. With a maximum of 100, multiplier 2 and points 250, the marker
						// sits at half the bar width.
						var mPos = (float)(points - GameConstants.CHARACTER_EVENT_MAX_POINTS * multiplier) / GameConstants.CHARACTER_EVENT_MAX_POINTS;
						(reward.transform as RectTransform).anchoredPosition = new Vector2(eventProgressFill.rectTransform.rect.width * mPos, 0);
						if (isRewardCollected)
						{
							currentEventReward = reward;
						}
					}
					index++;
				}
			}
			ClientUtils.DestroyChildren(missionHolder.transform);
			missionBtns.Clear();
			// -1 means nothing is completed, so only mission ID 0 counts as next.
			int lastCompletedMission = this.selectedEvent == null ? -1 : AccountManager.Current.eventMissionInfo[tab.eventStatic.gameData.ID].lastMissionCompletd;
			foreach (var mission in tab.eventStatic.gameData.missionStatics)
			{
				var btnObj = Instantiate(this.missionButtonPrefab, this.missionHolder);
				var button = btnObj.GetComponent<MissionButton>();
				button.OnMissionSelected += MissionSelected;
				bool isLocked = false;
				// The flags below only apply while the tab is active; otherwise every button gets
				// isLocked false.
				bool isActive = selectedTab.IsActive();
				if(isActive)
				{
					if(isCharacterEvent)
					{
						// The flag is set for completed missions and the next one. With
						// lastCompletedMission 2, IDs 0–3 get true and ID 4 onward gets false.
						if (mission.gameData.ID <= lastCompletedMission + 1)
						{
							isLocked = true;
						}
					}
					else if(isDailymissionList)
					{
						if (mission.gameData.ID <= lastCompletedMission + 1)
						{
							isLocked = true;
						}
					}
				}
				// Buttons show a 1-based number; the last argument marks missions already
				// completed.
				button.Init(mission, mission.gameData.ID + 1, isLocked, mission.gameData.ID <= lastCompletedMission);
				// Default to first mission.
				if (isActive)
				{
					// The first button is picked as a fallback and then replaced by the mission
					// right after the last completed one, if it exists.
					if (this.missionBtns.Count == 0 || mission.gameData.ID == lastCompletedMission + 1)
					{
						this.selectedMission = button;
					}
				}
				missionBtns.Add(button);
			}
			// Selecting through MissionSelected also pushes the choice into AccountManager and
			// deselects the other buttons.
			if(this.selectedMission)
			{
				this.selectedMission.Select(true);
				this.MissionSelected(this.selectedMission);
			}
		}

		public void UpdateEventProgress()
		{
			if (this.selectedEvent != null)
			{
				this.StartCoroutine(this.UpdateEventProgressCo());
			}
		}

		/// <summary>
		/// Each branch interpolates over about one second of frames, since Mathf.Lerp clamps t at
		/// 1. The int cast makes the label and bar move in whole steps until value equals the
		/// target, which ends the loop.
		/// </summary>
		private IEnumerator UpdateEventProgressCo()
		{ 
			if (this.selectedEvent.type == Shared.MissionChainData.MissionType.CHARACTER_EVENT)
			{
				var time = 0.0f;
				var value = (float)this.selectedEvent.lastPoints;
				var pointsMult = (int)value/GameConstants.CHARACTER_EVENT_MAX_POINTS;
				var pointsEarned = this.selectedEvent.lastPoints == 0 ? 0 : this.selectedEvent.points - this.selectedEvent.lastPoints;
				if (value != this.selectedEvent.points)
				{
					SFXManager.Instance.PlayOneShot(this.eventProgressBarSfx);
				}
				while (value != this.selectedEvent.points)
				{
					time = Mathf.Min(time + Time.deltaTime, 1.5f);
					value = (int)Mathf.Clamp(Mathf.Lerp(this.selectedEvent.lastPoints, this.selectedEvent.points, time), (float)this.selectedEvent.lastPoints, (float)this.selectedEvent.points);
					this.eventProgressFill.fillAmount = (value - GameConstants.CHARACTER_EVENT_MAX_POINTS * pointsMult)/ GameConstants.CHARACTER_EVENT_MAX_POINTS;
					this.eventProgressAmountLabel.text = ((int)value).ToString();
					// When the bar fills a cycle, the multiplier is recomputed and the reward
					// markers are laid out again for the new cycle.
					if (this.eventProgressFill.fillAmount >= 1)
					{
						pointsMult = (int)value / GameConstants.CHARACTER_EVENT_MAX_POINTS;
						var rewardsDict = this.selectedTab.eventStatic.gameData.rewards;
						int index = (this.selectedEvent.points <= GameConstants.CHARACTER_EVENT_MAX_POINTS) ? 4 : 0;
						foreach (var reward in this.characterEventRewards)
						{
							reward.gameObject.SetActive(rewardsDict.Count > index);
							if (rewardsDict.Count > index)
							{
								var rewardPair = rewardsDict.ElementAtOrDefault(index);
								int points = (pointsMult < 2) ? rewardPair.Key : rewardPair.Key + GameConstants.CHARACTER_EVENT_MAX_POINTS * (pointsMult - 1);
								var crate = rewardPair.Value.FirstOrDefault();
								var isRewardCollected = this.selectedEvent.lootSetId == crate.ID && this.selectedEvent.rewardsToCollect; 
								reward.Init(points, crate.viewData.icon, points > this.selectedEvent.points ? true : isRewardCollected);
								if (isRewardCollected)
								{
									this.currentEventReward = reward;
								}
							}
							index++;
						}
					}
					yield return null;
				}
				// Saving the end value means the next Init starts from here and does not replay
				// the animation.
				this.selectedEvent.lastPoints = this.selectedEvent.points;
			}
			else if (this.selectedEvent.type == Shared.MissionChainData.MissionType.DAILY_MISSIONS)
			{
				var time = 0.0f;
				var value = (float)this.selectedEvent.lastNumKeys;
				var currentNumKeys = AccountManager.Current.KeyCount();
				var keysEarned = this.selectedEvent.lastPoints == 0 ? 0 : currentNumKeys - this.selectedEvent.lastNumKeys;
				while (value != currentNumKeys)
				{
					time = Mathf.Min(time + Time.deltaTime, 1.5f);
					value = (int)Mathf.Clamp(Mathf.Lerp(this.selectedEvent.lastNumKeys, currentNumKeys, time), (float)this.selectedEvent.lastNumKeys, (float)currentNumKeys);
					// value / NumKeysRequired is float division, so 5 of 10 keys gives 0.5.
					var progress = value / this.lockedCrate.NumKeysRequired;
					this.crateProgressFill.fillAmount = progress;
					this.dailyProgressLabel.text = $"{value}/{this.lockedCrate.NumKeysRequired}";
					yield return null;
				}
				this.selectedEvent.lastNumKeys = (int)currentNumKeys;
				// Only an exactly full bar swaps the crate details for the open button.
				var isCrateOPenable = this.crateProgressFill.fillAmount == 1;
				if(isCrateOPenable)
				{
					this.crateDetailsObj.SetActive(false);
					this.openCrateButton.SetActive(true);
				}
			}
			// Waits one frame, then pushes the popup for the pending loot set; collecting hides
			// the marker remembered during layout.
			if (this.selectedEvent.rewardsToCollect)
			{
				// Small delay before opening rewards popup.
				yield return null;
				var rewardsPopup = new EventRewardPopupState(this.selectedTab.eventStatic.gameData, this.selectedEvent.lootSetId);
				rewardsPopup.OnCollectReward += () =>
				{
					if(this.currentEventReward != null)
					this.currentEventReward.SetActive(false);
				};
				PopupManager.Instance.PushPopup(rewardsPopup);
			}
			yield return false;
			
		}
		/// <summary>
		/// Called both by button events and by UpdateMissionList. It sets the account's current
		/// mission and chain and runs SetupMission for the chosen button only, deselects every
		/// other button, then raises OnMissionSelected.
		/// </summary>
		public void MissionSelected(MissionButton selectedBtn)
		{
			this.selectedMission = selectedBtn;

			foreach (var mission in missionBtns)
			{
				if (mission == selectedBtn)
				{
					this.selectedMission = selectedBtn;
					AccountManager.Current.CurrentMission = mission.StaticData;
					AccountManager.Current.CurrentMissionChain = this.selectedTab.eventStatic.gameData;
					AccountManager.Current.SetupMission(selectedBtn.GameData, false);
				}
				else
					mission.Select(false);
			}

			this.OnMissionSelected?.Invoke(selectedBtn);
		}
	}
}
