/*
 * Runs the arena screen as three steps: pick a mission, pick a team, pick an opponent, then start
 * the battle. Continue and Back move between these steps through SetState. SetState sets the
 * labels and the back-button registration, loads the step's sub-menu and slides it in with
 * ShowMenu and AnimateBox, whose DOTween tweens are killed when the next transition starts. Init
 * loads the shared game data tables once and calls Reload, which resumes at the opponent step when
 * an arena session is already active. StartMission rebuilds the opponent deck from the chosen
 * opponent, validates the choice with a command and then loads a random arena level scene.
 */
using System;
using System.Collections.Generic;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using RentaLia.Client.Commands;

using UnityCommon.Singleton;

using Localization;

using RSG;

using DalleNia.UI.Menus.States;
using DalleNia.UI.Dialogs.States;
using DalleNia.UI.Popups.States;
using DalleNia.UI.Popups;

using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.State;

namespace DalleNia.UI.Menus
{
	public class ArenaMenu : MenuBehaviour<ArenaMenuState>
	{
		[SerializeField]
		private ArenaMissionListingMenu missionListingMenu;

		[SerializeField]
		private ArenaTeamMenu teamMenu;

		[SerializeField]
		private ArenaOpponentMenu opponentMenu;

		[SerializeField]
		private GameObject navBar;

		[SerializeField]
		private MissionStatic missionTemplate;
	
		[SerializeField]
		private TMP_Text titleLabel;
		
		[SerializeField]
		private TMP_Text tierHeaderText;

		[SerializeField]
		private TMP_Text battleButtonText;

		//----

		private MenuState state = MenuState.NONE;

		private bool transitioning = false;

		[SerializeField]
		private GameObject backButtonObj = null;

		[SerializeField]
		private Button continueButton = null;

		[SerializeField]
		private Button resetButton = null;

		/// <summary>
		/// Icons for arena cards; icon i is shown only while the ArenaCards currency is greater
		/// than i.
		/// </summary>
		[SerializeField]
		private List<GameObject> arenaCards = new List<GameObject>();

		//----

		private GameObject activeMenuObj;

		/// <summary>
		/// Tweens started by AnimateBox since the last ResetTransitionTweens; SetState kills them
		/// so a quick step change does not leave older slides running.
		/// </summary>
		private List<Tweener> transitionTweens = new List<Tweener>();

		//----

		private void Awake()
		{
			// All sub-menus start hidden, so the first ShowMenu call can simply activate one
			// without animating.
			teamMenu.gameObject.SetActive(false);
			opponentMenu.gameObject.SetActive(false);
			missionListingMenu.gameObject.SetActive(false);
		}

		//----

		public override void Init(ArenaMenuState state)
		{
			base.Init(state);

			// Each table is loaded only if it is not loaded yet, so opening the menu again skips
			// the reload.
			if(!GameLeaderBonusData.loaded())
			{
				GameLeaderBonusData.Load(StaticData.Instance.allLeaderBonuses.GetLeaderBonusDataList());
			}

			if (!GameAbilityData.loaded())
			{
				GameAbilityData.Load(StaticData.Instance.allAbilities.GetAbilityDataList());
			}

			if (!GameUnitData.loaded())
			{
				GameUnitData.Load(StaticData.Instance.allUnits.GetUnitDataList());
			}

			Reload();
		}

		//----

		private void Reload()
		{
			tierHeaderText.text = new LocalizedString("MENU_ARENA_TIER", AccountManager.Current.ArenaTier);

			missionListingMenu.Init();

			// Once every mission has a result, Continue is swapped for Reset, and the player must
			// start a new streak through ResetMissions.
			if(missionListingMenu.CompletedAllMissions)
			{
				resetButton.gameObject.SetActive(true);
				continueButton.gameObject.SetActive(false);
			}

			// An arena session that is still active resumes at the opponent step instead of the
			// mission list.
			if(AccountManager.Current.HasActiveArenaSession())
			{
				SetState(MenuState.OPPONENT_MENU);
			}
			else
			{
				SetState(MenuState.MISSION_LIST);
			}

			UpdateArenaCards();
		}

		//----

		public void ShowLeaderboard()
		{
			LeaderboardPopupState popup = new LeaderboardPopupState();

			PopupManager.Instance.PushPopup(popup);
			
		}

