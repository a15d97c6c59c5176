/*
 * Registers the daily login popup under its key and carries no data.
 */
using DalleNia.UI.Popups.States;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("daily_login_popup")]
    public class DailyRewardsPopupState : PopupState
    {
        public DailyRewardsPopupState()
        {
        }
    }
}
