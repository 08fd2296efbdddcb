/*
 * Converts one frame of tracked face data into Live2D face parameters and writes each value into
 * the given FaceParameters. GetFaceParamsFromOSFData first calls BlinkEyes to get a closed flag
 * for each eye. It then maps the mouth, the head pose (through the base class helper), the brows
 * and the gaze, and maps eye openness last. The blinkTime field keeps state between calls: a
 * closed flag starts a short timer for that eye, and every call counts it down by the frame delta,
 * so the method is meant to run once per frame on the same instance.
 */
using UnityEngine;

public class OSFConverter_Automatic : OpenSeeFaceToLive2DConverter
{
    /// <summary>
    /// Remaining forced-blink time in seconds, x driven by the left flag and y by the right. Only
    /// positive values change the output, and the value keeps falling below zero between blinks.
    /// </summary>
    private Vector2 blinkTime;

    internal override void GetFaceParamsFromOSFData(TimeInterpolate faceData, WebcamCalibrationData calibrationData, FaceParameters faceParameters,
        GeneralTrackingConfig trackingConfig, HeadRotationState headRotationState)
    {
        // Each component is 1 only when BlinkEyes judges that eye fully closed, otherwise 0.
        var eyeOpen = BlinkEyes(faceData, calibrationData, faceParameters, trackingConfig, headRotationState);

        // Clamping to 0..5 bounds the input of the power curve, and the 0.7 exponent lifts small
        // openings. Example: raw 1 at sensitivity 0.5 gives (1 - 0.001) * 0.6 * 2.4 ≈ 1.44.
        float mouthOpen = MathExtensions.ClampBetween(faceData.mouthOpen, 0f, 5f);
        mouthOpen = Mathf.Pow(mouthOpen, 0.7f) - 0.001f;
        mouthOpen = mouthOpen * (trackingConfig.MouthOpenSensitivityValue + 0.1f) * 2.4f;
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, mouthOpen);

