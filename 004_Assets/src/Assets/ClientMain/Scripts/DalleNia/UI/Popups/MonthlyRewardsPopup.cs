/*
 * Monthly variant of the daily rewards popup. It shows the player's login day count, the current
 * month name, the days left until the first of next month, and the icon and description of the
 * reward at the player's reward index. Awake hides the close button and gathers the DailyReward
 * children that InitMenu later fills from the account's login rewards.
 */
using DalleNia.UI.Menus;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
    public class MonthlyRewardsPopup : DailyRewardsPopup
    {
        [SerializeField]
        protected TextMeshProUGUI dayLabel;

        [SerializeField]
        protected TextMeshProUGUI monthLabel;

        [SerializeField]
        protected TextMeshProUGUI daysLeftLabel;

        [SerializeField]
        protected TextMeshProUGUI rewardLabel;

        [SerializeField]
        private Image rewardIcon;

        private void Awake()
        {
            closeBtn.gameObject.SetActive(false);

            // Reward slots come from the children of the list in hierarchy order, and that order
            // must match the order of the login rewards.
            rewardObjs = dailyRewardsList.GetComponentsInChildren<DailyReward>().ToList();
        }

        public override void Init(States.DailyRewardsPopupState state)
        {
            base.Init(state);
        }

        protected override void InitMenu()
        {
            numDays = AccountManager.Current.playerLogin.GetNumDays();

            rewardIndex = AccountManager.Current.playerLogin.rewardIndex;

            // Days resets real-time monthly
            DateTime localDate = (DateTime)PlayerTime.Now;

            DateTime nextMonth = localDate.AddMonths(1);
                // Resets to midnight on the first of the following month. AddMonths runs first, so
                // December rolls over to January of the next year.
                nextMonth = new DateTime(nextMonth.Year, nextMonth.Month, 1);

            // Month/day 
            dayLabel.text = (string)new LocalizedString("LABEL_LOGIN_DAY", numDays);
            monthLabel.text = localDate.ToString("MMMM");

            // Calculate days left of monthly cycle
            TimeSpan diff = nextMonth.Subtract(localDate);
            // Partial days round up. Example: Jan 15 at 10:00 leaves 16.58 days until Feb 1, shown
            // as 17.
            daysLeftLabel.text = Mathf.Ceil((float)diff.TotalDays).ToString();

            loginRewards = AccountManager.Current.playerLogin.GetLoginRewards(SingletonScriptableObjectWithPath<StaticData>.Instance);

            for (int i = 0; i < rewardObjs.Count; i++)
            {
                // Stops when there are more slots than rewards, so extra slots keep their prefab
                // state.
                if (i > loginRewards.rewards.Count - 1)
                {
                    break;
                }

                // The slot at rewardIndex gets true for the first flag, and earlier slots get true
                // for the second.
                rewardObjs[i].Init(loginRewards.rewards[i], i == rewardIndex, i < rewardIndex);

                if (rewardObjs[i].Selected)
                {
                    currentReward = rewardObjs[i];
                    rewardIcon.sprite = loginRewards.rewards[i].viewData.icon;
                    rewardLabel.text = loginRewards.rewards[i].viewData.description;
                }
            }

            // Runs after the loop, so currentReward is already set when SetCollected is called.
            if (AccountManager.Current.playerLogin.rewardCollected)
            {
                SetCollected();
            }
        }
    }
}
