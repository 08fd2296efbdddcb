/*
 * Turns one frame of face-tracking data (blendshape weights, mesh landmarks, head rotation and
 * position) into face parameters, writing each one through faceParameters.TryAddValue; the
 * _Android method also fills head and eye angles on an ARKitFaceTrackingData. Both methods run in
 * the same order: brows, mouth X and openness, head angles, smile, position, eye openness, then
 * gaze. Later steps read values computed earlier, such as the averaged brows, the mouth openness
 * and the smile window. Every smoothing window and last-recorded value is static, so all instances
 * and both methods share them, and the static getters expose the uncalibrated values that the
 * calibration fields are later subtracted from. The forced-close counters and wink state belong to
 * each instance and carry across calls, so each instance expects one call per frame, in sequence.
 */
using System;
using UnityEngine;
using static FaceTrackingParamInfo;

/// <summary>
/// The added factors are just for testing purposes since you cannot arbitrarily set weights for the blendshapes of mediapipe
/// If you have a new idea and need to test it then you can easily do so here.
/// </summary>
public class MediapipeToLive2DConverter : MonoBehaviour
{
    /// <summary>
    /// Set on the first blendshape of the first debug pass, so that entry is added with Add and
    /// every later write uses the indexer.
    /// </summary>
    private bool debugInitialized = false;

    /// <summary>
    /// Frames left during which the left eye is forced to zero. A blink sets it to 2, and the same
    /// call decrements it, so the eye stays shut for that frame and the next one.
    /// </summary>
    private int forceCloseFramesLeft = 0;
    private int forceCloseFramesRight = 0;
    /// <summary>
    /// Window length shared by the brow-correction and smile smoothing queues.
    /// </summary>
    private const int POS_SMOOTH_ELEMENTS = 4;

    [Range(0, 1)]
    public float test_zero_one = 0f;

    [Range(-2, 2)]
    public float test_1_a = 0f;

    [Range(-2, 2)]
    public float test_1_b = 0f;

    [Range(-2, 2)]
    public float test_1_c = 0f;

    [Range(-3, 3)]
    public float test_3_a = 0f;

    [Range(-3, 3)]
    public float test_3_b = 0f;

    [Range(-3, 3)]
    public float test_3_c = 0f;



    [Range(-25, 25)]
    public float test_25 = 0f;

    /// <summary>
    /// Wink ramp state for the _Android path, kept between frames. The boosts run from 0 to 1, and
    /// the candidate counters count consecutive frames that look like a wink.
    /// </summary>
    private float winkBoostLeft;
    private float winkBoostRight;
    private int winkLeftCandidateCount;
    private int winkRightCandidateCount;
    private bool winkLeftActive;
    private bool winkRightActive;

    /// <summary>
    /// Static smoothing windows with the number of entries given in each constructor. Because they
    /// are static, both conversion methods and every instance feed and read the same windows.
    /// </summary>
    private static SlidingWindowQueue mouthXQueue = new SlidingWindowQueue(6);
    private static SlidingWindowQueue posFixQueue = new SlidingWindowQueue(4);
    private static SlidingWindowQueue eyeBrowQueue = new SlidingWindowQueue(POS_SMOOTH_ELEMENTS);
    private static SlidingWindowQueue mouthSmileQueue = new SlidingWindowQueue(POS_SMOOTH_ELEMENTS);
    /// <summary>
    /// Holds 0.75 or 0 per frame, so its average over 7 frames fades the eye-difference correction
    /// in and out rather than switching it at once.
    /// </summary>
    private static SlidingWindowQueue eyeDiffMultiplier = new SlidingWindowQueue(7);

    private static SlidingWindowQueue eyeYQueue = new SlidingWindowQueue(3);
    private static SlidingWindowQueue eyeXQueue = new SlidingWindowQueue(3);

    private static SlidingWindowQueue eyeLeftOpenQueue = new SlidingWindowQueue(3);
    private static SlidingWindowQueue eyeRightOpenQueue = new SlidingWindowQueue(3);

    // Facial Position X Vector Position Smoothing (Left/Right movement)
    private static SlidingWindowQueue smoothingQueuePosX = new SlidingWindowQueue(4);

    // Facial Position Y Vector Position Smoothing (Up/Down movement)
    private static SlidingWindowQueue smoothingQueuePosY = new SlidingWindowQueue(4);

    //Facial Position Z Vector Position Smoothing (In/Out movement)
    private static SlidingWindowQueue smoothingQueuePosZ = new SlidingWindowQueue(5);


    /// <summary>
    /// Uncalibrated values from the most recent frame, read back through LastMouthDistance,
    /// LastEyeDiff and LastEyeValues. The mouth value starts at 0.017 and the gaze value starts at
    /// the default calibration vector until the first frame is processed.
    /// </summary>
    private static float lastRecordedMouthDistance = 0.017f;
    private static float lastRecordedRawEyeDifference = 0f;
    private static Vector3 lastRecordedEyeCalibValue = MediapipeWebcamCalibrationData.DEFAULT_EYE_XY_CALIB;

    /// <summary>
    /// Shown in the Inspector, mapping each blendshape to its latest value formatted to four
    /// decimals.
    /// </summary>
    public SerializableDictionary<MediapipeBlendshapes, string> BlendshapeDebugDictionary = new SerializableDictionary<MediapipeBlendshapes, string>();

    /// <summary>
    /// Runs only in the editor. The index of each weight in data.Blendshapes is cast to
    /// MediapipeBlendshapes, so entry i is labelled with enum value i.
    /// </summary>
    private void debugPrintBlendshapes(MediapipeFaceData data, Func<MediapipeBlendshapes, float> bs)
    {
        if (!Application.isEditor) return;
        //Print Mediapipe Blendshapes
        int num = 0;
        foreach (float bshapeVal in data.Blendshapes)
        {
            MediapipeBlendshapes currentShape = (MediapipeBlendshapes)num;
            string bshapeValStr = string.Format("{0:0.0000}", bshapeVal);
            if (this.debugInitialized)
            {
                this.BlendshapeDebugDictionary[currentShape] = bshapeValStr;
            }
            else
            {
                this.debugInitialized = true;
                this.BlendshapeDebugDictionary.Add(currentShape, bshapeValStr);
            }
            num++;
        }
    }

