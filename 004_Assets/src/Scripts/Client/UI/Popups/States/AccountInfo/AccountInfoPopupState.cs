/*
 * A state with no data, registered under the key for the account info popup.
 */
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("account_info_popup")]
    public class AccountInfoPopupState : PopupState
    {
    }
}
