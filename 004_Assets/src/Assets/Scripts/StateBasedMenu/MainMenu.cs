/*
 * Drives the main menu. Init loads the leader-bonus, ability and unit data tables if not already
 * loaded, adds a menu entry for each mission chain and opens one, then starts a chain of popups:
 * the login reward popup and, after the first popup closes, the subscription-expiry notice. The
 * Android-style back button is bound to an exit confirmation in Start and unbound in Close and
 * OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RentaLia.Client.Commands;
using Localization;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using DalleNia.Shared;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using DalleNia.UI.Menus.States;
using DalleNia.Events;
using DalleNia.Tutorial;
using DalleNia.Server;
using DalleNia.State;
using TMPro;

namespace DalleNia.UI.Menus
{
	[Serializable]
	public class MissionChainSlotData
	{
		public Vector3 position;
		public float scale = 1f;
	}

	public class MainMenu : MenuBehaviour<MainMenuState>
	{
		public MissionChainController missionChainController;
		void Start()
		{
			UIManager.BackButtonHelper.Register(QuitGame, this.gameObject);
		}

		public override void Init(MainMenuState state)
		{
			base.Init(state);
			if (!GameLeaderBonusData.loaded()) {
				GameLeaderBonusData.Load (StaticData.Instance.allLeaderBonuses.GetLeaderBonusDataList ());
			}
			if (!GameAbilityData.loaded()) {
				GameAbilityData.Load (StaticData.Instance.allAbilities.GetAbilityDataList ());
			}
			if (!GameUnitData.loaded()) {
				GameUnitData.Load(StaticData.Instance.allUnits.GetUnitDataList());
			}
			SetupMenu();
			StartCoroutine(this.DisplayLoginRewardsCo());
		}

		private IEnumerator DisplayLoginRewardsCo()
		{
			// Login rewards show only when uncollected, no tutorial is running and the account
			// level equals ClientLevel; otherwise it goes straight to the subscription check.
			if(!AccountManager.Current.playerLogin.rewardCollected && !SingletonBehaviour<TutorialManager>.Instance.TutorialActive()
				&& AccountManager.Current.level == AccountManager.Current.ClientLevel)
			{ 
				yield return new WaitForSeconds(1);
				PopupState popupState = null;
				if(AccountManager.Current.playerLogin.rewardType == LoginRewardsStatic.LoginRewardType.MONTHLY_LOGIN)
				{
					popupState = new MonthlyRewardsPopupState();
				}
				else
					popupState = new DailyRewardsPopupState();
				
				PopupManager.Instance.PushPopup(popupState);
				// The expiry check is deferred until a popup closes; the handler unsubscribes
				// itself, so it runs once.
				SingletonBehaviour<EventManager>.Instance.Subscribe<PopupCloseEvent>(this.CheckSubscriptionStatus);
				SingletonBehaviour<EventManager>.Instance.Send(new NewDayEvent());
			}
			else this.StartCoroutine(DisplaySubscriptionExpiryCo());
			yield break;
		}

		public void CheckSubscriptionStatus(PopupCloseEvent e)
		{
			SingletonBehaviour<EventManager>.Instance.Unsubscribe<PopupCloseEvent>(this.CheckSubscriptionStatus);
			this.StartCoroutine(DisplaySubscriptionExpiryCo());
		}

		private IEnumerator DisplaySubscriptionExpiryCo()
		{
			if (!AccountManager.Current.subscription.IsActive() && AccountManager.Current.subscription.HadActiveSubscription())
			{
				yield return new WaitForSeconds(1);
				PopupManager.Instance.PushPopup(new NotificationPopupState("NOTICE", "SUBSCRIPTION_EXPIRED_DESC"));
				// Records the expiry through the command queue so the notice appears for a lapsed
				// subscription that has not yet been recorded.
				AccountManager.CommandQueue.Execute(new ExpireSubscriptionCommand(PlayerTime.Now), false, false, false);
			}
			yield break;
		}

		public void SetupMenu()
		{
			this.LoadMissionChains();
		}

		private void LoadMissionChains()
		{
			MissionStatic currentMission = AccountManager.Current.CurrentMission;
			MissionChainData currentMissionChain = AccountManager.Current.CurrentMissionChain;
			GameConstants.DifficultySetting currentDifficulty = AccountManager.Current.CurrentDifficulty;
			List<MissionChainStatic> missionChains = StaticData.Instance.allMissionChains.missionchain;
			MissionChainMenu figure = null;
			for (int i = 0; i < missionChains.Count; i++)
			{
				MissionChainMenu child = this.missionChainController.AddMission(missionChains[i]);
				if (!child.Locked)
				{
					// Picks the last unlocked chain matching the current chain; with no current
					// chain, or one without missions, it picks the last unlocked chain overall.
					if (currentMissionChain == null || currentMissionChain.missionStatics == null || currentMissionChain.ID == child.GameData.ID)
					{
						figure = child;
					}
				}
			}
			if (figure != null)
			{
				this.missionChainController.SnapTo(figure.gameObject.transform as RectTransform, 0);
				// Opens the chosen chain with sounds muted during setup, then turns them back on.
				figure.PlaySounds = false;
				figure.Open();
				figure.PlaySounds = true;
			}
		}

		private void OnDestroy()
		{
			if (SingletonBehaviour<UIManager>.Exists)
			{
				UIManager.BackButtonHelper.Unregister(QuitGame);
			}
		}

		void QuitGame()
		{
			var popupState = new ConfirmationPopupState("EXIT_GAME", "EXIT_GAME_DESC");
			popupState.OnConfirm += x =>
			{
				Application.Quit();
			};

			PopupManager.Instance.PushPopup(popupState);
		}

		public override void Close()
		{
			base.Close();

			if (SingletonBehaviour<UIManager>.Exists)
			{
				UIManager.BackButtonHelper.Unregister(QuitGame);
			}
		}
	}
}
