/*
 * Represents one ability card in the in-game hand. Init binds the card to a slot, a team and
 * ability data, fills the cost label and looks up the spawned unit's data. The drag callbacks
 * compute on-screen bounds of the legal spawn area and clamp the dragged card to them. They also
 * publish pickup and cancel events and pause the game while a drag is under way. Energy updates
 * drive the charging overlay and the active state, and Play publishes the played event and
 * destroys the card.
 */
using SG;
using System;
using System.Collections.Generic;
using System.Linq;
using RSG;
using RSG.Promises;
using DLC;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DalleNia.State;
using DalleNia.Shared;
using TMPro;
using DalleNia.Events;
using SFB;
using FixMath.NET;
using OdinSerializer;
using Sirenix.OdinInspector;
using DalleNia;
using DalleNia.UI;
using DalleNia.UI.Menus;
using UnityCommon.Singleton;
using UnityEngine.Serialization;

namespace DalleNia {
    [System.Serializable]
    public class ClassIconsDict : UnityCommon.Util.UDictionary<GameAbilityData.ClassType, Sprite>
    {
        
    }
    public class Card : MonoBehaviour {
        [System.NonSerialized]
        public Action<int> OnSelected;

        [SerializeField] private Button  m_Btn;
        [SerializeField] private Image m_Image;
        public  AudioClip[] cardSelectSFX;
        private AudioSource audiosource;
        [SerializeField]
        private TextMeshProUGUI m_EnergyCost;
        [SerializeField]
        private TextMeshProUGUI m_LevelLabel;
        [SerializeField]
        private Image m_Overlay;
        [SerializeField]
        private Image m_Frame;

        [HideInEditorMode]
        [ShowInInspector]
        private GameAbilityData m_GameData;

        [ShowInInspector]
        [HideInEditorMode]
        private ViewAbilityData m_ViewData;
        [SerializeField] private CardTab cardtab;
 
        private Animator animator;

        public int Energy { get { return m_GameData.Energy(m_Team); } }
        public int Leader { get { return m_GameData.unitId; } }

        public GameAbilityData GameData { get { return m_GameData; } }
        public ViewAbilityData ViewData { get { return m_ViewData; } }

        private GameObject m_Instance;


        private bool m_Selected;

        public bool Selected {
            get { return m_Selected; }
        }

        private int m_Slot;
        private bool m_Interactable;
        private float dockedOffset = -50f;
        Vector2 lastPosition;
        private UIDraggable m_Draggable;
        private GameUnitData m_UnitData;
        Vector3 defaultScale = Vector3.one;

        public Vector3 LastHitPoint { get; private set; }
        private float MaxX { get; set; }
        private float MinX { get; set; }
        private float MinY { get; set; }
        private float MaxY { get; set; }
        public bool ValidPositionSet { get; private set; }

        void Awake()
        {
            m_Draggable = GetComponent<UIDraggable>();
            audiosource = GetComponent<AudioSource>();
            animator = GetComponent<Animator>();
            
            m_Draggable.BeginDrag += m_Draggable_OnBeginDrag;
            m_Draggable.Drag      += m_Draggable_OnDrag;
            m_Draggable.EndDrag   += m_Draggable_OnEndDrag;
        }

        void Start()
        {
            m_Draggable.dragParentRoot = GetComponentInParent<InGameHud>().transform;
        }

        private int m_Team;

        /// <summary>
        /// The ability ID must exist in the static ability table, which supplies the view data. A
        /// spawnUnitId of 0 leaves the unit data null, so the drag bounds later use a zero unit
        /// radius. Returns the frame's color.
        /// </summary>
        public Color Init(int slot, GameAbilityData data, int team, bool interactable = true)
        {
            m_Team = team;
            m_Slot = slot;
            m_Instance = transform.gameObject;
            m_ViewData = StaticData.Instance.ability(data.ID).viewData;
            m_GameData = data;
            cardtab.Init(GameData, ViewData);
            m_Interactable = interactable;
            m_Btn.enabled = interactable;
            m_Draggable.enabled = interactable;
            if (m_EnergyCost != null) {
                m_EnergyCost.enabled = true;
                m_EnergyCost.text = m_GameData.Energy(team).ToString();
            }
            m_Overlay.fillAmount = 0f;
            
            m_UnitData = m_GameData.spawnUnitId == 0 ? null : GameUnitData.Get(m_GameData.spawnUnitId, m_GameData.level, m_GameData.rarity);

            return m_Frame.color;
        }

