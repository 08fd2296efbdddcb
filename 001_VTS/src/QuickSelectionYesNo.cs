/*
 * One timed yes/no prompt. Init sets its duration, text and visible parts and registers it with
 * the QuickSelection controller. Update then fades it in, advances the fill bar and detects
 * timeout each frame. It ends by a button click, a timeout or a cancel; each route sets its flag
 * and calls runDoneCallback. That method reports Yes, No, Timeout or Canceled once and unregisters
 * the prompt, after which Update only shrinks or fades the object until it destroys itself. The
 * hadTimeout, hadSelection, wasCanceled and doneCallbackCalled flags together decide whether it is
 * still ongoing.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuickSelectionYesNo : MonoBehaviour
{
    public const string LOG_TAG = "[QuickSelectionYesNo]";

    private const float FADE_TIME = 0.13f;

    public RectTransform MainRectTransform;

    public Image FillImage;
    public RectTransform FillImageRectTransform;

    public TextMeshProUGUI MainText;
    public RectTransform MainTextRectTransform;

    public CanvasGroup MainCanvasGroup;

    public AnimationCurve FadeOutScaleCurve;

    public GameObject ShowObject_Yes;
    public GameObject ShowObject_No;
    public GameObject ShowObject_Bar;

    /// <summary>
    /// Static and fetched on the first Init, so all prompts share one controller reference.
    /// </summary>
    private static QuickSelection quickSelectionController;

    /// <summary>
    /// timeToShow drives the bar and the timeout, while maxTime only caps the seconds reported to
    /// the callback.
    /// </summary>
    private float timeToShow = 3f;
    private float elapsedTime = 0f;

    private float progressPercentage = 0f;

    private string selectionID = string.Empty;
    private string groupID = string.Empty;

    private bool hadTimeout = false;
    private bool wasCanceled = false;

    private bool hadSelection = false;
    private bool selection = false;

    private float secondsSinceSelectionDone = 0f;

    private float secondsTakenForSelection = 0f;

    private bool doneCallbackCalled = false;
    private Action<string, string, QuickSelectResult, float, object> doneAction = null;

    private bool initialized = false;

    private float maxTime = 500000f;
    /// <summary>
    /// Multiplies the prompt clock. SlowDown lowers it, and Update raises it back by 0.5 per second
    /// within 0.21..1.
    /// </summary>
    private float timeScale = 1f;

    private object genericObjectForCallback;

    #region Init

    void Awake()
    {
    }

    void Start()
    {
    }

    #endregion

    private void Update()
    {
        // At 60 fps it recovers 0.0083 per frame, so from 0.21 it returns to 1 in about 1.6 s.
        timeScale = MathExtensions.ClampBetween(timeScale + (Time.deltaTime * 0.5f), 0.21f, 1f);

        // Cancelled prompts skip the bar and just fade out over FADE_TIME, then destroy
        // themselves.
        if(wasCanceled == true)
        {
            MainCanvasGroup.alpha -= (Time.deltaTime * (1f / FADE_TIME));
            MainCanvasGroup.alpha = MathExtensions.Clamp01(MainCanvasGroup.alpha);

            if(MainCanvasGroup.alpha <= 0.0001f)
            {
                Destroy(gameObject);
            }

            return;
        }

        bool destroy = false;

        float elapsedTimeMultiplier = 1f;

        if(hadSelection == true)
        {
            secondsSinceSelectionDone += Time.deltaTime;
            // After a choice the clock slows to a stop within about 0.48 s (1/2.1), freezing the
            // bar near where it was clicked.
            elapsedTimeMultiplier = MathExtensions.Clamp01(1f - (secondsSinceSelectionDone * 2.1f));

            // The curve is sampled over the first second after the choice, and after that it stays
            // at its value for 1.
            float scaleMul = FadeOutScaleCurve.Evaluate(MathExtensions.Clamp01(secondsSinceSelectionDone));
            MainRectTransform.localScale = new Vector3(scaleMul, scaleMul, 1f);

            // The fade starts 0.15 s after the choice, and from full opacity it takes FADE_TIME,
            // 0.13 s, to reach zero.
            if(secondsSinceSelectionDone > 0.15f)
            {
                MainCanvasGroup.alpha -= (Time.deltaTime * (1f / FADE_TIME));
                MainCanvasGroup.alpha = MathExtensions.Clamp01(MainCanvasGroup.alpha);

                destroy = (MainCanvasGroup.alpha <= 0.0001f);
            }
        }

        elapsedTime += (Time.deltaTime * elapsedTimeMultiplier * timeScale);

        if(hadTimeout == false && hadSelection == false)
        {
            // Fades in over the first FADE_TIME seconds of prompt time, then is held at full
            // opacity.
            if(elapsedTime <= FADE_TIME)
            {
                MainCanvasGroup.alpha += (Time.deltaTime * (1f / FADE_TIME));
                MainCanvasGroup.alpha = MathExtensions.Clamp01(MainCanvasGroup.alpha);
            }
            else
            {
                MainCanvasGroup.alpha = 1f;
            }
        }

        // With 1.5 s elapsed of a 3.01 s timeToShow, the bar fills to about 0.5.
        float fillAmount = (elapsedTime / timeToShow);
        // At or past the end the clock and bar are pinned to full, and an unanswered prompt times
        // out exactly once.
        if((timeToShow - elapsedTime) <= 0f)
        {
            elapsedTime = timeToShow;
            fillAmount = 1f;

            if(hadSelection == false && wasCanceled == false)
            {
                if(doneCallbackCalled == false)
                {
                    hadTimeout = true;
                    hadSelection = false;
                    wasCanceled = false;

                    // This equals timeToShow, and runDoneCallback clamps it by maxTime, so a 3 s
                    // prompt reports 3 rather than 3.01.
                    secondsTakenForSelection = elapsedTime;

                    MainCanvasGroup.interactable = false;
                    MainCanvasGroup.blocksRaycasts = false;

                    runDoneCallback();
                }
            }
        }

        FillImage.fillAmount = fillAmount;

        // After a timeout the prompt fades from its current opacity and is destroyed at zero.
        if(hadTimeout == true)
        {
            MainCanvasGroup.alpha -= (Time.deltaTime * (1f / FADE_TIME));
            MainCanvasGroup.alpha = MathExtensions.Clamp01(MainCanvasGroup.alpha);

            destroy = (MainCanvasGroup.alpha <= 0.0001f);
        }

        if(destroy == true)
        {
            Destroy(gameObject);
        }
    }

    public void SlowDown()
    {
        if(GetIsOngoing() == false)
        {
            return;
        }

        // Update clamps the scale to at least 0.21 before using it, and it recovers once calls
        // stop.
        timeScale -= Time.deltaTime * 2.1f;
    }

    public void Init(string ID, string group, string question, float showForSeconds, bool showYes, bool showNo, Action<string, string, QuickSelectResult, float, object> doneCallback, object genericObjectCanBeNull)
    {
        if(quickSelectionController == null)
        {
            quickSelectionController = SingletonMonoBehaviour<QuickSelection>.Instance();
        }

        MainRectTransform.anchoredPosition = Vector3.zero;

        // An input of 3 gives timeToShow 3.01 and maxTime 3; 0.1 gives 0.41 and 0.4; 100 gives
        // 60.01 and 60.
        timeToShow = MathExtensions.ClampBetween(showForSeconds, 0.4f, 60f) + 0.01f;
        maxTime = MathExtensions.ClampBetween(showForSeconds, 0.4f, 60f);
        elapsedTime = 0f;

        progressPercentage = 0f;

        MainCanvasGroup.alpha = 0f;
        FillImage.fillAmount = 0f;

        selectionID = (ID == null || StringHelper.IsNullOrEmptyOrWhitespace(ID)) ? string.Empty : ID;
        groupID = (group == null || StringHelper.IsNullOrEmptyOrWhitespace(group)) ? string.Empty : group;

        doneAction = doneCallback;
        genericObjectForCallback = genericObjectCanBeNull;

        // Buttons are only hidden here, so when both flags are true the prefab's own state decides
        // what shows.
        if(showYes == false)
        {
            ShowObject_Yes.gameObject.SetActive(false);
        }
        if(showNo == false)
        {
            ShowObject_No.gameObject.SetActive(false);
        }

        // Below -0.001 the timeout is disabled: the duration becomes huge, the bar is hidden and
        // the text moves to y 87.
        if(showForSeconds <= -0.001f)
        {
            timeToShow = float.MaxValue / 2f;
            maxTime = float.MaxValue / 2f;

            ShowObject_Bar.gameObject.SetActive(false);

            float addY = 87f;
            MainTextRectTransform.anchoredPosition = new Vector2(MainTextRectTransform.anchoredPosition.x, addY);
        }

        MainText.text = question == null || StringHelper.IsNullOrEmptyOrWhitespace(question) ? string.Empty : question;

        initialized = true;

        // Registration comes last, once the prompt is fully set up.
        quickSelectionController.AddRequest_Internal(this);
    }

    public void ClickedYesNoButton(bool yesButton)
    {
        // Only the first ending counts, and later clicks, cancels and the timeout check see these
        // flags and do nothing.
        if(hadTimeout == true || hadSelection == true || wasCanceled == true) { return; }

        secondsTakenForSelection = elapsedTime;

        selection = yesButton;
        hadSelection = true;
        hadTimeout = false;
        wasCanceled = false;

        MainCanvasGroup.interactable = false;
        MainCanvasGroup.blocksRaycasts = false;

        runDoneCallback();
    }

    private void cancelImmediately()
    {
        if(hadTimeout == true || hadSelection == true || wasCanceled == true || doneCallbackCalled == true) { return; }

        secondsTakenForSelection = elapsedTime;

        // Setting only wasCanceled sends Update into its early fade-out branch from the next frame
        // on.
        wasCanceled = true;
        hadSelection = false;
        hadTimeout = false;

        runDoneCallback();
    }

    public string GetID()
    {
        return selectionID;
    }
    public string GetGroup()
    {
        return groupID;
    }

    public bool GetIsOngoing()
    {
        // Ongoing means none of the three endings has happened and the callback has not run.
        if(hadTimeout == true || hadSelection == true || wasCanceled == true || doneCallbackCalled == true)
        {
            return false;
        }

        return true;
    }

    public bool CancelIfGroup(string requestGroupToCancel)
    {
        if(hadTimeout == true || hadSelection == true || wasCanceled == true || doneCallbackCalled == true) { return false; }

        // Compares against the stored group, which Init sets to empty for blank input, and the
        // controller filters blank groups before calling.
        if(requestGroupToCancel != null && StringHelper.EQ(requestGroupToCancel, groupID) == true)
        {
            cancelImmediately();
            return true;
        }

        return false;
    }

    public bool CancelIfID(string requestIDToCancel)
    {
        if(hadTimeout == true || hadSelection == true || wasCanceled == true || doneCallbackCalled == true) { return false; }

        if(selectionID != null && StringHelper.EQ(requestIDToCancel, selectionID) == true)
        {
            cancelImmediately();
            return true;
        }

        return false;
    }

    public bool Cancel()
    {
        if(hadTimeout == true || hadSelection == true || wasCanceled == true || doneCallbackCalled == true) { return false; }

        cancelImmediately();
        return true;
    }

    private void runDoneCallback()
    {
        // Guard so the callback and the unregistration happen at most once.
        if(doneCallbackCalled == true) { return; }

        if(doneAction != null)
        {
            // Reported time stays within 0.01..maxTime, and for a prompt without timeout maxTime
            // is huge, so the elapsed prompt time passes through.
            float takenTime = MathExtensions.ClampBetween(secondsTakenForSelection, 0.01f, maxTime);

            // Canceled is the default, so any state not matched below is reported as a cancel.
            QuickSelectResult resultEnum = QuickSelectResult.Canceled;
            if(hadTimeout == true)
            {
                resultEnum = QuickSelectResult.Timeout;
            }
            else if(wasCanceled == true)
            {
                resultEnum = QuickSelectResult.Canceled;
            }
            else if(hadSelection == true && selection == true)
            {
                resultEnum = QuickSelectResult.Yes;
            }
            else if(hadSelection == true && selection == false)
            {
                resultEnum = QuickSelectResult.No;
            }

            // Exceptions from the callback are logged instead of thrown, so the flag and
            // unregistration below still run.
            try
            {
                doneAction?.Invoke(selectionID, groupID, resultEnum, takenTime, genericObjectForCallback);
            }
            catch(Exception e)
            {
                Debug.LogError(LOG_TAG + " Error while running done callback. Reason: " + ((e != null && e.Message != null) ? e.Message : "NULL") + ". Stacktrace: " + ((e != null && e.StackTrace != null) ? e.StackTrace : "NULL") + ".");
            }
        }

        doneCallbackCalled = true;

        // This removal also happens inside the controller's cancel loops, which is why they
        // iterate a copy or return at once.
        quickSelectionController.RemoveRequest_Internal(this);
    }
}
