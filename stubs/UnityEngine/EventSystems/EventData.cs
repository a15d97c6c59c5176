// Stand-in for UnityEngine.EventSystems' event data: what a handler receives with an event.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        readonly EventSystem eventSystem;
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() { used = true; }
        public void Reset() { used = false; }
        public GameObject selectedObject
        {
            get { return eventSystem?.currentSelectedGameObject; }
            set { eventSystem?.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter, pointerPress, rawPointerPress, pointerDrag;
        public RaycastResult pointerCurrentRaycast, pointerPressRaycast;
        public bool eligibleForClick, dragging;
        public int pointerId, clickCount;
        public Vector2 position, delta, pressPosition;
        public InputButton button;
        public Camera enterEventCamera { get { return pointerCurrentRaycast.module?.eventCamera; } }
        public Camera pressEventCamera { get { return pointerPressRaycast.module?.eventCamera; } }
    }
}