        /// <summary>
        /// Converts a screen point to the parent's local space through the UI camera, so the card
        /// can be placed under its parent.
        /// </summary>
        private Vector2 uiToLocal(Vector3 position) {
            return transform.parent.InverseTransformPoint(
                SingletonBehaviour<UICamera>.Instance.Camera.ScreenToWorldPoint(
                    position
                )
            );
        }

        /// <summary>
        /// The scale is captured before the interactability check so the end-of-drag handler can
        /// always restore it.
        /// </summary>
        void m_Draggable_OnBeginDrag(PointerEventData eventData, UIDraggable draggable) {
            defaultScale = transform.localScale;
            if(!m_Interactable) {
                return;
            }

            if (audiosource != null) {
                audiosource.clip = cardSelectSFX[GameManager_Local.Instance.gameRandom.Next(0, cardSelectSFX.Length)];
                audiosource.Play();
            }
            float unitRadius = 0;
            if (m_UnitData != null) unitRadius = (float)m_UnitData.bodyRadius/2f;

            // These are screen bounds of the drop area. Screen y comes from world x across the
            // level width, shifted by 5 and inset by half the unit's body radius on each side.
            // Screen x comes from world z between the team's minimum and maximum spawn positions
            // plus the camera offset, inset the same way.
            MaxY = Camera.main.WorldToScreenPoint( new Vector3(
	            -(float)GameConstants.LEVEL_WIDTH / 2 + 5 + unitRadius, 0,0)).y;
            MinY = Camera.main.WorldToScreenPoint( new Vector3(
	            (float)GameConstants.LEVEL_WIDTH / 2 + 5 - unitRadius, 0,0)).y;
			
            MaxX = Camera.main.WorldToScreenPoint(new Vector3(0, 0, 
	            (float)GameManager_Local.Instance.GetMaxSpawnY(m_Team, GameAbilityData.CastSpell(m_GameData.attackType)) + GameManager_Local.Instance.CameraOffset - unitRadius)).x;
            MinX = Camera.main.WorldToScreenPoint(new Vector3(0, 0, 
	            (float)GameManager_Local.Instance.GetMinSpawnY(m_Team, GameAbilityData.CastSpell(m_GameData.attackType)) + GameManager_Local.Instance.CameraOffset + unitRadius)).x;

            SingletonBehaviour<EventManager>.Instance.Send(new CardPickedUpEvent((AbilityId)GameData.ID));

            Select();
            
            if(OnSelected != null) {
                OnSelected.Invoke(m_Slot);
            }
        }
        
        void m_Draggable_OnDrag(PointerEventData eventData, UIDraggable draggable) {
            // Pause is requested on every drag event and released only in the end-drag handler.
            GameManager_Local.Instance.PauseforSkill(true);
            var widthToCheck = eventData.position.x >= MinX && eventData.position.x <= MaxX;
            var heightToCheck = eventData.position.y >= MinY && eventData.position.y <= MaxY;
            
            var raycastResultList = new List<RaycastResult>();
            GetComponentInParent<GraphicRaycaster>().Raycast(eventData, raycastResultList);
            // Over the player bar the card returns to full size and its position is marked
            // invalid, and the handler returns before any clamping.
            if (raycastResultList.Count > 0) {
                foreach (var result in raycastResultList)
                {
                    if (result.gameObject.name == "Player Bar")
                    {
                        ValidPositionSet = false;
                        transform.localScale = defaultScale;
                        return;
                    }
                }
            }

            // Outside the bounds, the offending axis takes the clamped pointer value. Once a valid
            // position has been set, the other axis reuses the last stored point instead of
            // following the pointer. If both axes are out, only the height branch runs. The
            // clamped pointer becomes the stored point, and the world hit point is taken from it.
            if(!widthToCheck || !heightToCheck) {
                var point5 = new Vector2(Mathf.Clamp(eventData.position.x,MinX, MaxX), Mathf.Clamp(eventData.position.y, MinY,MaxY));
                var p5 = uiToLocal(new Vector3(point5.x, point5.y));
                var p6 = uiToLocal(new Vector3(lastPosition.x, lastPosition.y));
                
                if(!heightToCheck) {
                    transform.localPosition = new Vector3(ValidPositionSet? p6.x : p5.x, p5.y, 0);
                    lastPosition = point5;
                } else if(!widthToCheck) {
                    transform.localPosition = new Vector3(p5.x, ValidPositionSet? p6.y : p5.y, 0);
                    lastPosition = point5;
                }

                LastHitPoint = GameManager_Local.Instance.GetHitPoint(lastPosition);
            } else {
                // Inside the bounds the card re-selects on every drag event, firing OnSelected
                // each time, and the hit point follows the pointer.
                Select();
                lastPosition = eventData.position;
                LastHitPoint = GameManager_Local.Instance.GetHitPoint(lastPosition);
            }

            ValidPositionSet = true;
            // The near-zero scale shrinks the card out of sight while a spot on the field is being
            // aimed at.
            transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        }

