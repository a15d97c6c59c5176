/*
 * Shows the daily login reward track and lets the player claim today's reward. Awake gathers the
 * DailyReward views already placed under dailyRewardsList. InitMenu pairs those views by index
 * with the login rewards, marks the current one, and switches to the collected look if today's
 * reward was already claimed. Collect sends the claim command, then either opens the loot scene or
 * gives sound or currency feedback in place. InitMenu, SetCollected and Collect are virtual so
 * subclasses can change this flow.
 */
using System.Collections.Generic;
using System.Linq;
using RentaLia.Client.Commands;
using Localization;
using Script.Infrastructure;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.UI.Popups.States;
using TMPro;
using UI.Popups;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using RentaLia.ECS;
using Newtonsoft.Json;

namespace DalleNia.UI.Popups
{
    public class DailyRewardsPopup : PopupBehaviour<DailyRewardsPopupState>
    {
        [SerializeField]
        protected TextMeshProUGUI collectBtnLabel;
        [SerializeField]
        protected TextMeshProUGUI titleLabel;
        [SerializeField]
        protected Transform dailyRewardsList;
        [SerializeField]
        protected Button closeBtn;
        [SerializeField]
        protected Button collectBtn;
        [SerializeField]
        protected AudioClip characterTokenSound;

        /// <summary>
        /// Views in hierarchy order, where index i shows loginRewards.rewards[i].
        /// </summary>
        protected List<Menus.DailyReward> rewardObjs;

        protected int numDays;
        /// <summary>
        /// Position of today's reward in the track, copied from the player's login record.
        /// </summary>
        protected int rewardIndex;
        protected Menus.DailyReward currentReward;
        protected LoginRewardsStatic loginRewards;

        private void Awake()
        {
            // The close button stays hidden until SetCollected shows it.
            closeBtn.gameObject.SetActive(false);
            rewardObjs = dailyRewardsList.GetComponentsInChildren<Menus.DailyReward>().ToList();
        }

        public override void Init(DailyRewardsPopupState state)
        {
            base.Init(state);

            InitMenu();     
        }

        protected virtual void InitMenu()
        {
            collectBtnLabel.text = "BUTTON_COLLECT".Localize_Get();  

            numDays = AccountManager.Current.playerLogin.GetNumDays();
            rewardIndex = AccountManager.Current.playerLogin.rewardIndex;
            //accessed here to avoid wasting resources every time the popup is opened
            loginRewards = AccountManager.Current.playerLogin.GetLoginRewards(StaticData.Instance);

            for (int i = 0; i < rewardObjs.Count; i++)
            {
                // The loop stops at the shorter of the two lists, so 7 views and 5 rewards fill
                // views 0 to 4 and leave views 5 and 6 untouched.
                if (i > loginRewards.rewards.Count - 1)
                    break;

                // Only the view at rewardIndex is passed true as selected, and every view before
                // it gets true as the third argument.
                rewardObjs[i].Init(loginRewards.rewards[i],i == rewardIndex, i < rewardIndex);

                if (rewardObjs[i].Selected)
                    currentReward = rewardObjs[i];
            }

            if (AccountManager.Current.playerLogin.rewardCollected)
            {
                SetCollected();
            }

        }

        protected virtual void SetCollected()
        {
            if (currentReward != null)
                currentReward.Collected();

            SelectableUIHelper.SetActivated(collectBtn, false);
            collectBtnLabel.text = "BUTTON_COLLECTED".Localize_Get();

            collectBtn.enabled = false;
            closeBtn.gameObject.SetActive(true);
        }

        public virtual void Collect()
        {
            ExecutionResult result = AccountManager.CommandQueue.Execute(new CollectLoginRewardCommand());


            if (result.ValidationCode == ValidationCodes.SUCCESS)
            {
                SetCollected();

                if (AccountManager.Current.RewardsExist())
                {
                    UIManager.Instance.LoadScene("AwesomeLootScene");

                    Close();
                }
                else
                {
                    bool containsCharacterToken = false;
                    
                    // The scan covers the guaranteed rewards of every level entry in the crate,
                    // not only the player's level. A character or SNAPON token in any of them sets
                    // the flag.
                    if (currentReward != null)
                    foreach (RewardStatic reward in currentReward.Crate.crateRewards.SelectMany(x => x.Value.GuaranteedRewards).Select(x => x.Key))
                    {
                        if (reward.gameData.type == DalleNia.Shared.RewardType.CHARACTER_TOKEN ||
                            reward.gameData.type == DalleNia.Shared.RewardType.SNAPON_TOKEN)
                        {
                            containsCharacterToken = true;
                        }
                    }

                    // Token rewards play a sound, and anything else refreshes the currency bar.
                    // The popup stays open on this path, with the close button already shown by
                    // SetCollected.
                    if (containsCharacterToken)
                    {
                        SFXManager.Instance.PlayOneShot(characterTokenSound);
                    }
                    else
                    {
                        UIManager.Instance.playerBar.UpdateAllCurrencies();
                    }
                }
            }
            else
            {
                // A failed claim closes the popup without changing the track.
                Close();
            }
            
        }
    }
}