    /// <summary>
    /// Measures mouth opening as a ratio, so the result does not change with the face's distance
    /// from the camera. The average outer-lip gap at three landmark pairs is divided by the
    /// distance between the two inner eye points.
    /// </summary>
    private float getMouthDistance(MediapipeFaceData data)
    {
        Vector3[] lm = data.Landmarks;
        Vector3 eyeInMiddleLeft = lm[MediapipeFaceMeshInfo.EYE_IN_POINT_LEFT];
        Vector3 eyeInMiddleRight = lm[MediapipeFaceMeshInfo.EYE_IN_POINT_RIGHT];

        float headWidth = Vector3.Distance(eyeInMiddleLeft, eyeInMiddleRight);

        var tris = MediapipeFaceMeshInfo.LipTriangles;
        float t1d = Vector3.Distance(lm[MediapipeFaceMeshInfo.LIP_IN_TOP_LTR_1], lm[MediapipeFaceMeshInfo.LIP_IN_BOT_LTR_1]);
        float t2d = Vector3.Distance(lm[MediapipeFaceMeshInfo.LIP_IN_TOP_LTR_2], lm[MediapipeFaceMeshInfo.LIP_IN_BOT_LTR_2]);
        float t3d = Vector3.Distance(lm[MediapipeFaceMeshInfo.LIP_IN_TOP_LTR_3], lm[MediapipeFaceMeshInfo.LIP_IN_BOT_LTR_3]);
        float topLipDist = (t1d + t2d + t3d) / 3;

        t1d = Vector3.Distance(lm[MediapipeFaceMeshInfo.LIP_TOP_LTR_1], lm[MediapipeFaceMeshInfo.LIP_BOT_LTR_1]);
        t2d = Vector3.Distance(lm[MediapipeFaceMeshInfo.LIP_TOP_LTR_2], lm[MediapipeFaceMeshInfo.LIP_BOT_LTR_2]);
        t3d = Vector3.Distance(lm[MediapipeFaceMeshInfo.LIP_TOP_LTR_3], lm[MediapipeFaceMeshInfo.LIP_BOT_LTR_3]);
        float bodyLipDist = (t1d + t2d + t3d) / 3;

        // Subtracts 0.6 from the ratio, clamps the result to 0–100, halves it and takes the
        // absolute value. For example, a ratio of 0.7 gives 0.1, then 0.05, while any ratio at or
        // below 0.6 gives 0.
        return Mathf.Abs(MathExtensions.ClampBetween(Mathf.Abs(bodyLipDist) / Mathf.Abs(headWidth) - 0.6f, 0f, 100f) * 0.5f);
    }

    public static float LastMouthDistance()
    {
        return lastRecordedMouthDistance;
    }

    public static float LastEyeDiff()
    {
        return lastRecordedRawEyeDifference;
    }

    public static Vector3 LastEyeValues()
    {
        return lastRecordedEyeCalibValue;
    }

    /// <summary>
    /// Desktop conversion. It has to be called once per frame, because each call pushes one sample
    /// into every shared window and advances the forced-close counters.
    /// </summary>
    public void GetFaceParamsFromMediapipeTrackerData(MediapipeFaceData data,
        MediapipeWebcamCalibrationData calibrationData,
        FaceParameters faceParameters,
        GeneralTrackingConfig config,
        HeadRotationState headRotationState
    )
    {
        Func<MediapipeBlendshapes, float> bs = data.GetBlendshapeValue;

        #region Blendshapes
        debugPrintBlendshapes(data, bs);
        #endregion

        // Get values from blendshapes.
        //Mouth
        float mouthDist = MathExtensions.ClampBetween(
            (lastRecordedMouthDistance = this.getMouthDistance(data)) - calibrationData.MouthOpenCalibration, 0f, 9999f);
        // Raises each brow by the mean of the inner and outer "up" weights, less that side's
        // "down" weight, so the result can be negative.
        float BrowUpLeft = MathExtensions.Average(bs(MediapipeBlendshapes.browInnerUp), bs(MediapipeBlendshapes.browOuterUpLeft)) - bs(MediapipeBlendshapes.browDownLeft);
        float BrowUpRight = MathExtensions.Average(bs(MediapipeBlendshapes.browInnerUp), bs(MediapipeBlendshapes.browOuterUpRight)) - bs(MediapipeBlendshapes.browDownRight);

        // Maps brow sensitivity from 0–1 onto a multiplier of 0.5–1.5.
        float browCfgMult = MathExtensions.MapAndClamp(config.BrowSensitivityValue, 0, 1, 0.5f, 1.5f);


        float rebalanceFactor = 0.18f;

        float avgBrows = (BrowUpLeft + BrowUpRight) / 2;
        // Pulls each brow 18% toward the average. With Left 0.5 and Right 0.1 the average is 0.3,
        // so Left becomes 0.464 and Right becomes 0.136.
        BrowUpLeft = (avgBrows * rebalanceFactor) + (BrowUpLeft * (1 - rebalanceFactor));
        BrowUpRight = (avgBrows * rebalanceFactor) + (BrowUpRight * (1 - rebalanceFactor));

        float middleBrows = MathExtensions.Average(BrowUpLeft, BrowUpRight);
        // The two offsets are equal and opposite, so the middle value does not change.
        float BrowOffsetLeft = BrowUpLeft - middleBrows;
        float BrowOffsetRight = BrowUpRight - middleBrows;


        // Each brow takes away 35% of the other's offset, which widens the gap again. Continuing
        // the example, the offsets are ±0.164, so Right becomes 0.0786 and Left becomes 0.5214,
        // while the average stays 0.3.
        BrowUpRight -= BrowOffsetLeft * 0.35f;
        BrowUpLeft -= BrowOffsetRight * 0.35f;

        avgBrows = (BrowUpLeft + BrowUpRight) / 2;
        // After scaling by 1.5 the example gives Left 0.782, Right 0.118 and avgBrows 0.45. These
        // values are then multiplied by the sensitivity and mapped from -1..1 onto 0..1.
        BrowUpLeft *= 1.5f;
        BrowUpRight *= 1.5f;
        avgBrows *= 1.5f;

        faceParameters.TryAddValue(FaceTrackingParam.BrowLeftY,
            MathExtensions.MapAndClamp(BrowUpLeft * browCfgMult, -1f, 1f, 0f, 1f)
        );
        faceParameters.TryAddValue(FaceTrackingParam.BrowRightY,
            MathExtensions.MapAndClamp(BrowUpRight * browCfgMult, -1f, 1f, 0f, 1f)
        );

        faceParameters.TryAddValue(FaceTrackingParam.Brows,
            MathExtensions.MapAndClamp(avgBrows * browCfgMult, -1f, 1f, 0f, 1f)
        );


        float MouthX = (bs(MediapipeBlendshapes.mouthLeft) - bs(MediapipeBlendshapes.mouthRight));


        // The raw mouth X sample is pushed before it is scaled. The smoothed average drives the
        // head angles and the mouth-openness penalty, while the parameter uses the raw value times
        // 1.19.
        mouthXQueue.Enqueue(MouthX);
        float firstMouthX = mouthXQueue.AverageExact;

        MouthX *= 1.19f;
        faceParameters.TryAddValue(FaceTrackingParam.MouthX, MouthX);

        // Mouth Open/Close and "jawOpen + mouthClose" is to combat Mediapipe pursing their lips to an open shape all the time
        float MouthOpenness = mouthDist * 1.1f + bs(MediapipeBlendshapes.jawOpen) * 0.8f -
                                MathExtensions.MapAndClamp(bs(MediapipeBlendshapes.mouthClose), 0.05f, 1f, 0f, 1f) * 1f
                                - Mathf.Abs(mouthXQueue.AverageExact) * 0.2f + MathExtensions.Average(bs(MediapipeBlendshapes.mouthLowerDownLeft), bs(MediapipeBlendshapes.mouthLowerDownRight)) * 0.4f + MathExtensions.Average(bs(MediapipeBlendshapes.mouthUpperUpLeft), bs(MediapipeBlendshapes.mouthUpperUpRight)) * 0.4f;
        // Combines lip distance, jaw opening, the lower and upper lip weights, and penalties for
        // mouthClose and smoothed sideways mouth. For example, mouthDist 0.1, jaw 0.4, close
        // ≤0.05, mouth X 0, lowerDown 0.2 and upperUp 0.1 give 0.55, which becomes 0.385 here
        // before the sensitivity multiplier of 0.5–1.5 is applied.
        MouthOpenness *= 0.7f;

        float mouthCfgMult = MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0, 1, 0.5f, 1.5f);

