// Stand-in for the engine's Scrollbar (UnityEngine.UI): value kept within 0..1; changes raise onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Scrollbar : Selectable
    {
        [Serializable]
        public partial class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_Value;

        [SerializeField]
        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public float value
        {
            get { return m_Value; }
            set
            {
                float newValue = Mathf.Clamp01(value);
                if (m_Value != newValue)
                {
                    m_Value = newValue;
                    m_OnValueChanged.Invoke(newValue);
                }
            }
        }
    }
}
