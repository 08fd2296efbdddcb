using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Progress bar with two texts, an optional icon and an optional cancel button. It fades in and out
/// and can be driven each frame by a callback.
/// </summary>
public class GenericFillBar : MonoBehaviour
{
    private const string LOG_TAG = "[GenericFillBar]"; // Log tag.
    private const float FADE_SPEED = 14.6f; // Visibility fade in speed.

    public RectTransform ProgressBar; // Main bar that slides.
    public Image ProgressBarImage; // Progress bar image. Needs to be disabled when no progress happened, otherwise it's shown a little bit, which looks bad, since the progress bar doesn't cover that whole background.
    public CanvasGroup VisibilityGroup; // Visibility controller.
    public TextMeshProUGUI TextA; // Overlay text top.
    public TextMeshProUGUI TextB; // Overlay text bottom.
    public Button CloseButton;
    public RawImage IconImage;

    private bool isOn; // Is this bar enabled?
    private bool isVisible; // Do we want to show this bar visibly? Otherwise it will be fading out.
    private bool hasIcon = true; // Is an icon set currently?
    private Action<GenericFillBar> currentFrameUpdate; // Current config item frame update.
    private Action currentCancelAction; // Called when the cancel button is clicked.

    [Range(0.0f, 1.0f), SerializeField] private float progress; // Progress in %. Based on that, the progress bar is moved.

    private void Awake()
    {
        TextA.text = String.Empty; // Default.
        TextB.text = String.Empty; // Default.
    }

    private void Start()
    {
    }

    public void Initialize(MultiSelectionWindowFillBarConfig config)
    {
        if (config == null || !config.ShowBar)
        {
            return;
        }

        // A null config, or one with ShowBar false, leaves the bar exactly as it was; it is not
        // reset.
        initializeInternal(config.FrameUpdate, config.ShowCancel, config.CancelClicked);
    }

    private void initializeInternal(Action<GenericFillBar> frameUpdate, bool showCancel, Action cancelClicked)
    {
        SetProgress(0f); // Reset.
        SetColor(Colors.Color.GenericFillBarDefaultColor);
        SetTextA(String.Empty);
        SetTextB(String.Empty);

        currentFrameUpdate = frameUpdate;
        currentCancelAction = cancelClicked;

        // A cancel button with no action is hidden instead of being shown doing nothing.
        if (showCancel && cancelClicked == null)
        {
            showCancel = false;
        }

        // Listeners are cleared first so that repeated initializing never stacks cancel handlers.
        CloseButton.onClick.RemoveAllListeners();
        if (showCancel)
        {
            CloseButton.gameObject.SetActive(true);

            // ReSharper disable once SimplifyLambdaSyntax
            CloseButton.onClick.AddListener(() =>
                                            {
                                                currentCancelAction?.Invoke();
                                            });
        }
        else
        {
            CloseButton.gameObject.SetActive(false);
        }

        isOn = true;
        enabled = true;
        gameObject.SetActive(true);
    }

    public void Reset()
    {
        currentFrameUpdate = null;
        currentCancelAction = null;
        CloseButton.onClick.RemoveAllListeners();

        isOn = false;
        gameObject.SetActive(false);
        enabled = false;
    }

    private void Update()
    {
        float currentFadeValue = VisibilityGroup.alpha;
        // Alpha changes by 14.6 per second, so a full fade takes about 0.07 seconds.
        if (isOn && isVisible)
        {
            currentFadeValue += Time.deltaTime * FADE_SPEED;
            currentFadeValue = currentFadeValue.Clamp01();
            VisibilityGroup.alpha = currentFadeValue;
        }
        else
        {
            currentFadeValue -= Time.deltaTime * FADE_SPEED;
            currentFadeValue = currentFadeValue.Clamp01();
            VisibilityGroup.alpha = currentFadeValue;
        }

        // Runs before the bar position is computed, so progress set in the callback shows in the
        // same frame.
        currentFrameUpdate?.Invoke(this);

        // Progress 0 maps to x -840 and progress 1 to x 670; 0.5 gives -85.
        float newBarX = progress.MapAndClamp(0.0f, 1f, -840f, 670f);
        if (progress <= 0.0000001f)
        {
            ProgressBarImage.enabled = false;
        }
        else
        {
            ProgressBarImage.enabled = true;
        }
        
        ProgressBar.anchoredPosition = new Vector2(newBarX, ProgressBar.anchoredPosition.y);
    }

    public bool IsOn()
    {
        return isOn;
    }

    public void SetProgress(float newProgress)
    {
        progress = newProgress.Clamp01();
    }

    public void SetTextA(string newText)
    {
        newText ??= String.Empty; // Set null string to empty string.
        // The leading spaces leave room for the icon. Text already set keeps or lacks this padding
        // until it is set again after SetIcon.
        TextA.text = hasIcon ? "       " + newText : newText;
    }

    public void SetTextB(string newText)
    {
        newText ??= String.Empty; // Set null string to empty string.
        TextB.text = hasIcon ? "           " + newText : newText;
    }

    public void SetColor(Color newColor)
    {
        ProgressBarImage.color = newColor;
    }

    public void SetVisible(bool newVisible)
    {
        isVisible = newVisible;
    }

    public void SetIcon(Texture2D newIcon)
    {
        hasIcon = newIcon != null;

        IconImage.texture = newIcon;
        IconImage.enabled = hasIcon;
    }
}
