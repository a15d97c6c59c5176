/*
 * Runs one mission chain panel as a small state machine: closed or locked, mission list, then
 * mission details. Init decides whether the chain is locked, enables the difficulty tabs, picks a
 * tab and flags difficulties that are newly available. Choosing a tab calls ChangeDifficulty,
 * which can send an unlock command, swap the frame art and refresh the mission listing and
 * progress bar. Continue moves from the list to the details and then into the mission scene. Every
 * transition goes through SetState, which slides the panels, tracks the back button and raises
 * OnStateChanged for the scrolling controller.
 */
namespace DalleNia.UI {
    using Localization;
    using System;
    using System.Collections.Generic;
    using DG.Tweening;
    using DalleNia.AssetManagement;
    using DalleNia.Events;
    using DalleNia.Server;
    using DalleNia.Shared;
    using static DalleNia.Shared.GameConstants;
    using DalleNia.State;
    using DalleNia.Tooltips;
    using DalleNia.UI.Menus;
    using DalleNia.UI.Popups;
    using DalleNia.UI.Popups.States;
    using UnityCommon.Singleton;
    using UnityEngine;
    using UnityEngine.Audio;
    using UnityEngine.UI;

    [RequireComponent(typeof(Animator))]
    public class MissionChainMenu : MonoBehaviour {
        /// <summary>
        /// Art for one difficulty. The list is indexed by the difficulty's integer value.
        /// </summary>
        [Serializable]
        private struct DifficultySprites {
            public Sprite frame;
            public Sprite progressBarFrame;
        }
        [SerializeField]
        private TMPro.TMP_Text titleLabel;
        [SerializeField]
        private TMPro.TMP_Text progressLabel;
        [SerializeField]
        private TMPro.TMP_Text continueButtonLabel;
        [SerializeField]
        private Image bgImage;
        [SerializeField]
        private Image frameImage;
        [SerializeField]
        private Image progressBarFrame;
        [SerializeField]
        private Image progressBarFill;
        [SerializeField]
        private Image newFrame;
        [SerializeField]
        private MissionDetailsMenu missionDetails;
        [SerializeField]
        private MissionListingMenu missionListing;
        
        [SerializeField]
        private UITabGroup difficultyTabs;
        [SerializeField]
        private List<DifficultySprites> difficultySprites;

        [SerializeField]
        private NotificationItem notification;

        [SerializeField]
        private AudioClip difficultyUnlockSound;

        [SerializeField]
        private AudioClipRef openSound;
        [SerializeField]
        private AudioClipRef closeSound;

        public enum MenuState
        {
            CLOSED,
            LOCKED,
            MISSION_LIST,
            MISSION_DETAILS
        }

        public bool PlaySounds { get; set; } = true;
        public event Action<MenuState> OnStateChanged;
        public event Action OnMissionSelected;

        private bool extremeDifficultyUnlocked;
        public MissionChainData GameData { get; private set; }
        public ViewMissionChainData ViewData { get; private set; }
        public bool Locked { get; private set; }

        private DifficultySetting currentDifficulty;
        private DifficultySetting highestDifficulty;

        /// <summary>
        /// Starts at the enum's first value, CLOSED, so the first Open counts as an opening from
        /// closed.
        /// </summary>
        private MenuState state;
        private Animator anim;
        /// <summary>
        /// Slide tweens that are still running. They are killed before each state change so that
        /// two transitions never overlap.
        /// </summary>
        private List<Tweener> transitionTweens = new List<Tweener>();


        // Awake is called when the script instance is being loaded.
        private void Awake() {
            this.anim = this.GetComponent<Animator>();

            this.difficultyTabs.OnTabSelected += this.DifficultyTabs_OnTabSelected;

            this.notification.gameObject.SetActive(false);
        }

