/*
 * Runs the game's UI shell across scene changes. LoadScene runs one coroutine at a time: it closes
 * the loading screen and loads the target scene, plus an additive CombatScene for battle scenes.
 * It then switches into menu, loot or battle presentation, reopens the loading screen and
 * broadcasts SceneLoadedEvent. The mode methods toggle the shared canvas, player bar, backing and
 * navigation bar and pick an audio mixer snapshot. Awake wires menu-change events to a
 * return-to-main-menu back action and wires the purchase callbacks; OnDestroy removes those
 * subscriptions, and Escape in Update routes to the back-button helper.
 */
using UnityEngine;
using System.Collections;
using RSG;
using DalleNia.UI.Menus;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using UnityEngine.UI;
using System;
using Sirenix.OdinInspector;
using UnityEngine.Audio;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using System.Linq;
using DalleNia.Events;
using UnityCommon.Singleton;
using UnityEngine.Events;
using DalleNia.UI.Menus.States;
using DLC;
using DalleNia.UI.Dialogs;

namespace DalleNia.UI
{
    public class UIManager : SingletonBehaviour<UIManager>
    {
        public Canvas mainCanvas;
        public Canvas tutorialCanvas;

        public PlayerBar playerBar;
        public NavBar navigationBar;
        public GameObject backing;
        public DialogManager dialogManager;

        [SerializeField]
        private MenuManager menuManager;

        /// <summary>
        /// Static shortcut that reads the field through the singleton instance, so it depends on
        /// that instance being available.
        /// </summary>
        public static MenuManager MenuManager
        {
            get { return SingletonBehaviour<UIManager>.Instance.menuManager; }
        }

        public Button settings;

        [Space]
        [SerializeField]
        private AudioClip menuMusic;

        /// <summary>
        /// Filled asynchronously by LoadCards: an entry appears only once its texture promise
        /// resolves, so a lookup made right after LoadCards returns may not find it yet.
        /// </summary>
        private Dictionary<AbilityId, Sprite> cardSprites = new Dictionary<AbilityId, Sprite>();

        [Space]
        public AudioMixerSnapshot battleFightingSnapShot;
        public AudioMixerSnapshot battleMovementSnapshot;
        public AudioMixerSnapshot lootRoomSnapShot;
        public AudioMixerSnapshot mainMenuSnapshot;

        [SerializeField]
        private GameObject dynorePrefab;
        [SerializeField]
        private GameObject circuitPrefab;
        [SerializeField]
        private GameObject advTokenPrefab;

        /// <summary>
        /// Set for the whole of LoadSceneCo; while it is true, LoadScene drops new requests and
        /// Update ignores Escape.
        /// </summary>
        private bool transitioning;

        public bool Transitioning
        {
            get { return transitioning; }
        }

        public static BackButtonHelper BackButtonHelper
        {
            get { return SingletonBehaviour<UIManager>.Instance.backButtonHelper; }
        }
        private BackButtonHelper backButtonHelper = new BackButtonHelper();
        /// <summary>
        /// Kept as one delegate instance so that HandleMenuChange and OnDestroy pass the same
        /// object to Register and Unregister.
        /// </summary>
        private System.Action returnToMainMenuAction;

        [ShowInInspector]
        [SerializeField]
        private Camera tutorialCamera;
        /// <summary>
        /// When enabling, copies the UI camera's field of view and position first so the tutorial
        /// canvas, rendered by this camera at plane distance 10, is seen from the same viewpoint.
        /// Disabling only deactivates the camera object and leaves the canvas settings as they
        /// were.
        /// </summary>
        public void enableTutorialCamera(bool enable)
        {
            if (enable)
            {
                tutorialCamera.fieldOfView = SingletonBehaviour<UICamera>.Instance.Camera.fieldOfView;
                tutorialCamera.gameObject.transform.position = SingletonBehaviour<UICamera>.Instance.Camera.gameObject.transform.position;
                tutorialCanvas.worldCamera = tutorialCamera;
                tutorialCanvas.planeDistance = 10f;
            }

            tutorialCamera.gameObject.SetActive(enable);
        }

        /// <summary>
        /// Each subscription made here has a matching removal in OnDestroy.
        /// </summary>
        private void Awake()
        {
            this.returnToMainMenuAction = () =>
            {
                menuManager.StartMenu(new MainMenuState());
            };

            SingletonBehaviour<EventManager>.Instance.Subscribe<MenuChangedEvent>(HandleMenuChange);
            SingletonBehaviour<IAPStoreManager>.Instance.PurchaseSuccess += OnPurchaseSuccess;
            SingletonBehaviour<IAPStoreManager>.Instance.PurchaseFail += OnPurchaseFail;
        }

