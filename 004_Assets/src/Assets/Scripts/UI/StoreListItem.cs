/*
 * Renders one store entry and routes its purchase. An Init method fills the icon, name, price and
 * reward amount from static data and records the item kind. ConfirmPurchase dispatches on that
 * kind. Real-money items go to the IAP store manager, and crates go to Purchase, which opens a
 * confirmation popup. Currency packs are checked for affordability before a confirm popup whose
 * callback runs Purchase. Only the data field for the current kind is set, and each branch reads
 * only that field.
 */
using DG.Tweening;
using DLC;
using Localization;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using TMPro;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI
{
    public class StoreListItem : MonoBehaviour
    {
        protected enum ItemType
        {
            DAILY,
            CRATE,
            CURRENCY,
            REAL_MONEY
        }

        public Image icon;

        public TextMeshProUGUI itemName;
        public TextMeshProUGUI amount;
        public TextMeshProUGUI costAmount;

        public Image costIcon;
        public Button purchaseButton;

        PurchasableCrateStatic purchasableCrate;
        CurrencyPackStatic currencyPack;
        InAppPurchaseStatic inAppPurchase;

        [SerializeField] protected CurrencySpriteDict currencySprites;
        /// <summary>
        /// Stays DAILY until an Init method sets it; ConfirmPopup and Purchase do nothing for
        /// DAILY.
        /// </summary>
        protected ItemType itemType;

        #region Animation

        public void Animate(int index)
        {
            // The object must carry a CanvasGroup, since the result is used without a null check.
            var cg = gameObject.GetComponent<CanvasGroup>();
            cg.alpha = 0;
            transform.localScale = new Vector3(1.15f, 1.15f, 1);
            float duration = 0.25f;

            // Each entry waits 0.15 s per index, so with index 3 the scale from 1.15 to 1 and the
            // fade from 0 to 1 start at 0.45 s and end at 0.7 s.
            transform.DOScale(1, duration).SetEase(Ease.OutCubic).SetDelay(index * 0.15f);
            cg.DOFade(1, duration).SetDelay(index * 0.15f);
        }
        #endregion

        #region Daily Deals
        /// <summary>
        /// Does nothing in this class; it is virtual so a derived item can fill itself from a daily
        /// deal.
        /// </summary>
        public virtual void InitDailyDeal(DailyDeal data)
        {
        }
        #endregion

        #region Crate

        public void InitCrateItem(PurchasableCrateStatic data)
        {
            // The icon is assigned when the cache promise resolves; with no icon reference the
            // existing sprite stays.
            if (data.viewData.icon != null && data.viewData.icon.isNotNull())
            {
                DalleNiaCaching.icons.Get(data.viewData.icon).Then(delegate(Sprite spr) { this.icon.sprite = spr; });
            }

            itemName.text = data.viewData.name.Localize_Get();

            costAmount.text = ClientUtils.Format(data.gameData.amount);
            // Indexed by the payment currency, so the dictionary needs an entry for each currency
            // a crate can cost.
            costIcon.sprite = currencySprites[data.gameData.payment];

            amount.gameObject.SetActive(false);

            purchasableCrate = data;
            itemType = ItemType.CRATE;
        }

        void PurchaseCrate()
        {
            var state = new ConfirmCratePurchasePopupState(purchasableCrate);
            PopupManager.Instance.PushPopup(state);
        }

        #endregion

        #region Currency Pack
        
        public void InitCurrencyPack(CurrencyPackStatic data)
        {
            if (data.viewData.icon != null && data.viewData.icon.isNotNull())
            {
                DalleNiaCaching.icons.Get(data.viewData.icon).Then(delegate(Sprite spr) { this.icon.sprite = spr; });
            }

            itemName.text = data.viewData.name.Localize_Get();

            costAmount.text = ClientUtils.Format(data.gameData.amount);
            costIcon.sprite = currencySprites[data.gameData.payment];

            // Only the first reward is shown, and only above 1: a pack granting 500 shows the
            // formatted 500, while one granting 1, or with no rewards, hides the label.
            if (data.gameData.rewards.Count > 0)
            {
                if (data.gameData.rewards[0].amount > 1)
                {
                    amount.text = ClientUtils.Format(data.gameData.rewards[0].amount);
                }
                else
                {
                    amount.gameObject.SetActive(false);
                }
            }
            else
            {
                amount.gameObject.SetActive(false);
            }

            currencyPack = data;
            itemType = ItemType.CURRENCY;
        }

        void PurchaseCurrency()
        {
            // Executes through the account command queue with the current player time and pack ID;
            // on SUCCESS the player bar re-reads every currency so the new balance shows.
            var result = AccountManager.CommandQueue.Execute(new PurchaseCommand(PlayerTime.Now, currencyPack.gameData.ID));
            if (result.ValidationCode == ValidationCodes.SUCCESS)
            {
                UIManager.Instance.playerBar.UpdateAllCurrencies();
            }
            else if(result.ValidationCode == ValidationCodes.INSUFFICIENT_CURRENCY)
            {
            }
            
        }
        
        #endregion

        #region Real Money Pack

        public void InitRealMoneyPack(InAppPurchaseStatic data)
        {
            if (data.viewData.icon != null && data.viewData.icon.isNotNull())
            {
                DalleNiaCaching.icons.Get(data.viewData.icon).Then(delegate (Sprite spr) { this.icon.sprite = spr; });
            }

            itemName.text = data.viewData.name.Localize_Get();

            // Prefers the store's localized price when the product is known and purchasable,
            // otherwise prefixes a dollar sign to the first store info price.
            if (IAPStoreManager.Instance.GetProduct(data.gameData.productId) != null &&
                IAPStoreManager.Instance.GetProduct(data.gameData.productId).availableToPurchase)
            {
                costAmount.text = IAPStoreManager.Instance.GetProduct(data.gameData.productId).metadata.localizedPriceString;
            }
            else
            {
                costAmount.text = "$" + data.gameData.storeInfo[0].storePrice.ToString();
            }

            // Real-money prices carry their own currency symbol, so the in-game currency icon is
            // hidden.
            costIcon.gameObject.SetActive(false);

            if (data.gameData.rewards.Count > 0)
            {
                if (data.gameData.rewards[0].amount > 1)
                {
                    amount.text = ClientUtils.Format(data.gameData.rewards[0].amount);
                }
                else
                {
                    amount.gameObject.SetActive(false);
                }
            }
            else
            {
                amount.gameObject.SetActive(false);
            }

            inAppPurchase = data;
            itemType = ItemType.REAL_MONEY;
        }
        
        #endregion

        public void Purchase()
        {
            switch (itemType)
            {
                case ItemType.CRATE:
                    PurchaseCrate();
                    break;
                case ItemType.CURRENCY:
                    PurchaseCurrency();
                    break;
            }
        }

        /// <summary>
        /// The incoming payment and cost are replaced by those stored for the current crate or
        /// pack; other kinds return without a popup.
        /// </summary>
        protected virtual void InsufficientFunds(Currency payment, int cost)
        {
            switch (itemType)
            {
                case ItemType.CRATE:
                    cost = purchasableCrate.gameData.amount;
                    payment = purchasableCrate.gameData.payment;
                    break;
                case ItemType.CURRENCY:
                    cost = currencyPack.gameData.amount;
                    payment = currencyPack.gameData.payment;
                    break;
                default:
                    return;
            }

            PopupManager.ShowInsufficientCurrencyPopup(payment);
        }

        /// <summary>
        /// Forwards to the overridable ConfirmPopup so derived items can change the flow.
        /// </summary>
        public void ConfirmPurchase()
        {
            ConfirmPopup();
        }

        protected virtual void ConfirmPopup()
        {
            if (itemType == ItemType.REAL_MONEY)
            {
                // Checking Exists first skips the purchase when no IAP store manager is present;
                // the method returns in either case.
                if (IAPStoreManager.Exists)
                {
                    IAPStoreManager.Instance.Purchase(inAppPurchase.gameData.productId);
                }

                return;
            }

            var cost = 0;
            var currency = Currency.Gold;

            switch (itemType)
            {
                case ItemType.CRATE:
                    cost = purchasableCrate.gameData.amount;
                    currency = purchasableCrate.gameData.payment;
                    break;
                case ItemType.CURRENCY:
                    cost = currencyPack.gameData.amount;
                    currency = currencyPack.gameData.payment;
                    break;
                default:
                    return;
            }

            //Currency purchase that requires confirmation
            if(itemType == ItemType.CRATE)
            {
                // Crates skip the affordability check; Purchase pushes the crate confirmation
                // popup.
                Purchase();
            }
            else if (AccountManager.Current.CanAfford(currency, cost))
            {
                // Only the popup's OnConfirm callback calls Purchase, which then runs the purchase
                // command.
                var popupState = new StoreConfirmCurrencyPurchaseState(currencyPack);
                popupState.OnConfirm += (x) => 
                {
                    Purchase();
                };
                PopupManager.Instance.PushPopup(popupState);
            }
            else
            {
                InsufficientFunds(currency, cost);
            }
        }

        public void DisablePurchase()
        {
            purchaseButton.interactable = false;
        }
    }
}
