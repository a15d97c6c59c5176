/*
 * Presents one scheduled mission event as a toggle tab. Init resolves the event's static data from
 * the schedule, then fills the title, description, background and header frame. For character
 * events it also adds one icon per character that has an event token. Turning the toggle on raises
 * OnEventSelected through Selected. Update rewrites the timer text every frame, and TimeRemaining
 * wraps that cached text in a reset or end message. Awake must run before Init, which uses the
 * toggle that Awake caches.
 */
using DLC;
using Localization;
using LanlarixFSM;
using DalleNia.Shared;
using DalleNia.UI.Menus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI
{
    /// <summary>
    /// Serializable dictionary mapping each event status to its header frame sprite, so it can be
    /// set in the inspector.
    /// </summary>
    [System.Serializable]
    public class HeaderFrameDict : UnityCommon.Util.UDictionary<EventMissionTab.EventStatus, Sprite> { }

    [RequireComponent(typeof(Toggle))]
    public class EventMissionTab : MonoBehaviour
    {
        [SerializeField]
        private HeaderFrameDict headerBackgrounds;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Image headerBackground;
        [SerializeField]
        private TextMeshProUGUI titleLabel;
        [SerializeField]
        private TextMeshProUGUI timerLabel;
        [SerializeField]
        private TextMeshProUGUI descriptionLabel;

        [SerializeField]
        private Transform characterList;
        [SerializeField]
        private GameObject characterEventIconPrefab;

        [SerializeField]
        private GameObject selectedFrame;

        /// <summary>
        /// Last timer text built by Update. TimeRemaining reads this value.
        /// </summary>
        private string timeRemaining;
        private bool comingSoon = false;

        public MissionScheduleInstance scheduleInstance { get; set; }

        public EventMissionChainStatic eventStatic { get; private set; } = null;
        public string Title { get { return titleLabel.text; } }
        public string EventName { get { return eventStatic.viewData.name.Localize_Get(); } }
        public string EventDesc { get { return eventStatic.viewData.description.Localize_Get(); } }

        public Toggle m_Toggle { get; private set; }

        public enum EventStatus
        {
            DAILY,
            ACTIVE,
            COMING_SOON
        }

        #region Actions
        public System.Action<EventMissionTab> OnEventSelected;
        #endregion

        #region MonoBehaviors

        private void Awake()
        {
            m_Toggle = GetComponent<Toggle>();
            // Only a switch to on selects the tab; turning it off does nothing here. selectedFrame
            // stays hidden until UpdateToggle shows it.
            m_Toggle.onValueChanged.AddListener((bool value) =>
            {
                if (value)
                {
                    Selected(this);
                }
            });
            selectedFrame.SetActive(false);
        }
        #endregion

        public void Init(MissionScheduleInstance msi, ToggleGroup tg, bool comingSoon)
        {
            // Joining the group keeps at most one tab in it switched on.
            m_Toggle.group = tg;

            scheduleInstance = msi;

            // The schedule's event id indexes the mission chain collection.
            eventStatic = StaticData.Instance.allEventMissionChains.missionchain[msi.mission_event_id];

            // Starts off. If the toggle was on, the listener sees false and nothing is selected.
            m_Toggle.isOn = false;
            this.comingSoon = comingSoon;
            InitViewData();
        }

        private void InitViewData()
        {
            titleLabel.text = comingSoon == true ? "EVENT_COMING_SOON".Localize_Get() : eventStatic.viewData.name.Localize_Get();
            descriptionLabel.text = eventStatic.viewData.description.Localize_Get();
            // Placeholder until the first Update runs.
            timerLabel.text = "00:00:00";

            if (eventStatic.viewData.image != null)
            {
                // Loads asynchronously, and the sprite is assigned when the load completes.
                DalleNiaCaching.backing.Get(eventStatic.viewData.image)
                    .Then((Sprite spr) => { background.sprite = spr; });
            }

            // Daily missions use the DAILY frame, and character events use ACTIVE or COMING_SOON.
            // Any other type keeps the current header sprite.
            if (eventStatic.gameData.type == MissionChainData.MissionType.DAILY_MISSIONS)
            {
                if (headerBackgrounds[EventStatus.DAILY] != null)
                {
                    headerBackground.sprite = headerBackgrounds[EventStatus.DAILY];
                }
            }
            else if (eventStatic.gameData.type == MissionChainData.MissionType.CHARACTER_EVENT)
            {
                var status = comingSoon == false ? EventStatus.ACTIVE : EventStatus.COMING_SOON;
                if (headerBackgrounds[status] != null)
                {
                    headerBackground.sprite = headerBackgrounds[status];
                }

                // Icons are added under characterList without clearing earlier ones. Characters
                // without an event token sprite get no icon.
                foreach (var c in eventStatic.gameData.characters)
                {
                    var viewData = StaticData.Instance.allUnits.GetUnitAvatarData((int)c);

                    if (viewData.eventTokenSprite != null)
                    {

                        var g = GameObject.Instantiate(characterEventIconPrefab, characterList);

                        DalleNiaCaching.tokens.Get(viewData.eventTokenSprite).Then(
                        (Sprite spr) => { g.GetComponent<Image>().sprite = spr; });
                    }
                }
            }
        }

        public void Selected(EventMissionTab eventMissionTab)
        {
            // Turning the toggle on here also runs the listener from Awake, which calls back into
            // Selected.
            if (!IsOn())
            {
                m_Toggle.isOn = true;
            }

            OnEventSelected?.Invoke(eventMissionTab);
        }

        public bool IsOn()
        {
            return m_Toggle.isOn;
        }

        public void UpdateToggle(bool toggle)
        {
            selectedFrame.gameObject.SetActive(toggle);
        }

        private void Update()
        {
            // Without a schedule, the cached text is reset but the label keeps its last value.
            if (scheduleInstance == null)
            {
                timeRemaining = "00:00:00";
                return;
            }

            // A span of a day or more shows days and hours, so 2 days 3 hours gives "2d 3h". A
            // shorter span shows as "03:15:20".
            if (scheduleInstance.isActive())
            {
                var t = scheduleInstance.timeRemaining();

                if (t.Days >= 1)
                    timeRemaining = string.Format("{0:%d}d {1:%h}h", t, t);
                else
                    timeRemaining = t.ToString(@"hh\:mm\:ss");
            }
            else if (comingSoon)
            {
                // Upcoming events use a "3h 15m 20s" style under a day and wrap the text in the
                // localized begin-timer message.
                var t = scheduleInstance.timeUntilNextStartTime();

                if (t.Days >= 1)
                    timeRemaining = string.Format("{0:%d}d {1:%h}h", t, t);
                else
                    timeRemaining = string.Format("{0:%h}h {1:%m}m {2:%s}s", t, t, t);

                timeRemaining = new LocalizedString("EVENT_BEGIN_TIMER", timeRemaining);
            }
            else
            {
                // Expired events show the raw key text.
                timeRemaining = "EVENT_EXPIRED";
            }

            timerLabel.text = timeRemaining;
        }

        public string TimeRemaining()
        {
            // Daily missions use the reset message and every other type the end message. Both wrap
            // the text from the last Update.
            if (eventStatic.gameData.type == MissionChainData.MissionType.DAILY_MISSIONS)
            {
                return new LocalizedString("EVENT_RESET_TIMER", timeRemaining);
            }
            return new LocalizedString("EVENT_END_TIMER", timeRemaining);
        }

        public bool IsActive()
        {
            // A tab with no schedule counts as active.
            return scheduleInstance == null || scheduleInstance.isActive();
        }
    }
}
