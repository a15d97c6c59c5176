// Stand-in for UnityEngine.UI.ScrollRect: dragging moves the content within the viewport, the normalized position
// is worked out from the two rects, the content keeps gliding with its velocity after a drag, and each move raises
// onValueChanged. Elastic bounds are held like clamped ones.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_Velocity, pointerStart, contentStart, lastPosition;
        bool dragging;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

        // The content's rect in the view's space; content smaller than the view counts as the view's size around its pivot.
        Rect ContentBounds()
        {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 a = viewRect.InverseTransformPoint(corners[0]), b = viewRect.InverseTransformPoint(corners[2]);
            Vector2 min = Vector2.Min(a, b), max = Vector2.Max(a, b), excess = viewRect.rect.size - (max - min);
            for (int axis = 0; axis < 2; axis++)
            {
                if (excess[axis] <= 0f) continue;
                min[axis] -= excess[axis] * m_Content.pivot[axis];
                max[axis] += excess[axis] * (1f - m_Content.pivot[axis]);
            }
            return new Rect(min, max - min);
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            Rect c = ContentBounds(), v = viewRect.rect;
            float hidden = c.size[axis] - v.size[axis];
            if (hidden <= 0f) return v.min[axis] > c.min[axis] ? 1f : 0f;
            return (v.min[axis] - c.min[axis]) / hidden;
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            Rect c = ContentBounds(), v = viewRect.rect;
            float hidden = c.size[axis] - v.size[axis];
            float shift = v.min[axis] - value * hidden - c.min[axis];
            if (Mathf.Abs(shift) <= 0.01f) return;
            var p = m_Content.anchoredPosition;
            p[axis] += shift;
            m_Velocity[axis] = 0f;
            SetContentAnchoredPosition(p);
        }

        void SetContentAnchoredPosition(Vector2 position)
        {
            var old = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = old.x;
            if (!m_Vertical) position.y = old.y;
            if (position == old) return;
            m_Content.anchoredPosition = position;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        // How far the content must move to stay within the view, for a move of delta.
        Vector2 Offset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            Rect c = ContentBounds(), v = viewRect.rect;
            for (int axis = 0; axis < 2; axis++)
            {
                if (!(axis == 0 ? m_Horizontal : m_Vertical)) continue;
                float minOffset = v.min[axis] - (c.min[axis] + delta[axis]), maxOffset = v.max[axis] - (c.max[axis] + delta[axis]);
                if (minOffset < -0.001f) offset[axis] = minOffset;
                else if (maxOffset > 0.001f) offset[axis] = maxOffset;
            }
            return offset;
        }

        public void StopMovement() { m_Velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out pointerStart);
            contentStart = m_Content.anchoredPosition;
            lastPosition = contentStart;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 cursor)) return;
            var position = contentStart + cursor - pointerStart;
            position += Offset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) dragging = false;
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (dragging)
            {
                if (m_Inertia && dt > 0f) m_Velocity = Vector2.Lerp(m_Velocity, (m_Content.anchoredPosition - lastPosition) / dt, dt * 10f);
            }
            else if (m_Velocity != Vector2.zero && dt > 0f)
            {
                if (!m_Inertia) m_Velocity = Vector2.zero;
                m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
                if (m_Velocity.magnitude < 1f) m_Velocity = Vector2.zero;
                var position = m_Content.anchoredPosition + m_Velocity * dt;
                var offset = Offset(position - m_Content.anchoredPosition);
                if (offset.x != 0f) m_Velocity.x = 0f;
                if (offset.y != 0f) m_Velocity.y = 0f;
                SetContentAnchoredPosition(position + offset);
            }
            lastPosition = m_Content.anchoredPosition;
        }
    }
}
