/*
 * Shows a popup with a title, a description and a continue button label taken from its state
 * object. The state type registers the popup under the key "notification_popup".
 */
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using System;
using UnityEngine;
using Localization;
using TMPro;

namespace DalleNia.UI.Popups
{
    public class NotificationPopup : PopupBehaviour<NotificationPopupState>
    {
        [SerializeField]
        TMP_Text titleLabel;

        [SerializeField]
        TMP_Text descriptionLabel;

        [SerializeField]
        TMP_Text continueButtonLabel;

        public override void Init(NotificationPopupState state)
        {
            base.Init(state);

            titleLabel.text = state.Title;
            descriptionLabel.text = state.Description;

            // A missing or empty continue text falls back to the localized "BUTTON_OK" string.
            if (!String.IsNullOrEmpty(state.ContinueText)) {
                continueButtonLabel.text = state.ContinueText;
            } else {
                continueButtonLabel.text = MTFLocalizationManagerStringExtensions.Localize_Get("BUTTON_OK");
            }

            // Forces the first LayoutGroup found in the children to recalculate now, so the new
            // text sizes apply in this frame.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponentInChildren<UnityEngine.UI.LayoutGroup>().transform as RectTransform);
        }
    }
}

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("notification_popup")]
    public class NotificationPopupState : PopupState
    {
        public LocalizedString Title { get; private set; }

        public LocalizedString Description { get; private set; }

        public LocalizedString ContinueText { get; private set; }

        /// <summary>
        /// If continueText is left out, it stays null, and the popup shows the default OK label.
        /// </summary>
        public NotificationPopupState(LocalizedString title, LocalizedString description, LocalizedString continueText = null)
        {
            Title = title;
            Description = description;
            ContinueText = continueText;
        }

    }
}
