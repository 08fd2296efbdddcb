using UnityEngine;

/// <summary>
/// Maps tracked face data to avatar parameters as they come, only shifted by the calibration and scaled by
/// the sensitivity settings; no forced blink.
/// </summary>
public class OSFConverter_Manual : OpenSeeFaceToLive2DConverter
{
    internal override void GetFaceParamsFromOSFData(TimeInterpolate faceData, WebcamCalibrationData calibrationData, FaceParameters faceParameters,
        GeneralTrackingConfig trackingConfig, HeadRotationState headRotationState)
    {
        AddHeadPose(faceData, calibrationData, faceParameters);

        float mouthOpen = Mathf.Clamp(faceData.mouthOpen, 0f, 5f) * (trackingConfig.MouthOpenSensitivityValue + 0.5f);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, mouthOpen);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile, Mathf.Clamp01(faceData.mouthSmile + 0.5f));

        var browRDown = 1.2f * ((faceData.browLeft + 1f) / 2f);
        var browLDown = 1.2f * ((faceData.browRight + 1f) / 2f);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowLeftY, browLDown);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowRightY, browRDown);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.Brows, (browRDown + browLDown) / 2f);

        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX, faceData.eye.x * -1f);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftY, faceData.eye.y);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightX, faceData.eye.x * -1f);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightY, faceData.eye.y);

        float eyeOpenLeft = Mathf.Pow(Mathf.Clamp01(faceData.eyeOpenLeft), trackingConfig.EyeOpenSensitivityValue + 0.5f);
        float eyeOpenRight = Mathf.Pow(Mathf.Clamp01(faceData.eyeOpenRight), trackingConfig.EyeOpenSensitivityValue + 0.5f);
        if (!calibrationData.modelAllowsWinking)
        {
            eyeOpenLeft = eyeOpenRight = Mathf.Min(eyeOpenLeft, eyeOpenRight);
        }
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, eyeOpenRight);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, eyeOpenLeft);
    }
}
