/*
 * Turns one interpolated tracker frame into avatar face parameters: brows, mouth, head angles,
 * gaze, eye openness and head position. Blendshape weights and landmark distances from the
 * interpolator are combined with fixed gains, the config sensitivities and the calibration data,
 * and each result goes to FaceParameters through TryAddValue. Many intermediate values pass
 * through static SlidingWindowQueue instances, which keep their contents between calls and are
 * shared by every instance of this component, so each output also depends on earlier frames. Later
 * steps reuse earlier results: mouthSmile and mouthX shift the head angles and eye openness, and
 * jawOpen and brows adjust eye openness and depth.
 */
using System;
using UnityEngine;

public class MXTrackerToLive2DConverterV3 : MonoBehaviour
{
	private const int POS_SMOOTH_ELEMENTS = 5;

	/// <summary>
	/// Smoothing queues, one per derived signal, with different constructor arguments (2 for gaze
	/// and the mouth ratio, up to 11 for the X angle). Because they are static, nothing in this
	/// class clears them.
	/// </summary>
	private static SlidingWindowQueue eyeXQueue_L = new SlidingWindowQueue(2);

	private static SlidingWindowQueue eyeXQueue_R = new SlidingWindowQueue(2);

	private static SlidingWindowQueue eyeYQueue_L = new SlidingWindowQueue(2);

	private static SlidingWindowQueue eyeYQueue_R = new SlidingWindowQueue(2);

	private static SlidingWindowQueue mouthOpenQueue = new SlidingWindowQueue(2);

	private static SlidingWindowQueue eyeLeftQueue = new SlidingWindowQueue(3);

	private static SlidingWindowQueue eyeRightQueue = new SlidingWindowQueue(3);

	private static SlidingWindowQueue smoothingQueuePosX = new SlidingWindowQueue(POS_SMOOTH_ELEMENTS);

	private static SlidingWindowQueue smoothingQueuePosY = new SlidingWindowQueue(POS_SMOOTH_ELEMENTS);

	private static SlidingWindowQueue smoothingQueuePosZ = new SlidingWindowQueue(6);

	private static SlidingWindowQueue smoothingQueueAngleX = new SlidingWindowQueue(11);

	private static SlidingWindowQueue smoothingQueueAngleY = new SlidingWindowQueue(9);

	private static SlidingWindowQueue smoothingQueueAngleZ = new SlidingWindowQueue(9);

	private static SlidingWindowQueue blinkYFixQueue = new SlidingWindowQueue(9);

	private static SlidingWindowQueue smileFixQueue = new SlidingWindowQueue(8);

	private static SlidingWindowQueue mouthXFixQueue = new SlidingWindowQueue(8);

	private static SlidingWindowQueue browLeftQueue = new SlidingWindowQueue(4);

	private static SlidingWindowQueue browRightQueue = new SlidingWindowQueue(4);

	private static SlidingWindowQueue eyeBindQueueLeft = new SlidingWindowQueue(6);

	private static SlidingWindowQueue eyeBindQueueRight = new SlidingWindowQueue(6);

	[Range(0f, 1f)]
	public float test_zero_one;

	[Range(-1f, 1f)]
	public float test_1;

	[Range(-1f, 1f)]
	public float test_1_a;

	[Range(-1f, 1f)]
	public float test_1_b;

	[Range(-1f, 1f)]
	public float test_1_c;

	[Range(-3f, 3f)]
	public float test_3_a;

	[Range(-3f, 3f)]
	public float test_3_b;

	[Range(-3f, 3f)]
	public float test_3_c;

	[Range(-25f, 25f)]
	public float test_25;

	[Range(-100f, 100f)]
	public float test_100;

