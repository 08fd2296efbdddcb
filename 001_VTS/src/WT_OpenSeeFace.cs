using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Reads OpenSeeFace data each frame while tracking is on, applies the stored calibration offsets,
/// picks the converter for the configured mode and raises faceTrackingEvent with the resulting face
/// parameters.
/// </summary>
public class WT_OpenSeeFace : MonoBehaviour
{
	// ==========================================================
	// == Public =================================================
	// ==========================================================

	[System.Serializable]
	public class WebcamFaceTrackingEvent : UnityEvent<bool, FaceTrackingData, FaceParameters> { };

	public const string WEBCAM_CALIB_FILE_NAME = "webcam_calibration.json";  // has to be exactly the same as calibration file loaded by receiver in test subject



	// ==========================================================
	// == Private ===============================================
	// ==========================================================

	private Dictionary<ParameterCalculationMode, OpenSeeFaceToLive2DConverter> converters;
	/// <summary>
	/// Countdown restarted by a manual calibration request; calibrate runs on the frame with a new
	/// timestamp where the countdown reaches zero.
	/// </summary>
	private const int framesUntilCalibration = 7;
	/// <summary>
	/// The face counts as found only after more than this many consecutive frames with data, so
	/// brief detections are not reported.
	/// </summary>
	private const int framesFaceFoundUntilConsideredFound = 13;

	/// <summary>
	/// Starts at -1, so no calibration happens until Reset or DoCalibrationNow sets a positive
	/// countdown. The countdown keeps falling below zero on every new timestamp.
	/// </summary>
	private int calibrationCountdown = -1;
	private WebcamCalibrationData calibrationData = new WebcamCalibrationData();   
														
	private int framesConsecutiveFaceFound;
	private bool calibrating                                                      ;
	private bool firstCalibrationDone                                             ;

	/// <summary>
	/// Both vectors start at the same default offset. SmoothDamp writes translationOffsetVelocity,
	/// so its first value sets the initial speed of the calibration animation.
	/// </summary>
	private Vector3 translationOffsetTarget = new Vector3(-1.8F, -1.2F, -7);
	private Vector3 translationOffsetVelocity = new Vector3(-1.8F, -1.2F, -7);
																				  
	private Quaternion rotationOffsetTargetQuaternion = Quaternion.identity;
	private Quaternion headRotation = Quaternion.identity;
													
	/// <summary>
	/// Distinct packet timestamps seen since the last ResetFPS; its count becomes the tracker FPS.
	/// </summary>
	private HashSet<double> timestampHashSet = new HashSet<double>();

	// ==========================================================
	// == Public =================================================
	// ==========================================================
 
	public WebcamFaceTrackingEvent trackingStateChange;
 
	public WebcamFaceTrackingEvent faceTrackingEvent;
 
	// 'time' and 'point tracking confidence' are in OpenSeeData. Others in otherProperties. (rotation and translation are not yet mapped from camera to mesh space)
								  
	public GeneralTrackingConfig trackingConfig;

	private FaceParameters faceParameters;
																
	public OpenSee.OpenSee OpenSeeDataManager;
	public OpenSeeFaceToLive2DConverter converter;

	// JSON from OpenSeeFace
	private OpenSeeData openSeeData = null;
	private double lastReceivedTimestamp = 0;
	private TimeInterpolate timeInterpolator = null;

	private List<FaceTrackingParamInfo.FaceTrackingParam> includedFaceTrackingParams;

	public HeadRotationState currentHeadRotationState = HeadRotationState.Normal;
	private int frameCounter = 0;

	/// <summary>
	/// Interpolation factor for Slerp during calibration. It rises each frame and is forced to 1
	/// when calibration ends.
	/// </summary>
	private float quaternionFade = 0;  // used to animate calibration

	private bool is30Point = false;

	private int timestampUnchangedForFrames = 0;
	private bool gotFace = false;

	private bool trackingActive = false;
	private int faceTrackerFPS = 0;
	private int faceTrackerConfidence = 0;

	public Animator calibrationDoneIndicatorAnimator;

