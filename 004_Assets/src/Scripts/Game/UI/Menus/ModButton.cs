/*
 * Shows one ability as a draggable menu button, in one of two views: a card with level, token
 * progress and upgrade glow, or a token for a character that is not yet unlocked. The ability Init
 * overload reads static data and the account's token amounts, picks the view, and then calls
 * FillProgressBar to set the progress bar, the upgrade flags and the upgrade events. Start
 * subscribes to the UIDraggable component. During a drag, the button raycasts down for an
 * EmptyCardSlot and hands itself to the OnBeginDrag, OnDrag and OnDrop callbacks. DragCard,
 * DropCard and Update move the button separately toward TargetPosition. canvasGroup is assigned
 * only in the ability Init overload, so Lock and Unlock depend on that overload having run first.
 */
using System;
using System.Collections.Generic;
using FixMath.NET;
using DalleNia.State;
using RSG;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityCommon.Singleton;
using DalleNia.Events;
using DalleNia.UI.Popups.States;
using DalleNia.UI.Popups;
using RentaLia.Extensions;
using RentaLia.Client.Commands;
using Localization;
using UnityEngine.Events;
using DalleNia.Shared;

namespace DalleNia.UI.Menus
{
    public class ModButton : MonoBehaviour
    {
        public enum CardType
        {
            CHARACTER,
            SPELL,
            MINION
        }

        /// <summary>
        /// Assigned by either Init overload. FillProgressBar and the click handlers read its ID,
        /// unitId, level and attackType.
        /// </summary>
        public GameAbilityData GameData { get; protected set; }

        public ViewAbilityData ViewData {get;protected set;}


        [SerializeField] protected CardTab cardtab;
        [SerializeField] protected TokenTab tokenTab;

        public Vector3 TargetPosition { get; protected set; }
        public Vector3 StartPosition { get; protected set; }
        public Transform LastParent { get; protected set; }
        public bool Locked { get; protected set; }
        /// <summary>
        /// FillProgressBar recomputes this as whether the owned token amount reaches the required
        /// amount. The ability Init resets both upgrade flags to false before that runs.
        /// </summary>
        public bool UpgradeLevel { get; set; }
        public bool UpgradeRarity { get; set; }

        public delegate void OnSelectDelegate (ModButton button);

        /// <summary>
        /// Backing delegate for OnSelect. When it has subscribers, Selected hands the click to
        /// them; Deselect sends them null.
        /// </summary>
        private OnSelectDelegate onSelect;

        public event OnSelectDelegate OnSelect
        {
        add { onSelect = (OnSelectDelegate) Delegate.Combine (onSelect, value); }
        remove { onSelect = (OnSelectDelegate) Delegate.Remove (onSelect, value); }
        }

        public Color OverlayColor 
        {
            get
            {
                return overlay.color;
            }
            set
            {
                overlay.color = value;
            }

        }

        public int TeamId { get; protected set; }
        public int CharacterId { get; protected set; }
        public int SlotId { get; protected set; }

        /// <summary>
        /// Set by DragCard and cleared by DropCard. Update moves the button toward TargetPosition
        /// only while this is true.
        /// </summary>
        public bool Following { get; set; }
        public System.Action<ModButton> OnBeginDrag;
        public System.Action<ModButton> OnDrag;
        public System.Action<ModButton> OnDrop;
        public System.Action<ModButton> OnUnlock;

        [NonSerialized]
        public EmptyCardSlot selectedBtn;

        [SerializeField] protected TMPro.TextMeshProUGUI    levelLabel;
        [SerializeField] protected TMPro.TextMeshProUGUI    cardsCollected;
        [SerializeField] protected TMPro.TextMeshProUGUI    newLabel;
        [SerializeField] protected Image    overlay;
        [SerializeField] protected Image    cardCounterFill;
        [SerializeField] protected Image	upgradeFill;
		[SerializeField] protected Image	trayGlow;
		[SerializeField] protected Image	tokenGlow;
		[SerializeField] protected Image	cardGlow;
		[SerializeField] protected Image	upgradeSupport;
		[SerializeField] protected Image	upgradeRarity;
		[SerializeField] protected Image	inUseOverlay;

        [SerializeField] protected GameObject trayObj;
        [SerializeField] protected GameObject cardsObj;
        [SerializeField] protected GameObject tokensObj;
        [SerializeField] protected GameObject newObj;

        [SerializeField] protected Button upgradeButton;

        public bool IsNew { get; private set; }
        private bool Blink { get; set; }

