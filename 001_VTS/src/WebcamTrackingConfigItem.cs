/*
 * Drives the desktop webcam tracking settings panel. On Start it restores the saved webcam,
 * quality level and tracker type from ConfigManager, and it lets the user change them through item
 * selection windows. It then starts or stops one of three tracker back ends. The quality level
 * picks the back end: Level_6 and Level_8 go to mxStarter/mxTracker on Windows, Level_7 sends FPS,
 * confidence and calibration to the MediaPipe controller, and other levels use the OpenSee
 * launcher and dataReceiver. trackingStatus is the shared state: StartTracking and StopTracking
 * set it, and the status text, click blockers and preview window methods read it.
 * WebcamTrackingType holds the tracker-type enum with its fixed display order and localized names.
 */
using VTS;
using OpenSee;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Lean.Gui;

public class WebcamTrackingConfigItem : MonoBehaviour
{
    private const string LOG_TAG = "[WebcamManager]";

    // Required stuff.
    public ItemSelectionWindow itemSelectionWindow;
    public InfoWindowNamespace.InfoWindow infoWindow;
    public WebcamManager webcamManager;
    public OpenSeeLauncher webcamLauncher;
    public WT_OpenSeeFace dataReceiver;
    public MediapipeFaceController mediapipeController;
    public MXTracker mxTracker;
    public MXStarter mxStarter;
    public LeanToggle webcamAutostartOnOffToggle;
    public LeanToggle legacyWebcamDshowToggle;

    // UI stuff.
    private string WebcamQualitySelectionEventID = ItemSelectionWindow.EventID("WebcamTrackingQuality_" + Guid.NewGuid().ToString());
    private string WebcamTrackingTypeSelectionEventID = ItemSelectionWindow.EventID("WebcamTrackingType_" + Guid.NewGuid().ToString());
    public TextMeshProUGUI webcamNameText;
    public TextMeshProUGUI webcamInfoText;
    public TextMeshProUGUI webcamTrackingQualityText;
    public TextMeshProUGUI webcamTrackingTypeText;
    public TextMeshProUGUI webcamStatusText;
    public TextMeshProUGUI webcamFPSText;
    public RawImage webcamPreviewImage;
    public TextMeshProUGUI webcamConfidenceText;
    public SteamManager steamManager;
    public ConfigTab_Camera cameraConfigTab;
    public GameObject startTrackingBlocker;
    public GameObject stopTrackingBlocker;
    public GameObject qualityClickBlocker;
    public GameObject typeClickBlocker;
    public GameObject webcamClickBlocker;
    public Animator webcamPreviewWindowAnimator;
    public Animator handPreviewWindowAnimator;
    public WebcamShowPoints webcamVisualizer;
    public MXLandmarkVisualizer mxWebcamVisualizer;
    public MediapipeFaceVisualizer mediapipeFaceVisualizer;

    public GenericSlider webcamFPSLimitSlider;

    public RawImage TrackerLogoImage;
    public Texture2D TrackerLogo_OSF;
    public Texture2D TrackerLogo_MX;
    public Texture2D TrackerLogo_Mediapipe;
    public GameObject MXTrackerPreview;
    public GameObject OSFTrackerPreview;
    public GameObject MediapipeTrackerPreview;
    public MXParamFinetuning MXFinetuning;

    /// <summary>
    /// The webcam chosen by the user, loaded on Start and replaced in WebcamSelectedByUser;
    /// StartTracking reads its "WIDTHxHEIGHT" resolution and fps strings on the MX and non-Windows
    /// paths.
    /// </summary>
    private SavedWebcamConfig savedWebcam;
    private WebcamTrackingQuality currentTrackingQualityLevel;
    private WebcamTrackingType.TrackerType currentTrackingType;
    /// <summary>
    /// True only after a launch path in StartTracking runs, and false again after StopTracking or a
    /// failed start; read by the status text and by every preview-visibility method.
    /// </summary>
    private bool trackingStatus;
    /// <summary>
    /// Lets the first setStatus call run even when the camera tab is not selected, so the status
    /// text is filled once; later calls return early while the tab is hidden.
    /// </summary>
    private bool setStatusForFirstTime;

    private int macOSWebcamID = -1;
    public const int WEBCAM_FPS_LIMIT_DEFAULT = 60;
    /// <summary>
    /// Kept in step with the slider by Awake and WebcamFPSLimitChanged; StartTracking passes the
    /// webcam's own FPS rather than this value.
    /// </summary>
    private int webcamFPSLimit = WEBCAM_FPS_LIMIT_DEFAULT;