        void m_Draggable_OnEndDrag(PointerEventData eventData, UIDraggable draggable)
        {
            GameManager_Local.Instance.PauseforSkill(false);
            // The cancel event and the unpause happen even for a non-interactable card, before the
            // early return.
            SingletonBehaviour<EventManager>.Instance.Send(new CardCancelEvent((AbilityId)GameData.ID));

            if (!m_Interactable)
            {
                return;
            }
            
            // Clearing the stored point and hit point after each drag keeps a later drag from
            // reusing them.
            lastPosition = new Vector2(0,0);
            LastHitPoint = Vector3.zero;
            ValidPositionSet = false;
            transform.localScale = defaultScale;
            
            var raycastResultList = new List<RaycastResult>();
            GetComponentInParent<GraphicRaycaster>().Raycast(eventData, raycastResultList);
            if (raycastResultList.Count > 0)
            {
                foreach (var result in raycastResultList)
                {
                    // Dropping on the player bar deselects the card. During a move to the next
                    // wave, the drop also greys the card out and makes it non-interactable.
                    if (result.gameObject.name == "Player Bar")
                    {
                        Deselect();
                        if (GameManager_Local.Instance.GetCurrentGameState().movingToNextWave) {
                            SetActive(false);
                        }
                    }
                }
            }
        }

        public void CardSelected()
        {
	        if (!m_Interactable) {
		        return;
	        }
            if (m_Selected)
            {
                Deselect();
            }
            else
            {
                Select();
            }
        }

        public void Select()
        {
            m_Selected = true;

            if(OnSelected != null) {
                OnSelected.Invoke(m_Slot);
            }
        }

        public void Deselect()
        {
            m_Selected = false;
        }

        /// <summary>
        /// Publishes the played event, then deactivates and destroys the card's own GameObject, so
        /// the card must not be used after this call.
        /// </summary>
        public void Play()
        {
            SingletonBehaviour<EventManager>.Instance.Send(new CardPlayedEvent((AbilityId)GameData.ID));
            Deselect();
            m_Instance.SetActive(false);
            Destroy(m_Instance);
        }

        /// <summary>
        /// The overlay shows the missing share of the cost. With cost 4 and 1 energy, (4 − 1)/4 =
        /// 0.75, and the card goes inactive. At 4 or more energy the value is 0 or negative and
        /// clamps to 0, and an inactive card is reactivated.
        /// </summary>
        public void UpdateFill(float currentEnergy) {
             m_Overlay.fillAmount = Mathf.Max(0, (m_GameData.Energy(m_Team) - currentEnergy)/ m_GameData.Energy(m_Team));
            if(m_Overlay.fillAmount > 0) {
                SetActive(false);
            } else if(!m_Btn.enabled && !m_Interactable) {
                SetActive(true);
            }
        }

        private bool locked;
        
        public void SetLocked(bool locked) {
            // Re-applies the button's current state so the lock takes effect at once. After an
            // unlock the card stays inactive until UpdateFill or another SetActive call turns it
            // on.
            this.locked = locked;
            SetActive(m_Btn.enabled);
        }

        public void SetActive(bool active) {
            // A locked card stays inactive whatever is passed. The animator's Charging flag is set
            // to the opposite of the final state.
            active &= !locked;
            m_Image.color = (active) ? Color.white : Color.gray;
            m_Interactable = active;
            m_Btn.enabled = active;
            if(m_Draggable)
                m_Draggable.enabled = active;

            animator.SetBool("Charging", !active);
        }

        /// <summary>
        /// Unlike SetActive, this leaves the image color, draggable and animator as they are, and
        /// hides the cost label.
        /// </summary>
        public void Disable() {
            Deselect();
            m_Interactable = false;
            m_Btn.enabled = false;
            m_EnergyCost.enabled = false;
        }

        public void Enable() {
            Deselect();
            m_Interactable = true;
            m_Btn.enabled = true;
            m_EnergyCost.enabled = true;
        }
    }
}
