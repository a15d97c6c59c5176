/*
 * Holds the data for a confirmation popup, registered under the "confirmation_popup" key. It also
 * raises the confirm or cancel events that the popup's button handlers trigger.
 */
using System;
using DalleNia.Shared;

namespace DalleNia.UI.Popups.States {
    [RegisterPopup("confirmation_popup")]
    public class ConfirmationPopupState : PopupState {
        public enum PopupType {
            CONFIRM,
            CONFIRM_PURCHASE,
        }
        
        /// <summary>
        /// Type is left at its default, CONFIRM, the first enum member.
        /// </summary>
        public ConfirmationPopupState(string title = null, string description = null) {
            Title = title;
            Description = description;
        }

        /// <summary>
        /// Purchase variant: it reuses the title and description constructor, then sets the type,
        /// currency and price.
        /// </summary>
        public ConfirmationPopupState(Currency currency, int amount, string title = null, 
                                      string description = null) : this(title, description) {
            Type = PopupType.CONFIRM_PURCHASE;
            Currency = currency;
            Amount = amount;
        }

        public event Action<PopupState> OnConfirm;
        public event Action<PopupState> OnCancel;
        
        public PopupType Type { get; set; }
        public LocalizedString Title { get; set; }
        public LocalizedString Description { get; set; }
        public int Amount { get; set; }
        public Currency Currency { get; set; }
        public LocalizedString ConfirmButtonText { get; set; }
        public LocalizedString CancelButtonText { get; set; }

        /// <summary>
        /// Passes this state to subscribers; with no subscribers nothing happens.
        /// </summary>
        public void Confirm() {
            OnConfirm?.Invoke(this);
        }

        public void Cancel() {
            OnCancel?.Invoke(this);
        }
    }
}
