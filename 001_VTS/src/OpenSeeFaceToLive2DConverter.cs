using UnityEngine;

/// <summary>
/// Base for converters that turn OpenSeeFace tracking data into avatar face parameters.
/// </summary>
public abstract class OpenSeeFaceToLive2DConverter : MonoBehaviour
{
    /// <summary>
    /// If the converter is active or not.
    /// </summary>
    public bool active;

    /// <summary>
    /// Timestamp when this was last calibration.
    /// </summary>
    public double lastCalibrationTimestamp = -1;

    /// <summary>
    /// Has this tracking been calibrated since last selection.
    /// </summary>
    protected bool calibrated = false;


    /// <summary>
    /// Calculate the FaceParameters based on the parameters we've got from OSF
    /// </summary>
    /// <param name="faceData">data from the osf tracking library</param>
    internal abstract void GetFaceParamsFromOSFData(TimeInterpolate faceData, WebcamCalibrationData calibrationData, FaceParameters faceParameters,
        GeneralTrackingConfig trackingConfig, HeadRotationState headRotationState);

    /// <summary>
    /// Face position (shifted by the calibration offset and scaled) and face angles, as both converters map them.
    /// </summary>
    protected static void AddHeadPose(TimeInterpolate faceData, WebcamCalibrationData calibrationData, FaceParameters faceParameters)
    {
        var translationScale = new Vector3(-5.5f, 5.5f, 3.3f);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, (faceData.translation.x + calibrationData.translationOffset.x) * translationScale.x);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, (faceData.translation.y + calibrationData.translationOffset.y) * translationScale.y);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, (faceData.translation.z + calibrationData.translationOffset.z) * translationScale.z);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, faceData.angleEulerScaled.x);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, faceData.angleEulerScaled.y);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, faceData.angleEulerScaled.z);
    }
}
