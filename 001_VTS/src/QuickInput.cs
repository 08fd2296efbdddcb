/*
 * Runs one modal text prompt at a time. AskForText validates its arguments, activates and fills
 * the window, places it by the mouse and stores a callback. Enter, the OK button, or Escape and
 * Cancel when allowed all go through buttonClicked. It closes the window and hands a
 * TextInputResult with the text, trimmed text, success flag and elapsed time to the stored
 * callback. The object deactivates itself two seconds after a close, and a new request cancels
 * that pending shutdown. The static hotkeysAllowed flag lets other code ask whether hotkeys may
 * fire while a prompt is open.
 */
using Lean.Gui;
using System;
using TMPro;
using UnityEngine;

public class QuickInput : SingletonMonoBehaviour<QuickInput>
{
    public const string LOG_TAG = "[QuickInput]";

    /// <summary>
    /// Static and set by each request, but it only matters while a prompt is open, since
    /// HotkeysAllowed returns true otherwise.
    /// </summary>
    private static bool hotkeysAllowed = true;

    private const int MAX_CHAR_LIMIT = 99999999;

    public LeanWindow BaseWindow;
    public RectTransform MainWindowPanel;
    public Animator QuickInputPositionAnimator;

    public TextMeshProUGUI InfoTextField;
    public TMP_InputField TextInputField;

    public QuickInputCat Cat;

    private bool on = false;
    private bool canCancel = false;

    private string requestLogID = string.Empty;
    private float startTime = -1f;

    private CanvasGroup mainCanvasGroup;

    /// <summary>
    /// Held from AskForText until buttonClicked takes and clears it, so each request's callback
    /// runs at most once.
    /// </summary>
    private Action<TextInputResult> currentResultCallback = null;

    #region Init

    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {
        initWindow();
    }

    #endregion
    #region Updating

    private void Update()
    {
        if(on && canCancel && Input.GetKeyDown(KeyCode.Escape) == true)
        {
            ClickedButtonCancel();
        }
    }

    #endregion

    private void initWindow()
    {
        mainCanvasGroup = GetComponent<CanvasGroup>();
        // Starts invisible and non-interactive. disableWindow also schedules the
        // self-deactivation, so the object goes inactive two seconds after startup unless a
        // request opens first.
        mainCanvasGroup.alpha = 0f;

        disableWindow();

        TextInputField.onSubmit.AddListener(inputDoneUserPressedEnter);

        RectTransform rT = (RectTransform)transform;
        rT.SetLeft(0f);
        rT.SetRight(0f);

        Invoke(nameof(turnOffDelayed), 2f);
    }

    public bool AskForText(string logID, Action<TextInputResult> resultCallback, bool allowCancel = true, bool allowHotkeys = true, int characterLimit = MAX_CHAR_LIMIT, string prefillText = null, string showWhenEmpty = null, string topText = null)
    {
        if(logID == null) { logID = string.Empty; }
        if(prefillText == null) { prefillText = string.Empty; }
        if(showWhenEmpty == null) { showWhenEmpty = string.Empty; }
        if(topText == null) { topText = string.Empty; }

        logID = logID.Trim();
        // After trimming, a log ID needs at least two characters, so "a" or "  b " are rejected.
        if(logID == null || StringHelper.IsNullOrEmptyOrWhitespace(logID) == true || logID.Length <= 1)
        {
            Debug.LogError(LOG_TAG + " Invalid log ID. Log ID cannot be null, empty or whitespace.");
            return false;
        }

        if(resultCallback == null)
        {
            Debug.LogError(LOG_TAG + " Invalid result callback: cannot be null.");
            return false;
        }

        // A zero or negative limit means no explicit limit and becomes MAX_CHAR_LIMIT, so the
        // check below only rejects values above it.
        if(characterLimit <= 0)
        {
            characterLimit = MAX_CHAR_LIMIT;
        }
        if(characterLimit <= 0 || characterLimit > MAX_CHAR_LIMIT)
        {
            Debug.LogError(LOG_TAG + " Invalid character limit: " + characterLimit);
            return false;
        }

        // A request is refused while this prompt or its base window still reports being on.
        bool baseWindowOn = BaseWindow.On;
        if(on == true || baseWindowOn == true)
        {
            Debug.LogError(LOG_TAG + " Cannot open quick text input request window because another request is already active.");
            return false;
        }

        // ready to begin

        CancelInvoke(nameof(turnOffDelayed));
        // Reactivates the object. The pending delayed turn-off was cancelled just before,
        // otherwise it would switch the prompt off mid-request.
        gameObject.SetActive(true);

        // Stored with brackets, so log lines read like "[QuickInput] [rename] Starting text input
        // request."
        requestLogID = "[" + logID + "]";
        currentResultCallback = resultCallback;

        canCancel = allowCancel;
        hotkeysAllowed = allowHotkeys;

        // set input field etc
        if(prefillText.Length > characterLimit)
        {
            prefillText = prefillText.Substring(0, characterLimit);
        }
        InfoTextField.text = topText;
        TextInputField.text = prefillText;
        TextInputField.characterLimit = characterLimit;
        TextInputField.placeholder.GetComponent<TextMeshProUGUI>().text = showWhenEmpty;
        TextInputField.caretBlinkRate = 0.87f;

        // show / begin

        enableWindow();

        // position in mouse

        Vector2 pos = MouseHelper.GetMousePositionNormalized(true);
        QuickInputPositionAnimator.SetFloat("X", pos.x);
        // The animator receives the mouse position's y with its sign flipped.
        QuickInputPositionAnimator.SetFloat("Y", -pos.y);

        // Start time for TimeTaken, which buttonClicked computes.
        startTime = Time.time;

        TextInputField.Select();

        Debug.Log(LOG_TAG + " " + requestLogID + " Starting text input request.");

        return true;
    }
    /// <summary>
    /// Enter submits only while a prompt is open, so submit events from the idle field are ignored.
    /// </summary>
    private void inputDoneUserPressedEnter(string newText)
    {
        if(on == true)
        {
            ClickedButtonOK();
        }
    }

