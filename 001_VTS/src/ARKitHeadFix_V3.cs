/*
 * Smooths head position and angle by averaging each axis over its most recent frames, and widens
 * that averaging window for a few frames after each detected blink. Execute reads the frame
 * through getAllData, which also tracks blink state and, in debug mode, records a CSV line.
 * setSmoothingAccordingToBlink then picks the window size, and addCurrentDataToLists queues the
 * frame and recomputes the averages that Execute writes back into the face parameters. createLists
 * must run (from Awake or Clear) before Execute does anything, and the recorded debug lines are
 * written to a file when the app pauses.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Unity port of the HEAD FIX ARKITv3 node
/// </summary>
public class ARKitHeadFix_V3 : MonoBehaviour {

    /// <summary>
    /// Set in Awake to use a comma decimal separator, so a value of 0.25 is logged as "0,25" and
    /// does not clash with the ";" field separator.
    /// </summary>
    private NumberFormatInfo format = new NumberFormatInfo();
    
    private bool initialized = false;
    
    /// <summary>
    /// Half the averaging window: addCurrentDataToLists keeps twice this many frames, so 6 keeps 12
    /// frames and 9 keeps 18.
    /// </summary>
    private int maxSmoothingItemsPlusMinus = 6;
    /// <summary>
    /// -1 means no blink ramp is running; getAllData sets it to 0 when a blink starts, and
    /// setSmoothingAccordingToBlink advances it one step per frame.
    /// </summary>
    private int blinkSmoothingIndex = -1;
    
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
    private float eyeOpenR;
    private float eyeOpenB;

    // Eye blink raw
    private float eyeOpenLRaw;
    private float eyeOpenRRaw;
    private float eyeOpenBRaw;
    /// <summary>
    /// Gives hysteresis. It is set when combined openness drops to 0.05 or below and cleared only
    /// at 0.3 or above, so one blink restarts the ramp once rather than on every closed-eye frame.
    /// </summary>
    private bool blinkDetected;
    
    /// <summary>
    /// Collects debug CSV lines until OnApplicationPause writes and clears them.
    /// </summary>
    private StringBuilder dataBuilder = new StringBuilder();

    private void Awake() {
        format.NumberDecimalSeparator = ",";
        // createLists sets initialized; until it runs, Execute returns without touching anything.
        createLists();
    }

    /// <summary>
    /// Executes the head fix pipeline. It uses the faceTrackingData and sets the faceParameters with the fixed head position/angle values.
    /// </summary>
    /// <param name="faceTrackingData">The incoming face tracking data.</param>
    /// <param name="faceParameters"></param>
    public void Execute(FaceTrackingData faceTrackingData, FaceParameters faceParameters) {
        if (!initialized || faceTrackingData == null || faceParameters == null) {
            return;
        }
        
        // A frame missing any parameter is dropped: the queues are not updated and this method
        // writes nothing to faceParameters.
        if (!getAllData(faceTrackingData, faceParameters)) {
            return;
        }

        // Must run before queuing so that trimming uses this frame's window size.
        setSmoothingAccordingToBlink();

        addCurrentDataToLists();
        
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, headPosXAvg);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, headPosYAvg);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, headPosZAvg);
                    
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, headAngXAvg);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, headAngYAvg);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, headAngZAvg);
    }
    
    /// <summary>
    /// Trace: on a blink frame getAllData sets the index to 0, and this call gives 7. The next
    /// frames give 8, 9, 9, 8 and 7, then 6 with the index back at -1, so the window grows from 12
    /// to 18 frames and returns within seven frames. The default case covers -1 and holds the
    /// window at 6.
    /// </summary>
    private void setSmoothingAccordingToBlink() {
        switch (blinkSmoothingIndex) {
            case 0:
                blinkSmoothingIndex++;
                maxSmoothingItemsPlusMinus = 7;
                break;
            case 1:
                blinkSmoothingIndex++;
                maxSmoothingItemsPlusMinus = 8;
                break;
            case 2:
                blinkSmoothingIndex++;
                maxSmoothingItemsPlusMinus = 9;
                break;
            case 3:
                blinkSmoothingIndex++;
                maxSmoothingItemsPlusMinus = 9;
                break;
            case 4:
                blinkSmoothingIndex++;
                maxSmoothingItemsPlusMinus = 8;
                break;
            case 5:
                blinkSmoothingIndex++;
                maxSmoothingItemsPlusMinus = 7;
                break;
            case 6:
                blinkSmoothingIndex = -1;
                maxSmoothingItemsPlusMinus = 6;
                break;
            default:
                blinkSmoothingIndex = -1;
                maxSmoothingItemsPlusMinus = 6;
                break;
        }
    }

    private bool getAllData(FaceTrackingData faceTrackingData, FaceParameters faceParameters) {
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
        // These blend shapes are read before the success check, so they are fetched even for
        // frames that are then dropped.
        eyeOpenLRaw = arKitFaceTrackingData.BlendShapes["EyeBlinkLeft"];
        eyeOpenRRaw = arKitFaceTrackingData.BlendShapes["EyeBlinkRight"];
            
        if (!faceTrackingDataOk) {
            return false;
        }

        // eyeOpenB, derived from both eyes, drives the blink detection below.
        eyeOpenB = eyeOpenL.Average(eyeOpenR);
        eyeOpenBRaw = eyeOpenLRaw.Average(eyeOpenRRaw);

        // For example, eyeOpenB = 0.04 with no blink pending starts a ramp. Values between 0.05
        // and 0.3 change nothing. A new blink in the middle of a ramp resets the index to 0.
        if (eyeOpenB <= 0.05f && !blinkDetected) {
            blinkSmoothingIndex = 0;
            blinkDetected = true;
        }

        if (eyeOpenB >= 0.3f && blinkDetected) {
            blinkDetected = false;
        }
        
        // The logged averages belong to the previous frame, because addCurrentDataToLists runs
        // after this method.
        if (DebugMode.IsActive()) {
            var dataLine = string.Empty 
                           + headPosX.ToString(format) + ";" 
                           + headPosY.ToString(format) + ";" 
                           + headPosZ.ToString(format) + ";" 
                           + headAngX.ToString(format) + ";" 
                           + headAngY.ToString(format) + ";" 
                           + headAngZ.ToString(format) + ";" 
                           + eyeOpenL.ToString(format) + ";" 
                           + eyeOpenR.ToString(format) + ";" 
                           + eyeOpenB.ToString(format) + ";" 
                           + headAngXAvg.ToString(format) + ";" 
                           + headAngYAvg.ToString(format) + ";" 
                           + headAngZAvg.ToString(format);

            dataBuilder.AppendLine(dataLine);
        }
        
        return true;
    }

    private void addCurrentDataToLists() {
        // Inserting at index 0 keeps the newest frame first, so removing from the end drops the
        // oldest. Values that fail IsValidNumber are queued as 0, which pulls the average toward
        // zero instead of being skipped.
        headPosX_Q.Insert(0, headPosX.IsValidNumber() ? headPosX : 0f);
        headPosY_Q.Insert(0, headPosY.IsValidNumber() ? headPosY : 0f);
        headPosZ_Q.Insert(0, headPosZ.IsValidNumber() ? headPosZ : 0f);
        headAngX_Q.Insert(0, headAngX.IsValidNumber() ? headAngX : 0f);
        headAngY_Q.Insert(0, headAngY.IsValidNumber() ? headAngY : 0f);
        headAngZ_Q.Insert(0, headAngZ.IsValidNumber() ? headAngZ : 0f);

        var count = headPosX_Q.Count;
        var smoothingLength = maxSmoothingItemsPlusMinus * 2;

        // Only headPosX_Q is counted. This relies on all six queues being inserted into and
        // trimmed together. When the window shrinks, several frames go at once: from 18 queued,
        // the insert makes 19, and a limit of 16 removes three.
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

        // Each queue holds at least the frame just inserted, so every average covers one or more
        // values.
        headPosXAvg = headPosX_Q.Average();
        headPosYAvg = headPosY_Q.Average();
        headPosZAvg = headPosZ_Q.Average();
        headAngXAvg = headAngX_Q.Average();
        headAngYAvg = headAngY_Q.Average();
        headAngZAvg = headAngZ_Q.Average();
    }

    /// <summary>
    /// Replacing the queues discards all smoothing history. blinkSmoothingIndex, blinkDetected and
    /// maxSmoothingItemsPlusMinus are not reset, so a blink ramp that is running carries on.
    /// </summary>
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

        initialized = true;
    }
    
    /// <summary>
    /// Clear the lists and reset values - used when stopped.
    /// </summary>
    public void Clear() {
        createLists();
    }

    //
    // Logging code for debugging.
    //
    #region Logging
    
    private void OnApplicationPause(bool pauseStatus) {
        // The log line is printed on both pause and resume. Only a pause (pauseStatus true) writes
        // the buffer to a timestamped file in the config folder and then empties it.
        if (DebugMode.IsActive()) {
            var inputPath = IOHelper.GetConfigFolderPath();
            var inputFile = "m_" + TimeHelper.UnixTimestamp() + "_rec_v3.csv";
            var inputFilePath = Path.Combine(inputPath, inputFile);
            
            Debug.Log($"[BF] Saving data ({dataBuilder.Length}) to path: {inputFilePath}");

            if (pauseStatus) {
                IOHelper.WriteTextFile(inputFilePath, dataBuilder.ToString());
                dataBuilder.Clear();
            }
        }
    }
    #endregion
}
