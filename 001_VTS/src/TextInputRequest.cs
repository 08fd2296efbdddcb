/*
 * Runs one modal text prompt at a time through a shared instance. AskForText checks its arguments,
 * then fills and sizes the window. After that, each edit, optional timed re-check and button click
 * passes the text through the caller's check function. Its four results color the input frame, set
 * the status line, show the warning icon and block or unblock OK. A click that passes closes the
 * window, builds a TextInputResult and hands it to the caller's callback. The object is then
 * deactivated a little over two seconds later, unless the callback opened a new request.
 */
using EditorCools;
using Lean.Gui;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TextInputRequest : AutoScaleWindow
{
    private const string LOG_TAG = "[TextInputDialog]";

    public LeanWindow MainWindow;
    public RectTransform MainWindowPanel;
    public TMP_InputField TextInputField;
    public RectTransform TextInputFieldRectTransform;
    public TextMeshProUGUI TextInputField_Text;
    public TextMeshProUGUI OKButtonText;
    public TextMeshProUGUI CancelButtonText;
    public TextMeshProUGUI MainTextField, StatusTextField, ExtensionTextField;
    public Texture2D TopTextureDefault, InputTextureDefault;
    public Texture2D TopTexture_Test, InputTexture_Test;
    public Scrollbar TextFieldScrollBar;
    public RawImage TopImage;
    public RawImage InputImage;
    public RawImage WarningImage;
    public HelpButton ShowHelpButton;
    public Image BadInputIndicator_Image;
    public Outline BadInputIndicator_Outline;
    public GameObject OKButtonClickBlocker;
    public GameObject CancelButton;

    /// <summary>
    /// Set in Awake by whichever instance wakes last, so Instance() returns null before any Awake
    /// has run.
    /// </summary>
    private static TextInputRequest _instance = null;
    /// <summary>
    /// Static, so the one-request-at-a-time rule spans all instances; it is true from a successful
    /// AskForText until an accepted button click.
    /// </summary>
    private static bool isActive = false;

    /// <summary>
    /// Check functions return (indicator color, status text, warning icon visible, input valid),
    /// and the default accepts everything.
    /// </summary>
    private Func<string, Tuple<Color, string, bool, bool>> currentInputCheckFunction = AllInputValid;
    private Action<TextInputResult> currentResultCallback;

    /// <summary>
    /// Holds the resolution recorded when a request opens, so the repeating poll rescales only
    /// after a real change.
    /// </summary>
    private static ResolutionChangeChecker resChange = new ResolutionChangeChecker();
    private static string requestLogID = string.Empty;

    /// <summary>
    /// Height of the input field for one line; each extra shown line adds pixelsPerLineAdded, up to
    /// maxShownLines lines.
    /// </summary>
    private const int baseLineSize = 125;
    /// <summary>
    /// Vertical anchored position of a one-line input field; extra lines shift it down by half
    /// their added height.
    /// </summary>
    private const int baseLinePos = -206;
    private float extraHeightForAdditionalLines = 0;
    private const float pixelsPerLineAdded = 70.01f;
    private const int maxShownLines = 29;

    /// <summary>
    /// Test hook for the editor button; it does nothing unless the editor is in play mode.
    /// </summary>
    [Button]
    private void testRequest()
    {
        if (!Application.isEditor || !Application.isPlaying)
        {
            return;
        }

        Debug.Log(LOG_TAG + " [Debug] Test request started.");

        Instance().AskForText(
        "test request", testResult, AcceptOnlyEmailAddresses, allowCancel: true, mainText: "This is the main text.", isMultiLine: false,
        extensionText: ".jpg", initialStatusText: StringHelper.GetInColor("status", Color.red, true),
        prefill: "test@example.com", showWhenEmpty: "Input text here", helpText: "test", helpURL: "https://google.com",
        buttonOverrideOK: "Save", buttonOverrideCancel: "Exit", characterLimit: 32,
        contentType: TMP_InputField.ContentType.Standard,
        topIconTexture: TopTexture_Test, inputIconTexture: InputTexture_Test
        );
    }

    /// <summary>
    /// Inspector values fed into the multiline test request below.
    /// </summary>
    [SerializeField][Range(0, 100)] private int lines_TEST = 10;
    [SerializeField][Range(0, 100)] private int linesMax_TEST = 10;
    private string multiLineText_TEXT = "aaaaaaaa\nbbbbbbbbbbb\ncccccccccc\naaaaaaaa\nbbbbbbbbbbb\ncccccccccc\n";
    [Button]
    private void testRequestMultiline()
    {
        if (!Application.isEditor || !Application.isPlaying)
        {
            return;
        }

        Debug.Log(LOG_TAG + " [Debug] Test request started (multiline).");

        bool isMultiLine = true;

        Instance().AskForText(
        "test request", testResult, AllInputValid, allowCancel: true, mainText: "This is the main text.", isMultiLine: isMultiLine, linesShown: lines_TEST, linesMax: linesMax_TEST,
        extensionText: ".jpg", initialStatusText: StringHelper.GetInColor("status", Color.red, true),
        prefill: multiLineText_TEXT, showWhenEmpty: "Input text here", helpText: "test", helpURL: "https://google.com",
        buttonOverrideOK: "Save", buttonOverrideCancel: "Exit", characterLimit: 99999999,
        contentType: TMP_InputField.ContentType.Standard,
        topIconTexture: TopTexture_Test, inputIconTexture: InputTexture_Test
        );
    }

    private void testResult(TextInputResult testResultObject)
    {
        if (!Application.isEditor || !Application.isPlaying)
        {
            return;
        }

        TextInputResult tr = testResultObject;
        Debug.Log(string.Format(LOG_TAG + " [Debug] Test request done: {0}, \"{1}\", \"{2}\", {3}", tr.Success, tr.TextResult, tr.TextResultTrimmed, tr.TimeTaken));
    }

    //Input check functions
    public static Tuple<Color, string, bool, bool> AllInputValid(string newText)
    {
        // A transparent color and an empty status leave the indicator invisible, while OK stays
        // unblocked.
        Color textColor = Colors.Color.TransparentWhite;
        string statusText = string.Empty;
        bool warningVisible = false;
        bool inputValid = true;

        return new Tuple<Color, string, bool, bool>(textColor, statusText, warningVisible, inputValid);
    }

    public static Tuple<Color, string, bool, bool> AllExceptEmptyOrWhitespace(string newText)
    {
        // Null and whitespace-only text count as empty, so "   " turns the frame red, shows the
        // warning and blocks OK.
        bool isEmpty = newText == null || StringHelper.IsNullOrEmptyOrWhitespace(newText);

        Color textColor = isEmpty ? Colors.Color.TextInvalidRed : Colors.Color.TextValidGreen;
        string statusText = isEmpty ? RedText("Cannot be empty.") : string.Empty;
        bool warningVisible = isEmpty;
        bool inputValid = !isEmpty;

        return new Tuple<Color, string, bool, bool>(textColor, statusText, warningVisible, inputValid);
    }

    public static Tuple<Color, string, bool, bool> AcceptOnlyEmailAddresses(string newText)
    {
        bool textValid = StringHelper.IsEmail(newText);

        // A null text never counts as valid, whatever IsEmail returns for it.
        bool isEmail = newText != null && textValid;

        Color textColor = isEmail ? Colors.Color.TextValidGreen : Colors.Color.TextInvalidRed;
        string statusText = isEmail ? string.Empty : RedText("Invalid email address.");
        bool warningVisible = !isEmail;
        bool inputValid = isEmail;

        return new Tuple<Color, string, bool, bool>(textColor, statusText, warningVisible, inputValid);
    }

    public static TextInputRequest Instance()
    {
        return _instance;
    }

    private void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        initItemSelectionWindow();
    }

    private void initItemSelectionWindow()
    {
        //Initially hide renderer
        GetComponent<CanvasGroup>().alpha = 0;
        // The window starts faded out and turned off, with no request active.
        MainWindow.TurnOff();
        isActive = false;

        //Full size
        RectTransform mainPanel = (RectTransform)transform;
        // Stretches the root panel horizontally across its parent.
        mainPanel.SetLeft(0);
        mainPanel.SetRight(0);

        //Item Selection Window auto scaling
        const int BASE_SIZE = 80;
        const int MAX_WIDTH = 2450;
        // Lets the AutoScaleWindow base class scale MainWindowPanel, using these two constants.
        SetAutoScaleWindow(MainWindowPanel, BASE_SIZE, MAX_WIDTH);
        SetWindowScalingActive(true);

        Debug.Log(LOG_TAG + " Text input request window initialized.");

        // Deactivates the object about 2.23 seconds after startup; AskForText cancels this
        // countdown before it shows the window.
        startHideCountdown();
    }

    /// <summary>
    /// Uses the given parameters to open a text input request and ask the user for input. <para />
    /// If the user allows canceling, turns on the cancel button. <para />
    /// If the user provides the input required by the checkFunction parameter, closes the window and calls the given callback function with a TextInputResult object.
    /// <para />
    /// <para />If logID is null, whitespace, or smaller than 2 chars, the request fails.
    /// If another request is already active, the request also fails.
    /// <para />
    /// <para />An input request that has anAutoCheckEverySeconds that is greater than 0 will check the input on the specified interval and can be used to 
    ///    periodically check something (for example the availability of a username).
    /// <para />
    /// If prefill is longer than characterLimit, it will be cut accordingly.
    /// If helpText is empty, the help button will be hidden.
    /// </summary>
    public bool AskForText(string logID, Action<TextInputResult> resultCallback, Func<string, Tuple<Color, string, bool, bool>> inputCheckFunction, bool allowCancel,
        string mainText, bool isMultiLine = false, int linesShown = 1, int linesMax = 1, float autoCheckEverySeconds = -1, string initialStatusText = null, string extensionText = null,
        string prefill = null, string showWhenEmpty = null, string helpText = null, string helpURL = null, string buttonOverrideOK = null, string buttonOverrideCancel = null,
        int characterLimit = 1024, TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Standard, Texture2D topIconTexture = null, Texture2D inputIconTexture = null)
    {
        //Param checks
        if (mainText == null) { mainText = string.Empty; }
        // Nulls become empty strings, so the Length, Trim and text assignments below need no null
        // checks.
        if (prefill == null) { prefill = string.Empty; }
        if (showWhenEmpty == null) { showWhenEmpty = string.Empty; }
        if (helpText == null) { helpText = string.Empty; }
        if (helpURL == null) { helpURL = string.Empty; }
        if (initialStatusText == null) { initialStatusText = string.Empty; }
        if (extensionText == null) { extensionText = string.Empty; }
        if (logID == null) { logID = string.Empty; }

        // Missing icons fall back to the default textures.
        if (topIconTexture is null) { topIconTexture = TopTextureDefault; }
        if (inputIconTexture is null) { inputIconTexture = InputTextureDefault; }

        logID = logID.Trim();
        // After trimming, the ID needs at least two characters; for example, " a " becomes "a" and
        // is rejected.
        if (logID == null || StringHelper.IsNullOrEmptyOrWhitespace(logID) || logID.Length <= 1)
        {
            Debug.LogError(LOG_TAG + " Invalid log ID. Log ID cannot be null, empty or whitespace.");
            return false;
        }

        if (resultCallback == null)
        {
            Debug.LogError(LOG_TAG + " Invalid result callback: cannot be null.");
            return false;
        }

        // Limits outside 1..99999999 fail the request before any UI changes.
        if (characterLimit <= 0 || characterLimit > 99999999)
        {
            Debug.LogError(string.Format(LOG_TAG + " Invalid character limit: {0}", characterLimit));
            return false;
        }

        // Checking both the static flag and the window state also rejects opening while the window
        // is still on without an active request.
        bool isOn = MainWindow.On;
        if (isActive || isOn)
        {
            Debug.LogError(LOG_TAG + " Cannot open text input request window because another request is already active.");
            return false;
        }

        // Cancels a pending deactivation from an earlier close, then reactivates the object in
        // case that countdown already disabled it.
        stopHideCountdown();
        gameObject.SetActive(true);
        requestLogID = "[" + logID + "]";
        isActive = true;

        if (inputCheckFunction == null) { inputCheckFunction = AllInputValid; }

        // OK stays blocked until the first check near the end of this method decides otherwise.
        OKButtonClickBlocker.SetActive(true);
        cancelAllowed = allowCancel; 
        CancelButton.SetActive(allowCancel);
        WarningImage.gameObject.SetActive(false);

        // linesShown is held to 1..29 and linesMax to at least 1.
        if(linesShown < 1) { linesShown = 1; } else if(linesShown > maxShownLines) { linesShown = maxShownLines; }
        if(linesMax < 1) { linesMax = 1; } else if(linesMax >= (int.MaxValue - 1)) { linesMax = int.MaxValue - 1; } //shouldnt matter anyway

        // Multi-line input needs both the flag and linesMax above 1; otherwise both line counts
        // collapse to one.
        multiLineTextInput = isMultiLine && linesMax > 1 ? true : false;
        if (!multiLineTextInput)
        {
            linesShown = 1;
            linesMax = 1;
        }

        // For example, 3 shown lines add 2 × 70.01 = 140.02 units of height to the field, and
        // through updateWindowScaleImmediately to the window.
        extraHeightForAdditionalLines = (linesShown - 1) * pixelsPerLineAdded;
        updateTextFieldHeight();

        TextInputField.lineType = multiLineTextInput ? TMP_InputField.LineType.MultiLineNewline : TMP_InputField.LineType.SingleLine;
        TextInputField.lineLimit = linesMax; 

        // The scrollbar shows only for multi-line input whose shown lines do not exceed the
        // maximum; 10 shown with 10 max shows it, while 29 shown with 5 max hides it.
        bool scrollbarVisible = multiLineTextInput && !(linesShown > linesMax);
        TextFieldScrollBar.enabled = scrollbarVisible; TextFieldScrollBar.gameObject.SetActive(scrollbarVisible);

        // For example, a 40-character prefill with a limit of 32 keeps its first 32 characters.
        if(prefill.Length > characterLimit) { prefill = prefill.Substring(0, characterLimit); }

        StatusTextField.text = initialStatusText;
        MainTextField.text = mainText;
        ExtensionTextField.text = extensionText;
        TextInputField.text = prefill;
        TextInputField.characterLimit = characterLimit;
        ((TextMeshProUGUI) TextInputField.placeholder.GetComponent<TextMeshProUGUI>()).text = showWhenEmpty;
        // Scrolls back to the top for each new request.
        TextFieldScrollBar.value = 0;

        bool helpButtonVisible = helpText.Length > 0;
        ShowHelpButton.SetHelp(helpText, helpURL);
        ShowHelpButton.gameObject.SetActive(helpButtonVisible);

        TopImage.texture = topIconTexture;
        InputImage.texture = inputIconTexture;

        // Blank or whitespace overrides fall back to the localized default button labels.
        OKButtonText.text = buttonOverrideOK != null && !StringHelper.IsNullOrEmptyOrWhitespace(buttonOverrideOK) ? buttonOverrideOK : L.GetString("ok_b_1");
        CancelButtonText.text = buttonOverrideCancel != null && !StringHelper.IsNullOrEmptyOrWhitespace(buttonOverrideCancel) ? buttonOverrideCancel : L.GetString("cancel");

        // The window is sized before TurnOn, and the current resolution becomes the baseline for
        // later change checks.
        updateWindowScaleImmediately();
        resChange.InitWithCurrentResolution();
        MainWindow.TurnOn();
        // On desktop, polls every 0.087 s after a 0.1 s delay; the CancelInvoke first keeps a
        // second repeating poll from stacking up.
        if (PlatformHelper.IsDesktop)
        {
            CancelInvoke(nameof(updateWindowScaleIfChanged));
            InvokeRepeating(nameof(updateWindowScaleIfChanged), 0.1f, 0.087f);
        }

        TextInputField.contentType = contentType;
        TextInputField.caretBlinkRate = 0.87f;

        currentInputCheckFunction = inputCheckFunction;
        currentResultCallback = resultCallback;
        // Checks the prefilled text at once so the blocker, colors and warning match it; this also
        // replaces the initial status text with the check's status text.
        setUIBasedOnCurrentInput(currentInputCheckFunction(TextInputField.text));

        // Any value up to 0 turns auto checks off; positive values are raised to at least 0.1 s,
        // so 0.05 checks every 0.1 s and 2 checks every 2 s. Any earlier repeating check is
        // cancelled first.
        autoCheckEverySeconds = MathExtensions.ClampBetween(autoCheckEverySeconds, -1, 999999);
        CancelInvoke(nameof(autoCheck));
        if (autoCheckEverySeconds > 0)
        {
            autoCheckEverySeconds = MathExtensions.ClampBetween(autoCheckEverySeconds, 0.1f, 999999);
            InvokeRepeating(nameof(autoCheck), autoCheckEverySeconds, autoCheckEverySeconds);
        }
        // Stored so autoCheck can skip requests that did not ask for timed checks.
        autoCheckSecs = autoCheckEverySeconds;

        // Start point for the TimeTaken reported in the result.
        startTime = Time.time;
        Debug.Log(LOG_TAG + " " + requestLogID + " Starting text input request.");

        return true;
    }

    public bool IsOpen()
    {
        // A missing MainWindow reports closed; otherwise the window counts as open while a request
        // is active or the window is still on.
        return MainWindow == null ? false : (isActive || MainWindow.On);
    }

    public static string RedText(string text)
    {
        // Null input gives an empty string rather than colored markup.
        return text == null ? string.Empty : StringHelper.GetInColor(text, Colors.Color.TextInvalid);
    }

    public static string GreenText(string text)
    {
        return text == null ? string.Empty : StringHelper.GetInColor(text, Colors.Color.TextValidGreen);
    }

    private void autoCheck()
    {
        // Ignores timer ticks after the request ended or when auto checks are off.
        if (!isActive || autoCheckSecs <= 0)
        {
            return;
        }

        TextChanged(TextInputField.text);
    }

    public void TextChanged(string newText)
    {
        if(newText == null)
        {
            newText = string.Empty;
        }

        // Check functions called from here always receive a non-null string.
        setUIBasedOnCurrentInput(currentInputCheckFunction(newText));
    }

    private bool multiLineTextInput = false;
    private bool cancelAllowed = false;
    private void setUIBasedOnCurrentInput(Tuple<Color, string, bool, bool> inputValidCheckResult)
    {
        // Item1 colors both the indicator image and its outline; an Item4 of false activates the
        // blocker over OK.
        BadInputIndicator_Image.color = inputValidCheckResult.Item1;
        BadInputIndicator_Outline.effectColor = inputValidCheckResult.Item1;
        StatusTextField.text = inputValidCheckResult.Item2;
        WarningImage.gameObject.SetActive(inputValidCheckResult.Item3);
        OKButtonClickBlocker.SetActive(!inputValidCheckResult.Item4);
    }

    /// <summary>
    /// Rescales only when resChange reports a resolution different from the last check.
    /// </summary>
    private void updateWindowScaleIfChanged() { if (resChange.updateResAndCheckIfChangedSinceLastCheck()) { updateWindowScaleImmediately(); } }

    //updates the scale of the input window to fit the current resolution
    private void updateWindowScaleImmediately()
    {
        // Scaling and the field height are updated before the main text is measured, so the height
        // below uses the current layout.
        UpdateScale();
        updateTextFieldHeight();
        MainTextField.ForceMeshUpdate();
        //calculating sizeDelta of the window for the current height of the main text and additional lines
        int rHeight = (int)(MathExtensions.ClampBetween(MainTextField.renderedHeight, 0.001f, float.MaxValue) * 1.013f + 725 + 0);
        // For example, a rendered main text height of 100 gives (int)(101.3 + 725) = 826, and 3
        // shown lines add (int)140.02 = 140, so the panel height is 966.
        rHeight += (int)MathExtensions.ClampBetween(extraHeightForAdditionalLines, 0, 999999);
        MainWindowPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rHeight);
        MainTextField.ForceMeshUpdate(); //update again so no lines get cut off
    }

    private void updateTextFieldHeight()
    {
        //need to do this so the window gets bigger downwards
        TextInputFieldRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, baseLineSize + extraHeightForAdditionalLines);
        // With 140.02 extra height, the field becomes 265.02 tall and its y moves to -206 - 70.01
        // = -276.01.
        TextInputFieldRectTransform.anchoredPosition = new Vector2(TextInputFieldRectTransform.anchoredPosition.x, baseLinePos - extraHeightForAdditionalLines + (extraHeightForAdditionalLines / 2.0f));
    }

    private float startTime = 0;
    private float autoCheckSecs = 0;

    /// <summary>
    /// Target of the hide countdown.
    /// </summary>
    private void deactivateUI() { gameObject.SetActive(false); }

    //called by OK and Cancel button
    public void ButtonClicked(bool wasOK)
    {
        // Clicks with no active request are ignored, so a repeated click cannot deliver a second
        // result.
        if (!isActive)
        {
            return;
        }

        string text = TextInputField.text;
        // Re-runs the check on the current text, so OK is judged on what is in the field now
        // rather than on the last shown state.
        Tuple<Color, string, bool, bool> inputValidCheckResult = currentInputCheckFunction(text);
        setUIBasedOnCurrentInput(inputValidCheckResult);

        bool okButtonAllowed = inputValidCheckResult.Item4;

        // OK needs valid input; Cancel needs cancelAllowed and ignores whether the input is valid.
        if ((wasOK && okButtonAllowed) || (cancelAllowed && !wasOK))
        {
            // Stops both repeating invokes before the window closes.
            CancelInvoke(nameof(autoCheck));
            CancelInvoke(nameof(updateWindowScaleIfChanged));
            MainWindow.TurnOff();

            float secsTaken = Time.time;
            // Cleared before the callback runs, so the callback can open a new request without
            // tripping the isActive guard in AskForText.
            isActive = false;

            TextInputResult result = new TextInputResult();
            result.TextResult = text == null ? string.Empty : text;
            result.TextResultTrimmed = result.TextResult.Trim();
            result.Success = wasOK;
            // For example, starting at 10.0 s and clicking at 13.5 s gives 3.511; the added 0.011
            // keeps the value above zero even for a click in the same frame.
            result.TimeTaken = MathExtensions.ClampBetween((secsTaken - startTime), 0, 999999) + 0.011f;

            if (wasOK)
            {
                Debug.Log(LOG_TAG + " " + requestLogID +" Finished text input request. Valid text input provided by user.");
            }
            else
            {
                Debug.Log(LOG_TAG + " " + requestLogID + " User canceled text input request.");
            }

            if (currentResultCallback != null)
            {
                currentResultCallback(result);
            }

            Debug.Log(LOG_TAG + " " + requestLogID + " Result callback has been executed.");

            // If the callback started a new request, isActive is true again and the object must
            // stay active, so no countdown starts.
            if (!isActive) { startHideCountdown(); }
        }
    }

    /// <summary>
    /// Restarts instead of stacking, because any earlier pending deactivation is cancelled first.
    /// </summary>
    private void startHideCountdown()
    {
        stopHideCountdown();
        Invoke(nameof(deactivateUI), 2.23f);
    }

    private void stopHideCountdown()
    {
        CancelInvoke(nameof(deactivateUI));
    }

    public bool RequestActive()
    {
        return isActive;
    }
}

/// <summary>
/// Success is true only when the window closed through OK; TimeTaken is measured in Time.time
/// seconds.
/// </summary>
public class TextInputResult
{
    public string TextResult;
    public string TextResultTrimmed;
    public bool Success;
    public float TimeTaken;
}
