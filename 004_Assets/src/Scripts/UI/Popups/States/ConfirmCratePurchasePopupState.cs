/*
 * Popup state registered under the confirm_crate_purchase_popup key that carries the crate the
 * purchase popup shows and buys.
 */
using DalleNia.UI.Popups.States;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("confirm_crate_purchase_popup")]
    public class ConfirmCratePurchasePopupState : PopupState
    {
        
        public ConfirmCratePurchasePopupState(PurchasableCrateStatic crate)
        {
            Crate = crate;
        }

        public PurchasableCrateStatic Crate { get; private set; }
    }
}