        // The raw smile is offset by 0.3 and scaled by 1.2, so raw 0.5 becomes 0.96. It is then
        // remapped with the 0..1 to -1..1 bounds, scaled by a factor that comes from the 0.6..1.4
        // bounds applied to the smile sensitivity, and remapped back.
        float mouthSmile = 1.2f * (faceData.mouthSmile + 0.3f);
        mouthSmile = MathExtensions.Map(MathExtensions.Map(mouthSmile, 0f, 1f, -1f, 1f) * MathExtensions.Map(trackingConfig.MouthSmileSensitivityValue, 0f, 1f, 0.6f, 1.4f), -1f, 1f, 0f, 1f);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile, mouthSmile);

        AddHeadPose(faceData, calibrationData, faceParameters);

        // The left tracked brow feeds the right parameter and the right tracked brow feeds the
        // left. Each -1..1 input is shifted to 0..1 and scaled by 1.2, so -1 gives 0 and 1 gives
        // 1.2. Their mean, browDown, also adjusts eye openness below.
        var browRDown = 1.2f * ((faceData.browLeft + 1f) / 2f);
        var browLDown = 1.2f * ((faceData.browRight + 1f) / 2f);
        var browDown = (browRDown + browLDown) / 2f;

        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowLeftY, browLDown);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowRightY, browRDown);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.Brows, browDown);

        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX, faceData.eye.x * -1f); // the osf algorithm has this value flipped, because x is calculated using the normal vector and not the head flipped one
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftY, faceData.eye.y);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightX, faceData.eye.x * -1f);    // the osf algorithm has this value flipped, because x is calculated using the normal vector and not the head flipped one
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightY, faceData.eye.y);

        // The eyeOpen components are only ever 0 or 1, so anything above this threshold means a
        // closed flag.
        var blinkThreshold = .95f;
        // Length of the forced blink in seconds: 0.13 at blink sensitivity 0, falling to 0.08 at
        // sensitivity 1.
        var eyeOpenBound = Mathf.Lerp(0.13f, 0.08f, trackingConfig.BlinkSensitivityValue);
        // Raw openness is raised slightly by browDown, lowered by 0.1 and clamped. Example: raw
        // 0.8 with browDown 0.6 gives 0.8 + 0.018 - 0.1 = 0.718. At sensitivity 0.5 the exponent
        // is 1, so the value stays 0.718.
        var eyeOpenRight = MathExtensions.ClampBetween(faceData.eyeOpenRight + 0.03f * browDown - 0.1f, 0f, 1f);
        var eyeOpenLeft = MathExtensions.ClampBetween(faceData.eyeOpenLeft + 0.03f * browDown - 0.1f, 0f, 1f);
        eyeOpenRight = Mathf.Pow(eyeOpenRight, trackingConfig.EyeOpenSensitivityValue + 0.5f);
        eyeOpenLeft = Mathf.Pow(eyeOpenLeft, trackingConfig.EyeOpenSensitivityValue + 0.5f);

        if (eyeOpen.x > blinkThreshold)
        {
            blinkTime.x = eyeOpenBound;
        }
        if (eyeOpen.y > blinkThreshold)
        {
            blinkTime.y = eyeOpenBound;
        }

        // While the timer runs, openness is multiplied by a factor that is 0 when the timer has
        // just been set and rises to 1 as the timer reaches zero, then lowered by 0.12. Example:
        // bound 0.105 and timer 0.05 give a factor of about 0.52.
        if (blinkTime.x > 0f)
        {
            eyeOpenLeft = (1f - Mathf.InverseLerp(0f, eyeOpenBound, blinkTime.x)) * eyeOpenLeft - 0.12f; // if unmatched, it avoids eye is not closed fully.
        }
        if (blinkTime.y > 0f)
        {
            eyeOpenRight = (1f - Mathf.InverseLerp(0f, eyeOpenBound, blinkTime.y)) * eyeOpenRight - 0.12f; // if unmatched, it avoids eye is not closed fully.
        }
        // The countdown runs after the checks, so a newly detected blink is fully closed on the
        // frame it is detected.
        blinkTime -= Vector2.one * Time.deltaTime;
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, eyeOpenRight);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, eyeOpenLeft);
    }

    /// <summary>
    /// Blink the eyes, based on the tracked values, the calibration and multiple of the current flags. (Head facing away, winking allowed, eye blink linking)
    /// </summary>
    public Vector2 BlinkEyes(TimeInterpolate faceData, WebcamCalibrationData calibrationData, FaceParameters faceParameters, GeneralTrackingConfig trackingConfig, HeadRotationState headRotationState)
    {
        // True when the blinks are linked: always, or with OnlyWhenRotated in any of the three
        // rotated states. When true, winking is turned off.
        var facingAwayFromCamera =
            trackingConfig.EyeBlinkLinking == LinkEyeBlinkSetting.Always ||
            (trackingConfig.EyeBlinkLinking == LinkEyeBlinkSetting.OnlyWhenRotated && headRotationState == HeadRotationState.RotatedLeft) ||
            (trackingConfig.EyeBlinkLinking == LinkEyeBlinkSetting.OnlyWhenRotated && headRotationState == HeadRotationState.RotatedRight) ||
            (trackingConfig.EyeBlinkLinking == LinkEyeBlinkSetting.OnlyWhenRotated && headRotationState == HeadRotationState.RotatedEyesInvisible);

        var allowWinking = calibrationData.modelAllowsWinking && !facingAwayFromCamera;

        var eyeOpenBlendFactorRight = 1f;
        var eyeOpenBlendFactorLeft = 1f;
        // Both bounds move with blink sensitivity; at 0.5 the lower bound is about 0.255 and the
        // upper about 0.900. Openness above the upper bound gives a blend factor of 0 and openness
        // below the lower gives 1. Values in between fall linearly, so raw 0.5 gives 1 - 0.245 /
        // 0.645 ≈ 0.62.
        var m_EyeLeftTracked = UnityEngine.Mathf.Lerp(0.0001f, 0.51f, trackingConfig.BlinkSensitivityValue);                 //lower bound
        var m_EyeLeftInverseRangeTracked = UnityEngine.Mathf.Lerp(0.9999f, 0.8f, trackingConfig.BlinkSensitivityValue);       //upper bound
        if (faceData.eyeOpenRight > m_EyeLeftInverseRangeTracked)
        {
            eyeOpenBlendFactorRight = 0f;
        }
        else if (faceData.eyeOpenRight < m_EyeLeftTracked)
        {
            eyeOpenBlendFactorRight = 1.0f;
        }
        else
        {
            eyeOpenBlendFactorRight = 1f - (faceData.eyeOpenRight - m_EyeLeftTracked) / (m_EyeLeftInverseRangeTracked - m_EyeLeftTracked);
        }

        if (faceData.eyeOpenLeft > m_EyeLeftInverseRangeTracked)
        {
            eyeOpenBlendFactorLeft = 0f;
        }
        else if (faceData.eyeOpenLeft < m_EyeLeftTracked)
        {
            eyeOpenBlendFactorLeft = 1f;
        }
        else
        {
            eyeOpenBlendFactorLeft = 1f - ((faceData.eyeOpenLeft - m_EyeLeftTracked) / (m_EyeLeftInverseRangeTracked - m_EyeLeftTracked));
        }

        if (!allowWinking)
        {
            // Without winking, both eyes take the more closed factor, so one closing eye closes
            // both.
            eyeOpenBlendFactorRight = eyeOpenBlendFactorLeft = UnityEngine.Mathf.Max(eyeOpenBlendFactorLeft, eyeOpenBlendFactorRight);
        }

        var leftOpen = 0f;
        var rightOpen = 0f;
        if (eyeOpenBlendFactorLeft < 1e-05f)
        {
            leftOpen = 0f;
        }

        if (eyeOpenBlendFactorRight < 1e-05f)
        {
            rightOpen = 0f;
        }

        // Only a factor above 0.99999, which means raw openness below the lower bound, yields 1.
        // Every other case returns 0, so partial blends never reach the caller.
        if (eyeOpenBlendFactorLeft > 0.99999f)
        {
            leftOpen = 1f;
        }

        if (eyeOpenBlendFactorRight > 0.99999f)
        {
            rightOpen = 1f;
        }

        return new Vector2(leftOpen, rightOpen);
    }
}
