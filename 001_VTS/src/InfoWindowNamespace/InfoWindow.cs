using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace InfoWindowNamespace
{
    /// <summary>
    /// The message popup. Shows one message at a time with an OK/close button and, if a link or
    /// event ID is given, a second button that opens the link or sends the event ID to every
    /// component's InfoWindowCallback(string).
    /// </summary>
    public class InfoWindow : SingletonMonoBehaviour<InfoWindow>
    {
        public static class InfoWindowArgs
        {
            public static class ButtonPosition
            {
                public const int _default = -1;
                public const int _1_button_middle = 1;
            }
        }

        private const string LOG_TAG = "[InfoWindow]";
        private const string DEFAULT_BUTTON_ID = "m_inf_b_1";
        private const string DEFAULT_CLOSE_BUTTON_ID = "ok_b_1";

        public bool IsShown { get; private set; }
        public string LastMessage { get; private set; }
        public string LastLinkOrEventID { get; private set; }
        public bool LastShownAsWarning { get; private set; }
        public bool LastShownAsError { get; private set; }
        public string LastButtonText { get; private set; }
        public string LastCloseButtonText { get; private set; }
        public bool LastAsksBeforeOpeningLink { get; private set; }
        public readonly List<string> ShownMessages = new List<string>();

        private readonly HashSet<string> doNotShowAgain = new HashSet<string>();
        private Action onButton;
        private Action onClose;

        private void Awake()
        {
            InitializeSingleton(this);
        }

        public void ShowInfo(string stringToShow, string eventId = null, bool showAsWarning = false, bool showAsError = false,
            int priority = -1, string buttonID = DEFAULT_BUTTON_ID, string cancelButtonID = null, bool hardClose = false,
            bool goBackOnClickedOrClosed = false, bool enableSecretSkipper = false, string appendTitle = null,
            Action onButtonPressed = null, Action onClosed = null, Action onShown = null, bool showBean = false,
            string closeButtonID = DEFAULT_CLOSE_BUTTON_ID, string bottomButtonKey = null, string buttonB1Text = null,
            bool askBeforeOpeningLink = false)
        {
            show(stringToShow, eventId, showAsWarning, showAsError, buttonID, bottomButtonKey ?? buttonB1Text ?? closeButtonID, appendTitle, onButtonPressed, onClosed);
            LastAsksBeforeOpeningLink = askBeforeOpeningLink;
            onShown?.Invoke();
        }

        public void ShowInfo(string stringToShow, bool showSpinner, bool showOkButton, float doAutoCloseAfterXTime, string okButtonOverride)
        {
            show(stringToShow, null, false, false, null, showOkButton ? okButtonOverride : null, null, null, null);
            if (doAutoCloseAfterXTime > 0f)
            {
                Invoke(nameof(Close), doAutoCloseAfterXTime);
            }
        }

        public void ShowInfo(string stringToShow, string eventId, bool okButtonOnly, bool cancelAvailable, int stanceIndex,
            string okText, string cancelText, bool cancelWorksAsCloseWithoutCancelEvent, bool useNoGoIconInsteadOfWarning,
            bool retainWindowBackground, string appendTitle, List<string> alwaysShowOnTopOfWindowIDs,
            List<string> alwaysShowOnTopOfEventIDs, bool addShadow, string placementIdentifier)
        {
            show(stringToShow, eventId, !useNoGoIconInsteadOfWarning, useNoGoIconInsteadOfWarning, okButtonOnly ? null : okText, placementIdentifier, appendTitle, null, null);
        }

        private void show(string text, string linkOrEventID, bool asWarning, bool asError, string buttonID, string closeButtonID, string title, Action buttonCallback, Action closeCallback)
        {
            LastMessage = string.IsNullOrEmpty(title) ? text : title + "\n\n" + text;
            LastLinkOrEventID = string.IsNullOrEmpty(linkOrEventID) ? null : linkOrEventID;
            LastShownAsWarning = asWarning;
            LastShownAsError = asError;
            LastButtonText = LastLinkOrEventID != null && buttonID != null ? L.GetString(buttonID) : null;
            LastCloseButtonText = L.GetString(closeButtonID ?? DEFAULT_CLOSE_BUTTON_ID);
            LastAsksBeforeOpeningLink = false;
            onButton = buttonCallback;
            onClose = closeCallback;
            IsShown = true;
            ShownMessages.Add(LastMessage);
            Debug.Log($"{LOG_TAG} {(asError ? "Error" : asWarning ? "Warning" : "Info")}: {LastMessage}" + (LastLinkOrEventID != null ? $" [{LastLinkOrEventID}]" : string.Empty));
        }

        /// <summary>
        /// The link/event button: opens the link, or sends the event ID to the components that wait
        /// for it, then closes the window.
        /// </summary>
        public void ButtonPressed()
        {
            string target = LastLinkOrEventID;
            Action callback = onButton;
            Close();
            callback?.Invoke();
            if (target == null)
            {
                return;
            }
            if (target.Contains("://"))
            {
                Application.OpenURL(target);
                return;
            }
            foreach (MonoBehaviour behaviour in FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                MethodInfo method = behaviour.GetType().GetMethod("InfoWindowCallback", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                method?.Invoke(behaviour, new object[] { target });
            }
        }

        public void OKPressed()
        {
            Close();
        }

        private void Close()
        {
            if (!IsShown)
            {
                return;
            }
            IsShown = false;
            Action callback = onClose;
            onButton = null;
            onClose = null;
            callback?.Invoke();
        }

        /// <summary>
        /// True if the message was already shown once through this check; otherwise remembers it and
        /// returns false.
        /// </summary>
        public bool CheckIfMessageIsInDoNotShowListAndAdd_External(string message)
        {
            return message != null && !doNotShowAgain.Add(message);
        }

        public void ResetIgnoredMessages()
        {
            doNotShowAgain.Clear();
        }
    }
}
