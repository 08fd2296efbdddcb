/*
 * Turns one frame of face-tracker output into Live2D-style face parameters, which are written into
 * FaceParameters through TryAddValue. The tracker output is made up of blendshape weights,
 * landmark distances, head rotation and head position. The method works in a fixed order: brows
 * first, then mouth X, head angles, mouth open and smile, eye gaze, eye openness, and finally
 * position. Brows must come first because the scaled brow average later feeds the head Y angle,
 * mouth opening, eye openness and depth. Mouth, eye and position values pass through static
 * sliding-window queues, so smoothing state carries across calls and is shared by every instance
 * of the component.
 */
using UnityEngine;

public class MXTrackerToLive2DConverter : MonoBehaviour
{
    
    /// <summary>
    /// Capacity-2 queues for mouth opening and for each eye's openness. Because they are static,
    /// they carry earlier samples into the next call and are shared across instances.
    /// </summary>
    private static SlidingWindowQueue mouthOpenQueue = new SlidingWindowQueue(2);
    private static SlidingWindowQueue eyeLeftQueue = new SlidingWindowQueue(2);
    private static SlidingWindowQueue eyeRightQueue = new SlidingWindowQueue(2);
    
    /// <summary>
    /// POS_SMOOTH_ELEMENTS is a const, so it is fixed at compile time, and these initializers can
    /// use it even though it is declared below. The depth queue gets one extra slot (11 versus 10).
    /// </summary>
    private static SlidingWindowQueue smoothingQueuePosX = new SlidingWindowQueue(POS_SMOOTH_ELEMENTS);
    private static SlidingWindowQueue smoothingQueuePosY = new SlidingWindowQueue(POS_SMOOTH_ELEMENTS);
    private static SlidingWindowQueue smoothingQueuePosZ = new SlidingWindowQueue(POS_SMOOTH_ELEMENTS+1);

    private const int POS_SMOOTH_ELEMENTS = 10;

    

    /// <summary>
    /// Range limits each of these public floats to the given bounds on the Unity Inspector slider.
    /// </summary>
    [Range(0, 1)] public float test_zero_one = 0;
    [Range(-1, 1)] public float test_1 = 0;
    [Range(-1, 1)] public float test_1_a = 0;
    [Range(-1, 1)] public float test_1_b = 0;
    [Range(-3, 3)] public float test_3_a = 0;
    [Range(-3, 3)] public float test_3_b = 0;
    [Range(-25, 25)] public float test_25 = 0;