        public void Init(MissionChainStatic data, int lastSelectedMission, DifficultySetting lastDifficulty) {
            this.GameData = data.gameData;
            this.ViewData = data.viewData;

            // A chain is locked when its ID is more than one past the last completed story chain.
            // For example, with chain 3 completed, chains up to 4 are open and chain 5 is locked.
            this.Locked = this.GameData.ID > AccountManager.Current.GetLastCompletedStoryMissionChain(this.currentDifficulty) + 1;

            if (Locked) {
                this.anim.SetBool("locked", true);
                DalleNiaTooltip.AddTooltip(this.gameObject, "MISSION_PACK_LOCKED");
            } else {
                DalleNiaTooltip.RemoveTooltip(this.gameObject);

                // Set the tabs
                DifficultyTab selectedTab = null;
                foreach (UITab t in this.difficultyTabs.GetTabs()) {
                    var tab = t as DifficultyTab;
                    // A tab is active once the previous chain is completed at that difficulty.
                    // Chain 1 gets a different locked tooltip key from later chains.
                    tab.Activated = AccountManager.Current.PreviousMissionChainDifficultyCompleted(tab.Difficulty, GameData.ID);

                    if (!tab.Activated) {
                        if (this.GameData.ID == 1) {
                            DalleNiaTooltip.AddTooltip(tab.gameObject, $"DIFFICULTY_{tab.Difficulty.ToString()}_LOCKED_TOOLTIP");
                        } else {
                            DalleNiaTooltip.AddTooltip(tab.gameObject, $"DIFFICULTY_{tab.Difficulty.ToString()}_LOCKED_TOOLTIP_2");
                        }
                    } else {
                        DalleNiaTooltip.RemoveTooltip(tab.gameObject);
                        this.extremeDifficultyUnlocked = tab.Difficulty == DifficultySetting.EXTREME;
                    }

                    // The first tab is chosen by default. A later active tab replaces it when
                    // there is no previous mission and this chain is already unlocked at that
                    // difficulty, or when it matches the last difficulty used. So the last tab
                    // that qualifies wins.
                    if (selectedTab == null || tab.Activated && (lastSelectedMission == -1 ? AccountManager.Current.GetLastMissionChainUnlocked(tab.Difficulty) >= this.GameData.ID : tab.Difficulty == lastDifficulty))
                        selectedTab = tab;

                    // Check if the mission pack was newly unlocked
                    if (AccountManager.Current.GetLastMissionChainUnlocked(tab.Difficulty) < this.GameData.ID && tab.Difficulty != DifficultySetting.EASY && tab.Activated) {
                        // Flags difficulties above EASY that are active but not yet unlocked for
                        // this chain. ChangeDifficulty clears the flag when the player first picks
                        // that difficulty.
                        tab.ShowNotification(true);

                        this.notification.gameObject.SetActive(true);
                        this.notification.Blink();
                    }
                }
                // Select a tab
                if (selectedTab != null)
                    this.difficultyTabs.SelectTab(selectedTab);

                this.RefreshMissions();
            }

            this.titleLabel.text = ViewData.name.Localize_Get();

            // The background sprite is loaded asynchronously and assigned when it arrives.
            DalleNiaCaching.backing.Get(ViewData.image).Then(spr => {
                this.bgImage.sprite = spr;
            });
        }

        private void DifficultyTabs_OnTabSelected(UITab tab) {
            var difficulty = tab as DifficultyTab;
            this.ChangeDifficulty(difficulty.Difficulty);
        }

