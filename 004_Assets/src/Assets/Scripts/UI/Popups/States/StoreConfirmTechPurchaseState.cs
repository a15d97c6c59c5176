/*
 * Carries the daily deal that the tech purchase confirmation popup reads when it initialises; the
 * deal is fixed at construction.
 */
using DalleNia.Shared;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("confirm_tech_purchase_popup")]
    public class StoreConfirmTechPurchaseState : PopupState
    {
        public StoreConfirmTechPurchaseState(Shared.DailyDeal dailyDeal)
        {
            DailyDeal = dailyDeal;
        }

        public DailyDeal DailyDeal { get; protected set; }
    }
}