    private void Awake()
    {
        // Initialize takes the slider name and config key and returns the starting value, which is
        // stored here before Start runs.
        webcamFPSLimit = webcamFPSLimitSlider.Initialize("Slider_Webcam_FPS_Limit", ConfigManager.C_WEBCAM_FPS_LIMIT, true, false);
    }

    // Use this for initialization
    void Start()
    {
        webcamInfoText.text = string.Empty;
        webcamTrackingTypeText.text = string.Empty;
        // On non-desktop platforms the panel object is destroyed and none of the timers below are
        // scheduled.
        if (!PlatformHelper.IsDesktop)
        {
            Destroy(gameObject);
            return;
        }
        savedWebcam = SavedWebcamConfig.FromSavedWebcam();
        currentTrackingQualityLevel = GetSavedWebcamTrackingQualityLevel();
        currentTrackingType = GetSavedWebcamTrackingType();
        setTrackingQualityOnUI(currentTrackingQualityLevel);
        setTrackingTypeOnUI(currentTrackingType);
        // False unblocks the start, quality, type and webcam controls and blocks the stop control,
        // matching the not-tracking state.
        setClickBlockers(false);
        // Polls the status every 0.5 s, starting 6 s after Start.
        InvokeRepeating("setStatus", 6.0f, 0.5f);
        // Delayed by 2 s; setWebcamInfoOnUI reads OpenSee.isNetworkTracker and savedWebcam.
        Invoke("setWebcamInfoOnUI", 2);
        bool legacyWebcamConfig = ConfigManager.GetBool(ConfigManager.C_WEBCAM_LEGACY, false);

        if (legacyWebcamConfig)
        {
            // The toggle reflects the saved value; StartTracking later reads
            // legacyWebcamDshowToggle.On when launching the MX tracker.
            legacyWebcamDshowToggle.TurnOn();
            Debug.Log("[WebcamManager] Will try to use DirectShow instead of Microsoft Media Foundation for webcam access.");
        }
        else
        {
            Debug.Log("[WebcamManager] Will use Microsoft Media Foundation.");
        }

        bool autoStartWebcam = ConfigManager.GetBool(ConfigManager.C_WEBCAM_AUTOSTART, false);
        if (autoStartWebcam)
        {
            webcamAutostartOnOffToggle.TurnOn();
            Debug.Log("[WebcamManager] Attempting to initialize camera on startup...");
            // Autostart runs 3.2 s after Start, after the webcam info is filled at 2 s and before
            // the first status poll at 6 s.
            Invoke("StartTracking", 3.2f);
        }
    }

    /// <summary>
    /// Slider callback; only newValue is used.
    /// </summary>
    public void WebcamFPSLimitChanged(string sliderName, int newValue, float percentage)
    {
        webcamFPSLimit = newValue;
    }

    /// <summary>
    /// Fills the running/DLC status lines and the FPS and confidence read from the back end that
    /// matches the current quality level, with the same level mapping that DoCalibrationNow uses.
    /// </summary>
    void setStatus()
    {
        if (setStatusForFirstTime)
        {
            if (!cameraConfigTab.IsSelected())
            {
                return;
            }
        }
        else
        {
            setStatusForFirstTime = true;
        }
        string running = (trackingStatus ? L.GetString("webcam_tracking_status_on") : L.GetString("webcam_tracking_status_off"));
        string dlc = (steamManager.GotOSFWebcamDLC() ? L.GetString("webcam_dlc_purchased") : L.GetString("webcam_dlc_not_purchased"));
        webcamStatusText.text = running + "\n" + dlc;

        // Level_6 and Level_8 read from mxTracker, Level_7 from mediapipeController, and any other
        // level from dataReceiver. For example, a back end reporting 25 FPS and 87 confidence
        // shows "25" and "87%"; mxTracker values are truncated by the int cast, so 29.9 becomes
        // 29.
        bool maxineModelSelected = (currentTrackingQualityLevel == WebcamTrackingQuality.Level_6 || currentTrackingQualityLevel == WebcamTrackingQuality.Level_8);
        bool mediapipeActive = (currentTrackingQualityLevel == WebcamTrackingQuality.Level_7);

        int maxineFPS = 0;
        int maxineConfidence = 0;
        if (maxineModelSelected)
        {
            maxineFPS = (int)mxTracker.GetTrackingFPS();
            maxineConfidence = (int)mxTracker.GetTrackingConfidence();
        }
        else if (mediapipeActive)
        {
            maxineFPS = mediapipeController.GetTrackingFPS();
            maxineConfidence = mediapipeController.GetTrackingConfidence();
        }
        else
        {
            maxineFPS = dataReceiver.GetTrackingFPS();
            maxineConfidence = dataReceiver.GetTrackingConfidence();
        }
        webcamFPSText.text = maxineFPS.ToString();
        webcamConfidenceText.text = maxineConfidence + "%";
    }