        MouthOpenness *= mouthCfgMult;
        // Map from detected mouth distance to live 2d parameters.
        faceParameters.TryAddValue(FaceTrackingParam.MouthOpen, MathExtensions.ClampBetween(MathExtensions.MapAndClamp(MouthOpenness, 0.01f, 3f, 0, 3f) - 0.009f, 0f, 3f));

        // Get face angles
        Vector3 mouthMovementAngle = MathExtensions.QuaternionToEuler(data.Rotation * Quaternion.Inverse(calibrationData.RotationOffsetQuaternion));
        // The calibrated angles drive the head parameters, but this uncalibrated rotation is used
        // only for the smile correction below.
        Vector3 realAngles = MathExtensions.QuaternionToEuler(data.Rotation);

        // Each head angle mixes a rotation axis with the smoothed mouth X. Yaw and roll gain about
        // ±2.7 per unit of mouth shift, while pitch uses only the x axis, inverted and scaled by
        // 0.88.
        float headTiltX = (1.09f * mouthMovementAngle.y) + -2.6f * firstMouthX;
        float headTiltY = -0.88f * mouthMovementAngle.x;
        float headTiltZ = -0.65f * mouthMovementAngle.z + 0.165f * mouthMovementAngle.y + 2.7f * firstMouthX;

        // Map mouth X/Y to face X/Y.
        faceParameters.TryAddValue(FaceTrackingParam.FaceAngleX, headTiltX);
        faceParameters.TryAddValue(FaceTrackingParam.FaceAngleY, headTiltY);
        faceParameters.TryAddValue(FaceTrackingParam.FaceAngleZ, headTiltZ);

        // Placeholder openness written before the eye calculation, which writes EyeOpenLeft and
        // EyeOpenRight again once the real values are known.
        faceParameters.TryAddValue(FaceTrackingParam.EyeOpenLeft, 1.0f);
        faceParameters.TryAddValue(FaceTrackingParam.EyeOpenRight, 1.0f);

        /// Mouth Smile/frown

        float mouthSmileCorrect = (2 - (bs(MediapipeBlendshapes.mouthFrownLeft) + bs(MediapipeBlendshapes.mouthFrownRight) + bs(MediapipeBlendshapes.mouthPucker)) / 1f + (bs(MediapipeBlendshapes.mouthSmileLeft) + bs(MediapipeBlendshapes.mouthSmileRight) + (bs(MediapipeBlendshapes.mouthDimpleLeft) + bs(MediapipeBlendshapes.mouthDimpleRight)) / 2f) / 1f) / 4;
        // Ranges the smile from 0 to 1 around a neutral 0.5: the terms are 2 minus frowns and
        // pucker, plus the smiles and half the summed dimples, all divided by 4. An uncalibrated
        // pitch between 5 and 40 degrees adds up to 0.15.
        float headTiltSmileCorrect = MathExtensions.MapAndClamp(realAngles.x, 5f, 40f, 0, 0.15f);

        // With all weights at zero and level pitch, 0.5 becomes 0.42, then 0.5124, and is then
        // reduced by 5% to 0.4868 because it is above 0.5.
        mouthSmileCorrect -= 0.08f;
        mouthSmileCorrect *= 1.22f;
        mouthSmileCorrect += headTiltSmileCorrect;

        if (mouthSmileCorrect > 0.5)
            mouthSmileCorrect *= 0.95f;

        // Brows lowered beyond -0.34 (down to -1) map to a deduction of 0–0.16, which is smoothed
        // over four frames before it is subtracted.
        float smileCorrectEyebrows = MathExtensions.MapAndClamp(avgBrows, -0.34f, -1f, 0, 0.16f);
        eyeBrowQueue.Enqueue(smileCorrectEyebrows);
        mouthSmileCorrect -= eyeBrowQueue.AverageExact;
        float smileSensitivity_ = config.MouthSmileSensitivityValue;

        // Stretches the smile around its centre. The value is mapped to -1..1, scaled by 0.8–1.2,
        // mapped back, and then a 0.01–0.08 offset is added. At sensitivity 0.5, 0.4868 stays
        // 0.4868 and becomes 0.5318.
        mouthSmileCorrect = MathExtensions.Map(MathExtensions.Map(mouthSmileCorrect, 0, 1, -1, 1) * MathExtensions.MapAndClamp(smileSensitivity_, 0, 1, 0.8f, 1.2f), -1, 1, 0, 1) +
                            MathExtensions.MapAndClamp(smileSensitivity_, 0, 1, 0.01f, 0.08f);


        // The window stores a copy clamped to 0..1 and later widens the eyes, while the parameter
        // receives the unclamped value.
        mouthSmileQueue.Enqueue(MathExtensions.Clamp01(mouthSmileCorrect));

        faceParameters.TryAddValue(FaceTrackingParam.MouthSmile, mouthSmileCorrect);


        /// Position Adjust
        smoothingQueuePosX.Enqueue(data.Position.x);
        // Each axis is averaged over its own window: 4 samples for X and Y, 5 for Z.
        smoothingQueuePosY.Enqueue(data.Position.y);
        smoothingQueuePosZ.Enqueue(data.Position.z);
        // Added to Z before the -0.29 scale. For example, a smoothed Z of -50 becomes -5 and then
        // 1.45.
        const float minZ = 45f;

        float posX = smoothingQueuePosX.AverageExact;
        float posY = smoothingQueuePosY.AverageExact;
        float posZ = smoothingQueuePosZ.AverageExact + minZ;

        posX *= 0.462f;
        posY *= 0.484f;
        posZ *= -0.29f;

        // Raised brows push Z down and an open mouth pushes it up. For example, avgBrows 0.45 and
        // openness 0.385 give -0.081 + 0.196 = 0.115, which is averaged over 4 frames before being
        // added.
        float eyeZBalance = avgBrows * -0.18f + MouthOpenness * 0.51f;

        posFixQueue.Enqueue(eyeZBalance);
        eyeZBalance = posFixQueue.AverageExact;
        posZ += eyeZBalance;

        faceParameters.TryAddValue(FaceTrackingParam.FacePositionX, posX);
        faceParameters.TryAddValue(FaceTrackingParam.FacePositionY, posY);
        faceParameters.TryAddValue(FaceTrackingParam.FacePositionZ, posZ);


        /// Eye Openness
        float eyeLf = bs(MediapipeBlendshapes.eyeBlinkLeft);
        // Raw blink, wide and squint weights for each eye, which are combined below into an
        // openness where 1 is normal and 0 is shut.
        float eyeRg = bs(MediapipeBlendshapes.eyeBlinkRight);

