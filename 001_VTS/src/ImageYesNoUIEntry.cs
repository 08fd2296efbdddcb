/*
 * Drives one image Yes/No prompt from setup to its result. Initialize copies the request into the
 * UI, positions the entry by slot and starts the show animation. Update ticks the lifetime, feeds
 * the remaining time to the request's text callback and runs the optional countdown. OK, Cancel,
 * session cancels and a timeout only start the hide animation. ImageYesNoUIHideDone then calls
 * ReadyToDelete, and deleteEntry reports the result, frees the request's textures, destroys this
 * object and unregisters it. CancelImmediatelyNoAnimation jumps straight to deleteEntry.
 * deleteStarted makes every close path run at most once.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ImageYesNoUIEntry : MonoBehaviour
{
    /// <summary>
    /// The entry's y position is −220 plus −365 per slot: slot 0 sits at −220 and slot 2 at −950.
    /// </summary>
    private const int OFFSET_PIXELS_PER_ENTRY = -365;
    private const int OFFSET_PIXELS_BASE = -220;
    /// <summary>
    /// Countdowns are clamped to between 1 s and 15 minutes (900 s).
    /// </summary>
    private const int MINS_MAX_COUNTDOWN = 15;

    private bool deleteStarted = false;
    private YesNoImageRequest currentRequest = null;
    private bool selectedAnswer = false;
    private bool hasCountdown;
    private bool countdownStopped;
    private bool finishedByCountdown;
    private int spotOnUI = -1;
    private float lifetime = -1.0f; // Difference between creation and time of selection.
    private float countdownLimit = -1.0f; // Used with the lifetime to display the timeout.
    /// <summary>
    /// Stays true until Initialize runs, so the inactive template's Update does nothing.
    /// </summary>
    private bool isTemplate = true;

    public RectTransform EntryTransform;
    public Animator EntryAnimator;
    public RawImage MainImage;
    public RawImage PixelImage;
    public Image FrameImage;
    public Image ImageBackground;
    public TMPro.TextMeshProUGUI MainText;
    public TMPro.TextMeshProUGUI SubText;
    
    // Countdown UI
    public GameObject CountdownObject;
    public Image CountdownIndicator;
    public CanvasGroup CountdownCanvasGroup;
    
    // Button text
    public TMPro.TextMeshProUGUI OKButtonText;
    public TMPro.TextMeshProUGUI CancelButtonText;

    void Awake()
    {

    }

    public void Initialize(YesNoImageRequest request, int uiSpot)
    {
        if (request == null)
            return;

        currentRequest = request;

        spotOnUI = uiSpot;
        
        bool pixelateImage = ConfigManager.GetBool(ConfigManager.C_API_CUSTOM_IMAGE_PIXELATE, false);
        
        MainImage.texture = request.GetMainTexture();
        MainImage.enabled = !pixelateImage;
        PixelImage.texture = request.GetPixelatedTexture();
        PixelImage.enabled = pixelateImage;
        
        // This is height over width, and the longer side stays at full scale. A 1920×1080 image
        // gets a y scale of 0.5625, and a 1080×1920 image gets an x scale of 0.5625.
        float aspectRatio = (float)request.GetMainTexture().height / (float)request.GetMainTexture().width;
        if (aspectRatio < 1)
        {
            MainImage.transform.localScale = new Vector3(1.0f, aspectRatio, 1.0f);
            PixelImage.transform.localScale = MainImage.transform.localScale;
        }
        else
        {
            MainImage.transform.localScale = new Vector3(1.0f/aspectRatio, 1.0f, 1.0f);
            PixelImage.transform.localScale = MainImage.transform.localScale;
        }
        
        deleteStarted = false;
        isTemplate = false;
        if (!currentRequest.HasFrame) // Get rid of frame if not needed
        {
            Destroy(FrameImage.gameObject);
        }
        if (!currentRequest.HasBackground) // Get rid of background if not needed
        {
            Destroy(ImageBackground.gameObject);
        }
        
        MainText.text = currentRequest.MainText;
        SubText.text = currentRequest.SecondaryText;

        // Adjust OK/Cancel text
        if (currentRequest.ButtonTextOverride_OK != null && !currentRequest.ButtonTextOverride_OK.IsNullOrEmptyOrWhitespace())
        {
            OKButtonText.text = currentRequest.ButtonTextOverride_OK;
        }
        else
        {
            OKButtonText.text = L.GetString("ok_b_1");
        }
        if (currentRequest.ButtonTextOverride_Cancel != null && !currentRequest.ButtonTextOverride_Cancel.IsNullOrEmptyOrWhitespace())
        {
            CancelButtonText.text = currentRequest.ButtonTextOverride_Cancel;
            
        }
        else
        {
            CancelButtonText.text = L.GetString("cancel");
        }
        
        bool subtextUsed = currentRequest.SecondaryText != null && !currentRequest.SecondaryText.IsNullOrEmptyOrWhitespace();
        SubText.gameObject.SetActive(subtextUsed);

        // A TimeLimit of 0 or below, such as −1, means there is no countdown, and the countdown
        // object is destroyed.
        hasCountdown = currentRequest.TimeLimit > 0.0001f;
        lifetime = 0f;
        if (hasCountdown)
        {
            if (!currentRequest.TimeLimitVisible)
            {
                // A hidden countdown still runs and still times out; only its display and its
                // button are disabled.
                CountdownCanvasGroup.interactable = false;
                CountdownCanvasGroup.alpha = 0.0f;
                CountdownCanvasGroup.gameObject.SetActive(false);
            }
            
            // Clamp countdown
            currentRequest.TimeLimit = currentRequest.TimeLimit.ClampBetween(1f, 60f*MINS_MAX_COUNTDOWN);
            
            if (!currentRequest.AllowCancelTimeout)
            {
                // Make countdown button not important (useful if a background can reject at any moment)
                CountdownCanvasGroup.interactable = false;
            }
        }
        // This is set even without a countdown; a limit of 0 or less then makes the text callback
        // receive 0.
        countdownLimit = currentRequest.TimeLimit;
        if (!hasCountdown)
        {
            Destroy(CountdownObject);
        }
        
        gameObject.SetActive(true);

        // Move down a little for each UI spot on screen
        int moveTarget = OFFSET_PIXELS_BASE + uiSpot*OFFSET_PIXELS_PER_ENTRY;
        Vector2 v = new Vector2(EntryTransform.anchoredPosition.x, moveTarget);
        EntryTransform.anchoredPosition = v;
    
        // Start animation
        EntryAnimator.SetBool("active", true);
    }

    void Update()
    {
        if (!isTemplate && !deleteStarted)
        {
            lifetime += Time.deltaTime;
            // The remaining seconds, never negative, are pushed every frame until closing starts.
            currentRequest.SetTextCallback?.Invoke((countdownLimit - lifetime).ClampBetween(0f, float.MaxValue));

            // If countdown exists, manage it. When it hits 100%, select NO answer and close
            if (hasCountdown)
            {
                // Example: with a 7.1 s limit, the progress is 0.5 after 3.55 s and the indicator
                // is half full. At 7.1 s the entry closes as a timed-out No.
                float CDProgress = (lifetime/countdownLimit).Clamp01();
                if (CDProgress >= 0.99999f)
                {
                    CDProgress = 1.0f;
                    if (!countdownStopped)
                    {
                        // Start closure after countdown has finished and not manually stopped
                        deleteStarted = true;
                        finishedByCountdown = true;
                        startRemoveEntryAnimation();
                    }
                }

                CountdownIndicator.fillAmount = 1f - CDProgress;

                if (countdownStopped)
                {
                    // Fade away after manually stopping
                    CountdownCanvasGroup.alpha = (CountdownCanvasGroup.alpha - Time.deltaTime * 6.0f).Clamp01();

                    if (CountdownCanvasGroup.alpha <= 0.0001f)
                    {
                        Destroy(CountdownObject);
                        hasCountdown = false;
                    }
                }
            }
        }
    }

    public void ClickedCountdown()
    {
        // Only stops a countdown that is still running; once closing has started, this click has
        // no effect.
        if (!hasCountdown || deleteStarted || countdownStopped)
            return;

        // Stopping the countdown can proceed: we didn't reach the end
        countdownStopped = true;
    }

    void startRemoveEntryAnimation()
    {
        deleteStarted = true;
        EntryAnimator.SetBool("active", false);
        // After the alpha fade-off ends, call ReadyToDelete

    }

    void deleteEntry()
    {
        deleteStarted = true;

        YesNoImageResult result = new YesNoImageResult();
        // Clamped so that even an instant cancel reports a positive duration.
        result.TimeTaken = lifetime.ClampBetween(0.0001f, float.MaxValue);
        result.HadTimeout = finishedByCountdown;
        // The result is Yes only when OK was chosen and the countdown did not expire; Cancel,
        // timeout and immediate cancel all give No.
        result.Result = !selectedAnswer || finishedByCountdown ? YesNoResult.No : YesNoResult.Yes;
        result.OriginalRequest = currentRequest;
    
        currentRequest.ResultCallback.Invoke(result);
        
        // Log the failure
        if (currentRequest.RequestedByPluginSessionID != null && currentRequest.RequestedByPluginSessionID.Length > 0 &&
            !currentRequest.RequestedByPluginSessionID.IsNullOrEmptyOrWhitespace())
        {
            VTubeStudioAPI.APIDebug(
                "User decided to" +
                (result.Result == YesNoResult.Yes ? " " : " not ") +
                "load custom data item: \"" + currentRequest.RequestIDForLogging + "\"."
            );
        }
        
        // The request's textures are freed before the entry is destroyed; Remove then drops the
        // entry from the manager's list and count.
        currentRequest.DestroyTextures();
        Destroy(gameObject);
        ImageYesNo.Instance().Remove(this);
    }

    public int GetSpotOnUI()
    {
        return spotOnUI;
    }

    public void CancelIfStartedDuringSession(string sessionID)
    {
        // Requires a matching session ID (compared case-insensitively, longer than one character),
        // CancelWhenSessionClosed and no close already in progress; the cancel is animated.
        if (sessionID != null && currentRequest != null &&
            currentRequest.RequestedByPluginSessionID != null && currentRequest.CancelWhenSessionClosed &&
            currentRequest.RequestedByPluginSessionID.Length > 1 &&
            currentRequest.RequestedByPluginSessionID.Equals(sessionID, StringComparison.InvariantCultureIgnoreCase) && !deleteStarted)
        {
            ClickedCancel();
        }
    }

    public void ClickedOK()
    {
        if (deleteStarted)
            return;

        selectedAnswer = true;
        startRemoveEntryAnimation();
    }

    public void ClickedCancel()
    {
        if (deleteStarted)
            return;

        selectedAnswer = false;
        startRemoveEntryAnimation();
    }

    /// <summary>
    /// Skips the animation and reports the result at once, unless closing has already begun.
    /// </summary>
    public void CancelImmediatelyNoAnimation()
    {
        if (deleteStarted)
            return;

        deleteEntry();
    }
    
    public void ReadyToDelete()
    {
        // Runs deleteEntry 0.01 s later, outside the animator callback.
        Invoke("deleteEntry", 0.01f);
    }

    public void ImageClicked()
    {
        // Swaps which of the two images is visible.
        bool wasPixelated = PixelImage.enabled;
        PixelImage.enabled = !wasPixelated;
        MainImage.enabled = wasPixelated;

        // Save the setting, so next time we start the prompt we load the viewer image toggle from what the user selected
        ConfigManager.SetBool(ConfigManager.C_API_CUSTOM_IMAGE_PIXELATE, !wasPixelated);
    }

    public void SetMainText(string text)
    {
        if (text == null)
            text = string.Empty;
        MainText.text = text;
    }

    public void SetSubText(string text)
    {
        if (text == null)
            text = string.Empty;
        SubText.text = text;
    }

    public bool HasID(string requestID)
    {
        // Compares the logging IDs through EQ; a null ID on either side never matches.
        return requestID != null && 
               currentRequest != null && currentRequest.RequestIDForLogging != null &&
               currentRequest.RequestIDForLogging.EQ(requestID);
    }

    public bool HasGroupID(string groupID)
    {
        return groupID != null &&
               currentRequest != null && currentRequest.RequestGroupID != null &&
               currentRequest.RequestGroupID.EQ(groupID);
    }
}
