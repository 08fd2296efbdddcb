/*
 * Animated transfer progress bar. SetOn drives the animator's "on" bool and resets progress to
 * zero when turned off. SetProgress sets a clamped target that a FadeFloat eases toward, and
 * Update writes the eased value to the fill image and the optional percent text. Update stops once
 * the value is within 0.001 of the target, and SetProgress restarts it when a new target is far
 * enough away. The TEST fields and button apply values from the inspector, but only in play mode.
 */
using EditorCools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollabControlClientBar : MonoBehaviour
{
    private const float MIN_PROGRESS_DIFF = 0.001f;
    private const string PERCENT_SUFFIX = "<size=16%> </size>%";


    public GameObject MainObject;
    public Animator BarAnimator;

    public TextMeshProUGUI ProgressText;
    public Image ProgressImage;

    public bool ShowText;


    private FadeFloat smoothProgress = new FadeFloat(0.16f, 0f);
    private float currentTargetProgress;
    [SerializeField]
    private bool animatingProgress;

    private bool currentlyOn;



    [SerializeField]
    private bool TEST_on;
    [SerializeField]
    [Range(0f, 1f)]
    private float TEST_val;


    private void Awake()
    {
        
    }

    private void Start()
    {
        SetOn(false);
        SetProgress(0f);
        
        // Forces at least one Update pass so the fill and text show the reset state.
        animatingProgress = true;

        if (ProgressText != null)
        {
            ProgressText.text = string.Empty;
        }
    }

    private void Update()
    {
        if (!animatingProgress)
        {
            return;
        }

        smoothProgress.Update();

        if (ProgressImage != null)
        {
            ProgressImage.fillAmount = smoothProgress.Value;
        }

        // While the bar is off, the text is blank even though the eased value may still be fading
        // toward zero.
        string valueString = currentlyOn ? GetProgressPercent().ToString() + PERCENT_SUFFIX : string.Empty;

        if (ProgressText != null)
        {
            ProgressText.text = ShowText ? valueString : string.Empty;
        }

        // Stops the per-frame work once the bar is close enough to its target.
        if (Mathf.Abs(currentTargetProgress - smoothProgress.Value) < MIN_PROGRESS_DIFF)
        {
            animatingProgress = false;
        }
    }


    public void SetOn(bool barOn)
    {
        currentlyOn = barOn;

        // The animator is only driven when its object is active; progress is still reset when the
        // bar turns off.
        bool doAnimate = BarAnimator != null && BarAnimator.gameObject.activeSelf && BarAnimator.gameObject.activeInHierarchy;

        if (doAnimate)
        {
            BarAnimator.SetBool("on", currentlyOn);
        }

        if (!currentlyOn)
        {
            SetProgress(0f);
        }
    }

    public void SetProgress(float newProgress)
    {
        currentTargetProgress = newProgress.Clamp01();
        smoothProgress.Target = currentTargetProgress;

        // Changes smaller than 0.001 do not restart the animation.
        if (Mathf.Abs(currentTargetProgress - smoothProgress.Value) >= MIN_PROGRESS_DIFF)
        {
            animatingProgress = true;
        }
    }

    /// <summary>
    /// Example: an eased value of 0.456 gives 46.
    /// </summary>
    public int GetProgressPercent()
    {
        return Mathf.RoundToInt(smoothProgress.Value.Clamp01() * 100f).ClampBetween(0, 100);
    }



    [Button]
    private void TEST_apply()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        SetOn(TEST_on);
        SetProgress(TEST_val);
    }
}
