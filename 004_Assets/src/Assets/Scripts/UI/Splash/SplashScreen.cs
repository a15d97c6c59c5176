/*
 * Drives the splash UI: Awake shows the client version and clears the status, the support text and
 * the progress bar. Other code then calls in to report loading progress, show the support id, open
 * the privacy policy, switch accounts or show account details.
 */
using DG.Tweening;
using Localization;
using System;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using DalleNia.UI.Popups.States;
using DalleNia.UI;

using C = TMPro;

namespace DalleNia
{
    public class SplashScreen: SingletonBehaviour<SplashScreen>
    {
        public C.TMP_Text statusLabel;
        public C.TMP_Text versionLabel;
        public C.TMP_Text supportLabel;
        public Image progressBar;
        public GameObject status;

        public Button loginButton;
        public Button switchAccountButton;

        public GameObject accountInfoPopupPrefab;

        [SerializeField, Localization.MTFKey(typeof(string))]
        private string privacyPolicyUrl;
        private static Action biz;

        private void Awake()
        {
            string text = string.Empty;
            text = ClientVersion.GetClientVersionString();
            versionLabel.text = text;
            statusLabel.text = string.Empty;
            supportLabel.text = string.Empty;
            progressBar.fillAmount = 0;
        }

        public void UpdateSupportLabel()
        {
            // Shows the user id, followed by "_" and the environment when ServerSettings has one;
            // with env "qa" it reads id_qa.
            supportLabel.text = AccountManager.UserBBBID + (!String.IsNullOrEmpty(ServerSettings.environment) ? "_" + ServerSettings.environment : string.Empty);
        }

        /// <summary>
        /// A denominator of 0 or less updates only the text. Otherwise 3 of 4 gives 0.75, which is
        /// tweened over 0.25 s when above the current fill and set at once when not; 5 of 4 clamps
        /// to 1.
        /// </summary>
        public void DoStatusUpdate(string text, float numerator = 0, float denominator = 0)
        {
            statusLabel.text = text;
            if (denominator > 0)
            {
                float percentage = Mathf.Clamp01(numerator / denominator);
                if (percentage > progressBar.fillAmount)
                {
                    progressBar.DOFillAmount(percentage, .25f);
                }
                else
                {
                    progressBar.fillAmount = percentage;
                }
            }
        }

        public void PrivacyPolicy()
        {
            // privacyPolicyUrl holds a localization key, and the localized text is the URL that
            // gets opened.
            Application.OpenURL(MTFLocalizationManagerStringExtensions.Localize_Get(privacyPolicyUrl));
        }

        public void ShowSwitchAccount()
        {
            switchAccountButton.gameObject.SetActive(true);
        }

        public void SwitchAccount()
        {
            // Logs out first, then resets with a callback that unloads unused resources and clears
            // the cache.
            AuthClientPlugin.Instance.Logout();

            // Resource unload and cache clear to combat terrible android memory
            // Resources.UnloadUnusedAssets() "Clears loaded sprite textures within Assets folder" https://docs.unity3d.com/ScriptReference/Resources.UnloadUnusedAssets.html
            // DalleNiaCaching.ClearAllCache "Clear all cache so that it won't take up memory."

            ResetHelper.Reset("Empty", "startup", () =>
            {
                Resources.UnloadUnusedAssets();
                DalleNiaCaching.ClearAllCache();
            });
        }

        public void ShowAccountDetails()
        {
            // The prefab is activated before it is handed to PopupManager together with a new
            // AccountInfoPopupState.
            accountInfoPopupPrefab.gameObject.SetActive(true);
            PopupManager.Instance.PushPopup(new AccountInfoPopupState(), accountInfoPopupPrefab);
        }
    }
}
