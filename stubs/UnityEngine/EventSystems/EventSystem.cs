// Stand-in for UnityEngine.EventSystems' UIBehaviour, EventSystem and raycasters: the selected object, and the UI
// raycast over the enabled raycasters (no hit unless a graphic lies under the point).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;
        bool selecting;

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set { if (value != null) { systems.Remove(value); systems.Insert(0, value); } }
        }
        public GameObject currentSelectedGameObject { get { return selected; } }
        public bool alreadySelecting { get { return selecting; } }

        protected override void OnEnable() { systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject go, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + go + "while already selecting an object.");
                return;
            }
            selecting = true;
            if (go != selected)
            {
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.deselectHandler);
                selected = go;
                ExecuteEvents.Execute(go, pointer, ExecuteEvents.selectHandler);
            }
            selecting = false;
        }

        // Every enabled raycaster's hits, the frontmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in BaseRaycaster.all.ToArray()) if (r.IsActive()) r.Raycast(eventData, raycastResults);
            raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder)
                : a.depth != b.depth ? b.depth.CompareTo(a.depth) : a.distance != b.distance ? a.distance.CompareTo(b.distance) : a.index.CompareTo(b.index));
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        protected override void OnEnable() { all.Add(this); }
        protected override void OnDisable() { all.Remove(this); }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance, index;
        public int depth, sortingLayer, sortingOrder;
        public Vector3 worldPosition, worldNormal;
        public Vector2 screenPosition;
        public bool isValid { get { return module != null && gameObject != null; } }
        public void Clear() { this = default(RaycastResult); }
    }
}
