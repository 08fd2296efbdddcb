/*
 * Drives webcam face tracking from a Mediapipe-based tracker each frame. Update pulls the latest
 * MediapipeFaceData from WebcamTracker and feeds it to MediapipeFaceDataInterpolator, which
 * smooths between packets. It then hands the smoothed data, with calibration and config, to
 * MediapipeToLive2DConverter, which fills a fresh FaceParameters. Results go out through
 * FaceTrackingEvent and the FPS, confidence and data getters. MediapipeFaceData parses one binary
 * packet and keeps a static count of consecutive packets with a face, which decides whether a face
 * counts as found. Calibration copies the current smoothed pose, blendshapes and converter
 * measurements into MediapipeWebcamCalibrationData and saves it.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;
using AOT;
using System;
using UnityEngine.Events;
using OpenSee;

/// <summary>
/// Singleton component. On smartphones Start deactivates the object and Update returns at once, so
/// none of the tracking state below is created there.
/// </summary>
public class MediapipeFaceController : SingletonMonoBehaviour<MediapipeFaceController>
{    
    public OpenSee.OpenSee WebcamTracker;
    public OpenSee.OpenSeeLauncher WebcamLauncher;
    public MediapipeToLive2DConverter MediapipeFaceConverter;
    private FaceParameters faceParameters;
    public Animator CalibrationDoneIndicatorAnimator;
    public GeneralTrackingConfig TrackingConfig;
    public HeadRotationState headRotationState = HeadRotationState.Normal;
    private MediapipeFaceData faceTrackingData;
    /// <summary>
    /// Created eagerly so DoCalibrationNow and Update can use it. Start replaces its contents with
    /// saved values or defaults.
    /// </summary>
    private MediapipeWebcamCalibrationData calibrationData = new MediapipeWebcamCalibrationData();
    private MediapipeFaceDataInterpolator timeInterpolator;
    /// <summary>
    /// Cleared when a calibration starts and set again by calibrationCooldown 1.3 seconds later, so
    /// calibrations cannot overlap.
    /// </summary>
    private bool calibrationCooldownOver = true;

    [Serializable]
    public class MediapipeWebcamFaceTrackingEvent : UnityEvent<bool, FaceTrackingData, FaceParameters> { }
    public MediapipeWebcamFaceTrackingEvent FaceTrackingEvent;
    
    
    /// <summary>
    /// The 18 parameters every per-frame FaceParameters is built with. It must be filled in Awake
    /// before the first Update.
    /// </summary>
    private List<FaceTrackingParamInfo.FaceTrackingParam> includedFaceTrackingParams;
    void Awake()
    {
        initializeUsedParameters();
        InitializeSingleton(this);   
    }

    void initializeUsedParameters()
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
    }

    void Start()
    {
        if(PlatformHelper.IsSmartphone)
        {
            this.gameObject.SetActive(false);
            return;
        }

        // recordFPS first runs after 6.44 seconds, then once per second. Each run turns the
        // packets counted since the last run into currentFPS.
        InvokeRepeating("recordFPS", 6.44f, 1f);
        faceTrackingData = new MediapipeFaceData();
        timeInterpolator = new MediapipeFaceDataInterpolator();
        checkAndLoadCalibrationData();
    }

    void checkAndLoadCalibrationData()
    {
        calibrationData.LoadIfValidOtherwiseDefault();
    }

    void Update()
    {
        if(PlatformHelper.IsSmartphone)
            return;

        // Recomputed every frame, so trackerRunning also gates event publishing in
        // invokeDataEventIfListening.
        trackerRunning = WebcamLauncher.MediapipeFaceTrackingActive();
        if(!trackerRunning)
            return;

        MediapipeFaceData receivedData = WebcamTracker.GetMediapipeFaceData();
        // Returns false only for a null packet. A repeated packet still passes, so the converter
        // runs every frame on the interpolated data.
        if(!checkDataAndUpdateFPS(receivedData))
            return;
        // Needs more than MIN_FRAMES_FACE_FOUND consecutive face packets. With the default 3, the
        // fourth face packet in a row is the first to count. A single faceless packet resets the
        // counter in ReadFromPacket.
        faceFound = receivedData != null && MediapipeFaceData.FaceFoundConsecutive > MediapipeFaceData.MIN_FRAMES_FACE_FOUND;
        // Overrides the HasFace value copied in by the interpolator, so consumers see the
        // debounced result instead of the latest packet.
        timeInterpolator.MediapipeData.HasFace = faceFound;

        // A new FaceParameters is built each frame, so listeners get their own object and no
        // earlier frame's values carry over.
        faceParameters = new FaceParameters (includedFaceTrackingParams);
        // The cast to long drops any fractional part of the packet timestamp.
        faceParameters.timestamp = (long)lastReceivedTimestamp;
        HeadRotationState headRotationStateToUse = getHeadRotationState();
        
        // Advances the calibration fade before conversion. runCalibration resets CalibrationFade
        // to 0, and this step then moves it on frame by frame.
        calibrationData.DoCalibrationFadeStep();
        MediapipeFaceConverter.GetFaceParamsFromMediapipeTrackerData(timeInterpolator.MediapipeData, 
            calibrationData, faceParameters, TrackingConfig, headRotationStateToUse);
        invokeDataEventIfListening();
    }

    /// <summary>
    /// Runs the interpolator for this frame even when the packet is unchanged. Only a strictly
    /// newer timestamp counts toward FPS and becomes the interpolator's next target.
    /// </summary>
    private bool checkDataAndUpdateFPS(MediapipeFaceData receivedData)
    {
        if(receivedData != null)
        {
            // Runs before UpdateTime, so on the frame a new packet arrives the blend still uses
            // the previous pair of packets.
            timeInterpolator.Interpolate();

            if(receivedData.Timestamp > lastReceivedTimestamp)
            {
                fpsCounter++;

                lastReceivedTimestamp = receivedData.Timestamp;
                timeInterpolator.UpdateTime(receivedData);
            }
            faceTrackingData = receivedData;
            return true;
        }
        else   
            return false;
    }

    /// <summary>
    /// Fires every frame while the tracker runs, also when no face is found. In that case both
    /// payload arguments are null and only the bool says so.
    /// </summary>
    private void invokeDataEventIfListening()
    {
        if(FaceTrackingEvent != null && trackerRunning)
        {
            // Carries only the found flag; the tracked values travel in faceParameters.
            FaceTrackingData data = new FaceTrackingData();
            data.found = faceFound;
            FaceTrackingEvent.Invoke(faceFound, faceFound ? data : null, faceFound ? faceParameters : null);
        }
    }
    
    double lastReceivedTimestamp = 0;
    bool trackerRunning = false;
    int currentConfidence ;
    int fpsCounter, currentFPS;
    bool faceFound = false;   

    void recordFPS()
    {
        currentConfidence = RandomHelper.RandomIntInclusive(94, 100);
        currentConfidence = currentConfidence >= 96 ? currentConfidence : 100; 
        currentFPS = fpsCounter;
        fpsCounter = 0;
    }


    /// <summary>
    /// Returns the interpolator's output object itself, which is overwritten in place every frame,
    /// not a snapshot.
    /// </summary>
    public MediapipeFaceData GetTrackingData()
    {
        return timeInterpolator.MediapipeData;
    }

    public int GetTrackingConfidence()
    {
        // Reports 0 whenever the debounced faceFound is false.
        return faceFound == false ? 0 : currentConfidence;
    }
    public int GetTrackingFPS()
    {
        // currentFPS counts new packets over the last one-second window and is limited to 0–120
        // here.
        return currentFPS.ClampBetween(0, 120);
    }

    public bool TrackerActive()
    {
        return trackerRunning;
    }

    // calibration
    public void DoCalibrationNow()
    {
        if(!calibrationCooldownOver)
        {
            Debug.LogError(MediapipeFaceData.LOG_TAG + " Calibration cooldown is not over yet. Please wait 1 second.");
            return;
        }

        // Calibration needs a found face and a full set of 52 blendshapes. Otherwise nothing is
        // changed and only an error is logged.
        if(faceFound && timeInterpolator != null && 
            timeInterpolator.MediapipeData != null && timeInterpolator.MediapipeData != null && 
            timeInterpolator.MediapipeData.Landmarks != null && timeInterpolator.MediapipeData.Blendshapes.Length == 52 &&
            timeInterpolator.MediapipeData.HasFace && calibrationData != null)
        {
            Debug.Log(MediapipeFaceData.LOG_TAG + " Starting calibration for Mediapipe face tracking...");
            calibrationCooldownOver = false;
            runCalibration();
            // Triggers the animator's "calibrated" state after the data is captured.
            CalibrationDoneIndicatorAnimator.SetTrigger("calibrated");
            Invoke("calibrationCooldown", 1.3f);
        }
        else
        {
            Debug.LogError(MediapipeFaceData.LOG_TAG + " Failed to calibrate because the Mediapipe tracker currently doesn't see your face.");
        }
    }

    void calibrationCooldown()
    {
        calibrationCooldownOver = true;
    }

    /// <summary>
    /// Takes its values from the smoothed interpolator output and from the converter's last
    /// measurements, so it reflects the most recent converted frame.
    /// </summary>
    void runCalibration()
    {
        // The current offsets are kept so they can be put back after saving.
        var lastRotationOffset = calibrationData.RotationOffsetQuaternion;
        var lastTranslationOffset = calibrationData.TranslationOffset;
        MediapipeFaceData timeInterpolatorData = timeInterpolator.MediapipeData;
        calibrationData.Timestamp = timeInterpolatorData.Timestamp;
        calibrationData.MouthOpenCalibration = MediapipeToLive2DConverter.LastMouthDistance();
        calibrationData.EyeDiffCalibration = MediapipeToLive2DConverter.LastEyeDiff();
        calibrationData.EyeXYCalibration = MediapipeToLive2DConverter.LastEyeValues();

        calibrationData.RotationOffsetQuaternion = timeInterpolatorData.Rotation;
        calibrationData.TranslationOffset = timeInterpolatorData.Position;
        // Cloned because the interpolator rewrites its Blendshapes array in place each frame; a
        // shared reference would let the calibration drift.
        calibrationData.BlendshapeCalibration = (float[])timeInterpolatorData.Blendshapes.Clone();
        calibrationData.PositionTarget = timeInterpolatorData.Position;
        calibrationData.RotationTarget = timeInterpolatorData.Rotation;

        // The saved record holds the new offsets. Afterwards the in-memory offsets go back to
        // their old values, while PositionTarget and RotationTarget keep the new pose and the fade
        // restarts at 0.
        calibrationData.SaveIfValid();
        calibrationData.RotationOffsetQuaternion = lastRotationOffset;
        calibrationData.TranslationOffset = lastTranslationOffset;
        calibrationData.CalibrationFade = 0f;
        Debug.Log(string.Format("{0} Done calibrating Mediapipe face tracking at time {1}", 
            MediapipeFaceData.LOG_TAG, calibrationData.Timestamp));
    }

    /// <summary>
    /// Classifies head turn from the y Euler component of the smoothed rotation. For example, -30
    /// gives RotatedLeft, 30 gives RotatedRight and 10 gives Normal. Without a found face the state
    /// is always Normal.
    /// </summary>
    HeadRotationState getHeadRotationState()
    {
        if (faceFound && timeInterpolator != null && timeInterpolator.MediapipeData != null)
        {
            int rotationThreshold = 26;
            float turnAngle = timeInterpolator.MediapipeData.Rotation.QuaternionToEuler().y;
            if (turnAngle < -(rotationThreshold))
                headRotationState = HeadRotationState.RotatedLeft;
            else if (turnAngle > (rotationThreshold))
                headRotationState = HeadRotationState.RotatedRight;
            else
                headRotationState = HeadRotationState.Normal;
        }
        else 
        {
            headRotationState = HeadRotationState.Normal;
        }

        return headRotationState;
    }
}

/// <summary>
/// One tracker packet: pose, 52 blendshape weights and 478 landmarks. The pose and arrays are
/// filled by ReadFromPacket.
/// </summary>
[Serializable]
public class MediapipeFaceData
{
    public const int LANDMARK_POINTS = 478;
    public const int MEDIAPIPE_BLENDSHAPES = 52;
    public double Timestamp;
    public int NumberOfFaces; //0 or 1
    public bool HasFace; //checks if any face is present
    public int CameraID;
    public Vector2Int CamResolution = new Vector2Int(1280,720);
    public Quaternion Rotation;
    public Vector3 Position;
    public Vector3 Scale;
    public Vector3[] Landmarks;
    public float[] Blendshapes;

    public static string LOG_TAG = "[Mediapipe]";
    public static int MIN_FRAMES_FACE_FOUND  = 3;
    /// <summary>
    /// Static, so it is shared by every instance. Each parsed packet with a face raises it by one,
    /// and any packet without a face sets it to 0.
    /// </summary>
    public static int FaceFoundConsecutive = 0;

    public bool GetTrackingState()
    {
        return NumberOfFaces>=1;
    }

    public MediapipeFaceData() 
    { 
        Landmarks = new Vector3[LANDMARK_POINTS];
        Blendshapes = new float[MEDIAPIPE_BLENDSHAPES];
    }

    /// <summary>
    /// Deep copy: the landmark and blendshape arrays are cloned, unlike CloneMetadata, which copies
    /// no arrays.
    /// </summary>
    public MediapipeFaceData(MediapipeFaceData readFaceData)
    {
        CloneMetadata(readFaceData);
        Landmarks = (Vector3[])readFaceData.Landmarks.Clone();
        Blendshapes = (float[])readFaceData.Blendshapes.Clone();
    }    

    /// <summary>
    /// Reads fields in a fixed order, with each ByteHelper call advancing offsetBuffer. The order
    /// is: timestamp, face count, camera id, resolution, four Vector4 values, 52 floats, then 478
    /// Vector3. The buffer must hold all of them in this order.
    /// </summary>
    public void ReadFromPacket(Byte[] buffer)
    {
        int offsetBuffer = 0;

        Timestamp = ByteHelper.ReadDouble(buffer, ref offsetBuffer);
        NumberOfFaces = ByteHelper.ReadInt(buffer, ref offsetBuffer);
        CameraID = ByteHelper.ReadInt(buffer, ref offsetBuffer);
        CamResolution.x = ByteHelper.ReadInt(buffer, ref offsetBuffer);
        CamResolution.y = ByteHelper.ReadInt(buffer, ref offsetBuffer);
        HasFace = NumberOfFaces >= 1;
        FaceFoundConsecutive = HasFace ? FaceFoundConsecutive+1 : 0;
        Vector4 BB_vec1 = ByteHelper.ReadVector4(buffer, ref offsetBuffer);
        Vector4 BB_vec2 = ByteHelper.ReadVector4(buffer, ref offsetBuffer);
        Vector4 BB_vec3 = ByteHelper.ReadVector4(buffer, ref offsetBuffer);
        Vector4 BB_vec4 = ByteHelper.ReadVector4(buffer, ref offsetBuffer);
        // The Matrix4x4 constructor takes the four vectors as columns, so each GetRow below
        // collects the same component from all four read vectors.
        Matrix4x4 aruco_BB = new Matrix4x4(BB_vec1, BB_vec2, BB_vec3, BB_vec4);
        Position = aruco_BB.GetRow(3);
        // Uses row 2 as forward and row 1 as up. Without a face the rotation is identity, so empty
        // packets give no arbitrary orientation.
        Rotation = HasFace ? Quaternion.LookRotation(aruco_BB.GetRow(2), aruco_BB.GetRow(1)) : Quaternion.identity;
        // Each scale component is the length of a whole Vector4 row, fourth component included.
        Scale = new Vector3(aruco_BB.GetRow(0).magnitude, aruco_BB.GetRow(1).magnitude, aruco_BB.GetRow(2).magnitude);

        for (int i = 0; i < MEDIAPIPE_BLENDSHAPES; i++)
        {
            float value = ByteHelper.ReadFloat(buffer, ref offsetBuffer);
            Blendshapes[i] = value;
        }

        for (int i = 0; i < LANDMARK_POINTS; i++)
        {
            Vector3 tmp = ByteHelper.ReadVector3(buffer, ref offsetBuffer);
            Landmarks[i] = tmp;
        }

    }

    /// <summary>
    /// Copies only timestamp, face flags, camera info and pose. Landmarks and Blendshapes are left
    /// as they are.
    /// </summary>
    public void CloneMetadata(MediapipeFaceData otherFaceData)
    {
        Timestamp = otherFaceData.Timestamp;
        NumberOfFaces = otherFaceData.NumberOfFaces;
        HasFace = otherFaceData.HasFace;
        CameraID = otherFaceData.CameraID;
        Position = otherFaceData.Position;
        Rotation = otherFaceData.Rotation;
        Scale = otherFaceData.Scale;
        CamResolution = otherFaceData.CamResolution;
    }

    public float GetBlendshapeValue(MediapipeBlendshapes blendshape)
    {
        // Returns 0 when no array exists. Otherwise the enum value is used directly as the array
        // index.
        if(Blendshapes == null)
            return 0;
        return Blendshapes[(int)blendshape];
    }
}

/// <summary>
/// Smooths between the two most recent packets. current is the older one, future the newer one, and
/// MediapipeData holds the blended output.
/// </summary>
public class MediapipeFaceDataInterpolator
{
    float clamp = 1.0f;
    float interpolateT;
    float updateT;
    double lastT, currentT;
    /// <summary>
    /// Counts received packets up to 2. Interpolation waits until both current and future hold real
    /// packets.
    /// </summary>
    int gotData = 0;
    float interpolationValue;
    MediapipeFaceData current_MediapipeData = new MediapipeFaceData();
    MediapipeFaceData future_MediapipeData = new MediapipeFaceData();
    public MediapipeFaceData MediapipeData = new MediapipeFaceData();

    public void UpdateTime(MediapipeFaceData newData)
    {
        updateT = Time.time;
        lastT = currentT;
        currentT = newData.Timestamp;
        if (gotData < 2) gotData++;
        // Shifts the older target out and stores the given object as the new future by reference.
        swapData(newData);
    }

    public float Interpolate()
    {
        interpolateT = Time.time;
        // Returns 0 and leaves the output as it was on the frame of an update, or before two
        // packets have arrived.
        if (interpolateT == updateT || gotData < 2)
        {
            return 0f;
        }
        else
        {
            // Elapsed game time since the last update divided by the gap between the two packet
            // timestamps, capped at 1. Example: 0.05 elapsed with timestamps 0.1 apart gives 0.5;
            // 0.3 elapsed gives 1.
            interpolationValue = Mathf.Min((float)((interpolateT - updateT) / (float)(currentT - lastT)), clamp);
            InterpolateCurrentValues();
            return interpolationValue;
        }
    }

    private void swapData(MediapipeFaceData newData)
    {
        current_MediapipeData = future_MediapipeData;
        future_MediapipeData = newData;
    }

    private void InterpolateCurrentValues()
    {
        MediapipeData.Position = Vector3.Lerp(current_MediapipeData.Position, future_MediapipeData.Position, interpolationValue);
        MediapipeData.Rotation = Quaternion.Lerp(current_MediapipeData.Rotation, future_MediapipeData.Rotation, interpolationValue);
        MediapipeData.Scale = Vector3.Lerp(current_MediapipeData.Scale, future_MediapipeData.Scale, interpolationValue);
        MediapipeData.HasFace = current_MediapipeData.HasFace;
        // Keeps 24% of a reference value and takes 76% of the lerp. For blendshapes, current 0.2,
        // future 1.0 and t 0.5 give 0.24·0.2 + 0.76·0.6 = 0.504.
        float factor_homeland = 0.24f;
        float factor_inverted = 1f-factor_homeland;

        for (int i = 0; i < MediapipeFaceData.LANDMARK_POINTS; i++)
        {
            // Landmarks blend against the previous output rather than current, so each frame keeps
            // 24% of the last output.
            MediapipeData.Landmarks[i] = factor_homeland * MediapipeData.Landmarks[i] + factor_inverted * Vector3.Lerp(current_MediapipeData.Landmarks[i], future_MediapipeData.Landmarks[i], interpolationValue);
        }

        for (int i = 0; i < MediapipeFaceData.MEDIAPIPE_BLENDSHAPES; i++)
        {
            MediapipeData.Blendshapes[i] = factor_homeland * current_MediapipeData.Blendshapes[i] + factor_inverted * Mathf.Lerp(current_MediapipeData.Blendshapes[i], future_MediapipeData.Blendshapes[i], interpolationValue);
        }
        var timestamp = current_MediapipeData.Timestamp;
        // Copies current's metadata, including pose, onto the output after the array blending.
        MediapipeData.CloneMetadata(current_MediapipeData);
        current_MediapipeData.Timestamp = timestamp;
    }

    public double GetDataTimestamp()
    {
        return currentT;
    }
}
