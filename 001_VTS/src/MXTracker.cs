/*
 * Receives face-tracking results from a separate tracker process as JSON over UDP, and sends
 * commands back to it on the loopback address. A background thread polls the socket and queues
 * each datagram as a string. Update on the main thread drains that queue and deserializes each
 * message. It applies the stored angle calibration and derives a face position, then feeds
 * face-found frames to the interpolator. It turns the smoothed result into FaceParameters through
 * one of two converters and raises faceTrackingEvent. The two threads share a few volatile flags:
 * running stops the loop, and the two calibration flags pass a calibration request from the main
 * thread, through the receiver, back to the main thread. MXStarter is expected to call
 * StartReceiverThread and SetTrackerStatus, and commands are only sent while the tracker is marked
 * started.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Singleton component that owns the UDP receive thread, the calibration state and the per-frame
/// conversion of tracker output.
/// </summary>
public class MXTracker : SingletonMonoBehaviour<MXTracker>
{
	/// <summary>
	/// When assigned, its rotation mirrors the interpolated head rotation every frame.
	/// </summary>
	public Transform cube_DEBUG;
	/// <summary>
	/// Supplies the camera ID used to filter messages and the running state of the tracker, and
	/// shows the config button.
	/// </summary>
	public MXStarter mxTrackerStarter;
    /// <summary>
    /// The receiver thread sends its log calls through this so they run on the main thread.
    /// </summary>
    public UnityMainThreadDispatcher MainThreadDispatcher;
    
    [Serializable]
    public class MXWebcamFaceTrackingEvent : UnityEvent<bool, FaceTrackingData, FaceParameters> { }
    /// <summary>
    /// Invoked from Update with the found flag, plus data and parameters, or with nulls when no
    /// face is found.
    /// </summary>
    public MXWebcamFaceTrackingEvent faceTrackingEvent;

    /// <summary>
    /// The converter is picked each frame from WebcamConfigItem: this one when the V3 tracker is
    /// not selected, converterV3 otherwise.
    /// </summary>
    public MXTrackerToLive2DConverter converter;
	public MXTrackerToLive2DConverterV3 converterV3;

    /// <summary>
    /// Given the "calibrated" trigger only after calibration data has been saved.
    /// </summary>
    public Animator calibrationDoneIndicatorAnimator = null;
    
    public GeneralTrackingConfig trackingConfig;

    public GameObject MXTrackerLoadingScreenLogo; //The logo that is shown while the tracker is starting, deleted after the first frame.
    /// <summary>
    /// NewV3MaxineTrackerSelected on this item switches the position source, the converter and
    /// which commands are sent.
    /// </summary>
    public WebcamTrackingConfigItem WebcamConfigItem;

    private Thread receiverThread;
	/// <summary>
	/// When true, sendCommand logs every JSON payload before sending it.
	/// </summary>
	private static readonly bool LOG_COMMANDS_IN_EDITOR = false;
	/// <summary>
	/// Created by StartReceiverThread and closed by StopReceiverThread; sendCommand logs an error
	/// while it is null.
	/// </summary>
	private static volatile UdpClient trackerUDPSender = null;

	/// <summary>
	/// The receiver thread produces into this queue and Update consumes it, so no lock is needed.
	/// </summary>
	private static ConcurrentQueue<string> messages = new ConcurrentQueue<string>();

    //For deserializing.
    MXPayload deserializedMessage = new MXPayload();
    
    //Tracker data:
    [SerializeField] private bool trackerWindowShown = false;
    /// <summary>
    /// True only while the tracker is started and running and the last matching message had a face
    /// with enough confidence.
    /// </summary>
    [SerializeField] private bool faceFound = false;
    [SerializeField] private float fps = 0;
    /// <summary>
    /// Normalized to 0~1 from the message's cnf value.
    /// </summary>
    [SerializeField] float confidence = 0;

    /// <summary>
    /// Grows from 0 to 1 after a calibration and drives the slerp from angleCalibrationStart to
    /// angleCalibrationTarget; at 1 or above no blending happens.
    /// </summary>
    [SerializeField] float angleCalibrationFade = 1f;
    /// <summary>
    /// Its inverse is multiplied onto every raw rotation, so a head held at the calibrated pose
    /// reads as identity.
    /// </summary>
    private Quaternion angleCalibration = Quaternion.identity;
    private Quaternion angleCalibrationTarget = Quaternion.identity;
    private Quaternion angleCalibrationStart = Quaternion.identity;

    private Quaternion currentAngle = Quaternion.identity;
    /// <summary>
    /// Rotation before calibration; it becomes the new calibration target and feeds the
    /// head-rotation-state check.
    /// </summary>
    [SerializeField] private Quaternion currentRawAngleFromTracker = Quaternion.identity;
    /// <summary>
    /// Landmark-based position estimate, used as the interpolator position when the V3 tracker is
    /// not selected.
    /// </summary>
    [SerializeField] private Vector3 facePositionBasedOnLandmarks = Vector3.zero;
    [SerializeField] private Vector3 currentFacePosition = Vector3.zero; //SingularV3 only.
    /// <summary>
    /// Replaced only by incoming arrays of exactly 53 values; otherwise the previous frame's values
    /// stay.
    /// </summary>
    [SerializeField] float[] currentBlendshapes = new float[53];
    /// <summary>
    /// Read by GetRawPreTransferFunctionBlendshape; updated under the same 53-length rule.
    /// </summary>
    [SerializeField] float[] rawBlendshapes = new float[53];

    /// <summary>
    /// Per-blendshape offset, scale and exponent calibration, plus a global boost; indexes follow
    /// MXBlendshapeLocations.
    /// </summary>
    float[] blendshapeCalibrationData = new float[53];
    float[] scaleCalibrationData = new float[53];
    float[] exponentCalibrationData = new float[53];
    float expressionBoostCalibration = 1f;

    //UDP data:
    static volatile bool running = false;
    /// <summary>
    /// Set on the main thread and consumed by the receiver thread, which turns it into
    /// calibrateOnNextFrame once a message with a non-empty cal array arrives.
    /// </summary>
    static volatile bool requestCalibrationWhenNextDataReceived = false;
    /// <summary>
    /// Consumed by Update, which runs the local calibration and clears both flags.
    /// </summary>
    static volatile bool calibrateOnNextFrame = false;
    
    /// <summary>
    /// Gates sendCommand and the tracking event; set only by SetTrackerStatus.
    /// </summary>
    static bool trackerStarted = false;
    /// <summary>
    /// While false, Update skips everything apart from profiling.
    /// </summary>
    static bool trackerReceiverStarted = false;
    public HeadRotationState headRotationState = HeadRotationState.Normal;
    /// <summary>
    /// Fed only on face-found messages and advanced every Update; converters and getters read its
    /// smoothed state.
    /// </summary>
    private MXTrackingDataTimeInterpolator interpolator = new MXTrackingDataTimeInterpolator();

    /// <summary>
    /// Decides whether starting the tracker triggers an automatic calibration.
    /// </summary>
    private bool hasValidCalibrationData = false;
    /// <summary>
    /// Unix milliseconds of the last face-found message; it keeps its value while the face is lost.
    /// </summary>
    private long lastTrackingDataTimestamp = 0;
    private bool faceFoundInLastData = false;
    /// <summary>
    /// Set only in Start on supported Windows; start and stop of the receiver return early while it
    /// is false.
    /// </summary>
    private bool trackerSupported = false;
    
    [SerializeField]
    MXTrackerWebcamCalibrationData calibrationData = new MXTrackerWebcamCalibrationData();
    
    /// <summary>
    /// Overwritten by the first two values of each landmark message.
    /// </summary>
    Vector2Int camResolution = new Vector2Int(640, 480);
    /// <summary>
    /// Flat x,y list: 254 incoming values minus the leading resolution pair leaves 252 values, or
    /// 126 points.
    /// </summary>
    List<float> landmarks = new List<float>();
    /// <summary>
    /// The same empty instance is returned every time no face is found.
    /// </summary>
    readonly List<float> landmarksEmpty = new List<float>();

    //Simple settings finetuning UI:
    private static MXParamFinetuning paramFinetuner = null;
    /// <summary>
    /// Static cache of every MXBlendshapeLocations value.
    /// </summary>
    private static List<MXBlendshapeLocations> allLocations = null;

    /// <summary>
    /// Created lazily in the first Update and reused on every later frame.
    /// </summary>
    private FaceParameters faceParameters;
    private List<FaceTrackingParamInfo.FaceTrackingParam> includedFaceTrackingParams;

    /// <summary>
    /// The parameter list is built before the instance registers itself as the singleton.
    /// </summary>
    private void Awake()
    {
        initializeUsedParameters();
        SingletonMonoBehaviour<MXTracker>.InitializeSingleton(this);
    }

    /// <summary>
    /// Lists the 18 face parameters this tracker fills, and fills the static location cache as a
    /// side effect.
    /// </summary>
    private void initializeUsedParameters()
    {
        includedFaceTrackingParams = new List<FaceTrackingParamInfo.FaceTrackingParam>();
        includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen);
        includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile);
        includedFaceTrackingParams.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthX);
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

        // Called only to fill allLocations; the returned list is ignored here.
        GetAllMXBlendshapeLocations();
    }

    /// <summary>
    /// Unsupported platforms only lose the loading logo and leave trackerSupported false. Other
    /// non-Windows platforms deactivate this object.
    /// </summary>
    public void Start () {
        if(!PlatformHelper.SupportsRTX)
        {
            if (MXTrackerLoadingScreenLogo != null)
            {
                Destroy(MXTrackerLoadingScreenLogo);
            }
            return;
        }

		// All angle state is reset to identity before any stored calibration can override it.
		angleCalibration       = Quaternion.identity;
		angleCalibrationTarget = Quaternion.identity;
		angleCalibrationStart  = Quaternion.identity;
		currentAngle           = Quaternion.identity;

		if (PlatformHelper.IsWindows)
        {
            // Sets hasValidCalibrationData, which SetTrackerStatus later reads.
            checkCalibrationData();
            paramFinetuner = SingletonMonoBehaviour<MXParamFinetuning>.Instance();

            trackerSupported = true;
            //By now, the UDP receiver and process are started by MXStarter.
            //The tracker stays stopped.

            //Do NOT start from here, but wait for MXStarter to call StartReceiverThread().
        }
        else
        {
            //Let other MXTracker[Webcam]* handle this.
            gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// A valid load sets start, target and current angle calibration to the saved offset, so no
    /// fade is played. The three arrays are taken from calibrationData whether or not loading
    /// succeeded, and the boost only when it did. Plain array assignment makes these fields share
    /// their instances with calibrationData.
    /// </summary>
    private void checkCalibrationData()
    {
        hasValidCalibrationData = calibrationData.LoadIfValid();
        if (hasValidCalibrationData)
        {
            angleCalibrationTarget = calibrationData.rotationOffsetQuaternion;
            angleCalibrationStart = calibrationData.rotationOffsetQuaternion;
            angleCalibration = calibrationData.rotationOffsetQuaternion;
            blendshapeCalibrationData = calibrationData.blendshapeCalibration;
            scaleCalibrationData = calibrationData.scaleCalibration;
            exponentCalibrationData = calibrationData.exponentCalibration;
            expressionBoostCalibration = calibrationData.expressionBoostCalibration;
        }

        blendshapeCalibrationData = calibrationData.blendshapeCalibration;
        scaleCalibrationData = calibrationData.scaleCalibration;
        exponentCalibrationData = calibrationData.exponentCalibration;
    }

    /// <summary>
    /// Returns a copy as a list; if the array is missing or not 53 long, it returns 53 zeros
    /// instead.
    /// </summary>
    public List<float> GetBlendshapeCalibrationData()
    {
        if (blendshapeCalibrationData != null && blendshapeCalibrationData.Length == 53)
        {
            return blendshapeCalibrationData.ToList();
        }

        List<float> list = new List<float>(53);
        list.AddRange(Enumerable.Repeat(0f, 53));
        return list;
    }

    /// <summary>
    /// Same as the offset getter, but the fallback is 53 ones.
    /// </summary>
    public List<float> GetBlendshapeScaleCalibrationData()
    {
        if (scaleCalibrationData != null && scaleCalibrationData.Length == 53)
        {
            return scaleCalibrationData.ToList();
        }

        List<float> list = new List<float>(53);
        list.AddRange(Enumerable.Repeat(1f, 53));
        return list;
    }

    /// <summary>
    /// Same shape again, with a fallback of 53 ones.
    /// </summary>
    public List<float> GetBlendshapeExponentCalibrationData()
    {
        if (exponentCalibrationData != null && exponentCalibrationData.Length == 53)
        {
            return exponentCalibrationData.ToList();
        }

        List<float> list = new List<float>(53);
        list.AddRange(Enumerable.Repeat(1f, 53));
        return list;
    }

    /// <summary>
    /// Only the returned value is clamped to 0.1~100; the stored boost keeps its value.
    /// </summary>
    public float GetExpressionBoostCalibrationData()
    {
        return expressionBoostCalibration.ClampBetween(0.1f, 100.0f);
    }

    void checkInput_DEBUG()
    {
    }

    /// <summary>
    /// Both branches reset receivedFrames and the interpolator, so the frame-count milestones in
    /// Update fire again after each status change. Starting arms an automatic calibration only when
    /// no valid calibration was loaded. Stopping clears every pending calibration flag and the
    /// window state.
    /// </summary>
    public void SetTrackerStatus(bool newTrackerStartStatus)
    {
        if(!PlatformHelper.SupportsRTX)
        {
            return;
        }
        
        receivedFrames = 0;

        if (newTrackerStartStatus)
        {
            interpolator.Reset();
            trackerStarted = true;

            if (hasValidCalibrationData)
            {
                //Only recalibrate upon tracker start if there is NO calibration file.
                requestCalibrationWhenNextDataReceived = false;
                calibrateOnNextFrame = false;
            }
            else
            {
                //Also, calibrate once the first time the tracker is started,
                //if no calibration file was present.
                requestCalibrationWhenNextDataReceived = true;
                calibrateOnNextFrame = false;
            }
        }
        else
        {
            interpolator.Reset();
            trackerStarted = false;
            trackerWindowShown = false;
            requestCalibrationWhenNextDataReceived = false;
            calibrateOnNextFrame = false;
        }
    }

	/// <summary>
	/// Counts processed messages for the selected camera since the last status change; Update acts
	/// at 6, 15 and 30.
	/// </summary>
	private long receivedFrames = 0;
    public void Update()
    {
        ProfileNVTX.Start("MXTracker_Update");
        
        if (!PlatformHelper.SupportsRTX)
        {
            ProfileNVTX.Stop();
            return;
        }
		
        if (trackerReceiverStarted)
        {
            checkInput_DEBUG();

            // These checks see the count from before this frame's messages are processed.
            if (receivedFrames == 30)
            {
                mxTrackerStarter.ShowConfigButton();
            }
            if (receivedFrames == 15)
            {
                ForceSendCalibrationToTracker();
            }

            // Every queued message is handled in the same frame, each one overwriting the shared
            // state in turn.
            while (messages.IsEmpty == false)
            {
                if (messages.TryDequeue(out string message))
                {
                    try
                    {
                        // A throw anywhere in the handling of one message skips the rest of that
                        // message and logs an error.
                        JsonUtility.FromJsonOverwrite(message, deserializedMessage);

                        // Messages from a different camera ID are dropped entirely and are not
                        // counted.
                        if ((deserializedMessage != null) &&
	                        (mxTrackerStarter.GetCameraID() == deserializedMessage.cam))
                        {
                            // The z and w components are negated on arrival, and the inverse
                            // calibration is then applied, so a raw angle equal to
                            // angleCalibration gives identity.
                            Quaternion newAngle = new Quaternion(
	                            deserializedMessage.rot[0],
	                            deserializedMessage.rot[1],
	                            -1 * deserializedMessage.rot[2],
	                            -1 * deserializedMessage.rot[3]
                            );
                            currentRawAngleFromTracker = newAngle;
                            newAngle *= Quaternion.Inverse(angleCalibration);
							
                            currentAngle = newAngle;

                            //Sign change as tracker is in right-handed Y-up because OpenCV.
                            //Positive Z = Forward, so we need to lerp to -Z~0 on the other axes.
                            //However we actually get filtered face width rather than a real Z coordinate,
                            //so we shift it from -25~-75 to -1~0, as from preliminary observations the normal range is 50~60.
							//UPD: new convention: -38 original base scale.
                            currentFacePosition = new Vector3(
	                            0f + (deserializedMessage.pos[0] / 2.0f),
	                            (-1f + deserializedMessage.pos[1]) / 2.0f,
	                            -1f * (deserializedMessage.pos[2] + 38f) / 3.0f
                            );

                            fps = deserializedMessage.fps;
                            trackerWindowShown = deserializedMessage.shw;

                            mxTrackerStarter.TrackerHasUpdatedShowState(trackerWindowShown);

                            //num is the number of faces found, rather than just bool.
                            faceFoundInLastData = deserializedMessage.num > 0;

                            //Confidence theoretical range: 0~43.
                            confidence = (deserializedMessage.cnf / 43.0f).Clamp01();
                            if ((faceFoundInLastData == false) ||
                                (confidence < 0.333333f))
                            {
                                faceFoundInLastData = false;
                            }

                            if ((deserializedMessage != null) && (deserializedMessage.exp != null) && (deserializedMessage.exp.Length == 53))
                            {
                                currentBlendshapes = deserializedMessage.exp;
                            }

                            if ((deserializedMessage != null) && (deserializedMessage.rex != null) && (deserializedMessage.rex != null) && (deserializedMessage.rex.Length == 53))
                            {
                                rawBlendshapes = deserializedMessage.rex;
                            }

                            // The first pair in pts holds the camera resolution, and the rest are
                            // landmark points.
                            if ((deserializedMessage.pts.Length == 254)) //=127 x y pairs
                            {
                                landmarks.Clear();
                                foreach (int dot in deserializedMessage.pts)
                                {
                                    landmarks.Add(dot);
                                }

                                camResolution.x = deserializedMessage.pts[0];
                                camResolution.y = deserializedMessage.pts[1];
                                landmarks.RemoveAt(0);
                                landmarks.RemoveAt(0);

                                // The estimate is scaled per axis before use; for example (0.1,
                                // -0.2, 0.5) becomes (1.65, -2.4, 4.5).
                                facePositionBasedOnLandmarks = estimatePositionBasedOnLandmarks();
                                
                                facePositionBasedOnLandmarks.x *= 16.5f;
                                facePositionBasedOnLandmarks.y *= 12.0f;
                                facePositionBasedOnLandmarks.z *= 9.0f;
                            }
                            else
                            {
                                landmarks.Clear();
                            }

                            // Offsets sent by the tracker replace the local ones, and scales are
                            // taken only when offsets came too. Exponents and boost never come
                            // from messages.
                            if ((deserializedMessage.cal != null) && (deserializedMessage.cal.Length == 53))
                            {
                                blendshapeCalibrationData = deserializedMessage.cal;

                                if ((deserializedMessage.scl != null) && (deserializedMessage.scl.Length == 53))
                                {
                                    scaleCalibrationData = deserializedMessage.scl;
                                }
                            }

                            receivedFrames++;

                            // Only face-found frames reach the interpolator, with the time in
                            // seconds. V3 uses the tracker-reported position, and older trackers
                            // use the landmark estimate.
                            if (faceFoundInLastData)
                            {
                                lastTrackingDataTimestamp = TimeHelper.UnixTimestampMilliseconds();
                                double interpolatorNewDataTime = lastTrackingDataTimestamp / 1000.0;
                                if (WebcamConfigItem.NewV3MaxineTrackerSelected())
                                {
                                    interpolator.NewDataArrivedAtTime(currentBlendshapes, landmarks, currentAngle,
                                        currentFacePosition, interpolatorNewDataTime);
                                }
                                else
                                {
                                    interpolator.NewDataArrivedAtTime(currentBlendshapes, landmarks, currentAngle,
                                        facePositionBasedOnLandmarks, interpolatorNewDataTime);
                                }
                            }
                        }
                    }
                    catch
                    {
                        Debug.LogError(MXConfig.TAG + " Failed to deserialize message from MXTracker.");
                    }
                }
            }
            
            // Runs every frame even without new data, so smoothing keeps moving between messages.
            interpolator.Interpolate();
            
            if (cube_DEBUG != null)
                cube_DEBUG.rotation = interpolator.angleQuaternion;

            // The face and window flags are forced off whenever the tracker is not both started
            // and running.
            bool shouldUpdateAndSendTrackingData = trackerStarted && mxTrackerStarter.IsTrackerRunning();
            faceFound = shouldUpdateAndSendTrackingData && faceFoundInLastData;
            trackerWindowShown &= shouldUpdateAndSendTrackingData;

            // The calibration path takes the current raw angle as the new zero and fades to it.
            // Only older trackers are also sent "calibrate"; V3 gets its values through
            // set_calibration.
            if (calibrateOnNextFrame)
            {
                requestCalibrationWhenNextDataReceived = false;
                calibrateOnNextFrame = false;

                if (WebcamConfigItem.NewV3MaxineTrackerSelected() == false)
                {
                    sendCommand("calibrate");
                }
                
                angleCalibrationFade = 0;
                angleCalibrationStart = angleCalibration;
                angleCalibrationTarget = currentRawAngleFromTracker;

                // Mouth opening at calibration, stored as a ratio of two landmark distances
                // clamped to 0~1.
                calibrationData.mouthOpenCalibration =   (interpolator.GetLandmarkDistance(MXLandmarkDistance.Mouth) / interpolator.GetLandmarkDistance(MXLandmarkDistance.Mouth_TopBottomAll)).Clamp01();
                calibrationData.rotationOffsetQuaternion = currentRawAngleFromTracker;
                calibrationData.blendshapeCalibration = blendshapeCalibrationData;
                calibrationData.scaleCalibration = scaleCalibrationData;
                calibrationData.exponentCalibration = exponentCalibrationData;
                calibrationData.expressionBoostCalibration = expressionBoostCalibration;

                // The success indicator, the finetuner callback and the valid flag happen only
                // when saving succeeds.
                if (calibrationData.SaveIfValid(true))
                {
                    hasValidCalibrationData = true;
                    calibrationDoneIndicatorAnimator.SetTrigger("calibrated");
                    paramFinetuner.CalibrationDone();
                }

                // State is reloaded from calibrationData whether or not the save succeeded.
                currentRawAngleFromTracker = calibrationData.rotationOffsetQuaternion;
                blendshapeCalibrationData = calibrationData.blendshapeCalibration;
                scaleCalibrationData = calibrationData.scaleCalibration;
                exponentCalibrationData = calibrationData.exponentCalibration;
                expressionBoostCalibration = calibrationData.expressionBoostCalibration;
            }

            // Example: at 0.016 s per frame the fade grows about 0.05 per frame, so it reaches 1
            // in about 20 frames, roughly a third of a second.
            if (angleCalibrationFade < 1f)
            {
                angleCalibrationFade += Time.deltaTime * 3.1415926f;
                angleCalibration = Quaternion.Slerp(angleCalibrationStart, angleCalibrationTarget, Mathf.Clamp01(angleCalibrationFade));
            }

            // Only found is ever set on this object, and it is passed on only when a face is
            // found.
            FaceTrackingData faceTrackingData = new FaceTrackingData();

            if (faceParameters == null)
            {
                faceParameters = new FaceParameters(includedFaceTrackingParams);
            }

            faceParameters.timestamp = lastTrackingDataTimestamp;
                
            if (faceFound)
            {
                // The x Euler component is compared against ±21; for example 25 gives RotatedLeft
                // and -25 gives RotatedRight. With no face the state returns to Normal.
                Vector3 rot = MathExtensions.QuaternionToEuler( OSFMathHelper.CorrectOSFQuaternion(currentRawAngleFromTracker) );
				int angleThreshold = 21;
				
                if (rot.x > (angleThreshold))
                {
                    headRotationState = HeadRotationState.RotatedLeft;
                }
                else if (rot.x < -(angleThreshold))
                {
                    headRotationState = HeadRotationState.RotatedRight;
                }
                else
                {
					headRotationState = HeadRotationState.Normal;
                }
            }
            else
            {
				headRotationState = HeadRotationState.Normal;
			}

			// The selected converter fills faceParameters in place from the interpolator,
			// calibration and config.
			if (WebcamConfigItem.NewV3MaxineTrackerSelected())
			{
				converterV3.GetFaceParamsFromMXTrackerData(interpolator, calibrationData, faceParameters, trackingConfig, headRotationState);	
			}
			else
			{
				converter.GetFaceParamsFromMXTrackerData(interpolator, calibrationData, faceParameters, trackingConfig, headRotationState);
			}

            if (faceTrackingEvent != null)
            {
                // Nothing is sent until at least 6 messages have been processed since the last
                // status change.
                if (shouldUpdateAndSendTrackingData && receivedFrames >= 6)
                {
                    faceTrackingData.found = faceFound;
                    faceTrackingEvent.Invoke(faceFound, faceFound ? faceTrackingData : null, faceFound ? faceParameters : null);
                }
            }
        }

        ProfileNVTX.Stop();
    }

	/// <summary>
	/// Returns offset, scale and exponent for one blendshape; itemOffset must be within 0~52, since
	/// nothing checks it.
	/// </summary>
	public Tuple<float, float, float> GetABCForGraph(int itemOffset)
    {
        float a = blendshapeCalibrationData[itemOffset];
        float b = scaleCalibrationData[itemOffset];
        float c = exponentCalibrationData[itemOffset];
        return new Tuple<float, float, float>(a, b, c);
    }
    /// <summary>
    /// Only called after landmarks holds 252 values, so the point count used as a divisor is never
    /// zero. It averages the points and measures their bounding box, both relative to
    /// camResolution, and recentres everything to about -1~1.
    /// </summary>
    Vector3 estimatePositionBasedOnLandmarks()
    {
        //Estimate position based on face landmarks:
        int numLandmarks = landmarks.Count;
        float biggestX = float.MinValue;
        float smallestX = float.MaxValue;
        float biggestY = float.MinValue;
        float smallestY = float.MaxValue;
        float avgX = 0;
        float avgY = 0;
        for (int k = 0; k < numLandmarks; k += 2)
        {
            float x = landmarks[k + 0];
            float y = landmarks[k + 1];

            if (x > biggestX)
            {
                biggestX = x;
            }
            else if (x < smallestX)
            {
                smallestX = x;
            }

            if (y > biggestY)
            {
                biggestY = y;
            }
            else if (y < smallestY)
            {
                smallestY = y;
            }

            avgX += x;
            avgY += y;
        }

        // Divides by the number of points, which is half the value count: 126.
        avgX /= (float)(numLandmarks / 2.0f);
        avgY /= (float)(numLandmarks / 2.0f);

        //Range: 0~1:
        avgX /= (float)camResolution.x;
        avgY /= (float)camResolution.y;

        float area = (biggestX - smallestX) * (biggestY - smallestY);
        float areaMax = ((float)camResolution.x * (float)camResolution.y);

        // Face-box area as a fraction of the frame, run through Map with the ranges 0.01~0.25 and
        // 0.01~1, then clamped to 0~2.
        float Z = ((area / areaMax).Map(0.01f, 0.25f, 0.01f, 1f).ClampBetween(0f, 2f));
        Z = Mathf.Sqrt(Z); //Acts as going from Range: 0~1.414 back towards 0~1 but is non-linear.

        // Y is flipped so that higher in the image is positive. Example: a centroid of (320, 240)
        // on 640x480 gives (0, 0), and a square-rooted Z of 0.5 ends as 0.
        avgY = (1f - avgY - 0.5f) * 2f;
        avgX = (0f + avgX - 0.5f) * 2f;
        Z = (Z - 0.5f) * 2f;

        return new Vector3(avgX, avgY, -1f * Z);
    }

    /// <summary>
    /// Returns early if the tracker is unsupported or the loop is already running. It creates the
    /// command sender and starts a background loop that polls the socket without blocking.
    /// </summary>
    public void StartReceiverThread()
    {
        if (!trackerSupported)
        {
            return;
        }

        if (running)
        {
            //Receiver thread is already running.
            return;
        }

        if (PlatformHelper.IsWindows)
        {
			trackerUDPSender = new UdpClient();

			// Window instance 1 listens on port 9140, instance 2 on 9141, and so on.
			int instanceID = WindowNameController.GetWindowInstanceNumber() - 1;
			
            Debug.Log(String.Format("{0} Attempting to start UDP tracking data receiver on port {1}.", MXConfig.TAG, 9140));

            //Start thread that receives UDP data in the background.
            trackerReceiverStarted = true;
            receiverThread = new Thread(() =>
            {
                IPEndPoint receiveEndPoint = new IPEndPoint(IPAddress.Any, 9140);
                using (UdpClient udpClient = new UdpClient(9140 + instanceID))
                {
                    running = true;
                    MainThreadDispatcher.Enqueue(() => { Debug.Log(String.Format("{0} Started UDP listener on port {1}.", MXConfig.TAG, 9140)); });
                    while (running)
                    {
	                    // The profiler sample starts only once a datagram has arrived, so the flag
	                    // is false only when a matching Stop is owed.
	                    bool attemptedProfilerSampleMeasure = false;
	                    try
                        {
		                    attemptedProfilerSampleMeasure = true;
		                    byte[] data = new byte[0];
		                    if(udpClient.Available > 0)
		                    {
			                    data = udpClient.Receive(ref receiveEndPoint);
		                    }
		                    else
		                    {
		                    	//Prevents 100% CPU usage on an entire CPU core
		                    	Thread.Sleep(8);
		                    	continue;
		                    }
		                    
		                    ProfileNVTX.Start("MXTracker_ReceiverThread_ReceiveData");
                        	attemptedProfilerSampleMeasure = false;

                            // Datagrams are decoded as ASCII and queued unparsed; parsing happens
                            // on the main thread.
                            string resultString = Encoding.ASCII.GetString(data);
	                        messages.Enqueue(resultString);
	                        
	                        // The calibration hand-off waits for a message whose cal array is not
	                        // empty.
	                        if(requestCalibrationWhenNextDataReceived && resultString.Contains("\"cal\":[]") == false) //Getting this flag from C++ is pointless as sync latency is high.
	                        {
		                        requestCalibrationWhenNextDataReceived = false;
		                        calibrateOnNextFrame = true;
	                        }
                        }
                        catch (ThreadInterruptedException)
                        {
                            running = false;
                            MainThreadDispatcher.Enqueue(() => { Debug.Log(String.Format("{0} Stopped UDP listener thread on port {1}.", MXConfig.TAG, 9140)); });
                        }
                        catch
                        {
                            running = false;
                            MainThreadDispatcher.Enqueue(() => { Debug.Log(String.Format("{0} Failed to run UDP listener on port {1}.", MXConfig.TAG, 9140)); });
                        }

                        if (attemptedProfilerSampleMeasure == false)
                        {
					        ProfileNVTX.Stop();
                        }
                    }

                    // Leaving the using block disposes the listening socket.
                    MainThreadDispatcher.Enqueue(() => { Debug.Log(String.Format("{0} UDP listener on port {1} shutting down.", MXConfig.TAG, 9140)); });
                }
            });
            receiverThread.Start();
        }
    }

    /// <summary>
    /// Clears the flags, then interrupts the thread, which wakes it from Sleep, and joins it,
    /// blocking until it exits. Only after that is the command sender closed.
    /// </summary>
    public void StopReceiverThread()
    {
        if (!trackerSupported)
        {
            return;
        }

        if (!running)
        {
            //Receiver thread was not started.
            return;
        }

		if (PlatformHelper.IsWindows)
        {
            Debug.Log(String.Format("{0} Stopping UDP tracking data receiver on port {1}.", MXConfig.TAG, 9140));

            trackerReceiverStarted = false;
		    
		    running = false;
		    if (receiverThread != null)
		    {
		    	receiverThread.Interrupt();
			    receiverThread.Join();
			    receiverThread = null;
		    }

		    if (trackerUDPSender != null)
		    {
				trackerUDPSender.Close();
				trackerUDPSender = null;
            }
        }
    }

	/// <summary>
	/// Like every command, this is dropped silently unless the tracker is marked started.
	/// </summary>
	public void SendStop()
	{
		Debug.Log(MXConfig.TAG + " Sending quit command to Maxine tracker.");
		sendCommand("quit");
	}

	/// <summary>
	/// Wraps the command as JSON with a cmd field and sends it as ASCII to the loopback address, on
	/// port 9160 plus the camera ID: camera 2 uses 9162. Send failures are logged, not thrown.
	/// </summary>
	static void sendCommand(string command)
    {
        if (!PlatformHelper.SupportsRTX)
        {
            return;
        }

        if ((command == null) || (command.Equals(string.Empty)))
        {
            Debug.LogError(MXConfig.TAG + " Error sending empty command to tracker.");
            return;
        }
		
        if (!trackerStarted)
        {
            return;
        }
		
        MXCommand c = new MXCommand()
        {
            cmd = command
        };
		
        string message = JsonUtility.ToJson(c);
		
        byte[] data = Encoding.ASCII.GetBytes(message);
        int port = 9160 + SingletonMonoBehaviour<MXStarter>.Instance().GetCameraID();

        if (trackerUDPSender != null)
        {
            try
            {
                if (LOG_COMMANDS_IN_EDITOR)
                {
                    Debug.Log($"{MXConfig.TAG} DEBUG: Sending command \"{message}\" to tracker.");
                }
                trackerUDPSender.Send(data, data.Length, "127.0.0.1", port);
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("{0} Error sending command \"{1}\" to tracker. Reason: {2}", MXConfig.TAG, command, e.ToString()));
            }    
        }
		else
		{
            Debug.LogError(MXConfig.TAG + " Error sending command \"" + command + "\" to tracker. Reason: UDP sender is null/uninitialized.");
        }
	}

	/// <summary>
	/// Reads the interpolated value by enum index, not the raw message value.
	/// </summary>
	public float GetBlendshape(MXBlendshapeLocations location)
    {
        if (!PlatformHelper.SupportsRTX)
        {
            return 0f;
        }
        
        return interpolator.TrackingData[(int) location];
    }

    /// <summary>
    /// Returns 0 for an unsupported platform, a missing array or an index outside the array.
    /// </summary>
    public float GetRawPreTransferFunctionBlendshape(MXBlendshapeLocations location)
    {
        if (!PlatformHelper.SupportsRTX)
        {
            return 0f;
        }
        
        int offset = (int)location;
        if (rawBlendshapes == null || offset < 0 || offset >= rawBlendshapes.Length || rawBlendshapes.Length == 0)
        {
            return 0f;
        }
        else
        {
            return rawBlendshapes[offset];
        }
    }

    /// <summary>
    /// Returns 1 on an unsupported platform and 0 while the tracker is stopped or not running.
    /// </summary>
    public float GetTrackingFPS()
    {
        if (!PlatformHelper.SupportsRTX)
        {
            return 1f;
        }

        if ((!trackerStarted) || (!mxTrackerStarter.IsTrackerRunning()))
        {
            return 0f;
        }
        
        return fps; //Tracking FPS. Range: 1-30, may or may not be useful. The max is users choice of 120, but as NVFX has camera limitations we can expect max 30.
    }
    
     /// <summary>
     /// Get the confidence of the current face tracking data.
     /// </summary>
     /// <returns>int from 0 to 100</returns>
    public int GetTrackingConfidence()
    {
        if (!PlatformHelper.SupportsRTX)
        {
            return 0;
        }
        
        if (!faceFound)
        {
            return 0;
        }

        // Example: a confidence of 0.5 becomes 0.51 before scaling and flooring.
        return (confidence + 0.01f).Clamp01().Scale(0, 1, 0, 100).FloorToInt();
    }
	
    /// <summary>
    /// Only signals the receiver loop, which exits on its next pass; the thread is not joined here.
    /// </summary>
    public void OnDestroy()
    {
        running = false;
    }

	public void OnApplicationQuit()
    {
        running = false;
    }

    /// <summary>
    /// Sends "calibrate" at once and arms the flag, so the next data message with a non-empty cal
    /// array triggers the local calibration in Update. It is refused unless a face is found with
    /// confidence above one third.
    /// </summary>
    public bool DoCalibrationNow()
    {
        if (!PlatformHelper.SupportsRTX)
        {
            return false;
        }
        
        if (trackerReceiverStarted == true && faceFound && confidence > 0.333333f)
        {
            sendCommand("calibrate");
            requestCalibrationWhenNextDataReceived = true;
            return true;
        }

        Debug.LogError(MXConfig.TAG + " Cannot calibrate: tracker is not running or face not currently found.");
        return false;
    }

    /// <summary>
    /// Returns the interpolator's own list rather than a copy.
    /// </summary>
    public List<float> GetLandmarks()
    {
        if (!faceFound)
        {
            return landmarksEmpty; //Saves memory because we don't allocate a new list.
        }

        return interpolator.TrackingDots;
    }
    
    public Vector2Int GetCameraResolution()
    {
        return camResolution;
    }

    /// <summary>
    /// Toggle the native tracker window that shows the camera image. 
    /// </summary>
    public void ShowTrackerWindow(bool show)
    {
        if (show)
        {
            sendCommand("show_preview");
        }
        else
        {
            sendCommand("hide_preview");
        }
    }

    /// <summary>
    /// Sends only while the tracker is marked started, like every other command.
    /// </summary>
    public void ShowCameraConfigWindow()
    {
        sendCommand("show_config_dialog");
    }
	
	/// <summary>
	/// V3 only. It sends 53 offsets, 53 scales, 53 exponents and the boost, 160 values in all,
	/// joined with ';' in invariant culture, for example "set_calibration 0;0.25;...;1". Update
	/// calls it automatically at 15 received frames.
	/// </summary>
	public void ForceSendCalibrationToTracker()
	{
        if (WebcamConfigItem.NewV3MaxineTrackerSelected() == false)
        {
            return;
        }

        var seventyFiveFloats = blendshapeCalibrationData
            .Concat(scaleCalibrationData)
            .Concat(exponentCalibrationData)
            .Append(expressionBoostCalibration);

        string seventyFiveFloatsString = string.Join(";", seventyFiveFloats.Select(f => f.ToString("G", CultureInfo.InvariantCulture)));
        sendCommand($"set_calibration {seventyFiveFloatsString}");
    }

    /// <summary>
    /// Rebuilds the cache when it is missing or holds fewer than 10 entries.
    /// </summary>
    public static List<MXBlendshapeLocations> GetAllMXBlendshapeLocations()
    {
        if (allLocations == null || allLocations.Count < 10)
        {
            allLocations = System.Enum.GetValues(typeof(MXBlendshapeLocations)).Cast<MXBlendshapeLocations>().ToList();
        }

        return allLocations;
    }

    /// <summary>
    /// Writes one element and reassigns the array to calibrationData so both stay in sync. offset
    /// must be within 0~52. The change reaches a V3 tracker only through a later
    /// ForceSendCalibrationToTracker, and it is saved only when save is true.
    /// </summary>
    public void UserModifiedCalibrationData(
        MXParamFinetuning.MXTrackerWebcamCalibrationDataType calibType, 
        int offset, 
        float value,
        bool save = false)
    {
        if(calibType == MXParamFinetuning.MXTrackerWebcamCalibrationDataType.Offset)
        {
            blendshapeCalibrationData[offset] = value;
            calibrationData.blendshapeCalibration = blendshapeCalibrationData;
        }
        else if(calibType == MXParamFinetuning.MXTrackerWebcamCalibrationDataType.Scale)
        {
            scaleCalibrationData[offset] = value;
            calibrationData.scaleCalibration = scaleCalibrationData;
        }
        else if(calibType == MXParamFinetuning.MXTrackerWebcamCalibrationDataType.Exponent)
        {
            exponentCalibrationData[offset] = value;
            calibrationData.exponentCalibration = exponentCalibrationData;
        }
        else if(calibType == MXParamFinetuning.MXTrackerWebcamCalibrationDataType.ExpressionBoost)
        {
            expressionBoostCalibration = value;
            calibrationData.expressionBoostCalibration = expressionBoostCalibration;
        }

        if(save && calibrationData.SaveIfValid(false))
        {
            Debug.Log(MXConfig.TAG + " Finished saving calibration data after manual finetuning.");
        }
    }
    
    /// <summary>
    /// V3 only; like every command, it is dropped unless the tracker is marked started.
    /// </summary>
    public void RequestDebugInfo()
    {
	    if (WebcamConfigItem.NewV3MaxineTrackerSelected() == false)
	    {
		    return;
	    }
	    
	    sendCommand($"send_debug_info");
    }
    
}
