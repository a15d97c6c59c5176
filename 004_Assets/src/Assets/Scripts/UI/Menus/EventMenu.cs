/*
 * Drives the event screen: a row of event tabs above a mission list panel and a team/details panel
 * that slide horizontally. Init refreshes events, can replace the first event chain's missions
 * with the daily missions, then builds one tab per active non-arena schedule plus an optional
 * coming-soon tab. Choosing a tab stores selectedTab and selectedEvent and calls SetState, which
 * swaps panels through ShowMenu and AnimateBox and refreshes the battle and refill buttons. The
 * battle button first moves from list to details, then runs EnterEventMission and loads the
 * mission scene. Refill and crate actions go through the same command queue.
 */
using Localization;
using RentaLia.Client.Commands;
using DG.Tweening;
using RSG;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using System;
using System.Collections.Generic;
using TMPro;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus
{
    public class EventMenu : MenuBehaviour<EventMenuState>
    {
        /// <summary>
        /// Order matters: SetState compares values with &lt; to pick the slide direction, and NONE
        /// is -1 so the first transition is never treated as going back.
        /// </summary>
        public enum MenuState
        {
            NONE = -1,
            MISSION_LIST,
            MISSION_DETAILS
        }

        [SerializeField] EventMissionListingMenu missionListingMenu;
        [SerializeField] EventTeamMenu teamMenu;
        [SerializeField] GameObject eventTogglePrefab;
        [SerializeField] TMP_Text eventTitleLabel;
        [SerializeField] TMP_Text timerLabel;
        [SerializeField] TMP_Text battleAttemptsLabel;
        [SerializeField] TMP_Text battleButtonLabel;
        [SerializeField] TMP_Text refillCostLabel;
        [SerializeField] TMP_Text refillTimeLabel;
        [SerializeField] ToggleGroup eventTabsToggleGroup;
        [SerializeField] Transform eventTabs;
        [SerializeField] GameObject missionList;
        [SerializeField] GameObject missionDetails;
        [SerializeField] GameObject backBtn;
        [SerializeField] GameObject costLayout;
        [SerializeField] Button continueButton;
        [SerializeField] Button refillButton;

        /// <summary>
        /// Panel currently shown; null until the first ShowMenu, which then shows its panel without
        /// animating.
        /// </summary>
        private GameObject activeMenuObj;
        private EventMissionTab selectedTab;
        private EventInfoData selectedEvent;
        private MenuState state = MenuState.NONE;
        /// <summary>
        /// Tweens of the latest transition, killed at the start of each SetState so a quick second
        /// transition does not fight the first.
        /// </summary>
        List<DG.Tweening.Tweener> transitionTweens = new List<DG.Tweening.Tweener>();

        /// <summary>
        /// Reads the listing menu on every access, so it reflects the latest pick and is null when
        /// nothing is picked.
        /// </summary>
        private MissionButton SelectedMission => missionListingMenu.SelectedMission;

        private void Awake()
        {
            // A mission pick can change whether the battle button is usable, so each pick
            // re-evaluates it.
            missionListingMenu.OnMissionSelected += MissionListingMenu_OnMissionSelected;
        }

        private void MissionListingMenu_OnMissionSelected(MissionButton btn)
        {
            UpdateBattleButton();
        }

        private void Update()
        {
            if (selectedTab != null)
            {
                timerLabel.text = selectedTab.TimeRemaining();

                // The refill countdown only ticks for an active tab whose event has run out of
                // attempts, counting down to the next new day.
                if (selectedTab.IsActive() && selectedEvent != null && !selectedEvent.HasAttemptsRemaining())
                {
                    TimeSpan timeLeft = PlayerTime.TimeUntilNextNewDay;
                    refillTimeLabel.text = timeLeft.ToString(@"hh\:mm\:ss");
                }
            }
        }

        public override void Init(EventMenuState state)
        {
            base.Init(state);

            // Update the events first before we create the menu
            AccountManager.Current.UpdateEvents();

            // Active schedules are captured before the async daily-missions call, so the tabs come
            // from this snapshot.
            List<MissionScheduleInstance> activeMissions = Schedules.Instance.getActiveMissionSchedules();

            // Store our current mission/event
            MissionStatic currentMission = AccountManager.Current.CurrentMission;
            MissionChainData currentMissionChain = AccountManager.Current.CurrentMissionChain;

            AccountManager.Current.GetDailyMissions().Then(dailyMissions =>
            {
                // The daily missions replace the mission list of the event chain at index 0.
                if (dailyMissions.Count > 0) //daily missions exist so overwrite the static mission list
                {
                    EventMissionChainStatic eventChain = StaticData.Instance.allEventMissionChains.missionchain[0];

                    //fill up the staticdata with new static missions
                    MissionStatic[] dailyMissionCollection = new MissionStatic[dailyMissions.Count];
                    for (int i = 0; i < dailyMissions.Count; i++)
                    {
                        // Each entry copies the mission named by its missionChainID and missionID,
                        // then takes the daily enemy level and its array index as ID: three daily
                        // missions get IDs 0, 1 and 2 whatever their source IDs.
                        MissionStatic mission = new MissionStatic(StaticData.Instance.allMissionChains.GetMissionChainData(dailyMissions[i].missionChainID).missionStatics[dailyMissions[i].missionID]);
                        mission.gameData.EnemyCharacterLevel = dailyMissions[i].level;
                        dailyMissionCollection[i] = mission;
                        mission.gameData.ID = i;
                    }
                    eventChain.gameData.missionStatics = dailyMissionCollection;
                }

                foreach (MissionScheduleInstance msi in activeMissions)
                {
                    // mission_event_id is used directly as an index into the event chain array.
                    if (StaticData.Instance.allEventMissionChains.missionchain[msi.mission_event_id].gameData.type == MissionChainData.MissionType.ARENA)
                    {
                        //We do not display arena event here
                        continue;
                    }
                    AddEvent(msi, false);
                }

                // At most one coming-soon tab, always added after the active tabs.
                MissionScheduleInstance msiComingSoon = Schedules.Instance.getNextActiveMissionSchedule();
                if (msiComingSoon != null)
                {
                    AddEvent(msiComingSoon, true);
                }
            }).Done();
        }

        private void AddEvent(MissionScheduleInstance msi, bool comingSoon)
        {
            GameObject eventToggleObj = Instantiate(eventTogglePrefab, eventTabs);
            EventMissionTab eventMissionTab = eventToggleObj.GetComponent<EventMissionTab>();
            eventMissionTab.Init(msi, eventTabsToggleGroup, comingSoon);
            eventMissionTab.OnEventSelected += OnClick_Event;

            // Auto-selects the tab whose chain ID equals the account's current chain; with no
            // current chain, the tab is selected only when it is the sole child of eventTabs, i.e.
            // the first one created.
            if ((AccountManager.Current.CurrentMissionChain != null && eventMissionTab.eventStatic.gameData.ID == AccountManager.Current.CurrentMissionChain.ID) ||
                (AccountManager.Current.CurrentMissionChain == null && eventTabs.transform.childCount == 1))
            {
                eventMissionTab.Selected(eventMissionTab);
            }
        }

        public void OnClick_BattleButton()
        {
            // In details state the button enters the mission; in list state it only opens details
            // when the event still has attempts.
            if (state == MenuState.MISSION_DETAILS)
            {
                ExecutionResult er = AccountManager.CommandQueue.Execute(new EnterEventMission(PlayerTime.Now, selectedTab.eventStatic.gameData.ID, SelectedMission.GameData.ID));
                if (er.ValidationCode == ValidationCodes.SUCCESS)
                {
                    UIManager.Instance.LoadScene(SelectedMission.ViewData.level.scene.sceneName);
                }
                else
                {
                    // Any failure other than EVENT_EXPIRED shows the no-attempts popup keys.
                    string message = "MENU_NO_ATTEMPTS_REMAINING";
                    string description = "MENU_NO_ATTEMPTS_REMAINING_DESC";
                    if (er.ValidationCode == ValidationCodes.EVENT_EXPIRED)
                    {
                        message = "MENU_EVENT_EXPIRED";
                        description = "MENU_EVENT_EXPIRED_DESC";
                    }
                    PopupManager.ShowNotificationPopup(message, description, "MENU_OK");
                }
            }
            else if (selectedEvent.HasAttemptsRemaining() && state == MenuState.MISSION_LIST)
            {
                // Open up mission details
                SetState(MenuState.MISSION_DETAILS);
            }
        }

        public void OnClick_Back()
        {
            SetState(MenuState.MISSION_LIST);
        }

        private void OnClick_Event(EventMissionTab tab)
        {
            // Re-clicking the shown tab does nothing, so the list is not rebuilt.
            if (selectedTab == tab)
            {
                //we have already selected this tab
                return;
            }

            selectedTab = tab;
            // selectedEvent is null when the account holds no info for the tab's event ID; the
            // continue and refill buttons then stay hidden.
            selectedEvent = AccountManager.Current.eventMissionInfo.ContainsKey(tab.eventStatic.gameData.ID) ? AccountManager.Current.eventMissionInfo[tab.eventStatic.gameData.ID] : null;
            eventTitleLabel.text = tab.Title;
            SetState(MenuState.MISSION_LIST);
        }

        public void OnClick_OpenCrate()
        {
            ExecutionResult er = AccountManager.CommandQueue.Execute(new OpenLockedCrateCommand(PlayerTime.Now));
            if (er.ValidationCode == ValidationCodes.SUCCESS)
            {
                // After a successful crate open the event's key count is reset; the loot scene
                // opens only when rewards exist.
                if (selectedEvent != null) selectedEvent.lastNumKeys = 0;
                if (AccountManager.Current.RewardsExist())
                    UIManager.Instance.LoadScene("AwesomeLootScene");
            }
        }

        public void OnClick_RefillAttempts()
        {
            ShowRefillAttemptsPopup();
        }

        private void SetState(MenuState state)
        {
            // True when the state is unchanged, e.g. picking another tab while the list is shown;
            // the panel is then refreshed in place without sliding.
            bool freshTransition = this.state == state;
            // Details (1) to list (0) gives back = true and reverses the slide; NONE (-1) to list
            // gives false.
            bool back = state < this.state;

            ResetTransitionTweens();

            // The back button appears only in details; the timer label shows whenever it is
            // hidden.
            backBtn.SetActive(state == MenuState.MISSION_DETAILS);
            timerLabel.gameObject.SetActive(!backBtn.gameObject.activeSelf);

            switch (state)
            {
                case MenuState.MISSION_LIST:
                    // The back handler registered in details is dropped again in list state.
                    UIManager.BackButtonHelper.Unregister(OnClick_Back);

                    missionListingMenu.Init(selectedEvent, selectedTab);

                    if (!freshTransition)
                    {
                        // Progress is updated only after the slide-in resolves, so it plays on the
                        // visible panel.
                        ShowMenu(missionListingMenu.gameObject, back).Then(() => missionListingMenu.UpdateEventProgress());
                    }
                    else
                    {
                        missionListingMenu.UpdateEventProgress();
                    }
                    break;
                case MenuState.MISSION_DETAILS:
                    UIManager.BackButtonHelper.Register(OnClick_Back, gameObject);

                    // The mission is set up on the account before the team menu is initialised for
                    // it.
                    AccountManager.Current.SetupMission(SelectedMission.GameData, false);

                    teamMenu.Init(missionListingMenu.SelectedMission, selectedTab.eventStatic);
                    if (!freshTransition)
                    {
                        ShowMenu(teamMenu.gameObject, back);
                    }
                    break;
            }

            UpdateBattleButton();
            // Stored last so freshTransition and back above were computed against the previous
            // state.
            this.state = state;
        }

        /// <summary>
        /// The first call shows the panel at once and resolves; later calls slide the old panel out
        /// and the new one in, resolving when the incoming tween completes.
        /// </summary>
        private IPromise ShowMenu(GameObject menu, bool back = false)
        {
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
                    // fromRight = !back: going forward, the new panel enters from the right and
                    // the old one leaves to the left.
                    AnimateBox(activeMenuObj, false, !back);
                }
                activeMenuObj = menu;
                AnimateBox(menu, true, !back, promise);
            }
            return promise;
        }

        /// <summary>
        /// Offsets by the parent's width. With a width of 1080 going forward, the incoming panel
        /// starts at x = 1080 and eases to 0 over 0.25 s; the outgoing one eases to -1080 and is
        /// deactivated on completion.
        /// </summary>
        private void AnimateBox(GameObject target, bool active, bool fromRight, Promise promise = null)
        {
            RectTransform rt = target.transform as RectTransform;
            RectTransform canvas = rt.parent.transform as RectTransform;
            float sizeX = canvas.rect.width;
            float middleAnchorX = 0;
            if (active)
            {
                target.SetActive(true);
                rt.anchoredPosition = new Vector2(middleAnchorX + (fromRight ? sizeX : -sizeX), rt.anchoredPosition.y);
                var t = rt.DOAnchorPosX(middleAnchorX, 0.25f).SetEase(DG.Tweening.Ease.OutCubic).OnComplete(() =>
                {
                    promise?.Resolve();
                });
                transitionTweens.Add(t);
            }
            else
            {
                var t = rt.DOAnchorPosX(fromRight ? -sizeX : sizeX, 0.25f).SetEase(DG.Tweening.Ease.OutCubic).OnComplete(() =>
                {
                    target.SetActive(false);
                    promise?.Resolve();
                });
                transitionTweens.Add(t);
            }
        }

        private void ResetTransitionTweens()
        {
            foreach (var t in transitionTweens)
            {
                // Killed tweens stop where they are and, with DOTween's default Kill, their
                // OnComplete callbacks do not run.
                t.Kill();
            }
            transitionTweens.Clear();
        }

        /// <summary>
        /// Sets defaults first, then narrows them by event type, mission state and remaining
        /// attempts.
        /// </summary>
        private void UpdateBattleButton()
        {
            refillCostLabel.text = DalleNia.Shared.GameConstants.REFILL_EVENT_ATTEMPTS.ToString();
            continueButton.gameObject.SetActive(selectedEvent != null);
            refillButton.gameObject.SetActive(selectedEvent != null);

            continueButton.interactable = true;
            battleAttemptsLabel.gameObject.SetActive(true);
            battleButtonLabel.text = "BUTTON_SELECT_MISSION".Localize_Get();

            if (selectedEvent != null)
            {
                // For character events, continue is only usable on an UNLOCKED mission; a WIN
                // mission shows the completed label instead.
                if (SelectedMission != null && selectedEvent.type == MissionChainData.MissionType.CHARACTER_EVENT)
                {
                    continueButton.interactable = SelectedMission.state == MissionButton.MissionState.UNLOCKED;
                    if (SelectedMission.state == MissionButton.MissionState.WIN)
                    {
                        continueButton.interactable = false;
                        battleAttemptsLabel.gameObject.SetActive(false);
                        battleButtonLabel.text = "BUTTON_COMPLETED".Localize_Get();
                    }
                }

                // With attempts left, the count and continue button show; with none and continue
                // still usable, refill replaces it; otherwise both buttons keep the visibility set
                // at the top.
                bool attemptsRemaining = selectedEvent.HasAttemptsRemaining();
                battleButtonLabel.gameObject.SetActive(attemptsRemaining);
                if (attemptsRemaining)
                {
                    // Show attempt count
                    battleAttemptsLabel.text = (string)new LocalizedString("EVENT_ATTEMPTS", new object[] { selectedEvent.attemptsRemaining });
                    continueButton.gameObject.SetActive(true);
                    refillButton.gameObject.SetActive(false);
                }
                else if (continueButton.interactable)
                {
                    // Show refill button
                    continueButton.gameObject.SetActive(false);
                    refillButton.gameObject.SetActive(true);
                }
            }

            // Visual activation mirrors the interactable flag decided above.
            SelectableUIHelper.SetActivated(continueButton, continueButton.interactable);
        }

        private void ShowRefillAttemptsPopup()
        {
            ConfirmationPopupState popup = new ConfirmationPopupState(Currency.Dynore, GameConstants.REFILL_EVENT_ATTEMPTS, "MENU_DAILY_MISSIONS", "MENU_REFILL_EVENT_ATTEMPTS_DESC");
            // The refill runs only when the popup is confirmed.
            popup.OnConfirm += x => { RefillAttempts(); };
            PopupManager.Instance.PushPopup(popup);
        }

        private void RefillAttempts()
        {
            // Every failure code is reported as insufficient currency; success refreshes the
            // buttons and the currency bar.
            ExecutionResult er = AccountManager.CommandQueue.Execute(new RefillEventAttempts(PlayerTime.Now, selectedTab.eventStatic.gameData.ID));
            if (er.ValidationCode == ValidationCodes.SUCCESS)
            {
                UpdateBattleButton();
                UIManager.Instance.playerBar.UpdateAllCurrencies();
            }
            else
            {
                PopupManager.ShowInsufficientCurrencyPopup(Currency.Dynore);
            }
        }
    }
}