        public void ChangeDifficulty(DifficultySetting difficulty) {
            if (difficulty > this.currentDifficulty) {
                // Moving up to a difficulty not yet unlocked for this chain sends the unlock
                // command. The new frame then plays through the update_frame animation instead of
                // being set directly.
                if (AccountManager.Current.GetLastMissionChainUnlocked(difficulty) < GameData.ID) {
                    foreach (UITab tab in this.difficultyTabs.GetTabs()) {
                        var diffTab = (DifficultyTab)tab;
                        if (diffTab.Difficulty == difficulty)
                            diffTab.ShowNotification(false);
                        
                        this.notification.Off();
                        this.notification.gameObject.SetActive(false);
                    }
                    AccountManager.CommandQueue.Execute(new UnlockMissionChainDifficulty((int)difficulty, GameData.ID));

                    this.newFrame.sprite = this.difficultySprites[(int)difficulty].frame;
                    this.anim.SetTrigger("update_frame");
                    if (PlaySounds)
                        SFXManager.Instance.PlayOneShot(this.difficultyUnlockSound);
                    currentDifficulty = difficulty;
                } else {
                    // Moving up to a difficulty that is already unlocked swaps the frame straight
                    // away, but only above the highest difficulty seen. For example, going from
                    // NORMAL to HARD changes the frame, and going back to NORMAL keeps the HARD
                    // frame.
                    currentDifficulty = difficulty;
                    if (currentDifficulty > highestDifficulty) {
                        ApplyNewFrame();
                    }
                }
            } else {
                this.currentDifficulty = difficulty;
            }

            // highestDifficulty only ever rises, so the frame art never moves back to a lower
            // difficulty.
            if (currentDifficulty > highestDifficulty)
                highestDifficulty = currentDifficulty;
            
            this.RefreshMissions();
        }

        private void ApplyNewFrame() {
            DifficultySprites spr = difficultySprites[(int)currentDifficulty];
            frameImage.sprite = spr.frame;
            progressBarFrame.sprite = spr.progressBarFrame;
       }

        public void RefreshMissions() {
            // Stores the chosen difficulty on the account and rebuilds the listing with no mission
            // preselected (-1).
            AccountManager.Current.CurrentDifficulty = currentDifficulty;
            this.missionListing.Init(this.GameData, this.currentDifficulty, -1);

            int numMissions = this.GameData.missionStatics.Length;
            int numComplete = this.missionListing.NumComplete;

            // Fraction of the chain's missions completed. For example, 4 of 8 gives 0.5 and the
            // label "4/8". A full chain at EXTREME shows the localized complete text instead.
            float completedPrc = (float) numComplete / numMissions;
            this.progressLabel.text = completedPrc >= 1 && currentDifficulty == DifficultySetting.EXTREME ? "MENU_COMPLETE".Localize_Get() : $"{numComplete}/{numMissions}";
            this.progressBarFill.fillAmount = completedPrc;
            // The listing was just rebuilt, so an open details view drops back to the list.
            if (this.state == MenuState.MISSION_DETAILS)
                SetState(MenuState.MISSION_LIST);
        }

        public void Continue() {
            SingletonBehaviour<EventManager>.Instance.Send(new ButtonClickedEvent("ContinueButton"));
            if (this.state == MenuState.MISSION_LIST) {
                // First press: sets the selected mission up on the account, loads its details and
                // shows them.
                AccountManager.Current.SetupMission(this.missionListing.SelectedMissionButton.GameData, true);
                this.missionDetails.LoadMissionDetails(this.missionListing.SelectedMissionButton, this.GameData.missionStatics.Length);
                SetState(MenuState.MISSION_DETAILS);
            } else if (this.state == MenuState.MISSION_DETAILS) {
                // Second press: a completed mission rewards a wooden crate. When none are
                // available, the player must confirm before the mission loads.
                if (AccountManager.Current.HasMissionCompleted(this.missionListing.SelectedMissionButton.StaticData) && !AccountManager.Current.WoodenCratesAvailable()) {
                    var popup = new ConfirmationPopupState("MENU_MAX_WOODEN_CRATE", "MENU_MAX_WOODEN_CRATE_DESC");
                    popup.OnConfirm += x => this.LoadMission();
                    SingletonBehaviour<PopupManager>.Instance.PushPopup(popup);
                } else {
                    LoadMission();
                }
            }
        }

        private void LoadMission() {
            // Enters the mission through the command queue, then loads the selected mission's
            // scene.
            var result = AccountManager.CommandQueue.Execute(new EnterMission());
            SingletonBehaviour<UIManager>.Instance.LoadScene(this.missionListing.SelectedMissionButton.ViewData.level.scene.sceneName);
        }

