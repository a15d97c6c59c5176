/*
 * Options popup with music and SFX toggles, performance tabs, a version label, support, privacy,
 * credits and social links, and an account overlay. Each toggle or link action except the social
 * ones logs an "option_select" metric with one field. Init syncs the tabs and toggles with stored
 * settings, starts loading cross-promo data, and runs a coroutine that slides the social buttons
 * in one after another. The last button, the cross-promo one, slides in only once that data is
 * ready. Account subscribes to three auth plugin events, and OnFinished removes all three.
 */
using Localization;
using RSG;
using DalleNia.UI.Popups.States;
using System.Collections;
using TMPro;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace DalleNia.UI.Popups
{
    public class OptionsPopup : PopupBehaviour<OptionsPopupState>
    {
        public Image musicButtonBacking;
        public Image sfxButtonBacking;

        public Sprite toggleActiveSprite;

        public LayoutGroup socialButtonsHolder;


        [SerializeField]
        private TMP_Text versionLabel;

        [SerializeField]
        private UITabGroup performanceTabs;

        private bool userLoggedOut;

        private void Awake()
        {
            // Registered in Awake so tab clicks change the account's performance setting for the
            // whole life of the popup.
            performanceTabs.OnTabSelected += PerformanceTabs_OnTabSelected;
        }

        private void PerformanceTabs_OnTabSelected(UITab tab)
        {
            AccountManager.Current.ChangePerformanceSetting((tab as PerformanceTab).setting);
        }

        public override void Init(OptionsPopupState state)
        {
            // Selects the tab whose setting equals the stored one, so the group reflects the
            // current value.
            foreach (PerformanceTab performanceTab in performanceTabs.GetTabs())
            {
                if (performanceTab.setting == AccountManager.Current.performance)
                {
                    performanceTabs.SelectTab(performanceTab);
                }
            }

            base.Init(state);

            versionLabel.text = ClientUtils.GetVersionString();

            // Loading starts here, so the coroutine's later wait on IsReady has data to wait for.
            DaltaRel.CPConfig.Instance.LoadCrossPromo();

            UpdateToggles();

            StartCoroutine(AnimateSocialButtonsCo());
        }

        /// <summary>
        /// Builds a paused, staggered slide-in for the social buttons. The layout is rebuilt first
        /// so the buttons' positions are final, then the layout group is disabled so it cannot snap
        /// buttons back while they are offset. Each button's tween target is its resting x, read
        /// before the button is moved 250 units left.
        /// </summary>
        private IEnumerator AnimateSocialButtonsCo()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(socialButtonsHolder.transform as RectTransform);

            socialButtonsHolder.enabled = false;

            DaltaRel.CPConfig.Instance.ShowCrossPromo();

            var socialButtons = socialButtonsHolder.GetComponentsInChildren<Button>();
            // The last Button child is taken as the cross-promo one, so the holder needs at least
            // one Button.
            Button crosspromoButton = socialButtons[socialButtons.Length-1];
            var cpButtonXPos = crosspromoButton.transform.localPosition.x;

            Sequence anim = DOTween.Sequence();

            int i = 0;
            foreach (Button button in socialButtons)
            {
                if (button == crosspromoButton)
                {
                    button.transform.localPosition = new Vector2(button.transform.localPosition.x - 250, button.transform.localPosition.y);
                    continue;
                }
                Tweener tween = button.transform.DOLocalMoveX(button.transform.localPosition.x, 0.25f).SetEase(Ease.OutQuad);
                // Staggered start times: buttons 0, 1 and 2 start at 0, 0.15 and 0.30 s, each
                // moving for 0.25 s, so three buttons finish at 0.55 s.
                if (i == 0)
                {
                    anim.Append(tween);
                }
                else
                {
                    anim.Insert(0.15f * i, tween);
                }

                button.transform.localPosition = new Vector2(button.transform.localPosition.x - 250, button.transform.localPosition.y);
                i++;
            }

            // Paused so the slide waits out the 0.65 s delay below instead of starting on the next
            // update.
            anim.Pause();

            yield return new WaitForSeconds(0.65f);

            anim.Play();

            yield return anim.WaitForCompletion();

            //wait until crosspromoData is loaded fully
            yield return new WaitUntil(() => DaltaRel.CPConfig.Instance.IsReady == true);

            // The cross-promo button returns to the x saved before it was offset, only after the
            // others finish and the data is ready.
            crosspromoButton.transform.DOLocalMoveX(cpButtonXPos, 0.25f).SetEase(Ease.OutQuad);
        }

        public override void Close()
        {
            base.Close();

            // A CanvasGroup is added so the whole button row can fade out over 0.2 s.
            CanvasGroup canvasGroup = socialButtonsHolder.gameObject.AddComponent<CanvasGroup>();
            canvasGroup.DOFade(0f, 0.2f);
        }

        private void UpdateToggles()
        {
            // Setting overrideSprite to null makes the Image fall back to its own sprite, which is
            // the off look.
            musicButtonBacking.overrideSprite = UnityCommon.Singleton.SingletonBehaviour<AudioManager>.Instance.MusicEnabled ? toggleActiveSprite : null;
            sfxButtonBacking.overrideSprite = UnityCommon.Singleton.SingletonBehaviour<AudioManager>.Instance.SFXEnabled ? toggleActiveSprite : null;
        }

        public void ToggleMusic()
        {
            UnityCommon.Singleton.SingletonBehaviour<AudioManager>.Instance.MusicEnabled = !UnityCommon.Singleton.SingletonBehaviour<AudioManager>.Instance.MusicEnabled;

            UpdateToggles();

            RentaLia.BI.Metrics.LogEvent("option_select", new
            {
                toggle_music = UnityCommon.Singleton.SingletonBehaviour<AudioManager>.Instance.MusicEnabled
            });
        }

        public void ToggleSFX()
        {
            UnityCommon.Singleton.SingletonBehaviour<AudioManager>.Instance.SFXEnabled = !UnityCommon.Singleton.SingletonBehaviour<AudioManager>.Instance.SFXEnabled;

            UpdateToggles();

            RentaLia.BI.Metrics.LogEvent("option_select", new
            {
                toggle_sfx = UnityCommon.Singleton.SingletonBehaviour<AudioManager>.Instance.SFXEnabled
            });
        }

        public void Support()
        {
            AuthClientPlugin.Instance.GetSupport();

            RentaLia.BI.Metrics.LogEvent("option_select", new
            {
                get_support = true
            });
        }

        public void PrivacyPolicy()
        {
            Application.OpenURL("PRIVACY_POLICY_URL".Localize_Get());

            RentaLia.BI.Metrics.LogEvent("option_select", new
            {
                privacy_policy = true
            });
        }

        public void Credits()
        {
            UnityCommon.Singleton.SingletonBehaviour<PopupManager>.Instance.PushPopup(new CreditsPopupState());

            RentaLia.BI.Metrics.LogEvent("option_select", new
            {
                credits = true,
            });
        }

        public void OpenFacebook()
        {
            Application.OpenURL("FACEBOOK_URL".Localize_Get());
        }

        public void OpenTwitter()
        {
            Application.OpenURL("TWITTER_URL".Localize_Get());
        }

        public void OpenInstagram()
        {
            Application.OpenURL("INSTAGRAM_URL".Localize_Get());
        }

        public void OnLoginSuccess(AuthClientLoginData loginData)
        {
            userLoggedOut = false;
        }

        public void OnLogout()
        {
            userLoggedOut = true;
        }

        /// <summary>
        /// Detaches all three handlers attached in Account, so repeated Account calls don't stack
        /// them as long as each session finishes.
        /// </summary>
        public void OnFinished()
        {
            AuthClientPlugin.Instance.OnLoginSuccess -= OnLoginSuccess;
            AuthClientPlugin.Instance.OnLogout -= OnLogout;
            AuthClientPlugin.Instance.OnFinished -= OnFinished;
        }

        public void Account()
        {
            // Cleared before the overlay opens; OnLogout sets it if the user logs out in the
            // overlay.
            userLoggedOut = false;

            AuthClientPlugin.Instance.OnLoginSuccess += OnLoginSuccess;
            AuthClientPlugin.Instance.OnLogout += OnLogout;
            AuthClientPlugin.Instance.OnFinished += OnFinished;

            AuthClientPlugin.Instance.ShowOverlay();
        }
    }
}
