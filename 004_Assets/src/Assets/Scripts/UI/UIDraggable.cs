using DG.Tweening;
using DalleNia;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DalleNia.UI
{
    /// <summary>
    /// A draggable UI object, The object detatchs from its parent and joins the drag root
    /// to be displayed / dragged above all other UI.
    /// This object returns back to its original parent when the drag ends
    /// </summary>
    public class UIDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public delegate void DragEventDelegate(PointerEventData eventData, UIDraggable draggable);

        /// <summary>
        /// Called every frame the draggable is dragging
        /// </summary>
        public event DragEventDelegate Drag;

        /// <summary>
        /// Called when the draggable begins dragging
        /// </summary>
        public event DragEventDelegate BeginDrag;

        /// <summary>
        /// Called when the draggable stops dragging
        /// </summary>
        public event DragEventDelegate EndDrag;

        /// <summary>
        /// While dragging, this object is parented to this transform for rendering + dragging over other UI elements
        /// </summary>
        public Transform dragParentRoot;

        /// <summary>
        /// Optional. If set, the draggable UI, will try to maintain its current offset from the mouse while dragging
        /// </summary>
        public Vector2 dragOffset;

        /// <summary>
        /// If enabled, then the transform will animate back to its original position when the drag ends
        /// </summary>
        public bool animate = false;

        public bool Enabled { get; set; }

        private Vector3 startPosition;

        private Transform lastParent = null;
        private int lastSiblingIndex;
        private CanvasGroup canvasGroup;

        private bool dragging = false;
        public bool IsDragging { get { return dragging; } }

        /// <summary>
        /// Shared by every draggable. While one is dragging, CanDrag is false for all others, so
        /// only one can drag at a time.
        /// </summary>
        private static UIDraggable CurrentDraggable { get; set; }

        /// <summary>
        /// The component is fetched or added on first use, so there is always a CanvasGroup whose
        /// raycast blocking can be toggled.
        /// </summary>
        private CanvasGroup CanvasGroup
        {
            get
            {
                if (canvasGroup == null)
                {
                    canvasGroup = gameObject.GetComponent<CanvasGroup>();
                    if (canvasGroup == null)
                    {
                        canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }
                }

                return canvasGroup;
            }
        }

        /// <summary>
        /// Converts a screen position into the parent's local space through the UI camera. With no
        /// parent, the position is returned unchanged.
        /// </summary>
        private Vector2 uiToLocal(Vector3 position)
        {
            if (transform.parent == null)
            {
                return position;
            }

            return transform.parent.InverseTransformPoint(UICamera.Instance.Camera.ScreenToWorldPoint(position));
        }

        #region Draggable

        private bool CanDrag
        {
            get { return CurrentDraggable == null || CurrentDraggable == this; }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!CanDrag)
                return;

            // A second begin-drag while already dragging must not overwrite the saved parent and
            // position.
            if (!dragging)
            {
                // Doing some static membbers to prevent "Lost dragging" -> https://blogs.unity3d.com/2014/06/03/unlocking-the-drag-n-drop-interface-in-unity-4-6/

                CurrentDraggable = this;

                dragging = true;
                // Raycasts pass through the dragged object so targets under the pointer still
                // receive events.
                CanvasGroup.blocksRaycasts = false;

                // The parent, sibling index and local position are saved before reparenting so
                // ResetPosition can put the object back exactly.
                lastParent = transform.parent;
                lastSiblingIndex = GetComponent<RectTransform>().GetSiblingIndex();

                startPosition = transform.localPosition;
                transform.SetParent(dragParentRoot, true);

                if (BeginDrag != null)
                {
                    BeginDrag.Invoke(eventData, this);
                }
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!CanDrag)
                return;

            // After reparenting, the position is in dragParentRoot's space, with dragOffset added
            // on top.
            transform.localPosition = uiToLocal(eventData.position) + dragOffset;

            if (Drag != null)
            {
                Drag.Invoke(eventData, this);
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (!CanDrag)
                return;

            // The lock is released before the return animation, so another draggable can start
            // while this one moves back.
            CurrentDraggable = null;

            dragging = false;

            if (animate)
            {
                // startPosition is local to the old parent, so it is converted to world space for
                // DOMove. Raycasts stay off until ResetPosition runs on completion.
                transform.DOMove(lastParent.transform.TransformPoint(startPosition), 0.4f).SetEase(Ease.OutCubic).OnComplete(ResetPosition);
            }
            else
            {
                ResetPosition();
            }

            if (EndDrag != null)
            {
                EndDrag.Invoke(eventData, this);
            }
        }


        void OnDestroy()
        {
            // Releases the shared lock so a destroyed draggable cannot keep every other one from
            // dragging.
            CurrentDraggable = null;
        }

        private void ResetPosition()
        {
            CanvasGroup.blocksRaycasts = true;
            // The parent must be restored first because the sibling index and local position are
            // both relative to it.
            transform.SetParent(lastParent, true);
            transform.GetComponent<RectTransform>().SetSiblingIndex(lastSiblingIndex);
            transform.localPosition = startPosition;
        }

        #endregion Draggable
    }
}
