using UnityEngine;
using TMPro;
using UnityEngine.Events;

namespace VTS
{
    public class SearchBarReuse : MonoBehaviour
    {
        private const string LOG_TAG = "[SearchBarReuse]";
        
        public TMP_InputField MainTextInput;
        public TextMeshProUGUI PlaceholderText;
        public GameObject MainGameObject;
        public GameObject TextFieldMainObject;
        public GameObject SearchIcon;
        public TextMeshProUGUI SearchBarHiddenText;

        private bool filterBarActive = true;

        private bool entryFieldHidden = false;

        public UnityEvent<string> TextChangedEvent;

        private static bool DO_DEBUG_LOG = false;

        void Awake()
        {
        
        }
        
        void Start()
        {
            SearchBarHiddenText.gameObject.SetActive(false);
            SearchIcon.SetActive(true);
            PlaceholderText.text = L.GetString("search_placeholder");
        }

        /// <summary>
        /// Callback for text changed event, so we enforce the setting without triggering events.
        /// </summary>
        /// <param name="newPlaceholderText">The new text for the placeholder</param>
        public void SetPlaceholderText(string newPlaceholderText)
        {
            if (newPlaceholderText == null)
            {
                newPlaceholderText = string.Empty;
            }

            PlaceholderText.text = newPlaceholderText;
        }

        public void ClearButtonClicked()
        {
            // The field is cleared without firing its own change event. TextChanged is then called
            // once by hand, so listeners are notified exactly one time.
            MainTextInput.SetTextWithoutNotify(string.Empty);
            TextChanged(string.Empty);
        }

        public void TextChanged(string newText)
        {
            if (DO_DEBUG_LOG)
            {
                Debug.Log($"{LOG_TAG} Text changed: {newText}");   
            }
            
            // When the bar is deactivated, text changes still update the icon but are not
            // forwarded to the filter.
            if (filterBarActive)
            {
                TextChangedEvent.Invoke(newText);
            }

            // The search icon shows only while the text is empty or whitespace, so it never
            // overlaps typed text.
            SearchIcon.SetActive(StringHelper.IsNullOrEmptyOrWhitespace(newText));
        }

        public void TextEditDone(string newText)
        {
            if (DO_DEBUG_LOG)
            {
                Debug.Log($"{LOG_TAG} Text edit done: {newText}");   
            }

            SearchIcon.SetActive(StringHelper.IsNullOrEmptyOrWhitespace(newText));

        }

        /// <summary>
        /// Use this to set if the entry field is hidden
        /// </summary>
        /// <param name="inputHidden">Flag for hidden or not</param>
        public void SetInputHidden(bool inputHidden)
        {
            entryFieldHidden = inputHidden;

            // The null-conditional guards against unassigned references here. The hidden flag is
            // stored but not otherwise read.
            TextFieldMainObject?.SetActive(!inputHidden);
            SearchBarHiddenText?.gameObject.SetActive(inputHidden);
        }
        
        /// <summary>
        /// Use this to set the text displayed in the secondary placeholder input field. This field is displayed in case the
        /// search bar is hidden (e.g. it is used to display the name of a profile).
        /// </summary>
        /// <param name="newHiddenInputText">New text to display in the field</param>
        public void SetInputHiddenText(string newHiddenInputText)
        {
            if (SearchBarHiddenText != null)
            {
                if (newHiddenInputText == null)
                {
                    newHiddenInputText = string.Empty;
                }

                SearchBarHiddenText.text = newHiddenInputText;
            }
        }
        
        /// <summary>
        /// Use this to hide the entire text bar with the placeholder field and the input field, but keep it running
        /// to catch any incoming text changes for filtering (e.g. if the user used a keyboard shortcut to
        /// filter something, we still need to catch those inputs).
        /// </summary>
        /// <param name="isActive"></param>
        public void Activate(bool isActive)
        {
            // Deactivating both hides the bar and stops filter events, since TextChanged checks
            // this flag.
            filterBarActive = isActive;
            
            MainGameObject?.SetActive(isActive);
        }
    }
}