		public void ShowRewards()
		{
			TierRewardsPopupState popup = new TierRewardsPopupState();

			PopupManager.Instance.PushPopup(popup);
		}

		//----

		public void ResetMissions()
		{
			// The buttons are swapped back only after the reset animation's promise resolves; if
			// RestartArena fails, the promise is rejected and the buttons stay as they are.
			missionListingMenu.StartNewStreak().Then(() => {
				continueButton.gameObject.SetActive(true);
				resetButton.gameObject.SetActive(false);
            });
		}

		//----

		public void StartMission()
		{
			// The template's game data is wrapped, and the first wave's enemy deck is rebuilt from
			// the selected opponent's leaders, in team order and then card order; two leaders with
			// three cards each give six card ids.
			MissionData missionData = new MissionData(missionTemplate.gameData);

			missionData.opponent.waves[0].enemyDeck.Clear();

			missionData.player.leaderBonusId = teamMenu.SelectedLeaderBonusId;

			missionData.opponent.leaderBonusId = opponentMenu.SelectedOpponent.OpponentData.leaderBonus;
			foreach(ArenaLeaderData leader in opponentMenu.SelectedOpponent.OpponentData.team)
			{
				foreach(CardData card in leader.Cards)
				{
					missionData.opponent.waves[0].enemyDeck.Add(card.Id);
				}
			}

			// The choice is validated using the ArenaMissionIndex stored by SelectOpponent; on any
			// code other than SUCCESS the built mission data is dropped and nothing changes.
			ExecutionResult result = AccountManager.CommandQueue.Execute(new SelectArenaOpponent(PlayerTime.Now, AccountManager.Current.ArenaMissionIndex, opponentMenu.SelectedOpponent.OpponentData.Id));

			if(result.ValidationCode == ValidationCodes.SUCCESS)
			{
				AccountManager.Current.CurrentMission = missionListingMenu.SelectedMission.StaticData;

				AccountManager.Current.SetupMission(missionData, false);

				List<LevelData> arenaLevels = StaticData.Instance.allLevels.arenas;

				// The integer Random.Range excludes its maximum, so with three arena levels the
				// index is 0, 1 or 2.
				int missionId = UnityEngine.Random.Range(0,arenaLevels.Count);

				LevelData mission = arenaLevels[missionId];

				AccountManager.Current.CurrentArenaLevel = mission;

				UIManager.Instance.LoadScene(mission.scene.sceneName);
			}
		}

		//----

		public void Continue()
		{
			if (transitioning) return;
			
			switch(state)
			{
				case MenuState.MISSION_LIST:
					SetState(MenuState.TEAM_MENU);
					break;

				case MenuState.TEAM_MENU:
					// Going from the team step to the opponent step goes through SelectOpponent,
					// because it may first have to fetch opponents from the server.
					ShowOpponentMenu();
					break;

				case MenuState.OPPONENT_MENU:
					StartMission();
					break;
			}
		}

		//----//----//----//----//----

		private void SetState(MenuState state)
		{
			// Setting the current state again is ignored, so animations are not replayed and Back
			// is not registered twice.
			if (this.state == state) return;

			// Direction comes from the enum order (NONE -1, MISSION_LIST 0, TEAM_MENU 1,
			// OPPONENT_MENU 2); going from TEAM_MENU to MISSION_LIST is back, so the menus slide
			// in from the left.
			bool back = state < this.state;

			ResetTransitionTweens();

			// The nav bar slides out when entering the opponent step and slides back in on any
			// other step if it is hidden.
			if (navBar.activeSelf && state == MenuState.OPPONENT_MENU)
			{
				AnimateBox(navBar, false, !back);	
			}
			else if (!navBar.activeSelf)
			{
				AnimateBox(navBar, true, !back);
			}

			switch(state)
			{
				case MenuState.MISSION_LIST:
					// The mission list is the root step, so the hardware back handler and the back
					// button are removed here.
					UIManager.BackButtonHelper.Unregister(Back);

					backButtonObj.SetActive(false);

					titleLabel.text = "ARENA_SELECT_MISSON".Localize_Get();
					battleButtonText.text = "BUTTON_SELECT_MISSION".Localize_Get();

					// CheckScore waits until the slide-in has finished so the score animation can
					// be seen; on the very first show the promise resolves at once.
					ShowMenu(missionListingMenu.gameObject, back).Then(()=>
					{
						missionListingMenu.CheckScore();
					});
					break;

				case MenuState.TEAM_MENU:
					UIManager.BackButtonHelper.Register(Back, gameObject);

					backButtonObj.SetActive(true);

					titleLabel.text = "ARENA_SELECT_TEAM".Localize_Get();
					battleButtonText.text = "BUTTON_START_MISSION".Localize_Get();

					teamMenu.LoadTeam();

					ShowMenu(teamMenu.gameObject, back);
					break;

				case MenuState.OPPONENT_MENU:
					UIManager.BackButtonHelper.Register(Back, gameObject);

					backButtonObj.SetActive(true);

					titleLabel.text = "ARENA_SELECT_OPPONENT".Localize_Get();
					battleButtonText.text = "BUTTON_START_MISSION".Localize_Get();

					opponentMenu.LoadOpponents(missionListingMenu.MissionIndex);

					ShowMenu(opponentMenu.gameObject, back);
					break;
				}

			// The field is updated only after the switch; the next call compares against it and
			// uses it to work out the direction.
			this.state = state;
		}

