/*
 * Runs a timed face-tracking calibration on Android while the MediaPipe tracker is selected.
 * StartCalibration resets the counters, sets the animator flag and schedules StopCalibration after
 * calibrationDuration seconds. Meanwhile Update advances the progress fill and FaceTrackingUpdate
 * counts frames with a face. StopCalibration reports failure below 35 face frames, and
 * CancelCalibration ends a run early and drops the scheduled stop.
 */
using UnityEngine;
using UnityEngine.UI;

public class VTSAndroidMediaPipeCalibration : MonoBehaviour
{
	private const string LOG_TAG = "[MobileMediaPipeCalibration]";

	/// <summary>
	/// The Range uses the int constants below; SetCalibrationDuration applies the same 1 to 10
	/// clamp at runtime.
	/// </summary>
	[SerializeField, Range(minCalibrationDuration, maxCalibrationDuration)]
	private float calibrationDuration;

	public Image CalibrationProgressIndicator;
	public Animator CalibrationAnimator;
	public Animator QuickCalibrationAnimator;
	public ARCorePreviewWindow facePreviewWindow;
	public VTSAndroidMediaPipe MobileMediaPipeController;

	private const int minCalibrationDuration = 1;
	private const int maxCalibrationDuration = 10;
	private const int faceDetectedMinFramesForCalibration = 35;

	private bool calibrating;
	private int faceDetectedCounter;
	private float timeCounter;

	private bool isQuickCalibration;

	// ----

	private void Start()
	{
		if (!PlatformHelper.IsAndroid)
		{
			return;
		}
		calibrating = false;
		this.setCalibrationProgress(0.0f);
	}

	private void Update()
	{
		if (calibrating)
		{
			if (!facePreviewWindow.IsShown() && !isQuickCalibration)
			{ // Only do this for full calibrations and if preview window is hidden.
			  // If preview window is hidden, we cancel full calibration.
				this.CancelCalibration();
			}
			this.timeCounter += Time.deltaTime;
			// The fill is elapsed time over duration, clamped: with 5 s, 2.5 s gives 0.5, and the
			// bar stays full past the scheduled stop.
			this.setCalibrationProgress(this.timeCounter / this.calibrationDuration);
		}
	}

	// ----

	private void setCalibrationProgress(float progress)
	{
		this.CalibrationProgressIndicator.fillAmount = Mathf.Clamp01(progress);
	}

	// ---- Public functions

	public void SetCalibrationDuration(float newCalibrationDuration)
	{
		// For example, 0.5 becomes 1 and 12 becomes 10. A run already scheduled keeps its old stop
		// time; only the progress ratio uses the new value.
		this.calibrationDuration = Mathf.Clamp(newCalibrationDuration, minCalibrationDuration, maxCalibrationDuration);
	}

	public void FaceTrackingUpdate(bool found)
	{
		if (!PlatformHelper.IsAndroid)
		{
			return;
		}

		if (!this.calibrating)
		{
			return;
		}

		// Android is checked first, so GetConfig is only reached on Android.
		if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.MediaPipe)
		{
			return;
		}

		if (!found)
		{
			return;
		}

		this.faceDetectedCounter++;
		// Equality fires once per run, when the counter reaches 34; StartCalibration resets the
		// counter.
		if (this.faceDetectedCounter == faceDetectedMinFramesForCalibration - 1)
		{ // Calibrate early in case there are frame drops when calibration ends. 
		  // Tracking calibration will be set only after full calibration duration.
			this.MobileMediaPipeController.DoCalibrationNow();
		}
	}

	public void StartQuickCalibration()
	{
		if (!PlatformHelper.IsAndroid)
		{
			return;
		}

		if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.MediaPipe)
		{
			return;
		}

		if (!facePreviewWindow.IsShown())
		{
			QuickCalibrationAnimator.SetTrigger("calibrate");
		}

		// If a run is already active, StartCalibration cancels it instead, and cancelling clears
		// this flag again.
		this.isQuickCalibration = true;
		this.StartCalibration();
	}

	public void StartCalibration()
	{
		if (!PlatformHelper.IsAndroid)
		{
			return;
		}

		if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.MediaPipe)
		{
			return;
		}

		if (this.calibrating)
		{
			this.CancelCalibration();
			return;
		}
		this.calibrating = true;
		this.faceDetectedCounter = 0;
		this.timeCounter = 0f;
		this.setCalibrationProgress(0.0f);
		this.CalibrationAnimator.SetBool("calibrating", true);
		Debug.Log(LOG_TAG + " Calibration started.");
		// Invoke is name-based, so renaming StopCalibration breaks the scheduled stop;
		// CancelCalibration cancels it by the same name.
		this.Invoke("StopCalibration", this.calibrationDuration);
	}

	public void CancelCalibration()
	{
		if (!PlatformHelper.IsAndroid)
		{
			return;
		}

		if (!this.calibrating)
		{
			return;
		}

		if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.MediaPipe)
		{
			return;
		}

		this.isQuickCalibration = false;
		this.calibrating = false;
		this.CancelInvoke("StopCalibration");
		this.CalibrationAnimator.SetBool("calibrating", false);
		Debug.Log(LOG_TAG + " Calibration canceled.");
	}

	public void StopCalibration()
	{
		if (!PlatformHelper.IsAndroid)
		{
			return;
		}

		if (VTSAndroidMediaPipe.GetConfig().TrackingType != MobileTrackingType.MediaPipe)
		{
			return;
		}

		this.isQuickCalibration = false;
		this.calibrating = false;
		this.CalibrationAnimator.SetBool("calibrating", false);

		// Both flags and the animator are cleared before this check, so a failed run ends like a
		// successful one apart from the warning.
		if (this.faceDetectedCounter < faceDetectedMinFramesForCalibration)
		{
			Debug.LogWarning(LOG_TAG + " Calibration failed. Need at least " + faceDetectedMinFramesForCalibration + " frames " +
				"for calibration but face was only detected in " + this.faceDetectedCounter + ".");
			return;
		}
		Debug.Log(LOG_TAG + " Calibration finished.");
	}

	public bool IsCalibrating()
	{
		return this.calibrating;
	}
}
