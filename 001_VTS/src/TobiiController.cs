/*
 * Drives a Tobii eye tracker on Windows through the native Stream Engine. StartTobii creates an
 * API and device context and subscribes three callbacks, which write gaze, per-eye visibility and
 * head pose into the shared static TobiiEyeTrackerData. Those callbacks run inside
 * tobii_device_process_callbacks, which Update calls each frame after it smooths pose and gaze and
 * builds eye-open estimates from sliding windows. GetTobiiOverwriteValueForParam is called per
 * face-tracking parameter: it replaces values with Tobii-derived ones and records raw inputs that
 * the next Update consumes. SetTracker starts or stops the device, and updateUI reports status
 * once per second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tobii.StreamEngine;
using System.Collections;
using InfoWindowNamespace;

public class TobiiController : SingletonMonoBehaviour<TobiiController>
{
    private const string LOG_TAG = "[TobiiTracker]";
    /// <summary>
    /// Enqueued into the four-frame detection windows for each frame an eye counts as seen, so a
    /// fully seen window averages to this value.
    /// </summary>
    private const float TOBII_EYE_DETECTED_OPEN_VAL = 0.4246f; //measured from Tobii eye tracking in profile view face. 0.4246 ≈ the eye level corresponding to open-ish eyes
    /// <summary>
    /// Subtracted from the head z position in OnHeadPose, so a face at 620 mm reads as 0 and one at
    /// 700 mm reads as 80.
    /// </summary>
    private const float TOBII_Z_MIDDLE_POS_DISTANCE_MM = 620; //Usual distance between Tobii eye tracker and face

    /// <summary>
    /// Native handles from StartTobii; non-zero means a context exists. StartTobii refuses to run
    /// while either is set, and StopTobii resets both to zero.
    /// </summary>
    private static IntPtr apiContext = IntPtr.Zero;
    private static IntPtr deviceContext = IntPtr.Zero;

    /// <summary>
    /// -1 means no start error; showTobiiInitError sets 0 or 1, which updateUI shows as failed, and
    /// SetTracker resets it to -1.
    /// </summary>
    private static int currentError = -1;

    /// <summary>
    /// Incremented per valid gaze sample in OnGazePoint and reset by updateUI each second, so the
    /// shown FPS is samples per second.
    /// </summary>
    private static int frameCounter = 0;

    private static Vector2 smoothedGazeVelocity;

    private static TobiiControllerUI tobiiUI = null;

    /// <summary>
    /// Whether tracking was switched on via SetTracker; distinct from TrackerActive, which is set
    /// only after a successful start.
    /// </summary>
    private static bool trackerOn = false;

    public TobiiGazeIndicator GazeIndicator;
    public TobiiDetectionStateUI DetectionStateUI;

    [SerializeField]
    private bool visualizationOn = false;

    public static bool TobiiTrackerSupportedAndConnected() {
        return PlatformHelper.IsWindows;
    }

    private static Vector2 gazePoint;
    private static Vector2 gazePoint2;

    void Awake()
    {
        // Only Windows registers the singleton and resets the tracking and visualization flags.
        if (PlatformHelper.IsWindows)
        {
            trackerOn = false;
            visualizationOn = false;
            SingletonMonoBehaviour<TobiiController>.InitializeSingleton(this);            
        }
    }

    void Start()
    {
        if (PlatformHelper.IsWindows)
        {
            tobiiUI = SingletonMonoBehaviour<TobiiControllerUI>.Instance();
            // Invoked by method name, so renaming updateUI silently stops the status refresh; the
            // first call comes after one second, then one every second.
            InvokeRepeating("updateUI", 1f, 1f);
        }
    }

    private void updateUI()
    {
        if (!trackerOn)
        {
            tobiiUI.SetUIStatus(UIStatus.Off, L.GetString("tobii_status_off"));
            DetectionStateUI.SetFound_User(false);
            DetectionStateUI.SetFound_Eye(false, false);
        }
        else
        {
            // trackerOn is already true here; success needs an active device and no recorded start
            // error, and any other combination shows Failed.
            if (trackerOn && TobiiEyeTrackerData.TrackerActive && currentError == -1)
            {
                tobiiUI.SetUIStatus(UIStatus.Success, L.GetString("tobii_status_running") + "\nFPS: " + frameCounter.ToString());
                // Resetting after each report makes the next value a one-second count, e.g. 90
                // valid samples shows FPS: 90.
                frameCounter = 0;
            }
            else if (trackerOn)
            {
                if (!TobiiEyeTrackerData.TrackerActive || currentError >= 0)
                {
                    tobiiUI.SetUIStatus(UIStatus.Failed, L.GetString("tobii_status_failed"));
                }
            }
        }
    }

    /// <summary>
    /// Twenty-frame windows of the raw eye-open values and FaceAngleX recorded by
    /// GetTobiiOverwriteValueForParam, sampled once per Update.
    /// </summary>
    private static SlidingWindowQueue eyeOpenQueue_Left = new SlidingWindowQueue(20);
    private static SlidingWindowQueue eyeOpenQueue_Right = new SlidingWindowQueue(20);
    private static SlidingWindowQueue headRotQueue = new SlidingWindowQueue(20);

    /// <summary>
    /// Four-frame windows holding either 0 or TOBII_EYE_DETECTED_OPEN_VAL per frame, depending on
    /// whether Tobii saw that eye.
    /// </summary>
    private static SlidingWindowQueue eyeOpenQueue_tobiiEyeDetected_Left = new SlidingWindowQueue(4);
    private static SlidingWindowQueue eyeOpenQueue_tobiiEyeDetected_Right = new SlidingWindowQueue(4);
    private static Queue<bool> eyesDetectedByTobiiInFramesQueue = new Queue<bool>();

    /// <summary>
    /// Last values passed in by GetTobiiOverwriteValueForParam; written there and read by the
    /// following Update.
    /// </summary>
    private static float leftEyeFromTracker_lastVal = 1.0f;
    private static float rightEyeFromTracker_lastVal = 0.0f;
    private static float faceAngleXFromTracker_lastVal = 1.0f;

    private static float tobiiEyeOpenAverage_Left = 0;
    private static float tobiiEyeOpenAverage_Right = 0;

    /// <summary>
    /// Per eye: a 0 or 1 target, a value smoothed toward it, and the SmoothDamp velocity. The value
    /// is the Lerp weight between the Tobii estimate and the raw eye-open input.
    /// </summary>
    private static float eyeOpenType_target_Left = 1f;
    private static float eyeOpenType_value_Left = 1f;
    private static float eyeOpenType_velocity_Left = 0f;

    private static float eyeOpenType_target_Right = 1f;
    private static float eyeOpenType_value_Right = 1f;
    private static float eyeOpenType_velocity_Right = 0f;

    private static Vector3 tobii_pos_value = new Vector3(0f, 0f, 0f);
    private static Vector3 tobii_pos_velo = new Vector3(0f, 0f, 0f);

    private static Vector3 tobii_rot_value = new Vector3(0f, 0f, 0f);
    private static Vector3 tobii_rot_velo = new Vector3(0f, 0f, 0f);

    void Update()
    {
        if (PlatformHelper.IsWindows)
        {
            if (trackerOn && TobiiEyeTrackerData.TrackerActive)
            {
                // Head pose here comes from callbacks processed in the previous Update, since the
                // processing call comes later in this method.
                tobii_pos_value = Vector3.SmoothDamp(tobii_pos_value, TobiiEyeTrackerData.FacePosition, ref tobii_pos_velo, 0.02f);
                tobii_rot_value = Vector3.SmoothDamp(tobii_rot_value, TobiiEyeTrackerData.FaceRotation, ref tobii_rot_velo, 0.02f);

                // The raw values were recorded by the previous frame's parameter queries; eye-open
                // values are clamped to 0..1 before entering the window.
                eyeOpenQueue_Left.Enqueue(leftEyeFromTracker_lastVal.Clamp01());
                eyeOpenQueue_Right.Enqueue(rightEyeFromTracker_lastVal.Clamp01());
                headRotQueue.Enqueue(faceAngleXFromTracker_lastVal);

                // Treated as profile view once more than five samples exist and the window average
                // exactly matches the latest FaceAngleX, as happens when that input has held one
                // value across the window.
                bool userIsInProfileView = headRotQueue.Count() > 5 && headRotQueue.AverageExact == faceAngleXFromTracker_lastVal;

                // In profile view both averages are forced to 0, which also drives the eye-open
                // targets below to 0.
                float avgEyeOpenLeft = userIsInProfileView ? 0.0f : eyeOpenQueue_Left.AverageExact;
                float avgEyeOpenRight = userIsInProfileView ? 0.0f : eyeOpenQueue_Right.AverageExact;

                bool bothEyesAreProbablyClosedNow = !userIsInProfileView && MathExtensions.Average(avgEyeOpenLeft, avgEyeOpenRight) <= 0.002f;

                bool tobiiSeesAnyEye = TobiiEyeTrackerData.TrackerSeesEye_Left || TobiiEyeTrackerData.TrackerSeesEye_Right;
                eyesDetectedByTobiiInFramesQueue.Enqueue(tobiiSeesAnyEye);

                if (eyesDetectedByTobiiInFramesQueue.Count > 38) // 1+ seconds
                {
                    eyesDetectedByTobiiInFramesQueue.Dequeue();
                }

                // Some nifty checks if the eyes are now closed
                bool eyesNotDetectedByTobii = eyesDetectedByTobiiInFramesQueue.All(x => x == false) && (userIsInProfileView || bothEyesAreProbablyClosedNow == false);

                // eyesNotDetectedByTobii is true only when Tobii saw no eye in any stored frame
                // and the user is either in profile or not judged to have closed eyes; in that
                // case both sides count as open.
                eyeOpenQueue_tobiiEyeDetected_Left.Enqueue((TobiiEyeTrackerData.TrackerSeesEye_Left || eyesNotDetectedByTobii ? TOBII_EYE_DETECTED_OPEN_VAL : 0f));
                eyeOpenQueue_tobiiEyeDetected_Right.Enqueue((TobiiEyeTrackerData.TrackerSeesEye_Right || eyesNotDetectedByTobii ? TOBII_EYE_DETECTED_OPEN_VAL : 0f));

                // Worked example: left window 0.4246 and right 0 give avgEyeOpen 0.2123, so left
                // becomes 0.38214 + 0.02123 = 0.40337 and right becomes 0.02123, which the check
                // below zeroes.
                float avgEyeOpen = MathExtensions.Average(eyeOpenQueue_tobiiEyeDetected_Left.AverageExact, eyeOpenQueue_tobiiEyeDetected_Right.AverageExact);
                
                float tobiiEyeOpenAverage_TEMP_Left = eyeOpenQueue_tobiiEyeDetected_Left.AverageExact * 0.9f + 0.1f * avgEyeOpen;
                float tobiiEyeOpenAverage_TEMP_Right = eyeOpenQueue_tobiiEyeDetected_Right.AverageExact * 0.9f + 0.1f * avgEyeOpen;

                // Values at or below 0.09 become 0, removing the small share that the 10 percent
                // cross-eye blend gives an unseen eye.
                if (tobiiEyeOpenAverage_TEMP_Left <= 0.09f)
                {
                    tobiiEyeOpenAverage_TEMP_Left = 0f;
                }

                if (tobiiEyeOpenAverage_TEMP_Right <= 0.09f)
                {
                    tobiiEyeOpenAverage_TEMP_Right = 0f;
                }

                tobiiEyeOpenAverage_Left = tobiiEyeOpenAverage_TEMP_Left;
                tobiiEyeOpenAverage_Right = tobiiEyeOpenAverage_TEMP_Right;

                //Eye open nifty hack
                //Sets the eye open target type to the Tobii eye open average if the average is nearly 0 at > 5% eye open tracker, thus squinting will apply when your eyes are closed as opposed to only be visible when your eyes are open.
                if (avgEyeOpenLeft < 0.05f)
                {
                    // Below 0.05 the target becomes 0 and above 0.20 it becomes 1. In between, the
                    // previous target is kept, so input hovering near one threshold does not make
                    // it flip.
                    eyeOpenType_target_Left = 0f;
                }
                else if (avgEyeOpenLeft > 0.20f)
                {
                    eyeOpenType_target_Left = 1f;
                }

                if (avgEyeOpenRight < 0.05f)
                {
                    eyeOpenType_target_Right = 0f;
                }
                else if (avgEyeOpenRight > 0.20f)
                {
                    eyeOpenType_target_Right = 1f;
                }

                // A smoothing time of 0.056 s makes the Lerp weight slide between raw input and
                // Tobii estimate instead of jumping.
                eyeOpenType_value_Left = Mathf.SmoothDamp(eyeOpenType_value_Left, eyeOpenType_target_Left, ref eyeOpenType_velocity_Left, 0.056f);
                eyeOpenType_value_Right = Mathf.SmoothDamp(eyeOpenType_value_Right, eyeOpenType_target_Right, ref eyeOpenType_velocity_Right, 0.056f);

                const float SMOOTH_TIME = 0.0213f;

                // Smooths toward the gaze point from the last callback run; samples delivered by
                // the call below take effect next frame.
                TobiiEyeTrackerData.GazeOnScreen = Vector2.SmoothDamp(TobiiEyeTrackerData.GazeOnScreen, gazePoint, ref smoothedGazeVelocity, SMOOTH_TIME);
                // The native library invokes OnGazePoint, OnGazeData and OnHeadPose from inside
                // this call; without it the shared tracker data never changes.
                Interop.tobii_device_process_callbacks(deviceContext);

                GazeIndicator.SetState(TobiiEyeTrackerData.GazeFound, visualizationOn, TobiiEyeTrackerData.GazeOnScreen);
                TobiiEyeTrackerDataCalibration.Apply();

                DetectionStateUI.SetFound_User(TobiiEyeTrackerData.FaceFound);
                DetectionStateUI.SetFound_Eye(TobiiEyeTrackerData.TrackerSeesEye_Left, TobiiEyeTrackerData.TrackerSeesEye_Right);
            }
            else
            {
                GazeIndicator.SetState(false, visualizationOn, TobiiEyeTrackerData.GazeOnScreen);
                DetectionStateUI.SetFound_User(false);
                DetectionStateUI.SetFound_Eye(false, false);
            }

            // Runs every Windows frame whatever the tracker state, always passing true and the
            // current smoothed gaze.
            tobiiUI.SetTobiiEyeTrackingData(true, TobiiEyeTrackerData.GazeOnScreen);
        }
    }

    private static void OnGazePoint(ref tobii_gaze_point_t gaze_point, IntPtr user_data)
    {
        if (gaze_point.validity == tobii_validity_t.TOBII_VALIDITY_VALID)
        {
            // Counted before the range check, so out-of-range samples still add to the FPS figure.
            frameCounter++;

            Vector2 newGazePoint = new Vector2(gaze_point.position.x, gaze_point.position.y);

            // Sometimes the gaze point can jump to 9999, on which condition we don't accept it.
            if (Mathf.Abs(newGazePoint.x) < 4.0 && Mathf.Abs(newGazePoint.y) < 4.0)
            {
                gazePoint.x = newGazePoint.x;
                gazePoint.y = newGazePoint.y;

                TobiiEyeTrackerData.GazeFound = true;
            }
            else
            {
                // Out-of-range samples, e.g. an x of 9999, mark gaze as lost while gazePoint keeps
                // its last accepted value.
                TobiiEyeTrackerData.GazeFound = false;
            }
        }
        else
        {
            TobiiEyeTrackerData.GazeFound = false;
        }
    }

    private static void OnGazeData(ref tobii_gaze_origin_t gaze_data, IntPtr user_data)
    {
        // Each eye counts as seen exactly when its gaze-origin validity is valid; Update reads
        // these flags.
        bool lefeEyeSeesEye = gaze_data.left_validity == tobii_validity_t.TOBII_VALIDITY_VALID;
        bool rightEyeSeesEye = gaze_data.right_validity == tobii_validity_t.TOBII_VALIDITY_VALID;

        TobiiEyeTrackerData.TrackerSeesEye_Left = lefeEyeSeesEye;
        TobiiEyeTrackerData.TrackerSeesEye_Right = rightEyeSeesEye;
    }

    private static void OnHeadPose(ref tobii_head_pose_t head_pose, IntPtr user_data)
    {
        bool posValid_axis_xyz = head_pose.position_validity == tobii_validity_t.TOBII_VALIDITY_VALID;
        bool rotValid_axis_xyz = head_pose.rotation_x_validity == tobii_validity_t.TOBII_VALIDITY_VALID;
        bool rotValid_axis_xyz_2 = head_pose.rotation_y_validity == tobii_validity_t.TOBII_VALIDITY_VALID;
        bool rotValid_axis_xyz_3 = head_pose.rotation_z_validity == tobii_validity_t.TOBII_VALIDITY_VALID;

        // The pose is accepted only when position and all three rotation axes are valid; otherwise
        // FaceFound goes false and the last pose stays in place.
        if (posValid_axis_xyz && rotValid_axis_xyz && rotValid_axis_xyz_2 && rotValid_axis_xyz_3)
        {
            TobiiEyeTrackerData.FaceFound = true;

            TobiiEyeTrackerData.FaceRotation.x = head_pose.rotation_xyz.x;
            TobiiEyeTrackerData.FaceRotation.y = head_pose.rotation_xyz.y;
            TobiiEyeTrackerData.FaceRotation.z = head_pose.rotation_xyz.z;

            TobiiEyeTrackerData.FacePosition.x = head_pose.position_xyz.x;
            TobiiEyeTrackerData.FacePosition.y = head_pose.position_xyz.y;
            TobiiEyeTrackerData.FacePosition.z = head_pose.position_xyz.z - TOBII_Z_MIDDLE_POS_DISTANCE_MM;

            TobiiEyeTrackerData.FaceRotation_Raw.x = head_pose.rotation_xyz.x;
            TobiiEyeTrackerData.FaceRotation_Raw.y = head_pose.rotation_xyz.y;
            TobiiEyeTrackerData.FaceRotation_Raw.z = head_pose.rotation_xyz.z;

            TobiiEyeTrackerData.FacePosition_Raw.x = head_pose.position_xyz.x;
            TobiiEyeTrackerData.FacePosition_Raw.y = head_pose.position_xyz.y;
            TobiiEyeTrackerData.FacePosition_Raw.z = head_pose.position_xyz.z - TOBII_Z_MIDDLE_POS_DISTANCE_MM;
        }
        else
        {
            TobiiEyeTrackerData.FaceFound = false;
        }
    }

    private static void showTobiiInitError(int errorType, string errorStringType, string errorEnum)
    {
        // Stored so that updateUI switches to the failed status on its next tick.
        currentError = errorType;

        // Null names print as Unknown; types other than 0 and 1 keep the generic English message.
        errorStringType = (errorStringType == null) ? "Unknown" : errorStringType;
        errorEnum = (errorEnum == null) ? "Unknown" : errorEnum;

        string errorMessage = "An unknown error occurred while starting your Tobii device.\n";
        if (errorType == 0)
        {
            errorMessage = L.GetString("tobii_error_a");
        }
        else if (errorType == 1)
        {
            errorMessage = L.GetString("tobii_error_b");
        }

        errorMessage += "\n\nError type: " + StringHelper.EmphasisNonBold(errorStringType) + ", " + StringHelper.EmphasisNonBold(errorEnum);

        InfoWindow.Instance().ShowInfo(errorMessage, null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
    }

    public void SetTracker(bool newTrackerOn)
    {
        if (!PlatformHelper.IsWindows)
            return;

        // The error is cleared before starting, so only a failure of this attempt is shown.
        trackerOn = newTrackerOn;
        currentError = -1;

        if (trackerOn)
        {
            TobiiEyeTrackerDataCalibration.Initialize();
            tobiiUI.SetUIStatus(UIStatus.Pending, L.GetString("gen_m_status_starting"));
            // Runs synchronously; on any failure it records the error and returns without setting
            // TrackerActive.
            StartTobii();
        }
        else
        {
            // Clears gaze and per-eye flags left by the last callbacks, since no callbacks run
            // after StopTobii.
            TobiiEyeTrackerData.GazeFound = false;
            TobiiEyeTrackerData.TrackerSeesEye_Left = false;
            TobiiEyeTrackerData.TrackerSeesEye_Right = false;

            tobiiUI.SetUIStatus(UIStatus.Off, L.GetString("tobii_status_off"));
            StopTobii();
        }

        DetectionStateUI.SetFound_Eye(false, false);
    }

    public void SetVisualization(bool newVisualizationOn)
    {
        if (!PlatformHelper.IsWindows)
            return;

        visualizationOn = newVisualizationOn;
    }

    public static void StartTobii()
    {
        Debug.Log(LOG_TAG + " Initializing Tobii API.");

        // A second start while either handle is set is refused and reported as error type 0.
        if (deviceContext != IntPtr.Zero || apiContext != IntPtr.Zero)
        {
            Debug.Log(LOG_TAG + " Failed to initialize because tracker is already running.");
            showTobiiInitError(0, "AlreadyRunning", "-");
            return;
        }

        //init api context
        tobii_error_t error = Interop.tobii_api_create(out apiContext, null);
        // Each step returns early on failure with error type 1; contexts created by earlier steps
        // stay set until StopTobii clears them.
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log(LOG_TAG + " Failed to initialize because tracker API context failed to load. " + $"Maybe Tobii Experience is not installed or not running? (Tobii error: {error})");
            showTobiiInitError(1, "APIContextFailed", error.ToString());
            return;
        }

        //get URLs for tobii eye trackers
        error = Interop.tobii_enumerate_local_device_urls(apiContext, out List<string> urls);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR || urls == null || urls.Count <= 0)
        {
            Debug.Log(LOG_TAG + " Failed to initialize because no connected Tobii tracker was found. " + $"Make sure the tracker is connected and working in Tobii Experience. (Tobii error: {error})");
            showTobiiInitError(1, "NoTrackerFound", error.ToString());
            return;
        }

        foreach (string url in urls)
        {
            Debug.Log($"[TobiiTracker] Found Tobii tracker: \"" + url + "\"");
        }
        // Only the first listed tracker is opened; any others are just logged.
        Debug.Log($"{LOG_TAG} Found {urls.Count} Tobii tracker{StringHelper.Plural(urls.Count)}. Initializing first listed tracker at address: \"{urls[0]}\"");

        //init device context
        error = Interop.tobii_device_create(apiContext, urls[0], Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE, out deviceContext);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log(LOG_TAG + " Failed to initialize Tobii tracker at address: \"" + urls[0] + "\". " + $"Make sure the tracker is connected and working in Tobii Experience. (Tobii error: {error})");
            showTobiiInitError(1, "TrackerInitFailed", error.ToString());
            return;
        }

        //subscribe to tobii data points via callbacks
        error = Interop.tobii_gaze_point_subscribe(deviceContext, OnGazePoint, IntPtr.Zero);
        // Callbacks are registered with no user data; they fire during
        // tobii_device_process_callbacks in Update.
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log(LOG_TAG + " Failed to subscribe to gaze point data. " + $"Make sure the tracker is connected and working in Tobii Experience. (Tobii error: {error})");
            showTobiiInitError(1, "GazeSubscribeFailed", error.ToString());
            return;
        }

        error = Interop.tobii_gaze_origin_subscribe(deviceContext, OnGazeData, IntPtr.Zero);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log(LOG_TAG + " Failed to subscribe to gaze detail data. " + $"Make sure the tracker is connected and working in Tobii Experience. (Tobii error: {error})");
            showTobiiInitError(1, "GazeDetailSubscribeFailed", error.ToString());
            return;
        }

        error = Interop.tobii_head_pose_subscribe(deviceContext, OnHeadPose, IntPtr.Zero);
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.Log(LOG_TAG + " Failed to subscribe to head pose data. " + $"Make sure the tracker is connected and working in Tobii Experience. (Tobii error: {error})");
            showTobiiInitError(1, "HeadPoseSubscribeFailed", error.ToString());
            return;
        }

        // Reached only after all three subscriptions succeed, so TrackerActive true means
        // callbacks are registered.
        TobiiEyeTrackerData.TrackerActive = deviceContext != IntPtr.Zero && apiContext != IntPtr.Zero;

        Debug.Log($"{LOG_TAG} Done initializing Tobii tracker. Result: {error}");
    }

    /// <summary>
    /// Stops all running active subscriptions if the start was successful.
    /// </summary>
    private static void StopTobii()
    {
        TobiiEyeTrackerData.TrackerActive = false;

        if (deviceContext != IntPtr.Zero)
        {
            // Subscriptions are removed before the device is destroyed, and the device before the
            // API context; zeroing each handle makes a repeated call do nothing.
            Interop.tobii_gaze_point_unsubscribe(deviceContext);
            Interop.tobii_head_pose_unsubscribe(deviceContext);
            Interop.tobii_gaze_origin_unsubscribe(deviceContext);

            Interop.tobii_device_destroy(deviceContext);
            deviceContext = IntPtr.Zero;
        }

        if(apiContext != IntPtr.Zero) {
            Interop.tobii_api_destroy(apiContext);
            apiContext = IntPtr.Zero;
        }
    }

    void OnDestroy()
    {
        if (PlatformHelper.IsWindows)
        {
            StopTobii();
        }
    }

    /// <summary>
    /// Sets the current Tobii values as center point.
    /// Does nothing if the feature is off or a error occured.
    /// </summary>
    public void CalibrateNowIfSupportedAndOn()
    {
        // Also requires a found face, so the captured centre comes from a valid head pose.
        if (PlatformHelper.IsWindows && trackerOn && TobiiEyeTrackerData.FaceFound)
        {
            CalibrateNow();
        }
    }

    /// <summary>
    /// Sets the current Tobii values as center point.
    /// </summary>
    public void CalibrateNow()
    {
        // The current raw pose becomes the calibration centre and is saved; without trackerOn,
        // only an error is logged.
        if (trackerOn)
        {
            Debug.Log(LOG_TAG + " Calibrating Tobii tracker now...");
            TobiiEyeTrackerDataCalibration.FaceRotation.x = TobiiEyeTrackerData.FaceRotation_Raw.x;
            TobiiEyeTrackerDataCalibration.FaceRotation.y = TobiiEyeTrackerData.FaceRotation_Raw.y;
            TobiiEyeTrackerDataCalibration.FaceRotation.z = TobiiEyeTrackerData.FaceRotation_Raw.z;

            TobiiEyeTrackerDataCalibration.FacePosition.x = TobiiEyeTrackerData.FacePosition_Raw.x;
            TobiiEyeTrackerDataCalibration.FacePosition.y = TobiiEyeTrackerData.FacePosition_Raw.y;
            TobiiEyeTrackerDataCalibration.FacePosition.z = TobiiEyeTrackerData.FacePosition_Raw.z;

            TobiiEyeTrackerDataCalibration.SaveCalibrationData();
        }
        else
        {
            Debug.LogError(LOG_TAG + " Cannot calibrate Tobii tracker when tracker is inactive. Make sure the tracker is supported on this platform and is running.");
        }
    }

    public static bool GetTobiiOverwriteValueForParam(FaceTrackingParamInfo.FaceTrackingParam inputParam, ref float value)
    {
        // Returns true when value was replaced. Checks run in the order rotation, position, gaze,
        // eye-open, and the first match returns.
        if (!trackerOn)
        {
            return false;
        }

        if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX)
        {
            // FaceAngleX is recorded before any override, so the profile-view check in Update sees
            // the input value.
            faceAngleXFromTracker_lastVal = value;
        }

        if (TobiiEyeTrackerData.OverwriteNormalRotationHeadXYZ && TobiiEyeTrackerData.FaceFound)
        {
            if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX)
            {
                // Axes are swapped and scaled: Tobii rotation y drives FaceAngleX, e.g. 0.5 gives
                // -23, and x drives FaceAngleY.
                value = tobii_rot_value.y * -46f;
                return true;
            }
            else if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY)
            {
                value = tobii_rot_value.x * 33f;
                return true;
            }
            else if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ)
            {
                value = tobii_rot_value.z * -48f;
                return true;
            }
        }

        if (TobiiEyeTrackerData.OverwriteNormalPositionHeadXYZ && TobiiEyeTrackerData.FaceFound)
        {
            if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.FacePositionX)
            {
                value = tobii_pos_value.x * 0.03f;
                return true;
            }
            else if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.FacePositionY)
            {
                value = tobii_pos_value.y * 0.06f;
                return true;
            }
            else if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ)
            {
                // z is passed through Map from the -510..510 range to -10..10, clamped to ±100 and
                // then shifted by 2.3.
                value = MathExtensions.ClampBetween(MathExtensions.Map(tobii_pos_value.z, -510f, 510f, -10f, 10f), -100f, 100f) + 2.3f;
                return true;
            }
        } 
        
        // Gaze overrides need a current in-range gaze sample as well as the overwrite flag.
        if (TobiiEyeTrackerData.GazeFound && TobiiEyeTrackerData.OverwriteNormalEyeXY)
        {
            if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX || inputParam == FaceTrackingParamInfo.FaceTrackingParam.EyeRightX)
            {
                // Screen x 0.5 maps to 0, x 0 maps to 1.01 and x 1 maps to -1.01; both eyes get
                // the same value.
                value = (TobiiEyeTrackerData.GazeOnScreen.x - 0.5f) * -2f * 1.01f;
                return true;
            }
            else if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.EyeLeftY || inputParam == FaceTrackingParamInfo.FaceTrackingParam.EyeRightY)
            {
                // Screen y 0 maps to 1.01 and y 1 maps to -1.01, with 0.5 again giving 0.
                value = -(TobiiEyeTrackerData.GazeOnScreen.y - 0.5f) * 2f * 1.01f;
                return true;
            }
        }
        
        // Eye-open overrides depend only on the overwrite flag, not on GazeFound, so they keep
        // applying while gaze is lost.
        if (TobiiEyeTrackerData.OverwriteNormalEyeXY)
        {
            if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft)
            {
                // The raw value is saved for the next Update. The Lerp returns the Tobii estimate
                // at weight 0 and the raw value at weight 1, e.g. estimate 0.4, raw 0.8 and weight
                // 0.25 give 0.5; each side blends with the opposite side's estimate.
                leftEyeFromTracker_lastVal = value;
                value = Mathf.Lerp(tobiiEyeOpenAverage_Right, value, eyeOpenType_value_Left);
                return true;
            }
            else if (inputParam == FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight)
            {
                rightEyeFromTracker_lastVal = value;
                value = Mathf.Lerp(tobiiEyeOpenAverage_Left, value, eyeOpenType_value_Right);
                return true;
            }
        }

        return false;
    }
}
