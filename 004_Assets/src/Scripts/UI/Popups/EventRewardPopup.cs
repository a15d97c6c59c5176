/*
 * Shows the reward of an event mission chain and lets the player collect it. Init looks up the
 * crate for the state's loot set at the account's level, sorts its contents into character-type
 * and currency-type rewards, and turns on one of three layouts: a character choice, a currency
 * display or the crate itself. In the character layout, each event character becomes a toggle
 * whose callback stores the pick and updates the Collect button. Collecting runs a command with
 * the stored event, crate and character. On success, Close hands the reward to the state,
 * refreshes the currency bar, may open the loot scene and then closes the popup.
 */
using System.Collections.Generic;
using System.Linq;
using RentaLia.Client.Commands;
using RentaLia.ECS;
using Localization;
using Newtonsoft.Json;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Popups.States;
using DalleNia.UI.Menus;
using TMPro;
using UI.Popups;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
    public class EventRewardPopup : PopupBehaviour<EventRewardPopupState>
    {
        [SerializeField]
        private TextMeshProUGUI rewardLabel;
        [SerializeField]
        private TextMeshProUGUI buttonLabel;
        [SerializeField]
        private TextMeshProUGUI amountLabel;
        [SerializeField]
        private Image rewardIcon;
        [SerializeField]
        private Image crateIcon;

        [SerializeField]
        private GameObject currencyObj;
        [SerializeField]
        private GameObject characterObj;
        [SerializeField]
        private GameObject crateObj;
        [SerializeField]
        private GameObject charcterPrefab;

        /// <summary>
        /// Both ids are set in Init and sent with the collect command.
        /// </summary>
        private int eventId;
        private int crateId;

        [SerializeField]
        private ToggleGroup characterToggleGroup;
        [SerializeField]
        private Button collectBtn;

        /// <summary>
        /// Set only through the character toggles and sent with the collect command in every
        /// layout, so it keeps its default value when no character was picked.
        /// </summary>
        private UnitName selectedCharacter;

        public override void Init(EventRewardPopupState state)
        {
            base.Init(state);
            
            EventMissionChainData _data = state.EventData;
            eventId = _data.ID;
            crateId = state.LootSetId;

            CrateStatic crate = StaticData.Instance.allCrates.Get(crateId);

            DalleNia.Shared.CrateData crateData = crate.getGameData(AccountManager.Current.level);

            bool hasCharacters = false;
            bool hasCurrency = false;

            // Guaranteed rewards only set flags. A reward that is neither currency, character
            // token nor tech changes nothing.
            foreach (RewardStatic reward in crateData.GuaranteedRewards.Keys)
            {
                if (reward.gameData.IsCurrency())
                {
                    hasCurrency = true;
                    continue;
                }
                else if (reward.gameData.IsCharacterToken() || reward.gameData.IsTech())
                {
                    hasCharacters = true;
                    continue;
                }
            }

            // Possible tokens or snap-ons count as characters even when they are not guaranteed.
            if (crateData.TotalPossibleCharacterToken > 0 || crateData.TotalSnapOns > 0)
                hasCharacters = true;

            if (crateData.SoftCurrency > 0 || crateData.HardCurrency > 0)
                hasCurrency = true;

            // Only currency gives the currency layout, only characters give the character layout,
            // and both give the crate layout. With neither, all three stay hidden and no label or
            // icon is set below.
            currencyObj.SetActive(hasCharacters ? false : hasCurrency);
            characterObj.SetActive(hasCharacters && !hasCurrency);
            crateObj.SetActive(!hasCharacters ? false : hasCurrency);

            //Set the correct UI
            if (characterObj.activeSelf)
            {
                // Collect stays disabled until a character other than NONE has been chosen.
                collectBtn.interactable = selectedCharacter == UnitName.NONE ? false : true;
                if (_data.characters != null)
                {
                    rewardLabel.text = "EVENT_REWARD_CHARACTER".Localize_Get();
                    for (int i = 0; i < _data.characters.Count; i++)
                    {
                        GameObject obj = Instantiate(charcterPrefab, characterObj.transform);
                        CharacterEventReward cer = obj.GetComponent<CharacterEventReward>();
                        cer.Init(_data.characters[i], characterToggleGroup, CharacterSelected);
                    }
                }
            }
            else if (currencyObj.activeSelf)
            {
                // Rewards are generated from the crate for the current player date, and each pair
                // rewrites the icon and both labels.
                Dictionary<RewardData, RewardAmount> dic = AccountManager.Current.GenerateRewards(AccountManager.Context, PlayerTime.Now.Date, crate);

                foreach (KeyValuePair<RewardData, RewardAmount> pair in dic)
                {
                    RewardData rd = pair.Key;
                    RewardStatic reward = null;

                    if (rd.type == RewardType.GOLD)
                    {
                        // Gold uses the icon of the circuit reward. First throws if no matching
                        // reward exists, and any type not listed here keeps the current icon.
                        reward = StaticData.Instance.allRewards.rewards.First(x => x.gameData.IsCircuit());
                    }
                    else if (rd.type == RewardType.DYNORE)
                    {
                        reward = StaticData.Instance.allRewards.rewards.First(x => x.gameData.IsDynore());
                    }
                    else if (rd.type == RewardType.ADVANCEMENT_TOKENS)
                    {
                        reward = StaticData.Instance.allRewards.rewards.First(x => x.gameData.IsAdvancementTokens());
                    }

                    if (reward != null)
                    {
                        rewardIcon.sprite = reward.viewData.icon;
                    }

                    // The label shows the enum name of the type, not localized text.
                    rewardLabel.text = rd.type.ToString();
                    amountLabel.text = pair.Value.totalRewards().ToString();
                }
            }
            else if(crateObj.activeSelf)
            {
                rewardLabel.text = crate.GetToolTipText();
                crateIcon.sprite = crate.viewData.icon;
            }
        }

        public void OnClicked_Collect()
        {
            // The popup closes only on SUCCESS; any other validation code leaves it open.
            ExecutionResult result = AccountManager.CommandQueue.Execute(new CollectCharacterEventReward(PlayerTime.Now, eventId, crateId, selectedCharacter));

            if(result.ValidationCode == ValidationCodes.SUCCESS)
            {
                Close();
            }
        }

        public override void Close()
        {
            // This override runs on every call to Close, not only after a successful collect, and
            // the state is told before the currency bar refreshes.
            State.CollectReward();

            UIManager.Instance.playerBar.UpdateAllCurrencies();

            // The loot scene is loaded only when the account reports rewards, and base.Close still
            // runs afterwards.
            if (AccountManager.Current.RewardsExist())
            {
                UIManager.Instance.LoadScene("AwesomeLootScene");
            }

            base.Close();
        }

        /// <summary>
        /// This is the callback passed to each character toggle; an id of NONE disables Collect
        /// again.
        /// </summary>
        public void CharacterSelected(UnitName uid)
        {
            selectedCharacter = uid;
            collectBtn.interactable = selectedCharacter == UnitName.NONE ? false : true;
        }
    }
}
