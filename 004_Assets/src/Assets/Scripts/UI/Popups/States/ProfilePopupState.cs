/*
 * State for the profile popup, registered as "profile_popup", holding the tab to open on, which is
 * bio unless another is given.
 */
using UnityEngine;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("profile_popup")]
    public class ProfilePopupState : PopupState
    {
        public enum TabId
        {
            BIO,
            AVATAR,
            FRAME,
        }

        public ProfilePopupState(TabId tab = TabId.BIO)
        {
            Tab = tab;
        }

        public TabId Tab { get; private set; }
    }
}
