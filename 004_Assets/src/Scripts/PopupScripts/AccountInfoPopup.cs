/*
 * Shows support details as localized lines: account name, level, user ID and client version. The
 * ID gets an underscore and the environment name appended whenever an environment is set. If no
 * account is loaded when the popup opens, a coroutine redraws the text every second with "???"
 * placeholders until an account appears, then draws the real values. Support hands off to the auth
 * plugin's support call.
 */
using Ninject;
using DalleNia.UI.Popups.States;
using System.Text;
using UnityEngine.UI.Extensions;
using System.Collections;
using UnityEngine;
using TMPro;
using Localization;
using System.Collections.Generic;

namespace DalleNia.UI.Popups
{
    public class AccountInfoPopup : PopupBehaviour<AccountInfoPopupState>
    {
        [SerializeField]
        private TMP_Text descriptionText;

        public override void Init(AccountInfoPopupState state)
        {
            base.Init(state);
            // With an account present the text is drawn once. Otherwise polling starts so the
            // placeholders are replaced later.
            bool accountisActive = AccountManager.Current != null;
            if (accountisActive) {
                UpdateLabel();
            } else {
                StartCoroutine(UpdateLabelCo());
            }
        }

        private void UpdateLabel()
        {
            StringBuilder builder = new StringBuilder();
            bool accountisActive = AccountManager.Current != null;
            // Each field falls back to "???" when no account is loaded. The version line does not
            // depend on the account.
            builder.AppendLine((string)new LocalizedString("SUPPORT_NAME_LABEL", new object[] { accountisActive ? AccountManager.Current.name.ToString() : "???" }));
            builder.AppendLine((string)new LocalizedString("SUPPORT_LEVEL_LABEL", new object[] { accountisActive ? AccountManager.Current.level.ToString() : "???" }));
            builder.AppendLine((string)new LocalizedString("SUPPORT_ID_LABEL", new object[] { (accountisActive ? AccountManager.UserBBBID : "???") + (!string.IsNullOrEmpty(ServerSettings.environment) ? "_" + ServerSettings.environment : string.Empty) }));
            builder.AppendLine((string)new LocalizedString("SUPPORT_VERSION_LABEL", new object[] { ClientUtils.GetVersionString() }));
            descriptionText.gameObject.SetActive(true);
            descriptionText.text = builder.ToString();
        }

        IEnumerator UpdateLabelCo()
        {

            // The do-while draws the placeholders at least once before the first wait. The call
            // after the loop draws the real values once Current is set.
            do {
                UpdateLabel();
                yield return new WaitForSeconds(1f);
            } while (AccountManager.Current == null);
            UpdateLabel();


        }

        public void FAQ()
        {
        }

        public void Support()
        {
            AuthClientPlugin.Instance.GetSupport();
        }
    }
}
