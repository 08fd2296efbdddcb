/*
 * Runs the Windows-only settings panel for a Tobii eye tracker. Start shows a neutral status, and
 * about five seconds later initTobiiTracker restores the saved settings into the toggles and into
 * the static TobiiEyeTrackerData flags. After that, each toggle handler updates those flags or
 * TobiiController and persists the choice through ConfigManager. Every handler briefly covers the
 * panel with a click blocker that a timed Invoke removes. Other code pushes the status text and
 * the gaze preview through SetUIStatus and SetTobiiEyeTrackingData.
 */
using LeTai.TrueShadow;
using TMPro;
using Lean.Gui;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class TobiiControllerUI : SingletonMonoBehaviour<TobiiControllerUI>
{
    private const string LOG_TAG = "[TobiiTracker]";
    private const string TOBII_HELP_WEBSITE = "https://help.example/wiki/Tobii-Eye-Tracker";
    private const string TOBII_OFFICIAL_WEBSITE = "https://gaming.tobii.com/getstarted/";
    
    public HelpButton TobiiHelpButton;

    public StatusIndicator TobiiStatusIndicator;
    public TextMeshProUGUI TobiiStatusText;
    /// <summary>
    /// This overlay is shown for 0.7 seconds after each toggle or calibration click and is then
    /// hidden again by deactivateTobiiConfigClickBlocker.
    /// </summary>
    public GameObject TobiiConfigClickBlocker;

    /// <summary>
    /// Covers the calibration button while the tracker is off, so calibration can only be started
    /// with the tracker on.
    /// </summary>
    public GameObject TobiiCalibrationButtonClickBlocker;
    public LeanToggle TobiiOnOffToggle, TobiiHeadPosRotToggle, TobiiEyeXYToggle, TobiiVisualizeGazeToggle;

    public Animator TobiiPreviewDotAnimator;
    public GameObject TobiiPreviewDot;


    //
    // Tobii tracker config
    //
    private static bool tobiiOn = false;         // internal bool for Tobii on or off
    /// <summary>
    /// These flags are static, so IsOn can report the state without an instance.
    /// </summary>
    private static bool tobiiVisualize = false;  // internal bool for Tobii gaze visualization on or off

    /// <summary>
    /// Stays false until initTobiiTracker finishes. While it is false, the toggle handlers change
    /// runtime state but skip ConfigManager, so toggles turned on during the restore are not
    /// written back to config.
    /// </summary>
    private bool uiIsInitialized = false;

    /// <summary>
    /// On platforms other than Windows the object is destroyed, so the singleton is never
    /// registered there.
    /// </summary>
    private void Awake()
    {
        if (PlatformHelper.IsWindows)
        {
            InitializeSingleton(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }


    // Initialize UI based on program state
    private void Start()
    {
        if (PlatformHelper.IsWindows)
        {
            TobiiConfigClickBlocker.SetActive(false);

            TobiiHelpButton.SetHelp(
                L.GetString("tobii_eye_help_m") + "\n\n" +
                StringHelper.SizePercent(L.GetString("tobii_use_with_other_trackers"), 111) + "\n\n\n" +
                L.GetString("help_general_more_info_o") + "\n",
                TOBII_HELP_WEBSITE
            );
            TobiiStatusIndicator.SetStatus(UIStatus.Off);
            TobiiStatusText.text = "-";
            // Stays blocked until the saved config or the on/off toggle turns the tracker on.
            TobiiCalibrationButtonClickBlocker.SetActive(true);

            // The method is invoked by its string name after 5.2 seconds, so renaming
            // initTobiiTracker would silently stop the restore.
            Invoke("initTobiiTracker", 5.2f);
        }
    }

    private void initTobiiTracker()
    {
        Debug.Log(LOG_TAG + " Starting Tobii tracker initialization.");

        // Restore config
        tobiiOn = ConfigManager.GetBool(ConfigManager.C_TOBII_USE_EYE_TRACKING);
        tobiiVisualize = ConfigManager.GetBool(ConfigManager.C_TOBII_VISUALIZE_GAZE);
        // The three overwrite flags default to true when no value is stored, which matches the
        // initial values in TobiiEyeTrackerData.
        TobiiEyeTrackerData.OverwriteNormalEyeXY = ConfigManager.GetBool(ConfigManager.C_TOBII_OVERWRITE_EYE_XY, defaultValue: true);
        TobiiEyeTrackerData.OverwriteNormalPositionHeadXYZ = ConfigManager.GetBool(ConfigManager.C_TOBII_OVERWRITE_HEAD_POS, defaultValue: true);
        TobiiEyeTrackerData.OverwriteNormalRotationHeadXYZ = ConfigManager.GetBool(ConfigManager.C_TOBII_OVERWRITE_HEAD_ROT, defaultValue: true);

        // One toggle stands for both head flags and is switched on if either flag is true,
        // although the toggle handler always sets both flags together.
        if (TobiiEyeTrackerData.OverwriteNormalPositionHeadXYZ || TobiiEyeTrackerData.OverwriteNormalRotationHeadXYZ)
        {
            TobiiHeadPosRotToggle.TurnOn();
        }
        if (TobiiEyeTrackerData.OverwriteNormalEyeXY)
        {
            TobiiEyeXYToggle.TurnOn();
        }
        
        // The restore only turns toggles on. Toggles are assumed to start off, so a saved false
        // value needs no call.
        if (tobiiOn)
        {
            TobiiCalibrationButtonClickBlocker.SetActive(false);
            TobiiOnOffToggle.TurnOn();
        }

        if (tobiiVisualize)
        {
            TobiiVisualizeGazeToggle.TurnOn();
        }

        // Re-enable UI events
        uiIsInitialized = true;
    }

    public void TobiiHelpButtonClicked()
    {
        if (PlatformHelper.IsWindows && TobiiHelpButton != null)
        {
            TobiiHelpButton.ShowHelpIfNotNull();
        }
    }

    public void CalibrateButtonClicked()
    {
        if (PlatformHelper.IsWindows)
        {
            TobiiConfigClickBlocker.SetActive(true);
            // Repeated clicks queue several Invokes, and each one only hides the blocker.
            Invoke("deactivateTobiiConfigClickBlocker", 0.7f);

            TobiiController.Instance().CalibrateNow();
        }
    }


    public void Toggled_TobiiEyeTrackerOnOff(bool toggleOn)
    {
        tobiiOn = toggleOn;

        if(uiIsInitialized)
        {
            ConfigManager.SetBool(ConfigManager.C_TOBII_USE_EYE_TRACKING, toggleOn);
        }

        TobiiConfigClickBlocker.SetActive(true);
        Invoke ("deactivateTobiiConfigClickBlocker", 0.7f);


        // Turning the tracker on or off also unblocks or blocks the calibration button.
        if (tobiiOn)
        {
            Debug.Log(LOG_TAG + " Initializing Tobii tracker.");
            TobiiCalibrationButtonClickBlocker.SetActive(false);
            TobiiController.Instance().SetTracker(true);
        }
        else
        {
            Debug.Log(LOG_TAG + " Stopping Tobii tracker.");
            TobiiCalibrationButtonClickBlocker.SetActive(true);
            TobiiController.Instance().SetTracker(false);
        }
    }

    /// <summary>
    /// One toggle drives both the head position flag and the head rotation flag, and both are saved
    /// to config.
    /// </summary>
    public void Toggled_UseTobiiHeadTracking(bool toggleOn)
    {
        TobiiEyeTrackerData.OverwriteNormalPositionHeadXYZ = toggleOn;
        TobiiEyeTrackerData.OverwriteNormalRotationHeadXYZ = toggleOn;

        if (uiIsInitialized)
        {
            ConfigManager.SetBool(ConfigManager.C_TOBII_OVERWRITE_HEAD_POS, toggleOn);
            ConfigManager.SetBool(ConfigManager.C_TOBII_OVERWRITE_HEAD_ROT, toggleOn);
        }

        TobiiConfigClickBlocker.SetActive(true);
        Invoke("deactivateTobiiConfigClickBlocker", 0.7f);

        if (toggleOn)
        {
            Debug.Log(LOG_TAG + " Will use Tobii head position/rotation.");
        }
        else
        {
            Debug.Log(LOG_TAG + " Will not use Tobii head position/rotation.");
        }
    }

    public void Toggled_UseTobiiEyeTracking(bool toggleOn)
    {
        TobiiEyeTrackerData.OverwriteNormalEyeXY = toggleOn;

        if (uiIsInitialized)
        {
            ConfigManager.SetBool(ConfigManager.C_TOBII_OVERWRITE_EYE_XY, toggleOn);
        }

        TobiiConfigClickBlocker.SetActive(true);
        Invoke("deactivateTobiiConfigClickBlocker", 0.7f);

        if (toggleOn)
        {
            Debug.Log(LOG_TAG + " Will use Tobii eye XY gaze position.");
        }
        else
        {
            Debug.Log(LOG_TAG + " Will not use Tobii eye XY gaze position.");
        }
    }

    public void Toggled_VisualizeTobiiEyeTracking(bool toggleOn)
    {
        tobiiVisualize = toggleOn;

        if (uiIsInitialized)
        {
            ConfigManager.SetBool(ConfigManager.C_TOBII_VISUALIZE_GAZE, toggleOn);
        }

        TobiiConfigClickBlocker.SetActive(true);
        Invoke("deactivateTobiiConfigClickBlocker", 0.7f);


        if (tobiiVisualize)
        {
            Debug.Log(LOG_TAG + " Will visualize Tobii gaze when Tobii tracker is on.");
            TobiiController.Instance().SetVisualization(true);
        }
        else
        {
            Debug.Log(LOG_TAG + " Stopping Tobii tracker visualization.");
            TobiiController.Instance().SetVisualization(false);
        }
    }

    private void deactivateTobiiConfigClickBlocker()
    {
        TobiiConfigClickBlocker.SetActive(false);
    }

    /// <summary>
    /// Has no effect on platforms other than Windows. A null text is shown as empty.
    /// </summary>
    public void SetUIStatus(UIStatus newUIStatus, string newUIText)
    {
        if (PlatformHelper.IsWindows)
        {
            newUIText = newUIText ?? string.Empty;

            TobiiStatusIndicator.SetStatus(newUIStatus);
            TobiiStatusText.text = newUIText;
        }
    }

    /// <summary>
    /// Updates are ignored while the panel is hidden. pos drives the animator's "LeftRight" and
    /// "TopBottom" floats, and (0.5, 0.5) is the value SetUIVisible uses as a reset.
    /// </summary>
    public void SetTobiiEyeTrackingData(bool show, Vector2 pos)
    {
        if(uiIsVisible)
        {
            TobiiPreviewDotAnimator.SetFloat("LeftRight", pos.x);
            TobiiPreviewDotAnimator.SetFloat("TopBottom", pos.y);
            TobiiPreviewDot.SetActive(show);
        }
    }

    /// <summary>
    /// Returns the value from the last toggle change or, after initialization, from the restored
    /// config.
    /// </summary>
    public static bool IsOn()
    {
        return tobiiOn;
    }


    private bool uiIsVisible = false;
    /// <summary>
    /// The visibility flag is set before the reset call. When the panel becomes visible, the dot is
    /// reset to (0.5, 0.5). When it is hidden, the reset is skipped because uiIsVisible is already
    /// false, and the animator is disabled.
    /// </summary>
    public void SetUIVisible(bool isSelected)
    {
        uiIsVisible = isSelected;
        SetTobiiEyeTrackingData(true, new Vector2(0.5f, 0.5f));         // Just be safe and reset it 
        TobiiPreviewDotAnimator.enabled = isSelected;
    }
}