        /// <summary>
        /// Cached by FillProgressBar so that UpdateText can alternate between the "owned/required"
        /// text and the upgrade label.
        /// </summary>
        private string progressText;
        private string upgradeText = string.Empty;
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Toggles between 0 and 1 on each UpdateText call.
        /// </summary>
        private int blinkIndex;

        protected UIDraggable m_Draggable;
        protected Animator animator;

        /// <summary>
        /// Caches the optional Animator and the UIDraggable that Start uses, and begins with
        /// blinking turned off.
        /// </summary>
        protected virtual void Awake()
        {
            this.m_Draggable = GetComponent<UIDraggable>();

            this.animator = GetComponent<Animator>();
            if (this.animator != null)
            {
                this.animator.SetBool("blink", false);
            }
            this.Blink = false;
        }

        /// <summary>
        /// Needs a UIDraggable on this object and an object tagged DragLayer in the scene. Dragged
        /// buttons are re-parented under that object.
        /// </summary>
        protected virtual void Start()
        {
            this.m_Draggable.dragParentRoot = GameObject.FindGameObjectWithTag("DragLayer").transform;
            this.m_Draggable.BeginDrag += this.m_Draggable_OnBeginDrag;
            this.m_Draggable.Drag += this.m_Draggable_OnDrag;
            this.m_Draggable.EndDrag += this.m_Draggable_OnEndDrag;
        }

