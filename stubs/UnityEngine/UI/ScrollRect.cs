// Stand-in for the engine's ScrollRect (UnityEngine.UI): keeps its normalised position and raises onValueChanged when it moves; no content layout.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class ScrollRect : UIBehaviour, IScrollHandler
    {
        [Serializable]
        public partial class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField]
        private bool m_Horizontal = true;

        [SerializeField]
        private bool m_Vertical = true;

        [SerializeField]
        private float m_ScrollSensitivity = 1f;

        [SerializeField]
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        [SerializeField]
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public float scrollSensitivity
        {
            get { return m_ScrollSensitivity; }
            set { m_ScrollSensitivity = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                if (m_NormalizedPosition != value)
                {
                    m_NormalizedPosition = value;
                    m_OnValueChanged.Invoke(value);
                }
            }
        }

        public virtual void OnScroll(PointerEventData data)
        {
        }
    }
}