        private void AnimateBox(GameObject target, bool active, bool fromRight) {
            var rect = target.transform as RectTransform;

            // The slide distance is the parent's width. An incoming box starts one width to one
            // side and eases to x 0. An outgoing box moves one width to the other side and is
            // deactivated when its tween completes.
            float bubbleWidth = (target.transform.parent.transform as RectTransform).rect.width;
            float baseOffset = 0;

            if (active) {
                target.SetActive(true);
                // With fromRight, the incoming box starts at +width and the outgoing one leaves
                // toward -width, so both move left together.
                rect.anchoredPosition = new Vector2(baseOffset + (fromRight ? bubbleWidth : -bubbleWidth), rect.anchoredPosition.y);
                var tween = rect.DOAnchorPosX(baseOffset, 0.4f).SetEase(Ease.OutBack);
                this.transitionTweens.Add(tween);
            } else {
                var tween = rect.DOAnchorPosX(fromRight ? -bubbleWidth : bubbleWidth, 0.4f).OnComplete(() => target.SetActive(false)).SetEase(Ease.OutBack);
                this.transitionTweens.Add(tween);
            }
        }

        private void ResetTransitionTweens() {
            foreach (var tween in this.transitionTweens) {
                tween.Kill();
            }
            this.transitionTweens.Clear();
        }

        private void SetState(MenuState state) {
            // A locked chain never changes state, and asking for the current state again does
            // nothing.
            if (Locked)
                return;

            if (this.state == state)
                return;

            ResetTransitionTweens();
            var previousState = this.state;

            switch (state) {
                case MenuState.CLOSED:
                    // The back button is registered only while the details are shown, so back
                    // there returns to the list.
                    UIManager.BackButtonHelper.Unregister(Back);
                    this.anim.SetTrigger("close");
                    // The open animation and sound play only when the list opens from closed, not
                    // when the details go back to the list.
                    if (PlaySounds)
                        SFXManager.Instance.PlayOneShot(closeSound);
                    break;
                case MenuState.MISSION_LIST:
                    UIManager.BackButtonHelper.Unregister(Back);
                    if (previousState == MenuState.CLOSED) {
                        this.anim.SetTrigger("open");
                        if (PlaySounds)
                            SFXManager.Instance.PlayOneShot(openSound);
                    }

                    this.AnimateBox(this.missionListing.gameObject, active: true, fromRight: false);
                    this.AnimateBox(this.missionDetails.gameObject, active: false, fromRight: false);
                    
                    this.continueButtonLabel.text = "BUTTON_SELECT_MISSION".Localize_Get();
                    
                    // Reselects the current mission so the listing shows its selection again.
                    this.missionListing.MissionSelected(this.missionListing.SelectedMissionButton);
                    AccountManager.Current.CurrentDifficulty = currentDifficulty;
                    break;
                case MenuState.MISSION_DETAILS:
                    UIManager.BackButtonHelper.Register(Back, this.gameObject);
                    this.AnimateBox(this.missionListing.gameObject, active: false, fromRight: true);
                    this.AnimateBox(this.missionDetails.gameObject, active: true, fromRight: true);
                    continueButtonLabel.text = "BUTTON_START_MISSION".Localize_Get();
                    break;
            }

            // The new state is stored before the event and OnStateChanged go out, so handlers that
            // call back in see it.
            this.state = state;
            SingletonBehaviour<EventManager>.Instance.Send(new MissionChainMenuStateEvent(state, this.gameObject));
            OnStateChanged?.Invoke(state);
        }

        public void Open() {
            SetState(MenuState.MISSION_LIST);
        }

        /// <summary>
        /// From the details, back returns to the list. From any other state, it closes the chain.
        /// </summary>
        public void Back() {
            if (this.state == MenuState.MISSION_DETAILS)
                SetState(MenuState.MISSION_LIST);
            else
                Close();
        }

        public void Close() {
            SetState(MenuState.CLOSED);
        }

        private void OnDestroy() {
            // Unregisters the back handler only while a UIManager instance exists.
            if (UnityCommon.Singleton.SingletonBehaviour<UIManager>.Exists)
                UIManager.BackButtonHelper.Unregister(Back);
        }
    }
}
