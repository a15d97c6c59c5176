/*
 * Shows a yes/no confirmation or a purchase confirmation, driven by a ConfirmationPopupState.
 * Awake caches the button text components and sets default yes/no text. Init then chooses which
 * buttons, title, description and price are visible from the state's Type and strings. The confirm
 * and cancel handlers notify the state before closing the popup.
 */
using System;
using RSG;
using DalleNia.Meta;
using DalleNia.Shared;
using DalleNia.UI.Popups.States;
using DalleNia.UI.Widgets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable Currency-to-Sprite map, so currency icons can be assigned in the inspector.
/// </summary>
[System.Serializable]
public class CurrencySpriteDict : UnityCommon.Util.UDictionary<Currency, Sprite> {

}

namespace DalleNia.UI.Popups {
    public class ConfirmationPopup : PopupBehaviour<ConfirmationPopupState> {
        [SerializeField]
        CurrencySpriteDict currencySprites;
        
        [SerializeField] Button okBtn;
        [SerializeField] Button cancelBtn;
        [SerializeField] Button purchaseBtn;
        [SerializeField] Button closeBtn;
        [SerializeField] TextMeshProUGUI titleText;
        [SerializeField] TextMeshProUGUI descriptionText;
        [SerializeField] TextMeshProUGUI amountText;
        [SerializeField] Image currencyIcon;

        private TextMeshProUGUI okText;
        private TextMeshProUGUI cancelText;

        private void Awake() {
            okText = okBtn.GetComponentInChildren<TextMeshProUGUI>();
            cancelText = cancelBtn.GetComponentInChildren<TextMeshProUGUI>();
            // Replaces the serialized amountText with the text inside the purchase button.
            amountText = purchaseBtn.GetComponentInChildren<TextMeshProUGUI>();
            
            SetConfirmButtonText("MENU_YES");
            SetCancelButtonText("MENU_NO");   
        }

        public override void Init(ConfirmationPopupState state)
        {
            base.Init(state);

            // Currency icon and amount are filled in only for purchase popups.
            if (state.Type == ConfirmationPopupState.PopupType.CONFIRM_PURCHASE) {
                currencyIcon.sprite = currencySprites[state.Currency];
                amountText.text = state.Amount.ToString();
            }
            
            // CONFIRM shows ok and cancel; CONFIRM_PURCHASE shows purchase and close instead.
            okBtn.gameObject.SetActive(state.Type != ConfirmationPopupState.PopupType.CONFIRM_PURCHASE);
            cancelBtn.gameObject.SetActive(state.Type == ConfirmationPopupState.PopupType.CONFIRM);
            purchaseBtn.gameObject.SetActive(state.Type == ConfirmationPopupState.PopupType.CONFIRM_PURCHASE);
            closeBtn.gameObject.SetActive(state.Type == ConfirmationPopupState.PopupType.CONFIRM_PURCHASE);

            titleText.gameObject.SetActive(!string.IsNullOrEmpty(state.Title));
            if (titleText.gameObject.activeSelf) {
                titleText.text = state.Title;
            }

            descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(state.Description));
            if (descriptionText.gameObject.activeSelf) {
                descriptionText.text = state.Description;
            }

            // An empty custom text leaves whatever the button already shows, such as the Awake
            // defaults.
            if (!string.IsNullOrEmpty(state.ConfirmButtonText)) {
                SetConfirmButtonText(state.ConfirmButtonText);
            }
            if (!string.IsNullOrEmpty(state.CancelButtonText)) {
                SetCancelButtonText(state.CancelButtonText);
            }
            
            // Rebuilds the first LayoutGroup in the children right away, so shown or hidden
            // elements and new text are laid out this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponentInChildren<LayoutGroup>().transform as RectTransform);
        }
        
        public void SetConfirmButtonText(LocalizedString text) {
            okText.text = text;
        }

        public void SetCancelButtonText(LocalizedString text) {
            cancelText.text = text;
        }

        #region Button Listeners
        /// <summary>
        /// The state's listeners run before the popup closes.
        /// </summary>
        public void OnConfirm_Click() {
            State.Confirm();
            Close();
        }

        public void OnCancel_Click() {
            State.Cancel();
            Close();
        }
        #endregion
    }
}
