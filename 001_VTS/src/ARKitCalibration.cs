using UnityEngine;
using UnityEngine.UI;

/**
 * Takes care of calibrating a baseline of the angles of the face for ARKit,
 * and recalibrating the face when a keybind is pressed.
 */
public class ARKitCalibration : MonoBehaviour
{
    /**
     * The duration in seconds for which to run the calibration. Range defined by {@link minCalibrationDuration} and {@link maxCalibrationDuration}.
     */
    [SerializeField] [Range(minCalibrationDuration, maxCalibrationDuration)]
    private float calibrationDuration;

    /**
     * The progress indicator image to show while calibration is running.
     */
    public Image CalibrationProgressIndicator;

    /**
     * The animator animating the calibration UI and animation, used to show status in UI.
     */
    public Animator CalibrationAnimator;


    /// <summary>
    /// Triggered only by StartQuickCalibration when the preview window is hidden.
    /// </summary>
    public Animator QuickCalibrationAnimator;

    /**
     * The {@link ARCorePreviewWindow} to check if it's displaying.
     */
    public ARCorePreviewWindow facePreviewWindow;

    /**
     * The minimal value in seconds for {@link calibrationDuration}.
     */
    private const int minCalibrationDuration = 1;

    /**
     * The maximum value in seconds for {@link calibrationDuration}.
     */
    private const int maxCalibrationDuration = 10;

    /**
     * The minimum frames for which the face has to be detected while calibrating so
     * the calibration is completed successfully.
     */
    private const int faceDetectedMinFramesForCalibration = 60;

    /**
     * If calibration is active.
     */
    private bool calibrating;

    /**
     * The sum of angles during calibration of the face.
     */
    private Vector3 angleSum;

    /**
     * The calibration data, the calibrated offset for the angles of the face.
     */
    private Vector3 faceAngleCalibrationData;

    /**
     * The default rotation of the face.
     */
    private Vector3 originalFaceRotation;

    /**
     * The amount of frames the face has been detected while calibrating.
     */
    private int faceDetectedCounter;

    /**
     * How long calibration has been running for already, in seconds.
     */
    private float timeCounter;

    /**
     * If face was calibrated at all.
     */
    private bool calibrated;

    /// <summary>
    /// Set by quick calibration so Update does not cancel it while the preview window is hidden;
    /// reset on cancel or stop.
    /// </summary>
    private bool isQuickCalibration;

    /**
     * Initializes the calibration, and sets default values.
     */
    private void Start()
    {
        // Off iPhone nothing is initialised and every public entry point returns early, so the
        // progress indicator is left as is.
        if (!PlatformHelper.IsIphone)
            return;
        originalFaceRotation = new Vector3(0, 0, 0);
        calibrating = false;
        setCalibrationProgress(0);
    }

    /**
     * Checks calibration state, and updates the progress indicator status while calibrating.
     */
    private void Update()
    {


        if (calibrating)
        {
            /* stop if the face window isnt open */
            if (!facePreviewWindow.IsShown() && !isQuickCalibration)
                CancelCalibration();
            timeCounter+= Time.deltaTime;
            // Progress is elapsed time over duration, e.g. 1.5 s of a 3 s calibration gives 0.5;
            // values past 1 are clamped by setCalibrationProgress.
            setCalibrationProgress(timeCounter / (calibrationDuration));
        }
    }

    /**
     * Sets the progress of the UI calibration indicator to the given value. Clamped between 0 and 1.
     */
    private void setCalibrationProgress(float progress)
    {
        CalibrationProgressIndicator.fillAmount = Mathf.Clamp01(progress);
    }

    /**
     * Set the duration in seconds for which to run the calibration. Range is defined with {@link minCalibrationDuration} and {@link maxCalibrationDuration}.
     *
     * The set value is clamped inbetween the mentioned constant values.
     */
    public void SetCalibrationDuration(float newCalibrationDuration)
    {
        calibrationDuration = Mathf.Clamp(newCalibrationDuration, minCalibrationDuration, maxCalibrationDuration);
    }