    /// <summary>
    /// Does nothing unless tracking; otherwise it opens whichever preview windows for the current
    /// tracker type are not yet visible.
    /// </summary>
    public void ShowWebcamPreviewClicked()
    {
        if (trackingStatus)
        {
            bool showFace = currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFaceOnly ||
                            currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFacePlusMediaPipeHands;

            bool showHands = currentTrackingType == WebcamTrackingType.TrackerType.WebcamMediaPipeHandsOnly ||
                            currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFacePlusMediaPipeHands;

            // The face window applies to OpenSeeFaceOnly and FacePlusHands, the hand window to
            // HandsOnly and FacePlusHands; with FacePlusHands and both windows hidden, both
            // branches call the same update.
            if (!webcamPreviewWindowAnimator.GetBool("visible") & showFace)
            {
                Debug.Log("[WebcamManager] Showing webcam preview.");
                updateWebcamPreviewWindow();
            }
            if (!handPreviewWindowAnimator.GetBool("visible") & showHands)
            {
                Debug.Log("[WebcamManager] Showing hand tracking preview.");
                updateWebcamPreviewWindow();
            }
        }
    }

    /// <summary>
    /// Derives both window states only from currentTrackingType and trackingStatus, so after
    /// StopTracking it hides both windows, and after StartTracking it shows those that match the
    /// type.
    /// </summary>
    void updateWebcamPreviewWindow()
    { 
        bool showFacePreviewWindow = (currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFaceOnly ||
                                      currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFacePlusMediaPipeHands);
        bool showHandPreviewWindow = (currentTrackingType == WebcamTrackingType.TrackerType.WebcamMediaPipeHandsOnly ||
                                      currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFacePlusMediaPipeHands); 

        webcamPreviewWindowAnimator.SetBool("visible", showFacePreviewWindow && trackingStatus);
        handPreviewWindowAnimator.SetBool("visible", showHandPreviewWindow && trackingStatus);
        // handsOnly is set only for WebcamMediaPipeHandsOnly while tracking; with FacePlusHands
        // the face window is also shown, so the flag stays false.
        handPreviewWindowAnimator.SetBool("handsOnly", showHandPreviewWindow && !showFacePreviewWindow && trackingStatus);
        //if is config window visible, start visualizer
        bool visible = trackingStatus && ConfigWindowController.IsConfigWindowVisible();
        // Only a level whose Points() is 30 gets the full point set in the OpenSee visualizer; all
        // three visualizers turn on only while tracking and while the config window is visible.
        bool hasFullPoints = currentTrackingQualityLevel.Points() == 30;

        webcamVisualizer.setState(visible, hasFullPoints);
        mxWebcamVisualizer.SetState(visible);
        mediapipeFaceVisualizer.SetState(visible);
    }

    /// <summary>
    /// With isSelected false, as configOpenedOrClosed passes, this hides the face window and turns
    /// all three visualizers off whether or not tracking is running.
    /// </summary>
    public void TrackingPreviewWindowBecameVisible(bool isSelected)
    {
        bool handsOnly = (currentTrackingType == WebcamTrackingType.TrackerType.WebcamMediaPipeHandsOnly ||
                          currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFacePlusMediaPipeHands);

        bool showFace = (currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFaceOnly ||
                         currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFacePlusMediaPipeHands);

        bool showFacePreviewWindow = isSelected && trackingStatus && showFace && cameraConfigTab.IsSelected();

        webcamPreviewWindowAnimator.SetBool("visible", showFacePreviewWindow);

        // The local handsOnly is also true for FacePlusHands. With FacePlusHands and isSelected
        // false, showFacePreviewWindow is false, so the hand window's handsOnly flag becomes true.
        handPreviewWindowAnimator.SetBool("handsOnly", handsOnly && !showFacePreviewWindow);

        bool hasFullPoints = currentTrackingQualityLevel.Points() == 30; //only set visible if high accuracy/30point tracking is enabled
        webcamVisualizer.setState(showFacePreviewWindow, hasFullPoints);
        mxWebcamVisualizer.SetState(showFacePreviewWindow);
        mediapipeFaceVisualizer.SetState(showFacePreviewWindow);
    }

