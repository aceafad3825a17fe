// Stand-in for UnityEngine.UI.ScrollRect: scroll positions kept as values (raising onValueChanged); content is not moved or measured.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_NormalizedPosition = new Vector2(0f, 1f);   // left, top

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public Vector2 velocity { get; set; }

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                var v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == m_NormalizedPosition) return;
                m_NormalizedPosition = v;
                // Raised at once here; Unity raises it from LateUpdate after the content moves.
                m_OnValueChanged.Invoke(v);
            }
        }

        /// <summary>0 is the bottom, 1 the top.</summary>
        public float verticalNormalizedPosition
        {
            get => m_NormalizedPosition.y;
            set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value);
        }

        public void StopMovement() => velocity = Vector2.zero;

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        /// <summary>
        /// Zeroes velocity here; Unity's ScrollRect keeps it on drag end for inertia.
        /// </summary>
        public virtual void OnEndDrag(PointerEventData eventData) => StopMovement();
    }
}
