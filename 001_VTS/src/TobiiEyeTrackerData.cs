using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Newtonsoft.Json;


/// <summary>
/// Shared tracker state, written elsewhere and read by the UI and calibration.
/// </summary>
public static class TobiiEyeTrackerData
{
    // State of tracker in general
    public static bool TrackerActive = false;       // whether the tracker is on or off, not if it sees or uses the user
    public static bool GazeFound = false;           // whether the user "sits in the right spot" or not when checking Gaze
    public static bool TrackerSeesEye_Left = false; // whether the eye is found or not
    public static bool TrackerSeesEye_Right = false;// whether the eye is found or not
    public static bool FaceFound = false;           // face position/rotation data, not eye data

    public static bool OverwriteNormalEyeXY = true;
    public static bool OverwriteNormalRotationHeadXYZ = true;
    public static bool OverwriteNormalPositionHeadXYZ = true;

    // Normal eye tracking data used for the eye XY gaze position
    public static Vector2 GazeOnScreen = new Vector2(0.5f, 0.5f);
    // Normal head position/rotation currently
    public static Vector3 FaceRotation = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Raw values come straight from the tracker; FaceRotation and FacePosition hold raw minus the
    /// stored calibration offset, see TobiiEyeTrackerDataCalibration.Apply.
    /// </summary>
    public static Vector3 FaceRotation_Raw = new Vector3(0f, 0f, 0f);
    public static Vector3 FacePosition = new Vector3(0f, 0f, 0f);
    public static Vector3 FacePosition_Raw = new Vector3(0f, 0f, 0f);
}