		//----

		private IPromise ShowMenu(GameObject menu, bool back = false)
		{
			// With no active menu, the menu is activated and the promise resolves at once;
			// otherwise the old menu slides out while the new one slides in, and the promise
			// resolves when the new one arrives.
			Promise promise = new Promise();

			if (activeMenuObj == null)
			{
				menu.SetActive(true);

				activeMenuObj = menu;

				promise.Resolve();
			}
			else
			{
				if (activeMenuObj != null)
				{
					AnimateBox(activeMenuObj, false, !back);
				}

				activeMenuObj = menu;

				AnimateBox(menu, true, !back, promise);
			}
			return promise;
		}

		//----

		private void AnimateBox(GameObject target, bool active, bool fromRight, Promise promise = null)
		{
			// Slides by the parent's width; with a 1080-wide parent, moving forward, the incoming
			// box moves from x=1080 to 0 and the outgoing box moves from 0 to -1080, over 0.5s
			// with OutCubic easing. The y position is kept.
			RectTransform box = target.transform as RectTransform;

			float width;

			Rect parentRect = (box.parent.transform as RectTransform).rect;
			width = parentRect.width;

			float pos = 0;

			if (active)
			{
				target.SetActive(true);

				box.anchoredPosition = new Vector2(pos + (fromRight ? width : -width), box.anchoredPosition.y);

				Tweener tween = box.DOAnchorPosX(pos, 0.5f).SetEase(Ease.OutCubic).OnComplete(() => promise?.Resolve());

				transitionTweens.Add(tween);
			}
			else
			{
				Tweener tween = box.DOAnchorPosX(fromRight ? -width : width, 0.5f).SetEase(Ease.OutCubic).OnComplete(() =>
				{
					// The outgoing box is deactivated only after its slide ends, so it stays
					// visible while it moves out.
					target.SetActive(false);
					promise?.Resolve();
				});

				transitionTweens.Add(tween);
			}
		}

		//----

		private void ResetTransitionTweens()
		{
			foreach(Tweener tween in transitionTweens)
			{
				// Kill is called without completing the tween, so OnComplete callbacks of
				// interrupted tweens do not run.
				tween.Kill();
			}

			transitionTweens.Clear();
		}

		//----

		public void PromptRefillArenaCards()
		{
			// A refill is offered only below the maximum; it costs Dynore and asks for
			// confirmation first, and a failed command shows the insufficient currency popup.
			if (AccountManager.Current.currencies[Currency.ArenaCards] < GameConstants.MAX_ARENA_CARDS)
			{
				ConfirmationPopupState popupState = new ConfirmationPopupState(Currency.Dynore, GameConstants.REFILL_ARENA_CARDS_COST, 
					"MENU_REFILL_ARENA_CARDS_TITLE", "MENU_REFILL_ARENA_CARDS_DESC");
				popupState.OnConfirm += (PopupState x) =>
				{
					ExecutionResult result = AccountManager.CommandQueue.Execute(new RefillArenaCards(PlayerTime.Now));

					if (result.ValidationCode == ValidationCodes.SUCCESS)
					{
						UpdateArenaCards();
					}
					else
					{
						PopupManager.ShowInsufficientCurrencyPopup(Currency.Dynore);
					}
				};

				PopupManager.Instance.PushPopup(popupState);
			}
			else
			{
				PopupManager.ShowNotificationPopup("MENU_MAX_ARENA_CARDS", "MENU_MAX_ARENA_CARDS_DESC", "MENU_OK");
			}
		}