	private void Awake()
	{
		converters = new Dictionary<ParameterCalculationMode, OpenSeeFaceToLive2DConverter>();
		// The dictionary holds one converter per mode. If no matching component exists the value
		// is null, and Update would fail when that mode is selected.
		converters.Add(ParameterCalculationMode.Automatic, FindFirstObjectByType<OSFConverter_Automatic>());
		converters.Add(ParameterCalculationMode.Manual, FindFirstObjectByType<OSFConverter_Manual>());
	}

	// Start is called before the first frame update
	public void Start()
	{
		
		timeInterpolator = new TimeInterpolate();

		// Allocates once
		InitializeUsedParameters();

		// Tracking is only used on desktop. Destroy takes effect at the end of the frame, so the
		// rest of Start still runs.
		if (!PlatformHelper.IsDesktop)
		{
			// Not being used currently
			// Extremely mega broken on native build for some reason
			// Just stream the face tracking events from a SteamVR desktop PC
			Destroy(this);
		}

		SetOn(false);

		// After 5 seconds, samples FPS and confidence once per second.
		InvokeRepeating("ResetFPS", 5, 1);


	}

	void ResetFPS()
	{
		if (trackingActive)
		{
			// Duplicate timestamps collapse in the HashSet, so this counts distinct packets
			// received in the last second, not Update calls.
			faceTrackerFPS = timestampHashSet.Count();
			timestampHashSet.Clear();
		}
		else
		{
			faceTrackerFPS = 0;
			faceTrackerConfidence = 0;
		}
	}

	public int GetTrackingFPS()
	{
		return faceTrackerFPS;
	}

	public int GetTrackingConfidence()
	{
		return faceTrackerConfidence;
	}

	// ==========================================================================
	// == Params ================================================================
	//
	// In TrackedParams.cs there is a complete up to date list of VTS Params
	// All params are created each frame. But we re-use the FaceParameters
	// object, so this has to be allocated only once
	// ==========================================================================

