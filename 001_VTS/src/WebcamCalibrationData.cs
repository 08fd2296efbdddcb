using System;
using UnityEngine;

/// <summary>
/// The OpenSeeFace webcam calibration: the head's rest position and rotation and the 3D face points seen at
/// calibration, saved as JSON.
/// </summary>
[Serializable]
public class WebcamCalibrationData : JSONSerializable<WebcamCalibrationData>
{
    public Vector3 translationOffset;
    public Quaternion rotationOffsetQuaternion = Quaternion.identity;
    public Vector3[] calibrationPoints = new Vector3[0];
    public double timeStamp;
    public bool modelAllowsWinking = true;
}