    /// <summary>
    /// handsOnly is true for the hands-only type or whenever the face window's animator flag is
    /// off, so the result depends on TrackingPreviewWindowBecameVisible having run first, as
    /// configOpenedOrClosed does.
    /// </summary>
    public void HandPreviewWindowBecameVisible(bool isSelected)
    {
        bool handsOnly = (currentTrackingType == WebcamTrackingType.TrackerType.WebcamMediaPipeHandsOnly || 
                          (webcamPreviewWindowAnimator.GetBool("visible") == false));

        bool showBoth = (currentTrackingType == WebcamTrackingType.TrackerType.WebcamOpenSeeFacePlusMediaPipeHands);

        bool showHands = handsOnly || showBoth;

        // This flag drives the hand window. With OpenSeeFaceOnly and the face window hidden,
        // handsOnly is true, so the hand window is shown whenever isSelected and tracking are both
        // true.
        bool showFacePreviewWindow = isSelected && trackingStatus && showHands;

        handPreviewWindowAnimator.SetBool("visible", showFacePreviewWindow);
        handPreviewWindowAnimator.SetBool("handsOnly", showFacePreviewWindow && handsOnly);
    }

    /// <summary>
    /// Empty or unrecognized saved text falls back to DefaultLevel(); Enum.TryParse also accepts a
    /// numeric string.
    /// </summary>
    WebcamTrackingQuality GetSavedWebcamTrackingQualityLevel()
    {
        WebcamTrackingQuality quality;
        if (Enum.TryParse(ConfigManager.GetString(ConfigManager.C_WEBCAM_QUALITY, ""), out quality))
        {
            return quality;
        }

        return WebcamTrackingQualityExtensions.DefaultLevel();
    }

    /// <summary>
    /// Empty or unrecognized saved text falls back to DefaultType(), which is
    /// WebcamOpenSeeFaceOnly.
    /// </summary>
    WebcamTrackingType.TrackerType GetSavedWebcamTrackingType()
    {
        WebcamTrackingType.TrackerType type;
        if (Enum.TryParse(ConfigManager.GetString(ConfigManager.C_WEBCAM_TRACKING_TYPE, ""), out type))
        {
            return type;
        }

        return WebcamTrackingType.DefaultType();
    }

    private void setWebcamInfoOnUI()
    {
        // Network tracking has no local webcam, so fixed labels replace the saved webcam's
        // details.
        if (OpenSee.OpenSee.isNetworkTracker)
        {
            webcamNameText.text = "OpenSeeFace";
            webcamInfoText.text = "  - Network";
        }
        else
        {
            webcamNameText.text = savedWebcam.IsValid() ? savedWebcam.name : string.Empty;
            // The info line uses SavedWebcamConfig's explicit string conversion; an invalid saved
            // config leaves both lines empty.
            webcamInfoText.text = savedWebcam.IsValid() ? (string)savedWebcam : string.Empty;
        }
    }

    private void setTrackingQualityOnUI(WebcamTrackingQuality currentQuality)
    {
        webcamTrackingQualityText.text = currentQuality.Name();
    }

    private void setTrackingTypeOnUI(WebcamTrackingType.TrackerType currentTracker)
    {
        webcamTrackingTypeText.text = currentTracker.Name();
    }

    /// <summary>
    /// True activates the start, quality, type and webcam blockers and deactivates the stop
    /// blocker; false reverses all five. StartTracking passes true only once it is actually
    /// launching.
    /// </summary>
    private void setClickBlockers(bool trackingStarted)
    {
        startTrackingBlocker.SetActive(trackingStarted);
        qualityClickBlocker.SetActive(trackingStarted);
        typeClickBlocker.SetActive(trackingStarted);
        webcamClickBlocker.SetActive(trackingStarted);
        stopTrackingBlocker.SetActive(!trackingStarted);
    }

    public void WebcamSelectedByUser(string webcamName, WebcamCapability webcamCapability)
    {
        // On macOS the format is stored as "Any" instead of the capability's format name; FPS is
        // stored as a string that StartTracking parses later. The config is persisted immediately.
        savedWebcam = new SavedWebcamConfig(webcamName, webcamCapability.resolution, webcamCapability.FPS.ToString(), (PlatformHelper.IsMac ? "Any" : webcamCapability.formatName));
        SavedWebcamConfig.ToSavedWebcam(savedWebcam);

        setWebcamInfoOnUI();
    }

