/*
 * Drives the player bar: name, avatar, level, XP bar, three currency counters and an achievements
 * count. Init builds the current team from loadout 0 and takes snapshots of XP and currencies.
 * Later calls animate each counter from its snapshot to the live account value and then store the
 * new value, so Init must run first. Otherwise the snapshots are zero and counters count up from
 * 0. UpdateXPBar animates XP gains, steps ClientLevel through each level-up popup and sends
 * PlayerLeveledUpEvent after the popup closes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DalleNia;
using DalleNia.Events;
using System.Linq;
using UnityCommon.Singleton;
using DalleNia.Shared;
using DalleNia.UI.Popups.States;

namespace DalleNia.UI.Menus {
    public class PlayerBar : MonoBehaviour {
        [SerializeField]
        public TextMeshProUGUI NameLabel;
        [SerializeField]
        public TextMeshProUGUI DynoreLabel;
        [SerializeField]
        public TextMeshProUGUI CircuitsLabel;
        [SerializeField]
        public TextMeshProUGUI AdvancementTokensLabel;
        [SerializeField]
        public TextMeshProUGUI XPLabel;
        [SerializeField]
        public TextMeshProUGUI LevelLabel;
		[SerializeField]
		private GameObject achievementsNotification;

		/// <summary>
		/// The currency values currently shown on the labels. Each animation starts from them, they
		/// are rewritten when it ends, and GetUpdateCurrency compares against them.
		/// </summary>
		private long lastDynore, lastCircuits, lastAdvancementTokens;
		[SerializeField]
		private Slider xpSlider;
        /// <summary>
        /// Never changed here, so Init always reads loadout index 0.
        /// </summary>
        private int currentTeam = 0;
		[SerializeField]
		private PlayerAvatar avatar;

		[SerializeField]
		private AudioClipRef gainCircuitsSound;
		[SerializeField]
		private AudioClipRef gainDynoreSound;

		private Animator anim;

		/// <summary>
		/// XP shown on the bar within the current level, used as the starting point of the next XP
		/// animation.
		/// </summary>
		public int CurrentXP { get; set; }
		private int XPRequired { get; set; }

		private void Awake() {
			anim = GetComponent<Animator>();
		}

        private void Start() {
            SingletonBehaviour<EventManager>.Instance.Subscribe<AvatarUpdateEvent>(UpdateAvatar);
        }

        public void Init() {
            UnitName[] teamArray = AccountManager.Current.teams[(GameConstants.PLAYER_TEAM_LOADOUTS)currentTeam].ToArray();
            // setup team
            Team team = new Team(1, 0);
            // Each unit of the loadout goes into the team in loadout order, at index i. Each unit
            // must exist in Characters, or the dictionary lookup fails.
            for (int i = 0; i < teamArray.Length; i++) {
                Character teamChar = AccountManager.Current.Characters[teamArray[i]];
                CharacterLoadout charLoadout = new CharacterLoadout(teamChar);
                team.SetCharacterLoadout(0, i, charLoadout);
            }

            AccountManager.Current.CurrentTeam = team;

            // level-xp stuff
            // if the player has a valid level, update accordingly
            if (GameConstants.ExperiencePoints.ContainsKey(AccountManager.Current.ClientLevel)) {
                XPRequired = GameConstants.ExperiencePoints[AccountManager.Current.ClientLevel][0];
                CurrentXP = AccountManager.Current.ClientXP;
                xpSlider.value = (float)CurrentXP / (float)XPRequired;
				XPLabel.text = string.Format("{0}/{1}", CurrentXP, XPRequired);
            } else {
                // if they are maxed out level
                xpSlider.value = 1;
                XPLabel.text = Localization.MTFLocalizationManagerStringExtensions.Localize_Get("MAX_LEVEL");
            }
            LevelLabel.text = AccountManager.Current.ClientLevel.ToString();

            // last currencies
            lastDynore = AccountManager.Current.currencies[Currency.Dynore];
			lastCircuits = AccountManager.Current.currencies[Currency.Gold];
			lastAdvancementTokens = AccountManager.Current.currencies[Currency.AdvancementTokens];

			UpdateAchievementNotifications();
            avatar.Init(AccountManager.Current.avatarId, AccountManager.Current.selectedAvatarBorder);
            NameLabel.text = AccountManager.Current.name;
        }

        private void UpdateAvatar(AvatarUpdateEvent e) {
            if (e.updated) {
                NameLabel.text = AccountManager.Current.name;
                avatar.Init(AccountManager.Current.avatarId, AccountManager.Current.selectedAvatarBorder);
            }
        }

        /// <summary>
        /// Reports whether the account value differs from the value shown. Currencies without a
        /// counter return false.
        /// </summary>
        public bool GetUpdateCurrency(Currency currency) {
            switch (currency) {
                case Currency.Gold:
                    return !(AccountManager.Current.currencies[Currency.Gold] == lastCircuits);
                case Currency.Dynore:
                    return !(AccountManager.Current.currencies[Currency.Dynore] == lastDynore);
                case Currency.AdvancementTokens:
                    return !(AccountManager.Current.currencies[Currency.AdvancementTokens] == lastAdvancementTokens);
            }
            return false;
        }

        /// <summary>
        /// Counts achievements waiting for collection and hides the badge at zero. Null
        /// Achievements leaves the badge as it was. The true argument lets the text be found even
        /// while the badge is inactive.
        /// </summary>
        public void UpdateAchievementNotifications() {
            if (AccountManager.Current.Achievements == null) return;
            int Notifications = AccountManager.Current.Achievements.Values.Count(x => x.WaitingForCollection());
            achievementsNotification.GetComponentInChildren<TMPro.TMP_Text>(true).text = Notifications.ToString();
            achievementsNotification.gameObject.SetActive(Notifications > 0);
        }

        public void UpdateAllCurrencies() {
            // Coroutines cannot start on an inactive object. The snapshots then stay stale, so the
            // next call animates the whole difference.
            if (!gameObject.activeInHierarchy) return;
            StartCoroutine(UpdateCurrencies(Currency.Dynore));
            StartCoroutine(UpdateCurrencies(Currency.Gold));
			StartCoroutine(UpdateCurrencies(Currency.AdvancementTokens));
        }

		/// <summary>
		/// Unlike UpdateAllCurrencies, this does not check whether the object is active.
		/// </summary>
		public void UpdateSingleCurrency(Currency currency) {
			StartCoroutine(UpdateCurrencies(currency));
		}

        /// <summary>
        /// Each counter lerps from its snapshot to the live value over one second of frame time.
        /// The value is clamped between the two and truncated, for example 100 to 160 shows 130
        /// after half a second. At time 1 the lerp lands exactly on the target, which ends the
        /// loop. A sound plays only on gains of circuits or dynore. ArenaCards has no counter and
        /// does nothing.
        /// </summary>
        private IEnumerator UpdateCurrencies(Currency currency) {
            switch (currency) {
                case Currency.Gold:
                    long value = lastCircuits;
                    long currentCircuits = AccountManager.Current.currencies[Currency.Gold];
                    if (currentCircuits > lastCircuits) {
                        SingletonBehaviour<SFXManager>.Instance.PlayOneShot(gainCircuitsSound);
                    }
                    float min = lastCircuits >= currentCircuits ? currentCircuits : lastCircuits;
                    float max = currentCircuits <= lastCircuits ? lastCircuits : currentCircuits;
                    float time = 0f;
                    while (value != currentCircuits) {
                        time = Mathf.Min(time + Time.deltaTime, 1f);
                        value = (int)Mathf.Clamp(Mathf.Lerp(lastCircuits, currentCircuits, time), min, max);
                        CircuitsLabel.text = ClientUtils.Format(value);
                        yield return null;
                    }
                    CircuitsLabel.text = ClientUtils.Format(value);
                    // The snapshot updates only after the animation ends, so a call made
                    // mid-animation starts again from the old value.
                    lastCircuits = currentCircuits;
                    break;
                case Currency.Dynore:
                    long displayDynore = lastDynore;
                    long currentDynore = AccountManager.Current.currencies[Currency.Dynore];
                    if(currentDynore > lastDynore) {
                        SingletonBehaviour<SFXManager>.Instance.PlayOneShot(gainDynoreSound);
                    }
                    min = lastDynore >= currentDynore ? currentDynore : lastDynore;
                    max = currentDynore <= lastDynore ? lastDynore : currentDynore;
                    time = 0f;
                    while (displayDynore != currentDynore) {
                        time = Mathf.Min(time + Time.deltaTime, 1f);
                        displayDynore = (int)Mathf.Clamp(Mathf.Lerp(lastDynore, currentDynore, time), min, max);
                        DynoreLabel.text = ClientUtils.Format(displayDynore);
                        yield return null;
                    }
                    DynoreLabel.text = ClientUtils.Format(displayDynore);
                    lastDynore = currentDynore;
                    break;
                case Currency.AdvancementTokens:
                    long displayAdvTokens = lastAdvancementTokens;
                    long currentAdvTokens = AccountManager.Current.currencies[Currency.AdvancementTokens];
                    min = lastAdvancementTokens >= currentAdvTokens ? currentAdvTokens : lastAdvancementTokens;
                    max = currentAdvTokens <= lastAdvancementTokens ? lastAdvancementTokens : currentAdvTokens;
                    time = 0f;
                    while (displayAdvTokens != currentAdvTokens) {
                        time = Mathf.Min(time + Time.deltaTime, 1f);
                        displayAdvTokens = (int)Mathf.Clamp(Mathf.Lerp(lastAdvancementTokens, currentAdvTokens, time), min, max);
                        AdvancementTokensLabel.text = ClientUtils.Format(displayAdvTokens);
                        yield return null;
                    }
                    AdvancementTokensLabel.text = ClientUtils.Format(displayAdvTokens);
                    lastAdvancementTokens = currentAdvTokens;
                    break;
                case Currency.ArenaCards:
                    break;
            }
            yield return null;
        }

        public void UpdateXPBar() {
            StartCoroutine(UpdateXPCo());
            UpdateAchievementNotifications();
        }

        /// <summary>
        /// Animates XP toward ClientXP and handles level-ups on the way. If ClientXP meets the
        /// requirement, ClientLevel is raised at once and one popup opens; paused stops a second
        /// popup from opening. The bar is clamped so it stops full. ClientXP is then reduced by the
        /// requirement and the next level's requirement loads, and the leftover carries over. For
        /// example, CurrentXP 800, a requirement of 1000 and ClientXP 1300 fill the bar, leave
        /// ClientXP at 300, and restart the bar from 0 toward 300. PlayerLeveledUpEvent waits until
        /// the popup closes.
        /// </summary>
        private IEnumerator UpdateXPCo() {
            // Already at max level, so there is nothing to animate.
            if (!GameConstants.ExperiencePoints.ContainsKey(AccountManager.Current.ClientLevel)) yield break;
            XPRequired = GameConstants.ExperiencePoints[AccountManager.Current.ClientLevel][0];
            float updatedXP = AccountManager.Current.ClientXP;
            float xpEarned = AccountManager.Current.ClientXP - CurrentXP;
            float time = 0f;
            float value = CurrentXP;
            bool paused = false;

            if(xpEarned != 0) {
                while(value != updatedXP) {
                    if (!paused && updatedXP >= XPRequired) {
                        paused = true;
                        AccountManager.Current.ClientLevel++;
                        PlayerLevelUpPopupState state = new PlayerLevelUpPopupState(AccountManager.Current.ClientLevel);
                        state.OnClose += x => {
                            paused = false;
                        };
                        PopupManager.Instance.PushPopup(state);
                    }
                    time = Mathf.Min(time + Time.deltaTime, 1.5f);
                    // The clamp to XPRequired keeps the bar from overflowing; XP beyond the
                    // requirement is carried into the next level below.
                    value = (int)Mathf.Clamp(Mathf.Lerp(CurrentXP, updatedXP, time), CurrentXP, XPRequired);
                    XPLabel.text = string.Format("{0}/{1}", value.ToString(), XPRequired);
                    xpSlider.value = value / XPRequired;
                    yield return null;
                    // Checked after the frame's yield, so the full bar is drawn for at least one
                    // frame before the rollover.
                    if (xpSlider.value >= 1) {
                        AccountManager.Current.ClientXP -= XPRequired;
                        LevelLabel.text = AccountManager.Current.ClientLevel.ToString();
                        bool maxLevel = false;
                        if (GameConstants.ExperiencePoints.ContainsKey(AccountManager.Current.ClientLevel)) {
                            XPRequired = GameConstants.ExperiencePoints[AccountManager.Current.ClientLevel][0];
                            updatedXP = updatedXP - (int)value;
                            CurrentXP = 0;
                            value = 0;
                            time = 0;
                            XPLabel.text = string.Format("{0}/{1}", value, XPRequired);
                            xpSlider.value = value / XPRequired;
                        }else {
                            // Past the last level, the bar stays full with the max label and the
                            // coroutine stops after the level-up event.
                            xpSlider.value = 1;
                            XPLabel.text = Localization.MTFLocalizationManagerStringExtensions.Localize_Get("MAX_LEVEL");
                            maxLevel = true;
                        }
                        while(paused) {
                            yield return null;
                        }
                        EventManager.Instance.Send(new PlayerLeveledUpEvent(AccountManager.Current.ClientLevel));
                        if (maxLevel) yield break;
                    }
                }
                // The final value becomes the starting point for the next XP animation.
                this.CurrentXP = (int)Mathf.RoundToInt(value);
            }else {
                yield return false;
            }
        }

        /// <summary>
        /// The int is cast to Currency, so it must be a valid Currency value. If the store is
        /// already open it only switches to that currency; otherwise it opens the store on it. If
        /// the active state is the store but its behaviour is not a StoreMenu, nothing happens.
        /// </summary>
        public void BuyMore(int currency) {
            if (UIManager.MenuManager.ActiveMenuState is States.StoreMenuState) {
                StoreMenu storeMenu = UIManager.MenuManager.ActiveMenuBehaviour as StoreMenu;
                if (storeMenu != null) {
                    storeMenu.SelectCurrency((Currency)currency);
                }
            }else {
				UIManager.MenuManager.StartMenu(new DalleNia.UI.Menus.States.StoreMenuState((Currency)currency));
            }
        }
    }
}
