/*
 * Shows the end-of-season arena result. It shows the current tier, the tier the result leads to,
 * whether that is a promotion, a demotion or a stay, and the rewards of the resulting tier. Init
 * searches the current tier's tierData for a min–max range containing the account's ArenaResult.
 * The key of that entry is an offset added to the current tier. Collect sends the claim command.
 * Only when it succeeds does Collect open the loot scene if rewards exist, send the results event
 * and close the popup.
 */
using Ninject;
using DalleNia.UI.Popups.States;
using System;
using UnityEngine.UI.Extensions;
using DalleNia.UI.Menus;
using UnityEngine;
using UnityEngine.UI;
using Localization;
using TMPro;
using DalleNia.Events;

namespace DalleNia.UI.Popups
{
    public class ArenaResultsPopup : PopupBehaviour<ArenaResultsPopupState>
    {
        [SerializeField]
        private TMP_Text tierDescription;

        [SerializeField]
        private TMP_Text currentTier;

        [SerializeField]
        private TMP_Text newTier;

        [SerializeField]
        private TMP_Text circuitAmount;

        [SerializeField]
        private TMP_Text dynoreAmount;

        [SerializeField]
        private GameObject circuitObj;

        [SerializeField]
        private GameObject dynoreObj;

        [SerializeField]
        private GameObject frameObj;

        [SerializeField]
        private Image crate;

        [SerializeField]
        private Image avatarFrame;

        public override void Init(ArenaResultsPopupState state)
        {
            base.Init(state);
            currentTier.text = (string)new LocalizedString("MENU_ARENA_TIER", new object[] { AccountManager.Current.ArenaTier });
            // If no range contains the result, the new tier label stays blank and no reward fields
            // are filled.
            newTier.text = string.Empty;
            TierRewardStatic tr = StaticData.Instance.allTierRewards.Get(AccountManager.Current.ArenaTier);

            foreach (var v in tr.gameData.tierData) {
                if (AccountManager.Current.ArenaResult >= v.Value.min) {
                    if (AccountManager.Current.ArenaResult <= v.Value.max) {
                        // Example: current tier 5, and the result falls in a range whose key
                        // converts to -1; the new tier is 4, and the demotion text is shown.
                        int tier = AccountManager.Current.ArenaTier + (int)v.Key;
                        newTier.text = (string)new LocalizedString("MENU_ARENA_TIER", new object[] { tier });
                        if (AccountManager.Current.ArenaTier != tier) {
                            // This branch runs only when the tiers differ, so ">=" here means the
                            // current tier is higher, which is a demotion.
                            tierDescription.text = Localization.MTFLocalizationManagerStringExtensions.Localize_Get(AccountManager.Current.ArenaTier >= tier ? "ARENA_SEASON_DEMOTION" : "ARENA_SEASON_PROMOTION");
                        } else {
                            tierDescription.text = Localization.MTFLocalizationManagerStringExtensions.Localize_Get("ARENA_SEASON_STAY");
                        }

                        TierRewardStatic newtr = StaticData.Instance.allTierRewards.Get(tier);
                        crate.sprite = newtr.gameData.crateReward.viewData.icon;
                        dynoreAmount.text = newtr.gameData.dynoreAmount.ToString();

                        // True when the new tier offers a profile border the account does not own
                        // yet. In that case the frame is shown, the circuit reward is hidden, and
                        // the border sprite loads asynchronously into avatarFrame.
                        bool noBorder = newtr.gameData.profileReward != null && !AccountManager.Current.avatarBorders.Contains(newtr.gameData.profileReward.gameData.ID);
                        frameObj.SetActive(noBorder);

                        if (!noBorder) {
                            circuitAmount.text = newtr.gameData.circuitAmount.ToString();
                        } else {
                            circuitObj.SetActive(false);
                            DalleNiaCaching.cardTextures.Get(newtr.gameData.profileReward.viewData.sprite).Then(spr => {
                                avatarFrame.sprite = spr;
                            });
                        }


                        // The first entry whose range matches wins. Later entries are not checked.
                        break;
                    }
                }
            }

        }

        public void Collect()
        {
            // Claims the rewards for the current arena tier. On any result other than SUCCESS the
            // popup stays open and nothing else happens.
            RentaLia.Client.Commands.ExecutionResult res = AccountManager.CommandQueue.Execute(new DalleNia.Server.CollectArenaRewards(AccountManager.Current.ArenaTier));
            if (res.ValidationCode == ValidationCodes.SUCCESS) {
                if (AccountManager.Current.RewardsExist()) {
                    // The loot scene opens only when rewards are pending, but the results event
                    // and the close happen after every successful claim.
                    UIManager.Instance.LoadScene("AwesomeLootScene");
                }
                EventManager.Instance.Send(new ArenaResultsEvent(false));
                Close();
            }
        }
    }
}
