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
        var translationScale = new Vector3(-5.5f, 5.5f, 3.3f);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, (faceData.translation.x + calibrationData.translationOffset.x) * translationScale.x);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, (faceData.translation.y + calibrationData.translationOffset.y) * translationScale.y);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, (faceData.translation.z + calibrationData.translationOffset.z) * translationScale.z);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, faceData.angleEulerScaled.x);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, faceData.angleEulerScaled.y);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, faceData.angleEulerScaled.z);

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