        /// <summary>
        /// Only TRANSITION_END is handled. The return action is removed first and then added back
        /// only when the new menu is not a MainMenuState, so the main menu is left without this
        /// back action.
        /// </summary>
        private void HandleMenuChange(MenuChangedEvent changeEvent)
        {
            switch (changeEvent.Event)
            {
                case MenuChangedEvent.EventType.TRANSITION_END:
                    BackButtonHelper.Unregister(returnToMainMenuAction);
                    if (!(changeEvent.Menu is MainMenuState))
                    {
                        BackButtonHelper.Register(returnToMainMenuAction, gameObject);
                    }
                    break;
            }
        }

        /// <summary>
        /// Each teardown step is guarded by Exists so that a singleton that is already gone is not
        /// touched.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (SingletonBehaviour<IAPStoreManager>.Exists)
            {
                SingletonBehaviour<IAPStoreManager>.Instance.PurchaseSuccess -= OnPurchaseSuccess;
                SingletonBehaviour<IAPStoreManager>.Instance.PurchaseFail -= OnPurchaseFail;
            }

            // BackButtonHelper is read through the UIManager singleton, hence this check rather
            // than a test on the field.
            if (SingletonBehaviour<UIManager>.Exists)
            {
                BackButtonHelper.Unregister(returnToMainMenuAction);
            }

            if (SingletonBehaviour<EventManager>.Exists)
            {
                SingletonBehaviour<EventManager>.Instance.Unsubscribe<MenuChangedEvent>(HandleMenuChange);
            }
        }

        // PROMISE-BASED.
        private IPromise BattleMode()
        {
            // Wraps the coroutine below in a promise. LoadSceneCo chains it after the additive
            // CombatScene load, so that promise resolves only after battle setup ends.
            Promise p = new Promise();

            StartCoroutine(BattleMode(p));

            return p;
        }
        /// <summary>
        /// Moves the mixer to the movement snapshot over one second and clears the menu. It then
        /// runs battle setup, hides the player bar and backing, and resolves p.
        /// </summary>
        private IEnumerator BattleMode(Promise p)
        {
            battleMovementSnapshot.TransitionTo(1f);

            menuManager.ClearMenu();

            // Misc Setup.
            if (GameManager_Local.Instance != null)
            {
                // Yielding on the nested coroutine waits for SetupCo to finish before the bars are
                // hidden and the promise resolves.
                yield return StartCoroutine(GameManager_Local.Instance.SetupCo());
            }
            playerBar.gameObject.SetActive(false);
            backing.gameObject.SetActive(false);

            p.Resolve();
        }

        /// <summary>
        /// Resumes the previous menu when the menu manager has history. Otherwise it starts in
        /// ArenaMenuState if an arena session is active and no opponent has been selected, and in
        /// MainMenuState in every other case. An active session that already has an opponent is
        /// forfeited before the main menu starts.
        /// </summary>
        public void MenuMode()
        {
            // fadeTime 0 starts the menu music without a fade.
            MusicManager.Instance.Play(new MusicManager.MusicClip(menuMusic, true) { fadeTime = 0f });

            mainMenuSnapshot.TransitionTo(1f);

            mainCanvas.gameObject.SetActive(true);
            playerBar.gameObject.SetActive(true);
            backing.gameObject.SetActive(true);
            navigationBar.gameObject.SetActive(true);

            if (MenuManager.HasHistory)
            {
                MenuManager.StartLastMenuState();
            }
            else
            {
                MenuState initialState = new MainMenuState();

                if (AccountManager.Current.HasActiveArenaSession())
                {
                    if (!AccountManager.Current.ArenaOpponentSelected())
                    {
                        initialState = new ArenaMenuState();
                    } else
                    {
                        AccountManager.Current.ForfeitArenaMission();
                    }
                }

                MenuManager.StartMenu(initialState);
            }

            // UpgradeAvailableEvent goes out only when rewards exist, and before the general
            // MenuModeEvent.
            if (AccountManager.Current.RewardsExist())
            {
                SingletonBehaviour<EventManager>.Instance.Send(new UpgradeAvailableEvent());
            }
            SingletonBehaviour<EventManager>.Instance.Send(new MenuModeEvent());
        }

