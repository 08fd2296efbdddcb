// Stand-in for TextMesh Pro's TMP_InputField (TMPro): keeps its text and settings; setting text
// (cut to characterLimit) raises onValueChanged, selecting or activating raises onSelect, deactivating raises
// onEndEdit and onDeselect. No keyboard input. The engine ships this type in the assembly
// Unity.TextMeshPro, which callers name when they look it up by reflection; that name is answered
// with the assembly holding this stand-in. Like the engine's prefab, it has a text and a placeholder
// text child.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public enum CharacterValidation
        {
            None,
            Digit,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            Regex,
            EmailAddress,
            CustomValidator
        }

        [System.Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [System.Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        static TMP_InputField()
        {
            System.AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new System.Reflection.AssemblyName(args.Name).Name == "Unity.TextMeshPro" ? typeof(TMP_InputField).Assembly : null;
        }

        [SerializeField]
        protected string m_Text = "";

        [SerializeField]
        protected string m_RegexValue = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit = new SubmitEvent();

        public SubmitEvent onSubmit = new SubmitEvent();

        public SelectionEvent onSelect = new SelectionEvent();

        public SelectionEvent onDeselect = new SelectionEvent();

        public ContentType contentType;

        public LineType lineType;

        public int lineLimit;

        public int characterLimit;

        public CharacterValidation characterValidation;

        public int caretPosition;

        public float caretBlinkRate = 0.85f;

        public TMP_Text textComponent;

        public Graphic placeholder;

        public bool isFocused { get; private set; }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        private void Awake()
        {
            textComponent ??= ChildText("Text");
            placeholder ??= ChildText("Placeholder");
        }

        private TextMeshProUGUI ChildText(string name)
        {
            var child = new GameObject(name).AddComponent<TextMeshProUGUI>();
            child.transform.SetParent(transform, false);
            return child;
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit)
            {
                value = value.Substring(0, characterLimit);
            }
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            caretPosition = Mathf.Min(caretPosition, value.Length);
            if (textComponent != null)
            {
                textComponent.text = value;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(value);
            }
        }

        public void Select()
        {
            ActivateInputField();
        }

        public void ActivateInputField()
        {
            if (isFocused)
            {
                return;
            }
            isFocused = true;
            onSelect.Invoke(m_Text);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }
    }
}