    /**
     * While calibrating, it receives the face data, and then adds the head angles to the sum of
     * angles which at the end is divided to get the average from.
     */
    public void FaceTrackingUpdate(bool found, FaceTrackingData face, FaceParameters faceParameters)
    {
        if (!calibrating)
            return;
        if (!found)
            return;
        
        // The cast throws if the data is not ARKit data; the result is unused and the sum below
        // reads the base type's headAngles.
        ARKitFaceTrackingData faceData = (ARKitFaceTrackingData)face;
        
        // The sum is reset lazily on the first found frame rather than in StartCalibration, so
        // frames from an earlier run never leak in.
        if (faceDetectedCounter == 0)
            angleSum = new Vector3(0, 0, 0);
        angleSum += face.headAngles;
        faceDetectedCounter += 1;
    }

    /**
     * Starts calibration, or if calibration is already active cancels it.
     */
    public void StartQuickCalibration()
    {
        if (!PlatformHelper.IsIphone)
            return;
        if (!facePreviewWindow.IsShown())
            QuickCalibrationAnimator.SetTrigger("calibrate");
        isQuickCalibration = true;
        StartCalibration();
    }
    /// <summary>
    /// Acts as a toggle: calling it while calibrating cancels instead of restarting.
    /// </summary>
    public void StartCalibration()
    {
        if (!PlatformHelper.IsIphone)
            return;
        if (calibrating)
        {
            CancelCalibration();
            return;
        }

        calibrating = true;
        faceDetectedCounter = 0;
        timeCounter = 0;
        setCalibrationProgress(0);
        
        CalibrationAnimator.SetBool("calibrating", true);

        Debug.Log("Calibration started.");

        // Invoke runs StopCalibration after calibrationDuration seconds; CancelCalibration must
        // cancel this pending call or a cancelled run would still finish.
        Invoke("StopCalibration", calibrationDuration);
    }
    

    /**
     * Cancels calibration if it's active.
     */
    public void CancelCalibration()
    {
        if (!calibrating)
            return;
        
        isQuickCalibration = false;
        
        calibrating = false;
        // Without this, StopCalibration would still fire later and could overwrite the offset from
        // a cancelled run.
        CancelInvoke("StopCalibration");
        
        CalibrationAnimator.SetBool("calibrating", false);
        
        Debug.Log("Calibration canceled.");
    }

    /**
     * Stops calibration, and calculates the average face angles by dividing the sum of angles by the amount
     * of face detected frames.
     */
    public void StopCalibration()
    {
        isQuickCalibration = false;
        
        calibrating = false;
        
        CalibrationAnimator.SetBool("calibrating", false);
        
        // On failure the previous offset and calibrated flag are kept, so an earlier successful
        // calibration stays applied.
        if (faceDetectedCounter < faceDetectedMinFramesForCalibration)
        {
            Debug.LogWarning("Calibration failed. Need at least " + faceDetectedMinFramesForCalibration +
                " frames " +
                "for calibration but face was only detected in " + faceDetectedCounter + "."
            );
            return;
        }

        // Average head angles over detected frames, e.g. a sum of (120, -60, 0) over 60 frames
        // gives an offset of (2, -1, 0); the counter is at least 60 here, so there is no division
        // by zero.
        faceAngleCalibrationData = angleSum / faceDetectedCounter;
        Debug.Log("Calibration finished.");
        calibrated = true;
    }

    /**
     * Fixes the values inside face by subtracting the calibration data.
     */
    public void ApplyCalibrationToData(FaceTrackingData face)
    {
        // Nothing is subtracted while calibrating, so the averaging sees raw angles rather than
        // angles already shifted by the old offset.
        if (calibrating || face == null || !face.found || !calibrated)
            return;

        ARKitFaceTrackingData faceData = (ARKitFaceTrackingData)face;
    
        faceData.headAngles -= faceAngleCalibrationData;
    }

    /**
     * Returns if calibration is active or not.
     */
    public bool IsCalibrating()
    {
        return calibrating;
    }
}
