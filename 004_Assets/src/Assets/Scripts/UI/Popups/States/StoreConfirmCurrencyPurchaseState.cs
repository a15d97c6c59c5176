/*
 * Holds the currency pack that the currency purchase confirmation popup shows, and passes the
 * player's confirm or cancel choice back as events that carry this state.
 */
using System;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("confirm_currency_purchase_popup")]
    public class StoreConfirmCurrencyPurchaseState : PopupState
    {
        public StoreConfirmCurrencyPurchaseState(CurrencyPackStatic currencyPackStatic)
        {
            this.currencyPackStatic = currencyPackStatic;
        }
        public CurrencyPackStatic currencyPackStatic { get; protected set; }
        public event Action<PopupState> OnConfirm;
        public void Confirm()
        {
            // With no subscriber attached, confirming does nothing; Cancel behaves the same way.
            if (OnConfirm == null) return;
            OnConfirm(this);
        }

     

        public void Cancel()
        {
            if (OnCancel == null) return;
            OnCancel(this);
        }

        public event Action<PopupState> OnCancel;
    }

}
