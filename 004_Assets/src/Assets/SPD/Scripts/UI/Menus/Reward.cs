/*
 * Presents one loot reward card. Init fills its label, icon and bar data and plays a flip sound.
 * LateUpdate waits for the intro animation to finish, then starts a coroutine that plays the bonus
 * burst and, for character tokens or tech, shows a fill bar. Once the bar is visible, LateUpdate
 * counts it up from the player's pre-reward amount until the reward is collected. PushPopup opens
 * a details popup, and detailsOpening blocks clicks and holds CloseDetails until that popup
 * reports it can close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using SOLVEDEXGraphics;
using DG.Tweening;
using DalleNia.Shared;
using RentaLia;
using RentaLia.Extensions;
using RentaLia.EasyUI;
using DalleNia.Events;
using DalleNia.UI;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using Sirenix.OdinInspector;
using Analytics;
using Localization;
using TMPro;
using UnityEngine.UI;
using UnityCommon;

namespace DalleNia
{
    public class Reward : MonoBehaviour
    {
        #region Member Variables
        /// <summary>
        /// Part of the base amount not yet added to the bar. It counts down from amount to 0 during
        /// the count-up.
        /// </summary>
        float amountVisible;
        /// <summary>
        /// Player's count before this reward, taken as the account total minus the base amount.
        /// </summary>
        float fillBarStart;
        float fillBarMax;
        /// <summary>
        /// Set only for character tokens and tech. It gates the count-up in LateUpdate.
        /// </summary>
        bool isTokenOrSnapon;
        public RewardStatic rewardData;
        public TextMeshPro amountLabel;
        public GameObject fillBar;
        public Image Fill;
        public TextMeshProUGUI fillBarAmount;
        public TextMeshProUGUI fillBarLevel;
        public ParticleSystem revealParticle;
        Animator anim;
        AudioSource audioSource;
        public AudioClip CharacterToken_FlipSFX;
        public AudioClip AbilityCard_FlipSFX;
        public AudioClip Circuits_FlipSFX;
        public AudioClip Dynore_FlipSFX;
        public AudioClip Key_FlipSFX;
        public AudioClip XP_FlipSFX;
        public AudioClip Base_FlipSFX;
        /// <summary>
        /// Wait after the intro before the burst. The first card of a batch waits
        /// FIRST_PARTICLE_DELAY instead.
        /// </summary>
        const float PARTICLE_DELAY = 0.55f;
        const float FIRST_PARTICLE_DELAY = 3.3f;
        /// <summary>
        /// Parsed by ColorRevealParticle, chosen by the bonus rarity.
        /// </summary>
        const string AWESOME_PARTICLE_COLOR = "#FFC255";
        const string EPIC_PARTICLE_COLOR = "#0070dd";
        const string MEGA_EPIC_PARTICLE_COLOR = "#a335ee";

        public Renderer lootCardPlane;
        Vector3 startPos;
        Vector3 endPos;
        float lerpTime = 10;
        float moveDistanceY = 1;
        float moveDistanceZ = 1.4f;
        float currentLerpTime;

        [ShowInInspector]
        public int amount { get; private set; }
        public int bonusAmount { get; private set; }
        public int rewardID { get; private set; }
        public bool Collected { get; private set; } // prevent multiple collections. particle FX cause the mouse down event to be hit multiple times in some cases
        bool introComplete;
        bool isFirstReward;

        /// <summary>
        /// Non-null while a popup pushed by this card is open. PushPopup returns early while it is
        /// set.
        /// </summary>
        LootDetailsPopupState lootDetailsPopup;
        /// <summary>
        /// True from PushPopup until the pushed popup reports CanClose. While it is true, clicks
        /// are ignored and CloseDetails keeps waiting.
        /// </summary>
        bool detailsOpening;
        /// <summary>
        /// Bonus rarity from the reward amount. It picks the reveal particle color.
        /// </summary>
        Rarity rewardRarity;

        public bool IntroComplete {
            get { return introComplete; }
        }
        #endregion

        #region Unity Methods
        /// <summary>
        /// Caches the Animator and AudioSource that Init, LateUpdate and the sound methods use.
        /// </summary>
        public void Awake()
        {
            anim = gameObject.GetComponent<Animator>();
            audioSource = GetComponent<AudioSource>();
            Collected = false;
        }

        /// <summary>
        /// Amount is stored before SetBarAmounts because the bar start subtracts it. The label
        /// shows amount.totalRewards(), while amount keeps only the base part and bonusAmount the
        /// bonus.
        /// </summary>
        public void Init(RewardStatic data, RewardAmount amount, bool isFirst)
        {
            this.amount = amount.baseAmount;
            this.bonusAmount = amount.bonusAmount;
            rewardID = data.gameData.ID;
            rewardRarity = amount.bonusRarity;
            isFirstReward = isFirst;

            amountVisible = this.amount;
            amountLabel.text = amount.totalRewards().ToString();
            rewardData = data;
            SetBarAmounts(data.gameData);
            SetFillBarActive(false);
            lootCardPlane.material.SetTexture("_MainTex", data.viewData.icon.texture);
            // Activation comes before PlayFlipSFX so that, on an object first activated here,
            // Awake has already cached the AudioSource.
            gameObject.SetActive(true);

            PlayFlipSFX();
        }

        public void LateUpdate()
        {
            if (!introComplete) {
                // If intro is complete let the client know
                if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1) {
                    // A normalizedTime of 1 means layer 0's current state has played through once.
                    // The introComplete flag keeps this branch from running again.
                    anim.SetTrigger("introComplete");
                    introComplete = true;
                    StartCoroutine(FireParticleCo(isFirstReward ? FIRST_PARTICLE_DELAY : PARTICLE_DELAY));
                }
            } else if (!Collected && amountVisible > 0 && isTokenOrSnapon && fillBarAmount.gameObject.activeInHierarchy) {
                //Count up animation
                currentLerpTime += Time.deltaTime;
                if (currentLerpTime > lerpTime) {
                    currentLerpTime = lerpTime;
                }
                float t = currentLerpTime / lerpTime;
                // Drains at least 5 per second, otherwise the whole amount in one second. For
                // example, amount 20 drains in 1 s, and amount 2 drains at 5 per second in 0.4 s.
                float amountChangePerSec = Mathf.Max(amount, 5);
                amountVisible = Mathf.Max(0, amountVisible - amountChangePerSec * Time.deltaTime);
                // Runs from fillBarStart up to fillBarStart plus amount. For example, with amount
                // 20, start 30 and max 50, after 0.5 s amountVisible is 10, so the bar shows 40 /
                // 50 and fillAmount is 0.8.
                float currentAmount = fillBarStart + (amount - amountVisible);
                // Capped at a full bar when the player's total exceeds fillBarMax.
                Fill.fillAmount = Mathf.Min(currentAmount / fillBarMax, 1f);
                fillBarAmount.text = (((int)currentAmount).ToString() + " / " + fillBarMax);
            }
        }

        /// <summary>
        /// The burst sound and the rarity-colored particle play only when there is a bonus. Half a
        /// second later the fill bar appears, but only for character tokens and tech, and its
        /// activation is what lets LateUpdate start counting.
        /// </summary>
        IEnumerator FireParticleCo(float delay) {
            yield return new WaitForSeconds(delay);
            PlayBurstRaritySFX();

            if(bonusAmount > 0) {
                ColorRevealParticle();
                revealParticle.Play();

            }

            yield return new WaitForSeconds(0.5f);
            if (rewardData.gameData.IsCharacterToken() || rewardData.gameData.IsTech()) {
                SetFillBarActive(true);
            }
        }

        /// <summary>
        /// Updates only the stored amount and the label. The label changes only for values above 1,
        /// and the bar values set in Init are not recomputed.
        /// </summary>
        public void SetAmount(int amount) {
            this.amount = amount;
            if (amount > 1) {
                amountLabel.gameObject.SetActive(true);
                amountLabel.text = amount.ToString();
            }
        }

        /// <summary>
        /// For character tokens, the bar compares the token count with the tokens that character
        /// requires. For tech, it compares the card count with the cards required at the player's
        /// current snap-on level, which also appears in the caption. Other types get no bar.
        /// </summary>
        void SetBarAmounts(RewardData rd) {
            if (rd.IsCharacterToken()) {
                fillBarLevel.text = "MENU_TOKENS".Localize_Get();
                isTokenOrSnapon = true;
                // Subtracting the base amount treats the account total as already including this
                // reward. For example, 35 held with amount 5 starts the bar at 30.
                fillBarStart = AccountManager.Current.GetTokenAmount((int)rd.characterId, false) - amount;
                fillBarMax = GameConstants.GetCharacterTokensRequired(rd.characterId);
                fillBarAmount.text = fillBarStart + "/" + fillBarMax;
            } else if (rd.IsTech()) {
                int startingLevel = AccountManager.Current.snapOns[(int)rd.abilityId].level;
                fillBarLevel.text = (string)new LocalizedString("MENU_LEVEL", new object[] { startingLevel });
                isTokenOrSnapon = true;
                fillBarStart = AccountManager.Current.GetTokenAmount((int)rd.abilityId, true) - amount;
                fillBarMax = GameConstants.GetCardsRequired(startingLevel);
                fillBarAmount.text = fillBarStart + "/" + fillBarMax;
            } else {
                // isTokenOrSnapon stays false here, so the count-up never runs for this card.
                SetFillBarActive(false);
            }
        }

        /// <summary>
        /// Toggles every descendant too, inactive ones included, so children switched off
        /// separately are switched back on with the bar.
        /// </summary>
        void SetFillBarActive(bool active) {
            fillBar.SetActive(active);
            Transform[] children = fillBar.GetComponentsInChildren<Transform>(includeInactive: true);
            foreach (Transform child in children) {
                child.gameObject.SetActive(active);
            }
        }

        void OnMouseDown() {
            // Clicks before the intro ends or while a popup is opening are ignored. This path
            // collects without firing the collected trigger, which only collect-all fires.
            if (introComplete && !detailsOpening) {
                CollectReward();
                PopPopup();
            }
        }

        /// <summary>
        /// Returns early if this card's popup is already open. detailsOpening is raised before the
        /// push and cleared by WaitForPopupCanCloseCo once the pushed popup reports CanClose. The
        /// intro-discount flag is true only for circuit rewards while the subscription is active.
        /// </summary>
        public void PushPopup() {
            if (lootDetailsPopup != null) {
                return;
            }

            transform.rotation = Quaternion.identity;

            bool isIntroDiscount = AccountManager.Current.subscription.IsActive() && rewardData.gameData.IsCircuit();

            detailsOpening = true;

            lootDetailsPopup = new LootDetailsPopupState(rewardData, new RewardAmount(amount, bonusAmount), isIntroDiscount);
            PopupManager.Instance
                .PushPopup(lootDetailsPopup)
                .Then(popup => {
                    StartCoroutine(WaitForPopupCanCloseCo(popup));
                });
        }

        /// <summary>
        /// Polls once per frame until the popup can close.
        /// </summary>
        IEnumerator WaitForPopupCanCloseCo(PopupBehaviourBase popup) {
            while (!popup.CanClose) {
                yield return null;
            }

            detailsOpening = false;
        }

        /// <summary>
        /// Must run as a coroutine. It waits out detailsOpening before popping, so it does not
        /// finish until the pushed popup reports CanClose.
        /// </summary>
        public IEnumerator CloseDetails() {
            while (detailsOpening) {
                yield return null;   
            }

            PopPopup();
        }

        /// <summary>
        /// Clearing the reference lets PushPopup open a new popup afterwards.
        /// </summary>
        public void PopPopup() {
            PopupManager.Instance.PopPopup(lootDetailsPopup);
            lootDetailsPopup = null;
        }

        /// <summary>
        /// Only the first call after the intro has effect. Setting Collected also stops the fill
        /// bar count-up, and calls before the intro ends do nothing.
        /// </summary>
        public void CollectReward(bool collectAll = false) {
            if (!Collected && introComplete) {
                Collected = true;
                if (collectAll) {
                    anim.SetTrigger("collected");
                }
            }
        }

        /// <summary>
        /// Unlisted reward types use the circuits sound. Play is called first, then the source is
        /// disabled when DuplicateAudioFilter.TryPlayClip returns false.
        /// </summary>
        void PlayFlipSFX() {
            switch (rewardData.gameData.type) {
                case RewardType.CHARACTER_TOKEN:
                    audioSource.clip = CharacterToken_FlipSFX;
                    break;
                case RewardType.SNAPON_TOKEN:
                    audioSource.clip = AbilityCard_FlipSFX;
                    break;
                case RewardType.GOLD:
                    audioSource.clip = Circuits_FlipSFX;
                    break;
                case RewardType.DYNORE:
                    audioSource.clip = Dynore_FlipSFX;
                    break;
                case RewardType.CRATE_KEY:
                    audioSource.clip = Key_FlipSFX;
                    break;
                case RewardType.XP:
                    audioSource.clip = XP_FlipSFX;
                    break;
                default:
                    audioSource.clip = Circuits_FlipSFX;
                    break;
            }
            audioSource.Play();
            audioSource.enabled = DuplicateAudioFilter.TryPlayClip(audioSource.clip, audioSource);
        }

        /// <summary>
        /// Only cards with a bonus play the base flip sound, reusing the card's AudioSource.
        /// </summary>
        void PlayBurstRaritySFX() {
            if(bonusAmount > 0) {
                audioSource.clip = Base_FlipSFX;
                audioSource.Play();
                audioSource.enabled = DuplicateAudioFilter.TryPlayClip(audioSource.clip, audioSource);
            }
        }

        public void setIdle() {
            anim.SetTrigger("reset");
        }

        /// <summary>
        /// BASIC and rarities without a case keep color at new Color() with every component zero.
        /// The gradient goes from the rarity color at time 0 to white at time 1, with alpha held at
        /// 1. The same start color and gradient are applied to every ParticleSystem that
        /// GetComponentsInChildren returns, which includes the root system itself.
        /// </summary>
        public void ColorRevealParticle() {
            Color color = new Color();
            Rarity rarity = rewardRarity;
            switch (rarity) {
                case Rarity.MEGA_EPIC:
                    ColorUtility.TryParseHtmlString(MEGA_EPIC_PARTICLE_COLOR, out color);
                    break;
                case Rarity.EPIC:
                    ColorUtility.TryParseHtmlString(EPIC_PARTICLE_COLOR, out color);
                    break;
                case Rarity.AWESOME:
                    ColorUtility.TryParseHtmlString(AWESOME_PARTICLE_COLOR, out color);
                    break;
                case Rarity.BASIC:
                    break;
            }
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 1.0f), new GradientColorKey(color, 0.0f) },
                new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(1.0f, 0.0f) }
            );
            var psmain = revealParticle.main;
            psmain.startColor = color;
            var revealColorModule = revealParticle.colorOverLifetime;
            revealColorModule.color = gradient;
            ParticleSystem[] childParticles = revealParticle.gameObject.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < childParticles.Length; i++) { // change colors of child particles within main particle effect
                var psmain_child = childParticles[i].main;
                psmain_child.startColor = color;
                var childColorModule = childParticles[i].colorOverLifetime;
                childColorModule.color = gradient;
            }
        }
        #endregion
    }
}
