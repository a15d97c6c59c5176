/*
 * Shows two lists from the account's achievement progress matched against the static achievement
 * definitions. Daily goals are the non-permanent entries and achievements are the permanent ones.
 * Init copies the progress, sorts it, fills both panels, then picks which tabs to show by player
 * level. Corner badges count entries waiting for collection in each group, and collecting an item
 * recalculates them. The tab handler is subscribed in Awake and only switches which panel is
 * visible.
 */
using RentaLia.Client;
using Newtonsoft.Json.Linq;
using DalleNia.Shared;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups.States;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace DalleNia.UI.Popups
{
    public class AchievementsPopup : PopupBehaviour<AchievementsPopupState>
    {
        public GameObject gridPrefab;
        public GameObject goalsPanel;
        public GameObject achievementPanel;

        public RectTransform goalsContent;
        public RectTransform achievementsContent;

        // Frame Tab Stuff (yay!).
        public UITabGroup tabs;
        public UITab goalsTab;
        public UITab achievementsTab;

        public GameObject goalsNotification;
        public GameObject achievementsNotification;

        List<Achievement> achievements;


        void Awake()
        {
            // Set up the events.
            tabs.OnTabSelected += Tabs_OnTabSelected;
        }

        public override void Init(AchievementsPopupState state)
        {
            base.Init(state);
            achievements = new List<Achievement>();

            foreach (var v in AccountManager.Current.Achievements) {
                achievements.Add(v.Value);
            }

            // Sort order: entries waiting for collection come first, then uncollected before
            // collected, then higher completion ratio for the current tier (for example 3/10
            // before 1/10), then ascending ID.
            achievements = achievements.OrderByDescending(x => x.WaitingForCollection()).ThenBy(x => x.collected).ThenByDescending(x => (float)x.amountCompleted / (float)x.amountTotal[x.tier]).ThenBy(x => x.achievementID).ToList();

            // Populate the stuff.
            Populate(goalsContent.transform, false);
            Populate(achievementsContent.transform, true);

            // Determine the root tab based on player level!
            unlockDailyGoalsTab(AccountManager.Current.level >= GameConstants.DAILY_GOALS_TAB_UNLOCK);
        }

        /// <summary>
        /// When unlocked, the goals tab is added before the achievements tab and opens first.
        /// Otherwise the goals tab is hidden, not added, and the achievements tab opens.
        /// </summary>
        private void unlockDailyGoalsTab(bool unlock)
        {
            if (unlock) {
                goalsTab.gameObject.SetActive(true);
                tabs.Add(goalsTab);
                tabs.Add(achievementsTab);
                tabs.SelectTab(goalsTab);

            } else {
                goalsTab.gameObject.SetActive(false);
                tabs.Add(achievementsTab);
                tabs.SelectTab(achievementsTab);
            }
        }

        void RefreshAchievementNotifications()
        {
            // Refresh the notification corners.
            var notif = AccountManager.Current.Achievements.Values.Where(x => x.WaitingForCollection()).SelectMany(x => StaticData.Instance.allAchievements.achievements.Where(y => y.gameData.ID == x.achievementID));

            int numAchievementNotif = notif.Count(x => x.gameData.permanent == true);
            int numGoalNotif = notif.Count(x => x.gameData.permanent == false);

            // A badge is hidden at zero. Otherwise its child text shows the count.
            if (numAchievementNotif > 0) {
                achievementsNotification.SetActive(true);
                achievementsNotification.GetComponentInChildren<TMP_Text>().text = numAchievementNotif.ToString();
            } else {
                achievementsNotification.SetActive(false);
            }

            if (numGoalNotif > 0) {
                goalsNotification.SetActive(true);
                goalsNotification.GetComponentInChildren<TMP_Text>().text = numGoalNotif.ToString();
            } else {
                goalsNotification.SetActive(false);
            }
        }

        /// <summary>
        /// Both panels draw from the same sorted list. Entries with no definition of the requested
        /// permanence are skipped, and that is what splits goals from achievements. Inactive
        /// progress is dropped only from the goals list.
        /// </summary>
        void Populate(Transform contentTransform, bool permanent)
        {
            var allAchieve = StaticData.Instance.allAchievements.achievements.Where(x => x.gameData.permanent == permanent).ToList();

            // Now populate every item with an achievement and irfnomright reward.
            for (int i = 0; i < achievements.Count; ++i) {
                if (!achievements[i].active && !permanent) {
                    continue;
                }

                var ast = allAchieve.Find(x => x.gameData.ID == achievements[i].achievementID);
                if (ast == null) {
                    continue;
                }

                // The reward depends on the entry's current tier. The key supplies the icon and
                // game data, and the value is passed on alongside them.
                var rwrd = ast.getReward(achievements[i].tier);

                var ala = GameObject.Instantiate(gridPrefab, contentTransform).GetComponent<AchievementListItem>();
                ala.Init(achievements[i], ast.viewData, permanent, rwrd.Key.viewData.icon, rwrd.Value, rwrd.Key.gameData);

                // Collecting an item recalculates both badge counts.
                ala.OnCollect += RefreshAchievementNotifications;
            }

            RefreshAchievementNotifications();
        }

        private void Tabs_OnTabSelected(UITab tab)
        {
            // Any tab that is neither known tab falls back to the goals panel.
            AchievementsPopupState.TabId id = AchievementsPopupState.TabId.GOALS;

            if (tab == achievementsTab) {
                id = AchievementsPopupState.TabId.ACHIEVEMENTS;
            } else if (tab == goalsTab) {
                id = AchievementsPopupState.TabId.GOALS;
            }

            ChangeTab(id);
        }

        private void ChangeTab(AchievementsPopupState.TabId tabId)
        {
            goalsPanel.SetActive(tabId == AchievementsPopupState.TabId.GOALS);
            achievementPanel.SetActive(tabId == AchievementsPopupState.TabId.ACHIEVEMENTS);
        }
    }
}
