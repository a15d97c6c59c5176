/*
 * Lets a draggable item inside a scroll view share gestures with it. At drag start, the angle from
 * the press point picks the handler: the item drags itself beyond 100 degrees either way or with
 * no ScrollRect parent. Otherwise the ScrollRect gets the whole gesture, with raycasts blocked
 * meanwhile. IsDragging tells later events which path was taken.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine;

namespace DalleNia.UI
{
    public class UIModButtonDraggable : UIDraggable
    {
        const float DRAG_ANGLE = 100;

        ScrollRect scrollRect
        {
            get { return GetComponentInParent<ScrollRect>(); }
        }

        CanvasGroup canvasGroup
        {
            get { return GetComponent<CanvasGroup>(); }
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // Degrees from the positive x axis, -180 to 180: a leftward swipe near 180 drags the
            // item, while rightward or vertical moves such as 90 scroll.
            var angle = Mathf.Atan2(eventData.position.y - eventData.pressPosition.y, eventData.position.x - eventData.pressPosition.x) * 180 / Mathf.PI;

            if (scrollRect == null || (angle < -DRAG_ANGLE || angle > DRAG_ANGLE))
            {
                base.OnBeginDrag(eventData);
            }
            else if (scrollRect != null)
            {
                scrollRect.OnBeginDrag(eventData);

                if (canvasGroup != null)
                {
                    canvasGroup.blocksRaycasts = false;
                }
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (IsDragging)
            {
                base.OnDrag(eventData);
            }
            else if (scrollRect != null)
            {
                scrollRect.OnDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (IsDragging)
            {
                base.OnEndDrag(eventData);
            }
            else if (scrollRect != null)
            {
                scrollRect.OnEndDrag(eventData);

                if (canvasGroup != null)
                {
                    canvasGroup.blocksRaycasts = true;
                }
            }
        }
    }
}