    /// <summary>
    /// Picks network or local webcam, checks MX readiness for Level_6/Level_8 on Windows, launches
    /// one back end and sets trackingStatus. Every outcome except the early return below ends by
    /// refreshing the status and preview windows.
    /// </summary>
    public void StartTracking()
    {
        // With network tracking the webcam lookup is skipped, so webcamID and capabilityID stay 0
        // and FPS stays 30.
        bool webcamSetShallWeStart = OpenSee.OpenSee.isNetworkTracker;   //Network tracking does not need a webcam.
        bool useOSFNetworking = webcamSetShallWeStart;
        int webcamID = 0;
        int capabilityID = 0;
        int FPS = 30;
        if (!useOSFNetworking)
        {
            // An invalid saved webcam or a failed TrySetWebcamConfig returns here without touching
            // trackingStatus, the click blockers or the UI. If the config succeeds but either ID
            // is negative, tracking is reported as not started further down.
            if (savedWebcam.IsValid() ? webcamManager.TrySetWebcamConfig(savedWebcam) : false)
            {
                webcamID = webcamManager.GetSelectedWebcamID();
                capabilityID = webcamManager.GetSelectedWebcamCapabilityID();
                FPS = webcamManager.GetSelectedWebcamFPS();
                webcamSetShallWeStart = (webcamID >= 0) && (capabilityID >= 0);
            }
            else
            {
                Debug.LogError("[WebcamManager] Could not start webcam. Is it connected?");
                return;
            }
        }
        // True only for the MX levels on Windows with a local webcam; it gates the readiness
        // check, and every other setup skips that check.
        bool useDshow = PlatformHelper.IsWindows && !useOSFNetworking && (currentTrackingQualityLevel == WebcamTrackingQuality.Level_6 || currentTrackingQualityLevel == WebcamTrackingQuality.Level_8);
        bool useMediaPipe = currentTrackingQualityLevel == WebcamTrackingQuality.Level_7;
        bool maxPreconditionsMet = true;
        if (useDshow)
        {
            maxPreconditionsMet = MXDownloadChecker.Instance().MaxineTrackerReady();
        }
        // Runs before the readiness result is used, so the finetuning button is updated even when
        // tracking does not start.
        MXFinetuning.ShowHideFinetuningButtonDependingOnV3ModelAvailabilityAndSelectedTracker();
        if (maxPreconditionsMet)
        {
            if (webcamSetShallWeStart)
            {
                Debug.Log("[WebcamManager] Starting webcam tracking.");
                setClickBlockers(true);
                // A missing DLC only shows an info window; tracking still starts.
                if (!steamManager.GotOSFWebcamDLC())
                {
                    Debug.Log("[WebcamManager] User does not have webcam DLC.");
                    infoWindow.ShowInfo(L.GetString("webcam_tracking_watermark_akari"), "https://store.steampowered.com/app/1520620/");
                }
                // A level whose Points() is 30 puts dataReceiver in 30-point mode, and blink
                // linking comes from the same level; both are set even when the MX back end is
                // launched.
                bool isNowForExplicitOSF = currentTrackingQualityLevel.Points() == 30;
                dataReceiver.Set30Point(isNowForExplicitOSF);
                dataReceiver.SetLinkBlinks(currentTrackingQualityLevel.LinkBlinks());

                // The warm-up info is shown before any launcher is called.
                infoWindow.ShowInfo(L.GetString("webcam_osf_warmup"), null, true);        //display it while tracking is being started
                if (PlatformHelper.IsWindows)
                {
                    if (currentTrackingQualityLevel == WebcamTrackingQuality.Level_6 || 
                        currentTrackingQualityLevel == WebcamTrackingQuality.Level_8)
                    {
                        // The resolution is read as "WIDTHxHEIGHT": "1280x720" gives camResX 1280
                        // and camResY 720, and an fps of "30" gives 30. A string without 'x'
                        // throws when webcamRes[1] is read.
                        string[] webcamRes = savedWebcam.resolution.Split('x');
                        int camResX = int.Parse(webcamRes[0]);
                        int camResY = int.Parse(webcamRes[1]);

                        int camFPS = int.Parse(savedWebcam.fps);

                        //the selection of "webcamFPSLimit" is currently bypassed, because there's some webcams that don't support a 60fps input
                        //so we must either find a way to read out if 60fps are enabled, or it's easier to just use the framerate of the camera
                        //for the selected format
                        //note for future me: the camera framerate can be both be specified from the bat or can be requested later in unity IF
                        //the selected fps are supported: if the selected fps are not supported, the call still works but crashes the maxine process
                        //this is why the safest method (and the one currently being used) is to send the camera's framerate to bat

                        bool useLegacyDshow = legacyWebcamDshowToggle.On;
                        // Starts the MX tracker with the camera's own FPS and the legacy toggle
                        // state; the OpenSee preview image is disabled because the MX preview
                        // object is shown instead.
                        mxStarter.StartTrackerWithArguments(webcamID, capabilityID, camResX, camResY, camFPS, useLegacyDshow);


                        MXTrackerPreview.SetActive(true);
                        OSFTrackerPreview.SetActive(false);
                        MediapipeTrackerPreview.SetActive(false);
                        TrackerLogoImage.texture = TrackerLogo_MX;
                        webcamPreviewImage.enabled = false;
                    }
                    else
                    {
                        // The receiver is switched on and reset before the launcher starts the new
                        // tracker.
                        dataReceiver.SetOn(true);
                        dataReceiver.Reset();
                        // On Windows the OpenSee launcher gets the manager's selected FPS, a fixed
                        // 1280x720 and the quality level's enum value as an int; Level_7 uses the
                        // same launcher, and only the logo and preview object differ.
                        webcamLauncher.StartTracker(currentTrackingType, webcamID, capabilityID, (int)currentTrackingQualityLevel, FPS, 1280, 720);
                        MXTrackerPreview.SetActive(false);
                        if (useMediaPipe)
                        {
                            TrackerLogoImage.texture = TrackerLogo_Mediapipe;
                            OSFTrackerPreview.SetActive(false);
                            MediapipeTrackerPreview.SetActive(true);
                        }
                        else
                        {
                            TrackerLogoImage.texture = TrackerLogo_OSF;
                            OSFTrackerPreview.SetActive(true);
                            MediapipeTrackerPreview.SetActive(false);
                        }
                        webcamPreviewImage.enabled = true;
                    }
                }
                else
                {
                    // Outside Windows, capability ID -1 plus the saved webcam's own resolution and
                    // fps are passed. Every level, Level_6 to Level_8 included, takes this OpenSee
                    // path with the OpenSee logo.
                    dataReceiver.SetOn(true);
                    dataReceiver.Reset();
                    string[] webcamRes = savedWebcam.resolution.Split('x');
                    int camResX = int.Parse(webcamRes[0]);
                    int camResY = int.Parse(webcamRes[1]);

                    int camFPS = int.Parse(savedWebcam.fps);
                    webcamLauncher.StartTracker(currentTrackingType, webcamID, -1, (int)currentTrackingQualityLevel, camFPS, camResX, camResY);
                    MXTrackerPreview.SetActive(false);
                    OSFTrackerPreview.SetActive(true);
                    MediapipeTrackerPreview.SetActive(false);
                    TrackerLogoImage.texture = TrackerLogo_OSF;
                    webcamPreviewImage.enabled = true;
                }
                // Set only on the launch paths; both failure branches below set it false.
                trackingStatus = true;
            }
            else
            {
                Debug.Log("[WebcamManager] Requested webcam tracking but no cam selected.");
                trackingStatus = false;
            }
        }
        else
        {
            //msg box in here
            MXDownloadChecker.Instance().WarnNotDownloaded();
            trackingStatus = false;
        }
        // Runs for every outcome past the initial webcam check, so status text and preview windows
        // match trackingStatus.
        setStatus();
        updateWebcamPreviewWindow();
        
    }