        public void DialogMode()
        {
            mainCanvas.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only abilities with nonzero Energy() and a sprite are fetched, so the dictionary fills
        /// in completion order rather than array order.
        /// </summary>
        public void LoadCards()
        {
            AbilityStatic[] spawnableAbilities = SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities.Where(x => x.gameData.Energy() != 0).ToArray();

            foreach (AbilityStatic ability in spawnableAbilities)
            {
                if (ability.viewData.sprite != null)
                    DalleNiaCaching.cardTextures.Get(ability.viewData.sprite).Then((spr) => {
                        cardSprites.Add(ability.abilityId, spr);
                    });
            }
        }


        /// <summary>
        /// Unlike MenuMode, this hides the player bar and backing and leaves the navigation bar as
        /// LoadSceneCo set it, which is hidden.
        /// </summary>
        public void LootMode()
        {
            lootRoomSnapShot.TransitionTo(1f);

            menuManager.ClearMenu();

            mainCanvas.gameObject.SetActive(true);
            playerBar.gameObject.SetActive(false);
            backing.gameObject.SetActive(false);
        }

        /// <summary>
        /// A call made during a transition is dropped, not queued.
        /// </summary>
        public void LoadScene(string sceneName)
        {
            if (transitioning) return;

            StartCoroutine(LoadSceneCo(sceneName));
        }

        private IEnumerator LoadSceneCo(string sceneName)
        {
            transitioning = true;

            bool menuMode = true;

            MusicManager.Instance.Play(null);

            // The scene swap happens behind the closed loading screen; the same "load_scene" key
            // is passed to OpenDoor below.
            yield return new WaitForPromise(LoadingScreen.Instance.CloseDoor("load_scene"));

            mainCanvas.gameObject.SetActive(true);

            settings.gameObject.SetActive(false);
            navigationBar.gameObject.SetActive(false);

            List<IPromise> promises = new List<IPromise>();

            var loadingPromise = LoadScenePromise(sceneName, LoadSceneMode.Single);
            promises.Add(loadingPromise);

            // Every scene other than these three is treated as a battle: CombatScene is loaded
            // additively on top of it, followed by BattleMode. For example, "MainScene" waits on
            // one promise, while any level scene waits on two.
            if(sceneName != "MainScene" && sceneName != "Empty" && sceneName != "AwesomeLootScene")
            {
                // Defers the additive request by one frame after the Single load has been started.
                yield return null;

                var combatAdditivePromise = LoadScenePromise("CombatScene", LoadSceneMode.Additive)
                                            .Then(BattleMode);

                promises.Add(combatAdditivePromise);
            }

            // Promise.All resolves only once every listed load, including BattleMode for battles,
            // has resolved.
            yield return new WaitForPromise(Promise.All(promises));

            bool updateXP = false;

            // "Empty" takes the same path as "MainScene", so it also enters menu mode, refreshes
            // XP and shows settings.
            if (sceneName == "MainScene" || sceneName == "Empty")
            {
                MenuMode();
                updateXP = true;
                settings.gameObject.SetActive(true);
            }
            else if (sceneName == "AwesomeLootScene")
            {
                LootMode();
            }
            else
            {
                navigationBar.gameObject.SetActive(false);
                menuMode = false;

                // Without a GameManager_Local instance, a battle scene skips both the preload wait
                // and Init.
                if(GameManager_Local.Instance != null)
                {
                    // Battle initialisation waits until all of the GameManager's preload promises
                    // have resolved.
                    yield return new WaitForPromise(Promise.All(GameManager_Local.Instance.preloadPromises));

                    // In this case, the GameManager is the driver of loading this particular battle.
                    GameManager_Local.Instance.Init();
                }
            }

            // Makes the requested scene active, so objects created from now on go into it rather
            // than into the additive CombatScene.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
            yield return new WaitForPromise(LoadingScreen.Instance.OpenDoor("load_scene"));

            // menuMode is false only in the battle branch, so the canvas stays on for menu and
            // loot scenes.
            mainCanvas.gameObject.SetActive(menuMode);
            // Frees assets that are no longer referenced now that the old scene has been replaced.
            Resources.UnloadUnusedAssets();

            if (updateXP)
            {
                playerBar.UpdateXPBar();
            }

            // This same method is called in the menu so this is redundant but this makes it instantaneous, so that the menus don't see the information change.
            this.playerBar.UpdateAllCurrencies();

            // Cleared before SceneLoadedEvent is sent, so listeners of that event can start
            // another LoadScene.
            transitioning = false;

            SingletonBehaviour<EventManager>.Instance.Send(new SceneLoadedEvent(sceneName));
        }

        private IPromise LoadScenePromise(string sceneName, LoadSceneMode mode)
        {
            Promise p = new Promise();

            StartCoroutine(LoadScenePromiseAsync(sceneName, mode, p));

            return p;
        }

        /// <summary>
        /// Waits for the async load, then calls ResolveMixerGroup on each AudioSource under the
        /// scene's root objects. The call to GetComponentsInChildren does not pass includeInactive,
        /// so AudioSources on inactive objects are skipped.
        /// </summary>
        private IEnumerator LoadScenePromiseAsync(string sceneName, LoadSceneMode mode, Promise p)
        {
            yield return SceneManager.LoadSceneAsync(sceneName, mode);

            GameObject[] rootObjs = SceneManager.GetSceneByName(sceneName).GetRootGameObjects();

            foreach(GameObject rootObj in rootObjs)
            {
                foreach(AudioSource source in rootObj.GetComponentsInChildren<AudioSource>())
                {
                    ClientUtils.ResolveMixerGroup(source);
                }
            }

            p.Resolve();
        }

        public void ShowProfilePopup()
        {
            ProfilePopupState state = new ProfilePopupState(ProfilePopupState.TabId.BIO);
            SingletonBehaviour<PopupManager>.Instance.PushPopup(state);
        }

        public void ShowInboxPopup()
        {
            InboxPopupState state = new InboxPopupState();
            SingletonBehaviour<PopupManager>.Instance.PushPopup(state);
        }

        public void ShowOptionsPopup()
        {
            OptionsPopupState state = new OptionsPopupState();
            SingletonBehaviour<PopupManager>.Instance.PushPopup(state);
        }

        public void ShowAchievementPopup()
        {
            AchievementsPopupState state = new AchievementsPopupState(AchievementsPopupState.TabId.GOALS);
            SingletonBehaviour<PopupManager>.Instance.PushPopup(state);
        }

        public void ShowLoginRewardsPopup()
        {
            // The monthly reward type gets the monthly popup, and any other type falls through to
            // the daily popup.
            PopupState state = null;

            if(AccountManager.Current.playerLogin.rewardType == LoginRewardsStatic.LoginRewardType.MONTHLY_LOGIN)
            {
                state = new MonthlyRewardsPopupState();
            }
            else
            {
                state = new DailyRewardsPopupState();
            }

            SingletonBehaviour<PopupManager>.Instance.PushPopup(state);
        }

        /// <summary>
        /// A purchase that unlocks characters pushes a notification. If it also grants crates while
        /// rewards exist, the loot scene waits until a popup closes. A crate-only purchase with
        /// rewards loads the loot scene at once. Currencies refresh for every product, including
        /// ones that have no feature data.
        /// </summary>
        private void OnPurchaseSuccess(string productId)
        {
            var featureData = SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.FindFeatureByProductId(productId);

            if (featureData != null)
            {
                if (featureData.gameData.unlockedCharacters != null && featureData.gameData.unlockedCharacters.Count > 0)
                {
                    if (AccountManager.Current.RewardsExist() && featureData.gameData.crates != null && featureData.gameData.crates.Count > 0)
                    {
                        // Subscribed before the notification is pushed, so closing that
                        // notification triggers the loot scene.
                        SingletonBehaviour<EventManager>.Instance.Subscribe<PopupCloseEvent>(onPopupClosed);
                    }

                    SingletonBehaviour<PopupManager>.Instance.PushPopup(new NotificationPopupState("CHARACTER_UNLOCKED", "CHARACTER_UNLOCKED_DESC"));
                    SingletonBehaviour<EventManager>.Instance.Send(new UpgradeAvailableEvent());
                }
                else if (AccountManager.Current.RewardsExist() && featureData.gameData.crates != null && featureData.gameData.crates.Count > 0)
                {
                    LoadLootScene();
                }
            }

            UIManager.Instance.playerBar.UpdateAllCurrencies();
        }

        /// <summary>
        /// Fires on the first PopupCloseEvent of any popup. It unsubscribes itself first, so the
        /// loot scene is requested once per subscription.
        /// </summary>
        private void onPopupClosed(PopupCloseEvent e)
        {
            SingletonBehaviour<EventManager>.Instance.Unsubscribe<PopupCloseEvent>(onPopupClosed);
            LoadLootScene();
        }

        private void LoadLootScene()
        {
            UIManager.Instance.LoadScene("AwesomeLootScene");
        }

        private void OnPurchaseFail(string productId)
        {

        }

        /// <summary>
        /// Escape acts as back only outside a scene transition, and only when the touch blocker is
        /// either inactive or letting touches through.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && !Transitioning)
            {
                if(!TouchBlocker.Instance.IsActive || TouchBlocker.Instance.TouchEnabled)
                {
                    BackButtonHelper.GoBack();
                }
            }
        }

    }
}