	/// <summary>
	/// Call once per frame, after faceData.Interpolate() has refreshed its blended outputs. Every
	/// queue gets exactly one entry per call, so calling it twice for the same frame enqueues that
	/// frame twice.
	/// </summary>
	public void GetFaceParamsFromMXTrackerData(MXTrackingDataTimeInterpolator faceData, MXTrackerWebcamCalibrationData calibrationData, FaceParameters faceParameters, GeneralTrackingConfig config, HeadRotationState headRotationState)
	{
		Func<MXBlendshapeLocations, float> getBlenshape = faceData.GetBlendshape;
		Vector3 headAngles = MathExtensions.QuaternionToEuler(faceData.angleQuaternion);
		float mouthOpenRatio = 0f;
		float mouthTopBottomDistance = faceData.GetLandmarkDistance(MXLandmarkDistance.Mouth_TopBottomAll);
		float mouthInnerDistance = faceData.GetLandmarkDistance(MXLandmarkDistance.Mouth);
		// The landmark mouth ratio is used only when a mouth calibration exists: the calibration
		// field defaults to -1, which leaves mouthOpenRatio at 0. The distance check avoids
		// dividing by a near-zero mouth height. Example: inner 0.3 over top-bottom 1.0 with
		// calibration 0.05 gives 0.3 - 0.05 - 0.035 = 0.215, which is mapped from 0..0.65 onto
		// 0..1 as about 0.33.
		if (calibrationData.mouthOpenCalibration >= -0.0001f && mouthTopBottomDistance > 1E-06f)
		{
			mouthOpenRatio = mouthInnerDistance / mouthTopBottomDistance;
			mouthOpenRatio -= calibrationData.mouthOpenCalibration;
			mouthOpenRatio -= 0.035f;
			mouthOpenRatio = MathExtensions.MapAndClamp(mouthOpenRatio, 0f, 0.65f, 0f, 1f);
		}
		float browLeft = getBlenshape(MXBlendshapeLocations.browInnerUp_L) * 1.3f - getBlenshape(MXBlendshapeLocations.browDown_L);
		float browRight = getBlenshape(MXBlendshapeLocations.browInnerUp_R) * 1.3f - getBlenshape(MXBlendshapeLocations.browDown_R);
		float browSensitivity = MathExtensions.MapAndClamp(config.BrowSensitivityValue, 0f, 1f, 0.2f, 1.8f);
		float brows = (browLeft + browRight) / 2f;
		// Each side is blended 80/20 with the two-side mean, then pushed away by 0.35 of the other
		// side's offset. Raw left 0.5 and right 0.1 become 0.46/0.14 after the blend and
		// 0.516/0.084 after the correction, so the gap between the sides grows before the 3.04
		// gain.
		browLeft = brows * 0.2f + browLeft * 0.8f;
		browRight = brows * 0.2f + browRight * 0.8f;
		float browMean = MathExtensions.Average(browLeft, browRight);
		float browLeftOffset = browLeft - browMean;
		float browRightOffset = browRight - browMean;
		browRight -= browLeftOffset * 0.35f;
		browLeft -= browRightOffset * 0.35f;
		browLeft *= 3.04f;
		browRight *= 3.04f;
		browLeftQueue.Enqueue(browLeft);
		browRightQueue.Enqueue(browRight);
		browLeft = browLeftQueue.AverageExact;
		browRight = browRightQueue.AverageExact;
		// brows is recomputed from the smoothed sides and reused later to shift eye openness and
		// depth.
		brows = (browLeft + browRight) / 2f;
		// Each output is the smoothed value times the sensitivity gain (0.2..1.8 from a 0..1
		// setting), mapped from -1..1 onto 0..1, so 0.5 is neutral.
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowLeftY, MathExtensions.MapAndClamp(browLeft * browSensitivity, -1f, 1f, 0f, 1f));
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BrowRightY, MathExtensions.MapAndClamp(browRight * browSensitivity, -1f, 1f, 0f, 1f));
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.Brows, MathExtensions.MapAndClamp(brows * browSensitivity, -1f, 1f, 0f, 1f));
		// mouthX is positive when mouthLeft dominates. It is sent unsmoothed, and it also drives
		// the Z face angle and the eye-openness adjustments below.
		float mouthX = getBlenshape(MXBlendshapeLocations.mouthLeft) - getBlenshape(MXBlendshapeLocations.mouthRight);
		mouthX *= 1.6f;
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthX, mouthX);
		// Frown and pucker pull the smile down, and the smiles plus the averaged dimples push it
		// up, around a base of 2; the sum is divided by 4. With every blendshape at 0 the result
		// is 2 / 4 * 0.99 = 0.495, so a neutral face does not give 0.
		float mouthSmile = ((2f - (getBlenshape(MXBlendshapeLocations.mouthFrown_L) + getBlenshape(MXBlendshapeLocations.mouthFrown_R) + getBlenshape(MXBlendshapeLocations.mouthPucker)) / 1f + (getBlenshape(MXBlendshapeLocations.mouthSmile_R) + getBlenshape(MXBlendshapeLocations.mouthSmile_L) + (getBlenshape(MXBlendshapeLocations.mouthDimple_L) + getBlenshape(MXBlendshapeLocations.mouthDimple_R)) / 2f) / 1f) / 4f) * 0.99f;
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile, mouthSmile * MathExtensions.MapAndClamp(config.MouthSmileSensitivityValue, 0f, 1f, 0.9f, 1.1f) * 1.37f);
		// Angles are smoothed in their final convention: Y and Z are negated, and Z is offset by
		// -90 degrees before entering the queues.
		smoothingQueueAngleX.Enqueue(headAngles.x);
		smoothingQueueAngleY.Enqueue(0f - headAngles.y);
		smoothingQueueAngleZ.Enqueue(0f - headAngles.z - 90f);
		float angleX = smoothingQueueAngleX.AverageExact;
		float angleY = smoothingQueueAngleY.AverageExact;
		float angleZ = smoothingQueueAngleZ.AverageExact;
		angleX *= 0.95f;
		angleY *= 1f;
		float scaledAngleZ = angleZ * 0.63f;
		// The face angles are not pure head rotation. FaceAngleY adds a smoothed blink term (-3.78
		// per unit of blink), a smoothed smile term (13.3 per unit) and the raw smile; with the
		// neutral 0.495 smile that is already about 6.58 + 0.495. FaceAngleZ adds mouthX scaled by
		// 1.6 a second time (2.56 in total) to 0.63 of the Z angle.
		float eyeBlink = MathExtensions.Average(getBlenshape(MXBlendshapeLocations.eyeBlink_L), getBlenshape(MXBlendshapeLocations.eyeBlink_R));
		blinkYFixQueue.Enqueue(eyeBlink * -3.78f);
		float blinkYFix = blinkYFixQueue.AverageExact;
		float smileFix = mouthSmile * 13.3f;
		smileFixQueue.Enqueue(smileFix);
		smileFix = smileFixQueue.AverageExact;
		float mouthXFix = mouthX * 1.6f;
		mouthXFixQueue.Enqueue(mouthXFix);
		mouthXFix = mouthXFixQueue.AverageExact;
		float faceAngleX = angleX;
		float faceAngleY = angleY + blinkYFix + smileFix + mouthSmile;
		float faceAngleZ = scaledAngleZ + mouthXFix;
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, faceAngleX);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, faceAngleY);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, faceAngleZ);
		// Weights jaw opening by 1.3 against mouthClose and adds a fifth of the combined lower-lip
		// drop; jawOpen is reused later for eye scaling and depth.
		float jawOpen = 1.3f * getBlenshape(MXBlendshapeLocations.jawOpen) - getBlenshape(MXBlendshapeLocations.mouthClose) + (getBlenshape(MXBlendshapeLocations.mouthLowerDown_L) + getBlenshape(MXBlendshapeLocations.mouthLowerDown_R)) / 5f;
		jawOpen *= 1.1f;
		// Sensitivity 0..1 sets the gain to 0.4..1.6. The same setting over 0..0.5 adds a negative
		// offset from -0.1 up to -0.001, so at low sensitivity the jaw must open further before
		// the mouth does.
		float blendshapeMouthOpen = jawOpen * MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0f, 1f, 0.4f, 1.6f) + MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0f, 0.5f, -0.1f, -0.001f);
		float landmarkMouthOpen = mouthOpenRatio * MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0f, 1f, 0.5f, 1.5f);
		mouthOpenQueue.Enqueue(landmarkMouthOpen);
		landmarkMouthOpen = mouthOpenQueue.AverageExact;
		// Mixes 48.1% of the smoothed landmark ratio with 51.9% of the blendshape estimate.
		// Without a mouth calibration the landmark part is 0, so the output is 0.519 times the
		// blendshape estimate.
		float landmarkMouthWeight = 0.481f;
		float mouthOpen = landmarkMouthWeight * landmarkMouthOpen + (1f - landmarkMouthWeight) * blendshapeMouthOpen;
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, mouthOpen);
		// Gaze uses out-minus-in and up-minus-down differences; only the left X is negated. These
		// four outputs read Average rather than AverageExact.
		float eyeLeftX = (getBlenshape(MXBlendshapeLocations.eyeLookOut_L) - getBlenshape(MXBlendshapeLocations.eyeLookIn_L)) * 1.92f * -1f;
		float eyeRightX = (getBlenshape(MXBlendshapeLocations.eyeLookOut_R) - getBlenshape(MXBlendshapeLocations.eyeLookIn_R)) * 1.92f;
		float eyeLeftY = (getBlenshape(MXBlendshapeLocations.eyeLookUp_L) - getBlenshape(MXBlendshapeLocations.eyeLookDown_L)) * 3.1f * 1f;
		float eyeRightY = (getBlenshape(MXBlendshapeLocations.eyeLookUp_R) - getBlenshape(MXBlendshapeLocations.eyeLookDown_R)) * 3.1f * 1f;
		eyeXQueue_L.Enqueue(eyeLeftX);
		eyeXQueue_R.Enqueue(eyeRightX);
		eyeYQueue_L.Enqueue(eyeLeftY);
		eyeYQueue_R.Enqueue(eyeRightY);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX, eyeXQueue_L.Average);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightX, eyeXQueue_R.Average);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftY, eyeYQueue_L.Average);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeRightY, eyeYQueue_R.Average);
		float eyeLeftOpenRatio = faceData.GetLandmarkDistance(MXLandmarkDistance.EyeLeft_Open);
		float eyeRightOpenRatio = faceData.GetLandmarkDistance(MXLandmarkDistance.EyeRight_Open);
		MathExtensions.MapAndClamp(eyeLeftOpenRatio, 0.4f, 1f, 0f, 1f);
		MathExtensions.MapAndClamp(eyeRightOpenRatio, 0.4f, 1f, 0f, 1f);
		// Starts at 0.435 with no blink and no widening (0.5 - 0.125 + 0.06) and can go negative:
		// a full blink gives 0.435 - 0.9 = -0.465, which the blink threshold below sets to 0.
		float eyeOpenLeft = 0.5f + (getBlenshape(MXBlendshapeLocations.eyeBlink_L) * -0.9f + getBlenshape(MXBlendshapeLocations.eyeWide_L) * 1.1f) - 0.125f;
		float eyeOpenRight = 0.5f + (getBlenshape(MXBlendshapeLocations.eyeBlink_R) * -0.9f + getBlenshape(MXBlendshapeLocations.eyeWide_R) * 1.1f) - 0.125f;
		eyeOpenLeft += 0.06f;
		eyeOpenRight += 0.06f;
		// Only a smile above 0.52, which is above the neutral 0.495, scales the eyes up (to at
		// most 1.15x) and adds up to 0.05.
		float smileEyeScale = MathExtensions.MapAndClamp(mouthSmile, 0.52f, 1f, 1f, 1.15f);
		float smileEyeOffset = MathExtensions.MapAndClamp(mouthSmile, 0.52f, 1f, 0f, 0.05f);
		eyeOpenLeft *= smileEyeScale;
		eyeOpenRight *= smileEyeScale;
		eyeOpenLeft += smileEyeOffset;
		eyeOpenRight += smileEyeOffset;
		float eyeOpenOffset = MathExtensions.Clamp01(MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0f, 1f, -0.1f, 0.1f));
		float eyeOpenScale = MathExtensions.ClampBetween(MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0f, 1f, 0.9f, 1.2f), 0.95f, 1.15f);
		eyeOpenLeft *= eyeOpenScale;
		eyeOpenRight *= eyeOpenScale;
		eyeOpenLeft += eyeOpenOffset;
		eyeOpenRight += eyeOpenOffset;
		float eyeOpenMean = MathExtensions.Average(eyeOpenLeft, eyeOpenRight);
		float eyeLeftOffset = eyeOpenLeft - eyeOpenMean;
		float eyeRightOffset = eyeOpenRight - eyeOpenMean;
		// A sideways mouth pulls both eyes toward their average by up to 10% of |mouthX|. It then
		// opens the eye on the side mouthX points to by 0.2 per unit (left for positive, right for
		// negative) and blends in the landmark open ratio with a weight of up to 0.2.
		float mouthXEyeMix = Mathf.Abs(MathExtensions.ClampBetween(mouthX, -1f, 1f) * 0.1f);
		float eyeOpenAverage = MathExtensions.Average(eyeOpenLeft, eyeOpenRight);
		eyeOpenLeft = mouthXEyeMix * eyeOpenAverage + (1f - mouthXEyeMix) * eyeOpenLeft;
		eyeOpenRight = mouthXEyeMix * eyeOpenAverage + (1f - mouthXEyeMix) * eyeOpenRight;
		eyeOpenLeft += Mathf.Abs(MathExtensions.ClampBetween(mouthX, 0f, 1f)) * 0.2f;
		eyeOpenRight += Mathf.Abs(MathExtensions.ClampBetween(mouthX, -1f, 0f)) * 0.2f;
		float mouthXLandmarkMix = Mathf.Abs(MathExtensions.ClampBetween(mouthX, -1f, 1f) * 0.2f);
		eyeOpenRight = mouthXLandmarkMix * eyeRightOpenRatio + (1f - mouthXLandmarkMix) * eyeOpenRight;
		eyeOpenLeft = mouthXLandmarkMix * eyeLeftOpenRatio + (1f - mouthXLandmarkMix) * eyeOpenLeft;
		// brows is mapped from -1..1 onto +0.123..-0.123, so raised brows add up to 0.123 of
		// openness and lowered brows remove it.
		eyeOpenRight -= MathExtensions.MapAndClamp(brows, -1f, 1f, 0.123f, -0.123f);
		eyeOpenLeft -= MathExtensions.MapAndClamp(brows, -1f, 1f, 0.123f, -0.123f);
		// Values below the threshold (0.001..0.06, rising with sensitivity) snap to closed. This
		// runs before the jaw scale, so a snapped eye stays 0.
		float blinkThreshold = MathExtensions.MapAndClamp(config.BlinkSensitivityValue, 0f, 1f, 0.001f, 0.06f);
		if (eyeOpenLeft < blinkThreshold)
		{
			eyeOpenLeft = 0f;
		}
		if (eyeOpenRight < blinkThreshold)
		{
			eyeOpenRight = 0f;
		}
		float jawEyeScale = MathExtensions.MapAndClamp(jawOpen, 0f, 1f, 1f, 1.06f);
		eyeOpenLeft *= jawEyeScale;
		eyeOpenRight *= jawEyeScale;
		// Each eye is pulled toward the other unless one eye is at or below 0.001 while the pair
		// differs by more than 0.1, as in a wink; in that case zeros are queued instead. Otherwise
		// 0.75 of the left eye's offset goes into the right eye's queue, and the reverse. Example:
		// left 0.6 and right 0.4 give offsets +0.1 and -0.1; with a queue full of the same values,
		// right becomes 0.475 and left 0.525.
		if (!((eyeOpenRight <= 0.001f || eyeOpenLeft <= 0.001f) && Mathf.Abs(eyeOpenLeft - eyeOpenRight) > 0.1f))
		{
			eyeOpenMean = MathExtensions.Average(eyeOpenLeft, eyeOpenRight);
			eyeLeftOffset = eyeOpenLeft - eyeOpenMean;
			eyeRightOffset = eyeOpenRight - eyeOpenMean;
			eyeBindQueueRight.Enqueue(eyeLeftOffset * 0.75f);
			eyeBindQueueLeft.Enqueue(eyeRightOffset * 0.75f);
		}
		else
		{
			eyeBindQueueRight.Enqueue(0f);
			eyeBindQueueLeft.Enqueue(0f);
		}
		eyeOpenRight += eyeBindQueueRight.AverageExact;
		eyeOpenLeft += eyeBindQueueLeft.AverageExact;
		// Always sets both eyes to their average and closes both when that average is 0.05 or
		// less. OnlyWhenRotated acts only while the head is rotated: RotatedLeft copies the right
		// eye onto the left, and RotatedRight copies the left onto the right.
		if (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always || (config.EyeBlinkLinking == LinkEyeBlinkSetting.OnlyWhenRotated && headRotationState != HeadRotationState.Normal))
		{
			if (config.EyeBlinkLinking == LinkEyeBlinkSetting.Always)
			{
				float linkedEyeOpen = (eyeOpenRight + eyeOpenLeft) / 2f;
				if (linkedEyeOpen <= 0.05f)
				{
					eyeOpenLeft = 0f;
					eyeOpenRight = 0f;
				}
				else
				{
					eyeOpenLeft = linkedEyeOpen;
					eyeOpenRight = linkedEyeOpen;
				}
			}
			else if (headRotationState == HeadRotationState.RotatedLeft)
			{
				eyeOpenLeft = eyeOpenRight;
			}
			else if (headRotationState == HeadRotationState.RotatedRight)
			{
				eyeOpenRight = eyeOpenLeft;
			}
		}
		eyeLeftQueue.Enqueue(eyeOpenLeft);
		eyeRightQueue.Enqueue(eyeOpenRight);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, eyeLeftQueue.AverageExact);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, eyeRightQueue.AverageExact);
		// Position is smoothed, scaled (1.1 for X and Y, 1.2 for Z) and then damped by the head
		// angles. At an X angle of 90 degrees, X shrinks by 45% and Z by 80%; at a Y angle of 90,
		// Y shrinks by 20%.
		smoothingQueuePosX.Enqueue(faceData.position.x);
		smoothingQueuePosY.Enqueue(faceData.position.y);
		smoothingQueuePosZ.Enqueue(faceData.position.z);
		float facePositionX = smoothingQueuePosX.AverageExact;
		float facePositionY = smoothingQueuePosY.AverageExact;
		float facePositionZ = smoothingQueuePosZ.AverageExact;
		facePositionX *= 1.1f;
		facePositionY *= 1.1f;
		facePositionZ *= 1.2f;
		facePositionX *= 1f - Mathf.Abs(MathExtensions.MapAndClamp(angleX, -90f, 90f, -0.45f, 0.45f));
		facePositionY *= 1f - Mathf.Abs(MathExtensions.MapAndClamp(angleY, -90f, 90f, -0.2f, 0.2f));
		facePositionZ *= 1f - Mathf.Abs(MathExtensions.MapAndClamp(angleX, -90f, 90f, -0.8f, 0.8f));
		// Both lines subtract a negative product, so depth rises slightly with an open jaw
		// (0.00061 per unit) and raised brows (0.00042 per unit) before the final clamp to -7..9.
		facePositionZ -= jawOpen * -0.61f * 0.001f;
		facePositionZ -= brows * -0.42f * 0.001f;
		facePositionZ = MathExtensions.ClampBetween(facePositionZ, -7f, 9f);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, facePositionX);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, facePositionY);
		faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, facePositionZ);
	}
}
