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
}
