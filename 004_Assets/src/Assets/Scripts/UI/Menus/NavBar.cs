/*
 * Keeps a tab bar and the active menu in step, in both directions. A click on a tab either starts
 * that tab's menu, asks the player to forfeit a running arena mission first, or shows pending
 * arena results in place of the arena menu. When a menu finishes its transition, HandleMenuChange
 * selects the tab that matches it, so selection follows the menu rather than the click. Start
 * subscribes that handler and OnDestroy removes it. Each NavBarTab enables itself from the
 * player's level or tutorial progress and shows a "!" badge driven by account events.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DalleNia.Events;
using UnityCommon.Singleton;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups.States;
using System.Linq;
using DalleNia.Tooltips;
using DalleNia.Shared;

namespace DalleNia.UI.Menus {
    public class NavBar : UITabGroup {
        /// <summary>
        /// Clicking the tab that is already selected does nothing, not even the click event. This
        /// override never calls SelectTab; the highlight moves only when HandleMenuChange sees the
        /// new menu's transition end.
        /// </summary>
        protected override void Tab_OnClick(UITab tab) {
            if (SelectedTab == tab) return;

            // The event name is "NavBar_" plus the tab's GameObject name, so a tab object named
            // "Shop" sends "NavBar_Shop".
            EventManager.Instance.Send(new ButtonClickedEvent("NavBar_" + tab.name));

            // Every tab in this group must be a NavBarTab, since id is read from the cast result
            // without a check.
            NavBarTab navBarTab = tab as NavBarTab;
            // While an arena session is running, any tab other than arena goes through the forfeit
            // confirmation instead of opening its menu directly.
            if (navBarTab.id != NavBarTab.TabId.ARENA && AccountManager.Current.HasActiveArenaSession()) {
                ShowActiveArenaMissionPopup(navBarTab);
            }
            // Arena results waiting for the player to view
            else if (navBarTab.id == NavBarTab.TabId.ARENA && AccountManager.Current.ArenaResult != 0f) {
                // The arena menu itself is not started on this click; only the results popup
                // opens.
                ArenaResultsPopupState state = new ArenaResultsPopupState();
                PopupManager.Instance.PushPopup(state);
            }
            else {
                StartMenuForTab(navBarTab);
            }
        }

        private void Start() {
            EventManager.Instance.Subscribe<MenuChangedEvent>(HandleMenuChange);
        }

        /// <summary>
        /// Returns null when no NavBarTab has that id.
        /// </summary>
        private UITab GetTab(NavBarTab.TabId tabId) {
            return GetTabs().OfType<NavBarTab>().FirstOrDefault(x => x.id == tabId);
        }

        /// <summary>
        /// Only TRANSITION_END events count, so the tab changes once the new menu is in place.
        /// Menus without a matching tab return early and leave the current selection as it is. The
        /// SHOP default is always overwritten by a branch that does not return.
        /// </summary>
        private void HandleMenuChange(MenuChangedEvent changeEvent) {
            if (changeEvent.Event != MenuChangedEvent.EventType.TRANSITION_END) return;

            MenuState menu = changeEvent.Menu;
            NavBarTab.TabId tabId = NavBarTab.TabId.SHOP;
            if (menu is StoreMenuState) {
                tabId = NavBarTab.TabId.SHOP;
            } else if (menu is TeamSelectMenuState) {
                tabId = NavBarTab.TabId.TEAM;
            } else if (menu is MainMenuState) {
                tabId = NavBarTab.TabId.MISSION;
            } else if (menu is ArenaMenuState) {
                tabId = NavBarTab.TabId.ARENA;
            } else if (menu is EventMenuState) {
                tabId = NavBarTab.TabId.EVENTS;
            } else {
                return;
            }

            SelectTab(GetTab(tabId));
        }

        private void OnDestroy() {
            // Exists is checked before Instance, so teardown does not reach for an EventManager
            // that is already gone.
            if (SingletonBehaviour<EventManager>.Exists) {
                SingletonBehaviour<EventManager>.Instance.Unsubscribe<MenuChangedEvent>(HandleMenuChange);
            }
        }

        /// <summary>
        /// Must run before the selection moves. isEventsMenu reads SelectedTab, which still holds
        /// the previous tab at this point.
        /// </summary>
        private void StartMenuForTab(NavBarTab tab) {
            bool isEventsMenu = (SelectedTab as NavBarTab).id == NavBarTab.TabId.EVENTS;
            MenuState menuState = null;

            switch (tab.id) {
                case NavBarTab.TabId.SHOP:
                    menuState = new StoreMenuState();
                    break;
                case NavBarTab.TabId.TEAM:
                    menuState = new TeamSelectMenuState();
                    EventManager.Instance.Send(new CurrentTeamShowEvent(false));
                    break;
                case NavBarTab.TabId.MISSION:
                    menuState = new MainMenuState();
                    break;
                case NavBarTab.TabId.ARENA:
                    // if schedule is active, show arena
                    bool isActive = AccountManager.Current.ArenaSchedule != null && AccountManager.Current.ArenaSchedule.isActive();
                    if (isActive) {
                        menuState = new ArenaMenuState();
                    } else if (AccountManager.Current.ArenaSchedule != null) {
                        // if schedule is not active, show notification about when next tournament is
                        TimeSpan timespan = AccountManager.Current.ArenaSchedule.timeUntilNextStartTime();
                        string output = string.Empty;
                        // At one day or more only days and hours are shown, for example 1 day 5 h
                        // 30 m gives "1d 5h". Below one day it shows hours, minutes and seconds,
                        // for example 3 h 4 m 5 s gives "3h 4m 5s".
                        if (timespan.Days >= 1) {
                            output = string.Format("{0:%d}d {1:%h}h", timespan, timespan);
                        } else {
                            output = string.Format("{0:%h}h {1:%m}m {2:%s}s", timespan, timespan, timespan);
                        }
                        // Tournament ended notification popup
                        PopupManager.ShowNotificationPopup("MENU_ARENA_TOURNAMENT_ENDED", new LocalizedString("MENU_ARENA_TOURNAMENT_ENDED_DESC", output), "MENU_OK");
                    }
                    break;
                case NavBarTab.TabId.EVENTS:
                    menuState = new EventMenuState();
                    // The current mission and mission chain are cleared when the events menu is
                    // entered from a different tab. They are kept when the events tab was already
                    // the selected one.
                    if (!isEventsMenu) {
                        AccountManager.Current.CurrentMission = null;
                        AccountManager.Current.CurrentMissionChain = null;
                    }
                    break;
            }

            // A null menuState means no menu change, which is what happens in the
            // unavailable-arena cases above.
            if (menuState != null) {
                UIManager.MenuManager.StartMenu(menuState);
            }
        }

        /// <summary>
        /// The forfeit and the menu change both happen only on confirm. Dismissing the popup leaves
        /// the arena session and the current menu untouched.
        /// </summary>
        public void ShowActiveArenaMissionPopup(NavBarTab tab) {
            // Forfeit Arena Mission Popup
            ConfirmationPopupState state = new ConfirmationPopupState("MENU_FORFEIT_ARENA_MISSION_TITLE", "MENU_FORFEIT_ARENA_MISSION_DESC");
            state.OnConfirm += x => {
                AccountManager.Current.ForfeitArenaMission();
                StartMenuForTab(tab);
            };

            PopupManager.Instance.PushPopup(state);
        }
    }

    /// <summary>
    /// A nav bar tab that carries its TabId, gates its button through Activated and shows an
    /// optional text badge.
    /// </summary>
    public class NavBarTab : UITab {        
        public enum TabId {
            NONE = -1,
            SHOP,
            TEAM,
            MISSION,
            ARENA,
            EVENTS
        }

        [SerializeField]
        private TMPro.TextMeshProUGUI nameLabel;
        [SerializeField]
        private TMPro.TextMeshProUGUI badgeLabel;
        [SerializeField]
        private GameObject badgeObj;

        /// <summary>
        /// Set in the inspector. CheckActivated branches on it from Awake, so it must hold the
        /// right value before the object wakes.
        /// </summary>
        public TabId id;

        /// <summary>
        /// Unlocks depend on level and tutorial progress, so the activation check runs once on wake
        /// and again on every level-up and tutorial completion.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            CheckActivated();
            SingletonBehaviour<EventManager>.Instance.Subscribe<PlayerLeveledUpEvent>(e => {
                CheckActivated();
            });
            SingletonBehaviour<EventManager>.Instance.Subscribe<TutorialCompletedEvent>(e => {
                CheckActivated();
            });
        }

        /// <summary>
        /// The events and arena tabs unlock at a level threshold; while locked, they get a tooltip
        /// key built from that number, so a threshold of 10 would give "LEVEL_10_UNLOCK_TOOLTIP".
        /// The shop tab unlocks with a tutorial. Mission and any other id are always active. The
        /// team tab's Activated is not set here and keeps whatever value the base class gives it.
        /// </summary>
        private void CheckActivated() {
            if (id == TabId.EVENTS) {
                Activated = AccountManager.Current.level >= GameConstants.EVENTS_TAB_UNLOCK;
                if (!Activated) {
                    DalleNia.Tooltips.DalleNiaTooltip.AddTooltip(gameObject, "LEVEL_" + GameConstants.EVENTS_TAB_UNLOCK + "_UNLOCK_TOOLTIP");
                } else {
                    DalleNia.Tooltips.DalleNiaTooltip.RemoveTooltip(gameObject);
                }
            }
            else if (id == TabId.ARENA) {
                // The arena badge later follows each ArenaResultsEvent's show flag.
                SingletonBehaviour<EventManager>.Instance.Subscribe<ArenaResultsEvent>(e => {
                    ShowBadge(e.show, "!");
                });
                
                Activated = AccountManager.Current.level >= GameConstants.ARENA_TAB_UNLOCK;
                if (!Activated) {
                    DalleNia.Tooltips.DalleNiaTooltip.AddTooltip(gameObject, "LEVEL_" + GameConstants.ARENA_TAB_UNLOCK + "_UNLOCK_TOOLTIP");
                } else {
                    DalleNia.Tooltips.DalleNiaTooltip.RemoveTooltip(gameObject);
                }

                // The initial arena badge is a nonzero pending ArenaResult, the same test NavBar
                // uses to show the results popup.
                ShowBadge(AccountManager.Current.ArenaResult != 0f, "!");
            }
            else if (id == TabId.TEAM) {
                // NAV BAR NOTIFICATION FOR UPGRADES
                SingletonBehaviour<EventManager>.Instance.Subscribe<UpgradeAvailableEvent>(e => { 
                    // The badge is recomputed from the account rather than taken from the event,
                    // so it turns off again once no upgrade remains.
                    ShowBadge(AccountManager.Current.UpgradeAvailable(AccountManager.Context), "!");
                });
            }
            else if (id == TabId.SHOP) {
                Activated = AccountManager.Current.HasTutorialCompleted(GameConstants.TRICERACHOPS_UNLOCK_TUTORIAL_ID);
                if (!Activated) {
                    DalleNia.Tooltips.DalleNiaTooltip.RemoveTooltip(gameObject);
                }

                SingletonBehaviour<EventManager>.Instance.Subscribe<NewDayEvent>(e => { 
                    // The shop badge shows only when the daily login reward is uncollected, no
                    // tutorial is running and the account level equals ClientLevel. ClientLevel is
                    // the level PlayerBar's XP animation has reached, so the badge waits until any
                    // level-up display has caught up.
                    ShowBadge(!AccountManager.Current.playerLogin.rewardCollected && !SingletonBehaviour<Tutorial.TutorialManager>.Instance.TutorialActive() && AccountManager.Current.level == AccountManager.Current.ClientLevel, "!");
                });
            }
            else {
                Activated = true;
                DalleNia.Tooltips.DalleNiaTooltip.RemoveTooltip(gameObject);
            }
        }

        /// <summary>
        /// Mirrors Activated into the button, so locked tabs cannot be clicked.
        /// </summary>
        protected override void Refresh() {
            base.Refresh();
            Button.interactable = Activated;
        }

        /// <summary>
        /// The label is written even when the badge is hidden.
        /// </summary>
        private void ShowBadge(bool show, string label) {
            badgeObj.SetActive(show);
            badgeLabel.text = label;
        }
    }
}
