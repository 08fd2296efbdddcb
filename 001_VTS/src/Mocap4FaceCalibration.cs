/*
 * Learns a neutral head pose and mouth openness for the Android Mocap4Face tracker and subtracts
 * it from later tracking data. StartCalibration begins a run and schedules StopCalibration after
 * calibrationDuration seconds. During the run, Update fills the progress indicator and
 * FaceTrackingUpdate adds each found frame's face angles and mouth value to running sums.
 * StopCalibration averages those sums into the stored offsets only if enough frames arrived;
 * otherwise the earlier offsets stay. ApplyCalibrationToData subtracts the offsets from every
 * later frame, but does nothing while a run is in progress. Starting, stopping and collecting
 * return early unless the app is on Android with Mocap4Face selected.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Handles calibration of the Mocap4Face Android tracker.</summary>
public class Mocap4FaceCalibration : MonoBehaviour
{
    private const string LOG_TAG = "[Mocap4FaceCalibration]";
    
    /// <summary>
    /// Seconds a run lasts. It is kept within 1..10 by the Inspector range and by
    /// SetCalibrationDuration.
    /// </summary>
    [SerializeField]
    [Range(minCalibrationDuration, maxCalibrationDuration)]
    private float calibrationDuration;
    public Image CalibrationProgressIndicator;
    public Animator CalibrationAnimator;
    public Animator QuickCalibrationAnimator;
    public ARCorePreviewWindow facePreviewWindow;
    private const int minCalibrationDuration = 1;
    private const int maxCalibrationDuration = 10;
    
    /// <summary>If this amount of frames (or more) has been processed within calibrationDuration, the calibration is successful.</summary>
    private const int faceDetectedMinFramesForCalibration = 55;
    
    private bool calibrating;  // Whether we're calibrating atm
    private Vector3 angleSum;  // Sum of current face angle tracking data while calibrating within calibration time
    private Vector3 faceAngleCalibrationData;  // Face angle tracking data received after calibration (or default data if we didn't calibrate yet)
    /// <summary>
    /// Running sum of MouthOpen over a run. At stop it is divided by faceDetectedCounter to give
    /// mouthCalibrationData.
    /// </summary>
    private float mouthCalibrationSum;
    /// <summary>
    /// Mouth offset subtracted from every later MouthOpen value. It stays 0 until a run succeeds.
    /// </summary>
    private float mouthCalibrationData;
    private int faceDetectedCounter;  // How many frames faces have been detected by the tracking device while calibrating within calibration time
    private float timeCounter;  // How long the calibration is running already without getting cancelled
    /// <summary>
    /// Set by StartQuickCalibration. A quick run keeps going even when the preview window is
    /// hidden.
    /// </summary>
    private bool isQuickCalibration;

    private void Start()
    {
        if (!PlatformHelper.IsAndroid)
        {
            return;
        }

        faceAngleCalibrationData = new Vector3(0f, 0f, 0f);
        mouthCalibrationData = 0f;
        calibrating = false;
        setCalibrationProgress(0f);
    }

    private void Update()
    {
        if (calibrating)
        {
            // A normal run is aborted as soon as the preview window closes; a quick run is exempt.
            if (!facePreviewWindow.IsShown() && !isQuickCalibration) CancelCalibration();
            
            timeCounter += Time.deltaTime;
            // Fill grows linearly with time, so 1.5 s into a 3 s run shows 0.5.
            // setCalibrationProgress clamps it at 1 if the scheduled stop comes late.
            setCalibrationProgress(timeCounter / calibrationDuration);
        }
    }

    private void setCalibrationProgress(float progress)
    {
        CalibrationProgressIndicator.fillAmount = Mathf.Clamp01(progress);
    }

    
    /// <summary>
    /// Only affects runs started afterwards, because StartCalibration reads the duration when it
    /// schedules the stop.
    /// </summary>
    public void SetCalibrationDuration(float newCalibrationDuration)
    {
        calibrationDuration = Mathf.Clamp(newCalibrationDuration, minCalibrationDuration, maxCalibrationDuration);
    }
    
    public void FaceTrackingUpdate(bool found, FaceTrackingData face, FaceParameters faceParameters)
    {
        if (!PlatformHelper.IsAndroid)
        {
            return;
        }
        
        if (!calibrating)
        {
            return;
        }

        if (!found)
        {
            return;
        }

        if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.Mocap4Face)
        {
            return;
        }

        ARKitFaceTrackingData ARKitFace = (ARKitFaceTrackingData)face;
        // The first found frame of a run clears the sums, since StartCalibration resets only the
        // counter.
        if (faceDetectedCounter == 0)
        {
            angleSum = new Vector3(0f, 0f, 0f);
            mouthCalibrationSum = 0f;
        }

        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, out float newAngleX);
        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, out float newAngleY);
        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, out float newAngleZ);
        
        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, out float newMouthOpen);
        
        Vector3 newFaceAngles = new Vector3(newAngleX, newAngleY, newAngleZ);
        angleSum += newFaceAngles;
        mouthCalibrationSum += newMouthOpen;

        // Counts only found frames that arrive during a run.
        faceDetectedCounter++;
    }

    public void StartQuickCalibration()
    {
        if (!PlatformHelper.IsAndroid)
        {
            return;
        }
        
        if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.Mocap4Face)
        {
            return;
        }

        // The quick-calibration animation is triggered only while the preview window is closed.
        if (!facePreviewWindow.IsShown())
            QuickCalibrationAnimator.SetTrigger("calibrate");
        
        // This flag is set before StartCalibration runs. If a run is already going,
        // StartCalibration cancels it instead, and CancelCalibration clears this flag again.
        isQuickCalibration = true;
        StartCalibration();
    }

    public void StartCalibration()
    {
        if (!PlatformHelper.IsAndroid)
        {
            return;
        }

        if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.Mocap4Face)
        {
            return;
        }
        
        // Calling this during a run acts as a toggle: it cancels the run without starting a new
        // one.
        if (calibrating)
        {
            CancelCalibration();
            return;
        }

        calibrating = true;
        faceDetectedCounter = 0;
        timeCounter = 0f;
        setCalibrationProgress(0f);
        CalibrationAnimator.SetBool("calibrating", true);
        
        Debug.Log($"{LOG_TAG} Calibration started.");
        // Invoke calls StopCalibration by name after calibrationDuration seconds, and
        // CancelCalibration removes that pending call.
        Invoke("StopCalibration", calibrationDuration);
    }

    public void CancelCalibration()
    {
        if (!calibrating)
        {
            return;
        }

        isQuickCalibration = false;
        calibrating = false;
        CancelInvoke("StopCalibration");
        CalibrationAnimator.SetBool("calibrating", false);
        Debug.Log($"{LOG_TAG} Calibration canceled.");
    }

    public void StopCalibration()
    {
        if (!PlatformHelper.IsAndroid)
        {
            return;
        }
        
        if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.Mocap4Face)
        {
            return;
        }

        isQuickCalibration = false;
        calibrating = false;
        CalibrationAnimator.SetBool("calibrating", false);
        
        // Fewer than 55 found frames means the run fails and the previous offsets stay in use. At
        // 30 found frames per second, a run needs about 1.9 s to reach the limit.
        if (faceDetectedCounter < faceDetectedMinFramesForCalibration)
        {
            Debug.LogWarning($"{LOG_TAG} Calibration failed. Need at least {faceDetectedMinFramesForCalibration} frames " +
                             $"for calibration but face was only detected in {faceDetectedCounter}.");
            return;
        }

        // Offsets are plain means: 60 frames whose X angles add up to 300 give an X offset of 5.
        faceAngleCalibrationData = angleSum / faceDetectedCounter;
        mouthCalibrationData = mouthCalibrationSum / faceDetectedCounter;
        Debug.Log($"{LOG_TAG} Calibration finished.");
    }

    public void ApplyCalibrationToData(FaceTrackingData face, FaceParameters faceParameters)
    {
        // Skipped while a run is in progress, so data then passes through uncorrected; also
        // skipped for null input or a face not marked found.
        if (calibrating || face == null || faceParameters == null || !face.found)
        {
            return;
        }

        // The cast throws if face is not an ARKitFaceTrackingData.
        ARKitFaceTrackingData ARKitFace = (ARKitFaceTrackingData)face;
        
        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, out float newAngleX);
        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, out float newAngleY);
        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, out float newAngleZ);
        
        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, out float newMouthOpen);
        
        Vector3 newFaceAngles = new Vector3(newAngleX, newAngleY, newAngleZ);

        // The offset is applied to headAngles with axes swapped and signs flipped. With an X
        // offset of 5, headAngles.y rises by 5, while headAngles.x drops by the Y offset.
        ARKitFace.headAngles -= new Vector3(faceAngleCalibrationData.y, -faceAngleCalibrationData.x, -faceAngleCalibrationData.z);

        newFaceAngles -= faceAngleCalibrationData;
        newMouthOpen -= mouthCalibrationData;

        // The corrected angles and mouth value are written back into the same FaceParameters
        // object the caller passed in.
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, newFaceAngles.x);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, newFaceAngles.y);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, newFaceAngles.z);

        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, newMouthOpen);
    }

    public bool IsCalibrating()
    {
        return calibrating;
    }
}
