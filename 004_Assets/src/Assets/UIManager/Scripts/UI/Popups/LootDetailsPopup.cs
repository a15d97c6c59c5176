/*
 * Fills a loot reward popup's title and amount line from the state's reward data. The title comes
 * from the reward's ability id, then its character id, then its view name as a localization key.
 * The description starts with the base amount, adds a unit word chosen by reward kind, and appends
 * a yellow rich-text bonus part when there is a bonus.
 */
using RentaLia;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RentaLia.EditorTools;
using Localization;
using DalleNia.UI;
using DalleNia.UI.Popups.States;
using TMPro;

namespace DalleNia.UI.Popups
{
    public class LootDetailsPopup : PopupBehaviour<LootDetailsPopupState>
    {
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI descriptionText;

        /// <summary>
        /// These are localization keys, resolved through LocalizedString when the text is built.
        /// </summary>
        private const string EXPERIENCE = "EXPERIENCE";
        private const string TECH = "TECH";
        private const string MENU_TOKENS = "MENU_TOKENS";
        private const string BONUS_TECH = "BONUS_TECH";
        private const string MONTHLY_ALLOWANCE = "MONTHLY_ALLOWANCE";
        private const string CIRCUITS = "CIRCUITS";

        public override void Init(LootDetailsPopupState state)
        {
            base.Init(state);

            InitializeTitle(state);
            InitializeDescription(state);
        }

        public void InitializeTitle(LootDetailsPopupState state)
        {
            // Ability takes priority over character; only when both are NONE is the view data name
            // used as a key.
            if (state.reward.gameData.abilityId != AbilityId.NONE)
            {
                titleText.text = state.reward.gameData.abilityId.ToString().Localize_Get();
            }
            else if (state.reward.gameData.characterId != UnitName.NONE)
            {
                titleText.text = state.reward.gameData.characterId.ToString().Localize_Get();
            }
            else
            {
                titleText.text = (string)new LocalizedString(state.reward.viewData.name);
            }

            // An empty resolved title hides the title object.
            titleText.gameObject.SetActive(!string.IsNullOrEmpty(titleText.text));
        }

        public void InitializeDescription(LootDetailsPopupState state)
        {
            // The description is only filled when its object is already active.
            if (descriptionText.gameObject.activeSelf)
            {
                descriptionText.text = state.rewardAmount.baseAmount.ToString();

                if (state.reward.gameData.IsXP())
                {
                    descriptionText.text += " " + (string)new LocalizedString(EXPERIENCE);
                }
                else if (state.reward.gameData.IsCharacterToken())
                {
                    // Tokens for a character the account owns and has unlocked read as tech;
                    // otherwise they read as menu tokens.
                    if (AccountManager.Current.Characters.ContainsKey(state.reward.gameData.characterId) && AccountManager.Current.Characters[state.reward.gameData.characterId].unlocked)
                    {
                        descriptionText.text += " " + (string)new LocalizedString(TECH);
                    }
                    else
                    {
                        descriptionText.text += " " + (string)new LocalizedString(MENU_TOKENS);
                    }
                }
                else if (!state.reward.gameData.IsCircuit() && !state.reward.gameData.IsDynore() && !state.reward.gameData.IsCrateKey() && !state.reward.gameData.IsAdvancementTokens())
                {
                    descriptionText.text += " " + (string)new LocalizedString(TECH);
                }

                // Example: an XP reward with base 50 and bonus 10, not a subscription bonus, reads
                // "50 <experience> <color=yellow>+10 <bonus tech></color>". A subscription bonus
                // takes priority over the circuits label.
                if (state.rewardAmount.bonusAmount > 0)
                {
                    descriptionText.text += " <color=yellow>+" + state.rewardAmount.bonusAmount.ToString() + " ";

                    if (state.isSubscriptionBonus)
                    {
                        descriptionText.text += (string)new LocalizedString(MONTHLY_ALLOWANCE);
                    }
                    else if (state.reward.gameData.IsCircuit())
                    {
                        descriptionText.text += (string)new LocalizedString(CIRCUITS);
                    }
                    else
                    {
                        descriptionText.text += (string)new LocalizedString(BONUS_TECH);
                    }

                    descriptionText.text += "</color>";
                }
            }
        }

        public override void Close()
        {
            base.Close();
        }
    }
}