	private void InitializeUsedParameters()
	{
		// Create a specific list of parameters that OpenSeeFace tracks
		// We use this list to create the internal FaceParameters object
		// We store it like this so that it persists between frames and won't need to be reallocated
			
		includedFaceTrackingParams = new List<FaceTrackingParamInfo.FaceTrackingParam>();
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.Brows);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.BrowLeftY);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.BrowRightY);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftY);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeRightX);
		includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeRightY);
	}


    public void Update()
    {
		if (trackingActive == false)
		{
			return;
		}

		// Get newest packet info ('time' and 'points' are in OpenSeeData. Others in otherProperties.)
		OpenSeeData newestData = OpenSeeDataManager.GetOpenSeeData();

		// Without data the consecutive-found count resets, and no event is raised for this frame.
		if (newestData == null)
		{
			framesConsecutiveFaceFound = 0;
			return;
		}

		framesConsecutiveFaceFound++;

		openSeeData = newestData;
	
		timeInterpolator.Interpolate();

		timestampHashSet.Add(openSeeData.time);

		// Only a strictly newer timestamp advances interpolation, the calibration countdown and
		// the frame counter. A repeated packet only adds to the unchanged-frame count.
		if (openSeeData.time > lastReceivedTimestamp)
        {
			lastReceivedTimestamp = openSeeData.time;

			timeInterpolator.UpdateTime(openSeeData);

		    // Only works after baserun+time
			frameCounter++;
			// Runs only on the frame where the countdown reaches exactly zero. After that it goes
			// negative and never fires again until reset.
			if (calibrationCountdown == 0)
			{
				// Do once after script starts (or JSON initial calibration loaded) and to overwrite the initial calibration manually by user
				calibrate(timeInterpolator);
			}
			calibrationCountdown--;

			timestampUnchangedForFrames = 0;
		}
		else
		{
			timestampUnchangedForFrames++;
		}

		// After more than 30 Update frames without a new timestamp, the face is treated as lost.
		if (timestampUnchangedForFrames > 30)
		{
			gotFace = false;
		}
		else
		{
			gotFace = true;
		}

		if (gotFace == false)
		{
			framesConsecutiveFaceFound = 0;
		}

		// Confidence is recomputed only when frameCounter is a multiple of 5. frameCounter also
		// stays constant across repeated packets, so this can run on several frames in a row.
		if (frameCounter % 5 == 0)
		{
			float confidence = openSeeData.confidence.Sum();

			// these are the confidence levels of all tracking points. One for jaw, then two for each lip, two for each eye, brows... and pupils??
			faceTrackerConfidence = (int)(100*confidence/openSeeData.confidence.Length);
		}

        // ==========================================================================
        // == 30 point models ========================================================
        // == OF usually classifies open eyes ========================================
        // == so we use this to force it to zero if the model that uses the plugin ===
        // == only has 30 points =====================================================
        // ==========================================================================
        if (is30Point == true)
        {
			// For 30-point models the eye values are zeroed before conversion.
			timeInterpolator.eye = Vector2.zero;
        }

        // ==========================================================================
        // == FACE PARAMS ===========================================================
        // ==========================================================================

        FaceTrackingData currentFaceTrackingData = new FaceTrackingData();

		// A new FaceParameters is built every frame from the fixed parameter list; timestamp is
		// converted to milliseconds, so 12.345 s becomes 12345.
		faceParameters = new FaceParameters(includedFaceTrackingParams);
		faceParameters.timestamp = (long)(1000 * openSeeData.time);

		// ==========================================================================
		// == Converter =============================================================
		// ==========================================================================

		// get the two converters, configure active status and target
		OpenSeeFaceToLive2DConverter converter = null;

		// Exactly one converter, the one matching the configured mode, is marked active. If no key
		// matches, converter stays null and the call below throws.
		foreach (KeyValuePair<ParameterCalculationMode, OpenSeeFaceToLive2DConverter> kvp in converters)
        {	
			if (kvp.Key == trackingConfig.ParamCalcMode)
            {
				converter = kvp.Value;
				kvp.Value.active = true;
            }
			else
            {
				kvp.Value.active = false;
			}
		}

		// ==========================================================================
		// ==========================================================================
		// == Head ROTATION =========================================================
		// ==========================================================================

		// Create quaternion with head rotation - used for eye tracking calculations
		// + Creates in same coordinate space as it is calibrated
		// (doesn't flip and make angles too big for quaternion to use)
		// (converter does in angle code that is used for FaceParameters
		Quaternion correctedRotation = timeInterpolator.angleQuaternion * calibrationData.rotationOffsetQuaternion;
		headRotation = correctedRotation;  // used for gizmo shown in Head Tracking in VTS and for the body rotation

		// ==========================================================================
		// ==========================================================================
		// == Scale angles ==========================================================
		// ==========================================================================
		timeInterpolator.SetEulerBasedOnCalibration(calibrationData.rotationOffsetQuaternion);

		// turn swivel chair downwards (yaw) to account for z translation distance (not position at the moment) 
		float absPitch = Mathf.Abs(timeInterpolator.angleEulerScaled.x);

		float scaleFrom = 41.0F;
		float scaleTo = 43.0F;

		// Translation weight fades from 1 at 41 degrees of pitch to 0 at 43 degrees. For example,
		// a pitch of 42 gives 0.5.
		if (absPitch > scaleFrom)
        {
			timeInterpolator.translationWeight = 1 - (Mathf.InverseLerp(scaleFrom, scaleTo, absPitch)).ClampBetween(0, 1);
        }
		else
        {
			timeInterpolator.translationWeight = 1.0F;
        }

		// ==========================================================================
		// ==========================================================================

		converter.GetFaceParamsFromOSFData(timeInterpolator,
										   calibrationData,
										   faceParameters,
										   trackingConfig,
										   currentHeadRotationState);										

		// gotFace is good packet but false if no data to send or no frames or consecutive frames yet.
		gotFace = gotFace && frameCounter >= 9 && framesConsecutiveFaceFound > framesFaceFoundUntilConsideredFound;

		currentFaceTrackingData.found = gotFace;

		if (trackingActive)
        {
			// Listeners get null data and parameters whenever gotFace is false.
			faceTrackingEvent.Invoke(gotFace, gotFace ? currentFaceTrackingData : null, gotFace ? faceParameters : null);
		}

		if (gotFace == false)
		{
			// Camera set to "not tracking"
			faceTrackerConfidence = 0;
		}
		else
		{
			DetermineHeadRotationState(timeInterpolator.angleEulerScaled);			
		}
		

		if (calibrating)
		{
			fadeCalibrationTowardsTarget();
		}

	} // END Update()

    private void DetermineHeadRotationState(Vector3 headRotation)
    {
		// This info is given to the converter. It can be used for eye/mouth tracking modifications
		// This could also be used to determine whether to use FaceAngleZ when looking down to left / right side

		 
		float x = headRotation.x;
		float y = headRotation.y;

		// Pitch beyond the up or down limit, or yaw beyond the hard side limits, takes priority
		// over the plain left and right states.
		bool mightBeInvisible = y > HeadRotationThresholds.up || y < -HeadRotationThresholds.down;
		bool mightBeInvisibleSideways = x > HeadRotationThresholds.rightHard || x < -HeadRotationThresholds.leftHard;

		if (mightBeInvisible || mightBeInvisibleSideways)
        {
			currentHeadRotationState = HeadRotationState.RotatedEyesInvisible;
			return;
		}

		if (x > HeadRotationThresholds.right)
        {
			currentHeadRotationState = HeadRotationState.RotatedRight;
			return;
		}
		else if (x < -HeadRotationThresholds.left)
        {
			currentHeadRotationState = HeadRotationState.RotatedLeft;
			return;
		}

		currentHeadRotationState = HeadRotationState.Normal;
	}

    public Quaternion GetHeadRotationForPreview()
    {
        return headRotation;
    }

	public Vector3[] Get3DDataForPreview()
    {
        return timeInterpolator.points3D;
    }

    
    /// <summary>
    /// Re-arms the first calibration. It runs 8 new timestamps later, and it may load the saved
    /// file instead.
    /// </summary>
    public void Reset()
    {
        firstCalibrationDone = false;
        frameCounter = 0;
		faceTrackerConfidence = 0;
		calibrationCountdown = 8;   // default countdown.
	}


    // ==========================================================
	// == Calibration ===========================================
	// ==========================================================
	private void calibrate(TimeInterpolate timeInterpolator)
	{
		Debug.Log("Calibrating webcam tracking position and rotation.");

		string filePathWebcamCalibName = System.IO.Path.Combine(IOHelper.GetConfigFolderPath(), WEBCAM_CALIB_FILE_NAME);
		
		Vector3 translationOffsetOnCalibration = new Vector3(0, 0, 1);
		// Offset that moves the current head position to (0, 0, 1).
		translationOffsetTarget = -timeInterpolator.translation + translationOffsetOnCalibration;
		
		// Inverse of the current head rotation, so multiplying a later rotation by it cancels the
		// pose held at calibration.
		rotationOffsetTargetQuaternion = Quaternion.identity * Quaternion.Inverse(timeInterpolator.angleQuaternion);

        // Save frame's calibration points
        calibrationData.calibrationPoints = (Vector3[])timeInterpolator.points3D.Clone();

        calibrationData.timeStamp = timeInterpolator.GetDataTimestamp();

        bool previousCalibrationLoaded = false;

		// Attempt to load previous calibration data
		if (firstCalibrationDone == false)
		{
			// Don't save/reload until the initial calibration happens
			firstCalibrationDone = true;

			calibrationData.translationOffset = translationOffsetTarget;
			calibrationData.rotationOffsetQuaternion = rotationOffsetTargetQuaternion;
			// One only

			if (IOHelper.CheckIfFileExists(filePathWebcamCalibName))
			{
				// Load previous calibration data
				WebcamCalibrationData storedCalibrationData = null;

				// If the file cannot be parsed, storedCalibrationData stays null and the check
				// below logs it as invalid.
				try
				{
					storedCalibrationData = JSONSerializable<WebcamCalibrationData>.JSONDeserialize(IOHelper.ReadTextFile(filePathWebcamCalibName));
				}
				catch (System.Exception)
				{
					Debug.LogError("Failed to read calibration data file: " + filePathWebcamCalibName);
				}

				// A saved calibration is accepted only if its rotation is not identity and it has
				// exactly 70 points.
				if (storedCalibrationData != null && storedCalibrationData.rotationOffsetQuaternion != Quaternion.identity && storedCalibrationData.calibrationPoints != null && storedCalibrationData.calibrationPoints.Count() == 70)
				{
					Debug.Log("Previous calibration data found. Using that instead of new initial calibration. You can calibrate manually to overwrite this data.");

					calibrationData.translationOffset = storedCalibrationData.translationOffset;
					calibrationData.rotationOffsetQuaternion = storedCalibrationData.rotationOffsetQuaternion;
                    calibrationData.calibrationPoints = (Vector3[])storedCalibrationData.calibrationPoints.Clone();

                    previousCalibrationLoaded = true;
				}
				else
				{
					Debug.LogError("Invalid saved calibration data.");
				}
			}
		}

		// Writes the target offsets to the file while the live values keep animating from their
		// current state. The live values are restored right after saving.
		if (previousCalibrationLoaded == false)
		{
			// make a copy of the current calibration data
			Quaternion lastRotationOffsetQuaternion = calibrationData.rotationOffsetQuaternion;
			Vector3 lastTranslationOffset = calibrationData.translationOffset;

			// Save the new data
			// temporarily overwrite the translation and rotation for the file save
			calibrationData.rotationOffsetQuaternion = rotationOffsetTargetQuaternion;
			calibrationData.translationOffset = translationOffsetTarget;

			Debug.Log("Saving calibration data to " + StringHelper.FormatPath(filePathWebcamCalibName));
			string jsonCalibrationData = JSONSerializable<WebcamCalibrationData>.JSONSerialize(calibrationData, true);
			IOHelper.WriteTextFile(filePathWebcamCalibName, jsonCalibrationData);

			// restore the current calibration data to its actual values right now
			calibrationData.rotationOffsetQuaternion = lastRotationOffsetQuaternion;
			calibrationData.translationOffset = lastTranslationOffset;
		}

		if (previousCalibrationLoaded == false)
		{
			// Not on initial calibration
			calibrationDoneIndicatorAnimator.SetTrigger("calibrated");
		}
	}

    private void fadeCalibrationTowardsTarget()  // for animation during calibration
    {
		calibrationData.translationOffset = Vector3.SmoothDamp(calibrationData.translationOffset, translationOffsetTarget, ref translationOffsetVelocity, 0.1f);

		// quaternionFade grows every frame, so the Slerp moves toward the target faster over time
		// and reaches it once the fade passes 1.
		calibrationData.rotationOffsetQuaternion = Quaternion.Slerp(calibrationData.rotationOffsetQuaternion, rotationOffsetTargetQuaternion, quaternionFade);
		quaternionFade += Time.deltaTime * 0.8f;
	}

    public void DoCalibrationNow()
    {
		// Error if not running

		if (trackingActive == false)
		{
			Debug.Log("Cannot calibrate while webcam is off.");
			return;
		}

		if (calibrating == true)
        {
			Debug.Log("Please wait a while before calibrating again.");
			return;
        }

		calibrating = true;

		// Start animation
		quaternionFade = 0;

		// calibrationDone ends the animation after 2 seconds regardless of whether the calibration
		// has run.
		Invoke("calibrationDone", 2);

		// set countdown to recalibrate
		if (calibrationCountdown <= -framesUntilCalibration)
        {
			Debug.Log("User requested webcam tracking calibration.");

			// Object is sending frame data, do a new rotation and position calibration, reset offset etc
			calibrationCountdown = framesUntilCalibration;
        }
    }

	private void calibrationDone()
    {
		// A countdown still above zero means calibrate never ran, because no new timestamps
		// arrived.
		if (calibrationCountdown > 0)
		{
			calibrationCountdown = -1;
			Debug.LogWarning("Calibration failed because face was not found.");
		}

		// End animation
		quaternionFade = 1.0f;
		calibrating = false;
	}

	public void SetLinkBlinks(bool isLinkBlinks)
    {
		// Winking is allowed only when blinks are not linked.
		calibrationData.modelAllowsWinking = !isLinkBlinks;
	}
	public void Set30Point(bool is30PointModel)
	{
		is30Point = is30PointModel;
	}

	
	public void SetOn(bool isOn)
    {
		trackingActive = isOn;

		if (isOn == false)
        {
			// Switching off immediately tells listeners that no face is tracked.
			faceTrackingEvent.Invoke(false, null, null);
		}
	}

}
