using UnityEngine;
using UnityEngine.EventSystems;

namespace DalleNia.UI
{
    /// <summary>
    /// A UI object that can be dropped on.
    /// </summary>
    public class UIDropZone : MonoBehaviour
    {
        public delegate void DropEventDelegate(PointerEventData eventData, UIDraggable draggable);

        /// <summary>
        /// A drag is released over this drop zone
        /// </summary>
        public event DropEventDelegate OnDrop;

        /// <summary>
        /// Raises OnDrop for the given draggable. This class detects no drops itself, and nothing
        /// happens when no handler is subscribed.
        /// </summary>
        public void TriggerDrop(PointerEventData eventData, UIDraggable draggable)
        {
            if (OnDrop != null)
            {
                OnDrop(eventData, draggable);
            }
        }
    }
}