    /// <summary>
    /// Reads faceData and the user settings in config, and writes every result through
    /// faceParameters.TryAddValue. headRotationState only matters when blink linking is
    /// OnlyWhenRotated. Nothing is returned, and each call adds one sample to every static queue.
    /// </summary>
    public void GetFaceParamsFromMXTrackerData(MXTrackingDataTimeInterpolator faceData, MXTrackerWebcamCalibrationData calibrationData, FaceParameters faceParameters, GeneralTrackingConfig config, HeadRotationState headRotationState)
    {
        System.Func<MXBlendshapeLocations, float> GetBlendshape = faceData.GetBlendshape;
        Vector3 eulerAngles = MathExtensions.QuaternionToEuler(faceData.angleQuaternion);
        
        
        
        float calibratedMouthOpening = 0;
        float nTopBottomAll = faceData.GetLandmarkDistance(MXLandmarkDistance.Mouth_TopBottomAll);
        float nLmw = faceData.GetLandmarkDistance(MXLandmarkDistance.Mouth);
        // The landmark-based opening is computed only when the calibration is not negative (within
        // a small tolerance) and the divisor is above zero. Otherwise it stays 0 and contributes
        // nothing to the 40% share in the final mouth blend.
        if(calibrationData.mouthOpenCalibration >= -0.0001 && nTopBottomAll > 0.000001f)
        {
            calibratedMouthOpening = nLmw / nTopBottomAll;
            calibratedMouthOpening -= calibrationData.mouthOpenCalibration;
            calibratedMouthOpening -= 0.035f;
            calibratedMouthOpening = MathExtensions.MapAndClamp(calibratedMouthOpening, 0f, 0.65f, 0f, 1f);
        }
        // Each brow is inner-raise minus lower, so it is negative when frowning and positive when
        // raised.
        float rawBrows_L = GetBlendshape(MXBlendshapeLocations.browInnerUp_L) - GetBlendshape(MXBlendshapeLocations.browDown_L);
        float rawBrows_R = GetBlendshape(MXBlendshapeLocations.browInnerUp_R) - GetBlendshape(MXBlendshapeLocations.browDown_R);
        float browSensitivity = MathExtensions.MapAndClamp(config.BrowSensitivityValue, 0, 1, 0.2f, 1.8f);
        float broAvg = (rawBrows_L + rawBrows_R) / 2;
        // Pull each brow 20% toward the average. Example with L 0.5 and R 0.1: the average is 0.3,
        // so L becomes 0.46 and R becomes 0.14. The step below then gives L 0.516 and R 0.084, a
        // slightly wider gap than the input.
        rawBrows_L = broAvg * 0.2f + rawBrows_L * 0.8f;
        rawBrows_R = broAvg * 0.2f + rawBrows_R * 0.8f;
        float avg = MathExtensions.Average(rawBrows_L, rawBrows_R);
        float brows_diff_L_to_avg = rawBrows_L - avg; // how different is the left brow from the middle?
        float brows_diff_R_to_avg = rawBrows_R - avg; // how different is the right brow from the middle?
        // Each brow moves against the other brow's deviation. Since the two deviations are equal
        // and opposite, this pushes the brows apart by 35% of the deviation each.
        rawBrows_R = rawBrows_R - brows_diff_L_to_avg * 0.35f;
        rawBrows_L = rawBrows_L - brows_diff_R_to_avg * 0.35f;
        broAvg = (rawBrows_L + rawBrows_R) / 2;
        // The 3.1 gain is applied after broAvg is recomputed. That scaled broAvg is reused for the
        // head Y angle, the mouth opening and depth.
        rawBrows_L *= 3.1f;
        rawBrows_R *= 3.1f;
        broAvg *= 3.1f;
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowLeftY, MathExtensions.MapAndClamp(rawBrows_L * browSensitivity, -1, 1, 0, 1));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowRightY, MathExtensions.MapAndClamp(rawBrows_R * browSensitivity, -1, 1, 0, 1));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.Brows, MathExtensions.MapAndClamp(broAvg * browSensitivity, -1, 1, 0, 1));

        // Positive when mouthLeft outweighs mouthRight. The value is scaled but not clamped here,
        // and it is reused to tilt FaceAngleZ and to adjust the eyes.
        float x_raw_mouth = GetBlendshape(MXBlendshapeLocations.mouthLeft) - GetBlendshape(MXBlendshapeLocations.mouthRight);
        x_raw_mouth *= 1.7f;
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthX, x_raw_mouth);

        float angleX = eulerAngles.x;
        float angleY = -eulerAngles.y; 
        
        float angleZ_2 = -eulerAngles.z - 90; // if I do nothing, 90 degree z tilt is upside down in 2D vs 3D, i.e. head tilt left up is positive 180/-180 instead of 90
        angleZ_2 = angleZ_2 + angleX * 0.30f; // I think the real fault is in the raw rotation xyz from ML
        angleX *= 0.95f;
        angleY *= 1f;
        // Example: raw z of -90 with angleX 10 gives -(-90) - 90 = 0, plus 3 from the X coupling,
        // times 0.62 = 1.86.
        angleZ_2 *= 0.62f;
        
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, angleX);
        // Raised brows tilt the head Y angle by -5.1 per unit of scaled broAvg, and mouth X
        // slightly counter-tilts Z.
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, angleY + broAvg * -5.1f);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, angleZ_2 + x_raw_mouth * -0.1f);

        
        
        // Blendshape estimate of mouth opening: jaw counts 1.5 times, mouthClose subtracts, and
        // the lower-lip average adds. A 1.2 gain follows, then a small reduction when scaled brows
        // are high.
        float mouth_open = GetBlendshape(MXBlendshapeLocations.jawOpen) * 1.5f
                           - GetBlendshape(MXBlendshapeLocations.mouthClose)
                           + (GetBlendshape(MXBlendshapeLocations.mouthLowerDown_L) + GetBlendshape(MXBlendshapeLocations.mouthLowerDown_R)) / 2;
        mouth_open *= 1.2f;
        mouth_open -= MathExtensions.MapAndClamp(broAvg, 0.5f, 1, 0, 1) * 0.2f;

        // The sensitivity setting both scales the estimate and adds a small negative offset.
        float finalMouthOpen = mouth_open * MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0, 1, 0.4f, 1.6f) +
            MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0, 0.5f, -0.1f, -0.001f);

        float calibratedMouthOpening2 = calibratedMouthOpening * MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0, 1, 0.5f, 1.5f);
        // The sensitivity-scaled landmark ratio is smoothed through the queue, then blended 40/60
        // with the blendshape estimate.
        mouthOpenQueue.Enqueue(calibratedMouthOpening2);
        calibratedMouthOpening2 = mouthOpenQueue.AverageExact;
        
        float finalMouthOpenAndCalib = 0.4f * calibratedMouthOpening2 + 0.6f * finalMouthOpen;
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, finalMouthOpenAndCalib);

        // A neutral face (all these weights 0) gives (2 + 0) / 4 = 0.5, which becomes 0.495 after
        // the 0.99 factor. Frown and pucker push the value down; smiles and dimples push it up.
        float twoMinusSum = (2 - (GetBlendshape(MXBlendshapeLocations.mouthFrown_L) + GetBlendshape(MXBlendshapeLocations.mouthFrown_R) + GetBlendshape(MXBlendshapeLocations.mouthPucker))) / 1;
        float smileMouthValue = (
            twoMinusSum + 
            (GetBlendshape(MXBlendshapeLocations.mouthSmile_R) 
            + GetBlendshape(MXBlendshapeLocations.mouthSmile_L) 
            + (GetBlendshape(MXBlendshapeLocations.mouthDimple_L) + GetBlendshape(MXBlendshapeLocations.mouthDimple_R)) / 2) / 1
            ) / 4f;
        smileMouthValue *= 0.99f;
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile, smileMouthValue
                                                                                       * MathExtensions.MapAndClamp(config.MouthSmileSensitivityValue, 0, 1, 0.9f, 1.1f)
                                   );

        
        float x_raw_eyes_L = (GetBlendshape(MXBlendshapeLocations.eyeLookOut_L) - GetBlendshape(MXBlendshapeLocations.eyeLookIn_L));
        float x_raw_eyes_R = (GetBlendshape(MXBlendshapeLocations.eyeLookOut_R) - GetBlendshape(MXBlendshapeLocations.eyeLookIn_R));
        // Both eyes share the 1.92 horizontal gain, but only the left X is negated afterwards.
        x_raw_eyes_L *= 1.92f;
        x_raw_eyes_R *= 1.92f;
        x_raw_eyes_L *= -1;

        float y_raw_eyes_L =
            (GetBlendshape(MXBlendshapeLocations.eyeLookUp_L) - GetBlendshape(MXBlendshapeLocations.eyeLookDown_L));
        float y_raw_eyes_R =
            (GetBlendshape(MXBlendshapeLocations.eyeLookUp_R) - GetBlendshape(MXBlendshapeLocations.eyeLookDown_R));
        // Vertical gaze uses a larger gain, 3.1, than horizontal gaze.
        y_raw_eyes_L *= 3.1f;
        y_raw_eyes_R *= 3.1f;
        
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX, x_raw_eyes_L);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightX, x_raw_eyes_R);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftY, y_raw_eyes_L);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightY, y_raw_eyes_R);
        // Landmark openness distances, used only later as blend targets when the mouth is shifted
        // sideways.
        float lhs = faceData.GetLandmarkDistance(MXLandmarkDistance.EyeLeft_Open);
        float rhs = faceData.GetLandmarkDistance(MXLandmarkDistance.EyeRight_Open);
        
        // A neutral eye gives 0.5, which becomes 0.56 after the 0.06 offset. A full blink alone
        // gives 0.5 - 0.9 + 0.06 = -0.34, which the cutoff below turns into 0.
        float eye_open_L = 0.5f +
                           (GetBlendshape(MXBlendshapeLocations.eyeBlink_L) * -0.9f
                            + GetBlendshape(MXBlendshapeLocations.eyeWide_L) * 1.1f);
        float eye_open_R = 0.5f +
                           (GetBlendshape(MXBlendshapeLocations.eyeBlink_R) * -0.9f
                            + GetBlendshape(MXBlendshapeLocations.eyeWide_R) * 1.1f);
        eye_open_L += 0.06f;
        eye_open_R += 0.06f;
        
        // Both smile corrections start at 0.52, just above the neutral smile of 0.495, so only a
        // real smile makes the eyes slightly more open.
        float smile_fix = MathExtensions.MapAndClamp(smileMouthValue, 0.52f, 1, 1, 1.15f);
        float smile_fix2 = MathExtensions.MapAndClamp(smileMouthValue, 0.52f, 1, 0f, 0.05f);
        eye_open_L *= smile_fix;
        eye_open_R *= smile_fix;

        eye_open_L += smile_fix2;
        eye_open_R += smile_fix2;
        
        
        
        // Clamp01 drops any negative result, so this offset can only add openness. The multiplier
        // is held between 0.95 and 1.15 whatever the setting.
        float eye_sensitivity = Mathf.Clamp01(MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0, 1, -0.1f, 0.1f));
        float sensitivityMiddle = Mathf.Clamp(MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0, 1, 0.9f, 1.2f),
            0.95f, 1.15f);

        eye_open_L *= sensitivityMiddle;
        eye_open_R *= sensitivityMiddle;
        eye_open_L += eye_sensitivity;
        eye_open_R += eye_sensitivity;
        
        


        // Widen the difference between the eyes. Example: L 0.6 and R 0.4 have deviations of ±0.1,
        // so L becomes 0.675 and R becomes 0.325, a gap of 0.35 instead of 0.2.
        avg = MathExtensions.Average(eye_open_L, eye_open_R);
        float diffL_to_avg = eye_open_L - avg;
        float diffR_to_avg = eye_open_R - avg;
        eye_open_R = eye_open_R - diffL_to_avg * 0.75f;
        eye_open_L = eye_open_L - diffR_to_avg * 0.75f;

        // if you're willing to squint, but it's wider on the other...
        // then intervene

			
				
        float isOpenL = Mathf.Abs( MathExtensions.ClampBetween(x_raw_mouth, -1,1) * 0.10f);

        // isOpenL lies between 0 and 0.1, taken from the clamped mouth X. A sideways mouth
        // therefore pulls both eyes up to 10% toward their shared average.
        float avg_all = MathExtensions.Average(eye_open_L, eye_open_R);
        eye_open_L = isOpenL * avg_all + (1 - isOpenL) * eye_open_L;
        eye_open_R = isOpenL * avg_all + (1 - isOpenL) * eye_open_R;
        
        
        // Only one eye gains, by up to 0.2, depending on the sign of mouth X.
        eye_open_L += Mathf.Abs(MathExtensions.ClampBetween(x_raw_mouth, 0,1)) * 0.2f; // look left
        eye_open_R += Mathf.Abs(MathExtensions.ClampBetween(x_raw_mouth, -1, 0)) * 0.2f; // look right
        
        float open_x = Mathf.Abs(MathExtensions.ClampBetween(x_raw_mouth, -1,1) * 0.20f);

        // open_x, up to 0.2, blends each eye toward its landmark distance.
        eye_open_R = open_x * rhs + (1 - open_x) * eye_open_R;
        eye_open_L = open_x * lhs + (1 - open_x) * eye_open_L;
        
        // 20% of each scaled brow value is mixed in, so raised brows open the eyes and lowered
        // brows close them.
        eye_open_R = 0.8f * eye_open_R + 0.2f * rawBrows_R;
        eye_open_L = 0.8f * eye_open_L + 0.2f * rawBrows_L;
        
        // cut off small nearly "closed" animations since its not necessary and if you stare at your own eyes you'll notice
        // when they're ever so slightly closed
        float cutoff = MathExtensions.MapAndClamp(config.BlinkSensitivityValue, 0, 1, 0.001f, 0.25f);
        // The cutoff comes from BlinkSensitivityValue. Any value below it, including negatives,
        // snaps to fully closed.
        if (eye_open_L < cutoff)
        {
            eye_open_L = 0;
        }

        if (eye_open_R < cutoff)
        {
            eye_open_R = 0;
        }

        // An open mouth scales both eyes by up to 1.06.
        float sensitivityOpen = MathExtensions.MapAndClamp(mouth_open, 0, 1, 1, 1.06f);
        eye_open_L *= sensitivityOpen;
        eye_open_R *= sensitivityOpen;
        
        // Narrow the gap between the eyes, reversing the earlier widening step. Example: L 0.675
        // and R 0.325 become 0.544 and 0.456. This is skipped when one eye is at or below 0.001
        // and the other differs by more than 0.04, so a wink survives.
        if (!((eye_open_L <= 0.001f || eye_open_R <= 0.001f) && Mathf.Abs(eye_open_L - eye_open_R) > 0.04f))
        {
            avg = MathExtensions.Average(eye_open_L, eye_open_R);
            diffL_to_avg = eye_open_L - avg;
            diffR_to_avg = eye_open_R - avg;
            eye_open_R += diffL_to_avg * 0.75f;
            eye_open_L += diffR_to_avg * 0.75f;
        }

        // Always links the eyes on every frame. OnlyWhenRotated links them only while the head is
        // not in the Normal state.
        if (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always ||
            (config.EyeBlinkLinking == LinkEyeBlinkSetting.OnlyWhenRotated &&
             headRotationState != HeadRotationState.Normal))
        {
            if (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always)
            {
                float avgBlinks = (eye_open_R + eye_open_L) / 2;
                // An average at or below 0.05 closes both eyes; otherwise both eyes take the
                // average.
                if (avgBlinks <= 0.05f)
                {
                    eye_open_L = 0;
                    eye_open_R = 0;
                }
                else
                {
                    eye_open_L = avgBlinks;
                    eye_open_R = avgBlinks;
                }
            }
            else if (headRotationState == HeadRotationState.RotatedLeft)
            {
                // Rotated left copies the right eye's value into the left eye; rotated right does
                // the reverse.
                eye_open_L = eye_open_R;
            }
            else if (headRotationState == HeadRotationState.RotatedRight)
            {
                eye_open_R = eye_open_L;
            }
        }

        // Eye values are smoothed through the queues only after linking, so a linked pair stays
        // equal.
        eyeLeftQueue.Enqueue(eye_open_L);
        eyeRightQueue.Enqueue(eye_open_R);
        
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, eyeLeftQueue.AverageExact);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, eyeRightQueue.AverageExact);
        
        
        
        

        // Raw positions go through the smoothing queues before any scaling.
        smoothingQueuePosX.Enqueue(faceData.position.x);
        smoothingQueuePosY.Enqueue(faceData.position.y);
        smoothingQueuePosZ.Enqueue(faceData.position.z);

        float finalX_pos = smoothingQueuePosX.AverageExact;
        float finalY_pos = smoothingQueuePosY.AverageExact;
        float finalZ_pos = smoothingQueuePosZ.AverageExact;

        // makes it "feel" closer to the original data
        finalX_pos *= 1.10f;
        finalY_pos *= 1.10f;
        finalZ_pos *= 1.20f;

        // position correction based on angle
        finalX_pos *= 1.0f - Mathf.Abs(MathExtensions.MapAndClamp(angleX, -90, 90, -0.45f,0.45f));
        // Y is corrected by angleY, while X and depth are both corrected by angleX, with depth
        // using the widest range.
        finalY_pos *= 1.0f - Mathf.Abs(MathExtensions.MapAndClamp(angleY, -90, 90, -0.20f,0.20f));
        finalZ_pos *= 1.0f - Mathf.Abs(MathExtensions.MapAndClamp(angleX, -90, 90, -0.80f,0.80f));
        
        // correct too much closeness when we open mouth
        finalZ_pos -= mouth_open * -0.61f;
        // Subtracting the negative factors adds to depth: 0.61 per unit of mouth_open and 0.42 per
        // unit of scaled broAvg.
        finalZ_pos -= broAvg * -0.42f;

        // Positions are written unclamped.
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, finalX_pos);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, finalY_pos);
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, finalZ_pos);
    }
}
