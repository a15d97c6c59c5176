/*
 * Fills the currency pack confirmation popup from the pack held in its state and hands the
 * player's confirmation back through that state. Init reads the pack's name, icon, rewards and
 * price into the UI. Purchase only raises the state's confirm event and closes, so the transaction
 * itself belongs to whoever subscribed to that event.
 */
using Localization;
using DalleNia.UI.Popups.States;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
    public class StoreConfirmCurrencyPurchase : PopupBehaviour<StoreConfirmCurrencyPurchaseState>
    {
        public Image image;
        public Image paymentIcon;

        public TextMeshProUGUI cost;
        public TextMeshProUGUI itemName;
        public TextMeshProUGUI rewardAmount;

        public Button purchaseButton;


        private CurrencyPackStatic currencyPackStatic;

        [SerializeField] private CurrencySpriteDict currencySprites;

        public bool Collected { get; private set; }

        public override void Init(StoreConfirmCurrencyPurchaseState state)
        {
            base.Init(state);

            currencyPackStatic = state.currencyPackStatic;

            var name = currencyPackStatic.viewData.name.Localize_Get();

            if (currencyPackStatic.viewData.icon != null && currencyPackStatic.viewData.icon.isNotNull())
            {
                // The icon comes from the cache asynchronously, so the image may change after Init
                // returns.
                DalleNiaCaching.icons.Get(currencyPackStatic.viewData.icon).Then(delegate(Sprite spr){ image.sprite = spr; });
            }


            itemName.text = name;

            int rewardAmountTotal = 0;
            string rewardName = string.Empty;

            // Amounts from all reward entries are added up, but the name comes from the last
            // entry: rewards of 100 and 50 show as 150 with the second reward's name.
            for (int i = 0; i < currencyPackStatic.gameData.rewards.Count; i++)
            {
                rewardAmountTotal += currencyPackStatic.gameData.rewards[i].amount;
                rewardName =  currencyPackStatic.gameData.rewards[i].reward.viewData.name;
            }

            rewardAmount.text = $"{ClientUtils.Format(rewardAmountTotal)} {rewardName.Localize_Get()}";

            paymentIcon.sprite = currencySprites[currencyPackStatic.gameData.payment];
            cost.text = ClientUtils.Format(currencyPackStatic.gameData.amount);
        }


        public void Purchase()
        {
            // Disabling the button before raising the event stops further clicks from reaching it.
            purchaseButton.enabled = false;
            State.Confirm();
            Close();
        }

        private void InsufficientFunds()
        {
            PopupManager.ShowInsufficientCurrencyPopup(currencyPackStatic.gameData.payment);
        }
    }
}