        /// <summary>
        /// Vector3.zero is the "no target" value. Each frame closes half the remaining distance:
        /// with 8 units to go, the gaps are 4, 2, 1 and so on. When the target is reached, or the
        /// button is not following, the target is cleared.
        /// </summary>
        protected virtual void Update()
        {
            if (transform.position != this.TargetPosition && this.TargetPosition != Vector3.zero && this.Following) {
                transform.position = Vector3.Lerp(transform.position, this.TargetPosition, 0.5f);
            } else {
                this.TargetPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Copies the displayed state of another button. CharacterId, SlotId and canvasGroup are
        /// not copied, and FillProgressBar reads this button's own cardsObj state.
        /// </summary>
        public void Init(ModButton modBtn)
        {
            GameData = modBtn.GameData;
            ViewData = modBtn.ViewData;
            newObj.SetActive(modBtn.newObj.activeSelf);
            Locked = modBtn.Locked;
            FillProgressBar();
            TeamId = modBtn.TeamId;

			cardtab.Init(GameData , ViewData , Locked);
			
            upgradeSupport.gameObject.SetActive(modBtn.upgradeSupport.gameObject.activeSelf);
            upgradeRarity.gameObject.SetActive(modBtn.upgradeRarity.gameObject.activeSelf);

			trayObj.SetActive(!Locked);

			levelLabel.text = new LocalizedString("MENU_LEVEL", GameData.level);
        }

        /// <summary>
        /// Sets up the button for one ability and team. The returned promise combines the card
        /// tab's setup task; the token branch adds no task. With a null ability, only the ids and
        /// the lock flag change.
        /// </summary>
        public IPromise Init(GameAbilityData ability , int team , int character, int slot = -1 , bool locked = false)
        {
            List<IPromise> taskList = new List<IPromise>();
            newObj.SetActive(newObj.activeSelf);
            this.Locked = locked;
            this.UpgradeLevel = false;
            this.UpgradeRarity = false;

            // Reused or created here so that Lock, Unlock and this method can toggle raycast
            // blocking.
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            if(canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            TeamId = team;
            CharacterId = character;
            SlotId = slot;

            if (ability != null)
            {
                GameData = ability;
                ViewData = StaticData.Instance.ability(GameData.ID).viewData;

                // Any ability that is not a spawn-leader counts as a card, and its tokens are
                // looked up by ability ID. A spawn-leader represents a character, so its tokens
                // are looked up by unitId.
                bool isCardType = !GameAbilityData.SpawnLeader(GameData.attackType);
                int idToUse = isCardType ? GameData.ID : GameData.unitId;
                int numResource = AccountManager.Current.GetTokenAmount(idToUse , isCardType);

				// show a card
                if(!locked || isCardType || (!isCardType && numResource == 0))
                {
                    // The card view is used unless the button is locked and is a spawn-leader with
                    // tokens. For example, a locked leader with 0 tokens shows the card, while one
                    // with 3 tokens shows the token view.
                    trayObj.SetActive(!locked);
                    cardsObj.SetActive(true);
                    tokensObj.SetActive(false);

                    taskList.Add(this.cardtab.Init(GameData , ViewData , this.Locked));
                    levelLabel.text = new LocalizedString("MENU_LEVEL", ability.level);
                    // A locked card ignores pointer input.
                    canvasGroup.blocksRaycasts = !Locked;
                }
                else
                {
                    // show a token
                    cardsObj.SetActive(false);
                    // The token view always receives clicks, but dragging is turned off.
                    tokensObj.SetActive(true);

                    tokenTab.Init(StaticData.Instance.unit(idToUse) , Locked);
                    
                    trayObj.SetActive(true);
                    DisableDrag(true);

					levelLabel.text = "MENU_TOKENS".Localize_Get();
                    canvasGroup.blocksRaycasts = true;
                }

                // Must run after the view is chosen, because FillProgressBar branches on
                // cardsObj.activeSelf.
                FillProgressBar();
            }

            return Promise.All(taskList.ToArray());
        }

        /// <summary>
        /// Does nothing when there is no UIDraggable.
        /// </summary>
        public void DisableDrag(bool disable)
        {
            if(m_Draggable != null)
                this.m_Draggable.enabled = !disable;
        }

        public void DisableUpgradeBtn()
        {
            upgradeButton.enabled = false;
        }

        /// <summary>
        /// The token view keeps receiving raycasts while locked. The Locked property is not changed
        /// here, although Unlock clears it.
        /// </summary>
        public void Lock()
        {
            DisableDrag(true);

            if(!tokensObj.activeSelf)
            {
                canvasGroup.blocksRaycasts = false;
            }

            if(cardsObj.activeSelf)
            {
                cardtab.SetLocked(true);
            }
            else
            {
                tokenTab.SetLocked();
            }

            if (this.GetComponent<Button>() != null)
            {
                this.GetComponent<Button>().enabled = false;
            }
        }

        /// <summary>
        /// IsNew is set to true even when showNew hides the badge. OnUnlock fires last, after the
        /// state has been updated.
        /// </summary>
        public void Unlock(bool showNew = true)
        {
            DisableDrag(false);

            this.canvasGroup.blocksRaycasts = true;

            newObj.SetActive(showNew);

            if (this.GetComponent<Button>() != null)
            {
                this.GetComponent<Button>().enabled = true;
            }

            this.Locked = false;
            this.IsNew = true;

            if (OnUnlock != null)
            {
                OnUnlock(this);
            }
        }

        /// <summary>
        /// A maxed level returns early with a full bar, the MAX_LEVEL text, no blinking and no
        /// glow. Otherwise the fill is owned/required clamped to 0..1, so 7 of 10 gives 0.7 and 12
        /// of 10 gives 1.
        /// </summary>
        protected void FillProgressBar()
        {
			if(GameData != null && GameData.LevelMaxed())
            {
                if(animator != null)
                {
                    this.animator.SetBool("blink", false);
                }
                this.Blink = false;

                cardsCollected.color = new Color(cardsCollected.color.r , cardsCollected.color.g , cardsCollected.color.b , 1);
                cardsCollected.text = "MAX_LEVEL".Localize_Get();

                cardCounterFill.fillAmount = 1;
                upgradeFill.gameObject.SetActive(false);

                trayGlow.gameObject.SetActive(false);
                cardGlow.gameObject.SetActive(false);
                tokenGlow.gameObject.SetActive(false);

                return;
            }

            // A locked button counts character tokens by unitId; any other button counts ability
            // tokens by ID. The resource is treated as a non-card only for a locked spawn-leader.
            int idToUse = !Locked ? GameData.ID : GameData.unitId;
            bool isCardType = !(Locked && GameAbilityData.SpawnLeader(GameData.attackType));
            int numResource = AccountManager.Current.GetTokenAmount(idToUse, isCardType);
            // The card view needs ability tokens; the token view needs character tokens for the
            // unit.
            int numResourceRequired = cardsObj.activeSelf ? GameData.SnapOnTokensRequired() : GameConstants.GetCharacterTokensRequired((UnitName)GameData.unitId);

            float percent = Mathf.Clamp01((float)numResource / (float)numResourceRequired);

            this.UpgradeLevel = numResource >= numResourceRequired;

            // A value of -1 from AdvancementTokensRequired means no rarity upgrade is offered.
            // Otherwise the account's AdvancementTokens currency must cover the amount.
            this.UpgradeRarity = GameData.AdvancementTokensRequired() != -1 && AccountManager.Current.currencies[Currency.AdvancementTokens] >= GameData.AdvancementTokensRequired();

            // When the requirement is zero or less, both upgrade flags are still set, but no
            // label, fill or glow is changed.
            if (numResourceRequired > 0)
            {
                progressText = numResource + "/" + numResourceRequired;
                if (cardsObj.activeSelf)
                {
                    upgradeText = new LocalizedString("MENU_LEVEL_UP");
                    this.upgradeSupport.gameObject.SetActive(false);

                    upgradeRarity.gameObject.SetActive(UpgradeRarity);

                    // ModUpgradeAvailableEvent is sent on every refresh that finds an upgrade
                    // ready, not just the first time.
                    if (this.UpgradeLevel)
                    {
                        if(this.animator != null)
                        {
                            this.animator.SetBool("blink", true);
                        }
                        this.Blink = true;
                        EventManager.Instance.Send(new ModUpgradeAvailableEvent(this));
                    }
                    else
                    {
                        if(this.animator != null)
                        {
                            this.animator.SetBool("blink", false);
                        }
                        this.Blink = false;

                        cardsCollected.color = new Color(cardsCollected.color.r , cardsCollected.color.g , cardsCollected.color.b , 1);
                    }
                }
                else
                {
                    // In the token view the action is an unlock, so no rarity badge is shown and
                    // ModUnlockAvailableEvent is sent instead.
                    upgradeText = new LocalizedString("MENU_UNLOCK");
                    upgradeRarity.gameObject.SetActive(false);
                    if (this.UpgradeLevel)
                    {
                        EventManager.Instance.Send(new ModUnlockAvailableEvent(this));
                    }
                }

                // Shows the upgrade label when it is ready, and otherwise the "owned/required"
                // progress text, such as "7/10".
                cardsCollected.text = (this.UpgradeLevel ? upgradeText : progressText);
                cardCounterFill.fillAmount = percent;
                upgradeFill.gameObject.SetActive(this.UpgradeLevel);

                trayGlow.gameObject.SetActive(this.UpgradeLevel);

                if(cardsObj.activeSelf)
                {
                    cardGlow.gameObject.SetActive(this.UpgradeLevel);
                }
                else
                {
                    tokenGlow.gameObject.SetActive(this.UpgradeLevel);
                }
            }
        }

        /// <summary>
        /// Reapplies the last Blink result to the animator when the object becomes active again.
        /// </summary>
        void OnEnable()
        {
            if (this.animator != null && this.Blink)
            {
                this.animator.SetBool("blink", true);
            }
        }

        #region UI Actions

        public void ShowDetails()
        {
            this.trayObj.gameObject.SetActive(true);
        }

        public void HideDetails()
        {
            trayObj.gameObject.SetActive(false);
        }

        /// <summary>
        /// The click event is sent first. Subscribers take over the selection, and without any
        /// subscribers the details popup opens.
        /// </summary>
        public void Selected()
        {
            EventManager.Instance.Send(new ButtonClickedEvent("ModButton_Selected"));
            if (onSelect != null)
                onSelect(this);
            else
                this.DetailsPopup();
        }

        public void Deselect()
        {
            if (onSelect != null)
                onSelect (null);
        }

        /// <summary>
        /// When the popup closes and the active menu is a TeamSelectMenu, that menu is refreshed.
        /// </summary>
        public void DetailsPopup()
        {
            DetailsPopupState detailsState = new DetailsPopupState(StaticData.Instance.unit(this.GameData.unitId) , this.GameData.ID);
            detailsState.OnClose += (x) =>
            {
                MenuBehaviourBase menu = UIManager.MenuManager.ActiveMenuBehaviour;
                if (menu != null && menu is TeamSelectMenu)
                    menu.GetComponent<TeamSelectMenu>().RefreshMenu();
            };
            PopupManager.Instance.PushPopup(detailsState);
        }

        public void InfoPopup()
        {
        }

        private void m_Draggable_OnBeginDrag(PointerEventData eventData, UIDraggable draggable)
        {
            selectedBtn = null;
            if (this.OnBeginDrag != null)
                this.OnBeginDrag.Invoke(this);
        }
                    
        /// <summary>
        /// Casts 100 units straight down from the button on DropLayer only. The EmptyCardSlot in
        /// the hit's parents becomes selectedBtn; if nothing is hit, selectedBtn stays null.
        /// </summary>
        private void m_Draggable_OnDrag(PointerEventData eventData, UIDraggable draggable)
        {
            RaycastHit2D hit = Physics2D.Raycast(transform.position, -Vector2.up, 100f, LayerMask.GetMask(new string[]{"DropLayer"}));
            selectedBtn = null;
            if(hit.transform != null)
            {
                EmptyCardSlot component = (hit.transform).GetComponentInParent<EmptyCardSlot>();
                selectedBtn = component;
            }

            if (this.OnDrag != null)
                this.OnDrag.Invoke(this);
        }
		
        /// <summary>
        /// OnDrop runs before selectedBtn is cleared. If the button is not inside a slot, its
        /// parent's local y is reset to 0. The button then snaps back to its parent's origin.
        /// </summary>
        private void m_Draggable_OnEndDrag(PointerEventData eventData, UIDraggable draggable)
        {
            if (this.OnDrop != null)
                this.OnDrop.Invoke(this);
            this.selectedBtn = null;

            if(this.transform.GetComponentsInParent<EmptyCardSlot>().Length == 0)
            {
                this.transform.parent.localPosition = new Vector3(this.transform.parent.localPosition.x , 0 , this.transform.parent.localPosition.z);
            }

            transform.position = new Vector3(transform.position.x , transform.parent.position.y , transform.position.z);
            transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// The start position and parent are recorded only on the first call of a follow. Later
        /// calls just move the target that Update lerps toward.
        /// </summary>
        public void DragCard(Vector3 position)
        {
            if(!this.Following)
            {
                this.StartPosition = this.transform.position;
                this.LastParent = this.transform.parent;
                this.Following = true;
            }

            this.TargetPosition = position;
        }

        /// <summary>
        /// Re-parents while keeping the world position, then places the button at its recorded x
        /// and z at the parent's height.
        /// </summary>
        public void DropCard()
        {
            if(this.Following)
            {
                this.Following = false;

                if(this.transform.GetComponentsInParent<EmptyCardSlot>().Length == 0)
                {
                    this.transform.parent.localPosition = new Vector3(this.transform.parent.localPosition.x , 0 , this.transform.parent.localPosition.z);
                }

                this.transform.SetParent(this.LastParent, true);
                this.transform.position = new Vector3(this.StartPosition.x, this.LastParent.position.y, this.StartPosition.z);
                this.TargetPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Re-runs the ability Init with the stored values. The returned promise is dropped.
        /// </summary>
        public virtual void Refresh()
        {
            this.Init(this.GameData , TeamId , CharacterId , SlotId, Locked);
        }

        #endregion
        #region Upgrade Buttons
        /// <summary>
        /// The card view opens the ability's details. The token view runs the UnlockCharacter
        /// command; only on SUCCESS does it unlock without the new badge, open the unit popup with
        /// index -1 and send ModUnlockedEvent.
        /// </summary>
        public void OnClick_Upgrade()
        {
			if(cardsObj.activeSelf)
            {
	            ShowDetailsPopup(GameData.unitId, GameData.ID);
                UIManager.Instance.playerBar.UpdateAchievementNotifications();
            }
            else
            {
				ExecutionResult er = AccountManager.CommandQueue.Execute(new Server.UnlockCharacter(PlayerTime.Now, (UnitName)GameData.unitId));

				if (er.ValidationCode == ValidationCodes.SUCCESS)
				{
                    Unlock(false);
                    UIManager.Instance.playerBar.UpdateAchievementNotifications();
                    ShowDetailsPopup(GameData.unitId, -1);
                    EventManager.Instance.Send(new ModUnlockedEvent(this));

                }
            }
        }

		private void ShowDetailsPopup(int unitId, int modIndex, System.Action onClose = null)
		{
            DetailsPopupState detailsState = new DetailsPopupState(StaticData.Instance.unit(unitId), modIndex);
            if (onClose != null)
                detailsState.OnClose += (x) => onClose();

			PopupManager.Instance.PushPopup(detailsState);
		}
		#endregion

		/// <summary>
		/// Visuals change only in the card view with showVisual set, and the overlay appears only
		/// for spawn-leader abilities. Dragging is disabled while in use in either view.
		/// </summary>
		public void SetInUse(bool inUse , bool showVisual = false)
		{
            if(cardsObj.activeSelf)
            {
                if (showVisual)
                {
                    if(this.inUseOverlay != null)
                    {
                        this.inUseOverlay.gameObject.SetActive(inUse && showVisual && GameAbilityData.SpawnLeader(GameData.attackType));
                    }
                    cardtab.SetInUse(inUse);
                }
            }
            this.DisableDrag(inUse);
        }

        /// <summary>
        /// Starting from 0, the first call shows upgradeText, the second shows progressText, and so
        /// on.
        /// </summary>
        public void UpdateText()
        {
            this.blinkIndex += 1;

            if(this.blinkIndex > 1)
            {
                this.blinkIndex = 0;
            }

            cardsCollected.text = (this.blinkIndex == 0 ? progressText : upgradeText);
        }
    }
}
