/*
 * Registers the credits popup under its key and carries no data.
 */
using DalleNia.UI.Popups.States;

namespace DalleNia.UI.Popups.States

{
    [RegisterPopup("credits_popup")]
    public class CreditsPopupState : PopupState
    {
        public CreditsPopupState()
        {
        }
    }
}
