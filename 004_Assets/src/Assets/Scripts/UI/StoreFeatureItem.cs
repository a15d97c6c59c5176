/*
 * Displays a featured real-money pack and buys it through the in-app purchase manager. InitFeature
 * loads the icon and name, then either shows the store's localized price or, for a subscription
 * pack while a subscription is active, disables the button. It then builds the pack contents.
 * Purchase events stay subscribed for one purchase only: whichever handler fires detaches both,
 * and OnDestroy detaches them too. While a subscription is active, Update rewrites the cost text
 * every frame with the time left.
 */
using Localization;
using System;
using DLC.Purchasing;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Popups.States;
using Stores;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace DalleNia.UI
{
    public class StoreFeatureItem : MonoBehaviour
    {
        public Image icon;

        public GameObject contentTemplate;

        public TMPro.TMP_Text costAmount;
        public TMPro.TMP_Text packName;
        public TMPro.TMP_Text packDescription;

        public Transform contentTransform;
        public GameObject contentRoot;

        public Button purchaseButton;
        TemplateHelper templateHelper;
        /// <summary>
        /// Created on first access, so the content template is registered once, before the first
        /// descriptor is instantiated.
        /// </summary>
        TemplateHelper TemplateHelper
        {
            get
            {
                if (templateHelper == null)
                {
                    templateHelper = new TemplateHelper(transform);
                    templateHelper.Register(contentTemplate);
                }

                return templateHelper;
            }
        }

        FeaturedPackStatic packData;

        public void InitFeature(FeaturedPackStatic data)
        {
            if (data.viewData.icon != null && data.viewData.icon.isNotNull())
            {
                DalleNiaCaching.icons.Get(data.viewData.icon).Then(spr => { icon.sprite = spr; });
            }

            packName.text = data.viewData.name.Localize_Get();

            // For an active subscription the cost text is left for UpdateSubscription to fill on
            // the next frame.
            if (data.gameData.subscriptions != null && data.gameData.subscriptions.Count > 0 && AccountManager.Current.subscription.IsActive())
            {
                purchaseButton.interactable = false;
            }
            else
            {
                // Reads the price string from the purchasing product's metadata, already localized
                // by the store.
                costAmount.text = IAPStoreManager.Instance.GetProduct(data.gameData.productId).metadata.localizedPriceString;
            }


            packData = data;
            PopulateContents();
        }

        /// <summary>
        /// Unsubscribes in case the item is destroyed during a purchase; the Exists check avoids
        /// reaching a manager that has already gone.
        /// </summary>
        void OnDestroy()
        {
            if (IAPStoreManager.Exists)
            {
                IAPStoreManager.Instance.PurchaseSuccess -= OnPurchaseSuccess;
                IAPStoreManager.Instance.PurchaseFail -= OnPurchaseFail;
            }
        }

        void PopulateContents()
        {
            int numDescriptors = 0;

            // Descriptors are built only when the pack has no description: one line per crate
            // tooltip and one per reward item. When there is a description, it is shown instead
            // and the contents root stays hidden.
            if (string.IsNullOrEmpty(packData.viewData.description))
            {
                for (int i = 0; i < packData.gameData.crates.Count; i++)
                {
                    string s = packData.gameData.crates[i].GetToolTipText();

                    var item = CreateDescriptor();
                    item.Init(s);
                    ++numDescriptors;
                }

                for (int j = 0; j < packData.gameData.rewards.Count; j++)
                {
                    var item = CreateDescriptor();
                    item.Init(packData.gameData.rewards[j]);
                    ++numDescriptors;
                }
            }

            contentRoot.gameObject.SetActive(numDescriptors > 0);

            if (!string.IsNullOrEmpty(packData.viewData.description))
            {
                var desc = $"{packData.viewData.description.Localize_Get()}";
                packDescription.text = desc;
                packDescription.gameObject.SetActive(true);
            }
            else
            {
                packDescription.gameObject.SetActive(false);
            }
        }

        private StoreFeaturedPackContent CreateDescriptor()
        {
            // Instantiates the registered template under contentTransform and returns its content
            // component.
            var go = TemplateHelper.Instantiate(contentTemplate, contentTransform);
            var descriptor = go.GetComponent<StoreFeaturedPackContent>();
            return descriptor;
        }

        private void Update()
        {
            // Checked every frame, so the countdown keeps updating and stops once the subscription
            // is no longer active.
            if (packData.gameData.subscriptions != null && packData.gameData.subscriptions.Count > 0 && AccountManager.Current.subscription.IsActive())
            {
                UpdateSubscription();
            }
        }

        private void UpdateSubscription()
        {
            string result = string.Empty;

            UDateTime now = PlayerTime.Now;
            UDateTime expiry = AccountManager.Current.subscription.expiry;
            // The time left is worked out first but is used only while the expiry is still ahead.
            TimeSpan diff = TimeSpan.FromMilliseconds(expiry.Milliseconds - now.Milliseconds);

            if ((long) now < (long) expiry)
            {
                if (purchaseButton.interactable)
                {
                    purchaseButton.interactable = false;
                }
                // More than four days shows the day count, e.g. 12 days as "12". One to four days
                // shows days and hours, such as "2d 5h". Under a day shows hh:mm:ss.
                if (diff.Days > 4)
                {
                    result = "SUBSCRIPTION_EXPIRES".Localize_Get() + " " + diff.ToString("dd") + " " + "DAYS".Localize_Get();
                }
                else if (diff.Days >= 1)
                {
                    result = $"{"SUBSCRIPTION_EXPIRES".Localize_Get()} {diff:%d}d {diff:%h}h";
                }
                else
                {
                    result = $"{"SUBSCRIPTION_EXPIRES".Localize_Get()} {diff.ToString(@"hh\:mm\:ss")}";
                }
            }

            // After expiry the result stays empty, which clears the cost text.
            costAmount.text = result;
        }

        public void Purchase()
        {
            IAPStoreManager.Instance.PurchaseSuccess += OnPurchaseSuccess;
            IAPStoreManager.Instance.PurchaseFail += OnPurchaseFail;

            if (IAPStoreManager.Exists)
            {
                IAPStoreManager.Instance.Purchase(packData.gameData.productId);
            }
        }

        public void ConfirmPurchase()
        {
            ConfirmPopup();
        }

        private void ConfirmPopup()
        {
            ConfirmationPopupState confirmationPopupState = new ConfirmationPopupState(Currency.Gold, 1000, "CONFIRM_PURCHASE");

            // Purchase runs only if the player confirms the popup.
            confirmationPopupState.OnConfirm += x => { Purchase(); };
            PopupManager.Instance.PushPopup(confirmationPopupState);
        }


        private void OnPurchaseSuccess(string productId)
        {
            // Both handlers are removed whichever one fires, so each purchase attempt leaves no
            // listener behind.
            IAPStoreManager.Instance.PurchaseSuccess -= OnPurchaseSuccess;
            IAPStoreManager.Instance.PurchaseFail -= OnPurchaseFail;

            var isPurchased = false;

            // Currently all our store items are characters only so this will return true for them
            for (int i = 0; i < packData.gameData.unlockedCharacters.Count; i++)
            {
                var id = packData.gameData.unlockedCharacters[i].gameData.characterId;

                // Don't bother checking for available tokens they already have the player
                if (AccountManager.Current.Characters.ContainsKey(id) && AccountManager.Current.Characters[id].unlocked ||
                    AccountManager.Current.Characters.ContainsKey(id) && AccountManager.Current.CanUnlockCharacter(id))
                {
                    isPurchased = true;
                }
                else
                {
                    isPurchased = false;
                }
            }

            // A purchased result disables the button so the pack cannot be bought again from this
            // item.
            if (isPurchased)
            {
                purchaseButton.interactable = false;
            }
        }

        private void OnPurchaseFail(string productId)
        {
            IAPStoreManager.Instance.PurchaseSuccess -= OnPurchaseSuccess;
            IAPStoreManager.Instance.PurchaseFail -= OnPurchaseFail;
        }
    }
}
