/*
 * Displays one daily deal in the store and runs its purchase through the tech confirmation popup.
 * InitDailyDeal looks up the deal and reward statics, then InitContent fills in the name, icon,
 * cost and amount. ConfirmPopup checks affordability and either pushes the popup or shows the
 * insufficient currency prompt. Once subscribed, every popup close event runs InitContent again,
 * and OnDestroy unsubscribes and pops the popup if it was marked open.
 */
using Localization;
using DalleNia.Events;
using DalleNia.Shared;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI
{
    /** 
     * One item in the store
     * Changes how the item looks, depending on the daily's type
     **/
    public class StoreDailyDealItem : StoreListItem
    {
        public GameObject characterFrame;

        private DailyDeal dailyDeal;
        private DailyDealStatic dailyDealStatic;
        private RewardStatic rewardStatic;
        private Popups.States.StoreConfirmTechPurchaseState purchasePopup;
        /// <summary>
        /// Set only once the pushed popup reports it can close; OnDestroy pops the popup only when
        /// this is true.
        /// </summary>
        private bool popupOpen;

        // inits the dailies item with info from a daily deal
        public override void InitDailyDeal(DailyDeal data)
        {
            dailyDeal = data;
            itemType = ItemType.DAILY;
            // Statics must be resolved first because InitContent reads both.
            InitStatics();
            InitContent();
        }

        // Inits dailyDealStatic and rewardStatic objects based on the dailyDeal data
        private void InitStatics()
        {
            dailyDealStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.dailyDeals
                    .Find(x => x.gameData.ID == dailyDeal.dailyDealID);

            rewardStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.reward(dailyDeal.rewardDataID);
        }

        // inits the ui elements
        private void InitContent()
        {
            // Clearing the reference on each refresh means a popup that has already closed is not
            // popped again by OnDestroy.
            purchasePopup = null;

            // activate the icon holder
            icon.gameObject.SetActive(true);

            // We need to first identify what the true item type is as this is not evident from the Daily itself.
            LocalizedString itemTypeName = rewardStatic.viewData.name;
            // Name and icon come from the ability's card when there is one, else from the
            // character and its token sprite, else from the reward itself. Card and token sprites
            // load asynchronously.
            if (rewardStatic.gameData.abilityId != AbilityId.NONE)
            {
                var ability = SingletonScriptableObjectWithPath<StaticData>.Instance.ability((int) rewardStatic.gameData.abilityId);
                itemTypeName = ability.gameData.Name;
                if (ability.viewData.sprite != null)
                {
                    DalleNiaCaching.cardTextures.Get(ability.viewData.sprite).Then(spr => { if (spr != null) icon.sprite = spr; });
                }
            }
            else
            {
                if (rewardStatic.gameData.characterId != UnitName.NONE)
                {
                    var unit = SingletonScriptableObjectWithPath<StaticData>.Instance.unit((int) rewardStatic.gameData.characterId);
                    itemTypeName = unit.Name().Localize_Get();
                    if (unit.viewData.tokenSprite != null)
                    {
                        DalleNiaCaching.tokens.Get(unit.viewData.tokenSprite).Then(spr => { if (spr != null) icon.sprite = spr; });
                    }
                }
                else
                {
                    if (rewardStatic.viewData.icon != null)
                    {
                        icon.sprite = rewardStatic.viewData.icon;
                    }
                }
            }

            // Fill in the content now from all our data
            itemName.text = itemTypeName;

            // A price of zero shows the localized free label and hides the currency icon.
            if (dailyDealStatic.gameData.amount == 0)
            {
                costAmount.text = "MENU_FREE".Localize_Get();
                costIcon.gameObject.SetActive(false);
            }
            else
            {
                costAmount.text = ClientUtils.Format(dailyDealStatic.gameData.amount);
                costIcon.sprite = currencySprites[dailyDealStatic.gameData.payment];
            }


            // Special deals show the bare count, while others add the localized tech label;
            // amounts below 1 hide the field.
            if (dailyDeal.rewardAmount >= 1)
            {
                amount.text = $"{ClientUtils.Format(dailyDeal.rewardAmount)} {(!dailyDealStatic.gameData.isSpecial ? "TECH".Localize_Get() : string.Empty)}";
            }
            else
            {
                amount.gameObject.SetActive(false);
            }

            // if the user has claimed it, claim the state, and disable purchasing
            if (dailyDeal.claimed)
            {
                DisablePurchase();
                costAmount.text = "BUTTON_COLLECTED".Localize_Get();
                costIcon.gameObject.SetActive(false);
            }

            // Specific to characters - Doesn't really have a name/amount to display but has a portrait
            if (rewardStatic.gameData.characterId != UnitName.NONE)
            {
                characterFrame.SetActive(true);
            }
        }

        private void OnDestroy()
        {
            if (EventManager.Instance != null)
            {
                // Removes the close handler added by ConfirmPopup; the null check covers the event
                // manager already being gone at teardown.
                EventManager.Instance.Unsubscribe((EventManager.EventDelegate<PopupCloseEvent>) onPopupClosed);
            }

            if (purchasePopup != null && popupOpen == true)
            {
                // The state object that was pushed is what identifies the popup to the manager
                // when popping it.
                PopupManager.Instance.PopPopup(purchasePopup);
            }
        }

        /*
         * @private
         * @summary - handles purchasing a tech item
         */
        private void PurchaseDaily()
        {
            purchasePopup = new Popups.States.StoreConfirmTechPurchaseState(dailyDeal);

            // The coroutine starts only after the push completes, then checks once per frame until
            // the popup can close.
            PopupManager.Instance.PushPopup(purchasePopup).Then(popup => { StartCoroutine(WaitForPopupCanCloseCo(popup)); });
        }

        private IEnumerator WaitForPopupCanCloseCo(Popups.PopupBehaviourBase popup)
        {
            while (popup.CanClose == false)
            {
                yield return null;
            }

            popupOpen = true;
        }

        protected override void ConfirmPopup()
        {
            int costToPurchase = dailyDealStatic.gameData.amount;
            var purchaseCurrency = dailyDealStatic.gameData.payment;

            // Subscribed before the affordability check, so any popup close that follows, in
            // either branch, refreshes this item.
            EventManager.Instance.Subscribe<PopupCloseEvent>((EventManager.EventDelegate<PopupCloseEvent>) onPopupClosed);
            if (AccountManager.Current.CanAfford(purchaseCurrency, costToPurchase))
            {
                PurchaseDaily();
            }
            else
            {
                InsufficientFunds(purchaseCurrency, costToPurchase);
            }
        }

        /// <summary>
        /// Ignores the cost and passes only the payment currency to the shared prompt.
        /// </summary>
        protected override void InsufficientFunds(Currency payment, int cost)
        {
            PopupManager.ShowInsufficientCurrencyPopup(payment);
        }

        private void onPopupClosed(PopupCloseEvent e)
        {
            // Rebuilding runs the claimed check again, so the item shows as collected once
            // dailyDeal.claimed is true.
            InitContent();
        }
    }
}