        float eyeWFLf = bs(MediapipeBlendshapes.eyeWideLeft);
        float eyeWFRg = bs(MediapipeBlendshapes.eyeWideRight);

        float eyeSqLf = bs(MediapipeBlendshapes.eyeSquintLeft);
        float eyeSqRg = bs(MediapipeBlendshapes.eyeSquintRight);



        // Blink weights of 0.1 and 0.6 map to openness 1 and 0. A weight of 0.35 gives 0.5.
        float eyeLfOpenness = MathExtensions.Map(eyeLf, 0.1f, 0.6f, 1, 0);
        float eyeRgOpenness = MathExtensions.Map(eyeRg, 0.1f, 0.6f, 1, 0);

        // Each unit of wide weight adds 2, and a squint of 0.2–0.75 removes 0–0.3.
        eyeLfOpenness += eyeWFLf * 2f;
        eyeRgOpenness += eyeWFRg * 2f;
        eyeLfOpenness -= MathExtensions.Map(eyeSqLf, 0.2f, 0.75f, 0, 0.3f);
        eyeRgOpenness -= MathExtensions.Map(eyeSqRg, 0.2f, 0.75f, 0, 0.3f);

        float eyeLidCacl = MathExtensions.Average(eyeLfOpenness, eyeRgOpenness);
        // Records how far the left eye sits from the pair's mean before calibration, which is the
        // value LastEyeDiff reports.
        lastRecordedRawEyeDifference = eyeLfOpenness - eyeLidCacl;
        // The signed calibration is removed from the left eye and added to the right, cancelling the recorded asymmetry.
        eyeLfOpenness -= calibrationData.EyeDiffCalibration * 0.999f;
        eyeRgOpenness += calibrationData.EyeDiffCalibration * 0.999f;

        // The smoothed mouth X moves the two eyes in opposite directions, with each eye's change
        // clamped to -0.03..1.1. A mouth X of 0.2 adds 0.0346 to the left eye and subtracts only
        // 0.03 from the right.
        eyeLfOpenness += MathExtensions.ClampBetween(mouthXQueue.AverageExact * 0.173f, -0.03f, 1.1f);
        eyeRgOpenness += MathExtensions.ClampBetween(mouthXQueue.AverageExact * 0.173f * -1f, -0.03f, 1.1f);


        eyeLidCacl = MathExtensions.Average(eyeLfOpenness, eyeRgOpenness);


        // Increases asymmetry by 75% of each eye's deviation. With L 0.6 and R 0.4 the mean is
        // 0.5, so the eyes become 0.675 and 0.325.
        float eyeBlinkDiffLeft = eyeLfOpenness - eyeLidCacl;
        float eyeBlinkDiffRight = eyeRgOpenness - eyeLidCacl;

        eyeLfOpenness += eyeBlinkDiffLeft * 0.75f;
        eyeRgOpenness += eyeBlinkDiffRight * 0.75f;


        float opennessCalib = 1 * 0.8f;
        eyeLfOpenness = eyeLfOpenness * opennessCalib;
        eyeRgOpenness = eyeRgOpenness * opennessCalib;

        // Blends in 5% of the mean taken before the 0.8 scale. For example, L 0.675 becomes 0.54,
        // then 0.025 + 0.513 = 0.538.
        eyeLfOpenness = eyeLidCacl * 0.05f + eyeLfOpenness * 0.95f;
        eyeRgOpenness = eyeLidCacl * 0.05f + eyeRgOpenness * 0.95f;

        float mSmile = mouthSmileQueue.AverageExact;
        // A smoothed smile between 0.5 and 1 widens both eyes by ×1–1.14.
        eyeLfOpenness *= MathExtensions.MapAndClamp(mSmile, 0.5f, 1, 1f, 1.14f);
        eyeRgOpenness *= MathExtensions.MapAndClamp(mSmile, 0.5f, 1, 1f, 1.14f);

        // Blink sensitivity from 0 to 1 sets the closing threshold between 0.001 and 0.2445. The
        // gap between the eyes is taken before thresholding so that the check at 0.194 below sees
        // the real asymmetry.
        float blinkThreshold = MathExtensions.MapAndClamp(config.BlinkSensitivityValue, 0f, 1f, 0.001f, 0.2445f);
        float eyeDiff_ = Mathf.Abs(eyeLfOpenness - eyeRgOpenness);

        // An eye below the threshold is zeroed and held shut for two calls through the counter.
        if (eyeLfOpenness < blinkThreshold)
        {
            eyeLfOpenness = 0f;
            this.forceCloseFramesLeft = 2;
        }

        if (eyeRgOpenness < blinkThreshold)
        {
            eyeRgOpenness = 0f;
            this.forceCloseFramesRight = 2;
        }

        float newEyeDif = Mathf.Abs(eyeLfOpenness - eyeRgOpenness);


        // Counts as a single closed eye only when one side is at about zero and the gap is above
        // 0.04.
        bool oneEyeShut = (eyeRgOpenness <= 0.001f || eyeLfOpenness <= 0.001f) && newEyeDif > 0.04f;

        eyeLidCacl = MathExtensions.Average(eyeLfOpenness, eyeRgOpenness);
        // Each eye takes the other eye's deviation, which is the negative of its own, so adding it
        // below pulls the pair toward their mean. For example, L 0.675 with mean 0.5 takes -0.175.
        eyeBlinkDiffLeft = eyeRgOpenness - eyeLidCacl;
        eyeBlinkDiffRight = eyeLfOpenness - eyeLidCacl;

        // When both eyes are open, 0.75 is pushed, so up to 75% of the gap is pulled in. When one
        // eye is shut, 0 is pushed and the pull fades out over the 7-frame window.
        if (!oneEyeShut)
        {
            eyeDiffMultiplier.Enqueue(0.75f);
        }
        else
        {
            eyeDiffMultiplier.Enqueue(0f);
            // If one eye looked shut but the difference before thresholding was under 0.194, both
            // eyes are closed and held for two frames, so the frame is treated as a blink rather
            // than a wink.
            if (eyeDiff_ < 0.194)
            {
                eyeLfOpenness = 0f;
                eyeRgOpenness = 0f;
                this.forceCloseFramesLeft = 2;
                this.forceCloseFramesRight = 2;
            }
        }


        float diffStabilizer = eyeDiffMultiplier.AverageExact;
        eyeRgOpenness += eyeBlinkDiffRight * diffStabilizer;
        eyeLfOpenness += eyeBlinkDiffLeft * diffStabilizer;

        // A final ×0.87 scale applied before the forced closes and linking.
        eyeLfOpenness *= 0.87f;
        eyeRgOpenness *= 0.87f;

        // Runs after the threshold checks so that a close set this frame also takes effect this
        // frame, and the decrement leaves one more forced frame.
        if (this.forceCloseFramesLeft > 0)
        {
            eyeLfOpenness = 0f;
            this.forceCloseFramesLeft--;
        }

        if (this.forceCloseFramesRight > 0)
        {
            eyeRgOpenness = 0f;
            this.forceCloseFramesRight--;
        }