		private void UpdateArenaCards()
		{
			UIManager.Instance.playerBar.UpdateAllCurrencies();

			// With 3 cards and 5 icons, icons 0 to 2 are shown and icons 3 and 4 are hidden.
			int cardNum = (int)AccountManager.Current.currencies[Currency.ArenaCards];

			for (int i = 0; i < arenaCards.Count; i++)
			{
				arenaCards[i].gameObject.SetActive(i < cardNum);
			}
		}

		//----

		private void ShowOpponentMenu()
		{
			SelectOpponent();
		}

		//----

		private void SelectOpponent()
		{
			if(ServerSettings.serverEnabled == true)
			{
				IPromise<EnterArenaBattleResponse> promise = null;

				// Entering costs an arena card; INSUFFICIENT_CURRENCY opens the refill prompt, and
				// EVENT_EXPIRED shows a notice whose button returns to the main menu.
				ImmediateExecutionResult<EnterArenaBattleResponse> result = AccountManager.CommandQueue.Execute(new EnterArenaBattle(PlayerTime.Now, missionListingMenu.MissionIndex, teamMenu.SelectedLeaderBonusId, (int)AccountManager.Current.avatarId, AccountManager.Current.selectedAvatarBorder));

				if (result.ValidationCode == ValidationCodes.INSUFFICIENT_CURRENCY)
				{
					PromptRefillArenaCards();
                }
				else if (result.ValidationCode == ValidationCodes.EVENT_EXPIRED)
				{
					PopupManager.ShowNotificationPopup("MENU_ARENA_TOURNAMENT_ENDED", "MENU_ARENA_TOURNAMENT_ENDED_DESC", "MENU_OK", () => UIManager.MenuManager.StartMenu(new MainMenuState()));
				}

				promise = result.Promise;

				promise.Done((EnterArenaBattleResponse response) => {

					// The opponents and the mission index are stored before SetState, because
					// LoadOpponents reads the opponents by index and StartMission sends
					// ArenaMissionIndex.
					AccountManager.Current.SetArenaMissionOpponents(missionListingMenu.MissionIndex, response.opponents);

					AccountManager.Current.ArenaMissionIndex = missionListingMenu.MissionIndex;

					SetState(MenuState.OPPONENT_MENU);
				}, (Exception exception) => {
				});
			}
			else
			{
				// Without a server nothing is fetched; the opponent step shows whatever opponents
				// are already stored for this mission.
				AccountManager.Current.ArenaMissionIndex = missionListingMenu.MissionIndex;

				SetState(MenuState.OPPONENT_MENU);
			}
		}

		//-----//-----//-----//-----//-----

		public void Back()
		{
			// Team goes back to the mission list; leaving the opponent step needs a forfeit
			// confirmation; the mission list itself ignores Back.
			switch(state)
			{
				case MenuState.TEAM_MENU:
					SetState(MenuState.MISSION_LIST);
					break;

				case MenuState.OPPONENT_MENU:
					ShowActiveArenaMissionPopup();
					break;
			}
		}

		//----

		public void ShowActiveArenaMissionPopup()
		{
			ConfirmationPopupState popupState = new ConfirmationPopupState("MENU_FORFEIT_ARENA_MISSION_TITLE", "MENU_FORFEIT_ARENA_MISSION_DESC");
			popupState.OnConfirm += (PopupState x) =>
			{
				// After the forfeit there is no active session, so Reload goes back to the mission
				// list.
				AccountManager.Current.ForfeitArenaMission();

				Reload();

				OnReady();
			};

			PopupManager.Instance.PushPopup(popupState);
		}

		//-----//-----//-----//-----//-----

		private void OnDestroy()
		{
			// UIManager may already be gone during teardown, so it is checked before
			// unregistering.
			if (SingletonBehaviour<UIManager>.Exists)
			{
				UIManager.BackButtonHelper.Unregister(gameObject);
			}
		}

		//-----//-----//-----//-----//-----

		enum MenuState
		{
			/// <summary>
			/// SetState relies on this numeric order to choose the slide direction.
			/// </summary>
			NONE = -1,
			MISSION_LIST,
			TEAM_MENU,
			OPPONENT_MENU,
		}
	}
}
