using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Unity port of the HEAD FIX ARKITv2 node
/// </summary>
public class ARKitHeadFix_V2: MonoBehaviour {

    /// <summary>
    /// Set true only by createLists, so Execute does nothing until Awake has run.
    /// </summary>
    private bool initialized = false;
    
    /// <summary>
    /// Half the averaging window. The window holds twice this many frames, so the default of 6
    /// averages the latest 12 frames.
    /// </summary>
    private int maxSmoothingItemsPlusMinus = defaultSmoothing;

    private float headPosX;
    private float headPosXAvg;
    private List<float> headPosX_Q;

    // Head Position Y
    private float headPosY;
    private float headPosYAvg;
    private List<float> headPosY_Q;

    // Head Position Z
    private float headPosZ;
    private float headPosZAvg;
    private List<float> headPosZ_Q;

    // Head Angle X
    private float headAngX;
    private float headAngXAvg;
    private List<float> headAngX_Q;

    // Head Angle Y
    private float headAngY;
    private float headAngYAvg;
    private List<float> headAngY_Q;

    // Head Angle Z
    private float headAngZ;
    private float headAngZAvg;
    private List<float> headAngZ_Q;

    // Eye blink smoothed
    private float eyeOpenL;
    private float eyeOpenLAvg;
    private float eyeOpenR;
    private float eyeOpenRAvg;
    private float eyeOpenB;
    private float eyeOpenBAvg;

    // Eye blink raw
    private float eyeOpenLRaw;
    private float eyeOpenRRaw;
    private float eyeOpenBRaw;
    
    /// <summary>
    /// Must stay a compile-time constant because it is the default value of Execute's
    /// smoothingOverride parameter.
    /// </summary>
    private const int defaultSmoothing = 6;

    private void Awake() {
        createLists();
    }

    /// <summary>
    /// Executes the head fix pipeline. It uses the faceTrackingData and sets the faceParameters with the fixed head position/angle values.
    /// </summary>
    /// <param name="faceTrackingData">The incoming face tracking data.</param>
    /// <param name="faceParameters"></param>
    /// <param name="smoothingOverride"></param>
    public void Execute(FaceTrackingData faceTrackingData, FaceParameters faceParameters, int smoothingOverride = defaultSmoothing) {
        if (!initialized) {
            return;
        }

        if (faceTrackingData == null || faceParameters == null) {
            return;
        }
        
        // If any parameter is missing, faceParameters keeps its unsmoothed values and no frame is
        // queued.
        if (!getAllData(faceTrackingData, faceParameters)) {
            return;
        }
        
        // Set before queuing so trimming uses this frame's window. Lowering it from 9 to 6 drops
        // the six oldest frames at once. A value of 0 or less keeps only the current frame.
        maxSmoothingItemsPlusMinus = smoothingOverride;

        addCurrentDataToLists();
        
        // Add the fixed head position and rotation to the face parameters.
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, headPosXAvg);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, headPosYAvg);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, headPosZAvg);
                    
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, headAngXAvg);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, headAngYAvg);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, headAngZAvg);
    }

    private bool getAllData(FaceTrackingData faceTrackingData, FaceParameters faceParameters) {
        // The && chain stops at the first missing parameter, so later fields keep last frame's
        // values. The false result keeps those values out of the queues.
        var faceTrackingDataOk =
            // Get the head position data.
            faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, out headPosX)
            && faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, out headPosY)
            && faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, out headPosZ)
                    
            // Get the head angle data
            && faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, out headAngX)
            && faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, out headAngY)
            && faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, out headAngZ)
            
            // Get eye blink data
            && faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, out eyeOpenL)
            && faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, out eyeOpenR);

        // ARKit specific; cast so we can get the BlendShapes!
        var arKitFaceTrackingData = (ARKitFaceTrackingData)faceTrackingData;
        // Read before the check so raw blink values update even on rejected frames. The cast
        // throws if the data is not ARKitFaceTrackingData.
        eyeOpenLRaw = arKitFaceTrackingData.BlendShapes["EyeBlinkLeft"];
        eyeOpenRRaw = arKitFaceTrackingData.BlendShapes["EyeBlinkRight"];
            
        if (!faceTrackingDataOk) {
            return false;
        }

        eyeOpenB = eyeOpenL.Average(eyeOpenR);
        eyeOpenBRaw = eyeOpenLRaw.Average(eyeOpenRRaw);
        
        return true;
    }

    private void addCurrentDataToLists() {
        // The newest frame goes to index 0 and the oldest is trimmed from the end. Values failing
        // IsValidNumber are queued as 0, which pulls the average toward zero instead of skipping
        // the frame.
        headPosX_Q.Insert(0, headPosX.IsValidNumber() ? headPosX : 0f);
        headPosY_Q.Insert(0, headPosY.IsValidNumber() ? headPosY : 0f);
        headPosZ_Q.Insert(0, headPosZ.IsValidNumber() ? headPosZ : 0f);
        headAngX_Q.Insert(0, headAngX.IsValidNumber() ? headAngX : 0f);
        headAngY_Q.Insert(0, headAngY.IsValidNumber() ? headAngY : 0f);
        headAngZ_Q.Insert(0, headAngZ.IsValidNumber() ? headAngZ : 0f);

        // All six lists are filled and trimmed together, so the X position count stands for all of
        // them.
        var count = headPosX_Q.Count;
        var smoothingLength = Mathf.Max(1, maxSmoothingItemsPlusMinus * 2);

        while (count > smoothingLength) {
            var index = count - 1;
            headPosX_Q.RemoveAt(index);
            headPosY_Q.RemoveAt(index);
            headPosZ_Q.RemoveAt(index);
            headAngX_Q.RemoveAt(index);
            headAngY_Q.RemoveAt(index);
            headAngZ_Q.RemoveAt(index);
            
            count = headPosX_Q.Count;
        }

        // Every frame has equal weight. With 12 frames, a single jump of 1.2 moves the output by
        // 0.1.
        headPosXAvg = headPosX_Q.Average();
        headPosYAvg = headPosY_Q.Average();
        headPosZAvg = headPosZ_Q.Average();
        headAngXAvg = headAngX_Q.Average();
        headAngYAvg = headAngY_Q.Average();
        headAngZAvg = headAngZ_Q.Average();
    }

    private void createLists() {
        headPosX_Q = new List<float>();
        headPosY_Q = new List<float>();
        headPosZ_Q = new List<float>();
        headAngX_Q = new List<float>();
        headAngY_Q = new List<float>();
        headAngZ_Q = new List<float>();

        headPosX = 0f;
        headPosY = 0f;
        headPosZ = 0f;
        headAngX = 0f;
        headAngY = 0f;
        headAngZ = 0f;
        eyeOpenL = 0f;
        eyeOpenR = 0f;
        eyeOpenB = 0f;

        headPosXAvg = 0f;
        headPosYAvg = 0f;
        headPosZAvg = 0f;
        headAngXAvg = 0f;
        headAngYAvg = 0f;
        headAngZAvg = 0f;
        eyeOpenLAvg = 0f;
        eyeOpenRAvg = 0f;
        eyeOpenBAvg = 0f;

        // Clear also comes through here, so history is dropped and the next output is that frame's
        // value alone.
        initialized = true;
    }
    
    /// <summary>
    /// Clear the lists and reset values - used when stopped.
    /// </summary>
    public void Clear() {
        createLists();
    }
}