        // Linking applies when the setting is Always, or when it is OnlyWhenRotated and the head
        // is not in its normal state.
        if (
            (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always) || (config.EyeBlinkLinking == LinkEyeBlinkSetting.OnlyWhenRotated && headRotationState != HeadRotationState.Normal)
            )
        {
            if (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always)
            {
                float avgEyes = (eyeRgOpenness + eyeLfOpenness) / 2;
                // Always: averages the two eyes, or shuts both when the average is 0.05 or less,
                // so the eyes cannot blink separately.
                if (avgEyes <= 0.05f)
                {
                    eyeLfOpenness = 0f;
                    eyeRgOpenness = 0f;
                }
                else
                {
                    eyeLfOpenness = avgEyes;
                    eyeRgOpenness = avgEyes;
                }
            }
            else if (headRotationState == HeadRotationState.RotatedLeft)
            {
                eyeRgOpenness = eyeLfOpenness;
            }
            else if (headRotationState == HeadRotationState.RotatedRight)
            {
                eyeLfOpenness = eyeRgOpenness;
            }

        }

        // Eyes more open than 0.6 get up to ×1.13 at openness 1. For example, 0.8 becomes ×1.065,
        // which is 0.852.
        float eyeHalfOpen = 0.6f;

        if (eyeLfOpenness > eyeHalfOpen)
            eyeLfOpenness *= MathExtensions.MapAndClamp(eyeLfOpenness, eyeHalfOpen, 1, 1f, 1.13f);

        if (eyeRgOpenness > eyeHalfOpen)
            eyeRgOpenness *= MathExtensions.MapAndClamp(eyeRgOpenness, eyeHalfOpen, 1, 1f, 1.13f);

