/*
 * Popup state for the inbox, registered as "inbox_popup".
 */
namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("inbox_popup")]
    public class InboxPopupState : PopupState
    {
        public InboxPopupState()
        {
        }
    }
}