    /// <summary>
    /// Only closing acts: both preview windows are hidden via isSelected false, face first because
    /// the hand method reads the face window's flag.
    /// </summary>
    public void configOpenedOrClosed(bool opened)
    {
        if (!opened)
        {
            TrackingPreviewWindowBecameVisible(false);
            HandPreviewWindowBecameVisible(false);
        }
    }

    /// <summary>
    /// Stops all three back ends whichever one was started, then refreshes status, previews (which
    /// hide since trackingStatus is false) and the finetuning button.
    /// </summary>
    public void StopTracking()
    {
        Debug.Log("[WebcamManager] Stopping webcam tracking.");
        setClickBlockers(false);
        dataReceiver.SetOn(false);
        webcamLauncher.StopTracker();
        mxStarter.StopTrackerNow();
        trackingStatus = false;
        setStatus();
        updateWebcamPreviewWindow();
        MXFinetuning.ShowHideFinetuningButtonDependingOnV3ModelAvailabilityAndSelectedTracker();
    }

    /// <summary>
    /// Entries are added in TrackingQualityLevelsSorted order, so the selectedID returned to
    /// OnItemSelectionEventOver indexes the same list.
    /// </summary>
    public void ShowQualitySelectionScreen()
    {
        List<ItemSelectionWindowEntry> itemsInSelectionList = new List<ItemSelectionWindowEntry>();
        foreach (WebcamTrackingQuality quality in WebcamTrackingQualityExtensions.TrackingQualityLevelsSorted())
        {
            string subtitle = quality.SubTitle();
            // A null, empty or whitespace subtitle leaves just the explanation; otherwise the
            // subtitle is appended on a new line, emphasized and sized at 79.
            bool hasSubtitle = subtitle != null && !StringHelper.IsNullOrEmptyOrWhitespace(subtitle);
            subtitle = hasSubtitle ? subtitle : string.Empty;
            string title = !hasSubtitle ? quality.Explanation() : quality.Explanation() + StringHelper.SizePercent("\n" + StringHelper.EmphasisNonBold(subtitle), 79);
            ItemSelectionWindowEntry item = new ItemSelectionWindowEntry
            {
                title = title,
                selectable = true,
                preSelected = false,
                wrapping = true,
                overflow = TextOverflowModes.Overflow
            };

            itemsInSelectionList.Add(item);
        }
        string selectionLabel = L.GetString("choose_webcam_quality_window");
        itemSelectionWindow.ShowForResult(WebcamQualitySelectionEventID, selectionLabel, itemsInSelectionList, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    /// <summary>
    /// Built from TrackingTypesSorted, which OnItemSelectionEventOver indexes with the returned
    /// selectedID.
    /// </summary>
    public void ShowTrackingTypeSelectionScreen()
    {
        List<ItemSelectionWindowEntry> itemsInSelectionList = new List<ItemSelectionWindowEntry>();
        foreach (WebcamTrackingType.TrackerType trackingType in WebcamTrackingType.TrackingTypesSorted())
        {
            ItemSelectionWindowEntry item = new ItemSelectionWindowEntry
            {
                title = trackingType.Explanation(),
                selectable = true,
                preSelected = false
            };

            itemsInSelectionList.Add(item);
        }
        string selectionLabel = L.GetString("please_select_tracking_type");
        itemSelectionWindow.ShowForResult(WebcamTrackingTypeSelectionEventID, selectionLabel, itemsInSelectionList, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    public bool GetTrackingActive()
    {
        return trackingStatus;
    }

    public void AutoStartWebcamToggled(bool newValue)
    {
        Debug.Log("[WebcamManager] Webcam-Autostart is " + (newValue ? "on" : "off") + ".");
        // Persisted immediately; Start reads it only on the next launch.
        ConfigManager.SetBool(ConfigManager.C_WEBCAM_AUTOSTART, newValue);
    }

    public void LegacyAccessWebcamToggled(bool newValue)
    {
        Debug.Log("[WebcamManager] Webcam legacy access (DirectShow instead of Microsoft Media Foundation) is now " + (newValue ? "on" : "off") + ".");
        // Persisted immediately, but StartTracking reads the toggle's On state rather than the
        // config.
        ConfigManager.SetBool(ConfigManager.C_WEBCAM_LEGACY, newValue);
    }

    public void ShowWebcamAPIHelpButtonClicked()
    {
        infoWindow.ShowInfo(L.GetString("use_windows_dshow_api_expl"));
    }

    //calls from eventId:
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        // Results for other event IDs and unsuccessful selections fall through both branches and
        // are ignored.
        if (WebcamQualitySelectionEventID.Equals(eventID) && success)
        {
            List<WebcamTrackingQuality> orderedQualityLevels = WebcamTrackingQualityExtensions.TrackingQualityLevelsSorted();
            // selectedID indexes the same sorted list used to build the window; an out-of-range ID
            // throws ArgumentOutOfRangeException.
            currentTrackingQualityLevel = orderedQualityLevels[selectedID];
            setTrackingQualityOnUI(currentTrackingQualityLevel);
            ConfigManager.SetString(ConfigManager.C_WEBCAM_QUALITY, currentTrackingQualityLevel.ToString());

            // Choosing Level_6 or Level_8 forces and persists the face-only type; a missing MX
            // download then only warns, and the level stays selected and saved.
            if (currentTrackingQualityLevel == WebcamTrackingQuality.Level_6 || currentTrackingQualityLevel == WebcamTrackingQuality.Level_8)
            {
                //in case of MX trackers, currently only the standard tracker is available
                currentTrackingType = WebcamTrackingType.TrackerType.WebcamOpenSeeFaceOnly;
                setTrackingTypeOnUI(currentTrackingType);
                ConfigManager.SetString(ConfigManager.C_WEBCAM_TRACKING_TYPE, currentTrackingType.ToString());
            }

            if ((currentTrackingQualityLevel == WebcamTrackingQuality.Level_6 || currentTrackingQualityLevel == WebcamTrackingQuality.Level_8))
            {
                if (!MXDownloadChecker.Instance().MaxineTrackerReady())
                {
                    MXDownloadChecker.Instance().WarnNotDownloaded();
                }
            }

            if (currentTrackingQualityLevel == WebcamTrackingQuality.Level_8)
            {
                // Level_8 also shows its own warning after any download warning.
                infoWindow.ShowInfo(L.GetString("mx_tracker_new_warning"), null, true);
            }
        }
        else if (WebcamTrackingTypeSelectionEventID.Equals(eventID) && success)
        {
            List<WebcamTrackingType.TrackerType> orderedTrackingTypes = WebcamTrackingType.TrackingTypesSorted();
            currentTrackingType = orderedTrackingTypes[selectedID];

            // With an MX level chosen, any other type is replaced by face-only after an info
            // window, before it is shown and saved.
            if (currentTrackingQualityLevel == WebcamTrackingQuality.Level_6 || currentTrackingQualityLevel == WebcamTrackingQuality.Level_8)
            {
                //in case of MX trackers, currently only the standard tracker is available - so only allow selecting the standard tracker for now
                if (currentTrackingType != WebcamTrackingType.TrackerType.WebcamOpenSeeFaceOnly)
                {
                    infoWindow.ShowInfo(L.GetString("only_normal_face_tr_nv_mx"), null, false, true);
                    currentTrackingType = WebcamTrackingType.TrackerType.WebcamOpenSeeFaceOnly;
                }
            }

            setTrackingTypeOnUI(currentTrackingType);
            ConfigManager.SetString(ConfigManager.C_WEBCAM_TRACKING_TYPE, currentTrackingType.ToString());
        }
    }

    /// <summary>
    /// Routes calibration with the same level mapping as setStatus: MX levels, then Level_7, then
    /// everything else.
    /// </summary>
    public void DoCalibrationNow()
    {
        bool maxineModelSelected = (currentTrackingQualityLevel == WebcamTrackingQuality.Level_6 || currentTrackingQualityLevel == WebcamTrackingQuality.Level_8);
        bool mediapipeActive = (currentTrackingQualityLevel == WebcamTrackingQuality.Level_7);

        if (maxineModelSelected)
        {
            mxTracker.DoCalibrationNow();
        }
        else if (mediapipeActive)
        {
            mediapipeController.DoCalibrationNow();
        }
        else
        {
            dataReceiver.DoCalibrationNow();
        }
    }

    public bool NewV3MaxineTrackerSelected()
    {
        // True only with RTX support, a local webcam and Level_8; Level_6 returns false.
        return PlatformHelper.SupportsRTX && !OpenSee.OpenSee.isNetworkTracker && (currentTrackingQualityLevel == WebcamTrackingQuality.Level_8); //Network tracking does not need a webcam.
    }
}

public static class WebcamTrackingType
{
    /// <summary>
    /// Returned by DefaultType when no saved type parses.
    /// </summary>
    static readonly TrackerType defaultType = TrackerType.WebcamOpenSeeFaceOnly;

    public enum TrackerType
    {
        WebcamOpenSeeFaceOnly = 0,
        WebcamMediaPipeHandsOnly = 1,
        WebcamOpenSeeFacePlusMediaPipeHands = 2
    }

    /// <summary>
    /// Values are localization keys passed to L.GetString by Explanation.
    /// </summary>
    static readonly Dictionary<TrackerType, string> trackingTypeExplanations = new Dictionary<TrackerType, string>
    {
        { TrackerType.WebcamOpenSeeFaceOnly, "tracking_type_face_only" },
        { TrackerType.WebcamMediaPipeHandsOnly, "tracking_type_hands_only" },
        { TrackerType.WebcamOpenSeeFacePlusMediaPipeHands, "tracking_type_face_and_hands" }
    };

    /// <summary>
    /// Fixed display order; both the selection window and the index lookup in
    /// OnItemSelectionEventOver call this method, so reordering here keeps them consistent.
    /// </summary>
    public static List<TrackerType> TrackingTypesSorted()
    {
        List<TrackerType> sortedList = new List<TrackerType>();

        sortedList.Add(TrackerType.WebcamOpenSeeFaceOnly);
        sortedList.Add(TrackerType.WebcamMediaPipeHandsOnly);
        sortedList.Add(TrackerType.WebcamOpenSeeFacePlusMediaPipeHands);

        return sortedList;
    }

    /// <summary>
    /// A value outside the three defined members returns the unlocalized fallback text instead of a
    /// key lookup.
    /// </summary>
    public static string Explanation(this TrackerType trackingType)
    {
        string explanation;
        if (trackingTypeExplanations.TryGetValue(trackingType, out explanation))
        {
            return L.GetString(explanation);
        }

        return "Unknown tracking type.";
    }

    public static string Name(this TrackerType trackingType)
    {
        // Name returns the same localized text as Explanation.
        return Explanation(trackingType);
    }

    public static TrackerType DefaultType()
    {
        return defaultType;
    }
}