        // Eye sensitivity sets a 0.8–1.2 multiplier. It skips eyes at 0.001 or below so that a
        // closed eye stays at zero.
        float eyeCfgMult = MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0, 1, 0.8f, 1.2f);


        if (eyeLfOpenness > 0.001f)
            eyeLfOpenness *= eyeCfgMult;

        if (eyeRgOpenness > 0.001f)
            eyeRgOpenness *= eyeCfgMult;

        faceParameters.TryAddValue(FaceTrackingParam.EyeOpenLeft, eyeLfOpenness);
        faceParameters.TryAddValue(FaceTrackingParam.EyeOpenRight, eyeRgOpenness);


        /// EyeX & EyeY
        float eyeLookX_l = (bs(MediapipeBlendshapes.eyeLookOutLeft) - bs(MediapipeBlendshapes.eyeLookInLeft)) * 1.37f * -1;
        // The left eye's horizontal difference is negated and the right eye's is not. Both are
        // scaled by 1.37, and the downward look is weighted 1.4 on each side.
        float eyeLookX_r = (bs(MediapipeBlendshapes.eyeLookOutRight) - bs(MediapipeBlendshapes.eyeLookInRight)) * 1.37f;

        float eyeLookY_l = (bs(MediapipeBlendshapes.eyeLookUpLeft) - (bs(MediapipeBlendshapes.eyeLookDownLeft) * 1.4f)) * 1;
        float eyeLookY_r = (bs(MediapipeBlendshapes.eyeLookUpRight) - (bs(MediapipeBlendshapes.eyeLookDownRight) * 1.4f)) * 1;

        float eyeYMed = MathExtensions.Average(eyeLookY_l, eyeLookY_r);
        // Saves the per-eye X values and the averaged Y before calibration. Only the z component
        // of EyeXYCalibration is subtracted below.
        lastRecordedEyeCalibValue.x = eyeLookX_l;
        lastRecordedEyeCalibValue.y = eyeLookX_r;
        lastRecordedEyeCalibValue.z = eyeYMed;
        eyeYMed -= calibrationData.EyeXYCalibration.z;
        eyeYMed *= 0.9f;
        // As the eyes close, gaze shifts upward by up to 0.6: an average openness of 0 adds 0.6,
        // and 0.7 or more adds nothing.
        eyeYMed += MathExtensions.MapAndClamp(MathExtensions.Average(eyeLfOpenness, eyeRgOpenness), 0, 0.7f, 0.6f, 0);

        // A square root that keeps the sign boosts small values. For example, 0.04 becomes 0.2 and
        // -0.25 becomes -0.5, with the magnitude capped at 1.
        int eyeYSign = (eyeYMed > 0) ? 1 : -1;
        eyeYMed = MathExtensions.Clamp01(Mathf.Sqrt(Mathf.Abs(eyeYMed))) * eyeYSign;

        float eyeYBaseline = 0.1f;
        // Only values above 0.6 are boosted, using a multiplier mapped from 0.1–1 to 1–1.73. For
        // example, 0.8 becomes ×1.568, which is about 1.254.
        if (eyeYMed > eyeHalfOpen)
            eyeYMed *= MathExtensions.MapAndClamp(eyeYMed, eyeYBaseline, 1, 1f, 1.73f);

        // Averaged over 3 frames, and the same value is written to both eyes.
        eyeYQueue.Enqueue(eyeYMed);
        eyeYMed = eyeYQueue.AverageExact;
        faceParameters.TryAddValue(FaceTrackingParam.EyeLeftY, eyeYMed);
        faceParameters.TryAddValue(FaceTrackingParam.EyeRightY, eyeYMed);


        float eyeXMed = MathExtensions.Average(eyeLookX_l, eyeLookX_r);
        eyeXQueue.Enqueue(eyeXMed);

        eyeXMed = eyeXQueue.AverageExact;
        // The weight rises from 0 to 1 as average openness falls from 0.35 to 0. Each eye's X is
        // then pulled toward the smoothed average of both eyes, so nearly closed eyes stop
        // jittering.
        float rawEyes = MathExtensions.MapAndClamp(MathExtensions.Average(eyeLfOpenness, eyeRgOpenness), 0.35f, 0, 0, 1);

        eyeLookX_l = Mathf.Lerp(eyeLookX_l, eyeXMed, rawEyes);
        eyeLookX_r = Mathf.Lerp(eyeLookX_r, eyeXMed, rawEyes);

        faceParameters.TryAddValue(FaceTrackingParam.EyeLeftX, eyeLookX_l);
        faceParameters.TryAddValue(FaceTrackingParam.EyeRightX, eyeLookX_r);
    }

    /// <summary>
    /// The _Android variant uses its own constants, links eyes before thresholding, detects winks
    /// from the brow difference and smooths openness over 3 frames. It also writes head and eye
    /// angles into faceTrackingData and shares every static window with the desktop method.
    /// </summary>
    public void GetFaceParamsFromMediapipeTrackerData_Android(
        MediapipeFaceData data,
        ARKitFaceTrackingData faceTrackingData,
        MediapipeWebcamCalibrationData calibrationData,
        FaceParameters faceParameters,
        GeneralTrackingConfig config, HeadRotationState headRotationState)
    {
        Func<MediapipeBlendshapes, float> bs = data.GetBlendshapeValue;
        debugPrintBlendshapes(data, bs);

        float mouthDist = MathExtensions.ClampBetween(
        (lastRecordedMouthDistance = this.getMouthDistance(data)) - calibrationData.MouthOpenCalibration, 0f, 9999f);

        // The "down" weights count 1.25× here, and sensitivity maps onto 0.4–1.6.
        float BrowUpLeft = MathExtensions.Average(bs(MediapipeBlendshapes.browInnerUp), bs(MediapipeBlendshapes.browOuterUpLeft)) - (bs(MediapipeBlendshapes.browDownLeft) * 1.25f);
        float BrowUpRight = MathExtensions.Average(bs(MediapipeBlendshapes.browInnerUp), bs(MediapipeBlendshapes.browOuterUpRight)) - (bs(MediapipeBlendshapes.browDownRight) * 1.25f);

        float browCfgMult = MathExtensions.MapAndClamp(config.BrowSensitivityValue, 0, 1, 0.4f, 1.6f);

        float rebalanceFactor = 0.05f;

        float avgBrows = (BrowUpLeft + BrowUpRight) / 2;
        BrowUpLeft = (avgBrows * rebalanceFactor) + (BrowUpLeft * (1 - rebalanceFactor));
        BrowUpRight = (avgBrows * rebalanceFactor) + (BrowUpRight * (1 - rebalanceFactor));

        float middleBrows = MathExtensions.Average(BrowUpLeft, BrowUpRight);
        float BrowOffsetLeft = BrowUpLeft - middleBrows;
        float BrowOffsetRight = BrowUpRight - middleBrows;

        BrowUpRight -= BrowOffsetLeft * 0.35f;
        BrowUpLeft -= BrowOffsetRight * 0.35f;

        // After the cross-offset step, lowered brows are deepened by ×1.14 before being averaged
        // and scaled by 1.55.
        if (BrowUpLeft < 0)
            BrowUpLeft *= 1.14f;

        if (BrowUpRight < 0)
            BrowUpRight *= 1.14f;

        avgBrows = (BrowUpLeft + BrowUpRight) / 2;

        BrowUpLeft *= 1.55f;
        BrowUpRight *= 1.55f;
        avgBrows *= 1.55f;

        float avgBrowPercent = 0.8f;

        float avgBrowFinal = 1f - avgBrowPercent;

        // Each brow is 80% its own value and 20% the average. For example, Left 0.5 with an
        // average of 0.3 gives 0.46, before sensitivity and the -1..1 to 0..1 mapping.
        faceParameters.TryAddValue(FaceTrackingParam.BrowLeftY, MathExtensions.MapAndClamp((BrowUpLeft * avgBrowPercent + avgBrows * avgBrowFinal) * browCfgMult, -1f, 1f, 0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParam.BrowRightY, MathExtensions.MapAndClamp((BrowUpRight * avgBrowPercent + avgBrows * avgBrowFinal) * browCfgMult, -1f, 1f, 0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParam.Brows, MathExtensions.MapAndClamp(avgBrows * browCfgMult, -1f, 1f, 0f, 1f));

        float mouthXAnroid = (bs(MediapipeBlendshapes.mouthLeft) - bs(MediapipeBlendshapes.mouthRight));

        mouthXQueue.Enqueue(mouthXAnroid);
        float avgMouthX = mouthXQueue.AverageExact;

        // Mixes 80% of the raw mouth X with 20% of the smoothed value, both scaled by 1.93. Raw
        // 0.1 with an average of 0.05 gives 0.1737.
        float MouthX = (mouthXAnroid * 1.93f * 0.8f) + (avgMouthX * 1.93f * 0.2f);
        faceParameters.TryAddValue(FaceTrackingParam.MouthX, MouthX);

        // Weights the lip distance 0.8 instead of 1.1, counts mouthClose above 0.01, and scales
        // the total by 1.035 instead of 0.7.
        float MouthOpenness = mouthDist * 0.8f + bs(MediapipeBlendshapes.jawOpen) * 0.8f -
                            MathExtensions.MapAndClamp(bs(MediapipeBlendshapes.mouthClose), 0.01f, 1f, 0f, 1f) * 1f
                            - Mathf.Abs(mouthXQueue.AverageExact) * 0.2f + MathExtensions.Average(bs(MediapipeBlendshapes.mouthLowerDownLeft), bs(MediapipeBlendshapes.mouthLowerDownRight)) * 0.4f + MathExtensions.Average(bs(MediapipeBlendshapes.mouthUpperUpLeft), bs(MediapipeBlendshapes.mouthUpperUpRight)) * 0.4f;
        MouthOpenness *= 1.035f;
        float mouthCfgMult = MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0, 1, 0.5f, 1.5f);

        MouthOpenness *= mouthCfgMult;

        faceParameters.TryAddValue(FaceTrackingParam.MouthOpen, MathExtensions.ClampBetween(MathExtensions.MapAndClamp(MouthOpenness, 0.01f, 3f, 0, 3f) - 0.009f, 0f, 3f));

        // Face Angles
        Vector3 kneesAreBroke = MathExtensions.QuaternionToEuler(data.Rotation * Quaternion.Inverse(calibrationData.RotationOffsetQuaternion));

        // Uses the calibrated angles only. Yaw and pitch are scaled by 0.9, pitch is inverted, and
        // roll is 0.8× plus 3.2 times the smoothed mouth X.
        float headTiltAndroidFinalX = kneesAreBroke.y * 0.9f;
        float headTiltAndroidFinalY = (-1 * kneesAreBroke.x) * 0.9f;
        float headTiltAndroidFinalZ = (kneesAreBroke.z * 0.8f) + ((avgMouthX) * 3.2f);

        faceParameters.TryAddValue(FaceTrackingParam.FaceAngleX, headTiltAndroidFinalX);
        faceParameters.TryAddValue(FaceTrackingParam.FaceAngleY, headTiltAndroidFinalY);
        faceParameters.TryAddValue(FaceTrackingParam.FaceAngleZ, headTiltAndroidFinalZ);

        faceParameters.TryAddValue(FaceTrackingParam.EyeOpenLeft, 1.0f);
        faceParameters.TryAddValue(FaceTrackingParam.EyeOpenRight, 1.0f);

        // Packs the head angles for faceTrackingData: x is the pitch parameter, y is the negated
        // yaw and z is the negated roll.
        Vector3 a = new Vector3(0f, 0f, 0f);
        a.x = headTiltAndroidFinalY;
        a.y = -headTiltAndroidFinalX;
        a.z = -headTiltAndroidFinalZ;

        faceTrackingData.headAngles = a;

        // Mouth Smile
        float mouthSmileCorrect = (2 - (bs(MediapipeBlendshapes.mouthFrownLeft) + bs(MediapipeBlendshapes.mouthFrownRight) + bs(MediapipeBlendshapes.mouthPucker)) / 1f + (bs(MediapipeBlendshapes.mouthSmileLeft) + bs(MediapipeBlendshapes.mouthSmileRight) + (bs(MediapipeBlendshapes.mouthDimpleLeft) + bs(MediapipeBlendshapes.mouthDimpleRight)) / 2f) / 1f) / 4;
        // The smile correction here reads the calibrated pitch: values from -3 to -20 add 0–0.17.
        float headTiltSmileCorrect = MathExtensions.MapAndClamp(headTiltAndroidFinalY, -3, -20f, 0, 0.17f);

        mouthSmileCorrect -= 0.08f;
        mouthSmileCorrect *= 1.22f;
        mouthSmileCorrect += headTiltSmileCorrect;

        if (mouthSmileCorrect > 0.5)
            mouthSmileCorrect *= 0.95f;

        // Brows lowered beyond -0.17 (down to -1) deduct up to 0.27, which is smoothed over four
        // frames.
        float smileCorrectEyebrows = MathExtensions.MapAndClamp(avgBrows, -0.17f, -1f, 0, 0.27f);
        eyeBrowQueue.Enqueue(smileCorrectEyebrows);
        mouthSmileCorrect -= eyeBrowQueue.AverageExact;
        float smileSensitivity_ = config.MouthSmileSensitivityValue;

        // Sensitivity widens the stretch to 0.7–1.3 on this path.
        mouthSmileCorrect = MathExtensions.Map(MathExtensions.Map(mouthSmileCorrect, 0, 1, -1, 1) * MathExtensions.MapAndClamp(smileSensitivity_, 0, 1, 0.7f, 1.3f), -1, 1, 0, 1) +
                            MathExtensions.MapAndClamp(smileSensitivity_, 0, 1, 0.01f, 0.08f);

        mouthSmileQueue.Enqueue(MathExtensions.Clamp01(mouthSmileCorrect));

        // The output is 20% the current smile and 80% the 4-frame average of clamped values.
        mouthSmileCorrect = (mouthSmileCorrect * 0.2f) + (mouthSmileQueue.AverageExact * 0.8f);
        faceParameters.TryAddValue(FaceTrackingParam.MouthSmile, mouthSmileCorrect);

        // Facial Position Z (the off-and-on movement)
        smoothingQueuePosX.Enqueue(data.Position.x);
        // Same position pipeline as the desktop method, but Z is corrected with this method's
        // MouthOpenness, which has already been scaled by 1.035 and the sensitivity.
        smoothingQueuePosY.Enqueue(data.Position.y);
        smoothingQueuePosZ.Enqueue(data.Position.z);
        const float minZ = 45f;

        float posX = smoothingQueuePosX.AverageExact;
        float posY = smoothingQueuePosY.AverageExact;
        float posZ = smoothingQueuePosZ.AverageExact + minZ;

        posX *= 0.462f;
        posY *= 0.484f;
        posZ *= -0.29f;

        float eyeZBalance = avgBrows * -0.18f + MouthOpenness * 0.51f;

        posFixQueue.Enqueue(eyeZBalance);
        eyeZBalance = posFixQueue.AverageExact;
        posZ += eyeZBalance;

        faceParameters.TryAddValue(FaceTrackingParam.FacePositionX, posX);
        faceParameters.TryAddValue(FaceTrackingParam.FacePositionY, posY);
        faceParameters.TryAddValue(FaceTrackingParam.FacePositionZ, posZ);

        float eyeLf = bs(MediapipeBlendshapes.eyeBlinkLeft);
        float eyeRg = bs(MediapipeBlendshapes.eyeBlinkRight);

        float eyeWFLf = bs(MediapipeBlendshapes.eyeWideLeft);
        float eyeWFRg = bs(MediapipeBlendshapes.eyeWideRight);

        float eyeSqLf = bs(MediapipeBlendshapes.eyeSquintLeft);
        float eyeSqRg = bs(MediapipeBlendshapes.eyeSquintRight);

        // Same blink and wide mapping as the desktop method. Here a squint of 0.15–0.95 removes
        // 0–0.5, and each eye gains 0.14 of its brow height.
        float eyeLfOpenness = MathExtensions.Map(eyeLf, 0.1f, 0.6f, 1, 0);
        float eyeRgOpenness = MathExtensions.Map(eyeRg, 0.1f, 0.6f, 1, 0);

        eyeLfOpenness += eyeWFLf * 2f;
        eyeRgOpenness += eyeWFRg * 2f;
        eyeLfOpenness -= MathExtensions.Map(eyeSqLf, 0.15f, 0.95f, 0, 0.5f);
        eyeRgOpenness -= MathExtensions.Map(eyeSqRg, 0.15f, 0.95f, 0, 0.5f);

        eyeLfOpenness += BrowUpLeft * 0.14f;
        eyeRgOpenness += BrowUpRight * 0.14f;

        float mSmile = mouthSmileQueue.AverageExact;
        // A smoothed smile between 0.63 and 1 widens the eyes by up to ×1.07.
        eyeLfOpenness *= MathExtensions.MapAndClamp(mSmile, 0.63f, 1, 1f, 1.07f);
        eyeRgOpenness *= MathExtensions.MapAndClamp(mSmile, 0.63f, 1, 1f, 1.07f);

        // False whenever linking applies. It disables winks below, and unlike the desktop path the
        // eyes are linked before the blink threshold is checked.
        bool actuallyTrackEyes = !(
            (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always) || (config.EyeBlinkLinking == LinkEyeBlinkSetting.OnlyWhenRotated && headRotationState != HeadRotationState.Normal)
        );

        if (
            !actuallyTrackEyes
            )
        {
            if (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always)
            {
                float avgEyes = (eyeRgOpenness + eyeLfOpenness) / 2;
                if (avgEyes <= 0.05f)
                {
                    eyeRgOpenness = 0f;
                    eyeLfOpenness = 0f;
                }
                else
                {
                    eyeRgOpenness = avgEyes;
                    eyeLfOpenness = avgEyes;
                }
            }
            else if (headRotationState == HeadRotationState.RotatedLeft)
            {
                eyeRgOpenness = eyeLfOpenness;
            }
            else if (headRotationState == HeadRotationState.RotatedRight)
            {
                eyeLfOpenness = eyeRgOpenness;
            }

        }

        // The threshold runs from 0.04 to 0.384. The forced close starts only when both eyes are
        // under it, so one eye below it alone is left to the wink logic.
        float blinkThreshold = MathExtensions.MapAndClamp(config.BlinkSensitivityValue, 0f, 1f, 0.04f, 0.24f * 1.6f);

        bool lClosed = eyeLfOpenness < blinkThreshold;
        bool rClosed = eyeRgOpenness < blinkThreshold;
        bool bothClosed = lClosed && rClosed;

        if (bothClosed)
        {
            forceCloseFramesLeft = 2;
            forceCloseFramesRight = 2;
        }

        if (this.forceCloseFramesLeft > 0)
        {
            eyeLfOpenness = 0f;
            this.forceCloseFramesLeft--;
        }

        if (this.forceCloseFramesRight > 0)
        {
            eyeRgOpenness = 0f;
            this.forceCloseFramesRight--;
        }

        // Brow height difference used as the wink cue: negative when the right brow is higher,
        // positive when the left is higher.
        float diff = BrowUpLeft - BrowUpRight;

        // Average openness after forced closes, used for the wink test and as the linked value
        // below.
        float eyeLidAvg2 = (eyeLfOpenness + eyeRgOpenness) * 0.5f;

        if (bothClosed)
        {
            winkLeftActive = false;
            winkRightActive = false;
            winkLeftCandidateCount = 0;
            winkRightCandidateCount = 0;
            // -1.53 is below the 0..10 clamp applied after smoothing, so it drags the 3-frame
            // average down faster. Samples of 1, 1 and -1.53 average to 0.157, whereas a 0 would
            // give 0.667.
            eyeRgOpenness = -1.53f;
            eyeLfOpenness = -1.53f;
            winkBoostLeft = 0f;
            winkBoostRight = 0f;
        }
        else
        {
            // A frame is a wink candidate when average openness is under 0.8 and the brows differ
            // by more than 0.3 in either direction.
            bool leftWinkCandidate = eyeLidAvg2 < 0.8f && diff < -0.3f;
            bool rightWinkCandidate = eyeLidAvg2 < 0.8f && diff > 0.3f;

            // Counts consecutive candidate frames and resets to 0 on any other frame. A wink
            // activates after three frames in a row, and a left wink wins when both qualify.
            winkLeftCandidateCount = leftWinkCandidate ? winkLeftCandidateCount + 1 : 0;
            winkRightCandidateCount = rightWinkCandidate ? winkRightCandidateCount + 1 : 0;

            if (winkLeftCandidateCount >= 3)
            {
                winkLeftActive = true;
                winkRightActive = false;
            }
            else if (winkRightCandidateCount >= 3)
            {
                winkRightActive = true;
                winkLeftActive = false;
            }
            else
            {
                winkLeftActive = false;
                winkRightActive = false;
            }
        }

        // When eyes are linked, no wink can be active, so the boosts below decay.
        if (!actuallyTrackEyes)
        {
            winkLeftActive = false;
            winkRightActive = false;
        }

        if (winkLeftActive)
        {
            // The boost changes by deltaTime/0.56, so it takes 0.56 s to go from 0 to 1. At 60 fps
            // that is about 0.0298 per frame.
            winkBoostLeft = Mathf.Min(1f, winkBoostLeft + (1f / 0.56f) * Time.deltaTime);
        }
        else
        {
            winkBoostLeft = Mathf.Max(0f, winkBoostLeft - (1f / 0.56f) * Time.deltaTime);
        }

        if (winkRightActive)
        {
            winkBoostRight = Mathf.Min(1f, winkBoostRight + (1f / 0.56f) * Time.deltaTime);
        }
        else
        {
            winkBoostRight = Mathf.Max(0f, winkBoostRight - (1f / 0.56f) * Time.deltaTime);
        }

        // Boosts grow from 1 to 1.2 as the ramps rise.
        float rightBoost = Mathf.Lerp(1f, 1.2f, winkBoostRight);
        float leftBoost = Mathf.Lerp(1f, 1.2f, winkBoostLeft);

        // The winking eye is set to -1.53, and the open eye is multiplied by the winking side's
        // boost and clamped to 0..10. With no wink, each eye is multiplied by the opposite side's
        // boost.
        if (winkLeftActive)
        {
            eyeLfOpenness = -1.53f;
            eyeRgOpenness = Mathf.Clamp(eyeRgOpenness * leftBoost, 0f, 10f);
        }
        else if (winkRightActive)
        {
            eyeRgOpenness = -1.53f;
            eyeLfOpenness = Mathf.Clamp(eyeLfOpenness * rightBoost, 0f, 10f);
        }
        else
        {
            eyeLfOpenness = Mathf.Clamp(eyeLfOpenness * rightBoost, 0f, 10f);
            eyeRgOpenness = Mathf.Clamp(eyeRgOpenness * leftBoost, 0f, 10f);
        }


        // With no wink activity, each eye blends from the shared average toward its own value by
        // its boost. At boost 0 both eyes equal eyeLidAvg2, which keeps them linked.
        if (
            !bothClosed
            && !winkLeftActive
            && !winkRightActive
            && winkLeftCandidateCount == 0
            && winkRightCandidateCount == 0
        )
        {
            eyeLfOpenness = (eyeLidAvg2 * (1f - winkBoostLeft)) + (eyeLfOpenness * winkBoostLeft);
            eyeRgOpenness = (eyeLidAvg2 * (1f - winkBoostRight)) + (eyeRgOpenness * winkBoostRight);
        }

        // Sensitivity of 0.8–1.2 applies only above 0.003, so closed or negative values are not
        // scaled.
        float eyeCfgMult = MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0, 1, 0.8f, 1.2f);

        if (eyeLfOpenness > 0.003f)
            eyeLfOpenness *= eyeCfgMult;

        if (eyeRgOpenness > 0.003f)
            eyeRgOpenness *= eyeCfgMult;

        // Openness is averaged over 3 frames and then clamped to 0..10, which removes the negative
        // closed markers from the output.
        eyeLeftOpenQueue.Enqueue(eyeLfOpenness);
        eyeRightOpenQueue.Enqueue(eyeRgOpenness);

        eyeLfOpenness = MathExtensions.ClampBetween(eyeLeftOpenQueue.AverageExact, 0, 10);
        eyeRgOpenness = MathExtensions.ClampBetween(eyeRightOpenQueue.AverageExact, 0, 10);

        faceParameters.TryAddValue(FaceTrackingParam.EyeOpenLeft, eyeLfOpenness);
        faceParameters.TryAddValue(FaceTrackingParam.EyeOpenRight, eyeRgOpenness);

        // Gaze uses gains of 1.52 and 1.61, with no calibration and no closing-eye adjustment on
        // this path.
        float eyeLookX_l = (bs(MediapipeBlendshapes.eyeLookOutLeft) - bs(MediapipeBlendshapes.eyeLookInLeft)) * 1.52f * -1;
        float eyeLookX_r = (bs(MediapipeBlendshapes.eyeLookOutRight) - bs(MediapipeBlendshapes.eyeLookInRight)) * 1.52f;

        float eyeLookY_l = (bs(MediapipeBlendshapes.eyeLookUpLeft) - (bs(MediapipeBlendshapes.eyeLookDownLeft) * 1.61f)) * 1;
        float eyeLookY_r = (bs(MediapipeBlendshapes.eyeLookUpRight) - (bs(MediapipeBlendshapes.eyeLookDownRight) * 1.61f)) * 1;


        float eyeYMed = MathExtensions.Average(eyeLookY_l, eyeLookY_r);
        eyeYQueue.Enqueue(eyeYMed);
        eyeYMed = eyeYQueue.AverageExact;

        float eyeXMed = MathExtensions.Average(eyeLookX_l, eyeLookX_r);
        eyeXQueue.Enqueue(eyeXMed);
        eyeXMed = eyeXQueue.AverageExact;

        // Both eyes receive the same smoothed Y and X.
        faceParameters.TryAddValue(FaceTrackingParam.EyeLeftY, eyeYMed);
        faceParameters.TryAddValue(FaceTrackingParam.EyeRightY, eyeYMed);

        faceParameters.TryAddValue(FaceTrackingParam.EyeLeftX, eyeXMed);
        faceParameters.TryAddValue(FaceTrackingParam.EyeRightX, eyeXMed);

        // Per-eye angles use the raw, unsmoothed look values multiplied by 30: the negated
        // vertical value goes into x and the horizontal value into y.
        faceTrackingData.EyeLeft = new Vector3((-eyeLookY_l) * 30f, eyeLookX_l * 30f, 0);
        faceTrackingData.EyeRight = new Vector3((-eyeLookY_r) * 30f, eyeLookX_r * 30f, 0);
    }
}
