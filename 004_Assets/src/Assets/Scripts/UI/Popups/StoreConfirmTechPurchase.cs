/*
 * Shows a confirmation popup for a daily deal, runs its purchase through the account command
 * queue, then animates the reward into a progress bar before closing. Init fills the bar from the
 * account's token count and picks the normal or special layout. Purchase sets Collected on
 * success, and LateUpdate watches that flag to drain the reward into the bar over lerpTime
 * seconds.
 */
using Localization;
using DalleNia.Shared;
using Code.State;
using DalleNia.UI.Popups.States;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
    public class StoreConfirmTechPurchase : PopupBehaviour<StoreConfirmTechPurchaseState>
    {
        public Image image;
        public Image fill;
        public TextMeshProUGUI fillBarLevel;
        public TextMeshProUGUI fillBarAmount;
        public Image paymentIcon;

        public TextMeshProUGUI cost;
        public TextMeshProUGUI itemName;
        public TextMeshProUGUI rewardAmount;

        public Image specialImage;

        public GameObject baseDailyHierarchy;

        public Button purchaseButton;


        private Shared.DailyDeal daily;
        private RewardStatic reward;
        private DailyDealStatic dailyStatic;

        /// <summary>
        /// Part of the reward not yet shown on the bar; it starts at the full reward amount and
        /// falls to zero during the collect animation.
        /// </summary>
        private float amountVisible;
        private int fillBarStart;
        /// <summary>
        /// Starts at 1 so the fill division stays defined for rewards that are neither tech nor
        /// character tokens.
        /// </summary>
        private int fillBarMax = 1;
        private float currentLerpTime;
        /// <summary>
        /// Total length in seconds of the collect animation; the popup closes when it ends.
        /// </summary>
        private float lerpTime = 2.8f;

        [SerializeField] private CurrencySpriteDict currencySprites;

        public bool Collected { get; private set; }


        public override void Init(StoreConfirmTechPurchaseState state)
        {
            base.Init(state);
            daily = state.DailyDeal;
            amountVisible = daily.rewardAmount;
            var reward = SingletonScriptableObjectWithPath<StaticData>.Instance.reward(daily.rewardDataID);
            // The bar is set before the deal lookup, so it is filled even when no matching deal is
            // found below.
            SetBarAmounts(reward);

            dailyStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.dailyDeals.Find(x => x.gameData.ID == daily.dailyDealID);
            // Without a matching deal there is no price or layout data, so the name, reward text
            // and cost keep whatever they held.
            if (dailyStatic == null)
            {
                return;
            }
            if (dailyStatic.gameData.isSpecial)
            {
                InitForSpecialDaily(reward);
            }
            else
            {
                var name = reward.viewData.name.Localize_Get();

                // A reward tied to an ability is named after the ability and shows its card art,
                // which loads asynchronously.
                if (reward.gameData.abilityId != AbilityId.NONE)
                {
                    var ability = SingletonScriptableObjectWithPath<StaticData>.Instance.ability((int) reward.gameData.abilityId);
                    name = ability.gameData.Name;
                    if (ability.viewData.sprite != null)
                    {
                        DalleNiaCaching.cardTextures.Get(ability.viewData.sprite).Then(spr => { if (spr != null) image.sprite = spr; });
                    }
                }

                itemName.text = name;

                rewardAmount.text = $"{ClientUtils.Format(daily.rewardAmount)} {"TECH".Localize_Get()}";
            }

            // A price of zero marks the deal as free: the currency icon is hidden and a localized
            // free label replaces the number.
            if (dailyStatic.gameData.amount == 0)
            {
                paymentIcon.gameObject.SetActive(false);
                cost.text = "MENU_FREE".Localize_Get();
            }
            else
            {
                paymentIcon.sprite = currencySprites[dailyStatic.gameData.payment];
                cost.text = ClientUtils.Format(dailyStatic.gameData.amount);
            }
        }

        /// <summary>
        /// Switches to the special layout: the base hierarchy is hidden and specialImage shows the
        /// card art, or else the reward icon.
        /// </summary>
        private void InitForSpecialDaily(RewardStatic reward)
        {
            baseDailyHierarchy.SetActive(false);
            var rewardName = reward.viewData.name.Localize_Get();

            // Check the reward gameData.abilityId to see if it is a card
            if (reward.gameData.abilityId != AbilityId.NONE)
            {
                var ability = SingletonScriptableObjectWithPath<StaticData>.Instance.ability((int) reward.gameData.abilityId);
                // Set the rewardName to the ability name
                rewardName = ability.gameData.Name;
                // Attempt to load the card sprite for the special daily
                if (ability.viewData.sprite != null)
                {
                    DalleNiaCaching.cardTextures.Get(ability.viewData.sprite).Then(spr => { if (spr != null) specialImage.sprite = spr; });
                }
            }
            else
            {
                // Otherwise, just load the reward icon as the sprite for the image
                if (reward.viewData.icon != null)
                {
                    specialImage.sprite = reward.viewData.icon;

                    // A character's name replaces the reward name only when the reward also has an
                    // icon.
                    if (reward.gameData.characterId != UnitName.NONE)
                    {
                        var unitStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.unit((int) reward.gameData.characterId);
                        rewardName = unitStatic.Name().Localize_Get();
                    }
                }
            }

            // For more than one item, or for any character, the count stands alone and itemName
            // carries the name. A single non-character item, such as 1 of a card, shows as "1
            // <name>" in the amount text, and itemName is hidden.
            if (daily.rewardAmount > 1 || reward.gameData.characterId != UnitName.NONE)
            {
                rewardAmount.text = $"{daily.rewardAmount.ToString()}";
            }
            else
            {
                rewardAmount.text = $"{daily.rewardAmount.ToString()} {rewardName}";
                itemName.gameObject.SetActive(false);
            }

            itemName.text = rewardName;
            specialImage.gameObject.SetActive(true);
        }

        private void SetBarAmounts(RewardStatic reward)
        {
            int level = 0;

            // Tech rewards read the ability's level and token count. Character tokens read the
            // character's count with no level, so their level label stays hidden.
            if (reward.gameData.IsTech() == true)
            {
                level = AccountManager.Current.snapOns[(int) reward.gameData.abilityId].level;
                fillBarStart = AccountManager.Current.GetTokenAmount((int) reward.gameData.abilityId, true);
                fillBarMax = GameConstants.GetCardsRequired(level);
            }
            else if (reward.gameData.IsCharacterToken())
            {
                fillBarStart = AccountManager.Current.GetTokenAmount((int) reward.gameData.characterId, false);
                fillBarMax = GameConstants.GetCharacterTokensRequired(reward.gameData.characterId);
            }

            if (level == 0)
            {
                fillBarLevel.gameObject.SetActive(false);
            }
            else
            {
                fillBarLevel.text = (string) new LocalizedString("MENU_LEVEL", level);
            }

            fillBarAmount.text = $"{fillBarStart}/{fillBarMax}";
            // The fill is capped at 1 but the text is not: 25 tokens against 20 required shows
            // "25/20" on a full bar.
            fill.fillAmount = Mathf.Min((float) fillBarStart / (float) fillBarMax, 1);
        }

        public void LateUpdate()
        {
            if (Collected)
            {
                currentLerpTime += Time.deltaTime;
                if (currentLerpTime > lerpTime)
                {
                    currentLerpTime = lerpTime;
                }

                float perc = currentLerpTime / lerpTime;
                // The drain rate is the reward amount per second, never less than 5. A reward of
                // 10 drains in 1 second and a reward of 2 in 0.4 seconds, but the popup still
                // waits 2.8 seconds.
                float speed = Mathf.Max(daily.rewardAmount, 5);

                amountVisible = Mathf.Max(0, amountVisible - speed * Time.deltaTime);
                // With fillBarStart 3, fillBarMax 20 and a reward of 10, after half a second
                // amountVisible is 5, so the bar reads "8/20" at 0.4 fill.
                float amount = fillBarStart + (daily.rewardAmount - amountVisible);

                fill.fillAmount = Mathf.Min((float) amount / fillBarMax, 1);
                fillBarAmount.text = $"{(int) amount}/{fillBarMax}";

                // The clamp above makes this exact comparison reachable, so the popup closes on
                // the frame the timer hits lerpTime.
                if (currentLerpTime == lerpTime)
                {
                    Close();
                }
            }
        }


        public void Purchase()
        {
            purchaseButton.enabled = false;

            var result = AccountManager.CommandQueue.Execute(new Server.PurchaseCommand(PlayerTime.Now,
                daily.dailyDealID, daily.rewardDataID), false, false);

            if (result.ValidationCode == ValidationCodes.SUCCESS)
            {
                UIManager.Instance.playerBar.UpdateAllCurrencies();
                // Setting Collected hands control to LateUpdate, which animates the bar and then
                // closes the popup.
                Collected = true;
                cost.text = "BUTTON_COLLECTED".Localize_Get();
                paymentIcon.gameObject.SetActive(false);
                purchaseButton.SetActivated(false);
            }
            else
            {
                // Insufficient currency keeps this popup open and shows the prompt for the payment
                // currency; invalid purchase or reward codes close it first and then show the
                // error.
                if (result.ValidationCode == ValidationCodes.INSUFFICIENT_CURRENCY)
                {
                    PopupManager.ShowInsufficientCurrencyPopup(dailyStatic.gameData.payment);
                }
                else if (result.ValidationCode == ValidationCodes.INVALID_PURCHASE_ID ||
                         result.ValidationCode == ValidationCodes.INVALID_DAILY_DEAL_REWARD)
                {
                    Close();
                    PopupManager.ShowErrorPopup(result.ValidationCode);
                }
            }
        }
    }
}