    private void enableWindow()
    {
        on = true;
        mainCanvasGroup.blocksRaycasts = true;
        mainCanvasGroup.interactable = true;
        BaseWindow.TurnOn();

        Cat?.Set(true);
    }
    private void disableWindow()
    {
        BaseWindow.TurnOff();

        on = false;
        mainCanvasGroup.blocksRaycasts = false;
        mainCanvasGroup.interactable = false;
        Cat?.Set(false);

        // The object deactivates two seconds after any close unless AskForText cancels this first.
        Invoke(nameof(turnOffDelayed), 2f);
    }

    private void turnOffDelayed()
    {
        gameObject.SetActive(false);
    }

    public bool IsReadyAndCanBeOpened()
    {
        // Checks only the on flag, while AskForText also refuses while BaseWindow is still on.
        return on == false;
    }
    public bool IsOpen()
    {
        return on;
    }

    public void ClickedButtonOK()
    {
        buttonClicked(true);
    }
    public void ClickedButtonCancel()
    {
        // Escape and the cancel button do nothing when the request was opened with allowCancel
        // false.
        if(canCancel == false) { return; }

        buttonClicked(false);
    }

    private void buttonClicked(bool wasOK)
    {
        // Ignores a second click or Enter that arrives after the prompt already closed.
        if(on == false)
        {
            return;
        }

        string text = TextInputField.text;

        disableWindow();

        float endTime = Time.time;

        TextInputResult result = new TextInputResult();
        result.TextResult = (text != null) ? text : string.Empty;
        result.TextResultTrimmed = result.TextResult.Trim();
        result.Success = wasOK;
        // Elapsed seconds are clamped to 0..999999 and then 0.011 is added, so TimeTaken is never
        // zero; 2.5 s gives 2.511.
        result.TimeTaken = MathExtensions.ClampBetween((endTime - startTime), 0f, 999999f) + 0.011f;

        if(wasOK == true)
        {
            Debug.Log(LOG_TAG + " " + requestLogID + " Finished text input request. Valid text input provided by user.");
        }
        else
        {
            Debug.Log(LOG_TAG + " " + requestLogID + " User canceled text input request.");
        }

        // The callback and log ID are cleared before the callback runs, so a callback that opens a
        // new request (it can, because the on flag is already false) keeps that request's own.
        Action<TextInputResult> resultCallback = currentResultCallback;
        string finishedRequestLogID = requestLogID;
        currentResultCallback = null;
        requestLogID = string.Empty;

        resultCallback?.Invoke(result);

        Debug.Log(LOG_TAG + " " + finishedRequestLogID + " Result callback has been executed.");
    }

    public bool HotkeysAllowed()
    {
        if(on == false)
        {
            // With no prompt open, hotkeys are always allowed whatever the last request set.
            return true;
        }

        return hotkeysAllowed;
    }
}
