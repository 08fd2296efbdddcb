// Stand-in for TextMesh Pro's TMP_Dropdown (TMPro): keeps its options and selected index; setting
// value (kept inside the options) raises onValueChanged when it changes; RefreshShownValue writes
// the selected option's text into captionText. No list is drawn: the list is never expanded.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text;

            public Sprite image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private int m_Value;

        public List<OptionData> options = new List<OptionData>();

        public DropdownEvent onValueChanged = new DropdownEvent();

        public TMP_Text captionText;

        public bool IsExpanded { get; private set; }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool sendCallback)
        {
            input = Mathf.Clamp(input, 0, Mathf.Max(0, options.Count - 1));
            if (input == m_Value)
            {
                return;
            }
            m_Value = input;
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<OptionData> newOptions)
        {
            options.AddRange(newOptions);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = m_Value < options.Count ? options[m_Value].text : "";
            }
        }

        public void Hide()
        {
            IsExpanded = false;
        }
    }
}
